/*
 * ScriptableObject holding the persisted current game state, loaded and saved through BC_JSONLists
 * with no post-load action and no upgrade. ResetGameStates clears groups of selection fields
 * chosen by an ENUM_ResetGameStateMode value: All clears every group, and each other mode clears
 * only its own. Resets change only memory, so SaveJSON must be called to keep them.
 */
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Game States data", menuName = "N3/Global Data/GameStates")]
    public class DS_GameStatesList : BC_JSONLists
    {
        // Collections
        public DS_GameStatesJSON GameStatesJSON = new DS_GameStatesJSON();

        /// <summary>
        /// Resets the game states to blank.
        /// </summary>
        internal void ResetGameStates(CS_GlobalCollections.ENUM_ResetGameStateMode _Reset)
        {
            // Groups are independent: resetting GameSet leaves the campaign, chapter, location and
            // area fields as they were, so a caller needing a cascade must pass each mode or All.
            if (_Reset == CS_GlobalCollections.ENUM_ResetGameStateMode.All || _Reset == CS_GlobalCollections.ENUM_ResetGameStateMode.GameSet)
            {
                this.GameStatesJSON.CurrentGameSetID = "";
                this.GameStatesJSON.CurrentGameSetBaseID = "";
                this.GameStatesJSON.CurrentGameSetName = "";
                this.GameStatesJSON.CurrentGameSetAssetBundle = "";
                this.GameStatesJSON.CurrentGameSetSingleData = null;
            }
            if (_Reset == CS_GlobalCollections.ENUM_ResetGameStateMode.All || _Reset == CS_GlobalCollections.ENUM_ResetGameStateMode.Character)
            {
                this.GameStatesJSON.CurrentCharacterID = "";
                this.GameStatesJSON.CurrentCharacterName = "";
                this.GameStatesJSON.CurrentStorage = -1;
                this.GameStatesJSON.CurrentSpellClass = -1;
                // Restores the same start values as the field initialisers in DS_GameStatesJSON.
                this.GameStatesJSON.CurrentEnhancementIndex = -3;
                // This shared global selection is also cleared by the NPC group, so either reset
                // drops whichever character or NPC is active in the list.
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList = null;
            }
            if (_Reset == CS_GlobalCollections.ENUM_ResetGameStateMode.All || _Reset == CS_GlobalCollections.ENUM_ResetGameStateMode.Campaign)
            {
                this.GameStatesJSON.CurrentCampaignID = "";
                this.GameStatesJSON.CurrentCampaignName = "";
                this.GameStatesJSON.CurrentCampaignAssetBundle = "";
                this.GameStatesJSON.CurrentCampaignData = null;
                this.GameStatesJSON.CurrentCampaignSingleData = null;
            }
            if (_Reset == CS_GlobalCollections.ENUM_ResetGameStateMode.All || _Reset == CS_GlobalCollections.ENUM_ResetGameStateMode.CampaignChapter)
            {
                // Chapter, location and area IDs are unsigned and reset to 0, not -1.
                this.GameStatesJSON.CurrentCampaignChapterID = 0;
                this.GameStatesJSON.CurrentCampaignChapterName = "";
                this.GameStatesJSON.CurrentCampaignChapterData = null;
            }
            if (_Reset == CS_GlobalCollections.ENUM_ResetGameStateMode.All || _Reset == CS_GlobalCollections.ENUM_ResetGameStateMode.CampaignLocation)
            {
                this.GameStatesJSON.CurrentCampaignLocationID = 0;
                this.GameStatesJSON.CurrentCampaignLocationName = "";
                this.GameStatesJSON.CurrentCampaignLocationData = null;
            }
            if (_Reset == CS_GlobalCollections.ENUM_ResetGameStateMode.All || _Reset == CS_GlobalCollections.ENUM_ResetGameStateMode.CampaignArea)
            {
                this.GameStatesJSON.CurrentCampaignAreaID = 0;
                this.GameStatesJSON.CurrentCampaignAreaName = "";
                this.GameStatesJSON.CurrentCampaignAreaData = null;
            }
            // CurrentCampaignMode and the version fields are left unchanged by every mode,
            // including All.
            if (_Reset == CS_GlobalCollections.ENUM_ResetGameStateMode.All || _Reset == CS_GlobalCollections.ENUM_ResetGameStateMode.NPC)
            {
                this.GameStatesJSON.CurrentNPCID = "";
                this.GameStatesJSON.CurrentNPCName = "";
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList = null;
            }

        }

        public override void LoadJSON()
        {
            this._LoadJSON<DS_GameStatesJSON>(ref this.GameStatesJSON);
        }

        public override void SaveJSON()
        {
            this._SaveJSON<DS_GameStatesJSON>(ref this.GameStatesJSON);
        }

        /// <summary>
        /// Empty override: on upgrade, an existing state file is kept rather than overwritten from
        /// a bundle.
        /// </summary>
        protected override void UpgradeJSON(string _NewJSONText, DS_PackIndex.DS_PackIndexData _PackIndexItem = null)
        {
            //No upgrades
        }
    }
}
