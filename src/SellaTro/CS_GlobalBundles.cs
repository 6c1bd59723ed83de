/*
 * Keeps a static table of asset bundle entries keyed by bundle ID and fills it through coroutine
 * downloads. SyncBundles seeds unloaded entries from the saved bundle list. DownloadAssetBundle
 * can try the remote server, then falls back to the Unity cache; on success it writes the pack's
 * details into the bundle JSON, saves it and marks the entry loaded. UnloadAllLoadedBundles clears
 * each entry's bundle and flag but keeps the keys. The methods expect the global data and canvas
 * instances to exist already.
 */
using SellaTro.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace SellaTro
{
    public class CS_GlobalBundles : MonoBehaviour
    {
        //********************************** PUBLIC
        public static CS_GlobalBundles GlobalBundlesInstance = null;

        [SerializeField]
        public CS_DLCModule DLCModule = null;

        /// <summary>
        /// Static, so its entries are shared by every instance and outlive the component; keys are
        /// bundle IDs, the same values as the pack index IDs used by DownloadAssetBundle.
        /// </summary>
        public static Dictionary<string, AssetBundleReferences> LoadedAssetBundles = new Dictionary<string, AssetBundleReferences>();

        /// <summary>
        /// Adds an unloaded placeholder with no bundle for each bundle in the saved bundle JSON
        /// that has no entry yet; existing entries, loaded or not, stay as they are. The global
        /// data and its bundle JSON must be loaded first.
        /// </summary>
        public static void SyncBundles()
        {
            AssetBundleReferences _Reference;
            foreach (DS_BundlesJSON.DS_BundleData _BundleDataItem in CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData)
            {
                if (!LoadedAssetBundles.ContainsKey(_BundleDataItem.BundleID))
                {
                    _Reference = new AssetBundleReferences(_BundleDataItem.BundleID, null, false);
                    LoadedAssetBundles.Add(_BundleDataItem.BundleID, _Reference);
                }
            }
        }

        //********************************** OVERRIDE

        private void Awake()
        {
            // The first instance to wake becomes the shared one; any later copy destroys its own
            // GameObject.
            if (GlobalBundlesInstance == null)
            {
                GlobalBundlesInstance = this;
            }
            else if (GlobalBundlesInstance != this)
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
        }

        //********************************** CORE

        public IEnumerator DownloadAssetBundle(bool _TryRemote, DS_PackIndex.DS_PackIndexData _PackIndexItem)
        {
            // Runs as a coroutine. _IsLoaded ends true when a bundle was obtained or was already
            // loaded, and every later step keys off it.
            String _URL = "";
            AssetBundle _AssetBundle = null;
            Boolean _IsLoaded = false;
            AssetBundleReferences _AssetBundleReference;
            // The download is skipped only if the entry exists, is flagged loaded and its ID is
            // still in the JSON lookup; an entry just seeded by SyncBundles has IsLoaded false, so
            // it is fetched.
            if (LoadedAssetBundles.TryGetValue(_PackIndexItem.ID, out _AssetBundleReference))
            {
                if(CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.LookupBundleID.ContainsKey(_PackIndexItem.ID) &&
                   _AssetBundleReference.IsLoaded) //bundle json would be missing due to ERASING USER DATA
                {
                    _IsLoaded = true;
                }
            }

            //TRY ONLINE LOADING FIRST
            if (!_IsLoaded && _TryRemote)
            {
                _URL = String.Format("{0}{1}", CS_GlobalConst.__BUNDLE_ROOT__, _PackIndexItem.ID);

                //CHECK VERSION AVAILABILITY - STILL TRY TO LOAD BUNDLE
                bool _HasVersion = Caching.IsVersionCached(_URL, _PackIndexItem.Version);

                // The busy overlay is shown only when this version is not in the Unity cache, so a
                // real download is expected, and not while the global data load is running.
                if(!CS_GlobalData.GlobalDataInstance.DataIsLoading && !_HasVersion)
                {
                    CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowBusyRotator("Updating Bundle\n" + _PackIndexItem.Name + "\nPlease Be Patient", false);
                }

                // With a version number, Unity returns the cached copy when that version is stored
                // and otherwise downloads and caches it; a CRC of 0 skips the CRC check.
                using (UnityWebRequest _WebRequest = UnityWebRequestAssetBundle.GetAssetBundle(_URL, (UInt32)_PackIndexItem.Version, 0))
                {
                    yield return _WebRequest.SendWebRequest();

                    // A connection or protocol error logs, hides the overlay and ends the
                    // coroutine, so the cached branch below runs only when remote loading was not
                    // requested or returned no bundle.
                    if (_WebRequest.result == UnityWebRequest.Result.ConnectionError ||
                        _WebRequest.result == UnityWebRequest.Result.ProtocolError)
                    {
                        CS_DebugModule.Error(string.Format("Failed to load \"{0}\" AssetBundle!  Error: {1}", _URL, _WebRequest.error), false, false);
                        CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideBusyRotator();
                        yield break;
                    }
                    else
                    {
                        _AssetBundle = DownloadHandlerAssetBundle.GetContent(_WebRequest);

                        if (_AssetBundle != null)
                        {
                            //UPDATE DATA JSON
                            _IsLoaded = true;
                        }

                        if (!CS_GlobalData.GlobalDataInstance.DataIsLoading)
                        {
                            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideBusyRotator();
                        }
                    }
                }
            }

            //IF ONLINE FAILED, LOAD CACHED VERSION
            if (!_IsLoaded)
            {
                _URL = String.Format("{0}{1}", CS_GlobalConst.__BUNDLE_ROOT__, _PackIndexItem.ID);
                if (Caching.IsVersionCached(_URL, _PackIndexItem.Version))
                {
                    CS_DebugModule.Info("******************** Offline Version is cached: " + _PackIndexItem.ID, false, false);
                    using (UnityWebRequest _WebRequest = UnityWebRequestAssetBundle.GetAssetBundle(_URL, (UInt32)_PackIndexItem.Version, 0))
                    {
                        yield return _WebRequest.SendWebRequest();

                        if (_WebRequest.result == UnityWebRequest.Result.ConnectionError ||
                            _WebRequest.result == UnityWebRequest.Result.ProtocolError)
                        {
                            CS_DebugModule.Error(string.Format("Failed to load \"{0}\" AssetBundle!  Error: {1}", _URL, _WebRequest.error), false, false);
                            yield break;
                        }
                        else
                        {
                            _AssetBundle = DownloadHandlerAssetBundle.GetContent(_WebRequest);

                            if (_AssetBundle != null)
                            {
                                //UPDATE DATA JSON
                                _IsLoaded = true;
                            }
                        }
                    }
                }
                else
                {
                    // With no cached copy the coroutine ends with a warning, leaving the table and
                    // the JSON unchanged.
                    CS_DebugModule.Warning("******************** OFFLINE VERSION IS NOT CACHED and is UNAVAILABLE", false, false);
                    yield break;
                }
            }

            if (_IsLoaded)
            {
              // LookupBundleID maps a bundle ID to its index in BundleData. A new record is
              // appended and saved, then indexed at Count - 1: with three records before the add,
              // the new one sits at index 3.
              if (!CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.LookupBundleID.ContainsKey(_PackIndexItem.ID))
              {
                 //UPDATE bundle.json
                 DS_BundlesJSON.DS_BundleData _NewBundle = new DS_BundlesJSON.DS_BundleData();
                    _NewBundle.BundleID = _PackIndexItem.ID;
                    _NewBundle.FolderID = _PackIndexItem.FolderID;
                    _NewBundle.BundleName = _PackIndexItem.BundleName;
                    _NewBundle.BaseGameSetID = _PackIndexItem.BaseGameSetID;
                    _NewBundle.Name = _PackIndexItem.Name;
                    _NewBundle.Description = _PackIndexItem.Desc;
                    _NewBundle.InstalledVersion = _PackIndexItem.Version;
                    _NewBundle.Version = _PackIndexItem.Version;
                    CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData.Add(_NewBundle);
                    CS_GlobalData.GlobalDataInstance.BundlesData.SaveJSON();

                    CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.LookupBundleID.Add(_PackIndexItem.ID, CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData.Count - 1);
                    // A null FolderID is stored under a fixed placeholder key, and LookupFolderID
                    // keeps only the first bundle index recorded for each folder key.
                    String _FolderKey = _PackIndexItem.FolderID == null ? "____FRESH____" : _PackIndexItem.FolderID;
                    if (!CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.LookupFolderID.ContainsKey(_FolderKey))
                    {
                        CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.LookupFolderID.Add(_FolderKey, CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData.Count - 1);
                    }
                }
                else
                {
                    // An existing record has its details refreshed from the pack index and saved;
                    // only Version is updated here, not InstalledVersion.
                    Int32 _IDKey;
                    _IDKey = CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.LookupBundleID[_PackIndexItem.ID];
                    CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData[_IDKey].FolderID = _PackIndexItem.FolderID;
                    CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData[_IDKey].BundleName = _PackIndexItem.BundleName;
                    CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData[_IDKey].BaseGameSetID = _PackIndexItem.BaseGameSetID;
                    CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData[_IDKey].Name = _PackIndexItem.Name;
                    CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData[_IDKey].Description = _PackIndexItem.Desc;
                    CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData[_IDKey].Version = _PackIndexItem.Version;
                    CS_GlobalData.GlobalDataInstance.BundlesData.SaveJSON();
                }

                // When the bundle was already loaded no request ran and _AssetBundle is null, so
                // the stored bundle is kept and only the flag is set.
                if (LoadedAssetBundles.TryGetValue(_PackIndexItem.ID, out _AssetBundleReference))
                {
                    if (_AssetBundle != null)
                    {
                        _AssetBundleReference.LoadedAssetBundle = _AssetBundle;
                    }
                    _AssetBundleReference.IsLoaded = true;
                }
                else
                {
                    _AssetBundleReference = new AssetBundleReferences(_PackIndexItem.ID, _AssetBundle, true);
                    LoadedAssetBundles.Add(_PackIndexItem.ID, _AssetBundleReference);
                }
            }
            else
            {
                // Reached when the cached request succeeded but returned no bundle.
                CS_DebugModule.Error(string.Format("Failed to load \"{0}\" AssetBundle!", _URL), false, false);
            }
        }

        /// <summary>
        /// One entry of LoadedAssetBundles: the bundle ID, whether it counts as loaded, and the
        /// AssetBundle, which is null for a seeded placeholder.
        /// </summary>
        public class AssetBundleReferences
        {
            public string BundleID;
            public bool IsLoaded = false;
            public AssetBundle LoadedAssetBundle = null;

            public AssetBundleReferences(string _BundleID, AssetBundle _AssetBundle, bool _IsLoaded)
            {
                this.BundleID = _BundleID;
                this.LoadedAssetBundle = _AssetBundle;
                this.IsLoaded = _IsLoaded;
            }
        }

        /// <summary>
        /// Empties every entry but keeps all keys, so a later DownloadAssetBundle call loads them
        /// again.
        /// </summary>
        public IEnumerator UnloadAllLoadedBundles()
        {
            foreach (AssetBundleReferences _BundleReference in LoadedAssetBundles.Values)
            {
                if (_BundleReference.LoadedAssetBundle != null)
                {
                    // Unload(true) also destroys objects already loaded from the bundle.
                    _BundleReference.LoadedAssetBundle.Unload(true);
                    _BundleReference.LoadedAssetBundle = null;
                }

                if (_BundleReference.IsLoaded)
                {
                    _BundleReference.IsLoaded = false;
                }
            }
            // Also unloads any bundle not tracked in the table, destroying its loaded objects too;
            // the coroutine then waits one frame.
            AssetBundle.UnloadAllAssetBundles(true);
            yield return null;
        }
    }
}
