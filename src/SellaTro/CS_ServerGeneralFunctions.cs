/*
 * Relays game-master and player actions between networked clients. Each public sender packs its
 * arguments with a BinaryWriter into a byte array, or passes them as typed values, and sends them
 * through tno.Send to a named RFC. The matching private handler on the receiving client reads the
 * fields back in the same order and acts locally: it shows dialogs, changes scenes, plays audio,
 * merges records into the shared CS_GlobalNetworking.ConnectedPlayersList, or imports character
 * files to disk. One instance is kept in a static field, and the IsListening flag gates every
 * sender and receiver. Handlers that load assets, unpack files or wait for syncing hand the work
 * to coroutines.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    [RequireComponent(typeof(TNet.TNObject))]
    public class CS_ServerGeneralFunctions : TNet.TNBehaviour
    {
        /// <summary>
        /// Static handle that the rest of the program uses to reach this component. It is set by
        /// the first Awake and is not cleared here. The quick-reply callbacks below send their
        /// replies through this handle.
        /// </summary>
        public static CS_ServerGeneralFunctions ServerGeneralFunctionsInstance;

        /// <summary>
        /// Optional spectator view. When it is assigned, LoadPlayerDataASync pushes every merged
        /// player record to it; when it is null, that step is skipped.
        /// </summary>
        public CS_SpectatorLayout SpectatorLayout = null;
        /// <summary>
        /// Master switch checked at the top of every sender, receiver and coroutine. While it is
        /// false, outgoing calls send nothing and incoming RFCs return before reading their
        /// payload, so their messages are lost, not queued.
        /// </summary>
        public bool IsListening = true;

        /// <summary>
        /// Called on the Awake () event. Use instead of Awake ().
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // Keeps the first instance as the singleton. Any later copy destroys its whole
            // GameObject, so other components that must survive should not share that object.
            if (ServerGeneralFunctionsInstance == null) ServerGeneralFunctionsInstance = this;
            else if (ServerGeneralFunctionsInstance != this) Destroy(gameObject);
        }

        #region Admin Functions
        /// <summary>
        /// Receiver for SendSceneChangeFromGM. The payload is a single length-prefixed string from
        /// BinaryWriter, so it must be read with exactly one ReadString.
        /// </summary>
        [TNet.RFC]
        private void _TNSendSceneChangeFromGM(byte[] _SceneChangeData)
        {
            if (!IsListening) return;
            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream(_SceneChangeData))
            using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_MemoryStream))
            {
                string _SceneToLoad = _BinaryReader.ReadString();
                _BinaryReader.Close();

                CS_DebugModule.NetworkInfo("Scene Change Received");

                // Loads the named scene on this client with a fast fade-in. The sender sends to
                // Others, so its own scene does not change.
                CS_SceneLoader.SceneLoaderInstance.LoadScene(_SceneToLoad, CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            }
        }

        /// <summary>
        /// Asks every other client to load the scene named by _Scene. The calling client stays
        /// where it is.
        /// </summary>
        public void SendSceneChangeFromGM(string _Scene)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Scene Change Sent");

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream())
            using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_MemoryStream))
            {
                _BinaryWriter.Write(_Scene);

                _MemoryStream.Flush();
                // The RFC is addressed by nameof, so renaming the handler keeps sender and
                // receiver matched. ToArray copies the written bytes out of the stream before the
                // using blocks dispose it.
                tno.Send(nameof(_TNSendSceneChangeFromGM), TNet.Target.Others, _MemoryStream.ToArray());
                _BinaryWriter.Close();
            }
        }

        /// <summary>
        /// Receiver for SendGlobalMessageFromGM. The field order is message text, larger-scroller
        /// flag, then quick-reply flag, and it must mirror the writes in the sender.
        /// </summary>
        [TNet.RFC]
        private void _TNSendGlobalMessageFromGM(byte[] _MessasgeData)
        {
            if (!IsListening) return;

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream(_MessasgeData))
            using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_MemoryStream))
            {
                string _Message = _BinaryReader.ReadString();
                bool _LargerScroller = _BinaryReader.ReadBoolean();
                bool _AllowQuickReply = _BinaryReader.ReadBoolean();

                _BinaryReader.Close();

                CS_DebugModule.NetworkInfo("Direct Message Received");

                // Spectator clients get a button-less information box or scroller, so the
                // quick-reply flag has no effect there.
                if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Spectator)
                {
                    if (_LargerScroller) CS_DialogModule.DialogController.DisplayInformationScroller(_Message);
                    else CS_DialogModule.DialogController.DisplayInformationBox(_Message);
                }
                else
                {
                    ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Message Received", _Message);
                    if (_AllowQuickReply)
                    {
                        // Quick Reply opens an input dialog. The text typed before pressing Send
                        // Response arrives as x, is placed above the quoted original message, and
                        // goes to the host through DirectMessageToGM.
                        _ModalPanelDetails.Button1Details = new EventButtonDetails("Quick Reply To GM", () =>
                        {
                            // The arguments by position are: larger scroller true, use character
                            // name true, no character picker, forced sender ID "GM", quick reply
                            // allowed. DirectMessageToGM searches MyPlayers for a character whose
                            // unique ID equals "GM" and falls back to CurrentCharacter when none
                            // matches.
                            CS_DialogModule.DialogController.GetInput(new ModalPanelDetails("Enter Your Response", "") { Button1Details = new EventButtonDetails("Cancel", () => { }), Button2Details = new EventButtonDetails("Send Response", () => { }, (string x) => { ServerGeneralFunctionsInstance.DirectMessageToGM(string.Format("{0}<br><br><size=12><b>Original Message:</b></size><br>{1}", x, _Message), true, true, false, "GM", true); }) }, true);
                        });
                    }
                    // The Close button has an empty action; the dialog only dismisses the panel.
                    _ModalPanelDetails.Button2Details = new EventButtonDetails("Close", () => { });

                    // The larger-scroller flag chooses between the scroller variant and the
                    // standard question box; both show the same buttons.
                    if (_LargerScroller) CS_DialogModule.DialogController.AskQuestionScroller(_ModalPanelDetails);
                    else CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails);
                }
            }
        }

        /// <summary>
        /// Broadcasts to every other client. The rich-text header is added here, so receivers
        /// display the text as it arrives. Quick reply is on by default.
        /// </summary>
        public void SendGlobalMessageFromGM(string _Message, bool _LargerScroller = false, bool _AllowQuickReply = true)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Direct Message Sent");

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream())
            using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_MemoryStream))
            {
                _BinaryWriter.Write(string.Format("<size=12><b>Global Message from GM:</b></size><br>{0}", _Message));
                _BinaryWriter.Write(_LargerScroller);
                _BinaryWriter.Write(_AllowQuickReply);

                _MemoryStream.Flush();
                tno.Send(nameof(_TNSendGlobalMessageFromGM), TNet.Target.Others, _MemoryStream.ToArray());
                _BinaryWriter.Close();
            }
        }

        /// <summary>
        /// Receiver for DirectMessageToPlayer. It reads six fields in fixed order: message, larger
        /// scroller, quick reply, sender TNet player ID as Int32, sender character ID string, and
        /// the display-if-spectator flag.
        /// </summary>
        [TNet.RFC]
        private void _TNDirectMessageToPlayer(byte[] _MessasgeData)
        {
            if (!IsListening) return;

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream(_MessasgeData))
            using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_MemoryStream))
            {
                string _Message = _BinaryReader.ReadString();
                bool _LargerScroller = _BinaryReader.ReadBoolean();
                bool _AllowQuickReply = _BinaryReader.ReadBoolean();
                int _SenderNetworkID = _BinaryReader.ReadInt32();
                string _SenderUniqueCharID = _BinaryReader.ReadString();
                bool _DisplayIfSpectatorOpen = _BinaryReader.ReadBoolean();

                _BinaryReader.Close();

                CS_DebugModule.NetworkInfo("Direct Message To Player Received");

                // A client in spectator mode shows the text only when the sender set
                // _DisplayIfSpectatorOpen, and then as a plain box without reply buttons.
                if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Spectator)
                {
                    if (_DisplayIfSpectatorOpen)
                    {
                        if (_LargerScroller) CS_DialogModule.DialogController.DisplayInformationScroller(_Message);
                        else CS_DialogModule.DialogController.DisplayInformationBox(_Message);
                    }
                }
                else if(_DisplayIfSpectatorOpen || CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance.SpectatorLayout == null)
                {
                    // Other clients show the modal when the flag is set or when
                    // CS_ServerSpectatorFunctions has no spectator layout. This local name is used
                    // as the sender name on replies.
                    string _FromCharacter;
                    // The host gets an empty name, which DirectMessageToPlayer turns into "GM". A
                    // client with a character sheet uses the character name, and any other client
                    // uses the broadcast name from its settings.
                    if (CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection == CS_GlobalCollections.ENUM_NetworkType.Host) _FromCharacter = "";
                    else if (CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter != null && CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet != null) _FromCharacter = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet.CharacterName;
                    else _FromCharacter = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName;
                    ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Message Received", _Message);
                    if (_AllowQuickReply)
                    {
                        _ModalPanelDetails.Button1Details = new EventButtonDetails("Quick Reply", () =>
                        {
                            // The reply goes back to the original sender by player ID and by the
                            // character ID carried in the payload, so the header names that
                            // character. Large display, quick reply and spectator display are all
                            // forced on for the reply.
                            CS_DialogModule.DialogController.GetInput(new ModalPanelDetails("Enter Your Response", "") { Button1Details = new EventButtonDetails("Cancel", () => { }), Button2Details = new EventButtonDetails("Send Response", () => { }, (string x) => { ServerGeneralFunctionsInstance.DirectMessageToPlayer(_SenderNetworkID, _SenderUniqueCharID, string.Format("{0}<br><br><size=12><b>Original Message:</b></size><br>{1}", x, _Message), true, _FromCharacter, true, true); }) }, true);
                        });
                    }
                    _ModalPanelDetails.Button2Details = new EventButtonDetails("Close", () => { });

                    if (_LargerScroller) CS_DialogModule.DialogController.AskQuestionScroller(_ModalPanelDetails);
                    else CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails);
                }
            }
        }

        /// <summary>
        /// Sends only if TNet still knows _PlayerID; an unknown ID returns without sending or
        /// logging. The recipient name appears in the header only when _CharacterUniqueID matches
        /// an entry in ConnectedPlayersList.
        /// </summary>
        public void DirectMessageToPlayer(int _PlayerID, string _CharacterUniqueID = null, string _MessageString = "", bool _LargerScroller = false, string _FromCharacter = null, bool _AllowQuickReply = true, bool _DisplayIfSpectatorOpen = true)
        {
            if (!IsListening) return;

            if (TNet.TNManager.GetPlayer(_PlayerID) != null)
            {
                CS_DebugModule.NetworkInfo("Direct Message To Player Sent");

                using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream())
                using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_MemoryStream))
                {
                    // A null or empty sender name is shown as "GM".
                    if (string.IsNullOrEmpty(_FromCharacter)) _FromCharacter = "GM";
                    bool _FoundFrom = false;
                    // This field carries the sender's character unique ID, or the broadcast name
                    // when the client has no current character, or an empty string on the host.
                    // The receiver uses it as the character ID to reply to.
                    string _FromNetworkID = "";
                    if (CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection == CS_GlobalCollections.ENUM_NetworkType.Host) _FromNetworkID = "";
                    else if (CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter != null) _FromNetworkID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                    else _FromNetworkID = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName;

                    // Example: if _CharacterUniqueID "char_x" matches a player whose sheet is
                    // named Ana and the sender is "GM", the header reads "Private Message from GM
                    // to Ana:". With no match, _FoundFrom stays false and the shorter header
                    // without a recipient is written instead.
                    if (!string.IsNullOrEmpty(_CharacterUniqueID))
                    {
                        for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; i++)
                        {
                            if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterUniqueID == _CharacterUniqueID)
                            {
                                _BinaryWriter.Write(string.Format("<size=12><b>Private Message from {0} to {1}:</b></size><br>{2}", _FromCharacter, CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterSheet.CharacterName, _MessageString));
                                _FoundFrom = true;
                                break;
                            }
                        }
                    }

                    if (!_FoundFrom) _BinaryWriter.Write(string.Format("<size=12><b>Private Message from {0}:</b></size><br>{1}", _FromCharacter, _MessageString));
                    // The rest of the payload follows the order the receiver reads: the two flags,
                    // this client's TNet player ID, the sender character ID, then the spectator
                    // flag.
                    _BinaryWriter.Write(_LargerScroller);
                    _BinaryWriter.Write(_AllowQuickReply);
                    _BinaryWriter.Write(TNet.TNManager.playerID);
                    _BinaryWriter.Write(_FromNetworkID);
                    _BinaryWriter.Write(_DisplayIfSpectatorOpen);

                    _MemoryStream.Flush();
                    // Sent to one player ID, not to a Target group, so only that client runs the
                    // handler.
                    tno.Send(nameof(_TNDirectMessageToPlayer), _PlayerID, _MemoryStream.ToArray());
                    _BinaryWriter.Close();
                }
            }
        }

        /// <summary>
        /// Host-side receiver for DirectMessageToGM. It reads the message, larger scroller, quick
        /// reply, sender player ID and sender character ID. Unlike the player handler, it shows the
        /// modal whatever the game mode.
        /// </summary>
        [TNet.RFC]
        private void _TNDirectMessageToGM(byte[] _MessasgeData)
        {
            if (!IsListening) return;

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream(_MessasgeData))
            using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_MemoryStream))
            {
                string _Message = _BinaryReader.ReadString();
                bool _LargerScroller = _BinaryReader.ReadBoolean();
                bool _AllowQuickReply = _BinaryReader.ReadBoolean();
                int _SenderNetworkID = _BinaryReader.ReadInt32();
                string _SenderUniqueCharID = _BinaryReader.ReadString();

                _BinaryReader.Close();

                CS_DebugModule.NetworkInfo("Direct Message To GM Received");

                ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Message Received", _Message);
                if (_AllowQuickReply)
                {
                    _ModalPanelDetails.Button1Details = new EventButtonDetails("Quick Reply To Player", () =>
                    {
                        // On reply, the host works out its own display name with the same
                        // three-way rule as the player-side handler. It then answers the sender's
                        // player ID and character ID through DirectMessageToPlayer, quoting the
                        // original text beneath the response.
                        CS_DialogModule.DialogController.GetInput(new ModalPanelDetails("Enter Your Response", "") { Button1Details = new EventButtonDetails("Cancel", () => { }), Button2Details = new EventButtonDetails("Send Response", () => { }, (string x) => { string _FromCharacter; if (CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection == CS_GlobalCollections.ENUM_NetworkType.Host) _FromCharacter = ""; else if (CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter != null && CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet != null) _FromCharacter = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet.CharacterName; else _FromCharacter = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName; ServerGeneralFunctionsInstance.DirectMessageToPlayer(_SenderNetworkID, _SenderUniqueCharID, string.Format("{0}<br><br><size=12><b>Original Message:</b></size><br>{1}", x, _Message), true, _FromCharacter, true, true); }) }, true);
                    });
                }
                _ModalPanelDetails.Button2Details = new EventButtonDetails("Close", () => { });

                if (_LargerScroller) CS_DialogModule.DialogController.AskQuestionScroller(_ModalPanelDetails);
                else CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails);
            }
        }

        /// <summary>
        /// Sends a message to the host. A character picker appears only when no sender ID is
        /// forced, _ChooseCharacterForResponse is true and this client controls more than one
        /// character. Otherwise the sender is the forced character from MyPlayers, falling back to
        /// CurrentCharacter.
        /// </summary>
        public void DirectMessageToGM(string _Message, bool _LargerScroller, bool _UseCharacterName, bool _ChooseCharacterForResponse, string _ForceFromCharacterUniqueID = null, bool _AllowQuickReply = true)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Direct Message To GM Sent");
            if (string.IsNullOrEmpty(_ForceFromCharacterUniqueID) && _ChooseCharacterForResponse && CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count > 1)
            {
                // The send happens inside the OK callback and uses the first selected character
                // for the header. An empty selection or Cancel sends nothing. The sender character
                // ID written to the payload is still CurrentCharacter's, not the picked
                // character's.
                CS_DialogGameModule.DialogController.CharacterLocalMultiSelectDialog(new ModalPanelDetails<UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>>("Who is the message from?", "Who is the message from?") { Button1Details = new EventButtonDetails<UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>>("Cancel", (x) => {}), Button2Details = new EventButtonDetails<UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>>("OK", (x) => { if (x.Count > 0) { using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream()) using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_MemoryStream)) {  if (_UseCharacterName && x[0] != null && x[0].CharacterSheet != null) _BinaryWriter.Write(string.Format("<size=12><b>Message from {0} ({1}):</b></size><br>{2}", x[0].CharacterSheet.CharacterName, CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName, _Message)); else _BinaryWriter.Write(string.Format("<size=12><b>Message from {0}:</b></size><br>{1}", CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName, _Message)); _BinaryWriter.Write(_LargerScroller); _BinaryWriter.Write(_AllowQuickReply); _BinaryWriter.Write(TNet.TNManager.playerID); _BinaryWriter.Write(CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter != null && !string.IsNullOrEmpty(CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID) ? CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID : ""); _MemoryStream.Flush(); tno.Send(nameof(_TNDirectMessageToGM), TNet.Target.Host, _MemoryStream.ToArray()); _BinaryWriter.Close(); } } }) }, false);
            }
            else
            {
                CS_ConnectedPlayerData _TargetPlayerData = null;

                if (!string.IsNullOrEmpty(_ForceFromCharacterUniqueID))
                {
                    for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count; i++)
                    {
                        if (CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers[i].CharacterUniqueID == _ForceFromCharacterUniqueID)
                        {
                            _TargetPlayerData = CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers[i];
                            break;
                        }
                    }
                }
                // Covers both an unmatched forced ID and no forced ID: both use the current
                // character.
                if (_TargetPlayerData == null) _TargetPlayerData = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter;

                using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream())
                using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_MemoryStream))
                {
                    // With a character sheet available, the header shows the character name
                    // followed by the broadcast name; otherwise it shows only the broadcast name.
                    // Example: character Bren and broadcast name Sam give "Message from Bren
                    // (Sam):".
                    if (_UseCharacterName && _TargetPlayerData != null && _TargetPlayerData.CharacterSheet != null) _BinaryWriter.Write(string.Format("<size=12><b>Message from {0} ({1}):</b></size><br>{2}", _TargetPlayerData.CharacterSheet.CharacterName, CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName, _Message));
                    else _BinaryWriter.Write(string.Format("<size=12><b>Message from {0}:</b></size><br>{1}", CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName, _Message));
                    _BinaryWriter.Write(_LargerScroller);
                    _BinaryWriter.Write(_AllowQuickReply);
                    // This client's TNet player ID lets the host reply to the right connection.
                    _BinaryWriter.Write(TNet.TNManager.playerID);
                    // An empty string is written when there is no current character or its ID is
                    // empty. A host reply then uses the header without a recipient name.
                    _BinaryWriter.Write(CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter != null && !string.IsNullOrEmpty(CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID) ? CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID : "");

                    _MemoryStream.Flush();
                    // Target.Host delivers the message only to the hosting client.
                    tno.Send(nameof(_TNDirectMessageToGM), TNet.Target.Host, _MemoryStream.ToArray());
                    _BinaryWriter.Close();
                }
            }
        }

        /// <summary>
        /// Spectator-side receiver. It reads the message and the larger-scroller flag and shows a
        /// button-less information box or scroller.
        /// </summary>
        [TNet.RFC]
        private void _TNDirectMessageToSpectators(byte[] _MessasgeData)
        {
            if (!IsListening) return;

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream(_MessasgeData))
            using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_MemoryStream))
            {
                string _Message = _BinaryReader.ReadString();
                bool _LargerScroller = _BinaryReader.ReadBoolean();

                _BinaryReader.Close();

                CS_DebugModule.NetworkInfo("Direct Message To Spectators Received");

                if (_LargerScroller) CS_DialogModule.DialogController.DisplayInformationScroller(_Message);
                else CS_DialogModule.DialogController.DisplayInformationBox(_Message);
            }
        }

        /// <summary>
        /// Works like DirectMessageToGM, but sends one copy to each ConnectedPlayersList entry
        /// whose ClientType is Spectator, addressed by that entry's NetworkID. With no spectators
        /// listed, nothing is sent.
        /// </summary>
        public void DirectMessageToSpectators(string _Message, bool _LargerScroller, bool _UseCharacterName, bool _ChooseCharacterForResponse, string _ForceFromCharacterUniqueID)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Direct Message To Spectators Sent");
            if (string.IsNullOrEmpty(_ForceFromCharacterUniqueID) && _ChooseCharacterForResponse && CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count > 1)
            {
                // The OK callback loops over the spectators and builds a payload for each one. The
                // header uses the first picked character; an empty selection sends nothing.
                CS_DialogGameModule.DialogController.CharacterLocalMultiSelectDialog(new ModalPanelDetails<UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>>("Who is the message from?", "Who is the message from?") { Button1Details = new EventButtonDetails<UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>>("Cancel", (x) => { }), Button2Details = new EventButtonDetails<UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>>("OK", (x) => { if (x.Count > 0) { for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; i++) { if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator) { using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream()) using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_MemoryStream)) { if (_UseCharacterName && x[0] != null && x[0].CharacterSheet != null) _BinaryWriter.Write(string.Format("<size=12><b>Message from {0} ({1}):</b></size><br>{2}", x[0].CharacterSheet.CharacterName, CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName, _Message)); else _BinaryWriter.Write(string.Format("<size=12><b>Message from {0}:</b></size><br>{1}", CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName, _Message)); _BinaryWriter.Write(_LargerScroller); _MemoryStream.Flush(); tno.Send(nameof(_TNDirectMessageToSpectators), CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].NetworkID, _MemoryStream.ToArray()); _BinaryWriter.Close(); } } } } }) }, false);
            }
            else
            {
                // Unlike DirectMessageToGM, a forced ID that matches no local character leaves
                // this null with no fallback to CurrentCharacter, so the header then carries only
                // the broadcast name.
                CS_ConnectedPlayerData _TargetPlayerData = null;

                if (!string.IsNullOrEmpty(_ForceFromCharacterUniqueID))
                {
                    for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count; i++)
                    {
                        if (CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers[i].CharacterUniqueID == _ForceFromCharacterUniqueID)
                        {
                            _TargetPlayerData = CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers[i];
                            break;
                        }
                    }
                }
                else _TargetPlayerData = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter;

                // A fresh stream is built for every spectator; each copy holds the same header,
                // text and flag.
                for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; i++)
                {
                    if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    {
                        using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream())
                        using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_MemoryStream))
                        {
                            if (_UseCharacterName && _TargetPlayerData != null && _TargetPlayerData.CharacterSheet != null) _BinaryWriter.Write(string.Format("<size=12><b>Message from {0} ({1}):</b></size><br>{2}", _TargetPlayerData.CharacterSheet.CharacterName, CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName, _Message));
                            else _BinaryWriter.Write(string.Format("<size=12><b>Message from {0}:</b></size><br>{1}", CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName, _Message));
                            _BinaryWriter.Write(_LargerScroller);

                            _MemoryStream.Flush();
                            tno.Send(nameof(_TNDirectMessageToSpectators), CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].NetworkID, _MemoryStream.ToArray());
                            _BinaryWriter.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the kicked client. It plays the wakeup clip, disconnects, then shows a scroller
        /// whose OK button loads the main menu scene.
        /// </summary>
        [TNet.RFC]
        private void _TNKickPlayer(byte[] _KickMessasgeData)
        {
            if (!IsListening) return;

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream(_KickMessasgeData))
            using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_MemoryStream))
            {
                string _Message = _BinaryReader.ReadString();

                _BinaryReader.Close();

                CS_DebugModule.NetworkInfo("Kick Player Received");

                // Starts the SFX coroutine locally, not over the network, with the force flag set.
                // The kick sound therefore plays even when the user has turned off network sound
                // cues.
                StartCoroutine(_TNPlaySFXIEnumerator("freshinstall/ugm_core_fresh_install", "wakeup", false, 1f, true, true));

                // An empty kick reason falls back to a default sentence about the server
                // administrator.
                ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("You have been kicked from the server by admin", string.IsNullOrEmpty(_Message) ? "You have been kicked from the server by the server administrator." : _Message) { Button1Details = new EventButtonDetails("OK", () => { CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__MainMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast); }) };

                // Disconnects before the dialog is shown, so the client is already off the server
                // while the message is on screen.
                CS_GlobalNetworking.GlobalNetworkingInstance.DisconnectFromServer();

                CS_DialogModule.DialogController.AskQuestionScroller(_ModalPanelDetails);
            }
        }

        /// <summary>
        /// Runs on the host. It tells the player why, then drops the record from
        /// ConnectedPlayersList.
        /// </summary>
        public void KickPlayer(CS_ConnectedPlayerData _ConnectedPlayerData, string _Message)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Kick Player Message Sent");

            // The message is sent only if TNet still has a player with this NetworkID.
            if (TNet.TNManager.GetPlayer(_ConnectedPlayerData.NetworkID) != null)
            {
                using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream())
                using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_MemoryStream))
                {
                    _BinaryWriter.Write(_Message);

                    _MemoryStream.Flush();
                    tno.Send(nameof(_TNKickPlayer), _ConnectedPlayerData.NetworkID, _MemoryStream.ToArray());
                    _BinaryWriter.Close();
                }
            }

            // The record is removed whether or not the message went out, so entries for players
            // TNet no longer knows are still cleared.
            CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Remove(_ConnectedPlayerData);
        }
        #endregion

        #region Audio Functions
        /// <summary>
        /// Reads bundle ID, item ID, change-mode byte, loop, volume and the override flag, then
        /// passes them to a coroutine because loading the asset takes frames.
        /// </summary>
        [TNet.RFC]
        private void _TNPlayMusicTrack(byte[] _MusicInfoData)
        {
            if (!IsListening) return;

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream(_MusicInfoData))
            using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_MemoryStream))
            {
                string _BundleID = _BinaryReader.ReadString();
                string _BundleItemID = _BinaryReader.ReadString();
                // The change mode travels as a single byte, so its enum values must fit in 0–255.
                CS_GlobalCollections.ENUM_AudioChangeMode _ChangeMode = (CS_GlobalCollections.ENUM_AudioChangeMode)_BinaryReader.ReadByte();
                bool _Loop = _BinaryReader.ReadBoolean();
                float _Volume = _BinaryReader.ReadSingle();
                bool _OverrideSystemVolume = _BinaryReader.ReadBoolean();

                _BinaryReader.Close();

                StartCoroutine(_TNPlayMusicTrackIEnumerator(_BundleID, _BundleItemID, _ChangeMode, _Loop, _Volume, _OverrideSystemVolume));
            }
        }

        /// <summary>
        /// Playback happens only on the host or when the user's settings accept network sound cues;
        /// otherwise the coroutine ends without loading anything.
        /// </summary>
        private System.Collections.IEnumerator _TNPlayMusicTrackIEnumerator(string _BundleID, string _BundleItemID, CS_GlobalCollections.ENUM_AudioChangeMode _ChangeMode, bool _Loop, float _Volume, bool _OverrideSystemVolume)
        {
            if (!IsListening) yield break;

            CS_DebugModule.NetworkInfo("Play Music Track Received");

            if (CS_GlobalNetworking.GlobalNetworkingInstance.IsHosting || CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ReceiveNetworkSoundCues)
            {
                // A bundle that is registered but not yet in memory is loaded first, and then the
                // clip is loaded asynchronously by item ID. An already loaded bundle goes straight
                // to the clip load. Unregistered bundle IDs play nothing.
                if (!string.IsNullOrEmpty(_BundleID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_BundleID) && CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle == null)
                {
                    yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(_BundleID);
                    AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle.LoadAssetAsync<AudioClip>(_BundleItemID);
                    yield return _BundleRequest;
                    AudioClip _AssetBundleAudio = _BundleRequest.asset as AudioClip;
                    // A missing asset, or one that is not an AudioClip, gives null from the
                    // as-cast and is skipped without error.
                    if (_AssetBundleAudio != null) CS_GlobalAudio.GlobalAudioInstance.PlayMusic(_AssetBundleAudio, null, CS_GlobalCollections.ENUM_AudioChangeMode.CrossFade, _Loop, _Volume, _OverrideSystemVolume);
                }
                else if (CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_BundleID))
                {
                    AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle.LoadAssetAsync<AudioClip>(_BundleItemID);
                    yield return _BundleRequest;
                    AudioClip _AssetBundleAudio = _BundleRequest.asset as AudioClip;
                    if (_AssetBundleAudio != null) CS_GlobalAudio.GlobalAudioInstance.PlayMusic(_AssetBundleAudio, null, CS_GlobalCollections.ENUM_AudioChangeMode.CrossFade, _Loop, _Volume, _OverrideSystemVolume);
                }
                yield return null;
            }
        }

        /// <summary>
        /// _Target selects the audience. The writes must stay in the same order as the reads in
        /// _TNPlayMusicTrack.
        /// </summary>
        public void PlayMusicTrack(TNet.Target _Target, string _BundleID, string _BundleItemID, CS_GlobalCollections.ENUM_AudioChangeMode _ChangeMode, bool _Loop, float _Volume, bool _OverrideSystemVolume = false)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Play Music Track Sent");

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream())
            using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_MemoryStream))
            {
                _BinaryWriter.Write(_BundleID);
                _BinaryWriter.Write(_BundleItemID);
                // Cast to byte to match the ReadByte on the receiving side.
                _BinaryWriter.Write((byte)_ChangeMode);
                _BinaryWriter.Write(_Loop);
                _BinaryWriter.Write(_Volume);
                _BinaryWriter.Write(_OverrideSystemVolume);

                _MemoryStream.Flush();
                tno.Send(nameof(_TNPlayMusicTrack), _Target, _MemoryStream.ToArray());
                _BinaryWriter.Close();
            }
        }

        /// <summary>
        /// Receiver for PlaySFX. Its fields match the music track except for the change mode, plus
        /// a trailing force flag.
        /// </summary>
        [TNet.RFC]
        private void _TNPlaySFX(byte[] _SFXInfoData)
        {
            if (!IsListening) return;

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream(_SFXInfoData))
            using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_MemoryStream))
            {
                string _BundleID = _BinaryReader.ReadString();
                string _BundleItemID = _BinaryReader.ReadString();
                bool _Loop = _BinaryReader.ReadBoolean();
                float _Volume = _BinaryReader.ReadSingle();
                bool _OverrideSystemVolume = _BinaryReader.ReadBoolean();
                bool _ForcePlayEvenIfNoNetworkCues = _BinaryReader.ReadBoolean();

                _BinaryReader.Close();

                StartCoroutine(_TNPlaySFXIEnumerator(_BundleID, _BundleItemID, _Loop, _Volume, _OverrideSystemVolume, _ForcePlayEvenIfNoNetworkCues));
            }
        }

        /// <summary>
        /// Uses the same bundle-loading rules as the music coroutine. The force flag is one more
        /// way past the sound-cue setting, used by the kick notice.
        /// </summary>
        private System.Collections.IEnumerator _TNPlaySFXIEnumerator(string _BundleID, string _BundleItemID, bool _Loop, float _Volume, bool _OverrideSystemVolume, bool _ForcePlayEvenIfNoNetworkCues)
        {
            if (!IsListening) yield break;

            CS_DebugModule.NetworkInfo("Play SFX Clip Received");

            // Any one of host, cues enabled in settings, or the force flag is enough to play.
            if (CS_GlobalNetworking.GlobalNetworkingInstance.IsHosting || CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ReceiveNetworkSoundCues || _ForcePlayEvenIfNoNetworkCues)
            {
                if (!string.IsNullOrEmpty(_BundleID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_BundleID) && CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle == null)
                {
                    yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(_BundleID);
                    AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle.LoadAssetAsync<AudioClip>(_BundleItemID);
                    yield return _BundleRequest;
                    AudioClip _AssetBundleAudio = _BundleRequest.asset as AudioClip;
                    if (_AssetBundleAudio != null) CS_GlobalAudio.GlobalAudioInstance.PlaySFX(_AssetBundleAudio, null, _Loop, _Volume, _OverrideSystemVolume);
                }
                else if (CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_BundleID))
                {
                    AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle.LoadAssetAsync<AudioClip>(_BundleItemID);
                    yield return _BundleRequest;
                    AudioClip _AssetBundleAudio = _BundleRequest.asset as AudioClip;
                    if (_AssetBundleAudio != null) CS_GlobalAudio.GlobalAudioInstance.PlaySFX(_AssetBundleAudio, null, _Loop, _Volume, _OverrideSystemVolume);
                }
                yield return null;
            }
        }

        /// <summary>
        /// The force flag defaults to false, so network SFX respects each user's cue setting unless
        /// the caller overrides it.
        /// </summary>
        public void PlaySFX(TNet.Target _Target, string _BundleID, string _BundleItemID, bool _Loop, float _Volume, bool _OverrideSystemVolume = false, bool _ForcePlayEvenIfNoNetworkCues = false)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Play SFX Clip Sent");

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream())
            using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_MemoryStream))
            {
                _BinaryWriter.Write(_BundleID);
                _BinaryWriter.Write(_BundleItemID);
                _BinaryWriter.Write(_Loop);
                _BinaryWriter.Write(_Volume);
                _BinaryWriter.Write(_OverrideSystemVolume);
                _BinaryWriter.Write(_ForcePlayEvenIfNoNetworkCues);

                _MemoryStream.Flush();
                tno.Send(nameof(_TNPlaySFX), _Target, _MemoryStream.ToArray());
                _BinaryWriter.Close();
            }
        }

        /// <summary>
        /// File-based music: the clip is named by file name and PlayMusic receives a null clip. The
        /// cue check comes before the payload is read, so refused messages are never parsed.
        /// </summary>
        [TNet.RFC]
        private void _TNPlayMusicFileTrack(byte[] _MusicInfoData)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Play Music File Track Received");

            if (CS_GlobalNetworking.GlobalNetworkingInstance.IsHosting || CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ReceiveNetworkSoundCues)
            {
                using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream(_MusicInfoData))
                using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_MemoryStream))
                {
                    string _FileName = _BinaryReader.ReadString();
                    CS_GlobalCollections.ENUM_AudioChangeMode _ChangeMode = (CS_GlobalCollections.ENUM_AudioChangeMode)_BinaryReader.ReadByte();
                    bool _Loop = _BinaryReader.ReadBoolean();
                    float _Volume = _BinaryReader.ReadSingle();
                    bool _OverrideSystemVolume = _BinaryReader.ReadBoolean();

                    _BinaryReader.Close();

                    // Unlike the bundle variant, the received change mode is passed straight
                    // through to PlayMusic.
                    CS_GlobalAudio.GlobalAudioInstance.PlayMusic(null, _FileName, _ChangeMode, _Loop, _Volume, _OverrideSystemVolume);
                }
            }
        }

        /// <summary>
        /// The payload is file name, change-mode byte, loop, volume and override flag, in the order
        /// _TNPlayMusicFileTrack reads them.
        /// </summary>
        public void PlayMusicFileTrack(TNet.Target _Target, string _FileName, CS_GlobalCollections.ENUM_AudioChangeMode _ChangeMode, bool _Loop, float _Volume, bool _OverrideSystemVolume = false)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Play Music File Track Sent");

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream())
            using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_MemoryStream))
            {
                _BinaryWriter.Write(_FileName);
                _BinaryWriter.Write((byte)_ChangeMode);
                _BinaryWriter.Write(_Loop);
                _BinaryWriter.Write(_Volume);
                _BinaryWriter.Write(_OverrideSystemVolume);

                _MemoryStream.Flush();
                tno.Send(nameof(_TNPlayMusicFileTrack), _Target, _MemoryStream.ToArray());
                _BinaryWriter.Close();
            }
        }

        /// <summary>
        /// File-based SFX with the same cue check. There is no force flag here, so users who
        /// disabled cues hear nothing.
        /// </summary>
        [TNet.RFC]
        private void _TNPlaySFXFile(byte[] _SFXInfoData)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Play SFX File Clip Received");

            if (CS_GlobalNetworking.GlobalNetworkingInstance.IsHosting || CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ReceiveNetworkSoundCues)
            {
                using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream(_SFXInfoData))
                using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_MemoryStream))
                {
                    string _FileName = _BinaryReader.ReadString();
                    bool _Loop = _BinaryReader.ReadBoolean();
                    float _Volume = _BinaryReader.ReadSingle();
                    bool _OverrideSystemVolume = _BinaryReader.ReadBoolean();

                    _BinaryReader.Close();

                    CS_GlobalAudio.GlobalAudioInstance.PlaySFX(null, _FileName, _Loop, _Volume, _OverrideSystemVolume);
                }
            }
        }

        /// <summary>
        /// The payload is file name, loop, volume and override flag, matching _TNPlaySFXFile.
        /// </summary>
        public void PlaySFXFile(TNet.Target _Target, string _FileName, bool _Loop, float _Volume, bool _OverrideSystemVolume = false)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Play SFX File Clip Sent");

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream())
            using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_MemoryStream))
            {
                _BinaryWriter.Write(_FileName);
                _BinaryWriter.Write(_Loop);
                _BinaryWriter.Write(_Volume);
                _BinaryWriter.Write(_OverrideSystemVolume);

                _MemoryStream.Flush();
                tno.Send(nameof(_TNPlaySFXFile), _Target, _MemoryStream.ToArray());
                _BinaryWriter.Close();
            }
        }

        /// <summary>
        /// The receiver passes the URL and the open-URL flag to CS_UtilitiesModule.RestURL as a
        /// coroutine. It is gated by the same sound-cue setting as audio.
        /// </summary>
        [TNet.RFC]
        private void _TNRestfulURL(byte[] _URLInfoData)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Restful URL Received - Decoding...");

            if (CS_GlobalNetworking.GlobalNetworkingInstance.IsHosting || CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ReceiveNetworkSoundCues)
            {
                using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream(_URLInfoData))
                using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_MemoryStream))
                {
                    string _RestfulURL = _BinaryReader.ReadString();
                    bool _UseOpenURL = _BinaryReader.ReadBoolean();

                    CS_DebugModule.NetworkInfo("Restful URL Received: " + _RestfulURL);

                    _BinaryReader.Close();

                    StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.RestURL(_RestfulURL, _UseOpenURL));
                }
            }
        }

        /// <summary>
        /// Sends the URL and a flag that defaults to false. The URL is also written to the network
        /// log on both sides.
        /// </summary>
        public void RestfulURL(TNet.Target _Target, string _RestfulURL, bool _UseOpenURL = false)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Restful URL Sent: " + _RestfulURL);

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream())
            using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_MemoryStream))
            {
                _BinaryWriter.Write(_RestfulURL);
                _BinaryWriter.Write(_UseOpenURL);

                _MemoryStream.Flush();
                tno.Send(nameof(_TNRestfulURL), _Target, _MemoryStream.ToArray());
                _BinaryWriter.Close();
            }
        }

        /// <summary>
        /// Reads the fade time and the stop-music and stop-SFX flags and passes them straight to
        /// StopAudioWithFadeout.
        /// </summary>
        [TNet.RFC]
        private void _TNStopAudio(byte[] _BinaryData)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Stop Audio Received");

            if (CS_GlobalNetworking.GlobalNetworkingInstance.IsHosting || CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ReceiveNetworkSoundCues)
            {
                using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream(_BinaryData))
                using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_MemoryStream))
                {
                    float _FadeTime = _BinaryReader.ReadSingle();
                    bool _StopMusic = _BinaryReader.ReadBoolean();
                    bool _StopSFX = _BinaryReader.ReadBoolean();

                    _BinaryReader.Close();

                    CS_GlobalAudio.GlobalAudioInstance.StopAudioWithFadeout(_FadeTime, _StopMusic, _StopSFX);
                }
            }
        }

        /// <summary>
        /// Writes the float fade time first, then the two flags, matching _TNStopAudio.
        /// </summary>
        public void StopAudio(TNet.Target _Target, float _FadeTime, bool _StopMusic, bool _StopSFX)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Stop Audio Sent");

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream())
            using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_MemoryStream))
            {
                _BinaryWriter.Write(_FadeTime);
                _BinaryWriter.Write(_StopMusic);
                _BinaryWriter.Write(_StopSFX);

                _MemoryStream.Flush();
                tno.Send(nameof(_TNStopAudio), _Target, _MemoryStream.ToArray());
                _BinaryWriter.Close();
            }
        }

        /// <summary>
        /// Takes no payload, so the sender passes only the target. It is still subject to the cue
        /// setting on each receiver.
        /// </summary>
        [TNet.RFC]
        private void _TNPanicStopAllAudio()
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Stop Audio Received");

            if (CS_GlobalNetworking.GlobalNetworkingInstance.IsHosting || CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ReceiveNetworkSoundCues)
            {
                CS_GlobalAudio.GlobalAudioInstance.PanicStopAllAudio();
            }
        }

        /// <summary>
        /// Sends the panic stop to _Target with no extra data.
        /// </summary>
        public void PanicStopAllAudio(TNet.Target _Target)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Panic Stop Audio Sent");

            tno.Send(nameof(_TNPanicStopAllAudio), _Target);
        }
        #endregion

        #region Players
        /// <summary>
        /// Handles player records sent to the host and to peers; the merge itself runs in
        /// LoadPlayerDataASync.
        /// </summary>
        [TNet.RFC]
        private void _TNSendPlayerInfoToHost(byte[] _PlayerData, string _MainCharacterUniqueID, string[] _CharacterUniqueIDs)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Player Details To Host Received");

            StartCoroutine(LoadPlayerDataASync(_PlayerData, _MainCharacterUniqueID, _CharacterUniqueIDs));
        }

        /// <summary>
        /// The character ID array is null by default. Receivers then drop every existing entry for
        /// the sender's NetworkID before adding the new record.
        /// </summary>
        public void SendPlayerInfoToHost(byte[] _PlayerData, string _MainCharacterUniqueID = null, string[] _CharacterUniqueIDs = null)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Player Details To Host Sent");

            tno.Send(nameof(_TNSendPlayerInfoToHost), TNet.Target.Host, _PlayerData, _MainCharacterUniqueID, _CharacterUniqueIDs);
        }

        /// <summary>
        /// Reuses the host RFC, so peers merge the record with exactly the same rules as the host.
        /// </summary>
        public void SendPlayerInfoToPlayers(byte[] _PlayerData, string _MainCharacterUniqueID, string[] _CharacterUniqueIDs)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Player Details To Other Players Sent");

            tno.Send(nameof(_TNSendPlayerInfoToHost), TNet.Target.Others, _PlayerData, _MainCharacterUniqueID, _CharacterUniqueIDs);
        }

        /// <summary>
        /// Merges one serialized CS_ConnectedPlayerData into the shared list in two passes: first
        /// it prunes stale entries for the same NetworkID, then it updates or inserts the record.
        /// Afterwards it refreshes whatever views exist.
        /// </summary>
        public System.Collections.IEnumerator LoadPlayerDataASync(byte[] _PlayerData, string _MainCharacterUniqueID, string[] _CharacterUniqueIDs)
        {
            if (!IsListening) yield break;

            CS_ConnectedPlayerData _ConnectedPlayerDataNode = new CS_ConnectedPlayerData();
            _ConnectedPlayerDataNode.GetData(_PlayerData);

            while (_ConnectedPlayerDataNode == null) yield return null;
            CS_DebugModule.Debug("Received Data from player: " + _ConnectedPlayerDataNode.NetworkID.ToString());
            CS_DebugModule.Debug("More information: " + _ConnectedPlayerDataNode.CharacterUniqueID);

            // first check if the networkid is still in the list
            for (int i = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count - 1; i >= 0; i--)
            {
                // Pruning walks backwards so RemoveAt never shifts items not yet visited. An entry
                // with the sender's NetworkID is removed when no ID array came, when it has no
                // sheet, or when its character ID is not in the array. Example: sender 5 with IDs
                // [a, b] and entries (5,a) and (5,c) leaves only (5,a).
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].NetworkID == _ConnectedPlayerDataNode.NetworkID)
                {
                    if (_CharacterUniqueIDs == null) CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.RemoveAt(i);
                    else if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterSheet == null) CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.RemoveAt(i);
                    else
                    {
                        bool _Found = false;
                        foreach (string _CharacterUniqueID in _CharacterUniqueIDs)
                        {
                            if (_CharacterUniqueID == CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterUniqueID)
                            {
                                _Found = true;
                                break;
                            }
                        }

                        if (!_Found) CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.RemoveAt(i);
                    }
                }
            }

            int FoundIndex = -1;
            for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; i++)
            {
                // The update-or-insert key is NetworkID together with CharacterUniqueID. A match
                // is replaced in place, keeping list order; otherwise the record is appended.
                // Continuing the example, an incoming record for a replaces (5,a), while one for b
                // would be appended.
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].NetworkID == _ConnectedPlayerDataNode.NetworkID && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterUniqueID == _ConnectedPlayerDataNode.CharacterUniqueID)
                {
                    FoundIndex = i;
                    break;
                }
            }

            if (FoundIndex == -1)
            {
                CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Add(_ConnectedPlayerDataNode);
            }
            else CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[FoundIndex] = _ConnectedPlayerDataNode;

            // Each UI refresh runs only when its singleton exists in the current scene.
            if (CS_GamesMasterLobbyConnectedPlayerList.GamesMasterLobbyConnectedPlayerListInstance != null) CS_GamesMasterLobbyConnectedPlayerList.GamesMasterLobbyConnectedPlayerListInstance.RefreshFilter();
            if (SpectatorLayout != null) SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerDataNode.NetworkID, _ConnectedPlayerDataNode.CharacterUniqueID, _ConnectedPlayerDataNode);

            // if i'm in encounter engine, force a reload of the player list to encounter engine
            if (CS_EncounterEngine.EncounterEngineInstance != null) CS_EncounterEngine.EncounterEngineInstance.PlayerCharacterSheetHasBeenChanged(_ConnectedPlayerDataNode.CharacterUniqueID);
        }

        /// <summary>
        /// Sends every local character's record to the other clients. The ID array lists all local
        /// character IDs, so the receivers' pruning keeps this client's other characters. A
        /// character without a sheet, or a failed game set check, stops the loop and leaves later
        /// characters unsent.
        /// </summary>
        public void SendForceCharacterUpdateFromPlayer(bool _SendImage)
        {
            if (!IsListening) return;

            // The array is filled before the loop so every send carries the full set of local IDs.
            string[] _CharacterUniqueIDs = new string[CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count];
            for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count; i++) _CharacterUniqueIDs[i] = CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers[i].CharacterUniqueID;

            foreach (CS_ConnectedPlayerData _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                // Called with no not-ready send and no button, validation only compares game sets
                // and shows the mismatch dialog on failure. It runs again for each character.
                if (_ConnectedPlayerData.CharacterSheet == null || !CharacterGameSetValidation(false, null, null)) return;
                // The record is marked ready and stamped with the compatibility constant before
                // serializing, so receivers store it that way.
                _ConnectedPlayerData.IsReady = true;
                _ConnectedPlayerData.RemoteGameCompatibilityVersion = CS_Globals.__REMOTE_GAME_COMPATIBILITY_VERSION__; // This is the actual server compatibility version

                byte[] _ConnectedPlayerDataArray = _ConnectedPlayerData.GenerateData();

                // The main character ID sent is always CurrentCharacter's, whichever record is in
                // this pass.
                SendPlayerInfoToPlayers(_ConnectedPlayerDataArray, CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID, _CharacterUniqueIDs);
            }
        }

        /// <summary>
        /// Returns true only when this client has at least one character and the connected
        /// campaign's BaseGameSetID equals the first character's game set. On success it can tell
        /// the host "not ready" and shows a "Click When Ready" button. On a mismatch it hides the
        /// button and shows a dialog; with no characters it hides the button without a dialog.
        /// </summary>
        public bool CharacterGameSetValidation(bool _SendNotReady, Button _Button, TMPro.TextMeshProUGUI _ButtonText)
        {
            if (CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count > 0)
            {
                // Only the first local character's game set is compared.
                if (CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers != null && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule != null && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.BaseGameSetID == CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers[0].CharacterBaseGameSet)
                {
                    if (_SendNotReady) ServerGeneralFunctionsInstance.SendPlayerReadyToHost(TNet.TNManager.playerID, false);
                    if (_ButtonText != null)
                    {
                        _ButtonText.text = "Click When Ready";
                        _Button.gameObject.SetActive(true);
                        _Button.interactable = true;
                    }
                    return true;
                }
                else
                {
                    if (_ButtonText != null) _Button.gameObject.SetActive(false);
                    CS_DialogModule.DialogController.DisplayInformationBox("Base game Set Mismatch", "Base game set does not match your character base game set.");
                    return false;
                }
            }
            else
            {
                if (_SendNotReady) ServerGeneralFunctionsInstance.SendPlayerReadyToHost(TNet.TNManager.playerID, false);
                if (_ButtonText != null) _Button.gameObject.SetActive(false);
                return false;
            }
        }

        /// <summary>
        /// Host-side receiver. It reads the player ID as Int32, then the ready flag.
        /// </summary>
        [TNet.RFC]
        private void _TNSendPlayerReady(byte[] _BinaryData)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Player Ready/Not Ready To Host Received");

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream(_BinaryData))
            using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_MemoryStream))
            {
                int _PlayerID = _BinaryReader.ReadInt32();
                bool _IsReady = _BinaryReader.ReadBoolean();
                _BinaryReader.Close();

                StartCoroutine(LoadPlayerReadyASync(_PlayerID, _IsReady));
            }
        }

        /// <summary>
        /// The player ID is passed in rather than read here; the calls in this file pass
        /// TNManager.playerID.
        /// </summary>
        public void SendPlayerReadyToHost(int _PlayerID, bool _IsReady)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Player Ready/Not Ready To Host Sent");

            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream())
            using (System.IO.BinaryWriter _BinaryWriter = new System.IO.BinaryWriter(_MemoryStream))
            {
                _BinaryWriter.Write(_PlayerID);
                _BinaryWriter.Write(_IsReady);
                _MemoryStream.Flush();
                tno.Send(nameof(_TNSendPlayerReady), TNet.Target.Host, _MemoryStream.ToArray());
                _BinaryWriter.Close();
            }
        }

        /// <summary>
        /// Every entry for the NetworkID gets the flag, because one client can own several
        /// characters. The first match also gets the compatibility constant. The lobby list
        /// refreshes only when a match exists.
        /// </summary>
        public System.Collections.IEnumerator LoadPlayerReadyASync(int _PlayerID, bool _IsReady)
        {
            if (!IsListening) yield break;

            CS_DebugModule.Debug("Received " + (_IsReady ? "Ready" : "Not Ready") + " from player: " + _PlayerID.ToString());

            bool _AlreadyFound = false;
            for (int i = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count - 1; i >= 0; --i)
            {
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].NetworkID == _PlayerID)
                {
                    CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].IsReady = _IsReady;
                    _AlreadyFound = true;
                }
            }

            int _FoundIndex = -1;
            for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; i++)
            {
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].NetworkID == _PlayerID)
                {
                    _FoundIndex = i;
                    CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].IsReady = _IsReady;
                    CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].RemoteGameCompatibilityVersion = CS_Globals.__REMOTE_GAME_COMPATIBILITY_VERSION__;
                    break;
                }
            }

            if (_FoundIndex != -1 && CS_GamesMasterLobbyConnectedPlayerList.GamesMasterLobbyConnectedPlayerListInstance != null) CS_GamesMasterLobbyConnectedPlayerList.GamesMasterLobbyConnectedPlayerListInstance.RefreshFilter();
        }

        /// <summary>
        /// The arguments arrive as typed RFC parameters rather than a byte array.
        /// </summary>
        [TNet.RFC]
        private void _TNSendGameSetInstalled(int _PlayerID, bool _GameSetInstalled)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("GameSet Installed Received");

            StartCoroutine(MarkGameSetInstalled(_PlayerID, _GameSetInstalled));
        }

        /// <summary>
        /// Flags every entry belonging to that player. The lobby list refreshes whenever it exists,
        /// whether or not anything matched.
        /// </summary>
        public System.Collections.IEnumerator MarkGameSetInstalled(int _PlayerID, bool _GameSetInstalled)
        {
            if (!IsListening) yield break;

            CS_DebugModule.Debug("Received GameSet" + (_GameSetInstalled ? "Installed" : "Not Installed") + " from player: " + _PlayerID.ToString());

            for (int i = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count - 1; i >= 0; --i)
            {
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].NetworkID == _PlayerID)
                {
                    CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].GameSetInstalled = _GameSetInstalled;
                }
            }

            if (CS_GamesMasterLobbyConnectedPlayerList.GamesMasterLobbyConnectedPlayerListInstance != null) CS_GamesMasterLobbyConnectedPlayerList.GamesMasterLobbyConnectedPlayerListInstance.RefreshFilter();
        }

        /// <summary>
        /// Reports this client's installed flag to the host, keyed by its TNet player ID.
        /// </summary>
        public void SendGameSetInstalled(bool _GameSetInstalled)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("GameSet Installed Sent");

            tno.Send(nameof(_TNSendGameSetInstalled), TNet.Target.Host, TNet.TNManager.playerID, _GameSetInstalled);
        }

        /// <summary>
        /// Passes the campaign bytes to whichever lobby singleton exists, checked in the order
        /// player, spectator, no-host GM. With none present, the data is discarded.
        /// </summary>
        [TNet.RFC]
        private void _TNSendCampaignChosen(byte[] _CampaignData)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Campaign Chosen Received");

            if (CS_PlayerLobby.PlayerLobbyInstance != null) CS_PlayerLobby.PlayerLobbyInstance.CampaignChosen(_CampaignData);
            else if (CS_SpectatorLobby.SpectatorLobbyInstance != null) CS_SpectatorLobby.SpectatorLobbyInstance.CampaignChosen(_CampaignData);
            else if (CS_GamesMasterNoHostLobby.GamesMasterNoHostLobbyInstance != null) CS_GamesMasterNoHostLobby.GamesMasterNoHostLobbyInstance.CampaignChosen(_CampaignData);
        }

        /// <summary>
        /// Broadcasts the chosen campaign to every other client.
        /// </summary>
        public void SendCampaignChosen(byte[] _CampaignData)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Campaign Chosen Sent");

            tno.Send(nameof(_TNSendCampaignChosen), TNet.Target.Others, _CampaignData);
        }

        /// <summary>
        /// Overload for one client, addressed by TNet player ID.
        /// </summary>
        public void SendCampaignChosen(int _PlayerID, byte[] _CampaignData)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Campaign Chosen Sent");

            tno.Send(nameof(_TNSendCampaignChosen), _PlayerID, _CampaignData);
        }

        /// <summary>
        /// Two byte arrays arrive: the serialized player list and the campaign data. They are
        /// handled in a coroutine so the start can wait for syncing.
        /// </summary>
        [TNet.RFC]
        private void _TNSendStartCampaign(byte[] _PlayerListData, byte[] _CampaignData)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Start Campaign Received");

            StartCoroutine(StartTheCampaign(_PlayerListData, _CampaignData));
        }

        /// <summary>
        /// Waits one frame at a time until CS_ServerSyncFunctions reports that remote syncing is
        /// over. It then starts the campaign in the first lobby present. Outside the lobbies, the
        /// listed game modes rebuild the player list and campaign directly, and any other mode does
        /// nothing.
        /// </summary>
        private System.Collections.IEnumerator StartTheCampaign(byte[] _PlayerListData, byte[] _CampaignData)
        {
            while (CS_ServerSyncFunctions.ServerSyncFunctionsInstance.RemoteSyncingInProgress) yield return null;
            if (CS_PlayerLobby.PlayerLobbyInstance != null) CS_PlayerLobby.PlayerLobbyInstance.StartCampaign(_PlayerListData, _CampaignData);
            else if (CS_SpectatorLobby.SpectatorLobbyInstance != null) CS_SpectatorLobby.SpectatorLobbyInstance.StartCampaign(_PlayerListData, _CampaignData);
            else if (CS_GamesMasterLobby.GamesMasterLobbyInstance != null) CS_GamesMasterLobby.GamesMasterLobbyInstance.StartCampaign(_PlayerListData, _CampaignData);
            else if (CS_GamesMasterNoHostLobby.GamesMasterNoHostLobbyInstance != null) CS_GamesMasterNoHostLobby.GamesMasterNoHostLobbyInstance.StartCampaign(_PlayerListData, _CampaignData);
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Spectator) RebuildConnectedPlayerList(_PlayerListData, _CampaignData);
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.LivingTable) RebuildConnectedPlayerList(_PlayerListData, _CampaignData);
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Streaming) RebuildConnectedPlayerList(_PlayerListData, _CampaignData);
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player) RebuildConnectedPlayerList(_PlayerListData, _CampaignData);
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster) RebuildConnectedPlayerList(_PlayerListData, _CampaignData);
        }

        /// <summary>
        /// Payload format: an Int32 count, then for each player an Int32 byte length followed by
        /// that many bytes. Example: count 2 with lengths 120 and 98 takes 4+4+120+4+98 = 230
        /// bytes. The list is cleared first, so the received list fully replaces the local one.
        /// </summary>
        private void RebuildConnectedPlayerList(byte[] _PlayerListData, byte[] _CampaignData)
        {
            using (System.IO.MemoryStream _MemoryStream = new System.IO.MemoryStream(_PlayerListData))
            using (System.IO.BinaryReader _BinaryReader = new System.IO.BinaryReader(_MemoryStream))
            {
                if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0) CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Clear();
                CS_ConnectedPlayerData _CharacterDataObject;
                int _ConnectedPlayers = _BinaryReader.ReadInt32();
                int _PlayerDataSize = 0;
                for (int i = 0; i < _ConnectedPlayers; i++)
                {
                    _PlayerDataSize = _BinaryReader.ReadInt32();
                    _CharacterDataObject = new CS_ConnectedPlayerData();
                    _CharacterDataObject.GetData(_BinaryReader.ReadBytes(_PlayerDataSize));
                    if (_CharacterDataObject != null) CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Add(_CharacterDataObject);
                }
                _BinaryReader.Close();
            }
            // Campaign data is loaded into ConnectedCampaignModule after the player list.
            CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GetData(_CampaignData);
        }

        /// <summary>
        /// Sends both arrays to one client by player ID.
        /// </summary>
        public void SendStartCampaign(int _PlayerID, byte[] _PlayerListData, byte[] _CampaignData)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Start Campaign Sent");

            tno.Send(nameof(_TNSendStartCampaign), _PlayerID, _PlayerListData, _CampaignData);
        }

        /// <summary>
        /// Starts a roll on this client only when the given character ID is in
        /// ConnectedPlayersList; an empty ID does nothing. DoRoll receives the roll reason and the
        /// dice string.
        /// </summary>
        [TNet.RFC]
        private void _TNAskPlayerToRoll(string _CharacterUniqueID, string _RollReason, string _Dice, int _Qty, bool _IsSecret, bool _HideManualEntry, bool _HideCancel)
        {
            if (!IsListening) return;
            CS_DebugModule.NetworkInfo("Ask Player To Roll Received");

            if (!string.IsNullOrEmpty(_CharacterUniqueID))
            {
                for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; i++)
                {
                    if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterUniqueID == _CharacterUniqueID)
                    {
                        SellaTro.Utilities.CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll(_RollReason, _Dice, true, false, true, true, false, null);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Asks one client, by TNet player ID, to roll for a named character.
        /// </summary>
        public void AskPlayerToRoll(int _PlayerID, string _CharacterUniqueID, string _RollReason, string _Dice, int _Qty, bool _IsSecret, bool _HideManualEntry, bool _HideCancel)
        {
            if (!IsListening) return;
            CS_DebugModule.NetworkInfo("Ask Player To Roll Sent");

            tno.Send(nameof(_TNAskPlayerToRoll), _PlayerID, _CharacterUniqueID, _RollReason, _Dice, _Qty, _IsSecret, _HideManualEntry, _HideCancel);
        }

        /// <summary>
        /// Writes the received archives to fixed file names under the backup root, converts NPC
        /// exports into characters, and replaces the files of an existing character. It then
        /// unpacks the archives, updates the player lobby, reindexes bundles and reports the
        /// result. _CharacterDetails[0] is the ID and [1] is the display name.
        /// </summary>
        private System.Collections.IEnumerator _ImportCharacterFiles(string[] _CharacterDetails, byte[] _CharacterFilesData, byte[] _CharacterNoteImagesData, SellaTro.Data.DS_GameSetsJSON.DS_GameSetData _GameSetData)
        {
            if (_CharacterFilesData == null && _CharacterNoteImagesData == null) yield break;
            // Without the character archive nothing can be imported, so the coroutine ends before
            // touching the disk.
            if (_CharacterFilesData == null) yield break; // no files shouldn't be possible because its a hard requirement, but lets just cancel

            // setup any missing directories

            if (!SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.DirectoryExists(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _GameSetData.ID))) SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.DirectoryCreate(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _GameSetData.ID));
            // The backup root must exist before the temporary archives are written into it.
            if (!SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.DirectoryExists(SellaTro.CS_GlobalConst.__BACKUPRESTORE_ROOT__)) SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.DirectoryCreate(SellaTro.CS_GlobalConst.__BACKUPRESTORE_ROOT__);

            // make sure the character path exists

            SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.DirectoryCreate(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _GameSetData.ID));

            // build the file names

            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Importing Character", string.Format("Importing {0} ({1})<br>into Game Set {2} ({3})", _CharacterDetails[1], _CharacterDetails[0], _GameSetData.Name, _GameSetData.ID));

            // The temporary archive names are fixed, so each import overwrites the previous one.
            string _CompressedFileName = string.Format("{0}{1}snd{2}", SellaTro.CS_GlobalConst.__BACKUPRESTORE_ROOT__, "ugm_gs_", ".bytes");
            string _CompressedNoteImagesFileName = string.Format("{0}{1}snd2{2}", SellaTro.CS_GlobalConst.__BACKUPRESTORE_ROOT__, "ugm_gs_", ".bytes");

            // write the files out

            SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileWriteAllBytes(_CompressedFileName, _CharacterFilesData);
            // The note-image archive is optional and is written only when it arrived.
            if (_CharacterNoteImagesData != null) SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileWriteAllBytes(_CompressedNoteImagesFileName, _CharacterNoteImagesData);

            // was character imported as an npc maker?
            bool _WasNPC = _CharacterDetails[0].Substring(0, 4).Equals("npc_", System.StringComparison.OrdinalIgnoreCase);
            // An ID starting with npc_, in any letter case, marks an NPC export. The ID is renamed
            // to char_ so all later paths and search patterns use the character form. Example:
            // "npc_orc7" becomes "char_orc7".
            if (_WasNPC) _CharacterDetails[0] = _CharacterDetails[0].ReplaceIgnoreCase("npc_", "char_");

            string _CharJSONFileName = string.Format("{0}{1}{2}", string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _GameSetData.ID), _CharacterDetails[0], ".json");

            // Whether the character exists is decided before unpacking. The result selects adding
            // or re-reading in the lobby, and the wording of the final dialog.
            bool _AlreadyExists = SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileExists(_CharJSONFileName.ReplaceIgnoreCase("npc_", "char_"));

            if (_AlreadyExists)
            {
                System.Collections.Generic.List<string> _FilesToSend = new System.Collections.Generic.List<string>();
                System.Collections.Generic.List<string> _FileNotesToSend = new System.Collections.Generic.List<string>();

                if (SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.DirectoryExists(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _GameSetData.ID)))
                {
                    // The patterns strip char_ from the ID, so "char_orc7" collects "*_orc7.*"
                    // plus its shape and polymorph variants. They are deleted before unpacking so
                    // no stale shape files are left behind.
                    foreach (string _File in SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _GameSetData.ID), string.Format("*_{0}.*", _CharacterDetails[0].ReplaceIgnoreCase("char_", "")))) _FilesToSend.Add(_File);
                    foreach (string _File in SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _GameSetData.ID), string.Format("*_{0}{1}*.*", _CharacterDetails[0].ReplaceIgnoreCase("char_", ""), "_(SHAPE)_"))) _FilesToSend.Add(_File);
                    foreach (string _File in SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _GameSetData.ID), string.Format("*_{0}{1}*.*", _CharacterDetails[0].ReplaceIgnoreCase("char_", ""), "_(POLYMORPH)"))) _FilesToSend.Add(_File);
                }

                // Note images are deleted only when a new image archive came with the import, so
                // existing images survive an import without one.
                if (_CharacterNoteImagesData != null)
                    if (SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.DirectoryExists(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERIMAGES__, _GameSetData.ID, _CharacterDetails[0])))
                    {
                        foreach (string _File in SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERIMAGES__, _GameSetData.ID, _CharacterDetails[0]))) _FileNotesToSend.Add(_File);
                    }

                // destroy all these files!
                foreach (string _File in _FilesToSend) SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileDelete(_File);
                if (_CharacterNoteImagesData != null)
                {
                    foreach (string _File in _FileNotesToSend) SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileDelete(_File);
                }
            }

            // Ensures the per-character image folder exists before anything is unpacked into it.
            if (!SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.DirectoryExists(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERIMAGES__, _GameSetData.ID, _CharacterDetails[0]))) SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.DirectoryCreate(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERIMAGES__, _GameSetData.ID, _CharacterDetails[0]));

            // Unpacks the character archive into the game set's character folder and updates the
            // progress box for each file.
            yield return SellaTro.Utilities.FileIO.CS_LoadSaveCompressionModule.DecompressToDirectory(_CompressedFileName, string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _GameSetData.ID), (_FileName, _Ticker) => { CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(string.Format("Saving Character {0} Data", _CharacterDetails[1]), string.Format("Decompressing {0}<br><size=16>{1}</size>", _Ticker, _FileName)); });

            // Image notes go into the per-character image folder, and only when that archive
            // arrived.
            if (_CharacterNoteImagesData != null) yield return SellaTro.Utilities.FileIO.CS_LoadSaveCompressionModule.DecompressToDirectory(_CompressedNoteImagesFileName, string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERIMAGES__, _GameSetData.ID, _CharacterDetails[0]), (_FileName, _Ticker) => { CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(string.Format("Saving Character {0} Data", _CharacterDetails[1]), string.Format("Decompressing {0}<br><size=16>{1}</size>", _Ticker, _FileName)); });

            // move off original character files
            foreach (string _File in SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _GameSetData.ID), string.Format("*_{0}.*", _CharacterDetails[0].ReplaceIgnoreCase("char_", "")))) SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileMove(_File, _File.ReplaceIgnoreCase("npc_", "char_"));
            // This pass and its neighbours rename unpacked files whose names contain npc_ to
            // char_, for example "npc_orc7.json" to "char_orc7.json", so the JSON read below is
            // found under the converted name.
            foreach (string _File in SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _GameSetData.ID), string.Format("*_{0}{1}*.*", _CharacterDetails[0].ReplaceIgnoreCase("char_", ""), "_(SHAPE)_"))) SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileMove(_File, _File.ReplaceIgnoreCase("npc_", "char_"));
            foreach (string _File in SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _GameSetData.ID), string.Format("*_{0}{1}*.*", _CharacterDetails[0].ReplaceIgnoreCase("char_", ""), "_(POLYMORPH)"))) SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileMove(_File, _File.ReplaceIgnoreCase("npc_", "char_"));

            // add this character to the found character list
            SellaTro.Data.DS_CharacterSingleJSON _CharacterSingleJSON;
            // For an NPC export, the JSON is read as NPC data and its header and data are copied
            // into a character wrapper. The ID and any current shape ID are switched to char_, and
            // the result is written back over the same file.
            if (_WasNPC)
            {
                // now load in the new json and convert it to a character
                SellaTro.Data.DS_NPCSingleJSON _NPCSingleJSON = UnityEngine.JsonUtility.FromJson<SellaTro.Data.DS_NPCSingleJSON>(SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileReadAllText(_CharJSONFileName));
                 _CharacterSingleJSON = new SellaTro.Data.DS_CharacterSingleJSON();
                _CharacterSingleJSON.DataHeader = _NPCSingleJSON.DataHeader;
                _CharacterSingleJSON.CharacterSingleData = _NPCSingleJSON.NPCSingleData;
                _CharacterSingleJSON.CharacterSingleData.CharacterID = _CharacterDetails[0];
                if (!string.IsNullOrEmpty(_CharacterSingleJSON.CharacterSingleData.CurrentShapeCharacterID)) _CharacterSingleJSON.CharacterSingleData.CurrentShapeCharacterID = _CharacterSingleJSON.CharacterSingleData.CurrentShapeCharacterID.ReplaceIgnoreCase("npc_", "char_");

                // save out the new JSON
                SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileWriteAllText(_CharJSONFileName, UnityEngine.JsonUtility.ToJson(_CharacterSingleJSON, true));

                // Each shape file gets the same conversion. Its own file name becomes its ID, and
                // the main character becomes its revert target.
                foreach (string _File in SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _GameSetData.ID), string.Format("{0}{1}*{2}", _CharacterDetails[0], "_(SHAPE)_", ".json")))
                {
                    // now load in the new json and convert it to a character
                    SellaTro.Data.DS_NPCSingleJSON _NPCSingleShapeJSON = UnityEngine.JsonUtility.FromJson<SellaTro.Data.DS_NPCSingleJSON>(SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileReadAllText(_File));
                    SellaTro.Data.DS_CharacterSingleJSON _CharacterSingleShapeJSON = new SellaTro.Data.DS_CharacterSingleJSON();
                    _CharacterSingleShapeJSON.DataHeader = _NPCSingleShapeJSON.DataHeader;
                    _CharacterSingleShapeJSON.CharacterSingleData = _NPCSingleShapeJSON.NPCSingleData;
                    _CharacterSingleShapeJSON.CharacterSingleData.CharacterID = SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_File);
                    _CharacterSingleShapeJSON.CharacterSingleData.ShapesRevertCharacterID = _CharacterDetails[0];

                    // save out the new JSON
                    SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileWriteAllText(_File, UnityEngine.JsonUtility.ToJson(_CharacterSingleShapeJSON, true));
                }

                // Polymorph files are converted the same way as shapes.
                foreach (string _File in SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(SellaTro.CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _GameSetData.ID), string.Format("{0}{1}*{2}", _CharacterDetails[0], "_(POLYMORPH)", ".json")))
                {
                    // now load in the new json and convert it to a character
                    SellaTro.Data.DS_NPCSingleJSON _NPCSinglePolymorphJSON = UnityEngine.JsonUtility.FromJson<SellaTro.Data.DS_NPCSingleJSON>(SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileReadAllText(_File));
                    SellaTro.Data.DS_CharacterSingleJSON _CharacterSinglePolymorphJSON = new SellaTro.Data.DS_CharacterSingleJSON();
                    _CharacterSinglePolymorphJSON.DataHeader = _NPCSinglePolymorphJSON.DataHeader;
                    _CharacterSinglePolymorphJSON.CharacterSingleData = _NPCSinglePolymorphJSON.NPCSingleData;
                    _CharacterSinglePolymorphJSON.CharacterSingleData.CharacterID = SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_File);
                    _CharacterSinglePolymorphJSON.CharacterSingleData.ShapesRevertCharacterID = _CharacterDetails[0];

                    // save out the new JSON
                    SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileWriteAllText(_File, UnityEngine.JsonUtility.ToJson(_CharacterSinglePolymorphJSON, true));
                }
            }
            else
            {
                // now load in the new json
                _CharacterSingleJSON = UnityEngine.JsonUtility.FromJson<SellaTro.Data.DS_CharacterSingleJSON>(SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileReadAllText(_CharJSONFileName));
            }

            // Only the player lobby keeps a character list to update here. A new character is
            // added; an existing one causes a full re-read because its entries and shapes may have
            // changed.
            if (CS_PlayerLobby.PlayerLobbyInstance != null)
            {
                if (!_AlreadyExists)
                {
                    CS_PlayerLobby.PlayerLobbyInstance.PlayerLobbyCharacters.AddNewCharacterToAvailable(CS_PlayerLobby.PlayerLobbyInstance.PlayerLobbyCharacters.FullAvailableCharacters, _GameSetData, _CharacterSingleJSON, _CharJSONFileName, _CharacterDetails[0]);
                }
                else
                {
                    // update references
                    CS_PlayerLobby.PlayerLobbyInstance.PlayerLobbyCharacters.FullAvailableCharacters.Clear();
                    CS_PlayerLobby.PlayerLobbyInstance.PlayerLobbyCharacters.FullAvailableCharacterShapes.Clear();

                    CS_PlayerLobby.PlayerLobbyInstance.PlayerLobbyCharacters.ReadInAllAvailableCharacters();
                }
                CS_PlayerLobby.PlayerLobbyInstance.PlayerLobbyCharacters.RefreshFilter();
            }

            // The progress box stays up while bundles are reindexed and is hidden when reindexing
            // ends.
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Reindexing Bundles", "");
            yield return SellaTro.CS_UtilitiesModule.ReindexBundles();
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();

            // The dialog wording reflects whether the character was new or replaced an existing
            // one.
            if (!_AlreadyExists) CS_DialogModule.DialogController.DisplayInformationScroller("<u>New Character Imported</u>", string.Format("<b>ID:</b> <color=green>{0}</color><br><b>Name:</b> <color=green>{1}</color><br><br>has been imported into Game Set:<br><color=green>{2} ({3})</color>", _CharacterDetails[0], _CharacterDetails[1], _GameSetData.Name, _GameSetData.ID));
            else CS_DialogModule.DialogController.DisplayInformationScroller("<u>Existing Character Updated</u>", string.Format("<b>ID:</b> <color=green>{0}</color><br><b>Name:</b> <color=green>{1}</color><br><br>has been updated in Game Set:<br><color=green>{2} ({3})</color>", _CharacterDetails[0], _CharacterDetails[1], _GameSetData.Name, _GameSetData.ID));

            // Drops the reference and forces a collection so the large arrays can be released.
            _CharacterDetails = null;
            System.GC.Collect();
        }

        /// <summary>
        /// Accepts only a single file-name segment. It rejects empty names, "." and "..",
        /// characters the platform forbids in file names, and slashes or wildcards, because the ID
        /// is used inside paths and search patterns.
        /// </summary>
        private static bool IsPlainFileName(string _Name)
        {
            if (string.IsNullOrEmpty(_Name) || _Name == "." || _Name == "..") return false;
            if (_Name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0) return false;
            return _Name.IndexOfAny(new char[] { '/', '\\', '*', '?' }) < 0;
        }

        [TNet.RFC]
        private void _TNSendCharacterFiles(string[] _CharacterDetails, byte[] _CharacterFilesData, byte[] _CharacterNoteImagesData)
        {
            if (!IsListening) return;
            // The details must contain both ID and name, and the ID must pass IsPlainFileName
            // before it is shown or used.
            if (_CharacterDetails == null || _CharacterDetails.Length < 2 || !IsPlainFileName(_CharacterDetails[0])) return;

            CS_DebugModule.NetworkInfo("Character Sheet Received");

            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", string.Format("<u><color=yellow>Character Received From The GM</color></u><br><b>ID:</b> <color=green>{0}</color><br><b>Name:</b> <color=green>{1}</color>", _CharacterDetails[0], _CharacterDetails[1]));
            // Accepting imports into the active game set when there is one, for example not from
            // the title menu. Otherwise the import waits until the user picks a game set, and
            // cancelling the picker imports nothing.
            _ModalPanelDetails.Button1Details = new EventButtonDetails("YES PLEASE", () =>
            {
                // the user wants the character, this can be started from the title menu, try to figure out the game set

                if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetSingleData != null)
                {
                    StartCoroutine(_ImportCharacterFiles(_CharacterDetails, _CharacterFilesData, _CharacterNoteImagesData, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetSingleData));
                }
                else
                {
                    CS_DialogGameModule.DialogController.GameSetBuilderDialog(new ModalPanelDetails<UnityAction<SellaTro.Data.DS_GameSetsJSON.DS_GameSetData>>("Game Set Selection", "Game Sets") { Button1Details = new EventButtonDetails<UnityAction<SellaTro.Data.DS_GameSetsJSON.DS_GameSetData>>("Cancel", (x) => { }), Button2Details = new EventButtonDetails<UnityAction<SellaTro.Data.DS_GameSetsJSON.DS_GameSetData>>("Accept", (x) => { if (x != null) StartCoroutine(_ImportCharacterFiles(_CharacterDetails, _CharacterFilesData, _CharacterNoteImagesData, x)); }) }, false, "");
                }
            });
            // Declining drops the captured arrays and forces a collection; nothing is written to
            // disk.
            _ModalPanelDetails.Button2Details = new EventButtonDetails("NO THANKS", () =>
            {
                _CharacterDetails = null;
                _CharacterFilesData = null;
                _CharacterNoteImagesData = null;
                System.GC.Collect();
            });
            CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails);
        }

        /// <summary>
        /// Reads the character archive and the optional note-image archive from disk. A missing
        /// file is sent as null, and the receiver imports nothing without the character archive.
        /// The GM flag sends to the host and takes precedence over the NetworkID flag, which sends
        /// only if that player is still in ConnectedPlayersList.
        /// </summary>
        public void SendCharacterFiles(string[] _CharacterDetails, string _CharacterFilename, string _CharacterNoteImagesFilename, CS_ConnectedPlayerData _ConnectedPlayer, CS_GlobalCollections.ENUM_NetworkSendType _NetworkSendType)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Send Character Files to Player");
            byte[] _CharacterFilesData = null;
            byte[] _CharacterNoteImagesData = null;

            if (!string.IsNullOrEmpty(_CharacterFilename) && SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileExists(_CharacterFilename)) _CharacterFilesData = SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileReadAllBytes(_CharacterFilename);
            if (!string.IsNullOrEmpty(_CharacterNoteImagesFilename) && SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileExists(_CharacterNoteImagesFilename)) _CharacterNoteImagesData = SellaTro.Utilities.FileIO.CS_UtilitiesFileIO.FileReadAllBytes(_CharacterNoteImagesFilename);

            if (_NetworkSendType.HasFlag(CS_GlobalCollections.ENUM_NetworkSendType.GM)) tno.Send(nameof(_TNSendCharacterFiles), TNet.Target.Host, _CharacterDetails, _CharacterFilesData, _CharacterNoteImagesData);
            else if (_NetworkSendType.HasFlag(CS_GlobalCollections.ENUM_NetworkSendType.NetworkID))
            {
                for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; i++)
                {
                    if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].NetworkID == _ConnectedPlayer.NetworkID)
                    {
                        tno.Send(nameof(_TNSendCharacterFiles), _ConnectedPlayer.NetworkID, _CharacterDetails, _CharacterFilesData, _CharacterNoteImagesData);
                        break;
                    }
                }
            }
            // Clears the local references and forces a collection after sending, to release the
            // file bytes.
            _CharacterDetails = null;
            _CharacterFilesData = null;
            _CharacterNoteImagesData = null;
            System.GC.Collect();
        }
        #endregion

        #region Scene Change + Animation General Event
        /// <summary>
        /// Instruction layout: BoolArray[0] chooses a scene change or an animation. A scene change
        /// uses two strings, IntArray[0] divided by 1000 with integer division (2500 gives 2),
        /// BoolArray[1], and IntArray[1] as the change type. An animation uses BoolArray[1],
        /// IntArray[0] as type, IntArray[1] as fade amount, and BoolArray[2].
        /// </summary>
        [TNet.RFC]
        public void TNSendSceneChangeEvent(byte[] _InstructionData)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Send Scene Change/Animation Event Received (Any)");

            CS_ConnectedInstructionData _ConnectedInstructionData = new CS_ConnectedInstructionData();
            _ConnectedInstructionData.GetData(_InstructionData);

            if (_ConnectedInstructionData.BoolArray[0]) StartCoroutine(CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ActivateSceneChange(_ConnectedInstructionData.StringArray[0], _ConnectedInstructionData.StringArray[1], _ConnectedInstructionData.IntArray[0] / 1000, _ConnectedInstructionData.BoolArray[1], (CS_OverlayAnimationsModule.ENUM_SceneChangeType)(byte)_ConnectedInstructionData.IntArray[1]));
            else StartCoroutine(CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ActivateAnimation(_ConnectedInstructionData.BoolArray[1], (CS_OverlayAnimationsModule.ENUM_AnimationType)(byte)_ConnectedInstructionData.IntArray[0], (CS_OverlayAnimationsModule.ENUM_FadeAmount)(byte)_ConnectedInstructionData.IntArray[1], _ConnectedInstructionData.BoolArray[2]));
        }

        /// <summary>
        /// Always sends to the host, then to each listed client: players only when _SendToPlayers
        /// is set, spectators only when _SendToSpectators is set, and any other client type always.
        /// </summary>
        public void SendSceneChangeEvent(CS_ConnectedInstructionData _ConnectedInstructionMessage, bool _SendToPlayers, bool _SendToSpectators)
        {
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Send Scene Change/Animation Event Sent (Any)");

            // The data is serialized once and the same array is reused for every send.
            byte[] _ConnectedInstructionDataArray = _ConnectedInstructionMessage.GenerateData();
            tno.Send(nameof(TNSendSceneChangeEvent), TNet.Target.Host, _ConnectedInstructionDataArray);

            foreach (CS_ConnectedPlayerData _ConnectedPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_SendToPlayers && _ConnectedPlayer.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player) tno.Send(nameof(TNSendSceneChangeEvent), _ConnectedPlayer.NetworkID, _ConnectedInstructionDataArray);
                else if (_SendToSpectators && _ConnectedPlayer.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator) tno.Send(nameof(TNSendSceneChangeEvent), _ConnectedPlayer.NetworkID, _ConnectedInstructionDataArray);
                else if (_ConnectedPlayer.ClientType != (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && _ConnectedPlayer.ClientType != (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator) tno.Send(nameof(TNSendSceneChangeEvent), _ConnectedPlayer.NetworkID, _ConnectedInstructionDataArray);
            }
        }
        #endregion
    }
}
