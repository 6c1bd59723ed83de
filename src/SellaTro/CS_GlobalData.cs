/*
 * Loads and holds the app's JSON-backed data tables through one Unity component, reached via the
 * static GlobalDataInstance. LoadStartUpData drives start-up: it checks connectivity, runs data
 * upgrades, sets up the asset bundle cache, downloads and refreshes root data, and fetches the
 * pack index or logs in, possibly ending in a reboot. The game set, campaign, chapter, location,
 * area, character and NPC loaders then narrow the current selection step by step. Each resolves
 * the matching asset bundle, asks its list of data files to check their JSON, and stores the
 * picked record in GameStatesData. DataIsLoading marks a load in progress, and LoadInProgress
 * keeps character and NPC loads from overlapping.
 */
using SellaTro.Cloud;
using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

namespace SellaTro {
    public class CS_GlobalData : MonoBehaviour
    {
        /// <summary>
        /// Singleton reference set by Awake; the loaders and CheckCharcterSheet reach the shared
        /// tables through it.
        /// </summary>
        public static CS_GlobalData GlobalDataInstance;

        /// <summary>
        /// Set true at the start of each loader and back to false when it completes, including the
        /// early returns of the character and NPC loaders.
        /// </summary>
        public bool DataIsLoading = false;

#pragma warning disable 414
        public ObscuredBool OfflineModeAvailable = (ObscuredBool)false;
#pragma warning restore 414

        /// <summary>
        /// Set by ClearExistingData with RemoveAllData. The next LoadStartUpData then requests a
        /// clean data package, downloads the pack index instead of logging in, and restarts,
        /// clearing this flag just before the countdown.
        /// </summary>
        private bool CleanInstall = false;
        public bool ForceRestoreResetScreen = false;
        public bool GlobalDataLoaded = false;
        public bool GlobalBundlesLoaded = false;
        /// <summary>
        /// Guards LoadCharacterData and LoadNPCData: a second call waits one frame at a time until
        /// the first call clears it.
        /// </summary>
        private bool LoadInProgress = false;

        [Space]
        [Header("Datafile Collections")]
        public List<BC_JSONLists> ResourceRootFiles;
        public List<BC_JSONLists> ResourceGameSetFiles;
        public List<BC_JSONLists> ResourceCharacterFiles;
        public List<BC_JSONLists> ResourceCampaignFiles;
        public List<BC_JSONLists> ResourceNPCFiles;
        public List<BC_JSONLists> ResourceCampaignAreaElementFiles;

        [Space]
        public CS_UpgradeModule DataUpgrader;
        
        [Header("Global Data")]
        public DS_VersionsList VersionsData;
        public DS_SettingsList SettingsData;
        public DS_GameSetsList GameSetsData;
        public DS_GameStatesList GameStatesData;
        public DS_BundlesList BundlesData;
        public DS_ManualList ManualData;
        public DS_ThemesList ThemeData;

        [Space]
        [Header("GameSet Data")]
        public DS_FieldDataList FieldData;
        public DS_ActionScriptsList ActionScriptsData;
        public DS_BackgroundsList BackgroundsData;
        public DS_CompendiumList CompendiumData;
        public DS_DrawRollTypesList DrawRollTypesData;

        public DS_CampaignsList CampaignData;
        public DS_CharactersList CharactersData;
        public DS_ClassesList ClassListData;
        public DS_ClassEnhancementsList ClassEnhancementListData;
        public DS_ClassSpellsList ClassSpellListData;
        public DS_ConditionsList ConditionsData;
        public DS_EnhancementsList EnhancementListData;
        public DS_EquipmentList EquipmentListData;
        public DS_ServicesList ServicesData;
        public DS_GameSetSingleList GameSetSingleData;
        public DS_GeneratorsList GeneratorsData;
        public DS_IllnessList IllnessListData;
        public DS_ShapeChangeList ShapeChangeData;
        public DS_LanguagesList LanguagesData;
        public DS_LookupList LookupData;
        public DS_LoreList LoreData;
        public DS_MonstersList MonsterListData;
        public DS_LocationsList LocationListData;
        public DS_OrganisationsList OrganisationData;
        public DS_PoisonsList PoisonData;
        public DS_ProficiencyList ProficiencyData;
        public DS_RacesList RaceListData;

        public DS_RandomEncountersList RandomEncounterTableData;
        public DS_RandomLootList RandomLootTableData;
        public DS_RandomRollTablesList RandomRollTablesData;
        public DS_RulesReferencesList RulesReferenceData;
        public DS_SchoolsList SchoolListData;
        public DS_SpectatorTemplatesList SpectatorTemplatesData;
        public DS_SpellsList SpellListData;
        public DS_SubClassesList SubClassListData;
        public DS_SubRacesList SubRaceListData;
        public DS_TrapsList TrapListData;

        [Space]
        [Header("GameSet/Campaign Data")]
        public DS_CampaignSingleList CampaignSingleData;
        public DS_CampaignChapterList CampaignChaptersData;
        public DS_CampaignLocationList CampaignLocationsData;
        public DS_CampaignAreaList CampaignAreasData;
        public DS_CampaignNPCsList CampaignNPCsData;
        public DS_CampaignPartyList CampaignPartyData;

        [Space]
        [Header("GameSet/Campaign/Area Element Data")]
        public DS_CampaignElementList CampaignElementsData;
        public DS_CampaignEncountersList CampaignEncountersData;
        public DS_CampaignLootList CampaignLootData;

        [Space]
        [Header("GameSet/Campaign/NPC Data")]
        public DS_NPCSingleList NPCSingleData;

