/*
 * Shows one spell of a character as a sheet row and runs the dialogs behind it: showing details,
 * setting a temporary range buff, preparing, and casting. PopulatePanel must run first, because it
 * stores the slot, spell, character and header references that every later handler reads; the
 * one-string overload leaves the spell data null, which turns the row into an inert header.
 * Clicking opens a detail dialog whose buttons lead to UpdateSpell, TogglePrepareSpell or
 * CastClicked. CastClicked goes through ValidateSpellCasting and CastSpell. Casting and buff
 * changes write back into the shared character data and then save it.
 */
using SellaTro.Data;
using System;
using System.Linq;
using TNet;
using TMPro;
using UnityEngine;

namespace SellaTro
{
    public class CS_SpellPanel : BC_CharacterSheetPanel
    {
        /// <summary>
        /// Shows the spell name, colored green while a range buff is stored for the spell.
        /// </summary>
        [SerializeField] private TextMeshProUGUI SpellText = null;
        /// <summary>
        /// Shows the preparation state: "Cantrip", "Always", "Y" or blank.
        /// </summary>
        [SerializeField] private TextMeshProUGUI SpellPrepared = null;

        /// <summary>
        /// Character that owns the spell; CastSpell reads LinkSpellSlots and every magic list from
        /// it.
        /// </summary>
        private DS_CharacterSingleJSON.DS_CharacterDetailData CurrentCharacterData = null;
        /// <summary>
        /// Game-set entry looked up by spell name; null when the name is not found, which
        /// ClickButton reports instead of opening the details.
        /// </summary>
        private DS_SpellsJSON.DS_SpellData CurrentSpellLookup = null;
        private DS_CharacterSingleJSON.DS_MagicSlotData CurrentMagicSlotData = null;
        /// <summary>
        /// Null only for the storage/header form of the row, and ClickButton uses that to ignore
        /// clicks.
        /// </summary>
        private DS_CharacterSingleJSON.DS_MagicSlotSpellData CurrentMagicSlotSpellData = null;

        /// <summary>
        /// Header row for this spell's level, whose magic data and slot label the casting code
        /// reads and updates.
        /// </summary>
        private CS_SpellHeaderPanel SpellHeaderPanel;

        /// <summary>
        /// Spell level of the slot group the spell sits in; 0 forces the "Cantrip" label and is the
        /// default level offered when casting.
        /// </summary>
        private int ClassSpellLevel = -1;
        private int ClassSpellIndex = -1;
        // true is additional magic, false is always magic
        private bool CustomMagic = false;

        /// <summary>
        /// Range buff rebuilt from the spell's SpellAOE stack entries in each PopulatePanel call,
        /// and edited in place by the buff dialog.
        /// </summary>
        private DS_RulesReferencesJSON.DS_AreaOfEffect _AOEBuff = new DS_RulesReferencesJSON.DS_AreaOfEffect();

        private void Start()
        {
            PanelButton.onClick.AddListener(() => { ClickButton(); });
            PanelButton.onLongPress.AddListener(() =>
            {
            });
        }

        /// <summary>
        /// Only for storage purpose bar. Every other use inserts spell data.
        /// </summary>
        public void PopulatePanel(string _HeaderDisplay)
        {
            SpellText.text = _HeaderDisplay;
            SpellPrepared.text = "";
        }

