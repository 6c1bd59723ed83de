/*
 * Keeps general roll tables as serializable data: each table has a name, an ID, dice text and a
 * list of entries that map a roll span to a description and an effect.
 */
using System.Collections.Generic;

namespace SellaTro.Data
{
    [System.Serializable]
    public class DS_RandomRollTablesJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        public List<DS_RandomRollTableData> RandomRollTableData;

        public void RebuildLookup() { }

        [System.Serializable]
        public class DS_RandomRollTableData
        {
            public string Name;
            public uint TableID;
            public string Description;
            public string Dice;
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
            public List<DS_RandomRollTableItemData> RollItem;
        }
        [System.Serializable]
        public class DS_RandomRollTableItemData
        {
            /// <summary>
            /// An entry's span runs from MinRoll to MaxRoll; no code here checks spans for gaps or
            /// overlap.
            /// </summary>
            public int MinRoll;
            public int MaxRoll;
            public string Description;
            public string Effect;
        }
    }
}
