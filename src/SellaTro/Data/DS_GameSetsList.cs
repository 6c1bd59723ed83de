/*
 * ScriptableObject list of game sets stored in a JSON file through BC_JSONLists, plus helpers that
 * seed a game set's template folders from its asset bundle. Loading sorts entries by name before
 * the ID lookup is rebuilt, and saving stamps the amendment time in the header first.
 * CopyTemplateFiles makes sure the destination's subdirectories exist, then copies a fixed series
 * of JSON and PNG items one after another through CopyFromBundleToTemplates. That method finds the
 * bundle through the folder lookup in the global bundle list, loads it if needed, and writes each
 * asset under the templates path.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

using SellaTro.Utilities.FileIO;

namespace SellaTro.Data
{
    /// <summary>
    /// Registers the type under the N3 Global Data asset menu so instances can be created in the
    /// editor.
    /// </summary>
    [CreateAssetMenu(fileName = "New GameSets data", menuName = "N3/Global Data/GameSets")]
    public class DS_GameSetsList : BC_JSONLists
    {
        // Data
        public DS_GameSetsJSON GameSetsJSON = new DS_GameSetsJSON();


        #region Methods

        public override void LoadJSON()
        {
            // Sorting runs inside the after-load action, so the RebuildLookup that follows maps
            // IDs to sorted positions; sorting later would leave LookupID indexes stale.
            this._LoadJSON<DS_GameSetsJSON>(ref this.GameSetsJSON, () =>
            {
                // string.Compare is culture-sensitive, and a null Name sorts before any non-null
                // one.
                this.GameSetsJSON.GameSetData.Sort((x, y) => string.Compare(x.Name, y.Name));
            });
        }

        public override void SaveJSON()
        {
            // The amendment time is set before serialization so the written file carries it.
            this.GameSetsJSON.DataHeader.SetAmendedAt();
            this._SaveJSON<DS_GameSetsJSON>(ref this.GameSetsJSON);
        }
        #endregion

        #region Queries

        /// <summary>
        /// Checks if a game set exists in the local databse. 
        /// </summary>
        /// <param name="_GameSetID">Game set ID.</param>
        /// <returns></returns>
        public bool GameSetExists(string _GameSetID)
        {
            // check if exists
            bool bFound = false;
            // A linear scan of the list rather than LookupID, so the result does not depend on the
            // lookup having been rebuilt.
            for (int i = 0; i < this.GameSetsJSON.GameSetData.Count; i++)
            {
                if (_GameSetID == this.GameSetsJSON.GameSetData[i].ID)
                {
                    bFound = true;
                    break;
                }
            }
            return bFound;
        }
        #endregion

        /// <summary>
        /// Empty override: when CheckJSON upgrades this list, an existing file is left as it is
        /// instead of being replaced by the bundle copy.
        /// </summary>
        protected override void UpgradeJSON(string _NewJSONText, DS_PackIndex.DS_PackIndexData _PackIndexItem = null)
        {

        }

        /// <summary>
        /// Copies the basic template files from the asset bundle. 
        /// </summary>
        /// <param name="_GameSetID"></param>
        /// <param name="_DestinationID"></param>
        /// <returns></returns>
        public IEnumerator CopyTemplateFiles(string _GameSetID, string _DestinationID)
        {
            //Check the file hierarchy folders
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__, _DestinationID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__, _DestinationID));
            // Each subdirectory of the destination game set is created only when absent, so
            // repeated calls create nothing twice.
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_SPECTATOR__, _DestinationID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_SPECTATOR__, _DestinationID));
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_THEME__, _DestinationID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_THEME__, _DestinationID));
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_MONSTERS__, _DestinationID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_MONSTERS__, _DestinationID));
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_EQUIPMENT__, _DestinationID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_EQUIPMENT__, _DestinationID));
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_AUDIO__, _DestinationID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_AUDIO__, _DestinationID));
            
            //Copy basic files
            yield return this.CopyFromBundleToTemplates(_GameSetID, "CampaignAreas", _DestinationID, ".json");
            // Each copy, including its asynchronous asset load, finishes before the next starts,
            // because each one is yielded in turn.
            yield return this.CopyFromBundleToTemplates(_GameSetID, "CampaignChapters", _DestinationID, ".json");
            yield return this.CopyFromBundleToTemplates(_GameSetID, "CampaignElements", _DestinationID, ".json");
            yield return this.CopyFromBundleToTemplates(_GameSetID, "CampaignEncounters", _DestinationID, ".json");
            yield return this.CopyFromBundleToTemplates(_GameSetID, "CampaignLocations", _DestinationID, ".json");
            yield return this.CopyFromBundleToTemplates(_GameSetID, "CampaignLoot", _DestinationID, ".json");
            yield return this.CopyFromBundleToTemplates(_GameSetID, "CampaignNPCs", _DestinationID, ".json");
            yield return this.CopyFromBundleToTemplates(_GameSetID, "CampaignSingle", _DestinationID, ".json");
            // PNG items are loaded as Sprites and saved as image files; the extension argument
            // selects the branch in CopyFromBundleToTemplates.
            yield return this.CopyFromBundleToTemplates(_GameSetID, "newcampaignicon", _DestinationID, ".png");
            yield return this.CopyFromBundleToTemplates(_GameSetID, "newcharactericon", _DestinationID, ".png");
            yield return this.CopyFromBundleToTemplates(_GameSetID, "newcharacterjson", _DestinationID, ".json");
            yield return this.CopyFromBundleToTemplates(_GameSetID, "newcharacterthumbnail", _DestinationID, ".png");
            yield return this.CopyFromBundleToTemplates(_GameSetID, "newnpcicon", _DestinationID, ".png");
            yield return this.CopyFromBundleToTemplates(_GameSetID, "newnpcjson", _DestinationID, ".json");
            yield return this.CopyFromBundleToTemplates(_GameSetID, "newnpcthumbnail", _DestinationID, ".png");
        }

        /// <summary>
        /// Copies a file from the asset bundle.
        /// </summary>
        /// <param name="_GameSetID"></param>
        /// <param name="_BundleItem"></param>
        /// <param name="_DestinationID"></param>
        /// <param name="_DestinationExtension"></param>
        /// <returns></returns>
        public IEnumerator CopyFromBundleToTemplates(string _GameSetID, string _BundleItem, string _DestinationID, string _DestinationExtension)
        {
            //Check the file hierarchy folders
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__, _DestinationID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__, _DestinationID));
            // Repeats the directory checks so this method also works when called on its own.
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_SPECTATOR__, _DestinationID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_SPECTATOR__, _DestinationID));
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_THEME__, _DestinationID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_THEME__, _DestinationID));
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_MONSTERS__, _DestinationID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_MONSTERS__, _DestinationID));
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_EQUIPMENT__, _DestinationID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_EQUIPMENT__, _DestinationID));
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_AUDIO__, _DestinationID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_AUDIO__, _DestinationID));

            //Bundle is loaded?
            string BundleID;
            // _GameSetID is matched against FolderID, the owner ID stored in the bundle list, to
            // find the bundle ID. With no match the ID stays empty and nothing is copied.
            if (CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.LookupFolderID.ContainsKey(_GameSetID))
                BundleID = CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData[CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.LookupFolderID[_GameSetID]].BundleID;
            else
                BundleID = "";
            // Only bundles already registered in LoadedAssetBundles are used; an unregistered
            // bundle ID skips the copy without any error.
            if (!string.IsNullOrEmpty(BundleID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(BundleID))
            {
                // A registered entry whose bundle is not loaded yet is loaded first and waited
                // for.
                if (!string.IsNullOrEmpty(BundleID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(BundleID) && CS_GlobalBundles.LoadedAssetBundles[BundleID].LoadedAssetBundle == null)
                    yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(BundleID);

                // Extensions other than .json and .png copy nothing.
                if (_DestinationExtension == ".json")
                {
                    AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[BundleID].LoadedAssetBundle.LoadAssetAsync<TextAsset>(_BundleItem);
                    yield return _BundleRequest;
                    TextAsset _TextFile = _BundleRequest.asset as TextAsset;
                    // The destination is built by appending item name and extension to the
                    // templates format string before formatting it with _DestinationID, so item
                    // newnpcjson becomes newnpcjson.json in that game set's templates folder. A
                    // missing asset writes nothing.
                    if (_TextFile != null)
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + _BundleItem + _DestinationExtension, _DestinationID), _TextFile.text);
                }
                else if (_DestinationExtension == ".png")
                {
                    AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[BundleID].LoadedAssetBundle.LoadAssetAsync<Sprite>(_BundleItem);
                    yield return _BundleRequest;
                    // A missing asset, or one that is not a Sprite, gives null, and then no image
                    // is written.
                    Sprite _Sprite = _BundleRequest != null ? _BundleRequest.asset as Sprite : null;
                    if (_Sprite != null)
                        Utilities.ImageUtils.CS_UtilitiesImages.SaveImageToFile(_Sprite.texture, string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + _BundleItem + _DestinationExtension, _DestinationID));
                }
            }
        }

    }
}
