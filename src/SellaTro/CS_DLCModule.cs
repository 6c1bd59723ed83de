using SellaTro.Cloud;
using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static SellaTro.Data.DS_BundlesJSON;
using static SellaTro.Data.DS_PackIndex;
using static SellaTro.Data.DS_BundlePackIndex;

namespace SellaTro {
	public class CS_DLCModule : MonoBehaviour
	{
		//********************************************************************************
		//Properties
		//********************************************************************************
		public DS_PackIndex PackIndex = null;
		public DS_BundlePackIndex MoodPackIndex = null;
		public DS_BundlePackIndex ThemePackIndex = null;
		public DS_BundlePackIndex ContentPackIndex = null;
		//********************************************************************************
		//Events
		//********************************************************************************
		public void Awake()
		{
			//Initialise Lists
			PackIndex = new DS_PackIndex();
			MoodPackIndex = new DS_BundlePackIndex();
			ThemePackIndex = new DS_BundlePackIndex();
			ContentPackIndex = new DS_BundlePackIndex();
		}
		//********************************************************************************
		//Methods
		//********************************************************************************
		//Global lifecycle functions
		public IEnumerator DownloadPackIndex(bool _TryRemote)
		{
			//Get the PackIndex
			string _NewPath = "";
			// Stays false unless the server callback below sets it, so any server or
			// authentication failure falls through to the local copies.
			bool _IsLoaded = false;
			// Filled either from the freshly built server index or from a local file. It is parsed
			// only once _IsLoaded is true.
			string _BundleJSON = "";

			//Process
			if (_TryRemote)
			{
				//We want the records from the server or from local file if can't
				if (CS_GlobalNetworking.GlobalNetworkingInstance.IsCloudServerAccessible)
				{
					//We can get them straight from the server
					yield return new CS_PlayFabModule.WaitForAuthentication(
						(string)CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName,
						(string)CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginPassword,
					delegate (bool _Success, string _ReturnMessage) {
						// Success and failure are only logged here. The real gate is the
						// IsUserCloudAuthenticated check after the wait returns.
						if (_Success)
						{
							//Successful
							CS_DebugModule.Important(_ReturnMessage);
						}
						else
						{
							//Failed
							CS_DebugModule.Important(_ReturnMessage);
						}
					});

					//We've just authenticated against PlayFab, lets get our server bundle
					if (CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated)
					{
						//Set our new path
						_NewPath = "Server";

						//Get the server bundles and return data in a call back
						yield return new CS_PlayFabModule.WaitForGetBundles(
							delegate (bool _Success, string _Message, List<CS_PlayFabModule.BundleItem> _Bundles) {
								// On failure nothing is written and _IsLoaded stays false, so the
								// cached or bundled index is used instead.
								if (_Success)
								{
									CS_DebugModule.Info("PACK INDEX HEADER : HAS CONTENT");

									// A new index is built from scratch each time, so entries
									// missing from the server response disappear from the cache
									// too.
									DS_PackIndex _PackIndex = new DS_PackIndex();
									_PackIndex.PackIndexData = new List<DS_PackIndexData>();
									for (int x = 0; x < _Bundles.Count; x++) {
										// The entry whose lookup equals the pack index file name
										// is the index header. It supplies the name, version and
										// description and is not added as a pack.
										if (_Bundles[x].Lookup.Equals(CS_GlobalConst.__PACKINDEXFILE__, StringComparison.OrdinalIgnoreCase))
										{
											_PackIndex.PackIndexName = _Bundles[x].Name;
											_PackIndex.PackIndexVersion = _Bundles[x].Version;
											_PackIndex.PackIndexDescription = _Bundles[x].Desc;
										}
										else if (_Bundles[x].Lookup.Equals("FRESH-INSTALL", StringComparison.OrdinalIgnoreCase))
										{
											//Fresh Install
											DS_PackIndexData _Item = new DS_PackIndexData();
											// Fresh-install entries carry no Tags or
											// BaseGameSetID, unlike ordinary packs below.
											_Item.ID = _Bundles[x].ID;
											_Item.Version = _Bundles[x].Version;
											_Item.BundleName = _Bundles[x].BundleName;
											_Item.Status = _Bundles[x].Status;
											_Item.Preview = _Bundles[x].Preview;
											_Item.Name = _Bundles[x].Name;
											_Item.Desc = _Bundles[x].Desc;
											//NOTE! MAKE SURE FOLDER ID IS MATCHING HERE
											_Item.FolderID = "UGM_CORE_FRESH_INSTALL";
											// This FolderID must start with "UGM_CORE_" so that
											// CheckAndInstallBundle sends it to DownloadCore. It
											// must also match the FolderID written by
											// CreateBlankPackIndex.
											_PackIndex.PackIndexData.Add(_Item);
										}
										else
										{
											// For every other pack the server lookup becomes the
											// FolderID. Its prefix (ugm_gs_, ugm_cp_, ugm_mp_ and
											// so on) later decides which installer and remover
											// handle it.
											DS_PackIndexData _Item = new DS_PackIndexData();
											_Item.ID = _Bundles[x].ID;
											_Item.Tags = _Bundles[x].Tags;
											_Item.Version = _Bundles[x].Version;
											_Item.BundleName = _Bundles[x].BundleName;
											_Item.Status = _Bundles[x].Status;
											_Item.Preview = _Bundles[x].Preview;
											_Item.Name = _Bundles[x].Name;
											_Item.Desc = _Bundles[x].Desc;
											//NOTE! MAKE SURE FOLDER ID IS MATCHING HERE
											_Item.FolderID = _Bundles[x].Lookup;
											// Only campaign packs use BaseGameSetID.
											// DownloadCampaignPack uses it as the game set folder
											// the campaign installs under.
											_Item.BaseGameSetID = _Bundles[x].BaseGameSetID;

											//Add to our export
											_PackIndex.PackIndexData.Add(_Item);
										}
									}
									// The server index is serialised in the same shape as the
									// cached file, so both paths feed the same ParsePackIndex
									// call.
									_BundleJSON = JsonUtility.ToJson(_PackIndex);

									//Save File To Cache
									CS_UtilitiesFileIO.FileWriteAllText(CS_GlobalConst.__CACHE_ROOT__ + CS_GlobalConst.__PACKINDEXFILE__, _BundleJSON);

									//Actually we do have a valid set of data
									_IsLoaded = true;
								}
							}
						);
					}
				}
			}

			//Are we on the internet and was there no server info? OR We are not TRing the remote path Load local backup
			if (!_IsLoaded || !_TryRemote)
			{
				//Go local, check the cache first of all
				if (CS_UtilitiesFileIO.FileExists(CS_GlobalConst.__CACHE_ROOT__ + CS_GlobalConst.__PACKINDEXFILE__))
					_NewPath = CS_GlobalConst.__CACHE_ROOT__ + CS_GlobalConst.__PACKINDEXFILE__;
				else
					_NewPath = Application.streamingAssetsPath + "/" + CS_GlobalConst.__PACKINDEXFILE__;
				
				// Lookup order is the cache first, then the copy shipped in streaming assets. If
				// neither exists the coroutine stops before parsing.
				if (CS_UtilitiesFileIO.FileExists(_NewPath))
				{
					//Set our path and get our contents
					_BundleJSON = CS_UtilitiesFileIO.FileReadAllText(_NewPath);
					// This path also runs when _TryRemote is true but the server gave nothing. In
					// that case it overwrites whatever _NewPath held.
					_IsLoaded = true;
				}
				else
				{
					//Something is very wrong
					CS_DebugModule.Error("You are offline and the local Pack Index File cannot be found.");
					// Ends the coroutine. PackIndex keeps whatever it held before, which after
					// Awake is an empty index.
					yield break;
				}
			}

			//Do we have it loaded
			if (_IsLoaded)
			{
				//Save it and get the server version number
				ParsePackIndex(_BundleJSON);

				//Check for newer versions of the pack list as we may encounter a failed update
				if (CS_GlobalData.GlobalDataInstance.VersionsData.VersionsJSON.PackIndexVersion < PackIndex.PackIndexVersion)
				{
					//Store the new version, save the cache and apply an update
					CS_GlobalData.GlobalDataInstance.VersionsData.VersionsJSON.PackIndexVersion = PackIndex.PackIndexVersion;
					// Persisted straight away so the higher version survives a crash later in the
					// update.
					CS_GlobalData.GlobalDataInstance.VersionsData.SaveJSON();

					// Logged only when the version rose. Loading an unchanged index is silent
					// here.
					CS_DebugModule.Info(string.Format("DOWNLOADED PACK LIST v{0} \"{1}\" ({2})", PackIndex.PackIndexVersion, PackIndex.PackIndexName, PackIndex.PackIndexDescription));
				}
			}
			else
			{
				//Something is very wrong, raise an error
				CS_DebugModule.Error(string.Format("Failed to load \"{0}\" packindex File!", _NewPath));
				// The 0f argument is passed straight to the dialog. This branch is reached only if
				// _IsLoaded is false after the local step.
				CS_DialogModule.DialogController.DisplayInformationBox(_NewPath + " failed to load.", 0f);
				yield break;
			}
		}
		//-------
		public void CheckPackIndexVersions()
		{
			//Save Local versions
			foreach (DS_PackIndex.DS_PackIndexData _Item in PackIndex.PackIndexData)
			{
				//Try to find it
				if (CS_GlobalData.GlobalDataInstance.BundlesData.GetBundle(_Item.ID) != null)
				{
					// Copies the index version into the local bundle record.
					// GetNumberOfUpdatesAvailable compares this Version against InstalledVersion.
					// Packs with no local record are skipped, not created.
					CS_GlobalData.GlobalDataInstance.BundlesData.GetBundle(_Item.ID).Version = _Item.Version;
				}
			}
			// Saved once after the loop, even when no record changed.
			CS_GlobalData.GlobalDataInstance.BundlesData.SaveJSON();
		}
		//-------
		private void ParsePackIndex(string _JSONContents)
		{
			// Replaces the whole PackIndex object. Any reference held to the previous index keeps
			// the old data.
			PackIndex = JsonUtility.FromJson<DS_PackIndex>(_JSONContents);
			// LookupPackIndexID maps IDs to list positions and must be rebuilt after
			// deserialising, before any ContainsKey or indexer use.
			PackIndex.RebuildLookup();

			foreach (DS_PackIndex.DS_PackIndexData _Item in PackIndex.PackIndexData)
			{
				CS_DebugModule.ListItem(string.Format("AVAILABLE SUBSCRIPTION PACKS: \"{0}\" : {1} ({2})", _Item.Name, _Item.Desc, _Item.ID));
			}
		}
		/// <summary>
		/// Replaces MoodPackIndex with the bundle's own index and reports each preset, mood, music
		/// and SFX entry. Each entry updates the progress box under the given header.
		/// </summary>
		private void ParseMoodPackIndex(string _JSONContents, string _UpdateHeaderMessage)
		{
			// The other pack indexes share DS_BundlePackIndex, so the sections absent from a mood
			// index are simply left at their deserialised defaults.
			MoodPackIndex = JsonUtility.FromJson<DS_BundlePackIndex>(_JSONContents);
			MoodPackIndex.RebuildLookup();

			//Hardware Presets
			CS_DebugModule.Info("HARDWARE PRESET LIST");
			foreach (DS_HardwarePresetsData _Item in MoodPackIndex.HardwarePresetsData)
			{
				CS_DebugModule.ListItem(string.Format("HARDWARE PRESET: {0} - {1} Found", _Item.ID, _Item.Name));
				CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(_UpdateHeaderMessage, string.Format("HARDWARE PRESET: {0}", _Item.Name));
			}

			//Moods
			CS_DebugModule.Info("MOOD LIST");
			foreach (DS_MoodsData _Item in MoodPackIndex.MoodsData)
			{
				CS_DebugModule.ListItem(string.Format("MOOD: {0} - {1} Found", _Item.ID, _Item.Name));
				CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(_UpdateHeaderMessage, string.Format("MOOD Item: {0}", _Item.Name));
			}

			//Music
			CS_DebugModule.Info("MUSIC LIST");
			foreach (DS_MusicData _Item in MoodPackIndex.MusicData)
			{
				CS_DebugModule.ListItem(string.Format("MUSIC: {0} - {1} Found", _Item.ID, _Item.Name));
				CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(_UpdateHeaderMessage, string.Format("MUSIC Item: {0}", _Item.Name));
			}

			//SFX
			CS_DebugModule.Info("SFX LIST");
			foreach (DS_SFXData _Item in MoodPackIndex.SFXData)
			{
				CS_DebugModule.ListItem(string.Format("SFX: {0} - {1} Found", _Item.ID, _Item.Name));
				CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(_UpdateHeaderMessage, string.Format("SFX Item: {0}", _Item.Name));
			}
		}
		/// <summary>
		/// Theme packs reuse DS_BundlePackIndex but only read ImageData.
		/// </summary>
		private void ParseThemePackIndex(string _JSONContents, string _UpdateHeaderMessage)
		{
			//Just save me time here, recycle existing
			ThemePackIndex = JsonUtility.FromJson<DS_BundlePackIndex>(_JSONContents);
			ThemePackIndex.RebuildLookup();

			//Themes
			CS_DebugModule.Info("THEME IMAGE LIST");
			// Each image name only updates the progress box text. The box is not closed here.
			foreach (string _Item in ThemePackIndex.ImageData)
			{
				CS_DebugModule.ListItem(string.Format("THEME IMAGE: {0} Found", _Item));
				CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(_UpdateHeaderMessage, string.Format("THEME IMAGE: {0}", _Item));
			}
		}
		/// <summary>
		/// Content packs (living table, spectator content, toolkit) share this parser and read only
		/// ImageData.
		/// </summary>
		private void ParseContentPackIndex(string _JSONContents, string _UpdateHeaderMessage)
		{
			//Just save me time here, recycle existing
			ContentPackIndex = JsonUtility.FromJson<DS_BundlePackIndex>(_JSONContents);
			ContentPackIndex.RebuildLookup();

			//Sticker Content
			CS_DebugModule.Info("CONTENT IMAGE LIST");
			foreach (string _Item in ContentPackIndex.ImageData)
			{
				CS_DebugModule.ListItem(string.Format("CONTENT IMAGE: {0} Found", _Item));
				CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(_UpdateHeaderMessage, string.Format("CONTENT IMAGE: {0}", _Item));
			}
		}


