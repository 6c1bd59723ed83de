/*
 * Shows one racial enhancement of a character as a sheet row, with its use count, description and
 * reference, and lets the player buff or spend its uses. PopulatePanel stores the enhancement data
 * and fills the labels; the click handler wired in Start builds a detail dialog from those labels
 * and the current EnhanceUses stack value. Buff changes and uses go through UpdateEnhancement,
 * which rewrites the uses label and stores or removes the buff on the enhancement's stack.
 */
using SellaTro.Data;
using TNet;
using TMPro;
using UnityEngine;

namespace SellaTro
{
    public class CS_SubRaceTraitPanel : BC_CharacterSheetPanel
    {
        [SerializeField] private TextMeshProUGUI SubRaceTraitHeader = null;
        [SerializeField] private TextMeshProUGUI SubRaceTraitUses = null;
        /// <summary>
        /// Holds the description; GetOriginalText supplies the full text for the detail dialog.
        /// </summary>
        [SerializeField] private CS_TMPLinkable SubRaceTraitDetail = null;
        [SerializeField] private TextMeshProUGUI SubRaceTraitReference = null;

        /// <summary>
        /// Set by PopulatePanel; the click handler reads it, so a click before population has no
        /// data to work with.
        /// </summary>
        private DS_CharacterSingleJSON.DS_EnhancementData EnhancementData = null;

