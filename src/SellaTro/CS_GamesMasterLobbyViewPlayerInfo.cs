/*
 * Drives the games master's detail panel for one connected player: opening it records that player
 * and row, and the buttons then close the panel, kick the player, open a message box, or run a
 * spectator or player specific action. For spectators the extra button flips GM mode and refreshes
 * the lobby row. For other players it asks whether to send a premade NPC or a main character, then
 * a coroutine gathers that character's files, packs them, and sends them over the network while
 * showing a progress box. Every action reads the PlayerDetails and ScrollListIndex fields set by
 * the most recent OpenViewPlayerDetails call.
 */
using SellaTro.Data;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using FileIO = SellaTro.Utilities.FileIO;

namespace SellaTro
{
    public class CS_GamesMasterLobbyViewPlayerInfo : MonoBehaviour
    {
        /// <summary>
        /// Inspector references; all default to null, so each must be assigned in the scene or
        /// Start and OpenViewPlayerDetails fail on first use.
        /// </summary>
        [SerializeField] TMPro.TextMeshProUGUI Header = null;
        [SerializeField] Button CancelButton = null;
        [SerializeField] Button KickButton = null;
        [SerializeField] Button SendMessageButton = null;
        [SerializeField] Button SpecificFunctionButton = null;
        [SerializeField] TMPro.TextMeshProUGUI SpecificFunctionText = null;
        [SerializeField] CS_GamesMasterLobbySendMessage SendMessagePanel = null;
        /// <summary>
        /// Player whose details are showing, replaced on every successful OpenViewPlayerDetails
        /// call and read later by each button action.
        /// </summary>
        CS_ConnectedPlayerData PlayerDetails;
        /// <summary>
        /// Lobby scroll list row of the shown player, used only to refresh that row after a GM mode
        /// toggle.
        /// </summary>
        int ScrollListIndex;
        
        private void Start()
        {
            CancelButton.onClick.AddListener(delegate { CloseViewPlayerDetails(); });
            // PlayerDetails is read when the click happens, not when the listener is added, so the
            // kick targets whichever player was opened last.
            KickButton.onClick.AddListener(delegate { CS_GamesMasterLobby.GamesMasterLobbyInstance.KickPlayer(PlayerDetails); });
            SendMessageButton.onClick.AddListener(delegate { SendMessagePrompt(); });
        }

        /// <summary>
        /// The default of -1 means "keep the stored row index", so callers without a row can reopen
        /// the panel without losing the index from an earlier call.
        /// </summary>
        internal void OpenViewPlayerDetails(CS_ConnectedPlayerData _PlayerDetails, int _ScrollListIndex = -1)
        {
            // A null player leaves the panel and its previous state unchanged.
            if (_PlayerDetails == null)
                return;

            PlayerDetails = _PlayerDetails;
            // Only zero or positive values replace the index; before any such value it keeps the
            // field default of 0.
            if (_ScrollListIndex > -1)
                ScrollListIndex = _ScrollListIndex;

            // The panel is reused for different players, so old listeners are cleared first;
            // otherwise repeated opens would stack actions and one click would run several.
            SpecificFunctionButton.onClick.RemoveAllListeners();
            if (PlayerDetails.ClientType == CS_GlobalCollections.ENUM_ClientType.Spectator)
            {
                this.SpecificFunctionText.text = "Toggle<br>GM Mode";
                SpecificFunctionButton.onClick.AddListener(() => ToggleSpectatorGMMode());
            } else
            {
                this.SpecificFunctionText.text = "Send<br>Character Sheet";
                SpecificFunctionButton.onClick.AddListener(() => SendCharacterToPlayer());
            }
                

            // Traditional clients cannot receive messages, so the message button is disabled for
            // them.
            SendMessageButton.interactable = PlayerDetails.ClientType != CS_GlobalCollections.ENUM_ClientType.Traditional;
            // The spectator toggle and the character send are both disabled while the connected
            // campaign has no name.
            SpecificFunctionButton.interactable = !string.IsNullOrEmpty(CS_GamesMasterLobby.GamesMasterLobbyInstance.ConnectedCampaignModule.CampaignName);

            this.gameObject.SetActive(true);
            Header.text = string.Format("{0}'s Details", PlayerDetails.PlayerBroadcastName);
        }

        /// <summary>
        /// Hands the current player to the message box, then hides this panel so only the message
        /// box remains visible.
        /// </summary>
        private void SendMessagePrompt()
        {
            this.SendMessagePanel.ShowSendMessageBox(this.PlayerDetails);

            CloseViewPlayerDetails();
        }

        internal void CloseViewPlayerDetails()
        {
            this.gameObject.SetActive(false);
        }

