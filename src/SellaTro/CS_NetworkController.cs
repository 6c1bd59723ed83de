/*
 * Runs the network menu scene: it shuts down any prior connection and resets game state, then sets
 * the titles and which of the Join, Start and Go Alone buttons appear according to the current
 * game mode. Choosing to join opens a server panel that Update rebuilds every RefreshServerTime
 * seconds through GetServers, which lists LAN, WAN and remote entries. Picking an entry either
 * connects directly through ConnectToServer or, while JoiningRemote is set, opens the channel
 * popup in GetRemoteServerInfo, which leads on to SelectStartServer. The TNet callbacks then take
 * over: OnConnect settles the player's role and picks a channel, and OnJoinChannel publishes
 * channel data, remembers the channel and loads the lobby scene that fits the role and mode. The
 * static AutoShowJoinPanel flag outlives scene reloads, so RefreshServerList can reload this scene
 * and have Start reopen the panel.
 */
using System.Collections;
using System.IO;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using TNet;
using SellaTro.Cloud;

namespace SellaTro
{
    /// <summary>
    /// NetworkController (CS_NetworkController)
    /// 
    /// This is the main network controller for the SellaTro Program.
    /// </summary>
    public class CS_NetworkController : TNEventReceiver
    {
        #region DECLARES
        /************************************************************************************
        DECLARE LOCAL VARIABLES
        ************************************************************************************/
        [SerializeField] private Button BackToMainMenuButton = null;

        /// <summary>
        /// Both title texts are overwritten in Start by the branch that matches the current game
        /// mode.
        /// </summary>
        [SerializeField] private CS_TMPThemeable TitleText = null;
        [SerializeField] private CS_TMPThemeable SubTitleText = null;
        [Header("Network Connection")]

        [SerializeField] private Button JoinServerButton = null;
        /// <summary>
        /// Shown only when AllowedConnections and ConnectionMethod are both above zero, and only in
        /// the DeviceSync and GamesMaster branches; every other branch hides it.
        /// </summary>
        [SerializeField] private Button StartServerButton = null;
        /// <summary>
        /// Its click listener is attached in every mode. The button is only visible in the
        /// GamesMaster and Player branches.
        /// </summary>
        [SerializeField] private Button GoAloneButton = null;

        /// <summary>
        /// ConnectionLabel is rewritten by SetConnectionLabel after every connection, channel and
        /// player event handled below.
        /// </summary>
        [Header("Network Disconnection")]
        [SerializeField] private CS_TMPThemeable ConnectionLabel = null;

        /// <summary>
        /// The panel and button root hold the server list that GetServers rebuilds.
        /// ServerPointPrefab is the template for each entry button.
        /// </summary>
        [Header("Other Stuff")]
        [SerializeField] private GameObject ServerPointPrefab = null;
        [SerializeField] private RectTransform AvailableServersPanel = null;
        [SerializeField] private RectTransform AvailableServerButtonRoot = null;
        /// <summary>
        /// AvailableServerCancel, AvailableServerHelp, RefreshServersButton, ManualConnectButton
        /// and ChangeJoinPassPhraseButton get listeners only when SubMode is at least the player
        /// constant.
        /// </summary>
        [SerializeField] private Button AvailableServerCancel = null;
        [SerializeField] private Button AvailableServerHelp = null;
        [SerializeField] private Button RefreshServersButton = null;
        [SerializeField] private Button ManualConnectButton = null;
        /// <summary>
        /// Opens a text-input dialog that sets the global ChannelSecurity. That phrase is later
        /// passed to TNManager.JoinChannel whenever it is not empty.
        /// </summary>
        [SerializeField] private Button ChangeJoinPassPhraseButton = null;
        [SerializeField] private CS_TMPThemeable PassPhraseDisplay = null;
        /// <summary>
        /// Prefilled from the last saved address. ValidateManualServerInput also writes its cleaned
        /// result back into this field.
        /// </summary>
        [SerializeField] private TMP_InputField ManualConnectInput = null;
        /// <summary>
        /// Seconds between server list rebuilds while the join panel is open. GetServers copies
        /// this value into RefreshServerTimeLeft after each rebuild.
        /// </summary>
        private float RefreshServerTime = 2f;
        /// <summary>
        /// Countdown that Update lowers by the frame time while the panel is active. It starts at
        /// zero, so the first frame with the panel open rebuilds the list right away; setting it to
        /// zero forces a rebuild on the next frame.
        /// </summary>
        private float RefreshServerTimeLeft = 0f;
        /// <summary>
        /// Set true when the address came from the typed field, and false when it came from a list
        /// button. SelectStartServer and OnJoinChannel store the last successful address only while
        /// it is true.
        /// </summary>
        private bool SaveManualEntry = false;
        /// <summary>
        /// When true, choosing a server routes to GetRemoteServerInfo so this device hosts on that
        /// remote address, instead of joining it as a client. It is set only by the "Start Remote"
        /// choice and is cleared by Start and CancelJoinServer.
        /// </summary>
        private bool JoiningRemote = false;
        /// <summary>
        /// Static, so it keeps its value when this scene is reloaded. RefreshServerList sets it,
        /// and Start reads it to reopen the join panel on the new instance.
        /// </summary>
        private static bool AutoShowJoinPanel = false;
        /// <summary>
        /// Starts as an empty list and is replaced only when a remote list fetch succeeds with at
        /// least one server. Modes that never fetch, such as DeviceSync, therefore show only LAN
        /// and WAN entries.
        /// </summary>
        private System.Collections.Generic.List<CS_PlayFabModule.RemoteServerItem> AvailableRemoteServers = new System.Collections.Generic.List<CS_PlayFabModule.RemoteServerItem>();

        /// <summary>
        /// Instantiated by GetRemoteServerInfo for each channel name and details prompt, then
        /// destroyed when that prompt answers.
        /// </summary>
        [Header("Channel Popup")]
        [SerializeField] private GameObject ChannelPopupPrefab = null;


        #endregion

