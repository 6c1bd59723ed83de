/*
 * Sets up and tracks the game's TNet networking from a single scene-wide instance: it checks
 * whether the registration server is reachable, derives the subscription mode from encrypted
 * player prefs, starts a local or virtual server or connects to a remote one, and tears everything
 * down on disconnect. Awake fixes the singleton and listener interface, and Start sets the
 * timeout, prefs key and cheat detection before anything reads prefs. CheckConnection feeds
 * GetOfflineSubMode, which writes the shared CS_Globals values. Static helpers such as
 * YouHaveBeenDisconnected and DoDisconnect reach the live object through GlobalNetworkingInstance,
 * so they need Awake to have run first. CS_Globals also holds version constants and a reusable
 * wait instruction.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using TNet;
using UnityEngine.Events;

using UnityEngine.Networking;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Detectors;
using SellaTro.Utilities;

namespace SellaTro
{
    #region"Holder Class for Shared Variables"
    /// <summary>
    /// Marked serializable so Unity can store and edit these sprite sets as one grouped field.
    /// </summary>
    [System.Serializable] public class ThemeImages
    {
        public Sprite SplashScreen;
        public Sprite[] DoorSprites = null;
        public Sprite[] ConditionSprites = null;
    }
    #endregion

    /// <summary>
    /// Inherits TNet event hooks from TNEventReceiver; OnEnable and OnDisable call the base
    /// versions so that registration still happens alongside this class's own prefs subscription.
    /// </summary>
    public class CS_GlobalNetworking : TNEventReceiver
    {
        #region "Public Global Variables"
        //-------------------------------------
        public static CS_GlobalNetworking GlobalNetworkingInstance;
        public static Cache ActiveCache;
        //-------------------------------------
        public System.Collections.Generic.List<CS_ConnectedPlayerData> ConnectedPlayersList = new System.Collections.Generic.List<CS_ConnectedPlayerData>();       
        public CS_ConnectedPlayerData MainCharacter = null;
        public  CS_ConnectedPlayerData CurrentCharacter = null;
        /// <summary>
        /// Emptied by DoDisconnect together with ConnectedPlayersList, so neither list survives a
        /// dropped connection.
        /// </summary>
        public System.Collections.Generic.List <CS_ConnectedPlayerData> MyPlayers = new System.Collections.Generic.List<CS_ConnectedPlayerData>();

        public CS_ConnectedCampaignData ConnectedCampaignModule = new CS_ConnectedCampaignData();        
        /// <summary>
        /// Set only by CheckConnection: both stay false on a request error, only the internet flag
        /// is true when the server answers with something other than "OK", and both are true on
        /// "OK".
        /// </summary>
        [System.NonSerializedAttribute] public bool WeCanAccessUGMServer = false;                    
        [System.NonSerializedAttribute] public bool WeCanAccessTheInternet = false;
        //-------------------------------------
        [System.NonSerializedAttribute] public ObscuredBool IsCloudServerAccessible = false;
        [System.NonSerializedAttribute] public ObscuredBool IsUserCloudAuthenticated = false;        
        /// <summary>
        /// Printed as-is by HandleCloudIsAuthenticated, so at startup the log shows this default
        /// text.
        /// </summary>
        [System.NonSerializedAttribute] public string UserID = "Not Authenticated";
        [System.NonSerializedAttribute] public NetworkReachability NetworkType = NetworkReachability.NotReachable;
        //-------------------------------------
        public int ServerTCPPort = 5127;
        /// <summary>
        /// Read once in Awake to pick the TCP listener interface, so changing it later has no
        /// effect on that choice.
        /// </summary>
        public CS_GlobalCollections.ENUM_IPType AddressFamily = CS_GlobalCollections.ENUM_IPType.IPv4;
        /// <summary>
        /// Its IsUsingRemoteServer flag is reset to false by both DisconnectFromServer and
        /// DeactivateTheServer.
        /// </summary>
        public RemoteIPAddresses ServerDetails = new RemoteIPAddresses();
        //-------------------------------------
        public bool IsGameRunning = false;

        /// <summary>
        /// Stays -1 until set elsewhere; IsHosting, GetPlayerList and GetConnectionInfo all query
        /// TNet with this channel number.
        /// </summary>
        public int ChannelNumber = -1;
        public string ChannelName = "";
        public string ChannelDescription = "";        
        public string ChannelSecurity = "";

        /// <summary>
        /// Put back to None by DoDisconnect.
        /// </summary>
        public CS_GlobalCollections.ENUM_NetworkType NetworkConnection = CS_GlobalCollections.ENUM_NetworkType.None;
        #endregion

        #region "SHARED PROPERTIES"
        /// <summary>
        /// These properties keep no state; each reads live from TNManager or TNServerInstance on
        /// every access.
        /// </summary>
        public bool IsConnectedToServer { get { return TNManager.isConnected; } }
        public bool IsHosting { get { return TNManager.IsHosting(ChannelNumber); } }
        public bool IsServerGoAlone { get { return TNServerInstance.isLocal; } }
        public bool IsServerActive { get { return TNServerInstance.isActive; } }

        #endregion

        #region"Internal Module Variables"
        //-------------------------------------
        // Subclasses
        //-------------------------------------
        public class RemoteIPAddresses
        {
            /// <summary>
            /// Cleared whenever this object disconnects or stops the server.
            /// </summary>
            public bool IsUsingRemoteServer = false;
            public ObscuredString RemoteServerAddress = "";
            public string ServerName = "";
        }

        #endregion

        #region"Start & Late Start Methods"
        /// <summary>
        /// Keeps only the first instance: any later copy destroys its own GameObject, so static
        /// callers always reach the first one created.
        /// </summary>
        void Awake() 
        {            
            // === Just a quick bit of code here to check that this Singleton Controller has not been instantiated twice ===
            if (GlobalNetworkingInstance == null)
                GlobalNetworkingInstance = this;
            else if (GlobalNetworkingInstance != this)
                UnityEngine.Object.Destroy(gameObject);
                                                   
            // Chooses the any-address IPv6 or IPv4 interface for TNet's TCP listener, and only
            // while the game is actually playing.
            if (Application.isPlaying) TcpProtocol.defaultListenerInterface = AddressFamily == CS_GlobalCollections.ENUM_IPType.IPv6 ? IPAddress.IPv6Any : IPAddress.Any;                 
        }
        // /////////////////////////////////////////////////////////////////////////////////////////////////////

        void Start()
        {                      
            if (Application.isPlaying)
            {                
                // Runs TNet's IP lookup with no callback; the local and external addresses that
                // GetConnectionInfo prints come from TNet's Tools.
                Tools.ResolveIPs(null);                
            }
            // Applies the shared timeout to TNet before any connection is attempted.
            TNManager.SetTimeout(CS_GlobalConst.__TNET_TIMEOUT___);

            // Start the anti-cheater.
            ObscuredInt.SetNewCryptoKey(123456789);
            // Must be set before the first ObscuredPrefs read, because GetOfflineSubMode decrypts
            // stored values with this key.
            ObscuredPrefs.CryptoKey = "<PREFS_CRYPTO_KEY>";
            // On detection, OnHackDetected marks the prefs as hacked and forces free mode.
            ObscuredCheatingDetector.StartDetection(OnHackDetected);  
            
            // At this point the cloud flag and UserID still hold their field defaults, so these
            // calls only log the starting state.
            HandleCloudIsAvailable();
            HandleCloudIsAuthenticated();
        }
        // /////////////////////////////////////////////////////////////////////////////////////////////////////
        #endregion

        #region "Event Functions"

        protected override void OnEnable()
        {
            // Subscribed on enable and removed in OnDisable, so a disabled instance stops reacting
            // to prefs tampering.
            ObscuredPrefs.OnAlterationDetected += PrefsHackDetected;
             base.OnEnable();
        }
        // /////////////////////////////////////////////////////////////////////////////////////////////////////

        protected override void OnDisable()
        {
            ObscuredPrefs.OnAlterationDetected -= PrefsHackDetected;
            base.OnDisable();
        }
        // /////////////////////////////////////////////////////////////////////////////////////////////////////

        public void HandleCloudIsAvailable()
        {
            // Both placeholders are built from the same flag, so they always agree.
            CS_DebugModule.Debug(string.Format("UGM Reg Server = {0} Is Available = {1}", (bool)IsCloudServerAccessible ? "<color=green>AVAILABLE</color>" : "<color=red>NOT AVAILABLE</color>",
            (bool)IsCloudServerAccessible ? "<color=green>TRUE</color>" : "<color=red>FALSE</color>") );
        }
        // /////////////////////////////////////////////////////////////////////////////////////////////////////

        public void HandleCloudIsAuthenticated()
        {
            CS_DebugModule.Debug(string.Format("UGM ID = <color=green>{0}</color>", UserID));
        }
        // /////////////////////////////////////////////////////////////////////////////////////////////////////
        #endregion

        #region "Check Registration Server"
        //-------------------------------------
        public IEnumerator CheckConnection()
        {           
            // The using block disposes the request once the coroutine gets past it, whichever
            // branch is taken.
            using (UnityWebRequest _WebRequest = UnityWebRequest.Get(CS_GlobalConst.__SERVER_ROOT__ + CS_GlobalConst.__HELLOFILE__))
            {                
                // Pauses the coroutine until the request has finished.
                yield return _WebRequest.SendWebRequest();

                // Connection and protocol errors both count as no internet at all.
                if (_WebRequest.result == UnityWebRequest.Result.ConnectionError || _WebRequest.result == UnityWebRequest.Result.ProtocolError)
                {
                    CS_DebugModule.Warning(string.Format("Failed to load Hello File!  Error: {0}", _WebRequest.error));
                    WeCanAccessUGMServer = false;
                    WeCanAccessTheInternet = false;
                    // Even in this failure path SubMode comes from stored prefs, so a user who
                    // connected recently keeps their cached level offline.
                    CS_Globals.SubMode = GetOfflineSubMode();
                    DisplaySubscriptionLevel(WeCanAccessUGMServer); 
                }
                else if (_WebRequest.downloadHandler.text != "OK")
                {
                    // The host answered, but the body was not exactly "OK", so the internet is
                    // treated as reachable and the game server as not.
                    CS_DebugModule.Warning(string.Format("UGM Server Not Available"));
                    WeCanAccessUGMServer = false;
                    WeCanAccessTheInternet = true;
                    CS_Globals.SubMode = GetOfflineSubMode();
                    DisplaySubscriptionLevel(WeCanAccessUGMServer);
                }
                else
                {
                    CS_DebugModule.Important(string.Format("<b>INTERNET & UGM SERVER ACCESSIBLE</b>"));     
                    WeCanAccessUGMServer = true;
                    WeCanAccessTheInternet = true;
                    // The mode is still taken from prefs on success; this coroutine refreshes no
                    // subscription from the server.
                    CS_Globals.SubMode = GetOfflineSubMode();
                    DisplaySubscriptionLevel(WeCanAccessUGMServer);
                    // Waits one frame so RefreshStatuses runs after the flags and SubMode above
                    // are set.
                    yield return null;                                                     
                    CS_CurrentGameState.CurrentGameStateInstance.RefreshStatuses();
                }
            }
        }
        //-------------------------------------
        public void DisplaySubscriptionLevel(bool _Online)
        {            
        }
        //-------------------------------------
        ObscuredInt GetOfflineSubMode()
        {
            // Falls back to free mode and a date of zero when no prefs have been stored.
            ObscuredInt _PrefsSubMode = ObscuredPrefs.GetInt(CS_GlobalConst.__USERSUBMODEPREFSKEY__, CS_GlobalConst.___SUBMODE_FREE__);
            ObscuredLong _PrefLastDate = ObscuredPrefs.GetLong(CS_GlobalConst.__USERLASTDATEPREFSKEY__, 0);

            // Tampering overrides everything else and also disables offline mode.
            if ((bool)CS_Globals.PrefsHacked)
            {
                CS_DebugModule.Important(string.Format("SUB MODE: (FREE) - You have tried to hack the player prefs manually. You must reconnect to our servers to reset."));
                CS_GlobalData.GlobalDataInstance.OfflineModeAvailable = false;
                return CS_GlobalConst.___SUBMODE_FREE__;
            }
            // A zero date means no connection was ever recorded, so any stored mode is ignored.
            if (_PrefLastDate == 0) _PrefsSubMode = CS_GlobalConst.___SUBMODE_FREE__;
            
            if (_PrefsSubMode == CS_GlobalConst.___SUBMODE_FREE__)
            {
                CS_DebugModule.Important(string.Format("SUB MODE: (FREE) Not Prefs Data Available."));
                CS_GlobalData.GlobalDataInstance.OfflineModeAvailable = false;
                return CS_GlobalConst.___SUBMODE_FREE__;
            }
            // The stored long is a DateTime in binary form and is compared against local time now.
            TimeSpan _TimeDiff = DateTime.Now.Subtract(DateTime.FromBinary(_PrefLastDate));
            // Example: a last connection 20 days ago gives TotalDays 20 > 15, so free mode; 10
            // days ago falls through to offline mode with the stored level.
            if (_TimeDiff.TotalDays > 15)
            {
                CS_DebugModule.Important(string.Format("SUB MODE: (FREE) - You have not connected to our servers for more than 15 days."));
                CS_GlobalData.GlobalDataInstance.OfflineModeAvailable = false;
                return CS_GlobalConst.___SUBMODE_FREE__;
            }
            CS_DebugModule.Important(string.Format("SUB MODE: (OFFLINE) - You last connected to the UGM server {0:0} days ago. You must connect every 15 days.", _TimeDiff.TotalDays));
            CS_GlobalData.GlobalDataInstance.OfflineModeAvailable = true;
            // Only levels above free restore the last channel, defaulting to -1, and a fixed limit
            // of 10 players.
            if (_PrefsSubMode > CS_GlobalConst.___SUBMODE_FREE__)
            {
                CS_Globals.GMChannel = ObscuredPrefs.GetInt(CS_GlobalConst.__LASTCHANNEL__,CS_Globals.MinusOne);
                CS_Globals.GMMaxPlayers = 10;
            }
            return _PrefsSubMode;                                                                                                                      
        }

        /// <summary>
        /// Called through ObscuredPrefs.OnAlterationDetected; it marks the prefs as hacked so every
        /// later GetOfflineSubMode call returns free.
        /// </summary>
        void PrefsHackDetected()
        {
            CS_Globals.PrefsHacked = true;
            CS_Globals.SubMode = CS_GlobalConst.___SUBMODE_FREE__;
        }


        /// <summary>
        /// Flags the game as hacked and drops back to the free mode
        /// </summary>
        void OnHackDetected()
        {
            // The same outcome as prefs tampering, reached here through the obscured-value cheat
            // detector started in Start.
            CS_Globals.PrefsHacked = true;        
            CS_Globals.SubMode = CS_GlobalConst.___SUBMODE_FREE__;
        }

        #endregion

        #region "Server Connections"
        /// <summary>Start the server, retrieving a random UDP port to broadcast on.</summary>
        public void StartTheServer()
        {
            // Requests one random integer from 10000 to 40000 for the UDP port; everything else
            // runs in the callback and reads only element 0, whatever the success flag says.
            CS_UtilitiesTrueRandom.CS_UtilitiesTrueRandomInstance.GetRandomInteger(10000, 40000, false, (bool _Success, int[] _RandomUDPPort) =>
            {
                // A LobbyClient on the same GameObject decides whether the server also registers
                // with a lobby.
                LobbyClient _Lobby = GetComponent<LobbyClient>();
                TNServerInstance.serverName = "UGM Server Instance";

                // The host directory must exist before the server is given a file path inside it.
                if (!Utilities.FileIO.CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__UGM_SERVERHOST_ROOT__))
                    Utilities.FileIO.CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__UGM_SERVERHOST_ROOT__);


                if (_Lobby == null)
                {
                    // Without a lobby, a failed start is silent: there is no connect and no
                    // dialog.
                    if (TNServerInstance.Start(ServerTCPPort, _RandomUDPPort[0], CS_GlobalConst.__UGM_SERVERHOST_FILE__, true))
                        TNManager.Connect();
                }
                else 
                {
                    // The lobby's concrete class decides whether the server talks to it over UDP
                    // or TCP.
                    TNServerInstance.Type type = _Lobby is TNUdpLobbyClient ? TNServerInstance.Type.Udp : TNServerInstance.Type.Tcp;

                    // With no address given, TNManager.Connect joins the server just started on
                    // this machine.
                    if (TNServerInstance.Start(ServerTCPPort, _RandomUDPPort[0], _Lobby.remotePort, CS_GlobalConst.__UGM_SERVERHOST_FILE__, type, true)) TNManager.Connect();
                    else CS_DialogModule.DialogController.DisplayInformationBox("Unable To Start Server", "There was an issue starting the local server.  Close down and try again.", 0f);
                }
            });       
        }

        /// <summary>
        /// Connect to the remote server
        /// </summary>
        public void ConnectToSever(string _ServerIP, int _ServerPort)
        {
            // Connects only; ServerDetails and the channel fields are left unchanged.
            TNManager.Connect(_ServerIP, _ServerPort);
        }

        /// <summary>
        /// Start the campaign in single player mode for when you have no internet service
        /// </summary>
        public void StartTheVirtualServerAndConnect()
        {
            // Offline single-player path: the server starts with the host file alone, and the
            // start result is not checked before connecting.
            TNServerInstance.serverName = "Go Alone Instance";
            if (!Utilities.FileIO.CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__UGM_SERVERHOST_ROOT__))
                Utilities.FileIO.CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__UGM_SERVERHOST_ROOT__);

            TNServerInstance.Start(CS_GlobalConst.__UGM_SERVERHOST_FILE__);
            TNManager.Connect();
        }

        /// <summary>Disconnect from the server without destroying everything else.</summary>
        public void DisconnectFromServer()
        {
            // Skips the TNet call when there is no connection, but still clears the remote-server
            // flag.
            if (IsConnectedToServer) TNManager.Disconnect();
            ServerDetails.IsUsingRemoteServer = false;
        }

        ///<summary>Destroy the server, closing any connections.</summary>
        public void DeactivateTheServer()
        {
            // Stops the server only if it is running; the game-running flag is cleared either way.
            if (IsServerActive) TNServerInstance.Stop();
            GlobalNetworkingInstance.IsGameRunning = false;
            ServerDetails.IsUsingRemoteServer = false;
        }

        ///<summary>Get the list of servers that this client knows about.</summary>
        public List<ServerList.Entry> GetServerList() { return LobbyClient.knownServers.list; }

        ///<summary>Get the player list of the current channel.</summary>
        public List<Player> GetPlayerList() { return TNManager.GetPlayers(ChannelNumber); }

        ///<summary>Get the connection summary string (Usually used for on-screen and in editor display).</summary>
        public string GetConnectionInfo(bool _SplitLine)
        {
            // The order of checks matters: no connection wins over settings, and a settings value
            // of 0 or less wins over go-alone mode.
            if (!GlobalNetworkingInstance.IsConnectedToServer) return "Server: Not Connected";
            if (!(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.AllowedConnections > 0)) return "Server: Network Not Enabled - Check your UGM settings";
            if (GlobalNetworkingInstance.IsServerGoAlone) return "No Network \"GO ALONE\" Mode Selected";

            int _Spectators = 0;
            // Counts spectators for the suffix at the end of the summary.
            foreach (CS_ConnectedPlayerData _Player in GlobalNetworkingInstance.ConnectedPlayersList) if (_Player.ClientType == CS_GlobalCollections.ENUM_ClientType.Spectator) _Spectators++;

            // Example: pinging 40 ms with UDP on channel 3 as host with 4 players, one a
            // spectator, gives "LAN: a - WAN : b - PING: 40 (TCP+UDP) Channel 3 (S) #4 S:1".
            return string.Format("LAN: {0} - WAN : {1}{2}PING: {3} ({4}) {5} {6} #{7}{8}", Tools.localAddress, Tools.externalAddress,
            _SplitLine ? "\n" : " - ", TNManager.ping, TNManager.canUseUDP ? "TCP+UDP" : "TCP",
            TNManager.IsInChannel(ChannelNumber) ? "Channel " + ChannelNumber : "No Channel",
            TNManager.IsHosting(ChannelNumber) ? "(S)" : "", TNManager.GetPlayers(ChannelNumber).Count, _Spectators == 0 ? "" : " S:" + _Spectators);
        }
        /// <summary>
        /// Displays the relevant disconnection message
        /// </summary>
        public static void YouHaveBeenDisconnected(string _RedirectedToScene, string _OverrideMessage = null, bool _PopupMessage = true)
        {
            // Does nothing while the app is quitting.
            if (CS_GlobalControllers.AppQuitting) return;
            CS_DebugModule.NetworkInfo(_OverrideMessage == null ? "DISCONNECTED:  Your connection has dropped." : _OverrideMessage);            
            // In go-alone mode this only logs, and nothing is torn down.
            if (GlobalNetworkingInstance.IsServerGoAlone) return;
            if (_PopupMessage)
            {
                // Tears down at once without a scene change; the redirect waits for the OK button.
                DoDisconnect(null);
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", _OverrideMessage == null ? "You have been disconnected from the server because your connection has dropped." : _OverrideMessage);                
                // The OK handler loads the scene only when one was given, so a null or empty name
                // just closes the dialog.
                _ModelDetails.Button1Details = new EventButtonDetails("OK", () => { if (!string.IsNullOrEmpty(_RedirectedToScene)) CS_SceneLoader.SceneLoaderInstance.LoadScene(_RedirectedToScene,CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast,true); });
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
            }
            else DoDisconnect(_RedirectedToScene);
        }

        static void DoDisconnect(string _RedirectedToScene)
        {
            // The cast makes this a plain reference check, so no overloaded equality runs on
            // playerData.
            if ((object)TNManager.playerData != null) TNManager.playerData.Clear();
            GlobalNetworkingInstance.MyPlayers.Clear();
            // Disconnects the client before stopping any local server, then empties the player
            // list and resets the connection type.
            GlobalNetworkingInstance.DisconnectFromServer();
            GlobalNetworkingInstance.DeactivateTheServer();
            GlobalNetworkingInstance.ConnectedPlayersList.Clear();
            GlobalNetworkingInstance.NetworkConnection = CS_GlobalCollections.ENUM_NetworkType.None;

            // A null scene name skips loading, while an empty string is still passed on to the
            // loader.
            if ((object)_RedirectedToScene != null) CS_SceneLoader.SceneLoaderInstance.LoadScene(_RedirectedToScene, CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);

        }
        /// <summary>
        /// Creates a number of test players for Campaign designer
        /// </summary>
        public IEnumerator AddCampaignDesignerTestPlayers(Action<bool> _Returned)
        {
            // The dialog returns its result through the button handlers; the coroutine itself only
            // yields once and ends.
            ModalPanelDetails<UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>> _ModelDetails = new ModalPanelDetails<UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>>("Select Traditional Characters", "Select any Tranditional Characters you want to include.");

            _ModelDetails.Button1Details = new EventButtonDetails<UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>>("Cancel", (System.Collections.Generic.List<CS_ConnectedPlayerData> _ChosenCharacter) =>
            {                
                // Cancel reports false and leaves ConnectedPlayersList untouched.
                _Returned.Invoke(false);                
            });
            _ModelDetails.Button2Details = new EventButtonDetails<UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>>("OK", (System.Collections.Generic.List<CS_ConnectedPlayerData> _ChosenCharacter) =>
            {               
                // OK replaces the whole connected list with the chosen characters.
                GlobalNetworkingInstance.ConnectedPlayersList.Clear();
                foreach (CS_ConnectedPlayerData _Player in _ChosenCharacter)
                {
                    // Each chosen character is marked as a ready, active, local traditional player
                    // with no network ID of -1.
                    _Player.NetworkID = -1;
                    _Player.RemoteGameCompatibilityVersion = CS_Globals.__REMOTE_GAME_COMPATIBILITY_VERSION__;
                    _Player.PlayerBroadcastName = "Traditional";
                    _Player.PlayerUser = "Traditional";
                    _Player.ClientType = CS_GlobalCollections.ENUM_ClientType.Traditional;
                    _Player.IsReady = true;
                    _Player.HasDisconnected = false;
                    _Player.MainCharacter = true;
                    _Player.CharacterIsActive = true;
                    GlobalNetworkingInstance.ConnectedPlayersList.Add(_Player);
                }                
                // Reports true only if at least one character was chosen; an empty choice still
                // clears the list.
                _Returned.Invoke((_ChosenCharacter.Count > 0));
            });
            // The current game set's base ID is passed into the dialog that picks characters.
            CS_DialogGameModule.DialogController.CharacterAllMultiSelectDialog(_ModelDetails, false, null, null, true, "", false,CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID);

            yield return null;
        }

        #endregion     
        #region"TNet Overrides"

        ///<summary>Received a chat message from the player.</summary>
        protected override void OnChat(Player player, string msg, bool isPrivate)
        {
            // Both markers are 8 characters long, which is why the text is taken from index 8
            // onward.
            if (msg.StartsWith("|BANNED|"))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("SELLATRO SERVER MESSAGE", msg.Substring(8), 0f);
                // A ban message shows the text, then drops the connection.
                GlobalNetworkingInstance.DisconnectFromServer();
            }
            else if (msg.StartsWith("|HEADER|"))
            {
                int _BodyIndex = msg.IndexOf("|BODY|");
                // Example: "|HEADER|Hi|BODY|Text" gives a body index of 10 and a header of "Hi".
                // With no body marker IndexOf returns -1, so the whole rest becomes the header.
                string _Header = _BodyIndex < 8 ? msg.Substring(8) : msg.Substring(8, _BodyIndex - 8);
                CS_DialogModule.DialogController.DisplayInformationScroller("SELLATRO SERVER MESSAGE", 
                string.Format("<b><u>{0}</u></b><br>{1}", _Header, msg.Contains("|BODY|")? msg.Substring(msg.IndexOf("|BODY|") + 6) : ""));
            }
        }

        /// <summary>Inform the server that we are still here.</summary>
        protected override void onStillThere()
        {
            // Shows a dialog and also sends the reply packet at once; pressing the button sends it
            // again.
            ModalPanelDetails _ModelDetails = new ModalPanelDetails("Network Issues", "Hang on! You are experiencing network issues.  Re-establishing your UGM connection...");

            _ModelDetails.Button1Details = new EventButtonDetails("I'm Still Here!", () => { TNManager.client.BeginSend(Packet.Error_Unused132); TNManager.client.EndSend(); });
            CS_DialogModule.DialogController.AskQuestion(_ModelDetails);

            // The reply is only a begin and end send with that packet type and no payload.
            TNManager.client.BeginSend(Packet.Error_Unused132);
            TNManager.client.EndSend();
        }

        #endregion
    }

    #region "Holder Class for Support Functions"
    /// <summary>
    /// Static holder shared across the app for version text, subscription state and cached
    /// connection settings.
    /// </summary>
    public static class CS_Globals
    {
        //--- Application Shared Parameters ---
        #region"SHARED PARAMETERS"
                
        public const string __APP_COPYRIGHT__ = "Copyright © 2022 SellaTro Limited.  All rights reserved.";
        internal const string __APP_TITLE__ = "The Ultimate Games Master";
        internal const string __RELEASE_NAME__ = "The \"Black Pudding\" Edition";
        private const int __MAJOR_VERSION__ = 2022;
        private const int __MINOR_VERSION__ = 0;
        private const int __INCREMENT_NUMBER__ = 6;
        private const int __ALPHA_BETA_RC_PATCH_FILERELEASE_NO__ = 1;
        private const CS_GlobalCollections.ENUM_ReleaseType __VERSION_TYPE__ = CS_GlobalCollections.ENUM_ReleaseType.FullRelease;
        public const int __DATA_VERSION__ = 19;
        public const int __REMOTE_GAME_COMPATIBILITY_VERSION__ = 8;
        /// <summary>
        /// With the constants shown this gives "2022.0.6.1.1082".
        /// </summary>
        public static string GetVersionForStoreNumber() { return string.Format("{0}.{1}.{2}.{3}.{4}", __MAJOR_VERSION__, __MINOR_VERSION__, __INCREMENT_NUMBER__, __ALPHA_BETA_RC_PATCH_FILERELEASE_NO__, CS_GlobalShared.__AUTOINC_BUILD_NUMBER__); }
        public static string GetVersionNumber()
        {            
            bool IsAlphaBetaRC = false;
            bool IsPublicDemo = false;
            bool IsGold = false;
            bool KeepForReleaseRun = true;
            
            string SubMinorCode;
            // The flags are fixed locals: only KeepForReleaseRun is true, so the code is always
            // "f" and the other branches never run.
            if (IsAlphaBetaRC) { SubMinorCode = "a"; if (__ALPHA_BETA_RC_PATCH_FILERELEASE_NO__ == 2) SubMinorCode = "b"; else if (__ALPHA_BETA_RC_PATCH_FILERELEASE_NO__ == 3) SubMinorCode = "rc"; }
            else if (IsPublicDemo) SubMinorCode = "d";
            else if (IsGold) SubMinorCode = "gm";
            else if (KeepForReleaseRun) SubMinorCode = "f"; else SubMinorCode = "p";

            // Example: "2022.0.6f1 build #1082 (d19)", with the sub-minor code placed before the
            // patch number.
            return string.Format("{0}.{1}.{2}{6}{3} build #{4} (d{5})", __MAJOR_VERSION__, __MINOR_VERSION__, __INCREMENT_NUMBER__, __ALPHA_BETA_RC_PATCH_FILERELEASE_NO__, CS_GlobalShared.__AUTOINC_BUILD_NUMBER__, __DATA_VERSION__, SubMinorCode);            
        }
        #endregion

        #region"INTERNAL VARIABLES"
        /// <summary>
        /// Overwritten by CheckConnection and forced to free by either hack handler.
        /// </summary>
        internal static ObscuredInt SubMode = 0;
        #endregion

        #region "CYCLE SETTINGS ON CONNECTION"
        /// <summary>
        /// GMChannel and GMMaxPlayers are restored from prefs by GetOfflineSubMode only when the
        /// stored mode is above free.
        /// </summary>
        internal static ObscuredInt GMChannel = -1;
        internal static ObscuredString GMServer = "X";
        internal static ObscuredInt GMMaxPlayers = -1;
        /// <summary>
        /// Once set, it stays true for the session, and every later offline mode check returns
        /// free.
        /// </summary>
        internal static ObscuredBool PrefsHacked = false;
        #endregion

        /// <summary>
        /// Stored as an obscured value so it can be passed directly as the obscured default for the
        /// channel lookup.
        /// </summary>
        internal static ObscuredInt MinusOne = -1;
        internal static ObscuredString TitleID = "A8FFB";

        #region "ABSTRACT BASE WAIT ELEMENT"
        /// <summary>
        /// Keeps waiting while the work is still in progress.
        /// </summary>
        public abstract class WaitTillFinishedBase : CustomYieldInstruction
        {
            /// <summary>
            /// Subclasses set this flag; Unity keeps the coroutine paused while it is true.
            /// </summary>
            protected bool _InProgress;
            public override bool keepWaiting
            {
                get
                {
                    return _InProgress;
                }
            }
        }
        #endregion
    }
    #endregion
    public static class CS_GlobalShared
    {
        /// <summary>
        /// Read by both version formatters as the final build component.
        /// </summary>
        public static int __AUTOINC_BUILD_NUMBER__ = 1082;
    }
}
