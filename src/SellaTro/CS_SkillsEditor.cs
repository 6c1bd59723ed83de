/*
 * Provides the editor for one skill record in the rules reference data: it fills the input fields
 * from a record, checks the edited values, and writes them back into the skill list. SetData must
 * run first, because it stores the record and the original name and abbreviation and wires the
 * field buttons to input dialogs. The base editor then calls PopulateDisplay or ClearDisplay, and
 * SaveData when the user saves. SaveData runs ValidateData, copies the fields into a record
 * through PopulateDataForSaving, and through DrillDownSave carries a renamed skill or a changed
 * abbreviation into the class, equipment and monster data. It then saves and reloads the rules
 * data.
 */
using SellaTro.Data;
using System;
using System.Linq;
using UnityEngine;

namespace SellaTro
{
    public class CS_SkillsEditor : BC_CompendiumDataEditor
    {
        #region Data
        /// <summary>
        /// The record being edited or copied. In Edit mode the save writes the new values into this
        /// same object.
        /// </summary>
        DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData OriginalData = null;
        /// <summary>
        /// Taken when SetData runs. In Edit mode PopulateDataForSaving overwrites OriginalData.Abbr
        /// before DrillDownSave runs, so this copy is the only place the old abbreviation survives
        /// for the equipment and monster search.
        /// </summary>
        String OriginalAbbr = null;
        /// <summary>
        /// Taken when SetData runs, for the same reason as OriginalAbbr. DrillDownSave uses it to
        /// find the old name in class proficiency lists after OriginalData.Name already holds the
        /// new name.
        /// </summary>
        String OriginalName = null;
        #endregion

        #region Variables
        [Header("Rule Specific Fields")]
        [SerializeField]
        CS_EditWithButton NameEditor = null;
        [SerializeField]
        CS_EditWithButton DescriptionEditor = null;
        [SerializeField]
        CS_EditWithButton AbbrEditor = null;
        [SerializeField]
        CS_EditWithButton LowerLimitEditor = null;
        [SerializeField]
        CS_EditWithButton UpperLimitEditor = null;
        [SerializeField]
        CS_DropDownWithButtonNew AbilitiesDropDown = null;
        #endregion
        #region Unity Functions

        #endregion

