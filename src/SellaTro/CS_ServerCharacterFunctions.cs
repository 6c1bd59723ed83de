/*
 * Relays character-sheet changes between the games master's host and the player, GM-controller and
 * spectator clients over TNet remote calls, and applies them to local, cached and on-disk
 * character data. Most features pair a public Send method with a private [TNet.RFC] receiver. The
 * Send method serialises a CS_ConnectedInstructionData or a small binary payload and picks
 * recipients by client type. The receiver decodes the data, applies it and refreshes the UI. In
 * Player mode, receivers persist either to the open character followed by SaveJSON, or to the
 * character's JSON file, then mirror the change into the cached sheets in ConnectedPlayersList and
 * MyPlayers. Trading state lives in static fields on CS_TradingAndAuctionEngine, while
 * character-sheet transfer runs a request, generate, import and complete round trip tracked in
 * ProcessedLookup and serialised by the Processing flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TNet;
using System.IO;
using System.Linq;
using UnityEngine.Events;

using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using TMPro;
using SellaTro.Utilities.ImageUtils;

namespace SellaTro
{
    #region Unique Child File For Network Object

    /// <summary>
    /// A single shared network component for all of the relays below. RequireComponent guarantees a
    /// TNObject, which tno.Send and RFC dispatch both need. The RFC names passed as strings to
    /// tno.Send must match the private receiver method names exactly, because TNet dispatches by
    /// those names on the same TNObject on every client. Renaming a receiver without renaming its
    /// string breaks that message silently.
    /// </summary>
    [RequireComponent(typeof(TNObject))]
    //-------------------------------------------------------------
    public class CS_ServerCharacterFunctions : TNBehaviour
    //-------------------------------------------------------------
    {
        #region Instance

        /// <summary>
        /// Holds the first instance created; other code reaches this component through it instead
        /// of a scene lookup.
        /// </summary>
        public static CS_ServerCharacterFunctions ServerCharacterFunctionsInstance;

        /// <summary>
        /// base.Awake runs before the singleton check, so TNBehaviour's own setup happens even on a
        /// duplicate that is about to be destroyed.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            // The first instance wins. A later duplicate destroys its whole GameObject, not only
            // this component, so anything else placed on that object goes with it.
            if (ServerCharacterFunctionsInstance == null) ServerCharacterFunctionsInstance = this;
            else if (ServerCharacterFunctionsInstance != this)
                Destroy(gameObject);
        }

        #endregion

        #region Public Variables 

        /// <summary>
        /// Listening gate, tested at the top of most senders and receivers here. While false, sends
        /// are dropped and incoming RFCs return before decoding. Nothing is queued, so changes
        /// received in that window are not applied later by this class.
        /// </summary>
        public bool IsListening = true;
        /// <summary>
        /// When assigned, the player-change and GM-change receivers also send spectator animation
        /// events and force the spectator view to redraw the affected character. When null, those
        /// refreshes are skipped and only the data is updated.
        /// </summary>
        public CS_SpectatorLayout SpectatorLayout = null;

        #endregion
        #region Private Variables

        /// <summary>
        /// Maps a client's network ID to its stage in the character-sheet transfer: 0 when queued,
        /// 1 when the request is sent, and 2 when its files arrive. It is null until the first
        /// request or the first UpdateDictionary call.
        /// </summary>
        private Dictionary<int, int> ProcessedLookup = null;
        /// <summary>
        /// True while DoTheProcessing is importing one client's files. Imports arriving meanwhile
        /// wait on it, so two imports never write the character folders at the same time.
        /// </summary>
        private bool Processing = false;

        #endregion
        #region Function Campaign To Character Note

        /// <summary>
        /// Shape check for a campaign message: exactly three strings (merged text, title, and the
        /// GM note ID used when filing it as a note) and one bool (acknowledgement wanted). Any
        /// other length makes the receiver drop the message without notice.
        /// </summary>
        private bool ValidateMessage(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        {
            if (_ConnectedInstructionMessage.StringArray.Length != 3) return false;
            else if (_ConnectedInstructionMessage.BoolArray.Length != 1) return false;
            else return true;
        }
        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNCampaignMessageToPlayer(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // Runs on the target player's client. An ignored message is dropped before decoding
            // and is not retried by this class.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Campaign Message To Player Received");

            // A fresh instance is filled by GetData from the received bytes, so the caller's
            // object on the sending side is never shared with this one.
            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            if (!ValidateMessage(_ConnectedInstructionMessage)) return;

            // Finds the locally owned character the message is addressed to. It stays null when
            // none matches, and that null is handed to the mail merge unchanged.
            CS_ConnectedPlayerData _CompanyPlayerData = null;
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                if (_LoopPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    _CompanyPlayerData = _LoopPlayerData;
                    break;
                }
            }

            // Placeholders in the text are replaced from the target character before anything else
            // uses it. The acknowledgement, the stored note and the scroller therefore all see the
            // same merged text.
            CS_MailMerge _MailMerge = new CS_MailMerge();
            _ConnectedInstructionMessage.StringArray[0] = _MailMerge.DoReplacements(_ConnectedInstructionMessage.StringArray[0], _CompanyPlayerData);

            // When the GM asked for acknowledgement, a one-button dialog is shown. Pressing Send
            // sends the merged text back to the GM as a direct message, tagged with this
            // character's unique ID.
            if (_ConnectedInstructionMessage.BoolArray[0])
            {
                ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", "GM Requires Acknowledgement?");
                _ModalPanelDetails.Button1Details = new EventButtonDetails("Send", () =>
                {
                    // The reply quotes the merged message after a fixed confirmation line, so the
                    // GM can see which message was acknowledged.
                    CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToGM("I have read your message<br>" + _ConnectedInstructionMessage.StringArray[0], true, true, false, _ConnectedInstructionMessage.CharacterUniqueID, true);
                });

                CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails, true);
            }

            // The message is also filed as a note on this character. The strings are reordered
            // into the note layout [GM note ID, name, text], so the note's GMUniqueID is the
            // sender-supplied ID. A later message with the same ID updates that note instead of
            // adding a new one.
            CS_ConnectedInstructionData _CompanyInstructionData = new CS_ConnectedInstructionData();
            _CompanyInstructionData.CharacterUniqueID = _ConnectedInstructionMessage.CharacterUniqueID;
            _CompanyInstructionData.CharacterID = _ConnectedInstructionMessage.CharacterID;
            _CompanyInstructionData.StringArray = new string[] { _ConnectedInstructionMessage.StringArray[2], _ConnectedInstructionMessage.StringArray[1], _ConnectedInstructionMessage.StringArray[0] };
            // BoolArray false suppresses the 'New Note Received' box, because the scroller below
            // already shows the message. The single int marks the note as a GM message.
            _CompanyInstructionData.BoolArray = new bool[] { false };
            _CompanyInstructionData.IntArray = new int[] { (int)CS_GlobalCollections.ENUM_NoteType.GMMessage };
            // The note receiver is called directly, not sent over the network, so the note is
            // stored only on this client and its copies.
            _TNCampaignNoteToPlayer(_CompanyInstructionData.GenerateData());

            // The scroller is shown last, after the note has been stored. It uses the title from
            // StringArray[1] and the merged text in the chosen display font.
            CS_DialogModule.DialogController.DisplayInformationScroller(_ConnectedInstructionMessage.StringArray[1],
                                                                        _ConnectedInstructionMessage.StringArray[0],
                                                                        CS_DialogModule.ENUM_Font.Inkferno);
        }
        //-------------------------------------------------------------
        public void CampaignMessageToPlayer(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        //-------------------------------------------------------------  
        {
            // GM-side sender. It mutates the caller's StringArray[0] in place by adding a bold
            // header, so passing the same object twice adds the header twice.
            if (!IsListening) return;

            // The header goes into the text before serialising, which makes it part of what the
            // player sees, acknowledges and stores as a note.
            _ConnectedInstructionMessage.StringArray[0] = string.Format("<size=12><b>Campaign Message from GM:</b></size><br>{0}", _ConnectedInstructionMessage.StringArray[0]);
            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            // Sends only while TNet still knows a player with the target NetworkID. A disconnected
            // target is skipped without an error or notice to the GM.
            if (TNManager.GetPlayer(_ConnectedInstructionMessage.NetworkID) != null)
            {
                CS_DebugModule.NetworkInfo("Campaign Message To Player Sent");
                tno.Send("_TNCampaignMessageToPlayer", _ConnectedInstructionMessage.NetworkID, _SendData);
            }
        }

        #endregion
        #region Function Campaign To Character Question

        /// <summary>
        /// Shape check for a campaign question. It needs seven strings: [0] question, [1] note
        /// name, [2] GM note ID, and [3] to [6] up to four answer labels. It also needs one bool
        /// that enables a typed answer. Other lengths drop the question silently.
        /// </summary>
        private bool ValidateQuestion(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        {
            if (_ConnectedInstructionMessage.StringArray.Length != 7) return false;
            else if (_ConnectedInstructionMessage.BoolArray.Length != 1) return false;
            else return true;
        }
        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNCampaignQuestionToPlayer(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // Runs on the target player's client and builds an answer dialog. Nothing is stored
            // until the player picks an answer.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Campaign Question To Player Received");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            if (!ValidateQuestion(_ConnectedInstructionMessage)) return;

            // Unlike the message handler, the dialog title below reads
            // CharacterSheet.CharacterName from this match. The target must therefore be one of
            // this client's own characters with a loaded sheet.
            CS_ConnectedPlayerData _CompanyPlayerData = null;
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                if (_LoopPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    _CompanyPlayerData = _LoopPlayerData;
                    break;
                }
            }

            CS_MailMerge _MailMerge = new CS_MailMerge();
            // The question is merged with the character's data once. Every answer handler below
            // quotes this merged version, both in the stored note and in the reply to the GM.
            _ConnectedInstructionMessage.StringArray[0] = _MailMerge.DoReplacements(_ConnectedInstructionMessage.StringArray[0], _CompanyPlayerData);

            // The dialog title is the character's name and the body is the merged question,
            // already carrying the GM header added by the sender.
            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails(_CompanyPlayerData.CharacterSheet.CharacterName, _ConnectedInstructionMessage.StringArray[0]);
            // The first answer button is always created from StringArray[3], even when that label
            // is empty. Each answer handler does two things: it files the question plus the chosen
            // answer as a GMQuestion note on this character, then sends the GM a direct message
            // with the answer and the original text.
            _ModalPanelDetails.Button1Details = new EventButtonDetails(_ConnectedInstructionMessage.StringArray[3], () =>
            {
                // The note body keeps the question and appends the chosen answer in the GMGold
                // style, so the character's notes record what was answered.
                string _Message = string.Format("{0}<br><br>I answered with:<br>\"<style=GMGold>{1}</style>\"", _ConnectedInstructionMessage.StringArray[0], _ConnectedInstructionMessage.StringArray[3]);

                CS_ConnectedInstructionData _CompanyInstructionData = new CS_ConnectedInstructionData();
                _CompanyInstructionData.CharacterUniqueID = _ConnectedInstructionMessage.CharacterUniqueID;
                _CompanyInstructionData.CharacterID = _ConnectedInstructionMessage.CharacterID;
                _CompanyInstructionData.StringArray = new string[] { _ConnectedInstructionMessage.StringArray[2], _ConnectedInstructionMessage.StringArray[1], _Message };
                _CompanyInstructionData.BoolArray = new bool[] { false };
                _CompanyInstructionData.IntArray = new int[] { (int)CS_GlobalCollections.ENUM_NoteType.GMQuestion };
                _TNCampaignNoteToPlayer(_CompanyInstructionData.GenerateData());

                // The GM's copy leads with the underlined answer and then quotes the question, so
                // the answer reads first in the GM's message list.
                string _ReplyToGM = string.Format("I am answering with<br><b><u>{0}</u></b><br><br><size=12><b>Original Message:</b></size><br>{1}", _ConnectedInstructionMessage.StringArray[3], _ConnectedInstructionMessage.StringArray[0]);
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToGM(_ReplyToGM, true, true, false, _ConnectedInstructionMessage.CharacterUniqueID, true);
            });

            // The second and third buttons appear only for non-empty labels. A question can
            // therefore offer one, two or three fixed answers before the fourth slot is
            // considered.
            if (!string.IsNullOrEmpty(_ConnectedInstructionMessage.StringArray[4]))
            {
                _ModalPanelDetails.Button2Details = new EventButtonDetails(_ConnectedInstructionMessage.StringArray[4], () =>
                {
                    string _Message = string.Format("{0}<br><br>I answered with:<br>\"<style=GMGold>{1}</style>\"", _ConnectedInstructionMessage.StringArray[0], _ConnectedInstructionMessage.StringArray[4]);

                    CS_ConnectedInstructionData _CompanyInstructionData = new CS_ConnectedInstructionData();
                    _CompanyInstructionData.CharacterUniqueID = _ConnectedInstructionMessage.CharacterUniqueID;
                    _CompanyInstructionData.CharacterID = _ConnectedInstructionMessage.CharacterID;
                    _CompanyInstructionData.StringArray = new string[] { _ConnectedInstructionMessage.StringArray[2], _ConnectedInstructionMessage.StringArray[1], _Message };
                    _CompanyInstructionData.BoolArray = new bool[] { false };
                    _CompanyInstructionData.IntArray = new int[] { (int)CS_GlobalCollections.ENUM_NoteType.GMQuestion };
                    _TNCampaignNoteToPlayer(_CompanyInstructionData.GenerateData());

                    string _ReplyToGM = string.Format("I am answering with<br><b><u>{0}</u></b><br><br><size=12><b>Original Message:</b></size><br>{1}", _ConnectedInstructionMessage.StringArray[4], _ConnectedInstructionMessage.StringArray[0]);
                    CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToGM(_ReplyToGM, true, true, false, _ConnectedInstructionMessage.CharacterUniqueID, true);
                });
            }
            // Same rule for the third label: an empty StringArray[5] leaves Button3 unset.
            if (!string.IsNullOrEmpty(_ConnectedInstructionMessage.StringArray[5]))
            {
                _ModalPanelDetails.Button3Details = new EventButtonDetails(_ConnectedInstructionMessage.StringArray[5], () =>
                {
                    string _Message = string.Format("{0}<br><br>I answered with:<br>\"<style=GMGold>{1}</style>\"", _ConnectedInstructionMessage.StringArray[0], _ConnectedInstructionMessage.StringArray[5]);

                    CS_ConnectedInstructionData _CompanyInstructionData = new CS_ConnectedInstructionData();
                    _CompanyInstructionData.CharacterUniqueID = _ConnectedInstructionMessage.CharacterUniqueID;
                    _CompanyInstructionData.CharacterID = _ConnectedInstructionMessage.CharacterID;
                    _CompanyInstructionData.StringArray = new string[] { _ConnectedInstructionMessage.StringArray[2], _ConnectedInstructionMessage.StringArray[1], _Message };
                    _CompanyInstructionData.BoolArray = new bool[] { false };
                    _CompanyInstructionData.IntArray = new int[] { (int)CS_GlobalCollections.ENUM_NoteType.GMQuestion };
                    _TNCampaignNoteToPlayer(_CompanyInstructionData.GenerateData());

                    string _ReplyToGM = string.Format("I am answering with<br><b><u>{0}</u></b><br><br><size=12><b>Original Message:</b></size><br>{1}", _ConnectedInstructionMessage.StringArray[5], _ConnectedInstructionMessage.StringArray[0]);
                    CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToGM(_ReplyToGM, true, true, false, _ConnectedInstructionMessage.CharacterUniqueID, true);
                });
            }
            // The fourth slot is either free-text entry, when BoolArray[0] is true, or the
            // StringArray[6] answer. With the bool set, StringArray[6] is not used even when it
            // has text.
            if (_ConnectedInstructionMessage.BoolArray[0] == true)
            {
                _ModalPanelDetails.Button4Details = new EventButtonDetails("Type Response", () =>
                {
                    // Pressing Type Response opens a second input dialog. Cancel does nothing, and
                    // the typed text reaches the string callback attached to Send To GM.
                    ModalPanelDetails _TypedResponseDetails = new ModalPanelDetails("Enter Your Response", "");
                    _TypedResponseDetails.Button1Details = new EventButtonDetails("Cancel", () =>
                    {
                    });
                    // The empty first callback is the plain click handler. The string callback
                    // after it receives the typed text as x and performs the same note and reply
                    // steps as the fixed answers, with the text marked as Free Type.
                    _TypedResponseDetails.Button2Details = new EventButtonDetails("Send To GM", () =>
                    {
                    }, (string x) =>
                    {
                        string _Message = string.Format("{0}<br><br>I answered with Free Type:<br>\"<style=GMGold>{1}</style>\"", _ConnectedInstructionMessage.StringArray[0], x);

                        CS_ConnectedInstructionData _CompanyInstructionData = new CS_ConnectedInstructionData();
                        _CompanyInstructionData.CharacterUniqueID = _ConnectedInstructionMessage.CharacterUniqueID;
                        _CompanyInstructionData.CharacterID = _ConnectedInstructionMessage.CharacterID;
                        _CompanyInstructionData.StringArray = new string[] { _ConnectedInstructionMessage.StringArray[2], _ConnectedInstructionMessage.StringArray[1], _Message };
                        _CompanyInstructionData.BoolArray = new bool[] { false };
                        _CompanyInstructionData.IntArray = new int[] { (int)CS_GlobalCollections.ENUM_NoteType.GMQuestion };
                        _TNCampaignNoteToPlayer(_CompanyInstructionData.GenerateData());

                        string _ReplyToGM = string.Format("I am answering with<br><b><u>{0}</u></b><br><br><size=12><b>Original Message:</b></size><br>{1}", x, _ConnectedInstructionMessage.StringArray[0]);
                        CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToGM(_ReplyToGM, true, true, false, _ConnectedInstructionMessage.CharacterUniqueID, true);
                    });
                    // The input is multi-line and Enter inserts a newline, so a typed answer can
                    // span several lines.
                    CS_DialogModule.DialogController.GetInput(_TypedResponseDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
                });
            }
            else if (!string.IsNullOrEmpty(_ConnectedInstructionMessage.StringArray[6]))
            {
                // Without free typing, a non-empty StringArray[6] becomes an ordinary fourth
                // answer. An empty one leaves the dialog with at most three buttons.
                _ModalPanelDetails.Button4Details = new EventButtonDetails(_ConnectedInstructionMessage.StringArray[6], () =>
                {
                    string _Message = string.Format("{0}<br><br>I answered with:<br>\"<style=GMGold>{1}</style>\"", _ConnectedInstructionMessage.StringArray[0], _ConnectedInstructionMessage.StringArray[6]);

                    CS_ConnectedInstructionData _CompanyInstructionData = new CS_ConnectedInstructionData();
                    _CompanyInstructionData.CharacterUniqueID = _ConnectedInstructionMessage.CharacterUniqueID;
                    _CompanyInstructionData.CharacterID = _ConnectedInstructionMessage.CharacterID;
                    _CompanyInstructionData.StringArray = new string[] { _ConnectedInstructionMessage.StringArray[2], _ConnectedInstructionMessage.StringArray[1], _Message };
                    _CompanyInstructionData.BoolArray = new bool[] { false };
                    _CompanyInstructionData.IntArray = new int[] { (int)CS_GlobalCollections.ENUM_NoteType.GMQuestion };
                    _TNCampaignNoteToPlayer(_CompanyInstructionData.GenerateData());

                    string _ReplyToGM = string.Format("I am answering with<br><b><u>{0}</u></b><br><br><size=12><b>Original Message:</b></size><br>{1}", _ConnectedInstructionMessage.StringArray[6], _ConnectedInstructionMessage.StringArray[0]);
                    CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToGM(_ReplyToGM, true, true, false, _ConnectedInstructionMessage.CharacterUniqueID, true);
                });
            }

            // The question is shown in a scrolling dialog. The stored note and the reply to the GM
            // only happen inside the button handlers.
            CS_DialogModule.DialogController.AskQuestionScroller(_ModalPanelDetails, true);
        }
        //-------------------------------------------------------------
        public void CampaignQuestionToPlayer(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        //-------------------------------------------------------------  
        {
            // GM-side sender for questions. Like the message sender, it rewrites the caller's
            // StringArray[0] with a header before serialising.
            if (!IsListening) return;

            _ConnectedInstructionMessage.StringArray[0] = string.Format("<size=12><b>Campaign Question from GM:</b></size><br>{0}", _ConnectedInstructionMessage.StringArray[0]);
            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            // The send is skipped when TNet no longer has a player with that NetworkID.
            if (TNManager.GetPlayer(_ConnectedInstructionMessage.NetworkID) != null)
            {
                CS_DebugModule.NetworkInfo("Campaign Question To Player Sent");
                tno.Send("_TNCampaignQuestionToPlayer", _ConnectedInstructionMessage.NetworkID, _SendData);
            }
        }

        #endregion
        #region Function Campaign To Character Note GM and Player

        /// <summary>
        /// Shape check for a note. It needs three strings [GM note ID, name, text], one bool to
        /// show a popup, and one int for the note type. Other lengths drop the note silently.
        /// </summary>
        private bool ValidateNote(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        {
            if (_ConnectedInstructionMessage.StringArray.Length != 3) return false;
            else if (_ConnectedInstructionMessage.BoolArray.Length != 1) return false;
            else if (_ConnectedInstructionMessage.IntArray.Length != 1) return false;
            else return true;
        }
        //-------------------------------------------------------------
        private bool AddNewNote(CS_ConnectedInstructionData _ConnectedInstructionMessage, SellaTro.Data.DS_CharacterSingleJSON.DS_CharacterDetailData _CharacterDetailData)
        //-------------------------------------------------------------
        {
            #region Update Note

            // Upserts a note on the given character data. It returns true when an existing note
            // was updated and false when a new one was added. The caller uses the result only to
            // pick the popup wording.
            bool _Updated = false;
            // A non-empty GM note ID is matched against each note's GMUniqueID, and only the first
            // match is updated. An empty ID never matches, so it always produces a new note.
            if (!string.IsNullOrEmpty(_ConnectedInstructionMessage.StringArray[0]))
            {
                foreach (var _NoteData in _CharacterDetailData.NoteData)
                {
                    if (_ConnectedInstructionMessage.StringArray[0] == _NoteData.GMUniqueID)
                    {
                        _Updated = true;
                        _NoteData.Name = _ConnectedInstructionMessage.StringArray[1];
                        _NoteData.DMNotes = _ConnectedInstructionMessage.StringArray[2];

                        // An attached image is saved as a PNG inside the character's folder for
                        // the current game set. The file is named with the note's UniqueID as
                        // eight digits, so UniqueID 42 gives 00000042.png. An existing image for
                        // that note is written over.
                        if (_ConnectedInstructionMessage.Texture2DImage != null)
                        {
                            string _Directory = string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__ + _CharacterDetailData.CharacterID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
                            if (!CS_UtilitiesFileIO.DirectoryExists(_Directory)) CS_UtilitiesFileIO.DirectoryCreate(_Directory);

                            // A note whose UniqueID is 0 draws the next NextUniqueID for the file
                            // name and advances the counter.
                            uint _UniqueID = (_NoteData.UniqueID != 0) ? _NoteData.UniqueID : _CharacterDetailData.NextUniqueID++;
                            // The "00000000" format pads to eight digits, which keeps the image
                            // names the same length and in numeric order when sorted by name.
                            var _FileName = string.Format("{0}/{1}{2}", _Directory, _UniqueID.ToString("00000000"), ".png");
                            CS_UtilitiesImages.SaveImageToFile(_ConnectedInstructionMessage.Texture2DImage, _FileName);
                        }
                        break;
                    }
                }
            }

            #endregion
            #region New Note
            // A new note is added when no match was found or no ID was given. Name and text come
            // from the message, as in the update path.
            if (!_Updated)
            {
                DS_CharacterSingleJSON.DS_NoteData _NoteData = new DS_CharacterSingleJSON.DS_NoteData();
                // The character's NextUniqueID is used and then advanced, keeping note IDs
                // distinct within this character's data.
                _NoteData.UniqueID = _CharacterDetailData.NextUniqueID++;
                _NoteData.GMUniqueID = _ConnectedInstructionMessage.StringArray[0];
                _NoteData.Name = _ConnectedInstructionMessage.StringArray[1];
                _NoteData.DMNotes = _ConnectedInstructionMessage.StringArray[2];
                // NoteType comes from IntArray[0] and is set only when the note is created. An
                // update keeps the type the note was first given.
                _NoteData.NoteType = (CS_GlobalCollections.ENUM_NoteType)_ConnectedInstructionMessage.IntArray[0];
                //---
                if (_ConnectedInstructionMessage.Texture2DImage != null)
                {
                    string _Directory = string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__ + _CharacterDetailData.CharacterID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
                    if (!CS_UtilitiesFileIO.DirectoryExists(_Directory)) CS_UtilitiesFileIO.DirectoryCreate(_Directory);

                    uint _UniqueID = (_NoteData.UniqueID != 0) ? _NoteData.UniqueID : _CharacterDetailData.NextUniqueID++;
                    var _FileName = string.Format("{0}/{1}{2}", _Directory, _UniqueID.ToString("00000000"), ".png");
                    CS_UtilitiesImages.SaveImageToFile(_ConnectedInstructionMessage.Texture2DImage, _FileName);
                }
                //---
                _CharacterDetailData.NoteData.Add(_NoteData);
            }
            #endregion

            // True only when an existing GM note was changed.
            return _Updated;
        }
        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNCampaignNoteToPlayer(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // Runs on the target character's owner, the GM controller and spectators when sent by
            // CampaignNoteToPlayer. The message and question handlers also call it locally.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Campaign Note To Player Received");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            // Notes with wrong array lengths are dropped before any data or file is touched.
            if (!ValidateNote(_ConnectedInstructionMessage)) return;

            // This reflects only the persisted copy, and it stays false outside Player mode. There
            // the popup always reads 'New Note Received', even when an existing note was updated
            // in the cached sheets.
            bool _Updated = false;

            #region Get Full Data On Server and Save

            // Only a Player-mode client writes to storage. If the target is the character
            // currently open in this game set, the in-memory active character is changed and the
            // sheet list is saved. Otherwise the character's JSON file is read, changed and
            // written back.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player)
            {
                foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                    {
                        // All three must match: the current game set ID, the current base game set
                        // ID, and the open character's ID. A character from another game set takes
                        // the file route even when its character ID matches.
                        if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID == _ConnectedPlayerData.CharacterGameSet &&
                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID == _ConnectedPlayerData.CharacterBaseGameSet &&
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID == _ConnectedPlayerData.CharacterSheet.CharacterID)
                        {
                            // The open character is changed in memory first, and SaveJSON then
                            // writes the sheet list that holds it, so the open sheet and the disk
                            // agree.
                            _Updated = AddNewNote(_ConnectedInstructionMessage, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle);
                            CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                        }
                        else
                        {
                            // CharacterFolder is used as the full path of the character's JSON
                            // file, both for the read here and for the write below.
                            var _CharacterData = JsonUtility.FromJson<DS_CharacterSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(_ConnectedPlayerData.CharacterFolder));

                            _Updated = AddNewNote(_ConnectedInstructionMessage, _CharacterData.CharacterSingleData);
                            // The file is written back with pretty-printed JSON, as the second
                            // ToJson argument asks.
                            CS_UtilitiesFileIO.FileWriteAllText(_ConnectedPlayerData.CharacterFolder, JsonUtility.ToJson(_CharacterData, true));
                        }
                    }
                }
            }

            #endregion

            #region Update Local Values

            // Cached copies are updated too. Every matching entry in both lists is changed, with
            // no break, each through AddNewNote. Each copy therefore assigns local IDs from its
            // own NextUniqueID counter.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                    if (_ConnectedPlayerData.CharacterSheet != null) AddNewNote(_ConnectedInstructionMessage, _ConnectedPlayerData.CharacterSheet);

            // MyPlayers holds this client's own characters, so the owning client's sheet view also
            // gets the note.
            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                    if (_MyPlayerData.CharacterSheet != null) AddNewNote(_ConnectedInstructionMessage, _MyPlayerData.CharacterSheet);

            #endregion

            // Reloads the notes list on the open sheet and passes in the current archived-notes
            // setting, so the view keeps its filter.
            StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadNotes(CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.ShowArchivedNotes, true));

            // The popup is optional per note. The message and question handlers pass false so that
            // their own dialogs are not covered by a second box.
            if (_ConnectedInstructionMessage.BoolArray[0])
            {
                if (_Updated)
                    CS_DialogModule.DialogController.DisplayInformationBox("Note Updated", "");
                else
                    CS_DialogModule.DialogController.DisplayInformationBox("New Note Received", "");
            }
        }
        //-------------------------------------------------------------
        public void CampaignNoteToPlayer(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        //-------------------------------------------------------------  
        {
            // GM-side sender for notes. It runs after the GM has filled the instruction with the
            // note fields and the target CharacterUniqueID.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Campaign Note To Player Sent");

            // Serialised once and reused for every recipient, so each client decodes identical
            // bytes.
            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            // Grouping by NetworkID keeps the first list entry per client, so a client controlling
            // several characters is sent one copy. The character match below is tested only
            // against that first entry.
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                // Recipients are the client whose first entry is the target character, plus every
                // GM controller and spectator. Other players do not see the note.
                if (_LoopPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    tno.Send("_TNCampaignNoteToPlayer", _LoopPlayerData.NetworkID, _SendData);
            }
        }

        #endregion
        #region Function Campaign To Character Quest GM and Player

        /// <summary>
        /// Shape check for a quest. It needs six strings [GM ID, name, notes, who, where, expiry],
        /// two ints [quest type, status], and one bool for the popup. Other lengths drop the quest
        /// silently.
        /// </summary>
        private bool ValidateQuest(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        {
            if (_ConnectedInstructionMessage.StringArray.Length != 6) return false;
            else if (_ConnectedInstructionMessage.IntArray.Length != 2) return false;
            else if (_ConnectedInstructionMessage.BoolArray.Length != 1) return false;
            else return true;
        }
        //-------------------------------------------------------------
        private bool AddNewQuest(CS_ConnectedInstructionData _ConnectedInstructionMessage, SellaTro.Data.DS_CharacterSingleJSON.DS_CharacterDetailData _CharacterDetailData)
        //-------------------------------------------------------------
        {
            #region Update Quest

            // Upserts a quest the same way AddNewNote handles notes. The return value is true for
            // an update and false for an addition.
            bool _Updated = false;
            // An empty GM quest ID skips the search, so such a quest is always added as new.
            if (!string.IsNullOrEmpty(_ConnectedInstructionMessage.StringArray[0]))
            {
                foreach (var _QuestData in _CharacterDetailData.QuestData)
                {
                    if (_ConnectedInstructionMessage.StringArray[0] == _QuestData.GMUniqueID)
                    {
                        _Updated = true;

                        // Unlike notes, an update also rewrites the quest type and the status. A
                        // GM can therefore change a quest's state by resending it with the same
                        // ID.
                        _QuestData.FromGM = (CS_GlobalCollections.ENUM_QuestType)_ConnectedInstructionMessage.IntArray[0];
                        _QuestData.Name = _ConnectedInstructionMessage.StringArray[1];
                        _QuestData.DMNotes = _ConnectedInstructionMessage.StringArray[2];

                        _QuestData.Who = _ConnectedInstructionMessage.StringArray[3];
                        _QuestData.Where = _ConnectedInstructionMessage.StringArray[4];
                        _QuestData.Expiry = _ConnectedInstructionMessage.StringArray[5];
                        _QuestData.Status = (CS_GlobalCollections.ENUM_QuestStatusType)_ConnectedInstructionMessage.IntArray[1];

                        if (_ConnectedInstructionMessage.Texture2DImage != null)
                        {
                            string _Directory = string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__ + _CharacterDetailData.CharacterID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
                            if (!CS_UtilitiesFileIO.DirectoryExists(_Directory)) CS_UtilitiesFileIO.DirectoryCreate(_Directory);

                            // Same image naming as notes: the quest's UniqueID padded to eight
                            // digits plus .png, with a fresh NextUniqueID drawn only when the
                            // UniqueID is 0.
                            uint _UniqueID = (_QuestData.UniqueID != 0) ? _QuestData.UniqueID : _CharacterDetailData.NextUniqueID++;
                            var _FileName = string.Format("{0}/{1}{2}", _Directory, _UniqueID.ToString("00000000"), ".png");
                            CS_UtilitiesImages.SaveImageToFile(_ConnectedInstructionMessage.Texture2DImage, _FileName);
                        }

                        break;
                    }
                }
            }

            #endregion
            #region New Quest

            // No existing quest with this GM ID, or no ID given, so a new quest is built from all
            // six strings and both ints.
            if (!_Updated)
            {
                DS_CharacterSingleJSON.DS_QuestData _QuestData = new DS_CharacterSingleJSON.DS_QuestData();
                // New quests share the character's NextUniqueID counter with notes, so note and
                // quest IDs do not collide within one character.
                _QuestData.UniqueID = _CharacterDetailData.NextUniqueID++;
                _QuestData.GMUniqueID = _ConnectedInstructionMessage.StringArray[0];

                _QuestData.FromGM = (CS_GlobalCollections.ENUM_QuestType)_ConnectedInstructionMessage.IntArray[0];
                _QuestData.Name = _ConnectedInstructionMessage.StringArray[1];
                _QuestData.DMNotes = _ConnectedInstructionMessage.StringArray[2];

                _QuestData.Who = _ConnectedInstructionMessage.StringArray[3];
                _QuestData.Where = _ConnectedInstructionMessage.StringArray[4];
                _QuestData.Expiry = _ConnectedInstructionMessage.StringArray[5];
                _QuestData.Status = (CS_GlobalCollections.ENUM_QuestStatusType)_ConnectedInstructionMessage.IntArray[1];

                if (_ConnectedInstructionMessage.Texture2DImage != null)
                {
                    string _Directory = string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__ + _CharacterDetailData.CharacterID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
                    if (!CS_UtilitiesFileIO.DirectoryExists(_Directory)) CS_UtilitiesFileIO.DirectoryCreate(_Directory);

                    uint _UniqueID = (_QuestData.UniqueID != 0) ? _QuestData.UniqueID : _CharacterDetailData.NextUniqueID++;
                    var _FileName = string.Format("{0}/{1}{2}", _Directory, _UniqueID.ToString("00000000"), ".png");
                    CS_UtilitiesImages.SaveImageToFile(_ConnectedInstructionMessage.Texture2DImage, _FileName);
                }
                //---
                _CharacterDetailData.QuestData.Add(_QuestData);
            }
            #endregion

            // True only when an existing GM quest was changed.
            return _Updated;
        }
        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNCampaignQuestToPlayer(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // Mirrors the note receiver: it validates, persists in Player mode, updates the cached
            // sheets, reloads the quest list and optionally shows a popup.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Campaign Quest To Player Received");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            if (!ValidateQuest(_ConnectedInstructionMessage)) return;

            // As with notes, this stays false outside Player mode, so the popup there always says
            // a new quest was received.
            bool _Updated = false;

            #region Get Full Data On Server and Save

            // Persistence follows the same rule as notes: the open character in the current game
            // set is changed in memory and saved, and any other character is changed in its JSON
            // file.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player)
            {
                foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                    {
                        if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID == _ConnectedPlayerData.CharacterGameSet &&
                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID == _ConnectedPlayerData.CharacterBaseGameSet &&
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID == _ConnectedPlayerData.CharacterSheet.CharacterID)
                        {
                            // The open character is updated and then the sheet list saved, keeping
                            // memory and disk in step.
                            _Updated = AddNewQuest(_ConnectedInstructionMessage, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle);
                            CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                        }
                        else
                        {
                            // A closed character is read from its JSON file, changed, and written
                            // straight back.
                            var _CharacterData = JsonUtility.FromJson<DS_CharacterSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(_ConnectedPlayerData.CharacterFolder));

                            _Updated = AddNewQuest(_ConnectedInstructionMessage, _CharacterData.CharacterSingleData);
                            CS_UtilitiesFileIO.FileWriteAllText(_ConnectedPlayerData.CharacterFolder, JsonUtility.ToJson(_CharacterData, true));
                        }

                    }
                }
            }

            #endregion
            #region Update Local Values

            // Every matching cached entry in both lists gets the quest, each through AddNewQuest
            // with its own ID counter.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                    if (_ConnectedPlayerData.CharacterSheet != null) AddNewQuest(_ConnectedInstructionMessage, _ConnectedPlayerData.CharacterSheet);

            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                    if (_MyPlayerData.CharacterSheet != null) AddNewQuest(_ConnectedInstructionMessage, _MyPlayerData.CharacterSheet);

            #endregion

            // Reloads the quest list on the sheet, keeping the current archived-quests setting.
            StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadQuests(CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.ShowArchivedQuests, true));

            // The popup wording depends on whether the persisted copy already held this quest.
            if (_ConnectedInstructionMessage.BoolArray[0])
            {
                if (_Updated)
                    CS_DialogModule.DialogController.DisplayInformationBox("Quest Updated", "");
                else
                    CS_DialogModule.DialogController.DisplayInformationBox("New Quest Received", "");
            }
        }
        //-------------------------------------------------------------
        public void CampaignQuestToPlayer(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        //-------------------------------------------------------------  
        {
            // GM-side sender for quests, with the same recipient rule as notes.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Campaign Quest To Player Sent");

            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            // One entry per network ID, taking the first entry of each group.
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                // The owner of the target character, every GM controller and every spectator
                // receive the quest.
                if (_LoopPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    tno.Send("_TNCampaignQuestToPlayer", _LoopPlayerData.NetworkID, _SendData);
            }
        }

        #endregion
        #region Function Hit Point Change

        #region Called from Player Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendHitPointChangeByPlayer(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // Host-side receiver for a player's own hit point change. GM controllers and
            // spectators also run it when SendHitPointChangeByPlayer routes to them. The payload
            // is IntArray [hit points left, maximum, temporary hit points] and BoolArray [dead,
            // stable].
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Hit Point Change Received (PLAYER)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            // Holds the net change shown by the spectator animation. A positive value counts as
            // healing, while zero or a negative value counts as damage.
            int _DifferenceValue = 0;
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                // Reset for each entry, so a non-matching entry or a matching entry with a null
                // sheet leaves 0.
                _DifferenceValue = 0;
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    // The net change counts both pools. Suppose 20 hit points were left with a
                    // HitPoint stack value of 5, and the message brings 14 with 0 temporary. The
                    // difference is (14 - 20) + (0 - 5) = -11, which selects the damage display.
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        // Current Points - Change
                        _DifferenceValue = _ConnectedInstructionMessage.IntArray[0] - _ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft;

                        // Check if the character had temp hit points
                        _DifferenceValue += _ConnectedInstructionMessage.IntArray[2] - CS_StackingModule.GetStackValue(_ConnectedPlayerData.CharacterSheet.StackData, CS_StackingModule.ENUM_StackType.HitPoint);

                        // Hit points left and maximum are taken as sent. The receiver does not
                        // check them against each other or clamp them.
                        _ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft = _ConnectedInstructionMessage.IntArray[0];
                        _ConnectedPlayerData.CharacterSheet.HitStats.HitPointsMax = _ConnectedInstructionMessage.IntArray[1];

                        // A positive temporary amount is added to the HitPoint stack. Zero or less
                        // calls RemoveFromStack for that stack type with an empty name.
                        if (_ConnectedInstructionMessage.IntArray[2] > 0) CS_StackingModule.AddToStack(_ConnectedPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "", _ConnectedInstructionMessage.IntArray[2]);
                        else CS_StackingModule.RemoveFromStack(_ConnectedPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "");

                        // Dead and stable are taken from the message, and unconscious is derived
                        // from them below.
                        _ConnectedPlayerData.CharacterSheet.IsDead = _ConnectedInstructionMessage.BoolArray[0];
                        _ConnectedPlayerData.CharacterSheet.IsStable = _ConnectedInstructionMessage.BoolArray[1];

                        // Unconscious is true only when the character is neither dead nor stable
                        // and has 0 or fewer hit points. For example, 0 hit points while not
                        // stable means unconscious, and 0 hit points while stable means not.
                        if (!_ConnectedPlayerData.CharacterSheet.IsDead && !_ConnectedPlayerData.CharacterSheet.IsStable && _ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft <= 0)
                            _ConnectedPlayerData.CharacterSheet.IsUnconscious = true;
                        else
                            _ConnectedPlayerData.CharacterSheet.IsUnconscious = false;

                        // Being back above 0 hit points clears both death save counters, so a
                        // revived character starts fresh if knocked down again.
                        if (_ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft > 0)
                        {
                            _ConnectedPlayerData.CharacterSheet.HitStats.DeathSaveSuccess = 0;
                            _ConnectedPlayerData.CharacterSheet.HitStats.DeathSaveFailure = 0;
                        }
                    }
                    #region Encounter Engine Refresh

                    // The encounter engine is notified for the matching entry even when its cached
                    // sheet is null.
                    if (CS_EncounterEngine.EncounterEngineInstance != null) CS_EncounterEngine.EncounterEngineInstance.PlayerHasBeenChanged(_ConnectedInstructionMessage.CharacterUniqueID);

                    #endregion
                    #region Server Spectator Refresh

                    // The spectator refresh runs only on a client with a spectator layout.
                    if (SpectatorLayout != null)
                    {
                        // The spectator animation receives the raw instruction bytes plus the
                        // computed net change. The sign of the change chooses heal or damage, as
                        // in the example above.
                        if (CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance != null) CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance.TNSendSpectatorAnimationEvent(_InstructionData, _DifferenceValue > 0 ? (int)CS_GlobalCollections.ENUM_HitDisplayType.Mess_HealDisplay : (int)CS_GlobalCollections.ENUM_HitDisplayType.Mess_DamageDisplay, _DifferenceValue);
                        // After the animation event, the spectator view is forced to redraw this
                        // character from the updated entry.
                        SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);
                    }

                    #endregion
                    // Only the first ConnectedPlayersList entry for the character is changed. This
                    // receiver does not touch the MyPlayers copies.
                    break;
                }
            }
        }
        //-------------------------------------------------------------
        public void SendHitPointChangeByPlayer(CS_ConnectedInstructionData _ConnectedInstructionMessage, bool _ChangeDoneByGM = false)
        //-------------------------------------------------------------
        {
            // Runs on the player's client. The payload goes to the host as a player change, then
            // to every other distinct client. It goes as a GM change when _ChangeDoneByGM is set,
            // as a player change to GM controllers and spectators, and as a GM change to other
            // players. The sender's own copies are updated directly below.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Hit Point Change Sent (PLAYER)");

            // Serialised once and reused for the host and every other recipient.
            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            // Target.Host delivers the player-change RFC to the host, whose receiver updates its
            // cached entry and the spectator view.
            tno.Send("_TNSendHitPointChangeByPlayer", Target.Host, _SendData);

            #region Push to Other Clients

            // One send per network ID, using the first list entry of each client to decide its
            // client type.
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                // This client's own playerID is skipped, so the sender never receives its own
                // change and must apply it itself below.
                if (TNManager.playerID == _LoopPlayerData.NetworkID) continue;
                else if (_ChangeDoneByGM)
                    tno.Send("_TNSendHitPointChangeByGM", _LoopPlayerData.NetworkID, _SendData);
                else if (_LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    tno.Send("_TNSendHitPointChangeByPlayer", _LoopPlayerData.NetworkID, _SendData);
                else
                    tno.Send("_TNSendHitPointChangeByGM", _LoopPlayerData.NetworkID, _SendData);
            }

            #endregion
            #region UI Refresh on Server

            // Applies the receiver's rules to the first matching ConnectedPlayersList entry on
            // this client, without the difference, encounter or spectator refresh.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        // Same assignments and unconscious and death-save rules as the receiver,
                        // so this client's cached entry matches what the others now hold.
                        _ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft = _ConnectedInstructionMessage.IntArray[0];
                        _ConnectedPlayerData.CharacterSheet.HitStats.HitPointsMax = _ConnectedInstructionMessage.IntArray[1];

                        if (_ConnectedInstructionMessage.IntArray[2] > 0) CS_StackingModule.AddToStack(_ConnectedPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "", _ConnectedInstructionMessage.IntArray[2]);
                        else CS_StackingModule.RemoveFromStack(_ConnectedPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "");

                        _ConnectedPlayerData.CharacterSheet.IsDead = _ConnectedInstructionMessage.BoolArray[0];
                        _ConnectedPlayerData.CharacterSheet.IsStable = _ConnectedInstructionMessage.BoolArray[1];
                        if (!_ConnectedPlayerData.CharacterSheet.IsDead && !_ConnectedPlayerData.CharacterSheet.IsStable && _ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft <= 0)
                            _ConnectedPlayerData.CharacterSheet.IsUnconscious = true;
                        else
                            _ConnectedPlayerData.CharacterSheet.IsUnconscious = false;
                        if (_ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft > 0)
                        {
                            _ConnectedPlayerData.CharacterSheet.HitStats.DeathSaveSuccess = 0;
                            _ConnectedPlayerData.CharacterSheet.HitStats.DeathSaveFailure = 0;
                        }
                    }
                    // Only the first match is updated, which mirrors the receiver.
                    break;
                }
            }

            // MyPlayers holds this client's own characters. The first match gets the same update
            // so that its sheet shows the new values.
            foreach (var _MyServerPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                if (_MyServerPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_MyServerPlayerData.CharacterSheet != null)
                    {
                        _MyServerPlayerData.CharacterSheet.HitStats.HitPointsLeft = _ConnectedInstructionMessage.IntArray[0];
                        _MyServerPlayerData.CharacterSheet.HitStats.HitPointsMax = _ConnectedInstructionMessage.IntArray[1];

                        if (_ConnectedInstructionMessage.IntArray[2] > 0) CS_StackingModule.AddToStack(_MyServerPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "", _ConnectedInstructionMessage.IntArray[2]);
                        else CS_StackingModule.RemoveFromStack(_MyServerPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "");

                        _MyServerPlayerData.CharacterSheet.IsDead = _ConnectedInstructionMessage.BoolArray[0];
                        _MyServerPlayerData.CharacterSheet.IsStable = _ConnectedInstructionMessage.BoolArray[1];
                        if (!_MyServerPlayerData.CharacterSheet.IsDead && !_MyServerPlayerData.CharacterSheet.IsStable && _MyServerPlayerData.CharacterSheet.HitStats.HitPointsLeft <= 0)
                            _MyServerPlayerData.CharacterSheet.IsUnconscious = true;
                        else
                            _MyServerPlayerData.CharacterSheet.IsUnconscious = false;
                        if (_MyServerPlayerData.CharacterSheet.HitStats.HitPointsLeft > 0)
                        {
                            _MyServerPlayerData.CharacterSheet.HitStats.DeathSaveSuccess = 0;
                            _MyServerPlayerData.CharacterSheet.HitStats.DeathSaveFailure = 0;
                        }
                    }
                    break;
                }
            }

            #endregion
        }

        #endregion
        #region Called from Server Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendHitPointChangeByGM(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // Receiver for GM-authoritative hit point changes, sent by SendHitPointChangeByGM or
            // routed from SendHitPointChangeByPlayer. A Player-mode client that owns the character
            // persists the change, resets death saves when the character goes unconscious or
            // wakes, plays a heal or damage animation when something changed, and refreshes the
            // stack view. Every client then updates its cached copies.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Hit Point Change Received (GM)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            // Values captured from the persisted character before the change. The animation
            // compares the new values against these.
            int _ValueOrg = 0;
            int _HPTempOrg = 0;
            int _HPMax = 0;
            string _CharacterName;
            int _DifferenceValue;

            #region Get Full Data On Server and Save

            // Only the owning Player-mode client holds the character's file, so only it persists
            // and animates.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player)
            {
                foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                    {
                        // The same open-character test as the other receivers chooses between
                        // changing the in-memory sheet and changing the JSON file.
                        if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID == _ConnectedPlayerData.CharacterGameSet &&
                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID == _ConnectedPlayerData.CharacterBaseGameSet &&
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID == _ConnectedPlayerData.CharacterSheet.CharacterID)
                        {
                            _CharacterName = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName;
                            _ValueOrg = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsLeft;
                            _HPMax = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsMax;
                            _HPTempOrg = CS_StackingModule.GetStackValue(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.HitPoint);

                            bool _IsDead = _ConnectedInstructionMessage.BoolArray[0];
                            bool _IsStable = _ConnectedInstructionMessage.BoolArray[1];
                            // Unconsciousness is computed from the incoming hit points while the
                            // stored flag still holds the old state, so the two branches below
                            // detect a transition. Going unconscious, or waking while not dead,
                            // resets both death save counters. A character who stays unconscious
                            // keeps its counters.
                            bool _IsUnconscious = (!_IsDead && !_IsStable && _ConnectedInstructionMessage.IntArray[0] <= 0);
                            // Old flag false, new true and not dead: the character has just
                            // dropped, so death saves start from zero.
                            if (!CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsUnconscious && _IsUnconscious && !_IsDead)
                            {
                                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveFailure = 0;
                                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveSuccess = 0;
                            }
                            else if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsUnconscious && !_IsUnconscious && !_IsDead)
                            {
                                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveFailure = 0;
                                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveSuccess = 0;
                            }

                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsLeft = _ConnectedInstructionMessage.IntArray[0];
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsMax = _ConnectedInstructionMessage.IntArray[1];

                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsDead = _IsDead;
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsStable = _IsStable;
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsUnconscious = _IsUnconscious;

                            // Temporary points are added before the difference check, so the stack
                            // value read below already includes them. Removal for a zero amount
                            // waits until after the check.
                            if (_ConnectedInstructionMessage.IntArray[2] > 0) CS_StackingModule.AddToStack(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "", _ConnectedInstructionMessage.IntArray[2]);

                            // The animation is played only when hit points left or the temporary
                            // amount differ from the captured values.
                            if (_ValueOrg != _ConnectedInstructionMessage.IntArray[0] || _HPTempOrg != _ConnectedInstructionMessage.IntArray[2])
                            {
                                // When temporary points remain, their change is added to the hit
                                // point change; otherwise only hit points count. For example, 20
                                // left before and 14 now, with a stack value not above zero, gives
                                // 14 - 20 = -6. A value not above zero selects the damage display.
                                if (CS_StackingModule.GetStackValue(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.HitPoint) > 0)
                                {
                                    var _Diff = _ConnectedInstructionMessage.IntArray[0] - _ValueOrg;
                                    _Diff += (_ConnectedInstructionMessage.IntArray[2] - _HPTempOrg);
                                    _DifferenceValue = _Diff;
                                }
                                else
                                {
                                    _DifferenceValue = (_ConnectedInstructionMessage.IntArray[0] - _ValueOrg);
                                }
                                
                                // The animation is skipped when no character sheet functions
                                // exist. The name shown comes from the cached sheet of the
                                // MyPlayers entry.
                                if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions != null)
                                    CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.PlayAnimationForCharacter(_ConnectedInstructionMessage.CharacterUniqueID, (_DifferenceValue > 0) ? CS_GlobalCollections.ENUM_HitDisplayType.Mess_HealDisplay : CS_GlobalCollections.ENUM_HitDisplayType.Mess_DamageDisplay, _DifferenceValue,
                                                                                        _ConnectedPlayerData.CharacterSheet.CharacterName);
                            }

                            // Removal for a zero or negative temporary amount comes after the
                            // animation so that it does not affect the difference calculation.
                            if (_ConnectedInstructionMessage.IntArray[2] <= 0) CS_StackingModule.RemoveFromStack(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "");

                            // Tells the open sheet to redraw its HitPoint stack from the updated
                            // data.
                            if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions != null) CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.RefreshStackFromNetworkUpdate(CS_StackingModule.ENUM_StackType.HitPoint);

                            // Saves the sheet list holding the open character, so the change
                            // survives a restart.
                            CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                        }
                        else
                        {
                            // A character that is not open is read from its JSON file, updated by
                            // the same rules and written back.
                            var _CharacterData = JsonUtility.FromJson<DS_CharacterSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(_ConnectedPlayerData.CharacterFolder));

                            _CharacterName = _CharacterData.CharacterSingleData.CharacterName;
                            _ValueOrg = _CharacterData.CharacterSingleData.HitStats.HitPointsLeft;
                            _HPMax = _CharacterData.CharacterSingleData.HitStats.HitPointsMax;
                            _HPTempOrg = CS_StackingModule.GetStackValue(_CharacterData.CharacterSingleData.StackData, CS_StackingModule.ENUM_StackType.HitPoint);

                            bool _IsDead = _ConnectedInstructionMessage.BoolArray[0];
                            bool _IsStable = _ConnectedInstructionMessage.BoolArray[1];
                            // Same transition rule as for the open character: entering or leaving
                            // unconsciousness while not dead clears the death saves.
                            bool _IsUnconscious = (!_IsDead && !_IsStable && _ConnectedInstructionMessage.IntArray[0] <= 0);
                            if (!_CharacterData.CharacterSingleData.IsUnconscious && _IsUnconscious && !_IsDead)
                            {
                                _CharacterData.CharacterSingleData.HitStats.DeathSaveFailure = 0;
                                _CharacterData.CharacterSingleData.HitStats.DeathSaveSuccess = 0;
                            }
                            else if (_CharacterData.CharacterSingleData.IsUnconscious && !_IsUnconscious && !_IsDead)
                            {
                                _CharacterData.CharacterSingleData.HitStats.DeathSaveFailure = 0;
                                _CharacterData.CharacterSingleData.HitStats.DeathSaveSuccess = 0;
                            }

                            _CharacterData.CharacterSingleData.HitStats.HitPointsLeft = _ConnectedInstructionMessage.IntArray[0];
                            _CharacterData.CharacterSingleData.HitStats.HitPointsMax = _ConnectedInstructionMessage.IntArray[1];

                            _CharacterData.CharacterSingleData.IsDead = _IsDead;
                            _CharacterData.CharacterSingleData.IsStable = _IsStable;
                            _CharacterData.CharacterSingleData.IsUnconscious = _IsUnconscious;

                            if (_ConnectedInstructionMessage.IntArray[2] > 0) CS_StackingModule.AddToStack(_CharacterData.CharacterSingleData.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "", _ConnectedInstructionMessage.IntArray[2]);

                            // The closed-character path animates in the same way, comparing the
                            // file's old values with the incoming ones.
                            if (_ValueOrg != _ConnectedInstructionMessage.IntArray[0] || _HPTempOrg != _ConnectedInstructionMessage.IntArray[2])
                            {
                                if (CS_StackingModule.GetStackValue(_CharacterData.CharacterSingleData.StackData, CS_StackingModule.ENUM_StackType.HitPoint) > 0)
                                    _DifferenceValue = (_ConnectedInstructionMessage.IntArray[0] - _ValueOrg) + (_ConnectedInstructionMessage.IntArray[2] - _HPTempOrg);
                                else
                                    _DifferenceValue = (_ConnectedInstructionMessage.IntArray[0] - _ValueOrg);
                                if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions != null)
                                    CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.PlayAnimationForCharacter(_ConnectedInstructionMessage.CharacterUniqueID, (_DifferenceValue > 0) ? CS_GlobalCollections.ENUM_HitDisplayType.Mess_HealDisplay : CS_GlobalCollections.ENUM_HitDisplayType.Mess_DamageDisplay, _DifferenceValue,
                                                                                        _ConnectedPlayerData.CharacterSheet.CharacterName);
                            }

                            // Zero or negative temporary points are removed only after the
                            // difference was taken.
                            if (_ConnectedInstructionMessage.IntArray[2] <= 0) CS_StackingModule.RemoveFromStack(_CharacterData.CharacterSingleData.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "");

                            // The character's JSON file is written back in pretty-printed form.
                            CS_UtilitiesFileIO.FileWriteAllText(_ConnectedPlayerData.CharacterFolder, JsonUtility.ToJson(_CharacterData, true));
                        }

                        // Only hit points left are copied to this MyPlayers entry here. The
                        // MyPlayers loop further down rewrites its full set of fields.
                        if (_ConnectedPlayerData.CharacterSheet != null) _ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft = _ConnectedInstructionMessage.IntArray[0];
                        break;
                    }
                }
            }

            #endregion
            #region Update Local Values

            // The first matching ConnectedPlayersList entry gets the full update and a spectator
            // refresh. Its net change is measured against its own cached values, not the persisted
            // ones.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                // Reset for each entry, so a non-matching entry or a null sheet gives the
                // spectator event a 0 change.
                _DifferenceValue = 0;
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    // Same unconscious and death-save rules as the player-change receiver, applied
                    // to the cached sheet.
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        // Current Points - Change
                        _DifferenceValue = _ConnectedInstructionMessage.IntArray[0] - _ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft;

                        // Check if the character had temp hit points
                        _DifferenceValue += _ConnectedInstructionMessage.IntArray[2] - CS_StackingModule.GetStackValue(_ConnectedPlayerData.CharacterSheet.StackData, CS_StackingModule.ENUM_StackType.HitPoint);

                        _ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft = _ConnectedInstructionMessage.IntArray[0];
                        _ConnectedPlayerData.CharacterSheet.HitStats.HitPointsMax = _ConnectedInstructionMessage.IntArray[1];

                        if (_ConnectedInstructionMessage.IntArray[2] > 0) CS_StackingModule.AddToStack(_ConnectedPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "", _ConnectedInstructionMessage.IntArray[2]);
                        else CS_StackingModule.RemoveFromStack(_ConnectedPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "");


                        _ConnectedPlayerData.CharacterSheet.IsDead = _ConnectedInstructionMessage.BoolArray[0];
                        _ConnectedPlayerData.CharacterSheet.IsStable = _ConnectedInstructionMessage.BoolArray[1];
                        if (!_ConnectedPlayerData.CharacterSheet.IsDead && !_ConnectedPlayerData.CharacterSheet.IsStable && _ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft <= 0)
                            _ConnectedPlayerData.CharacterSheet.IsUnconscious = true;
                        else
                            _ConnectedPlayerData.CharacterSheet.IsUnconscious = false;
                        if (_ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft > 0)
                        {
                            _ConnectedPlayerData.CharacterSheet.HitStats.DeathSaveSuccess = 0;
                            _ConnectedPlayerData.CharacterSheet.HitStats.DeathSaveFailure = 0;
                        }
                    }

                    #region Server Spectator Refresh

                    if (SpectatorLayout != null)
                    {
                        // Spectators get the animation event with the change computed from the
                        // cached entry. A positive change shows as healing and anything else as
                        // damage.
                        if (CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance != null) CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance.TNSendSpectatorAnimationEvent(_InstructionData, _DifferenceValue > 0 ? (int)CS_GlobalCollections.ENUM_HitDisplayType.Mess_HealDisplay : (int)CS_GlobalCollections.ENUM_HitDisplayType.Mess_DamageDisplay, _DifferenceValue);
                        SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);
                    }

                    #endregion
                    break;
                }
            }

            // This client's own copy gets the same fields and rules, and only the first match is
            // changed.
            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_MyPlayerData.CharacterSheet != null)
                    {
                        _MyPlayerData.CharacterSheet.HitStats.HitPointsLeft = _ConnectedInstructionMessage.IntArray[0];
                        _MyPlayerData.CharacterSheet.HitStats.HitPointsMax = _ConnectedInstructionMessage.IntArray[1];

                        if (_ConnectedInstructionMessage.IntArray[2] > 0) CS_StackingModule.AddToStack(_MyPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "", _ConnectedInstructionMessage.IntArray[2]);
                        else CS_StackingModule.RemoveFromStack(_MyPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "");

                        _MyPlayerData.CharacterSheet.IsDead = _ConnectedInstructionMessage.BoolArray[0];
                        _MyPlayerData.CharacterSheet.IsStable = _ConnectedInstructionMessage.BoolArray[1];
                        if (!_MyPlayerData.CharacterSheet.IsDead && !_MyPlayerData.CharacterSheet.IsStable && _MyPlayerData.CharacterSheet.HitStats.HitPointsLeft <= 0)
                            _MyPlayerData.CharacterSheet.IsUnconscious = true;
                        else
                            _MyPlayerData.CharacterSheet.IsUnconscious = false;
                        if (_MyPlayerData.CharacterSheet.HitStats.HitPointsLeft > 0)
                        {
                            _MyPlayerData.CharacterSheet.HitStats.DeathSaveSuccess = 0;
                            _MyPlayerData.CharacterSheet.HitStats.DeathSaveFailure = 0;
                        }
                    }
                    break;
                }

            #endregion
        }
        //-------------------------------------------------------------
        private void GetNewHitPoints(ref int _NewHP, ref int _NewTempHP, int _NewValue, int _OriginalValue)
        //-------------------------------------------------------------
        {
            // Splits a hit point drop between temporary and regular points. When _NewTempHP is
            // positive and _NewValue is below _OriginalValue, damage comes off the temporary pool
            // first and any remainder comes off _NewHP. Otherwise _NewHP simply becomes _NewValue
            // and _NewTempHP is left as it is.
            int _ModifiedValue = _NewValue - _OriginalValue;
            // Both conditions are needed: healing, or a drop with no temporary points, takes the
            // plain assignment path.
            if (_NewTempHP > 0 && _ModifiedValue < 0)
            {
                // In the case of damage, use the temp values from the server as it has calculated the remainders etc
                int _Damage = Mathf.Abs(_ModifiedValue);

                // For example, with a temporary pool of 10, original 20 and new 12, the damage of
                // 8 leaves the temporary pool at 2 and _NewHP unchanged. With a temporary pool of
                // 5, the else branch brings it to 0 and takes the other 3 from _NewHP.
                if (_NewTempHP > _Damage) _NewTempHP = _NewTempHP - _Damage;
                else
                {
                    _Damage -= _NewTempHP;
                    _NewTempHP = 0;
                    _NewHP = _NewHP - _Damage;
                }
            }
            else
                _NewHP = _NewValue;
        }
        //-------------------------------------------------------------
        public void SendHitPointChangeByGM(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        //-------------------------------------------------------------
        {
            // GM-side sender. Each distinct client whose first list entry is a player, a GM
            // controller or a spectator receives one GM change. Other client types receive
            // nothing.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Hit Point Change Sent (GM)");

            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            // Grouping by NetworkID avoids duplicate sends to clients controlling several
            // characters.
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                // Unlike the player sender, this loop does not skip the sender's own playerID.
                if (_LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    tno.Send("_TNSendHitPointChangeByGM", _LoopPlayerData.NetworkID, _SendData);
            }
        }

        #endregion
        #endregion
        #region Function Hit Dice Change

        #region Called from Player Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendHitDiceChangeByPlayer(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // Player-change receiver for hit dice. The payload is StringArray[0] class name and
            // IntArray [hit dice left, maximum].
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Hit Dice Change Received (PLAYER)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        // Only the first class with that exact name is updated. An unknown name
                        // changes nothing, but the encounter and spectator refresh below still
                        // run.
                        foreach (var _ClassData in _ConnectedPlayerData.CharacterSheet.PersonalDetails.ClassStats)
                        {
                            if (_ClassData.Name == _ConnectedInstructionMessage.StringArray[0])
                            {
                                _ClassData.HitDiceLeft = _ConnectedInstructionMessage.IntArray[0];
                                _ClassData.HitDiceMax = _ConnectedInstructionMessage.IntArray[1];
                                break;
                            }
                        }
                    }
                    #region Encounter Engine Refresh
                    // The encounter engine is told the character changed whether or not a class
                    // matched.
                    if (CS_EncounterEngine.EncounterEngineInstance != null) CS_EncounterEngine.EncounterEngineInstance.PlayerHasBeenChanged(_ConnectedInstructionMessage.CharacterUniqueID);
                    #endregion
                    #region Server Spectator Refresh

                    // The spectator view redraws the character without an animation, since hit
                    // dice have none here.
                    if (SpectatorLayout != null) SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);

                    #endregion
                    break;
                }
            }
        }
        //-------------------------------------------------------------
        public void SendHitDiceChangeByPlayer(CS_ConnectedInstructionData _ConnectedInstructionMessage, bool _ChangeDoneByGM = false)
        //-------------------------------------------------------------
        {
            // Sender for a player's hit dice change. Routing matches the hit point sender: host
            // first, then each other client by client type and _ChangeDoneByGM.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Hit Dice Change Sent (PLAYER)");

            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            // Target.Host receives the player-change RFC.
            tno.Send("_TNSendHitDiceChangeByPlayer", Target.Host, _SendData);

            #region Push to Other Clients

            // This client is skipped and gets its copies updated directly below.
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                if (TNManager.playerID == _LoopPlayerData.NetworkID) continue;
                else if (_ChangeDoneByGM)
                    tno.Send("_TNSendHitDiceChangeByGM", _LoopPlayerData.NetworkID, _SendData);
                else if (_LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    tno.Send("_TNSendHitDiceChangeByPlayer", _LoopPlayerData.NetworkID, _SendData);
                else
                    tno.Send("_TNSendHitDiceChangeByGM", _LoopPlayerData.NetworkID, _SendData);
            }

            #endregion
            #region UI Refresh on Server

            // The sender's cached entry gets the same class lookup and values as the receivers.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        foreach (var _ClassData in _ConnectedPlayerData.CharacterSheet.PersonalDetails.ClassStats)
                        {
                            if (_ClassData.Name == _ConnectedInstructionMessage.StringArray[0])
                            {
                                _ClassData.HitDiceLeft = _ConnectedInstructionMessage.IntArray[0];
                                _ClassData.HitDiceMax = _ConnectedInstructionMessage.IntArray[1];
                                break;
                            }
                        }
                    }
                    break;
                }
            }

            // This client's own copy of the character is updated by the same class-name match.
            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_MyPlayerData.CharacterSheet != null)
                    {
                        foreach (var _ClassData in _MyPlayerData.CharacterSheet.PersonalDetails.ClassStats)
                        {
                            if (_ClassData.Name == _ConnectedInstructionMessage.StringArray[0])
                            {
                                _ClassData.HitDiceLeft = _ConnectedInstructionMessage.IntArray[0];
                                _ClassData.HitDiceMax = _ConnectedInstructionMessage.IntArray[1];
                                break;
                            }
                        }
                    }
                    break;
                }

            #endregion
        }

        #endregion
        #region Called from Server Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendHitDiceChangeByGM(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // GM-change receiver for hit dice. A Player-mode owner persists the change and, if hit
            // dice left changed, shows a notice with the old and new values. All clients update
            // their cached copies.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Hit Dice Change Received (GM)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            // These stay 0 when the class is not found. A notice then reports a change from 0 to
            // the sent value.
            int _OrgValue = 0;
            int _MaxValue = 0;

            #region Get Full Data On Server and Save

            // Only a Player-mode client persists, and only for the first matching character among
            // its own.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player)
            {
                string _CharacterName;
                foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                    {
                        // The open-character test decides whether the in-memory sheet or the JSON
                        // file is changed.
                        if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID == _ConnectedPlayerData.CharacterGameSet &&
                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID == _ConnectedPlayerData.CharacterBaseGameSet &&
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID == _ConnectedPlayerData.CharacterSheet.CharacterID)
                        {
                            _CharacterName = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName;
                            foreach (var _ClassData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats)
                            {
                                if (_ClassData.Name == _ConnectedInstructionMessage.StringArray[0])
                                {
                                    // The old values are read before being overwritten so that the
                                    // notice below can show the change.
                                    _OrgValue = _ClassData.HitDiceLeft;
                                    _MaxValue = _ClassData.HitDiceMax;
                                    _ClassData.HitDiceLeft = _ConnectedInstructionMessage.IntArray[0];
                                    _ClassData.HitDiceMax = _ConnectedInstructionMessage.IntArray[1];
                                    break;
                                }
                            }
                            
                            // Redraws the HitDice stack on the open sheet from the updated data.
                            if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions != null) CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.RefreshStackFromNetworkUpdate(CS_StackingModule.ENUM_StackType.HitDice);

                            // Saves the sheet list holding the open character.
                            CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                        }
                        else
                        {
                            // A closed character's file is read, updated by class name and written
                            // back.
                            var _CharacterData = JsonUtility.FromJson<DS_CharacterSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(_ConnectedPlayerData.CharacterFolder));

                            _CharacterName = _CharacterData.CharacterSingleData.CharacterName;
                            foreach (var _ClassData in _CharacterData.CharacterSingleData.PersonalDetails.ClassStats)
                            {
                                if (_ClassData.Name == _ConnectedInstructionMessage.StringArray[0])
                                {
                                    _OrgValue = _ClassData.HitDiceLeft;
                                    _MaxValue = _ClassData.HitDiceMax;
                                    _ClassData.HitDiceLeft = _ConnectedInstructionMessage.IntArray[0];
                                    _ClassData.HitDiceMax = _ConnectedInstructionMessage.IntArray[1];
                                    break;
                                }
                            }

                            CS_UtilitiesFileIO.FileWriteAllText(_ConnectedPlayerData.CharacterFolder, JsonUtility.ToJson(_CharacterData, true));
                        }

                        // The MyPlayers entry's cached sheet is brought in line with the persisted
                        // copy.
                        if (_ConnectedPlayerData.CharacterSheet != null)
                        {
                            foreach (var _ClassData in _ConnectedPlayerData.CharacterSheet.PersonalDetails.ClassStats)
                            {
                                if (_ClassData.Name == _ConnectedInstructionMessage.StringArray[0])
                                {
                                    _ClassData.HitDiceLeft = _ConnectedInstructionMessage.IntArray[0];
                                    _ClassData.HitDiceMax = _ConnectedInstructionMessage.IntArray[1];
                                    break;
                                }
                            }
                        }

                        // A notice is shown only when hit dice left changed. A change to the
                        // maximum alone passes silently.
                        if (_OrgValue != _ConnectedInstructionMessage.IntArray[0])
                        {
                            #region Notify Dialog

                            // The signed difference is new minus old.
                            var _Diff = _ConnectedInstructionMessage.IntArray[0] - _OrgValue;
                            // Red for a negative difference and green otherwise. For example, 3 to
                            // 1 shows -2 in red, and 1 to 3 shows 2 in green.
                            string _DiffStr = (_Diff < 0) ? string.Format("<color=red>{0}</color>", _Diff) : string.Format("<color=green>{0}</color>", _Diff);
                            // The heading's label is taken from the rules reference's common
                            // attribute list. The body names the character and shows the old
                            // value, the new value and the colored difference.
                            CS_DialogModule.DialogController.DisplayInformationBox(string.Format("<size=12><b><color=yellow>{0} Change from GM</color></b></size><br>HD Changed for {1}<br>From <color=yellow>{2}</color> to <color=yellow>{3}</color> ({4})",
                                                                                    CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[18], _CharacterName, _OrgValue, _ConnectedInstructionMessage.IntArray[0], _DiffStr));
                            #endregion
                        }
                        break;
                    }
                }
            }

            #endregion
            #region Update Local Values

            // The first matching cached entry is updated, and the spectator view redraws it.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        foreach (var _ClassData in _ConnectedPlayerData.CharacterSheet.PersonalDetails.ClassStats)
                        {
                            if (_ClassData.Name == _ConnectedInstructionMessage.StringArray[0])
                            {
                                _ClassData.HitDiceLeft = _ConnectedInstructionMessage.IntArray[0];
                                _ClassData.HitDiceMax = _ConnectedInstructionMessage.IntArray[1];
                                break;
                            }
                        }
                    }
                    #region Server Spectator Refresh

                    if (SpectatorLayout != null) SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);
                    #endregion
                    break;
                }
            }

            // This client's own copy is updated by class name, first match only.
            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_MyPlayerData.CharacterSheet != null)
                    {
                        foreach (var _ClassData in _MyPlayerData.CharacterSheet.PersonalDetails.ClassStats)
                        {
                            if (_ClassData.Name == _ConnectedInstructionMessage.StringArray[0])
                            {
                                _ClassData.HitDiceLeft = _ConnectedInstructionMessage.IntArray[0];
                                _ClassData.HitDiceMax = _ConnectedInstructionMessage.IntArray[1];
                                break;
                            }
                        }
                    }
                    break;
                }

            #endregion
        }

        #endregion
        #endregion
        #region Function Death Save Change

        #region Called from Player Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendDeathSaveChangeByPlayer(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // Player-change receiver for death saves. The payload is IntArray [failures,
            // successes] and BoolArray [dead, stable].
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Death Save Change Received (PLAYER)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        // Failures are at index 0 and successes at index 1. Senders must keep that
                        // order.
                        _ConnectedPlayerData.CharacterSheet.HitStats.DeathSaveFailure = _ConnectedInstructionMessage.IntArray[0];
                        _ConnectedPlayerData.CharacterSheet.HitStats.DeathSaveSuccess = _ConnectedInstructionMessage.IntArray[1];
                        _ConnectedPlayerData.CharacterSheet.IsDead = _ConnectedInstructionMessage.BoolArray[0];
                        _ConnectedPlayerData.CharacterSheet.IsStable = _ConnectedInstructionMessage.BoolArray[1];
                        // Unconsciousness is recomputed from the cached hit points, which this
                        // message does not change. For example, stable at 0 hit points means not
                        // unconscious.
                        if (!_ConnectedPlayerData.CharacterSheet.IsDead && !_ConnectedPlayerData.CharacterSheet.IsStable && _ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft <= 0)
                            _ConnectedPlayerData.CharacterSheet.IsUnconscious = true;
                        else
                            _ConnectedPlayerData.CharacterSheet.IsUnconscious = false;
                    }
                    #region Encounter Engine Refresh

                    // The encounter engine is notified so its view of the character reflects the
                    // new death state.
                    if (CS_EncounterEngine.EncounterEngineInstance != null) CS_EncounterEngine.EncounterEngineInstance.PlayerHasBeenChanged(_ConnectedInstructionMessage.CharacterUniqueID);

                    #endregion
                    #region Server Spectator Refresh

                    if (SpectatorLayout != null) SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);

                    #endregion
                    break;
                }
            }
        }
        //-------------------------------------------------------------
        public void SendDeathSaveChangeByPlayer(CS_ConnectedInstructionData _ConnectedInstructionMessage, bool _ChangeDoneByGM = false)
        //-------------------------------------------------------------
        {
            // Player-side sender for death saves, using the same routing as the other player
            // changes.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Death Save Change Sent (PLAYER)");

            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            // The host receives the player-change RFC.
            tno.Send("_TNSendDeathSaveChangeByPlayer", Target.Host, _SendData);

            #region Push to Other Clients

            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                if (TNManager.playerID == _LoopPlayerData.NetworkID) continue;
                else if (_ChangeDoneByGM)
                    tno.Send("_TNSendDeathSaveChangeByGM", _LoopPlayerData.NetworkID, _SendData);
                else if (_LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    tno.Send("_TNSendDeathSaveChangeByPlayer", _LoopPlayerData.NetworkID, _SendData);
                else
                    tno.Send("_TNSendDeathSaveChangeByGM", _LoopPlayerData.NetworkID, _SendData);
            }

            #endregion
            #region UI Refresh on Server

            // The sender's cached entry gets failures, successes and the two flags. Its
            // unconscious flag is not recomputed here.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        _ConnectedPlayerData.CharacterSheet.HitStats.DeathSaveFailure = _ConnectedInstructionMessage.IntArray[0];
                        _ConnectedPlayerData.CharacterSheet.HitStats.DeathSaveSuccess = _ConnectedInstructionMessage.IntArray[1];
                        _ConnectedPlayerData.CharacterSheet.IsDead = _ConnectedInstructionMessage.BoolArray[0];
                        _ConnectedPlayerData.CharacterSheet.IsStable = _ConnectedInstructionMessage.BoolArray[1];
                    }
                    break;
                }
            }

            // This client's own copy is updated the same way, first match only.
            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_MyPlayerData.CharacterSheet != null)
                    {
                        _MyPlayerData.CharacterSheet.HitStats.DeathSaveFailure = _ConnectedInstructionMessage.IntArray[0];
                        _MyPlayerData.CharacterSheet.HitStats.DeathSaveSuccess = _ConnectedInstructionMessage.IntArray[1];
                        _MyPlayerData.CharacterSheet.IsDead = _ConnectedInstructionMessage.BoolArray[0];
                        _MyPlayerData.CharacterSheet.IsStable = _ConnectedInstructionMessage.BoolArray[1];
                    }
                    break;
                }
            }

            #endregion
        }

        #endregion
        #region Called from Server Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendDeathSaveChangeByGM(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // GM-change receiver for death saves. A Player-mode owner persists the values and
            // recomputes unconsciousness, then all clients update their cached copies.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Death Save Change Received (GM)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            #region Get Full Data On Server and Save

            // Persistence happens only on the Player-mode client holding the character.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player)
            {
                foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                    {
                        if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID == _ConnectedPlayerData.CharacterGameSet &&
                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID == _ConnectedPlayerData.CharacterBaseGameSet &&
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID == _ConnectedPlayerData.CharacterSheet.CharacterID)
                        {
                            // The open character gets the counters and flags directly.
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveFailure = _ConnectedInstructionMessage.IntArray[0];
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveSuccess = _ConnectedInstructionMessage.IntArray[1];
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsDead = _ConnectedInstructionMessage.BoolArray[0];
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsStable = _ConnectedInstructionMessage.BoolArray[1];
                            // Unconscious is derived again from the stored hit points and the new
                            // flags.
                            if (!CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsDead && !CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsStable && CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsLeft <= 0)
                                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsUnconscious = true;
                            else
                                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsUnconscious = false;

                            // The list entry ActiveCharacterNPCInList is kept in step with the
                            // open sheet, so list views show the same death state.
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsDead = _ConnectedInstructionMessage.BoolArray[0];
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsStable = _ConnectedInstructionMessage.BoolArray[1];
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsUnconscious = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsUnconscious;

                            // Redraws the open sheet's HitPoint stack view after the change.
                            if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions != null) CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.RefreshStackFromNetworkUpdate(CS_StackingModule.ENUM_StackType.HitPoint);

                            // Both the sheet list and the all-characters list are saved, because
                            // both were changed.
                            CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                            CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON();
                        }
                        else
                        {
                            // A closed character's file is updated with the same recomputation and
                            // written back.
                            var _CharacterData = JsonUtility.FromJson<DS_CharacterSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(_ConnectedPlayerData.CharacterFolder));

                            _CharacterData.CharacterSingleData.HitStats.DeathSaveFailure = _ConnectedInstructionMessage.IntArray[0];
                            _CharacterData.CharacterSingleData.HitStats.DeathSaveSuccess = _ConnectedInstructionMessage.IntArray[1];
                            _CharacterData.CharacterSingleData.IsDead = _ConnectedInstructionMessage.BoolArray[0];
                            _CharacterData.CharacterSingleData.IsStable = _ConnectedInstructionMessage.BoolArray[1];
                            // Same unconscious rule, applied to the file copy.
                            if (!_CharacterData.CharacterSingleData.IsDead && !_CharacterData.CharacterSingleData.IsStable && _CharacterData.CharacterSingleData.HitStats.HitPointsLeft <= 0)
                                _CharacterData.CharacterSingleData.IsUnconscious = true;
                            else
                                _CharacterData.CharacterSingleData.IsUnconscious = false;

                            CS_UtilitiesFileIO.FileWriteAllText(_ConnectedPlayerData.CharacterFolder, JsonUtility.ToJson(_CharacterData, true));
                        }

                        // The cached sheet gets counters and flags, but its unconscious flag is
                        // not recomputed.
                        if (_ConnectedPlayerData.CharacterSheet != null)
                        {

                            _ConnectedPlayerData.CharacterSheet.HitStats.DeathSaveFailure = _ConnectedInstructionMessage.IntArray[0];
                            _ConnectedPlayerData.CharacterSheet.HitStats.DeathSaveSuccess = _ConnectedInstructionMessage.IntArray[1];
                            _ConnectedPlayerData.CharacterSheet.IsDead = _ConnectedInstructionMessage.BoolArray[0];
                            _ConnectedPlayerData.CharacterSheet.IsStable = _ConnectedInstructionMessage.BoolArray[1];
                        }
                        break;
                    }
                }
            }

            #endregion
            #region Update Local Values

            // The first matching cached entry is updated, then redrawn for spectators.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        _ConnectedPlayerData.CharacterSheet.HitStats.DeathSaveFailure = _ConnectedInstructionMessage.IntArray[0];
                        _ConnectedPlayerData.CharacterSheet.HitStats.DeathSaveSuccess = _ConnectedInstructionMessage.IntArray[1];
                        _ConnectedPlayerData.CharacterSheet.IsDead = _ConnectedInstructionMessage.BoolArray[0];
                        _ConnectedPlayerData.CharacterSheet.IsStable = _ConnectedInstructionMessage.BoolArray[1];
                    }

                    #region Server Spectator Refresh

                    if (SpectatorLayout != null) SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);

                    #endregion                
                    break;
                }
            }

            // This client's own copy is updated, first match only.
            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_MyPlayerData.CharacterSheet != null)
                    {

                        _MyPlayerData.CharacterSheet.HitStats.DeathSaveFailure = _ConnectedInstructionMessage.IntArray[0];
                        _MyPlayerData.CharacterSheet.HitStats.DeathSaveSuccess = _ConnectedInstructionMessage.IntArray[1];
                        _MyPlayerData.CharacterSheet.IsDead = _ConnectedInstructionMessage.BoolArray[0];
                        _MyPlayerData.CharacterSheet.IsStable = _ConnectedInstructionMessage.BoolArray[1];
                    }
                    break;
                }
            }

            #endregion
        }

        #endregion
        #endregion
        #region Function Experience Change

        #region Called from Player Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendExperienceChangeByPlayer(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // Player-change receiver for experience. IntArray[0] is the new total, not a delta.
            // The difference from the cached total drives the XP spectator animation.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Experience Change Received (PLAYER)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);
            // This stays 0 when no entry matches or the matching entry has no sheet.
            int _DifferenceValue = 0;
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        // For example, a cached total of 900 and an incoming 1200 give a
                        // difference of 300.
                        _DifferenceValue = _ConnectedInstructionMessage.IntArray[0] - _ConnectedPlayerData.CharacterSheet.PersonalDetails.Experience;
                        _ConnectedPlayerData.CharacterSheet.PersonalDetails.Experience = _ConnectedInstructionMessage.IntArray[0];
                    }
                    #region Encounter Engine Refresh

                    // The encounter engine is notified after the total changes.
                    if (CS_EncounterEngine.EncounterEngineInstance != null) CS_EncounterEngine.EncounterEngineInstance.PlayerHasBeenChanged(_ConnectedInstructionMessage.CharacterUniqueID);

                    #endregion
                    #region Server Spectator Refresh

                    if (SpectatorLayout != null)
                    {
                        // The spectator animation uses the XP display type with the computed
                        // difference.
                        if (CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance != null) CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance.TNSendSpectatorAnimationEvent(_InstructionData, (int)CS_GlobalCollections.ENUM_HitDisplayType.Mess_XPChange, _DifferenceValue);
                        SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);
                    }

                    #endregion
                    break;
                }
            }

        }
        //-------------------------------------------------------------
        public void SendExperienceChangeByPlayer(CS_ConnectedInstructionData _ConnectedInstructionMessage, bool _ChangeDoneByGM = false)
        //-------------------------------------------------------------  
        {
            // Player-side sender for experience, using the same routing as the other player
            // changes.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Experience Change Sent (PLAYER)");

            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            // The host receives the player-change RFC and animates for spectators.
            tno.Send("_TNSendExperienceChangeByPlayer", Target.Host, _SendData);

            #region Push to Other Clients

            // The other clients are routed by client type and _ChangeDoneByGM, and this client is
            // skipped.
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                if (TNManager.playerID == _LoopPlayerData.NetworkID) continue;
                else if (_ChangeDoneByGM)
                    tno.Send("_TNSendExperienceChangeByGM", _LoopPlayerData.NetworkID, _SendData);
                else if (_LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    tno.Send("_TNSendExperienceChangeByPlayer", _LoopPlayerData.NetworkID, _SendData);
                else
                    tno.Send("_TNSendExperienceChangeByGM", _LoopPlayerData.NetworkID, _SendData);
            }

            #endregion
            #region UI Refresh on Server

            // The sender's cached entry and its own copy below get the new total, without
            // animation.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null) _ConnectedPlayerData.CharacterSheet.PersonalDetails.Experience = _ConnectedInstructionMessage.IntArray[0];
                    break;
                }
            }

            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_MyPlayerData.CharacterSheet != null) _MyPlayerData.CharacterSheet.PersonalDetails.Experience = _ConnectedInstructionMessage.IntArray[0];
                    break;
                }
            }

            #endregion

        }

        #endregion
        #region Called from Server Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendExperienceChangeByGM(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // GM-change receiver for experience. StringArray[0] supplies a second line under the
            // character name in the XP animation.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Experience Change Received (GM)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            // Outside Player mode this stays 0, so the spectator animation below receives a 0
            // change there.
            int _DifferenceValue = 0;
            #region Get Full Data On Server and Save

            // Only the Player-mode owner persists the new total and recalculates level.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player)
            {
                foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                    {
                        #region Get Name On Server Client
                        // The open-character test chooses between the in-memory sheet and the JSON
                        // file.
                        if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID == _ConnectedPlayerData.CharacterGameSet &&
                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID == _ConnectedPlayerData.CharacterBaseGameSet &&
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID == _ConnectedPlayerData.CharacterSheet.CharacterID)
                        {
                            string _CharacterName = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName;
                            // The difference is measured against the persisted total before it is
                            // overwritten.
                            _DifferenceValue = _ConnectedInstructionMessage.IntArray[0] - CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience;
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience = _ConnectedInstructionMessage.IntArray[0];
                            // Both the open sheet and its list entry get the total, so list views
                            // show the new experience.
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.Experience = _ConnectedInstructionMessage.IntArray[0];
                            if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions != null)
                            {
                                // The portrait's XP display is updated before the level
                                // recalculation.
                                CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.CharacterSheetPortrait.UpdateXP(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience);
                                // Level recalculation runs after the new total is written, and it
                                // is skipped together with the portrait update when no sheet
                                // functions exist.
                                CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.CalculateLevelChange(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle);
                            }

                            // Both lists are saved, because both were changed above.
                            CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                            CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON();

                            // The XP animation shows the character's name and, on a second line,
                            // the GM's StringArray[0].
                            if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions != null) CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.PlayAnimationForCharacter(_ConnectedInstructionMessage.CharacterUniqueID, CS_GlobalCollections.ENUM_HitDisplayType.Mess_XPChange, _DifferenceValue,
                                                                                                                                        string.Format("{0}<br>{1}",
                                                                                                                                        _ConnectedPlayerData.CharacterSheet.CharacterName,
                                                                                                                                        _ConnectedInstructionMessage.StringArray[0]));
                        }
                        else
                        {
                            // A closed character's file is read, its total updated and its level
                            // recalculated before it is written back.
                            var _CharacterData = JsonUtility.FromJson<DS_CharacterSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(_ConnectedPlayerData.CharacterFolder));

                            string _CharacterName = _CharacterData.CharacterSingleData.CharacterName;
                            // The difference is measured against the file's old total.
                            _DifferenceValue = _ConnectedInstructionMessage.IntArray[0] - _CharacterData.CharacterSingleData.PersonalDetails.Experience;
                            _CharacterData.CharacterSingleData.PersonalDetails.Experience = _ConnectedInstructionMessage.IntArray[0];

                            // Level recalculation for the closed character runs on the loaded file
                            // data, so the saved file includes any level change.
                            if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions != null) CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.CalculateLevelChange(_CharacterData.CharacterSingleData);

                            CS_UtilitiesFileIO.FileWriteAllText(_ConnectedPlayerData.CharacterFolder, JsonUtility.ToJson(_CharacterData, true));
                            // The animation plays even for a character that is not open, using the
                            // same name and note lines.
                            if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions != null) CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.PlayAnimationForCharacter(_ConnectedInstructionMessage.CharacterUniqueID, CS_GlobalCollections.ENUM_HitDisplayType.Mess_XPChange, _DifferenceValue,
                                                                                                                                        string.Format("{0}<br>{1}",
                                                                                                                                        _ConnectedPlayerData.CharacterSheet.CharacterName,
                                                                                                                                        _ConnectedInstructionMessage.StringArray[0]));

                        }
                        #endregion

                        // The MyPlayers entry's cached total is updated to match.
                        if (_ConnectedPlayerData.CharacterSheet != null) _ConnectedPlayerData.CharacterSheet.PersonalDetails.Experience = _ConnectedInstructionMessage.IntArray[0];
                        break;
                    }
                }
            }

            #endregion
            #region Update Local Values

            // The first matching cached entry gets the total, and spectators see the animation and
            // a redraw.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null) _ConnectedPlayerData.CharacterSheet.PersonalDetails.Experience = _ConnectedInstructionMessage.IntArray[0];
                    #region Server Spectator Refresh

                    if (SpectatorLayout != null)
                    {
                        // Spectators receive the persisted-side difference computed above, which
                        // is 0 outside Player mode.
                        if (CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance != null) CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance.TNSendSpectatorAnimationEvent(_InstructionData, (int)CS_GlobalCollections.ENUM_HitDisplayType.Mess_XPChange, _DifferenceValue);
                        SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);
                    }

                    #endregion
                    break;
                }
            }

            // This client's own copy is updated, first match only.
            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_MyPlayerData.CharacterSheet != null) _MyPlayerData.CharacterSheet.PersonalDetails.Experience = _ConnectedInstructionMessage.IntArray[0];
                    break;
                }

            #endregion
        }
        //-------------------------------------------------------------
        public void SendExperienceChangeByGM(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        //-------------------------------------------------------------  
        {
            // GM-side sender for experience. Each distinct player, GM controller or spectator
            // client receives the GM change.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Experience Change Sent (GM)");

            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            // One send per network ID, classified by its first list entry.
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                if (_LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    tno.Send("_TNSendExperienceChangeByGM", _LoopPlayerData.NetworkID, _SendData);
            }
        }

        #endregion
        #endregion
        #region Function Stack Change

        #region Called from Player Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendStackChangeByPlayer(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // Player-change receiver for stack entries. The payload holds IntArray[0] stack type,
            // IntArray[1] amount and StringArray[0] entry name; BoolArray[0] and StringArray[1]
            // are passed through to AddToStack.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Stack Change Received (PLAYER)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        // Any nonzero amount, negative included, is added. Exactly 0 calls
                        // RemoveFromStack for that type and name.
                        if (_ConnectedInstructionMessage.IntArray[1] != 0) CS_StackingModule.AddToStack(_ConnectedPlayerData.CharacterSheet.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0], _ConnectedInstructionMessage.IntArray[1], _ConnectedInstructionMessage.BoolArray[0], _ConnectedInstructionMessage.StringArray[1]);
                        else CS_StackingModule.RemoveFromStack(_ConnectedPlayerData.CharacterSheet.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0]);
                    }
                    #region Encounter Engine Refresh
                    // The encounter engine is notified after the stack change.
                    if (CS_EncounterEngine.EncounterEngineInstance != null) CS_EncounterEngine.EncounterEngineInstance.PlayerHasBeenChanged(_ConnectedInstructionMessage.CharacterUniqueID);
                    #endregion
                    #region Server Spectator Refresh

                    if (SpectatorLayout != null)
                    {
                        SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);
                    }

                    #endregion
                    break;
                }
            }
        }
        //-------------------------------------------------------------
        public void SendStackChangeByPlayer(CS_ConnectedInstructionData _ConnectedInstructionMessage, bool _ChangeDoneByGM = false)
        //-------------------------------------------------------------
        {
            // Player-side sender for stack entries, using the same routing as the other player
            // changes.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Stack Change Sent (PLAYER)");

            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            tno.Send("_TNSendStackChangeByPlayer", Target.Host, _SendData);

            #region Push to Other Clients

            // This client is skipped and the other clients are routed by type. With
            // _ChangeDoneByGM set, all other clients get the GM change.
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                if (TNManager.playerID == _LoopPlayerData.NetworkID) continue;
                else if (_ChangeDoneByGM)
                    tno.Send("_TNSendStackChangeByGM", _LoopPlayerData.NetworkID, _SendData);
                else if (_LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    tno.Send("_TNSendStackChangeByPlayer", _LoopPlayerData.NetworkID, _SendData);
                else
                    tno.Send("_TNSendStackChangeByGM", _LoopPlayerData.NetworkID, _SendData);
            }

            #endregion
            #region UI Refresh on Server

            // The sender's cached entry and its own copy apply the same add or remove rule.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        if (_ConnectedInstructionMessage.IntArray[1] != 0) CS_StackingModule.AddToStack(_ConnectedPlayerData.CharacterSheet.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0], _ConnectedInstructionMessage.IntArray[1], _ConnectedInstructionMessage.BoolArray[0], _ConnectedInstructionMessage.StringArray[1]);
                        else CS_StackingModule.RemoveFromStack(_ConnectedPlayerData.CharacterSheet.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0]);
                    }
                    break;
                }
            }

            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_MyPlayerData.CharacterSheet != null)
                    {
                        if (_ConnectedInstructionMessage.IntArray[1] != 0) CS_StackingModule.AddToStack(_MyPlayerData.CharacterSheet.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0], _ConnectedInstructionMessage.IntArray[1], _ConnectedInstructionMessage.BoolArray[0], _ConnectedInstructionMessage.StringArray[1]);
                        else CS_StackingModule.RemoveFromStack(_MyPlayerData.CharacterSheet.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0]);
                    }
                    break;
                }
            }

            #endregion
        }

        #endregion
        #region Called from Server Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendStackChangeByGM(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // GM-change receiver for stack entries. The Player-mode owner persists the change,
            // then every client updates its cached copies.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Stack Change Received (GM)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            #region Get Full Data On Server and Save

            // Only a Player-mode client persists.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player)
            {
                foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                    {
                        if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID == _ConnectedPlayerData.CharacterGameSet &&
                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID == _ConnectedPlayerData.CharacterBaseGameSet &&
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID == _ConnectedPlayerData.CharacterSheet.CharacterID)
                        {
                            // The open character's stack is changed by the same add or remove
                            // rule, then saved.
                            if (_ConnectedInstructionMessage.IntArray[1] != 0) CS_StackingModule.AddToStack(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0], _ConnectedInstructionMessage.IntArray[1], _ConnectedInstructionMessage.BoolArray[0], _ConnectedInstructionMessage.StringArray[1]);
                            else CS_StackingModule.RemoveFromStack(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0]);

                            // The sheet list is saved right after the stack change.
                            CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                        }
                        else
                        {
                            // A closed character's file is read, changed and written back.
                            var _CharacterData = JsonUtility.FromJson<DS_CharacterSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(_ConnectedPlayerData.CharacterFolder));

                            if (_ConnectedInstructionMessage.IntArray[1] != 0) CS_StackingModule.AddToStack(_CharacterData.CharacterSingleData.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0], _ConnectedInstructionMessage.IntArray[1], _ConnectedInstructionMessage.BoolArray[0], _ConnectedInstructionMessage.StringArray[1]);
                            else CS_StackingModule.RemoveFromStack(_CharacterData.CharacterSingleData.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0]);

                            CS_UtilitiesFileIO.FileWriteAllText(_ConnectedPlayerData.CharacterFolder, JsonUtility.ToJson(_CharacterData, true));
                        }
                        // The MyPlayers entry's cached sheet gets the same change.
                        if (_ConnectedPlayerData.CharacterSheet != null)
                        {
                            if (_ConnectedInstructionMessage.IntArray[1] != 0) CS_StackingModule.AddToStack(_ConnectedPlayerData.CharacterSheet.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0], _ConnectedInstructionMessage.IntArray[1], _ConnectedInstructionMessage.BoolArray[0], _ConnectedInstructionMessage.StringArray[1]);
                            else CS_StackingModule.RemoveFromStack(_ConnectedPlayerData.CharacterSheet.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0]);
                        }
                        break;
                    }
                }
            }

            #endregion
            #region Update Local Values

            // The first matching cached entry is updated and redrawn for spectators.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        if (_ConnectedInstructionMessage.IntArray[1] != 0) CS_StackingModule.AddToStack(_ConnectedPlayerData.CharacterSheet.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0], _ConnectedInstructionMessage.IntArray[1], _ConnectedInstructionMessage.BoolArray[0], _ConnectedInstructionMessage.StringArray[1]);
                        else CS_StackingModule.RemoveFromStack(_ConnectedPlayerData.CharacterSheet.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0]);
                    }

                    #region Server Spectator Refresh

                    if (SpectatorLayout != null)
                    {
                        SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);
                    }

                    #endregion
                    break;
                }
            }

            // This client's own copy gets the same change, first match only.
            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_MyPlayerData.CharacterSheet != null)
                    {
                        if (_ConnectedInstructionMessage.IntArray[1] != 0) CS_StackingModule.AddToStack(_MyPlayerData.CharacterSheet.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0], _ConnectedInstructionMessage.IntArray[1], _ConnectedInstructionMessage.BoolArray[0], _ConnectedInstructionMessage.StringArray[1]);
                        else CS_StackingModule.RemoveFromStack(_MyPlayerData.CharacterSheet.StackData, null, (CS_StackingModule.ENUM_StackType)_ConnectedInstructionMessage.IntArray[0], _ConnectedInstructionMessage.StringArray[0]);
                    }
                    break;
                }
            }

            #endregion
        }
        //-------------------------------------------------------------
        public void SendStackChangeByGM(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        //-------------------------------------------------------------
        {
            // GM-side sender for stack entries, going to each distinct player, GM controller and
            // spectator client.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Stack Change Sent (GM)");

            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                if (_LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    tno.Send("_TNSendStackChangeByGM", _LoopPlayerData.NetworkID, _SendData);
            }
        }

        #endregion
        #endregion
        #region Function Spell Slots

        #region Called from Player Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendSpellSlotReplenishByPlayer(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // Player-change receiver for a full spell slot refill. The message carries only the
            // character ID, and every spell level of every main and additional magic entry is
            // refilled to its maximum.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Spell Slot Replenish Received (PLAYER)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    // A null cached sheet skips the refill, but the encounter and spectator
                    // refresh still run.
                    if (_ConnectedPlayerData.CharacterSheet != null) DoSpellSlotReplenish(_ConnectedPlayerData.CharacterSheet);
                    #region Encounter Engine Refresh
                    if (CS_EncounterEngine.EncounterEngineInstance != null) CS_EncounterEngine.EncounterEngineInstance.PlayerHasBeenChanged(_ConnectedInstructionMessage.CharacterUniqueID);
                    #endregion
                    #region Server Spectator Refresh
                    if (SpectatorLayout != null) SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);
                    #endregion
                    break;
                }
            }
        }
        //-------------------------------------------------------------
        public void SendSpellSlotReplenishByPlayer(CS_ConnectedInstructionData _ConnectedInstructionMessage, bool _ChangeDoneByGM = false)
        //-------------------------------------------------------------
        {
            // Player-side sender for the refill. There is no GM variant: every other player, GM
            // controller and spectator receives the player-change RFC, and _ChangeDoneByGM does
            // not change the routing.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Spell Slot Replenish Sent (PLAYER)");

            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            tno.Send("_TNSendSpellSlotReplenishByPlayer", Target.Host, _SendData);

            #region Push to Other Clients

            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                // Client types outside those three are not sent the refill.
                if (TNManager.playerID == _LoopPlayerData.NetworkID) continue;
                else if (_LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator) tno.Send("_TNSendSpellSlotReplenishByPlayer", _LoopPlayerData.NetworkID, _SendData);
            }

            #endregion
            #region UI Refresh on Server

            // The sender's cached entry and its own copy are refilled directly.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null) DoSpellSlotReplenish(_ConnectedPlayerData.CharacterSheet);
                    break;
                }
            }

            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_MyPlayerData.CharacterSheet != null) DoSpellSlotReplenish(_MyPlayerData.CharacterSheet);
                    break;
                }
            }

            #endregion
        }
        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendSpellSlotChangeByPlayer(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // Player-change receiver for one spell level's slots. DoSpellSlotUpdate interprets the
            // payload.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Spell Slot Change Received (PLAYER)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    // A null cached sheet skips the update, but the encounter and spectator
                    // refresh still run.
                    if (_ConnectedPlayerData.CharacterSheet != null) DoSpellSlotUpdate(_ConnectedPlayerData.CharacterSheet, _ConnectedInstructionMessage);
                    #region Encounter Engine Refresh
                    if (CS_EncounterEngine.EncounterEngineInstance != null) CS_EncounterEngine.EncounterEngineInstance.PlayerHasBeenChanged(_ConnectedInstructionMessage.CharacterUniqueID);
                    #endregion
                    #region Server Spectator Refresh
                    if (SpectatorLayout != null) SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);
                    #endregion
                    break;
                }
            }
        }
        //-------------------------------------------------------------
        public void SendSpellSlotChangeByPlayer(CS_ConnectedInstructionData _ConnectedInstructionMessage, bool _ChangeDoneByGM = false)
        //-------------------------------------------------------------
        {
            // Player-side sender for spell slots, using the standard player routing.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Spell Slot Change Sent (PLAYER)");

            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            tno.Send("_TNSendSpellSlotChangeByPlayer", Target.Host, _SendData);

            #region Push to Other Clients

            // Other clients are routed by client type and _ChangeDoneByGM, and this client is
            // skipped.
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                if (TNManager.playerID == _LoopPlayerData.NetworkID) continue;
                else if (_ChangeDoneByGM)
                    tno.Send("_TNSendSpellSlotChangeByGM", _LoopPlayerData.NetworkID, _SendData);
                else if (_LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    tno.Send("_TNSendSpellSlotChangeByPlayer", _LoopPlayerData.NetworkID, _SendData);
                else
                    tno.Send("_TNSendSpellSlotChangeByGM", _LoopPlayerData.NetworkID, _SendData);
            }

            #endregion
            #region UI Refresh on Server

            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null) DoSpellSlotUpdate(_ConnectedPlayerData.CharacterSheet, _ConnectedInstructionMessage);
                    break;
                }
            }

            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_MyPlayerData.CharacterSheet != null) DoSpellSlotUpdate(_MyPlayerData.CharacterSheet, _ConnectedInstructionMessage);
                    break;
                }
            }

            #endregion
        }

        #endregion
        #region Called from Server Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendSpellSlotChangeByGM(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // GM-change receiver for spell slots. The Player-mode owner persists the change, then
            // every client updates its cached copies.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Spell Slot Change Received (GM)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            #region Get Full Data On Server and Save

            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player)
            {
                foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                    {
                        if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID == _ConnectedPlayerData.CharacterGameSet &&
                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID == _ConnectedPlayerData.CharacterBaseGameSet &&
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID == _ConnectedPlayerData.CharacterSheet.CharacterID)
                        {
                            // The open character's slots are updated first, before the view
                            // refresh and the save.
                            DoSpellSlotUpdate(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, _ConnectedInstructionMessage);
                            // The spell view coroutine is started before the save, with false
                            // passed as its argument.
                            if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetController != null) StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.ChangeSpellView(false));
                            CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                        }
                        else
                        {
                            // A closed character's file gets the same update and is written back.
                            var _CharacterData = JsonUtility.FromJson<DS_CharacterSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(_ConnectedPlayerData.CharacterFolder));

                            DoSpellSlotUpdate(_CharacterData.CharacterSingleData, _ConnectedInstructionMessage);

                            CS_UtilitiesFileIO.FileWriteAllText(_ConnectedPlayerData.CharacterFolder, JsonUtility.ToJson(_CharacterData, true));
                        }
                        // The MyPlayers entry's cached sheet is brought in line with the persisted
                        // copy.
                        if (_ConnectedPlayerData.CharacterSheet != null) DoSpellSlotUpdate(_ConnectedPlayerData.CharacterSheet, _ConnectedInstructionMessage);
                        break;
                    }
                }
            }

            #endregion
            #region Update Local Values

            // The first matching cached entry is updated and redrawn for spectators.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null) DoSpellSlotUpdate(_ConnectedPlayerData.CharacterSheet, _ConnectedInstructionMessage);
                    #region Server Spectator Refresh

                    if (SpectatorLayout != null) SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);

                    #endregion
                    break;
                }
            }

            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_MyPlayerData.CharacterSheet != null) DoSpellSlotUpdate(_MyPlayerData.CharacterSheet, _ConnectedInstructionMessage);
                    break;
                }
            }

            #endregion
        }
        //-------------------------------------------------------------
        public void SendSpellSlotChangeByGM(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        //-------------------------------------------------------------
        {
            // GM-side sender for spell slots, going to each distinct player, GM controller and
            // spectator client.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Spell Slot Change Sent (GM)");

            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                if (_LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    tno.Send("_TNSendSpellSlotChangeByGM", _LoopPlayerData.NetworkID, _SendData);
            }
        }
        //-------------------------------------------------------------
        private void DoSpellSlotUpdate(DS_CharacterSingleJSON.DS_CharacterDetailData _CharacterDetailData, CS_ConnectedInstructionData _ConnectedInstructionMessage)
        //-------------------------------------------------------------
        {
            // Applies one spell level's slot count. The payload is BoolArray[0] additional magic,
            // StringArray[0] casting ability and IntArray [spell level, slots, maximum]. Only the
            // current slot count is written.
            bool _IsAdditional = _ConnectedInstructionMessage.BoolArray[0];
            string _Ability = _ConnectedInstructionMessage.StringArray[0];
            int _SpellLevel = _ConnectedInstructionMessage.IntArray[0];
            int _SpellSlots = _ConnectedInstructionMessage.IntArray[1];
            int _SpellSlotsMax = _ConnectedInstructionMessage.IntArray[2];

            // With LinkSpellSlots, a level's slots are shared. Every entry of that level in both
            // the main and the additional magic lists is set, and the ability and the additional
            // flag are not used. For example, level 2 with 1 slot sets every level-2 entry to 1.
            if (_CharacterDetailData.LinkSpellSlots)
            {
                // Every main magic entry is scanned, and each level matching the sent level is
                // set.
                for (int i = 0; i < _CharacterDetailData.MagicData.Count; i++)
                {
                    for (int j = 0; j < _CharacterDetailData.MagicData[i].SpellsForLevel.Count; j++)
                        if (_CharacterDetailData.MagicData[i].SpellsForLevel[j].SpellLevel == _SpellLevel)
                            _CharacterDetailData.MagicData[i].SpellsForLevel[j].SpellSlots = _SpellSlots;
                }

                // The additional magic entries are scanned the same way, so linked characters stay
                // consistent across both lists.
                for (int i = 0; i < _CharacterDetailData.MagicAdditionalData.Count; i++)
                {
                    for (int j = 0; j < _CharacterDetailData.MagicAdditionalData[i].SpellsForLevel.Count; j++)
                        if (_CharacterDetailData.MagicAdditionalData[i].SpellsForLevel[j].SpellLevel == _SpellLevel)
                            _CharacterDetailData.MagicAdditionalData[i].SpellsForLevel[j].SpellSlots = _SpellSlots;
                }
            }
            else
            {
                // Without linking, only entries in the chosen list whose Ability equals the sent
                // ability are changed. When no entry matches, the data is left as it was.
                if (!_IsAdditional)
                {
                    // Main magic: matching ability first, then matching level.
                    for (int i = 0; i < _CharacterDetailData.MagicData.Count; i++)
                        if (_CharacterDetailData.MagicData[i].Ability == _Ability)
                        {
                            for (int j = 0; j < _CharacterDetailData.MagicData[i].SpellsForLevel.Count; j++)
                                if (_CharacterDetailData.MagicData[i].SpellsForLevel[j].SpellLevel == _SpellLevel)
                                    _CharacterDetailData.MagicData[i].SpellsForLevel[j].SpellSlots = _SpellSlots;
                        }
                }
                else
                {
                    // Additional magic: the same two-level match, in the other list.
                    for (int i = 0; i < _CharacterDetailData.MagicAdditionalData.Count; i++)
                        if (_CharacterDetailData.MagicAdditionalData[i].Ability == _Ability)
                        {
                            for (int j = 0; j < _CharacterDetailData.MagicAdditionalData[i].SpellsForLevel.Count; j++)
                                if (_CharacterDetailData.MagicAdditionalData[i].SpellsForLevel[j].SpellLevel == _SpellLevel)
                                    _CharacterDetailData.MagicAdditionalData[i].SpellsForLevel[j].SpellSlots = _SpellSlots;
                        }
                }
            }
        }
        //-------------------------------------------------------------
        private void DoSpellSlotReplenish(DS_CharacterSingleJSON.DS_CharacterDetailData _CharacterDetailData)
        //-------------------------------------------------------------
        {
            // Refills every spell level in both magic lists by copying SpellSlotsMax into
            // SpellSlots. Abilities and levels are not filtered.
            for (int i = 0; i < _CharacterDetailData.MagicData.Count; i++)
            {
                for (int j = 0; j < _CharacterDetailData.MagicData[i].SpellsForLevel.Count; j++)
                    _CharacterDetailData.MagicData[i].SpellsForLevel[j].SpellSlots = _CharacterDetailData.MagicData[i].SpellsForLevel[j].SpellSlotsMax;
            }

            // The additional magic list is refilled the same way.
            for (int i = 0; i < _CharacterDetailData.MagicAdditionalData.Count; i++)
            {
                for (int j = 0; j < _CharacterDetailData.MagicAdditionalData[i].SpellsForLevel.Count; j++)
                    _CharacterDetailData.MagicAdditionalData[i].SpellsForLevel[j].SpellSlots = _CharacterDetailData.MagicAdditionalData[i].SpellsForLevel[j].SpellSlotsMax;
            }

        }

        #endregion
        #endregion
        #region Function Conditions

        #region Called from Player Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendConditionChangeByPlayer(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // Player-change receiver for conditions. StringArray is the full current set of
            // conditions, and IntArray holds their values by the same index.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Condition Change Received (PLAYER)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        // RemoveFromStack is called for the Condition type with an empty name
                        // before the listed conditions are added. The message is therefore applied
                        // as the whole set rather than as a change.
                        CS_StackingModule.RemoveFromStack(_ConnectedPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.Condition, "");
                        // A null StringArray skips the adding step, so only the removal call
                        // applies.
                        if (_ConnectedInstructionMessage.StringArray != null)
                        {
                            // IntArray must hold at least as many entries as StringArray, because
                            // each condition reads its value at the same index.
                            for (int i = 0; i < _ConnectedInstructionMessage.StringArray.Length; i++) CS_StackingModule.AddToStack(_ConnectedPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.Condition, _ConnectedInstructionMessage.StringArray[i], _ConnectedInstructionMessage.IntArray[i]);
                        }
                    }
                    #region Encounter Engine Refresh
                    if (CS_EncounterEngine.EncounterEngineInstance != null) CS_EncounterEngine.EncounterEngineInstance.PlayerHasBeenChanged(_ConnectedInstructionMessage.CharacterUniqueID);
                    #endregion
                    #region Server Spectator Refresh
                    if (SpectatorLayout != null) SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);
                    #endregion
                    break;
                }
            }
        }
        //-------------------------------------------------------------
        public void SendConditionChangeByPlayer(CS_ConnectedInstructionData _ConnectedInstructionMessage, bool _ChangeDoneByGM = false)
        //-------------------------------------------------------------
        {
            // Player-side sender for conditions, using the standard player routing.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Condition Change Sent (PLAYER)");

            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            tno.Send("_TNSendConditionChangeByPlayer", Target.Host, _SendData);

            #region Push to Other Clients

            // Other clients are routed by client type and _ChangeDoneByGM, and this client is
            // skipped.
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                if (TNManager.playerID == _LoopPlayerData.NetworkID) continue;
                else if (_ChangeDoneByGM)
                    tno.Send("_TNSendConditionChangeByGM", _LoopPlayerData.NetworkID, _SendData);
                else if (_LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    tno.Send("_TNSendConditionChangeByPlayer", _LoopPlayerData.NetworkID, _SendData);
                else
                    tno.Send("_TNSendConditionChangeByGM", _LoopPlayerData.NetworkID, _SendData);
            }

            #endregion
            #region UI Refresh on Server

            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        CS_StackingModule.RemoveFromStack(_ConnectedPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.Condition, "");
                        if (_ConnectedInstructionMessage.StringArray != null)
                        {
                            for (int i = 0; i < _ConnectedInstructionMessage.StringArray.Length; i++) CS_StackingModule.AddToStack(_ConnectedPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.Condition, _ConnectedInstructionMessage.StringArray[i], _ConnectedInstructionMessage.IntArray[i]);
                        }
                    }
                    #region Server Spectator Refresh

                    // Unlike most senders, this one also redraws the spectator view for the
                    // sender's cached entry.
                    if (SpectatorLayout != null) SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);

                    #endregion
                    break;
                }
            }

            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_MyPlayerData.CharacterSheet != null)
                    {
                        CS_StackingModule.RemoveFromStack(_MyPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.Condition, "");
                        if (_ConnectedInstructionMessage.StringArray != null)
                        {
                            for (int i = 0; i < _ConnectedInstructionMessage.StringArray.Length; i++) CS_StackingModule.AddToStack(_MyPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.Condition, _ConnectedInstructionMessage.StringArray[i], _ConnectedInstructionMessage.IntArray[i]);
                        }
                    }
                    #region Server Spectator Refresh

                    // The sender's own MyPlayers copy triggers a spectator redraw as well.
                    if (SpectatorLayout != null) SpectatorLayout.ForceSpectatorUpdate(_MyPlayerData.NetworkID, _MyPlayerData.CharacterUniqueID, _MyPlayerData);

                    #endregion
                    break;
                }
            }

            #endregion
        }
        #endregion
        #region Called from Server Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendConditionChangeByGM(byte[] _InstructionData)
        //-------------------------------------------------------------
        {
            // GM-change receiver for conditions. The owner persists the full set, then every
            // client rebuilds its cached copies.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Condition Change Received (GM)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            #region Get Full Data On Server and Save

            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player)
            {
                foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                    {
                        if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID == _ConnectedPlayerData.CharacterGameSet &&
                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID == _ConnectedPlayerData.CharacterBaseGameSet &&
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID == _ConnectedPlayerData.CharacterSheet.CharacterID)
                        {
                            // The open character's conditions are rebuilt the same way: a removal
                            // call with an empty name, then one add per listed condition.
                            CS_StackingModule.RemoveFromStack(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, null, CS_StackingModule.ENUM_StackType.Condition, "");
                            if (_ConnectedInstructionMessage.StringArray != null)
                            {
                                for (int i = 0; i < _ConnectedInstructionMessage.StringArray.Length; i++) CS_StackingModule.AddToStack(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, null, CS_StackingModule.ENUM_StackType.Condition, _ConnectedInstructionMessage.StringArray[i], _ConnectedInstructionMessage.IntArray[i]);
                            }

                            // Redraws the open sheet's Condition stack from the rebuilt data.
                            if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions != null) CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.RefreshStackFromNetworkUpdate(CS_StackingModule.ENUM_StackType.Condition);

                            CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                        }
                        else
                        {
                            // A closed character's file is rebuilt and written back.
                            var _CharacterData = JsonUtility.FromJson<DS_CharacterSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(_ConnectedPlayerData.CharacterFolder));

                            CS_StackingModule.RemoveFromStack(_CharacterData.CharacterSingleData.StackData, null, CS_StackingModule.ENUM_StackType.Condition, "");
                            if (_ConnectedInstructionMessage.StringArray != null)
                            {
                                for (int i = 0; i < _ConnectedInstructionMessage.StringArray.Length; i++) CS_StackingModule.AddToStack(_CharacterData.CharacterSingleData.StackData, null, CS_StackingModule.ENUM_StackType.Condition, _ConnectedInstructionMessage.StringArray[i], _ConnectedInstructionMessage.IntArray[i]);
                            }

                            CS_UtilitiesFileIO.FileWriteAllText(_ConnectedPlayerData.CharacterFolder, JsonUtility.ToJson(_CharacterData, true));
                        }
                        // The MyPlayers entry's cached sheet is rebuilt to match.
                        if (_ConnectedPlayerData.CharacterSheet != null)
                        {
                            CS_StackingModule.RemoveFromStack(_ConnectedPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.Condition, "");
                            if (_ConnectedInstructionMessage.StringArray != null)
                            {
                                for (int i = 0; i < _ConnectedInstructionMessage.StringArray.Length; i++) CS_StackingModule.AddToStack(_ConnectedPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.Condition, _ConnectedInstructionMessage.StringArray[i], _ConnectedInstructionMessage.IntArray[i]);
                            }
                        }
                        break;
                    }
                }
            }

            #endregion
            #region Update Local Values

            // The first matching cached entry is rebuilt and redrawn for spectators.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_ConnectedPlayerData.CharacterSheet != null)
                    {
                        CS_StackingModule.RemoveFromStack(_ConnectedPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.Condition, "");
                        if (_ConnectedInstructionMessage.StringArray != null)
                        {
                            for (int i = 0; i < _ConnectedInstructionMessage.StringArray.Length; i++) CS_StackingModule.AddToStack(_ConnectedPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.Condition, _ConnectedInstructionMessage.StringArray[i], _ConnectedInstructionMessage.IntArray[i]);
                        }
                    }

                    #region Server Spectator Refresh

                    if (SpectatorLayout != null) SpectatorLayout.ForceSpectatorUpdate(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData);

                    #endregion                    
                    break;
                }
            }

            foreach (var _MyPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            {
                if (_MyPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    if (_MyPlayerData.CharacterSheet != null)
                    {
                        CS_StackingModule.RemoveFromStack(_MyPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.Condition, "");
                        if (_ConnectedInstructionMessage.StringArray != null)
                        {
                            for (int i = 0; i < _ConnectedInstructionMessage.StringArray.Length; i++) CS_StackingModule.AddToStack(_MyPlayerData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.Condition, _ConnectedInstructionMessage.StringArray[i], _ConnectedInstructionMessage.IntArray[i]);
                        }
                    }
                    break;
                }
            }

            #endregion
        }
        //-------------------------------------------------------------
        public void SendConditionChangeByGM(CS_ConnectedInstructionData _ConnectedInstructionMessage)
        //-------------------------------------------------------------  
        {
            // GM-side sender for conditions, going to each distinct player, GM controller and
            // spectator client.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Condition Change Sent (GM)");

            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                if (_LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    tno.Send("_TNSendConditionChangeByGM", _LoopPlayerData.NetworkID, _SendData);
            }
        }

        #endregion
        #endregion
        #region Function Shapes

        #region Called from Player Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendShapeChangeByPlayer(byte[] _InstructionData)
        //-------------------------------------------------------------  
        {
            // Receiver for a character switch. CharacterUniqueID is the new form, and the first
            // element of StringArray, when present, is the previous character's unique ID.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Shape Change Received (PLAYER)");

            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
            _ConnectedInstructionMessage.GetData(_InstructionData);

            // This stays empty when no old ID was sent. In that case no entry is marked inactive
            // below.
            string _OldCharacterID = "";
            // Only the first string is used: the loop logs it, keeps it and breaks.
            if (_ConnectedInstructionMessage.StringArray != null)
            {
                foreach (var _OldCharacterIDValue in _ConnectedInstructionMessage.StringArray)
                {
                    CS_DebugModule.NetworkInfo("Shape Change Received (PLAYER) Old ID: " + _OldCharacterIDValue + " - New ID: " + _ConnectedInstructionMessage.CharacterUniqueID);
                    _OldCharacterID = _OldCharacterIDValue;
                    break;
                }
            }

            // Every ConnectedPlayersList entry is visited, with no break. Entries for the new form
            // are marked active and the engines told. Entries for the old ID are marked inactive.
            foreach (var _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    // The engines are told after the active flag is set, so they see the new form
                    // as active.
                    _ConnectedPlayerData.CharacterIsActive = true;
                    #region Encounter Engine Refresh
                    // The encounter, experience-award and trading engines each receive the switch
                    // together with the old ID, and each is skipped when its instance is absent.
                    if (CS_EncounterEngine.EncounterEngineInstance != null) CS_EncounterEngine.EncounterEngineInstance.PlayerHasBeenSwitched(_ConnectedInstructionMessage, _OldCharacterID);
                    #endregion
                    #region Experience Award Engine Refresh
                    if (CS_ExperienceAwardEngine.ExperienceAwardEngineInstance != null) CS_ExperienceAwardEngine.ExperienceAwardEngineInstance.PlayerHasBeenSwitched(_ConnectedInstructionMessage, _OldCharacterID);
                    #endregion
                    #region Trading and Auction  Engine Refresh
                    if (CS_TradingAndAuctionEngine.TradingAndAuctionEngineInstance != null) CS_TradingAndAuctionEngine.TradingAndAuctionEngineInstance.PlayerHasBeenSwitched(_ConnectedInstructionMessage, _OldCharacterID);
                    #endregion
                    #region Server Spectator Refresh

                    // The spectator view switches from the old character to the new one using both
                    // IDs.
                    if (SpectatorLayout != null) SpectatorLayout.ForceSpectatorCharacterSwitch(_ConnectedPlayerData.NetworkID, _ConnectedPlayerData.CharacterUniqueID, _ConnectedPlayerData, _OldCharacterID);

                    #endregion
                }
                else if (_ConnectedPlayerData.CharacterUniqueID == _OldCharacterID) _ConnectedPlayerData.CharacterIsActive = false;
            }
        }
        //-------------------------------------------------------------
        public void SendShapeChangeByPlayer(CS_ConnectedInstructionData _ConnectedInstructionMessage, bool _ChangeDoneByGM = false)
        //-------------------------------------------------------------  
        {
            // Player-side sender for a switch. The host receives it first.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Shape/Polymorph Change Sent (PLAYER)");

            byte[] _SendData = _ConnectedInstructionMessage.GenerateData();
            tno.Send("_TNSendShapeChangeByPlayer", Target.Host, _SendData);

            #region Push to Other Clients

            // All three branches send the player-change RFC, so every other distinct client gets
            // the same call regardless of _ChangeDoneByGM and client type.
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                if (TNManager.playerID == _LoopPlayerData.NetworkID) continue;
                else if (_ChangeDoneByGM)
                    tno.Send("_TNSendShapeChangeByPlayer", _LoopPlayerData.NetworkID, _SendData);
                else if (_LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _LoopPlayerData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                    tno.Send("_TNSendShapeChangeByPlayer", _LoopPlayerData.NetworkID, _SendData);
                else
                    tno.Send("_TNSendShapeChangeByPlayer", _LoopPlayerData.NetworkID, _SendData);
            }

            #endregion
        }

        #endregion
        #region Called from Server Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendShapeChangeByGM(string _CharacterToChangeUniqueID, string _MonsterName, bool _RevertToOriginalForm)
        //-------------------------------------------------------------
        {
            // GM-side command to transform or revert a character. It uses plain arguments instead
            // of an instruction payload.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Shape Change Received (GM)");

            // Only a Player-mode client acts. The transform and the revert run as coroutines,
            // because they switch sheets and wait on fades.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player)
            {
                if (_RevertToOriginalForm)
                    StartCoroutine(DoRevertForm(_CharacterToChangeUniqueID));
                else
                    StartCoroutine(DoShapeChange(_CharacterToChangeUniqueID, _MonsterName));
            }
        }
        //-------------------------------------------------------------
        public void SendShapeChangeByGM(int _NetworkID, string _CharacterToChangeUniqueID, string _MonsterName, bool _RevertToOriginalForm)
        //-------------------------------------------------------------  
        {
            // GM-side sender. It sends only if the network ID belongs to a connected client.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Shape Change Sent (GM)");

            // The loop stops at the first match, so exactly one call is sent.
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                if (_LoopPlayerData.NetworkID == _NetworkID)
                {
                    // The unique ID, monster name and revert flag go as separate RFC arguments.
                    tno.Send("_TNSendShapeChangeByGM", _NetworkID, _CharacterToChangeUniqueID, _MonsterName, _RevertToOriginalForm);
                    break;
                }
            }
        }
        //-------------------------------------------------------------
        private IEnumerator DoShapeChange(string _CharacterToChangeUniqueID, string _MonsterName)
        //-------------------------------------------------------------
        {
            // Turns a character into the named monster. It first finds the target in MyPlayers,
            // and the open character by its unique ID in the current game set. If the open sheet
            // is neither the target nor a form whose ShapesRevertCharacterID points at the target,
            // it switches to the target, morphs it and switches back. Both lookups must succeed,
            // because later steps read their sheets.
            DS_MonstersJSON.DS_MonsterData _MonsterData = CS_GlobalData.GlobalDataInstance.MonsterListData.GetMonsterByName(_MonsterName);

            CS_ConnectedPlayerData _ToChangeConnectedPlayerData = null;
            CS_ConnectedPlayerData _CurrentConnectedPlayerData = null;

            // The screen fades in and a busy indicator shows while the sheets are being switched.
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowBusyRotator("...Character Transforming...", false);
            // Waits one second before switching, giving the fade and the indicator a moment to
            // show.
            yield return new WaitForSeconds(1.0F);

            // The target must be one of this client's own characters with a loaded sheet.
            foreach (var _Character in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                if (_Character.CharacterSheet != null && _Character.CharacterUniqueID == _CharacterToChangeUniqueID)
                {
                    _ToChangeConnectedPlayerData = _Character;
                    break;
                }

            CS_DebugModule.Debug("<color=red>UNIQUE MASTER CHARACTER ID = </color>" + _ToChangeConnectedPlayerData.CharacterUniqueID);

            // The open character is found by building its unique ID from the active sheet and the
            // current game set ID.
            foreach (var _Character in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                if (_Character.CharacterSheet != null && _Character.CharacterUniqueID == CS_ConnectedPlayerData.GetUniqueCharacterID(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID))
                {
                    _CurrentConnectedPlayerData = _Character;
                    break;
                }

            CS_DebugModule.Debug("<color=red>CURRENT CHARACTER ID = </color>" + _CurrentConnectedPlayerData.CharacterUniqueID);

            // A switch is needed only when the open sheet is a different character and not already
            // a form of the target.
            if (_CurrentConnectedPlayerData.CharacterSheet.CharacterID != _ToChangeConnectedPlayerData.CharacterSheet.CharacterID &&
                _CurrentConnectedPlayerData.CharacterSheet.ShapesRevertCharacterID != _ToChangeConnectedPlayerData.CharacterSheet.CharacterID)
                yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.SwitchCharacters(_ToChangeConnectedPlayerData, false, false, true);

            // The morph and its notice run only when the sheet controller exists. The notice reads
            // the name of the now-active character.
            if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetController != null)
            {
                yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.MorphCharacter(_MonsterData);
                // The notice names the character and the monster it became.
                CS_DialogModule.DialogController.DisplayInformationBox(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName + "<br>has been transformed into a<br>" + _MonsterData.Name);
            }

            // The same test decides whether to switch back to the sheet that was open before.
            if (_CurrentConnectedPlayerData.CharacterSheet.CharacterID != _ToChangeConnectedPlayerData.CharacterSheet.CharacterID &&
                _CurrentConnectedPlayerData.CharacterSheet.ShapesRevertCharacterID != _ToChangeConnectedPlayerData.CharacterSheet.CharacterID)
                yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.SwitchCharacters(_CurrentConnectedPlayerData, false, false, true);

            // The indicator is hidden and the fade reversed only after all switching is done.
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideBusyRotator();
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);

            yield return null;
        }
        //-------------------------------------------------------------
        private IEnumerator DoRevertForm(string _CharacterToChangeUniqueID)
        //-------------------------------------------------------------
        {
            // Returns a transformed character to its original form and removes the form's
            // character record. It uses the same screen fade and target lookup as DoShapeChange.
            CS_ConnectedPlayerData _ToChangeConnectedPlayerData = null;
            CS_ConnectedPlayerData _CurrentConnectedPlayerData = null;
            CS_ConnectedPlayerData _RevertConnectedPlayerData = null;

            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowBusyRotator("...Character Reverting...", false);
            yield return new WaitForSeconds(1.0F);

            // The target must be a local character with a loaded sheet.
            foreach (var _Character in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                if (_Character.CharacterSheet != null && _Character.CharacterUniqueID == _CharacterToChangeUniqueID)
                {
                    _ToChangeConnectedPlayerData = _Character;
                    break;
                }

            CS_DebugModule.Debug("<color=red>UNIQUE MASTER CHARACTER ID = </color>" + _ToChangeConnectedPlayerData.CharacterUniqueID);

            // The open character is found by the unique ID built from the active sheet and the
            // game set.
            foreach (var _Character in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                if (_Character.CharacterSheet != null && _Character.CharacterUniqueID == CS_ConnectedPlayerData.GetUniqueCharacterID(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID))
                {
                    _CurrentConnectedPlayerData = _Character;
                    break;
                }

            CS_DebugModule.Debug("<color=red>CURRENT CHARACTER ID = </color>" + _CurrentConnectedPlayerData.CharacterUniqueID);

            // It switches to the target unless it is already open or the open sheet is one of its
            // forms.
            if (_CurrentConnectedPlayerData.CharacterSheet.CharacterID != _ToChangeConnectedPlayerData.CharacterSheet.CharacterID &&
                _CurrentConnectedPlayerData.CharacterSheet.ShapesRevertCharacterID != _ToChangeConnectedPlayerData.CharacterSheet.CharacterID)
                yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.SwitchCharacters(_ToChangeConnectedPlayerData, false, false, true);

            // It finds the local character whose CharacterID equals the active sheet's
            // ShapesRevertCharacterID, which is the character the form was made from.
            foreach (var _Character in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                if (_Character.CharacterSheet != null && _Character.CharacterSheet.CharacterID == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID)
                {
                    _RevertConnectedPlayerData = _Character;
                    break;
                }

            // It switches to that original with the first flag set, but only when the sheet
            // controller exists.
            if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetController != null)
                yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.SwitchCharacters(_RevertConnectedPlayerData, true, false, true);

            // It switches back to the previously open sheet, with the same test as before.
            if (_CurrentConnectedPlayerData.CharacterSheet.CharacterID != _ToChangeConnectedPlayerData.CharacterSheet.CharacterID &&
                _CurrentConnectedPlayerData.CharacterSheet.ShapesRevertCharacterID != _ToChangeConnectedPlayerData.CharacterSheet.CharacterID)
                yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.SwitchCharacters(_CurrentConnectedPlayerData, false, false, true);

            // The form's ID is rebuilt by cutting the first five characters ("char_".Length),
            // appending "_(POLYMORPH)" and putting "char_" back. For example, char_ab12 becomes
            // char_ab12_(POLYMORPH). The ID must be at least five characters long or Remove
            // throws.
            string _CharacterID = _ToChangeConnectedPlayerData.CharacterSheet.CharacterID.Remove(0, "char_".Length) + "_(POLYMORPH)";
            // The form's character record is removed only after every switch has finished, so it
            // is no longer the open sheet.
            yield return CS_CharacterCreatorController.RemoveCharacter("char_" + _CharacterID);

            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideBusyRotator();
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            yield return null;
        }

        #endregion
        #endregion
        #region Function For Trading

        #region Called from Server Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNStartTradingSession(byte[] _TradingData)
        //-------------------------------------------------------------
        {
            // Receiver that starts trading on a client. The payload is two bytes, trade type then
            // status, as written by SendStartTradingSession. They overwrite the static trade
            // state.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Start Trading Session Data Received");

            // A BinaryReader over the received bytes. The reads must follow the writer's order:
            // type byte, then status byte.
            var _Read = new System.IO.MemoryStream(_TradingData);
            var _Reader = new BinaryReader(_Read);
            CS_TradingAndAuctionEngine.TradeType = (CS_GlobalCollections.ENUM_TradeType)_Reader.ReadByte();
            CS_TradingAndAuctionEngine.TradeStatus = (CS_GlobalCollections.ENUM_TradeStatus)_Reader.ReadByte();
            _Reader.Close();

            // This checks the spectator functions' layout, not this class's field. A spectator
            // client loads the character sheet scene, and the other clients open the loot
            // distribution dialog with no player list.
            if (CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance.SpectatorLayout != null)
            {
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CharacterSheet", CS_SceneLoader.LoaderType.None, CS_OverlayAnimationsModule.ENUM_FadeSpeed.None, true);
            }
            else
            {
                // The empty panel details and null arguments open the dialog with its defaults.
                ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", "");
                CS_DialogGameModule.DialogController.OpenLootDistributionEngine(_ModalPanelDetails, null, null, null);
            }
        }
        //-------------------------------------------------------------
        public bool SendStartTradingSession(CS_GlobalCollections.ENUM_TradeType _TradeType, CS_GlobalCollections.ENUM_TradeStatus _TradeStatus, List<CS_ConnectedPlayerData> _ConnectedPlayerList)
        //-------------------------------------------------------------
        {
            // Host-side start. It returns false only when not listening and true after sending
            // otherwise.
            if (!IsListening) return false;

            CS_DebugModule.NetworkInfo("Start Trading Session Data Sent");

            // Any running session is cancelled first. That resets the statics and tells other
            // clients to cancel, so they leave the old session before the new start arrives.
            SendCancelTradingSession();

            // The host's own state is set directly, because the start RFCs go only to the listed
            // clients.
            CS_TradingAndAuctionEngine.TradeType = _TradeType;
            CS_TradingAndAuctionEngine.TradeStatus = _TradeStatus;

            // A two-byte payload: type then status, each cast to byte, matching the two ReadByte
            // calls in the receivers.
            var _SendData = new System.IO.MemoryStream();
            var _Writer = new System.IO.BinaryWriter(_SendData);
            _Writer.Write((byte)_TradeType);
            _Writer.Write((byte)_TradeStatus);
            _SendData.Flush();

            // Sorting by network ID places entries of the same client next to each other.
            // Comparing with the last sent ID then sends each trading client a single start.
            int _NetworkID = -1;
            foreach (var _Character in _ConnectedPlayerList.OrderBy(x => x.NetworkID))
            {
                if (_NetworkID != _Character.NetworkID)
                {
                    tno.Send("_TNStartTradingSession", _Character.NetworkID, _SendData.ToArray());
                    _NetworkID = _Character.NetworkID;
                }
            }

            // Everyone not in the trading list only gets the new type and status. This loop is
            // unsorted and continues with _NetworkID from the loop above, so it skips an entry
            // only when it repeats the ID sent just before it.
            var _EveryoneElse = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Where(_TradingPlayers => _ConnectedPlayerList.All(_NonTradingPlayersp => _NonTradingPlayersp.NetworkID != _TradingPlayers.NetworkID));
            foreach (var _Character in _EveryoneElse)
            {
                if (_NetworkID != _Character.NetworkID)
                {
                    tno.Send("_TNChangeTradingSession", _Character.NetworkID, _SendData.ToArray());
                    _NetworkID = _Character.NetworkID;
                }
            }

            // The writer is closed after every send, and each send takes its own copy of the
            // stream's bytes.
            _Writer.Close();

            // Reached whenever listening.
            return true;
        }
        #endregion
        #region Called from Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNPlayerRequestTradingSession(byte[] _TradingData)
        //-------------------------------------------------------------
        {
            // Host-side receiver of a player's trading request. The payload is a type byte, a
            // status byte, an Int32 count, then that many length-prefixed strings from
            // BinaryWriter.Write(string), holding the trading characters' unique IDs.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Request Trading Session Data Received");

            // The reads must match PlayerRequestTradingSession's write order exactly.
            var _Read = new System.IO.MemoryStream(_TradingData);
            var _Reader = new BinaryReader(_Read);
            CS_GlobalCollections.ENUM_TradeType _TradeType = (CS_GlobalCollections.ENUM_TradeType)_Reader.ReadByte();
            CS_GlobalCollections.ENUM_TradeStatus _TradeStatus = (CS_GlobalCollections.ENUM_TradeStatus)_Reader.ReadByte();
            // The count controls how many ID strings are read next.
            int _TempLength = _Reader.ReadInt32();
            List<string> _TradingPlayersUniqueIDList = new List<string>();
            for (int i = 0; i < _TempLength; i++) _TradingPlayersUniqueIDList.Add(_Reader.ReadString());
            List<CS_ConnectedPlayerData> _ConnectedPlayerList = new List<CS_ConnectedPlayerData>();
            // Only the first entry per network ID is checked against the requested IDs, so each
            // client is added at most once.
            foreach (var _Character in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.GroupBy(x => x.NetworkID).Select(g => g.First()))
            {
                for (int i = 0; i < _TradingPlayersUniqueIDList.Count; i++)
                    if (_Character.CharacterUniqueID == _TradingPlayersUniqueIDList[i])
                    {
                        _ConnectedPlayerList.Add(_Character);
                        break;
                    }
            }
            _Reader.Close();

            // The dialog opens only if the start went out. Both buttons only show a message here,
            // while the loot engine receives the participant list.
            if (SendStartTradingSession(_TradeType, _TradeStatus, _ConnectedPlayerList))
            {
                ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Character Trading", "Open quick trading?");
                // Cancel and Accept only show a confirmation box. Any looting outcome is handled
                // inside the loot distribution engine.
                _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("LOOTING CANCELLED!");
                });
                _ModalPanelDetails.Button2Details = new EventButtonDetails("Accept", () =>
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("LOOTING SAVED!");
                });
                CS_DialogGameModule.DialogController.OpenLootDistributionEngine(_ModalPanelDetails, null, null, _ConnectedPlayerList);
            }
        }
        //-------------------------------------------------------------
        public bool PlayerRequestTradingSession(CS_GlobalCollections.ENUM_TradeType _TradeType, CS_GlobalCollections.ENUM_TradeStatus _TradeStatus, List<CS_ConnectedPlayerData> _ConnectedPlayerList)
        //-------------------------------------------------------------
        {
            // Player-side request. It returns false when not listening, when the list is empty, or
            // when a session blocks it, and a blocking session shows a notice. Only a sent request
            // returns true.
            if (!IsListening || _ConnectedPlayerList.Count <= 0) return false;

            CS_DebugModule.NetworkInfo("Request Trading Session Data Sent");

            // A GM lock on either the type or the status takes priority over every other state.
            if (CS_TradingAndAuctionEngine.TradeType == CS_GlobalCollections.ENUM_TradeType.GMLocked || CS_TradingAndAuctionEngine.TradeStatus == CS_GlobalCollections.ENUM_TradeStatus.GMLocked)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("The GM has locked any trade sessions, maybe this is a part of the story.  Ask the GM to allow a trade session.");
            }
            else
            {
                // Any type ordered above None counts as a running session. Each checked status
                // gets its own notice, and a status outside the four checked shows nothing.
                if (CS_TradingAndAuctionEngine.TradeType > CS_GlobalCollections.ENUM_TradeType.None)
                {
                    if (CS_TradingAndAuctionEngine.TradeStatus == CS_GlobalCollections.ENUM_TradeStatus.None)
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("The current trade session is invalid.  Ask the GM to reset the trade session.");
                    }
                    else if (CS_TradingAndAuctionEngine.TradeStatus == CS_GlobalCollections.ENUM_TradeStatus.Private)
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("The current trade session is closed to new traders.");
                    }
                    else if (CS_TradingAndAuctionEngine.TradeStatus == CS_GlobalCollections.ENUM_TradeStatus.Open)
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("Trade already in progress.");
                    }
                    else if (CS_TradingAndAuctionEngine.TradeStatus == CS_GlobalCollections.ENUM_TradeStatus.AskToJoin)
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("Trade already in progress.");
                    }
                }
                else
                {
                    // With no session, the local statics are set before the host answers. The host
                    // then starts the session through SendStartTradingSession, which first cancels
                    // and then resends the state.
                    CS_TradingAndAuctionEngine.TradeType = _TradeType;
                    CS_TradingAndAuctionEngine.TradeStatus = _TradeStatus;

                    // The payload is a type byte, a status byte, an Int32 count, then each
                    // character's unique ID as a length-prefixed string.
                    var _SendData = new System.IO.MemoryStream();
                    var _Writer = new System.IO.BinaryWriter(_SendData);
                    _Writer.Write((byte)_TradeType);
                    _Writer.Write((byte)_TradeStatus);
                    _Writer.Write(_ConnectedPlayerList.Count);
                    for (int i = 0; i < _ConnectedPlayerList.Count; i++) _Writer.Write(_ConnectedPlayerList[i].CharacterUniqueID);
                    _SendData.Flush();
                    // The request goes only to the host.
                    tno.Send("_TNPlayerRequestTradingSession", TNet.Target.Host, _SendData.ToArray());
                    _Writer.Close();
                    return true;
                }
            }

            // Reached for every blocked case.
            return false;
        }

        #endregion
        #region Called from Server Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNChangeTradingSession(byte[] _TradingData)
        //-------------------------------------------------------------
        {
            // Applies a type and status change without opening or closing any trading dialog.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Change Trading Session Data Received");

            var _Read = new System.IO.MemoryStream(_TradingData);
            var _Reader = new BinaryReader(_Read);
            CS_TradingAndAuctionEngine.TradeType = (CS_GlobalCollections.ENUM_TradeType)_Reader.ReadByte();
            CS_TradingAndAuctionEngine.TradeStatus = (CS_GlobalCollections.ENUM_TradeStatus)_Reader.ReadByte();
            _Reader.Close();
        }
        //-------------------------------------------------------------
        public void SendChangeTradingSession(CS_GlobalCollections.ENUM_TradeType _TradeType, CS_GlobalCollections.ENUM_TradeStatus _TradeStatus)
        //-------------------------------------------------------------
        {
            // Only the GM may change the session. Target.All includes this client, whose receiver
            // writes the same values again.
            if (!IsListening || CS_GlobalControllers.GameMode != CS_GlobalCollections.ENUM_GameMode.GamesMaster) return;

            CS_DebugModule.NetworkInfo("Change Trading Session Data Sent");

            CS_TradingAndAuctionEngine.TradeType = _TradeType;
            CS_TradingAndAuctionEngine.TradeStatus = _TradeStatus;

            var _SendData = new System.IO.MemoryStream();
            var _Writer = new System.IO.BinaryWriter(_SendData);
            _Writer.Write((byte)_TradeType);
            _Writer.Write((byte)_TradeStatus);
            _SendData.Flush();
            // The same two-byte layout as the start payload.
            tno.Send("_TNChangeTradingSession", TNet.Target.All, _SendData.ToArray());
            _Writer.Close();
        }
        #endregion
        #region Called from Both Server and Client

        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNEndTradingSession()
        //-------------------------------------------------------------
        {
            // Ends trading on this client. If the trading engine is present, it keeps the trades
            // and shows a notice for three seconds.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("End Trading Session Data Received");

            // Without an engine instance only the statics are reset, and no notice is shown.
            if (CS_TradingAndAuctionEngine.TradingAndAuctionEngineInstance != null)
            {
                CS_TradingAndAuctionEngine.TradingAndAuctionEngineInstance.PlayerOnlySave();
                CS_DialogModule.DialogController.DisplayInformationBox("The trade session has ended and all trades are final.", 3f);
            }
            // The type and status return to None, so a new request can start.
            CS_TradingAndAuctionEngine.TradeType = CS_GlobalCollections.ENUM_TradeType.None;
            CS_TradingAndAuctionEngine.TradeStatus = CS_GlobalCollections.ENUM_TradeStatus.None;
        }
        //-------------------------------------------------------------
        public void SendEndTradingSession()
        //-------------------------------------------------------------
        {
            // Ends trading everywhere else. The local state is reset here, because Target.Others
            // excludes this client from the receiver.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("End Trading Session Data Sent");

            CS_TradingAndAuctionEngine.TradeType = CS_GlobalCollections.ENUM_TradeType.None;
            CS_TradingAndAuctionEngine.TradeStatus = CS_GlobalCollections.ENUM_TradeStatus.None;
            // No payload: receivers only need to know the session ended.
            tno.Send("_TNEndTradingSession", Target.Others);
        }
        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNCancelTradingSession()
        //-------------------------------------------------------------
        {
            // Cancels trading on this client. If the engine is present, it discards through
            // PlayerOnlyCancel and shows a notice.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Cancel Trading Session Data Received");

            if (CS_TradingAndAuctionEngine.TradingAndAuctionEngineInstance != null)
            {
                CS_TradingAndAuctionEngine.TradingAndAuctionEngineInstance.PlayerOnlyCancel();
                CS_DialogModule.DialogController.DisplayInformationBox("The trade session has been cancelled.", 3f);
            }
            CS_TradingAndAuctionEngine.TradeType = CS_GlobalCollections.ENUM_TradeType.None;
            CS_TradingAndAuctionEngine.TradeStatus = CS_GlobalCollections.ENUM_TradeStatus.None;
        }
        //-------------------------------------------------------------
        public void SendCancelTradingSession()
        //-------------------------------------------------------------
        {
            // Cancels everywhere else and resets the local state directly, as with ending a
            // session.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Cancel Trading Session Data Sent");

            CS_TradingAndAuctionEngine.TradeType = CS_GlobalCollections.ENUM_TradeType.None;
            CS_TradingAndAuctionEngine.TradeStatus = CS_GlobalCollections.ENUM_TradeStatus.None;
            tno.Send("_TNCancelTradingSession", Target.Others);
        }
        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendTradingTransactionFromGM(byte[] _TradingData)
        //-------------------------------------------------------------
        {
            // Clients with a spectator layout ignore transactions, so only trading clients apply
            // them.
            if (!IsListening || CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance.SpectatorLayout != null) return;

            CS_DebugModule.NetworkInfo("Trading Transaction From GM Received");

            CS_ConnectedTradingAuctionData _ConnectedTradingAuctionData = new CS_ConnectedTradingAuctionData();
            _ConnectedTradingAuctionData.GetTradingData(_TradingData);
            // The decoded transaction is applied directly to the engine.
            CS_TradingAndAuctionEngine.TradingAndAuctionEngineInstance.ActionTransaction(_ConnectedTradingAuctionData);
        }
        //-------------------------------------------------------------
        public void SendTradingTransactionFromGM(CS_ConnectedTradingAuctionData _ConnectedTradingAuctionData)
        //-------------------------------------------------------------
        {
            // Host-side broadcast. It stamps the next transaction ID, applies the transaction
            // locally, and sends it once to each distinct network ID in the engine's participant
            // list. Nothing happens when serialisation returns null.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Trading Transaction From GM Sent");

            // The ID is assigned before serialising, so every recipient gets the same ID.
            _ConnectedTradingAuctionData.TransactionID = CS_TradingAndAuctionEngine.TradingAndAuctionEngineInstance.GetNextTransactionID();
            byte[] _SendData = _ConnectedTradingAuctionData.GenerateTradingData();
            // A null serialisation result skips both the local apply and the sends.
            if (_SendData != null)
            {
                CS_TradingAndAuctionEngine.TradingAndAuctionEngineInstance.ActionTransaction(_ConnectedTradingAuctionData);

                int _NetworkID = -1;
                // Sorted so that consecutive duplicates collapse into one send per client.
                foreach (var _Character in CS_TradingAndAuctionEngine.TradingAndAuctionEngineInstance.ConnectedPlayerList.OrderBy(x => x.NetworkID))
                {
                    if (_NetworkID != _Character.NetworkID)
                    {
                        tno.Send("_TNSendTradingTransactionFromGM", _Character.NetworkID, _SendData);
                        _NetworkID = _Character.NetworkID;
                    }
                }
            }
        }
        //-------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendTradingTransactionFromPlayer(byte[] _TradingData)
        //-------------------------------------------------------------
        {
            // Host-side check of a player's transaction.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Trading Transaction From Player Received");

            CS_ConnectedTradingAuctionData _ConnectedTradingAuctionData = new CS_ConnectedTradingAuctionData();
            _ConnectedTradingAuctionData.GetTradingData(_TradingData);
            // ValidateTransaction may change the quantity. A quantity of zero afterwards means the
            // item is no longer available.
            CS_TradingAndAuctionEngine.TradingAndAuctionEngineInstance.ValidateTransaction(_ConnectedTradingAuctionData);
            // A valid transaction is rebroadcast through the GM path, which gives it an ID. A
            // rejected one is answered with a direct message to the requesting player naming the
            // item.
            if (_ConnectedTradingAuctionData.Qty != 0)
                SendTradingTransactionFromGM(_ConnectedTradingAuctionData);
            else
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToPlayer(_ConnectedTradingAuctionData.NetworkID, _ConnectedTradingAuctionData.CharacterUniqueID, "Item: " + _ConnectedTradingAuctionData.OverrideName + " has already been taken.", false, null, false, true);
        }
        //-------------------------------------------------------------
        public void SendTradingTransactionFromPlayer(CS_ConnectedTradingAuctionData _ConnectedTradingAuctionData)
        //-------------------------------------------------------------
        {
            // Player-side sender. It goes to the host only, and a null serialisation skips the
            // send.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Trading Transaction From Player Sent");

            byte[] _SendData = _ConnectedTradingAuctionData.GenerateTradingData();
            // Only the host validates and then rebroadcasts, so clients never apply their own
            // transaction before the host does.
            if (_SendData != null) tno.Send("_TNSendTradingTransactionFromPlayer", Target.Host, _SendData);
        }

        #endregion

        #endregion
        #region Functions For Character Sheets

        //===========================================================================================

        //--------------------------------------------------------------------------
        public void RequestAllCharacterSheetsFromGM(bool _SilentCopy, CS_ConnectedPlayerData _PlayerData, string _OnlyThisCharacter, bool _IncludeImages, bool _IncludeNotes)
        //--------------------------------------------------------------------------
        {
            // Starts a GM pull of character files from player clients. ProcessedLookup is reset
            // first, which discards stages left from earlier requests.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Requesting Character Data From Player Sent");

            // A fresh dictionary, so stages from a previous pull do not carry over.
            ProcessedLookup = new Dictionary<int, int>();
            ProcessSheet(_SilentCopy, _PlayerData, _OnlyThisCharacter, _IncludeImages, _IncludeNotes);
        }
        //--------------------------------------------------------------------------
        private void UpdateDictionary(int _NetworkID, int _NewStatus, UnityAction _PerformAction)
        //--------------------------------------------------------------------------
        {
            // Records a client's transfer stage, then runs the action. Whichever branch runs,
            // ProcessedLookup[_NetworkID] ends up equal to _NewStatus.
            if (ProcessedLookup == null) ProcessedLookup = new Dictionary<int, int>();
            // Add is used only for a new ID at stage 0. Every other case uses the indexer, which
            // also adds a missing key.
            if (_NewStatus == 0 && !ProcessedLookup.ContainsKey(_NetworkID))
                ProcessedLookup.Add(_NetworkID, _NewStatus);
            else
                ProcessedLookup[_NetworkID] = _NewStatus;

            // The action runs whatever the previous stage was.
            _PerformAction.Invoke();
        }
        //--------------------------------------------------------------------------
        public void ProcessSheet(bool _SilentCopy, CS_ConnectedPlayerData _PlayerData, string _OnlyThisCharacter, bool _IncludeImages, bool _IncludeNotes)
        //--------------------------------------------------------------------------
        {
            // Chooses which player clients to ask. With neither a player nor a character ID, it
            // takes one entry per player network ID. With a character ID, it takes every player
            // entry whose sheet ID matches ignoring case, and this case wins over _PlayerData.
            // Otherwise it takes the given player's network ID.
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Requesting Character Data", "Requesting Character Data: Please hold caller...");

            IEnumerable<CS_ConnectedPlayerData> _FilteredConnectedPlayersList = null;

            // These LINQ queries are deferred, so each foreach below evaluates the filter again
            // against the current list.
            if (_PlayerData == null && string.IsNullOrEmpty(_OnlyThisCharacter)) _FilteredConnectedPlayersList = (from w in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList
                                                                               where w.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player
                                                                               group w by w.NetworkID into g
                                                                               select g.FirstOrDefault());
            else if (!string.IsNullOrEmpty(_OnlyThisCharacter)) _FilteredConnectedPlayersList = (from w in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList
                                                                                           where w.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && w.CharacterSheet != null && w.CharacterSheet.CharacterID.Equals(_OnlyThisCharacter, System.StringComparison.OrdinalIgnoreCase)
                                                                                           select w);
            else if (_PlayerData != null) _FilteredConnectedPlayersList = (from w in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList
                                                                      where w.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && _PlayerData.NetworkID == w.NetworkID
                                                                      group w by w.NetworkID into g
                                                                      select g.FirstOrDefault());

            // The first pass marks every chosen client as stage 0 and, unless the copy is silent,
            // tells the sync view that files are coming.
            foreach (var _Character in _FilteredConnectedPlayersList)
            {
                UpdateDictionary(_Character.NetworkID, 0, () =>
                {
                    if (!_SilentCopy) CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SyncFilesBeingReceived((byte)CS_GlobalCollections.ENUM_SyncType.CharacterProcessing, _Character.NetworkID);
                });
            }
            // The second pass marks stage 1 and sends the request. The character-ID filter is not
            // grouped, so a client matched through several entries is asked more than once.
            foreach (var _Character in _FilteredConnectedPlayersList)
            {
                UpdateDictionary(_Character.NetworkID, 1, () =>
                {
                    tno.Send("_TNSendRequestToGenerate", _Character.NetworkID, _SilentCopy, _IncludeImages, _IncludeNotes);
                });
            }

            // The progress box closes as soon as the requests are sent. Replies arrive later
            // through _TNCharacterSheetProcessingPlayerGenerated.
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
        }
        //--------------------------------------------------------------------------
        [TNet.RFC]
        private void _TNCharacterSheetProcessingPlayerGenerated(bool _SilentCopy, bool _IncludeImages, bool _IncludeNotes, int _NetworkID, FileSending[] _FilesToSend)
        //--------------------------------------------------------------------------
        {
            // Host-side receiver of a client's packed character files. It has no listening check.
            CS_DebugModule.NetworkInfo("Character Data From Player Received: " + _NetworkID.ToString());

            // Stage 2 is recorded, then the summary is shown and the import starts.
            UpdateDictionary(_NetworkID, 2, () =>
            {
                string _Compressed = "";
                foreach (var _Char in _FilesToSend)
                {
                    _Compressed += string.Format("<Style=GMBold>File: {0}: {1}</style><br>      Has Main Data: {2}<br>      Has Notes Data: {3}<br><br>", _Char.CharID, _Char.CharName, _Char.MainData != null && _Char.MainData.Length > 0, _Char.NotesFolderData != null && _Char.NotesFolderData.Length > 0);
                }
                CS_DialogModule.DialogController.DisplayInformationScroller("Finished", _Compressed);

                // The import runs as a coroutine and waits its turn on Processing.
                StartCoroutine(DoTheProcessing(_SilentCopy, _IncludeImages, _IncludeNotes, _NetworkID, _FilesToSend));
            });
        }
        //--------------------------------------------------------------------------
        IEnumerator DoTheProcessing(bool _SilentCopy, bool _IncludeImages, bool _IncludeNotes, int _NetworkID, FileSending[] _Data)
        //--------------------------------------------------------------------------
        {
            // Imports one client's files, then tells that client the transfer is complete.
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Processing Character Data", "Processing Character Data: Please hold caller...");

            while (Processing) yield return null;
            // Waits a frame at a time while another import runs. Unity runs coroutines on the main
            // thread, so the test and the set of Processing cannot interleave.
            Processing = true;

            // An empty or null array skips the import, but the completion message is still sent.
            if (_Data != null && _Data.Length > 0)
            {
                string _Characters = "";
                for (int i = 0; i < _Data.Length; i++) _Characters += (_Data[i].CharName + ", ");
                CS_DialogModule.DialogController.DisplayInformationBox("Number of characters received: " + _Data.Length + "<br>" + _Characters);

                // Waits for the whole import, including bundle reindexing, before replying.
                yield return _ImportCharacterFiles(_SilentCopy, _IncludeImages, _IncludeNotes, _Data);
                
            }

            // The client is told the transfer finished even when no data came, so its progress box
            // closes.
            tno.Send("_TNCharacterSheetProcessingPlayerCompleted", _NetworkID, _SilentCopy);
            Processing = false;
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
        }
        //--------------------------------------------------------------------------
        IEnumerator _ImportCharacterFiles(bool _SilentCopy, bool _IncludeImages, bool _IncludeNotes, FileSending[] _Data)
        //--------------------------------------------------------------------------
        {
            // Replaces each received character's files in the current game set. Every deletion
            // runs first, then every decompression.
            if (_Data == null || _Data.Length == 0) yield break;

            // The game set's characters folder is created if it does not exist, so the
            // decompression below has a target.
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID))) 
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID));

            // With images, every extension matching the character's pattern is replaced. Without
            // them, only .json files are replaced.
            string _Wildcard = (_IncludeImages) ? ".*" : ".json";
            // First pass: deletion only.
            foreach (var _Character in _Data)
            {
                // IDs that are not a plain single file name are skipped in both passes, so they
                // are never used to build a path.
                if (!IsPlainCharacterID(_Character.CharID)) continue;
                CS_DebugModule.Debug("XXXXXXXX START DELETIONS XXXXXXXXX");
                // Existing main files are deleted only when new main data arrived.
                if (_Character.MainData != null)
                {
                    // The file pattern is "*_" followed by the character ID with "char_" replaced
                    // through ReplaceIgnoreCase, then the chosen extension.
                    foreach (var _File in CS_UtilitiesFileIO.FileGetAll(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID), "*_" + _Character.CharID.ReplaceIgnoreCase("char_", "") + _Wildcard))
                    {
                        CS_UtilitiesFileIO.FileDelete(_File);
                        CS_DebugModule.Debug("Files (Main): " + _File);
                    }
                }
                // The notes folder is emptied only when notes were requested and notes data
                // arrived. The folder is created first if needed.
                if (_IncludeNotes && _Character.NotesFolderData != null)
                {
                    if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERIMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _Character.CharID))) 
                        CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERIMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _Character.CharID));
                    foreach (var _File in CS_UtilitiesFileIO.FileGetAll(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERIMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _Character.CharID)))
                    {
                        CS_UtilitiesFileIO.FileDelete(_File);
                        CS_DebugModule.Debug("Files (Notes): " + _File);
                    }
                }
                CS_DebugModule.Debug("XXXXXXXX END DELETIONS XXXXXXXXX");
            }
            // Second pass: decompression, using the same ID filter.
            foreach (var _Character in _Data)
            {
                if (!IsPlainCharacterID(_Character.CharID)) continue;
                CS_DebugModule.Debug("XXXXXXXX START DECOMPRESSING XXXXXXXXX");

                // The main data is unpacked into the game set's characters folder, and the
                // progress box shows each file as it is written.
                yield return CS_LoadSaveCompressionModule.DecompressToDirectory(_Character.MainData, string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID), (_FileName, _Ticker) =>
                {
                    CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(string.Format("Saving Character {0} Data", _Character.CharID), string.Format("Decompressing {0}<br><size=16>{1}</size>", _Ticker, _FileName));
                    CS_DebugModule.Debug("Files (Main): " + _FileName);
                });

                // Notes are unpacked into the character's own notes folder, under the same
                // conditions as the deletion.
                if (_IncludeNotes && _Character.NotesFolderData != null)
                {
                    if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERIMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _Character.CharID)))
                        CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERIMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _Character.CharID));

                    yield return CS_LoadSaveCompressionModule.DecompressToDirectory(_Character.NotesFolderData, string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERIMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _Character.CharID), (_FileName, _Ticker) =>
                    {
                        CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(string.Format("Saving Character {0} Data", _Character.CharID), string.Format("Decompressing {0}<br><size=16>{1}</size>", _Ticker, _FileName));
                        CS_DebugModule.Debug("Files (Notes): " + _FileName);
                    });
                }

                CS_DebugModule.Debug("XXXXXXXX END DECOMPRESSING XXXXXXXXX");
            }

            // Bundles are reindexed once after every character is unpacked.
            yield return CS_UtilitiesModule.ReindexBundles();

            // A full garbage collection runs after the import.
            System.GC.Collect();
        }
        //--------------------------------------------------------------------------
        private static bool IsPlainCharacterID(string _CharID)
        //--------------------------------------------------------------------------
        {
            // Accepts only a single file-name segment. Empty, ".", ".." and any ID holding a
            // slash, a backslash or a platform-invalid file name character are rejected. For
            // example, "char_ab12" passes, while "../x" and "a/b" fail.
            if (string.IsNullOrEmpty(_CharID) || _CharID == "." || _CharID == "..") return false;
            // Both separators are rejected on every platform, whatever GetInvalidFileNameChars
            // reports for the current one.
            if (_CharID.IndexOf('/') >= 0 || _CharID.IndexOf('\\') >= 0) return false;
            // The final check covers the remaining characters that the platform forbids in file
            // names.
            return _CharID.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }
        //--------------------------------------------------------------------------
        [TNet.RFC]
        private void _TNSendRequestToGenerate(bool _SilentCopy, bool _IncludeImages, bool _IncludeNotes)
        //--------------------------------------------------------------------------
        {
            // Runs on a player client when the host asks for its character files.
            if (!IsListening) return;

            CS_DebugModule.NetworkInfo("Requesting Character Data From Player Received");

            // Non-silent copies show a progress box, which the completion message later closes.
            if (!_SilentCopy) CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Generating Character Data", "Generating Character Data: Please hold caller...");

            // GenerateFilesProcess invokes this callback synchronously with the packed array.
            GenerateFilesProcess(_SilentCopy, _IncludeImages, _IncludeNotes, (_CompressedFile) =>
            {
                string _Compressed = "";
                foreach (var _Char in _CompressedFile)
                {
                    _Compressed += string.Format("<Style=GMBold>File: {0}: {1}</style><br>      Has Main Data: {2}<br>      Has Notes Data: {3}<br><br>", _Char.CharID, _Char.CharName, _Char.MainData != null && _Char.MainData.Length > 0, _Char.NotesFolderData != null && _Char.NotesFolderData.Length > 0);
                }
                CS_DialogModule.DialogController.DisplayInformationScroller("Finished", _Compressed);

                // The client sends its own playerID, so the host can record stage 2 and reply to
                // this client.
                tno.Send("_TNCharacterSheetProcessingPlayerGenerated", Target.Host, _SilentCopy, _IncludeImages, _IncludeNotes, TNManager.playerID, _CompressedFile);
            });
        }
        //--------------------------------------------------------------------------
        public void GenerateFilesProcess(bool _SilentCopy, bool _IncludeImages, bool _IncludeNotes, UnityAction<FileSending[]> _ReturnData)
        //--------------------------------------------------------------------------
        {
            // Builds one FileSending for each local character with a loaded sheet, in MyPlayers
            // order. For each character it reads its JSON from the game set folder and packs the
            // main files matching its pattern and, if asked, its notes folder. The callback then
            // receives the array, and temporary transfer files are removed afterwards.
            List<string> _RemoteFilesMain = new List<string>();
            List<string> _RemoteFilesNoted = new List<string>();
            string _ActiveCharacterMainPath = null, _CharacterName = "";

            // The same extension rule as the import: all extensions with images, only .json
            // without.
            string _Wildcard = (_IncludeImages) ? ".*" : ".json";

            // Sized by the same filter as the loop below, so every slot gets filled.
            FileSending[] _ReturnDataArray = new FileSending[CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where(x => x.CharacterSheet != null).Count()];

            // The slot index advances once per character, in step with the loop.
            int _Index = 0;
            foreach (var _LoopPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where(x => x.CharacterSheet != null))
            {
                CS_DebugModule.Debug("XXXXXXXX START XXXXXXXXX");

                // The path is the game set's characters folder plus the CharacterID and .json.
                _ActiveCharacterMainPath = string.Format("{0}{1}{2}", string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID), _LoopPlayerData.CharacterSheet.CharacterID, ".json");
                // The character's JSON is read from this client's game set folder.
                var _CharData = JsonUtility.FromJson<DS_CharacterSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(_ActiveCharacterMainPath));
                _CharacterName = _CharData.CharacterSingleData.CharacterName;

                // Main files are collected only if the game set's characters folder exists.
                if (CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)))
                {
                    // The same "*_" + ID-without-"char_" + extension pattern the host uses for
                    // deletion, so the host replaces exactly the kind of files sent.
                    foreach (var _File in CS_UtilitiesFileIO.FileGetAll(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID), "*_" + _LoopPlayerData.CharacterSheet.CharacterID.ReplaceIgnoreCase("char_", "") + _Wildcard))
                    {
                        _RemoteFilesMain.Add(_File);
                        CS_DebugModule.Debug("Files (Main): " + _File);
                    }
                }

                // Notes are collected only when requested and when the character's notes folder
                // exists.
                if (_IncludeNotes && CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERIMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _LoopPlayerData.CharacterSheet.CharacterID)))
                {
                    foreach (var _File in CS_UtilitiesFileIO.FileGetAll(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERIMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _LoopPlayerData.CharacterSheet.CharacterID)))
                    {
                        _RemoteFilesNoted.Add(_File);
                        CS_DebugModule.Debug("Files (Notes): " + _File);
                    }
                }

                // ID and name come from the cached sheet.
                _ReturnDataArray[_Index] = new FileSending();
                _ReturnDataArray[_Index].CharID = _LoopPlayerData.CharacterSheet.CharacterID;
                _ReturnDataArray[_Index].CharName = _LoopPlayerData.CharacterSheet.CharacterName;
                // A list with no files leaves MainData or NotesFolderData null. Receivers test for
                // null and for length.
                if (_RemoteFilesMain.Count > 0) _ReturnDataArray[_Index].MainData = CS_SyncDevicesController.GenerateRemoteFilesListForTransfer(_RemoteFilesMain, _SilentCopy);
                if (_RemoteFilesNoted.Count > 0) _ReturnDataArray[_Index].NotesFolderData = CS_SyncDevicesController.GenerateRemoteFilesListForTransfer(_RemoteFilesNoted, _SilentCopy);

                // The lists are reused, so they are cleared before the next character.
                _RemoteFilesMain.Clear();
                _RemoteFilesNoted.Clear();
                _Index++;

                CS_DebugModule.Debug("XXXXXXXX END XXXXXXXXX");
            }

            CS_DebugModule.Debug("<br><br>XXXXXXXX START CHECKER XXXXXXXXX");
            // Debug listing of which characters carry main and notes data.
            foreach (var _Char in _ReturnDataArray)
            {
                CS_DebugModule.Debug(string.Format("   {0}: {1} (Main Data: {2} Notes Data: {3})", _Char.CharID, _Char.CharName, _Char.MainData != null && _Char.MainData.Length > 0, _Char.NotesFolderData != null && _Char.NotesFolderData.Length > 0));
            }
            CS_DebugModule.Debug("XXXXXXXX END CHECKER XXXXXXXXX");

            // The callback runs before cleanup and receives the array.
            _ReturnData.Invoke(_ReturnDataArray);
            // Temporary transfer files are removed only after the callback has sent the array.
            CS_SyncDevicesController.RemoveTemporaryFiles();
        }
        //--------------------------------------------------------------------------
        [TNet.RFC]
        private void _TNCharacterSheetProcessingPlayerCompleted(bool _SilentCopy)
        //--------------------------------------------------------------------------
        {
            // Runs on the player client once the host has finished importing its files.
            CS_DebugModule.NetworkInfo("Completed Sending Character Data From Player: " + TNManager.playerID);

            // Silent copies never showed a progress box or expect a notice, so both steps are
            // skipped for them.
            if (!_SilentCopy) CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
            if (!_SilentCopy) CS_DialogModule.DialogController.DisplayInformationBox("<u>Characters Transferred</u>", "Player characters have been transferred successfully");
        }
        //--------------------------------------------------------------------------
        public class FileSending
        //--------------------------------------------------------------------------
        {
            /// <summary>
            /// One character's transfer record: its ID and name plus two packed byte arrays. Either
            /// array may be null when nothing matched.
            /// </summary>
            public string CharID;
            public string CharName;
            /// <summary>
            /// The packed main files matching the character's pattern. On the host they are
            /// unpacked into the game set's characters folder.
            /// </summary>
            public byte[] MainData;
            /// <summary>
            /// The packed notes folder. On the host it is unpacked into the character's notes
            /// folder, and only when notes were requested.
            /// </summary>
            public byte[] NotesFolderData;
        }

        #endregion
    }

    #endregion
}