		//Methods for Fresh Installs
		public DS_PackIndex.DS_PackIndexData CreateBlankPackIndex(bool _SaveToFile, bool _AlwaysOverwrite, ref bool _WeSavedANewFile)
		{
			//Create a local blank pack index to install with
			DS_PackIndex _PackIndex = new DS_PackIndex();
			// Builds an index holding only the fresh-install entry. It is written to the cache
			// only when _SaveToFile is set and no cached index exists or _AlwaysOverwrite is true.
			_PackIndex.PackIndexName = "Internal Pack Index";
			_PackIndex.PackIndexDescription = "Internal pack index created from fresh install.";
			// With version -1, any real server index (version 0 or higher) counts as newer in
			// DownloadPackIndex and replaces the stored version.
			_PackIndex.PackIndexVersion = -1;

			//Create our window of the index!
			DS_PackIndex.DS_PackIndexData _Item = new DS_PackIndex.DS_PackIndexData();
			// This ID is the key used by DownloadCleanDataPackage's lookup and by DownloadCore's
			// LoadedAssetBundles access. All three must stay identical.
			_Item.ID = "freshinstall/ugm_core_fresh_install";
			// Version -1 is below any installed version 0 or higher, so CheckAndInstallBundle sees
			// this entry as needing install when compared against a real record.
			_Item.Version = -1;
			_Item.BundleName = "ugm_core_fresh_install";
			_Item.Status = "A";
			_Item.Preview = "N";
			_Item.Name = "Fresh Install Data";
			_Item.Desc = "This is the Fresh Install Data that should only ever be loaded upon install or data cleardown.";
			//NOTE! FolderID Matters on the server here
			_Item.FolderID = "UGM_CORE_FRESH_INSTALL";
			// The list is created after the item is filled, so the returned _Item is the same
			// object stored in the index.
			_PackIndex.PackIndexData = new List<DS_PackIndex.DS_PackIndexData>();
			_PackIndex.PackIndexData.Add(_Item);

			// Without _SaveToFile the index is only built in memory and _WeSavedANewFile is left
			// untouched.
			if (_SaveToFile)
			{
				//Create directory if needed
				if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__CACHE_ROOT__))
					CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__CACHE_ROOT__);

