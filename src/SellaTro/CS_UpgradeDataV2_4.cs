/*
 * Runs a one-time file-system migration before data loads. It walks each game-set folder under the
 * JSON game-sets root and reads that folder's GameSetSingle.json. When the game set has a
 * BundleID, it deletes the folder's per-category JSON data files. It then makes sure the game
 * set's characters and campaigns folders exist and empties the campaigns folder, then yields a
 * frame, collects garbage and invokes the reboot callback.
 */
using System.Collections;

using UnityEngine.Events;

using SellaTro.Data;
using SellaTro.Utilities.FileIO;

namespace SellaTro
{
    /// <summary>
    /// THIS IS THE UPGRADE HISTORY
    /// THIS IS A SINGLE INSTANCE OF THAT HISTORY
    /// </summary>
    public class CS_UpgradeDataV2_4 : BC_UpgradeData
    {
        /// <summary>
        /// Coroutine override; the callback runs only after all deletions are finished, so the
        /// caller can restart with the migrated layout.
        /// </summary>
        protected override IEnumerator DoPreDataLoad_FileSystemUpdate(UnityAction _FinishedForceReboot)
        {
            // When the root folder is absent, no game set is touched, but the method still yields,
            // collects and invokes the callback.
            if (CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__JSON_GAMESETS_ROOT__))
            {
                DS_GameSetSingleJSON _CurrentGameSetSingle = null;
                
                if(!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__JSON_GAMESETS_ROOT__)) CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__JSON_GAMESETS_ROOT__);

                // Each returned entry is used directly as a path prefix, as in
                // "{entry}/GameSetSingle.json".
                foreach (string _GameSetFolderName in CS_UtilitiesFileIO.DirectoryGetAll(CS_GlobalConst.__JSON_GAMESETS_ROOT__))
                {
                    // A folder without GameSetSingle.json is skipped entirely, including the
                    // character and campaign folder setup below.
                    if(!CS_UtilitiesFileIO.FileExists($"{_GameSetFolderName}/GameSetSingle.json"))
                    {
                        continue;
                    }

                    // The parsed game set supplies the BundleID tested below and the ID used to
                    // build the characters and campaigns paths.
                    _CurrentGameSetSingle = UnityEngine.JsonUtility.FromJson<DS_GameSetSingleJSON>(CS_UtilitiesFileIO.FileReadAllText($"{_GameSetFolderName}/GameSetSingle.json"));

                    // Only game sets with a non-empty BundleID lose their data files; a null or
                    // empty BundleID leaves them in place.
                    if (!string.IsNullOrEmpty(_CurrentGameSetSingle.BundleID))
                    {
                        // Each delete is guarded by an existence check, so a game set missing some
                        // of these files is still handled.
                        if (CS_UtilitiesFileIO.FileExists($"{ _GameSetFolderName}/Backgrounds.json")) CS_UtilitiesFileIO.FileDelete($"{ _GameSetFolderName}/Backgrounds.json");
                        if (CS_UtilitiesFileIO.FileExists($"{ _GameSetFolderName}/Classes.json")) CS_UtilitiesFileIO.FileDelete($"{ _GameSetFolderName}/Classes.json");
                        if (CS_UtilitiesFileIO.FileExists($"{ _GameSetFolderName}/ClassSpells.json")) CS_UtilitiesFileIO.FileDelete($"{ _GameSetFolderName}/ClassSpells.json");
                        if (CS_UtilitiesFileIO.FileExists($"{ _GameSetFolderName}/Equipment.json")) CS_UtilitiesFileIO.FileDelete($"{ _GameSetFolderName}/Equipment.json");
                        if (CS_UtilitiesFileIO.FileExists($"{ _GameSetFolderName}/Schools.json")) CS_UtilitiesFileIO.FileDelete($"{ _GameSetFolderName}/Schools.json");
                        if (CS_UtilitiesFileIO.FileExists($"{ _GameSetFolderName}/Spells.json")) CS_UtilitiesFileIO.FileDelete($"{ _GameSetFolderName}/Spells.json");
                        if (CS_UtilitiesFileIO.FileExists($"{ _GameSetFolderName}/ClassEnhancements.json")) CS_UtilitiesFileIO.FileDelete($"{ _GameSetFolderName}/ClassEnhancements.json");
                        if (CS_UtilitiesFileIO.FileExists($"{ _GameSetFolderName}/Enhancements.json")) CS_UtilitiesFileIO.FileDelete($"{ _GameSetFolderName}/Enhancements.json");
                        if (CS_UtilitiesFileIO.FileExists($"{ _GameSetFolderName}/Campaigns.json")) CS_UtilitiesFileIO.FileDelete($"{ _GameSetFolderName}/Campaigns.json");
                        if (CS_UtilitiesFileIO.FileExists($"{ _GameSetFolderName}/ClassFeatures.json")) CS_UtilitiesFileIO.FileDelete($"{ _GameSetFolderName}/ClassFeatures.json");
                        if (CS_UtilitiesFileIO.FileExists($"{ _GameSetFolderName}/Feats.json")) CS_UtilitiesFileIO.FileDelete($"{ _GameSetFolderName}/Feats.json");
                        if (CS_UtilitiesFileIO.FileExists($"{ _GameSetFolderName}/Traits.json")) CS_UtilitiesFileIO.FileDelete($"{ _GameSetFolderName}/Traits.json");
                    }

                    // The path comes from formatting the constant with the game set's ID, so each
                    // ID gets its own characters folder.
                    if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _CurrentGameSetSingle.ID))) CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _CurrentGameSetSingle.ID));
                    if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, _CurrentGameSetSingle.ID))) CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, _CurrentGameSetSingle.ID));

                    // Every subfolder under the campaigns folder is removed recursively, so the
                    // folder is left empty but kept.
                    foreach(string _CampaignFolderName in CS_UtilitiesFileIO.DirectoryGetAll(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, _CurrentGameSetSingle.ID)))
                    {
                        //this will be a wipe of the cache entirely as it doesnt make sense to upgrade!
                        //because now the character dont know anything about campaigns so no way to link them back
                        CS_UtilitiesFileIO.DirectoryDelete(_CampaignFolderName, true);
                    }
                }
            }
            // Waits one frame before the garbage collection and the callback.
            yield return null;
            System.GC.Collect();
            // The null-conditional call lets callers pass no callback.
            _FinishedForceReboot?.Invoke();
        }
    }
}
