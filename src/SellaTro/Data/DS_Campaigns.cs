/*
 * Defines the campaign list read from JSON, with a case-insensitive index from CampaignID to list
 * position, plus a comparer for sorting campaign records. The comparer orders either by the
 * top-level DisplayOrder field or by Name, and reverses the sign of every result when sorting
 * descending. Whenever the list changes, RebuildLookup must run again, since the index stores
 * positions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Data
{
    /*
    Json structure:
            [
                {
                    "Name": "",
                    "CampaignID": "",
                    "Status": x,
                    "SubTitle": "",
                    "Description": "",
                    "Stats": "",
                    "BundleID": "",
                    "BundleMapImageID": "",
                    "BundleMoodID": "",
                    "BundleMoodItemID": ""
                    "DataItem": {
                        "Status": menu,
                        "DisplayOrder": #,
                        "Archived": boolean,
                        "ArchivedGameSetID": "",
                        "Custom": boolean,
                    },
                },
            ]
    */
    [Serializable]
    public class DS_CampaignsJSON : I_JSONable
    {
        public List<DS_CampaignData> CampaignData;
        public Dictionary<string, int> LookupID;

        /// <summary>
        /// Keys on CampaignID, not Name. A null ID, or two IDs equal apart from letter case, makes
        /// Add throw.
        /// </summary>
        public void RebuildLookup()
        {
            if (LookupID == null) LookupID = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase); else LookupID.Clear();
            for (int i = 0; i < CampaignData.Count; i++) LookupID.Add(CampaignData[i].CampaignID, i);
        }

        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        [Serializable]
        public class DS_CampaignData
        {
            public string Name;
            public string CampaignID;
            public CS_GlobalCollections.ENUM_CampaignStatus Status;
            /// <summary>
            /// CampaignDataComparer orders by this top-level field, not by the DisplayOrder inside
            /// DataItem.
            /// </summary>
            public int DisplayOrder;
            public string BaseGameSetID;
            [TextArea(2, 10)]
            public string SubTitle;
            [TextArea(2, 10)]
            public string Description;
            [TextArea(2, 10)]
            public string Stats;
            public string BundleID;
            public string BundleMapImageID;
            public string BundleMoodID;
            public string BundleMoodItemID;
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
            public bool HideCampaign = false;
            public int ACSpeed = 10;
            public bool LicenceAccepted = false;
        }
    }
    public class CampaignDataComparer : IComparer<DS_CampaignsJSON.DS_CampaignData>
    {
        public CampaignDataComparer(bool sortAscending, bool sortDisplayOrder)
        {
            _SortAscending = sortAscending;
            _SortDisplayOrder = sortDisplayOrder;
        }
        /// <summary>
        /// Nulls are handled before any key is read: two nulls are equal, and a null sorts first
        /// when ascending and last when descending, because its fixed -1 or 1 also passes through
        /// the direction flip. Example: ascending by display order, x = 3 and y = 5 gives -1, so x
        /// comes first; descending turns that into 1, so y comes first.
        /// </summary>
        public int Compare(DS_CampaignsJSON.DS_CampaignData x, DS_CampaignsJSON.DS_CampaignData y)
        {
            if (x == null && y == null) return 0; else if (x == null) return _ApplySortDirection(-1); else if (y == null) return _ApplySortDirection(1);

            if (_SortDisplayOrder)
                return _ApplySortDirection(_SortByDisplayOrder(x, y));
            else
                return _ApplySortDirection(_SortByName(x, y));
        }
        /// <summary>
        /// Uses string.CompareTo, which compares by the current culture rather than ordinally, so
        /// this order can differ from the ordinal case-insensitive lookup. A null Name on x throws.
        /// </summary>
        private int _SortByName(DS_CampaignsJSON.DS_CampaignData x, DS_CampaignsJSON.DS_CampaignData y)
        {
            int stageResult = x.Name.CompareTo(y.Name);
            if (stageResult != 0) return stageResult;
            return x.Name.CompareTo(y.Name);
        }
        private int _SortByDisplayOrder(DS_CampaignsJSON.DS_CampaignData x, DS_CampaignsJSON.DS_CampaignData y)
        {
            int stageResult = x.DisplayOrder.CompareTo(y.DisplayOrder);
            if (stageResult != 0) return stageResult;
            return x.DisplayOrder.CompareTo(y.DisplayOrder);
        }
        private int _ApplySortDirection(int result)
        {
            return _SortAscending ? result : result * -1;
        }
        private readonly bool _SortAscending;
        private readonly bool _SortDisplayOrder;
    }
}
