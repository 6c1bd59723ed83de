/*
 * Runs the spectator's waiting lobby until the host starts a campaign. On Start with a live
 * connection it rebuilds the local player list as a single spectator entry, fills the GM and
 * channel panels from TNet channel data and wires the back and ready buttons; without a connection
 * it only offers a dialog that leads to DoDisconnect. The host then drives the lobby through
 * CampaignChosen, which reloads the campaign module and warns when its game set is missing, and
 * StartCampaign, which rebuilds the connected player list from a byte stream and launches the
 * spectator engine scene once the game set data has loaded. The static singleton and the static
 * GMModeActive flag are the state other code can reach.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_SpectatorLobby : BC_UGMLobbyNetworkReceiver
    {
        [SerializeField] private Button BackToMainMenuButton = null;
        [SerializeField] private TextMeshProUGUI GMName = null;
        [SerializeField] private TextMeshProUGUI GMCampaign = null;
        [SerializeField] internal Button IAmReadyButton = null;
        [SerializeField] internal TextMeshProUGUI GMModeText = null;
        [SerializeField] internal TextMeshProUGUI ChannelDetailsText = null;

        /// <summary>
        /// Set by the first lobby to wake; DoDisconnect clears it when leaving.
        /// </summary>
        public static CS_SpectatorLobby SpectatorLobbyInstance;
        /// <summary>
        /// Read by SetGMMode to show or hide GMModeText; ResetMySpectator puts it back to false.
        /// </summary>
        internal static bool GMModeActive = false;

        /// <summary>
        /// Keeps the first instance in the static field; any later instance destroys its own game
        /// object instead.
        /// </summary>
        private void Awake()
        {
            if (SpectatorLobbyInstance == null)
                SpectatorLobbyInstance = this;
            //If instance already exists and it's not this:
            else if (SpectatorLobbyInstance != this)
                //Then destroy this. Enforce the Singleton pattern, meaning there can only ever be one instance.
                Destroy(gameObject);
        }

        void Start()
        {
            // Only a connected client gets the lobby; the other branch fades the overlay out and
            // shows a dialog whose only button runs DoDisconnect.
            if (TNet.TNManager.isConnected)
            {
                // Set up the discord rich presence.
                CS_DiscordController.DiscordControllerInstance.UpdatePresence("Waiting for the GM", "Being a Spectator");

                // ResetMySpectator runs first because it sets GMModeActive to false, so SetGMMode
                // starts with the GM mode label hidden.
                ResetMySpectator();
                SetGMMode();

                // The third argument of GetChannelData is the text used when the channel holds no
                // value under that key.
                GMName.text = string.Format("<size=18><u>Your Games Master</u></size>\n{0}\n", TNet.TNManager.GetChannelData(CS_GlobalNetworking.GlobalNetworkingInstance.ChannelNumber, "GMName", "The Unknown GM"));
                // The channel number appears in the heading, followed by the channel's name and
                // description read from the same channel's data, each with its own fallback text.
                ChannelDetailsText.text = string.Format("<u>Channel Details</u><br><br><b><u><size=16>Channel {0} Name</size></u></b><br><color=yellow>{1}</color><br><br><b><u><size=16>Channel Description</size></u></b><br><color=yellow>{2}</color>",
                    CS_GlobalNetworking.GlobalNetworkingInstance.ChannelNumber, TNet.TNManager.GetChannelData(CS_GlobalNetworking.GlobalNetworkingInstance.ChannelNumber, "ChName", "No Channel Name"), TNet.TNManager.GetChannelData(CS_GlobalNetworking.GlobalNetworkingInstance.ChannelNumber, "ChDesc", "No Channel Description"));
                CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
                // Listeners are added here, once per lobby instance, after the panels are filled.
                BackToMainMenuButton.onClick.AddListener(() => { SelectBackToMainMenu(); });
                IAmReadyButton.onClick.AddListener(() => { MarkAsReadyToPlay(); });
                IAmReadyButton.gameObject.SetActive(true);
            }
            else
            {
                CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
                ModalPanelDetails Danger = new ModalPanelDetails("", "You have been disconnected.  Ask your GM for more information.");
                Danger.Button1Details = new EventButtonDetails("OK", () =>
                {
                    DoDisconnect();
                });
                CS_DialogModule.DialogController.AskQuestion(Danger);
            }
        }
        protected override void OnDisconnect()
        {
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__MainMenu");
        }

        /// <summary>
        /// Leaves MyPlayers holding exactly one entry: the list is created if null or emptied
        /// otherwise, the current character is cleared, and a spectator record carrying this
        /// client's TNet player ID and the broadcast and login names from settings is added.
        /// </summary>
        private void ResetMySpectator()
        {
            if (CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers == null)
                CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers = new List<CS_ConnectedPlayerData>();
            else
                CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Clear();
            CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter = null;

            CS_ConnectedPlayerData ConnectedSpectator = new CS_ConnectedPlayerData();
            // The enum value is stored as a byte on the player record.
            ConnectedSpectator.ClientType = (byte)CS_GlobalCollections.ENUM_ClientType.Spectator;
            ConnectedSpectator.NetworkID = TNet.TNManager.playerID;
            ConnectedSpectator.PlayerBroadcastName = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName;
            ConnectedSpectator.PlayerUser = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName;
            GMModeActive = false;
            CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Add(ConnectedSpectator);
        }
        private void Update()
        {
            // With the help screen closed Escape asks to leave the lobby; with it open Escape only
            // closes help, so one press never does both.
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                SelectBackToMainMenu();
            }
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
            }
        }

        /// <summary>
        /// The Disconnect button runs DoDisconnect; Cancel runs an empty action.
        /// </summary>
        public void SelectBackToMainMenu()
        {
            ModalPanelDetails Danger = new ModalPanelDetails("", "Closing the spectator lobby will disconnect you from the server.");
            Danger.Button1Details = new EventButtonDetails("Disconnect",
            () =>
            {
                DoDisconnect();
            });
            Danger.Button2Details = new EventButtonDetails("Cancel", () => { });
            CS_DialogModule.DialogController.AskQuestion(Danger);
        }

        /// <summary>
        /// Clears TNet player data when present and the local player list before disconnecting,
        /// then drops the singleton reference and fades into the main menu scene.
        /// </summary>
        private void DoDisconnect()
        {
            if (TNet.TNManager.playerData != null)
                TNet.TNManager.playerData.Clear();
            CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Clear();
            CS_GlobalNetworking.GlobalNetworkingInstance.DisconnectFromServer();
            SpectatorLobbyInstance = null;
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__MainMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
        }

        /// <summary>
        /// Each entry in MyPlayers, normally the single spectator from ResetMySpectator, is marked
        /// ready, stamped with the compatibility constant, serialized by GenerateData and sent to
        /// the host; the button is then hidden until CampaignChosen shows it again.
        /// </summary>
        private void MarkAsReadyToPlay()
        {
            foreach (CS_ConnectedPlayerData PlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                PlayerData.IsReady = true;
                PlayerData.RemoteGameCompatibilityVersion = CS_Globals.__REMOTE_GAME_COMPATIBILITY_VERSION__;
                byte[] PlayerDataBytes = PlayerData.GenerateData();
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendPlayerInfoToHost(PlayerDataBytes);
            }
            IAmReadyButton.gameObject.SetActive(false);
        }

        // Client Received From Host External

        /// <summary>
        /// Operations performed after the host UGM chooses a campaign.
        /// <br>Called via Receiver</br>
        /// </summary>
        /// <param name="_CampaignData">The selected campaign's data.</param>
        internal void CampaignChosen(byte[] _CampaignData)
        {
            CS_DebugModule.Debug("CAMPAIGN CHOSEN CALLED (SPECTATOR)");

            // Replaces the spectator entry with a fresh one, discarding any earlier ready state,
            // and shows the ready button so the spectator can confirm again for the new campaign.
            ResetMySpectator();
            IAmReadyButton.gameObject.SetActive(true);
            // GetData must run before CampaignName and GameSetID are read below, since both come
            // from the data just parsed.
            CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GetData(_CampaignData);
            GMCampaign.text = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.CampaignName;

            if (!CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetExists(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GameSetID))
            {
                // Game set not installed.
                CS_DialogModule.DialogController.DisplayInformationBox("Game Set Not Installed", "The GM's Game Set is not installed. Make sure to let your GM know to sync their Game Set.");
                // Appends a red warning under the campaign name; a later CampaignChosen rewrites
                // the text from scratch.
                GMCampaign.text += "<line-height=18><br><size=14><color=red>Game Set Not Installed - Sync with GM Required</color></size>";
                // Only the missing case is reported to the host here.
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendGameSetInstalled(false);
            }
        }

        /// <summary>
        /// The operations performed when a host UGM starts a campaign.
        /// <br>Called via Receiver</br>
        /// </summary>
        /// <param name="_PlayerListData">The updated connected player list information.</param>
        /// <param name="_CampaignData">The chosen campaign's data.</param>
        internal void StartCampaign(byte[] _PlayerListData, byte[] _CampaignData)
        {
            // Checks the GameSetID already held by the campaign module, parsed in CampaignChosen,
            // before this call's _CampaignData is read further down.
            if (!CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetExists(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GameSetID))
            {
                // Game set not installed.
                CS_DialogModule.DialogController.DisplayInformationBox("Game Set Not Installed", "The GM's Game Set is not installed. Make sure to let your GM know to sync their Game Set.");
            }
            else
            {
                CS_DebugModule.Debug("START CAMPAIGN CALLED (SPECTATOR)");

                // Stream layout: an Int32 player count, then for each player an Int32 length and
                // that many bytes for GetData. Example: two players of 40 and 52 bytes take 4 + (4
                // + 40) + (4 + 52) = 104 bytes.
                using (MemoryStream ms = new MemoryStream(_PlayerListData))
                using (var reader = new BinaryReader(ms))
                {
                    // The list is replaced rather than appended to.
                    if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                        CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Clear();

                    CS_ConnectedPlayerData NewConnectedPlayer;
                    int Count = reader.ReadInt32();
                    int NBytes = 0;
                    for (int I = 0; I < Count; I++)
                    {
                        NBytes = reader.ReadInt32();
                        NewConnectedPlayer = new CS_ConnectedPlayerData();
                        NewConnectedPlayer.GetData(reader.ReadBytes(NBytes));
                        if (NewConnectedPlayer != null)
                            CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Add(NewConnectedPlayer);
                    }
                    reader.Close();
                }
                CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GetData(_CampaignData);
                // Run as a coroutine so the game set load can finish before the scene changes.
                StartCoroutine(LaunchCampaign());
            }
        }

        private IEnumerator LaunchCampaign()
        {
            CS_DebugModule.Debug("LAUNCHING CAMPAIGN (SPECTATOR)");

            // The scene load waits until the returned game set load has completed.
            yield return CS_GlobalData.GlobalDataInstance.LoadGameSetData(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GameSetID);
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_SpectatorEngine", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
        }

        /// <summary>
        /// Called via host message whenever a player changes their gm mode status.
        /// </summary>
        public void SetGMMode()
        {
            // Shows or hides the GM mode label to match the static flag.
            GMModeText.gameObject.SetActive(GMModeActive);
        }
    }
}
