/*
 * Abstract ScriptableObject base for data lists persisted as JSON files on disk. GetFilePath picks
 * a directory from FileType and caches both it and the full ResourceFile.json path in two
 * non-serialized fields. Several file types build that directory from the current game set and
 * campaign IDs in global game state, so each entry point calls GetFilePath first. CheckJSON
 * chooses between creating an empty local file, copying or upgrading from an asset bundle, and
 * loading the existing file. Subclasses implement LoadJSON and SaveJSON by passing their dataset
 * to _LoadJSON and _SaveJSON, which use JsonUtility and rebuild the dataset's lookups.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

using SellaTro.Utilities.FileIO;

namespace SellaTro.Data
{
    public abstract class BC_JSONLists : ScriptableObject
    {
        /// <summary>
        /// Resource name of the json file.
        /// </summary>
        [SerializeField] internal string ResourceFile = null;

        /// <summary>
        /// Root file patch for local path.
        /// </summary>
        [System.NonSerialized] protected string JSONFilePath;
        /// <summary>
        /// Full path of the JSON file; null until GetFilePath has run once.
        /// </summary>
        [System.NonSerialized] protected string JSONFilePathAndName = null;


        [Space]

        /// <summary>
        /// Selects the file type.
        /// </summary>
        [SerializeField] private CS_GlobalCollections.ENUM_FileType FileType = CS_GlobalCollections.ENUM_FileType.Unassigned;

        #region Abstract methods

        /// <summary>
        /// Loads JSON.
        /// </summary>
        public abstract void LoadJSON();

        /// <summary>
        /// Saves JSON.
        /// </summary>
        public abstract void SaveJSON();

        #endregion

        #region Utils

        /// <summary>
        /// Returns only the directory when _SetPathAndFilename is false, otherwise directory plus
        /// ResourceFile plus .json; both cached fields are set either way. Example: FileType
        /// GameSetFile formats __JSON_GAMESET__ with CurrentGameSetID, so changing the current game
        /// set changes which file later loads and saves touch.
        /// </summary>
        private string GetFilePath(bool _SetPathAndFilename = true)
        {
            string _JSONFilePath = "";
            // The game-set and campaign cases read CS_GlobalData's current IDs at call time, so
            // global game state must already be loaded before such lists resolve their path.
            switch (this.FileType)
            {
                case CS_GlobalCollections.ENUM_FileType.RootFile:
                    _JSONFilePath = CS_GlobalConst.__JSON_ROOT__;
                    break;
                case CS_GlobalCollections.ENUM_FileType.ThemeFile:
                    _JSONFilePath = CS_GlobalConst.__JSON_THEMES_ROOT__;
                    break;
                case CS_GlobalCollections.ENUM_FileType.GameSetFile:
                    _JSONFilePath = string.Format(CS_GlobalConst.__JSON_GAMESET__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
                    break;
                case CS_GlobalCollections.ENUM_FileType.CampaignFile:
                    _JSONFilePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
                    break;
                case CS_GlobalCollections.ENUM_FileType.CharacterFile:
                    _JSONFilePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
                    break;
                case CS_GlobalCollections.ENUM_FileType.NPC:
                    _JSONFilePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
                    break;
                case CS_GlobalCollections.ENUM_FileType.CampaignElementFile:
                    _JSONFilePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AREA_ELEMENTS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
                    break;
                case CS_GlobalCollections.ENUM_FileType.MoodFile:
                    _JSONFilePath = CS_GlobalConst.__JSON_MOODS_ROOT__;
                    break;
                case CS_GlobalCollections.ENUM_FileType.CustomFullPathFile:
                    _JSONFilePath = this.ResourceFile;
                    break;
                default:
                    _JSONFilePath = CS_GlobalConst.__JSON_ROOT__;
                    break;
            }
            this.JSONFilePath = _JSONFilePath;
            if (_SetPathAndFilename)
                _JSONFilePath = _JSONFilePath + string.Format("{0}{1}", this.ResourceFile, ".json");
            // The cached full path is built regardless of the flag, so
            // ResetOrUpgradeJSONFromBundle can call GetFilePath(false) and still write to
            // JSONFilePathAndName.
            this.JSONFilePathAndName = string.Format("{0}{1}{2}", this.JSONFilePath, this.ResourceFile, ".json");
            return _JSONFilePath;
        }

        public bool Exists()
        {
            // Refreshes the cached paths, because the current game set or campaign may have
            // changed since the last call.
            this.GetFilePath();

            return CS_UtilitiesFileIO.FileExists(this.JSONFilePathAndName);
        }

        #endregion

        /// <summary>
        /// A coroutine that ensures a file exists before loading. A missing file is written as the
        /// empty object "{}" in a directory created if needed, so LoadJSON then produces a dataset
        /// with default field values.
        /// </summary>
        public IEnumerator CheckLocalFileCreatedAndLoad()
        {
            this.GetFilePath();
            if (!CS_UtilitiesFileIO.FileExists(this.JSONFilePathAndName))
            {
                // Maake sure directory exists
                if (!CS_UtilitiesFileIO.DirectoryExists(this.JSONFilePath))
                    CS_UtilitiesFileIO.DirectoryCreate(this.JSONFilePath);

                CS_UtilitiesFileIO.FileWriteAllText(this.JSONFilePathAndName, "{}");
            }
            this.LoadJSON();
            // Yields one frame after the synchronous load so callers can chain this with yield
            // return.
            yield return null; }

        /// <summary>
        /// Branch order: with no bundle, a local file is created if needed and loaded. An existing
        /// file with _WeAreUpgrading goes through UpgradeJSON. A missing file, or _Overwrite, gets
        /// the bundle copy. Otherwise the existing file loads untouched. Upgrading wins over
        /// _Overwrite when the file exists.
        /// </summary>
        public IEnumerator CheckJSON(CS_GlobalBundles.AssetBundleReferences _AssetBundleReference, bool _Overwrite, bool _WeAreUpgrading = false, DS_PackIndex.DS_PackIndexData _PackIndexItem = null)
        {
            this.GetFilePath();
            if (_AssetBundleReference == null)
            {
                yield return this.CheckLocalFileCreatedAndLoad();
                yield break;
            }
            else if (CS_UtilitiesFileIO.FileExists(this.JSONFilePathAndName) && _WeAreUpgrading)
            {
                // LoadJSON runs only after the coroutine finishes, so it reads the upgraded or
                // copied text.
                yield return this.ResetOrUpgradeJSONFromBundle(_AssetBundleReference, true, _PackIndexItem);
                this.LoadJSON();
            }
            else if (!CS_UtilitiesFileIO.FileExists(this.JSONFilePathAndName) || _Overwrite)
            {
                yield return this.ResetOrUpgradeJSONFromBundle(_AssetBundleReference, false, _PackIndexItem);
                this.LoadJSON();
            }
            else
            {
                yield return null;
                this.LoadJSON();
            }
            yield break;
        }

        /// <summary>
        /// Loads a TextAsset named ResourceFile from the bundle. If the asset is missing, nothing
        /// is written, and the caller's LoadJSON then reads the file on disk or writes "{}" when
        /// there is none.
        /// </summary>
        private IEnumerator ResetOrUpgradeJSONFromBundle(CS_GlobalBundles.AssetBundleReferences _AssetBundleReference, bool _DoUpgrade, DS_PackIndex.DS_PackIndexData _PackIndexItem)
        {
            this.GetFilePath(false);
            AssetBundleRequest BundleRequest = _AssetBundleReference.LoadedAssetBundle.LoadAssetAsync<TextAsset>(this.ResourceFile);
            yield return (BundleRequest);
            TextAsset JSONMasterCopy = BundleRequest.asset as TextAsset;
            if (JSONMasterCopy != null)
            {
                if (!CS_UtilitiesFileIO.DirectoryExists(this.JSONFilePath))
                {
                    CS_UtilitiesFileIO.DirectoryCreate(this.JSONFilePath);
                    // A directory that did not exist cannot hold an earlier file to merge with, so
                    // the bundle text is written directly instead.
                    _DoUpgrade = false;
                }
                if (_DoUpgrade)
                {
                    // Subclasses decide how to merge; this base version just overwrites the file.
                    this.UpgradeJSON(JSONMasterCopy.text, _PackIndexItem);
                }
                else
                {
                    CS_UtilitiesFileIO.FileWriteAllText(this.JSONFilePathAndName, JSONMasterCopy.text);
                }
            }
            yield return null;
        }

        /// <summary>
        /// A missing file is written as "{}" and deserialized, giving T's field defaults, so a load
        /// never fails because the file is absent.
        /// </summary>
        protected void _LoadJSON<T>(ref T _Dataset) where T : I_JSONable
        {
            this.GetFilePath();
            string SaveFile;
            //Does the file exist or not?
            if (!CS_UtilitiesFileIO.FileExists(this.JSONFilePathAndName))
            {
                CS_UtilitiesFileIO.FileWriteAllText(this.JSONFilePathAndName, "{}");
                SaveFile = "{}";
            }
            else
            {
                SaveFile = CS_UtilitiesFileIO.FileReadAllText(this.JSONFilePathAndName);
            }
            // FromJson assigns a new instance to the caller's reference, so lookup dictionaries
            // must be rebuilt on that new object.
            _Dataset = JsonUtility.FromJson<T>(SaveFile);
            _Dataset.RebuildLookup();
        }

        /// <summary>
        /// Runs _ActionAfterLoad between deserialization and RebuildLookup, so any sorting done in
        /// the action shows in the lookup indexes. Passing _BuildLookupInAfterAction as true skips
        /// the rebuild and leaves it to the action.
        /// </summary>
        protected void _LoadJSON<T>(ref T _Dataset, UnityAction _ActionAfterLoad, bool _BuildLookupInAfterAction = false) where T : I_JSONable
        {
            this.GetFilePath();
            string SaveFile;
            //Does the file exist or not?
            if (!CS_UtilitiesFileIO.FileExists(this.JSONFilePathAndName))
            {
                CS_UtilitiesFileIO.FileWriteAllText(this.JSONFilePathAndName, "{}");
                SaveFile = "{}";
            }
            else
            {
                SaveFile = CS_UtilitiesFileIO.FileReadAllText(this.JSONFilePathAndName);
            }
            _Dataset = JsonUtility.FromJson<T>(SaveFile);
            //Hack to developer to sort lists here for UI and other stuff
            if (_ActionAfterLoad != null)
                _ActionAfterLoad.Invoke();
            if (!_BuildLookupInAfterAction)
                _Dataset.RebuildLookup();
        }

        /// <summary>
        /// Creates the directory when absent, then replaces the whole file with the serialized
        /// dataset.
        /// </summary>
        protected void _SaveJSON<T>(ref T _Dataset) where T : I_JSONable
        {
            this.GetFilePath();

            if (!CS_UtilitiesFileIO.DirectoryExists(this.JSONFilePath))
                CS_UtilitiesFileIO.DirectoryCreate(this.JSONFilePath);

            // Pretty-prints the JSON only when CS_Globals.SubMode is above the free submode
            // constant; otherwise the output is compact.
            string jsonString = JsonUtility.ToJson(_Dataset, CS_Globals.SubMode > CS_GlobalConst.___SUBMODE_FREE__);
            CS_UtilitiesFileIO.FileWriteAllText(this.JSONFilePathAndName, jsonString);
        }

        /// <summary>
        /// Gets curent path and filename.
        /// </summary>
        /// <returns></returns>
        public string GetCurentPathAndFileName(string _Filename)
        {
            // Uses the same FileType switch as GetFilePath but leaves the cached fields alone and
            // appends the given _Filename instead of ResourceFile. For example, "Areas" gives the
            // resolved directory plus "Areas.json".
            string _JSONFilePath = "";
            switch (this.FileType)
            {
                case CS_GlobalCollections.ENUM_FileType.RootFile:
                    _JSONFilePath = CS_GlobalConst.__JSON_ROOT__;
                    break;
                case CS_GlobalCollections.ENUM_FileType.ThemeFile:
                    _JSONFilePath = CS_GlobalConst.__JSON_THEMES_ROOT__;
                    break;
                case CS_GlobalCollections.ENUM_FileType.GameSetFile:
                    _JSONFilePath = string.Format(CS_GlobalConst.__JSON_GAMESET__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
                    break;
                case CS_GlobalCollections.ENUM_FileType.CampaignFile:
                    _JSONFilePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
                    break;
                case CS_GlobalCollections.ENUM_FileType.CharacterFile:
                    _JSONFilePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
                    break;
                case CS_GlobalCollections.ENUM_FileType.NPC:
                    _JSONFilePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
                    break;
                case CS_GlobalCollections.ENUM_FileType.CampaignElementFile:
                    _JSONFilePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AREA_ELEMENTS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
                    break;
                case CS_GlobalCollections.ENUM_FileType.MoodFile:
                    _JSONFilePath = CS_GlobalConst.__JSON_MOODS_ROOT__;
                    break;
                case CS_GlobalCollections.ENUM_FileType.CustomFullPathFile:
                    _JSONFilePath = this.ResourceFile;
                    break;
                default:
                    _JSONFilePath = CS_GlobalConst.__JSON_ROOT__;
                    break;
            }
            _JSONFilePath = string.Format("{0}{1}{2}", _JSONFilePath, _Filename, ".json");
            return _JSONFilePath;
        }

        /// <summary>
        /// The default upgrade replaces the file with the bundle text. JSONFilePathAndName must
        /// already be set, as ResetOrUpgradeJSONFromBundle does through GetFilePath(false).
        /// </summary>
        protected virtual void UpgradeJSON(string _NewJSONText, DS_PackIndex.DS_PackIndexData _PackIndexItem = null)
        {
            CS_UtilitiesFileIO.FileWriteAllText(this.JSONFilePathAndName, _NewJSONText);
        }

    }
}