        [Space]
        [Header("GameSet/Character Data")]
        public DS_CharacterSingleList CharacterSingleData;
        /// <summary>
        /// Points to CharactersData or to CampaignNPCsData, depending on whether a character or an
        /// NPC was loaded last.
        /// </summary>
        public BC_JSONLists CharacterALLList;
        /// <summary>
        /// The single-sheet table, CharacterSingleData or NPCSingleData, that CheckCharcterSheet
        /// saves after patching the sheet.
        /// </summary>
        public BC_JSONLists CharacterSheetList;

        public DS_CharacterSingleJSON.DS_CharacterData ActiveCharacterNPCInList = null;
        /// <summary>
        /// Sheet loaded last by LoadCharacterData or LoadNPCData; both compare its CharacterID with
        /// the requested ID to skip reloading the same record.
        /// </summary>
        public DS_CharacterSingleJSON.DS_CharacterDetailData ActiveCharacterNPCSingle = null;

        void Awake()
        {
            // Keeps the first instance; any later copy destroys its whole GameObject, so other
            // components on that object are removed with it.
            if (GlobalDataInstance == null) { GlobalDataInstance = this; } else if (GlobalDataInstance != this) { Destroy(gameObject); }
        }

        /// <summary>
        /// A null text or a null target leaves that line unchanged. This is why the start-up steps
        /// pass null for both the header text and its target when only the detail line should
        /// change.
        /// </summary>
        public static void UpdateStartUpDisplay(string _NewHeader, string _NewDetail, CS_TMPThemeable _FeedbackHeaderText, CS_TMPThemeable _FeedbackDetailText)
        {
            if (_FeedbackHeaderText != null && _NewHeader != null)
            {
                _FeedbackHeaderText.SetText(_NewHeader);
            }
            if (_FeedbackDetailText != null && _NewDetail != null)
            {
                _FeedbackDetailText.SetText(_NewDetail);
            }
        }

