/*
 * Edits one ability record from the rules reference data through a panel of button-backed text
 * fields. Each field opens an input dialog and writes the entered text back into that field.
 * SetData stores the record and wires up the dialogs, and PopulateDisplay copies the record into
 * the fields. SaveData validates the fields and writes them into the record, or into a new record
 * appended to the ability list. It then saves and reloads the rules file and raises Finished with
 * the saved name. When an existing record's name or abbreviation changes, DrillDownSave rewrites
 * the matching references in classes, races, sub-races, equipment and monsters, and saves each of
 * those databases before the rules file itself is saved.
 */
using SellaTro.Data;

using System;

using UnityEngine;

using static SellaTro.CS_GlobalCollections;

namespace SellaTro
{
    /// <summary>
    /// Ability List Editor Class
    /// </summary>
    /// <remarks>
    /// Handles locking the database and editing data in the ability database.
    /// </remarks>
    public class CS_AbilitiesEditor : BC_CompendiumDataEditor
    {
        /// <summary>
        /// Record passed to SetData. In Edit mode SaveData writes the new values straight into this
        /// same object, so once PopulateDataForSaving has run, its Name and Abbr already hold the
        /// edited values.
        /// </summary>
        private DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData OriginalData = null;
        /// <summary>
        /// Snapshots of the name and abbreviation as they were when SetData ran. DrillDownSave
        /// compares against these because OriginalData has already been overwritten by then;
        /// without them the old values could not be found in the other databases.
        /// </summary>
        private string OriginalName = null;
        private string OriginalAbbr = null;

        /// <summary>
        /// Each editor below shows one value and exposes a button. SetData attaches an input dialog
        /// to that button, and GetDBValue or GetDBValueInt reads the value back during validation
        /// and saving.
        /// </summary>
        [Header("Rule Specific Fields")]

        [SerializeField]
        private CS_EditWithButton NameEditor = null;

        [SerializeField]
        private CS_EditWithButton DescriptionEditor = null;

        [SerializeField]
        private CS_EditWithButton AbbrEditor = null;

        [SerializeField]
        private CS_EditWithButton LowerLimitEditor = null;

        [SerializeField]
        private CS_EditWithButton UpperLimitEditor = null;

        /// <summary>
        /// PopulateDisplay reads OriginalData's fields directly, so this has to run before the
        /// display is filled. A null record leaves both snapshots null.
        /// </summary>
        public void SetData(DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData _TableData)
        {
            //setup the class data object
            OriginalData = _TableData;
            if (OriginalData != null)
            {
                OriginalAbbr = OriginalData.Abbr;
                OriginalName = OriginalData.Name;
            }

            // Each button opens a modal input prefilled with the field's current display text.
            // Cancel does nothing, and the confirm button passes the typed text to AssignValues.
            // The content type given to GetInput limits what can be typed; here it is name-style
            // text on a single line.
            NameEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails DetailText = new ModalPanelDetails("Change Rule Name", NameEditor.GetDisplayText());
                DetailText.Button1Details = new EventButtonDetails("Cancel", () => { });
                DetailText.Button2Details = new EventButtonDetails("Update Name", () => { }, (x) => { NameEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(DetailText, true, TMPro.TMP_InputField.ContentType.Name, TMPro.TMP_InputField.LineType.SingleLine);
            });

            // The description is the only field in this editor whose dialog accepts multi-line
            // input with newlines.
            DescriptionEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails DetailText = new ModalPanelDetails("Change Rule Description", DescriptionEditor.GetDisplayText());
                DetailText.Button1Details = new EventButtonDetails("Cancel", () => { });
                DetailText.Button2Details = new EventButtonDetails("Update Description", () => { }, (x) => { DescriptionEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(DetailText, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.MultiLineNewline);
            });

            // The abbreviation is upper-cased before it is stored in the field, so typing "dex"
            // stores "DEX". The uniqueness checks in ValidateData compare ignoring case either
            // way.
            AbbrEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails DetailText = new ModalPanelDetails("Change Rule Abbr", AbbrEditor.GetDisplayText());
                DetailText.Button1Details = new EventButtonDetails("Cancel", () => { });
                DetailText.Button2Details = new EventButtonDetails("Update Value", () => { }, (x) => { AbbrEditor.AssignValues(x.ToUpper()); });
                CS_DialogModule.DialogController.GetInput(DetailText, true, TMPro.TMP_InputField.ContentType.Alphanumeric, TMPro.TMP_InputField.LineType.SingleLine);
            });

