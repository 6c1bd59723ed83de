/*
 * Builds the tappable panels of the character sheet; most derive from a base holding one
 * CS_Button, whose click and long-press events are wired in Start. Ability panels show a score,
 * modifier and save, and open roll and temporary-buff dialogs. A buff is written to the
 * character's stack data, the attack list is refreshed, and the change is sent out when other
 * players are connected. Attack text panels forward clicks to their primary attack panel, which
 * picks an equipment-panel call from its spell name and any overrides. Class feature panels show
 * and spend enhancement uses, taking buffed uses first and saving the character list; equipment
 * header panels toggle an equipment tab.
 */
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using SellaTro.UI;
using SellaTro.Data;
using SellaTro.Utilities;

namespace SellaTro
{
    /// <summary>
    /// Shared base for clickable sheet panels; subclasses attach their listeners to PanelButton in
    /// Start, so it must be assigned in the inspector (only the ability panel checks it for null).
    /// </summary>
    public abstract class BC_CharacterSheetPanel: MonoBehaviour
    {
        [Header("Character Sheet Panel (Base Class)")]
        [SerializeField] internal CS_Button PanelButton;
    }

    /// <summary>
    /// One ability row. Its texts are written by SetNewAbilityValue with small "Mod"/"Save"
    /// prefixes, and the click handler strips those same prefixes back out when it builds the help
    /// message.
    /// </summary>
    public class CS_AbilityPanel :BC_CharacterSheetPanel
    {
        [SerializeField] internal TextMeshProUGUI AbilityText = null;
        [SerializeField] internal TextMeshProUGUI AbilityValue = null;
        [SerializeField] internal TextMeshProUGUI AbilityModifier = null;
        [SerializeField] internal TextMeshProUGUI AbilitySave = null;
        //Bags NO JSON
        [SerializeField, TextArea] internal string AbilityHelp;

        /// <summary>
        /// Its Lookup string is the key under which this ability's buff is read from and written to
        /// the character's stack data, and it is also sent in the network instruction.
        /// </summary>
        internal DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData AbilityStatsData = null;
        internal DS_CharacterSingleJSON.DS_CharacterDetailData CharacterData = null;
        internal bool IsProficient = false;
        /// <summary>
        /// Index into CharacterData.AbilityData; it stays -1 until set, so every roll and buff path
        /// needs it set to a valid index before the panel is clicked.
        /// </summary>
        internal int AbilityIndex = -1;

