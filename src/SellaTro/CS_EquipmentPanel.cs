/*
 * Drives one equipment row of a Unity character sheet and the chain of modal dialogs that open
 * from it. PopulatePanel, or PopulatePanelMissingFromGameSet for items without an equipment
 * definition, fills the row's fields and labels, and every click handler reads those fields
 * afterwards. So a populate call has to run before any click. The dialogs for actions, learning,
 * notes, renaming, charges and range buffs all change the same shared CharacterItemLookup record
 * in place. Most of them then call SaveJSON and RefreshEquipment so the change persists and the
 * sheet redraws. Global charges live on the stored item, with their maximum on the equipment
 * definition, while solo charges live on each stored action entry.
 */
using SellaTro.Data;
using System.Collections.Generic;
using System;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

namespace SellaTro
{
    /// <summary>
    /// Inherits PanelButton from BC_CharacterSheetPanel; Start relies on that button's onClick and
    /// onLongPress events.
    /// </summary>
    public class CS_EquipmentPanel : BC_CharacterSheetPanel
    {
        [Header("Equipment Panel")]
        public TextMeshProUGUI EquipmentText = null;
        /// <summary>
        /// Shows "Y" when the stored item is equipped and stays blank otherwise. PopulatePanel and
        /// the Equip/Unequip button in the actions menu both write it.
        /// </summary>
        [SerializeField] TextMeshProUGUI EquipmentEquiped = null;

        public TextMeshProUGUI EquipmentQtyText = null;
        /// <summary>
        /// Copied from the stored item's Qty on every populate; any value below 1 is rendered as a
        /// red "None" instead of the number.
        /// </summary>
        public int EquipmentQty = 0;
        /// <summary>
        /// Set from the definition's Weight_Int in PopulatePanel only; the missing-from-game-set
        /// path leaves whatever value was there before.
        /// </summary>
        public float EquipmentWeight = 0;

        /// <summary>
        /// The list that holds this item. The rename and quantity dialogs receive it so they can
        /// work on the item's siblings as well.
        /// </summary>
        public List<DS_CharacterSingleJSON.DS_StorageItemData> StorageItemDataList = null;
        /// <summary>
        /// The equipment definition. It is null after PopulatePanelMissingFromGameSet, which sends
        /// a later click down the "not found" branch.
        /// </summary>
        public DS_EquipmentJSON.DS_EquipmentItemData EquipmentLookup = null;
        /// <summary>
        /// The character's own copy of the item, and the object every dialog mutates. Replacing it,
        /// as the override in the two-argument ClickButton does, changes which record all later
        /// edits touch.
        /// </summary>
        public DS_CharacterSingleJSON.DS_StorageItemData CharacterItemLookup = null;
        public TextMeshProUGUI StorageLabel = null;

        /// <summary>
        /// Display name kept from the last populate call, so that UpdateEquipmentBuffs can rebuild
        /// the row with the same arguments.
        /// </summary>
        private string Name;
        /// <summary>
        /// True only when the definition's ItemType is "A". The missing-from-game-set path never
        /// resets it, so it keeps its earlier value there.
        /// </summary>
        public bool IsAmmo;

        // Simple extra buffs on equipment
        private int RangeMinBuff = 0;
        /// <summary>
        /// Both range buffs are cached from EquipStackData in PopulatePanel. GetBuff edits them,
        /// and UpdateEquipmentBuffs writes them back to the stack.
        /// </summary>
        private int RangeMaxBuff = 0;

        void Start()
        {
            // The lambda reads the EquipmentLookup field when the button is clicked, not when
            // Start runs, so a later repopulate still takes effect. Passing a null override keeps
            // the current CharacterItemLookup.
            PanelButton.onClick.AddListener(delegate { ClickButton(EquipmentLookup, null); });
            // A long press is registered with an empty handler, so it has no effect on this row.
            PanelButton.onLongPress.AddListener(delegate { });
        }

        /// <summary>
        /// Used when the stored item has no matching equipment definition. The row shows the lookup
        /// name in grey with no equip flag, and clearing EquipmentLookup routes any click to the
        /// "Equipment not found" box.
        /// </summary>
        public void PopulatePanelMissingFromGameSet(List<DS_CharacterSingleJSON.DS_StorageItemData> _StorageItemDataList, DS_CharacterSingleJSON.DS_StorageItemData _CharacterItemLookup, TextMeshProUGUI _StorageLabel)
        {
            StorageItemDataList = _StorageItemDataList;
            EquipmentLookup = null;
            CharacterItemLookup = _CharacterItemLookup;
            StorageLabel = _StorageLabel;
            Name = _CharacterItemLookup.LookupName;

            // Quantity is shown as in PopulatePanel: for example, 0 shows red "None" and 3 shows
            // "3".
            EquipmentQty = _CharacterItemLookup.Qty;

            EquipmentText.text = string.Format("<color=grey>{0}</color>", Name);
            EquipmentEquiped.text = "";
            EquipmentQtyText.text = EquipmentQty < 1 ? "<color=red>None</color>" : EquipmentQty.ToString();
        }

