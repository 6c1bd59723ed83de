/*
 * Uses the same three-level table shape as the encounter data, minus the campaign and creature
 * fields: loot tables hold dice text, ranges and item names with quantity bounds. Values are only
 * stored; nothing here enforces that RangeFrom is at most RangeTo or that QtyMin is at most
 * QtyMax.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Data
{
    [System.Serializable]
    public class DS_RandomLootJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        public List<DS_RandomLootData> RandomLootData;

        public void RebuildLookup() { }

        [System.Serializable]
        public class DS_RandomLootData
        {
            public string TableName;
            public uint TableID;
            public string Dice;
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();

            [TextArea(1, 10)]
            public string Description;
            /// <summary>
            /// Null on a new table until assigned, as is LootItems on each range.
            /// </summary>
            public List<DS_RandomLootDataRangeData> LootRanges;
        }
        [System.Serializable]
        public class DS_RandomLootDataRangeData
        {
            public string RangeName;
            public int RangeFrom;
            public int RangeTo;
            public List<DS_RandomLootDataRangeItemData> LootItems;
        }
        [System.Serializable]
        public class DS_RandomLootDataRangeItemData
        {
            public string ItemName;
            public int QtyMin;
            public int QtyMax;
        }
    }
}
