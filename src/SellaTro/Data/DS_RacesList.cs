/*
 * Keeps the race list from JSON and rearranges it on load. A synthetic "Monster/Special" entry is
 * placed first, followed by the other races sorted by name. GetRace finds races through the
 * LookUpRace map from name to list index, which is rebuilt after the rearranging.
 */
using UnityEngine;

namespace SellaTro.Data
{ 
    // =================================================================================================================
    [CreateAssetMenu(fileName = "New Races File", menuName = "N3/Local Data/Races")]
    // =================================================================================================================
    /// <summary>
    /// REMOTE DATA FROM GAMESET: Races.json - This is a list of races
    /// </summary>
    public class DS_RacesList : BC_JSONLists
    {
        public DS_RacesJSON RacesJSON = new DS_RacesJSON();

        public const string __SPECIAL__ = "Monster/Special";
        
        public override void LoadJSON()
        {
            // Removing the special entries first leaves exactly one even if the JSON already
            // contained one. Inserting after the sort keeps that entry at index 0 instead of
            // sorting it among the others.
            _LoadJSON<DS_RacesJSON>(ref RacesJSON, delegate {
                
                //Remove everything named __SPECIAL__
                RacesJSON.RaceData.RemoveAll(x => x.Name == __SPECIAL__);
                
                //Sort the remaining values
                RacesJSON.RaceData.Sort(delegate (DS_RacesJSON.DS_RaceData x, DS_RacesJSON.DS_RaceData y) {
                    return string.Compare(x.Name, y.Name); 
                });
                
                //Insert __SPECIAL__ at the front
                RacesJSON.RaceData.Insert(0, new DS_RacesJSON.DS_RaceData()
                {
                    Name = __SPECIAL__,
                    Special = true,
                    Note = @"Monster or Special"
                });
                
                //Rebuild the in memory lookup dictionary, now all the entries have been re-arranged.
                RacesJSON.RebuildLookup();
            }, true);
        }

        public override void SaveJSON()
        {
            RacesJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_RacesJSON>(ref RacesJSON);
        }


        public DS_RacesJSON.DS_RaceData GetRace(string _Lookup)
        {
            // A null or empty name returns null before the map is read. The stored index is only
            // correct after RebuildLookup has run on the current list order.
            if (!string.IsNullOrEmpty(_Lookup) && RacesJSON.LookUpRace.ContainsKey(_Lookup))
            {
                return RacesJSON.RaceData[RacesJSON.LookUpRace[_Lookup]];
            }
            else
            {
                return null;
            }
        }
    }
}
