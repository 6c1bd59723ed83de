/*
 * Edits the 29 entries of the shared MainCommonAttributes list in the global rules data through 29
 * Inspector-assigned text editors, binding editor N to list index N. SetData keeps the incoming
 * row and wires a text dialog to each editor's button. Confirming that dialog changes only the
 * editor, not the list. PopulateDisplay copies the list into the editors and PopulateDataForSaving
 * copies the editors back, so both rely on the same index pairing. SaveData writes the editors
 * into the list and saves the JSON only in Edit mode. In every mode it then reloads the JSON and
 * raises Finished with the Detail of the original row.
 */
using UnityEngine;
using TMPro;
using SellaTro.Data;
using static SellaTro.CS_DialogModule;

namespace SellaTro
{
    /// <summary>
    /// This handles all fields in this scene template[ CS_ViewGameSetSettingsMainTextEditScene ]
    /// </summary>
    /// <seealso cref="SellaTro.BC_GameSetSettingsEditor" />
    public class CS_GameSetSettingsMainTextEditor : BC_GameSetSettingsEditor
    {
        #region Fields
        // Editor Properties Table
        [Header("Rule Specific Fields")]

        [SerializeField] private CS_EditWithButton   GameSet0Editor          = default;
        /// <summary>
        /// GameSet1Editor through GameSet28Editor, together with GameSet0Editor above, are assigned
        /// in the Inspector. The digit in each name is the MainCommonAttributes index that editor
        /// reads in PopulateDisplay and writes in PopulateDataForSaving.
        /// </summary>
        [SerializeField] private CS_EditWithButton   GameSet1Editor          = default;
        [SerializeField] private CS_EditWithButton   GameSet2Editor          = default;
        [SerializeField] private CS_EditWithButton   GameSet3Editor          = default;
        [SerializeField] private CS_EditWithButton   GameSet4Editor          = default;
        [SerializeField] private CS_EditWithButton   GameSet5Editor          = default;
        [SerializeField] private CS_EditWithButton   GameSet6Editor          = default;
        [SerializeField] private CS_EditWithButton   GameSet7Editor          = default;
        [SerializeField] private CS_EditWithButton   GameSet8Editor          = default;
        [SerializeField] private CS_EditWithButton   GameSet9Editor          = default;
        [SerializeField] private CS_EditWithButton   GameSet10Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet11Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet12Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet13Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet14Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet15Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet16Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet17Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet18Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet19Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet20Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet21Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet22Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet23Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet24Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet25Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet26Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet27Editor         = default;
        [SerializeField] private CS_EditWithButton   GameSet28Editor         = default;
        #endregion

        #region UI Button Events
        /// <summary>
        /// Stores the row in OriginalData, whose Detail SaveData later passes to Finished, then
        /// attaches a dialog listener to each of the 29 editors. It puts no values into the
        /// editors; PopulateDisplay fills them from the global list, not from _TableData.
        /// </summary>
        public override void SetData(DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData _TableData)
        {
            OriginalData = _TableData;

            // Each call dereferences the editor, so an editor left unassigned in the Inspector
            // throws here and stops the calls for the editors after it.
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
            SetupTextButton(GameSet14Editor);
            SetupTextButton(GameSet15Editor);
            SetupTextButton(GameSet16Editor);
            SetupTextButton(GameSet17Editor);
            SetupTextButton(GameSet18Editor);
            SetupTextButton(GameSet19Editor);
            SetupTextButton(GameSet20Editor);
            SetupTextButton(GameSet21Editor);
            SetupTextButton(GameSet22Editor);
            SetupTextButton(GameSet23Editor);
            SetupTextButton(GameSet24Editor);
            SetupTextButton(GameSet25Editor);
            SetupTextButton(GameSet26Editor);
            SetupTextButton(GameSet27Editor);
            SetupTextButton(GameSet28Editor);
        }

        /// <summary>
        /// Adds a click listener to the editor's button. The lambda captures _Button, so each
        /// dialog edits only the editor that opened it. The dialog details are built anew on every
        /// click, so the dialog always opens with the editor's current text rather than the text it
        /// had when the listener was added.
        /// </summary>
        private void SetupTextButton(CS_EditWithButton _Button) => _Button.InputFieldButton.onClick.AddListener(() =>
                                                                        {
                                                                            // The starting text is whatever the editor currently
                                                                            // shows, which may be an unsaved edit from an
                                                                            // earlier dialog rather than the stored list value.
                                                                            ModalPanelDetails _Details = new ModalPanelDetails("Change Text", _Button.GetDisplayText());

                                                                            // Cancel runs an empty action, so the editor keeps
                                                                            // its text.
                                                                            _Details.Button1Details = new EventButtonDetails("Cancel", delegate() {});

                                                                            // Update Text runs an empty action and passes the
                                                                            // typed text to AssignValues. Only the editor
                                                                            // changes; the shared list is untouched until
                                                                            // SaveData copies the editors back through
                                                                            // PopulateDataForSaving.
                                                                            _Details.Button2Details = new EventButtonDetails(   "Update Text",
                                                                                                                                delegate()  {},
                                                                                                                                (_Text)      => _Button.AssignValues(_Text));

                                                                            // Asks for single-line input with TextMeshPro's Name
                                                                            // content type, which capitalises the first letter
                                                                            // of each typed word. Whatever text comes back is
                                                                            // therefore already shaped by that setting.
                                                                            DialogController.GetInput(_Details, true, TMP_InputField.ContentType.Name, TMP_InputField.LineType.SingleLine);
                                                                        });
        #endregion