            // Both limit dialogs accept only integers. ValidateData reads them back with
            // GetDBValueInt and rejects a lower limit that is above the upper one.
            LowerLimitEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails DetailText = new ModalPanelDetails("Change Rule Lower Limit", LowerLimitEditor.GetDisplayText());
                DetailText.Button1Details = new EventButtonDetails("Cancel", () => { });
                DetailText.Button2Details = new EventButtonDetails("Update Value", () => { }, (x) => { LowerLimitEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(DetailText, true, TMPro.TMP_InputField.ContentType.IntegerNumber, TMPro.TMP_InputField.LineType.SingleLine);
            });

            UpperLimitEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails DetailText = new ModalPanelDetails("Change Rule Upper Limit", UpperLimitEditor.GetDisplayText());
                DetailText.Button1Details = new EventButtonDetails("Cancel", () => { });
                DetailText.Button2Details = new EventButtonDetails("Update Value", () => { }, (x) => { UpperLimitEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(DetailText, true, TMPro.TMP_InputField.ContentType.IntegerNumber, TMPro.TMP_InputField.LineType.SingleLine);
            });
        }

        /// <summary>
        /// In Duplicate mode the name gets a " (Copy)" suffix, so Strength becomes Strength (Copy)
        /// and does not clash with its source. The abbreviation is copied unchanged, so
        /// ValidateData rejects the duplicate until the abbreviation is also changed.
        /// </summary>
        protected override void PopulateDisplay()
        {
            if (EditMode == ENUM_EditMode.Duplicate)
            {
                NameEditor.AssignValues(OriginalData.Name + " (Copy)");
            }
            else
            {
                NameEditor.AssignValues(OriginalData.Name);
            }
            DescriptionEditor.AssignValues(OriginalData.Description);
            AbbrEditor.AssignValues(OriginalData.Abbr);
            // The integer limits are converted to text because AssignValues takes a string here.
            LowerLimitEditor.AssignValues(OriginalData.LowerLimit.ToString());
            UpperLimitEditor.AssignValues(OriginalData.UpperLimit.ToString());
        }

        /// <summary>
        /// Empties all five fields; the stored record and the name and abbreviation snapshots are
        /// left as they are.
        /// </summary>
        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            DescriptionEditor.Clear();
            AbbrEditor.Clear();
            LowerLimitEditor.Clear();
            UpperLimitEditor.Clear();
        }

        /// <summary>
        /// Empty override: this editor changes no field availability per game set.
        /// </summary>
        protected override void SetWhatIsAvailableForThisGameSet()
        {
            return;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows one information
        /// dialog and returns false. A blank name or abbreviation is checked first, then clashes
        /// against the ability list, then the limit range.
        /// </summary>
        protected override bool ValidateData()
        {
            //check you've at least entered a name
            if (String.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule Name cannot be blank.", 0f);
                return false;
            }

            //check you've at least entered an abbreviation
            if (String.IsNullOrEmpty(AbbrEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Value", "Rule Abbreviation cannot be blank.", 0f);
                return false;
            }

            // For a new or duplicated record every existing entry counts, including the one being
            // copied. Names and abbreviations are compared ignoring case, so "str" clashes with
            // "STR".
            if (EditMode == ENUM_EditMode.Add || EditMode == ENUM_EditMode.Duplicate)
            {
                foreach (var item in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData)
                {
                    //check for a name clash that isn't this record
                    if (item.Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule name already exists.  Either create a new rule or change the existing one.", 0f);
                        return false;
                    }
                    //check for an abbr clash that isn't this record
                    if (item.Abbr.Equals(AbbrEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule abbreviation already exists.  Either create a new rule or change the existing one.", 0f);
                        return false;
                    }
                }
            }
            else if (EditMode == ENUM_EditMode.Edit)
            {
                // When editing, a match is an error only if the edited value differs from the
                // record's original value ignoring case. Keeping the name, or changing only its
                // case, passes even though the record matches itself. Renaming Strength to an
                // existing Dexterity fails. With OriginalData null, no clash is reported.
                foreach (var item in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData)
                {
                    //check for a name clash that isn't this record
                    if (item.Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase) && (OriginalData != null && !OriginalData.Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))) 
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule name already exists.  Either create a new rule or change the existing one.", 0f);
                        return false;
                    }
                    //check for an abbr clash that isn't this record
                    if (item.Abbr.Equals(AbbrEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase) && (OriginalData != null && !OriginalData.Abbr.Equals(AbbrEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase)))
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule abbreviation already exists.  Either create a new rule or change the existing one.", 0f);
                        return false;
                    }
                }
            }

            //check the lower limit isn't greater than the upper limit
            if (LowerLimitEditor.GetDBValueInt() > UpperLimitEditor.GetDBValueInt())
            {
                // Equal limits pass: lower 3 with upper 3 is accepted, while lower 20 with upper 3
                // ends up here.
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule lower limit cannot be greater than the upper limit.", 0f);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing if validation fails, so the record, the files and the Finished event are
        /// untouched. Edit overwrites OriginalData in place, while Add and Duplicate build a fresh
        /// record and append it to the ability list. Either way the rules file is saved and then
        /// reloaded, and Finished receives true with the saved name.
        /// </summary>
        protected override void SaveData()
        {
            //validate
            if (!ValidateData()) return;

            //add the data to the list!
            DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData TempData = null;

            //update or add new
            if (EditMode == ENUM_EditMode.Edit)
            {
                // TempData is the same object as OriginalData, so the values land in the record
                // already held in the ability list.
                TempData = OriginalData;

                if (TempData != null)
                {
                    //update the values
                    PopulateDataForSaving(TempData);

                    //save the file!
                    CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
                }
            }
            else if (EditMode == ENUM_EditMode.Add || EditMode == ENUM_EditMode.Duplicate)
            {
                //create a new record
                TempData = new DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData();

                //update the values
                PopulateDataForSaving(TempData);

                //add the record
                CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Add(TempData);

                //save the file!
                CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
            }

            //force reload
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.LoadJSON();

            //send the event indicating we are done and pass back the new value
            Finished?.Invoke(true, TempData.Name);
        }

        /// <summary>
        /// Copies every field editor into the record, setting Lookup to the abbreviation so the two
        /// are equal on save. DrillDownSave runs only in Edit mode, after the new values are in the
        /// record, because it compares them against the snapshots taken in SetData.
        /// </summary>
        protected void PopulateDataForSaving(DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData _UpdateData)
        {
            //update the record
            _UpdateData.Name = NameEditor.GetDBValue();
            _UpdateData.Description = DescriptionEditor.GetDBValue();
            _UpdateData.Abbr = AbbrEditor.GetDBValue();
            _UpdateData.Lookup = AbbrEditor.GetDBValue();
            _UpdateData.LowerLimit = LowerLimitEditor.GetDBValueInt();
            _UpdateData.UpperLimit = UpperLimitEditor.GetDBValueInt();

            //check for downstream updates
            if (EditMode == ENUM_EditMode.Edit) DrillDownSave(_UpdateData);
        }

        /// <summary>
        /// Names are replaced ignoring case, as a whole entry of the classes' comma-separated saving
        /// throw lists and as a whole word inside the free text of races and sub-races.
        /// Abbreviations are replaced only where a list entry matches exactly,
        /// in equipment and monsters, and the new value is stored in upper case. Each database is
        /// saved once after its own pass. The name and abbreviation comparisons are case-sensitive,
        /// so a change in case alone still triggers the pass.
        /// </summary>
        private void DrillDownSave(DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData _UpdateData)
        {
            //1. if the name or the abbreviation have change then we need to check the downstream databases

            if (OriginalData != null && OriginalName != _UpdateData.Name)
            {
                // The progress box text is replaced at each stage, so the user sees which database
                // is being rewritten. It is hidden only at the end of the method.
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Updating Edited Skill", "Updating Classes");

                // The case-insensitive Contains test is a substring pre-filter and can match more
                // text than the replacement touches. The replace call decides what actually
                // changes.
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.Count; i++)
                {
                    //Check the saving throw list which uses the names not the abbreviations
                    if (CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData[i].ProfSaves != null && CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData[i].ProfSaves.Contains(OriginalName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Only a whole entry of the comma-separated list is replaced, so other text
                        // that contains the old name (an "In" inside "INT") is left as it is.
                        CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData[i].ProfSaves = CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData[i].ProfSaves.ReplaceListEntryIgnoreCase(OriginalName, _UpdateData.Name);
                    }
                }
                // Classes are written out before races are touched, so the class changes are
                // already saved if a later stage fails.
                CS_GlobalData.GlobalDataInstance.ClassListData.SaveJSON();

                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Updating Edited Skill", "Updating Races");

                // A null increase field is skipped; any field that contains the old name anywhere
                // is passed to the replacement.
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData.Count; i++)
                {
                    //Check the ability score increase list which uses the names not the abbreviations
                    if (CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData[i].AbilityScoreIncrease != null && CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData[i].AbilityScoreIncrease.Contains(OriginalName, StringComparison.OrdinalIgnoreCase))
                    {
                        // The field is free text, so only the old name as a whole word is replaced.
                        CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData[i].AbilityScoreIncrease = CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData[i].AbilityScoreIncrease.ReplaceWordIgnoreCase(OriginalName, _UpdateData.Name);
                    }
                }
                CS_GlobalData.GlobalDataInstance.RaceListData.SaveJSON();

                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Updating Edited Skill", "Updating Sub Races");

                // Sub-races use the same null check, filter and replacement as races.
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.SubRaceListData.SubRacesJSON.SubRaceData.Count; i++)
                {
                    //Check the ability score increase list which uses the names not the abbreviations
                    if(CS_GlobalData.GlobalDataInstance.SubRaceListData.SubRacesJSON.SubRaceData[i].AbilityScoreIncrease != null && CS_GlobalData.GlobalDataInstance.SubRaceListData.SubRacesJSON.SubRaceData[i].AbilityScoreIncrease.Contains(OriginalName, StringComparison.OrdinalIgnoreCase))
                    {
                        CS_GlobalData.GlobalDataInstance.SubRaceListData.SubRacesJSON.SubRaceData[i].AbilityScoreIncrease = CS_GlobalData.GlobalDataInstance.SubRaceListData.SubRacesJSON.SubRaceData[i].AbilityScoreIncrease.ReplaceWordIgnoreCase(OriginalName, _UpdateData.Name);
                    }
                }
                CS_GlobalData.GlobalDataInstance.SubRaceListData.SaveJSON();
            }

            // The abbreviation pass is independent of the name pass. A change to both runs through
            // all five databases, and a change to neither still reaches HideProgressBox.
            if (OriginalData != null && OriginalAbbr != _UpdateData.Abbr)
            {
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Updating Edited Skill", "Updating Equipment");

                // Each equipment entry has four places that can hold an abbreviation: the ability
                // list, the advantage and disadvantage lists, and the string values of each
                // modifier stack entry. Null collections are skipped, and matches are overwritten
                // in place, so "str" becomes "DEX" when STR is renamed to Dex.
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.Count; i++)
                {
                    //Check the ability list
                    if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].Ability != null)
                    {
                        for (int j = 0; j < CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].Ability.Count; j++)
                        {
                            if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].Ability[j].Equals(OriginalAbbr, StringComparison.OrdinalIgnoreCase))
                            {
                                CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].Ability[j] = _UpdateData.Abbr.ToUpper();
                            }
                        }
                    }

                    //Check the ability Advantages list
                    if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].AbilityAdvantages != null)
                    {
                        for (int j = 0; j < CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].AbilityAdvantages.Count; j++)
                        {
                            if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].AbilityAdvantages[j].Equals(OriginalAbbr, StringComparison.OrdinalIgnoreCase))
                            {
                                CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].AbilityAdvantages[j] = _UpdateData.Abbr.ToUpper();
                            }
                        }
                    }

                    //Check the ability Disadvantages list
                    if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].AbilityDisadvantages != null)
                    {
                        for (int j = 0; j < CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].AbilityDisadvantages.Count; j++)
                        {
                            if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].AbilityDisadvantages[j].Equals(OriginalAbbr, StringComparison.OrdinalIgnoreCase))
                            {
                                CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].AbilityDisadvantages[j] = _UpdateData.Abbr.ToUpper();
                            }
                        }
                    }

                    //Check the ability Modifiers stack
                    if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].ModStackData != null)
                    {
                        for (int j = 0; j < CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].ModStackData.Count; j++)
                        {
                            if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].ModStackData[j].StringValues != null)
                            {
                                // StringValues is an array, so it is walked by Length and updated
                                // by index.
                                for (int z = 0; z < CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].ModStackData[j].StringValues.Length; z++)
                                {
                                    if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].ModStackData[j].StringValues[z].Equals(OriginalAbbr, StringComparison.OrdinalIgnoreCase))
                                    {
                                        CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].ModStackData[j].StringValues[z] = _UpdateData.Abbr.ToUpper();
                                    }
                                }
                            }
                        }
                    }
                }
                // Equipment is saved once, after all of its entries have been updated.
                CS_GlobalData.GlobalDataInstance.EquipmentListData.SaveJSON();

                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Updating Edited Skill", "Updating Monsters");

                // Monsters keep the abbreviation in the Abbr field of their ability and saving
                // throw entries. These are compared ignoring case and set to the upper-cased new
                // value.
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData.Count; i++)
                {
                    //Check the ability AbilityData
                    if (CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i].AbilityData != null)
                    {
                        for (int j = 0; j < CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i].AbilityData.Count; j++)
                        {
                            if (CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i].AbilityData[j].Abbr.Equals(OriginalAbbr, StringComparison.OrdinalIgnoreCase))
                            {
                                CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i].AbilityData[j].Abbr = _UpdateData.Abbr.ToUpper();
                            }
                        }
                    }

                    //Check the ability SaveData
                    if (CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i].SaveData != null)
                    {
                        for (int j = 0; j < CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i].SaveData.Count; j++)
                        {
                            if (CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i].SaveData[j].Abbr.Equals(OriginalAbbr, StringComparison.OrdinalIgnoreCase))
                            {
                                CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i].SaveData[j].Abbr = _UpdateData.Abbr.ToUpper();
                            }
                        }
                    }
                }
                CS_GlobalData.GlobalDataInstance.MonsterListData.SaveJSON();
            }

            // Hides the progress box whether or not either pass ran.
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
        }
    }
}
