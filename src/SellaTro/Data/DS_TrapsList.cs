using System.IO;
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Traps File", menuName = "N3/Local Data/Traps")]
    public class DS_TrapsList : BC_JSONLists
    {
        public DS_TrapsJSON TrapsJSON = new DS_TrapsJSON();

        #region Methods

        public override void LoadJSON()
        {
            _LoadJSON(ref TrapsJSON);
        }

        /// <summary>
        /// The stamp must come before the write so it is saved.
        /// </summary>
        public override void SaveJSON()
        {
            //Always update the amended at date as this is only used by mods and when modded every save is a change compared to basic version
            TrapsJSON.DataHeader.SetAmendedAt();
            _SaveJSON(ref TrapsJSON);
        }

        /// <summary>
        /// Only the first trap whose Category matches exactly is returned, and null comes back when
        /// there is none. Entries that share a category after the first are skipped.
        /// </summary>
        public DS_TrapsJSON.DS_TrapData GetTrapCategory(string _LookupCategory)
        {
            foreach (DS_TrapsJSON.DS_TrapData d in TrapsJSON.TrapData)
            {
                if (d.Category == _LookupCategory) { return d; }
            }

            return null;
        }

        #endregion
    }
}
