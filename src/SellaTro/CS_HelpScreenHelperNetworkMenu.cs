/*
 * Adds a first-time video prompt to the shared help button, chosen by the current game mode.
 * base.Start() runs first, so the help screen already holds this helper's prefab and the button is
 * wired before any prompt appears. Each of the four modes (GM, Player, Spectator, DeviceSync)
 * pairs a saved show flag with its own link field. The prompt appears only when both are set, and
 * any other mode gets no prompt. Choosing "Don't Show Again" clears the flag for the mode that is
 * current at click time and saves the manual data.
 */
using UnityEngine;

namespace SellaTro
{
    /// <summary>
    /// This class handles the single instance from which other menus will use to then inherit to set up their context.
    /// </summary>
    public class CS_HelpScreenHelperNetworkMenu : CS_HelpScreenHelper
    {
        /// <summary>
        /// Leaving a link empty suppresses that mode's prompt even while its flag is still set;
        /// these fields are separate from the inherited YouTubeLink, which the help button's own
        /// Video choice opens.
        /// </summary>
        [Header("Network Menu Special Helper")]
        public string YouTubeLinkGM = "";
        public string YouTubeLinkPlayer = "";
        public string YouTubeLinkSpectator = "";
        public string YouTubeLinkDeviceSync = "";


        /// <summary>This function is virtual so the inherited class can do other special functions related to other help-based prefab.</summary>
        public override void Start()
        {
            // Firstly, call our base class so it can sort out the HelpScreen tie-in and help button prompt...
            base.Start();

            // Now show the popup for the special menu if the player hasn't seen it yet, depending on the gamemode we are in...
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
            {
                // Both checks are needed: a cleared flag means the player opted out, and an empty
                // link would leave Watch Help with nothing to open.
                if (CS_GlobalData.GlobalDataInstance.ManualData.ManualJSON.HelpDisplay.DisplayGMScreenHelp && YouTubeLinkGM.Length > 0)
                {
                    // The message uses rich-text tags for colour, bold and line breaks; the four
                    // branches differ only in this title, the link and the flag tested.
                    ModalPanelDetails _Details = new ModalPanelDetails("", "<color=yellow><b>First Time Help</b></color><br>Would you like to watch the<br>UGM <b><u>GM Overview</u></b>?");
                    // Close has an empty delegate, so it only dismisses the dialog and the prompt
                    // returns on the next Start.
                    _Details.Button1Details = new EventButtonDetails("Close", delegate {});
                    // The mode is not captured here; AskToNotShowAgain reads
                    // CS_GlobalControllers.GameMode again when the button is pressed.
                    _Details.Button2Details = new EventButtonDetails("Don't Show Again", delegate {AskToNotShowAgain();});
                    // Watching the video leaves the flag set, so the prompt still appears next
                    // time until the player picks Don't Show Again.
                    _Details.Button3Details = new EventButtonDetails("Watch Help", delegate {Application.OpenURL(YouTubeLinkGM);});
                    CS_DialogModule.DialogController.AskQuestion(_Details, true);
                }
            }
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player)
            {
                if (CS_GlobalData.GlobalDataInstance.ManualData.ManualJSON.HelpDisplay.DisplayPlayerScreenHelp && YouTubeLinkPlayer.Length > 0)
                {
                    ModalPanelDetails _Details = new ModalPanelDetails("", "<color=yellow><b>First Time Help</b></color><br>Would you like to watch the<br>UGM <b><u>Player Overview</u></b>?");
                    _Details.Button1Details = new EventButtonDetails("Close", delegate {});
                    _Details.Button2Details = new EventButtonDetails("Don't Show Again", delegate {AskToNotShowAgain();});
                    _Details.Button3Details = new EventButtonDetails("Watch Help", delegate {Application.OpenURL(YouTubeLinkPlayer);});
                    CS_DialogModule.DialogController.AskQuestion(_Details, true);
                }
            }
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Spectator)
            {
                if (CS_GlobalData.GlobalDataInstance.ManualData.ManualJSON.HelpDisplay.DisplaySpectatorScreenHelp && YouTubeLinkSpectator.Length > 0)
                {
                    ModalPanelDetails _Details = new ModalPanelDetails("", "<color=yellow><b>First Time Help</b></color><br>Would you like to watch the<br>UGM <b><u>Spectator Overview</u></b>?");
                    _Details.Button1Details = new EventButtonDetails("Close", delegate {});
                    _Details.Button2Details = new EventButtonDetails("Don't Show Again", delegate {AskToNotShowAgain();});
                    _Details.Button3Details = new EventButtonDetails("Watch Help", delegate {Application.OpenURL(YouTubeLinkSpectator);});
                    CS_DialogModule.DialogController.AskQuestion(_Details, true);
                }
            }
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.DeviceSync)
            {
                if (CS_GlobalData.GlobalDataInstance.ManualData.ManualJSON.HelpDisplay.DisplayDeviceSyncScreenHelp && YouTubeLinkDeviceSync.Length > 0)
                {
                    ModalPanelDetails _Details = new ModalPanelDetails("", "<color=yellow><b>First Time Help</b></color><br>Would you like to watch the<br>UGM <b><u>Device Sync Overview</u></b>?");
                    _Details.Button1Details = new EventButtonDetails("Close", delegate {});
                    _Details.Button2Details = new EventButtonDetails("Don't Show Again", delegate {AskToNotShowAgain();});
                    _Details.Button3Details = new EventButtonDetails("Watch Help", delegate {Application.OpenURL(YouTubeLinkDeviceSync);});
                    CS_DialogModule.DialogController.AskQuestion(_Details, true);
                }
            }
        }

        /// <summary>Handle when the big YES / NO modal popup comes back with the answer for this special NOT SHOW AGAIN condition, per gamemode within the network menu.</summary>
        private void AskToNotShowAgain()
        {
            // The modes are tested in a different order than in Start, but each mode maps to
            // exactly one flag, so the order has no effect; a mode matching none of them clears
            // nothing yet still saves.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.DeviceSync)
                CS_GlobalData.GlobalDataInstance.ManualData.ManualJSON.HelpDisplay.DisplayDeviceSyncScreenHelp = false;
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
                CS_GlobalData.GlobalDataInstance.ManualData.ManualJSON.HelpDisplay.DisplayGMScreenHelp = false;
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player)
                CS_GlobalData.GlobalDataInstance.ManualData.ManualJSON.HelpDisplay.DisplayPlayerScreenHelp = false;
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Spectator)
                CS_GlobalData.GlobalDataInstance.ManualData.ManualJSON.HelpDisplay.DisplaySpectatorScreenHelp = false;
            // Saving stores the cleared flag, so later Start calls skip the prompt for that mode.
            CS_GlobalData.GlobalDataInstance.ManualData.SaveJSON();
        }



    }
}
