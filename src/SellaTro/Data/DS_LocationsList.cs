/*
 * Keeps the location entries loaded from JSON and finds one by name. Loading and saving go through
 * the base class helpers, and the header is stamped before each save.
 */
using UnityEngine;

namespace SellaTro.Data
{ 
    // =================================================================================================================
    [CreateAssetMenu(fileName = "New Location File", menuName = "N3/Local Data/Location")]
    // =================================================================================================================
    /// <summary>
    /// REMOTE DATA FROM GAMESET: Location.json - This is the locations where there are faction wars
    /// </summary>
    public class DS_LocationsList : BC_JSONLists
    {
        public DS_LocationsJSON LocationJSON = new DS_LocationsJSON();

        public override void LoadJSON()
        {
            _LoadJSON<DS_LocationsJSON>(ref LocationJSON);
        }

        public override void SaveJSON()
        {
            LocationJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_LocationsJSON>(ref LocationJSON);
        }


        /// <summary>
        /// Linear search over LocationData for an exact, case-sensitive Name match. It returns the
        /// first hit, or null when no location has that name.
        /// </summary>
        public DS_LocationsJSON.DS_LocationData GetLocation(string _LookupName)
        {
            foreach (var Data in LocationJSON.LocationData)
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