        #region Screen Functions
        /// <summary>
        /// Fills editor N from list index N for 0 to 28. The list must hold at least 29 entries:
        /// reading index 28 of a 28-entry list throws after editors 0 to 27 are already filled, so
        /// editor 28 keeps its old text.
        /// </summary>
        protected override void PopulateDisplay()
        {
            GameSet0Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[0]);
            GameSet1Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[1]);
            GameSet2Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[2]);
            GameSet3Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[3]);
            GameSet4Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[4]);
            GameSet5Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[5]);
            GameSet6Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[6]);
            GameSet7Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[7]);
            GameSet8Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8]);
            GameSet9Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9]);
            GameSet10Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[10]);
            GameSet11Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[11]);
            GameSet12Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[12]);
            GameSet13Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[13]);
            GameSet14Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[14]);
            GameSet15Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15]);
            GameSet16Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16]);
            GameSet17Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[17]);
            GameSet18Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[18]);
            GameSet19Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[19]);
            GameSet20Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[20]);
            GameSet21Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[21]);
            GameSet22Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[22]);
            GameSet23Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[23]);
            GameSet24Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[24]);
            GameSet25Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[25]);
            GameSet26Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[26]);
            GameSet27Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[27]);
            GameSet28Editor.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28]);
        }

        /// <summary>
        /// Clears only what each of the 29 editors displays. The global list and OriginalData keep
        /// their values, so a later PopulateDisplay brings the stored text back.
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
            GameSet14Editor.Clear();
            GameSet15Editor.Clear();
            GameSet16Editor.Clear();
            GameSet17Editor.Clear();
            GameSet18Editor.Clear();
            GameSet19Editor.Clear();
            GameSet20Editor.Clear();
            GameSet21Editor.Clear();
            GameSet22Editor.Clear();
            GameSet23Editor.Clear();
            GameSet24Editor.Clear();
            GameSet25Editor.Clear();
            GameSet26Editor.Clear();
            GameSet27Editor.Clear();
            GameSet28Editor.Clear();
        }

        /// <summary>
        /// Nothing is enabled or disabled here, so the editors keep whatever interactable state the
        /// scene gives them.
        /// </summary>
        protected override void SetWhatIsAvailableForThisGameSet()
        {
            
        }
        #endregion

        #region Save Functions
        /// <summary>
        /// No checks apply to these text fields, so the validation gate in SaveData always passes.
        /// </summary>
        protected override bool ValidateData()
        {
            return true;
        }

        /// <summary>
        /// In modes other than Edit, the editors are not copied anywhere. LoadJSON then rereads the
        /// stored data, which replaces anything the in-memory list held.
        /// </summary>
        protected override void SaveData()
        {
            if (!ValidateData()) return;

            // PopulateDataForSaving must run before SaveJSON; in the other order the file would
            // receive the list as it was before the edits.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                PopulateDataForSaving();

                CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
            }

            // Runs in every mode, including right after SaveJSON in Edit mode, so afterwards the
            // in-memory data matches what storage holds.
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.LoadJSON();

            // Reports success with the Detail of the row given to SetData, so OriginalData must
            // already be set. The null-conditional call sends nothing when Finished has no
            // subscriber.
            Finished?.Invoke(true, OriginalData.Detail);
        }

        /// <summary>
        /// Overwrites list index N with editor N's value for all 29 entries, in place in the global
        /// data, and then calls DrillDownSave last. A list shorter than 29 entries throws partway,
        /// after the lower indices are already overwritten.
        /// </summary>
        protected override void PopulateDataForSaving()
        {
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[0] = GameSet0Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[1] = GameSet1Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[2] = GameSet2Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[3] = GameSet3Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[4] = GameSet4Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[5] = GameSet5Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[6] = GameSet6Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[7] = GameSet7Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8] = GameSet8Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9] = GameSet9Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[10] = GameSet10Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[11] = GameSet11Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[12] = GameSet12Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[13] = GameSet13Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[14] = GameSet14Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15] = GameSet15Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16] = GameSet16Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[17] = GameSet17Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[18] = GameSet18Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[19] = GameSet19Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[20] = GameSet20Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[21] = GameSet21Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[22] = GameSet22Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[23] = GameSet23Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[24] = GameSet24Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[25] = GameSet25Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[26] = GameSet26Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[27] = GameSet27Editor.GetDBValue();
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28] = GameSet28Editor.GetDBValue();

            DrillDownSave();
        }

        /// <summary>
        /// Has no further data to write, so PopulateDataForSaving ends once the list assignments
        /// are done.
        /// </summary>
        protected override void DrillDownSave() { }
        #endregion
    }
}
