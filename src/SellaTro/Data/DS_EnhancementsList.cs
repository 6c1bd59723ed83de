/*
 * Wraps enhancements JSON in a Unity asset. Loading and saving go through the base helpers, and
 * the header is stamped before saving. One enhancement is found by name through an index
 * dictionary.
 */
using UnityEngine;
namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Enhancements File", menuName = "N3/Local Data/Enhancements")]
    public class DS_EnhancementsList : BC_JSONLists
    {
        public DS_EnhancementsJSON EnhancementsJSON = new DS_EnhancementsJSON();
        public override void LoadJSON()
        {
            _LoadJSON<DS_EnhancementsJSON>(ref EnhancementsJSON);
        }
        public override void SaveJSON()
        {
            EnhancementsJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_EnhancementsJSON>(ref EnhancementsJSON);
        }
        public DS_EnhancementsJSON.DS_EnhancementsData GetEnhancementByName(string _EnhancementName)
        {
            // The name maps to an index into EnhancementsData. A null, empty or unlisted name
            // returns null.
            if (!string.IsNullOrEmpty(_EnhancementName) && EnhancementsJSON.LookUpEnhancementName.ContainsKey(_EnhancementName))
                return EnhancementsJSON.EnhancementsData[EnhancementsJSON.LookUpEnhancementName[_EnhancementName]];
            return null;
        }
    }
}
