/*
 * Runs the games master's message popup: the caller names a target client, or none for a global
 * message, and the popup records it and opens. Send passes the typed text either to the global
 * broadcast or to a direct message for that client. Cancel and a successful send both clear the
 * text and hide the box, while an empty message keeps it open.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_GamesMasterLobbySendMessage : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI Header = null;

        [SerializeField]
        private TMP_InputField Message = null;

        [SerializeField]
        private Button CancelButton = null;

        [SerializeField]
        private Button SendMessageButton = null;

        private CS_ConnectedPlayerData PlayerDetails;

        private void Start()
        {
            CancelButton.onClick.AddListener(() =>
            {
                CancelMessage();
            });
            SendMessageButton.onClick.AddListener(() =>
            {
                SendMessagePrompt();
            });
        }

        /// <summary>
        /// If the PlayerDetails are left as null, it'll send a global message to all listeners
        /// </summary>
        internal void ShowSendMessageBox(CS_ConnectedPlayerData _PlayerDetails)
        {
            // The target is kept until the next ShowSendMessageBox call, because Send reads it
            // later.
            PlayerDetails = _PlayerDetails;
            gameObject.SetActive(true);
            Header.text = _PlayerDetails == null ? "Send Global Message" : "Send Private Message to " + _PlayerDetails.PlayerBroadcastName;
        }

        private void CancelMessage()
        {
            Message.text = "";
            gameObject.SetActive(false);
        }

        private void SendMessagePrompt()
        {
            // Empty text is ignored and the box stays open.
            if (string.IsNullOrEmpty(Message.text)) return;
            SendTheMesasgeNow();
            Message.text = "";
            gameObject.SetActive(false);
        }

        private void SendTheMesasgeNow()
        {
            if (PlayerDetails == null) CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendGlobalMessageFromGM(Message.text);
            else CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToPlayer(PlayerDetails.NetworkID, 
                string.IsNullOrEmpty(PlayerDetails.CharacterUniqueID) ? null : PlayerDetails.CharacterUniqueID, Message.text);

            Message.text = "";
            gameObject.SetActive(false);
        }
    }
}
