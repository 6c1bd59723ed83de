/*
 * Holds all campaign NPC records as a ScriptableObject asset loaded and saved through the JSON
 * base class, with lookups by NPC ID and by name. Each lookup reads a dictionary of the globally
 * held NPC list that maps the key to an index in NPCAllData, and returns null when the key is
 * absent.
 */
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "CampaignNPCs", menuName = "N3/Local Data/Campaign NPCs")]
    public class DS_CampaignNPCsList : BC_JSONLists
    {
        public DS_CampaignNPCsJSON CampaignNPCsAllJSON = new DS_CampaignNPCsJSON();

        public override void LoadJSON()
        {
            _LoadJSON<DS_CampaignNPCsJSON>(ref CampaignNPCsAllJSON);
        }

        public override void SaveJSON()
        {
            CampaignNPCsAllJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_CampaignNPCsJSON>(ref CampaignNPCsAllJSON);
        }

        /// <summary>
        /// Reads the global instance's list, not this asset's field; the index from LookUpID must
        /// point into NPCAllData.
        /// </summary>
        public DS_CharacterSingleJSON.DS_CharacterData GetNPCWithID(string _NPCID)
        {
            if (CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.LookUpID.ContainsKey(_NPCID))
            {
                return CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData[CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.LookUpID[_NPCID]];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// A name missing from LookUpName returns null.
        /// </summary>
        public DS_CharacterSingleJSON.DS_CharacterData GetNPCWithName(string _NPCName)
        {
            if (CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.LookUpName.ContainsKey(_NPCName))
            {
                return CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData[CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.LookUpName[_NPCName]];
            }
            else
            {
                return null;
            }
        }
    }
}
