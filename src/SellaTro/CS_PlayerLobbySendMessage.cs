using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Class that block the player lobby from being clicked when this screen is open.
    /// </summary>
    public class CS_PlayerLobbySendMessage : MonoBehaviour
    {
        /// <summary>
        /// Reference to the UI Text component that holds the total message string.
        /// </summary>
        [SerializeField] private TextMeshProUGUI Header = null;

        /// <summary>
        /// Reference to the UI Input Field component used for user input.
        /// </summary>
        [SerializeField] private TMP_InputField Message = null;

        /// <summary>
        /// Reference to the UI Button component that triggers the cancel action.
        /// </summary>
        [SerializeField] private Button CancelButton = null;

        /// <summary>
        /// Reference to the UI Button component that triggers the send message action.
        /// </summary>
        [SerializeField] private Button SendMessageButton = null;

        /// <summary>
        /// Reference to the connected player details.
        /// </summary>
        private CS_ConnectedPlayerData PlayerDetails;

        /// <summary>
        /// Start is called on the frame when a script is enabled just before
        /// any of the Update methods is called the first time.
        /// </summary>
        private void Start()
        {
            // Add the button actions.
            CancelButton.onClick.AddListener(() =>
            {
                // Cancel clears the typed text, so reopening the box never shows an old draft.
                CancelMessage();
            });
            SendMessageButton.onClick.AddListener(() =>
            {
                // Sending does nothing while the field is empty, and the box stays open.
                SendMessagePrompt();
            });
        }

        /// <summary>
        /// Shows the send message box.
        /// </summary>
        /// <param name="_PlayerDetails">Connected player details to send the message too.</param>
        internal void ShowSendMessageBox(CS_ConnectedPlayerData _PlayerDetails)
        {
            // PlayerDetails may be null; the send step then messages the GM without a character
            // ID.
            PlayerDetails = _PlayerDetails;
            gameObject.SetActive(true);
            // The header is set each time the box is shown, so it always reads the same whatever
            // player is passed.
            Header.text = "Send Message to GM";
        }

        /// <summary>
        /// Method to deal with the cancel message event.
        /// </summary>
        private void CancelMessage()
        {
            Message.text = "";
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Method to deal with the send message event.
        /// </summary>
        private void SendMessagePrompt()
        {
            // An empty message returns early and leaves the box open with nothing sent.
            if (string.IsNullOrEmpty(Message.text)) return;

            // SendTheMesasgeNow also clears the text and hides the box, so the two lines after it
            // repeat that work.
            SendTheMesasgeNow();
            Message.text = "";
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Sends the message now using the networking command. 
        /// </summary>
        private void SendTheMesasgeNow()
        {
            // Send the message.
            if (PlayerDetails != null)
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToGM(Message.text, false, true, false, PlayerDetails.CharacterUniqueID, true);
            else
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToGM(Message.text, false, false, false, null, true);

            // The text is cleared only after DirectMessageToGM has been called with it.
            Message.text = "";
            gameObject.SetActive(false);
        }
    }
}
