/*
 * Serializable snapshot of the current selection: game set, campaign with its chapter, location
 * and area, character and NPC. Each is kept as an ID and a name, and some also hold the selected
 * data object. BC_JSONLists reads CurrentGameSetID and CurrentCampaignID from here to build
 * game-set and campaign file paths, so these must be set before such lists load or save.
 * RebuildLookup has nothing to index.
 */
using System;

namespace SellaTro.Data
{
    /// <summary>
    /// Encapsulates current state data.
    /// </summary>
    [Serializable]
    public class DS_GameStatesJSON : I_JSONable
    {
        // Serialized
        public int CurrentCampaignMode = 0;
        public string CurrentGameSetID = "";
        public string CurrentGameSetBaseID = "";
        public string CurrentGameSetName = "";
        public string CurrentGameSetAssetBundle = "";
        public int CurrentGameSetVersion = 0;
        public int CurrentBranchVersion = 0;
        public DS_GameSetsJSON.DS_GameSetData CurrentGameSetSingleData = null;

        public string CurrentCampaignID = "";
        public string CurrentCampaignName = "";
        public string CurrentCampaignAssetBundle = "";
        public DS_CampaignsJSON.DS_CampainData CurrentCampaignData = null;
        public DS_CampaignsData CurrentCampaignSingleData = null;

        public uint CurrentCampaignChapterID = 0;
        public string CurrentCampaignChapterName = "";
        public DS_CampaignChaptersJSON.DS_CampaignChapterData CurrentCampaignChapterData = null;

        public uint CurrentCampaignLocationID = 0;
        public string CurrentCampaignLocationName = "";
        public DS_CampaignLocationsJSON.DS_CampaignLocationData CurrentCampaignLocationData = null;

        public uint CurrentCampaignAreaID = 0;
        public string CurrentCampaignAreaName = "";
        public DS_CampaignAreasJSON.DS_CampaignAreaData CurrentCampaignAreaData = null;

        public string CurrentCharacterID = "";
        public string CurrentCharacterName = "";
        /// <summary>
        /// ResetGameStates restores this -3, and it likewise restores -1 to CurrentSpellClass and
        /// CurrentStorage.
        /// </summary>
        public int CurrentEnhancementIndex = -3;
        public int CurrentSpellClass = -1;
        public int CurrentStorage = -1;

        public string CurrentNPCID = "";
        public string CurrentNPCName = "";

        /// <summary>
        /// Will be called after LoadJSON.
        /// </summary>
        public void RebuildLookup()
        {
        }
    }
}
