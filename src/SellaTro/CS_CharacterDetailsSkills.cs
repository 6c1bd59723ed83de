/*
 * Shows one row per skill in the rules data, made once and then reused. Each row has a value text
 * box, a proficiency toggle and a button that opens an integer-entry dialog. PopulateAndResize
 * creates any missing rows, keyed by the rule's lookup name, then copies the active character's
 * skill values and proficiency into them. SaveToDataTable first adds an empty skill record for
 * every rule skill the character lacks, then copies every row's value and toggle back into the
 * character's skill records.
 */
using SellaTro.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Child logic for Character details Skills section.
    /// </summary>
    public class CS_CharacterDetailsSkills : BC_CharacterCreatorDetail
    {
        [Header("Child Class")]

        /// <summary>The Skills Layout</summary>
        [SerializeField]
        private VerticalLayoutGroup SkillsLayout = null;

        /// <summary>The Skills Prefab</summary>
        [SerializeField]
        private GameObject SkillsPrefab = null;

        /// <summary>The Skills Panel List</summary>
        Dictionary<string, CS_CharacterDetailsSkillPanel> SkillsPanelList;

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public CS_CharacterDetailsSkills() : base() { }

        #endregion

        /// <summary>
        /// Function to add listeners to controls
        /// </summary>
        internal override void SetUpControllers()
        {
        }

        /// <summary>
        /// Function to add behaviour to always do when opening
        /// </summary>
        internal override void AlwaysOnOpen()
        {
        }

        /// <summary>
        /// Function to populate child items
        /// </summary>
        internal override void PopulateAndResize()
        {
            // The map is created on first use and compares keys without regard to case, so a
            // character skill named with different letter case still finds its row.
            if (SkillsPanelList == null)
                SkillsPanelList = new Dictionary<string, CS_CharacterDetailsSkillPanel>(StringComparer.OrdinalIgnoreCase);

            for (int i = 0; i < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData.Count; i++)
            {
                // Only rule skills that have no row yet get one, so repeated calls neither
                // duplicate rows nor add listeners twice.
                if (!SkillsPanelList.ContainsKey(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData[i].Lookup))
                {
                    CS_CharacterDetailsSkillPanel _CurrentSkillPanel = GameObject.Instantiate(SkillsPrefab, SkillsLayout.transform).GetComponent<CS_CharacterDetailsSkillPanel>();
                    // The prompt is the skill name followed by its base ability's name in
                    // brackets, or "(No Skill)" when LookupAbility finds nothing or returns null.
                    string _SkillPrompt =
                        $"{CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData[i].Name} " +
                        $"({CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData[i].BaseAbility)?.Name ?? "No Skill"})";
                    _CurrentSkillPanel.SkillText.text = _SkillPrompt;
                    _CurrentSkillPanel.SkillValue.text = "0";

                    // The listener captures this row's panel and prompt, so each button edits only
                    // its own row's text.
                    _CurrentSkillPanel.ChangeSkillValueButton.onClick.AddListener(delegate
                    {
                        ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _Details = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>(
                            "", $"What do you want to change the {_SkillPrompt} to?");
                        _Details.Button1Details =
                            new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", delegate (int x) { });
                        _Details.Button2Details =
                                new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Change Skill", delegate (int x)
                                {
                                    _CurrentSkillPanel.SkillValue.text = x.ToString();
                                });

                        // Any int is accepted, and the dialog starts from the value the row shows
                        // now.
                        CS_DialogModule.DialogController.GetQuickInt(_Details, int.MinValue, int.MaxValue, _CurrentSkillPanel.SkillValue.text.GetIntValue());
                    });

                    SkillsPanelList.Add(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData[i].Lookup, _CurrentSkillPanel);
                }
            }

            // Every character skill name must match a rule lookup key, because the indexer throws
            // KeyNotFoundException for a name with no row.
            foreach (var _CurrentSkill in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData)
            {
                SkillsPanelList[_CurrentSkill.Name].SkillValue.text = _CurrentSkill.Value.ToString();
                SkillsPanelList[_CurrentSkill.Name].ProficientToggle.isOn = _CurrentSkill.IsProficient;
            }

            // Five or fewer character skills keep a fixed height of 330, and more skills give 50 +
            // 70 per skill. For example, 18 skills give 50 + 1260 = 1310.
            PageHeight = (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData.Count <= 5 ? 330 : 50 + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData.Count * 70);
        }

        /// <summary>
        /// Function to validate child items for a data table
        /// </summary>
        /// <returns>True if data table is valid</returns>
        internal override bool ValidateDataTable()
        {
            return true;
        }

        /// <summary>
        /// Function to validate child items to save to the data table
        /// </summary>
        internal override void SaveToDataTable()
        {
            if (!Populated)
                return;

            // The flag is reset after each rule skill, so a match found for one skill does not
            // carry over to the next.
            bool _Found = false;

            // Initialize empty skills to update data source
            foreach (var _CurrentRulesSkill in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData)
            {
                foreach (var _CurrentSkillsData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData)
                {
                    if (string.Equals(_CurrentSkillsData.Name, _CurrentRulesSkill.Lookup, StringComparison.OrdinalIgnoreCase))
                    {
                        _Found = true;

                        break;
                    }
                }

                // Skills missing from the character get a record holding only the lookup name, so
                // the assignment loop below can give every rule skill a value.
                if (!_Found)
                {
                    DS_CharacterSingleJSON.DS_SkillsData _NewSkillDatum = new DS_CharacterSingleJSON.DS_SkillsData();
                    _NewSkillDatum.Name = _CurrentRulesSkill.Lookup;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData.Add(_NewSkillDatum);
                }

                _Found = false;
            }

            // Assign skills to values
            foreach (var _CurrentSkillsData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData)
            {
                // Every record, including the ones just added, takes its value and proficiency
                // from the row with its name; a record with no row throws here.
                _CurrentSkillsData.Value = SkillsPanelList[_CurrentSkillsData.Name].SkillValue.text.GetIntValue();
                _CurrentSkillsData.IsProficient = SkillsPanelList[_CurrentSkillsData.Name].ProficientToggle.isOn;
            }
        }
    }
}