        /// <summary>
        /// Runs the start-up sequence as a coroutine, writing progress to the two texts. Depending
        /// on state, it stops at an offline dialog with a restart button, counts down and calls
        /// CS_ApplicationModule.Reboot after a clean install, restore or upgrade, or finishes by
        /// setting GlobalDataLoaded.
        /// </summary>
        public IEnumerator LoadStartUpData(CS_TMPThemeable _FeedbackHeaderText, CS_TMPThemeable _FeedbackDetailText)
        {
            CS_DebugModule.Info("LOADING ROOT DATA");

            bool _UpgradeReboot = false;

            // Game states are reset before anything reads them, and again further down once
            // bundles and upgrades have replaced the data files.
            GlobalDataInstance.GameStatesData.ResetGameStates(CS_GlobalCollections.ENUM_ResetGameStateMode.All);

            DataIsLoading = true;

            UpdateStartUpDisplay("...LOADING YOUR EXPERIENCE...", "(CHECKING INTERNET/SERVER CONNECTIONS)", _FeedbackHeaderText, _FeedbackDetailText);

            bool _DataHasBeenRestored = false;
            // Passes _DataHasBeenRestored by reference; if the call sets it, the run later takes
            // the same restart branch as a clean install.
            CS_GlobalBundles.GlobalBundlesInstance.DLCModule.CreateBlankPackIndex(true, false, ref _DataHasBeenRestored);

            // Waits for the connectivity check so that WeCanAccessTheInternet and
            // WeCanAccessUGMServer hold current values for the steps below.
            yield return CS_GlobalNetworking.GlobalNetworkingInstance.CheckConnection();

            // With no internet and no local bundles.json there is nothing to load from. The user
            // gets a dialog whose only button reboots, and the coroutine stops here.
            if (!CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet && !CS_UtilitiesFileIO.FileExists(CS_GlobalConst.__JSON_ROOT__ + "bundles.json"))
            {
                UpdateStartUpDisplay(null, "(FRESH INSTALL NEEDED)", null, _FeedbackDetailText);
                ModalPanelDetails _NoPlayFabTitleID = new ModalPanelDetails("", "A fresh install requires access to the UGM Server to function.\nPlease try again later with an active internet connection.");

                _NoPlayFabTitleID.Button1Details = new EventButtonDetails("Restart UGM", delegate ()
                {
                    CS_ApplicationModule.Reboot();
                });

                CS_DialogModule.DialogController.AskQuestion(_NoPlayFabTitleID, true);
                yield break;
            }

            UpdateStartUpDisplay(null, "(CHECKING FOR PRE-UPGRADES)", null, _FeedbackDetailText);

            if (DataUpgrader != null)
            {
                // First upgrade pass, with argument true, runs before bundles are touched. Its
                // callback only records that an upgrade restart is needed; the restart itself
                // happens at the end of this method.
                yield return DataUpgrader.CheckForDataUpgrade(true, _FeedbackHeaderText, _FeedbackDetailText, delegate () { _UpgradeReboot = true; });
            }

            if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__BACKUPRESTORE_ROOT__)) CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__BACKUPRESTORE_ROOT__);
            UpdateStartUpDisplay(null, "(GENERATING CACHE)", null, _FeedbackDetailText);

            CS_DebugModule.Debug("CACHE SECTION - START");
            if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__CACHE_ROOT__))
            {
                CS_DebugModule.ListItem("CACHE FOLDER NEEDS CREATING");
                CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__CACHE_ROOT__);
            }
            // Looks for the cache folder among Unity's cache paths, matched case-insensitively. A
            // match reuses that cache; otherwise a new cache is added at the path returned by
            // ReplaceMainFilePath.
            List<string> _CacheFolder = new List<string>();
            Caching.GetAllCachePaths(_CacheFolder);
            bool _CacheExists = false;
            foreach (string _CachePath in _CacheFolder)
            {
                if (string.Equals(_CachePath, CS_GlobalConst.__CACHE_ROOT__, System.StringComparison.CurrentCultureIgnoreCase)) { _CacheExists = true; }
            }

            if (_CacheExists)
            {
                CS_DebugModule.ListItem("EXISTING CACHE AVAILABLE");
                CS_GlobalNetworking.ActiveCache = Caching.GetCacheByPath(CS_UtilitiesFileIO.ReplaceMainFilePath(CS_GlobalConst.__CACHE_ROOT__));
            } else
            {
                CS_DebugModule.ListItem("CREATING NEW CACHE");
                CS_GlobalNetworking.ActiveCache = Caching.AddCache(CS_UtilitiesFileIO.ReplaceMainFilePath(CS_GlobalConst.__CACHE_ROOT__));
            }

            // Only a valid cache becomes the write target; otherwise Unity's current cache for
            // writing stays as it was.
            if (CS_GlobalNetworking.ActiveCache.valid)
            {
                CS_DebugModule.ListItem("CACHE IS VALID - LET'S USE IT");
                Caching.currentCacheForWriting = CS_GlobalNetworking.ActiveCache;
            }
            CS_DebugModule.Debug("CACHE SECTION - END");

            UpdateStartUpDisplay(null, "(POWERING UP CONTENT - 1/6)", null, _FeedbackDetailText);

            // Content steps: download the clean data package, refresh the root data files from the
            // fresh-install bundle without overwriting, unload every loaded bundle, then download
            // the package again.
            yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.DownloadCleanDataPackage(CleanInstall);

            UpdateStartUpDisplay(null, "(POWERING UP CONTENT - 2/6)", null, _FeedbackDetailText);

            // The dictionary indexer requires the fresh-install bundle key to be in
            // LoadedAssetBundles after the download; a missing key throws KeyNotFoundException.
            yield return CheckAndReloadAssetFromBundle(ResourceRootFiles, CS_GlobalBundles.LoadedAssetBundles["freshinstall/ugm_core_fresh_install"], false);

            UpdateStartUpDisplay(null, "(POWERING UP CONTENT - 3/6)", null, _FeedbackDetailText);

            yield return CS_GlobalBundles.GlobalBundlesInstance.UnloadAllLoadedBundles();

            UpdateStartUpDisplay(null, "(POWERING UP CONTENT - 4/6)", null, _FeedbackDetailText);

            yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.DownloadCleanDataPackage(CleanInstall);

            // Steps 5 and 6 only update the display; no work runs between them.
            UpdateStartUpDisplay(null, "(POWERING UP CONTENT - 5/6)", null, _FeedbackDetailText);

            UpdateStartUpDisplay(null, "(POWERING UP CONTENT - 6/6)", null, _FeedbackDetailText);

            GlobalBundlesLoaded = true;

            UpdateStartUpDisplay(null, "(CHECKING FOR NEW EXCITING STUFF)", null, _FeedbackDetailText);

            // Second upgrade pass, with argument false, now that the bundles are downloaded and
            // reloaded.
            if (DataUpgrader != null)
            {
                yield return DataUpgrader.CheckForDataUpgrade(false, _FeedbackHeaderText, _FeedbackDetailText, delegate () { _UpgradeReboot = true; });
            }

            GameStatesData.ResetGameStates(CS_GlobalCollections.ENUM_ResetGameStateMode.All);
            CS_GlobalAudio.GlobalAudioInstance.SetAudioSettings();
            
            UpdateStartUpDisplay(null, "(ACTIVATING THE CLOUD)", null, _FeedbackDetailText);
            
            if (CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer)
            {
                // Waits at most two seconds of real time for the cloud server to report itself
                // accessible, and only when the server check passed; loading continues either way.
                // Real time keeps the wait independent of Time.timeScale.
                float _WaitTime = Time.realtimeSinceStartup + 2;
                yield return new WaitWhile(() => !CS_GlobalNetworking.GlobalNetworkingInstance.IsCloudServerAccessible && Time.realtimeSinceStartup < _WaitTime);
            }
            
            CS_GlobalData.UpdateStartUpDisplay(null, "(LOADING ALL YOUR COOL FEATURES)", null, _FeedbackDetailText);

            // A clean install fetches the pack index directly; otherwise the PlayFab module
            // performs a full login and pack re-index.
            if (CleanInstall)
            {
                yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.DownloadPackIndex(false);
            }
            else
            {
                yield return CS_PlayFabModule.PlayFabModuleInstance.FullLoginAndPackReIndex();
            }

            CS_GlobalData.UpdateStartUpDisplay(null, "(SYNCING YOUR EPIC CONTENT)", null, _FeedbackDetailText);

            CS_GlobalBundles.SyncBundles();

            // Clean installs and restored data restart after a three-second countdown, with
            // CleanInstall cleared first. Otherwise pack index versions are checked and, unless an
            // upgrade restart is pending, the theme is loaded.
            if (CleanInstall || _DataHasBeenRestored)
            {
                CleanInstall = false;

                CS_GlobalData.UpdateStartUpDisplay(null, "(CACHE BUILD RESTART IN 3...)", null, _FeedbackDetailText);
                yield return new WaitForSeconds(1);
                CS_GlobalData.UpdateStartUpDisplay(null, "(CACHE BUILD RESTART IN 2...)", null, _FeedbackDetailText);
                yield return new WaitForSeconds(1);
                CS_GlobalData.UpdateStartUpDisplay(null, "(CACHE BUILD RESTART IN 1...)", null, _FeedbackDetailText);
                yield return new WaitForSeconds(1);
                CS_GlobalData.UpdateStartUpDisplay(null, "(HERE WE GO)", null, _FeedbackDetailText);
                
                CS_ApplicationModule.Reboot();
            } else {
                CS_GlobalBundles.GlobalBundlesInstance.DLCModule.CheckPackIndexVersions();

                if (!_UpgradeReboot)
                {
                    CS_GlobalData.UpdateStartUpDisplay(null, "(LOADING AWESOME THEMES)", null, _FeedbackDetailText);
                    yield return CS_GlobalTheme.GlobalThemeInstance.LoadTheme();
                    
                    CS_GlobalData.UpdateStartUpDisplay(null, "(WE ARE DONE)", null, _FeedbackDetailText);
                }
            }

            // The log reporter is switched on or off to match EnableDebugMode from the loaded
            // settings file.
            CS_UtilitiesModule.UtilitiesModuleInstance.MainLogReporter.enabled = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EnableDebugMode;

            // Upgrade restart: bundles are unloaded before the Unity cache is cleared and the
            // cache folder removed, then a three-second countdown leads to a reboot.
            if (_UpgradeReboot)
            {
                yield return CS_GlobalBundles.GlobalBundlesInstance.UnloadAllLoadedBundles();

                Caching.ClearCache();
                CS_UtilitiesModule.RemoveCacheFolder(false);

                CS_GlobalData.UpdateStartUpDisplay(null, "(UPGRADING RESTART IN 3...)", null, _FeedbackDetailText);
                yield return new WaitForSeconds(1);
                CS_GlobalData.UpdateStartUpDisplay(null, "(UPGRADING RESTART IN 2...)", null, _FeedbackDetailText);
                yield return new WaitForSeconds(1);
                CS_GlobalData.UpdateStartUpDisplay(null, "(UPGRADING RESTART IN 1...)", null, _FeedbackDetailText);
                yield return new WaitForSeconds(1);
                CS_GlobalData.UpdateStartUpDisplay(null, "(HERE WE GO)", null, _FeedbackDetailText);

                CS_ApplicationModule.Reboot();
            }

            DataIsLoading = false;
            
            GlobalDataLoaded = true;
            CS_DebugModule.Info("LOADING ROOT DATA - LOADED");
		}

        /// <summary>
        /// Makes _ActiveGameSetID current. It migrates references to one retired game set ID when
        /// that ID is being loaded, refreshes the game-set data files from the set's bundle if that
        /// bundle is loaded, and stores the set's record, base ID and name. The ID must exist in
        /// GameSetsData, since First throws InvalidOperationException when nothing matches.
        /// </summary>
        internal IEnumerator LoadGameSetData(string _ActiveGameSetID)
        {
            CS_DebugModule.Info("LOADING GAMESET (" + _ActiveGameSetID + ") DATA");

            DataIsLoading = true;

            // When the retired ID is loaded, that set is hidden. Each other set whose
            // BaseGameSetID names it is repointed to the replacement ID, both in the list and in
            // its own JSON file if that file exists. The list is then saved and reloaded so memory
            // and disk agree.
            if (_ActiveGameSetID.Equals("UGM_GS_SRD5-1", System.StringComparison.CurrentCultureIgnoreCase)) {
                Debug.Log("<color=red>--------------UPGRADING SRD5-1 BUNDLE TO NEW FORMAT----------------</color>");

                foreach (DS_GameSetsJSON.DS_GameSetData _GameSet in CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData) {
                    if (_GameSet.ID.Equals("UGM_GS_SRD5-1", System.StringComparison.CurrentCultureIgnoreCase)) {
                        _GameSet.HideGameSet = true;
                    } else {
                        if (_GameSet.BaseGameSetID.Equals("UGM_GS_SRD5-1", System.StringComparison.CurrentCultureIgnoreCase)) _GameSet.BaseGameSetID = "UGM_GS_000002";

                        // string.Format gets the set ID as argument 0, the resource file name as 1
                        // and the extension as 2. The set ID therefore enters the path only
                        // through a {0} placeholder inside the __JSON_GAMESET__ constant.
                        if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + "{1}{2}", _GameSet.ID, CS_GlobalData.GlobalDataInstance.GameSetSingleData.ResourceFile, ".json"))) {
                            DS_GameSetSingleJSON _GameSetToUpdate = JsonUtility.FromJson<DS_GameSetSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + "{1}{2}", _GameSet.ID, CS_GlobalData.GlobalDataInstance.GameSetSingleData.ResourceFile, ".json")));
                            if (_GameSetToUpdate.BaseGameSetID.Equals("UGM_GS_SRD5-1", System.StringComparison.CurrentCultureIgnoreCase)) _GameSetToUpdate.BaseGameSetID = "UGM_GS_000002";

                            CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + "{1}{2}", _GameSet.ID, CS_GlobalData.GlobalDataInstance.GameSetSingleData.ResourceFile, ".json"), JsonUtility.ToJson(_GameSetToUpdate, true));
                        }
                    }
                }
                CS_GlobalData.GlobalDataInstance.GameSetsData.SaveJSON();
                CS_GlobalData.GlobalDataInstance.GameSetsData.LoadJSON();

                Debug.Log("<color=red>--------------UPGRADING SRD5-1 BUNDLE DONE----------------</color>");
            }

            GameStatesData.GameStatesJSON.CurrentGameSetID = _ActiveGameSetID;

            // LookupFolderID maps a folder ID to an index into BundleData, and an unknown ID gives
            // an empty bundle name. An empty or unloaded bundle makes the data files check with a
            // null bundle reference.
            if (BundlesData.BundlesJSON.LookupFolderID.ContainsKey(_ActiveGameSetID)) { GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle = BundlesData.BundlesJSON.BundleData[BundlesData.BundlesJSON.LookupFolderID[_ActiveGameSetID]].BundleID; } else { GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle = ""; }
            Coroutine _LoadGameSetData;
            if (!string.IsNullOrEmpty(GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle)) {
                _LoadGameSetData = StartCoroutine(CheckAndReloadAssetFromBundle(ResourceGameSetFiles, CS_GlobalBundles.LoadedAssetBundles[GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle], false));
            } else {
                _LoadGameSetData = StartCoroutine(CheckAndReloadAssetFromBundle(ResourceGameSetFiles, null, false));
            }

            // GC.Collect runs after the file checks are started and before waiting on the wrapper.
            // The wrapper returns after one frame; the per-file CheckJSON coroutines it starts are
            // not awaited, so any of them that yield can finish after this point.
            System.GC.Collect();
            yield return _LoadGameSetData;

            // Makes sure the game set's characters folder exists before characters are created or
            // loaded into it.
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _ActiveGameSetID))) CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _ActiveGameSetID));

            // Exact, case-sensitive ID match, unlike the case-insensitive migration checks above.
            GameStatesData.GameStatesJSON.CurrentGameSetSingleData = GameSetsData.GameSetsJSON.GameSetData.First(x => x.ID.Equals(_ActiveGameSetID));
            GameStatesData.GameStatesJSON.CurrentGameSetBaseID = GameStatesData.GameStatesJSON.CurrentGameSetSingleData.BaseGameSetID;
            GameStatesData.GameStatesJSON.CurrentGameSetName = GameStatesData.GameStatesJSON.CurrentGameSetSingleData.Name;

            DataIsLoading = false;
            CS_DebugModule.Info("LOADING GAMESET (" + _ActiveGameSetID + ") DATA - LOADED");

            CS_DebugModule.Info("MANUAL UPGRADE (" + _ActiveGameSetID + ") DATA - IN PROGRESS");
            // After the set is current, runs the manual upgrade pass, which yields one frame
            // before returning.
            yield return ManualUpgradeBetaToBetaGameSet();
            CS_DebugModule.Info("MANUAL UPGRADE (" + _ActiveGameSetID + ") DATA - FINISHED");
        }

        /// <summary>
        /// Loads one character sheet into ActiveCharacterNPCSingle and switches the sheet mode to
        /// Character. A request for the sheet already active returns at once after setting the
        /// mode. The comparison uses CharacterID alone, against whichever character or NPC was
        /// loaded last.
        /// </summary>
        internal IEnumerator LoadCharacterData(string _ActiveCharacterID, string _ActiveCharacterName)
        {
            if (ActiveCharacterNPCSingle != null && ActiveCharacterNPCSingle.CharacterID == _ActiveCharacterID)
            {
                DataIsLoading = false;
                CS_GlobalControllers.CharacterSheetMode = CS_GlobalCollections.ENUM_CharacterSheetMode.Character;
                yield break;
            }

            // The early return above runs before this wait, so repeat requests for the active
            // sheet never block.
            while (LoadInProgress) { yield return null; }

            CS_DebugModule.Info("LOADING CHARACTER (" + _ActiveCharacterID + ") DATA");

            LoadInProgress = true;
            DataIsLoading = true;

            GameStatesData.GameStatesJSON.CurrentCharacterID = _ActiveCharacterID;
            GameStatesData.GameStatesJSON.CurrentCharacterName = _ActiveCharacterName;
            // Per-sheet view state is reset so the new sheet starts at storage 0 and spell class
            // 0; the enhancement index is set to -3.
            GameStatesData.GameStatesJSON.CurrentStorage = 0;
            GameStatesData.GameStatesJSON.CurrentSpellClass = 0;
            GameStatesData.GameStatesJSON.CurrentEnhancementIndex = -3;

            // ResourceFile is the character ID, so the character data files read and write that
            // character's own file.
            CharacterSingleData.ResourceFile = _ActiveCharacterID;

            CS_GlobalControllers.CharacterSheetMode = CS_GlobalCollections.ENUM_CharacterSheetMode.Character;

            // This lookup uses the same LoadedAssetBundles.ContainsKey check as game sets and
            // campaigns, so a bundle that is listed but not loaded falls back to a null reference.
            string _LookupID = BundlesData.BundlesJSON.LookupFolderID.ContainsKey(GameStatesData.GameStatesJSON.CurrentGameSetID) ? BundlesData.BundlesJSON.BundleData[BundlesData.BundlesJSON.LookupFolderID[GameStatesData.GameStatesJSON.CurrentGameSetID]].BundleID : "";
            Coroutine _LoadCharacterData;
            if (!string.IsNullOrEmpty(_LookupID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_LookupID)) {
                _LoadCharacterData = StartCoroutine(CheckAndReloadAssetFromBundle(ResourceCharacterFiles, CS_GlobalBundles.LoadedAssetBundles[_LookupID], false));
            } else {
                _LoadCharacterData = StartCoroutine(CheckAndReloadAssetFromBundle(ResourceCharacterFiles, null, false));
            }
            System.GC.Collect();
            yield return _LoadCharacterData;

            // Points the sheet lists at the character tables so that CheckCharcterSheet saves
            // through CharacterSingleData.
            CharacterALLList = CharactersData;
            CharacterSheetList = CharacterSingleData;
            ActiveCharacterNPCSingle = CharacterSingleData.CharacterSingleJSON.CharacterSingleData;

            CheckCharcterSheet(ref ActiveCharacterNPCSingle);

            DataIsLoading = false;
            LoadInProgress = false;
            CS_DebugModule.Info("LOADING CHARACTER (" + _ActiveCharacterID + ") DATA - LOADED");
        }

        /// <summary>
        /// Makes _ActiveCampaignID current. It refreshes the campaign data files from the
        /// campaign's bundle when loaded, then stores the campaign record, the single-campaign data
        /// and the name. First throws if no campaign in CampaignData has exactly that ID.
        /// </summary>
        internal IEnumerator LoadCampaignData(string _ActiveCampaignID)
        {
            CS_DebugModule.Info("LOADING CAMPAIGN (" + _ActiveCampaignID + ") DATA");

            DataIsLoading = true;

            GameStatesData.GameStatesJSON.CurrentCampaignID = _ActiveCampaignID;
            if (BundlesData.BundlesJSON.LookupFolderID.ContainsKey(_ActiveCampaignID)) { GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle = BundlesData.BundlesJSON.BundleData[BundlesData.BundlesJSON.LookupFolderID[_ActiveCampaignID]].BundleID; } else { GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle = ""; }
            Coroutine _LoadCampaignData;
            if (!string.IsNullOrEmpty(GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle))
            {
                _LoadCampaignData = StartCoroutine(CheckAndReloadAssetFromBundle(ResourceCampaignFiles, CS_GlobalBundles.LoadedAssetBundles[GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle], false));
            }
            else
            {
                _LoadCampaignData = StartCoroutine(CheckAndReloadAssetFromBundle(ResourceCampaignFiles, null, false));
            }

            System.GC.Collect();
            yield return _LoadCampaignData;

            GameStatesData.GameStatesJSON.CurrentCampaignData = CampaignData.CampaignsJSON.CampaignData.First(x => x.CampaignID.Equals(_ActiveCampaignID));
            // Takes whatever CampaignSingleData holds once the wrapper coroutine has returned.
            GameStatesData.GameStatesJSON.CurrentCampaignSingleData = CampaignSingleData.CampaignSingleJSON;
            GameStatesData.GameStatesJSON.CurrentCampaignName = GameStatesData.GameStatesJSON.CurrentCampaignData.Name;

            DataIsLoading = false;
            CS_DebugModule.Info("LOADING CAMPAIGN (" + _ActiveCampaignID + ") DATA - LOADED");
        }

        /// <summary>
        /// Chapters need no file load. After a one-frame yield, the chapter with the given ID is
        /// picked from the CampaignChaptersData table in memory, and its name is stored.
        /// </summary>
        internal IEnumerator LoadCampaignChapterData(uint _ActiveCampaignChapterID)
        {
            CS_DebugModule.Info("LOADING CAMPAIGN CHAPTER (" + _ActiveCampaignChapterID + ") DATA");

            DataIsLoading = true;

            GameStatesData.GameStatesJSON.CurrentCampaignChapterID = _ActiveCampaignChapterID;

            System.GC.Collect();
            yield return null;

            GameStatesData.GameStatesJSON.CurrentCampaignChapterData = CampaignChaptersData.CampaignChaptersJSON.CampaignChapterData.First(x => x.ChapterID.Equals(_ActiveCampaignChapterID));
            GameStatesData.GameStatesJSON.CurrentCampaignChapterName = GameStatesData.GameStatesJSON.CurrentCampaignChapterData.Name;

            DataIsLoading = false;
            CS_DebugModule.Info("LOADING CAMPAIGN CHAPTER (" + _ActiveCampaignChapterID + ") DATA - LOADED");
        }

        /// <summary>
        /// Location IDs are matched together with the current chapter ID, so
        /// LoadCampaignChapterData must run first. For example, chapter 2 and location 5 match only
        /// the entry with ChapterID 2 and LocationID 5.
        /// </summary>
        internal IEnumerator LoadCampaignLocationData(uint _ActiveCampaignLocationID)
        {
            CS_DebugModule.Info("LOADING CAMPAIGN LOCATION (" + _ActiveCampaignLocationID + ") DATA");

            DataIsLoading = true;

            GameStatesData.GameStatesJSON.CurrentCampaignLocationID = _ActiveCampaignLocationID;

            System.GC.Collect();
            yield return null;

            GameStatesData.GameStatesJSON.CurrentCampaignLocationData = CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData.First(x => x.ChapterID.Equals(GameStatesData.GameStatesJSON.CurrentCampaignChapterID) && x.LocationID.Equals(_ActiveCampaignLocationID));
            GameStatesData.GameStatesJSON.CurrentCampaignLocationName = GameStatesData.GameStatesJSON.CurrentCampaignLocationData.Name;

            DataIsLoading = false;
            CS_DebugModule.Info("LOADING CAMPAIGN LOCATION (" + _ActiveCampaignLocationID + ") DATA - LOADED");
        }

        /// <summary>
        /// Loads element, encounter and loot data for one area. For each of the three prefixes, it
        /// sets the table's ResourceFile and, if that file is missing, writes a new one from the
        /// named template in the game set's bundle. The data files are then checked against the
        /// campaign's bundle.
        /// </summary>
        internal IEnumerator LoadCampaignAreaData(uint _ActiveCampaignAreaID)
        {
            CS_DebugModule.Info("LOADING CAMPAIGN AREA (" + _ActiveCampaignAreaID + ") DATA");

            DataIsLoading = true;

            GameStatesData.GameStatesJSON.CurrentCampaignAreaID = _ActiveCampaignAreaID;
            
            // GetCurrentAreaElementFilename with true gives the full path checked on disk, and
            // with false the file name stored as ResourceFile.
            string _FullFileName = CS_UtilitiesModule.GetCurrentAreaElementFilename("ae_", true);
            string _FileName = CS_UtilitiesModule.GetCurrentAreaElementFilename("ae_", false);
            CampaignElementsData.ResourceFile = _FileName;

            // The template comes from the current game set's bundle, while the target folder is
            // built from the current game set and campaign IDs.
            if (!CS_UtilitiesFileIO.FileExists(_FullFileName)) { yield return CS_UtilitiesModule.GetNewTextTemplate(GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "CampaignElements", string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AREA_ELEMENTS__, GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID), _FileName, ".json", true); }

            _FullFileName = CS_UtilitiesModule.GetCurrentAreaElementFilename("enc_", true);
            _FileName = CS_UtilitiesModule.GetCurrentAreaElementFilename("enc_", false);
            CampaignEncountersData.ResourceFile = _FileName;

            if (!CS_UtilitiesFileIO.FileExists(_FullFileName)) { yield return CS_UtilitiesModule.GetNewTextTemplate(GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "CampaignEncounters", string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AREA_ELEMENTS__, GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID), _FileName, ".json", true); }

            _FullFileName = CS_UtilitiesModule.GetCurrentAreaElementFilename("loot_", true);
            _FileName = CS_UtilitiesModule.GetCurrentAreaElementFilename("loot_", false);
            CampaignLootData.ResourceFile = _FileName;

            if (!CS_UtilitiesFileIO.FileExists(_FullFileName)) { yield return CS_UtilitiesModule.GetNewTextTemplate(GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "CampaignLoot", string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AREA_ELEMENTS__, GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID), _FileName, ".json", true); }

            string _LookupID = BundlesData.BundlesJSON.LookupFolderID.ContainsKey(GameStatesData.GameStatesJSON.CurrentCampaignID) ? BundlesData.BundlesJSON.BundleData[BundlesData.BundlesJSON.LookupFolderID[GameStatesData.GameStatesJSON.CurrentCampaignID]].BundleID : "";
            Coroutine _LoadAreaElementsData;
            if (!string.IsNullOrEmpty(_LookupID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_LookupID))
            {
                _LoadAreaElementsData = StartCoroutine(CheckAndReloadAssetFromBundle(ResourceCampaignAreaElementFiles, CS_GlobalBundles.LoadedAssetBundles[_LookupID], false));
            }
            else
            {
                _LoadAreaElementsData = StartCoroutine(CheckAndReloadAssetFromBundle(ResourceCampaignAreaElementFiles, null, false));
            }

            System.GC.Collect();
            yield return _LoadAreaElementsData;

            // The area is matched by current chapter, current location and the given area ID, so
            // chapter and location must already be current; First throws if no area matches all
            // three.
            GameStatesData.GameStatesJSON.CurrentCampaignAreaData = CampaignAreasData.CampaignAreasJSON.CampaignAreaData.First(x => x.ChapterID.Equals(GameStatesData.GameStatesJSON.CurrentCampaignChapterID) && x.LocationID.Equals(GameStatesData.GameStatesJSON.CurrentCampaignLocationID) && x.AreaID.Equals(_ActiveCampaignAreaID));
            GameStatesData.GameStatesJSON.CurrentCampaignAreaName = GameStatesData.GameStatesJSON.CurrentCampaignAreaData.Name;

            DataIsLoading = false;
            CS_DebugModule.Info("LOADING CAMPAIGN AREA (" + _ActiveCampaignAreaID + ") DATA - LOADED");
        }

        /// <summary>
        /// NPC counterpart of LoadCharacterData: same early return, LoadInProgress wait and state
        /// reset. It uses the NPC tables and takes the bundle from the current campaign instead of
        /// the game set.
        /// </summary>
        internal IEnumerator LoadNPCData(string _ActiveNPCID, string _ActiveNPCName)
        {
            if (ActiveCharacterNPCSingle != null && ActiveCharacterNPCSingle.CharacterID == _ActiveNPCID)
            {
                DataIsLoading = false;
                CS_GlobalControllers.CharacterSheetMode = CS_GlobalCollections.ENUM_CharacterSheetMode.NPC;
                yield break;
            }

            while (LoadInProgress) { yield return null; }

            CS_DebugModule.Info("LOADING NPC (" + _ActiveNPCID + ") DATA");

            LoadInProgress = true;
            DataIsLoading = true;

            GameStatesData.GameStatesJSON.CurrentNPCID = _ActiveNPCID;
            GameStatesData.GameStatesJSON.CurrentNPCName = _ActiveNPCName;
            GameStatesData.GameStatesJSON.CurrentStorage = 0;
            GameStatesData.GameStatesJSON.CurrentSpellClass = 0;
            GameStatesData.GameStatesJSON.CurrentEnhancementIndex = -3;

            NPCSingleData.ResourceFile = _ActiveNPCID;

            CS_GlobalControllers.CharacterSheetMode = CS_GlobalCollections.ENUM_CharacterSheetMode.NPC;

            string _LookupID = BundlesData.BundlesJSON.LookupFolderID.ContainsKey(GameStatesData.GameStatesJSON.CurrentCampaignID) ? BundlesData.BundlesJSON.BundleData[BundlesData.BundlesJSON.LookupFolderID[GameStatesData.GameStatesJSON.CurrentCampaignID]].BundleID : "";
            Coroutine _LoadNPCData;
            if (!string.IsNullOrEmpty(_LookupID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_LookupID))
            {
                _LoadNPCData = StartCoroutine(CheckAndReloadAssetFromBundle(ResourceNPCFiles, CS_GlobalBundles.LoadedAssetBundles[_LookupID], false));
            }
            else
            {
                _LoadNPCData = StartCoroutine(CheckAndReloadAssetFromBundle(ResourceNPCFiles, null, false));
            }

            System.GC.Collect();
            yield return _LoadNPCData;

            // Points the sheet lists at the NPC tables so that CheckCharcterSheet saves through
            // NPCSingleData.
            CharacterALLList = CampaignNPCsData;
            CharacterSheetList = NPCSingleData;
            ActiveCharacterNPCSingle = NPCSingleData.NPCSingleJSON.NPCSingleData;

            CheckCharcterSheet(ref ActiveCharacterNPCSingle);

            DataIsLoading = false;
            LoadInProgress = false;
            CS_DebugModule.Info("LOADING NPC (" + _ActiveNPCID + ") DATA - LOADED");
        }

        /// <summary>
        /// Starts CheckJSON for each file in _List, passing _Overwrite and false as the third
        /// argument, then yields a single frame. Callers yielding on this coroutine wait for that
        /// frame, not for the individual checks. A null _AssetBundleReference is passed through to
        /// each check unchanged.
        /// </summary>
        public IEnumerator CheckAndReloadAssetFromBundle(List<BC_JSONLists> _List, CS_GlobalBundles.AssetBundleReferences _AssetBundleReference, bool _Overwrite)
        {
            foreach (BC_JSONLists _DataFile in _List)
            {
                StartCoroutine(_DataFile.CheckJSON(_AssetBundleReference, _Overwrite, false));
            }

            yield return null;
        }

        /// <summary>
        /// Like CheckAndReloadAssetFromBundle, but passes true and the pack index entry to each
        /// CheckJSON call.
        /// </summary>
        public IEnumerator CheckAndUpdateAssetFromBundle(DS_PackIndex.DS_PackIndexData _PackIndexItem, List<BC_JSONLists> _List, CS_GlobalBundles.AssetBundleReferences _AssetBundleReference, bool _Overwrite)
        {
            foreach (BC_JSONLists _DataFile in _List)
            {
                StartCoroutine(_DataFile.CheckJSON(_AssetBundleReference, _Overwrite, true, _PackIndexItem));
            }

            yield return null;
        }
        
        /// <summary>
        /// Deletes stored data by removal type, but only when the configured root path contains the
        /// expected folder name. RemoveAllData clears the data and cache folders and sets
        /// CleanInstall, PreRestoreClear clears only the data folder, and JustBundlesClear clears
        /// only the cache folder. Any other type or path leaves files alone.
        /// </summary>
        internal IEnumerator ClearExistingData(CS_GlobalCollections.ENUM_DataRemovalType _RemovalType)
        {
            if (_RemovalType == CS_GlobalCollections.ENUM_DataRemovalType.RemoveAllData && CS_GlobalConst.__JSON_ROOT__.Contains("ugm_data"))
            {
                CleanInstall = true;
                CS_UtilitiesModule.RemoveUGMDataFolder();
                CS_UtilitiesModule.RemoveCacheFolder(false);
            } else if (_RemovalType == CS_GlobalCollections.ENUM_DataRemovalType.PreRestoreClear && CS_GlobalConst.__JSON_ROOT__.Contains("ugm_data")) {
                CS_UtilitiesModule.RemoveUGMDataFolder();
            } else if (_RemovalType == CS_GlobalCollections.ENUM_DataRemovalType.JustBundlesClear && CS_GlobalConst.__CACHE_ROOT__.Contains("ugm_cache"))
            {
                CS_UtilitiesModule.RemoveCacheFolder(false);
            }

            yield return null;
        }

        private IEnumerator ManualUpgradeBetaToBetaGameSet()
        {
            bool _HaveDoneUpdate = false;

            yield return null;
            
            if (_HaveDoneUpdate)
            {
                foreach (BC_JSONLists _Table in CS_GlobalData.GlobalDataInstance.ResourceRootFiles) {_Table.SaveJSON();}
                foreach (BC_JSONLists _Table in CS_GlobalData.GlobalDataInstance.ResourceGameSetFiles) {_Table.SaveJSON();}
            }
        }

        /// <summary>
        /// Brings a loaded sheet in line with the rules reference and saves it. Each missing
        /// ability is added with Value 10, each missing skill is added by name, then skills are
        /// sorted. Matching ignores case, and sheet entries absent from the rules are kept.
        /// Example: rules STR and DEX against a sheet holding only str leaves str and adds DEX at
        /// 10.
        /// </summary>
        private void CheckCharcterSheet(ref DS_CharacterSingleJSON.DS_CharacterDetailData _CharacterSheet)
        {
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Validating Character/NPC", "Please Hold");

            bool _Found;

            for (int i = 0; i < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Count; i++)
            {
                _Found = false;

                for (int l = 0; l < _CharacterSheet.AbilityData.Count; l++)
                {
                    if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData[i].Abbr.Equals(_CharacterSheet.AbilityData[l].Abbr, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        _Found = true;
                        break;
                    }
                }

                if (!_Found) _CharacterSheet.AbilityData.Add(new DS_CharacterSingleJSON.DS_AbilitiesData() {Abbr = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData[i].Abbr, Value = 10});
            }

            for (int j = 0; j < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData.Count; j++)
            {
                _Found = false;

                for (int k = 0; k < _CharacterSheet.SkillData.Count; k++)
                {
                    // Skills compare the rules' Abbr with the sheet's Name field, and new skill
                    // entries take that Abbr as their Name.
                    if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData[j].Abbr.Equals(_CharacterSheet.SkillData[k].Name, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        _Found = true;
                        break;
                    }
                }

                if (!_Found) _CharacterSheet.SkillData.Add(new DS_CharacterSingleJSON.DS_SkillsData() {Name = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData[j].Abbr});
            }

            // OrderBy uses the default string comparer, so names sort in culture order; SkillData
            // is replaced by a new sorted list.
            _CharacterSheet.SkillData = _CharacterSheet.SkillData.OrderBy(x => x.Name).ToList();

            // Saves through CharacterSheetList, which the caller must point at the character or
            // NPC single table before calling.
            CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();

            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
        }
    }
}
