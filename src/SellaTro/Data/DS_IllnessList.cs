/*
 * Keeps the illness categories loaded from JSON and finds one by category. Loading and saving go
 * through the base class helpers, and SetAmendedAt stamps the header before each save.
 */
using UnityEngine;

namespace SellaTro.Data
{
    // =================================================================================================================
    [CreateAssetMenu(fileName = "New Illness File", menuName = "N3/Local Data/Illness")]
    // =================================================================================================================
    /// <summary>
    /// REMOTE DATA FROM GAMESET: Illness.json - This is the illness categories
    /// </summary>
    public class DS_IllnessList : BC_JSONLists
    {
        public DS_IllnessJSON IllnessJSON = new DS_IllnessJSON();

        public override void LoadJSON()
        {
            _LoadJSON<DS_IllnessJSON>(ref IllnessJSON);
        }

        public override void SaveJSON()
        {
            IllnessJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_IllnessJSON>(ref IllnessJSON);
        }

        /// <summary>
        /// Linear scan using exact, case-sensitive string equality. It returns the first entry with
        /// a matching Category, or null if none matches.
        /// </summary>
        public DS_IllnessJSON.DS_IllnessData GetIllnessCategory(string _LookupCategory)
        {
            foreach (var Data in IllnessJSON.IllnessData)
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