        #region START STATEMENT LOAD
        /************************************************************************************
        RUNS ON START : CALLS LOAD FUNCTION
        ************************************************************************************/
        /// <summary>
        /// Start
        /// </summary>
        /// <returns></returns>
        IEnumerator Start()
        {
            // The global timer is switched off while this menu is shown.
            CS_GlobalTimers.GlobalTimersInstance.SetGlobalTimerActive(false);

            // Cleared so an address typed on an earlier visit is not saved by mistake.
            SaveManualEntry = false;

            // Set before any connection attempt, so TNet reports the broadcast name as this
            // player's name from the first handshake on.
            TNManager.playerName = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName;

            // Polls once per frame until the global data finishes loading. The steps below read
            // game states and game set data from it.
            while (CS_GlobalData.GlobalDataInstance.DataIsLoading)
                yield return null;

            // Waits for every loaded bundle to unload before the game states are reset.
            yield return CS_GlobalBundles.GlobalBundlesInstance.UnloadAllLoadedBundles();

            // Resets every kind of game state, so nothing from a previous session reaches a new
            // game.
            CS_GlobalData.GlobalDataInstance.GameStatesData.ResetGameStates(CS_GlobalCollections.ENUM_ResetGameStateMode.All);

            // DeviceSync shows a syncing presence status; every other mode shows a party-building
            // status.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.DeviceSync)
                CS_DiscordController.DiscordControllerInstance.UpdatePresence("Doing some Sync'ing", "Syncing", "ugm", "The UGM", "ugm", "The UGM");
            else
                CS_DiscordController.DiscordControllerInstance.UpdatePresence("Putting a Party Together", "Networking", "ugm", "The UGM", "ugm", "The UGM");

            // Tears down any connection and local server, so the menu always starts disconnected.
            // This is also what lets SelectStartServer and SelectGoAlone pass their "not connected
            // and no server" check.
            if (CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer)
                CS_GlobalNetworking.GlobalNetworkingInstance.DisconnectFromServer();
            CS_GlobalNetworking.GlobalNetworkingInstance.DeactivateTheServer();

            // Resetting NetworkConnection to None matters: OnConnect turns None into Player. Host
            // and GoAlone are set before connecting by SelectStartServer and SelectGoAlone.
            CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Clear();
            CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection = CS_GlobalCollections.ENUM_NetworkType.None;

            // Hidden at first. Update only counts down and rebuilds the list while this panel is
            // active.
            AvailableServersPanel.gameObject.SetActive(false);

            BackToMainMenuButton.onClick.AddListener(() => SelectBackToMainMenu());

            // Only the on-screen text is cleared here. The global ChannelSecurity value is not
            // touched.
            PassPhraseDisplay.ClearText();

            JoiningRemote = false;

            // Runs after the teardown above, so the label normally reads "Not Connected".
            SetConnectionLabel();

            #region DEVICE SYNC CASE
            /************************************************************************************
            SET DEVICESYNC CASE STATEMENT
            ************************************************************************************/
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.DeviceSync)
            {
                // DeviceSync mode: Start becomes the sending master and Join the receiving slave.
                // There is no Go Alone option, and no remote list is fetched.
                TitleText.SetText("CHOOSE THE SYNC MASTER AND SLAVES");
                SubTitleText.SetText("Do you want to be the MASTER (controller) or the SLAVE?");

                StartServerButton.GetComponentInChildren<CS_TMPThemeable>().SetText("MASTER DEVICE<br>(Sending Data)");
                JoinServerButton.GetComponentInChildren<CS_TMPThemeable>().SetText("SLAVE DEVICE<br>(Receiving Data)");

                // The master button needs both settings above zero, while the slave button needs
                // only ConnectionMethod above zero. For example, AllowedConnections 0 with
                // ConnectionMethod 1 shows only the slave button.
                StartServerButton.gameObject.SetActive(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.AllowedConnections > 0 && CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ConnectionMethod > 0);
                JoinServerButton.gameObject.SetActive(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ConnectionMethod > 0);
                GoAloneButton.gameObject.SetActive(false);

                // Confirmation before hosting. "Continue" starts a local server through
                // SelectStartServer(true, null), and "Cancel" leaves the menu entirely rather than
                // just closing the dialog.
                StartServerButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails _AskQuestionDialog = new ModalPanelDetails("MASTER DEVICE (Sending Data)", "The <color=green>MASTER DEVICE</color> is the one that you are <color=green><b>sending information from</b></color>.<br><br>Anything you choose to send from the MASTER will copy to the SLAVE and if the SLAVE has matching data it will be <color=green>overwritten by the MASTER DATA</color>.<br><br>Are you sure you want to continue?");

                    _AskQuestionDialog.Button1Details = new EventButtonDetails("Continue As MASTER", delegate { SelectStartServer(true, null); });
                    _AskQuestionDialog.Button2Details = new EventButtonDetails("Cancel", () => SelectBackToMainMenu());

                    CS_DialogModule.DialogController.AskQuestionScroller(_AskQuestionDialog);
                });

            }
            #endregion
            #region GAMESMASTER CASE
            /************************************************************************************
            SET GAMESMASTER CASE STATEMENT
            ************************************************************************************/
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster && CS_Globals.SubMode >= CS_GlobalConst.___SUBMODE_GM__)
            {
                // GamesMaster branch, used only when SubMode is at least the GM constant. A
                // GamesMaster with a lower SubMode matches no later branch and lands in the final
                // branch, where all three buttons are hidden.
                TitleText.SetText("CREATE A NETWORK GAME OR GO ALONE");
                SubTitleText.SetText("Do you want to create a network game that your friends can join or just go alone?");

                // Fetches the list with _PlayerServers false along with the GM details. Button
                // setup waits until both finish.
                yield return GetRemoteServerListAndGMDetails(false);

                JoinServerButton.GetComponentInChildren<CS_TMPThemeable>().SetText("GM CONTROLLER");
                StartServerButton.GetComponentInChildren<CS_TMPThemeable>().SetText("START GAME");
                GoAloneButton.GetComponentInChildren<CS_TMPThemeable>().SetText("DESIGNER MODE");

                // In this mode Join acts as the GM controller and Go Alone as designer mode; the
                // click handlers are the same shared ones attached further down.
                JoinServerButton.gameObject.SetActive(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ConnectionMethod > 0);
                StartServerButton.gameObject.SetActive(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.AllowedConnections > 0 && CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ConnectionMethod > 0);
                GoAloneButton.gameObject.SetActive(true);

                // A GMChannel equal to MinusOne means no channel is assigned, so only an
                // information box appears. Otherwise the user chooses between hosting locally and
                // hosting on a remote server.
                StartServerButton.onClick.AddListener(() =>
                {
                    if (CS_Globals.GMChannel == CS_Globals.MinusOne)
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("Invalid Channel Assigned", "Please contact <style=GMBold>SellaTro</style> to assign you a GM Channel.", 0.0f);
                    }
                    else
                    {
                        ModalPanelDetails _AskQuestionDialog = new ModalPanelDetails("", "Do you want to create a local server on this device or join a remote hosting server?");
                        _AskQuestionDialog.Button1Details = new EventButtonDetails("Cancel", delegate { });
                        // Passes a null address with _CreateLocalServer true. GetRemoteServerInfo
                        // then asks only for channel details and starts a local server, without
                        // ever validating the address.
                        _AskQuestionDialog.Button2Details = new EventButtonDetails("Start Local", delegate { GetRemoteServerInfo(null, true); });
                        if (CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated)
                        {
                            // Offered only to cloud-authenticated users. It sets JoiningRemote
                            // before opening the join panel, so the server picked next becomes the
                            // remote host address rather than a server to join as a client.
                            _AskQuestionDialog.Button3Details = new EventButtonDetails("Start Remote", delegate { JoiningRemote = true; SelectJoinServer(); });
                        }

                        CS_DialogModule.DialogController.AskQuestion(_AskQuestionDialog);
                    }
                });
            }
            #endregion
            #region SPECTATOR CASE
            /************************************************************************************
            SET SPECTATOR CASE STATEMENT
            ************************************************************************************/
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Spectator)
            {
                // Spectator, LivingTable and Streaming branches follow the same pattern: fetch the
                // player server list, relabel Join, and hide Start and Go Alone.
                TitleText.SetText("SPECTATE AND ENJOY A NETWORK GAME");
                SubTitleText.SetText("This is where you can be a part of the excitement and watch a games master controlled game");

                // Passes true for _PlayerServers. Button setup waits until both the remote list
                // and the GM details have returned.
                yield return GetRemoteServerListAndGMDetails(true);

                JoinServerButton.GetComponentInChildren<CS_TMPThemeable>().SetText("JOIN SPECTATOR");

                JoinServerButton.gameObject.SetActive(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ConnectionMethod > 0);
                StartServerButton.gameObject.SetActive(false);
                GoAloneButton.gameObject.SetActive(false);
            }
            #endregion

            #region LIVE TABLE CASE
            /************************************************************************************
            SET LIVE TABLE CASE STATEMENT
            ************************************************************************************/
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.LivingTable)
            {
                TitleText.SetText("CONNECT A LIVING TABLE");
                SubTitleText.SetText("This is where you can be a part of the excitement and load up a living table for the game");

                yield return GetRemoteServerListAndGMDetails(true);

                JoinServerButton.GetComponentInChildren<CS_TMPThemeable>().SetText("JOIN LIVING TABLE");

                JoinServerButton.gameObject.SetActive(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ConnectionMethod > 0);
                StartServerButton.gameObject.SetActive(false);
                GoAloneButton.gameObject.SetActive(false);
            }
            #endregion

            #region STREAMING CASE
            /************************************************************************************
            SET STREAMING CASE STATEMENT
            ************************************************************************************/
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Streaming)
            {
                TitleText.SetText("ADD REALTIME STREAMING");
                SubTitleText.SetText("This is where you can be a part of the excitement and watch a games master controlled game complete with custom overlays");

                yield return GetRemoteServerListAndGMDetails(true);

                JoinServerButton.GetComponentInChildren<CS_TMPThemeable>().SetText("JOIN STREAMER");

                JoinServerButton.gameObject.SetActive(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ConnectionMethod > 0);
                StartServerButton.gameObject.SetActive(false);
                GoAloneButton.gameObject.SetActive(false);
            }
            #endregion
            #region GENERAL PLAYER CASE
            /************************************************************************************
            SET GENERAL PLAYER CASE STATEMENT
            ************************************************************************************/
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player)
            {
                TitleText.SetText("JOIN OTHERS OR GO ALONE");
                SubTitleText.SetText("Do you want to join a games master controlled game or just go alone?");

                yield return GetRemoteServerListAndGMDetails(true);

                // Join needs ConnectionMethod above zero and a SubMode of at least the player
                // constant. Go Alone is always offered here.
                JoinServerButton.gameObject.SetActive(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ConnectionMethod > 0 && !(CS_Globals.SubMode < CS_GlobalConst.___SUBMODE_PLAYER__));
                StartServerButton.gameObject.SetActive(false);
                GoAloneButton.gameObject.SetActive(true);
            }
            #endregion
            #region NO CASE FOUND
            /************************************************************************************
            SET NO CASE FOUND STATEMENT
            ************************************************************************************/
            else
            {
                // Fallback for unmatched modes. All three buttons are hidden, though Go Alone
                // still gets its listener below.
                TitleText.SetText("JOIN OTHERS OR GO ALONE");
                SubTitleText.ClearText();

                JoinServerButton.gameObject.SetActive(false);
                StartServerButton.gameObject.SetActive(false);
                GoAloneButton.gameObject.SetActive(false);
            }


            // Runs once the branch has finished any remote fetch and set up its buttons.
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            #endregion

            ManualConnectInput.gameObject.SetActive(true);

            // The join-related listeners, the saved address prefill and the auto-reopen all depend
            // on SubMode being at least the player constant. Below that, those buttons have no
            // handlers.
            if (!(CS_Globals.SubMode < CS_GlobalConst.___SUBMODE_PLAYER__))
            {
                // Prefills the address from the last successful manual join, or empty if none was
                // saved.
                ManualConnectInput.text = ObscuredPrefs.GetString(CS_GlobalConst.__LASTSUCCESSFULLIP__, "");

                // Without internet a warning is shown, but the join panel still opens, so LAN
                // servers stay reachable.
                JoinServerButton.onClick.AddListener(() =>
                {
                    if (!CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet)
                        CS_DialogModule.DialogController.DisplayInformationBox("You have no internet so only local network games are possible.", 0.0f);
                    SelectJoinServer();
                });
                // Cancelling hides the panel, which also stops the refresh countdown, and drops
                // any pending remote-host choice.
                AvailableServerCancel.onClick.AddListener(() =>
                {
                    CancelJoinServer();
                });
                // Help text only; it does not change any state.
                AvailableServerHelp.onClick.AddListener(() =>
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("<b><u>Local LAN Servers</u></b> should appear here if your router allows it.<br>If not just type the address into the Manual Search bar to connect.", 0.0f);
                });
                // Submitting typed text marks it as a manual entry so it can be saved once it
                // succeeds. The text is cleaned by ValidateManualServerInput, then either hosted
                // remotely or joined directly on the configured TCP port.
                ManualConnectInput.onSubmit.AddListener((_Value) =>
                 {
                     SaveManualEntry = true;
                     if (JoiningRemote)
                         GetRemoteServerInfo(ValidateManualServerInput(_Value), false);
                     else
                         ConnectToServer(ValidateManualServerInput(_Value), CS_GlobalNetworking.GlobalNetworkingInstance.ServerTCPPort);
                 });
                // Same routing as submitting the field, but it reads the current field text.
                ManualConnectButton.onClick.AddListener(() =>
                {
                    SaveManualEntry = true;
                    if (JoiningRemote)
                        GetRemoteServerInfo(ValidateManualServerInput(ManualConnectInput.text), false);
                    else
                        ConnectToServer(ValidateManualServerInput(ManualConnectInput.text), CS_GlobalNetworking.GlobalNetworkingInstance.ServerTCPPort);
                });

                // An empty phrase clears the display, and later channel joins are made without a
                // phrase. Zeroing RefreshServerTimeLeft makes Update rebuild the server list on
                // the next frame while the panel is open.
                ChangeJoinPassPhraseButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails _AskQuestionDialog = new ModalPanelDetails("Enter Game Pass Phrase (Empty for none):", "");

                    _AskQuestionDialog.Button1Details = new EventButtonDetails("Cancel", delegate { });

                    _AskQuestionDialog.Button2Details = new EventButtonDetails("Accept Pass Phrase", delegate { }, (_PassPhrase) =>
                    {
                        CS_GlobalNetworking.GlobalNetworkingInstance.ChannelSecurity = _PassPhrase;

                        if (string.IsNullOrEmpty(_PassPhrase))
                            PassPhraseDisplay.ClearText();
                        else
                            PassPhraseDisplay.SetText(string.Format("Pass Phrase = \"{0}\"", CS_GlobalNetworking.GlobalNetworkingInstance.ChannelSecurity));

                        RefreshServerTimeLeft = 0;
                    });

                    CS_DialogModule.DialogController.GetInput(_AskQuestionDialog);
                });

                AvailableServerCancel.onClick.AddListener(() =>
                {
                    CancelJoinServer();
                });

                // Refreshing reloads this whole scene with AutoShowJoinPanel set, rather than
                // rebuilding the list in place, so all of Start runs again, including the remote
                // list fetch.
                RefreshServersButton.onClick.AddListener(() =>
                {
                    RefreshServerList();
                });

                // Reopens the join panel after a refresh reload. The flag is cleared again when
                // the user leaves, joins a channel, or enters SelectJoinServer while already
                // connected.
                if (AutoShowJoinPanel)
                    SelectJoinServer();
            }

            // Attached in every mode, including ones where the button is hidden.
            GoAloneButton.onClick.AddListener(() =>
            {
                SelectGoAlone();
            });

            // Outside DeviceSync, an empty game set list blocks play, so the user is sent to the
            // bundle manager scene. This dialog offers no other button.
            if (!(CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.DeviceSync) && CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData.Count == 0)
            {
                ModalPanelDetails _AskQuestionDialog = new ModalPanelDetails("", "You have no gameset bundle installed?  You need to install a gameset bundle first.");
                _AskQuestionDialog.Button1Details = new EventButtonDetails("Open Bundle Manager", () => CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__BundleManager"));

                CS_DialogModule.DialogController.AskQuestion(_AskQuestionDialog);
            }
        }
        #endregion

        #region UPDATE AND MESSAGE FUNCTIONS
        /************************************************************************************
        UPDATE : STANDARD UPDATE
        ************************************************************************************/
        void Update()
        {
            // Escape closes the help screen when it is open, and otherwise leaves the menu.
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                SelectBackToMainMenu();
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();

            // While the panel is open the countdown drops by each frame's time. Once it passes
            // below zero, GetServers runs and resets it to RefreshServerTime before its first
            // yield, within the same frame, so only one rebuild starts per interval. With the
            // default of 2 seconds and about 60 frames per second, that is one rebuild roughly
            // every 120 frames.
            if (AvailableServersPanel.gameObject.activeSelf)
            {
                RefreshServerTimeLeft -= Time.deltaTime;

                if (RefreshServerTimeLeft < 0)
                    StartCoroutine(GetServers());
            }
        }

        /************************************************************************************
        ONERROR : ON ERROR
        ************************************************************************************/
        protected override void OnError(string msg)
        {
            // TNet errors are only logged; no state changes and no scene change follow.
            CS_DebugModule.Error("There was a Network Error: " + msg);
        }

        /************************************************************************************
        BACK TO MAIN MENU : SELECTS GOING BACK TO THE MAIN MENU
        ************************************************************************************/
        public void SelectBackToMainMenu()
        {
            // Cleared so the next visit to this menu does not reopen the join panel on its own.
            AutoShowJoinPanel = false;

            // DeviceSync came from the system options, so it returns there; every other mode
            // returns to the main menu.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.DeviceSync)
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__SystemOptions");
            else
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__MainMenu");
        }
        #endregion

        #region GET SERVERS
        /************************************************************************************
        GET REMOTE SERVER LIST : GETS THE SERVERS AVAIALBLE TO CONNECT TO
        ************************************************************************************/
        IEnumerator GetRemoteServerListAndGMDetails(bool _PlayerServers)
        {
            // The callback logs each server and replaces AvailableRemoteServers only when the call
            // succeeds with at least one server. A failed or empty result leaves the current list
            // unchanged.
            CustomYieldInstruction _GetRemoteServers = new CS_PlayFabModule.WaitForGetRemoteServers(_PlayerServers, (_Success, ReturnMessage, _Servers) =>
            {
                if (_Success && _Servers.Count > 0)
                {
                    CS_DebugModule.Info("GETTING REMOTE SERVERS : SERVERS ONLINE", false);

                    foreach (CS_PlayFabModule.RemoteServerItem item in _Servers)
                    {
                        CS_DebugModule.NetworkInfo(string.Format("REMOTE SERVER FOUND : <color=green>{0} ({1}) : IP Address = {2}</color>", item.Desc, item.Name, item.IP));
                    }

                    AvailableRemoteServers = _Servers;
                }
                else
                    CS_DebugModule.NetworkInfo("GETTING REMOTE SERVERS : NO SERVERS ONLINE", false);
            });
            // Fetches GM details; its result is not read in this class.
            CustomYieldInstruction _GetGMDetails = new CS_PlayFabModule.WaitForGetGMDetails();

            // Both requests are started before either is awaited, so they run at the same time.
            // The two yields then wait until each reports it is done, so the total wait is about
            // that of the slower request.
            StartCoroutine(_GetRemoteServers);
            StartCoroutine(_GetGMDetails);

            yield return _GetRemoteServers;
            yield return _GetGMDetails;
        }

        /************************************************************************************
        CS_NetworkController : REFRESH SERVER LIST
        ************************************************************************************/
        public void RefreshServerList()
        {
            // Set before the reload; Start on the new scene instance reads it to call
            // SelectJoinServer.
            AutoShowJoinPanel = true;
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__NetworkMenu");
        }

        /************************************************************************************
        CS_NetworkController : GET CHANNEL NAME AND DETAILS
        ************************************************************************************/
        void GetRemoteServerInfo(string _RemoteIPAddress, bool _CreateLocalServer)
        {
            // The manual field is hidden while the channel popup is open. Nothing in this method
            // shows it again.
            ManualConnectInput.gameObject.SetActive(false);

            // The popup is parented to the dialog controller's object, so it appears in the dialog
            // layer.
            CS_NewGameDialog _NewGameDialog = Instantiate(ChannelPopupPrefab, CS_DialogModule.DialogController.gameObject.transform).GetComponent<CS_NewGameDialog>();

            // Continuing stores the channel name, description and security globally for
            // OnJoinChannel and LetsJoinTheGame to use. It then starts a local server, or connects
            // as host to the remote address after cleaning it. The popup is destroyed whether the
            // user continues or cancels. The last argument is true only on the remote path.
            _NewGameDialog.OpenStartNewGameDialog(new UnityEngine.Events.UnityAction<bool, string, string, string>(((bool _Continue, string _ChName, string ChDesc, string _ChSecurity) =>
            {
                if (_Continue)
                {
                    CS_GlobalNetworking.GlobalNetworkingInstance.ChannelName = _ChName;
                    CS_GlobalNetworking.GlobalNetworkingInstance.ChannelDescription = ChDesc;
                    CS_GlobalNetworking.GlobalNetworkingInstance.ChannelSecurity = _ChSecurity;

                    if (_CreateLocalServer)
                        SelectStartServer(true, null);
                    else
                        SelectStartServer(false, ValidateManualServerInput(_RemoteIPAddress));
                }

                Destroy(_NewGameDialog.gameObject);
            })), !_CreateLocalServer);
        }

        /************************************************************************************
        CS_NetworkController : VALIDATE MANUAL INPUT
        ************************************************************************************/
        string ValidateManualServerInput(string _Value)
        {
            string _FinalIP = "";
            int tmpInt;

            int pos = _Value.IndexOf(":");
            if (pos > 0)
                _Value = _Value.Substring(0, pos);

            // Each character is tested alone, so int.TryParse accepts only a single digit here;
            // letters, spaces and other symbols are dropped.
            foreach (char chr in _Value)
            {
                if (chr == '.')
                    _FinalIP += chr.ToString();
                else if (int.TryParse(chr.ToString(), out tmpInt))
                    _FinalIP += chr.ToString();
            }

            ManualConnectInput.text = _FinalIP;

            return _FinalIP;
        }
        #endregion

        #region SERVER CONNECTION
        /************************************************************************************
        CANCEL JOIN SERVER : CS_NETWORKCONTROLLER - CANCEL JOINING A SERVER
        ************************************************************************************/
        void CancelJoinServer()
        {
            // Hiding the panel stops Update's refresh countdown. Clearing JoiningRemote means
            // later server picks connect as a plain client again.
            AvailableServersPanel.gameObject.SetActive(false);
            JoiningRemote = false;
        }

        /************************************************************************************
        JOIN SERVER : CS_NETWORKCONTROLLER - JOIN THE FOUND GAME SERVERS BUTTON
        ************************************************************************************/
        public void SelectJoinServer()
        {
            // When already connected, no panel is needed: DeviceSync goes to sync, a Host to the
            // GM lobby and GoAlone to game set selection. Any other role is asked for a channel
            // number.
            if (CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer)
            {
                AutoShowJoinPanel = false;

                if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.DeviceSync)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__SyncDevices");
                else if (CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection == CS_GlobalCollections.ENUM_NetworkType.Host)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_GamesMasterLobby");
                else if (CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection == CS_GlobalCollections.ENUM_NetworkType.GoAlone)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_GameSetSelection");
                else
                {
                    // The channel prompt defaults to the last channel saved by OnJoinChannel, or 1
                    // if none was saved. Cancelling disconnects with a message. Joining passes the
                    // pass phrase only when one is set.
                    ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _NetworkChannelDialog = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("What Game Channel?", "What game channel do you want to join?<br>(Note: This must match the rest of your players)<br><color=yellow>{0}</color>?");

                    _NetworkChannelDialog.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", (x) =>
                    {
                        CS_GlobalNetworking.YouHaveBeenDisconnected(null, "DISCONNECTED:  You cancelled joining a game channel.");
                    });

                    _NetworkChannelDialog.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Join Channel", (x) =>
                    {
                        if (string.IsNullOrEmpty(CS_GlobalNetworking.GlobalNetworkingInstance.ChannelSecurity))
                            TNManager.JoinChannel(x);
                        else
                            TNManager.JoinChannel(x, null, false, 0xFFFF, CS_GlobalNetworking.GlobalNetworkingInstance.ChannelSecurity);
                    });

                    CS_DialogModule.DialogController.GetQuickIntAdv(_NetworkChannelDialog, ObscuredPrefs.GetInt(CS_GlobalConst.__LASTCHANNEL__, 1));
                }
            }
            else
            {
                // Not connected: DeviceSync asks for confirmation as the receiving slave before
                // opening the server panel, while other modes open it at once.
                if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.DeviceSync)
                {
                    ModalPanelDetails _AskQuestionDialog = new ModalPanelDetails("SLAVE DEVICE (Receiving Data)", "The <color=yellow>SLAVE DEVICE</color> is the one that you are <color=yellow><b>receiving information to</b></color>.<br><br>Anything that is sent from the MASTER to this device <color=yellow>will overwrite any matching data.</color><br><br>Are you sure you want to continue?");

                    _AskQuestionDialog.Button1Details = new EventButtonDetails("Continue As SLAVE", delegate { AvailableServersPanel.gameObject.SetActive(true); });
                    _AskQuestionDialog.Button2Details = new EventButtonDetails("Cancel", () => SelectBackToMainMenu());

                    CS_DialogModule.DialogController.AskQuestionScroller(_AskQuestionDialog);
                }
                else
                {
                    AvailableServersPanel.gameObject.SetActive(true);
                }
            }
        }

        /************************************************************************************
        GET SERVERS : CS_NETWORKCONTROLLER - GETS A LIST OF THE AVAIALBE SERVERS
        ************************************************************************************/
        IEnumerator GetServers()
        {
            // The old entries are collected before any new ones are created, so only the previous
            // buttons are destroyed, even though Destroy takes effect at the end of the frame.
            foreach (CS_ServerPoint _Child in AvailableServerButtonRoot.GetComponentsInChildren<CS_ServerPoint>())
                Destroy(_Child.gameObject);

            // Each TNet LAN server entry yields two buttons, one for its internal address and one
            // for its external address.
            foreach (TNet.ServerList.Entry _Server in CS_GlobalNetworking.GlobalNetworkingInstance.GetServerList())
            {
                GameObject _ServerPointGO = Instantiate(ServerPointPrefab, AvailableServerButtonRoot.transform);
                CS_ServerPoint _ServerPointLAN = _ServerPointGO.GetComponent<CS_ServerPoint>();

                // The address string may carry a port. ValidateManualServerInput removes it before
                // the address is connected to.
                _ServerPointLAN.IPAddress = _Server.internalAddress.ToString();
                _ServerPointLAN.IPButtonLabel.text = _ServerPointLAN.IPAddress + "<br><b>(lan)</b>";

                // A list pick is not a manual entry, so SaveManualEntry is cleared and the address
                // is not stored as the last manual one. ServerName is blanked because LAN servers
                // have no name.
                _ServerPointLAN.IPButton.onClick.AddListener(() => {

                    SaveManualEntry = false;

                    CS_GlobalNetworking.GlobalNetworkingInstance.ServerDetails.ServerName = "";

                    if (JoiningRemote)
                        GetRemoteServerInfo(_ServerPointLAN.IPAddress, false);
                    else
                        ConnectToServer(ValidateManualServerInput(_ServerPointLAN.IPAddress), CS_GlobalNetworking.GlobalNetworkingInstance.ServerTCPPort);
                });

                GameObject _ServerPointGE = Instantiate(ServerPointPrefab, AvailableServerButtonRoot.transform);
                CS_ServerPoint _ServerPointWAN = _ServerPointGE.GetComponent<CS_ServerPoint>();

                _ServerPointWAN.IPAddress = _Server.externalAddress.ToString();
                _ServerPointWAN.IPButtonLabel.text = _ServerPointWAN.IPAddress + "<br><b>(wan)</b>";

                // Same handling as the LAN button, but using the external address.
                _ServerPointWAN.IPButton.onClick.AddListener(() => {

                    SaveManualEntry = false;

                    CS_GlobalNetworking.GlobalNetworkingInstance.ServerDetails.ServerName = "";

                    if (JoiningRemote)
                        GetRemoteServerInfo(_ServerPointWAN.IPAddress, false);
                    else
                        ConnectToServer(ValidateManualServerInput(_ServerPointWAN.IPAddress), CS_GlobalNetworking.GlobalNetworkingInstance.ServerTCPPort);
                });
            }

            // Remote entries show the server name. The click handler stores that name as
            // ServerName and uses the item's IP. On the direct path that IP is not passed through
            // ValidateManualServerInput; on the remote-host path GetRemoteServerInfo cleans it.
            foreach (CS_PlayFabModule.RemoteServerItem _Server in AvailableRemoteServers)
            {
                GameObject _ServerPointGO = Instantiate(ServerPointPrefab, AvailableServerButtonRoot.transform);
                CS_ServerPoint _ServerPointLAN = _ServerPointGO.GetComponent<CS_ServerPoint>();

                _ServerPointLAN.IPAddress = _Server.Name;
                _ServerPointLAN.IPButtonLabel.text = _ServerPointLAN.IPAddress + "<br><b>(ugm remote)</b>";

                _ServerPointLAN.IPButton.onClick.AddListener(() => {

                    SaveManualEntry = false;

                    CS_GlobalNetworking.GlobalNetworkingInstance.ServerDetails.ServerName = _ServerPointLAN.IPAddress;

                    if (JoiningRemote)
                        GetRemoteServerInfo(_Server.IP, false);
                    else
                        ConnectToServer(_Server.IP, CS_GlobalNetworking.GlobalNetworkingInstance.ServerTCPPort);
                });
            }

            // Restarts the countdown so the next rebuild happens RefreshServerTime seconds from
            // now.
            RefreshServerTimeLeft = RefreshServerTime;

            // All the work above runs synchronously on the first step of the coroutine; the single
            // yield just ends it one frame later.
            yield return null;
        }

        /************************************************************************************
        CONNECT TO SERVER : CS_NETWORKCONTROLLER - FROM LIST CONNECT TO A SERVER
        ************************************************************************************/
        void ConnectToServer(string _ServerIP, int _Port)
        {
            // Logs the target before checking it, so ignored empty addresses also show in the log.
            CS_DebugModule.Info("<color=green>CONNECTING TO SERVER IP: </color>" + _ServerIP, false);

            // An empty address or a zero port does nothing, silently. This is what happens when
            // the typed text had no digits.
            if (string.IsNullOrEmpty(_ServerIP) || _Port == 0)
                return;

            // The connection uses ServerTCPPort; every caller here passes that same value as
            // _Port, which is otherwise only checked for zero. NetworkConnection stays None, so
            // OnConnect marks this device as a Player when the connect succeeds.
            if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer)
            {
                CS_GlobalNetworking.GlobalNetworkingInstance.ConnectToSever(_ServerIP, CS_GlobalNetworking.GlobalNetworkingInstance.ServerTCPPort);
            }
            else
            {
                // Already connected: only the label is refreshed.
                SetConnectionLabel();
            }
        }

        /************************************************************************************
        CONNECT TO SERVER : CS_NETWORKCONTROLLER - START/CONNECT TO SERVER
        ************************************************************************************/
        public void SelectStartServer(bool _CreateLocalServer, string _ServerIP)
        {
            // Only proceeds when there is neither a connection nor an active server; otherwise it
            // just refreshes the label.
            if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer && !CS_GlobalNetworking.GlobalNetworkingInstance.IsServerActive)
            {
                // Set before connecting, so OnConnect keeps the Host role and LetsJoinTheGame
                // sends a GamesMaster host straight to its GM channel.
                CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection = CS_GlobalCollections.ENUM_NetworkType.Host;

                // A local server clears all remote details. A remote host records the address and
                // the IsUsingRemoteServer flag, which OnConnect reads.
                if (_CreateLocalServer)
                {
                    CS_GlobalNetworking.GlobalNetworkingInstance.ServerDetails.RemoteServerAddress = "";
                    CS_GlobalNetworking.GlobalNetworkingInstance.ServerDetails.IsUsingRemoteServer = false;
                    CS_GlobalNetworking.GlobalNetworkingInstance.ServerDetails.ServerName = "";
                }
                else
                {
                    CS_GlobalNetworking.GlobalNetworkingInstance.ServerDetails.RemoteServerAddress = _ServerIP;
                    CS_GlobalNetworking.GlobalNetworkingInstance.ServerDetails.IsUsingRemoteServer = true;
                }

                // Outside DeviceSync, the channel name and description are saved for next time.
                // The address is saved only when it came from the typed field.
                if (!(CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.DeviceSync))
                {
                    ObscuredPrefs.SetString(CS_GlobalConst.__LASTCHANNELNAME__, CS_GlobalNetworking.GlobalNetworkingInstance.ChannelName);
                    ObscuredPrefs.SetString(CS_GlobalConst.__LASTCHANNELDESC__, CS_GlobalNetworking.GlobalNetworkingInstance.ChannelDescription);

                    if (SaveManualEntry)
                        ObscuredPrefs.SetString(CS_GlobalConst.__LASTSUCCESSFULLIP__, _ServerIP);
                }

                // A local host starts its own server. A remote host connects to the given address
                // as a client that takes the Host role.
                if (_CreateLocalServer)
                    CS_GlobalNetworking.GlobalNetworkingInstance.StartTheServer();
                else
                    CS_GlobalNetworking.GlobalNetworkingInstance.ConnectToSever(_ServerIP, CS_GlobalNetworking.GlobalNetworkingInstance.ServerTCPPort);
            }
            else
            {
                SetConnectionLabel();
            }
        }

        /************************************************************************************
        GO ALONE : CS_NETWORKCONTROLLER - JOIN THE VIRTUAL SERVER
        ************************************************************************************/
        public void SelectGoAlone()
        {
            // The same guard as SelectStartServer. GoAlone is set first, so OnConnect keeps it,
            // and OnJoinChannel later loads game set selection.
            if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer && !CS_GlobalNetworking.GlobalNetworkingInstance.IsServerActive)
            {
                CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection = CS_GlobalCollections.ENUM_NetworkType.GoAlone;
                CS_GlobalNetworking.GlobalNetworkingInstance.StartTheVirtualServerAndConnect();
            }
            else
            {
                SetConnectionLabel();
            }
        }

        /************************************************************************************
        CONNECTED TO SERVER : CS_NETWORKCONTROLLER - ON CONNECTED TO SERVER
        ************************************************************************************/
        protected override void OnConnect(bool success, string message)
        {
            if (success)
            {
                // Only plain joins reach here with None. Host and GoAlone were set before their
                // connections began.
                if (CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection == CS_GlobalCollections.ENUM_NetworkType.None)
                    CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection = CS_GlobalCollections.ENUM_NetworkType.Player;

                CS_DebugModule.NetworkInfo(string.Format("Player ID #{0} ({1}) is {2} with message: {3}", TNManager.playerID, TNManager.playerName, success ? "Connected" : "Not Connected", string.IsNullOrEmpty(message) ? "No Message" : message), false);

                // A remote-hosted session is checked first. A go-alone virtual server then joins
                // channel 3 without asking. Any other session chooses its channel in
                // LetsJoinTheGame.
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ServerDetails.IsUsingRemoteServer)
                    LetsJoinTheGame();
                else if (CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone)
                    TNManager.JoinChannel(3);
                else
                    LetsJoinTheGame();
            }
            else
            {
                // On failure a warning is shown, and after a 2 second delay the menu returns to
                // the previous scene.
                CS_DebugModule.Warning(string.Format("<size=16>There was a problem connecting to the server.</size><br><color=#FFA3A3>{0}</color>", message));
                LeanTween.delayedCall(2.0f, () => SelectBackToMainMenu());
            }
        }

        /************************************************************************************
        LETS JOIN THE GAME : CS_NETWORKCONTROLLER - JOIN QUESTIONS AND PROCEDURES
        ************************************************************************************/
        void LetsJoinTheGame()
        {
            // DeviceSync always uses the special sync channel, with no prompt.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.DeviceSync)
            {
                TNManager.JoinChannel(CS_GlobalConst.__SPECIALSYNCCHANNEL__);
            }
            else
            {
                // A GamesMaster host joins its assigned GM channel directly, passing the pass
                // phrase only when one is set. An unassigned channel (MinusOne) disconnects with
                // an explanation.
                if (CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection == CS_GlobalCollections.ENUM_NetworkType.Host && CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
                {
                    if (CS_Globals.GMChannel == CS_Globals.MinusOne)
                        CS_GlobalNetworking.YouHaveBeenDisconnected(null, "Invalid Channel Assigned:  Please contact <style=GMBold>SellaTro</style> to assign you a GM Channel.");
                    else if (string.IsNullOrEmpty(CS_GlobalNetworking.GlobalNetworkingInstance.ChannelSecurity))
                        TNManager.JoinChannel(CS_Globals.GMChannel);
                    else
                        TNManager.JoinChannel(CS_Globals.GMChannel, null, false, 0xFFFF, CS_GlobalNetworking.GlobalNetworkingInstance.ChannelSecurity);
                }
                else
                {

                    // Everyone else chooses a channel number. The prompt defaults to the last
                    // joined channel, or 1, and cancelling disconnects.
                    ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _NetworkChannelDialog = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("What Game Channel?", "What game channel do you want to join?<br>(Note: This must match the rest of your players)<br><color=yellow>{0}</color>?");

                    _NetworkChannelDialog.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", (x) =>
                    {
                        CS_GlobalNetworking.YouHaveBeenDisconnected(null, "DISCONNECTED:  You cancelled joining a game channel.");
                    });

                    _NetworkChannelDialog.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Join Channel", (x) =>
                    {
                        if (string.IsNullOrEmpty(CS_GlobalNetworking.GlobalNetworkingInstance.ChannelSecurity))
                            TNManager.JoinChannel(x);
                        else
                            TNManager.JoinChannel(x, null, false, 0xFFFF, CS_GlobalNetworking.GlobalNetworkingInstance.ChannelSecurity);
                    });

                    CS_DialogModule.DialogController.GetQuickIntAdv(_NetworkChannelDialog, ObscuredPrefs.GetInt(CS_GlobalConst.__LASTCHANNEL__, 1));

                }
            }
        }

        /************************************************************************************
        DISCONNECTED FROM SERVER : CS_NETWORKCONTROLLER - DISCONNECTED FROM THE SERVER
        ************************************************************************************/
        protected override void OnDisconnect()
        {
            // Only the label changes on disconnect; no scene change happens here.
            SetConnectionLabel();
        }

        /// <summary>
        /// The order of checks matters. When disconnected the label always reads "Not Connected".
        /// "Network Not Enabled" appears only while connected with AllowedConnections of zero or
        /// less; for example, connected with AllowedConnections 0 shows that message instead of
        /// "Connected".
        /// </summary>
        void SetConnectionLabel()
        {
            if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer)
                ConnectionLabel.SetText("Not Connected");
            else if (!(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.AllowedConnections > 0))
                ConnectionLabel.SetText("Network Not Enabled - Check your UGM settings");
            else
                ConnectionLabel.SetText("Connected");
        }

        /// <summary>
        /// Called on the server or on the client player when it joins the server.
        /// </summary>
        protected override void OnJoinChannel(int channelID, bool success, string message)
        {
            if (success)
            {
                #region SET CHANNEL ID
                // Stored on every successful join; OnLeaveChannel resets it to -1.
                CS_GlobalNetworking.GlobalNetworkingInstance.ChannelNumber = channelID;
                CS_DebugModule.NetworkInfo("Joined Channel : " + channelID, false);
                #endregion

                #region GM CONNECTION LOST CHECK
                // Outside DeviceSync and go-alone, a device without the Host role for which
                // IsHosting is true is disconnected with a "no GM" message. The return skips the
                // scene load and the label update.
                if (!(CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.DeviceSync) && !CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone && !(CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection == CS_GlobalCollections.ENUM_NetworkType.Host) && CS_GlobalNetworking.GlobalNetworkingInstance.IsHosting)
                {
                    CS_GlobalNetworking.YouHaveBeenDisconnected(null, "DISCONNECTED:  You have tried to join a channel with no GM.", true);
                    return;
                }
                #endregion

                #region SET CHANNEL NAME AND DETAILS
                // A host publishes its broadcast name, channel name and description as channel
                // data. A Player instead saves its broadcast name as player data in binary form.
                if (CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection == CS_GlobalCollections.ENUM_NetworkType.Host)
                {
                    TNManager.SetChannelData(channelID, "GMName", CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName);
                    TNManager.SetChannelData(channelID, "ChName", CS_GlobalNetworking.GlobalNetworkingInstance.ChannelName);
                    TNManager.SetChannelData(channelID, "ChDesc", CS_GlobalNetworking.GlobalNetworkingInstance.ChannelDescription);
                }
                else if (CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection == CS_GlobalCollections.ENUM_NetworkType.Player)
                {
                    TNManager.SetPlayerSave(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName, DataNode.SaveType.Binary);
                }
                #endregion

                // The sync channel is never saved, so the channel prompt's default stays on the
                // last game channel.
                if (!(channelID == CS_GlobalConst.__SPECIALSYNCCHANNEL__))
                    ObscuredPrefs.SetInt(CS_GlobalConst.__LASTCHANNEL__, channelID);

                // The join succeeded, so a later visit to this menu should not reopen the join
                // panel.
                AutoShowJoinPanel = false;

                if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.DeviceSync)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__SyncDevices");
                else if (CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection == CS_GlobalCollections.ENUM_NetworkType.Host)
                {
                    // A host sends a text announcement with the channel number through a raw TNet
                    // packet before moving to the GM lobby.
                    BinaryWriter _Writer = TNManager.client.BeginSend((Packet)7);
                    _Writer.Write(string.Format("|<DARKGREEN>|is hosting a game on channel {0}.", channelID));
                    TNManager.client.EndSend();

                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_GamesMasterLobby");
                }
                else if (CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection == CS_GlobalCollections.ENUM_NetworkType.GoAlone)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_GameSetSelection");
                else
                {
                    // A joiner saves the manual field, which ValidateManualServerInput has already
                    // cleaned, only when the address was typed.
                    if (SaveManualEntry)
                        ObscuredPrefs.SetString(CS_GlobalConst.__LASTSUCCESSFULLIP__, ManualConnectInput.text);

                    // Spectator, LivingTable and Streaming all share the spectator lobby. Player
                    // goes to the player lobby, and a GamesMaster that is not the host goes to the
                    // no-host lobby. Any other mode loads nothing.
                    if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Spectator)
                        CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_SpectatorLobby");
                    else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.LivingTable)
                        CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_SpectatorLobby");
                    else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Streaming)
                        CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_SpectatorLobby");
                    else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player)
                        CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_PlayerLobby");
                    else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
                        CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_GamesMasterNoHostLobby");
                }
            }
            else
            {
                // A failed join warns and returns to the previous scene after 2 seconds. The label
                // is still updated below.
                CS_DebugModule.Warning(string.Format("<size=16>There was a problem connecting to the server.</size><br><color=#FFA3A3>{0}</color>", message));
                LeanTween.delayedCall(2.0f, () => SelectBackToMainMenu());
            }

            // Runs after a successful or failed join, but not after the early return for the "no
            // GM" disconnect.
            SetConnectionLabel();
        }

        /// <summary>
        /// This function is called on the client when it leaves a channel.
        /// </summary>
        protected override void OnLeaveChannel(int channelID)
        {
            CS_DebugModule.NetworkInfo("Left Channel : " + channelID, false);
            // -1 marks that no channel is joined.
            CS_GlobalNetworking.GlobalNetworkingInstance.ChannelNumber = -1;

            SetConnectionLabel();
        }

        /// <summary>
        /// This even is triggered when the player leaves the channel.
        /// </summary>
        protected override void OnPlayerLeave(int channelID, Player p)
        {
            // Refreshing the label lets it track the connection state after a roster change.
            SetConnectionLabel();
        }

        /// <summary>
        /// This even is triggersed when the player joins the channel.
        /// </summary>
        protected override void OnPlayerJoin(int channelID, Player p)
        {
            // Refreshes the label in the same way as OnPlayerLeave.
            SetConnectionLabel();
        }

        /// <summary>
        /// This function is called on the player whose name has just changed using the RenamePlayer function.
        /// </summary>
        protected override void OnRenamePlayer(Player p, string previous)
        {
            // Logs the previous and new name, then refreshes the label.
            CS_DebugModule.NetworkInfo(string.Format("Player #{0} Renamed from \"{1}\" to \"{2}\"", TNManager.playerID, previous, p.name), false);

            SetConnectionLabel();
        }
        #endregion
    }
}
