/*
 * Keeps the random roll tables loaded from JSON and sorts them by name while loading. Saving
 * stamps the data header before handing the object to _SaveJSON.
 */
using UnityEngine;

namespace SellaTro.Data
{ 
    // =================================================================================================================
    [CreateAssetMenu(fileName = "New RandomRollTables File", menuName = "N3/Local Data/RandomRollTables")]
    // =================================================================================================================
    /// <summary>
    /// REMOTE DATA FROM GAMESET: RandomRollTables.json - This is the random tables used to flavouring actions
    /// </summary>
    public class DS_RandomRollTablesList : BC_JSONLists
    {
        public DS_RandomRollTablesJSON RandomRollTablesJSON = new DS_RandomRollTablesJSON();

        public override void LoadJSON()
        {
            // The delegate passed to _LoadJSON orders the tables by Name using culture-sensitive
            // string.Compare, with null names first. This class has no lookup method of its own.
            _LoadJSON<DS_RandomRollTablesJSON>(ref RandomRollTablesJSON, delegate {
                RandomRollTablesJSON.RandomRollTableData.Sort(delegate (DS_RandomRollTablesJSON.DS_RandomRollTableData x, DS_RandomRollTablesJSON.DS_RandomRollTableData y) {
                    return string.Compare(x.Name, y.Name);
                });
            });
        }

        public override void SaveJSON()
        {
            RandomRollTablesJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_RandomRollTablesJSON>(ref RandomRollTablesJSON);
        }

    }
}
