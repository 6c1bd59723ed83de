/*
 * Serializable record of asset bundles known locally, filled from PlayFab
 * GetAssetBundleContentResult responses. Each entry keeps the bundle ID, the owner ID as its
 * folder, the URL and an expiry string taken from the bundle metadata. RebuildLookup maps bundle
 * IDs and folder IDs to list positions for direct access after loading.
 */
using System;
using System.Collections.Generic;

namespace SellaTro.Data
{
    [Serializable]
    public class DS_BundlesJSON : I_JSONable
    {
        [Serializable]
        public class DS_BundleData
        {
            public string BundleID = "";
            public string FolderID = "";
            public string FileUrl = "";
            public string ExpiredDate;

            /// <summary>
            /// Converts an asset bundle content result to a Dataset.
            /// </summary>
            /// <param name="_GetAssetBundleContentResult"></param>
            public void ConvertAuthRequestToData(ref PlayFab.ClientModels.GetAssetBundleContentResult _GetAssetBundleContentResult)
            {
                ClearAllData();
                this.BundleID = _GetAssetBundleContentResult.BundleId;
                this.FolderID = _GetAssetBundleContentResult.OwnerId;
                // The metadata string is read as a hyphen-separated timestamp; see
                // ConvertCRCToDate.
                this.ExpiredDate = this.ConvertCRCToDate(_GetAssetBundleContentResult.BundleMetaData);
                this.FileUrl = _GetAssetBundleContentResult.Url;
            }

            /// <summary>
            /// Expects exactly five hyphen-separated integers in year, month, day, hour, minute
            /// order, passed straight to the DateTime constructor. Null, empty or any other part
            /// count returns the current UTC time instead, formatted yyyy-MM-dd HH:mm:ss. A part
            /// that fails TryParse becomes 0, and DateTime throws for a zero year, month or day.
            /// </summary>
            private string ConvertCRCToDate(string _CRCData)
            {
                DateTime UTCDate = DateTime.UtcNow;
                if (_CRCData != null && _CRCData.Length > 0)
                {
                    // "-"[0] is the char '-', which selects the Split(params char[]) overload.
                    string[] split = _CRCData.Split("-"[0]);
                    if (split.Length == 5)
                    {
                        int.TryParse(split[0], out int _Year);
                        int.TryParse(split[1], out int _Month);
                        int.TryParse(split[2], out int _Day);
                        int.TryParse(split[3], out int _Hour);
                        int.TryParse(split[4], out int _Minute);
                        UTCDate = new DateTime(_Year, _Month, _Day, _Hour, _Minute, 0);
                    }
                }

                return UTCDate.ToString("yyyy-MM-dd HH:mm:ss");
            }

            private void ClearAllData()
            {

            }

        }

        //Serialized
        public List<DS_BundleData> BundleData = new List<DS_BundleData>();

        //Non serialized
        public Dictionary<string, int> LookupBundleID = new Dictionary<string, int>();
        public Dictionary<string, int> LookupFolderID = new Dictionary<string, int>();

        /// <summary>
        /// Will be called after LoadJSON.
        /// </summary>
        public void RebuildLookup()
        {
            // Both dictionaries are filled with Add, so a duplicate BundleID or FolderID in the
            // list throws ArgumentException during the rebuild.
            this.LookupBundleID.Clear();
            this.LookupFolderID.Clear();
            for (int i = 0; i < this.BundleData.Count; i++)
            {
                this.LookupBundleID.Add(this.BundleData[i].BundleID, i);
                this.LookupFolderID.Add(this.BundleData[i].FolderID, i);
            }
        }

        /// <summary>
        /// Adds a new entry.
        /// </summary>
        /// <param name="_CampaignItem"></param>
        public void AddNewEntry(ref PlayFab.ClientModels.GetAssetBundleContentResult _CampaignItem)
        {
            // Create new Object
            DS_BundleData NewCharacter = new DS_BundleData();
            // Convert AuthRequest to a Dataset
            NewCharacter.ConvertAuthRequestToData(ref _CampaignItem);
            // Add to the list
            this.BundleData.Add(NewCharacter);
        }

    }
}
