/*
 * Stores random encounter tables as serializable data nested three levels deep. Each table holds
 * its dice text and campaign, then its numbered ranges, then the creatures or items each range
 * yields with quantity and hit point bounds. No code here rolls dice or picks a range; it only
 * holds the values a reader needs to do so.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Data
{
    [System.Serializable]
    public class DS_RandomEncountersJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        public List<DS_RandomEncounterData> RandomEncounterData;

        public void RebuildLookup() { }

        [System.Serializable]
        public class DS_RandomEncounterData
        {
            public string TableName;
            public uint TableID;
            public string Dice;
            public string CampaignID;
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();

            [TextArea(1, 10)]
            public string Description;
            public List<DS_RandomEncounterDataRangeData> EncounterRanges;
        }
        [System.Serializable]
        public class DS_RandomEncounterDataRangeData
        {
            public string RangeName;
            public int RangeFrom;
            public int RangeTo;
            public List<DS_RandomEncounterDataRangeItemData> EncounterItems;
        }
        [System.Serializable]
        public class DS_RandomEncounterDataRangeItemData
        {
            public string ItemName;
            public int QtyMin;
            public int QtyMax;
            public int HPMin;
            public int HPMax;
            public string NPCName;
            /// <summary>
            /// Starts at -1, not 0, on a new item, and GroupTogether starts false.
            /// </summary>
            public int FStatus = -1;
            public bool GroupTogether = false;            
        }
    }
}
