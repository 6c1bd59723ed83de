/*
 * Loads, saves and looks up campaigns by ID in a JSON-backed Unity asset, and the load callback
 * sorts them by name. A pack upgrade reaches the base class only while no campaigns are loaded;
 * otherwise the existing campaign data is left as it is.
 */
using System;
using SellaTro.Utilities.FileIO;
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "Campaigns", menuName = "N3/Local Data/Campaigns")]
    public class DS_CampaignsList : BC_JSONLists
    {
        new public DS_CampaignsJSON CampaignsJSON = new();

        public override void LoadJSON()
        {
            this._LoadJSON<DS_CampaignsJSON>(ref CampaignsJSON, () =>
            {
                // String.Compare places null names before any other name.
                CampaignsJSON.CampaignData.Sort((x, y) => String.Compare(x.Name, y.Name));
            });
        }

        public override void SaveJSON()
        {
            CampaignsJSON.DataHeader.SetAmendedAt();
            this._SaveJSON<DS_CampaignsJSON>(ref CampaignsJSON);
        }

        public DS_CampaignsJSON.DS_CampaignData GetCampaign(string _CampaignID)
        {
            // Null or empty IDs, and IDs missing from LookupID, return null without touching the
            // list.
            if (!String.IsNullOrEmpty(_CampaignID) && CampaignsJSON.LookupID.ContainsKey(_CampaignID))
                return CampaignsJSON.CampaignData[CampaignsJSON.LookupID[_CampaignID]];
            else
                return null;
        }

        override protected void UpgradeJSON(string _NewJSONText, DS_PackIndex.DS_PackIndexData _PackIndexItem = null)
        {
            // Only fall back to the base upgrade when no campaigns are loaded.
            if (CampaignsJSON.CampaignData.Count == 0)
            {
                base.UpgradeJSON(_NewJSONText, _PackIndexItem);
            }

        }

    }
}