        /// <summary>
        /// insert spell data into a displayable panel that shows important details about the spell.
        /// </summary>
        public void PopulatePanel(int _ClassSpellLevel, int _ClassSpellIndex, bool _CustomMagic, DS_CharacterSingleJSON.DS_MagicSlotData _CurrentMagicSlotData, DS_CharacterSingleJSON.DS_MagicSlotSpellData _CurrentMagicSlotSpellData, DS_CharacterSingleJSON.DS_CharacterDetailData _CurrentCharacterData, CS_SpellHeaderPanel _SpellHeaderPanel)
        {
            CurrentMagicSlotData = _CurrentMagicSlotData;
            CurrentMagicSlotSpellData = _CurrentMagicSlotSpellData;
            // Reads the stored SpellAOE stack values so a buff saved earlier survives rebuilding
            // the row.
            _AOEBuff = CS_GlobalData.GlobalDataInstance.SpellListData.PopulateAOE(CS_StackingModule.GetAllStackValues(CurrentMagicSlotSpellData.SpellStackData, CS_StackingModule.ENUM_StackType.SpellAOE, ""));
            
            // A nonzero range, positive or negative, counts as a buff and colors the name.
            if (_AOEBuff.Range != 0)
                SpellText.text = "<color=green>" + CurrentMagicSlotSpellData.Name + "</color><br>";
            else
                SpellText.text = CurrentMagicSlotSpellData.Name;

            ClassSpellLevel = _ClassSpellLevel;
            ClassSpellIndex = _ClassSpellIndex;
            SpellHeaderPanel = _SpellHeaderPanel;
            CustomMagic = _CustomMagic;
            CurrentCharacterData = _CurrentCharacterData;
            // Done by name, so a spell renamed or missing from the game set leaves this null.
            CurrentSpellLookup = CS_GlobalData.GlobalDataInstance.SpellListData.GetSpell(CurrentMagicSlotSpellData.Name);

            // Level-0 groups always read "Cantrip"; otherwise the flags are checked in order
            // cantrip, always prepared, prepared, so a spell with several flags shows the first
            // one that matches.
            if (ClassSpellLevel != 0)
            {
                if (CurrentMagicSlotSpellData.IsCantrip)
                    SpellPrepared.text = "Cantrip";
                else if(CurrentMagicSlotSpellData.IsAlwaysPrepared)
                    SpellPrepared.text = "Always";
                else if(CurrentMagicSlotSpellData.IsPrepared)
                    SpellPrepared.text = "Y";
                else
                    SpellPrepared.text = "";
            }
            else
                SpellPrepared.text = "Cantrip";
        }

        internal void ClickButton()
        {
            // This is a storage space button only.
            if (CurrentMagicSlotSpellData == null)
                return;

            // Without a game-set entry, only an information box with the displayed name is shown,
            // and no buff, cast or prepare actions are offered.
            if (CurrentSpellLookup == null)
                CS_DialogModule.DialogController.DisplayInformationBox(string.Format("<style=gmbold>{0}</style><br>Spell not found in Gameset", SpellText.text));
            else
            {
                // The description is built from the header's magic data and this spell's slot
                // data, so it can reflect stored buffs.
                ModalPanelDetails _MPD = new ModalPanelDetails(CurrentSpellLookup.Name, CS_GlobalData.GlobalDataInstance.SpellListData.GetSpellDescription(false, CurrentSpellLookup, SpellHeaderPanel.CurrentMagicData, CurrentMagicSlotData, CurrentMagicSlotSpellData));
                // The buff button is always offered, even for spells that cannot be cast right
                // now.
                _MPD.Button1Details = new EventButtonDetails("Buff Spell", () =>
                {
                    ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _MPD2 = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("Temporary Spell Range Buff", "Add a <color=yellow>{0}</color> buff or penalty to your spell range?<br><br>Note: This value adds to your current range.");
                    _MPD2.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", x =>
                    {
                        // No Action
                    });
                    // "Remove Buff" only appears when a range buff already exists; it zeroes the
                    // range and lets UpdateSpell drop the stack entry.
                    if (_AOEBuff.Range != 0)
                    {
                        _MPD2.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Remove Buff", x =>
                        {
                            _AOEBuff.Range = 0;
                            UpdateSpell();
                        });
                    }

                    // The chosen value replaces the stored range rather than adding to it;
                    // UpdateSpell then writes it to the stack and redraws the row.
                    _MPD2.Button3Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Set Buff Range", _SpellRangeBuff =>
                    {
                        _AOEBuff.Range = _SpellRangeBuff;
                        UpdateSpell();
                    });

                    // Passes the current range buff and the values 0 and int.MaxValue to the
                    // integer picker.
                    CS_DialogModule.DialogController.GetQuickIntAdv(_MPD2, _AOEBuff.Range, 0, int.MaxValue);
                });

                // "Cast" is offered for prepared, always-prepared and cantrip spells, so an
                // unprepared normal spell shows only the buff and "Prepare" buttons.
                if ((CurrentMagicSlotSpellData.IsPrepared || CurrentMagicSlotSpellData.IsAlwaysPrepared) || CurrentMagicSlotSpellData.IsCantrip)
                    _MPD.Button2Details = new EventButtonDetails("Cast", () =>
                    {
                        CastClicked();
                    });

                // Always-prepared spells and cantrips cannot be toggled, so only ordinary spells
                // get the button, labelled by their current state.
                if (!CurrentMagicSlotSpellData.IsAlwaysPrepared && !CurrentMagicSlotSpellData.IsCantrip)
                    _MPD.Button3Details = new EventButtonDetails(CurrentMagicSlotSpellData.IsPrepared ? "UnPrepare" : "Prepare", () =>
                    {
                        TogglePrepareSpell();
                    });

