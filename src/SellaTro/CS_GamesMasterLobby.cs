/*
 * Runs the games master's lobby screen. Start fills the connection labels and wires every button.
 * The GM then picks a game set (LoadGameSet), then a campaign (LoadCampaign), and the chosen
 * campaign is broadcast to the connected players. Starting the campaign serialises the player list
 * and the campaign, and sends them to each remote client and to spectators. The same bytes start
 * the campaign on this machine and pick the next scene. State is shared through the local
 * ConnectedCampaignModule and the global networking singleton's ConnectedPlayersList and
 * IsGameRunning. When a game is already running, Start replays the stored game set and campaign
 * instead of asking for them.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SellaTro.Data;
using static SellaTro.Data.DS_CampaignsJSON;
using static SellaTro.Data.DS_GameSetsJSON;
using SellaTro.Utilities.FileIO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Lobby controller for the GM side; it derives from BC_UGMLobbyNetworkReceiver and overrides
    /// onGetServerIP to receive the answer to the server address request made in Start.
    /// </summary>
    public class CS_GamesMasterLobby : BC_UGMLobbyNetworkReceiver
    {
        [Header("Main Controllers")]
        [SerializeField] private Button                            BackToMainMenuButton                   = null;
        /// <summary>
        /// Shows the LAN address: set directly in Start for a local server, or filled later by
        /// onGetServerIP when a remote server is used.
        /// </summary>
        [SerializeField] private TextMeshProUGUI                   LANAddress                             = null;
        [SerializeField] private TextMeshProUGUI                   WANAddress                             = null;
        [SerializeField] private Button                            AddUnconnectedPlayerButton             = null;
        [SerializeField] private Button                            CopyAllCharactersToGMGameSetButton     = null;
        [SerializeField] private Button                            SendRefreshToWaitingForCharactersButton = null;
        [SerializeField] private Button                            GMInformationButton                    = null;
        [SerializeField] private Button                            SyncGameSetButton                      = null;
        [SerializeField] private Button                            ToggleWildShapeViewButton              = null;
        [SerializeField] private Button                            GlobalMessageButton                    = null;
        [SerializeField] private Button                            SendWakeUpButton                       = null;
        [SerializeField] private Button                            SendUGMCallButton                      = null;
        [SerializeField] private Button                            ChooseGameSetButton                    = null;
        [SerializeField] private Button                            ChooseCampaignButton                   = null;
        /// <summary>
        /// Left non-interactable until a campaign has loaded, or until Start finds a game already
        /// running.
        /// </summary>
        [SerializeField] internal Button                           StartCampaignButton                    = null;
        [SerializeField] private Button                            RollTheDiceButton                      = null;
        [SerializeField] private TextMeshProUGUI                   StartCampaignText                      = null;
        [SerializeField] private CS_GamesMasterLobbySendMessage    SendMessagePanel                       = null;
        [SerializeField] private CS_GamesMasterLobbyViewPlayerInfo ViewPlayerDetailsPanel                 = null;
        [SerializeField] public  CS_GamesMasterLobbyConnectedPlayerList PlayerLobby                           = null;
        [SerializeField] private CS_PlayerLobbyViewCharacterInfo   ViewCharacterInfo                      = null;


        /// <summary>
        /// Holds the GM's current game set and campaign choice. It is separate from the global
        /// networking module of the same name, which is only overwritten when StartCampaign decodes
        /// the campaign bytes or read when a running game is resumed.
        /// </summary>
        [System.NonSerialized] public CS_ConnectedCampaignData   ConnectedCampaignModule = new CS_ConnectedCampaignData();
        [SerializeField] private  TextMeshProUGUI                        GMChannelText           = null;

 #region EVENTS

        /// <summary>
        /// Rich-text label templates where {0} is the campaign name and {1} the game set label; the
        /// Continue form is used only when resuming a running game.
        /// </summary>
        private const string StartCampaignFormat    = "<line-height=75%>Start Campaign<br></line-height><line-height=50%><size=14>{0}</size><br><size=12>({1})</size></line-height>";
        private const string ContinueCampaignFormat = "<line-height=75%>Continue Campaign<br></line-height><line-height=50%><size=14>{0}</size><br><size=12>({1})</size></line-height>";

        /// <summary>
        /// Codes compared against CS_ConnectedPlayerData.ClientType; only ClientTypeClient entries
        /// are reset to not ready in LoadCampaign and counted as copyable characters.
        /// </summary>
        private const byte ClientTypeNone            = 0;
        private const byte ClientTypeClient          = 1;
        private const byte ClientTypeGamesMasterOnly = 5;
        private const byte ClientTypeNPCInParty      = 6;

        /// <summary>
        /// Status codes passed as the first argument to SyncFilesBeingReceived: Initialise before a
        /// game set file is built, Cancel on refresh or leaving the lobby, Complete when the file
        /// is rejected for size.
        /// </summary>
        private const byte FileCheckInitialise = 0;
        private const byte FileCheckCancel     = 254;
        private const byte FileCheckComplete   = 255;

        /// <summary>
        /// Scene singleton assigned in Awake; other code reaches the lobby through this field.
        /// </summary>
        public static CS_GamesMasterLobby GamesMasterLobbyInstance;

        [Header("Specific Sprites")]
        [SerializeField] public  Sprite                                  ReadySprite             = null;
        [SerializeField] public  Sprite                                  NotReadySprite          = null;
        [SerializeField] public  Sprite                                  GMControllerSprite      = null;
        [SerializeField] public  Sprite                                  SpectatorSprite         = null;
        [SerializeField] public  Sprite                                  ILTASprite              = null;
        /// <summary>
        /// The first lobby to wake becomes the instance; any later copy destroys its whole
        /// GameObject, not just this component.
        /// </summary>
        private void Awake()
        {
            if (GamesMasterLobbyInstance == null)
                GamesMasterLobbyInstance = this;
            else if (GamesMasterLobbyInstance != this)
                Destroy(gameObject);
        }


        [Header("Specific Functions & Checks")]
        public bool IsInLobby = true;
        /// <summary>
        /// Records whether the lobby was entered with a game already running;
        /// GotoCorrectCampaignScene then tries to reload the saved game state before falling back
        /// to the default scene.
        /// </summary>
        private bool ContinueToPreviousScene = false;

        void Start()
        {
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Waiting for Players", "Being GM", "ugm", "The UGM", "ugm", "The UGM");

            IsInLobby = true;
            // Captured here because StartCampaign later forces IsGameRunning to true, which would
            // hide whether this lobby was entered mid-game.
            ContinueToPreviousScene = CS_GlobalNetworking.GlobalNetworkingInstance.IsGameRunning;

            //Close Panels
            SendMessagePanel.gameObject.SetActive(false);
            ViewPlayerDetailsPanel.gameObject.SetActive(false);

            //Display Blank Table Until We Get Content
            PlayerLobby.DisplayTable();

            // With a remote server the addresses are not known locally, so placeholders are shown
            // and TNet is asked for the server IP; the reply arrives in onGetServerIP.
            if (CS_GlobalNetworking.GlobalNetworkingInstance.ServerDetails.IsUsingRemoteServer)
            {
                LANAddress.text = "<size=18><u>Local LAN Connection</u></size>\n<color=#FFFFFF96>Retrieving LAN Address</color>";
                WANAddress.text = "<size=18><u>Remote WAN Connection</u></size>\n<color=#FFFFFF96>Retrieving WAN Address</color>";
                TNet.TNManager.client.GetServerIP();
            }
            else
            {
                // A local server uses TNet's own view of this machine's internal and external
                // addresses straight away.
                LANAddress.text = string.Format("<size=18><u>Local LAN Connection</u></size>\n{0}", TNet.Tools.localAddress);
                WANAddress.text = string.Format("<size=18><u>Remote WAN Connection</u></size>\n{0}", TNet.Tools.externalAddress);
            }

            StartCampaignText.text    = string.Format(StartCampaignFormat, "No Campaign Selected", "No Game Set Selected");
            GMChannelText.text        = string.Format("(Your GM Channel: {0})", CS_Globals.GMChannel);

            //Put GM Splash Screen
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);

            // Listeners are added once here; the buttons live for the lifetime of the lobby scene.
            BackToMainMenuButton        .onClick.AddListener(() => { SelectBackToMainMenu(); });
            AddUnconnectedPlayerButton  .onClick.AddListener(() => { AddUnconnectedPlayer(); });
            CopyAllCharactersToGMGameSetButton.onClick.AddListener(() => { CopyAllCharactersToGMGameSetPlayer(); });
            SyncGameSetButton           .onClick.AddListener(() => { SyncGameSetToPlayers(); });
            ToggleWildShapeViewButton   .onClick.AddListener(() => { ToggleViewWildShapeView(); });
            GlobalMessageButton         .onClick.AddListener(() => { SendGlobalMessage(); });
            SendWakeUpButton            .onClick.AddListener(() => { SendWakeUpCall(); });
            SendUGMCallButton           .onClick.AddListener(() => { SendUGMCall(); });

            // Both choosers are coroutines, so clicks start them with StartCoroutine rather than
            // calling them directly.
            ChooseGameSetButton  .onClick.AddListener(() => { StartCoroutine(ChooseGameSet()); });
            ChooseCampaignButton .onClick.AddListener(() => { StartCoroutine(ChooseCampaign()); });
            // Start asks first whether to sync: "Sync First" passes true, which makes the
            // StartCampaign coroutine push the game set file to clients before sending the start
            // message, while "No Sync" skips that step.
            StartCampaignButton  .onClick.AddListener(() =>
            {
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Sync GameSet with your players to make sure their equipment, spells, etc are up to date?");
                _ModelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                _ModelDetails.Button2Details = new EventButtonDetails("No Sync", () => { StartCoroutine(StartCampaign(false)); });
                _ModelDetails.Button3Details = new EventButtonDetails("Sync First", () => { StartCoroutine(StartCampaign(true)); });
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
            });


            // For every player this cancels any file receive in progress, then resends the
            // campaign choice only to players still not ready, addressed by their own NetworkID.
            SendRefreshToWaitingForCharactersButton.onClick.AddListener(() =>
            {
                foreach (CS_ConnectedPlayerData _Player in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                {
                    CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SyncFilesBeingReceived(FileCheckCancel, _Player.NetworkID);
                    if (!_Player.IsReady)
                        StartCoroutine(SendCampaignToPlayers(_Player.NetworkID, 0));
                }
            });

            // Builds the channel info text, replacing each empty channel name, description or
            // secret with a placeholder so no blank entry is shown.
            GMInformationButton.onClick.AddListener(()=>
            {
                string _Message;
                _Message = string.Format("<b><u><size=16>Channel {0} Name</size></u></b><br><color=yellow>{1}</color><br><br><b><u><size=16>Channel Description</size></u></b><br><color=yellow>{2}</color><br><br><b><u><size=16>Channel Secret</size></u></b><br><color=yellow>{3}</color>", 
                    CS_GlobalNetworking.GlobalNetworkingInstance.ChannelNumber,
                    string.IsNullOrEmpty(CS_GlobalNetworking.GlobalNetworkingInstance.ChannelName) ? "No Channel Name" : CS_GlobalNetworking.GlobalNetworkingInstance.ChannelName,
                    string.IsNullOrEmpty(CS_GlobalNetworking.GlobalNetworkingInstance.ChannelDescription) ? "No Channel Description" : CS_GlobalNetworking.GlobalNetworkingInstance.ChannelDescription,
                    string.IsNullOrEmpty(CS_GlobalNetworking.GlobalNetworkingInstance.ChannelSecurity) ? "No Channel Secret" : CS_GlobalNetworking.GlobalNetworkingInstance.ChannelSecurity);

                CS_DialogModule.DialogController.DisplayInformationScroller("Game Information", _Message, 0);
            });

            // Shows detail panel 0 of the quick controls and disables the button that opens them
            // while the GM is in the lobby.
            CS_CampaignQuickControls.CampaignQuickControlsInstance.ToggleDetailPanel(0, true);
            CS_CampaignQuickControls.CampaignQuickControlsInstance.OpenQuickControlsButton.interactable = false;

            // Resuming: the choosers are locked, and the stored game set and campaign are reloaded
            // without dialogs. The start-related buttons are enabled here because LoadCampaign
            // only enables them when no game is running.
            if (CS_GlobalNetworking.GlobalNetworkingInstance.IsGameRunning)
            {
                ChooseGameSetButton              .interactable = false;
                ChooseCampaignButton             .interactable = false;
                StartCoroutine(LoadAlreadyRunningCampaign());
                StartCampaignButton              .interactable = true;
                SendRefreshToWaitingForCharactersButton.interactable = true;
                CopyAllCharactersToGMGameSetButton.interactable = true;
                SyncGameSetButton                .interactable = true;
                ToggleWildShapeViewButton        .interactable = true;
            }
            else
            {
                // Fresh lobby: only the game set chooser is usable; LoadGameSet unlocks the
                // campaign chooser, and LoadCampaign unlocks the remaining buttons.
                ChooseCampaignButton             .interactable = false;
                StartCampaignButton              .interactable = false;
                SendRefreshToWaitingForCharactersButton.interactable = false;
                CopyAllCharactersToGMGameSetButton.interactable = false;
                SyncGameSetButton                .interactable = false;
                ToggleWildShapeViewButton        .interactable = false;
            }

            RollTheDiceButton.onClick.AddListener(() =>
            {
                Utilities.CS_UtilitiesRolling.UtilitiesRollingInstance.OpenDiceRollingDialog("Test Rolling", false, false, false);
            });

            // Without internet access only LAN games can work, so the GM is told once on entry.
            if (!CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet)
                CS_DialogModule.DialogController.DisplayInformationBox("You have no internet so only local network games are possible.");
        }

        /// <summary>
        /// Escape closes the help screen when it is open, otherwise it opens the leave-lobby
        /// confirmation.
        /// </summary>
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                SelectBackToMainMenu();
            else if(Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }




        #region Button & Functions

        /// <summary>
        /// Asks before leaving. On "Disconnect" it cancels file transfers for every player, shuts
        /// the server down, clears IsInLobby and loads the network menu scene.
        /// </summary>
        public void SelectBackToMainMenu()
        {
            ModalPanelDetails _Details = new ModalPanelDetails("", "Closing the Games master Lobby will deactivate the server game.");
            _Details.Button1Details = new EventButtonDetails("Disconnect", () => 
            {
                foreach (CS_ConnectedPlayerData _Player in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                {
                    CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SyncFilesBeingReceived(FileCheckCancel, _Player.NetworkID);
                }

                SelectDeactivateServer();

                IsInLobby = false;
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__NetworkMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            });

            _Details.Button2Details = new EventButtonDetails("Cancel", () => { });

            CS_DialogModule.DialogController.AskQuestion(_Details, true);
        }

        /// <summary>
        /// Disconnects, deactivates the server, empties the player list and marks the network type
        /// as None, so nothing still holds the old players or host role.
        /// </summary>
        public void SelectDeactivateServer()
        {
            CS_GlobalNetworking.GlobalNetworkingInstance.DisconnectFromServer();
            CS_GlobalNetworking.GlobalNetworkingInstance.DeactivateTheServer();
            CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Clear();
            CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection = CS_GlobalCollections.ENUM_NetworkType.None;
        }


        /// <summary>
        /// Does nothing with no connected players; otherwise opens the message panel with null,
        /// which is used here for a message to everyone.
        /// </summary>
        private void SendGlobalMessage()
        {
            if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count == 0) return;

            SendMessagePanel.ShowSendMessageBox(null);
        }

        private void SendWakeUpCall()
        {
            if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count == 0) return;
  
            // Target.Others plays the wake-up sound on the other players' machines, not on the
            // GM's.
            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFX(TNet.Target.Others, "freshinstall/ugm_core_fresh_install", "wakeup", false, 1f, true, true);
        }

        private void SendUGMCall()
        {
            if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count == 0) return;
            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFX(TNet.Target.Others, "freshinstall/ugm_core_fresh_install", "the_ugm", false, 1f, true, true);
        }



        /// <summary>
        /// Only acts if the details panel is open. It looks up the player list entry with the same
        /// NetworkID so the panel shows that entry's data, keeping the old object if no entry
        /// matches, and reopens the panel with scroll index -1.
        /// </summary>
        public void RefreshOpenPlayerDetailPanel()
        {
            if (ViewPlayerDetailsPanel.gameObject.activeSelf)
            {
                foreach (CS_ConnectedPlayerData _Player in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                    if (_Player.NetworkID == CurrentPlayerDetailPopup.NetworkID)
                    {
                        CurrentPlayerDetailPopup = _Player;
                        break;
                    }

                ViewCharacterInfo.PopulateViewPlayerDetails(CurrentPlayerDetailPopup);
                ViewPlayerDetailsPanel.OpenViewPlayerDetails(CurrentPlayerDetailPopup, -1);
            }
        }

        #endregion

        #region PlayerLobby Logic and Actions

        /// <summary>
        /// The player shown in the details panel; set by OpenPlayerDetails and refreshed by
        /// RefreshOpenPlayerDetailPanel.
        /// </summary>
        private CS_ConnectedPlayerData CurrentPlayerDetailPopup = null;
        /// <summary>
        /// Remembers the chosen player so later refreshes can find it, then fills the character
        /// info and opens the details panel at the given list index.
        /// </summary>
        public void OpenPlayerDetails(CS_ConnectedPlayerData _PlayerDetails, int _ScrollListIndex)
        {
            CurrentPlayerDetailPopup = _PlayerDetails;
            ViewCharacterInfo.PopulateViewPlayerDetails(CurrentPlayerDetailPopup);
            ViewPlayerDetailsPanel.OpenViewPlayerDetails(CurrentPlayerDetailPopup, _ScrollListIndex);
        }
        #endregion

        #region Campaign Controls

        /// <summary>
        /// Used only when resuming: with IsGameRunning true, both choosers take their no-dialog
        /// branch, so they run one after the other and then the label switches to the Continue
        /// wording with the global module's campaign name and base game set.
        /// </summary>
        private IEnumerator LoadAlreadyRunningCampaign()
        {
            yield return ChooseGameSet();
            yield return ChooseCampaign();

            StartCampaignText.text = string.Format(ContinueCampaignFormat, CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.CampaignName, CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.BaseGameSetID);
        }

        /// <summary>
        /// Starts a game set choice by disabling every button that needs a loaded campaign and
        /// clearing the local module, so a new game set always requires choosing a campaign again.
        /// </summary>
        private IEnumerator ChooseGameSet()
        {
            CS_CampaignQuickControls.CampaignQuickControlsInstance.ToggleDetailPanel(1, true);
            StartCampaignButton.interactable         = false;
            SendRefreshToWaitingForCharactersButton.interactable = false;
            SyncGameSetButton.interactable           = false;
            ToggleWildShapeViewButton.interactable = false;
            CopyAllCharactersToGMGameSetButton.interactable = false;

            ConnectedCampaignModule.ClearDown();

            // When resuming, the game set IDs are copied from the global module and the load is
            // awaited. Otherwise a dialog opens and this coroutine ends without waiting; the
            // Accept callback does the load later.
            if (CS_GlobalNetworking.GlobalNetworkingInstance.IsGameRunning)
            {
                ConnectedCampaignModule.BaseGameSetID = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.BaseGameSetID;
                ConnectedCampaignModule.GameSetID     = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GameSetID;
                ConnectedCampaignModule.GameSetName   = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GameSetName;

                yield return LoadGameSet();
            }
            else
            {

                ModalPanelDetails<UnityAction<DS_GameSetData>> _ModelDetails = new ModalPanelDetails<UnityAction<DS_GameSetData>>("Game Set Selection", "Game Sets");
                _ModelDetails.Button1Details = new EventButtonDetails<UnityAction<DS_GameSetData>>("Cancel", (DS_GameSetData x) => { });
                _ModelDetails.Button2Details = new EventButtonDetails<UnityAction<DS_GameSetData>>("Accept", (DS_GameSetData x) =>
                {
                    // A null selection is ignored, so the module stays cleared and the campaign
                    // chooser stays locked.
                    if (x == null) return;
                    ConnectedCampaignModule.BaseGameSetID = x.BaseGameSetID;
                    ConnectedCampaignModule.GameSetID     = x.ID;
                    ConnectedCampaignModule.GameSetName   = x.Name;

                    StartCoroutine(LoadGameSet());
                });

                CS_DialogGameModule.DialogController.GameSetBuilderDialog(_ModelDetails, false, "");

            }
            yield return null;
        }

        /// <summary>
        /// Shows a loading label, waits for the game set data keyed by GameSetID, then shows
        /// BaseGameSetID. It enables the campaign chooser only for a fresh game, and enables the
        /// dice roller in both cases.
        /// </summary>
        private IEnumerator LoadGameSet()
        {
            StartCampaignText.text = string.Format(StartCampaignFormat, "No Campaign Selected", "...Loading Game Set...");
            yield return CS_GlobalData.GlobalDataInstance.LoadGameSetData(ConnectedCampaignModule.GameSetID);
            StartCampaignText.text = string.Format(StartCampaignFormat, "No Campaign Selected", ConnectedCampaignModule.BaseGameSetID);
            
            if(!CS_GlobalNetworking.GlobalNetworkingInstance.IsGameRunning)
                ChooseCampaignButton.interactable = true;
            RollTheDiceButton.interactable = true;
        }



        /// <summary>
        /// Same pattern as ChooseGameSet but does not clear the module, so the game set fields set
        /// earlier are kept alongside the new campaign ID and name.
        /// </summary>
        private IEnumerator ChooseCampaign()
        {
            CS_CampaignQuickControls.CampaignQuickControlsInstance.ToggleDetailPanel(1, true);

            if (CS_GlobalNetworking.GlobalNetworkingInstance.IsGameRunning)
            {
                ConnectedCampaignModule.CampaignID   = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.CampaignID;
                ConnectedCampaignModule.CampaignName = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.CampaignName;

                yield return LoadCampaign();            
            }
            else
            {
                ModalPanelDetails<UnityAction<DS_CampaignData>> _ModelDetails = new ModalPanelDetails<UnityAction<DS_CampaignData>>("Campaign Selection", "Campaigns");
                _ModelDetails.Button1Details = new EventButtonDetails<UnityAction<DS_CampaignData>>("Cancel", (DS_CampaignData _) => { });
                _ModelDetails.Button2Details = new EventButtonDetails<UnityAction<DS_CampaignData>>("Accept", (DS_CampaignData x) =>
                {
                    if (x == null) return;
                    ConnectedCampaignModule.CampaignID   = x.CampaignID;
                    ConnectedCampaignModule.CampaignName = x.Name;
                    StartCoroutine(LoadCampaign());
                });

                CS_DialogGameModule.DialogController.CampaignBuilderDialog(_ModelDetails, false, "");

            }
            yield return null;
        }

        /// <summary>
        /// The data is generated before the pause, so it reflects the module at call time. A pause
        /// of 0 or less still waits one frame. A negative player ID broadcasts to all players,
        /// otherwise only that NetworkID is sent to; for example (-1, 0) waits one frame and then
        /// broadcasts.
        /// </summary>
        internal IEnumerator SendCampaignToPlayers(int _PlayerID, float _PauseBeforeSendInSeconds = 0f)
        {
            byte[] _CampaignData = ConnectedCampaignModule.GenerateData();

            if (_PauseBeforeSendInSeconds <= 0) yield return null;
            else yield return new WaitForSeconds(_PauseBeforeSendInSeconds);

            if (_PlayerID < 0)
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendCampaignChosen(_CampaignData);
            else
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendCampaignChosen(_PlayerID, _CampaignData);

        }

        /// <summary>
        /// The broadcast coroutine is started first, so players receive the campaign choice while
        /// the GM's own campaign data is still loading.
        /// </summary>
        private IEnumerator LoadCampaign()
        {
            StartCoroutine(SendCampaignToPlayers(-1, 0));

            StartCampaignText.text = string.Format(StartCampaignFormat, "...Loading Campaign...", ConnectedCampaignModule.BaseGameSetID);

            yield return CS_GlobalData.GlobalDataInstance.LoadCampaignData(ConnectedCampaignModule.CampaignID);

            StartCampaignText.text = string.Format(StartCampaignFormat, ConnectedCampaignModule.CampaignName, ConnectedCampaignModule.BaseGameSetID);

            // For a fresh game every remote client must confirm again for the new campaign, so
            // type 1 players are marked not ready. The lobby filter returns to view 0 and the
            // start-related buttons unlock.
            if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsGameRunning)
            {
                foreach (CS_ConnectedPlayerData _SelectedCharacters in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                            if (_SelectedCharacters.ClientType == ClientTypeClient)
                                _SelectedCharacters.IsReady = false;
                PlayerLobby.ChangeFilter(0);

                StartCampaignButton.interactable         = true;
                SendRefreshToWaitingForCharactersButton.interactable = true;
                CopyAllCharactersToGMGameSetButton.interactable = true;
                SyncGameSetButton.interactable           = true;
                ToggleWildShapeViewButton.interactable   = true;
            }
        }


        /// <summary>
        /// Builds the list of players who should receive the start message, sorted by NetworkID. A
        /// repeated NetworkID is skipped, so each ID is considered once; for example IDs 7, 2, 7 of
        /// type 1 become [2, 7]. The starting value -9 only skips a first entry whose ID is -9.
        /// </summary>
        private List<CS_ConnectedPlayerData> GetConnectedPlayers()
        {
            List<CS_ConnectedPlayerData> _Players = new List<CS_ConnectedPlayerData>();
            int _LastnetworkID = -9;
            foreach (CS_ConnectedPlayerData _PlayerInfo in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.OrderBy(x => x.NetworkID).ToList())
            {
                if (_LastnetworkID == _PlayerInfo.NetworkID) continue;

                // Only real remote clients are kept. Unset (0), GM-only traditional (5) and NPC in
                // party (6) entries get no start message, because they have no remote client to
                // receive one.
                if (_PlayerInfo.ClientType != ClientTypeNone
                    && _PlayerInfo.ClientType != ClientTypeGamesMasterOnly
                    && _PlayerInfo.ClientType != ClientTypeNPCInParty)
                    _Players.Add(_PlayerInfo);

                _LastnetworkID = _PlayerInfo.NetworkID;
            }

            return _Players;
        }


        /// <summary>
        /// Sends the current game set file to players in three steps: mark each recipient as
        /// initialising, build the transfer file, then send it or mark the recipients complete.
        /// With _CheckForClientTypeNone true, which StartCampaign passes, it needs a chosen
        /// campaign and skips type 0 players. With false, from the manual sync, neither check
        /// applies.
        /// </summary>
        private IEnumerator SyncCampaignJSONs(List<CS_ConnectedPlayerData> _Players, bool _CheckForClientTypeNone)
        {
            if ((ConnectedCampaignModule == null || string.IsNullOrEmpty(ConnectedCampaignModule.CampaignID)) && _CheckForClientTypeNone) yield break;

            // The format places "ugm_gs_", then "snd", then ".bytes" after the backup root, giving
            // the single file this method reads.
            string _FileName = string.Format("{0}{1}snd{2}", CS_GlobalConst.__BACKUPRESTORE_ROOT__, "ugm_gs_", ".bytes");

            foreach (CS_ConnectedPlayerData _ConnectedPlayer in _Players)
                if ((_ConnectedPlayer.ClientType != ClientTypeNone || !_CheckForClientTypeNone)
                    && _ConnectedPlayer.ClientType != ClientTypeGamesMasterOnly
                    && _ConnectedPlayer.ClientType != ClientTypeNPCInParty)
                    CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SyncFilesBeingReceived(FileCheckInitialise, _ConnectedPlayer.NetworkID);

            // Waits until the transfer file for the current game set has been written before its
            // size is read.
            yield return CS_SyncDevicesController.GenerateRemoteGameFileForTransfer(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetSingleData, true);
            long _FileSize = CS_UtilitiesFileIO.FileSize(_FileName);
            // The file must exist with a non-negative size below 50,000,000 bytes. Each qualifying
            // player gets the file read again from disk and sent together with the current game
            // set data.
            if (_FileSize >= 0 && _FileSize < 50000000)
            {
                foreach (CS_ConnectedPlayerData _ConnectedPlayer in _Players)
                    if ((_ConnectedPlayer.ClientType != ClientTypeNone || !_CheckForClientTypeNone)
                        && _ConnectedPlayer.ClientType != ClientTypeGamesMasterOnly
                        && _ConnectedPlayer.ClientType != ClientTypeNPCInParty)
                        CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SyncFileForRemoteGame(CS_UtilitiesFileIO.FileReadAllBytes(_FileName), CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetSingleData, _ConnectedPlayer.NetworkID);
            }
            else
            {
                // Too large, or a negative size: the GM sees the formatted size, and each player
                // marked as initialising is sent the Complete code instead of a file.
                CS_DialogModule.DialogController.DisplayInformationBox(
                    $"<size=18><u>Compressed Gameset Size Too Big</u><br><color=yellow><size=28>{CS_UtilitiesFileIO.FormatSize(CS_UtilitiesFileIO.FileSize(_FileName))}</size></color><br>There is a <b><u>50MB Limit</u></b> which should be plenty for gamesets. If your filesize is really big you must have something in the gameset folder by mistake.</size>");
                foreach (CS_ConnectedPlayerData _ConnectedPlayer in _Players)
                    if ((_ConnectedPlayer.ClientType != ClientTypeNone || !_CheckForClientTypeNone)
                        && _ConnectedPlayer.ClientType != ClientTypeGamesMasterOnly
                        && _ConnectedPlayer.ClientType != ClientTypeNPCInParty)
                        CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SyncFilesBeingReceived(FileCheckComplete, _ConnectedPlayer.NetworkID);
            }

            // Runs after either branch, so the temporary transfer file is removed whether or not
            // it was sent.
            CS_SyncDevicesController.RemoveTemporaryFiles();
        }

        /// <summary>
        /// Gives up silently if no campaign is chosen, and with a message if there are no players
        /// or any player is not ready. Traditional players pass the readiness check because
        /// AddUnconnectedPlayer marks them ready.
        /// </summary>
        private IEnumerator StartCampaign(bool _SendGameSetToClients)
        {
            if (ConnectedCampaignModule == null || string.IsNullOrEmpty(ConnectedCampaignModule.CampaignID)) yield break;
            if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count <= 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("You have no players.");
                yield break;
            }

            foreach (CS_ConnectedPlayerData _SelectedCharacters in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                if (!_SelectedCharacters.IsReady)
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("Some of your players are not ready.");
                    yield break;
                }

            // Recipients come from the filtered, deduplicated list, while the serialised player
            // list below uses the full ConnectedPlayersList, so traditional and NPC entries still
            // reach every client as data.
            List<CS_ConnectedPlayerData> _ConnectedPlayerData = GetConnectedPlayers();

            if (_SendGameSetToClients) yield return SyncCampaignJSONs(_ConnectedPlayerData, true);

            //Send List To Clients - The Server Will Setup the Server Version Simultaneously
            byte[] _PlayerListData;
            // Layout is an Int32 player count, then for each player an Int32 byte length followed
            // by those bytes. StartCampaign(byte[], byte[]) reads the same order. For example, two
            // players of 120 and 80 bytes give 4+4+120+4+80 = 212 bytes.
            using (MemoryStream _MemoryStream = new MemoryStream())
            {
                using (BinaryWriter _BinaryWriter = new BinaryWriter(_MemoryStream))
                {
                    _BinaryWriter.Write(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count);
                    foreach (CS_ConnectedPlayerData _SelectedCharacters in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                    {
                        byte[] _PlayerData = _SelectedCharacters.GenerateData();
                        _BinaryWriter.Write(_PlayerData.Length);
                        _BinaryWriter.Write(_PlayerData);
                    }
                    _MemoryStream.Flush();
                    _BinaryWriter.Close();
                    // MemoryStream.ToArray still works after the writer has closed the stream, so
                    // the buffer is read after Close.
                    _PlayerListData = _MemoryStream.ToArray();
                }
            }


            byte[] _CampaignData;
            using (MemoryStream _MemoryStream = new MemoryStream())
            {
                using (BinaryWriter _BinaryWriter = new BinaryWriter(_MemoryStream))
                {
                    // The campaign payload is written by ManualSerialize and is later decoded by
                    // the global campaign module's GetData in StartCampaign(byte[], byte[]).
                    ConnectedCampaignModule.ManualSerialize(_BinaryWriter);
                    _MemoryStream.Flush();
                    _BinaryWriter.Close();
                    _CampaignData = _MemoryStream.ToArray();
                }
            }


            // Every recipient gets the same two payloads. Spectators get them as a refresh, and
            // the same bytes then build the GM's own session.
            foreach (CS_ConnectedPlayerData _ConnectedPlayer in _ConnectedPlayerData)
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendStartCampaign(_ConnectedPlayer.NetworkID, _PlayerListData, _CampaignData);

            CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance.SendRefreshSpectator(_PlayerListData, _CampaignData);

            //Create the Server Version
            StartCampaign(_PlayerListData, _CampaignData);

            yield return null;
        }

        /// <summary>
        /// Marks the game as running, then decodes the campaign into the global module and leaves
        /// the lobby for the campaign scene. The player list is only rebuilt from the bytes when
        /// this machine is not the Host; a Host keeps its existing ConnectedPlayersList.
        /// </summary>
        internal void StartCampaign(byte[] _PlayerListData, byte[] _CampaignData)
        {
            CS_DebugModule.Debug("START CAMPAIGN CALLED (GAMES MASTER)");

            CS_GlobalNetworking.GlobalNetworkingInstance.IsGameRunning = true;
            //Rebuild Campaign Players
            if (CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection != CS_GlobalCollections.ENUM_NetworkType.Host)
            {
                using (MemoryStream _MemoryStream = new MemoryStream(_PlayerListData))
                {
                    using (BinaryReader _BinaryReader = new BinaryReader(_MemoryStream))
                    {
                        if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                            CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Clear();

                        // Mirrors the writer: read the count, then for each player read a length
                        // and that many bytes into a new CS_ConnectedPlayerData.
                        int _PlayerCount = _BinaryReader.ReadInt32();
                        int _DataCount = 0;
                        for (int i = 0; i < _PlayerCount; i++)
                        {
                            _DataCount = _BinaryReader.ReadInt32();
                            CS_ConnectedPlayerData _PlayerData = new CS_ConnectedPlayerData();
                            _PlayerData.GetData(_BinaryReader.ReadBytes(_DataCount));

                            if (_PlayerData != null)
                                CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Add(_PlayerData);
                        }

                        _BinaryReader.Close();
                    }
                }
            }
            CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GetData(_CampaignData);


            CS_DebugModule.Debug("LAUNCHING CAMPAIGN (GAMES MASTER)");
            IsInLobby = false;
            GotoCorrectCampaignScene();
        }

        /// <summary>
        /// Resuming tries the saved game state and falls back to the default scene if the reload
        /// fails. Otherwise, if a campaign state file exists for this game set and campaign, the GM
        /// chooses whether to load it. With neither, the default scene opens directly.
        /// </summary>
        private void GotoCorrectCampaignScene()
        {
            //We're continuing a previous scene and we guess it was a chapter select
            if (ContinueToPreviousScene)
            {
                if (!CS_CurrentGameState.CurrentGameStateInstance.ReloadGameState())
                    LoadDefaultScene();
            }
            else if(CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNSTATE__, ConnectedCampaignModule.GameSetID, ConnectedCampaignModule.CampaignID)))
            {
                ModalPanelDetails _Details = new ModalPanelDetails("", "A saved Campaign State exists.  Do you want to reload it?");
                _Details.Button1Details = new EventButtonDetails("Load Campaign State", () => { if (!CS_CurrentGameState.CurrentGameStateInstance.ReloadGameState()) { LoadDefaultScene(); } });
                _Details.Button2Details = new EventButtonDetails("Just Open Campaign", () => { LoadDefaultScene(); });
                CS_DialogModule.DialogController.AskQuestion(_Details, true);
            }
            else LoadDefaultScene();
        }

        /// <summary>
        /// Turns the global timer on, then opens the chapter map scene when the game state is in
        /// map mode, or the chapter list scene otherwise.
        /// </summary>
        private void LoadDefaultScene()
        {
            CS_GlobalTimers.GlobalTimersInstance.SetGlobalTimerActive(true, false);
            if(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterMapMode)
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignChapterMapSelect", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            else
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignChapterSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        }

        /// <summary>
        /// After confirmation, a traditional player (type 5) has no remote connection, so it is
        /// just removed from the list. Any other player is kicked through the server functions.
        /// Both paths refresh the lobby filter and close the details panel.
        /// </summary>
        public void KickPlayer(CS_ConnectedPlayerData _ConnectedPlayerData)
        {
            ModalPanelDetails _Details = new ModalPanelDetails("", "Are you sure you want to kick player?");
                    _Details.Button1Details = new EventButtonDetails("Cancel", () => { });
                    _Details.Button2Details = new EventButtonDetails("Kick Player", () =>
                    {
                        if(_ConnectedPlayerData.ClientType == ClientTypeGamesMasterOnly)
                            CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Remove(_ConnectedPlayerData);
                        else
                            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.KickPlayer(_ConnectedPlayerData, "");

                        PlayerLobby.RefreshFilter();
                        ViewPlayerDetailsPanel.CloseViewPlayerDetails();
                    });

                    CS_DialogModule.DialogController.AskQuestion(_Details, true);
        }



        #endregion

        #region Unconnected Player Management

        /// <summary>
        /// Opens a multi-select of characters from the current game set, with existing traditional
        /// characters passed in by CharacterUniqueID. On OK the whole traditional set is replaced
        /// by the new selection rather than added to.
        /// </summary>
        private void AddUnconnectedPlayer()
        {
            List<string> _CurrentTraditionalPlayerIDs = new List<string>();

            for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; i++)
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].ClientType == ClientTypeGamesMasterOnly)
                    _CurrentTraditionalPlayerIDs.Add(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterUniqueID);

            ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _Details
                = new ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Select Traditional Characters", "Select any Tranditional Characters you want to include.");

            _Details.Button1Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Cancel",
            (List<CS_ConnectedPlayerData> _ChosenCharacters) =>
            {
               
            });

            _Details.Button2Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("OK",
            (List<CS_ConnectedPlayerData> _ChosenCharacters) =>
            {
                // Iterates backwards so RemoveAt does not shift entries past the index still to be
                // checked.
                for (int i = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count - 1; i >= 0; i--)
                    if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].ClientType == ClientTypeGamesMasterOnly)
                        CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.RemoveAt(i);

                foreach (CS_ConnectedPlayerData _PlayerData in _ChosenCharacters)
                {
                    // Traditional entries get NetworkID -1 and type 5, so GetConnectedPlayers
                    // excludes them from start messages while they still appear in the serialised
                    // player list.
                    _PlayerData.NetworkID        = -1;
                    _PlayerData.RemoteGameCompatibilityVersion = CS_Globals.__REMOTE_GAME_COMPATIBILITY_VERSION__;
                    _PlayerData.PlayerBroadcastName      = "Traditional";            
                    _PlayerData.PlayerUser         = "Traditional";
                    _PlayerData.ClientType            = ClientTypeGamesMasterOnly;
                    // Marked ready at once so they never block StartCampaign's readiness check.
                    _PlayerData.IsReady     = true;
                    _PlayerData.HasDisconnected = false;
                    _PlayerData.MainCharacter = true;
                    _PlayerData.CharacterIsActive   = true;

                    CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Add(_PlayerData);
                }

                PlayerLobby.RefreshFilter();
            });

            CS_DialogGameModule.DialogController.CharacterAllMultiSelectDialog(_Details, false, null, _CurrentTraditionalPlayerIDs, true, "", false, null, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
        }
        #endregion

        #region IP Address Labels

        /// <summary>
        /// Reply to the GetServerIP request made in Start. With no server name the reported
        /// internal and external IPs are shown; otherwise the LAN label shows remote-server text
        /// and the WAN label shows the server name.
        /// </summary>
        protected override void onGetServerIP(TNet.Player player, string internalIP, string externalIP)
        {
            if (CS_GlobalNetworking.GlobalNetworkingInstance.ServerDetails.ServerName.Length == 0)
            {
                LANAddress.text = string.Format("<size=18><u>Local LAN Connection</u></size>\n{0}", internalIP);
                WANAddress.text = string.Format("<size=18><u>Remote WAN Connection</u></size>\n{0}", externalIP);
            }
            else
            {
                LANAddress.text = "<size=18><u></u></size>\n<color=#FFFFFF96>Using UGM Remote Server</color>";
                WANAddress.text = string.Format("<size=18><u>Server Name</u></size>\n{0}", CS_GlobalNetworking.GlobalNetworkingInstance.ServerDetails.ServerName);
            }
        }
        #endregion

        #region Sync GameData to Clients
        
        /// <summary>
        /// Lets the GM pick players from the lobby's player list and push the game set to them. It
        /// calls SyncCampaignJSONs with false, so no campaign is needed and type 0 players are
        /// included. An empty selection does nothing.
        /// </summary>
        private void SyncGameSetToPlayers()
        {
            ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _Details
                = new ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Connected Player Compendium", "Connected Player Compendium");

            _Details.Button1Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Cancel",
            (List<CS_ConnectedPlayerData> x) =>
            {
                
            });

            _Details.Button2Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Sync Game Set",
            (List<CS_ConnectedPlayerData> x) =>
            {
                if(x.Count > 0)
                    StartCoroutine(SyncCampaignJSONs(x, false));
            });

            CS_DialogGameModule.DialogController.PlayerMultiSelectDialog(_Details, false, null, null, true, PlayerLobby.ConnectedPlayers);
        }

        #endregion

        #region FilteringButtons
        /// <summary>
        /// Lobby view index passed to PlayerLobby.ChangeFilter; only 0 and 1 are produced here.
        /// </summary>
        private int CurrentFilter = 0;

        /// <summary>
        /// Flips between view 0 and view 1 on each press; for example 0 becomes 1, and 1 becomes 0.
        /// </summary>
        private void ToggleViewWildShapeView()
        {
            CurrentFilter = (CurrentFilter != 0 ? 0 : 1);
            PlayerLobby.ChangeFilter(CurrentFilter);
        }

        #endregion

        #region Character Copy

        /// <summary>
        /// Offers the copy only if at least one type 1 client is connected. The four buttons map to
        /// the last two flags as (true, true) Copy All, (false, true) No Images, (true, false) No
        /// Notes and (false, false) JSON Only, matching their labels for images and notes.
        /// </summary>
        private void CopyAllCharactersToGMGameSetPlayer()
        {
            bool _CharacterSheetsToCopy = false;
            foreach (CS_ConnectedPlayerData _PlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                if (_PlayerData.ClientType == ClientTypeClient)
                {
                    _CharacterSheetsToCopy = true;
                    break;
                }

            if (_CharacterSheetsToCopy)
            {
                ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to request all connected characters to download to your local GameSet?");
                _Details.CloseDetails = new EventButtonDetails("Cancel", () => { });
                _Details.Button1Details = new EventButtonDetails("Copy All", () => { CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.RequestAllCharacterSheetsFromGM(false, null, null, true, true); });
                _Details.Button2Details = new EventButtonDetails("No Images", () => { CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.RequestAllCharacterSheetsFromGM(false, null, null, false, true); });
                _Details.Button3Details = new EventButtonDetails("No Notes", () => { CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.RequestAllCharacterSheetsFromGM(false, null, null, true, false); });
                _Details.Button4Details = new EventButtonDetails("JSON Only", () => { CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.RequestAllCharacterSheetsFromGM(false, null, null, false, false); });
                CS_DialogModule.DialogController.AskQuestion(_Details, false);
            }
            else CS_DialogModule.DialogController.DisplayInformationBox("There are no characters connected to your game yet.");
        }

        #endregion


        #endregion
    }

}
