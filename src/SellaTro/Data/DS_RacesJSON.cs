/*
 * Holds race entries, mostly free-text fields, plus LookUpRace, an index from race name to list
 * position. RebuildLookup creates that index on first use with a case-insensitive comparer, or
 * clears it on later calls, then adds each race in list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Data
{
    [Serializable]
    public class DS_RacesJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        public Dictionary<string, int> LookUpRace;
        public List<DS_RaceData> RaceData;

        [Serializable]
        public class DS_RaceData
        {
            public string Name;
            public string SourceID;
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
            [TextArea(1, 10)]
            public string Note;
            [TextArea(1, 10)]
            public string AbilityScoreIncrease;
            [TextArea(1, 10)]
            public string Age;
            [TextArea(1, 10)]
            public string Alignment;
            [TextArea(1, 10)]
            public string Size;
            [TextArea(1, 10)]
            public string Speed;
            [TextArea(1, 10)]
            public string Languages;
            [TextArea(1, 10)]
            public string ActionScript;
            public bool Special = false;
        }

        public void RebuildLookup()
        {
            if (LookUpRace == null)
            {
                LookUpRace = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                LookUpRace.Clear();
            }

            for (int i = 0; i < RaceData.Count; i++)
            {
                // Names that differ only in letter case count as duplicates here; Add throws on
                // them, leaving the index partly filled.
                LookUpRace.Add(RaceData[i].Name, i);
            }
        }
    }
}