        /// <summary>
        /// Fills the row for an item that has a definition. It also refreshes IsAmmo, the weight
        /// and both cached range buffs. UpdateEquipmentBuffs calls it again after a buff changes.
        /// </summary>
        public void PopulatePanel(string _Name, List<DS_CharacterSingleJSON.DS_StorageItemData> _StorageItemDataList, DS_EquipmentJSON.DS_EquipmentItemData _EquipmentLookup, DS_CharacterSingleJSON.DS_StorageItemData _CharacterItemLookup, TextMeshProUGUI _StorageLabel)
        {
            StorageItemDataList = _StorageItemDataList;
            EquipmentLookup = _EquipmentLookup;
            CharacterItemLookup = _CharacterItemLookup;
            StorageLabel = _StorageLabel;
            Name = _Name;
            // Set text                        
            EquipmentEquiped.text = CharacterItemLookup.IsEquiped ? "Y" : "";

            EquipmentQty = CharacterItemLookup.Qty;
            EquipmentQtyText.text = EquipmentQty < 1 ? "<color=red>None</color>" : CharacterItemLookup.Qty.ToString();

            EquipmentWeight = EquipmentLookup.Weight_Int;
            // Any ItemType other than exactly "A", including null, gives false.
            IsAmmo = EquipmentLookup.ItemType == "A" ? true : false;

            // Have to set them separately because they can be de-activated in the Attack UI Lists (and default to true)
            RangeMinBuff = CS_StackingModule.GetStackValue(_CharacterItemLookup.EquipStackData, CS_StackingModule.ENUM_StackType.EquipRangeMin, "");
            // A missing stack entry is expected to come back as 0, which is what leaves the name
            // uncoloured on the next line.
            RangeMaxBuff = CS_StackingModule.GetStackValue(_CharacterItemLookup.EquipStackData, CS_StackingModule.ENUM_StackType.EquipRangeMax, "");
            // The name turns green when either range buff is nonzero. For example, a min buff of 0
            // and a max buff of -2 still gives green text.
            if (RangeMinBuff != 0 || RangeMaxBuff != 0)
                EquipmentText.text = string.Format("<color=green>{0}</color>", CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentTextDisplay(Name, EquipmentLookup, CharacterItemLookup));
            else
                EquipmentText.text = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentTextDisplay(Name, EquipmentLookup, CharacterItemLookup);
            
        }
        /// <summary>
        /// Spell-casting overload. The spell is looked up by name first, so the dialog is only
        /// built for spells the spell list knows.
        /// </summary>
        internal void ClickButton(DS_EquipmentJSON.DS_EquipmentItemData _EquipmentLookup, CS_StackingModule.DS_StackData _EquipmentActionLookup, DS_CharacterSingleJSON.DS_StorageItemActionData _StorageItemActionLookup, string _SpellToCast)
        {
            // See if the "Spell" can be processed BEFORE the Modal Popup displays
            DS_SpellsJSON.DS_SpellData _SpellLookup = CS_GlobalData.GlobalDataInstance.SpellListData.GetSpell(_SpellToCast);
            // If the spell is unknown, the method returns without any message or dialog.
            if (_SpellLookup == null)
            {
                return;
            }

            // Values[1] drives the title. With a value of 1 or less the title is just the spell
            // name; with 3 it becomes "Name (Level 3)". CastClicked subtracts the same Values[1]
            // as the charge cost.
            ModalPanelDetails _Details = new ModalPanelDetails((_EquipmentActionLookup.Values[1] <= 1 ? _SpellLookup.Name : string.Format("{0} (Level {1})", _SpellLookup.Name, _EquipmentActionLookup.Values[1])),
                CS_GlobalData.GlobalDataInstance.SpellListData.GetSpellDescription(false, _SpellLookup));

            _Details.Button1Details = new EventButtonDetails("Cancel", delegate
            {
                // Do Nothing
            });
            // Passes the spell through so the solo-charge confirmation can name it.
            _Details.Button2Details = new EventButtonDetails("Change Charges", delegate
            {
                ChangeCharges(_SpellLookup, _EquipmentActionLookup, _StorageItemActionLookup);
            });
            _Details.Button3Details = new EventButtonDetails("Cast", delegate
            {
                CastClicked(_SpellLookup, _EquipmentActionLookup, _StorageItemActionLookup);
            });
            
            // Cancel does nothing. The other two buttons hand the same three lookups to
            // ChangeCharges or CastClicked, so the charge type is decided there from StackID.
            CS_DialogModule.DialogController.AskQuestionScroller(_Details, true);
        }

        /// <summary>
        /// Overload for non-spell magical actions. StringValues[0] is the action's title, and a
        /// null spell makes CastClicked and ChangeCharges use that title and "use"/"used" wording.
        /// </summary>
        internal void ClickButton(DS_EquipmentJSON.DS_EquipmentItemData _EquipmentLookup, CS_StackingModule.DS_StackData _EquipmentActionLookup, DS_CharacterSingleJSON.DS_StorageItemActionData _StorageItemActionLookup)
        {
            ModalPanelDetails _Details = new ModalPanelDetails((_EquipmentActionLookup.StringValues[0]),
                CS_GlobalData.GlobalDataInstance.EquipmentListData.GetMagicalDisplayNoPopup(_EquipmentActionLookup.StringValues, false));

            _Details.Button1Details = new EventButtonDetails("Cancel", delegate
            {
                // Do Nothing
            });
            _Details.Button2Details = new EventButtonDetails("Change Charges", delegate
            {
                ChangeCharges(null, _EquipmentActionLookup, _StorageItemActionLookup);
            });
            _Details.Button3Details = new EventButtonDetails("Use", delegate
            {
                CastClicked(null, _EquipmentActionLookup, _StorageItemActionLookup);
            });

            CS_DialogModule.DialogController.AskQuestionScroller(_Details, true);
        }

