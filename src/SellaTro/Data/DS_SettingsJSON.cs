using System;

namespace SellaTro.Data
{
    /// <summary>
    /// Encapsulates all settings.
    /// </summary>
    [Serializable]
    public class DS_SettingsJSON : I_JSONable
    {
        // Serialized Sound Settings
        public bool GlobalMute = false; // Does not overwrite settings it's just an emulation of 0 switch

        // Serialized Graphic Settings
        public int ContentSizeFitter = CS_GlobalCollections.sDEFAULTSIZE;

        /// <summary>
        /// Will be called after LoadJSON.
        /// </summary>
        public void RebuildLookup()
        {
        }
    }
}
