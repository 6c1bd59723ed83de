/*
 * Shows a prepared message as a fixed-height button card. Clicking it, after a confirmation, lets
 * the user send the message text to chosen connected players. Listeners are wired in
 * AfterAssetBundleIsLoaded rather than in SetUpElementDisplay. SetDesigner moves and resizes the
 * button depending on CS_CampaignPlayerController.DesignerMode. SendTheMessage opens a player
 * multi-select dialog and builds one instruction per chosen player for CampaignMessageToPlayer,
 * carrying the acknowledgement flag read from Options.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_PreparedMessageElement : BC_CampaignPlayerElement
    {
        /// <summary>
        /// The override runs SetUpListeners and then yields a single frame.
        /// </summary>
        internal override IEnumerator AfterAssetBundleIsLoaded()
        {
            SetUpListeners();
            yield return null;
        }

        private void SetUpListeners()
        {
            // On re-setup the previous click handler is removed before a new one may be added.
            if (IsBeingUpdated)
                SendPreparedMessage.onClick.RemoveAllListeners();

            // With empty Text, no listener is added, so clicking the button does nothing.
            if (!string.IsNullOrEmpty(ElementData.Text))
            {
                SendPreparedMessage.onClick.AddListener(() =>
                {
                    if (!CanElementBeActivated()) return;
                    // The confirmation dialog shows the full message text. Only "Yes" continues on
                    // to choosing players.
                    ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Send Prepared Message?", ElementData.Text);
                    _ModalPanelDetails.Button1Details = new EventButtonDetails("Yes", () => SendTheMessage());
                    _ModalPanelDetails.Button2Details = new EventButtonDetails("No", () => { });
                    CS_DialogModule.DialogController.AskQuestionScroller(_ModalPanelDetails);
                });
            }
        }

        internal override void SetUpElementDisplay()
        {
            // The card shows the title with a small "(Prepared Message)" tag on a new line, not
            // the message text itself.
            Description.SetText(ElementData.Title + "<br><size=12>(Prepared Message)</size>");
        }

        [Header("Message Specific Components")]
        public Button SendPreparedMessage = null;
        [SerializeField]
        private RectTransform SendPreparedMessageRect = null;

        internal override void SizeElement()
        {
            // The card height is fixed at 85, whatever the length of the title.
            ElementRectTransform.sizeDelta = new Vector2(0f, 85f);
        }

        internal override void SetDesigner()
        {
            // The base designer setup runs first, and then the send button's rect is adjusted to
            // match.
            base.SetDesigner();

            if (CS_CampaignPlayerController.DesignerMode)
            {
                SendPreparedMessageRect.transform.localPosition = new Vector3(0f, -42.5f, 0f);
                // Because anchoredPosition is written after localPosition, the button's final x
                // and y offsets from its anchors come from anchoredPosition.
                SendPreparedMessageRect.anchoredPosition = new Vector2(0f, 0f);
                SendPreparedMessageRect.sizeDelta = new Vector2(-100f, -20f);
            }
            else
            {
                // Outside designer mode, the button is shifted 20 units right and its sizeDelta
                // width is -60 instead of -100.
                SendPreparedMessageRect.transform.localPosition = new Vector3(20f, -42.5f, 0f);
                SendPreparedMessageRect.anchoredPosition = new Vector2(20f, 0f);
                SendPreparedMessageRect.sizeDelta = new Vector2(-60f, -20f);
            }
        }

        private void SendTheMessage()
        {
            ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Who do you want to send the message to?", "Connected Player Compendium");
            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Cancel", (x) => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("OK", (_ChosenCharacters) =>
            {
                string Result = "";
                // Options is split on '|'. An empty value becomes one empty entry, and a value
                // without '|' stays whole. For example, "SEND_P|REQUIREACK" gives two entries.
                string[] ElementOptions = string.IsNullOrEmpty(ElementData.Options) ? new[] { "" } : ElementData.Options.Contains("|") ? ElementData.Options.Split('|') : new[] { ElementData.Options };
                // Only GetOption's return value is used here, as the acknowledgement flag sent
                // with each message.
                bool RequireAck = CS_CampaignPlayerFunctions.GetOption(ElementOptions, "REQUIREACK", ref Result);
                foreach (CS_ConnectedPlayerData thisPlayer in _ChosenCharacters)
                {
                    CS_ConnectedInstructionData _ConnectedInstructionData = new CS_ConnectedInstructionData();
                    _ConnectedInstructionData.NetworkID = thisPlayer.NetworkID;
                    _ConnectedInstructionData.CharacterID = thisPlayer.CharacterSheet.CharacterID;
                    _ConnectedInstructionData.CharacterUniqueID = thisPlayer.CharacterUniqueID;
                    // Each player's copy is prefixed with that character's name, so a text of
                    // "Run!" to a character named Hero becomes "Hero: Run!". The order is text,
                    // title, element ID.
                    _ConnectedInstructionData.StringArray = new string[] { thisPlayer.CharacterSheet.CharacterName + ": " + ElementData.Text, ElementData.Title, GetUniqueElementID() };
                    _ConnectedInstructionData.BoolArray = new bool[] { RequireAck };
                    CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.CampaignMessageToPlayer(_ConnectedInstructionData);
                }
            });

            CS_DialogGameModule.DialogController.CharacterMultiSelectDialog(_ModalPanelDetails, false);
        }
    }
}