        /// <summary>
        /// Ammo overload. It shows the ammo's description and offers a Use button that opens the
        /// quantity dialog tied to the attack panel that asked for it.
        /// </summary>
        internal void ClickButton(DS_EquipmentJSON.DS_EquipmentItemData _EquipmentLookup, CS_StackingModule.DS_StackData _EquipmentActionLookup, DS_CharacterSingleJSON.DS_StorageItemData _AmmoStorageItem, CS_AttackTextPanel _AttackTextPanel)
        {
            // Falls back to a fixed sentence when the description is null or empty, so the popup
            // never shows a blank body.
            string _Description = string.Format("<size=18><b><u>AMMO DETAILS:</u></b><br>{0}</size></align></margin>", string.IsNullOrEmpty(_EquipmentLookup.Description) ? "Ammo has no description" : _EquipmentLookup.Description);
            ModalPanelDetails _Details = new ModalPanelDetails("Use " + _EquipmentLookup.Name, _Description);

            _Details.Button1Details = new EventButtonDetails("Close", delegate
            {
                // Do Nothing                
            });
            _Details.Button2Details = new EventButtonDetails("Use", delegate
            {
                // The refresh callback redraws the sheet after the quantity dialog finishes. The
                // attack panel and storage label are passed on with the item, not the current row.
                CS_DialogGameModule.DialogController.EquipmentChangeQtyDialog(delegate { CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.RefreshEquipment(); }, _EquipmentLookup, _AmmoStorageItem, StorageItemDataList, _AttackTextPanel, StorageLabel);
            });

            CS_DialogModule.DialogController.AskQuestionScroller(_Details, true);
        }

