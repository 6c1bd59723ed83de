/*
 * Holds the campaign party record as a ScriptableObject asset; LoadJSON fills it through the base
 * class helper, and SaveJSON stamps the header's amended time before writing it.
 */
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Campaign Party File", menuName = "N3/Local Data/CampaignParty")]
    public class DS_CampaignPartyList : BC_JSONLists
    {
        public DS_CampaignPartyJSON CampaignPartyJSON = new DS_CampaignPartyJSON();

        public override void LoadJSON()
        {
            _LoadJSON<DS_CampaignPartyJSON>(ref CampaignPartyJSON);
        }

        public override void SaveJSON()
        {
            CampaignPartyJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_CampaignPartyJSON>(ref CampaignPartyJSON);
        }
    }
}
