/*
 * Keeps lore entries loaded from JSON and finds one by category. Loading and saving go through the
 * base class helpers, and the header is stamped before each save.
 */
using UnityEngine;

namespace SellaTro.Data
{ 
    // =================================================================================================================
    [CreateAssetMenu(fileName = "New Lore File", menuName = "N3/Local Data/Lore")]
    // =================================================================================================================
    /// <summary>
    /// REMOTE DATA FROM GAMESET: Lore - This is the lore about relevant categories
    /// </summary>
    public class DS_LoreList : BC_JSONLists
    {
        public DS_LoreJSON LoreJSON = new DS_LoreJSON();

        public override void LoadJSON()
        {
            _LoadJSON<DS_LoreJSON>(ref LoreJSON);
        }

        public override void SaveJSON()
        {
            LoreJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_LoreJSON>(ref LoreJSON);
        }

        /// <summary>
        /// The argument is compared with each entry's Category, not a name field. It returns the
        /// first match, or null.
        /// </summary>
        public DS_LoreJSON.DS_LoreData GetLore(string _LookupName)
        {
            foreach (var Data in LoreJSON.LoreData)
            {
                if (Data.Category == _LookupName)
                {
                    return Data;
                }
            }
            return null;
        }

    }
}