        private void Start()
        {
            PanelButton.onClick.AddListener(() =>
            {
                // The buff is read again on every click, so each dialog starts from the stored
                // stack value.
                int _CurrentUseBuff = CS_StackingModule.GetStackValue(EnhancementData.EnhanceStackData, CS_StackingModule.ENUM_StackType.EnhanceUses, "", 0);
                string Combined = "";

                // Status line, in priority order: passive, no uses left, plain count, or buffed
                // count, e.g. UsesLeft 1 with buff 2 reads "USES LEFT: 1 BUFFED TO: 3".
                if(EnhancementData.IsPassive)
                    Combined += "<size=26><color=green>PASSIVE ENHANCEMENT</color></size><br>";
                else if(EnhancementData.UsesLeft + _CurrentUseBuff <= 0)
                    Combined += "<size=26><color=red>YOU HAVE NO USES LEFT</color></size><br>";
                else if(_CurrentUseBuff == 0)
                    Combined += string.Format("<size=26>USES LEFT: {0}</size><br>", EnhancementData.UsesLeft);
                else
                    Combined += string.Format("<size=26><color=green>USES LEFT: {0} BUFFED TO: {1}</color></size><br>", EnhancementData.UsesLeft, EnhancementData.UsesLeft + _CurrentUseBuff);

                Combined += SubRaceTraitDetail.GetOriginalText;

                // The reference line is only appended when the reference label has text.
                if (!string.IsNullOrEmpty(SubRaceTraitReference.text))
                    Combined += "<br><br><color=cyan>Reference: " + SubRaceTraitReference.text + "</color>";

                ModalPanelDetails _MPD = new ModalPanelDetails(SubRaceTraitHeader.text, Combined);
                _MPD.CloseDetails = new EventButtonDetails("", () => { });
                // Passive enhancements get a read-only dialog with no buff or use buttons.
                if (!EnhancementData.IsPassive)
                {
                    _MPD.Button1Details = new EventButtonDetails("Buff Enhancement", () =>
                    {
                        ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _MPD2 = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("Temporary Enhancement Buff", "Add a <color=yellow>{0}</color> buff or penalty to your enhancement?");
                        _MPD2.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", x => { });
                        // "Remove Buff" only appears when a buff is already stored.
                        if(_CurrentUseBuff != 0)
                        {
                            _MPD2.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Remove Buff", x =>
                            {
                                UpdateEnhancement(0);
                            });
                        }

                        _MPD2.Button3Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Set Buff Enhancement", _EnhancementBuff =>
                        {
                            UpdateEnhancement(_EnhancementBuff);
                        });

                        // Passes the current buff and the values -50 and 50 to the integer picker.
                        CS_DialogModule.DialogController.GetQuickIntAdv(_MPD2, _CurrentUseBuff, -50, 50);
                    });
                    // "Use" is only offered while the buffed total is above zero.
                    if (EnhancementData.UsesLeft + _CurrentUseBuff > 0)
                    {
                        _MPD.Button4Details = new EventButtonDetails("Use Enhancement", () =>
                        {
                            // Buffed uses are spent before real ones: with UsesLeft 2 and buff 1,
                            // the first use drops the buff to 0 and removes its stack entry, and
                            // UsesLeft stays 2.
                            if (_CurrentUseBuff > 0)
                            {
                                _CurrentUseBuff--;
                            }
                            else
                                EnhancementData.UsesLeft--;

                            // Also refreshes the label with the reduced buff before the save below
                            // stores both counters.
                            UpdateEnhancement(_CurrentUseBuff);
                            CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                            CS_DialogModule.DialogController.DisplayFooterMessage(string.Format("<color=green>Enhancement: {0} was used successfully.</color>", EnhancementData.Name));
                        });
                    }
                }
                CS_DialogModule.DialogController.AskQuestionScroller(_MPD, false);
            });
            PanelButton.onLongPress.AddListener(() =>
            {
            });
        }

        public void PopulatePanel(DS_CharacterSingleJSON.DS_EnhancementData _EnhancementData)
        {
            EnhancementData = _EnhancementData;

            int _CurrentValueBuff = CS_StackingModule.GetStackValue(EnhancementData.EnhanceStackData, CS_StackingModule.ENUM_StackType.EnhanceUses, "", 0);
            SubRaceTraitHeader.text = _EnhancementData.Name;

            if(EnhancementData.IsPassive)
                SubRaceTraitUses.text = "<color=green>PASSIVE ENHANCEMENT</color><br>";
            else if(EnhancementData.UsesLeft + _CurrentValueBuff <= 0)
                SubRaceTraitUses.text = "<color=red>YOU HAVE NO USES LEFT</color><br>";
            else if(_CurrentValueBuff == 0)
                SubRaceTraitUses.text = string.Format("USES LEFT: {0}<br>", EnhancementData.UsesLeft);
            else
                SubRaceTraitUses.text = string.Format("<color=green>USES LEFT: {0} BUFFED TO: {1}</color><br>", EnhancementData.UsesLeft, EnhancementData.UsesLeft + _CurrentValueBuff);

            // The uses label is hidden for passive enhancements.
            SubRaceTraitUses.gameObject.SetActive(!_EnhancementData.IsPassive);

            // Falls back to "Description Not Found" when no enhancement in the list has this name.
            SubRaceTraitDetail.SetText(CS_GlobalData.GlobalDataInstance.EnhancementListData.GetEnhancementByName(_EnhancementData.Name)?.Description ?? "Description Not Found");
        }

        /// <summary>
        /// Redraws the uses label for the given buff, then stores the buff as the EnhanceUses stack
        /// entry, or removes that entry when the buff is 0.
        /// </summary>
        private void UpdateEnhancement(int _EnhancementBuff)
        {
            if (EnhancementData.IsPassive)
                SubRaceTraitUses.text = "<color=green>PASSIVE ENHANCEMENT</color></size><br>";
            else if (EnhancementData.UsesLeft + _EnhancementBuff <= 0)
                SubRaceTraitUses.text = "<color=red>YOU HAVE NO USES LEFT</color></size><br>";
            else if (_EnhancementBuff == 0)
                SubRaceTraitUses.text = string.Format("USES LEFT: {0}<br>", EnhancementData.UsesLeft);
            else
                SubRaceTraitUses.text = string.Format("<color=green>USES LEFT: {0} BUFFED TO: {1}</color><br>", EnhancementData.UsesLeft, EnhancementData.UsesLeft + _EnhancementBuff);

            if (_EnhancementBuff != 0)
                CS_StackingModule.AddToStack(EnhancementData.EnhanceStackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList, CS_StackingModule.ENUM_StackType.EnhanceUses, "", _EnhancementBuff, false, "");
            else
                CS_StackingModule.RemoveFromStack(EnhancementData.EnhanceStackData, CS_GlobalData.GlobalDataInstance.CharacterSheetList, CS_StackingModule.ENUM_StackType.EnhanceUses, "");

            // Synchronize the Server if we're on a PC
            if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
                if (CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                {
                    CS_ConnectedInstructionData _PacketData = new CS_ConnectedInstructionData();
                    _PacketData.NetworkID = TNManager.playerID;
                    _PacketData.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                    _PacketData.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;
                    _PacketData.IntArray = new int[] { 7, _EnhancementBuff };
                    _PacketData.StringArray = new string[] { "", "" };
                    _PacketData.BoolArray = new bool[1];
                }
        }
    }
}