                CS_DialogModule.DialogController.AskQuestionScroller(_MPD, false);
            }
        }

        /// <summary>
        /// Flips the prepared flag on the shared slot data and saves at once; because the button is
        /// only built for ordinary spells, the label only moves between "Y" and blank.
        /// </summary>
        private void TogglePrepareSpell()
        {
            CurrentMagicSlotSpellData.IsPrepared = !CurrentMagicSlotSpellData.IsPrepared;
            SpellPrepared.text = CurrentMagicSlotSpellData.IsPrepared ? "Y" : "";
            // Save JSON
            CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
        }

        /// <summary>
        /// Decides whether the player may choose a higher slot: cantrips and spells with no
        /// higher-level text are cast straight at ClassSpellLevel, and all others go through a slot
        /// picker.
        /// </summary>
        private void CastClicked()
        {
            // if the spell level is zero - it's a cantrip and cannot be power up cast.
            // Also, if the spell does not have a "Higher Level" description, turn off the increase spell slot capabilities.
            if (CurrentMagicSlotSpellData.IsCantrip || string.IsNullOrEmpty(CurrentSpellLookup.HigherLevel))
            {
                // Validation comes first so an empty slot never opens the confirmation dialog.
                if (ValidateSpellCasting(ClassSpellLevel))
                    CastSpell(ClassSpellLevel);
            }
            else
            {
                // The chosen slot level arrives as x in the "Cast Spell" callback and is validated
                // before CastSpell sees it.
                ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _MPD = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "What spell slot do you want to cast the spell from?");
                _MPD.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cast Spell", x =>
                {
                    if (ValidateSpellCasting(x))
                        CastSpell(x);
                });
                _MPD.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", x =>
                {
                    // Do Nothing
                });
                // Offers ClassSpellLevel as the starting value, along with the highest slot
                // reported for this class's magic entry.
                CS_DialogModule.DialogController.GetQuickInt(_MPD, ClassSpellLevel, CS_CharacterSheetModule.GetMaximumSpellSlot(CustomMagic, ClassSpellIndex), ClassSpellLevel);
            }
        }

        /// <summary>
        /// Returns whether a cast from the given slot level may go ahead, showing a footer message
        /// when it may not; cantrips pass without touching slot counts.
        /// </summary>
        private bool ValidateSpellCasting(int _SpellSlot)
        {
            // Cantrip can always be cast.
            if (CurrentMagicSlotSpellData.IsCantrip)
                return true;
            // But, if it's not a cantrip, it has to be prepared or always prepared to be cast.
            else if (!CurrentMagicSlotSpellData.IsPrepared && !CurrentMagicSlotSpellData.IsAlwaysPrepared)
            {
                CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=#8b0000>{0} is not prepared for casting.</color>", CurrentSpellLookup.Name));
                return false;
            }
            else
            {
                // Get current spell slots on this spell slot.
                DS_CharacterSingleJSON.DS_MagicSlotData _MagicSlotData = null;
                // Takes the first SpellsForLevel entry of the header's magic data whose SpellLevel
                // equals the requested slot, e.g. slot 3 picks the level-3 entry.
                for (int s = 0; s < SpellHeaderPanel.CurrentMagicData.SpellsForLevel.Count; s++)
                {
                    if (_SpellSlot == SpellHeaderPanel.CurrentMagicData.SpellsForLevel[s].SpellLevel)
                    {
                        _MagicSlotData = SpellHeaderPanel.CurrentMagicData.SpellsForLevel[s];
                        break;
                    }
                }

                // OUT OF SPELLS IN SLOT THAT CAN COVER THIS SPELL!
                if (_MagicSlotData.SpellSlots <= 0)
                {
                    CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=red>{0} Doesn't have any spell slot {1}'s available for casting.</color>", CurrentSpellLookup.Name,_SpellSlot));
                    return false;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Asks for confirmation and, on "Cast Now", spends one slot, updates the matching header
        /// label or labels, sends the change to connected players if needed, and saves.
        /// </summary>
        private void CastSpell(int _SpellSlot)
        {
            ModalPanelDetails _MPD;
            // The prompt text depends on the slot: for a level-1 spell cast from slot 3 it reads
            // "Cast X (lv1) at level 3?", and from slot 1 it reads "Cast X at level 1?".
            if (_SpellSlot == 0 || CurrentMagicSlotSpellData.IsCantrip)
                _MPD = new ModalPanelDetails("", string.Format("Cast {0} cantrip?", CurrentSpellLookup.Name));
            else if (_SpellSlot != ClassSpellLevel)
                _MPD = new ModalPanelDetails("", string.Format("Cast {0} (lv{1}) at level {2}?", CurrentSpellLookup.Name, ClassSpellLevel, _SpellSlot));
            else
                _MPD = new ModalPanelDetails("", string.Format("Cast {0} at level {1}?", CurrentSpellLookup.Name, _SpellSlot));

            _MPD.Button1Details = new EventButtonDetails("Cast Now", () =>
            {
                // Cantrips use no slot, so they only show a success message and nothing is saved.
                if (CurrentMagicSlotSpellData.IsCantrip)
                    CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=green>Cantrip: {0} was cast successfully.</color>", CurrentSpellLookup.Name));
                else
                {
                    // Grab the right updated values.
                    int _SpellSlotCurrent;
                    int _SpellSlotMaximum;
                    // Update the right JSON Values.
                    if (_SpellSlot == ClassSpellLevel)
                    {
                        // This takes out one from the spell slot.
                        _SpellSlotCurrent = --SpellHeaderPanel.CurrentMagicSlotData.SpellSlots;
                        // _SpellSlotCurrent holds the value after the prefix decrement, so a slot
                        // at 3 of 4 becomes 2 and the label reads "Slot (2/4)".
                        _SpellSlotMaximum = SpellHeaderPanel.CurrentMagicSlotData.SpellSlotsMax;

                        // With linked slots, the new count is copied to every SpellsForLevel entry
                        // of the same level in both MagicData and MagicAdditionalData, so all
                        // classes show one shared pool.
                        if (CurrentCharacterData.LinkSpellSlots)
                        {
                            for (int md = 0; md < CurrentCharacterData.MagicData.Count; md++)
                            {
                                for (int mds = 0; mds < CurrentCharacterData.MagicData[md].SpellsForLevel.Count; mds++)
                                    if (CurrentCharacterData.MagicData[md].SpellsForLevel[mds].SpellLevel == _SpellSlot)
                                        CurrentCharacterData.MagicData[md].SpellsForLevel[mds].SpellSlots = _SpellSlotCurrent;
                            }
                            for (int mad = 0; mad < CurrentCharacterData.MagicAdditionalData.Count; mad++)
                            {
                                for (int mads = 0; mads < CurrentCharacterData.MagicAdditionalData[mad].SpellsForLevel.Count; mads++)
                                    if (CurrentCharacterData.MagicAdditionalData[mad].SpellsForLevel[mads].SpellLevel == _SpellSlot)
                                        CurrentCharacterData.MagicAdditionalData[mad].SpellsForLevel[mads].SpellSlots = _SpellSlotCurrent;
                            }
                        }

                        // When casting at its own level, only this row's header label needs to
                        // change.
                        SpellHeaderPanel.SpellSlotTitleAndNumber.text = string.Format("Slot ({0}/{1})", _SpellSlotCurrent, _SpellSlotMaximum);
                    }
                    else
                    {
                        // When upcasting, the label to update belongs to another header, so all
                        // headers under the same parent are gathered first.
                        CS_SpellHeaderPanel[] _SpellHeaderPanelArray = SpellHeaderPanel.transform.parent.GetComponentsInChildren<CS_SpellHeaderPanel>();
                        DS_CharacterSingleJSON.DS_MagicSlotData _MagicSlotData = null;
                        // Uses the same first-match search as ValidateSpellCasting, so the
                        // validated entry is the one that is decremented.
                        for (int s = 0; s < SpellHeaderPanel.CurrentMagicData.SpellsForLevel.Count; s++)
                        {
                            if (_SpellSlot == SpellHeaderPanel.CurrentMagicData.SpellsForLevel[s].SpellLevel)
                            {
                                _MagicSlotData = SpellHeaderPanel.CurrentMagicData.SpellsForLevel[s];
                                break;
                            }
                        }

                        // This takes out one from the spell slot.
                        _SpellSlotCurrent = --_MagicSlotData.SpellSlots;
                        _SpellSlotMaximum = _MagicSlotData.SpellSlotsMax;

                        if (CurrentCharacterData.LinkSpellSlots)
                        {
                            for (int md = 0; md < CurrentCharacterData.MagicData.Count; md++)
                            {
                                for (int mds = 0; mds < CurrentCharacterData.MagicData[md].SpellsForLevel.Count; mds++)
                                    if (CurrentCharacterData.MagicData[md].SpellsForLevel[mds].SpellLevel == _SpellSlot)
                                        CurrentCharacterData.MagicData[md].SpellsForLevel[mds].SpellSlots = _SpellSlotCurrent;
                            }
                            for (int mad = 0; mad < CurrentCharacterData.MagicAdditionalData.Count; mad++)
                            {
                                for (int mads = 0; mads < CurrentCharacterData.MagicAdditionalData[mad].SpellsForLevel.Count; mads++)
                                    if (CurrentCharacterData.MagicAdditionalData[mad].SpellsForLevel[mads].SpellLevel == _SpellSlot)
                                        CurrentCharacterData.MagicAdditionalData[mad].SpellsForLevel[mads].SpellSlots = _SpellSlotCurrent;
                            }
                        }

                        // Only the first header whose SpellLevel matches the slot gets its label
                        // rewritten.
                        foreach (CS_SpellHeaderPanel _SpellHeaderPanel in _SpellHeaderPanelArray)
                        {
                            if (_SpellSlot == _SpellHeaderPanel.SpellLevel)
                            {
                                _SpellHeaderPanel.SpellSlotTitleAndNumber.text = string.Format("Slot ({0}/{1})", _SpellSlotCurrent, _SpellSlotMaximum);
                                break;
                            }
                        }
                    }

                    // Synchronize the Server if we're on a PC
                    if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
                        if (CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                    {
                            // Only sent in plain Character mode, when server functions exist and
                            // other players are connected. It carries the magic kind flag, the
                            // ability of the header's magic data, and the slot level with its new
                            // current and maximum counts.
                            CS_ConnectedInstructionData _PacketData = new CS_ConnectedInstructionData();
                            _PacketData.NetworkID = TNManager.playerID;
                            _PacketData.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                            _PacketData.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;
                            _PacketData.BoolArray = new bool[] { CustomMagic };
                            _PacketData.StringArray = new string[] { SpellHeaderPanel.CurrentMagicData.Ability };
                            _PacketData.IntArray = new int[] { _SpellSlot, _SpellSlotCurrent, _SpellSlotMaximum };
                            CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendSpellSlotChangeByPlayer(_PacketData, CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter);
                    }

                    // Save JSON
                    CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                    // Show success.
                    CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=green>{0} was cast successfully in spell slot {1}.</color>", CurrentSpellLookup.Name, _SpellSlot));
                }
            });
            _MPD.Button2Details = new EventButtonDetails("No Way", () =>
            {
                // No Action
            });

            CS_DialogModule.DialogController.AskQuestion(_MPD, true);
        }

        /// <summary>
        /// Writes the in-memory range buff to the spell's SpellAOE stack, or removes it when the
        /// range is 0, then rebuilds the row.
        /// </summary>
        private void UpdateSpell()
        {
            // if spell buff exists;
            if (_AOEBuff.Range != 0)
                CS_StackingModule.AddToStack(CurrentMagicSlotSpellData.SpellStackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList, CS_StackingModule.ENUM_StackType.SpellAOE, null, CS_GlobalData.GlobalDataInstance.SpellListData.SplitAOE(_AOEBuff), false, "");
            else
                CS_StackingModule.RemoveFromStack(CurrentMagicSlotSpellData.SpellStackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList, CS_StackingModule.ENUM_StackType.SpellAOE, "");
            // Must run after the stack update, because PopulatePanel rebuilds _AOEBuff from the
            // stack; in the reverse order, the previous buff would overwrite the new value.
            PopulatePanel(ClassSpellLevel, ClassSpellIndex, CustomMagic, CurrentMagicSlotData, CurrentMagicSlotSpellData, CurrentCharacterData, SpellHeaderPanel);

            // Synchronize the Server if we're on a PC
            if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
                if (CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                {
                    CS_ConnectedInstructionData _PacketData = new CS_ConnectedInstructionData();
                    _PacketData.NetworkID = TNManager.playerID;
                    _PacketData.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                    _PacketData.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;
                    _PacketData.IntArray = new int[] { 7, _AOEBuff.Range };
                    _PacketData.StringArray = new string[] { "", "" };
                    _PacketData.BoolArray = new bool[1];
                }
        }
    }
}
