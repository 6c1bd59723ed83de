/*
 * Fills one lobby row with a connected client's ready icon, name line, character line and version
 * warnings, then wires its view button to the click action passed in. The ready state picks the
 * icon first, and several client-type branches later replace it with type-specific sprites. Rows
 * are recycled by the scroll view, so every text, colour and listener is set again on each call.
 * No value is kept from the previous binding.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_GamesMasterLobbyItemType : MonoBehaviour
    {
        public Image BackImage;

        [SerializeField]
        protected TextMeshProUGUI CharacterInformation;
        [SerializeField]
        private Button ViewButton = null;
        [SerializeField]
        protected TextMeshProUGUI PlayerInformation;
        [SerializeField]
        protected TextMeshProUGUI PlayerVersions;
        /// <summary>
        /// Holds the client data from the latest SetItemData call.
        /// </summary>
        [SerializeField]
        private CS_ConnectedPlayerData ConnectedPlayerItem = null;
        /// <summary>
        /// Both line colours are white; only the alpha differs, giving alternating light and strong
        /// row backgrounds.
        /// </summary>
        private Color _OddLine = new Color(1f, 1f, 1f, 0.39215687f);
        private Color _EvenLine = new Color(1f, 1f, 1f, 0.7058824f);

        public delegate void CompletedDelegate(bool _Successful);

        public virtual void Init() { }

        public virtual void SetItemData(CS_ConnectedPlayerData _ItemData, int _ItemIndex, Action<CS_ConnectedPlayerData> _ClickPlayerAction)
        {
            if(_ItemData.IsReady == true)
            {
                // Ready players and traditional players show their character portrait, and fall
                // back to the ready sprite when no image is set.
                if (_ItemData.ClientType == CS_GlobalCollections.ENUM_ClientType.Player || _ItemData.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional)
                {
                    ViewButton.image.sprite = _ItemData.CharacterImage == null ? CS_GamesMasterLobby.GamesMasterLobbyInstance.ReadySprite : _ItemData.CharacterImage.ConvertToSprite();
                }
                else
                {
                    ViewButton.image.sprite = CS_GamesMasterLobby.GamesMasterLobbyInstance.ReadySprite;
                }
            }
            else
            {
                ViewButton.image.sprite = CS_GamesMasterLobby.GamesMasterLobbyInstance.NotReadySprite;
            }

            // Even indexes get the stronger alpha: index 0 gets about 0.71 and index 1 about 0.39.
            if (_ItemIndex % 2 == 0)
            {
                BackImage.color = _EvenLine;
            }
            else
            {
                BackImage.color = _OddLine;
            }

            ConnectedPlayerItem = _ItemData;

            // A client type below 1 is treated as still joining; this is tested first, so such
            // values never reach the type branches below.
            if (_ItemData.ClientType < 1)
            {
                PlayerInformation.text = string.Format("{0} is joining the game...", _ItemData.PlayerBroadcastName);
                CharacterInformation.text = "";
            }
            else if (_ItemData.ClientType == CS_GlobalCollections.ENUM_ClientType.Player)
            {
                // A trailing " *" marks the client flagged as the main character.
                PlayerInformation.text = string.Format("Player: {0}{1}", _ItemData.PlayerBroadcastName, _ItemData.MainCharacter ? " *" : "");
                if (_ItemData.CharacterSheet == null)
                    CharacterInformation.text = "...currently choosing character...";
                else
                {
                    if (_ItemData.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Character)
                    {
                        //Is a shape or polymorph
                        PlayerInformation.text = "<color=#00000033>" + PlayerInformation.text + "</color>";
                        CharacterInformation.text = string.Format("<color=#00000033>{0}<br>  <size=14>(CHARACTER SHAPE/POLYMORPH)</size></color>"
                            , _ItemData.CharacterSheet.CharacterName);
                    }
                    else
                    {
                        // With more than one class the row shows "Multi-Classed" and the sub-race;
                        // otherwise it shows the first class name, e.g. ClassStats [Fighter] with
                        // sub-race "Hill Dwarf" gives "(Fighter Hill Dwarf)".
                        if(_ItemData.CharacterSheet.PersonalDetails.ClassStats.Count > 1)
                            CharacterInformation.text = string.Format("{0}<br>  <size=14>(Multi-Classed {1})</size>", _ItemData.CharacterSheet.CharacterName, _ItemData.CharacterSheet.PersonalDetails.SubRace);
                        else
                            CharacterInformation.text = string.Format("{0}<br>  <size=14>({1} {2})</size>", _ItemData.CharacterSheet.CharacterName, _ItemData.CharacterSheet.PersonalDetails.ClassStats[0].Name, _ItemData.CharacterSheet.PersonalDetails.SubRace);
                    }

                    
                }
                    
            }
            else if (_ItemData.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional)
            {
                PlayerInformation.text = "Traditional Player";
                if (_ItemData.CharacterSheet == null)
                    CharacterInformation.text = "...currently choosing character...";
                else
                {
                    if (_ItemData.CharacterSheet.PersonalDetails.ClassStats.Count > 1)
                        CharacterInformation.text = string.Format("{0}<br>  <size=14>(Multi-Classed {1})</size>", _ItemData.CharacterSheet.CharacterName, _ItemData.CharacterSheet.PersonalDetails.SubRace);
                    else
                        CharacterInformation.text = string.Format("{0}<br>  <size=14>({1} {2})</size>", _ItemData.CharacterSheet.CharacterName, _ItemData.CharacterSheet.PersonalDetails.ClassStats[0].Name, _ItemData.CharacterSheet.PersonalDetails.SubRace);
                }
            }
            else if (_ItemData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.LivingTable)
            {
                PlayerInformation.text = string.Format("Living Table Client: {0}", _ItemData.PlayerBroadcastName);
                CharacterInformation.text = "Living Table Client Connected";
                ViewButton.image.sprite = CS_GamesMasterLobby.GamesMasterLobbyInstance.ILTASprite;
            }
            else if (_ItemData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Streaming)
            {
                PlayerInformation.text = string.Format("Streaming Client: {0}", _ItemData.PlayerBroadcastName);
                CharacterInformation.text = "Streaming Client Connected";
                // Streaming clients reuse the living table sprite; each branch here overrides the
                // ready-state sprite chosen above.
                ViewButton.image.sprite = CS_GamesMasterLobby.GamesMasterLobbyInstance.ILTASprite;
            }
            else if (_ItemData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController)
            {
                PlayerInformation.text = string.Format("GM Controller: {0}", _ItemData.PlayerBroadcastName);
                CharacterInformation.text = "GM Controller Connected";
                ViewButton.image.sprite = CS_GamesMasterLobby.GamesMasterLobbyInstance.GMControllerSprite;
            }
            else if(_ItemData.ClientType == CS_GlobalCollections.ENUM_ClientType.Spectator)
            {
                PlayerInformation.text = string.Format("Spectator: {0}", _ItemData.PlayerBroadcastName);
                // With GM mode active the line reads "Spectator GM Mode Connected" with "GM Mode"
                // in red; otherwise it reads "Spectator Mode Connected".
                CharacterInformation.text = string.Format("Spectator {0} Connected", _ItemData.GMModeActive ? "<color=red>GM Mode</color>" : "Mode");
                ViewButton.image.sprite = CS_GamesMasterLobby.GamesMasterLobbyInstance.SpectatorSprite;
            }
            else
            {
                PlayerInformation.text = string.Format("Invalid: {0}", _ItemData.PlayerBroadcastName);
                CharacterInformation.text = "Invalid Mode Connected";
                ViewButton.image.sprite = CS_GamesMasterLobby.GamesMasterLobbyInstance.NotReadySprite;
            }


            // The compatibility check covers only player, living table, streaming, GM controller
            // and spectator clients; traditional, joining and unrecognised types always get an
            // empty version line.
            if ((_ItemData.ClientType == CS_GlobalCollections.ENUM_ClientType.Player || _ItemData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.LivingTable || _ItemData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Streaming || _ItemData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _ItemData.ClientType == CS_GlobalCollections.ENUM_ClientType.Spectator) && _ItemData.RemoteGameCompatibilityVersion != CS_Globals.__REMOTE_GAME_COMPATIBILITY_VERSION__)
            {
                PlayerVersions.text = "<color=red>Version Mismatch</color>";
            }
            else
            {
                PlayerVersions.text = "";
            }

            // Appended after the version text is set, so a row can show both the mismatch and the
            // missing game set warning.
            if (!_ItemData.GameSetInstalled) PlayerVersions.text += "<color=red> (Missing GS)</color>";

            // Clearing first matters because rows are reused: without it, one click would also
            // fire the actions of every earlier client bound to this row.
            ViewButton.onClick.RemoveAllListeners();
            ViewButton.onClick.AddListener(() =>
            {
                _ClickPlayerAction.Invoke(_ItemData);
            });
        }
    }
}