        private void Start()
        {
            if (PanelButton != null)
            {
                PanelButton.onClick.AddListener(delegate
                {
                    string buffMessage = "";
                    string proficiencyInfo = IsProficient ? "\n<b><color=green>You are proficient in this ability</color></b>" : "";
                    //Display for specific info
                    int _CurrentBuff = CS_StackingModule.GetStackValue(CharacterData.StackData, CS_StackingModule.ENUM_StackType.Ability, AbilityStatsData.Lookup, 0);
                    // The two Replace calls remove the "<size=8>Mod</size>\n" and
                    // "<size=8>Save</size>\n" prefixes written by SetNewAbilityValue, leaving only
                    // the values in the message.
                    buffMessage = string.Format("<b>Your {0} Value is {1}</b>\nYour modifier is {2} and your save is {3}{4}\n\n{5}", AbilityText.text, AbilityValue.text, AbilityModifier.text.Replace("<size=8>Mod</size>\n", ""), AbilitySave.text.Replace("<size=8>Save</size>\n", ""), proficiencyInfo, AbilityHelp);

                    //If main dialog is open display as big dialog
                    if (CS_SceneLoader.SceneLoaderInstance.CurrentScene != "SC_CharacterSheet")
                    {
                        // Outside the character sheet scene, only information is shown; buffs and
                        // rolls are not offered there.
                        CS_DialogModule.DialogController.DisplayInformationScroller(string.Format("<b>{0} Ability", AbilityText.text), buffMessage, 0);
                    }
                    else
                    {
                        ModalPanelDetails<UnityAction<int>> _ModalDialogDetails = new ModalPanelDetails<UnityAction<int>>(AbilityText.text.ToUpper() + " Ability", "Add a <color=yellow>{0}</color> buff or penalty to your ability stat?\n\n" + buffMessage);
                        _ModalDialogDetails.CloseDetails = new EventButtonDetails<UnityAction<int>>("", delegate (int x) { });
                        _ModalDialogDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Roll Check", delegate (int _AdditionalValue)
                        {
                            // The roll string is the RollsMain dice expression followed by a
                            // signed modifier. The modifier comes from the base score plus the
                            // buff snapshot; the number picked in the dialog is not used here.
                            CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll(AbilityText.text + " Check", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[1].Value + CS_CoreRulesModule.GetIntWithPlusMinusPrefix(CS_CoreRulesModule.GetAbilityModifier(CharacterData.AbilityData[AbilityIndex].Value + _CurrentBuff)), true, false, true, true);
                        });
                        _ModalDialogDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Roll Save", delegate (int _AdditionalValue)
                        {
                            // A save uses the same buffed score as a check, plus the proficiency
                            // bonus and the panel's IsProficient flag.
                            CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll(AbilityText.text + " Save", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[2].Value + CS_CoreRulesModule.GetIntWithPlusMinusPrefix(CS_CoreRulesModule.GetAbilitySave(CharacterData.AbilityData[AbilityIndex].Value + _CurrentBuff, CharacterData.CombatStats.ProficiencyBonus, IsProficient)), true, false, true, true);
                        });
                        // Remove Buff is offered only when a buff is currently stored.
                        if (_CurrentBuff != 0)
                        {
                            _ModalDialogDetails.Button3Details = new EventButtonDetails<UnityAction<int>>("Remove Buff", delegate (int x)
                            {
                                // Passing 0 makes SetNewAbilityValue remove the stack entry and
                                // restore the plain score.
                                SetNewAbilityValue(0);
                            }); ;
                        }
                        // The dialog's chosen value replaces the stored buff rather than adding to
                        // it, because the stack write uses Replacement math.
                        _ModalDialogDetails.Button4Details = new EventButtonDetails<UnityAction<int>>("Save Buff", delegate(int _AdditionalValue)
                        {
                            SetNewAbilityValue(_AdditionalValue);
                        });
                        // The picker starts at the current buff and is given the -50 to 50 range.
                        CS_DialogModule.DialogController.GetQuickIntAdv(_ModalDialogDetails, _CurrentBuff, -50, 50);
                    }
                });

