/*
 * Edits an ability-check element that has up to four check slots, each pairing a difficulty value
 * with an ability or a skill, and loads and saves them through the element's pipe-separated
 * Options string. Loading first builds the ability and skill dropdown lists, then parses Options
 * into the per-slot arrays, then calls SetUpDisplay for each slot to push those arrays into the
 * controls, and only after that attaches the listeners. The per-slot arrays, the buttons and the
 * dropdowns all share the slot index 0 to 3, and the ID lists share the dropdown index. That is
 * why each ID list starts with a "None" entry. Saving reads the dropdowns and DC values back into
 * Options.
 */
using SellaTro.Data;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// The slot count of 4 is fixed in the loops and array sizes, so each serialized button and
    /// dropdown array needs at least four entries.
    /// </summary>
    public class CS_AbilityCheckEditor : BC_CampaignEditor
    {
        [SerializeField]
        private TMP_InputField ButtonNameInput = null;

        [SerializeField]
        private TMP_InputField DescriptionInput = null;

        /// <summary>
        /// There is one button per slot; its label shows the slot's DC or "Not In Use", and
        /// clicking it opens an integer picker.
        /// </summary>
        [SerializeField]
        private Button[] DCCheckButton = null;

        [SerializeField]
        private CS_DropDownWithButton[] AbilityCheckDropDown = null;

        [SerializeField]
        private CS_DropDownWithButton[] SkillCheckDropDown = null;

        /// <summary>
        /// Holds the ability chosen for each slot, or null; SetUpDisplay and ValidateOnChange clear
        /// the slot's skill when an ability is selected.
        /// </summary>
        private DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData[] CurrentAbilityCheck = new DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData[4];

        private DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData[] CurrentSkillCheck = new DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData[4];

        /// <summary>
        /// Holds the difficulty value per slot; 0 means the slot is not in use, which disables its
        /// dropdowns and leaves it out when saving.
        /// </summary>
        private int[] DCCheckValue = new int[4];

        /// <summary>
        /// Lookup IDs in dropdown order; index 0 holds null for the "None" entry, so a dropdown
        /// value of i maps directly to AvailableAbilityIDs[i].
        /// </summary>
        private List<string> AvailableAbilityIDs = new List<string>();

        private List<string> AvailableAbilityDisplayList = new List<string>();

        private List<string> AvailableSkillIDs = new List<string>();

        private List<string> AvailableSkillDisplayList = new List<string>();

        /// <summary>
        /// Guards ValidateOnChange against re-entry, because resetting the other dropdown raises
        /// that dropdown's own onValueChanged.
        /// </summary>
        private bool Updating = false;

        public CS_AbilityCheckEditor()
        {
        }

        /// <summary>
        /// Runs the load as a coroutine; its only yield is at the end, so all of the setup runs
        /// inside this StartCoroutine call.
        /// </summary>
        protected override void LoadExistingElementData()
        {
            StartCoroutine(_LoadExistingElementDataIEnumerator());
        }

        private IEnumerator _LoadExistingElementDataIEnumerator()
        {
            ElementData.ElementType = CS_GlobalCollections.ENUM_ElementType.AbilityCheck;
            GenerateAvailableAbilities();
            GenerateAvailableSkills();
            string TempString = "";
            string[] ElementArray;
            // Options is split on '|' into entries such as "ABILITY0:..."; an empty Options
            // becomes a single empty entry so the lookups below still get an array.
            if (string.IsNullOrEmpty(ElementData.Options))
            {
                ElementArray = new string[] { "" };
            } else
            {
                if (ElementData.Options.Contains("|"))
                {
                    ElementArray = ElementData.Options.Split('|');
                } else
                {
                    ElementArray = new string[] { ElementData.Options };
                }
            }
            ButtonNameInput.text = ElementData.Title;
            DescriptionInput.text = ElementData.Text;
            // For each slot the indexed key is tried first, and when GetOption reports it missing,
            // the bare key such as "ABILITY:" (made by removing the placeholder) is tried. So an
            // entry "ABILITY:x" fills every slot that has no indexed entry of its own.
            for (int CurrentIndex = 0; CurrentIndex < 4; ++CurrentIndex)
            {
                if (CS_CampaignPlayerFunctions.GetOption(ElementArray, string.Format("ABILITY{0}:", CurrentIndex), ref TempString) || CS_CampaignPlayerFunctions.GetOption(ElementArray, "ABILITY{0}:".Replace("{0}", ""), ref TempString))
                {
                    CurrentAbilityCheck[CurrentIndex] = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(TempString);
                } else
                {
                    CurrentAbilityCheck[CurrentIndex] = null;
                }
                if (CS_CampaignPlayerFunctions.GetOption(ElementArray, string.Format("SKILL{0}:", CurrentIndex), ref TempString) || CS_CampaignPlayerFunctions.GetOption(ElementArray, "SKILL{0}:".Replace("{0}", ""), ref TempString))
                {
                    CurrentSkillCheck[CurrentIndex] = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill(TempString);
                } else
                {
                    CurrentSkillCheck[CurrentIndex] = null;
                }
                if (CS_CampaignPlayerFunctions.GetOption(ElementArray, string.Format("DCVALUE{0}:", CurrentIndex), ref TempString) || CS_CampaignPlayerFunctions.GetOption(ElementArray, "DCVALUE{0}:".Replace("{0}", ""), ref TempString))
                {
                    // A DC text that fails to parse sets the slot's DC to 0, marking the slot
                    // unused; a missing DC key leaves the array's current value.
                    int.TryParse(TempString, out DCCheckValue[CurrentIndex]);
                }
            }
            for (int LoopIndex = 0; LoopIndex < 4; ++LoopIndex)
            {
                // Copied per iteration because the for-loop variable is shared; without the copy
                // every listener below would see the final value 4 and index past the arrays.
                int NewIndex = LoopIndex;
                SetUpDisplay(NewIndex);
                // Each DC button opens an integer picker seeded with the slot's current DC and
                // given the bounds -500 and 500.
                DCCheckButton[NewIndex].onClick.AddListener(delegate {
                    ModalPanelDetails<UnityAction<int>> NewModalDetails = new ModalPanelDetails<UnityAction<int>>(
                        "",
                        "Select Dificulty Check Value<br>New DC: {0}"
                        );
                    NewModalDetails.Button1Details = new EventButtonDetails<UnityAction<int>>(
                        "Cancel",
                        delegate (int x) { }
                        );
                    NewModalDetails.Button2Details = new EventButtonDetails<UnityAction<int>>(
                        "Change",
                        delegate (int x) {
                            // Choosing 0 turns the slot off; SetUpDisplay then disables its
                            // dropdowns and clears its ability and skill.
                            if (x != 0)
                            {
                                DCCheckValue[NewIndex] = x;
                                DCCheckButton[NewIndex].GetComponentInChildren<TextMeshProUGUI>().text = "Check Value<br>" + x.ToString();
                            } else
                            {
                                DCCheckValue[NewIndex] = 0;
                                DCCheckButton[NewIndex].GetComponentInChildren<TextMeshProUGUI>().text = "Not In Use";
                            }
                            SetUpDisplay(NewIndex);
                        }
                    );
                    CS_DialogModule.DialogController.GetQuickIntAdv(
                        NewModalDetails,
                        DCCheckValue[NewIndex], -500, 500); });
                // Listeners are attached only after SetUpDisplay has set the initial dropdown
                // values, so loading does not run ValidateOnChange.
                AbilityCheckDropDown[NewIndex].DropDownField.onValueChanged.AddListener(delegate { ValidateOnChange(NewIndex, true); });
                SkillCheckDropDown[NewIndex].DropDownField.onValueChanged.AddListener(delegate { ValidateOnChange(NewIndex, false); });
            }
            yield return null;
        }

        /// <summary>
        /// Keeps ability and skill exclusive within a slot. Changing one resets the other dropdown
        /// to 0 ("None") and clears its stored value, then stores the lookup for the new choice, or
        /// null when "None" was picked.
        /// </summary>
        private void ValidateOnChange(int _Index, bool _IsAbility)
        {
            if (Updating)
            {
                return;
            }
            // Set before touching the other dropdown, whose value change would otherwise call back
            // here with the opposite flag and reset the control just chosen.
            Updating = true;
            if(_IsAbility)
            {
                SkillCheckDropDown[_Index].DropDownField.value = 0;
                int AbilityValue = AbilityCheckDropDown[_Index].DropDownField.value;
                CurrentAbilityCheck[_Index] = AbilityValue > 0 ? CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(AvailableAbilityIDs[AbilityValue]) : null;
                CurrentSkillCheck[_Index] = null;
            } else
            {
                AbilityCheckDropDown[_Index].DropDownField.value = 0;
                int SkillValue = SkillCheckDropDown[_Index].DropDownField.value;
                CurrentSkillCheck[_Index] = SkillValue > 0 ? CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill(AvailableSkillIDs[SkillValue]) : null;
                CurrentAbilityCheck[_Index] = null;
            }
            Updating = false;
        }

        /// <summary>
        /// Pushes a slot's DC, ability and skill into its controls; it is called on load and after
        /// every DC change.
        /// </summary>
        private void SetUpDisplay(int _Index)
        {
            // Populate UI with existing data
            if (DCCheckValue[_Index] != 0)
            {
                // With a nonzero DC both dropdowns are enabled so the user can pick an ability or
                // a skill.
                DCCheckButton[_Index].GetComponentInChildren<TextMeshProUGUI>().text = "Check Value<br>" + DCCheckValue[_Index].ToString();
                AbilityCheckDropDown[_Index].DropDownField.enabled = true;
                SkillCheckDropDown[_Index].DropDownField.enabled = true;
            } else
            {
                // With DC 0 the dropdowns are disabled and any stored ability or skill is dropped,
                // so the slot reads as empty.
                DCCheckButton[_Index].GetComponentInChildren<TextMeshProUGUI>().text = "Not In Use";
                AbilityCheckDropDown[_Index].DropDownField.enabled = false;
                SkillCheckDropDown[_Index].DropDownField.enabled = false;
                CurrentAbilityCheck[_Index] = null;
                CurrentSkillCheck[_Index] = null;
            }
            if (CurrentAbilityCheck[_Index] == null)
            {
                CurrentAbilityCheck[_Index] = null;
                AbilityCheckDropDown[_Index].DropDownField.value = 0;
            } else
            {
                // Selects the entry whose ID equals the stored lookup and clears the skill so only
                // the ability remains; if no ID matches, the dropdown keeps its current value.
                for (int i = 0; i < AvailableAbilityIDs.Count; ++i)
                {
                    if (AvailableAbilityIDs[i] == CurrentAbilityCheck[_Index].Lookup)
                    {
                        AbilityCheckDropDown[_Index].DropDownField.value = i;
                        CurrentSkillCheck[_Index] = null;
                        break;
                    }
                }
            }
            if (CurrentSkillCheck[_Index] == null)
            {
                CurrentSkillCheck[_Index] = null;
                SkillCheckDropDown[_Index].DropDownField.value = 0;
            } else
            {
                // Same matching for the skill dropdown.
                for (int i = 0; i < AvailableSkillIDs.Count; ++i)
                {
                    if (AvailableSkillIDs[i] == CurrentSkillCheck[_Index].Lookup)
                    {
                        SkillCheckDropDown[_Index].DropDownField.value = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the slots back in the format read on load. Only slots with a nonzero DC and a
        /// selected ability or skill are written. For example, slot 1 with DC 12 and ability
        /// dropdown value 3 gives "ABILITY1:" + AvailableAbilityIDs[3] + "|DCVALUE1:12|", and every
        /// entry keeps its trailing "|".
        /// </summary>
        protected override void PopulateNewElementData()
        {
            ElementData.Title = ButtonNameInput.text;
            ElementData.Text = DescriptionInput.text;
            StringBuilder StringBuilder = new StringBuilder();
            for (int CurrentIndex = 0; CurrentIndex < 4; ++CurrentIndex)
            {
                if (DCCheckValue[CurrentIndex] != 0 && ((AbilityCheckDropDown[CurrentIndex].DropDownField.value > 0) || (SkillCheckDropDown[CurrentIndex].DropDownField.value > 0)))
                {
                    if (AbilityCheckDropDown[CurrentIndex].DropDownField.value > 0)
                    {
                        StringBuilder.AppendFormat("ABILITY{0}:", CurrentIndex);
                        StringBuilder.Append(AvailableAbilityIDs[AbilityCheckDropDown[CurrentIndex].DropDownField.value]);
                        StringBuilder.Append("|");
                    }
                    if (SkillCheckDropDown[CurrentIndex].DropDownField.value > 0)
                    {
                        StringBuilder.AppendFormat("SKILL{0}:", CurrentIndex);
                        StringBuilder.Append(AvailableSkillIDs[SkillCheckDropDown[CurrentIndex].DropDownField.value]);
                        StringBuilder.Append("|");
                    }
                    StringBuilder.AppendFormat("DCVALUE{0}:", CurrentIndex);
                    StringBuilder.Append(DCCheckValue[CurrentIndex]);
                    StringBuilder.Append("|");
                }
            }
            ElementData.Options = StringBuilder.ToString();
        }

        /// <summary>
        /// Rebuilds the ability ID and display lists from the rules reference data, then reloads
        /// all four ability dropdowns with them and resets each to "None".
        /// </summary>
        private void GenerateAvailableAbilities()
        {
            AvailableAbilityIDs.Clear();
            AvailableAbilityDisplayList.Clear();
            // Index 0 is the "None" entry, which is why elsewhere a value above 0 means a real
            // selection.
            AvailableAbilityIDs.Add(null);
            AvailableAbilityDisplayList.Add("None");
            foreach (DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData CurrentAbility in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData)
            {
                AvailableAbilityIDs.Add(CurrentAbility.Lookup);
                AvailableAbilityDisplayList.Add(CurrentAbility.Name);
            }
            for (int NewIndex = 0; NewIndex < 4; ++NewIndex)
            {
                AbilityCheckDropDown[NewIndex].DropDownField.ClearOptions();
                AbilityCheckDropDown[NewIndex].DropDownField.AddOptions(AvailableAbilityDisplayList);
                AbilityCheckDropDown[NewIndex].SetUpControl();
                AbilityCheckDropDown[NewIndex].DropDownField.value = 0;
                AbilityCheckDropDown[NewIndex].RefreshSizes();
            }
        }
        /// <summary>
        /// Does the same as GenerateAvailableAbilities, for skills and the skill dropdowns.
        /// </summary>
        private void GenerateAvailableSkills()
        {
            AvailableSkillIDs.Clear();
            AvailableSkillDisplayList.Clear();
            AvailableSkillIDs.Add(null);
            AvailableSkillDisplayList.Add("None");
            foreach (DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData CurrentSkill in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData)
            {
                AvailableSkillIDs.Add(CurrentSkill.Lookup);
                AvailableSkillDisplayList.Add(CurrentSkill.Name);
            }
            for (int NewIndex = 0; NewIndex < 4; ++NewIndex)
            {
                SkillCheckDropDown[NewIndex].DropDownField.ClearOptions();
                SkillCheckDropDown[NewIndex].DropDownField.AddOptions(AvailableSkillDisplayList);
                SkillCheckDropDown[NewIndex].SetUpControl();
                SkillCheckDropDown[NewIndex].DropDownField.value = 0;
                SkillCheckDropDown[NewIndex].RefreshSizes();
            }
        }
    }
}
