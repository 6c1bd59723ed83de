/*
 * Wraps a conditions JSON object in a Unity asset. Loading and saving go through the base class
 * helpers, and saving stamps the header first. LookupCondition turns a key into an index into the
 * condition data list.
 */
using UnityEngine;
namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Conditions File", menuName = "N3/Local Data/Conditions")]
    public class DS_ConditionsList : BC_JSONLists
    {
        public DS_ConditionsJSON ConditionsJSON = new DS_ConditionsJSON();
        public override void LoadJSON()
        {
            _LoadJSON<DS_ConditionsJSON>(ref ConditionsJSON);
        }
        public override void SaveJSON()
        {
            ConditionsJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_ConditionsJSON>(ref ConditionsJSON);
        }
        public DS_ConditionsJSON.DS_ConditionData LookupCondition(string _Lookup)
        {
            // The lookup dictionary maps a key to an index into ConditionData. A null, empty or
            // unknown key returns null instead of throwing.
            if (!string.IsNullOrEmpty(_Lookup) && ConditionsJSON.LookUpConditions.ContainsKey(_Lookup))
                return ConditionsJSON.ConditionData[ConditionsJSON.LookUpConditions[_Lookup]];   
            return null;
        }
    }
}