                PanelButton.onLongPress.AddListener(delegate
                {
                    CS_SpecialRollSelection _SpecialRollDialog = Instantiate(CS_GlobalCache.GlobalCacheInstance.SpecialRollsPrefab, CS_DialogGameModule.DialogController.gameObject.transform).GetComponent<CS_SpecialRollSelection>();

                    // Array order matters: the callback's _Type indexes this array, and type 0 is
                    // treated as the check while any other value is treated as the save.
                    CS_SpecialRollSelection.SpecialRollSetup[] _SpecialRollSetup = new CS_SpecialRollSelection.SpecialRollSetup[2] {
                    new CS_SpecialRollSelection.SpecialRollSetup(AbilityText.text + " Check",CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[1]),
                    new CS_SpecialRollSelection.SpecialRollSetup(AbilityText.text + " Save",CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[2])
                };

                    _SpecialRollDialog.SetUpSpecialRollsDialog(AbilityText.text + " Special Rolls", _SpecialRollSetup, delegate (int _Type, string _Dice)
                    {
                        // Here the buff is re-read when the roll is made, not when the dialog
                        // opened.
                        int _CurrentBuff = CS_StackingModule.GetStackValue(CharacterData.StackData, CS_StackingModule.ENUM_StackType.Ability, AbilityStatsData.Lookup, 0);
                        if (_Type == 0)
                        {
                            _CurrentBuff = CS_CoreRulesModule.GetAbilityModifier(CharacterData.AbilityData[AbilityIndex].Value + _CurrentBuff);
                        }
                        else
                        {
                            _CurrentBuff = CS_CoreRulesModule.GetAbilitySave(CharacterData.AbilityData[AbilityIndex].Value + _CurrentBuff, CharacterData.CombatStats.ProficiencyBonus, IsProficient);
                        }
                        CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll(_SpecialRollSetup[_Type].RollName, _Dice + CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_CurrentBuff), true, false, true, true);

                        // The dialog is destroyed after a roll and also on cancel (second
                        // delegate), so it never stays open.
                        Destroy(_SpecialRollDialog.gameObject);
                    }, delegate { Destroy(_SpecialRollDialog.gameObject); });
                });
            }
        }

        /// <summary>
        /// Resets only the visible texts and help; CharacterData, AbilityStatsData and AbilityIndex
        /// keep their values.
        /// </summary>
        public void Clear()
        {
            AbilityHelp = "";
            AbilityText.text = "";
            AbilityValue.text = "";
            AbilityModifier.text = "";
            AbilitySave.text = "";
        }

        /// <summary>
        ///     Change or remove buff on ability - change all details
        /// </summary>
        private void SetNewAbilityValue(int _AdditionalValue)
        {
            // Colour shows the buff's sign, e.g. base 14 with +2 shows "<color=green>16</color>",
            // with -3 shows red 11, and with 0 shows plain 14.
            if (_AdditionalValue > 0)
            {
                AbilityValue.text = string.Format("<color=green>{0}</color>", CharacterData.AbilityData[AbilityIndex].Value + _AdditionalValue);
            }
            else if(_AdditionalValue < 0)
            {
                AbilityValue.text = string.Format("<color=red>{0}</color>", CharacterData.AbilityData[AbilityIndex].Value + _AdditionalValue);
            }
            else
            {
                AbilityValue.text = (CharacterData.AbilityData[AbilityIndex].Value + _AdditionalValue).ToString();
            }


            // Zero means no buff, so the entry is removed instead of storing a zero.
            if (_AdditionalValue != 0)
            {
                CS_StackingModule.AddToStack(CharacterData.StackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList, CS_StackingModule.ENUM_StackType.Ability, AbilityStatsData.Lookup, _AdditionalValue, false, "", -1, CS_StackingModule.ENUM_StackMathType.Replacement);
            }
            else
            {
                CS_StackingModule.RemoveFromStack(CharacterData.StackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList, CS_StackingModule.ENUM_StackType.Ability, AbilityStatsData.Lookup);
            }
            // Modifier and save are recomputed from the buffed score. The save here uses the
            // AbilityData entry's IsProficient, while the click dialog uses the panel's
            // IsProficient field.
            AbilityModifier.text = string.Format("<size=8>Mod</size>\n{0}", CS_CoreRulesModule.GetAbilityModifierDisplay(CharacterData.AbilityData[AbilityIndex].Value + _AdditionalValue));
            AbilitySave.text = string.Format("<size=8>Save</size>\n{0}", CS_CoreRulesModule.GetAbilitySaveDisplay(CharacterData.AbilityData[AbilityIndex].Value + _AdditionalValue, CharacterData.CombatStats.ProficiencyBonus, CharacterData.AbilityData[AbilityIndex].IsProficient));

            //Update attack displays as ability value could change attack mod
            StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadAttacksAndEquipment(CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.ShowCombatActionsMaximized, CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.EquipmentToShow, true));

            // The change is sent only in Character mode, when the server helper exists and at
            // least one player is connected; otherwise it stays local.
            if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character && CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
            {
                CS_ConnectedInstructionData _InstructionData = new CS_ConnectedInstructionData();
                _InstructionData.NetworkID = TNet.TNManager.playerID;
                _InstructionData.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                _InstructionData.CharacterID = CharacterData.CharacterID;
                // The first int is a fixed instruction code, and the second is the new buff (0
                // means it was removed).
                _InstructionData.IntArray = new int[] { 2, _AdditionalValue };
                _InstructionData.StringArray = new string[] { AbilityStatsData.Lookup, "" };
                _InstructionData.BoolArray = new bool[1];
                CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendStackChangeByPlayer(_InstructionData, CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter);
            }
        }
    }

    /// <summary>
    /// Attack row whose click is routed to its EquipmentPanel. SpellName selects which ClickButton
    /// overload is used.
    /// </summary>
    public class CS_AttackPanel : BC_CharacterSheetPanel
    {
        [Header("Attack Panel")]
        [SerializeField] internal TextMeshProUGUI AttackText = null;
        [SerializeField] internal TextMeshProUGUI AttackBonus = null;
        [SerializeField] internal TextMeshProUGUI AttackDamage = null;

        //Bags JSON
        internal string SpellName = null;
        internal CS_EquipmentPanel EquipmentPanel = null;
        internal DS_EquipmentJSON.DS_EquipmentItemData EquipmentLookup = null;
        internal CS_StackingModule.DS_StackData EquipmentItemAction = null;
        /// <summary>
        /// Holds the item's action data used for the "_S_" and spell routes.
        /// </summary>
        internal DS_CharacterSingleJSON.DS_StorageItemActionData StorageItemActionLookup = null; //This includes default action from Equipment Lookup and buffs - build from Player character over equipment main

        private void Start()
        {
            PanelButton.onClick.AddListener(delegate
            {
                // A direct tap passes no overrides, so it always takes one of the routes keyed on
                // SpellName alone.
                ClickButton(null, null, null);
            });

            PanelButton.onLongPress.AddListener(delegate
            {
                //When long clicked with touch - Do nothing
            });
        }

        /// <summary>
        /// Four routes. With no spell name and both overrides set, the override item and storage
        /// data are used. With no spell name otherwise, only the lookup is passed. With SpellName
        /// equal to "_S_" (any case), the action data is passed without a spell. Any other name is
        /// passed on as a spell.
        /// </summary>
        internal void ClickButton(DS_EquipmentJSON.DS_EquipmentItemData _OverrideEquipmentItemData, DS_CharacterSingleJSON.DS_StorageItemData _OverrideStorageItemData,BC_CharacterSheetPanel _CharacterSheetPanel)
        {
            if (string.IsNullOrEmpty(SpellName) == true && _OverrideEquipmentItemData != null && _OverrideStorageItemData != null)
            {
                // The explicit cast requires _CharacterSheetPanel to be a CS_AttackTextPanel or
                // null; any other panel type makes the cast throw.
                EquipmentPanel.ClickButton(_OverrideEquipmentItemData, EquipmentItemAction, _OverrideStorageItemData, (CS_AttackTextPanel)_CharacterSheetPanel);
            }
            else if (string.IsNullOrEmpty(SpellName) == true)
            {
                EquipmentPanel.ClickButton(EquipmentLookup, null);
            }
            else if (SpellName.Equals("_S_", System.StringComparison.OrdinalIgnoreCase) == true)
            {
                EquipmentPanel.ClickButton(EquipmentLookup, EquipmentItemAction, StorageItemActionLookup);
            }
            else
            {
                EquipmentPanel.ClickButton(EquipmentLookup, EquipmentItemAction, StorageItemActionLookup, SpellName);
            }
        }
    }

    /// <summary>
    /// Secondary text line under an attack. It has no routing of its own and delegates to
    /// PrimaryDisplayPanel, which must be set before a click.
    /// </summary>
    public class CS_AttackTextPanel : BC_CharacterSheetPanel
    {
        [SerializeField] internal TextMeshProUGUI DisplayText = null;

        //Bags NO JSON
        internal string DisplayName = null;
        internal int DisplayAmount;
        internal CS_AttackPanel PrimaryDisplayPanel = null;

        internal DS_EquipmentJSON.DS_EquipmentItemData EquipmentOverrideLookup = null;
        internal DS_CharacterSingleJSON.DS_StorageItemData StorageItemOverrideData = null;

        private void Start()
        {
            PanelButton.onClick.AddListener(delegate
            {
                // Passing this panel lets the primary route to the override branch. If either
                // override is null, the primary falls back to its own data.
                PrimaryDisplayPanel.ClickButton(EquipmentOverrideLookup, StorageItemOverrideData, this);
            });

            PanelButton.onLongPress.AddListener(delegate
            {
                //When long clicked with touch - Do nothing
            });
        }
    }
    /// <summary>
    /// Plain holder of detail texts. It is not a BC_CharacterSheetPanel and wires no button
    /// listeners.
    /// </summary>
    public class CS_CharacterDetailsPanel : MonoBehaviour
    {
        [SerializeField] internal TextMeshProUGUI CharacterDetailHeader = null;
        [SerializeField] internal CS_TMPLinkable CharacterDetailDetails = null;
        [SerializeField] internal TextMeshProUGUI CharacterDetailDMNotes = null; 

        //Bags NO JSON
        internal bool AllowEdit = false;
    }

    /// <summary>
    /// Enhancement row. PopulatePanel must run first because the click handler and
    /// UpdateEnhancement dereference EnhancementData.
    /// </summary>
    public class CS_ClassFeaturePanel : BC_CharacterSheetPanel
    {
        [SerializeField] private TextMeshProUGUI ClassFeatureHeader = null;
        [SerializeField] private TextMeshProUGUI ClassFeatureUses = null;
        [SerializeField] private CS_TMPLinkable ClassFeatureDetail = null;
        [SerializeField] private TextMeshProUGUI ClassFeatureReference = null;

        //Bags JSON
        private DS_CharacterSingleJSON.DS_EnhancementData EnhancementData;
        /// <summary>
        /// Refreshed by name on every click, so the gameset lookup reflects the current enhancement
        /// list.
        /// </summary>
        private DS_EnhancementsJSON.DS_EnhancementsData LookupData;

        // Start is called before the first frame update
        void Start()
        {
            PanelButton.onClick.AddListener(delegate
            {
                LookupData = CS_GlobalData.GlobalDataInstance.EnhancementListData.GetEnhancementByName(EnhancementData.Name);
                if (LookupData == null)
                {
                    CS_DialogModule.DialogController.DisplayInformationBox(string.Format("<style=gmbold>{0}</style><br>Enhancement not found in Gameset", EnhancementData.Name), 0f);
                }
                else
                {
                    //Bags Variables
                    int _CurrentUseBuff = CS_StackingModule.GetStackValue(EnhancementData.EnhanceStackData, CS_StackingModule.ENUM_StackType.EnhanceUses, "", 0);

                    //Bags - Detail Messages
                    string _ClassFeatureMessage = "";
                    // Checks run in this order, so passive wins over uses. For example, UsesLeft 2
                    // with buff -2 gives 0 and shows "no uses left", while UsesLeft 2 with buff +1
                    // shows "USES LEFT: 2 BUFFED TO: 3".
                    if (EnhancementData.IsPassive == true)
                    {
                        _ClassFeatureMessage += "<size=26><color=green>PASSIVE ENHANCEMENT</color></size><br>";
                    }
                    else if ((EnhancementData.UsesLeft + _CurrentUseBuff) <= 0)
                    {
                        _ClassFeatureMessage += "<size=26><color=red>YOU HAVE NO USES LEFT</color></size><br>";
                    }
                    else if (_CurrentUseBuff == 0)
                    {
                        _ClassFeatureMessage += string.Format("<size=26>USES LEFT: {0}</size><br>", EnhancementData.UsesLeft);
                    }
                    else
                    {
                        _ClassFeatureMessage += string.Format("<size=26><color=green>USES LEFT: {0} BUFFED TO: {1}</color></size><br>", EnhancementData.UsesLeft, EnhancementData.UsesLeft + _CurrentUseBuff);
                    }

                    // Uses the linkable's original text rather than its displayed text.
                    _ClassFeatureMessage += ClassFeatureDetail.GetOriginalText;

                    if(string.IsNullOrEmpty(ClassFeatureReference.text) == false)
                    {
                        _ClassFeatureMessage += "<br><br><color=cyan>Reference: " + ClassFeatureReference.text + "</color>";
                    }

                    ModalPanelDetails _ModalDialogDetails = new ModalPanelDetails(ClassFeatureHeader.text, _ClassFeatureMessage);
                    _ModalDialogDetails.CloseDetails = new EventButtonDetails("", delegate { });

                    // Passive enhancements get only the close button, with no buff or use actions.
                    if (EnhancementData.IsPassive == false)
                    {
                        _ModalDialogDetails.Button1Details = new EventButtonDetails("Buff Enhancement", delegate
                        {
                            ModalPanelDetails<UnityAction<int>> _ModalDialogAdvDetails = new ModalPanelDetails<UnityAction<int>>("Temporary Enhancement Buff", "Add a <color=yellow>{0}</color> buff or penalty to your enhancement?");

                            _ModalDialogAdvDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", delegate (int x) { });

                            // The captured _CurrentUseBuff decides whether Remove Buff appears;
                            // passing 0 to UpdateEnhancement removes the stack entry.
                            if (_CurrentUseBuff != 0)
                            {
                                _ModalDialogAdvDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Remove Buff", delegate (int x)
                                {
                                    UpdateEnhancement(0);
                                }); ;
                            }

                            _ModalDialogAdvDetails.Button3Details = new EventButtonDetails<UnityAction<int>>("Set Buff Enhancement", delegate (int _EnhancementBuff)
                            {
                                UpdateEnhancement(_EnhancementBuff);
                            });

                            CS_DialogModule.DialogController.GetQuickIntAdv(_ModalDialogAdvDetails, _CurrentUseBuff, -50, 50);
                        });

                        // Use is offered only while base uses plus buff are above zero.
                        if ((EnhancementData.UsesLeft + _CurrentUseBuff) > 0)
                        {
                            _ModalDialogDetails.Button4Details = new EventButtonDetails("Use Enhancement", delegate
                            {
                                if (LookupData.MultiUseQty == true)
                                {
                                    // Asks how many uses to spend; the buffed total is passed as
                                    // the limit to GetQuickInt.
                                    ModalPanelDetails<UnityAction<int>> _ModalDialogPositiveIntDetails = new ModalPanelDetails<UnityAction<int>>("", string.Format("How Many<br>{0}<br>do you want to use?", EnhancementData.Name));
                                    _ModalDialogPositiveIntDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", delegate (int x) { });
                                    _ModalDialogPositiveIntDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Use Enhancement", delegate (int _TotalUsed)
                                    {
                                        // Buffed uses are spent first. With UsesLeft 3, buff 2 and
                                        // 1 used, the buff becomes 1. With 4 used, UsesLeft
                                        // becomes (3+2)-4 = 1 and the buff becomes 0.
                                        if (_TotalUsed <= _CurrentUseBuff)
                                        {
                                            _CurrentUseBuff -= _TotalUsed;
                                        }
                                        else
                                        {
                                            EnhancementData.UsesLeft = (EnhancementData.UsesLeft + _CurrentUseBuff) - _TotalUsed;
                                            _CurrentUseBuff = 0;
                                        }
                                        // The stack is rewritten (or cleared at 0) before saving,
                                        // so the saved JSON holds both the new buff and the new
                                        // UsesLeft.
                                        UpdateEnhancement(_CurrentUseBuff);

                                        CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                                        CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=green>Enhancement: {0} was used successfully {1} times.</color>", EnhancementData.Name, _TotalUsed));
                                    });

                                    CS_DialogModule.DialogController.GetQuickInt(_ModalDialogPositiveIntDetails, 0, (EnhancementData.UsesLeft + _CurrentUseBuff), 1);
                                }
                                else
                                {
                                    // Single use also spends a positive buff first; only when no
                                    // positive buff remains is UsesLeft decremented.
                                    if (_CurrentUseBuff > 0)
                                    {
                                        _CurrentUseBuff--;
                                    }
                                    else
                                    {
                                        EnhancementData.UsesLeft--;
                                    }
                                    UpdateEnhancement(_CurrentUseBuff);

                                    CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                                    CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=green>Enhancement: {0} was used successfully.</color>", EnhancementData.Name));
                                }
                            });
                        }
                    }

                    CS_DialogModule.DialogController.AskQuestionScroller(_ModalDialogDetails, false);
                }
            });

            PanelButton.onLongPress.AddListener(delegate
            {
                //No Long click in individual panel, only main panel
            });
        }

        /// <summary>
        /// Stores the data for later clicks and renders the same use states as the click message,
        /// without the size tags.
        /// </summary>
        public void PopulatePanel(DS_CharacterSingleJSON.DS_EnhancementData _EnhancementData)
        {
            EnhancementData = _EnhancementData;

            int _EnhancementBuff = CS_StackingModule.GetStackValue(EnhancementData.EnhanceStackData, CS_StackingModule.ENUM_StackType.EnhanceUses, "", 0);

            ClassFeatureHeader.text = _EnhancementData.Name;
            if (EnhancementData.IsPassive == true)
            {
                ClassFeatureUses.text = "<color=green>PASSIVE ENHANCEMENT</color><br>";
            }
            else if ((EnhancementData.UsesLeft + _EnhancementBuff) <= 0)
            {
                ClassFeatureUses.text = "<color=red>YOU HAVE NO USES LEFT</color><br>";
            }
            else if (_EnhancementBuff == 0)
            {
                ClassFeatureUses.text = string.Format("USES LEFT: {0}<br>", EnhancementData.UsesLeft);
            }
            else
            {
                ClassFeatureUses.text = string.Format("<color=green>USES LEFT: {0} BUFFED TO: {1}</color><br>", EnhancementData.UsesLeft, EnhancementData.UsesLeft + _EnhancementBuff);
            }
            // The uses line is hidden entirely for passive enhancements.
            ClassFeatureUses.gameObject.SetActive(!_EnhancementData.IsPassive);

            DS_EnhancementsJSON.DS_EnhancementsData _FoundEnhancement = CS_GlobalData.GlobalDataInstance.EnhancementListData.GetEnhancementByName(_EnhancementData.Name);
            if (_FoundEnhancement != null)
            {
                // Falls back to placeholder text when the gameset entry exists but has a null
                // description.
                ClassFeatureDetail.SetText(_FoundEnhancement.Description ?? "Description Not Found");
            }
            else
            {
                ClassFeatureDetail.SetText("Enhancement not found in Gameset");
            }
        }

        /// <summary>
        /// Redraws the uses line for the given buff, then stores it with Replacement math, or
        /// removes the stack entry when it is 0.
        /// </summary>
        private void UpdateEnhancement(int _EnhancementBuff)
        {
            if (EnhancementData.IsPassive == true)
            {
                ClassFeatureUses.text = "<color=green>PASSIVE ENHANCEMENT</color></size><br>";
            }
            else if ((EnhancementData.UsesLeft + _EnhancementBuff) <= 0)
            {
                ClassFeatureUses.text = "<color=red>YOU HAVE NO USES LEFT</color></size><br>";
            }
            else if (_EnhancementBuff == 0)
            {
                ClassFeatureUses.text = string.Format("USES LEFT: {0}<br>", EnhancementData.UsesLeft);
            }
            else
            {
                ClassFeatureUses.text = string.Format("<color=green>USES LEFT: {0} BUFFED TO: {1}</color><br>", EnhancementData.UsesLeft, EnhancementData.UsesLeft + _EnhancementBuff);
            }

            if (_EnhancementBuff != 0)
            {
                CS_StackingModule.AddToStack(EnhancementData.EnhanceStackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList, CS_StackingModule.ENUM_StackType.EnhanceUses, "", _EnhancementBuff, false, "", -1, CS_StackingModule.ENUM_StackMathType.Replacement);
            }
            else
            {
                CS_StackingModule.RemoveFromStack(EnhancementData.EnhanceStackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList, CS_StackingModule.ENUM_StackType.EnhanceUses, "");
            }

            if(CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character && CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
            {
                CS_ConnectedInstructionData _InstructionData = new CS_ConnectedInstructionData();
                _InstructionData.NetworkID = TNet.TNManager.playerID;
                _InstructionData.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                _InstructionData.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;
                _InstructionData.IntArray = new int[] { 7, _EnhancementBuff };
                _InstructionData.StringArray = new string[] { "", "" };
                _InstructionData.BoolArray = new bool[1];
            }
        }
    }

    /// <summary>
    /// Group header in the equipment list. ItemType identifies the group, and isTabOpen tracks
    /// whether its items are shown.
    /// </summary>
    public class CS_EquipmentHeaderPanel : BC_CharacterSheetPanel
    {
        [SerializeField] private TextMeshProUGUI EquipmentTitle = null;
        [SerializeField] private TextMeshProUGUI EquipmentEquiped = null;
        [SerializeField] private TextMeshProUGUI EquipmentQty = null;

        //Bags NO JSON
        public string ItemType = null;
        public bool isTabOpen = true;

        private void Start()
        {
            PanelButton.onClick.AddListener(delegate
            {
                // The flag is flipped before the coroutine starts, since ShowHideEquipmentTab
                // receives this panel and can read the new state from it.
                isTabOpen = !isTabOpen;
                StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.ShowHideEquipmentTab(this));
            });

            PanelButton.onLongPress.AddListener(delegate
            {
                //When long clicked with touch - Do nothing
            });
        }

        public void PopulatePanel(string _ItemType)
        {
            ItemType = _ItemType;
            // Two-step lookup: LookUpItemTypes maps the type code to an index into ItemTypes,
            // whose Name becomes the title.
            EquipmentTitle.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ItemTypes[CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.LookUpItemTypes[ItemType]].Name;
            // Only the "W" and "AS" groups show an Equipped column heading.
            EquipmentEquiped.text = (ItemType == "W" || ItemType == "AS") ? "Equipped" : "";
            EquipmentQty.text = "Quantity";
        }

        /// <summary>
        /// Header for items whose type is not in the game set. ItemType is set to empty rather than
        /// null.
        /// </summary>
        public void PopulatePanelMissingItem()
        {
            ItemType = "";
            EquipmentTitle.text = "Missing From Game Set";
            EquipmentEquiped.text = "";
            EquipmentQty.text = "Quantity";
        }
    }
}