        /// <summary>
        /// Asks for a new charge count and writes it to whichever store the action's StackID points
        /// at. The two global StackIDs use the item's shared pool; every other StackID uses the
        /// action's own solo count.
        /// </summary>
        private void ChangeCharges(DS_SpellsJSON.DS_SpellData _SpellData, CS_StackingModule.DS_StackData _EquipmentActionLookup, DS_CharacterSingleJSON.DS_StorageItemActionData _StorageItemActionLookup)
        {
            string _Type;
            int _CurrentValue;
            int _MaximumValue;
            // The global branch reads the pool from the stored item and its cap from the
            // definition. The solo branch reads the count from the action entry and its cap from
            // Values[2].
            if (_EquipmentActionLookup.StackID == CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges ||
                _EquipmentActionLookup.StackID == CS_StackingModule.ENUM_StackType.Action_MagicalGlobalCharges)
            {
                _Type = "Global";
                _CurrentValue = CharacterItemLookup.GlobalChargesLeft;
                _MaximumValue = EquipmentLookup.GlobalChargesMax;
            }
            else
            {
                _Type = "Solo";
                _CurrentValue = _StorageItemActionLookup.ChargesLeft;
                _MaximumValue = _EquipmentActionLookup.Values[2];
            }

            // The body keeps literal {1} and {0} markers with the maximum appended after them.
            ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _Details =
                new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>
                ("Change " + _Type + " Charges", _Type + " Charge change from:\n<color=yellow>{1}</color> to <color=yellow>{0}</color> Max:" + _MaximumValue);

            _Details.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", delegate (int x)
            {
                // Do nothing
            });
            // The accept handler repeats the StackID test, so the value goes back to the same
            // store it was read from.
            _Details.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Accept Change", delegate (int x)
            {
                // Update Charge / Save
                if (_EquipmentActionLookup.StackID == CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges ||
                        _EquipmentActionLookup.StackID == CS_StackingModule.ENUM_StackType.Action_MagicalGlobalCharges)
                {
                    CharacterItemLookup.GlobalChargesLeft = x;
                    CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=green>Global Charge change was successful and set to {0}</color>", x));
                    CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                    CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.RefreshEquipment();
                }
                else if (_EquipmentActionLookup.Values[2] > 0)
                {
                    _StorageItemActionLookup.ChargesLeft = x;
                    CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=green>{0}<br>Solo Charge change was successful and set to {1}</color>",
                        _SpellData == null ? _EquipmentActionLookup.StringValues[0] : _SpellData.Name, x));
                    CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                    CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.RefreshEquipment();
                }
            });

            // The picker starts at the current count and is bounded from 0 to the maximum. For
            // example, 4 left out of 10 starts at 4 and allows 0 through 10.
            CS_DialogModule.DialogController.GetQuickIntAdv(_Details, _CurrentValue, 0, _MaximumValue);
        }

        /// <summary>
        /// Global-only variant opened from the actions menu "Change Charges" button, which only
        /// appears when GlobalChargesMax is above zero. It needs no action entry.
        /// </summary>
        private void ChangeCharges()
        {
            int _CurrentValue = CharacterItemLookup.GlobalChargesLeft;
            int _MaximumValue = EquipmentLookup.GlobalChargesMax;
            ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _Details =
                new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>
                ("Change Global Charges", "Global Charge change from:\n<color=yellow>{1}</color> to <color=yellow>{0}</color> Max:" + _MaximumValue);

            _Details.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", delegate (int x)
            {
                // Do nothing
            });
            // Unlike the solo path, this writes unconditionally, then saves and redraws.
            _Details.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Accept Change", delegate (int x)
            {
                CharacterItemLookup.GlobalChargesLeft = x;
                CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=green>Global Charge change was successful and set to {0}</color>", x));
                CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.RefreshEquipment();
            });            

            CS_DialogModule.DialogController.GetQuickIntAdv(_Details, _CurrentValue, 0, _MaximumValue);
        }

        /// <summary>
        /// Spends charges for one use of a spell or magical action. Values[1] is the cost, taken
        /// from the item's global pool or from the action's solo count depending on StackID.
        /// </summary>
        private void CastClicked(DS_SpellsJSON.DS_SpellData _SpellData, CS_StackingModule.DS_StackData _EquipmentActionLookup, DS_CharacterSingleJSON.DS_StorageItemActionData _StorageItemActionLookup)
        {
            // A null spell means a non-spell magical action, so the footer messages say
            // "use"/"used" instead of "cast".
            string _Cast = _SpellData == null ? "use" : "cast";
            string _Cast2 = _SpellData == null ? "used" : "cast";

            if (_EquipmentActionLookup.StackID == CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges ||
                _EquipmentActionLookup.StackID == CS_StackingModule.ENUM_StackType.Action_MagicalGlobalCharges)
            {
                // A global cap of 0 blocks the use with a message, whatever the current pool
                // holds.
                if (EquipmentLookup.GlobalChargesMax == 0)
                {
                    CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=red>Maximum Global charges for this item is set to zero. Ask your GM to change it."));
                }
                else if (CharacterItemLookup.GlobalChargesLeft >= _EquipmentActionLookup.Values[1])
                {
                    CharacterItemLookup.GlobalChargesLeft -= _EquipmentActionLookup.Values[1];
                    CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=green>{0}<br>was " + _Cast2 + " successfully and cost {1} global charges</color>",
                        _SpellData == null ? _EquipmentActionLookup.StringValues[0] : _SpellData.Name, _EquipmentActionLookup.Values[1]));
                    CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                    CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.RefreshEquipment();
                }
                else
                    CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=red>You don't have enough global charges to " + _Cast +" {0}</color>",
                        _SpellData == null ? _EquipmentActionLookup.StringValues[0] : _SpellData.Name));
            }
            else if (_EquipmentActionLookup.StackID == CS_StackingModule.ENUM_StackType.Action_SpellSoloCharges ||
                _EquipmentActionLookup.StackID == CS_StackingModule.ENUM_StackType.Action_MagicalSoloCharges)
            {
                // For solo actions, a cap Values[2] of 0 blocks the use in the same way.
                if (_EquipmentActionLookup.Values[2] == 0)
                {
                    CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=red>Maximum Solo charges for this action is set to zero. Ask your GM to change it."));
                }
                else if (_StorageItemActionLookup.ChargesLeft >= _EquipmentActionLookup.Values[1])
                {
                    _StorageItemActionLookup.ChargesLeft -= _EquipmentActionLookup.Values[1];
                    CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=green>{0}<br>was " + _Cast2 + " successfully and cost {1} solo charges</color>",
                        _SpellData == null ? _EquipmentActionLookup.StringValues[0] : _SpellData.Name, _EquipmentActionLookup.Values[1]));
                    CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                    CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.RefreshEquipment();
                }
                else
                    CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=red>You don't have enough solo charges to " + _Cast + " {0}</color>",
                        _SpellData == null ? _EquipmentActionLookup.StringValues[0] : _SpellData.Name));
            }
        }

        /// <summary>
        /// Main row click. The override, when given, replaces CharacterItemLookup on the panel for
        /// good, not just for this dialog. The menu then offers Actions, Learning, Notes and, for
        /// known items, Rename.
        /// </summary>
        internal void ClickButton(DS_EquipmentJSON.DS_EquipmentItemData _Lookup, DS_CharacterSingleJSON.DS_StorageItemData _OverrideStorageItemData)
        {
            // Sometimes the Storage Item Data is outside the list
            if (_OverrideStorageItemData != null)
                CharacterItemLookup = _OverrideStorageItemData;

            // This popup will only show if something was selected
            if (_Lookup == null || CharacterItemLookup == null)
            {
                // This branch is taken when the definition is missing. It reads LookupName from
                // CharacterItemLookup.
                CS_DialogModule.DialogController.DisplayInformationBox(string.Format("<style=gmbold>{0}</style><br>Equipment not found in Gameset", CharacterItemLookup.LookupName));
            }
            else
            {
                // Unknown items are shown by the definition's UnknownName, so an unlearned item
                // does not show its real name here.
                ModalPanelDetails _Details = new ModalPanelDetails(
                    "",
                    string.Format("<color=yellow><size=17>{0}</size></color><br>Change Personal Equipment Notes,<br>Rename / Learn or Perform Actions?", 
                    CharacterItemLookup.IsKnown ? CharacterItemLookup.Name : _Lookup.UnknownName));                    

                _Details.Button1Details = new EventButtonDetails("Actions", delegate
                {
                    OpenActionsMenu(_Lookup);
                });
                _Details.Button2Details = new EventButtonDetails("Learning", delegate
                {
                    OpenLearningMenu(_Lookup);
                });

                _Details.Button3Details = new EventButtonDetails("Notes", delegate
                {
                    // The current notes are passed in as the body of the input dialog.
                    ModalPanelDetails _NotesDetails = new ModalPanelDetails("Change Personal Equipment Notes", CharacterItemLookup.Notes);
                    _NotesDetails.Button1Details = new EventButtonDetails("Cancel", delegate
                    {
                        // Do nothing
                    });
                    // The string callback writes and saves the notes. No equipment refresh
                    // follows, because the notes are not shown on the row.
                    _NotesDetails.Button2Details = new EventButtonDetails("Update Notes", delegate
                    {
                        // Do Nothing
                    }, delegate (string _Notes)
                    {
                        CharacterItemLookup.Notes = _Notes;
                        CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                    });                    
                    CS_DialogModule.DialogController.GetInput(_NotesDetails, true);
                });

                // Renaming is offered only for known items, so an unknown item's name cannot be
                // changed here.
                if (CharacterItemLookup.IsKnown)
                {
                    _Details.Button4Details = new EventButtonDetails("Rename", delegate
                    {
                        ModalPanelDetails _NameDetails = new ModalPanelDetails("Change Equipment Name", CharacterItemLookup.Name);
                        _NameDetails.Button1Details = new EventButtonDetails("Cancel", delegate
                        {
                            // Do nothing
                        });
                        // Revert appears only when the name already differs from LookupName. It
                        // passes null in place of a new name to RenameEquipmentItem.
                        if (CharacterItemLookup.Name != CharacterItemLookup.LookupName)
                        {
                            _NameDetails.Button2Details = new EventButtonDetails("Revert", delegate
                            {
                                CS_GlobalData.GlobalDataInstance.EquipmentListData.RenameEquipmentItem(StorageItemDataList, CharacterItemLookup, null, delegate
                                {
                                    CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                                    CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.RefreshEquipment();
                                });
                            });
                        }
                        _NameDetails.Button3Details = new EventButtonDetails("Update Name", delegate
                        {
                            // Do Nothing
                        }, delegate (string _NewName)
                        {
                            // The rename gets the whole storage list along with the item. Saving
                            // and refreshing happen in its completion callback, not right after
                            // the call.
                            CS_GlobalData.GlobalDataInstance.EquipmentListData.RenameEquipmentItem(StorageItemDataList, CharacterItemLookup, _NewName, delegate
                            {
                                CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                                CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.RefreshEquipment();
                            });
                        });
                        CS_DialogModule.DialogController.GetInput(_NameDetails, true);
                    });                    
                }                

                // The choice menu opens with false, while the notes and rename inputs use true.
                CS_DialogModule.DialogController.AskQuestion(_Details, false);
            }
        }

        /// <summary>
        /// Builds the actions menu. Which buttons appear depends on whether the item has action
        /// entries, can be equipped, can act as storage, is known, and has charges or buff data.
        /// </summary>
        private void OpenActionsMenu(DS_EquipmentJSON.DS_EquipmentItemData _Lookup)
        {
            string _Description = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentDescription(false, _Lookup, CharacterItemLookup);
            string _Name = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentName(_Lookup, CharacterItemLookup);

            bool? _CurrentActionVisible = null;
            bool _IsStorage = false;
            // When there are action entries, the first entry's mode alone sets visibility:
            // HideAction means false, any other mode means true. Only items without entries but
            // with Hold_Int above zero are checked for storage use.
            if (!_CurrentActionVisible.HasValue && CharacterItemLookup.ActionData.Count > 0)
                _CurrentActionVisible = CharacterItemLookup.ActionData[0].ShowActionMode == CS_GlobalCollections.ENUM_ShowActionMode.HideAction ? false : true;
            else if (_Lookup.Hold_Int > 0)
                _IsStorage = (_Lookup.NeedsAttunement && CharacterItemLookup.IsAttuned) || !_Lookup.NeedsAttunement;

            ModalPanelDetails _Details = new ModalPanelDetails(_Name, _Description);

            // Items with ItemSubType "UAS" get neither the quantity button nor the plain equip
            // toggle.
            if (_Lookup.ItemSubType != "UAS")
            {
                _Details.Button1Details = new EventButtonDetails("Change Qty", delegate
                {
                    CS_DialogGameModule.DialogController.EquipmentChangeQtyDialog(delegate { CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.RefreshEquipment(); }, EquipmentLookup, CharacterItemLookup, StorageItemDataList, this, StorageLabel);
                });

                // The plain equip toggle is only for items with no action entries that are not
                // storage, so it never shares Button2 with the action or storage buttons below.
                if (!_CurrentActionVisible.HasValue && _Lookup.CanBeEquiped && ! _IsStorage)
                {
                    _Details.Button2Details = new EventButtonDetails((CharacterItemLookup.IsEquiped ? "Unequip" : "Equip"), delegate
                    {
                        CharacterItemLookup.IsEquiped = !CharacterItemLookup.IsEquiped;
                        // The marker is updated on this row directly and the data saved, with no
                        // full refresh.
                        EquipmentEquiped.text = CharacterItemLookup.IsEquiped ? "Y" : "";
                        CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                    });
                }                
            }

            // The action toggle requires action entries and an EquipmentToShow of 0 on the sheet
            // controller.
            if (_CurrentActionVisible != null && CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.EquipmentToShow == 0)
            {
                if (_Lookup.CanBeEquiped)
                {
                    _Details.Button2Details = new EventButtonDetails(_CurrentActionVisible.Value ? "Unequip" : "Equip & Add Action", delegate
                    {
                        // Equipping and showing actions move together: hiding the actions also
                        // unequips the item, and showing them equips it.
                        CharacterItemLookup.IsEquiped = !_CurrentActionVisible.Value;
                        // Relies on ActionData and the definition's ActionStackData lining up by
                        // index. Entry i takes its mode from definition entry i.
                        for (int i = 0; i < CharacterItemLookup.ActionData.Count; i++)
                        {
                            if (!_CurrentActionVisible.Value)
                            {                                
                                // The condition holds when the StackID is any of the four charge
                                // types (spell or magical, global or solo). Those entries get
                                // ShowHeaderAndSeparateAction, and every other entry gets
                                // ShowHeaderAsAction.
                                if (!(_Lookup.ActionStackData[i].StackID != CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges &&
                                    _Lookup.ActionStackData[i].StackID != CS_StackingModule.ENUM_StackType.Action_SpellSoloCharges &&
                                    _Lookup.ActionStackData[i].StackID != CS_StackingModule.ENUM_StackType.Action_MagicalGlobalCharges) ||
                                    _Lookup.ActionStackData[i].StackID == CS_StackingModule.ENUM_StackType.Action_MagicalSoloCharges)
                                    CharacterItemLookup.ActionData[i].ShowActionMode = CS_GlobalCollections.ENUM_ShowActionMode.ShowHeaderAndSeparateAction;
                                else
                                    CharacterItemLookup.ActionData[i].ShowActionMode = CS_GlobalCollections.ENUM_ShowActionMode.ShowHeaderAsAction;
                            }
                            else
                            {
                                CharacterItemLookup.ActionData[i].ShowActionMode = CS_GlobalCollections.ENUM_ShowActionMode.HideAction;
                            }
                        }
                        CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();                        
                        CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.RefreshEquipment();
                    });
                }
            }
            else if (_IsStorage)
            {
                // SpecialIndex above zero marks the item as registered in the character's Storage
                // list at that index. Anything else is treated as not yet added.
                _Details.Button2Details = new EventButtonDetails(CharacterItemLookup.SpecialIndex > 0 ? "Remove Storage" : "Add Storage", delegate
                {
                    ModalPanelDetails _StorageDetails = new ModalPanelDetails
                    (
                        (CharacterItemLookup.SpecialIndex > 0 ? "Remove " : "Add ") + "Storage Type",
                        CharacterItemLookup.SpecialIndex > 0 ? "Do you want to remove: " + _Name + " from your available storages?" :
                        "Do you want to add: " + _Name + " to your available storages?"
                    );

                    _StorageDetails.Button1Details = new EventButtonDetails("Cancel", delegate
                    {
                        // Do nothing
                    });
                    _StorageDetails.Button2Details = new EventButtonDetails(CharacterItemLookup.SpecialIndex > 0 ? "Remove" : "Add", delegate
                    {
                        if (CharacterItemLookup.SpecialIndex > 0)
                        {
                            // Entries after the removed one slide down one place. For example,
                            // removing index 2 turns an item pointing at 3 into 2 and one at 5
                            // into 4, while pointers at 1 or 2 stay as they are.
                            int _RemovedIndex = CharacterItemLookup.SpecialIndex;
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage.RemoveAt(_RemovedIndex);
                            // Later entries move down one place, so their items' indexes follow.
                            foreach (DS_CharacterSingleJSON.DS_StorageData _Storage in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage)
                                if (_Storage.StorageItems != null)
                                    foreach (DS_CharacterSingleJSON.DS_StorageItemData _Item in _Storage.StorageItems)
                                        if (_Item.SpecialIndex > _RemovedIndex)
                                            _Item.SpecialIndex--;
                            // The item is also unequipped and its pointer cleared to -1 so it
                            // reads as not added.
                            CharacterItemLookup.IsEquiped = false;
                            CharacterItemLookup.SpecialIndex = -1;
                        }
                        else
                        {
                            // A new Holding storage is appended, named with the display name. Its
                            // capacity comes from the definition's Hold_Int.
                            DS_CharacterSingleJSON.DS_StorageData _NewStorage = new DS_CharacterSingleJSON.DS_StorageData();
                            _NewStorage.StorageType = CS_GlobalCollections.ENUM_StorageType.Holding;
                            _NewStorage.StorageName = _Name;
                            _NewStorage.MaxLoad_Int = _Lookup.Hold_Int;
                            _NewStorage.Description = _Lookup.Description;
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage.Add(_NewStorage);
                            CharacterItemLookup.IsEquiped = true;
                            // The pointer is the new last index. For example, a Storage list of 3
                            // entries becomes 4 and the item points at 3.
                            CharacterItemLookup.SpecialIndex = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage.Count - 1;
                            // Makes sure the new storage has an item list, so code that walks
                            // StorageItems finds an empty list rather than null.
                            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[CharacterItemLookup.SpecialIndex].StorageItems == null)
                                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[CharacterItemLookup.SpecialIndex].StorageItems =
                                    new List<DS_CharacterSingleJSON.DS_StorageItemData>();
                        }
                        CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                        CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.RefreshEquipment();
                    });

                    CS_DialogModule.DialogController.AskQuestion(_StorageDetails, true);                    
                });
            }

            // The global-charge editor is offered only for known items with a positive global cap.
            if (CharacterItemLookup.IsKnown && _Lookup.GlobalChargesMax > 0)
                _Details.Button3Details = new EventButtonDetails("Change Charges", delegate
                {
                    ChangeCharges();
                });

            // Buffs are offered only for known items whose definition lists at least one action
            // stack entry.
            if (CharacterItemLookup.IsKnown && _Lookup.ActionStackData.Count > 0)
                _Details.Button4Details = new EventButtonDetails("Buffs", delegate
                {
                    BuffMenu();
                });

            CS_DialogModule.DialogController.AskQuestionScroller(_Details, false);
        }

        /// <summary>
        /// Builds the learning menu: Learn/Unlearn for any non-"UAS" item, plus Attune/UnAttune for
        /// known items that need attunement.
        /// </summary>
        private void OpenLearningMenu(DS_EquipmentJSON.DS_EquipmentItemData _Lookup)
        {                        
            string _Description = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentDescription(false, _Lookup, CharacterItemLookup);
            string _Name = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentName(_Lookup, CharacterItemLookup); 

            bool? _CurrentActionVisible = null;
            bool _IsStorage = false;
            if (!_CurrentActionVisible.HasValue && CharacterItemLookup.ActionData.Count > 0)
                _CurrentActionVisible = CharacterItemLookup.ActionData[0].ShowActionMode == CS_GlobalCollections.ENUM_ShowActionMode.HideAction ? false : true;
            else if (_Lookup.Hold_Int > 0)
                _IsStorage = (_Lookup.NeedsAttunement && CharacterItemLookup.IsAttuned) || !_Lookup.NeedsAttunement;

            ModalPanelDetails _Details = new ModalPanelDetails(_Name, _Description);

            if (_Lookup.ItemSubType != "UAS")
            {
                _Details.Button1Details = new EventButtonDetails(CharacterItemLookup.IsKnown ? "Unlearn" : "Learn", delegate
                {
                    // Toggling knowledge always clears attunement, so an item has to be attuned
                    // again after it is relearned.
                    CharacterItemLookup.IsKnown = !CharacterItemLookup.IsKnown;
                    CharacterItemLookup.IsAttuned = false;                    
                    // The name swaps between the real and the unknown name only while it still
                    // equals the default. A custom name survives learning and unlearning.
                    if (CharacterItemLookup.IsKnown && CharacterItemLookup.Name == _Lookup.UnknownName)
                        CharacterItemLookup.Name = _Lookup.Name;
                    else if (!CharacterItemLookup.IsKnown && CharacterItemLookup.Name == _Lookup.Name)
                        CharacterItemLookup.Name = _Lookup.UnknownName;

                    // The character's LearnedEquipment list follows IsKnown, keyed by LookupName.
                    // The EquipmentAlreadyLearned check stops duplicate adds and skips removals of
                    // names that are not in the list.
                    if (!CS_GlobalData.GlobalDataInstance.CharacterSingleData.EquipmentAlreadyLearned(CharacterItemLookup.LookupName) && CharacterItemLookup.IsKnown)
                        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.LearnedEquipment.Add(CharacterItemLookup.LookupName);
                    else if (CS_GlobalData.GlobalDataInstance.CharacterSingleData.EquipmentAlreadyLearned(CharacterItemLookup.LookupName) && !CharacterItemLookup.IsKnown)
                        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.LearnedEquipment.Remove(CharacterItemLookup.LookupName);

                    CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                    CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.RefreshEquipment();
                });

                // Attunement can only be toggled on known items that need it, and it never changes
                // IsKnown.
                if (CharacterItemLookup.IsKnown && _Lookup.NeedsAttunement)
                {
                    _Details.Button2Details = new EventButtonDetails(CharacterItemLookup.IsAttuned ? "UnAttune" : "Attune", delegate
                    {
                        CharacterItemLookup.IsAttuned = !CharacterItemLookup.IsAttuned;
                        CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                        CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.RefreshEquipment();
                    });
                }
            }            

            CS_DialogModule.DialogController.AskQuestionScroller(_Details, false);
        }

        private void BuffMenu()
        {
            // Both choices lead to the same picker, with a flag that selects the min or max range
            // buff.
            ModalPanelDetails _Details = new ModalPanelDetails("Choose Buff", "What buff do you want to do?");
            _Details.Button1Details = new EventButtonDetails("Min Range", delegate
            {
                GetBuff(true);
            });
            _Details.Button2Details = new EventButtonDetails("Max Range", delegate
            {
                GetBuff(false);
            });
            CS_DialogModule.DialogController.AskQuestionScroller(_Details, false);
        }

        /// <summary>
        /// Opens an integer picker to set a temporary min or max range buff. Remove resets the
        /// chosen buff to 0 and Set stores the picked value; both then go through
        /// UpdateEquipmentBuffs.
        /// </summary>
        private void GetBuff(bool _MinRange)
        {            
            ModalPanelDetails<UnityAction<int>> _Details =
                new ModalPanelDetails<UnityAction<int>>
                ("Temporary Equipment Range Buff", "Add a <color=yellow>{0}</color> buff or penalty to your equipment range?<br><br>Note: This value adds to your current range.");

            _Details.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", delegate (int x)
            {
                // Do nothing
            });

            // Remove Buff is offered only when the chosen buff is currently nonzero. The && binds
            // tighter than ||, so each side tests its own range.
            if (_MinRange && RangeMinBuff != 0 || !_MinRange && RangeMaxBuff != 0)
            {
                _Details.Button2Details = new EventButtonDetails<UnityAction<int>>("Remove Buff", delegate (int x)
                {
                    // Only the chosen range is cleared. Setting it to 0 sends UpdateEquipmentBuffs
                    // into its removal branch.
                    if (_MinRange)
                        RangeMinBuff = 0;
                    else
                        RangeMaxBuff = 0;
                    UpdateEquipmentBuffs(_MinRange);
                });
            }

            if (_MinRange)
            {
                _Details.Button3Details = new EventButtonDetails<UnityAction<int>>("Set Buff Min Range", delegate (int _RangeBuff)
                {
                    // Any picked value, including 0, is stored; a 0 is treated the same as Remove
                    // Buff.
                    RangeMinBuff = _RangeBuff;
                    UpdateEquipmentBuffs(_MinRange);
                });
            }
            else
            {
                _Details.Button3Details = new EventButtonDetails<UnityAction<int>>("Set Buff Max Range", delegate (int _RangeBuff)
                {
                    RangeMaxBuff = _RangeBuff;
                    UpdateEquipmentBuffs(_MinRange);
                });
            }

            // The picker starts at the current buff, and its bounds run from -int.MaxValue to int.MaxValue.
            CS_DialogModule.DialogController.GetQuickIntAdv(_Details, _MinRange ? RangeMinBuff : RangeMaxBuff, -int.MaxValue, int.MaxValue);
        }

        /// <summary>
        /// Writes the chosen cached buff to EquipStackData as a temporary buff, or removes its
        /// entry when it is 0. It then rebuilds the row and the sheet, and for a character sheet
        /// with connected players it prepares an instruction carrying the new value.
        /// </summary>
        private void UpdateEquipmentBuffs(bool _MinRange)
        {
            // The first matching branch wins. For example, min range with a buff of 3 adds an
            // EquipRangeMin entry of 3, while min range with 0 falls through to the EquipRangeMin
            // removal.
            if (_MinRange && RangeMinBuff != 0)
                CS_StackingModule.AddToStack(CharacterItemLookup.EquipStackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList,
                CS_StackingModule.ENUM_StackType.EquipRangeMin, "", RangeMinBuff, false, "", -1, CS_StackingModule.ENUM_StackMathType.BuffTemp);
            else if(!_MinRange && RangeMaxBuff != 0)
                CS_StackingModule.AddToStack(CharacterItemLookup.EquipStackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList,
                CS_StackingModule.ENUM_StackType.EquipRangeMax, "", RangeMaxBuff, false, "", -1, CS_StackingModule.ENUM_StackMathType.BuffTemp);
            else if (_MinRange && RangeMinBuff == 0)
                CS_StackingModule.RemoveFromStack(CharacterItemLookup.EquipStackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList,
                CS_StackingModule.ENUM_StackType.EquipRangeMin, "");
            else if (!_MinRange && RangeMaxBuff == 0)
                CS_StackingModule.RemoveFromStack(CharacterItemLookup.EquipStackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList,
                CS_StackingModule.ENUM_StackType.EquipRangeMax, "");
            
            // Repopulating re-reads both buffs from the stack, so the cached fields and the text
            // colour end up matching what the stack now holds.
            PopulatePanel(Name, StorageItemDataList, EquipmentLookup, CharacterItemLookup, StorageLabel);
            CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.RefreshEquipment();

            // Runs only in character mode, only when the server functions instance exists and only
            // when at least one player is connected.
            if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
                if (CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                {
                    // The instruction records this player's network id, the character's unique and
                    // local ids, and the new buff value in the second slot of IntArray.
                    CS_ConnectedInstructionData _Instructions = new CS_ConnectedInstructionData();
                    _Instructions.NetworkID = TNet.TNManager.playerID;
                    _Instructions.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                    _Instructions.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;
                    _Instructions.IntArray = new int[] { 7, _MinRange ? RangeMinBuff : RangeMaxBuff };
                    _Instructions.StringArray = new string[] { "", "" };
                    _Instructions.BoolArray = new bool[1];                    
                }
        }
    }
}
