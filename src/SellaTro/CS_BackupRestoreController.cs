/*
 * Runs a screen with three panels that back up, restore or factory-reset local data. Start wires
 * the buttons to chains of confirmation dialogs. Each chain ends by starting a coroutine that does
 * one of three things: it compresses the JSON folder, and optionally the bundle cache, into a
 * .n3/.n3bundle pair; it decompresses such a pair back; or it wipes data and caches. Backup,
 * restore and backup deletion share BackupFolder, which the folder picker changes and which
 * decides whether archives are moved or copied between it and the fixed backup root. Restore and
 * reset first ask for the sum of two random numbers fetched in Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using SellaTro;
using SellaTro.Utilities.FilePickingUtils;
using SellaTro.Utilities.FileIO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Serialized fields are assigned in the Unity inspector, and Start dereferences them directly,
    /// so each one must be set on the scene object.
    /// </summary>
    public class CS_BackupRestoreController : MonoBehaviour
    {
        /// <summary>
        /// Sections are passed to SwitchView cast to int; None, like any value without a case,
        /// hides all three panels.
        /// </summary>
        private enum ENUM_Section { None, BackingUp, RestoringUp, Resetting }

        [SerializeField]
        private Button BackToMainMenuButton = null;

        [Header("Section Buttons & Panels")]
        [SerializeField]
        private Button BackupButton = null;
        [SerializeField]
        private Button RestoreButton = null;
        [SerializeField]
        private Button ResetButton = null;

        [SerializeField]
        private GameObject BackupPanel = null;
        [SerializeField]
        private GameObject RestorePanel = null;
        [SerializeField]
        private GameObject ResetPanel = null;

        [Header("Backup Buttons & Panels")]
        [SerializeField]
        private Button BackupNowButton = null;
        [SerializeField]
        private Button BackupDestination = null;
        /// <summary>
        /// The controller fills this through AssignValues with the bare name and the name plus .n3.
        /// It builds file paths from GetDBValue and shows GetDisplayText in progress titles.
        /// </summary>
        [SerializeField]
        private CS_EditWithButton BackupFileName = null;

        [Header("Restore Buttons & Panels")]
        [SerializeField]
        private Button RestoreNowButton = null;
        [SerializeField]
        private Button RestoreSource = null;
        /// <summary>
        /// A dropdown with a side button. The side button deletes the selected backup and is
        /// enabled only while a real backup, not the placeholder, is selected.
        /// </summary>
        [SerializeField]
        private CS_DropDownWithButton RestoresAvailable = null;

        [Header("Reset Buttons & Panels")]
        [SerializeField]
        private Button ResetNowButton = null;
        [SerializeField]
        private Button RemoveCache = null;

        /// <summary>
        /// These are kept parallel to the dropdown options. Index 0 is a placeholder (an empty name
        /// shown as "None"), and entry i of AvailableRestoresList is the bare file name for
        /// dropdown value i, which is how handlers map a selection to a file.
        /// </summary>
        private List<string> AvailableRestoresList = new List<string>();
        private List<string> AvailableRestoresDisplayList = new List<string>();

        //Reset Security
        private int RandomSum1 = -1;
        /// <summary>
        /// Both sums stay -1 until the random-number callback in Start assigns them. The restore
        /// and reset prompts show whatever values they hold when the prompt opens.
        /// </summary>
        private int RandomSum2 = -1;

        /// <summary>
        /// The folder used for listing, naming and placing backups. It starts at the fixed backup
        /// root and is replaced by the folder picker. Several paths are built by appending names
        /// straight onto it, so it is expected to end with a separator.
        /// </summary>
        private string BackupFolder = CS_GlobalConst.__BACKUPRESTORE_ROOT__;

        // Start is called before the first frame update
        private void Start()
        {
            CS_GlobalTimers.GlobalTimersInstance.SetGlobalTimerActive(false);

            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);

            // The root is the staging area for every archive, even when another destination is
            // picked, so it must exist before any backup or restore writes to it.
            if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__BACKUPRESTORE_ROOT__)) { CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__BACKUPRESTORE_ROOT__); }

            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Backing/Restoring", "Being Careful", "ugm");

            // All panels start hidden; the real section is chosen further down, once the buttons
            // are wired.
            SwitchView((int)ENUM_Section.None);

            //Backup Buttons & Events
            BackupDestination.GetComponentInChildren<TextMeshProUGUI>(true).text = BackupFolder;

            //Restore Buttons & Events
            RestoreSource.GetComponentInChildren<TextMeshProUGUI>(true).text = BackupFolder;

            //Set Up Click Events For Buttons
            BackupButton.onClick.AddListener(() => { SwitchView((int)ENUM_Section.BackingUp); });
            RestoreButton.onClick.AddListener(() => { SwitchView((int)ENUM_Section.RestoringUp); });
            ResetButton.onClick.AddListener(() => { SwitchView((int)ENUM_Section.Resetting); });
            BackupNowButton.onClick.AddListener(() => { TriggerBackup(); });
            RestoreNowButton.onClick.AddListener(() => { TriggerRestore(); });
            ResetNowButton.onClick.AddListener(() => { TriggerReset(); });
            RemoveCache.onClick.AddListener(() => { TriggerRemoveCache(); });

            // Both folder buttons open the same picker because backup and restore read from one
            // shared BackupFolder.
            BackupDestination.onClick.AddListener(() => 
            {
                StartCoroutine(SelectBackupRestoreFolders());
            });

            RestoreSource.onClick.AddListener(() =>
            {
                StartCoroutine(SelectBackupRestoreFolders());
            });

            // The backup button stays disabled until the name dialog below accepts a valid name.
            BackupNowButton.interactable = false;
            // When the screen is forced open, backing up is hidden and the restore panel shows
            // first. Leaving the screen then reboots instead of returning to the options scene,
            // and Update applies the same rule to Escape.
            if (CS_GlobalData.GlobalDataInstance.ForceRestoreResetScreen)
            {
                SwitchView((int)ENUM_Section.RestoringUp);
                BackupButton.gameObject.SetActive(false);
                BackToMainMenuButton.onClick.AddListener(() => { CS_ApplicationModule.Reboot(); });
            }
            else
            {
                SwitchView((int)ENUM_Section.BackingUp);
                BackToMainMenuButton.onClick.AddListener(() => { SelectBackToMainMenu(); });
            }

            //Backup File Name Button
            BackupFileName.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails _Details = new ModalPanelDetails("Set Backup Name", BackupFileName.GetDisplayText());

                _Details.Button1Details = new EventButtonDetails("Cancel", () =>
                {
                    // Cancelling also clears any name accepted earlier, so a backup cannot run
                    // under a stale name.
                    BackupFileName.AssignValues("None", "");
                    BackupNowButton.interactable = false;
                });

                _Details.Button2Details = new EventButtonDetails("Set Name", () => { },
                (@string) =>
                {
                    // The name state is reset before validation, so every rejected input, or one
                    // still waiting on the overwrite question, leaves the backup disabled; only
                    // the accepting branches below re-enable it.
                    BackupDestination.GetComponentInChildren<TextMeshProUGUI>(true).text = "NO BACKUP NAME ENTERED";
                    BackupFileName.AssignValues("None", "");
                    BackupNowButton.interactable = false;

                    // "None" is refused, ignoring case, because it is the display value that means
                    // no name is set.
                    if (string.IsNullOrEmpty(@string)) { CS_DialogModule.DialogController.DisplayInformationBox("Backup name cannot be blank."); }
                    else if (@string.Equals("None", StringComparison.OrdinalIgnoreCase)) { CS_DialogModule.DialogController.DisplayInformationBox("Backup name cannot be set to \"None\"."); }
                    else
                    {
                        string FullPath = "";
                        // Example: entering Weekly checks BackupFolder + "Weekly" + ".n3". If that
                        // file exists, the name is accepted only after Overwrite is chosen; Keep
                        // Existing leaves the backup disabled.
                        if (BackupFileExists(BackupFolder, @string, ".n3", out FullPath))
                        {
                            ModalPanelDetails _MessageDetails = new ModalPanelDetails("", "This backup already exists. Do you want to overwrite it?\nBackup Date: " + BackupFileLastWriteDateTime(FullPath).ToString("dd/MM/yyyy HH:mm"));
                            _MessageDetails.Button1Details = new EventButtonDetails("Overwrite", () =>
                            {
                                BackupFileName.AssignValues(@string, @string + ".n3");
                                BackupNowButton.interactable = true;
                                BackupDestination.GetComponentInChildren<TextMeshProUGUI>(true).text = string.Format("{0}{1}", BackupFolder, BackupFileName.GetDBValue());
                            });
                            _MessageDetails.Button2Details = new EventButtonDetails("Keep Existing", () => { });
                            CS_DialogModule.DialogController.AskQuestion(_MessageDetails);
                        }
                        else
                        {
                            // Accepting Weekly stores display text Weekly and file name Weekly.n3,
                            // and sets the destination label to BackupFolder + "Weekly.n3".
                            BackupFileName.AssignValues(@string, @string + ".n3");
                            BackupNowButton.interactable = true;
                            BackupDestination.GetComponentInChildren<TextMeshProUGUI>(true).text = string.Format("{0}{1}", BackupFolder, BackupFileName.GetDBValue());
                        }
                    }
                });

                // Alphanumeric content type limits the typed name to letters and digits before .n3
                // is appended.
                CS_DialogModule.DialogController.GetInput(_Details
                , _ContentType: TMP_InputField.ContentType.Alphanumeric
                , _LineType: TMP_InputField.LineType.SingleLine);
            });

            //Get the Available Backups && Set Change Event
            GenerateRestoresAvailable();
            // GenerateRestoresAvailable has already run before this listener is added, so its
            // first Invoke(0) does not reach this handler, though later refreshes do. Each change
            // first disables restore and delete; only a value of 1 or more, past the placeholder,
            // re-enables them and shows the full .n3 path.
            RestoresAvailable.DropDownField.onValueChanged.AddListener((_) =>
            {
                RestoreNowButton.interactable = false;

                RestoresAvailable.DropDownFieldButton.interactable = false;
                if (RestoresAvailable.DropDownField.value >= 1)
                {
                    RestoreSource.GetComponentInChildren<TextMeshProUGUI>(true).text = string.Format("{0}{1}{2}", BackupFolder, AvailableRestoresList[RestoresAvailable.DropDownField.value], ".n3");
                    RestoreNowButton.interactable = true;

                    RestoresAvailable.DropDownFieldButton.interactable = true;
                }
            });
            // Asks before deleting both the data archive and any bundle archive under the selected
            // name.
            RestoresAvailable.DropDownFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Remove Backup: " + AvailableRestoresList[RestoresAvailable.DropDownField.value] + "?");
                _ModelDetails.Button1Details = new EventButtonDetails("Yes Please", () =>
                {
                    // The name is read once into a local because the first DeleteSelectedBackup
                    // regenerates the list and resets the dropdown to 0. After that, indexing by
                    // the dropdown value would give the empty placeholder name.
                    string BackupString = AvailableRestoresList[RestoresAvailable.DropDownField.value];

                    DeleteSelectedBackup(BackupFolder, BackupString, ".n3");
                    DeleteSelectedBackup(BackupFolder, BackupString, ".n3bundle");
                });
                _ModelDetails.Button2Details = new EventButtonDetails("No Thanks", () => { });
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
            });

            //Get the Random Number Sums Ready
            SellaTro.Utilities.CS_UtilitiesTrueRandom.CS_UtilitiesTrueRandomInstance.GetRandomIntegers(2, 10, 2, false,
                (_Success, _ReturnSums) =>
                {
                    // The first two returned integers become the operands of the restore and reset
                    // confirmation question.
                    RandomSum1 = _ReturnSums[0];
                    RandomSum2 = _ReturnSums[1];
                }
            );
        }

        // Update is called once per frame
        private void Update()
        {
            // Escape closes the help screen first when it is open. Otherwise it leaves this screen
            // the same way the back button does, rebooting when the screen was forced open.
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                if (CS_GlobalData.GlobalDataInstance.ForceRestoreResetScreen) { CS_ApplicationModule.Reboot(); }
                else { SelectBackToMainMenu(); }
            }
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen) { CS_HelpScreen.HelpScreenInstance.CloseHelpScreen(); }
        }

        public void SelectBackToMainMenu()
        {
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__SystemOptions", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
        }

        /// <summary>
        /// Rebuilds both lists and the dropdown from the .n3 files in BackupFolder, then selects
        /// the placeholder and raises onValueChanged so restore and delete are disabled until a new
        /// choice. It runs on entering the restore panel, after a folder change and after each
        /// deletion.
        /// </summary>
        private void GenerateRestoresAvailable()
        {
            AvailableRestoresList.Clear();
            AvailableRestoresDisplayList.Clear();

            RestoresAvailable.DropDownText.text = "";
            RestoresAvailable.DropDownField.ClearOptions();

            // The placeholder at index 0 keeps the lists aligned with dropdown values, where 0
            // means nothing is selected.
            AvailableRestoresList.Add("");
            AvailableRestoresDisplayList.Add("None");
            BackupFileGetAllBackups(BackupFolder);

            RestoresAvailable.DropDownField.AddOptions(AvailableRestoresDisplayList);
            RestoresAvailable.SetUpControl();
            RestoresAvailable.DropDownField.value = 0;
            // Setting the value does not raise the event when the value is already 0, so the event
            // is invoked explicitly to reset the dependent buttons.
            RestoresAvailable.DropDownField.onValueChanged.Invoke(0);
        }

        //Backup Functions
        private void TriggerBackup()
        {
            // There are two nested confirmations: the second chooses whether the bundle cache is
            // archived as well, and Cancel or No Thanks at either level starts nothing.
            ModalPanelDetails _Details = new ModalPanelDetails("", "Perform a backup?");
            _Details.Button1Details = new EventButtonDetails("Yes Please", () =>
            {
                ModalPanelDetails _CacheDetails = new ModalPanelDetails("", "Include Bundle Cache? This is not normally needed and will make the backup much bigger.");
                _CacheDetails.Button1Details = new EventButtonDetails("Cache Too", () => { StartCoroutine(BackupNow(true)); });
                _CacheDetails.Button2Details = new EventButtonDetails("Just Data", () => { StartCoroutine(BackupNow(false)); });
                _CacheDetails.Button3Details = new EventButtonDetails("Cancel", () => { });
                CS_DialogModule.DialogController.AskQuestion(_CacheDetails);
            });
            _Details.Button2Details = new EventButtonDetails("No Thanks", () => { });
            CS_DialogModule.DialogController.AskQuestion(_Details);
        }

        //Restore Functions
        private void TriggerRestore()
        {
            // These dialogs only confirm intent; RestoreNow then asks the arithmetic question
            // before any data is touched.
            ModalPanelDetails _Details = new ModalPanelDetails("", "Perform a restore?");
            _Details.Button1Details = new EventButtonDetails("Yes Please", () =>
            {
                ModalPanelDetails _RestoreDetails = new ModalPanelDetails("", "Warning: Restoring will overwrite all existing data. Are you sure?");
                _RestoreDetails.Button1Details = new EventButtonDetails("RESTORE", () => { RestoreNow(); });
                _RestoreDetails.Button2Details = new EventButtonDetails("No Way", () => { });
                CS_DialogModule.DialogController.AskQuestion(_RestoreDetails);
            });
            _Details.Button2Details = new EventButtonDetails("No Thanks", () => { });
            CS_DialogModule.DialogController.AskQuestion(_Details);
        }

        //Remove Cache Functions
        private void TriggerRemoveCache()
        {
            // The second dialog warns that bundle access slows until the cache is rebuilt; only
            // Remove Cache starts the removal coroutine.
            ModalPanelDetails _Details = new ModalPanelDetails("", "Remove all cached bundles?");
            _Details.Button1Details = new EventButtonDetails("Yes Please", () =>
            {
                ModalPanelDetails _CacheDetails = new ModalPanelDetails("", "Please Note: Accessing anything in a bundle will take longer the next time as the cache is rebuilt.");
                _CacheDetails.Button1Details = new EventButtonDetails("Remove Cache", () => { StartCoroutine(RemoveCacheNow()); });
                _CacheDetails.Button2Details = new EventButtonDetails("No Way", () => { });
                CS_DialogModule.DialogController.AskQuestion(_CacheDetails);
            });
            _Details.Button2Details = new EventButtonDetails("No Thanks", () => { });
            CS_DialogModule.DialogController.AskQuestion(_Details);
        }
        /// <summary>
        /// The loaded bundles are unloaded, and that step is awaited, before the engine asset cache
        /// and the cache folder are cleared. A restart button is then offered to finish the
        /// rebuild.
        /// </summary>
        private IEnumerator RemoveCacheNow()
        {
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Removing the Cache", "");
            {
                yield return CS_GlobalBundles.GlobalBundlesInstance.UnloadAllLoadedBundles();
                Caching.ClearCache();
                CS_UtilitiesModule.RemoveCacheFolder();
            }
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();

            ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Bundle Cache Removed. The Ultimate Games Master now needs to restart to finish the cache rebuild.");
            _ModelDetails.Button1Details = new EventButtonDetails("RESTART UGM", () => { CS_ApplicationModule.Reboot(); });
            CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
        }

        //Reset Functions
        private void TriggerReset()
        {
            // This is the same two-step confirmation as restore; ResetNow then adds the arithmetic
            // check.
            ModalPanelDetails _Details = new ModalPanelDetails("", "Perform a factory reset of your data?");
            _Details.Button1Details = new EventButtonDetails("Yes Please", () =>
            {
                ModalPanelDetails _ResetDetails = new ModalPanelDetails("", "Warning: This will destroy all existing data and return to a fresh install state. Are you sure?");
                _ResetDetails.Button1Details = new EventButtonDetails("FACTORY RESET", () => { ResetNow(); });
                _ResetDetails.Button2Details = new EventButtonDetails("No Way", () => { });
                CS_DialogModule.DialogController.AskQuestion(_ResetDetails);
            });
            _Details.Button2Details = new EventButtonDetails("No Thanks", () => { });
            CS_DialogModule.DialogController.AskQuestion(_Details);
        }
        /// <summary>
        /// Asks for RandomSum1 + RandomSum2 as an integer. Only an exact match starts StartReset;
        /// any other answer reports what was entered and changes nothing. Example: with 4 and 7,
        /// the prompt reads "What is 4 + 7?" and only 11 proceeds.
        /// </summary>
        public void ResetNow()
        {
            ModalPanelDetails<UnityAction<int>> _Details = new ModalPanelDetails<UnityAction<int>>("", string.Format("What is {0} + {1}?", RandomSum1, RandomSum2));

            _Details.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (x) => { });
            _Details.Button2Details = new EventButtonDetails<UnityAction<int>>("Start Reset", (x) =>
            {
                if (x == RandomSum1 + RandomSum2) { StartCoroutine(StartReset()); }
                else { CS_DialogModule.DialogController.DisplayInformationBox(string.Format("NOTHING HAS BEEN RESET\n{0} + {1} is not {2}.", RandomSum1, RandomSum2, x)); }
            });

            CS_DialogModule.DialogController.GetQuickInt(_Details, 1, 20, 1);
        }
        /// <summary>
        /// Wipes in this order: game data (using the same removal type that precedes a restore),
        /// loaded bundles, the engine asset cache, every ObscuredPrefs key and the cache folder.
        /// The two data steps are awaited so the deletes after them run once they finish. It ends
        /// by offering a restart.
        /// </summary>
        private IEnumerator StartReset()
        {
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Performing Factory Reset", "");
            {
                yield return CS_GlobalData.GlobalDataInstance.ClearExistingData(CS_GlobalCollections.ENUM_DataRemovalType.PreRestoreClear);
                yield return CS_GlobalBundles.GlobalBundlesInstance.UnloadAllLoadedBundles();
                Caching.ClearCache();
                ObscuredPrefs.DeleteAll();
                CS_UtilitiesModule.RemoveCacheFolder();
            }
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();

            ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Factory Reset Successful. The Ultimate Games Master now needs to restart to finish the factory reset operation.");
            _ModelDetails.Button1Details = new EventButtonDetails("RESTART UGM", () => { CS_ApplicationModule.Reboot(); });
            CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
        }

        /// <summary>
        /// Opens a folder picker that starts at the backup root; a null or empty result falls back
        /// to the root. The chosen path gets a trailing separator, and both labels and the restore
        /// list are refreshed, so the backup and restore panels always show the same folder.
        /// </summary>
        private IEnumerator SelectBackupRestoreFolders()
        {
            CS_UtilitiesFilePicking _FolderPicker = new CS_UtilitiesFilePicking();

            yield return _FolderPicker.FolderPicker(
                "Choose Backup Folder",
                (_ReturnFolder) =>
                {
                    if (_ReturnFolder != null && _ReturnFolder.Length > 0) { BackupFolder = _ReturnFolder; }
                    else { BackupFolder = CS_GlobalConst.__BACKUPRESTORE_ROOT__; }

                    // The trailing separator is needed because existence checks, deletes and
                    // labels append file names directly onto BackupFolder.
                    BackupFolder = CS_UtilitiesFileIO.FilePathAddSeparator(BackupFolder);
                    BackupDestination.GetComponentInChildren<TextMeshProUGUI>(true).text = BackupFolder;
                    RestoreSource.GetComponentInChildren<TextMeshProUGUI>(true).text = BackupFolder;

                    GenerateRestoresAvailable();
                }, CS_GlobalConst.__BACKUPRESTORE_ROOT__);
        }

        /// <summary>
        /// Archives are always written into the backup root first and, when BackupFolder is
        /// elsewhere, moved there afterwards. Example: name Weekly with BackupFolder /x/ compresses
        /// the JSON root to root + Weekly.n3 and moves it to /x/Weekly.n3. With bundles requested,
        /// the cache root is handled the same way as Weekly.n3bundle.
        /// </summary>
        private IEnumerator BackupNow(bool _IncludeBundleBackup)
        {
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(string.Format("Backing Up {0} Data", BackupFileName.GetDisplayText()), "");

            bool _MoveBackup = false;
            // The same file name is appended to both sides, so this is true exactly when
            // BackupFolder differs from the root, ignoring case.
            if (!(CS_GlobalConst.__BACKUPRESTORE_ROOT__ + BackupFileName.GetDBValue()).Equals(BackupFolder + BackupFileName.GetDBValue(), StringComparison.OrdinalIgnoreCase))
            { _MoveBackup = true; }

            // Old copies are removed from the root, and from the destination when moving, before
            // new archives are written or moved in. The extension argument is empty because the
            // stored file name already ends in .n3, and Replace turns Weekly.n3 into
            // Weekly.n3bundle.
            DeleteSelectedBackup(CS_GlobalConst.__BACKUPRESTORE_ROOT__, BackupFileName.GetDBValue(), "");
            DeleteSelectedBackup(CS_GlobalConst.__BACKUPRESTORE_ROOT__, BackupFileName.GetDBValue().Replace(".n3", ".n3bundle"), "");
            if (_MoveBackup)
            {
                DeleteSelectedBackup(BackupFolder, BackupFileName.GetDBValue(), "");
                DeleteSelectedBackup(BackupFolder, BackupFileName.GetDBValue().Replace(".n3", ".n3bundle"), "");
            }

            // When the JSON root does not exist, no data archive is written, but the steps below
            // still run.
            if (CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__JSON_ROOT__))
            {
                // The callback redraws the progress box with the ticker and current file name on
                // each report from the compressor.
                yield return CS_LoadSaveCompressionModule.CompressDirectoryNew(CS_GlobalConst.__JSON_ROOT__, CS_GlobalConst.__BACKUPRESTORE_ROOT__ + BackupFileName.GetDBValue(),
                    (_FileName, _Ticker) =>
                    {
                        CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(string.Format("Backing Up {0} Data", BackupFileName.GetDisplayText()), string.Format("Compressing {0}<br><size=16>{1}</size>", _Ticker, _FileName));
                    }
                    , null, null, new string[] { ".ds_store" }
                );
            }

            if (_MoveBackup)
            {
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(string.Format("Backing Up {0} Data", BackupFileName.GetDisplayText()), "Moving Backup to Destination");
                BackupFileMove(CS_GlobalConst.__BACKUPRESTORE_ROOT__ + BackupFileName.GetDBValue(), BackupFolder, BackupFileName.GetDBValue());
            }

            // The bundle archive is made only when it was requested and the cache root exists,
            // using the same compress-then-move pattern as the data archive.
            if (_IncludeBundleBackup && CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__CACHE_ROOT__))
            {
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(string.Format("Backing Up {0} Bundles", BackupFileName.GetDisplayText()), "");

                yield return CS_LoadSaveCompressionModule.CompressDirectoryNew(CS_GlobalConst.__CACHE_ROOT__, CS_GlobalConst.__BACKUPRESTORE_ROOT__ + BackupFileName.GetDBValue().Replace(".n3", ".n3bundle"),
                    (_FileName, _Ticker) =>
                    {
                        CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(string.Format("Backing Up {0} Bundles", BackupFileName.GetDisplayText()), string.Format("Compressing {0}<br><size=16>{1}</size>", _Ticker, _FileName));
                    }
                    , null, null, new string[] { ".ds_store" }
                );

                if (_MoveBackup)
                {
                    CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(string.Format("Backing Up {0} Bundles", BackupFileName.GetDisplayText()), "Moving Bundle Backup to Destination");
                    BackupFileMove(CS_GlobalConst.__BACKUPRESTORE_ROOT__ + BackupFileName.GetDBValue().Replace(".n3", ".n3bundle"), BackupFolder, BackupFileName.GetDBValue().Replace(".n3", ".n3bundle"));
                }
            }

            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
            // This message appears at the end of every run, whichever optional steps took place.
            CS_DialogModule.DialogController.DisplayInformationBox("Backup Successful", "The Ultimate Games Master has been backed up successfully.");
        }

        /// <summary>
        /// Uses the same arithmetic check as ResetNow. When a matching .n3bundle sits beside the
        /// selected archive, the user chooses between restoring data only or data plus cache;
        /// otherwise only data is restored.
        /// </summary>
        public void RestoreNow()
        {
            ModalPanelDetails<UnityAction<int>> _Details = new ModalPanelDetails<UnityAction<int>>("", string.Format("What is {0} + {1}?", RandomSum1, RandomSum2));

            _Details.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (x) => { });
            _Details.Button2Details = new EventButtonDetails<UnityAction<int>>("Start Restore", (x) =>
            {
                if (x == RandomSum1 + RandomSum2)
                {
                    string FilenameCache = "";
                    // This check only decides whether to offer the bundle choice; the path it
                    // returns is not used here.
                    if (BackupFileExists(BackupFolder, AvailableRestoresList[RestoresAvailable.DropDownField.value], ".n3bundle", out FilenameCache))
                    {
                        ModalPanelDetails _CacheDetails = new ModalPanelDetails("", "Restore Bundle Cache? This backup has a cache backup too. Do you want to restore it aswell?");
                        _CacheDetails.Button1Details = new EventButtonDetails("Cache Too", () => { StartCoroutine(StartRestoreNow(true)); });
                        _CacheDetails.Button2Details = new EventButtonDetails("Just Data", () => { StartCoroutine(StartRestoreNow(false)); });
                        _CacheDetails.Button3Details = new EventButtonDetails("Cancel", () => { });
                        CS_DialogModule.DialogController.AskQuestion(_CacheDetails);
                    }
                    else { StartCoroutine(StartRestoreNow(false)); }
                }
                else { CS_DialogModule.DialogController.DisplayInformationBox(string.Format("NOTHING HAS BEEN RESTORED\n{0} + {1} is not {2}.", RandomSum1, RandomSum2, x)); }
            });

            CS_DialogModule.DialogController.GetQuickInt(_Details, 1, 20, 1);
        }
        private IEnumerator StartRestoreNow(bool _IncludeBundleRestore)
        {
            // The archive name comes from the current dropdown selection, which is read again at
            // each step of this coroutine.
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(string.Format("Restoring {0} Data", AvailableRestoresList[RestoresAvailable.DropDownField.value]), "");

            // The same name is appended to both sides, so this is true when BackupFolder is not
            // the root, ignoring case. Archives in another folder are copied into the root first
            // because decompression always reads from the root.
            bool _IsRemote = !(CS_GlobalConst.__BACKUPRESTORE_ROOT__ + BackupFileName.GetDBValue()).Equals(BackupFolder + BackupFileName.GetDBValue(), StringComparison.OrdinalIgnoreCase);

            string _SourceFilename = "";
            // If the selected .n3 is gone, the progress box closes and the coroutine ends without
            // clearing anything or showing a message.
            if (BackupFileExists(BackupFolder, AvailableRestoresList[RestoresAvailable.DropDownField.value], ".n3", out _SourceFilename))
            {
                if (_IsRemote) { BackupFileCopy(_SourceFilename, CS_GlobalConst.__BACKUPRESTORE_ROOT__, AvailableRestoresList[RestoresAvailable.DropDownField.value] + ".n3"); }
                // Existing data is cleared only after the archive has been found and staged, and
                // before it is decompressed into the JSON root.
                yield return CS_GlobalData.GlobalDataInstance.ClearExistingData(CS_GlobalCollections.ENUM_DataRemovalType.PreRestoreClear);
                yield return CS_LoadSaveCompressionModule.DecompressToDirectory(CS_GlobalConst.__BACKUPRESTORE_ROOT__ + AvailableRestoresList[RestoresAvailable.DropDownField.value] + ".n3", CS_GlobalConst.__JSON_ROOT__,
                    (_FileName, _Ticker) =>
                    {
                        CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(string.Format("Restoring {0} Data", AvailableRestoresList[RestoresAvailable.DropDownField.value]), string.Format("Decompressing {0}<br><size=16>{1}</size>", _Ticker, _FileName));
                    }
                );

                // The second existence check overwrites _SourceFilename with the .n3bundle path
                // that the copy below uses.
                if (_IncludeBundleRestore && BackupFileExists(BackupFolder, AvailableRestoresList[RestoresAvailable.DropDownField.value], ".n3bundle", out _SourceFilename))
                {
                    CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(string.Format("Restoring {0} Bundles", AvailableRestoresList[RestoresAvailable.DropDownField.value]), "");
                    if (_IsRemote) { BackupFileCopy(_SourceFilename, CS_GlobalConst.__BACKUPRESTORE_ROOT__, AvailableRestoresList[RestoresAvailable.DropDownField.value] + ".n3bundle"); }
                    // Only bundle data is cleared before the cache root is refilled from the
                    // bundle archive.
                    yield return CS_GlobalData.GlobalDataInstance.ClearExistingData(CS_GlobalCollections.ENUM_DataRemovalType.JustBundlesClear);
                    yield return CS_LoadSaveCompressionModule.DecompressToDirectory(CS_GlobalConst.__BACKUPRESTORE_ROOT__ + AvailableRestoresList[RestoresAvailable.DropDownField.value] + ".n3bundle", CS_GlobalConst.__CACHE_ROOT__,
                    (_FileName, _Ticker) =>
                    {
                        CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox(string.Format("Restoring {0} Bundles", AvailableRestoresList[RestoresAvailable.DropDownField.value]), string.Format("Decompressing {0}<br><size=16>{1}</size>", _Ticker, _FileName));
                    }
                );
                }
            }
            else { CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox(); yield break; }


            //Reindex the bundles
            yield return CS_UtilitiesModule.ReindexBundles();

            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();

            ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Restore Successful. The Ultimate Games Master now needs to restart to finish the restore operation.");
            // Only a restart button is offered to finish the restore.
            _ModelDetails.Button1Details = new EventButtonDetails("RESTART UGM", () => { CS_ApplicationModule.Reboot(); });
            CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
        }

        /// <summary>
        /// Entering the restore section rebuilds the backup list first, so it reflects the current
        /// BackupFolder.
        /// </summary>
        private void SwitchView(int _View)
        {
            switch (_View)
            {
                case (int)ENUM_Section.BackingUp:
                    BackupPanel.SetActive(true);
                    RestorePanel.SetActive(false);
                    ResetPanel.SetActive(false);
                    break;

                case (int)ENUM_Section.RestoringUp:
                    GenerateRestoresAvailable();
                    BackupPanel.SetActive(false);
                    RestorePanel.SetActive(true);
                    ResetPanel.SetActive(false);
                    break;

                case (int)ENUM_Section.Resetting:
                    // Reset opens when the screen is forced open, or when both the internet and
                    // server checks pass. Otherwise a message is shown and the visible panel stays
                    // as it was.
                    if(CS_GlobalData.GlobalDataInstance.ForceRestoreResetScreen || (CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet && CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer))
                    {
                        // In the forced case the panel opens even offline, with only an advisory
                        // message shown first.
                        if (CS_GlobalData.GlobalDataInstance.ForceRestoreResetScreen) 
                        {
                            CS_DialogModule.DialogController.DisplayInformationBox(
                            "The Factory Reset requies the internet to re-download the content, it is advised to have an internet connection before continuing."
                            );
                        }

                        BackupPanel.SetActive(false);
                        RestorePanel.SetActive(false);
                        ResetPanel.SetActive(true);
                    }
                    else
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox
                        (
                            "The factory reset requires access to the UGM Server to function." +
                            "\nPlease try again later with an active internet connection."
                        );
                    }
                    break;

                default:
                    BackupPanel.SetActive(false);
                    RestorePanel.SetActive(false);
                    ResetPanel.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Deletes Folder + Filename + Extension only if it exists, and refreshes the restore list
        /// after each deletion, which resets the dropdown to the placeholder. Callers that delete
        /// twice must capture the name before the first call.
        /// </summary>
        private void DeleteSelectedBackup(string _Folder, string _Filename, string _Extension)
        {
            string FullPath = "";
            if (BackupFileExists(_Folder, _Filename, _Extension, out FullPath))
            {
                BackupFileDelete(_Folder, _Filename, _Extension);
                CS_DebugModule.Debug("DELETED: " + _Folder + _Filename + _Extension);
                GenerateRestoresAvailable();
            }
        }
        #region PlayFab SAF DEBUG Functions

        /// <summary>
        /// Write Logs
        /// </summary>
        private void LogIt(string _Log)
        {
            Debug.LogWarning(string.Format("SAF TESTING: ({0})", _Log));
        }

        //Common Functions
        public bool BackupFileExists(string _Folder, string _Filename, string _Extension, out string _FullPathAndFilename)
        {
            // The path is built by plain concatenation, so _Folder must already end with a
            // separator, and _Extension may be empty when _Filename carries it. The built path is
            // returned even when the file is missing.
            _FullPathAndFilename = string.Format("{0}{1}{2}", _Folder, _Filename, _Extension);
            return CS_UtilitiesFileIO.FileExists(_FullPathAndFilename);
        }
        public void BackupFileCopy(string _SourceFilenameAndFolder, string _DestFolder, string _DestFilename)
        {
            // The destination is joined with FilePathCombine, so _DestFolder need not end in a
            // separator; the source must be a full path.
            CS_UtilitiesFileIO.FileCopy(_SourceFilenameAndFolder
                , CS_UtilitiesFileIO.FilePathCombine(_DestFolder, _DestFilename)
                , true);
        }
        public void BackupFileMove(string _SourceFilenameAndFolder, string _DestFolder, string _DestFilename)
        {
            // The destination is joined the same way as in BackupFileCopy. BackupNow removes any
            // existing file at the destination before calling this.
            CS_UtilitiesFileIO.FileMove(_SourceFilenameAndFolder
                , CS_UtilitiesFileIO.FilePathCombine(_DestFolder, _DestFilename));
        }
        public void BackupFileDelete(string _Folder, string _Filename, string _Extension)
        {
            // Unlike copy and move, this concatenates the parts, so _Folder needs its trailing
            // separator.
            CS_UtilitiesFileIO.FileDelete(_Folder + _Filename + _Extension);
        }
        public DateTime BackupFileLastWriteDateTime(string _FilenameAndFolder)
        {
            return CS_UtilitiesFileIO.FileLastWriteDateTime(_FilenameAndFolder);
        }

        /// <summary>
        /// For each .n3 file in _Folder, appends to both lists without clearing them: the bare
        /// name, and a two-line label of the name plus its last-write time in dd/MM/yyyy HH:mm at a
        /// smaller size. Callers clear the lists and add the placeholder first.
        /// </summary>
        public void BackupFileGetAllBackups(string _Folder)
        {
            var _Files = CS_UtilitiesFileIO.FileGetAll(_Folder, "*.n3");
            foreach (var _File in _Files)
            {
                AvailableRestoresList.Add(CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_File));
                AvailableRestoresDisplayList.Add(
                    string.Format("{0}\n<size=14>{1}</size>", CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_File), BackupFileLastWriteDateTime(_File).ToString("dd/MM/yyyy HH:mm"))
                );
            }
        }
        #endregion PlayFab SAF DEBUG Functions
    }
}