				//Save File To Cache
				if ((!CS_UtilitiesFileIO.FileExists(CS_GlobalConst.__CACHE_ROOT__ + CS_GlobalConst.__PACKINDEXFILE__)) || _AlwaysOverwrite)
				{
					// The second argument asks for compact JSON. _WeSavedANewFile is only ever set
					// to true, never reset, so the caller must start it as false.
					CS_UtilitiesFileIO.FileWriteAllText(CS_GlobalConst.__CACHE_ROOT__ + CS_GlobalConst.__PACKINDEXFILE__, JsonUtility.ToJson(_PackIndex, false));
					_WeSavedANewFile = true;
				}
			}

			//Return index item of the pack
			return _Item;
		}
		//NOTE! Because we are "faking" the awaiting process, we are just letting the normal process happen but will change the CS_DownloadManager prompt saying finished
		public IEnumerator DownloadCleanDataPackage(bool _CleanInstall)
		{
			//Load or create it
			yield return CS_GlobalData.GlobalDataInstance.BundlesData.CheckLocalFileCreatedAndLoad();

			//Do we force clean install
			if (_CleanInstall)
			{
				//Clear out our local bundleindex
				CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData.Clear();
				// The list and both lookups are cleared together. Clearing only the list would
				// leave lookups pointing at positions that no longer exist.
				CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.LookupBundleID.Clear();
				CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.LookupFolderID.Clear();

				//Create the entries the fresh install needs
				bool _WeUpdated = false;
				// The false argument keeps an existing cached index. A clean install only writes
				// the blank index when no cache exists. The returned item is used either way.
				DS_PackIndex.DS_PackIndexData _PackIndexItem = CreateBlankPackIndex(true, false, ref _WeUpdated);

				//Update our bundle
				yield return CS_GlobalBundles.GlobalBundlesInstance.DownloadAssetBundle(CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer, _PackIndexItem);    //LOCAL or CLOUD
			}
			else
			{
				//Let the system do its normal process
				yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.DownloadPackIndex(CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer);

				//Now we have the packindex, iterate through bundles and load
				yield return CS_GlobalBundles.GlobalBundlesInstance.DownloadAssetBundle(
					CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer,      //LOCAL or CLOUD
					PackIndex.PackIndexData[PackIndex.LookupPackIndexID["freshinstall/ugm_core_fresh_install"]]
				);
			}
		}
		//-------
		public IEnumerator JustLoadTheAssetBundle(string _BundleID)
		{
			//Now we have the packindex, iterate through bundles and load
			if (PackIndex.LookupPackIndexID.ContainsKey(_BundleID))
				yield return CS_GlobalBundles.GlobalBundlesInstance.DownloadAssetBundle(
					CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer,      //LOCAL or CLOUD
					PackIndex.PackIndexData[PackIndex.LookupPackIndexID[_BundleID]]
				);
			else
				yield return null;
		}
		//-------
		public int GetNumberOfUpdatesAvailable()
		{
			// Counts packs whose known Version is ahead of InstalledVersion. The counted values
			// come from CheckPackIndexVersions. Example: Version 3 with InstalledVersion 2 counts
			// as one update.
			int _UpdatesCount = 0;

			//Iterate through the local versions of each bundle we have
			foreach (DS_BundlesJSON.DS_BundleData _Bundle in CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData)
			{
				// Bundles no longer listed in the current pack index are never counted, whatever
				// their versions.
				if (PackIndex.LookupPackIndexID.ContainsKey(_Bundle.BundleID))
				{
					if (_Bundle.Version > _Bundle.InstalledVersion)
					{
						_UpdatesCount++;
					}
				}
			}

			//Return result
			return _UpdatesCount;
		}
		//-------
		//This function will look at the incoming index file (ugm_gs_waterfallorchestra.unity3d) and do a match on the correct entry in our packindex file
		public IEnumerator CheckAndInstallBundle(string _IndexCheck, bool DoUpdateOnly = false)
		{
			//We can't update something that hasn't been installed
			if (PackIndex.PackIndexData.Count > 0)
			{
				DS_PackIndex.DS_PackIndexData _TestIndex = null;

				//Extract the random name from the folderid (e.g. GameSets/UGM_WaterfallOrchestra/ugm_gs_waterfallorchestra.unity3d) and match folder entries
				CS_DebugModule.ListItem(string.Format("FIND {0} IN PACKINDEX...", _IndexCheck));
				// _IndexCheck must be the pack ID as it appears in the index, not the FolderID.
				if (PackIndex.LookupPackIndexID.ContainsKey(_IndexCheck))
				{
					//Found the entry we are looking for
					_TestIndex = (PackIndex.PackIndexData[(PackIndex.LookupPackIndexID[_IndexCheck])]);
					DS_BundlesJSON.DS_BundleData _BundleData = CS_GlobalData.GlobalDataInstance.BundlesData.GetBundle(_IndexCheck);

					//Do we already have an asset?
					if ((_BundleData == null) || (_BundleData.InstalledVersion < _TestIndex.Version))
					{
						CS_DebugModule.Important(string.Format("VERSION CHECK COMPLETED (WE NEED TO UPDATE {0})", _IndexCheck));

						//Notify we are going to update, need to unload assets before download
						yield return CS_GlobalBundles.GlobalBundlesInstance.UnloadAllLoadedBundles();

						//Lets clear everything out first
						Caching.ClearAllCachedVersions(_TestIndex.BundleName);

						//Save ourselves some if statements here, could we go to this directly, so why didnt we already
						if (_TestIndex.FolderID.StartsWith("UGM_CORE_")) //Core
							yield return DownloadCore(_TestIndex);
						else if (_TestIndex.FolderID.StartsWith("ugm_gs_", StringComparison.OrdinalIgnoreCase)) //Game Set
							yield return DownloadGameSet(_TestIndex, DoUpdateOnly, string.Format("Parsing {0} GameSet Bundle", _TestIndex.Name));
						else if (_TestIndex.FolderID.StartsWith("ugm_cp_", StringComparison.OrdinalIgnoreCase)) //CampaignPack
							yield return DownloadCampaignPack(_TestIndex, DoUpdateOnly, string.Format("Parsing {0} Campaign Bundle", _TestIndex.Name));
						else if (_TestIndex.FolderID.StartsWith("ugm_mp_", StringComparison.OrdinalIgnoreCase)) //MoodPack
							yield return DownloadMoodPack(_TestIndex, string.Format("Parsing {0} Mood Bundle", _TestIndex.Name));
						else if (_TestIndex.FolderID.StartsWith("ugm_tp_", StringComparison.OrdinalIgnoreCase)) //ThemePack
							yield return DownloadThemePack(_TestIndex, string.Format("Parsing {0} Theme Bundle", _TestIndex.Name));
						else if (_TestIndex.FolderID.StartsWith("ugm_lt_", StringComparison.OrdinalIgnoreCase)) //LivingTable
							yield return DownloadContentPack(_TestIndex, string.Format("Parsing {0} Living Table Bundle", _TestIndex.Name));
						else if (_TestIndex.FolderID.StartsWith("ugm_sc_", StringComparison.OrdinalIgnoreCase)) //SpectatorContent
							yield return DownloadContentPack(_TestIndex, string.Format("Parsing {0} Spectator Content Bundle", _TestIndex.Name));
						else if (_TestIndex.FolderID.StartsWith("ugm_tk_", StringComparison.OrdinalIgnoreCase)) //Toolkit
							yield return DownloadContentPack(_TestIndex, string.Format("Parsing {0} Toolkit Bundle", _TestIndex.Name));

						//Update our internal database to remember the version number
						CS_GlobalData.GlobalDataInstance.BundlesData.GetBundle(_IndexCheck).InstalledVersion = _TestIndex.Version;
						// The version is saved after the installer finishes. A crash during
						// install leaves the old version, so the pack is retried next time.
						CS_GlobalData.GlobalDataInstance.BundlesData.SaveJSON();
					}
				}
				else
				{
					//Something is very wrong, the packindex needs updating from the server
					CS_DebugModule.Error(string.Format("{0} NOT FOUND IN PACKINDEX", _IndexCheck));
				}
			}
		}
		//-------
		public IEnumerator DownloadCore(DS_PackIndex.DS_PackIndexData _PackIndexItem)
		{
			// Installs the fresh-install bundle into the root resource files. The
			// LoadedAssetBundles key is fixed, so this only fits the fresh-install entry.
			CS_DebugModule.Info(string.Format("DOWNLOAD {0} ({1}) TO LOCAL...", _PackIndexItem.ID, _PackIndexItem.Name));
			yield return CS_GlobalBundles.GlobalBundlesInstance.DownloadAssetBundle(
				CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer,          //LOCAL or CLOUD
				_PackIndexItem
			);
			CS_DebugModule.Info(string.Format("DOWNLOADED {0} ({1})", _PackIndexItem.ID, _PackIndexItem.Name));

			//Done, lets distribute - This is just the fresh install files
			CS_DebugModule.Info(string.Format("INSTALLING {0} ({1}) TO DATABASE...", _PackIndexItem.ID, _PackIndexItem.Name));
			// The true argument is passed through to the install step; its meaning lies with
			// CheckAndUpdateAssetFromBundle.
			yield return CS_GlobalData.GlobalDataInstance.CheckAndUpdateAssetFromBundle(
				_PackIndexItem,
				CS_GlobalData.GlobalDataInstance.ResourceRootFiles,
				CS_GlobalBundles.LoadedAssetBundles["freshinstall/ugm_core_fresh_install"],
				true
			);
			CS_DebugModule.Info(string.Format("INSTALLED {0} ({1})", _PackIndexItem.ID, _PackIndexItem.Name));

			//Cleardown Local Files
			StartCoroutine(CS_GlobalBundles.GlobalBundlesInstance.UnloadAllLoadedBundles());
		}

		/// <summary>
		/// Installs or updates a game set. It then checks each char_ file, writes the licence if
		/// present and reindexes game sets and campaigns.
		/// </summary>
		public IEnumerator DownloadGameSet(DS_PackIndex.DS_PackIndexData _PackIndexItem, bool DoUpdateOnly, string _UpdateHeaderMessage)
		{
			//We have downloaded already, firstly add the structure for our expected files
			//NOTE! We need to set the GameSet ID here as we are about to load new textures and alike (in the resource manager)
			CS_DebugModule.Info(string.Format("DOWNLOAD {0} ({1}) TO LOCAL...", _PackIndexItem.ID, _PackIndexItem.Name));
			// Must be set before the bundle is downloaded and unpacked, because the resource step
			// and the licence path below both read CurrentGameSetID.
			CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID = _PackIndexItem.FolderID;
			yield return CS_GlobalData.GlobalDataInstance.BundlesData.CheckLocalFileCreatedAndLoad();

			yield return CS_GlobalBundles.GlobalBundlesInstance.DownloadAssetBundle(
				CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer,          //LOCAL or CLOUD
				_PackIndexItem
			);
			CS_DebugModule.Info(string.Format("DOWNLOADED {0} ({1})", _PackIndexItem.ID, _PackIndexItem.Name));

			//Done, lets distribute - Do we update or download first
			CS_DebugModule.Info(string.Format("{0} {1} ({2}) TO DATABASE...", (DoUpdateOnly ? "UPDATING" : "INSTALLING"), _PackIndexItem.ID, _PackIndexItem.Name));
			// Update merges into existing files. Otherwise the game set files are reloaded from
			// the bundle.
			if (DoUpdateOnly)
				yield return CS_GlobalData.GlobalDataInstance.CheckAndUpdateAssetFromBundle(
					_PackIndexItem,
					CS_GlobalData.GlobalDataInstance.ResourceGameSetFiles,
					CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID],
					true
				);
			else
				yield return CS_GlobalData.GlobalDataInstance.CheckAndReloadAssetFromBundle(
					CS_GlobalData.GlobalDataInstance.ResourceGameSetFiles,
					CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID],
					true
				);
			CS_DebugModule.Info(string.Format("{0} {1} ({2})", (DoUpdateOnly ? "UPDATED" : "INSTALLED"), _PackIndexItem.ID, _PackIndexItem.Name));

			//Now lets verify each file in character, this is to construct dependencies etc. correctly
			AssetBundleRequest _AssetLoadRequest = CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID].LoadedAssetBundle.LoadAllAssetsAsync<TextAsset>();
			yield return _AssetLoadRequest;

			//Now we need to iterate each json file
			foreach (string _TextItem in CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID].LoadedAssetBundle.GetAllAssetNames())
			{
				//Load it and save it
				if (CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem).StartsWith("char_", StringComparison.OrdinalIgnoreCase))
				{
					//It's a character JSON File
					CS_DebugModule.ListItem(string.Format("Character Item: {0}", CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem)));
					CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(_UpdateHeaderMessage, string.Format("Character Item: {0}", CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem)));
					// ResourceFile is shared state on CharacterSingleData and must be set before
					// each CheckJSON. This is why the loop waits on each file in turn.
					CS_GlobalData.GlobalDataInstance.CharacterSingleData.ResourceFile = CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem);
					yield return CS_GlobalData.GlobalDataInstance.CharacterSingleData.CheckJSON(CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID], true, DoUpdateOnly, _PackIndexItem);
				}
			}

			// The licence is optional. A bundle without a "license" text asset leaves any earlier
			// licence file as it was.
			AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID].LoadedAssetBundle.LoadAssetAsync<TextAsset>("license");
			yield return _BundleRequest;
			TextAsset _LicenceFile = _BundleRequest.asset as TextAsset;
			if (_LicenceFile != null)
			{
				//Write it out
				if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)))
					CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID));
				// The licence path is built from CurrentGameSetID, so it lands in the folder set
				// at the start of this method.
				CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET_LICENSE__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID), _LicenceFile.text);
			}

			//Reindex the database to add in our new counts
			yield return CS_UtilitiesModule.ReindexGameSetAndCharacterFileSystem();
			// Campaigns are reindexed after game sets, which keeps the campaign counts tied to the
			// current game set list.
			yield return CS_UtilitiesModule.ReindexCampaignFileSystem();

			//Cleardown Local Files
			StartCoroutine(CS_GlobalBundles.GlobalBundlesInstance.UnloadAllLoadedBundles());
		}

		/// <summary>
		/// Installs or updates a campaign under its base game set. It checks each npc_, ae_, enc_
		/// and loot_ file, writes the licence and reindexes campaigns.
		/// </summary>
		public IEnumerator DownloadCampaignPack(DS_PackIndex.DS_PackIndexData _PackIndexItem, bool _DoUpdateOnly, string _UpdateHeaderMessage)
		{
			//We have downloaded already, firstly add the structure for our expected files
			//NOTE! We need to set the GameSet ID and CampaignID here as we are about to load new textures and alike (in the resource manager)!
			CS_DebugModule.Info(string.Format("DOWNLOAD {0} ({1}) TO LOCAL...", _PackIndexItem.ID, _PackIndexItem.Name));
			// The campaign is placed under the game set named by BaseGameSetID. Both IDs must be
			// set before the download, because the resource step and licence paths use them.
			CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID = _PackIndexItem.BaseGameSetID;
			CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID = _PackIndexItem.FolderID;
			yield return CS_GlobalData.GlobalDataInstance.BundlesData.CheckLocalFileCreatedAndLoad();

			yield return CS_GlobalBundles.GlobalBundlesInstance.DownloadAssetBundle(
				CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer,          //LOCAL or CLOUD
				_PackIndexItem
			);
			CS_DebugModule.Info(string.Format("DOWNLOADED {0} ({1})", _PackIndexItem.ID, _PackIndexItem.Name));

			//Done, lets distribute - Do we update or download first
			CS_DebugModule.Info(string.Format("{0} {1} ({2}) TO DATABASE...", (_DoUpdateOnly ? "UPDATING" : "INSTALLING"), _PackIndexItem.ID, _PackIndexItem.Name));
			if (_DoUpdateOnly)
				yield return CS_GlobalData.GlobalDataInstance.CheckAndUpdateAssetFromBundle(
					_PackIndexItem,
					CS_GlobalData.GlobalDataInstance.ResourceCampaignFiles,
					CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID],
					true
				);
			else
				yield return CS_GlobalData.GlobalDataInstance.CheckAndReloadAssetFromBundle(
					CS_GlobalData.GlobalDataInstance.ResourceCampaignFiles,
					CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID],
					true
				);
			CS_DebugModule.Info(string.Format("{0} {1} ({2})", (_DoUpdateOnly ? "UPDATED" : "INSTALLED"), _PackIndexItem.ID, _PackIndexItem.Name));

			//Now lets verify each file in character, this is to construct dependencies etc. correctly
			AssetBundleRequest _AssetLoadRequest = CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID].LoadedAssetBundle.LoadAllAssetsAsync<TextAsset>();
			yield return _AssetLoadRequest;

			//Now we need to iterate each json file
			foreach (string _TextItem in CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID].LoadedAssetBundle.GetAllAssetNames())
			{
				//Load it and save it
				if (CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem).StartsWith("npc_", StringComparison.OrdinalIgnoreCase))
				{
					//It's a character JSON File
					CS_DebugModule.ListItem(string.Format("NPC Item: {0}", CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem)));
					CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(_UpdateHeaderMessage, string.Format("NPC Item: {0}", CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem)));
					// As with characters, the shared ResourceFile must be set before each
					// CheckJSON. Files with any other prefix are skipped.
					CS_GlobalData.GlobalDataInstance.NPCSingleData.ResourceFile = CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem);
					yield return CS_GlobalData.GlobalDataInstance.NPCSingleData.CheckJSON(CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID], true, _DoUpdateOnly, _PackIndexItem);
				}
				else if (CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem).StartsWith("ae_", StringComparison.OrdinalIgnoreCase))
				{
					//It's a campaign element
					CS_DebugModule.ListItem(string.Format("AREA ELEMENT Item: {0}", CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem)));
					CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(_UpdateHeaderMessage, string.Format("AREA ELEMENT Item: {0}", CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem)));
					CS_GlobalData.GlobalDataInstance.CampaignElementsData.ResourceFile = CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem);
					yield return CS_GlobalData.GlobalDataInstance.CampaignElementsData.CheckJSON(CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID], true, _DoUpdateOnly, _PackIndexItem);
				}
				else if (CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem).StartsWith("enc_", StringComparison.OrdinalIgnoreCase))
				{
					//It's a campaign encounter
					CS_DebugModule.ListItem(string.Format("AREA ENCOUNTER Item: {0}", CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem)));
					CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(_UpdateHeaderMessage, string.Format("AREA ENCOUNTER Item: {0}", CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem)));
					CS_GlobalData.GlobalDataInstance.CampaignEncountersData.ResourceFile = CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem);
					yield return CS_GlobalData.GlobalDataInstance.CampaignEncountersData.CheckJSON(CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID], true, _DoUpdateOnly, _PackIndexItem);
				}
				else if (CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem).StartsWith("loot_", StringComparison.OrdinalIgnoreCase))
				{
					//It's a campaign loot
					CS_DebugModule.ListItem(string.Format("AREA LOOT Item: {0}", CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem)));
					CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(_UpdateHeaderMessage, string.Format("AREA LOOT Item: {0}", CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem)));
					CS_GlobalData.GlobalDataInstance.CampaignLootData.ResourceFile = CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_TextItem);
					yield return CS_GlobalData.GlobalDataInstance.CampaignLootData.CheckJSON(CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID], true, _DoUpdateOnly, _PackIndexItem);
				}
			}

			AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID].LoadedAssetBundle.LoadAssetAsync<TextAsset>("license");
			yield return _BundleRequest;
			TextAsset _LicenceFile = _BundleRequest.asset as TextAsset;
			if (_LicenceFile != null)
			{
				//Write it out
				if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID)))
					CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID));
				// The licence path uses both the game set ID and the campaign ID set at the top.
				CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_LICENSE__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID), _LicenceFile.text);
			}

			//Reindex the database to add in our new counts
			yield return CS_UtilitiesModule.ReindexCampaignFileSystem();

			//Cleardown Local Files
			StartCoroutine(CS_GlobalBundles.GlobalBundlesInstance.UnloadAllLoadedBundles());
		}

		/// <summary>
		/// Theme packs are always installed in full. There is no update-only path, and this method
		/// is called only after CheckAndInstallBundle has cleared the cache.
		/// </summary>
		public IEnumerator DownloadThemePack(DS_PackIndex.DS_PackIndexData _PackIndexItem, string _UpdateHeaderMessage)
		{
			//We have downloaded already, firstly add the structure for our expected files
			CS_DebugModule.Info(string.Format("DOWNLOAD {0} ({1}) TO LOCAL...", _PackIndexItem.ID, _PackIndexItem.Name));

			yield return CS_GlobalBundles.GlobalBundlesInstance.DownloadAssetBundle(
				CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer,          //LOCAL or CLOUD
				_PackIndexItem
			);
			CS_DebugModule.Info(string.Format("DOWNLOADED {0} ({1})", _PackIndexItem.ID, _PackIndexItem.Name));

			//Done, lets distribute - Do we update or download first
			CS_DebugModule.Info(string.Format("INSTALLING {0} ({1}) TO DATABASE...", _PackIndexItem.ID, _PackIndexItem.Name));

			// FolderID becomes the folder name, so removal must use the same FolderID to find it.
			string _RootThemeFolder = string.Format(CS_GlobalConst.__JSON_THEMEPACK__, (_PackIndexItem.FolderID));
			if (!CS_UtilitiesFileIO.DirectoryExists(_RootThemeFolder))
				CS_UtilitiesFileIO.DirectoryCreate(_RootThemeFolder);

			//We can just load the packindex out of here which should have the list of images / sounds etc. to download and withhold
			AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID].LoadedAssetBundle.LoadAssetAsync<TextAsset>("bundleindex");
			yield return _BundleRequest;
			TextAsset _ThemeIndexFile = _BundleRequest.asset as TextAsset;
			if (_ThemeIndexFile != null)
			{
				// The "bundleindex" text asset is optional. Without it ThemePackIndex keeps its
				// previous contents.
				ParseThemePackIndex(_ThemeIndexFile.text, _UpdateHeaderMessage);
			}
			CS_DebugModule.Info(string.Format("INSTALLED {0} ({1})", _PackIndexItem.ID, _PackIndexItem.Name));

			_BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID].LoadedAssetBundle.LoadAssetAsync<TextAsset>("license");
			yield return _BundleRequest;
			TextAsset _LicenceFile = _BundleRequest.asset as TextAsset;
			if (_LicenceFile != null)
			{
				//Write it out
				CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_THEMEPACK_LICENSE__, (_PackIndexItem.FolderID)), _LicenceFile.text);
			}

			//Reindex the database to add in our new counts
			yield return CS_UtilitiesModule.ReindexThemePacksFileSystem();

			//Cleardown Local Files
			StartCoroutine(CS_GlobalBundles.GlobalBundlesInstance.UnloadAllLoadedBundles());
		}

		/// <summary>
		/// Shared by living table, spectator content and toolkit packs. All of them install into
		/// the content pack folder keyed by FolderID.
		/// </summary>
		public IEnumerator DownloadContentPack(DS_PackIndex.DS_PackIndexData _PackIndexItem, string _UpdateHeaderMessage)
		{
			//We have downloaded already, firstly add the structure for our expected files
			CS_DebugModule.Info(string.Format("DOWNLOAD {0} ({1}) TO LOCAL...", _PackIndexItem.ID, _PackIndexItem.Name));

			yield return CS_GlobalBundles.GlobalBundlesInstance.DownloadAssetBundle(
				CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer,          //LOCAL or CLOUD
				_PackIndexItem
			);
			CS_DebugModule.Info(string.Format("DOWNLOADED {0} ({1})", _PackIndexItem.ID, _PackIndexItem.Name));

			//Done, lets distribute - Do we update or download first
			CS_DebugModule.Info(string.Format("INSTALLING {0} ({1}) TO DATABASE...", _PackIndexItem.ID, _PackIndexItem.Name));

			string _RootContentFolder = string.Format(CS_GlobalConst.__JSON_CONTENTPACK__, (_PackIndexItem.FolderID));
			if (!CS_UtilitiesFileIO.DirectoryExists(_RootContentFolder))
				CS_UtilitiesFileIO.DirectoryCreate(_RootContentFolder);

			//We can just load the packindex out of here which should have the list of images / sounds etc. to download and withhold
			AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID].LoadedAssetBundle.LoadAssetAsync<TextAsset>("bundleindex");
			yield return _BundleRequest;
			TextAsset _ContentIndexFile = _BundleRequest.asset as TextAsset;
			if (_ContentIndexFile != null)
			{
				ParseContentPackIndex(_ContentIndexFile.text, _UpdateHeaderMessage);
			}
			CS_DebugModule.Info(string.Format("INSTALLED {0} ({1})", _PackIndexItem.ID, _PackIndexItem.Name));

			_BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID].LoadedAssetBundle.LoadAssetAsync<TextAsset>("license");
			yield return _BundleRequest;
			TextAsset _LicenceFile = _BundleRequest.asset as TextAsset;
			if (_LicenceFile != null)
			{
				//Write it out
				CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_CONTENTPACK_LICENSE__, (_PackIndexItem.FolderID)), _LicenceFile.text);
			}

			//Reindex the database to add in our new counts
			yield return CS_UtilitiesModule.ReindexContentPacksFileSystem();

			//Cleardown Local Files
			StartCoroutine(CS_GlobalBundles.GlobalBundlesInstance.UnloadAllLoadedBundles());
		}

		/// <summary>
		/// Mood packs install into their own folder keyed by FolderID. MoodPackIndex is replaced
		/// only when the bundle holds a "bundleindex" asset.
		/// </summary>
		public IEnumerator DownloadMoodPack(DS_PackIndex.DS_PackIndexData _PackIndexItem, string _UpdateHeaderMessage)
		{
			//We have downloaded already, firstly add the structure for our expected files
			CS_DebugModule.Info(string.Format("DOWNLOAD {0} ({1}) TO LOCAL...", _PackIndexItem.ID, _PackIndexItem.Name));

			yield return CS_GlobalBundles.GlobalBundlesInstance.DownloadAssetBundle(
				CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer,          //LOCAL or CLOUD
				_PackIndexItem
			);
			CS_DebugModule.Info(string.Format("DOWNLOADED {0} ({1})", _PackIndexItem.ID, _PackIndexItem.Name));

			//Done, lets distribute - Do we update or download first
			CS_DebugModule.Info(string.Format("INSTALLING {0} ({1}) TO DATABASE...", _PackIndexItem.ID, _PackIndexItem.Name));

			string _RootMoodFolder = string.Format(CS_GlobalConst.__JSON_MOODPACK__, (_PackIndexItem.FolderID));
			if (!CS_UtilitiesFileIO.DirectoryExists(_RootMoodFolder))
				CS_UtilitiesFileIO.DirectoryCreate(_RootMoodFolder);

			//We can just load the packindex out of here which should have the list of images / sounds etc. to download and withhold
			AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID].LoadedAssetBundle.LoadAssetAsync<TextAsset>("bundleindex");
			yield return _BundleRequest;
			TextAsset _MoodIndexFile = _BundleRequest.asset as TextAsset;
			if (_MoodIndexFile != null)
			{
				ParseMoodPackIndex(_MoodIndexFile.text, _UpdateHeaderMessage);
			}
			CS_DebugModule.Info(string.Format("INSTALLED {0} ({1})", _PackIndexItem.ID, _PackIndexItem.Name));

			_BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_PackIndexItem.ID].LoadedAssetBundle.LoadAssetAsync<TextAsset>("license");
			yield return _BundleRequest;
			TextAsset _LicenceFile = _BundleRequest.asset as TextAsset;
			if (_LicenceFile != null)
			{
				//Write it out
				CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_MOODPACK_LICENSE__, (_PackIndexItem.FolderID)), _LicenceFile.text);
			}

			//Reindex the database to add in our new counts
			yield return CS_UtilitiesModule.ReindexMoodPacksFileSystem();

			//Cleardown Local Files
			StartCoroutine(CS_GlobalBundles.GlobalBundlesInstance.UnloadAllLoadedBundles());
		}
		//-------Methods for Removal
		public bool HasGameSets()
		{
			//Let's see if we have a gameset or not, that we can't delete!
			if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__JSON_GAMESETS_ROOT__))
				return false;
			else
				return (CS_UtilitiesFileIO.DirectoryGetAll(CS_GlobalConst.__JSON_GAMESETS_ROOT__).Length > 0);
		}
		//-------
		public bool GameSetHasCampaigns(string _FolderName)
		{
			//Does the gameset contain campaigns with it
			if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__JSON_GAMESETS_ROOT__))
				return false;
			else
			{
				//Process it
				string _CampaignFolder = "";
				foreach (string _GameSetFolderName in CS_UtilitiesFileIO.DirectoryGetAll(CS_GlobalConst.__JSON_GAMESETS_ROOT__))
				{
					//Iterate the Campaigns
					_CampaignFolder = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, CS_UtilitiesFileIO.FileGetFileName(CS_UtilitiesFileIO.FileGetFullPath(_GameSetFolderName).TrimEnd(CS_UtilitiesFileIO.FolderSeparator)));
					// The match is a substring test on the campaigns path of each game set, not an
					// exact folder name. The first game set whose path contains _FolderName and
					// has any subfolder returns true.
					if ((_CampaignFolder.IndexOf(_FolderName, StringComparison.OrdinalIgnoreCase) >= 0) && CS_UtilitiesFileIO.DirectoryExists(_CampaignFolder))
					{
						if (CS_UtilitiesFileIO.DirectoryGetAll(_CampaignFolder).Length > 0)
							return true;
					}
				}
				return false;
			}
		}
		//-------
		public bool GameSetHasCharacters(string _FolderName)
		{
			//Does the gameset contain characters with it
			if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__JSON_GAMESETS_ROOT__))
				return false;
			else
			{
				//Process it
				string _CharacterFolder = "";
				foreach (string _GameSetFolderName in CS_UtilitiesFileIO.DirectoryGetAll(CS_GlobalConst.__JSON_GAMESETS_ROOT__))
				{
					//Iterate the Characters
					_CharacterFolder = string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_UtilitiesFileIO.FileGetFileName(CS_UtilitiesFileIO.FileGetFullPath(_GameSetFolderName).TrimEnd(CS_UtilitiesFileIO.FolderSeparator)));
					if ((_CharacterFolder.IndexOf(_FolderName, StringComparison.OrdinalIgnoreCase) >= 0) && CS_UtilitiesFileIO.DirectoryExists(_CharacterFolder))
					{
						// Only .json files count as characters. Other files in the folder are
						// ignored.
						if (CS_UtilitiesFileIO.FileGetAll(_CharacterFolder, "*.json").Length > 0)
							return true;
					}
				}
				return false;
			}
		}
		//-------
		public IEnumerator RemoveBundle(string _IndexCheck, string _FolderCheck)
		{
			//We can't remove something that hasn't been installed
			if (CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData.Count > 0)
			{
				DS_BundlesJSON.DS_BundleData _TestIndex = null;

				//Extract the random name from the folderid (e.g. GameSets/UGM_WaterfallOrchestra/ugm_gs_waterfallorchestra.unity3d) and match folder entries
				CS_DebugModule.Info(string.Format("FIND {0} IN BUNDLE INDEX...", _IndexCheck));
				if (CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.LookupBundleID.ContainsKey(_IndexCheck))
				{
					//Found the entry we are looking for
					_TestIndex = (CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData[(CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.LookupBundleID[_IndexCheck])]);
					// FolderID is captured before the record is removed, because it is needed to
					// clear the folder lookup afterwards.
					string _TestFolderID = _TestIndex.FolderID;

					//Lets clear everything out first, lets examine the bundle to determine what to do with it in a better way
					Caching.ClearAllCachedVersions(_TestIndex.BundleName);
					// Only the cached copy under the cache root is deleted here. Installed game
					// data is deleted by the type-specific remover below.
					if (CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__CACHE_ROOT__ + _FolderCheck))
						CS_UtilitiesFileIO.DirectoryDelete(CS_GlobalConst.__CACHE_ROOT__ + _FolderCheck, true);

					//Clear it out of the local directory and clear and rebuild the lookups
					CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData.Remove(_TestIndex);
					CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.LookupBundleID.Remove(_IndexCheck);
					CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.LookupFolderID.Remove(_TestFolderID);
					CS_GlobalData.GlobalDataInstance.BundlesData.SaveJSON();
					// The lookups are rebuilt after removal, because removing from the list shifts
					// the positions of later entries.
					CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.RebuildLookup();
				}
				else
				{
					//Something is very wrong, the bundle index is out of step
					CS_DebugModule.Error(string.Format("{0} NOT FOUND IN BUNDLE INDEX", _IndexCheck));
				}

				//Save ourselves some if statements here, could we go to this directly, so why didnt we already
				if (_FolderCheck.StartsWith("ugm_gs_", StringComparison.OrdinalIgnoreCase)) //Game Set
					yield return RemoveGameSet(_FolderCheck);
				else if (_FolderCheck.StartsWith("ugm_cp_", StringComparison.OrdinalIgnoreCase)) //CampaignPack
					yield return RemoveCampaign(_FolderCheck);
				else if (_FolderCheck.StartsWith("ugm_mp_", StringComparison.OrdinalIgnoreCase)) //MoodPack
					yield return RemoveMoodPack(_FolderCheck);
				else if (_FolderCheck.StartsWith("ugm_tp_", StringComparison.OrdinalIgnoreCase)) //ThemePack
					yield return RemoveThemePack(_FolderCheck);
				else if (_FolderCheck.StartsWith("ugm_lt_", StringComparison.OrdinalIgnoreCase)) //LivingTable
					yield return RemoveContentPack(_FolderCheck);
				else if (_FolderCheck.StartsWith("ugm_sc_", StringComparison.OrdinalIgnoreCase)) //SpectatorContent
					yield return RemoveContentPack(_FolderCheck);
				else if (_FolderCheck.StartsWith("ugm_tk_", StringComparison.OrdinalIgnoreCase)) //Toolkit
					yield return RemoveContentPack(_FolderCheck);
			}

		}
		//-------
		public IEnumerator RemoveGameSet(string _FolderName)
		{
			//Search for a matching gameset
			CS_DebugModule.Info(string.Format("Searching for Matching Gamesets: {0}", _FolderName));
			// A missing game sets root skips deletion, but the reindex below still runs.
			if (CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__JSON_GAMESETS_ROOT__))
			{
				//Iterate the Gamesets
				foreach (string _GameSetFolderName in CS_UtilitiesFileIO.DirectoryGetAll(CS_GlobalConst.__JSON_GAMESETS_ROOT__))
				{
					//If we find the folder, delete it
					if (CS_UtilitiesFileIO.FileGetFileName(CS_UtilitiesFileIO.FileGetFullPath(_GameSetFolderName).TrimEnd(CS_UtilitiesFileIO.FolderSeparator)).Equals(_FolderName, StringComparison.OrdinalIgnoreCase))
					{
						//Just remove the entire directory
						CS_DebugModule.ListItem("Gameset Removed.");
						// The folder list was read in full before the loop, so deleting inside it
						// does not change what is iterated.
						CS_UtilitiesFileIO.DirectoryDelete(_GameSetFolderName, true);
					}
				}
			}
			CS_DebugModule.Info("Searching for Matching Gamesets - FINISHED");

			//Reindex the data for our new data
			yield return CS_UtilitiesModule.ReindexGameSetAndCharacterFileSystem();
			yield return CS_UtilitiesModule.ReindexCampaignFileSystem();
		}
		//-------
		public IEnumerator RemoveCampaign(string _FolderName)
		{
			//Search for a matching gameset, then search for the matching campaign
			CS_DebugModule.Info(string.Format("Searching for Matching Campaigns: {0}", _FolderName));
			if (CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__JSON_GAMESETS_ROOT__))
			{
				//Lets have our subfolder
				string _CampaignFolder = "";

				//Iterate the Gamesets
				foreach (string _GameSetFolderName in CS_UtilitiesFileIO.DirectoryGetAll(CS_GlobalConst.__JSON_GAMESETS_ROOT__))
				{
					//Search a gameset folder for campaigns
					_CampaignFolder = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, CS_UtilitiesFileIO.FileGetFileName(CS_UtilitiesFileIO.FileGetFullPath(_GameSetFolderName).TrimEnd(CS_UtilitiesFileIO.FolderSeparator)));
					// Every game set is searched, so a campaign folder with this name is removed
					// from all of them.
					if (CS_UtilitiesFileIO.DirectoryExists(_CampaignFolder))
					{
						foreach (string _CampaignFolderName in CS_UtilitiesFileIO.DirectoryGetAll(_CampaignFolder))
						{
							//If we find the campaign folder, delete it
							if (CS_UtilitiesFileIO.FileGetFileName(CS_UtilitiesFileIO.FileGetFullPath(_CampaignFolderName).TrimEnd(CS_UtilitiesFileIO.FolderSeparator)).Equals(_FolderName, StringComparison.OrdinalIgnoreCase))
							{
								//Just remove the entire directory
								CS_DebugModule.ListItem("Campaign Removed.");
								CS_UtilitiesFileIO.DirectoryDelete(_CampaignFolderName, true);
							}
						}
					}
				}
			}
			CS_DebugModule.Info("Searching for Matching Campaigns - FINISHED");

			//Reindex the data for our new data
			yield return CS_UtilitiesModule.ReindexCampaignFileSystem();
		}
		//-------
		public IEnumerator RemoveThemePack(string _FolderName)
		{
			//Search for a matching folder name, extract the filters from the folder id to locate the real folder in json
			CS_DebugModule.Info(string.Format("Searching for Matching Theme Packs: {0}", _FolderName));
			// The path is built exactly as DownloadThemePack builds it, so _FolderName must be the
			// pack's FolderID.
			string _ThemePackFolder = string.Format(CS_GlobalConst.__JSON_THEMEPACK__, _FolderName);
			if (CS_UtilitiesFileIO.DirectoryExists(_ThemePackFolder))
			{
				//Just remove the entire directory
				CS_DebugModule.ListItem("Theme Pack Removed.");
				CS_UtilitiesFileIO.DirectoryDelete(_ThemePackFolder, true);
			}
			CS_DebugModule.Info("Searching for Matching Theme Packs - FINISHED");

			//Reindex the data for our new data
			yield return CS_UtilitiesModule.ReindexThemePacksFileSystem();
		}
		//-------
		public IEnumerator RemoveMoodPack(string _FolderName)
		{
			//Search for a matching folder name, extract the filters from the folder id to locate the real folder in json
			CS_DebugModule.Info(string.Format("Searching for Matching Mood Packs: {0}", _FolderName));
			string _MoodPackFolder = string.Format(CS_GlobalConst.__JSON_MOODPACK__, _FolderName);
			if (CS_UtilitiesFileIO.DirectoryExists(_MoodPackFolder))
			{
				//Just remove the entire directory
				CS_DebugModule.ListItem("Mood Pack Removed.");
				CS_UtilitiesFileIO.DirectoryDelete(_MoodPackFolder, true);
			}
			CS_DebugModule.Info("Searching for Matching Mood Packs - FINISHED");

			//Reindex the data for our new data
			yield return CS_UtilitiesModule.ReindexMoodPacksFileSystem();
		}
		//-------
		public IEnumerator RemoveContentPack(string _FolderName)
		{
			//Search for a matching folder name, extract the filters from the folder id to locate the real folder in json
			CS_DebugModule.Info(string.Format("Searching for Matching Content Packs: {0}", _FolderName));
			string _ContentPackFolder = string.Format(CS_GlobalConst.__JSON_CONTENTPACK__, _FolderName);
			if (CS_UtilitiesFileIO.DirectoryExists(_ContentPackFolder))
			{
				//Just remove the entire directory
				CS_DebugModule.ListItem("Content Pack Removed.");
				CS_UtilitiesFileIO.DirectoryDelete(_ContentPackFolder, true);
			}
			CS_DebugModule.Info("Searching for Matching Content Packs - FINISHED");

			//Reindex the data for our new data
			yield return CS_UtilitiesModule.ReindexContentPacksFileSystem();
		}
	}
}
