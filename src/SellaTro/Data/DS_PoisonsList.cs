/*
 * Keeps the poison categories loaded from JSON and finds one by category. Loading and saving use
 * the base class helpers, and the data header is stamped before each save.
 */
using UnityEngine;

namespace SellaTro.Data
{ 
    // =================================================================================================================
    [CreateAssetMenu(fileName = "New Poisons File", menuName = "N3/Local Data/Poisons")]
    // =================================================================================================================
    /// <summary>
    /// REMOTE DATA FROM GAMESET: Poisons.json - This is the different types of poisions
    /// </summary>
    public class DS_PoisonsList : BC_JSONLists
    {
        public DS_PoisonsJSON PoisonsJSON = new DS_PoisonsJSON();

        public override void LoadJSON()
        {
            _LoadJSON<DS_PoisonsJSON>(ref PoisonsJSON);
        }

        public override void SaveJSON()
        {
            PoisonsJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_PoisonsJSON>(ref PoisonsJSON);
        }

        /// <summary>
        /// Linear scan with exact, case-sensitive comparison of Category. It returns the first
        /// matching poison entry, or null if no category matches.
        /// </summary>
        public DS_PoisonsJSON.DS_PoisonData GetPoisonCategory(string _LookupCategory)
        {
            foreach (var Data in PoisonsJSON.PoisonData)
            {
                if (Data.Category == _LookupCategory)
                {
                    return Data;
                }
            }
            return null;
        }

    }
}