        #region Data Setup
        /// <summary>
        /// Each field's button opens a modal input dialog that starts from the field's current
        /// display text. The second button writes the entered string back through AssignValues, and
        /// Cancel does nothing. A null record is accepted here, but PopulateDisplay reads
        /// OriginalData without a check.
        /// </summary>
        public void SetData(DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData _TableData)
        {
            OriginalData = _TableData;
            if (OriginalData != null)
            {
                OriginalAbbr = OriginalData.Abbr;
                OriginalName = OriginalData.Name;
            }

            NameEditor.InputFieldButton.onClick.AddListener(delegate ()
            {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Rule Name", NameEditor.GetDisplayText());
                _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                _Details.Button2Details = new EventButtonDetails("Update Name", delegate { }, delegate (string _Param1)
                {
                    NameEditor.AssignValues(_Param1);
                });
                // ContentType.Name makes the TextMeshPro input field capitalise each word as the
                // user types.
                CS_DialogModule.DialogController.GetInput(_Details, true, TMPro.TMP_InputField.ContentType.Name);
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

            AbbrEditor.InputFieldButton.onClick.AddListener(delegate ()
            {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Rule Abbr", AbbrEditor.GetDisplayText());
                _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                _Details.Button2Details = new EventButtonDetails("Update Value", delegate { }, delegate (string _Param1)
                {
                    // Abbreviations typed here are stored in upper case, so "ath" becomes "ATH". A
                    // value loaded by PopulateDisplay keeps its stored case until the user edits
                    // it.
                    AbbrEditor.AssignValues(_Param1.ToUpper());
                });
                CS_DialogModule.DialogController.GetInput(_Details, true, TMPro.TMP_InputField.ContentType.Alphanumeric);
            });

            LowerLimitEditor.InputFieldButton.onClick.AddListener(delegate ()
            {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Rule Lower Limit", LowerLimitEditor.GetDisplayText());
                _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                _Details.Button2Details = new EventButtonDetails("Update Value", delegate { }, delegate (string _Param1)
                {
                    LowerLimitEditor.AssignValues(_Param1);
                });
                // IntegerNumber limits the dialog to digits and a leading minus, which
                // GetDBValueInt later reads for the limit check.
                CS_DialogModule.DialogController.GetInput(_Details, true, TMPro.TMP_InputField.ContentType.IntegerNumber);
            });

            UpperLimitEditor.InputFieldButton.onClick.AddListener(delegate ()
            {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Rule Upper Limit", UpperLimitEditor.GetDisplayText());
                _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                _Details.Button2Details = new EventButtonDetails("Update Value", delegate { }, delegate (string _Param1)
                {
                    UpperLimitEditor.AssignValues(_Param1);
                });
                CS_DialogModule.DialogController.GetInput(_Details, true, TMPro.TMP_InputField.ContentType.IntegerNumber);
            });

            // Builds two parallel lists from the ability stats: display names with "None" in
            // front, and abbreviations with "" in front. Index 0 therefore pairs "None" with an
            // empty string, and every ability sits one place later than in AbilityStatData.
            AbilitiesDropDown.SetUpDropdown(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Select(x=>x.Name).Prepend("None").ToList(),null,CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Select(x => x.Abbr).Prepend("").ToList());
        }

        #endregion

        #region Populate Functions
        protected override void PopulateDisplay()
        {
            // A duplicate gets " (Copy)" added to its name, so "Stealth" becomes "Stealth (Copy)"
            // and passes the duplicate-name check. The abbreviation is copied unchanged, so
            // ValidateData rejects the save until the user changes it.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) NameEditor.AssignValues(OriginalData.Name + " (Copy)");
            else NameEditor.AssignValues(OriginalData.Name);
            DescriptionEditor.AssignValues(OriginalData.Description);
            AbbrEditor.AssignValues(OriginalData.Abbr);
            LowerLimitEditor.AssignValues(OriginalData.LowerLimit.ToString());
            UpperLimitEditor.AssignValues(OriginalData.UpperLimit.ToString());
            // Chooses the drop-down entry that matches the stored base ability through GetIndex.
            AbilitiesDropDown.DropDownField.value = AbilitiesDropDown.GetIndex(OriginalData.BaseAbility);
        }

        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            DescriptionEditor.Clear();
            AbbrEditor.Clear();
            LowerLimitEditor.Clear();
            UpperLimitEditor.Clear();
            // Index 0 is the "None" entry added in SetData.
            AbilitiesDropDown.DropDownField.value = 0;
        }

        protected override void SetWhatIsAvailableForThisGameSet()
        {
           
        }
        #endregion

        #region Save Functions
        /// <summary>
        /// Runs the checks in order and stops at the first failure, which shows one dialog and
        /// returns false. The order is: blank name, blank abbreviation, then uniqueness for the
        /// current mode. The limit check after the chain runs in every mode once the earlier checks
        /// pass.
        /// </summary>
        protected override bool ValidateData()
        {
            if (String.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule Name cannot be blank.");
                return false;
            }
            else if (String.IsNullOrEmpty(AbbrEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Value", "Rule Abbreviation cannot be blank.");
                return false;
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                // In Add and Duplicate modes, any existing skill whose name or abbreviation
                // matches, ignoring case, is a conflict. For example, "stealth" clashes with
                // "Stealth".
                foreach (DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData _Data in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData)
                {
                    if (_Data.Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule name already exists.  Either create a new rule or change the existing one.");
                        return false;
                    }
                    if (_Data.Abbr.Equals(AbbrEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule abbreviation already exists.  Either create a new rule or change the existing one.");
                        return false;
                    }
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                // In Edit mode the record's own entry is still in the list, so a match is a
                // conflict only if the new value differs from the original, ignoring case.
                // Renaming "Stealth" to "STEALTH" passes, but renaming it to the name of a
                // different skill fails.
                foreach (DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData _Data in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData)
                {
                    if (_Data.Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase) && OriginalData != null && !OriginalData.Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule name already exists.  Either create a new rule or change the existing one.");
                        return false;
                    }
                    if (_Data.Abbr.Equals(AbbrEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase) && OriginalData != null && !OriginalData.Abbr.Equals(AbbrEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule abbreviation already exists.  Either create a new rule or change the existing one.");
                        return false;
                    }
                }
            }
            // Equal limits are allowed. A lower limit of 5 with an upper limit of 3 is rejected,
            // while 3 and 3 passes.
            if (LowerLimitEditor.GetDBValueInt() > UpperLimitEditor.GetDBValueInt())
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule lower limit cannot be greater than the upper limit.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates again before writing, so a failed check leaves the data untouched. After the
        /// changes are written the rules JSON is reloaded, and Finished receives the saved name.
        /// </summary>
        protected override void SaveData()
        {
            if (!ValidateData())
                return;

            DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData _RuleData = null;
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                // Writes into the record given to SetData instead of creating one, so the list
                // entry keeps its place until the list is sorted again.
                _RuleData = OriginalData;
                if (_RuleData != null)
                {
                    PopulateDataForSaving(_RuleData);
                    // Sorts the skill list by name before saving, because a rename can move the
                    // record out of alphabetical order.
                    CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData.OrderBy(x => x.Name).ToList();
                    CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                // Adds a new record to the list and sorts again, so the new skill lands at its
                // alphabetical place in the saved JSON.
                _RuleData = new DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData();
                PopulateDataForSaving(_RuleData);
                CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData.Add(_RuleData);
                CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData.OrderBy(x => x.Name).ToList();
                CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
            }

            // Reloads from storage in every mode, so the in-memory rules data matches what was
            // saved.
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.LoadJSON();

            Finished?.Invoke(true, _RuleData.Name);
        }

        /// <summary>
        /// Lookup is set to the abbreviation, so the two always match after a save. DrillDownSave
        /// runs from here, before SaveData saves the rules JSON.
        /// </summary>
        protected void PopulateDataForSaving(DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData _UpdateData)
        {
            _UpdateData.Name = NameEditor.GetDBValue();
            _UpdateData.Description = DescriptionEditor.GetDBValue();
            _UpdateData.Abbr = AbbrEditor.GetDBValue();
            _UpdateData.Lookup = AbbrEditor.GetDBValue();
            _UpdateData.LowerLimit = LowerLimitEditor.GetDBValueInt();
            _UpdateData.UpperLimit = UpperLimitEditor.GetDBValueInt();
            // Reads the string paired with the selected index. Given the parallel lists built in
            // SetData, "None" at index 0 maps to the empty string.
            _UpdateData.BaseAbility = AbilitiesDropDown.GetStringValueByIndex(AbilitiesDropDown.DropDownField.value);

            DrillDownSave(_UpdateData);
        }

        /// <summary>
        /// Acts only in Edit mode. A name change updates class proficiency lists, and an
        /// abbreviation change updates equipment and monster skill references. Each data set is
        /// saved after its update.
        /// </summary>
        private void DrillDownSave(DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData _UpdateData)
        {
            //Check if the Name has changed, if it has update the classes.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && OriginalData != null && OriginalName != _UpdateData.Name)
            {
                // Shows a progress box for each stage. HideProgressBox at the end runs whether or
                // not any stage ran.
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Updating Edited Skill", "Updating Classes");
                //Classes
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.Count;i++)
                {
                    // ProfSkills is a comma-separated list held as a single string, so only a whole
                    // entry is replaced. The old name "Arcana" therefore leaves a longer skill name
                    // such as "Arcana Lore" as it is.
                    if (CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData[i].ProfSkills != null && CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData[i].ProfSkills.Contains(OriginalName, StringComparison.OrdinalIgnoreCase))
                        CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData[i].ProfSkills = CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData[i].ProfSkills.ReplaceListEntryIgnoreCase(OriginalName, _UpdateData.Name);
                }

                // The class data is saved on its own, before the rules JSON is saved in SaveData.
                CS_GlobalData.GlobalDataInstance.ClassListData.SaveJSON();
            }

            // Like the rename test, this compares case-sensitively, so changing only the letter
            // case of the abbreviation still rewrites references.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && OriginalData != null && OriginalAbbr != _UpdateData.Abbr)
            {
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Updating Edited Skill", "Updating Equipment");
                //Equipment
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.Count;i++)
                {
                    // Skill advantage and disadvantage lists may be null, so each is checked
                    // before its entries are compared with the old abbreviation, ignoring case.
                    if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].SkillAdvantages != null)
                    {
                        for (int j = 0; j < CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].SkillAdvantages.Count; j++)
                            if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].SkillAdvantages[j].Equals(OriginalAbbr, StringComparison.OrdinalIgnoreCase))
                                CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].SkillAdvantages[j] = _UpdateData.Abbr.ToUpper();
                    }
                    if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].SkillDisadvantages != null)
                    {
                        for (int j = 0; j < CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].SkillDisadvantages.Count; j++)
                            if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].SkillDisadvantages[j].Equals(OriginalAbbr, StringComparison.OrdinalIgnoreCase))
                                CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].SkillDisadvantages[j] = _UpdateData.Abbr.ToUpper();
                    }
                }

                // Equipment changes are saved before the monster pass begins.
                CS_GlobalData.GlobalDataInstance.EquipmentListData.SaveJSON();

                //Monsters
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Updating Edited Skill", "Updating Monsters");
                // Each monster skill entry whose Abbr equals the old abbreviation, ignoring case,
                // gets the new abbreviation in upper case. Monsters without skill data are
                // skipped.
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData.Count; i++)
                {
                    if (CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i].SkillData != null)
                    {
                        for (int j = 0; j < CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i].SkillData.Count; j++)
                            if (CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i].SkillData[j].Abbr.Equals(OriginalAbbr, StringComparison.OrdinalIgnoreCase))
                                CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i].SkillData[j].Abbr = _UpdateData.Abbr.ToUpper();
                    }
                }

                // The monster data is saved here, so all three related data sets are written
                // before the rules JSON itself.
                CS_GlobalData.GlobalDataInstance.MonsterListData.SaveJSON();
            }

            // Closes whichever progress box was last shown.
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
        }
        #endregion
    }
}
