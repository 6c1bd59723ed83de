/*
 * Wraps the PlayFab client API for registration, login, account recovery, subscription level,
 * multiplayer server and bundle lists, and referral codes. Results go into shared singleton and
 * static state, and to callbacks, rather than being returned. Most operations are nested classes
 * based on CS_Globals.WaitTillFinishedBase. Their constructors start the request at once and clear
 * the inherited _InProgress flag when it ends, so a coroutine can create one and yield it. The
 * cloud-script calls require IsUserCloudAuthenticated, so login has to finish first.
 * FullLoginAndPackReIndex chains login, level lookup and pack download in that order.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using PlayFab;
using PlayFab.ClientModels;

namespace SellaTro.Cloud
{
    /// <summary>
    /// Lives in the scene as a single component reached through PlayFabModuleInstance. The nested
    /// wait classes are public types that use the networking and data singletons, not this
    /// instance, so callers can create them directly with new.
    /// </summary>
    public class CS_PlayFabModule : MonoBehaviour
    {
        /// <summary>
        /// Holds the first instance whose Awake ran. It stays null until then, so code that reads
        /// it earlier in the same frame gets nothing.
        /// </summary>
        public static CS_PlayFabModule PlayFabModuleInstance;

        private void Awake()
        {
            // The first instance to wake claims the static slot. Any later copy destroys its whole
            // GameObject, not just this component, so other components on that object go with it.
            // A repeated Awake on the kept instance changes nothing.
            if (PlayFabModuleInstance == null) { PlayFabModuleInstance = this; } else if (PlayFabModuleInstance != this) { Destroy(gameObject); }
        }

        /// <summary>
        /// Runs the full sign-in sequence as a coroutine, and each step waits for the one before
        /// it. Credentials come from the saved settings JSON and every callback is null, so
        /// outcomes show only through shared state and the log. Order matters: WaitForGetLevel
        /// refuses to query unless login has set IsUserCloudAuthenticated, and the level must be
        /// known before it is displayed. A failed login does not stop the chain: the level step
        /// then takes its not-authenticated branch, and both pack steps still run.
        /// </summary>
        public IEnumerator FullLoginAndPackReIndex()
        {
            // The constructor starts the login itself, so yielding the new object waits on that
            // login's outcome.
            yield return new WaitForAuthentication(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName, CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginPassword, null);
            // Only runs after login has cleared its progress flag, so the authentication check
            // inside sees the settled login state.
            yield return new WaitForGetLevel(null);
            // Shows the SubMode value left by the level step. That is either the server's level,
            // the free level, or the earlier value when offline mode kept it.
            CS_GlobalNetworking.GlobalNetworkingInstance.DisplaySubscriptionLevel(CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer);
            // Passes the current server-reachability flag to the DLC module's pack-index download
            // and waits for that coroutine to end.
            yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.DownloadPackIndex(CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer);
            // Runs only after the index download has finished. The second argument is false here.
            yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.CheckAndInstallBundle("freshinstall/ugm_core_fresh_install", false);
        }

        #region REGISTER

        //REGISTER PLAYER (ONLY)
        //Expect callbacks Action<bool, string> = (Success, Message)
        public void RegisterUser(string _UserName, string _Email, string _Password, UnityAction<bool, string> _Finished)
        {
            // Both cloud flags are cleared before any check. So any call, even one rejected for no
            // connection or empty fields, leaves the session unauthenticated until a registration
            // succeeds.
            CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated = false;
            CS_GlobalNetworking.GlobalNetworkingInstance.IsCloudServerAccessible = false;
            // Needs both general internet access and a reachable game server. If either is false,
            // the call fails at once without contacting PlayFab.
            if (!CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer)
            {
                string returnMsg = "YOU ARE NOT CONNECTED TO THE INTERNET"; CS_DebugModule.Info(returnMsg); _Finished?.Invoke(false, returnMsg);
                return;
            }
            // Only checks that all three fields are non-empty. Format problems, such as a
            // malformed email, are left to the server, and its error codes are mapped in the
            // failure handler below.
            if (string.IsNullOrEmpty(_UserName) || string.IsNullOrEmpty(_Email) || string.IsNullOrEmpty(_Password))
            {
                string returnMsg = "INVALID CREDENTIALS"; CS_DebugModule.Info(returnMsg); _Finished?.Invoke(false, returnMsg);
                return;
            }
            // With RequireBothUsernameAndEmail the server rejects a request that lacks either one.
            // The username is also used as the display name.
            var request = new RegisterPlayFabUserRequest
            {
                TitleId = CS_Globals.TitleID,
                Username = _UserName,
                Password = _Password,
                DisplayName = _UserName,
                Email = _Email,
                RequireBothUsernameAndEmail = true
            };
            //INVOKE ON MAIN NETWORK THREAD
            PlayFabClientAPI.RegisterPlayFabUser(request, (_Success) =>
            {
                // After each successful registration, writes the client's version number into the
                // player's private user data under a fixed key.
                var dataRequest = new UpdateUserDataRequest
                {
                    Permission = UserDataPermission.Private,
                    Data = new Dictionary<string, string>() { { "UGMVersion", CS_Globals.GetVersionNumber() } }
                };
                // Both handlers are empty, so a failed version write is ignored. It neither delays
                // nor changes the registration result reported below.
                PlayFabClientAPI.UpdateUserData(dataRequest, (_DataSuccess) => { }, (_DataFailure) => { });
                // A newly registered account counts as signed in: the flags and PlayFabId are set
                // here without a separate login call.
                CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated = true;
                CS_GlobalNetworking.GlobalNetworkingInstance.IsCloudServerAccessible = true;
                // Stores the PlayFabId returned by registration. Other code reads it as the
                // current user's identity.
                CS_GlobalNetworking.GlobalNetworkingInstance.UserID = _Success.PlayFabId;

                CS_CurrentGameState.CurrentGameStateInstance.HandleCloudIsAvailable(); //Hand over to the visual element now online is available
                CS_CurrentGameState.CurrentGameStateInstance.HandleCloudIsAuthenticated(); //Hand over to the visual element now online is authenticated
                CS_GlobalNetworking.GlobalNetworkingInstance.HandleCloudIsAvailable(); //Hand over to the visual element now online is available
                CS_GlobalNetworking.GlobalNetworkingInstance.HandleCloudIsAuthenticated(); //Hand over to the visual element now online is authenticated

                // The callback fires only after the flags are set and all four listeners have been
                // told, so the caller sees the finished state.
                string returnMsg = "(SERVER) REGISTRATION SUCCESSFUL: " + _UserName; CS_DebugModule.Info(returnMsg);
                _Finished?.Invoke(true, returnMsg);
            },
            (_Failure) =>
            {
                // Every branch below reports false. They differ only in the message text and in
                // which input value it echoes.
                string returnMsg;
                // Maps PlayFab error codes to user-facing messages. For example, an email already
                // in use gives EmailAddressNotAvailable, and the message suggests logging in with
                // that email. Any code not listed falls to the last branch, which appends the
                // server's own error text after <br> breaks.
                if (_Failure.Error == PlayFabErrorCode.UsernameNotAvailable || _Failure.Error == PlayFabErrorCode.NameNotAvailable)
                {
                    returnMsg = "(SERVER) USERNAME ALREADY TAKEN: " + _UserName + ". TRY LOGGING IN WITH AS THIS USER"; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                }
                else if (_Failure.Error == PlayFabErrorCode.EmailAddressNotAvailable)
                {
                    returnMsg = "(SERVER) EMAIL ALREADY TAKEN: " + _Email + ". TRY LOGGING IN WITH THIS EMAIL"; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                }
                else if (_Failure.Error == PlayFabErrorCode.InvalidUsername)
                {
                    returnMsg = "(SERVER) USERNAME INVALID: " + _UserName + "."; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                }
                else if (_Failure.Error == PlayFabErrorCode.InvalidEmailAddress)
                {
                    returnMsg = "(SERVER) EMAIL INVALID: " + _Email + "."; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                }
                else if (_Failure.Error == PlayFabErrorCode.InvalidUsernameOrPassword || _Failure.Error == PlayFabErrorCode.InvalidPassword)
                {
                    returnMsg = "(SERVER) USERNAME/PASSWORD INVALID: " + _UserName + "."; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                }
                else if (_Failure.Error == PlayFabErrorCode.EmailAddressNotAvailableUseIdentityProvider)
                {
                    returnMsg = "(SERVER) REGISTRATION PROBLEM (3): " + _UserName + ". CONTACT SELLATRO FOR FURTHER DETAILS"; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                }
                else
                {
                    // The <br> markup in this message is meant for a rich-text display, not for
                    // plain log output.
                    returnMsg = "(SERVER) REGISTRATION RETURNED AN UNKNOWN ERROR<br>DETAILS:<br>" + _Failure.ErrorMessage; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                }
            });
        }

        /// <summary>
        /// Logs in with username and password as a waitable object, for use with yield in a
        /// coroutine. The constructor does all the work, so creating one starts the login. On
        /// success it sets the same flags, user id and listener notifications as RegisterUser, then
        /// clears _InProgress after the callback.
        /// </summary>
        public class WaitForAuthentication : CS_Globals.WaitTillFinishedBase
        {
            public WaitForAuthentication(string _UserName, string _Password, UnityAction<bool, string> _Finished)
            {
                // Set before any check, and cleared on every exit path, including each PlayFab
                // callback.
                _InProgress = true;

                // Both flags are cleared before the checks, so even a rejected attempt leaves the
                // session unauthenticated until a login succeeds.
                CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated = false;
                CS_GlobalNetworking.GlobalNetworkingInstance.IsCloudServerAccessible = false;
                // Fails at once without a network call when the internet or the game server is
                // unreachable.
                if (!CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer)
                {
                    string returnMsg = "YOU ARE NOT CONNECTED TO THE INTERNET"; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                    _InProgress = false;
                }
                else if (string.IsNullOrEmpty(_UserName) || string.IsNullOrEmpty(_Password))
                {
                    string returnMsg = "INVALID CREDENTIALS"; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                    _InProgress = false;
                }
                else if (CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated)
                {
                    string returnMsg = "ALREADY AUTHENTICATED: " + _UserName; CS_DebugModule.Info(returnMsg);
                    _Finished?.Invoke(true, returnMsg);
                    _InProgress = false;
                }
                else
                {
                    // Sends only title, username and password. Email login is not used here.
                    var request = new LoginWithPlayFabRequest()
                    {
                        TitleId = CS_Globals.TitleID,
                        Username = _UserName,
                        Password = _Password
                    };
                    //INVOKE ON MAIN NETWORK THREAD
                    PlayFabClientAPI.LoginWithPlayFab(request, (_Success) =>
                    {
                        // As after registration, records the client version in private user data
                        // and ignores whether that write works.
                        var dataRequest = new UpdateUserDataRequest
                        {
                            Permission = UserDataPermission.Private,
                            Data = new Dictionary<string, string>() { { "UGMVersion", CS_Globals.GetVersionNumber() } }
                        };
                        PlayFabClientAPI.UpdateUserData(dataRequest, (_DataSuccess) => { }, (_DataFailure) => { });
                        // Sets the session as authenticated and stores the PlayFabId before
                        // notifying the listeners, so they read the new state.
                        CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated = true;
                        CS_GlobalNetworking.GlobalNetworkingInstance.IsCloudServerAccessible = true;
                        CS_GlobalNetworking.GlobalNetworkingInstance.UserID = _Success.PlayFabId;
                        CS_CurrentGameState.CurrentGameStateInstance.HandleCloudIsAvailable(); //Hand over to the visual element now online is available
                        CS_CurrentGameState.CurrentGameStateInstance.HandleCloudIsAuthenticated(); //Hand over to the visual element now online is authenticated
                        CS_GlobalNetworking.GlobalNetworkingInstance.HandleCloudIsAvailable(); //Hand over to the visual element now online is available
                        CS_GlobalNetworking.GlobalNetworkingInstance.HandleCloudIsAuthenticated(); //Hand over to the visual element now online is authenticated

                        string returnMsg = "(SERVER) AUTHORISED SUCCESSFULLY: " + _UserName; CS_DebugModule.Info(returnMsg);
                        // The callback runs before _InProgress is cleared, so _Finished has seen
                        // the result before the wait ends.
                        _Finished?.Invoke(true, returnMsg);
                        _InProgress = false;
                    },
                    (_Failure) =>
                    {
                        string returnMsg;
                        // Only the wrong-credentials and temporarily-unavailable codes get their
                        // own text. Every other code includes the server's error message after
                        // <br> breaks.
                        if (_Failure.Error == PlayFabErrorCode.InvalidUsernameOrPassword) returnMsg = "(SERVER) Username and Password combination do not match or the account doesn't exist for " + _UserName;
                        else if (_Failure.Error == PlayFabErrorCode.TemporarilyUnavailable) returnMsg = "(SERVER) There is a problem signing you in. Try again in a few minutes for " + _UserName;
                        else returnMsg = "(SERVER) Unknown authorisation error." + _UserName + "<br>DETAILS:<br>" + _Failure.ErrorMessage;
                        CS_DebugModule.Warning(returnMsg);
                        _Finished?.Invoke(false, returnMsg);
                        // Cleared after every failure path too, so a coroutine waiting on a failed
                        // login still continues.
                        _InProgress = false;
                    });
                }
            }
        }

        //SEND ACCOUNT RECOVERY EMAIL
        //Expect callbacks Action<bool, string> = (Success, Message)
        public void SendAccountRecoveryEmail(bool _RecoveryMode, string _Email, UnityAction<bool, string> _Finished)
        {
            // Unlike register and login, this leaves the authentication flags alone. Sending a
            // recovery email needs no signed-in session.
            if (!CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer)
            {
                string returnMsg = "YOU ARE NOT CONNECTED TO THE INTERNET"; CS_DebugModule.Warning(returnMsg);
                _Finished?.Invoke(false, returnMsg);
                return;
            }
            // Only checks that the email is not empty. Whether it belongs to an account is decided
            // by the server.
            if (string.IsNullOrEmpty(_Email))
            {
                string returnMsg = "INVALID EMAIL"; CS_DebugModule.Warning(returnMsg);
                _Finished?.Invoke(false, returnMsg);
                return;
            }
            // The request holds only the title id and the email address.
            var request = new SendAccountRecoveryEmailRequest
            {
                TitleId = CS_Globals.TitleID,
                Email = _Email
            };
            //INVOKE ON MAIN NETWORK THREAD
            PlayFabClientAPI.SendAccountRecoveryEmail(request, (_Success) =>
            {
                // Success means PlayFab accepted the request. The message only echoes the address
                // it was sent to.
                string returnMsg = "(SERVER) RECOVERY EMAIL SENT TO: " + _Email; CS_DebugModule.Info(returnMsg);
                _Finished?.Invoke(true, returnMsg);
             },
            (_Failure) =>
            {
                string returnMsg;
                // Every failure branch reports false. Codes not listed fall to the last branch,
                // which includes the server's error text.
                if (_Failure.Error == PlayFabErrorCode.EmailRecipientBlacklisted)
                {
                    returnMsg = "(SERVER) EMAIL ADDRESS: " + _Email + " HAS BEEN BLACKLISTED"; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                }
                else if (_Failure.Error == PlayFabErrorCode.InvalidEmailAddress)
                {
                    returnMsg = "(SERVER) EMAIL ADDRESS: " + _Email + " HAS BEEN BLACKLISTED"; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                }
                else if (_Failure.Error == PlayFabErrorCode.InvalidEmailOrPassword)
                {
                    returnMsg = "(SERVER) EMAIL ADDRESS: " + _Email + " HAS BEEN BLACKLISTED"; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                }
                else if (_Failure.Error == PlayFabErrorCode.SmtpServerAuthenticationError)
                {
                    returnMsg = "(SERVER) SERVER PROBLEM: " + _Email + ". SMTP SERVER IS INACTIVE"; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                }
                else
                {
                    // Unknown codes append the server's own message after <br> breaks, the same
                    // layout as the other handlers.
                    returnMsg = "(SERVER) RECOVERY RETURNED AN UNKNOWN ERROR<br>DETAILS:<br>" + _Failure.ErrorMessage; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                }
            });
        }

        #endregion

        #region LEVEL CHECKIN

        //GET PLAYER LEVEL ON SERVER
        //Invoked from IEnumerator FullLoginAndPackReIndex()
        //Expect callbacks Action<bool, string> = (Level, Message)
        public class WaitForGetLevel : CS_Globals.WaitTillFinishedBase
        {
            /// <summary>
            /// Asks the cloud script function "GetLevel" for the player's subscription level. It
            /// stores the level in CS_Globals.SubMode and keeps a copy in ObscuredPrefs. Callers
            /// pass null when only the stored state matters, as FullLoginAndPackReIndex does.
            /// </summary>
            public WaitForGetLevel(UnityAction<bool, string> _Finished)
            {
                _InProgress = true;
                // With no login or no connection, no request is made. SubMode drops to the free
                // level only when offline mode is unavailable, so an install that allows offline
                // play keeps the level it had.
                if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer)
                {
                    if (!CS_GlobalData.GlobalDataInstance.OfflineModeAvailable) CS_Globals.SubMode = CS_GlobalConst.___SUBMODE_FREE__;
                    string returnMsg = "SUBSCRIPTION LEVEL NOT RETRIEVED: (<color=red>PLAYER NOT AUTHENTICATED</color>)"; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                    _InProgress = false;
                }
                else
                {
                    // The function takes no parameter. The server works out the level for the
                    // player whose session made the call.
                    var request = new ExecuteCloudScriptRequest()
                    {
                        FunctionName = "GetLevel", // Arbitrary function name (must exist in your uploaded cloud.js file)
                    };

                    PlayFabClientAPI.ExecuteCloudScript(request, (_Success) =>
                    {
                        string returnMsg;
                        // The result must be non-null and its text must parse as an integer. For
                        // example, a result of 2 passes and sets SubMode to 2, while null or a
                        // non-numeric result takes the else branch.
                        if (_Success.FunctionResult != null && int.TryParse(_Success.FunctionResult.ToString(), out int _))
                        {
                            // The tampered-prefs flag overrides a valid server answer. SubMode
                            // becomes free whether or not offline mode is available, and nothing
                            // is written to prefs.
                            if (CS_Globals.PrefsHacked)
                            {
                                CS_Globals.SubMode = CS_GlobalConst.___SUBMODE_FREE__;
                                returnMsg = "SUBSCRIPTION LEVEL NOT RETRIEVED: (<color=red>PLAYER PREFS HACKED</color>)"; CS_DebugModule.Warning(returnMsg);
                                _Finished?.Invoke(false, returnMsg);
                            }
                            else
                            {
                                CS_Globals.SubMode = int.Parse(_Success.FunctionResult.ToString());
                                // Saves the time of this successful check, as DateTime.ToBinary,
                                // and the level into ObscuredPrefs. The level is written after
                                // SubMode is set, so both hold the same value.
                                ObscuredPrefs.SetLong(CS_GlobalConst.__USERLASTDATEPREFSKEY__, DateTime.Now.ToBinary());
                                ObscuredPrefs.SetInt(CS_GlobalConst.__USERSUBMODEPREFSKEY__, CS_Globals.SubMode);
                                returnMsg = string.Format("SUBSCRIPTION LEVEL RETRIEVED: (<color=green>{0}</color>)", CS_Globals.SubMode); CS_DebugModule.Info(returnMsg);
                                _Finished?.Invoke(true, returnMsg);
                            }
                        }
                        else
                        {
                            // Follows the same rule as the not-authenticated path: free only when
                            // offline mode is unavailable.
                            if (!CS_GlobalData.GlobalDataInstance.OfflineModeAvailable) { CS_Globals.SubMode = CS_GlobalConst.___SUBMODE_FREE__; }
                            returnMsg = "SUBSCRIPTION LEVEL NOT RETRIEVED: (<color=red>LEVEL COULDN'T BE FOUND</color>)"; CS_DebugModule.Warning(returnMsg);
                            _Finished?.Invoke(false, returnMsg);
                        }
                        // Cleared once after either branch, so every success-callback path ends
                        // the wait.
                        _InProgress = false;
                    },
                    (_Failure) =>
                    {
                        // A failed call is treated like a missing level: SubMode changes only when
                        // offline mode is unavailable.
                        if (!CS_GlobalData.GlobalDataInstance.OfflineModeAvailable) { CS_Globals.SubMode = CS_GlobalConst.___SUBMODE_FREE__; }
                        string returnMsg = "SUBSCRIPTION LEVEL NOT RETRIEVED: (<color=red>CLOUD SCRIPT FAILURE</color>)"; CS_DebugModule.Warning(returnMsg);
                        _Finished?.Invoke(false, returnMsg);
                        _InProgress = false;
                    });
                }
            }
        }

        #endregion
        #region UGMs

        //GET UGM DETAILS ON SERVER
        //Invoked from CS_Room_UGM
        //Expect callbacks Action<bool, string> = (Level, Message)
        public class WaitForGetGMDetails : CS_Globals.WaitTillFinishedBase
        {
            /// <summary>
            /// Fetches the player's GM server, channel and player limit from the cloud function
            /// "GetGMDetails" into CS_Globals. The callback is optional and defaults to null.
            /// </summary>
            public WaitForGetGMDetails(UnityAction<bool, string> _Finished = null)
            {
                _InProgress = true;
                if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer)
                {
                    CS_Globals.GMServer = ""; if (CS_Globals.GMChannel == CS_GlobalConst.___SUBMODE_FREE__) { CS_Globals.GMChannel = -1; CS_Globals.GMMaxPlayers = 0; }
                    string returnMsg = "GM DETAILS NOT RETRIEVED: (<color=red>PLAYER NOT AUTHENTICATED</color>)"; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                    _InProgress = false;
                }
                else
                {
                    var request = new ExecuteCloudScriptRequest()
                    {
                        FunctionName = "GetGMDetails", // Arbitrary function name (must exist in your uploaded cloud.js file)
                    };

                    PlayFabClientAPI.ExecuteCloudScript(request, (_Success) =>
                    {
                        string returnMsg;
                        // The as cast gives null when the result is not a JSON object, so such
                        // results go to the else branch.
                        var SS = _Success.FunctionResult as PlayFab.Json.JsonObject;
                        // Both GMChannel and GMMaxPlayers must be present and parse as integers,
                        // or nothing is applied. GMServer is optional.
                        if (SS != null && SS.TryGetValue("GMChannel", out var GMChannel) && SS.TryGetValue("GMMaxPlayers", out var GMMaxPlayers) && int.TryParse(GMChannel.ToString(), out _) && int.TryParse(GMMaxPlayers.ToString(), out _))
                        {
                            // Tampered prefs discard a valid answer and apply the no-GM values:
                            // empty server, channel -1, max 0.
                            if (CS_Globals.PrefsHacked)
                            {
                                CS_Globals.GMServer = "";
                                CS_Globals.GMChannel = -1;
                                CS_Globals.GMMaxPlayers = 0;
                                returnMsg = "GM DETAILS NOT RETRIEVED: (<color=red>PLAYER PREFS HACKED</color>)"; CS_DebugModule.Warning(returnMsg);
                                _Finished?.Invoke(false, returnMsg);
                            }
                            else
                            {
                                // If the GMServer key is absent, CS_Globals.GMServer keeps its
                                // previous value, while a null value gives "". For example,
                                // {"GMChannel":3,"GMMaxPlayers":8} sets channel 3 and max 8 and
                                // leaves the server unchanged.
                                if (SS.TryGetValue("GMServer", out var GMServer)) CS_Globals.GMServer = (GMServer != null) ? ((string)GMServer).ToString() : "";
                                CS_Globals.GMChannel = int.Parse(GMChannel.ToString());
                                CS_Globals.GMMaxPlayers = int.Parse(GMMaxPlayers.ToString());
                                returnMsg = string.Format("GM DETAILS RETRIEVED: (Server:<color=green>{0}</color> Ch:<color=green>{1}</color> Max:<color=green>{2}</color>)", CS_Globals.GMServer, CS_Globals.GMChannel, CS_Globals.GMMaxPlayers); CS_DebugModule.Info(returnMsg);
                                _Finished?.Invoke(true, returnMsg);
                            }
                        }
                        else
                        {
                            // Applies the same no-GM reset used for tampered prefs and for a
                            // failed call.
                            CS_Globals.GMServer = ""; CS_Globals.GMChannel = -1; CS_Globals.GMMaxPlayers = 0;
                            returnMsg = "GM DETAILS NOT RETRIEVED: (<color=red>GM DETAILS COULDN'T BE FOUND</color>)"; CS_DebugModule.Warning(returnMsg);
                            _Finished?.Invoke(false, returnMsg);
                        }
                        _InProgress = false;
                    },
                    (_Failure) =>
                    {
                        CS_Globals.GMServer = ""; CS_Globals.GMChannel = -1; CS_Globals.GMMaxPlayers = 0;
                        string returnMsg = "GM DETAILS NOT RETRIEVED: (<color=red>CLOUD SCRIPT FAILURE</color>)"; CS_DebugModule.Warning(returnMsg);
                        _Finished?.Invoke(false, returnMsg);
                        _InProgress = false;
                    });
                }
            }
        }

        //GET REMOTE SERVERS LIST ON SERVER
        //Invoked from CS_Pack_Multiplayer_Servers
        //Expect callbacks Action<bool, string, List<RemoteServerItems>> = (Found, Message, ServerList)
        public class WaitForGetRemoteServers : CS_Globals.WaitTillFinishedBase
        {
            /// <summary>
            /// Lists remote multiplayer servers. _PlayerServers picks the cloud function:
            /// "GetRemotePlayerServers" when true, "GetRemoteServers" otherwise. The callback
            /// always gets a list that is never null and stays empty on every failure path.
            /// </summary>
            public WaitForGetRemoteServers(bool _PlayerServers, UnityAction<bool, string, List<RemoteServerItem>> _Finished)
            {
                _InProgress = true;
                var _ReturnServers = new List<RemoteServerItem>();
                if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer)
                {
                    string returnMsg = "REMOTE SERVERS NOT RETRIEVED: (<color=red>PLAYER NOT AUTHENTICATED</color>)"; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg, _ReturnServers);
                    _InProgress = false;
                }
                else
                {
                    ExecuteCloudScriptRequest request;
                    if (_PlayerServers) request = new ExecuteCloudScriptRequest() { FunctionName = "GetRemotePlayerServers" }; // Arbitrary function name (must exist in your uploaded cloud.js file)
                    else request = new ExecuteCloudScriptRequest() { FunctionName = "GetRemoteServers" }; // Arbitrary function name (must exist in your uploaded cloud.js file)
                    PlayFabClientAPI.ExecuteCloudScript(request, (_Success) =>
                    {
                        // The result is read as a JSON object. A null result goes to the else
                        // branch, reported as an empty database.
                        if (_Success.FunctionResult != null && int.TryParse(((PlayFab.Json.JsonObject)_Success.FunctionResult).Count.ToString(), out var _))
                        {
                            // The result is keyed by index strings "0", "1" and so on, and at most
                            // min(Count, the return limit) entries are read. For example, with a
                            // count of 7 and a limit of 5, keys "0" to "4" are read; with a count
                            // of 3, keys "0" to "2".
                            int MAXUNV = (((PlayFab.Json.JsonObject)_Success.FunctionResult).Count < CS_GlobalConst.___UGM_REMOTE_SERVER_MAX_RETURN_AMOUNT___) ? ((PlayFab.Json.JsonObject)_Success.FunctionResult).Count : CS_GlobalConst.___UGM_REMOTE_SERVER_MAX_RETURN_AMOUNT___;
                            for (int c = 0; c < MAXUNV; c++)
                            {
                                // Looks each entry up by its index text, so the keys must be
                                // numbered from "0" with no gaps.
                                var SS = (PlayFab.Json.JsonObject)((PlayFab.Json.JsonObject)_Success.FunctionResult)[c.ToString()];
                                CS_PlayFabModule.RemoteServerItem AddItem = new CS_PlayFabModule.RemoteServerItem();
                                // A missing key leaves the field at its default "", and a null
                                // value also gives "".
                                if (SS.TryGetValue("Name", out var Name)) AddItem.Name = (Name != null) ? ((string)Name).ToString() : "";
                                if (SS.TryGetValue("IP", out var IP)) AddItem.IP = (IP != null) ? ((string)IP).ToString() : "";
                                if (SS.TryGetValue("Desc", out var Desc)) AddItem.Desc = (Desc != null) ? ((string)Desc).ToString() : "";

                                _ReturnServers.Add(AddItem);
                            }
                            // The reported number is the capped count actually read, not the size
                            // of the server's result.
                            string returnMsg = $"REMOTE SERVERS RETRIEVED: (<color=green>SERVER LIST RETURNED {MAXUNV} SERVERS</color>)"; CS_DebugModule.Info(returnMsg);
                            _Finished?.Invoke(true, returnMsg, _ReturnServers);
                        }
                        else
                        {
                            string returnMsg = "REMOTE SERVERS NOT RETRIEVED: (<color=red>MAIN SERVER DATABASE IS EMPTY</color>)"; CS_DebugModule.Warning(returnMsg);
                            _Finished?.Invoke(false, returnMsg, _ReturnServers);
                        }
                        _InProgress = false;
                    },
                    (_Failure) =>
                    {
                        string returnMsg = "REMOTE SERVERS NOT RETRIEVED: (<color=red>CLOUD SCRIPT FAILURE</color>)"; CS_DebugModule.Warning(returnMsg);
                        _Finished?.Invoke(false, returnMsg, _ReturnServers);
                        _InProgress = false;
                    });
                }
            }
        }

        //GET BUNDLES LIST ON SERVER
        //Expect callbacks Action<bool, string, List<BundleItem>> = (Found, Message, BundleList)
        public class WaitForGetBundles : CS_Globals.WaitTillFinishedBase
        {
            /// <summary>
            /// Lists downloadable bundles from the cloud function "GetBundles". It uses the same
            /// indexed-object layout as the remote server list and is capped by the same
            /// return-limit constant. The callback always gets a non-null list, which is empty on
            /// failure.
            /// </summary>
            public WaitForGetBundles(UnityAction<bool, string, List<BundleItem>> _Finished)
            {
                _InProgress = true;
                var _ReturnBundles = new List<BundleItem>();
                if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer)
                {
                    string returnMsg = "BUNDLES NOT RETRIEVED: (<color=red>PLAYER NOT AUTHENTICATED</color>)"; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg, _ReturnBundles);
                    _InProgress = false;
                }
                else
                {
                    var request = new ExecuteCloudScriptRequest() { FunctionName = "GetBundles" }; // Arbitrary function name (must exist in your uploaded cloud.js file)
                    PlayFabClientAPI.ExecuteCloudScript(request, (_Success) =>
                    {
                        if (_Success.FunctionResult != null && int.TryParse(((PlayFab.Json.JsonObject)_Success.FunctionResult).Count.ToString(), out var _))
                        {
                            // Reads min(Count, limit) entries. For example, 12 bundles with a
                            // limit of 10 reads keys "0" to "9".
                            int MAXUNV = (((PlayFab.Json.JsonObject)_Success.FunctionResult).Count < CS_GlobalConst.___UGM_REMOTE_SERVER_MAX_RETURN_AMOUNT___) ? ((PlayFab.Json.JsonObject)_Success.FunctionResult).Count : CS_GlobalConst.___UGM_REMOTE_SERVER_MAX_RETURN_AMOUNT___;
                            for (int c = 0; c < MAXUNV; c++)
                            {
                                var SS = (PlayFab.Json.JsonObject)((PlayFab.Json.JsonObject)_Success.FunctionResult)[c.ToString()];
                                CS_PlayFabModule.BundleItem AddItem = new CS_PlayFabModule.BundleItem();
                                // Version arrives as text and is parsed to an integer. A missing
                                // key leaves it at 0.
                                if (SS.TryGetValue("Version", out var Version)) AddItem.Version = int.Parse(Version.ToString());
                                // String fields follow one rule: a missing key leaves "" and a
                                // null value gives "".
                                if (SS.TryGetValue("BundleName", out var BundleName)) AddItem.BundleName = (BundleName != null) ? ((string)BundleName).ToString() : "";
                                if (SS.TryGetValue("Name", out var Name)) AddItem.Name = (Name != null) ? ((string)Name).ToString() : "";
                                if (SS.TryGetValue("Desc", out var Desc)) AddItem.Desc = (Desc != null) ? ((string)Desc).ToString() : "";
                                if (SS.TryGetValue("Lookup", out var Lookup)) AddItem.Lookup = (Lookup != null) ? ((string)Lookup).ToString() : "";
                                if (SS.TryGetValue("ID", out var ID)) AddItem.ID = (ID != null) ? ((string)ID).ToString() : "";
                                if (SS.TryGetValue("Status", out var Status)) AddItem.Status = (Status != null) ? ((string)Status).ToString() : "";
                                if (SS.TryGetValue("Preview", out var Preview)) AddItem.Preview = (Preview != null) ? ((string)Preview).ToString() : "";
                                if (SS.TryGetValue("BaseGameSetID", out var BaseGameSetID)) AddItem.BaseGameSetID = (BaseGameSetID != null) ? ((string)BaseGameSetID).ToString() : "";
                                if (SS.TryGetValue("Tags", out var Tags)) AddItem.Tags = (Tags != null) ? ((string)Tags).ToString() : "";

                                _ReturnBundles.Add(AddItem);
                            }
                            // The message counts the entries read after the cap.
                            string returnMsg = $"BUNDLES RETRIEVED: (<color=green>BUNDLE LIST RETURNED {MAXUNV} BUNDLES</color>)"; CS_DebugModule.Info(returnMsg);
                            _Finished?.Invoke(true, returnMsg, _ReturnBundles);
                        }
                        else
                        {
                            string returnMsg = "BUNDLES NOT RETRIEVED: (<color=red>MAIN SERVER DATABASE IS EMPTY</color>)"; CS_DebugModule.Warning(returnMsg);
                            _Finished?.Invoke(false, returnMsg, _ReturnBundles);
                        }
                        _InProgress = false;
                    },
                    (_Failure) =>
                    {
                        string returnMsg = "BUNDLES NOT RETRIEVED: (<color=red>CLOUD SCRIPT FAILURE</color>)"; CS_DebugModule.Warning(returnMsg);
                        _Finished?.Invoke(false, returnMsg, _ReturnBundles);
                        _InProgress = false;
                    });
                }
            }
        }

        #endregion
        #region REFERRALS

        //GET SERVER REFERRAL CODE INFO
        //Invoked from IEnumerator CheckAndGetReferralFromServerOrPrefs()
        //Expect callbacks Action<bool, string, string> = (Usable, Message, ReferraledPlayerID)
        public class WaitForCheckReferral : CS_Globals.WaitTillFinishedBase
        {
            /// <summary>
            /// Checks a referral code by treating it as a PlayFab username. GetAccountInfo looks up
            /// that account, and its PlayFabId goes to the callback. Every failure path passes null
            /// for the id instead.
            /// </summary>
            public WaitForCheckReferral(string _ReferralCode, UnityAction<bool, string, string> _Finished)
            {
                _InProgress = true;
                if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer)
                {
                    string returnMsg = "REFERRAL CHECK DETAILS NOT RETRIEVED: (<color=red>PLAYER NOT AUTHENTICATED</color>)"; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg, null);
                    _InProgress = false;
                }
                else
                {
                    // The blank-code check comes after the login check, so an unauthenticated
                    // caller gets the not-authenticated message even with an empty code.
                    if (string.IsNullOrEmpty(_ReferralCode))
                    {
                        string returnMsg = "REFERRAL CHECK DETAILS NOT RETRIEVED: (<color=red>REFERRAL IS BLANK</color>)"; CS_DebugModule.Warning(returnMsg);
                        _Finished?.Invoke(false, returnMsg, null);
                        _InProgress = false;
                    }
                    else
                    {
                        var request = new GetAccountInfoRequest { Username = _ReferralCode };
                        PlayFabClientAPI.GetAccountInfo(request, (_Success) =>
                        {
                            string returnMsg = "REFERRAL CHECK DETAILS RETRIEVED: (<color=green>CLOUD SCRIPT SUCCESS</color>)"; CS_DebugModule.Info(returnMsg);
                            // The third argument is the PlayFabId of the account whose username
                            // matched the code.
                            _Finished?.Invoke(true, returnMsg, _Success.AccountInfo.PlayFabId);
                            _InProgress = false;
                        },
                        (_Failure) =>
                        {
                            // Any lookup failure, including network errors, is reported as a code
                            // that doesn't exist.
                            string returnMsg = "REFERRAL CHECK DETAILS NOT RETRIEVED: (<color=red>REFERRAL CODE DOESN'T EXIST</color>)"; CS_DebugModule.Warning(returnMsg);
                            _Finished?.Invoke(false, returnMsg, null);
                            _InProgress = false;
                        });
                    }
                }
            }
        }

        //SUBMIT REFERRAL CODE INFO, DON'T SET REFERRAL IN LOCAL PLAYER PREFS
        //Invoked from IEnumerator SubmitPlayerReferralToServer()
        //Expect callbacks Action<bool, string> = (Usable, Message)
        public class WaitForSubmitReferral : CS_Globals.WaitTillFinishedBase
        {
            /// <summary>
            /// Redeems a referral code by calling the cloud function "RedeemReferral". The code is
            /// passed as the issuedRef field of an anonymous object, which becomes the function's
            /// argument.
            /// </summary>
            public WaitForSubmitReferral(string _ReferralCode, UnityAction<bool, string> _Finished)
            {
                _InProgress = true;
                if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer)
                {
                    string returnMsg = "REFERRAL DETAILS NOT RETRIEVED: (<color=red>PLAYER NOT AUTHENTICATED</color>)"; CS_DebugModule.Warning(returnMsg);
                    _Finished?.Invoke(false, returnMsg);
                    _InProgress = false;
                }
                else
                {
                    var request = new ExecuteCloudScriptRequest()
                    {
                        FunctionName = "RedeemReferral", // Arbitrary function name (must exist in your uploaded cloud.js file)
                        FunctionParameter = new { issuedRef = _ReferralCode }, // The parameter provided to your function
                    };
                    // Success is reported whenever the call itself succeeds. FunctionResult is not
                    // inspected, so the script's own verdict on the code is not checked here.
                    PlayFabClientAPI.ExecuteCloudScript(request, (_Success) =>
                    {
                        string returnMsg = "REFERRAL DETAILS RETRIEVED: (<color=green>CLOUD SCRIPT SUCCESS</color>)"; CS_DebugModule.Info(returnMsg);
                        _Finished?.Invoke(true, returnMsg);
                        _InProgress = false;
                    },
                    (_Failure) =>
                    {
                        // Only a failed call reaches this handler and reports false.
                        string returnMsg = "REFERRAL DETAILS NOT RETRIEVED: (<color=red>CLOUD SCRIPT FAILURE</color>)"; CS_DebugModule.Warning(returnMsg);
                        _Finished?.Invoke(false, returnMsg);
                        _InProgress = false;
                    });
                }
            }
        }

        #endregion
        #region SYSTEM

        //RESET SERVICE IN CASE OF SERIOUS ERROR
        public void ResetService()
        {
        }

        /// <summary>
        /// Ends the signed-in state for this session only; the saved login stays, so the next login can use it.
        /// </summary>
        public void TemporarilyLogout()
        {
            // Only the authentication flag and the user id change. IsCloudServerAccessible stays
            // as it is, and none of the Handle notifications run. The id becomes the text "Not
            // Authenticated", not null or empty.
            CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated = false;
            CS_GlobalNetworking.GlobalNetworkingInstance.UserID = "Not Authenticated";
        }

        #endregion

        /// <summary>
        /// One entry of the remote server list. Fields start as "" so that keys missing from the
        /// cloud result read as empty strings.
        /// </summary>
        public class RemoteServerItem
        {
            public string Name = "";
            public string IP = "";
            public string Desc = "";
        }

        /// <summary>
        /// One entry of the bundle list. Version starts at 0 and every string at "", and these
        /// defaults stay when the cloud entry lacks that key.
        /// </summary>
        public class BundleItem
        {
            public int Version = 0;
            public string BundleName = "";
            public string Name = "";
            public string Desc = "";
            public string Lookup = "";
            public string ID = "";
            public string Status = "";
            public string Preview = "";
            public string BaseGameSetID = "";
            public string Tags = "";
        }
    }
}
