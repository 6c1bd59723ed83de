/*
 * Edits one enhancement record through inspector-assigned controls. SetData stores the record,
 * fills every dropdown from the global rules, race and sub-race data, and wires each field's
 * button to the shared dialog controllers. PopulateDisplay copies the stored record into the
 * controls, and ClearDisplay resets them to defaults. SaveData validates the controls, then writes
 * them into the stored record (Edit) or into a new one (Add or Duplicate). It saves and reloads
 * the enhancement and class-enhancement JSON and reports the saved name through Finished. SetData
 * must run before PopulateDisplay, because that method reads OriginalData and looks values up in
 * the dropdown options built there.
 */
using SellaTro.Data;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Fills, resets, validates and saves a single enhancement record. SourceText, SourceID,
    /// EditMode and the Finished callback come from the base editor.
    /// </summary>
    public class CS_EnhancementEditor : BC_CompendiumDataEditor
    {
        //**********************************************************
        //Class Members
        //**********************************************************
        private DS_EnhancementsJSON.DS_EnhancementsData OriginalData = null;

        //**********************************************************
        //Overriden Routines
        //**********************************************************
        public void SetData(DS_EnhancementsJSON.DS_EnhancementsData _TableData)
        {
            OriginalData = _TableData;

            // The source picker returns a list. Only its first entry is kept, as both the shown
            // text and SourceID. An empty list leaves the current source untouched.
            SourceButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> lPanelDetails = new("Source Compendium", "Source Compendium");
                lPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close", (x) =>
                {

                });

                lPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source", (_Source) =>
                {
                    if (_Source.Count > 0)
                    {
                        SourceText.text = _Source[0].DisplayStyle;
                        SourceID = _Source[0].Lookup;
                    }
                });
                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(lPanelDetails, false);
            });

            // Text fields go through the shared input dialog. The typed value arrives in the
            // second button's text callback and is written with AssignValues, while Cancel does
            // nothing.
            NameEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails lPanelDetails = new("Change Enhancement Name", NameEditor.GetDisplayText());
                lPanelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
                {

                });

                lPanelDetails.Button2Details = new EventButtonDetails("Update Name", () =>
                {

                }, (x) =>
                {
                    NameEditor.AssignValues(x);
                });
                CS_DialogModule.DialogController.GetInput(lPanelDetails);
            });

            // Each option carries the integer of its enhancement type. Saving casts the selected
            // option's value back to the enum, so reordering these labels keeps the mapping as
            // long as labels and values stay paired.
            TypeEditor.SetUpDropdown(new List<string> { "None", "Class Feature", "Trait", "Feat" }, null, null, new List<int> { (int)CS_GlobalCollections.ENUM_EnhancementType.None, (int)CS_GlobalCollections.ENUM_EnhancementType.ClassFeature, (int)CS_GlobalCollections.ENUM_EnhancementType.Trait, (int)CS_GlobalCollections.ENUM_EnhancementType.Feat });

            // Shown names and stored values are the same name-sorted race names, led by a
            // placeholder whose value is an empty string. Index 0 therefore means no race
            // requirement and saves as "".
            RaceEditor.SetUpDropdown(CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData.OrderBy(_RaceList => _RaceList.Name).Select(_RaceList => _RaceList.Name).Prepend("No Race Requirement").ToList(), null, CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData.OrderBy(_RaceList => _RaceList.Name).Select(_RaceList => _RaceList.Name).Prepend("").ToList());
            // Changing the race rebuilds the sub-race options to those whose BaseRace equals the
            // chosen race name. For example, a race with two sub-races gives three options, where
            // index 0 is the placeholder and saves "".
            RaceEditor.DropDownField.onValueChanged.AddListener((_Index) =>
            {
                if (_Index <= 0)
                {
                    // With no race chosen, the sub-race list is emptied entirely rather than
                    // reduced to its placeholder.
                    SubRaceEditor.DropDownField.ClearOptions();
                }
                else
                {
                    SubRaceEditor.SetUpDropdown(
                        CS_GlobalData.GlobalDataInstance.SubRaceListData.SubRacesJSON.SubRaceData
                            .Where(_SubRaceList => _SubRaceList.BaseRace == RaceEditor.GetStringValueByIndex(_Index))
                            .OrderBy(_SubRaceList => _SubRaceList.Name)
                            .Select(_SubRaceList => _SubRaceList.Name)
                            .Prepend("No Sub-Race Requirement").ToList(),
                        null,
                        CS_GlobalData.GlobalDataInstance.SubRaceListData.SubRacesJSON.SubRaceData
                            .Where(_SubRaceList => _SubRaceList.BaseRace == RaceEditor.GetStringValueByIndex(_Index))
                            .OrderBy(_SubRaceList => _SubRaceList.Name)
                            .Select(_SubRaceList => _SubRaceList.Name)
                            .Prepend("").ToList());
                    // Resetting to 0 stops the index of a sub-race from the previous race from
                    // staying selected in the new list.
                    SubRaceEditor.DropDownField.value = 0;
                }

            });
            // Opens the race picker preselected with the current race name.
            RaceEditor.DropDownFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<DS_RacesJSON.DS_RaceData>> lPanelDetails = new("Race Selection", "Races");
                lPanelDetails.Button1Details = new EventButtonDetails<UnityAction<DS_RacesJSON.DS_RaceData>>("Close", (_) =>
                {

                });

                lPanelDetails.Button2Details = new EventButtonDetails<UnityAction<DS_RacesJSON.DS_RaceData>>("Choose Race", (x) =>
                {
                    // A null pick does nothing, and a pick matching the current name skips the
                    // assignment. A name missing from the options falls back to index 0, the
                    // no-requirement entry. Any real change fires the race listener above and so
                    // rebuilds the sub-races.
                    if (x == null) return;
                    if (x.Name != RaceEditor.GetStringValueByIndex(RaceEditor.DropDownField.value))
                        RaceEditor.DropDownField.value = RaceEditor.GetIndex(x.Name) == -1 ? 0 : RaceEditor.GetIndex(x.Name);
                });

                CS_DialogGameModule.DialogController.RaceBuilderDialog(lPanelDetails, false, RaceEditor.GetStringValueByIndex(RaceEditor.DropDownField.value));
            });

            // Starts with only the placeholder so the sub-race dropdown is usable before any race
            // is chosen. The race listener replaces this list later.
            SubRaceEditor.SetUpDropdown(new List<string> { "No Sub-Race Requirement" }, null, new List<string> { "" });
            SubRaceEditor.DropDownFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<DS_SubRacesJSON.DS_SubRaceData>> lPanelDetails = new("Sub-Race Selection", "Sub-Races");
                lPanelDetails.Button1Details = new EventButtonDetails<UnityAction<DS_SubRacesJSON.DS_SubRaceData>>("Close", (x) =>
                {

                });

                lPanelDetails.Button2Details = new EventButtonDetails<UnityAction<DS_SubRacesJSON.DS_SubRaceData>>("Choose Sub-Race", (x) =>
                {
                    // Same rule as the race picker: null is ignored, an unchanged name is skipped,
                    // and an unknown name selects index 0.
                    if (x == null) return;
                    if (x.Name != SubRaceEditor.GetStringValueByIndex(SubRaceEditor.DropDownField.value))
                        SubRaceEditor.DropDownField.value = SubRaceEditor.GetIndex(x.Name) == -1 ? 0 : SubRaceEditor.GetIndex(x.Name);
                });

                // The picker receives both the current sub-race and the currently selected race
                // name.
                CS_DialogGameModule.DialogController.SubRaceBuilderDialog(lPanelDetails, false, SubRaceEditor.GetStringValueByIndex(SubRaceEditor.DropDownField.value), RaceEditor.GetStringValueByIndex(RaceEditor.DropDownField.value));
            });

            OtherRequirementsEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails lPanelDetails = new("Change Other Requirements", OtherRequirementsEditor.GetDisplayText());
                lPanelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
                {

                });

                lPanelDetails.Button2Details = new EventButtonDetails("Update Req", () =>
                {

                }, (x) =>
                {
                    OtherRequirementsEditor.AssignValues(x);
                });
                // Requirements and description accept multi-line text, unlike the name and range
                // detail fields.
                CS_DialogModule.DialogController.GetInput(lPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // Integer fields use the quick number dialog, limited to 0 through 500 and seeded with
            // the field's current value. The chosen number is stored as text and read back with
            // GetDBValueInt when saving.
            StartingUsesMaxEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<int>> lPanelDetails = new("", "How many starting uses does this have?");
                lPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", (_PlayerCount) =>
                {
                    StartingUsesMaxEditor.AssignValues(_PlayerCount.ToString());
                });
                CS_DialogModule.DialogController.GetQuickInt(lPanelDetails, 0, 500, StartingUsesMaxEditor.GetDBValueInt());
            });

            // Reset triggers show their Name but store their Lookup, with "" for the leading
            // no-trigger entry.
            UsesResetTriggerEditor.SetUpDropdown(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ResetTriggers.Select(_ResetTriggers => _ResetTriggers.Name).Prepend("No Reset Trigger").ToList(), null, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ResetTriggers.Select(_ResetTriggers => _ResetTriggers.Lookup).Prepend("").ToList());

            // Values run opposite to positions: index 0, Passive, carries 1 and index 1, Active,
            // carries 0. IsPassive true maps to value 1, which is index 0.
            PassiveActiveDropDown.SetUpDropdown(new List<string> { "Passive Enhancement", "Active Enhancement" }, null, null, new List<int> { 1, 0 });

            // The title appends the MainCommonAttributes entry at position 28, so that collection
            // must have an entry there when SetData runs.
            RangeDetailEditor.SetTitleText($"Range Detail ({CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28]}):");
            RangeDetailEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails lPanelDetails = new("Change Range Detail", RangeDetailEditor.GetDisplayText());
                lPanelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
                {

                });

                lPanelDetails.Button2Details = new EventButtonDetails("Update Range", () =>
                {

                }, (x) =>
                {
                    RangeDetailEditor.AssignValues(x);
                });
                CS_DialogModule.DialogController.GetInput(lPanelDetails);
            });

            DescriptionEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails lPanelDetails = new("Change Enhancement Description", DescriptionEditor.GetDisplayText());
                lPanelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
                {

                });

                lPanelDetails.Button2Details = new EventButtonDetails("Update Description", () =>
                {

                }, (x) =>
                {
                    DescriptionEditor.AssignValues(x);
                });
                CS_DialogModule.DialogController.GetInput(lPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // AOE type, ray and effect lists show Detail and store ID, each led by an entry with
            // value 0 meaning none. SetAreaOfEffectType treats index 0 as no area of effect.
            AreaOfEffectTypeDropDown.SetUpDropdown(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOETypes.Select(_AOETypes => _AOETypes.Detail).Prepend("No Area of Effect").ToList(), null, null, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOETypes.Select(_AOETypes => _AOETypes.ID).Prepend(0).ToList());
            // Every change of AOE type re-applies the enable-or-reset rule to the dependent AOE
            // fields.
            AreaOfEffectTypeDropDown.DropDownField.onValueChanged.AddListener((_Index) =>
            {
                SetAreaOfEffectType(_Index);
            });

            AOETargetsEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<int>> lPanelDetails = new("", "How many targets can this enhancement have?");
                lPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", (_PlayerCount) =>
                {
                    AOETargetsEditor.AssignValues(_PlayerCount.ToString());
                });
                CS_DialogModule.DialogController.GetQuickInt(lPanelDetails, 0, 500, AOETargetsEditor.GetDBValueInt());
            });

            AOERangeEditor.SetTitleText($"Range ({CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28]}):");
            AOERangeEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<int>> lPanelDetails = new("", "What is the range of this enhancement?");
                lPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", (_PlayerCount) =>
                {
                    AOERangeEditor.AssignValues(_PlayerCount.ToString());
                });
                CS_DialogModule.DialogController.GetQuickInt(lPanelDetails, 0, 500, AOERangeEditor.GetDBValueInt());
            });

            AOESizeXEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<int>> lPanelDetails = new("", "What is the width (X) of this enhancement?");
                lPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", (_PlayerCount) =>
                {
                    AOESizeXEditor.AssignValues(_PlayerCount.ToString());
                });
                CS_DialogModule.DialogController.GetQuickInt(lPanelDetails, 0, 500, AOESizeXEditor.GetDBValueInt());
            });

            AOESizeYEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<int>> lPanelDetails = new("", "What is the length (Y) of this enhancement?");
                lPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", (_PlayerCount) =>
                {
                    AOESizeYEditor.AssignValues(_PlayerCount.ToString());
                });
                CS_DialogModule.DialogController.GetQuickInt(lPanelDetails, 0, 500, AOESizeYEditor.GetDBValueInt());
            });

            AOESizeZEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<int>> lPanelDetails = new("", "What is the height (Z) of this enhancement?");
                lPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", (_PlayerCount) =>
                {
                    AOESizeZEditor.AssignValues(_PlayerCount.ToString());
                });
                CS_DialogModule.DialogController.GetQuickInt(lPanelDetails, 0, 500, AOESizeZEditor.GetDBValueInt());
            });

            AOERayTypeDropDown.SetUpDropdown(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOERays.Select(_AOERays => _AOERays.Detail).Prepend("No Ray").ToList(), null, null, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOERays.Select(_AOERays => _AOERays.ID).Prepend(0).ToList());

            AOEEffectTypeDropDown.SetUpDropdown(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOEEffects.Select(_AOEEffects => _AOEEffects.Detail).Prepend("No Effect").ToList(), null, null, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOEEffects.Select(_AOEEffects => _AOEEffects.ID).Prepend(0).ToList());
        }

        /// <summary>
        /// Copies OriginalData into the controls, mapping each stored value to a dropdown index
        /// with GetIndex. Race is set before sub-race, so when the race index changes its listener
        /// has already rebuilt the sub-race options before the sub-race name is looked up.
        /// </summary>
        protected override void PopulateDisplay()
        {
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID; 
            // Duplicate mode appends " (Copy)" so the new name does not match the original in
            // ValidateData's Add/Duplicate name check.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
                NameEditor.AssignValues(OriginalData.Name + " (Copy)");
            else
                NameEditor.AssignValues(OriginalData.Name);

            TypeEditor.DropDownField.value = TypeEditor.GetIndex((int)OriginalData.EnhancementType);
            MultiUseQtyEditor.isOn = OriginalData.MultiUseQty;
            RaceEditor.DropDownField.value = RaceEditor.GetIndex(OriginalData.RaceRequirements);
            SubRaceEditor.DropDownField.value = SubRaceEditor.GetIndex(OriginalData.SubRaceRequirements);
            OtherRequirementsEditor.AssignValues(OriginalData.OtherRequirements);
            StartingUsesMaxEditor.AssignValues(OriginalData.StartingUsesMax.ToString());
            UsesResetTriggerEditor.DropDownField.value = UsesResetTriggerEditor.GetIndex(OriginalData.UsesReset);
            // IsPassive true looks up value 1 and false looks up value 0, matching the inverted
            // option values set in SetData.
            PassiveActiveDropDown.DropDownField.value = PassiveActiveDropDown.GetIndex(OriginalData.IsPassive ? 1 : 0);
            RangeDetailEditor.AssignValues(OriginalData.Range);
            // Changing the AOE type can fire SetAreaOfEffectType, which zeroes the AOE fields when
            // the type is none. The stored values are assigned after this line, so that reset does
            // not overwrite them.
            AreaOfEffectTypeDropDown.DropDownField.value = AreaOfEffectTypeDropDown.GetIndex(OriginalData.AOE.Type);
            AOETargetsEditor.AssignValues(OriginalData.AOE.Targets.ToString());
            AOERangeEditor.AssignValues(OriginalData.AOE.Range.ToString());
            AOESizeXEditor.AssignValues(OriginalData.AOE.Size.x.ToString());
            AOESizeYEditor.AssignValues(OriginalData.AOE.Size.y.ToString());
            AOESizeZEditor.AssignValues(OriginalData.AOE.Size.z.ToString());
            AOERayTypeDropDown.DropDownField.value = AOERayTypeDropDown.GetIndex(OriginalData.AOE.Ray);
            AOEEffectTypeDropDown.DropDownField.value = AOEEffectTypeDropDown.GetIndex(OriginalData.AOE.Effect);
            DescriptionEditor.AssignValues(OriginalData.Description);

            // A Unity dropdown raises onValueChanged only when its value actually changes, so the
            // enable state is applied explicitly here. With type index 0 this also zeroes the AOE
            // fields just loaded.
            SetAreaOfEffectType(AreaOfEffectTypeDropDown.DropDownField.value);
        }

        /// <summary>
        /// Resets every control to its empty state. For most dropdowns index 0 is the placeholder
        /// or None entry.
        /// </summary>
        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            TypeEditor.DropDownField.value = 0;
            MultiUseQtyEditor.isOn = false;
            // When this changes the race index, the race listener runs and empties the sub-race
            // options before the sub-race is reset.
            RaceEditor.DropDownField.value = 0;
            SubRaceEditor.DropDownField.value = 0;
            OtherRequirementsEditor.Clear();
            StartingUsesMaxEditor.AssignValues("0");
            UsesResetTriggerEditor.DropDownField.value = 0;
            // Index 1 is Active (value 1 is at index 0), so a cleared form defaults to an active
            // enhancement.
            PassiveActiveDropDown.DropDownField.value = 1;
            RangeDetailEditor.Clear();
            // If the index changes to 0, the AOE listener disables the dependent AOE controls as
            // well as zeroing them.
            AreaOfEffectTypeDropDown.DropDownField.value = 0;
            AOETargetsEditor.AssignValues("0");
            AOERangeEditor.AssignValues("0");
            AOESizeXEditor.AssignValues("0");
            AOESizeYEditor.AssignValues("0");
            AOESizeZEditor.AssignValues("0");
            AOERayTypeDropDown.DropDownField.value = 0;
            AOEEffectTypeDropDown.DropDownField.value = 0;
            DescriptionEditor.Clear();
            ActionScriptEditor.Clear();
        }

        protected override void SetWhatIsAvailableForThisGameSet()
        {

        }

        /// <summary>
        /// Rejects a blank name, and a name that already exists unless it is the name of the record
        /// being edited. Each failure shows an information box and returns false, which stops
        /// SaveData.
        /// </summary>
        protected override bool ValidateData()
        {
            if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Enhancement", "Enhancement Name cannot be blank.");
                return false;
            }
            else if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) && CS_GlobalData.GlobalDataInstance.EnhancementListData.GetEnhancementByName(NameEditor.GetDBValue()) != null)
            {
                // In Add and Duplicate modes, any enhancement the lookup finds under this name
                // blocks the save.
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Enhancement", "Enhancement name already exists.  Either create a new enhancement or change the existing one.");
                return false;
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && CS_GlobalData.GlobalDataInstance.EnhancementListData.GetEnhancementByName(NameEditor.GetDBValue()) != null && OriginalData != null && !OriginalData.Name.Equals(NameEditor.GetDBValue(), System.StringComparison.OrdinalIgnoreCase))
            { //If the name is being edited and that name already exists in the data when it doesn't originally, stop the save.
                // The original-name comparison ignores case, so saving without renaming, or
                // changing only letter case, passes this check.
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Enhancement", "Enhancement name already exists.  Either create a new enhancement or change the existing one.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves only after ValidateData passes. Edit writes into the existing record; Add and
        /// Duplicate append a new one. Both paths then save and reload the enhancement and
        /// class-enhancement data.
        /// </summary>
        protected override void SaveData()
        {
            if (!ValidateData())
                return;

            DS_EnhancementsJSON.DS_EnhancementsData lRecord = null;

            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                // Edit updates the object held in OriginalData in place, so it is not added to the
                // enhancement list again. If OriginalData is null, nothing is written or saved.
                lRecord = OriginalData;

                if (lRecord != null)
                {
                    PopulateDataForSaving(lRecord);

                    CS_GlobalData.GlobalDataInstance.EnhancementListData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                // Add and Duplicate build a fresh record and append it to the enhancement list.
                // The class-enhancement data is then rebuilt again now that the record is in the
                // list, and both files are saved.
                lRecord = new DS_EnhancementsJSON.DS_EnhancementsData();
                PopulateDataForSaving(lRecord);
                CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.Add(lRecord);
                CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.RebuildClassEnhancements();
                CS_GlobalData.GlobalDataInstance.EnhancementListData.SaveJSON();
                CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.SaveJSON();
            }

            // Reloading runs in every mode once validation has passed.
            CS_GlobalData.GlobalDataInstance.EnhancementListData.LoadJSON();
            CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.LoadJSON();

            // Reports success and the saved record's name to whatever is subscribed to Finished.
            Finished?.Invoke(true, lRecord.Name);
        }

        /// <summary>
        /// Reads each control back into the given record, mirroring PopulateDisplay. Dropdowns
        /// return the value attached to the selected option, and numeric fields are parsed with
        /// GetDBValueInt. For example, with race index 0 selected, RaceRequirements becomes "".
        /// </summary>
        protected void PopulateDataForSaving(DS_EnhancementsJSON.DS_EnhancementsData _UpdateData)
        {
            _UpdateData.Name = NameEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            // The dropdown value, not its index, becomes the enum. Selecting "Trait" stores
            // ENUM_EnhancementType.Trait.
            _UpdateData.EnhancementType = (CS_GlobalCollections.ENUM_EnhancementType)TypeEditor.GetIntValueByIndex(TypeEditor.DropDownField.value);
            _UpdateData.MultiUseQty = MultiUseQtyEditor.isOn;
            _UpdateData.RaceRequirements = RaceEditor.GetStringValueByIndex(RaceEditor.DropDownField.value);
            _UpdateData.SubRaceRequirements = SubRaceEditor.GetStringValueByIndex(SubRaceEditor.DropDownField.value);
            _UpdateData.OtherRequirements = OtherRequirementsEditor.GetDBValue();
            _UpdateData.StartingUsesMax = StartingUsesMaxEditor.GetDBValueInt();
            _UpdateData.UsesReset = UsesResetTriggerEditor.GetStringValueByIndex(UsesResetTriggerEditor.DropDownField.value);
            // Index 0 (Passive) yields value 1 and so IsPassive true; index 1 (Active) yields 0
            // and so false.
            _UpdateData.IsPassive = PassiveActiveDropDown.GetIntValueByIndex(PassiveActiveDropDown.DropDownField.value) == 1;
            _UpdateData.Range = RangeDetailEditor.GetDBValue();
            // With no area of effect, SetAreaOfEffectType has already zeroed the fields below, so
            // they all save as 0.
            _UpdateData.AOE.Type = AreaOfEffectTypeDropDown.GetIntValueByIndex(AreaOfEffectTypeDropDown.DropDownField.value);
            _UpdateData.AOE.Targets = AOETargetsEditor.GetDBValueInt();
            _UpdateData.AOE.Range = AOERangeEditor.GetDBValueInt();
            _UpdateData.AOE.Size.x = AOESizeXEditor.GetDBValueInt();
            _UpdateData.AOE.Size.y = AOESizeYEditor.GetDBValueInt();
            _UpdateData.AOE.Size.z = AOESizeZEditor.GetDBValueInt();
            _UpdateData.AOE.Ray = AOERayTypeDropDown.GetIntValueByIndex(AOERayTypeDropDown.DropDownField.value);
            _UpdateData.AOE.Effect = AOEEffectTypeDropDown.GetIntValueByIndex(AOEEffectTypeDropDown.DropDownField.value);
            _UpdateData.Description = DescriptionEditor.GetDBValue();

            // Class-enhancement data is rebuilt after every field is written. Add and Duplicate
            // call the rebuild once more after the record is appended.
            CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.RebuildClassEnhancements();
        }

        /// <summary>
        /// An index of 0 or less disables every AOE control and sets targets, range, size, ray and
        /// effect to 0. Any other index only re-enables them and keeps their current values. Values
        /// cleared by choosing none stay at 0 when another type is picked.
        /// </summary>
        private void SetAreaOfEffectType(int _Index)
        {
            if (_Index <= 0)
            {
                AOETargetsEditor.SetEnabled(false);
                AOERangeEditor.SetEnabled(false);
                AOESizeXEditor.SetEnabled(false);
                AOESizeYEditor.SetEnabled(false);
                AOESizeZEditor.SetEnabled(false);
                AOERayTypeDropDown.SetEnabled(false);
                AOEEffectTypeDropDown.SetEnabled(false);

                AOETargetsEditor.AssignValues("0");
                AOERangeEditor.AssignValues("0");
                AOESizeXEditor.AssignValues("0");
                AOESizeYEditor.AssignValues("0");
                AOESizeZEditor.AssignValues("0");
                AOERayTypeDropDown.DropDownField.value = 0;
                AOEEffectTypeDropDown.DropDownField.value = 0;
            }
            else
            {
                AOETargetsEditor.SetEnabled(true);
                AOERangeEditor.SetEnabled(true);
                AOESizeXEditor.SetEnabled(true);
                AOESizeYEditor.SetEnabled(true);
                AOESizeZEditor.SetEnabled(true);
                AOERayTypeDropDown.SetEnabled(true);
                AOEEffectTypeDropDown.SetEnabled(true);
            }
        }

        //**********************************************************
        //Class Properties 
        //**********************************************************
        [Header("Enhancement Specific Fields")]
        [SerializeField] private CS_EditWithButton NameEditor;
        /// <summary>
        /// Options carry enhancement-type integers set in SetData.
        /// </summary>
        [SerializeField] private CS_DropDownWithButtonNew TypeEditor;
        [SerializeField] private Toggle MultiUseQtyEditor;
        /// <summary>
        /// Options and values are race names, with "" at index 0 for no requirement. Its change
        /// listener drives the sub-race options.
        /// </summary>
        [SerializeField] private CS_DropDownWithButtonNew RaceEditor; 
        /// <summary>
        /// Options depend on the selected race and are rebuilt whenever the race index changes.
        /// </summary>
        [SerializeField] private CS_DropDownWithButtonNew SubRaceEditor; 
        [SerializeField] private CS_EditWithButton OtherRequirementsEditor;
        [SerializeField] private CS_EditWithButton StartingUsesMaxEditor;
        [SerializeField] private CS_DropDownWithButtonNew UsesResetTriggerEditor;
        /// <summary>
        /// Index 0 is Passive (value 1) and index 1 is Active (value 0).
        /// </summary>
        [SerializeField] private CS_DropDownWithButtonNew PassiveActiveDropDown;
        [SerializeField] private CS_EditWithButton RangeDetailEditor;
        /// <summary>
        /// Gates the AOE controls below through SetAreaOfEffectType, where index 0 means none.
        /// </summary>
        [SerializeField] private CS_DropDownWithButtonNew AreaOfEffectTypeDropDown;
        [SerializeField] private CS_EditWithButton AOETargetsEditor;
        [SerializeField] private CS_EditWithButton AOERangeEditor;
        [SerializeField] private CS_EditWithButton AOESizeXEditor;
        [SerializeField] private CS_EditWithButton AOESizeYEditor;
        [SerializeField] private CS_EditWithButton AOESizeZEditor;
        [SerializeField] private CS_DropDownWithButtonNew AOERayTypeDropDown;
        [SerializeField] private CS_DropDownWithButtonNew AOEEffectTypeDropDown;
        [SerializeField] private CS_EditWithButton DescriptionEditor;
        [SerializeField] private CS_EditWithButton ActionScriptEditor;
    }
}
