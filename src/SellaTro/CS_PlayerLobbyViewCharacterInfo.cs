/*
 * Fills a detail panel for one connected client, choosing one of three layouts from the client
 * type and its ready state. Player clients that are ready, or any player client while the local
 * game mode is Player, get their name, race, class, experience, hit points, roleplay notes,
 * portrait and a version line. Living table, streaming, GM controller and spectator clients that
 * are ready, or any of these while the local mode is Spectator, get a fixed label and description
 * with the portrait and details hidden. Every other case is shown as an unknown connection, and a
 * null argument returns at once, leaving the panel as it was.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Class used to display the details of a connected player.
    /// </summary>
    public class CS_PlayerLobbyViewCharacterInfo : MonoBehaviour
    {
        /// <summary>
        /// A UI Text Component that displays the character name.
        /// </summary>
        [SerializeField] private TextMeshProUGUI CharacterName = null;

        /// <summary>
        /// Reference to the UI Text component that holds character details.
        /// </summary>
        [SerializeField] private TextMeshProUGUI CharacterDetails = null;

        /// <summary>
        /// Reference to the UI Text component that holds a rolepaly description.
        /// </summary>
        [SerializeField] private TextMeshProUGUI DescriptionText = null;

        /// <summary>
        /// An UI Image Component that displays the current character portrait.
        /// </summary>
        [SerializeField] private Image CharacterPortrait = null;

        /// <summary>
        /// Reference to the UI Text component that holds the version details.
        /// </summary>
        [SerializeField] private TextMeshProUGUI PlayerVersion = null;

        /// <summary>
        /// Populates the information outlining the player details.
        /// </summary>
        internal void PopulateViewPlayerDetails(CS_ConnectedPlayerData _PlayerDetails)
        {
            // Check which connection we have.
            if (_PlayerDetails == null)
                return;

            // General player
            if (_PlayerDetails.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && (_PlayerDetails.IsReady || CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player))
            {
                // Get the character details.
                CharacterName.text = string.Format("<u>{0}</u>", _PlayerDetails.CharacterSheet.CharacterName);
                // Race falls back from SubRace: an empty SubRace shows Race instead. With more
                // than one class, the class slot reads "Multi-Class" and the level slot is blank;
                // otherwise the first class's name and level are shown. The hit point label is
                // looked up from the rules reference attributes by the ColTitle_HP index. For
                // example, a single level 3 Fighter elf with 900 XP and 12 of 20 hit points gives
                // "Elf", "Fighter 3", "XP: 900" and "<label>: 12/20" on four lines.
                CharacterDetails.text = string.Format("{0}\n{1} {2}\nXP: {3}\n{4}: {5}/{6}", string.IsNullOrEmpty(_PlayerDetails.CharacterSheet.PersonalDetails.SubRace) ? _PlayerDetails.CharacterSheet.PersonalDetails.Race : _PlayerDetails.CharacterSheet.PersonalDetails.SubRace,
                        _PlayerDetails.CharacterSheet.PersonalDetails.ClassStats.Count > 1 ? "Multi-Class" : _PlayerDetails.CharacterSheet.PersonalDetails.ClassStats[0].Name,
                        _PlayerDetails.CharacterSheet.PersonalDetails.ClassStats.Count > 1 ? "" : _PlayerDetails.CharacterSheet.PersonalDetails.ClassStats[0].Level.ToString(),
                        _PlayerDetails.CharacterSheet.PersonalDetails.Experience,
                        CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[(int)DS_CommonReferences.ENUM_Main_CommonReferences.ColTitle_HP],
                        _PlayerDetails.CharacterSheet.HitStats.HitPointsLeft, _PlayerDetails.CharacterSheet.HitStats.HitPointsMax);
                
                // Roleplay notes.
                if(DescriptionText != null)
                    DescriptionText.text = string.IsNullOrEmpty(_PlayerDetails.CharacterSheet.PersonalDetails.RoleplayNotes) ? _PlayerDetails.CharacterSheet.CharacterName + " has no roleplay notes." : _PlayerDetails.CharacterSheet.PersonalDetails.RoleplayNotes;

                // Player portrait;
                CharacterPortrait.sprite = _PlayerDetails.CharacterImage.ConvertToSprite();

                // Player version
                if (PlayerVersion != null)
                {
                    // Any remote compatibility version that differs from the local one shows both
                    // versions, the player's in red.
                    if (_PlayerDetails.RemoteGameCompatibilityVersion != CS_Globals.__REMOTE_GAME_COMPATIBILITY_VERSION__)
                        PlayerVersion.text = string.Format("<color=green>Your Version: {0} (c{1})</color> : <color=red>Players Version: {2} (c{3})</color>", CS_Globals.GetVersionNumber(), CS_Globals.__REMOTE_GAME_COMPATIBILITY_VERSION__, _PlayerDetails.GameVersion, _PlayerDetails.RemoteGameCompatibilityVersion);
                    else
                        PlayerVersion.text = string.Format("<color=green>{0} (c{1})</color>", CS_Globals.GetVersionNumber(), CS_Globals.__REMOTE_GAME_COMPATIBILITY_VERSION__);
                }

                // All active state.
                CharacterPortrait.gameObject.SetActive(true);
                // The portrait and details are switched back on here because the other two
                // branches hide them, so a panel reused after showing a spectator would otherwise
                // stay blank.
                CharacterDetails.gameObject.SetActive(true);
            }
            // Spectator
            else if ((_PlayerDetails.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.LivingTable || _PlayerDetails.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Streaming || _PlayerDetails.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController || _PlayerDetails.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator) && (_PlayerDetails.IsReady || CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Spectator))
            {
                // Set the description label.
                if (_PlayerDetails.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.LivingTable)
                {
                    // Living Table Display
                    CharacterName.text = "<u>Living Table User</u>";
                    // The details text is emptied as well as hidden, so the previous character's
                    // stats do not stay in the component.
                    CharacterDetails.text = "";
                    // DescriptionText and PlayerVersion are optional references and are
                    // null-checked everywhere, while CharacterName, CharacterDetails and
                    // CharacterPortrait are used without a check and must be assigned.
                    if (DescriptionText != null)
                        DescriptionText.text = "This is an \"Interactive Living Table\" connection used for displaying the surroundings visually all in realtime.";
                }
                else if (_PlayerDetails.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Streaming)
                {
                    // Streaming Display
                    CharacterName.text = "<u>Streaming User</u>";
                    // Each spectator-type case sets the same three fields and differs only in the
                    // label and description wording.
                    CharacterDetails.text = "";
                    if (DescriptionText != null)
                        DescriptionText.text = "This is a \"Streaming\" connection used for displaying realtime spectator data formatted especially for streaming.";
                }
                else if (_PlayerDetails.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController)
                {
                    // GM Control Broadcast Display
                    CharacterName.text = "<u>GM Controller User</u>";
                    // The GM controller case is labelled like the others even though it acts as a
                    // controller rather than a viewer; it still falls into this branch and so has
                    // no portrait or details.
                    CharacterDetails.text = "";
                    if (DescriptionText != null)
                        DescriptionText.text = "This is a \"Games Master Controller\" connection used as an addtional controller.";
                }
                else if (_PlayerDetails.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Spectator)
                {
                    // Spectator Broadcast Display
                    CharacterName.text = "<u>Spectator User</u>";
                    // The Spectator case is also the one whose local game mode lets the whole
                    // branch show a client that is not yet ready.
                    CharacterDetails.text = "";
                    if (DescriptionText != null)
                        DescriptionText.text = "This is a \"Spectator\" connection used for displaying the characters along with their vital statistics changing all in realtime.";
                }

                // Clear any sprites.
                CharacterPortrait.sprite = null;

                // Player version
                if (PlayerVersion != null)
                {
                    // This uses the same comparison as the player branch: with a local
                    // compatibility number of 5 and a remote one of 4, both versions are shown,
                    // the local one in green and the player's in red; with equal numbers, only the
                    // local version is shown, in green.
                    if (_PlayerDetails.RemoteGameCompatibilityVersion != CS_Globals.__REMOTE_GAME_COMPATIBILITY_VERSION__)
                        PlayerVersion.text = string.Format("<color=green>Your Version: {0} (c{1})</color> : <color=red>Players Version: {2} (c{3})</color>", CS_Globals.GetVersionNumber(), CS_Globals.__REMOTE_GAME_COMPATIBILITY_VERSION__, _PlayerDetails.GameVersion, _PlayerDetails.RemoteGameCompatibilityVersion);
                    else
                        PlayerVersion.text = string.Format("<color=green>{0} (c{1})</color>", CS_Globals.GetVersionNumber(), CS_Globals.__REMOTE_GAME_COMPATIBILITY_VERSION__);
                }

                // All active state.
                CharacterPortrait.gameObject.SetActive(false);
                // Non-character connections have their portrait and details hidden; the sprite was
                // cleared above, so no earlier character image remains behind the hidden object.
                CharacterDetails.gameObject.SetActive(false);
            }
            // Unknown Connection
            else
            {
                // Set the unknown label.
                CharacterName.text = "<u>Unknown Connection</u>";
                // This branch is reached for an unrecognised client type, or for a known type that
                // is not ready while the local game mode does not match it, such as a Player
                // client that is not ready while the local mode is Spectator.
                CharacterDetails.text = "";
                if (DescriptionText != null)
                    DescriptionText.text = "This device has joined the game but is yet to choose how to join.";

                // Player version
                if (PlayerVersion != null)
                    PlayerVersion.text = "";

                // All active state.
                CharacterPortrait.gameObject.SetActive(false);
                // Only the name, the description and an empty version line stay visible for an
                // unknown connection.
                CharacterDetails.gameObject.SetActive(false);
            }
        }
    }
}
