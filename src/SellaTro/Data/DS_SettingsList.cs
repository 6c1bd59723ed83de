/*
 * ScriptableObject wrapping the persisted settings, global mute and content size, through
 * BC_JSONLists. It loads and saves with no post-load action, and its empty upgrade override keeps
 * an existing settings file instead of replacing it from a bundle.
 */
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Settings data", menuName = "N3/Global Data/Settings")]
    public class DS_SettingsList : BC_JSONLists
    {
        // Collections
        public DS_SettingsJSON SettingsJSON = new DS_SettingsJSON();

        #region Methods

        public override void LoadJSON()
        {
            this._LoadJSON<DS_SettingsJSON>(ref this.SettingsJSON);
        }

        public override void SaveJSON()
        {
            this._SaveJSON<DS_SettingsJSON>(ref this.SettingsJSON);
        }

        protected override void UpgradeJSON(string _NewJSONText, DS_PackIndex.DS_PackIndexData _PackIndexItem = null)
        {
            //No upgrade
        }
        #endregion
    }
}
