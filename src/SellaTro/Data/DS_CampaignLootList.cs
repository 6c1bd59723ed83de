/*
 * Reads the per-area loot files that start with loot_, parsing the file anew on each call. The
 * element overload loads the whole area file and returns the first record with a matching
 * ElementID, and no method here writes a loot file back.
 */
using UnityEngine;

using SellaTro.Utilities.FileIO;

namespace SellaTro.Data
{
    // -----------------------------------------------------------------------------
    // [Data] CampaignLootList : Collection of current campaign element loot
    // -----------------------------------------------------------------------------

    [CreateAssetMenu(fileName = "New Campaign Loot File", menuName = "N3/Local Data/CampaignLoot")]
    public class DS_CampaignLootList : BC_JSONLists
	{
        /// <summary>
        /// The per-area getters below never read or write this field; it is filled and saved only
        /// through LoadJSON and SaveJSON.
        /// </summary>
        public DS_CampaignLootJSON CampaignLootJSON = new DS_CampaignLootJSON();

        public override void LoadJSON() { _LoadJSON<DS_CampaignLootJSON>(ref CampaignLootJSON); }

        public override void SaveJSON()
        {
            CampaignLootJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_CampaignLootJSON>(ref CampaignLootJSON);
        }

        // Return a boolean if a given loot file exists
        public bool GetLootExists(uint _Chapter, uint _Location, uint _Area)
        {
            return CS_UtilitiesFileIO.FileExists(CS_UtilitiesModule.GetSpecificAreaElementFilename("loot_", true, _Chapter, _Location, _Area));
        }

        // Return the Campaign Loot data for a given area
        public DS_CampaignLootJSON GetLootData(uint _Chapter, uint _Location, uint _Area)
        {
            DS_CampaignLootJSON ReturnValue = null;

            // A missing file gives null rather than an empty object.
            if (CS_UtilitiesFileIO.FileExists(CS_UtilitiesModule.GetSpecificAreaElementFilename("loot_", true, _Chapter, _Location, _Area)))
            { ReturnValue = JsonUtility.FromJson<DS_CampaignLootJSON>(CS_UtilitiesFileIO.FileReadAllText(CS_UtilitiesModule.GetSpecificAreaElementFilename("loot_", true, _Chapter, _Location, _Area))); }

            return ReturnValue;
        }

        // Return the Campaign Loot data for a given element
        public DS_CampaignLootJSON.DS_CampaignLootData GetLootData(uint _Chapter, uint _Location, uint _Area, uint _Element)
        {
            DS_CampaignLootJSON LootJSON = GetLootData(_Chapter, _Location, _Area);

            // Null when the file is missing or has no CampaignLootData list.
            if (LootJSON == null || LootJSON.CampaignLootData == null) { return null; }

            foreach (DS_CampaignLootJSON.DS_CampaignLootData iLootData in LootJSON.CampaignLootData)
            {
                // Only ElementID is compared, and the first matching record is returned.
                if (iLootData.ElementID == _Element) { return iLootData; }
            }

            return null;
        }
    };
};
