using System.IO;
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Services File", menuName = "N3/Local Data/Services")]
    public class DS_ServicesList : BC_JSONLists
    {
        public DS_ServicesJSON ServiceJSON = new DS_ServicesJSON();

        #region Methods

        public override void LoadJSON()
        {
            _LoadJSON(ref ServiceJSON);
        }

        /// <summary>
        /// Stamping happens before the write so the new date is part of what gets saved.
        /// </summary>
        public override void SaveJSON()
        {
            //Always update the amended at date as this is only used by mods and when modded every save is a change compared to basic version
            ServiceJSON.DataHeader.SetAmendedAt();
            _SaveJSON(ref ServiceJSON);
        }

        /// <summary>
        /// Returns only the first entry with a matching Category, compared case-sensitively, so
        /// later entries sharing that category are never reached. Returns null when none match.
        /// </summary>
        public DS_ServicesJSON.DS_ServiceData GetServiceCategory(string _LookupCategory)
        {
            foreach (DS_ServicesJSON.DS_ServiceData d in ServiceJSON.ServiceData)
            {
                if (d.Category == _LookupCategory) { return d; }
            }

            return null;
        }

        #endregion
    }
}
