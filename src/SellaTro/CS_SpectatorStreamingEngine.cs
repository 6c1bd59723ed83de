/*
 * Prepares the in-game spectator screen and handles leaving it. Start fades the overlay out,
 * updates Discord presence, wires the back button and calls SetUpSpectator, which picks a
 * spectator template ID and loads it into the CS_SpectatorLoadSave component. The static
 * SpectatorID wins when already nonzero; otherwise the campaign's override is used when positive,
 * and the game set's ID after that. Leaving depends on the global game mode: a GM returns to the
 * previous level, a player goes to the character sheet, and anyone else confirms before
 * disconnecting.
 */
using SellaTro.Spectator;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_SpectatorStreamingEngine : BC_UGMInGameNetworkReceiver
    {
        [SerializeField] private RectTransform RootRT = null;
        [SerializeField] private Canvas MainCanvas = null;
        [SerializeField] private Button BackToMainMenuButton = null;
        [SerializeField] private CS_SpectatorLoadSave SpectatorLoadSave = null;

        public enum ENUM_SpectatorMode : byte
        {
            Spectator,
            Character,
            Streaming
        }

        // SpectatorID set by the connection module to be used by the Character Sheet
        // or the Actual Play module instead of the Games Master's Game Set Spectator ID value.
        public static uint SpectatorID = 0;
        public bool GMMode = false;

        private void Start()
        {
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            // Set the discord rich presence
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Watching an Adventure", "Being a Spectator");

            BackToMainMenuButton.onClick.AddListener(() => { SelectBackToMainMenu(); });

            SetUpSpectator();
        }
        private void Update()
        {
            // Escape either asks to leave or, while help is open, only closes the help screen.
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                SelectBackToMainMenu();
            }
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
            }
        }
        protected override void OnDisconnect()
        {
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__MainMenu");
        }

        /// <summary>
        /// Removes the spectator from the InGame mode and loads the main menu.
        /// </summary>
        public void SelectBackToMainMenu()
        {
            // Only the last branch disconnects; GM and player modes leave the connection as it is.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
                CS_SceneLoader.SceneLoaderInstance.ReloadPreviousLevel("SC__MainMenu");
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player)
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CharacterSheet", CS_SceneLoader.LoaderType.None);
            else
            {
                ModalPanelDetails Danger = new ModalPanelDetails("", "Closing the spectator screen will disconnect you from the server.");
                Danger.Button1Details = new EventButtonDetails("Disconnect",
                () =>
                {
                    // Clears TNet player data and the local player list before disconnecting and
                    // loading the main menu.
                    if (TNet.TNManager.playerData != null)
                        TNet.TNManager.playerData.Clear();
                    CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Clear();
                    CS_GlobalNetworking.GlobalNetworkingInstance.DisconnectFromServer();
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__MainMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
                });
                Danger.Button2Details = new EventButtonDetails("Cancel", () => { });
                CS_DialogModule.DialogController.AskQuestion(Danger);
            }
        }

        private void SetUpSpectator()
        {
            // Example: SpectatorID 0, campaign override 0 and game set ID 7 give 7; an override of
            // 12 gives 12; a SpectatorID already set to 5 stays 5. Being static, a chosen value
            // stays for later scenes until something resets it.
            if (SpectatorID == 0) SpectatorID = CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.OverrideSpectatorID > 0 ?
                        CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.OverrideSpectatorID : CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.SpectatorID;
            // The dialog opens under RootRT and MainCanvas, its Image background is turned off,
            // and only then is the template for the chosen ID loaded.
            SpectatorLoadSave.OpenLoadSaveDialog(RootRT, MainCanvas, false, SpectatorID);
            SpectatorLoadSave.GetComponent<Image>().enabled = false;
            SpectatorLoadSave.LoadTemplate(SpectatorID);
        }
    }
}
