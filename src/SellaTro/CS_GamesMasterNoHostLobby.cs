/*
 * Runs the waiting lobby for a player who joined as a GM controller rather than hosting. On start
 * it checks the network connection: when disconnected it offers only a way back to the main menu,
 * and when connected it rebuilds the local player list as a single GM controller entry and shows
 * channel details. Server calls then drive it: CampaignChosen loads campaign data and checks the
 * game set is installed, and StartCampaign rebuilds the connected player list and loads the game
 * set and campaign before switching scene. A static instance lets other code reach the one live
 * lobby.
 */
using System.Collections;
using System.IO;
using TNet;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_GamesMasterNoHostLobby : BC_UGMLobbyNetworkReceiver
    {
        /// <summary>
        /// Set in Awake and cleared in DoDisconnect, so a lobby loaded later can register itself.
        /// </summary>
        public static CS_GamesMasterNoHostLobby GamesMasterNoHostLobbyInstance;

        [SerializeField] Button BackToMainMenuButton = null;
        [SerializeField] TMPro.TextMeshProUGUI GMName = null;
        [SerializeField] TMPro.TextMeshProUGUI GMCampaign = null;
        [SerializeField] internal Button IAmReadyButton = null;
        [SerializeField] internal TMPro.TextMeshProUGUI ChannelDetailsText = null;

        private void Awake()
        {
            // Keeps a single lobby; a second copy destroys its own GameObject while the first
            // stays registered.
            if (GamesMasterNoHostLobbyInstance == null)
                GamesMasterNoHostLobbyInstance = this;
            else if (GamesMasterNoHostLobbyInstance != this)
                Destroy(gameObject);
        }

        private void Start()
        {
            // Without a connection the buttons are never wired, and the only way out is the
            // dialog's OK, which runs the full disconnect and returns to the main menu.
            if (!TNManager.isConnected)
            {
                CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
                ModalPanelDetails pnlModalDetails = new ModalPanelDetails("", "You have been disconnected.  Ask your GM for more information.");
                pnlModalDetails.Button1Details = new EventButtonDetails("OK", delegate { DoDisconnect(); });
                CS_DialogModule.DialogController.AskQuestion(pnlModalDetails, true);
            }
            else
            {
                CS_DiscordController.DiscordControllerInstance.UpdatePresence("Waiting for the GM", "Being a GM Controller", "ugm", "The UGM", "ugm", "The UGM");
                this.ResetMyGMController();

                // Channel data is read with fallback text, so missing keys show "The Unknown GM",
                // "No Channel Name" or "No Channel Description" instead of failing.
                this.GMName.text = string.Format("<size=18><u>Your Games Master</u></size>\n{0}\n", TNManager.GetChannelData<string>(CS_GlobalNetworking.GlobalNetworkingInstance.ChannelNumber, "GMName", "The Unknown GM"));
                ChannelDetailsText.text = string.Format("<u>Channel Details</u><br><br><b><u><size=16>Channel {0} Name</size></u></b><br><color=yellow>{1}</color><br><br><b><u><size=16>Channel Description</size></u></b><br><color=yellow>{2}</color>", CS_GlobalNetworking.GlobalNetworkingInstance.ChannelNumber, TNManager.GetChannelData<string>(CS_GlobalNetworking.GlobalNetworkingInstance.ChannelNumber, "ChName", "No Channel Name"), TNManager.GetChannelData<string>(CS_GlobalNetworking.GlobalNetworkingInstance.ChannelNumber, "ChDesc", "No Channel Description"));
                CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);

                this.BackToMainMenuButton.onClick.AddListener(delegate { SelectBackToMainMenu(); });
                this.IAmReadyButton.onClick.AddListener(delegate { MarkAsReadyToPlay(); });
                IAmReadyButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Player has been disconnected
        /// </summary>
        protected override void OnDisconnect()
        {
            // The server link dropped, so this returns to the main menu scene through the shared
            // disconnect handler.
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__MainMenu", null, true);
        }

        /// <summary>
        /// Leaves MyPlayers holding just this client as a GM controller with no current or main
        /// character; it is called on start and again when a campaign is chosen, so earlier local
        /// entries are discarded.
        /// </summary>
        private void ResetMyGMController()
        {
            if (CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers == null)
                CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers = new System.Collections.Generic.List<CS_ConnectedPlayerData>();
            else
                CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Clear();

            CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter = null;
            CS_GlobalNetworking.GlobalNetworkingInstance.MainCharacter = null;

            CS_ConnectedPlayerData pnlPD = new CS_ConnectedPlayerData();
            pnlPD.ClientType = (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController;
            pnlPD.NetworkID = TNManager.playerID;
            pnlPD.PlayerBroadcastName = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName;
            pnlPD.PlayerUser = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName;

            CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Add(pnlPD);
        }

        //////////////////////////////////////////////
        // Button Event Functions
        //////////////////////////////////////////////
        private void Update()
        {
            // Escape closes the help screen when it is open; otherwise it asks whether to leave
            // the lobby.
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                SelectBackToMainMenu();
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }

        public void SelectBackToMainMenu()
        {
            ModalPanelDetails pnlModalDetails = new ModalPanelDetails("", "Closing the GM Controller Lobby will disconnect you from the server.");
            pnlModalDetails.Button1Details = new EventButtonDetails("Disconnect", delegate { DoDisconnect(); });
            pnlModalDetails.Button2Details = new EventButtonDetails("Cancel", delegate { });
            CS_DialogModule.DialogController.AskQuestion(pnlModalDetails, true);
        }

        /// <summary>
        /// Order matters: local player data is cleared and the server link closed before the
        /// singleton is released and the main menu scene loads.
        /// </summary>
        private void DoDisconnect()
        {
            if (TNManager.playerData != null)
                TNManager.playerData.Clear();

            CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Clear();
            CS_GlobalNetworking.GlobalNetworkingInstance.DisconnectFromServer();
            GamesMasterNoHostLobbyInstance = null;
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__MainMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        }

        /// <summary>
        /// Each local entry is marked ready with this build's compatibility value and sent to the
        /// host as serialized bytes; the button is hidden afterwards so it cannot be pressed again.
        /// </summary>
        private void MarkAsReadyToPlay()
        {
            foreach (CS_ConnectedPlayerData _MyPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                _MyPlayer.IsReady = true;
                _MyPlayer.RemoteGameCompatibilityVersion = CS_Globals.__REMOTE_GAME_COMPATIBILITY_VERSION__;

                byte[] _CharacterData = _MyPlayer.GenerateData();

                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendPlayerInfoToHost(_CharacterData, null, null);
            }
            IAmReadyButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Campaign chosen.  Make sure we have the Game Set installed.
        /// </summary>
        /// <param name="_CampaignData"></param>
        internal void CampaignChosen(byte[] _CampaignData)
        {
            CS_DebugModule.Debug("CAMPAIGN CHOSEN CALLED (GM CONTROLLER)", false, false);
            // Resetting first discards any state left from an earlier campaign choice.
            ResetMyGMController(); 

            CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GetData(_CampaignData);
            GMCampaign.text = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.CampaignName;

            // Make sure Game Set is installed
            if (!CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetExists(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GameSetID))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Game Set Not Installed", "The GM's Game Set is not installed. Make sure to let your GM know to sync their Game Set.", 0);
                GMCampaign.text += "<line-height=18><br><size=14><color=red>Game Set Not Installed - Sync with GM Required</color></size>";

                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendGameSetInstalled(false);
            }
        }

        /// <summary>
        /// Campaign Started.  Get the player list and campaign
        /// </summary>
        /// <param name="_PlayerListData"></param>
        /// <param name="_CampaignData"></param>
        internal void StartCampaign(byte[] _PlayerListData, byte[] _CampaignData)
        {
            // Make sure Game Set is installed
            if (!CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetExists(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GameSetID))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Game Set Not Installed", "The GM's Game Set is not installed. Make sure to let your GM know to sync their Game Set.", 0);
            }
            else
            {
                CS_DebugModule.Debug("START CAMPAIGN CALLED (GM CONTROLLER)", false, false);                
                // The player list is an Int32 count, then for each player an Int32 length and that
                // many bytes; for example, a count of 2 with lengths 40 and 52 reads 4 + 4 + 40 +
                // 4 + 52 = 104 bytes.
                using (MemoryStream _MemReadStream = new MemoryStream(_PlayerListData))
                {
                    using (BinaryReader _NetworkReader = new BinaryReader(_MemReadStream))
                    {
                        // The received list replaces the existing connected players instead of
                        // adding to them.
                        if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                            CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Clear();

                        int _NumberOfPlayers = _NetworkReader.ReadInt32();
                        int _PlayerData = 0;
                        CS_ConnectedPlayerData _PlayerDetails;
                        for (int i = 0; i < _NumberOfPlayers; i++)
                        {
                            _PlayerData = _NetworkReader.ReadInt32();
                            _PlayerDetails = new CS_ConnectedPlayerData();

                            _PlayerDetails.GetData(_NetworkReader.ReadBytes(_PlayerData));

                            if (_PlayerDetails != null)
                                CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Add(_PlayerDetails);
                        }
                        _NetworkReader.Close();
                    }
                }

                // Campaign data is applied before LaunchCampaign starts, because that coroutine
                // reads its GameSetID and CampaignID.
                CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GetData(_CampaignData);
                StartCoroutine(LaunchCampaign());
            }
        }

        /// <summary>
        /// Game set data is loaded fully before campaign data, and the campaign menu scene loads
        /// only once both have finished.
        /// </summary>
        private IEnumerator LaunchCampaign()
        {
            CS_DebugModule.Debug("LAUNCHING CAMPAIGN (GM CONTROLLER)", false, false);

            // Load GameSet
            yield return CS_GlobalData.GlobalDataInstance.LoadGameSetData(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GameSetID);
            yield return CS_GlobalData.GlobalDataInstance.LoadCampaignData(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.CampaignID);
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        }
    }
}
