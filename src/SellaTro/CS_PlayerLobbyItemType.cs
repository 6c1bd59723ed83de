using System;
using System.Collections.Generic;
using SellaTro.Data;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SellaTro
{
    /// <summary>
    /// Class that displays a single character entry in the player lobby list.
    /// </summary>
    public class CS_PlayerLobbyItemType : MonoBehaviour
    {
        /// <summary>
        /// The Delegate type for calling back when the all data items have been processed.
        /// </summary>
        public delegate void CompletedDelegate(bool _Successful);

        /// <summary>
        /// Stores the odd number colour for the background.
        /// </summary>
        private Color _OddLine = new Color(1, 1, 1, 100.0f / 255.0f);

        /// <summary>
        /// Stores the even number colour for the background.
        /// </summary>
        private Color _EvenLine = new Color(1, 1, 1, 180.0f / 255.0f);

        /// <summary>
        /// The Button that is used to click to view the character.
        /// </summary>
        [SerializeField] private Button CharacterButton = null;

        /// <summary>
        /// The sprite displayed when the character has no portrait.
        /// </summary>
        [SerializeField] private Sprite NoImage = null;

        /// <summary>
        /// Reference to the UI Image Gameobject that displays an odd or even colour.
        /// </summary>
        public Image BackImage;

        /// <summary>
        /// Reference to the UI Text component that holds the character name.
        /// </summary>
        [SerializeField] protected TextMeshProUGUI CharacterName;

        /// <summary>
        /// Reference to the UI Text component that holds character details.
        /// </summary>
        [SerializeField] protected TextMeshProUGUI CharacterDetails;

        /// <summary>
        /// Reference to the UI Text component that holds the character game set.
        /// </summary>
        [SerializeField] protected TextMeshProUGUI BaseGameSet;

        /// <summary>
        /// Reference to the UI Toggle component that allows to use the character in the lobby.
        /// </summary>
        [SerializeField] private Toggle UseCharacter = null;

        /// <summary>
        /// Initialises the Player Lobby Item.
        /// </summary>
        public virtual void Init()
        {
            
        }

        /// <summary>
        /// Sets up the Item data into the card.
        /// </summary>
        public virtual void SetItemData(CS_PlayerLobby _MainLobby, string _Type, CS_ConnectedPlayerData _ItemData, int _ItemIndex, CompletedDelegate _Completed, bool _Selected, List<CS_ConnectedPlayerData> _ShapeList)
        {
            // Set the character data onto the lobby item card.
            CharacterButton.image.sprite = _ItemData.CharacterImage == null ? NoImage : _ItemData.CharacterImage.ConvertToSprite();

            // Display the Game Set.
            if (_ItemData.CharacterBaseGameSet.Equals(_ItemData.CharacterGameSet, StringComparison.OrdinalIgnoreCase))
                BaseGameSet.text = _ItemData.CharacterGameSet.Substring(7);
            else
                BaseGameSet.text = string.Format("{0} ({1})", _ItemData.CharacterBaseGameSet.Substring(7), _ItemData.CharacterGameSet.Substring(7));
            
            // The toggle only mirrors the selection passed in; the click handler below keeps it in
            // step with MyPlayers afterwards.
            UseCharacter.isOn = _Selected;

            // Set the background colours.
            if ((_ItemIndex % 2) == 0)
                BackImage.color = _EvenLine;
            else
                BackImage.color = _OddLine;

            // Set the character.
            CharacterName.text = string.Format("{0} ({1})", _ItemData.CharacterSheet.CharacterName, (string.IsNullOrEmpty(_ItemData.CharacterSheet.PersonalDetails.SubRace) ? _ItemData.CharacterSheet.PersonalDetails.Race : _ItemData.CharacterSheet.PersonalDetails.SubRace));

            // Get the total level of all classes;
            int _CharacterLevel = 0;
            // Levels of every class are summed, so a character with two classes at levels 3 and 2
            // shows as level 5.
            foreach(var _ClassData in _ItemData.CharacterSheet.PersonalDetails.ClassStats)
                _CharacterLevel += _ClassData.Level;

            // Set the character hit points, that state if this is a mulit-class character.
            if (_ItemData.CharacterSheet.PersonalDetails.ClassStats.Count > 1)
                CharacterDetails.text = string.Format("Multi-Classed Level {0} | {1} {2}/{3}", _CharacterLevel, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[(int)DS_CommonReferences.ENUM_Main_CommonReferences.ColTitle_HP],
                    _ItemData.CharacterSheet.HitStats.HitPointsLeft, _ItemData.CharacterSheet.HitStats.HitPointsMax);
            else
                CharacterDetails.text = string.Format("{0} Level {1} | {2} {3}/{4}", _ItemData.CharacterSheet.PersonalDetails.ClassStats[0].Name, _CharacterLevel, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[(int)DS_CommonReferences.ENUM_Main_CommonReferences.ColTitle_HP],
                    _ItemData.CharacterSheet.HitStats.HitPointsLeft, _ItemData.CharacterSheet.HitStats.HitPointsMax);

            // Add the onclick event to the button.
            CharacterButton.onClick.RemoveAllListeners();
            // Listeners were cleared first because this card can be filled again with other data,
            // and a stacked listener would toggle the same character twice per click.
            CharacterButton.onClick.AddListener(() =>
            {
                // Find if the player exists, if so remove from the list, if not add it.
                bool _PlayerFound = false;
                // Walking backwards lets RemoveAt run inside the loop without skipping the entry
                // that slides into the freed index.
                for(int _Index = CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count - 1; _Index >= 0; _Index--)
                {
                    // Check if this person exists.
                    if (CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers[_Index].CharacterUniqueID == _ItemData.CharacterUniqueID)
                    {
                        // This player exists, remove them.
                        CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.RemoveAt(_Index);
                        // Only a match on CharacterUniqueID counts as found; removing a shape
                        // alone does not, so a stray shape without its base character leads to the
                        // base being added again.
                        _PlayerFound = true;
                        // Shape entries whose ShapesRevertCharacterID points at this character are
                        // removed in the same pass, so a character and its shapes leave the list
                        // together.
                        UseCharacter.isOn = false;
                    }
                    else if (CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers[_Index].CharacterSheet.ShapesRevertCharacterID == _ItemData.CharacterSheet.CharacterID)
                    {
                        // this is a shape character, remove it.
                        CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.RemoveAt(_Index);
                    }

                }

                // Check that we havent already worked out this player;
                if(!_PlayerFound)
                {
                    // Set the user data.
                    _MainLobby.SetGenericPlayerData(_ItemData);

                    // Add the character.
                    CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Add(_ItemData);

                    // Add shape characters to the list.
                    foreach (CS_ConnectedPlayerData _ShapePlayerData in _ShapeList)
                    {
                        // Shapes are linked by CharacterSheet.CharacterID, not CharacterUniqueID,
                        // so every shape in _ShapeList that reverts to this sheet joins the list
                        // right after its base character.
                        if (_ItemData.CharacterSheet.CharacterID == _ShapePlayerData.CharacterSheet.ShapesRevertCharacterID)
                            CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Add(_ShapePlayerData);
                    }

                    // Attempt to set the user camera to that player.
                    _MainLobby.OpenPlayerDetails(_ItemData);

                    // Select the character.
                    UseCharacter.isOn = true;
                }

                // Update the UI elements.
                if(CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count == 0)
                {
                    // With nothing selected the current character is cleared before the info panel
                    // is hidden, so the panel has no stale character left to show.
                    CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter = null;
                    _MainLobby.DisplayCharacterInfo(false, false);
                }
                else
                {
                    // Currently selected player
                    _MainLobby.DisplayCharacterInfo(true, (CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count > 1));
                }

                // Make sure the ready button is displayed correctly.
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.CharacterGameSetValidation(true, _MainLobby.IAmReadyButton, _MainLobby.IAmReadyButtonText);

                // Select the first character.
                if (CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count > 0)
                {
                    // Whatever was toggled, the first entry in MyPlayers becomes current, so
                    // removing the current character falls back to index 0 instead of a removed
                    // entry.
                    CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter = CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers[0];
                    // GotoCharacter is given the same index 0 used for CurrentCharacter just
                    // above, so the two stay in step.
                    _MainLobby.GotoCharacter(0);
                }
            });
        }
    }
}
