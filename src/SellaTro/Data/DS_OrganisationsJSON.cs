/*
 * Holds organisation records as serializable data: a header and a list of organisations, each with
 * descriptive text, a data item and its ranks. Nothing here sorts ranks by ImportanceOrder; that
 * is left to readers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Data
{
    [System.Serializable]
    public class DS_OrganisationsJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        public List<DS_OrganisationData> OrganisationData;

        public void RebuildLookup() { }

        [System.Serializable]
        public class DS_OrganisationData
        {
            public string Name;
            public string SourceID;
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();

            [TextArea(2, 10)]
            public string Description;

            [TextArea(1, 10)]
            public string ActionScript;
            /// <summary>
            /// Starts as an empty list, so a new organisation has no ranks rather than null.
            /// </summary>
            public List<DS_OrganisationRankData> Ranks = new List<DS_OrganisationRankData>();
        }
        [System.Serializable]
        public class DS_OrganisationRankData
        {
            public int ImportanceOrder;
            public string Rank;
        }
    }
}
