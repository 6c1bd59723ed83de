/*
 * Keeps the random encounter tables loaded from JSON and sorts them by table name while loading.
 * Saving stamps the data header before handing the object to _SaveJSON.
 */
using UnityEngine;

namespace SellaTro.Data
{ 
    // =================================================================================================================
    [CreateAssetMenu(fileName = "New Random Encounters File", menuName = "N3/Local Data/RandomEncounters")]
    // =================================================================================================================
    /// <summary>
    /// REMOTE DATA FROM GAMESET: RandomEncounters.json - This is the random encounters table
    /// </summary>
    public class DS_RandomEncountersList : BC_JSONLists
    {
        public DS_RandomEncountersJSON RandomEncountersJSON = new DS_RandomEncountersJSON();

        public override void LoadJSON()
        {
            // The delegate passed to _LoadJSON orders the tables by TableName using
            // culture-sensitive string.Compare, with null names first. This class has no lookup
            // method of its own.
            _LoadJSON<DS_RandomEncountersJSON>(ref RandomEncountersJSON, delegate {
                RandomEncountersJSON.RandomEncounterData.Sort(delegate (DS_RandomEncountersJSON.DS_RandomEncounterData x, DS_RandomEncountersJSON.DS_RandomEncounterData y) {
                    return string.Compare(x.TableName, y.TableName);
                });
            });
        }

        public override void SaveJSON()
        {
            RandomEncountersJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_RandomEncountersJSON>(ref RandomEncountersJSON);
        }


    }
}
