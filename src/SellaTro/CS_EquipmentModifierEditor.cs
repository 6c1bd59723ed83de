/*
 * Drives a popup that edits one equipment modifier, stored as a stacking-module record. SetData
 * must run first: it stores the record being edited and the record it came from, then fills every
 * dropdown with parallel display-name and value lists from the global rules reference data.
 * PopulateDisplay copies a record's fields into the controls, and ClearDisplay resets them.
 * SaveData writes the controls back into InternalData and reports through Finished. Integer and
 * string fields share fixed array slots, and loading and saving both rely on that layout.
 */
using System.Collections.Generic;
using System.Linq;

using SellaTro.Data;
using UnityEngine;

namespace SellaTro
{
    /// <summary>
    /// Each dropdown stores a value beside every display name, so saving reads values by the
    /// selected index and loading maps stored values back to an index through GetIndex.
    /// </summary>
    public class CS_EquipmentModifierEditor : BC_CompendiumDataPopupEditor
    {
        /// <summary>
        /// Starts at -1, which no dropdown index equals, so the first comparison in
        /// SetupCorrectTypeData never matches.
        /// </summary>
        private int CurrentTypeIndex = -1;
        
        [Header("Modifier Popup")]

        [SerializeField]
        private CS_DropDownWithButtonNew ModTypeDropDown = null;

        [SerializeField]
        private CS_DropDownWithButtonNew ModMathTypeDropDown = null;
        
        [SerializeField]
        private CS_EditWithButton ModValueEditor = null;
        
        [SerializeField]
        private CS_DropDownWithButtonNew ModDamageTypeDropDown = null;

        [SerializeField]
        private CS_DropDownWithButtonNew ModAbilitySkillToAddDropDown = null;

        [SerializeField]
        private CS_EditWithButton ModAbilitySkillToAddMaxEditor = null;

        [SerializeField]
        private CS_DropDownWithButtonNew AvailabilityDropDown = null;

        /// <summary>
        /// InternalData is the record that gets written on save, while OriginalData is the record
        /// it came from; PopulateDisplay checks whether the two are the same reference to choose
        /// which one to display.
        /// </summary>
        private CS_StackingModule.DS_StackData InternalData = null;
        private CS_StackingModule.DS_StackData OriginalData = null;
        
        public void SetData(CS_StackingModule.DS_StackData _InternalData, CS_StackingModule.DS_StackData _OriginalData = null)
        {
            InternalData = _InternalData;
            OriginalData = _OriginalData;

            // The object stays inactive while the controls are rebuilt and becomes active again
            // only at the end of SetData.
            gameObject.SetActive(false);

            // The fourth list holds the enum value for each name, in the same order, so index 1
            // ("Attack Bonus Mod") saves as Mod_AttackBonus.
            ModTypeDropDown.SetUpDropdown(
                    new List<string>() { "Armour Class Mod", "Attack Bonus Mod", "Attack Damage Mod" },
                    null, null,
                    new List<int>() 
                    { 
                        (int)CS_StackingModule.ENUM_StackType.Mod_AC, 
                        (int)CS_StackingModule.ENUM_StackType.Mod_AttackBonus, 
                        (int)CS_StackingModule.ENUM_StackType.Mod_AttackDamage,
                    });
            ModTypeDropDown.DropDownField.onValueChanged.AddListener((int _Index) => SetupCorrectTypeData(_Index));

            ModMathTypeDropDown.SetUpDropdown(
                    new List<string>() { "None", "Addition", "Subtraction", "Value Replacement" },
                    null, null, 
                    new List<int>() 
                    { 
                        (int)CS_StackingModule.ENUM_StackMathType.None, 
                        (int)CS_StackingModule.ENUM_StackMathType.Addition, 
                        (int)CS_StackingModule.ENUM_StackMathType.Subtraction, 
                        (int)CS_StackingModule.ENUM_StackMathType.Replacement 
                    });

            // Clearing listeners first keeps a repeated SetData call from leaving more than one
            // dialog handler on the same button.
            ModValueEditor.InputFieldButton.onClick.RemoveAllListeners();
            // Opens an integer dialog seeded with the editor's current value and the numbers 0 and
            // 500; the OK callback writes the chosen int back into the editor as text.
            ModValueEditor.InputFieldButton.onClick.AddListener(() => {
                    ModalPanelDetails<UnityEngine.Events.UnityAction<int>> YesNoDetails = 
                        new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "Change the modifier value?<br>New Modifier Value: {0}");
                    YesNoDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("OK", 
                                                (int _ValueToAssign) => { ModValueEditor.AssignValues(_ValueToAssign.ToString()); });
                    CS_DialogModule.DialogController.GetQuickIntAdv(YesNoDetails, ModValueEditor.GetDBValueInt(), 0, 500);
                });

