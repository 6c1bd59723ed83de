/*
 * Edits one special roll in the rules reference data, covering its name, source, value,
 * description, action script and whether it shows in the custom rolls list. SetData stores the
 * record and its original name and wires the field and source buttons. The base editor then calls
 * PopulateDisplay or ClearDisplay, and SaveData. SaveData validates, copies the fields into a
 * record, and saves the rules JSON once and reloads it. If the name changed, DrillDownSave first
 * rewrites references to the old name in the main rolls.
 */
using SellaTro.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_SpecialRollsEditor : BC_CompendiumDataEditor
    {
        #region Data
        /// <summary>
        /// In Edit mode SaveData writes the new values straight into this object.
        /// </summary>
        DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup OriginalData = null;
        /// <summary>
        /// Kept separately because PopulateDataForSaving overwrites OriginalData.Name before
        /// DrillDownSave looks for the old name in RollsMain.
        /// </summary>
        String OriginalName = null;

        #endregion

        #region Variables
        [Header("Rule Specific Fields")]
        [SerializeField]
        CS_EditWithButton NameEditor = null;
        [SerializeField]
        Toggle ShowInCustomDialogEditor = null;
        [SerializeField]
        CS_EditWithButton ValueEditor = null;
        [SerializeField]
        CS_EditWithButton DescriptionEditor = null;
        [SerializeField]
        CS_EditWithButton ActionScriptEditor = null;
        #endregion
        #region Unity Functions

        #endregion

        #region Data Setup
        /// <summary>
        /// Wires the dialogs for each text field in the same pattern as the other editors. The
        /// dialog opens with the current display text, its second button writes the entered string
        /// through AssignValues, and Cancel does nothing.
        /// </summary>
        public void SetData(DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup _TableData)
        {
            OriginalData = _TableData;
            if (OriginalData != null)
                OriginalName = OriginalData.Name;

            NameEditor.InputFieldButton.onClick.AddListener(delegate ()
            {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Rule Name", NameEditor.GetDisplayText());
                _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                _Details.Button2Details = new EventButtonDetails("Update Name", delegate { }, delegate (string _Param1)
                {
                    NameEditor.AssignValues(_Param1);
                });
                // No content type is given for the name or value here, so the dialog uses its own
                // default.
                CS_DialogModule.DialogController.GetInput(_Details, true);
            });

            DescriptionEditor.InputFieldButton.onClick.AddListener(delegate ()
            {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Rule Description", DescriptionEditor.GetDisplayText());
                _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                _Details.Button2Details = new EventButtonDetails("Update Description", delegate { }, delegate (string _Param1)
                {
                    DescriptionEditor.AssignValues(_Param1);
                });
                CS_DialogModule.DialogController.GetInput(_Details, true, _LineType: TMPro.TMP_InputField.LineType.MultiLineNewline);
            });

            ValueEditor.InputFieldButton.onClick.AddListener(delegate ()
            {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Rule Value", ValueEditor.GetDisplayText());
                _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                _Details.Button2Details = new EventButtonDetails("Update Value", delegate { }, delegate (string _Param1)
                {
                    ValueEditor.AssignValues(_Param1);
                });
                CS_DialogModule.DialogController.GetInput(_Details, true);
            });

            ActionScriptEditor.InputFieldButton.onClick.AddListener(delegate ()
            {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Rule Action Script", ActionScriptEditor.GetDisplayText());
                _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                _Details.Button2Details = new EventButtonDetails("Update Action Script", delegate { }, delegate (string _Param1)
                {
                    ActionScriptEditor.AssignValues(_Param1);
                });
                // Action scripts and descriptions use multi-line input, so the text the user
                // enters can contain line breaks.
                CS_DialogModule.DialogController.GetInput(_Details, true, _LineType: TMPro.TMP_InputField.LineType.MultiLineNewline);
            });

            // The source dialog returns a list, but only its first entry is used. Both the display
            // text and SourceID come from that entry.
            SourceButton.onClick.AddListener(delegate ()
            {
                ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> _ModalDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
                _ModalDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close", delegate (List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> _Param1) { });
                _ModalDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source", delegate (List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> _Source)
                {
                    // An empty selection leaves the current source unchanged instead of clearing
                    // it.
                    if (_Source.Count > 0)
                    {
                        SourceText.text = _Source[0].DisplayStyle;
                        SourceID = _Source[0].Lookup;
                    }
                });

                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(_ModalDetails, false);
            });

        }

        #endregion

        #region Populate Functions
        /// <summary>
        /// Expects SetData to have supplied a record, which is read without a null check. The
        /// source text is looked up from the stored SourceID, and SourceID is kept on the base
        /// editor so it can be saved again.
        /// </summary>
        protected override void PopulateDisplay()
        {
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;
            // A duplicate gets " (Copy)" added to its name, so it passes the duplicate-name check
            // in ValidateData.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) NameEditor.AssignValues(OriginalData.Name + " (Copy)");
            else NameEditor.AssignValues(OriginalData.Name);
            ShowInCustomDialogEditor.isOn = OriginalData.ShowInCustomRolls;
            ValueEditor.AssignValues(OriginalData.Value);
            DescriptionEditor.AssignValues(OriginalData.Description);
            ActionScriptEditor.AssignValues(OriginalData.ActionScript);
        }

        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            // SourceID is reset to an empty string, and the display text comes from
            // GetSourceDisplay with null.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            ShowInCustomDialogEditor.isOn = false;
            ValueEditor.Clear();
            DescriptionEditor.Clear();
            ActionScriptEditor.Clear();
        }

        protected override void SetWhatIsAvailableForThisGameSet()
        {
            
        }
        #endregion

        #region Save Functions
        /// <summary>
        /// Checks run in order and stop at the first failure, which shows one dialog and returns
        /// false. The order is: blank name, name conflict for the current mode, then blank value.
        /// </summary>
        protected override bool ValidateData()
        {
            // In Add and Duplicate modes any special roll found by GetSpecialRoll under the new
            // name is a conflict. In Edit mode a found roll is a conflict only if the new name
            // differs from the original, ignoring case.
            if (String.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule Name cannot be blank.");
                return false;
            }
            else if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) && CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSpecialRoll(NameEditor.GetDBValue()) != null)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule name already exists.  Either create a new rule or change the existing one.");
                return false;
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSpecialRoll(NameEditor.GetDBValue()) != null && OriginalData != null && !OriginalData.Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule name already exists.  Either create a new rule or change the existing one.");
                return false;
            }
            else if (String.IsNullOrEmpty(ValueEditor.GetDBValue()))
            {
                // Value is required, but description, action script and source may be empty.
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Value", "Rule Value cannot be blank.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates again so a failed check writes nothing. The rules JSON is saved once in either
        /// mode, and then LoadJSON reloads it before Finished receives the saved name.
        /// </summary>
        protected override void SaveData()
        {
            if (!ValidateData())
                return;

            DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup _RuleData = null;
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                // The rename pass in DrillDownSave changes RollsMain inside the same rules data,
                // so the SaveJSON call that follows stores both changes together.
                _RuleData = OriginalData;
                if (_RuleData != null)
                {
                    PopulateDataForSaving(_RuleData);
                    CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                // New rolls are added to the end of RollsSpecial. Unlike the skills list, this
                // list is not sorted by name.
                _RuleData = new DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup();
                PopulateDataForSaving(_RuleData);
                CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial.Add(_RuleData);
                CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
            }

            // Reloads in every mode, so in-memory data matches what was written.
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.LoadJSON();

            Finished?.Invoke(true, _RuleData.Name);
        }

        protected void PopulateDataForSaving(DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup _UpdateData)
        {
            _UpdateData.Name = NameEditor.GetDBValue();
            // SourceID comes from the base editor's field, which PopulateDisplay, ClearDisplay or
            // the source dialog sets.
            _UpdateData.SourceID = SourceID;
            _UpdateData.ShowInCustomRolls = ShowInCustomDialogEditor.isOn;
            _UpdateData.Value = ValueEditor.GetDBValue();
            _UpdateData.Description = DescriptionEditor.GetDBValue();
            _UpdateData.ActionScript = ActionScriptEditor.GetDBValue();

            DrillDownSave(_UpdateData);
        }

        /// <summary>
        /// Acts only in Edit mode when the name changed. The case-sensitive != means that a change
        /// of letter case alone still rewrites references.
        /// </summary>
        private void DrillDownSave(DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup _UpdateData)
        {
            //Check if the Name has changed, if it has update the main rolls
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && OriginalData != null && OriginalName != _UpdateData.Name)
            {
                // Each main roll's SpecialRolls list is searched for an exact, case-sensitive
                // match on the old name.
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain.Count;i++)
                {
                    for (int j = 0; j < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[i].SpecialRolls.Count; j++)
                    {
                        if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[i].SpecialRolls[j] == OriginalName)
                        {
                            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[i].SpecialRolls[j] = _UpdateData.Name;
                            // Stops after the first match, so only one entry per main roll is
                            // renamed. No file is saved here, because SaveData saves the rules
                            // JSON afterwards.
                            break;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
