/*
 * Edits the 14 entries of the shared TitlesAndHeaders list through 14 Inspector-assigned text
 * editors, pairing editor N with index N. Clicking an editor opens a dialog whose confirmed text
 * goes only into that editor. PopulateDisplay and PopulateDataForSaving move values between the
 * list and the editors in opposite directions. SaveData copies the editors into the list and saves
 * only in Edit mode. It then always reloads and signals Finished.
 */
using UnityEngine;
using TMPro;
using SellaTro.Data;
using static SellaTro.CS_DialogModule;

namespace SellaTro
{
    /// <summary>
    /// This handles all fields in this scene template[ CS_ViewGameSetSettingsTitlesAndHeadersEditScene ]
    /// </summary>
    /// <seealso cref="SellaTro.BC_GameSetSettingsEditor" />
    public class CS_GameSetSettingsTitlesAndHeadersEditor : BC_GameSetSettingsEditor
    {
        #region Fields
        // Editor Properties Table
        [Header("Rule Specific Fields")]

        [SerializeField] private CS_EditWithButton   GameSet0Editor         = default;
        /// <summary>
        /// GameSet1Editor to GameSet13Editor, along with GameSet0Editor above, come from the
        /// Inspector. Each digit is the TitlesAndHeaders index that editor is bound to.
        /// </summary>
        [SerializeField] private CS_EditWithButton   GameSet1Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet2Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet3Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet4Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet5Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet6Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet7Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet8Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet9Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet10Editor        = default;
        [SerializeField] private CS_EditWithButton   GameSet11Editor        = default;
        [SerializeField] private CS_EditWithButton   GameSet12Editor        = default;
        [SerializeField] private CS_EditWithButton   GameSet13Editor        = default;
        #endregion

        #region UI Button Events
        /// <summary>
        /// Keeps the row so SaveData can return its Detail, then gives each of the 14 editors its
        /// dialog listener. The editors' text comes from PopulateDisplay, not from _TableData.
        /// </summary>
        public override void SetData(DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData _TableData)
        {
            OriginalData = _TableData;

            SetupTextButton(GameSet0Editor);
            SetupTextButton(GameSet1Editor);
            SetupTextButton(GameSet2Editor);
            SetupTextButton(GameSet3Editor);
            SetupTextButton(GameSet4Editor);
            SetupTextButton(GameSet5Editor);
            SetupTextButton(GameSet6Editor);
            SetupTextButton(GameSet7Editor);
            SetupTextButton(GameSet8Editor);
            SetupTextButton(GameSet9Editor);
            SetupTextButton(GameSet10Editor);
            SetupTextButton(GameSet11Editor);
            SetupTextButton(GameSet12Editor);
            SetupTextButton(GameSet13Editor);
        }

        /// <summary>
        /// The listener captures this editor and builds the dialog at click time, so the dialog
        /// starts from the text on screen now and writes back only into this editor.
        /// </summary>
        private void SetupTextButton(CS_EditWithButton _Button) => _Button.InputFieldButton.onClick.AddListener(() =>
                                                                        {
                                                                            ModalPanelDetails _Details = new ModalPanelDetails("Change Text", _Button.GetDisplayText());

                                                                            _Details.Button1Details = new EventButtonDetails("Cancel", delegate() {});

                                                                            // Confirming passes the typed text to AssignValues
                                                                            // on the editor alone. TitlesAndHeaders stays
                                                                            // unchanged until PopulateDataForSaving runs during
                                                                            // SaveData.
                                                                            _Details.Button2Details = new EventButtonDetails(   "Update Text",
                                                                                                                                delegate()  {},
                                                                                                                                (_Text)      => _Button.AssignValues(_Text));

                                                                            // Takes single-line text using the Name content
                                                                            // type, which capitalises the first letter of each
                                                                            // word as it is typed.
                                                                            DialogController.GetInput(_Details, true, TMP_InputField.ContentType.Name, TMP_InputField.LineType.SingleLine);
                                                                        });
        #endregion

        #region Screen Functions
        /// <summary>
        /// Reads indices 0 to 13, so TitlesAndHeaders needs at least 14 entries. A shorter list
        /// throws once it is exhausted, leaving the remaining editors unfilled.
        /// </summary>
        protected override void PopulateDisplay()
        {
            GameSet0Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[0]);
            GameSet1Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[1]);
            GameSet2Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[2]);
            GameSet3Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[3]);
            GameSet4Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[4]);
            GameSet5Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[5]);
            GameSet6Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[6]);
            GameSet7Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[7]);
            GameSet8Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[8]);
            GameSet9Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[9]);
            GameSet10Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[10]);
            GameSet11Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[11]);
            GameSet12Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[12]);
            GameSet13Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[13]);
        }

        /// <summary>
        /// Empties the 14 editors only; the stored titles stay in the global data.
        /// </summary>
        protected override void ClearDisplay()
        {
            GameSet0Editor.Clear();
            GameSet1Editor.Clear();
            GameSet2Editor.Clear();
            GameSet3Editor.Clear();
            GameSet4Editor.Clear();
            GameSet5Editor.Clear();
            GameSet6Editor.Clear();
            GameSet7Editor.Clear();
            GameSet8Editor.Clear();
            GameSet9Editor.Clear();
            GameSet10Editor.Clear();
            GameSet11Editor.Clear();
            GameSet12Editor.Clear();
            GameSet13Editor.Clear();
        }

        /// <summary>
        /// Leaves all editors in whatever state the scene gives them.
        /// </summary>
        protected override void SetWhatIsAvailableForThisGameSet()
        {
            
        }
        #endregion

        #region Save Functions
        /// <summary>
        /// No rules apply to these titles, so saving is never blocked here.
        /// </summary>
        protected override bool ValidateData()
        {
            return true;
        }

        /// <summary>
        /// Outside Edit mode, the edits are discarded and LoadJSON restores the stored data. In
        /// Edit mode, the reload follows the save, so memory and storage agree afterwards.
        /// </summary>
        protected override void SaveData()
        {
            if (!ValidateData()) return;

            // Copying the editors into the list has to happen before SaveJSON, or the file gets
            // the old titles.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                PopulateDataForSaving();

                CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
            }

            CS_GlobalData.GlobalDataInstance.RulesReferenceData.LoadJSON();

            // Uses OriginalData from SetData. Nothing is sent if no handler is attached to
            // Finished.
            Finished?.Invoke(true, OriginalData.Detail);
        }

        /// <summary>
        /// Writes editor N into index N for all 14 entries, in place in the global data, and then
        /// calls DrillDownSave as the final step.
        /// </summary>
        protected override void PopulateDataForSaving()
        {
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[0] = GameSet0Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[1] = GameSet1Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[2] = GameSet2Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[3] = GameSet3Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[4] = GameSet4Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[5] = GameSet5Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[6] = GameSet6Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[7] = GameSet7Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[8] = GameSet8Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[9] = GameSet9Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[10] = GameSet10Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[11] = GameSet11Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[12] = GameSet12Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[13] = GameSet13Editor.GetDBValue();

            DrillDownSave();
        }

        /// <summary>
        /// No extra data to write, so the list writes are the whole save.
        /// </summary>
        protected override void DrillDownSave() { }
        #endregion
    }
}
