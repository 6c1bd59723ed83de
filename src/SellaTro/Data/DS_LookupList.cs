/*
 * Keeps the values shown by the lookup component, sorts them by name as part of loading, and finds
 * one by exact name. Saving stamps the header first, as in the other lists.
 */
using UnityEngine;

namespace SellaTro.Data
{
    // =================================================================================================================
    [CreateAssetMenu(fileName = "New Lookup File", menuName = "N3/Local Data/Lookup")]
    // =================================================================================================================
    /// <summary>
    /// REMOTE DATA FROM GAMESET: Lookup.json - This is a list of values that will be displayed by the lookup component
    /// </summary>
    public class DS_LookupList : BC_JSONLists
    {
        public DS_LookupJSON LookupJSON = new DS_LookupJSON();

        public override void LoadJSON()
        {
            // The delegate passed to _LoadJSON sorts LookupData by Name using string.Compare,
            // which is culture-sensitive and places null names first.
            _LoadJSON<DS_LookupJSON>(ref LookupJSON, delegate { 
                LookupJSON.LookupData.Sort(delegate (DS_LookupJSON.DS_LookupData x, DS_LookupJSON.DS_LookupData y) {
                    return string.Compare(x.Name, y.Name); 
                });
            });
        }

        public override void SaveJSON()
        {
            LookupJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_LookupJSON>(ref LookupJSON);
        }

        /// <summary>
        /// Linear scan for the first exact Name match, or null. The sorted order does not shorten
        /// the search.
        /// </summary>
        public DS_LookupJSON.DS_LookupData GetLookup(string _LookupName)
        {
            foreach (var Data in LookupJSON.LookupData)
            {
                if (Data.Name == _LookupName)
                {
                    return Data;
                }
            }
            return null;
        }
    }
}