        private void SendCharacterToPlayer()
        {
            // Three-way choice: Cancel does nothing, "Premade NPC" opens the NPC picker, and "Main
            // Character" opens the character picker for the connected campaign's base and current
            // game sets.
            ModalPanelDetails pnlModalDetails = new ModalPanelDetails("", "Send Premade NPC or Main Character from your list?");
            pnlModalDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
            pnlModalDetails.Button2Details = new EventButtonDetails("Premade NPC", delegate
            {
                ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>> pnlNPCModalDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>>("Premade Character To Send", "Premade Character To Send");
                pnlNPCModalDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>>("Cancel", delegate (List<DS_CharacterSingleJSON.DS_CharacterData> x) { });
                // Only the first selected NPC is sent and an empty selection sends nothing; true
                // marks the id as a premade NPC so SendCharacter looks in the campaign NPC folder.
                pnlNPCModalDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>>("Send Character", delegate (List<DS_CharacterSingleJSON.DS_CharacterData> x) { if (x.Count > 0) StartCoroutine(SendCharacter(x[0].CharacterID, true)); });
                CS_DialogGameModule.DialogController.NPCMultiSelectDialog(pnlNPCModalDetails, false, null, null, false, true);
            });
            pnlModalDetails.Button3Details = new EventButtonDetails("Main Character", delegate 
            {
                ModalPanelDetails<UnityEngine.Events.UnityAction<List<CS_ConnectedPlayerData>>> pnlPlayerModalDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<CS_ConnectedPlayerData>>>("Main Character To Send", "Main Character To Send");
                pnlPlayerModalDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<CS_ConnectedPlayerData>>>("Cancel", delegate (List<CS_ConnectedPlayerData> x) { });
                // Only the first selected player is used, and only if they have a character sheet;
                // false makes SendCharacter look in the game set's character folder.
                pnlPlayerModalDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<CS_ConnectedPlayerData>>>("Send Character", delegate (List<CS_ConnectedPlayerData> x) { if (x.Count > 0 && x[0].CharacterSheet != null) StartCoroutine(SendCharacter(x[0].CharacterSheet.CharacterID, false)); });
                CS_DialogGameModule.DialogController.CharacterAllMultiSelectDialog(pnlPlayerModalDetails, false, null, null, false, "", false, CS_GamesMasterLobby.GamesMasterLobbyInstance.ConnectedCampaignModule.BaseGameSetID, CS_GamesMasterLobby.GamesMasterLobbyInstance.ConnectedCampaignModule.GameSetID);
            });
            CS_DialogModule.DialogController.AskQuestion(pnlModalDetails, true);
        }

