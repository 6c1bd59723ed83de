using System.Collections;

using SellaTro.Data;
using SellaTro.Utilities.FileIO;

namespace SellaTro
{
    /// <summary>
    /// THIS IS THE UPGRADE HISTORY
    /// THIS IS A SINGLE INSTANCE OF THAT HISTORY
    /// The fresh install, run instead of the upgrade steps while no data version is stored.
    /// </summary>
    public class CS_UpgradeDataV1 : BC_UpgradeData
    {
        /// <summary>
        /// Before the data loads, creates the game sets and themes folders, which start-up lists
        /// without creating them. After the root data has been filled from the fresh-install
        /// bundle, stores the current data version (the default of DS_VersionsJSON), so the new
        /// data is never taken through the older upgrade steps.
        /// </summary>
        internal IEnumerator InitialiseVersion1(bool _PreDataLoadUpgrade)
        {
            if (_PreDataLoadUpgrade)
            {
                CS_DebugModule.Info("<color=green>FRESH INSTALL</color> - CREATING DATA FOLDERS");
                if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__JSON_GAMESETS_ROOT__)) CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__JSON_GAMESETS_ROOT__);
                if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__JSON_THEMES_ROOT__)) CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__JSON_THEMES_ROOT__);
            }
            else
            {
                CS_GlobalData.GlobalDataInstance.VersionsData.VersionsJSON.DataVersion = new DS_VersionsJSON().DataVersion;
                CS_GlobalData.GlobalDataInstance.VersionsData.SaveJSON();
                CS_DebugModule.Info($"<color=green>FRESH INSTALL</color> - DATA VERSION {CS_GlobalData.GlobalDataInstance.VersionsData.VersionsJSON.DataVersion}");
            }

            yield return null;
        }
    }
}
