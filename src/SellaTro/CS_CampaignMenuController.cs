/*
 * Runs the campaign overview screen. Start fills the title and subtitle from the current campaign
 * in the global game state, updates the rich-presence status, plays a fast fade through the scene
 * loader and wires three buttons. Leaving the screen goes through SelectBackToMainMenu. Depending
 * on connection, hosting and game mode, that method either asks a question in a dialog or loads
 * campaign selection directly. The Escape key reaches the same method unless the help screen is
 * open. A dropped connection, reported through the base network receiver, sends the player to the
 * main menu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using TNet;

namespace SellaTro
{
    public class CS_CampaignMenuController : BC_UGMInGameNetworkReceiver
    {
        // ————— PUBLIC VARIABLES —————

        // ————— PRIVATE VARIABLES —————

        // ————— INSPECTOR VARIABLES —————

        [SerializeField] private Button BackToMainMenuButton = null;
        [SerializeField] private Button CampaignPlayerButton = null;
        [SerializeField] private Button CampaignNPCsButton = null;
        [SerializeField] private CS_TMPThemeable CampaignTitle = null;
        [SerializeField] private CS_TMPThemeable CampaignDescription = null;

        // ————— PUBLIC METHODS —————

        // ————— PRIVATE METHODS —————

        void Start()
        {
            CS_DiscordController.DiscordControllerInstance.UpdatePresence(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignName, "Being GM", "ugm", "The UGM", "ugm", "The UGM");

            // For a current campaign named Crypt, the title reads THE "Crypt" OVERVIEW. The
            // subtitle is looked up by the current campaign ID instead of the name, so the stored
            // name and ID must describe the same campaign.
            CampaignTitle.SetText(string.Format("THE \"{0}\" OVERVIEW", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignName));
            CampaignDescription.SetText(CS_GlobalData.GlobalDataInstance.CampaignData.GetCampaign(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID).SubTitle);

            // The fade runs only after both texts are set, and the button listeners are added
            // after it.
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);

            // ———— ADD BUTTON LISTENERS ————

            BackToMainMenuButton.onClick.AddListener(() => { SelectBackToMainMenu(); });
            CampaignPlayerButton.onClick.AddListener(() => { SelectCampaignRunner(); });
            CampaignNPCsButton.onClick.AddListener(() => { CampaignNPCs(); });
        }

        void Update()
        {
            // Escape closes the help screen when it is open, and only otherwise leaves this
            // screen, so one press never does both. Both checks read the same key-down state
            // within a single frame.
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                SelectBackToMainMenu();
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }

        /// <summary>
        /// Called through the network receiver base class when the connection drops. It hands the
        /// main menu scene name to the shared disconnect handler.
        /// </summary>
        protected override void OnDisconnect()
        {
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__MainMenu");
        }


        public void SelectBackToMainMenu()
        {
            // There are three outcomes. A connected games master who hosts is offered a return to
            // the lobby. A connected games master who does not host is offered a disconnect. Every
            // other case, such as not being connected, loads campaign selection straight away with
            // no dialog.
            if (CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer && !CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone && CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster && CS_GlobalNetworking.GlobalNetworkingInstance.IsHosting)
            {
                ModalPanelDetails NewModalPanelDetails = new ModalPanelDetails("", "Closing the campaign screen will return you to the Games Master Lobby.");

                NewModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate {  });
                NewModalPanelDetails.Button2Details = new EventButtonDetails("Lobby", delegate 
                {
                    // The player data is cleared only when it exists. Saving the game state and
                    // going back to the lobby is then left to the current game state controller.
                    if (TNManager.playerData != null)
                        TNManager.playerData.Clear();
                    CS_CurrentGameState.CurrentGameStateInstance.SaveGameStateAndReturnToLobby();
                });

                CS_DialogModule.DialogController.AskQuestion(NewModalPanelDetails);
            }
            else if (CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer && !CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone && CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster && !CS_GlobalNetworking.GlobalNetworkingInstance.IsHosting)
            {
                ModalPanelDetails NewModalPanelDetails = new ModalPanelDetails("", "Closing the campaign screen will disconnect you from ther server.");

                NewModalPanelDetails.Button1Details = new EventButtonDetails("Disconnect", delegate
                {
                    // The network player data and the local player list are emptied before the
                    // disconnect. The main menu scene is loaded last, once the connection has been
                    // closed.
                    if (TNManager.playerData != null)
                        TNManager.playerData.Clear();
                    CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Clear();
                    CS_GlobalNetworking.GlobalNetworkingInstance.DisconnectFromServer();
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__MainMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
                });
                NewModalPanelDetails.Button2Details = new EventButtonDetails("Cancel", delegate {  });

                CS_DialogModule.DialogController.AskQuestion(NewModalPanelDetails);
            }
            else
            {
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            }
        }


        public void SelectCampaignRunner()
        {
            // The chapter-map flag in the current game state picks the chapter map screen. When it
            // is false, the plain chapter list scene opens instead.
            if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterMapMode)
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignChapterMapSelect", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            else
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignChapterSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
        }

        public void CampaignNPCs()
        {
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_NPCSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
        }
    }
}
