/*
 * Holds lore in four nested levels: categories in LoreData, each with header entries, each header
 * with items, and each item with sub entries such as links. RebuildLookup maps each category's
 * Category string, ignoring case, to its index in LoreData. Headers and items below that level are
 * reached only by walking the lists.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SellaTro.Data
{
    [System.Serializable]
    public class DS_LoreJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        public Dictionary<string, int> LookUpLore;
        public List<DS_LoreData> LoreData;

        public void RebuildLookup()
        {
            if (LookUpLore == null)
            { LookUpLore = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase); }
            else { LookUpLore.Clear(); }
            // Keys come from Category, so each category string must be non-null and unique
            // ignoring case, or Add throws. With an empty LoreData the dictionary ends up empty.
            for (int _i = 0; _i < LoreData.Count; _i++)
            { LookUpLore.Add(LoreData[_i].Category, _i); }
        }

        [System.Serializable]
        public class DS_LoreData
        {
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
            public string Category;
            public string SourceID;
            [TextArea(1, 10)]
            public string Description;
            /// <summary>
            /// Although named LoreItems, this list holds DS_LoreHeaderData entries, the level above
            /// DS_LoreItemData.
            /// </summary>
            public List<DS_LoreHeaderData> LoreItems = new List<DS_LoreHeaderData>();
        }

        [System.Serializable]
        public class DS_LoreHeaderData
        {
            public string Name;
            public string SourceID;
            [TextArea(1, 10)]
            public string Description;
            [TextArea(1, 10)]
            public string ActionScript;
            public CS_GlobalCollections.ENUM_LoreType LoreType = CS_GlobalCollections.ENUM_LoreType.Article;
            /// <summary>
            /// This LoreItems list holds the DS_LoreItemData entries under one header.
            /// </summary>
            public List<DS_LoreItemData> LoreItems = new List<DS_LoreItemData>();
        }

        [System.Serializable]
        public class DS_LoreItemData
        {
            public string SourceID;
            public string Title;
            [TextArea(1, 10)]
            public string Content;
            public string Sub;
            public CS_GlobalCollections.ENUM_LoreItemType LoreItemType = CS_GlobalCollections.ENUM_LoreItemType.Article;
            public List<DS_LoreItemSubData> LoreSubs = new List<DS_LoreItemSubData>();
        }
        [System.Serializable]
        public class DS_LoreItemSubData
        {
            public string Title;
            /// <summary>
            /// Each sub entry carries only a title and a kind, and the kind defaults to Link.
            /// </summary>
            public CS_GlobalCollections.ENUM_LoreItemSubType LoreItemSub = CS_GlobalCollections.ENUM_LoreItemSubType.Link;
        }
    }
}
