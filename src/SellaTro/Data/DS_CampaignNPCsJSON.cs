/*
 * Holds a campaign's NPC records and builds two indexes into NPCAllData, one by character ID and
 * one by name, each mapping a key to the record's position in the list.
 */
using System;
using System.Collections.Generic;
using Random = System.Random;

namespace SellaTro.Data
{
    [Serializable]
    public class DS_CampaignNPCsJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        public Dictionary<string, int> LookUpID;
        public Dictionary<string, int> LookUpName;
        public List<DS_CharacterSingleJSON.DS_CharacterData> NPCAllData;

        /// <summary>
        /// A dictionary that already exists is only cleared, so it keeps the comparer it was built
        /// with. Add throws on a repeated or null ID or name.
        /// </summary>
        public void RebuildLookup()
        {
            if (LookUpID == null)
                LookUpID = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            else
                LookUpID.Clear();

            for (int i = 0; i < NPCAllData.Count; i++)
                LookUpID.Add(NPCAllData[i].CharacterID, i);

            if (LookUpName == null)
                LookUpName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            else
                LookUpName.Clear();

            for (int i = 0; i < NPCAllData.Count; i++)
                LookUpName.Add(NPCAllData[i].CharacterName, i);
        }
    }
}
