using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using SellaTro.Data;

namespace SellaTro
{
    /// <summary>
    /// Abilities page of the character creator: one ability panel per ability of the active character
    /// (named from the rules reference), with its score and proficiency. Only SaveToDataTable writes
    /// them back to the active character.
    /// </summary>
    public class CS_CharacterDetailsAbilities : BC_CharacterCreatorDetail
    {
        [Header("Child Class")]
        [SerializeField] private GridLayoutGroup AbilityGridLayout = null;
        [SerializeField] private GameObject AbilityPrefab = null;

        /// <summary>
        /// One panel per entry of the character's AbilityData, in the same order.
        /// </summary>
        private List<CS_CharacterDetailsAbilitiyPanel> AbilityPanelList = new List<CS_CharacterDetailsAbilitiyPanel>();

        internal override void SetUpControllers()
        {
        }

        internal override void AlwaysOnOpen()
        {
        }

        internal override void PopulateAndResize()
        {
            foreach (DS_CharacterSingleJSON.DS_AbilitiesData _Ability in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData)
            {
                CS_CharacterDetailsAbilitiyPanel _CurrentAbilityPanel = Instantiate(AbilityPrefab, AbilityGridLayout.transform).GetComponent<CS_CharacterDetailsAbilitiyPanel>();
                DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData _AbilityData = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(_Ability.Abbr);

                // An ability the rules reference does not know keeps its abbreviation as its name
                // and the default limits.
                string _AbilityPrompt = string.Format("{0}<br>({1})", _AbilityData != null ? _AbilityData.Name : _Ability.Abbr, _Ability.Abbr);
                int _LowerLimit = _AbilityData != null ? _AbilityData.LowerLimit : -10;
                int _UpperLimit = _AbilityData != null ? _AbilityData.UpperLimit : 30;

                _CurrentAbilityPanel.Abbr = _Ability.Abbr;
                _CurrentAbilityPanel.AbilityText.text = _AbilityPrompt;
                _CurrentAbilityPanel.AbilityScore.text = _Ability.Value.ToString();
                _CurrentAbilityPanel.ProficientToggle.isOn = _Ability.IsProficient;
                // The abilities come from the game set's rules, so none can be deleted here.
                _CurrentAbilityPanel.AllowDeletion = false;

                _CurrentAbilityPanel.ChangeAbilityStatButton.onClick.AddListener(delegate
                {
                    ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _ModalPanelDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", $"What do you want to change the {_AbilityPrompt} to?");
                    _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", delegate { });
                    _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Change Ability", delegate (int x)
                    {
                        _CurrentAbilityPanel.AbilityScore.text = x.ToString();
                    });
                    CS_DialogModule.DialogController.GetQuickInt(_ModalPanelDetails, _LowerLimit, _UpperLimit, _CurrentAbilityPanel.AbilityScore.text.GetIntValue());
                });

                AbilityPanelList.Add(_CurrentAbilityPanel);
            }

            // Same sizing as the trackers page: three panels to a grid row.
            PageHeight = AbilityPanelList.Count <= 3 ? 330f : 50 + Mathf.Ceil(AbilityPanelList.Count / 3f) * (AbilityGridLayout.cellSize.y + AbilityGridLayout.spacing.y);
        }

        internal override bool ValidateDataTable()
        {
            return true;
        }

        internal override void SaveToDataTable()
        {
            if (!Populated) return;

            for (int _Index = 0; _Index < AbilityPanelList.Count && _Index < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData.Count; _Index++)
            {
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData[_Index].Value = AbilityPanelList[_Index].AbilityScore.text.GetIntValue();
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData[_Index].IsProficient = AbilityPanelList[_Index].ProficientToggle.isOn;
            }
        }
    }
}
