/*
 * Sets up the dialog for starting a new game on the player's channel and returns the user's choice
 * through a callback the caller supplies. Each open stores the callback, rewrites the heading with
 * Remote or Local and the global channel number, refills the name and description from the last
 * saved values, and clears the secret. The buttons are wired only on the first open. Their lambdas
 * read ReturnAction and the field values when clicked, so later opens use the new callback without
 * rewiring. Tapping a field opens a modal text input, and its Change button writes the entered
 * text back into that field.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static TMPro.TMP_InputField;

namespace SellaTro
{
    public class CS_NewGameDialog : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI Heading = null;
        [SerializeField]
        Button ChannelCancel = null;
        [SerializeField]
        Button ChannelHelp = null;
        [SerializeField]
        Button ChannelContinueButton = null;
        [SerializeField]
        CS_EditWithButton ChannelNameButton = null;
        [SerializeField]
        CS_EditWithButton ChannelDescButton = null;
        [SerializeField]
        CS_EditWithButton ChannelSecurityButton = null;

        /// <summary>
        /// The callback gets a continue flag, then the channel name, description and secret. Cancel
        /// sends false with three empty strings.
        /// </summary>
        UnityEngine.Events.UnityAction<bool, string, string, string> ReturnAction = null;

        /// <summary>
        /// The button listeners are added once and read ReturnAction when clicked.
        /// </summary>
        bool ListenersAdded = false;

        /// <summary>
        /// Stored prefs are read with an empty-string default, so with no saved values the name and
        /// description start blank.
        /// </summary>
        public void OpenStartNewGameDialog(UnityEngine.Events.UnityAction<bool, string, string, string> _Return, bool _Remote)
        {
            ReturnAction = _Return;

            Heading.text = string.Format("Create New <b>{0}</b> Game On Channel <b>{1}</b>", 
                (_Remote == true) ? "Remote" : "Local", CS_Globals.GMChannel);

            ChannelNameButton.AssignValues(ObscuredPrefs.GetString(CS_GlobalConst.__LASTCHANNELNAME__, ""));
            ChannelDescButton.AssignValues(ObscuredPrefs.GetString(CS_GlobalConst.__LASTCHANNELDESC__, ""));
            ChannelSecurityButton.AssignValues("");

            // Later opens stop here because AddListener would add a duplicate handler each time,
            // and one click would then call ReturnAction several times.
            if (ListenersAdded)
                return;
            ListenersAdded = true;

            ChannelCancel.onClick.AddListener(() => { ReturnAction(false, "", "", ""); });
            // GetDBValue runs when the button is clicked, so any edits made through the modal
            // inputs after opening are included.
            ChannelContinueButton.onClick.AddListener(() => { ReturnAction(true, ChannelNameButton.GetDBValue(), ChannelDescButton.GetDBValue(), ChannelSecurityButton.GetDBValue()); });
            ChannelHelp.onClick.AddListener(() =>
            {
                // The channel number is formatted into the help text when the button is clicked,
                // so it uses the current value of CS_Globals.GMChannel.
                CS_DialogModule.DialogController.DisplayInformationScroller("Your Channel Details",
                    string.Format("<size=22>Your personal channel number is <color=green>{0}</color> which your players will need in order to find your game." +
                    "<br><br>Your <color=green>\"Channel Name\"</color> and <color=green>\"Channel Description\"</color> is what people will also see to find out details about your game." +
                    "<br><br>Your <color=green>\"Channel Secret\"</color> can be used so only people that know the secret will be able to join your game.  Keep it blank to allow anyone to join.</size>",
                    CS_Globals.GMChannel), 0);
            });
            ChannelNameButton.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails ModalDetails = new ModalPanelDetails("Change Your Channel Name", ChannelNameButton.GetDisplayText());
                ModalDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                // The Cancel and Change actions do nothing by themselves. Only Change's string
                // callback assigns the entered text to the field.
                ModalDetails.Button2Details = new EventButtonDetails("Change", () => { }, (string s) =>
                    { ChannelNameButton.AssignValues(s); });

                CS_DialogModule.DialogController.GetInput(ModalDetails, true, ContentType.Standard, LineType.SingleLine);
            });
            ChannelDescButton.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails ModalDetails = new ModalPanelDetails("Change Your Channel Descriptions", ChannelDescButton.GetDisplayText());
                ModalDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                ModalDetails.Button2Details = new EventButtonDetails("Change", () => { }, (string s) =>
                { ChannelDescButton.AssignValues(s); });

                // The description uses a multiline newline input so its text can span several
                // lines. The name and secret stay single line.
                CS_DialogModule.DialogController.GetInput(ModalDetails, true, ContentType.Standard, LineType.MultiLineNewline);
            });
            ChannelSecurityButton.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails ModalDetails = new ModalPanelDetails("Change Your Channel Secret", ChannelSecurityButton.GetDisplayText());
                ModalDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                ModalDetails.Button2Details = new EventButtonDetails("Change", () => { }, (string s) =>
                { ChannelSecurityButton.AssignValues(s); });

                CS_DialogModule.DialogController.GetInput(ModalDetails, true, ContentType.Standard, LineType.SingleLine);
            });
        }
    }

}
