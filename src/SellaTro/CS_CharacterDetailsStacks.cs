/*
 * Lists every stack attached to the active character, in five groups: the character's own stacks,
 * class spell stacks, extra non-class spell stacks, stored equipment stacks and class-feature
 * enhancement stacks. PopulateAndResize walks each source, adds a title before the first stack of
 * each non-empty group, and adds a row for each stack. Each row keeps a reference to the list that
 * owns its stack. A row's buttons change only the shown value or hide the row. SaveToDataTable
 * then uses the stored list to remove the stacks of hidden rows and to update the values of
 * visible rows in the stacking module.
 */
using SellaTro.Data;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{

    /// <summary>
    /// Child logic for Character details Stacks section.
    /// </summary>
    public class CS_CharacterDetailsStacks : BC_CharacterCreatorDetail
    {
        [Header("Child Class")]

        /// <summary>The Stacks Layout</summary>
        [SerializeField]
        private VerticalLayoutGroup StackLayout = null;

        /// <summary>The Stack Header Prefab</summary>
        [SerializeField]
        private GameObject StackHeaderPrefab = null;

        /// <summary>The Stack Prefab</summary>
        [SerializeField]
        private GameObject StackPrefab = null;

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public CS_CharacterDetailsStacks() : base() { }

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
            // Height is rebuilt from zero and gains 60 for each title and 70 for each row, both
            // through the ref parameter.
            PageHeight = 0;

            int _Count = 0;
            // The flag makes the title appear only once per group and not at all for a group with
            // no stacks.
            bool _NameAssignedStacks = false;
            foreach (var _Stack in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData)
            {
                if (!_NameAssignedStacks)
                {
                    AddTitle("Character Stat/Skill Stacks", ref PageHeight);
                    _NameAssignedStacks = true;
                }

                CreateStackRecord(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, _Stack, ref PageHeight);
                _Count++;
            }

            _Count = 0;
            _NameAssignedStacks = false;
            // Class spell stacks sit four levels deep: magic record, spell level, spell, stack.
            foreach (var _Magic in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData)
            {
                foreach (var _SlotLevel in _Magic.SpellsForLevel)
                {
                    foreach (var _Spell in _SlotLevel.SpellData)
                    {
                        foreach (var _Stack in _Spell.SpellStackData)
                        {
                            if (!_NameAssignedStacks)
                            {
                                AddTitle("Class Spell Stacks", ref PageHeight);
                                _NameAssignedStacks = true;
                            }

                            // Each row is given the spell's own stack list, so saving later
                            // removes or changes the stack in that list.
                            CreateStackRecord(_Spell.SpellStackData, _Stack, ref PageHeight);
                            _Count++;
                        }
                    }
                }
            }

            _Count = 0;
            _NameAssignedStacks = false;
            foreach (var _Magic in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData)
            {
                foreach (var _SlotLevel in _Magic.SpellsForLevel)
                {
                    foreach (var _Spell in _SlotLevel.SpellData)
                    {
                        foreach (var _Stack in _Spell.SpellStackData)
                        {
                            if (!_NameAssignedStacks)
                            {
                                AddTitle("Additional Non-Classed Magic Stacks", ref PageHeight);
                                _NameAssignedStacks = true;
                            }

                            CreateStackRecord(_Spell.SpellStackData, _Stack, ref PageHeight);
                            _Count++;
                        }
                    }
                }
            }

            _Count = 0;
            _NameAssignedStacks = false;
            foreach (var _Storage in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage)
            {
                foreach (var _Equipment in _Storage.StorageItems)
                {
                    foreach (var _Stack in _Equipment.EquipStackData)
                    {
                        if (!_NameAssignedStacks)
                        {
                            AddTitle("Storage Stacks", ref PageHeight);
                            _NameAssignedStacks = true;
                        }

                        // Equipment rows show the item name, taken from GetEquipmentName, in
                        // brackets after the stack name.
                        CreateStackRecord(_Equipment.EquipStackData, _Stack, ref PageHeight, CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentName(null, _Equipment));
                        _Count++;
                    }
                }
            }

            _Count = 0;
            _NameAssignedStacks = false;
            foreach (var _ClassFeature in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures)
            {
                foreach (var _Enhancement in _ClassFeature.ClassFeatureData)
                {
                    foreach (var _Stack in _Enhancement.EnhanceStackData)
                    {
                        if (!_NameAssignedStacks)
                        {
                            AddTitle("Enhancement Stacks", ref PageHeight);
                            _NameAssignedStacks = true;
                        }

                        // Enhancement rows show the enhancement's name in brackets after the stack
                        // name.
                        CreateStackRecord(_Enhancement.EnhanceStackData, _Stack, ref PageHeight, _Enhancement.Name);
                        _Count++;
                    }
                }
            }

            // Adds 30 and keeps the result at no less than 330. For example, one title and two
            // rows give 60 + 140 + 30 = 230, which is raised to 330, while three titles and ten
            // rows give 180 + 700 + 30 = 910.
            PageHeight = Mathf.Max(330, PageHeight + 30);

            CharacterCreatorController.RefreshHeight(6);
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

            // Inactive panels are included on purpose, because a removed stack is shown only by
            // its panel being hidden.
            foreach (var _StackPanel in StackLayout.GetComponentsInChildren<CS_CharacterDetailsStackPanel>(true))
            {
                // A hidden row removes its stack from its owning list. A visible row updates the
                // value only when the stack still exists, using the same stack ID and first string
                // entry.
                if (!_StackPanel.gameObject.activeSelf)
                    CS_StackingModule.RemoveFromStack(_StackPanel.StackDataList, null, _StackPanel.StackData.StackID, _StackPanel.StackData.GetStringFromArray(0));
                else if (CS_StackingModule.StackExists(_StackPanel.StackDataList, _StackPanel.StackData.StackID, _StackPanel.StackData.GetStringFromArray(0)))
                    CS_StackingModule.ChangeValueStack(_StackPanel.StackDataList, CS_GlobalData.GlobalDataInstance.CharacterSheetList, _StackPanel.StackData.StackID, _StackPanel.StackData.GetStringFromArray(0), _StackPanel.StackValue.text.GetIntValue(), false);
            }
        }

        /// <summary>
        /// Add title information
        /// </summary>
        private void AddTitle(
            string _Title, ref float _PageHeight)
        {
            // The header is made from its prefab, left-aligned and made active, since the prefab
            // itself may be inactive.
            TextMeshProUGUI _StackHeader = GameObject.Instantiate(StackHeaderPrefab, StackLayout.transform).GetComponent<TextMeshProUGUI>();
            _StackHeader.alignment = TextAlignmentOptions.Left;
            _StackHeader.text = _Title;
            _PageHeight += 60;
            _StackHeader.gameObject.SetActive(true);
        }

        /// <summary>
        /// Create stack information
        /// </summary>
        private void CreateStackRecord(
            List<CS_StackingModule.DS_StackData> _StackDataList, CS_StackingModule.DS_StackData _StackData, ref float _PageHeight, string _AdditionalDetail = null)
        {
            CS_CharacterDetailsStackPanel _CurrentStackPanel = GameObject.Instantiate(StackPrefab, StackLayout.transform).GetComponent<CS_CharacterDetailsStackPanel>();

            // When extra detail is given it goes in brackets after the name from GetStackName, so
            // equipment and enhancement rows can be told apart.
            if (_AdditionalDetail != null)
                _CurrentStackPanel.StackText.text = $"{CS_StackingModule.GetStackName(_StackData, _StackData.GetStringFromArray(0))} ({_AdditionalDetail})";
            else
                _CurrentStackPanel.StackText.text = CS_StackingModule.GetStackName(_StackData, _StackData.GetStringFromArray(0));
            // Storing the owning list and the stack data on the panel gives SaveToDataTable what
            // it needs to find this stack again.
            _CurrentStackPanel.StackDataList = _StackDataList;
            _CurrentStackPanel.StackData = _StackData;
            // Only stacks that CanChangeStackValue allows get a visible value and an edit
            // listener; the others show a hidden "0".
            if (CS_StackingModule.CanChangeStackValue(_StackData))
            {
                _CurrentStackPanel.StackValue.text = _StackData.GetIntFromArray(0).ToString();
                _CurrentStackPanel.StackValue.gameObject.SetActive(true);

                _CurrentStackPanel.ChangeStackValueButton.onClick.AddListener(delegate
                {
                    ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _Details = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", $"What do you want to change the {_CurrentStackPanel.StackText.text} to?")
                        ;
                    _Details.Button1Details =
                        new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", delegate (int x) { });
                    _Details.Button2Details =
                            new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Change Value", delegate (int x)
                            {
                                _CurrentStackPanel.StackValue.text = x.ToString();
                            });

                    // The edit dialog accepts values from 1 upward, so a changeable stack value
                    // cannot be set to zero or below here.
                    CS_DialogModule.DialogController.GetQuickInt(_Details, 1, int.MaxValue, _CurrentStackPanel.StackValue.text.GetIntValue());
                });
            }
            else
            {
                _CurrentStackPanel.StackValue.text = "0";
                _CurrentStackPanel.StackValue.gameObject.SetActive(false);
            }

            // Confirming the removal only hides the row; the stack stays in its list until
            // SaveToDataTable runs.
            _CurrentStackPanel.RemoveStackButton.onClick.AddListener(delegate
            {
                ModalPanelDetails _Details = new ModalPanelDetails(
                "", $"Do you really want to remove this {_CurrentStackPanel.StackText.text} stack?");
                _Details.Button1Details =
                    new EventButtonDetails("Cancel", delegate () { });
                _Details.Button2Details =
                    new EventButtonDetails("Remove Stack", delegate () { _CurrentStackPanel.gameObject.SetActive(false); });

                CS_DialogModule.DialogController.AskQuestion(_Details, true);
            });

            // Each row adds 70 whether or not its value is shown.
            _PageHeight += 70;
        }
    }
}
