using System.Linq;
using UnityEngine;


namespace SellaTro.Data
{
    /// <summary>
    /// Bundle index asset; the index is built from PlayFab results, not seeded from a bundle.
    /// </summary>
    [CreateAssetMenu(fileName = "New Bundle data", menuName = "N3/Global Data/Bundle")]
    public class DS_BundlesList : BC_JSONLists
    {
        public DS_BundlesJSON BundlesJSON = new DS_BundlesJSON();

        public override void LoadJSON()
        {
            this._LoadJSON<DS_BundlesJSON>(ref this.BundlesJSON);
        }

        public override void SaveJSON()
        {
            this._SaveJSON<DS_BundlesJSON>(ref this.BundlesJSON);
        }

        #region Queries

        /// <summary>
        /// Checks if a asset bundle exists in the local bundle database. 
        /// </summary>
        /// <param name="_BundleIndex">Bundle ID.</param>
        /// <returns></returns>
        public bool BundleExists(string _BundleIndex)
        {
            // check if exists
            if (this.BundlesJSON.LookupBundleID.ContainsKey(_BundleIndex))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Gets asset bundle from the local bundle database. 
        /// </summary>
        /// <param name="_BundleIndex">Bundle ID.</param>
        /// <returns></returns>
        public DS_BundlesJSON.DS_BundleData GetBundle(string _BundleIndex)
        {
            // check if exists
            if (this.BundleExists(_BundleIndex))
                return this.BundlesJSON.BundleData[this.BundlesJSON.LookupBundleID[_BundleIndex]];
            else
                return null;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Upgrade is empty, so an existing bundle index survives a pack upgrade unchanged.
        /// </summary>
        protected override void UpgradeJSON(string _NewJSONText, DS_PackIndex.DS_PackIndexData _PackIndexItem = null)
        {
        }

        #endregion
    }
}
