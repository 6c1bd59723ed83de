using UnityEngine;

namespace SellaTro.Data
{
    // -----------------------------------------------------------------------------
    // [Data] VersionsList : Collection of software versions
    // -----------------------------------------------------------------------------

    [CreateAssetMenu(fileName = "New Versions data", menuName = "N3/Global Data/Versions")]
    public class DS_VersionsList : BC_JSONLists
	{
        public DS_VersionsJSON VersionsJSON = new DS_VersionsJSON();

        /// <summary>
        /// Load and save go straight through the shared base helpers, with no amended timestamp set
        /// on save, unlike the campaign lists.
        /// </summary>
        public override void LoadJSON(){ _LoadJSON<DS_VersionsJSON>(ref VersionsJSON); }

        public override void SaveJSON(){ _SaveJSON<DS_VersionsJSON>(ref VersionsJSON); }

        // Does not need an override, but this is here in case
        protected override void UpgradeJSON(string _NewJSONText, DS_PackIndex.DS_PackIndexData _PackIndexItem = null) { }
    };
};