        /// <summary>
        /// Runs as a coroutine so it can wait for packaging to finish before sending. If the player
        /// is Traditional or an NPC in a party, nothing is sent and the panel stays open.
        /// </summary>
        private IEnumerator SendCharacter(string _CharacterNPCID, bool _PremadeNPC)
        {
            if (PlayerDetails.ClientType != CS_GlobalCollections.ENUM_ClientType.Traditional && PlayerDetails.ClientType != (int)CS_GlobalCollections.ENUM_ConnectedClientType.NPCInParty)
            {
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Generating Files", "Generating Character Files");
                // Signals stage 0 to the receiving player before any files are gathered; stage 1
                // and stage 254 follow later in this method.
                CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SyncFilesBeingReceived((byte)0, PlayerDetails.NetworkID);
                List<string> _FilesToSend = new List<string>();
                List<string> _FileNotesToSend = new List<string>();
                string _Name;
                if (_PremadeNPC)
                {
                    // The JSON path is the NPC folder path plus the id plus ".json", so an id of
                    // "npc_42" reads "<folder>npc_42.json" to get the display name.
                    string _JSONFileName = string.Format("{0}{1}{2}", string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID), _CharacterNPCID, ".json");
                    DS_NPCSingleJSON ViewerSingleData = JsonUtility.FromJson<DS_NPCSingleJSON>(FileIO.CS_UtilitiesFileIO.FileReadAllText(_JSONFileName));
                    _Name = ViewerSingleData.NPCSingleData.CharacterName;

                    //Find the transformation files
                    if (FileIO.CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID)))
                    {
                        // The three patterns use the id with "npc_" removed: for "npc_42" they are
                        // "*_42.*", "*_42_(SHAPE)_*.*" and "*_42_(POLYMORPH)*.*", catching the
                        // base files and their shape and polymorph variants.
                        foreach (string _File in FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID), string.Format("*_{0}.*", CS_GeneralExtensions.ReplaceIgnoreCase(_CharacterNPCID, "npc_", ""))))
                            _FilesToSend.Add(_File);
                        foreach (string _File in FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID), string.Format("*_{0}{1}*.*", CS_GeneralExtensions.ReplaceIgnoreCase(_CharacterNPCID, "npc_", ""), "_(SHAPE)_")))
                            _FilesToSend.Add(_File);
                        foreach (string _File in FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID), string.Format("*_{0}{1}*.*", CS_GeneralExtensions.ReplaceIgnoreCase(_CharacterNPCID, "npc_", ""), "_(POLYMORPH)")))
                            _FilesToSend.Add(_File);
                    }
                    // Image files go into a separate list so they are packed into their own
                    // archive.
                    if (FileIO.CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCIMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID, _CharacterNPCID)))
                    {
                        foreach (string _File in FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCIMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID, _CharacterNPCID)))
                            _FileNotesToSend.Add(_File);
                    }
                } else
                {
                    // Same steps as the NPC branch, but in the game set's characters folder and
                    // with the "char_" prefix removed for the file patterns.
                    string _JSONFileName = string.Format("{0}{1}{2}", string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID), _CharacterNPCID, ".json");
                    DS_CharacterSingleJSON ViewerSingleData = JsonUtility.FromJson<DS_CharacterSingleJSON>(FileIO.CS_UtilitiesFileIO.FileReadAllText(_JSONFileName));
                    _Name = ViewerSingleData.CharacterSingleData.CharacterName;

                    if (FileIO.CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)))
                    {
                        foreach (string _File in FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID), string.Format("*_{0}.*", CS_GeneralExtensions.ReplaceIgnoreCase(_CharacterNPCID, "char_", ""))))
                            _FilesToSend.Add(_File);
                        foreach (string _File in FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID), string.Format("*_{0}{1}*.*", CS_GeneralExtensions.ReplaceIgnoreCase(_CharacterNPCID, "char_", ""), "_(SHAPE)_")))
                            _FilesToSend.Add(_File);
                        foreach (string _File in FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID), string.Format("*_{0}{1}*.*", CS_GeneralExtensions.ReplaceIgnoreCase(_CharacterNPCID, "char_", ""), "_(POLYMORPH)")))
                            _FilesToSend.Add(_File);
                    }

                    if (FileIO.CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERIMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _CharacterNPCID)))
                    {
                        foreach (string _File in FileIO.CS_UtilitiesFileIO.FileGetAll(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERIMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _CharacterNPCID)))
                            _FileNotesToSend.Add(_File);
                    }
                }

                for (int i = 0; i < _FilesToSend.Count; i++)
                    CS_DebugModule.Debug("Files: " + _FilesToSend[i]);
                for (int i = 0; i < _FileNotesToSend.Count; i++)
                    CS_DebugModule.Debug("Notes: " + _FileNotesToSend[i]);

                // Both archive paths are fixed names under the backup root, so each send
                // overwrites the previous archives.
                string _CompressedFileName = string.Format("{0}{1}snd{2}", CS_GlobalConst.__BACKUPRESTORE_ROOT__, "ugm_gs_", ".bytes");
                string _CompressedNoteImagesFileName = string.Format("{0}{1}snd2{2}", CS_GlobalConst.__BACKUPRESTORE_ROOT__, "ugm_gs_", ".bytes");

                // Generate the character files package
                if (_FilesToSend.Count > 0)
                    yield return CS_SyncDevicesController.GenerateRemoteFilesListForTransfer(_CompressedFileName, _FilesToSend, true, false);

                //Do it again for notes and images
                if (_FileNotesToSend.Count > 0)
                    yield return CS_SyncDevicesController.GenerateRemoteFilesListForTransfer(_CompressedNoteImagesFileName, _FileNotesToSend, false, false);

                // Send File
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Sending Files", "Sending Character Files");
                // Both archive names are passed even when a list was empty and its archive was not
                // generated in this call.
                CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SyncFilesBeingReceived((byte)1, PlayerDetails.NetworkID);
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendCharacterFiles(new string[] { _CharacterNPCID, _Name }, _CompressedFileName, _CompressedNoteImagesFileName, PlayerDetails, CS_GlobalCollections.ENUM_NetworkSendType.NetworkID);

                // Remove Files
                CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SyncFilesBeingReceived((byte)254, PlayerDetails.NetworkID);
                // Deletes the temporary archives only after SendCharacterFiles has been called,
                // then clears the progress box shown earlier.
                CS_SyncDevicesController.RemoveTemporaryFiles();
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();

                //Clean up
                CloseViewPlayerDetails();
            }

            // In the skipped case this is the only step, so the coroutine ends after one frame.
            yield return null;
        }

        private void ToggleSpectatorGMMode()
        {
            // The flag is flipped locally before the event is sent, so the sent value and the
            // lobby row both show the new state.
            this.PlayerDetails.GMModeActive = !this.PlayerDetails.GMModeActive;
            CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance.SendSpectatorGMModeEvent(this.PlayerDetails, this.PlayerDetails.GMModeActive);
            // Relies on ScrollListIndex from the last OpenViewPlayerDetails call; if that call
            // gave no index, an older row index is refreshed.
            CS_GamesMasterLobby.GamesMasterLobbyInstance.PlayerLobby.ScrollListView.RefreshItemByItemIndex(this.ScrollListIndex);
            this.CloseViewPlayerDetails();
        }
    }
}
