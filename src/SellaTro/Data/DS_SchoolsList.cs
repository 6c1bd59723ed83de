using System.IO;
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Schools File", menuName = "N3/Local Data/Schools")]
    public class DS_SchoolsList : BC_JSONLists
    {
        public DS_SchoolsJSON SchoolsJSON = new DS_SchoolsJSON();

        #region Methods

        public override void LoadJSON()
        {
            _LoadJSON(ref SchoolsJSON);
        }

        public override void SaveJSON()
        {
            //Always update the amended at date as this is only used by mods and when modded every save is a change compared to basic version
            SchoolsJSON.DataHeader.SetAmendedAt();
            // The amended date is stamped before the write so the saved file carries it.
            _SaveJSON(ref SchoolsJSON);
        }

        /// <summary>
        /// Linear scan returning the first school whose Name matches exactly (case-sensitive), so
        /// duplicates after the first are never returned. Returns null when nothing matches,
        /// including a null name that no entry carries.
        /// </summary>
        public DS_SchoolsJSON.DS_SchoolsData GetSchool(string _LookupName)
        {
            foreach (DS_SchoolsJSON.DS_SchoolsData d in SchoolsJSON.SchoolsData)
            {
                if (d.Name == _LookupName) { return d; }
            }

            return null;
        }

        #endregion
    }
}