            // The names and the lookups are sorted by the same key and each gets one prepended
            // entry, so index i in one list matches index i in the other; index 0 is "None" with
            // an empty lookup.
            ModDamageTypeDropDown.SetUpDropdown(
                    new List<string>(
                        CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DamageTypes.OrderBy(_DamageTypes => _DamageTypes.Name).
                            Select(_DamageTypes => _DamageTypes.Name).Prepend("None")),
                    null,
                    new List<string>(
                        CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DamageTypes.OrderBy(_DamageTypes => _DamageTypes.Name).
                            Select(_DamageTypes => _DamageTypes.Lookup).Prepend(""))
                );

            ModAbilitySkillToAddDropDown.SetUpDropdown(
                    new List<string>(
                        CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.OrderBy(_AbilitySkillTypes => _AbilitySkillTypes.Name).
                            Select(_AbilitySkillTypes => _AbilitySkillTypes.Name).Prepend("None")),
                    null,
                    new List<string>(
                        CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.OrderBy(_AbilitySkillTypes => _AbilitySkillTypes.Name).
                            Select(_AbilitySkillTypes => _AbilitySkillTypes.Lookup).Prepend(""))
                );

            // Same dialog pattern as the modifier value, but for the maximum amount to add.
            ModAbilitySkillToAddMaxEditor.InputFieldButton.onClick.RemoveAllListeners();
            ModAbilitySkillToAddMaxEditor.InputFieldButton.onClick.AddListener(() => {
                    ModalPanelDetails<UnityEngine.Events.UnityAction<int>> YesNoDetails = 
                        new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "Change the maximum mod value to add?<br>New Max Mod Value: {0}");
                    YesNoDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("OK", 
                                                (int _ValueToAssign) => { ModAbilitySkillToAddMaxEditor.AssignValues(_ValueToAssign.ToString()); });
                    CS_DialogModule.DialogController.GetQuickIntAdv(YesNoDetails, ModAbilitySkillToAddMaxEditor.GetDBValueInt(), 0, 500);
                });

            // Availability entries keep their reference-data order rather than being sorted, and
            // each detail text is paired with its ID as the stored value.
            AvailabilityDropDown.SetUpDropdown(
                    new List<string>(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ItemAvailability.Select(_Availability => _Availability.Detail)),
                    null, null,
                    new List<int>(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ItemAvailability.Select(_Availability => _Availability.ID))
                );

            gameObject.SetActive(true);
        }

        /// <summary>
        /// Returns straight away when the requested index equals CurrentTypeIndex.
        /// </summary>
        private void SetupCorrectTypeData(int _NewIndex)
        {
            if (_NewIndex == CurrentTypeIndex)
                return;
        }

        /// <summary>
        /// Index 0 selects "Armour Class Mod", math type "None", "None" for damage type and
        /// ability, and the first availability entry in reference order.
        /// </summary>
        protected override void ClearDisplay()
        {
            ModTypeDropDown.DropDownField.value = 0;
            ModMathTypeDropDown.DropDownField.value = 0;
            ModValueEditor.AssignValues("0");
            ModDamageTypeDropDown.DropDownField.value = 0;
            ModAbilitySkillToAddDropDown.DropDownField.value = 0;
            ModAbilitySkillToAddMaxEditor.AssignValues("0");
            AvailabilityDropDown.DropDownField.value = 0;

            SetupCorrectTypeData(ModTypeDropDown.DropDownField.value);
        }

        protected override void PopulateDisplay()
        {
            // When SetData was given no original record, this comparison is false whenever
            // InternalData is set, so the else branch shows InternalData.
            if(OriginalData == InternalData)    //not changed yet, should use the original data in this case
            {
                ModTypeDropDown.DropDownField.value = ModTypeDropDown.GetIndex((int)OriginalData.StackID);
                ModMathTypeDropDown.DropDownField.value = ModMathTypeDropDown.GetIndex((int)OriginalData.MathType);
                // Read slots: int 0 is the modifier value, int 1 the max to add, int 2 the
                // availability ID; string 0 is the damage lookup, string 1 the ability lookup.
                ModValueEditor.AssignValues(OriginalData.GetIntFromArray(0).ToString());
                ModDamageTypeDropDown.DropDownField.value = ModDamageTypeDropDown.GetIndex(OriginalData.GetStringFromArray(0));
                ModAbilitySkillToAddDropDown.DropDownField.value = ModAbilitySkillToAddDropDown.GetIndex(OriginalData.GetStringFromArray(1));
                ModAbilitySkillToAddMaxEditor.AssignValues(OriginalData.GetIntFromArray(1).ToString());
                AvailabilityDropDown.DropDownField.value = AvailabilityDropDown.GetIndex(OriginalData.GetIntFromArray(2));
            }
            else
            {
                ModTypeDropDown.DropDownField.value = ModTypeDropDown.GetIndex((int)InternalData.StackID);
                ModMathTypeDropDown.DropDownField.value = ModMathTypeDropDown.GetIndex((int)InternalData.MathType);
                ModValueEditor.AssignValues(InternalData.GetIntFromArray(0).ToString());
                ModDamageTypeDropDown.DropDownField.value = ModDamageTypeDropDown.GetIndex(InternalData.GetStringFromArray(0));
                ModAbilitySkillToAddDropDown.DropDownField.value = ModAbilitySkillToAddDropDown.GetIndex(InternalData.GetStringFromArray(1));
                ModAbilitySkillToAddMaxEditor.AssignValues(InternalData.GetIntFromArray(1).ToString());
                AvailabilityDropDown.DropDownField.value = AvailabilityDropDown.GetIndex(InternalData.GetIntFromArray(2));
            }

            SetupCorrectTypeData(ModTypeDropDown.DropDownField.value);
        }
        
        protected override void SetWhatIsAvailableForThisGameSet()
        {
        }
        
        /// <summary>
        /// Always returns true, so the early exit in SaveData never fires with this override.
        /// </summary>
        protected override bool ValidateData()
        {
            return true;
        }

        protected override void SaveData()
        {
            if (!ValidateData())
                return;

            // Creates a fresh record when SetData was given none, so the save still has something
            // to fill.
            if (InternalData == null)
                InternalData = new CS_StackingModule.DS_StackData();

            // Edit, Add and Duplicate all fill InternalData the same way; for any other mode
            // nothing is written, yet Finished is still invoked.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                PopulateDataForSaving(InternalData);
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                PopulateDataForSaving(InternalData);
            }

            // Reports success along with the display name of the selected modifier type, for
            // example "Attack Damage Mod".
            Finished?.Invoke(true, ModTypeDropDown.GetDisplayNameByIndex(ModTypeDropDown.DropDownField.value));
        }

        protected void PopulateDataForSaving(CS_StackingModule.DS_StackData _UpdateData)
        {
            // Converts the selected index back through the dropdown's stored ints, so the enum
            // values do not depend on the order of the list.
            _UpdateData.StackID = (CS_StackingModule.ENUM_StackType)ModTypeDropDown.GetIntValueByIndex(ModTypeDropDown.DropDownField.value);
            // Every record saved here is marked as stackable, whatever the controls show.
            _UpdateData.CanStack = true;
            _UpdateData.MathType = (CS_StackingModule.ENUM_StackMathType)ModMathTypeDropDown.GetIntValueByIndex(ModMathTypeDropDown.DropDownField.value);
            // Slot order has to match the reads in PopulateDisplay: modifier value, max to add,
            // then availability ID.
            _UpdateData.Values = new int[]{ ModValueEditor.GetDBValueInt(), ModAbilitySkillToAddMaxEditor.GetDBValueInt(), 
                                AvailabilityDropDown.GetIntValueByIndex(AvailabilityDropDown.DropDownField.value) };
            // The third string slot is always saved empty; choosing "None" saves an empty lookup
            // in slot 0 or 1.
            _UpdateData.StringValues = new string[]{ ModDamageTypeDropDown.GetStringValueByIndex(ModDamageTypeDropDown.DropDownField.value),
                                ModAbilitySkillToAddDropDown.GetStringValueByIndex(ModAbilitySkillToAddDropDown.DropDownField.value), "" };
        }
    }
}
