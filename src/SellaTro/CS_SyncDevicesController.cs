/*
 * Runs the sync room scene, where a host device pushes settings, backup files or a whole game set
 * to connected receiving devices, and where a receiver applies what arrives. Start wires the
 * buttons. Each send path checks that another device is connected, asks for confirmation in a
 * modal dialog and hands the data to CS_ServerSyncFunctions. The public Perform methods and the
 * static coroutines handle the receiving end. Game set transfers pack the set's folder into a
 * temporary .bytes file under the backup root, with exclusions chosen from the user's answers, and
 * the receiver unpacks it before rebuilding folders and indexes. The temporary files, the global
 * player lists and the reused campaign list are state that several of these paths read and reset.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using TNet;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Derives from TNEventReceiver so it can override OnEnable, OnDisable and OnDisconnect. Each
    /// override keeps its base call, so the base class still does its own work.
    /// </summary>
    public class CS_SyncDevicesController : TNEventReceiver
    {
        #region Variables and Assignments

        /// <summary>
        /// Scene references set in the Inspector. Start uses every field under both headers without
        /// a null check, so each one must be assigned in the scene.
        /// </summary>
        [Header("Main Setup")]
        [SerializeField] private CS_TMPThemeable TitleHeaderText    = null;
        [SerializeField] private Button          BackToMainMenuButton       = null;
        /// <summary>
        /// On the host this button shows the device's LAN and WAN addresses. On a receiver it is
        /// hidden.
        /// </summary>
        [SerializeField] private Button          DisplayConnectionInfoButton = null;
        /// <summary>
        /// Visible on the host from Start. On a receiver it starts hidden, and only
        /// PerformEnableSlaveSync can show it.
        /// </summary>
        [SerializeField] private GameObject      RightSyncControlPanel      = null;
        /// <summary>
        /// Host-only button that resends the current player list to the receivers.
        /// </summary>
        [SerializeField] private Button          RefreshDeviceListButton    = null;
        /// <summary>
        /// Host-only button that flips EnableSlaveSync and sends the new value.
        /// </summary>
        [SerializeField] private Button          ToggleSlaveSyncButton      = null;
        /// <summary>
        /// Each sync button below calls CheckforConnectedDevices before it does anything else.
        /// </summary>
        [Header("Sync Options")]
        [SerializeField] private Button                  SyncSettingsButton  = null;
        [SerializeField] private Button                  SyncGameSetButton   = null;
        /// <summary>
        /// Sends the backup picked in RestoresAvailable, together with its optional bundle file.
        /// </summary>
        [SerializeField] private Button           SyncBackupFileButton = null;
        /// <summary>
        /// Lists the backups found in the backup root. Each row's string value is the bare file
        /// name, and row 0 holds an empty value for "No Backup Selected".
        /// </summary>
        [SerializeField] private CS_DropDownWithButtonNew RestoresAvailable   = null;

        /// <summary>
        /// Draws the connected devices table. Start calls DisplayTable once, after this device has
        /// been added to the player lists.
        /// </summary>
        public              CS_SyncDevicesConnectedDeviceList SyncDevicesConnectedDeviceList = null;
        /// <summary>
        /// A single list instance that SelectCampaigns reuses. Every choice clears and refills it
        /// before handing it to the callback, so anyone holding it sees the contents of the latest
        /// choice.
        /// </summary>
        private             List<DS_CampaignsJSON.DS_CampaignData> _CampaignList                = null;
        /// <summary>
        /// Local record of the last value sent to receivers. It starts false, so the first press of
        /// the toggle sends true.
        /// </summary>
        private             bool                              EnableSlaveSync        = false;

        #endregion

        #region Main Coroutines and Functions

        private void Start()
        {
            // Sets the presence text shown while this scene waits for devices.
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Waiting for Devices", "Being Syncer", "ugm", "The UGM", "ugm", "The UGM");
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);

            // Only the Host network type gets the master title. Every other value, including None,
            // gets the receiver title.
            TitleHeaderText.SetText($"{(CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection == CS_GlobalCollections.ENUM_NetworkType.Host ? "<b>MASTER (SENDER)</b>" : "<b>SLAVE (RECEIVER)</b>")} SYNC ROOM");

            // Created before any button can be pressed, because every path in SelectCampaigns
            // clears this list.
            _CampaignList          = new List<DS_CampaignsJSON.DS_CampaignData>();

            // Runs before DisplayTable, so this device is already in the shared player lists when
            // the table is first drawn.
            SetMyDeviceDetails();

            // Load the playerss list...
            SyncDevicesConnectedDeviceList.DisplayTable();

            // BUTTON ONCLICK ASSIGNMENTS
            BackToMainMenuButton.onClick.AddListener(() => { SelectBackToMainMenu();});
            // Goes straight to the confirmation dialog in SendSyncSettings, but only after the
            // connected-device check has passed.
            SyncSettingsButton.onClick.AddListener(() => { if (CheckforConnectedDevices()) SendSyncSettings(); });
            // Chains four dialogs through callbacks: the characters question, the game set picker,
            // the campaign picker and then the confirmation in SendSyncGameSet. The campaign
            // picker runs as a coroutine because it loads the chosen set's data first.
            SyncGameSetButton.onClick.AddListener(() =>
            {
                if (CheckforConnectedDevices())
                {
                    // Answering no to characters does not end the chain. The chain continues with
                    // false.
                    IncludeCharacters(_IncludeCharacters =>
                    {
                        SelectGameSet(_ChosenGameSet =>
                        {
                            // A null game set means the picker was cancelled, so no campaign
                            // dialog opens.
                            if (_ChosenGameSet != null)
                            {
                                // The chosen set's ID is passed on, so SelectCampaigns loads that
                                // set's campaigns before it offers them.
                                StartCoroutine(SelectCampaigns(_ChosenGameSet.ID,
                                    _IncludeCampaigns =>
                                    {
                                        // Null means the campaign picker was cancelled and nothing
                                        // is sent. An empty list means no campaigns, and the sync
                                        // still goes ahead.
                                        if (_IncludeCampaigns != null)
                                            SendSyncGameSet(_ChosenGameSet, _IncludeCharacters, _IncludeCampaigns);
                                    }));
                            }
                        });
                    });
                }
            });
            // Checks the dropdown selection inside SendSyncBackupFile, after the connected-device
            // check.
            SyncBackupFileButton.onClick.AddListener(() => { if (CheckforConnectedDevices()) SendSyncBackupFile(); });

            // Two parallel lists. Index i of the display text matches index i of the file names,
            // so the dropdown can return the bare name for the chosen row.
            List<string> _RestoresAvailables = new List<string>();
            List<string> _Filenames          = new List<string>();
            // Row 0 pairs the placeholder text with an empty name. SendSyncBackupFile treats that
            // empty name as no selection.
            _RestoresAvailables.Add("No Backup Selected");
            _Filenames.Add("");

            // Only .n3 files get rows. A .n3bundle with the same base name is picked up later,
            // when sending.
            foreach (var file in CS_UtilitiesFileIO.FileGetAll(CS_GlobalConst.__BACKUPRESTORE_ROOT__, "*.n3"))
            {
                // The display text puts the file name on the first line and its last write time
                // below it in a smaller font, formatted as day/month/year then 24-hour
                // hours:minutes.
                _RestoresAvailables.Add(
                    $"{CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(file)}\n<size=14>{CS_UtilitiesFileIO.FileLastWriteDateTime(file):dd/MM/yyyy HH:mm}</size>");
                // Stores the name without its extension. The send path adds .n3 or .n3bundle back
                // onto it.
                _Filenames.Add(CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(file));
            }

            // Passes the display list and the name list together, so each row carries its file
            // name as its string value.
            RestoresAvailable.SetUpDropdown(_RestoresAvailables, null, _Filenames, null);

            // NEEDED FOR THE HOST
            if (CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection ==
                CS_GlobalCollections.ENUM_NetworkType.Host)
            {
                // The address popup is only wired on the host. The addresses come from TNet's
                // Tools class.
                DisplayConnectionInfoButton.onClick.AddListener(() =>
                {
                    CS_DialogModule.DialogController.DisplayInformationBox(
                        $"<b><u><size=16>Local LAN Connection</size></u></b><br><color=yellow>{Tools.localAddress}</color><br><b><u><size=16>Remote WAN Connection</size></u></b><br><color=yellow>{Tools.externalAddress}</color>",0f);
                });
                RefreshDeviceListButton.onClick.AddListener(() =>
                {
                    // Pushes the host's current player list to every receiver, the same call
                    // CheckforConnectedDevices makes.
                    CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SendCurrentListToSlaveDevices();
                });
                // The toggle also needs another connected device before it flips anything.
                ToggleSlaveSyncButton.onClick.AddListener(() => { if (CheckforConnectedDevices()) SendEnableSlaveSync(); });
                RightSyncControlPanel.SetActive(true);
                RefreshDeviceListButton.gameObject.SetActive(true);
                ToggleSlaveSyncButton.gameObject.SetActive(true);
            }
            else // NEEDED FOR THE SLAVE
            {
                // A receiver gets none of the host controls. The right panel can be shown again
                // later through PerformEnableSlaveSync.
                DisplayConnectionInfoButton.gameObject.SetActive(false);
                RightSyncControlPanel.SetActive(false);
                RefreshDeviceListButton.gameObject.SetActive(false);
                ToggleSlaveSyncButton.gameObject.SetActive(false);
            }

            // Creates the backup root if it is missing, because the temporary transfer files and
            // received backups are written there.
            if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__BACKUPRESTORE_ROOT__))
                CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__BACKUPRESTORE_ROOT__);
            // Only an informational notice. The room stays usable for local network connections.
            if(!CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet)
                CS_DialogModule.DialogController.DisplayInformationBox("You have no internet so only local network connections are possible.", 0f);
        }

        private void Update()
        {
            // Escape has two exclusive outcomes. If help is open, it only closes help. Otherwise
            // it opens the leave-room question.
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen) SelectBackToMainMenu();
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen) CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }
        
        protected override void OnEnable()
        {
            base.OnEnable();
            // Subscribed here and removed in OnDisable, so the handler is attached only while this
            // component is enabled and is not added twice.
            TNManager.onHostChanged += OnHostChanged;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Must stay paired with the subscription in OnEnable, or a disabled controller would
            // keep receiving host changes.
            TNManager.onHostChanged -= OnHostChanged;
        }

        /// <summary>
        /// A host change is handled like a disconnect: the temporary transfer files are removed and
        /// the user is sent to the system options scene.
        /// </summary>
        private void OnHostChanged(Channel ch)
        {
            RemoveTemporaryFiles();
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__SystemOptions", null, true);
        }

        // This is called after TNManager.onDisconnected
        protected override void OnDisconnect()
        {
            // Clears the temporary transfer files before leaving, so a half-finished transfer does
            // not stay in the backup root.
            RemoveTemporaryFiles();
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__SystemOptions", null, true);
        }

        /// <summary>
        /// Deletes the two pairs of fixed temporary transfer files (send and receive) from the
        /// backup root. Each file is checked before it is deleted, so this can be called at any
        /// time, even when none exist. It is static so the static transfer coroutines can call it
        /// too.
        /// </summary>
        internal static void RemoveTemporaryFiles()
        {
            if (CS_UtilitiesFileIO.FileExists($"{CS_GlobalConst.__BACKUPRESTORE_ROOT__}ugm_gs_rec.bytes"))
                CS_UtilitiesFileIO.FileDelete($"{CS_GlobalConst.__BACKUPRESTORE_ROOT__}ugm_gs_rec.bytes");
            if (CS_UtilitiesFileIO.FileExists($"{CS_GlobalConst.__BACKUPRESTORE_ROOT__}ugm_gs_snd.bytes"))
                CS_UtilitiesFileIO.FileDelete($"{CS_GlobalConst.__BACKUPRESTORE_ROOT__}ugm_gs_snd.bytes");
            if (CS_UtilitiesFileIO.FileExists($"{CS_GlobalConst.__BACKUPRESTORE_ROOT__}ugm_gs_rec2.bytes"))
                CS_UtilitiesFileIO.FileDelete($"{CS_GlobalConst.__BACKUPRESTORE_ROOT__}ugm_gs_rec2.bytes");
            if (CS_UtilitiesFileIO.FileExists($"{CS_GlobalConst.__BACKUPRESTORE_ROOT__}ugm_gs_snd2.bytes"))
                CS_UtilitiesFileIO.FileDelete($"{CS_GlobalConst.__BACKUPRESTORE_ROOT__}ugm_gs_snd2.bytes");
        }
        
        public void SelectBackToMainMenu()
        {
            // Cancel does nothing. Disconnect shuts the network down and removes the temporary
            // files before the system options scene starts loading.
            var _ReturnToMainMenuDialog = new ModalPanelDetails("", "Closing the Sync Room will deactivate the connection.") {Button1Details = new EventButtonDetails("Cancel", () => { }), Button2Details = new EventButtonDetails("Disconnect", () => { SelectDeactivateServer(); RemoveTemporaryFiles(); CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__SystemOptions", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true); }) };
            CS_DialogModule.DialogController.AskQuestion(_ReturnToMainMenuDialog, true);
        }

        /// <summary>
        /// Disconnects, stops the local server, empties the shared connected players list and sets
        /// the connection type back to None, so a later visit starts with no connection.
        /// </summary>
        public void SelectDeactivateServer()
        {
            CS_GlobalNetworking.GlobalNetworkingInstance.DisconnectFromServer();
            CS_GlobalNetworking.GlobalNetworkingInstance.DeactivateTheServer();
            CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Clear();
            CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection = CS_GlobalCollections.ENUM_NetworkType.None;
        }

        /// <summary>
        /// Registers this device in the global player lists, using its TNet player ID and the
        /// broadcast name from settings.
        /// </summary>
        private void SetMyDeviceDetails()
        {
            // MyPlayers is created or emptied first, so it always ends up holding exactly this one
            // entry. ConnectedPlayersList below is only appended to.
            if (CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers == null) CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers = new List<CS_ConnectedPlayerData>();
            else CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Clear();

            CS_ConnectedPlayerData _Player = new CS_ConnectedPlayerData();
            _Player.NetworkID           = TNManager.playerID;
            _Player.PlayerBroadcastName = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName;
            CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Add(_Player);

            // A second, separate object with the same values goes into ConnectedPlayersList, so
            // changing one entry does not alter the other.
            CS_ConnectedPlayerData _MyPlayer = new CS_ConnectedPlayerData();
            _MyPlayer.NetworkID           = TNManager.playerID;
            _MyPlayer.PlayerBroadcastName = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName;
            CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Add(_MyPlayer);
        }

        /// <summary>
        /// Returns true only when ConnectedPlayersList holds more than one entry.
        /// SetMyDeviceDetails puts this device in that list, so a count of 1 means this device
        /// alone. With one receiver connected the count is 2 and the sync proceeds.
        /// </summary>
        private bool CheckforConnectedDevices()
        {
            // Every check resends the current list to receivers before counting, even when the
            // check then fails.
            CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SendCurrentListToSlaveDevices();
            if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count <= 1)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("NO DEVICES CONNECTED<br>You have no devices connected. Connect some devices to sync.", 0f);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Flips the local flag and sends the new value, so successive presses send true, false,
        /// true, starting from false.
        /// </summary>
        public void SendEnableSlaveSync() { EnableSlaveSync = !EnableSlaveSync; CS_ServerSyncFunctions.ServerSyncFunctionsInstance.EnableSlaveSync(EnableSlaveSync);}
        /// <summary>
        /// Receiving side of the toggle. Shows or hides the right control panel to match the value
        /// the host sent.
        /// </summary>
        public void PerformEnableSlaveSync(bool _EnableSlaveSync) { RightSyncControlPanel.SetActive(_EnableSlaveSync);}
        
        #endregion

        #region Sync Settings Functions

        /// <summary>
        /// Nothing is sent until the user confirms. The settings object is built inside the confirm
        /// callback, so it holds the values current at the moment of the click.
        /// </summary>
        private void SendSyncSettings()
        {
            var _SyncSettingsDialog = new ModalPanelDetails("", "Syncing the UGM System Settings is dangerous. Are you sure you want to do this?") { Button1Details = new EventButtonDetails("No Way", () => { }), Button2Details = new EventButtonDetails("Sync Settings", () =>
            {
                // Copies a chosen subset of the settings into a fresh object, and any setting not
                // listed is left out of the sync. This list has to match the fields applied in
                // PerformSyncSettings, so a newly synced setting needs adding in both places.
                var _GameSetData = new DS_SettingsJSON
                {
                    RollingType              = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.RollingType,
                    Track1Percentage         = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track1Percentage,
                    Track2Percentage         = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track2Percentage,
                    Track3Percentage         = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track3Percentage,
                    GraphicsQuality          = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.GraphicsQuality,
                    UGMTheme                 = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMTheme,

                    MaxSizeMaps_Int          = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeMaps_Int,
                    MaxSizeImages_Int        = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeImages_Int,
                    MaxSizeThumb_Int         = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeThumb_Int,
                    MaxSizeCard_Int          = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeCard_Int,
                    MaxSizeSpecImage_Int     = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeSpecImage_Int,

                    SoundQuality             = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SoundQuality,
                    OverallVolume_Int        = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.OverallVolume_Int,
                    MusicVolume_Int          = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MusicVolume_Int,
                    SFXVolume_Int            = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SFXVolume_Int,
                    MaxSFXChannels_Int       = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSFXChannels_Int,
                    MusicReverb_Int          = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MusicReverb_Int,
                    SFXReverb_Int            = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SFXReverb_Int,

                    AllowedConnections       = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.AllowedConnections,
                    ConnectionMethod         = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ConnectionMethod,
                    ReceiveNetworkSoundCues  = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ReceiveNetworkSoundCues,

                    EnableDebugMode          = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EnableDebugMode,

                    CompressionMethod        = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.CompressionMethod,


                    EncounterSkipDeadBadGuys  = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterSkipDeadBadGuys,
                    EncounterHideDeadBadGuys  = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterHideDeadBadGuys,
                    EncounterAutoRollBadGuys  = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterAutoRollBadGuys,
                    EncounterAlwaysRerollTies = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterAlwaysRerollTies,
                };
                // Sends the whole settings object in one call to the receivers.
                CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SyncSettings(_GameSetData);
            }) };
            CS_DialogModule.DialogController.AskQuestion(_SyncSettingsDialog, true);
        }

        /// <summary>
        /// Applies each received field over the local settings, saves them, closes the progress box
        /// and tells the user. Only the fields listed here change, and every other local setting is
        /// kept as it was.
        /// </summary>
        public void PerformSyncSettings(DS_SettingsJSON _NewSettingsData)
        {
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.RollingType              = _NewSettingsData.RollingType;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track1Percentage         = _NewSettingsData.Track1Percentage;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track2Percentage         = _NewSettingsData.Track2Percentage;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track3Percentage         = _NewSettingsData.Track3Percentage;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.GraphicsQuality          = _NewSettingsData.GraphicsQuality;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMTheme                 = _NewSettingsData.UGMTheme;

            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeMaps_Int          = _NewSettingsData.MaxSizeMaps_Int;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeImages_Int        = _NewSettingsData.MaxSizeImages_Int;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeThumb_Int         = _NewSettingsData.MaxSizeThumb_Int;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeCard_Int          = _NewSettingsData.MaxSizeCard_Int;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeSpecImage_Int     = _NewSettingsData.MaxSizeSpecImage_Int;

            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SoundQuality             = _NewSettingsData.SoundQuality;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.OverallVolume_Int        = _NewSettingsData.OverallVolume_Int;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MusicVolume_Int          = _NewSettingsData.MusicVolume_Int;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SFXVolume_Int            = _NewSettingsData.SFXVolume_Int;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSFXChannels_Int       = _NewSettingsData.MaxSFXChannels_Int;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MusicReverb_Int          = _NewSettingsData.MusicReverb_Int;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SFXReverb_Int            = _NewSettingsData.SFXReverb_Int;

            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.AllowedConnections       = _NewSettingsData.AllowedConnections;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ConnectionMethod         = _NewSettingsData.ConnectionMethod;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ReceiveNetworkSoundCues  = _NewSettingsData.ReceiveNetworkSoundCues;

            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EnableDebugMode          = _NewSettingsData.EnableDebugMode;

            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.CompressionMethod        = _NewSettingsData.CompressionMethod;


            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterSkipDeadBadGuys= _NewSettingsData.EncounterSkipDeadBadGuys;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterHideDeadBadGuys= _NewSettingsData.EncounterHideDeadBadGuys;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterAutoRollBadGuys= _NewSettingsData.EncounterAutoRollBadGuys;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterAlwaysRerollTies = _NewSettingsData.EncounterAlwaysRerollTies;
            // Saved once, after every field has been assigned, so the file on disk gets the full
            // set of changes at once.
            CS_GlobalData.GlobalDataInstance.SettingsData.SaveJSON();

            // Closes any progress box still showing before the confirmation notice appears.
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
            CS_DialogModule.DialogController.DisplayInformationBox("SETTING SYNCHRONISED<br>The host has sync'ed the settings with this device.", 0f);
        }

        #endregion

        #region Sync Backup File
        
        /// <summary>
        /// Sends the backup chosen in the dropdown.
        /// </summary>
        private void SendSyncBackupFile()
        {
            // An empty name, such as the one on the "No Backup Selected" row, stops here with a
            // notice before any dialog opens.
            if (string.IsNullOrEmpty(RestoresAvailable.GetStringValueByIndex(RestoresAvailable.DropDownField.value)))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("NO BACKUP FILE SELECTED<br>You have not chosen a backup file to sync.", 0f);
                return;
            }

            // Both paths come from the same base name. Choosing "Campaign1" gives Campaign1.n3 and
            // Campaign1.n3bundle in the backup root.
            string _FileName       = $"{CS_GlobalConst.__BACKUPRESTORE_ROOT__}{RestoresAvailable.GetStringValueByIndex(RestoresAvailable.DropDownField.value)}.n3";
            string _FileBundleName = $"{CS_GlobalConst.__BACKUPRESTORE_ROOT__}{RestoresAvailable.GetStringValueByIndex(RestoresAvailable.DropDownField.value)}.n3bundle";

            // Shows only the main file's name in the question, even when a bundle will also be
            // sent.
            var _FileSyncDialog = new ModalPanelDetails("", $"Syncing UGM Backup Files can dangerous. Are you sure you want to sync the backup: {CS_UtilitiesFileIO.FileGetFileName(_FileName)}?");

            _FileSyncDialog.Button1Details = new EventButtonDetails("No Way", () => { });
            // The main .n3 file must exist for anything to be sent. The bundle is optional and is
            // sent as null when it is absent.
            _FileSyncDialog.Button2Details = new EventButtonDetails("Send", () =>
            {
                // ReSharper disable once InvertIf
                if (CS_UtilitiesFileIO.FileExists(_FileName))
                {
                    // Shown just before the file bytes are read and passed on for sending.
                    CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Sending Files", "Transmitting sync files...");
                    // ReSharper disable once ConvertIfStatementToConditionalTernaryExpression
                    if (CS_UtilitiesFileIO.FileExists(_FileBundleName))
                        CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SyncBackupFile(RestoresAvailable.GetStringValueByIndex(RestoresAvailable.DropDownField.value), CS_UtilitiesFileIO.FileReadAllBytes(_FileName), CS_UtilitiesFileIO.FileReadAllBytes(_FileBundleName));
                    else
                        CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SyncBackupFile(RestoresAvailable.GetStringValueByIndex(RestoresAvailable.DropDownField.value), CS_UtilitiesFileIO.FileReadAllBytes(_FileName), null);
                }
                // Runs on every path through this callback, including when the main file was
                // missing and nothing was sent.
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
            });
            CS_DialogModule.DialogController.AskQuestion(_FileSyncDialog, true);
        }

        /// <summary>
        /// Receiving side of a backup sync. Writes the received bytes into the local backup root
        /// under the name the host sent.
        /// </summary>
        public void PerformSyncBackupFile(string _BackupName, byte[] _FileMainData, byte[] _FileBundleData)
        {
            // The received name must pass IsPlainBackupName before it is joined into a path.
            // Otherwise the sync is cancelled with a notice.
            if (!IsPlainBackupName(_BackupName))
            {
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
                CS_DialogModule.DialogController.DisplayInformationBox("BACKUP FILE SYNC CANCELLED<br>The received backup file name is not valid.", 0f);
                return;
            }

            // Builds both target paths in the backup root from the same validated base name.
            string _FileName       = $"{CS_GlobalConst.__BACKUPRESTORE_ROOT__}{_BackupName}.n3";
            string _FileBundleName = $"{CS_GlobalConst.__BACKUPRESTORE_ROOT__}{_BackupName}.n3bundle";

            // If the main file already exists, the user has to choose. Cancel leaves both local
            // files untouched, and Overwrite deletes them and writes the new data.
            if (CS_UtilitiesFileIO.FileExists(_FileName))
            {
                // Hidden before the question appears, so the progress box does not cover the
                // dialog.
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
                var _FileOverwriteDialog = new ModalPanelDetails("", $"Sync'd backup file {_BackupName}.n3 already exists?");
                _FileOverwriteDialog.Button1Details = new EventButtonDetails("Cancel", () =>
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("BACKUP FILE SYNC CANCELLED<br>You have chosen to cancel the backup file sync.", 0f);
                    CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
                });
                _FileOverwriteDialog.Button2Details = new EventButtonDetails("Overwrite", () =>
                {
                    CS_UtilitiesFileIO.FileDelete(_FileName);
                    // Any old bundle is deleted even when no new bundle arrived, so an old bundle
                    // is never left paired with a new main file.
                    if (CS_UtilitiesFileIO.FileExists(_FileBundleName))
                    {
                        CS_UtilitiesFileIO.FileDelete(_FileBundleName);
                    }
                    CS_UtilitiesFileIO.FileWriteAllBytes(_FileName, _FileMainData);
                    // Null bundle data means the sender had no bundle, so none is written.
                    if (_FileBundleData != null)
                    {
                        CS_UtilitiesFileIO.FileWriteAllBytes(_FileBundleName, _FileBundleData);
                    }
                    CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
                    CS_DialogModule.DialogController.DisplayInformationBox("BACKUP FILE SYNCHRONISED<br>The host has sync'ed the backup file with this device.", 0f);
                });
                CS_DialogModule.DialogController.AskQuestion(_FileOverwriteDialog, true);
                return;
            }

            // Reached only when the main file is absent. The same delete-then-write steps as
            // Overwrite run here without asking.
            CS_UtilitiesFileIO.FileDelete(_FileName);
            if (CS_UtilitiesFileIO.FileExists(_FileBundleName))
                CS_UtilitiesFileIO.FileDelete(_FileBundleName);
            CS_UtilitiesFileIO.FileWriteAllBytes(_FileName, _FileMainData);
            // As in the overwrite branch, a bundle is written only when bundle bytes were
            // received.
            if (_FileBundleData != null)
                CS_UtilitiesFileIO.FileWriteAllBytes(_FileBundleName, _FileBundleData);
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
            CS_DialogModule.DialogController.DisplayInformationBox("BACKUP FILE SYNCHRONISED<br>The host has sync'ed the backup file with this device.", 0f);
        }

        /// <summary>
        /// Accepts only a single plain file name. Backup names, game set IDs and campaign IDs all
        /// pass through it before they are joined into folder paths.
        /// </summary>
        private static bool IsPlainBackupName(string _BackupName)
        {
            // Null, empty, "." and ".." are rejected first. The last two would point at the
            // current or parent folder once placed in a path.
            if (string.IsNullOrEmpty(_BackupName) || _BackupName == "." || _BackupName == "..") return false;
            // Any character that is invalid in a file name on this platform returns false.
            if (_BackupName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return false;
            // Both slash kinds are rejected on every platform, so "a/b" fails even where only one
            // of them separates folders.
            if (_BackupName.IndexOf('/') >= 0 || _BackupName.IndexOf('\\') >= 0) return false;
            // A name equals its own file-name part only when it has no folder part. "Weekly"
            // passes, while "sub/Weekly" would come back as "Weekly" and fail.
            return _BackupName == Path.GetFileName(_BackupName);
        }

        #endregion

        #region Sync GameSet
        
        /// <summary>
        /// Asks whether to include characters and reports the answer through the callback: false
        /// for "No Way", true for "Include Characters". Neither button cancels the chain.
        /// </summary>
        private void IncludeCharacters(UnityAction<bool> _IncludeCharacters)
        {
            var _IncludeCharactersDialog = new ModalPanelDetails("", $"Do you want to include all the characters in the sync?  This will overwrite all characters on the destination devices.");
            _IncludeCharactersDialog.Button1Details = new EventButtonDetails("No Way", () => { _IncludeCharacters?.Invoke(false); });
            _IncludeCharactersDialog.Button2Details = new EventButtonDetails("Include Characters", () => { _IncludeCharacters?.Invoke(true); });
            CS_DialogModule.DialogController.AskQuestion(_IncludeCharactersDialog, true);
        }

        /// <summary>
        /// Opens the game set picker and reports the chosen set through the callback, or null on
        /// Cancel.
        /// </summary>
        private void SelectGameSet(UnityAction<DS_GameSetsJSON.DS_GameSetData> _IncludeGameSet)
        {
            var _GameSetSelectionDialog = new ModalPanelDetails<UnityAction<DS_GameSetsJSON.DS_GameSetData>>("Game Set Selection", "Game Sets");
            _GameSetSelectionDialog.Button1Details = new EventButtonDetails<UnityAction<DS_GameSetsJSON.DS_GameSetData>>("Cancel", _ => { _IncludeGameSet?.Invoke(null); });
            _GameSetSelectionDialog.Button2Details = new EventButtonDetails<UnityAction<DS_GameSetsJSON.DS_GameSetData>>("Accept", _ChosenGameSet => { _IncludeGameSet?.Invoke(_ChosenGameSet); });
            CS_DialogGameModule.DialogController.GameSetBuilderDialog(_GameSetSelectionDialog, false, "");
        }

        /// <summary>
        /// Loads the chosen set's data first, so the global campaign list read below belongs to
        /// that set.
        /// </summary>
        private IEnumerator SelectCampaigns(string _GameSetID, UnityAction<List<DS_CampaignsJSON.DS_CampaignData>> _IncludedCampaigns)
        {
            yield return CS_GlobalData.GlobalDataInstance.LoadGameSetData(_GameSetID);
            // A set with no campaigns gets an empty list right away, with no dialog.
            if (CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.CampaignData.Count > 0)
            {
                // Cancel reports null, None reports an empty list, All reports every campaign and
                // Single reports just the one picked.
                var _GameSetSelectionDialog = new ModalPanelDetails<UnityAction<DS_CampaignsJSON.DS_CampaignData>>("Game Set Selection", "Game Sets");
                _GameSetSelectionDialog.Button1Details = new EventButtonDetails<UnityAction<DS_CampaignsJSON.DS_CampaignData>>("Cancel", _ => { _IncludedCampaigns?.Invoke(null); });
                _GameSetSelectionDialog.Button2Details = new EventButtonDetails<UnityAction<DS_CampaignsJSON.DS_CampaignData>>("None", _ =>
                {
                    // The shared list is cleared rather than replaced, so the callback receives
                    // the same instance each time.
                    _CampaignList.Clear();
                    _IncludedCampaigns?.Invoke(_CampaignList);
                });
                _GameSetSelectionDialog.Button3Details = new EventButtonDetails<UnityAction<DS_CampaignsJSON.DS_CampaignData>>("All", _ =>
                {
                    _CampaignList.Clear();
                    // Copies every campaign of the loaded set in its stored order.
                    foreach (var _Campaign in CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.CampaignData)
                    {
                        _CampaignList.Add(_Campaign);
                    }
                    _IncludedCampaigns?.Invoke(_CampaignList);
                });
                _GameSetSelectionDialog.Button4Details = new EventButtonDetails<UnityAction<DS_CampaignsJSON.DS_CampaignData>>("Single", _ChosenCampaign =>
                {
                    _CampaignList.Clear(); 
                    _CampaignList.Add(_ChosenCampaign);
                    _IncludedCampaigns?.Invoke(_CampaignList);
                });
                // The campaign picker reports its choice only through the button callbacks above.
                CS_DialogGameModule.DialogController.CampaignBuilderDialog(_GameSetSelectionDialog, false, "");
            }
            else
            {
                _CampaignList.Clear();
                _IncludedCampaigns?.Invoke(_CampaignList);
            }
        }

        /// <summary>
        /// Last confirmation before the set is built and sent. The packing and sending run in
        /// GenerateTheFileForTransfer as a coroutine.
        /// </summary>
        private void SendSyncGameSet(DS_GameSetsJSON.DS_GameSetData _ChosenGameSet, bool _IncludeCharacters, List<DS_CampaignsJSON.DS_CampaignData> _IncludedCampaigns)
        {
            var _GameSetReadDialog   = new ModalPanelDetails("", "Syncing UGM Game Set is dangerous. Are you sure you want to do this?") { Button1Details = new EventButtonDetails("No Way", () => { }), Button2Details  = new EventButtonDetails("Sync GameSet", () => StartCoroutine(GenerateTheFileForTransfer(_ChosenGameSet, _IncludeCharacters, _IncludedCampaigns))) };
            CS_DialogModule.DialogController.AskQuestion(_GameSetReadDialog, true);
        }

        /// <summary>
        /// Packs the listed files into an in-memory byte array and returns it. The callback shows
        /// each file name with a ticker unless generation is silent.
        /// </summary>
        internal static byte[] GenerateRemoteFilesListForTransfer(List<string> _FileList, bool _SilentGenerate)
        {        
            if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__BACKUPRESTORE_ROOT__)) 
                CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__BACKUPRESTORE_ROOT__);

            byte[] _ByteData = CS_LoadSaveCompressionModule.CompressDirectoryList(_FileList, (_CompressFileName, _Ticker) =>
            {
                if (!_SilentGenerate) CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox($"Generating Files {_Ticker}", CS_UtilitiesFileIO.FileGetFileName(_CompressFileName));
            });
            // The progress box is hidden at the end whether or not the generation was silent.
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();

            return _ByteData;
        }
        
        /// <summary>
        /// Coroutine version that packs the listed files into _Filename instead of returning bytes.
        /// It can clear the temporary files first when asked.
        /// </summary>
        internal static IEnumerator GenerateRemoteFilesListForTransfer(string _Filename, List<string> _FileList, bool _RemoveTemporaryFilesFirst, bool _SilentGenerate)
        {        
            if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__BACKUPRESTORE_ROOT__)) 
                CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__BACKUPRESTORE_ROOT__);
            // When requested, earlier temporary files are removed before the new archive is
            // written.
            if (_RemoveTemporaryFilesFirst) 
                RemoveTemporaryFiles();
            yield return CS_LoadSaveCompressionModule.CompressDirectoryList(_Filename, _FileList, (_CompressFileName, _Ticker) =>
            {
                if (!_SilentGenerate) CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox($"Generating Files {_Ticker}", CS_UtilitiesFileIO.FileGetFileName(_CompressFileName));
            });
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
        }

        // ReSharper disable once SuggestBaseTypeForParameter
        internal static IEnumerator GenerateRemoteGameFileForTransfer(DS_GameSetsJSON.DS_GameSetData _ChosenGameSet, bool _IncludeGameSetImage)
        {
            // We need to make sure the directory is created first
            if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__BACKUPRESTORE_ROOT__))
                CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__BACKUPRESTORE_ROOT__);
            // Starts from a cleared set of temporary files, then packs the game set folder into
            // ugm_gs_snd.bytes. Nothing is built if the game set folder does not exist.
            RemoveTemporaryFiles();
            
            if (CS_UtilitiesFileIO.DirectoryExists($"{string.Format(CS_GlobalConst.__JSON_GAMESET__, _ChosenGameSet.ID)}"))
            {
                string _FileName        = $"{CS_GlobalConst.__BACKUPRESTORE_ROOT__}ugm_gs_snd.bytes";
                string _SyncFolder      = $"{string.Format(CS_GlobalConst.__JSON_GAMESET__, _ChosenGameSet.ID)}";

                // ReSharper disable once JoinDeclarationAndInitializer
                string[] _Exclusions;
                // Character and campaign folders and their index files are always excluded. When
                // the image is not wanted, gsimage.png and gsimage.meta are excluded as well.
                if (_IncludeGameSetImage)
                {
                    _Exclusions = new []
                    {
                        CS_UtilitiesFileIO.ReplaceMainFilePath($"{string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _ChosenGameSet.ID)}"),
                        CS_UtilitiesFileIO.ReplaceMainFilePath($"{string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, _ChosenGameSet.ID)}"),
                        CS_UtilitiesFileIO.ReplaceMainFilePath(
                            $"{string.Format(CS_GlobalConst.__JSON_GAMESET__ + "characters.json", _ChosenGameSet.ID)}"),
                        CS_UtilitiesFileIO.ReplaceMainFilePath(
                            $"{string.Format(CS_GlobalConst.__JSON_GAMESET__ + "campaigns.json", _ChosenGameSet.ID)}")
                    };
                }
                else
                {
                    _Exclusions = new []
                    {
                        CS_UtilitiesFileIO.ReplaceMainFilePath($"{string.Format(CS_GlobalConst.__JSON_GAMESET__ + "gsimage.png", _ChosenGameSet.ID)}"),
                        CS_UtilitiesFileIO.ReplaceMainFilePath($"{string.Format(CS_GlobalConst.__JSON_GAMESET__ + "gsimage.meta", _ChosenGameSet.ID)}"),
                        CS_UtilitiesFileIO.ReplaceMainFilePath($"{string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _ChosenGameSet.ID)}"),
                        CS_UtilitiesFileIO.ReplaceMainFilePath($"{string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, _ChosenGameSet.ID)}"),
                        CS_UtilitiesFileIO.ReplaceMainFilePath(
                            $"{string.Format(CS_GlobalConst.__JSON_GAMESET__ + "characters.json", _ChosenGameSet.ID)}"),
                        CS_UtilitiesFileIO.ReplaceMainFilePath(
                            $"{string.Format(CS_GlobalConst.__JSON_GAMESET__ + "campaigns.json", _ChosenGameSet.ID)}")
                    };
                }
                
                // Progress shows each packed file's name with a ticker, and .ds_store files are
                // passed in the final argument.
                yield return CS_LoadSaveCompressionModule.CompressDirectoryNew(_SyncFolder, _FileName, (_CompressFileName, _Ticker) =>
                {
                    CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox($"Sending Files {_Ticker}", CS_UtilitiesFileIO.FileGetFileName(_CompressFileName));
                }, _Exclusions, null, new[] { ".ds_store" });

                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Generating Files", "Generating sync files...");
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
            }
        }

        /// <summary>
        /// Host side of a game set sync. It chooses exclusions from the user's answers, packs the
        /// set folder into ugm_gs_snd.bytes, reads it back and sends it with the set, the
        /// characters flag and the included campaign IDs. Nothing happens if the set's folder does
        /// not exist.
        /// </summary>
        internal static IEnumerator GenerateTheFileForTransfer(DS_GameSetsJSON.DS_GameSetData _ChosenGameSet, bool _IncludeCharacters, List<DS_CampaignsJSON.DS_CampaignData> _IncludedCampaigns)
        {
            if (CS_UtilitiesFileIO.DirectoryExists($"{string.Format(CS_GlobalConst.__JSON_GAMESET__, _ChosenGameSet.ID)}"))
            {
                string _FileName        = $"{CS_GlobalConst.__BACKUPRESTORE_ROOT__}ugm_gs_snd.bytes";
                string _SyncFolder      = $"{string.Format(CS_GlobalConst.__JSON_GAMESET__, _ChosenGameSet.ID)}";
                
                // Filled by one of four cases, depending on the characters flag and whether any
                // campaigns were chosen. A null campaign list counts as empty.
                string[] _Exclusions;
                // Include neither characters, nor any campaigns
                // ReSharper disable once ConvertIfStatementToSwitchStatement
                if (!_IncludeCharacters && (_IncludedCampaigns == null || _IncludedCampaigns.Count == 0))
                {
                    // Neither characters nor campaigns: both folders and both index files are
                    // excluded.
                    _Exclusions = new []
                    {
                        CS_UtilitiesFileIO.ReplaceMainFilePath($"{string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _ChosenGameSet.ID)}"),
                        CS_UtilitiesFileIO.ReplaceMainFilePath($"{string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, _ChosenGameSet.ID)}"),
                        CS_UtilitiesFileIO.ReplaceMainFilePath(
                            $"{string.Format(CS_GlobalConst.__JSON_GAMESET__ + "characters.json", _ChosenGameSet.ID)}"),
                        CS_UtilitiesFileIO.ReplaceMainFilePath(
                            $"{string.Format(CS_GlobalConst.__JSON_GAMESET__ + "campaigns.json", _ChosenGameSet.ID)}")
                    };
                }
                // Include neither characters
                else if (!_IncludeCharacters)
                {
                    // Campaigns without characters: the characters folder and characters.json are
                    // excluded, plus the folder of every campaign that was not chosen.
                    var _FileList = new List<string>();
                    _FileList.Add(CS_UtilitiesFileIO.ReplaceMainFilePath(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _ChosenGameSet.ID)));
                    _FileList.Add(CS_UtilitiesFileIO.ReplaceMainFilePath(string.Format(CS_GlobalConst.__JSON_GAMESET__ + "characters.json", _ChosenGameSet.ID)));
                    // Compares against the global campaign data that SelectCampaigns loaded for
                    // this set. If campaigns A, B and C exist and only B was chosen, A/ and C/ are
                    // excluded and B is packed.
                    foreach (var _Exclude in CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.CampaignData)
                    {
                        // Campaigns are matched by CampaignID, so a chosen campaign keeps its
                        // folder even if its object is a different instance.
                        if (_IncludedCampaigns.All(x => x.CampaignID != _Exclude.CampaignID))
                            _FileList.Add(CS_UtilitiesFileIO.ReplaceMainFilePath(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, _ChosenGameSet.ID) + _Exclude.CampaignID + "/"));
                    }

                    _Exclusions = _FileList.ToArray();
                }
                // Include neither campaigns
                else if (_IncludedCampaigns == null || _IncludedCampaigns.Count == 0)
                {
                    // Characters without campaigns: only the campaigns folder and campaigns.json
                    // are excluded.
                    _Exclusions = new []
                    {
                        CS_UtilitiesFileIO.ReplaceMainFilePath($"{string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, _ChosenGameSet.ID)}"),
                        CS_UtilitiesFileIO.ReplaceMainFilePath(
                            $"{string.Format(CS_GlobalConst.__JSON_GAMESET__ + "campaigns.json", _ChosenGameSet.ID)}")
                    };
                }
                // Include Characters & campaigns
                else
                {
                    // Both included: only the folders of unchosen campaigns are excluded, as in
                    // the example above.
                    var _FileList = new List<string>();
                    foreach (var _Exclude in CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.CampaignData)
                    {
                        if (_IncludedCampaigns.All(x => x.CampaignID != _Exclude.CampaignID))
                            _FileList.Add(CS_UtilitiesFileIO.ReplaceMainFilePath(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, _ChosenGameSet.ID) + _Exclude.CampaignID + "/"));
                    }

                    _Exclusions = _FileList.ToArray();
                }
                
                // Code 0 is the value FilesAreBeingReceived maps to "GM Generating Files".
                CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SyncFilesBeingReceived(0);

                // Yielded, so the archive is complete before it is read back below.
                yield return CS_LoadSaveCompressionModule.CompressDirectoryNew(_SyncFolder, _FileName, (_CompressFileName, _Ticker) =>
                {
                    CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox($"Sending Files {_Ticker}", CS_UtilitiesFileIO.FileGetFileName(_CompressFileName));
                }, _Exclusions, null, new[] { ".ds_store" });

                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Sending Files", "Transmitting sync files...");
                // Reads the whole packed file into memory and sends it in one call. An empty or
                // null campaign list is sent as null rather than as an empty array; otherwise only
                // the campaign IDs are sent.
                CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SyncFile(CS_UtilitiesFileIO.FileReadAllBytes(_FileName), _ChosenGameSet, _IncludeCharacters, (_IncludedCampaigns == null || _IncludedCampaigns.Count == 0) ? null : _IncludedCampaigns.Select(x => x.CampaignID).ToArray());

                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
            }
        }

        /// <summary>
        /// Asks a receiver whether to accept the GM's game set. "Let's Sync" at either step reports
        /// true. "No Thanks" leads to a second warning, where "No Sync" reports false. Each final
        /// button reports exactly once.
        /// </summary>
        private static void CopyOverGameSet(UnityAction<bool> _OverwriteGameSet)
        {
            var _GameSetReadDialog = new ModalPanelDetails("", $"GM requires you to sync with their Game Set, this will overwrite you current {CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GameSetName} Game Set.");
            _GameSetReadDialog.Button1Details = new EventButtonDetails("No Thanks", () =>
            {
                var _GameSetNoOverwriteDialog = new ModalPanelDetails("", "Warning, not syncing with the GM might mean some items are not available to your characters.")
                {
                    Button1Details = new EventButtonDetails("No Sync", () =>
                    {
                        _OverwriteGameSet?.Invoke(false);
                    }),
                    Button2Details = new EventButtonDetails("Let's Sync", () =>
                    {
                        _OverwriteGameSet?.Invoke(true);
                    })
                };
                CS_DialogModule.DialogController.AskQuestion(_GameSetNoOverwriteDialog, true);
            });
            _GameSetReadDialog.Button2Details  = new EventButtonDetails("Let's Sync", () =>
            {
                _OverwriteGameSet?.Invoke(true);
            });
            CS_DialogModule.DialogController.AskQuestion(_GameSetReadDialog, true);
        }

        // ReSharper disable once SuggestBaseTypeForParameter
        public static IEnumerator PerformSyncRemoteGameFile(byte[] _FileData, DS_GameSetsJSON.DS_GameSetData _GameSetData)
        {
            // Receiver path for a game set the GM pushes. RemoteSyncingInProgress stays true until
            // the end, which stops ReadInTheFileFromTransfer from showing its own finished
            // message.
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
            CS_ServerSyncFunctions.ServerSyncFunctionsInstance.RemoteSyncingInProgress = true;
            
            // Display options
            bool _Continue = false;
            bool _OverwriteGameSet = false;
            // The dialog answers through a callback, so the coroutine checks _Continue once per
            // frame until a button has been pressed.
            CopyOverGameSet(_Overwrite =>
            {
                _OverwriteGameSet = _Overwrite;
                _Continue = true;
            });
            while (!_Continue) yield return null;
            
            // Clears the temporary files after the answer arrives, on both paths.
            RemoveTemporaryFiles();

            // Only on acceptance: the set is added to the list if it is missing, the files are
            // unpacked in overwrite mode with characters off and no campaign deletions, and
            // GameSetSingle.json is rewritten.
            if (_OverwriteGameSet)
            {
                // Edit Game Set List
                if (!CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetExists(_GameSetData.ID))
                    CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData.Add(_GameSetData);
                
                // Save Game Set Details
                string _SyncFolder      = $"{string.Format(CS_GlobalConst.__JSON_GAMESET__, _GameSetData.ID)}";
                // Yielded, so the unpack, the folder checks and the reindexing finish before
                // GameSetSingle.json is read below.
                yield return ReadInTheFileFromTransfer(_FileData, _GameSetData, false, null, true);

                // Overwrite on the game set ID with the one sent over
                var _GameSetSingle = JsonUtility.FromJson<DS_GameSetSingleJSON>(CS_UtilitiesFileIO.FileReadAllText($"{_SyncFolder}/GameSetSingle.json"));
                // The parsed value is replaced by the received set data, and that data is written
                // back as indented JSON.
                _GameSetSingle = _GameSetData;
                CS_UtilitiesFileIO.FileWriteAllText($"{_SyncFolder}/GameSetSingle.json", JsonUtility.ToJson(_GameSetSingle, true));

                RemoveTemporaryFiles();
                // Reloads the game set list from disk, so memory matches what was saved during the
                // unpack.
                CS_GlobalData.GlobalDataInstance.GameSetsData.LoadJSON();
            }
            
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
            // Reports the set as installed whichever answer was given. The in-progress flag is
            // cleared last.
            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendGameSetInstalled(true);
            CS_ServerSyncFunctions.ServerSyncFunctionsInstance.RemoteSyncingInProgress = false;
        }

        // ReSharper disable once SuggestBaseTypeForParameter
        public void PerformSyncGameSet(byte[] _FileData, DS_GameSetsJSON.DS_GameSetData _GameSetData, bool _IncludeCharacters, string[] _IncludedCampaigns)
        {
            // Receiving side of a game set sync the host starts from this room. The progress box
            // is closed first, so the import questions are visible.
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
            // The set ID must pass IsPlainBackupName before it is used in a folder path.
            if (!IsPlainBackupName(_GameSetData.ID))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("GAMESET SYNC CANCELLED<br>The received game set ID is not valid.", 0f);
                return;
            }
            var _GameSetReadDialog = new ModalPanelDetails("", $"You have received a sync'd GameSet.<br>{_GameSetData.ID}: {_GameSetData.Name}<br>Do you want to import it?");
            _GameSetReadDialog.Button1Details = new EventButtonDetails("Cancel", () => { });
            _GameSetReadDialog.Button2Details = new EventButtonDetails("Import It", () =>
            {
                string _SyncFolder      = $"{string.Format(CS_GlobalConst.__JSON_GAMESET__, _GameSetData.ID)}";
                // A new set unpacks with overwrite false. If the folder exists, the user can
                // choose Overwrite, which deletes the whole folder first, or Merge, which unpacks
                // over the current files. Both pass true, so the list entry is replaced.
                if (CS_UtilitiesFileIO.DirectoryExists(_SyncFolder))
                {
                    var _GameSetExistsDialog = new ModalPanelDetails("", $"{_GameSetData.ID}: {_GameSetData.Name} already exists.<br>Do you want to overwrite it (Campaigns, Characters, etc)?");
                    _GameSetExistsDialog.Button1Details = new EventButtonDetails("Cancel", () => { });
                    _GameSetExistsDialog.Button2Details = new EventButtonDetails("Overwrite It", () =>
                    {
                        CS_UtilitiesFileIO.DirectoryDelete(_SyncFolder, true);
                        StartCoroutine(ReadInTheFileFromTransfer(_FileData, _GameSetData, _IncludeCharacters, _IncludedCampaigns, true));
                    });
                    _GameSetExistsDialog.Button3Details = new EventButtonDetails("Merge It", () =>
                    {
                        StartCoroutine(ReadInTheFileFromTransfer(_FileData, _GameSetData, _IncludeCharacters, _IncludedCampaigns, true));
                    });
                    CS_DialogModule.DialogController.AskQuestion(_GameSetExistsDialog, true);
                    return;
                }

                StartCoroutine(ReadInTheFileFromTransfer(_FileData, _GameSetData, _IncludeCharacters, _IncludedCampaigns, false));
            });
            CS_DialogModule.DialogController.AskQuestion(_GameSetReadDialog, true);
        }

        /// <summary>
        /// Maps a status code to the progress box: 0 generating, 1 receiving, 2 decompressing, 3
        /// processing with an optional message, 4 generating and transferring, 99 processing with
        /// the ticker in the title, 254 hide, and 255 hide and report a cancelled sync. Any other
        /// code does nothing. For example, code 99 with "map.png" and '|' shows "Processing Files|"
        /// over "map.png".
        /// </summary>
        public static void FilesAreBeingReceived(byte _Type, string _Message = null, char _Ticker = ' ')
        {
            if (_Type == 0)
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("GM Generating Files", "Please wait for generation to finish...");
            else if (_Type == 1)
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Receiving Files", "Please wait for transfer to finish...");
            else if (_Type == 2)
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Decompressing Files", "Please wait for decompressing to finish...");
            else if (_Type == 3)
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Processing Files", _Message != null ? _Message : "Please wait for processing to finish...");
            else if (_Type == 4)
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Generating & Transferring Files", "Please wait for generation and transfer to finish...");
            else if (_Type == 99)
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox($"Processing Files{_Ticker}", _Message != null ? _Message : "Please wait for processing to finish...");
            else if (_Type == 254)
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
            // ReSharper disable once ConvertIfStatementToSwitchStatement
            else if (_Type == 255)
            {
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
                CS_DialogModule.DialogController.DisplayInformationBox("Sync has been cancelled.", 0f);
            }
        }
        
        // ReSharper disable once SuggestBaseTypeForParameter
        internal static IEnumerator ReadInTheFileFromTransfer(byte[] _FileData, DS_GameSetsJSON.DS_GameSetData _ChosenGameSet, bool _IncludeCharacters, string[] _IncludedCampaigns, bool _Overwrite)
        {
            // Unpacks received game set bytes into the set's folder and brings the local lists
            // into line. The bytes are written to ugm_gs_rec.bytes first because the decompressor
            // takes a file name, and that file is deleted at the end.
            string _FileName        = $"{CS_GlobalConst.__BACKUPRESTORE_ROOT__}ugm_gs_rec.bytes";
            string _SyncFolder      = $"{string.Format(CS_GlobalConst.__JSON_GAMESET__, _ChosenGameSet.ID)}";
            
            CS_UtilitiesFileIO.FileWriteAllBytes(_FileName, _FileData);
            
            // The target folder is created if missing, so decompression has somewhere to write for
            // a new set.
            if (!CS_UtilitiesFileIO.DirectoryExists(_SyncFolder))
                CS_UtilitiesFileIO.DirectoryCreate(_SyncFolder);
            
            FilesAreBeingReceived(2);
            // Each included campaign's folder is deleted before unpacking, so its contents are
            // replaced rather than merged. Names that fail IsPlainBackupName are skipped, and the
            // whole step is skipped when the set ID fails it.
            if (_IncludedCampaigns != null && IsPlainBackupName(_ChosenGameSet.ID))
            {
                foreach (var _Campaign in _IncludedCampaigns)
                    if (IsPlainBackupName(_Campaign) && CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, _ChosenGameSet.ID) + _Campaign + "/"))
                        CS_UtilitiesFileIO.DirectoryDelete(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, _ChosenGameSet.ID) + _Campaign + "/", true);
            }
            // Progress uses code 99, so each unpacked file's name and the ticker appear as they
            // are written.
            yield return CS_LoadSaveCompressionModule.DecompressToDirectory(_FileName, _SyncFolder, (_CompressFileName, _Ticker) =>
            {
                FilesAreBeingReceived(99, CS_UtilitiesFileIO.FileGetFileName(_CompressFileName), _Ticker);
            });

            FilesAreBeingReceived(3, "Checking Game Set Entries...");
            // Even without overwrite, an ID that is already in the game set list switches to
            // overwrite, so the set is not added to the list a second time.
            if (!_Overwrite)
            {
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData.Count; i++)
                {
                    if (CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData[i].ID == _ChosenGameSet.ID)
                    {
                        _Overwrite = true;
                        break;
                    }
                }
            }
            // Overwrite replaces the matching list entry but keeps its local LicenceAccepted
            // value. The list is saved after the change.
            if (_Overwrite)
            {
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData.Count; i++)
                {
                    if (CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData[i].ID == _ChosenGameSet.ID)
                    {
                        _ChosenGameSet.LicenceAccepted = CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData[i].LicenceAccepted;
                        CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData[i] = _ChosenGameSet;
                        CS_GlobalData.GlobalDataInstance.GameSetsData.SaveJSON(); 
                        break;
                    }
                }
            }
            else
            {
                // A set that is new to this device always starts with LicenceAccepted false.
                _ChosenGameSet.LicenceAccepted = false;
                CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData.Add(_ChosenGameSet);
                CS_GlobalData.GlobalDataInstance.GameSetsData.SaveJSON(); 
            }
            
            // Check all the directories are in place...
            FilesAreBeingReceived(3, "Checking Folder Structure...");
            // Recreates any standard subfolder the archive did not contain, since the sender may
            // have excluded folders such as characters or campaigns.
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__, _ChosenGameSet.ID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__, _ChosenGameSet.ID));
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _ChosenGameSet.ID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _ChosenGameSet.ID));
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, _ChosenGameSet.ID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, _ChosenGameSet.ID));
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_SPECTATOR__, _ChosenGameSet.ID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_SPECTATOR__, _ChosenGameSet.ID));
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_THEME__, _ChosenGameSet.ID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_THEME__, _ChosenGameSet.ID));
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_MONSTERS__, _ChosenGameSet.ID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_MONSTERS__, _ChosenGameSet.ID));
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_EQUIPMENT__, _ChosenGameSet.ID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_EQUIPMENT__, _ChosenGameSet.ID));
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_AUDIO__, _ChosenGameSet.ID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_AUDIO__, _ChosenGameSet.ID));

            // Every campaign folder now present, old or newly unpacked, gets each of its standard
            // subfolders created if absent.
            foreach (var _CampaignFolder in CS_UtilitiesFileIO.DirectoryGetAll(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGNS__, _ChosenGameSet.ID), "*", SearchOption.TopDirectoryOnly))
            {
                if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AREA_ELEMENTS__, _ChosenGameSet.ID, CS_UtilitiesFileIO.FileGetFileName(_CampaignFolder))))
                    CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AREA_ELEMENTS__, _ChosenGameSet.ID, CS_UtilitiesFileIO.FileGetFileName(_CampaignFolder)));
                if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__, _ChosenGameSet.ID, CS_UtilitiesFileIO.FileGetFileName(_CampaignFolder))))
                    CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__, _ChosenGameSet.ID, CS_UtilitiesFileIO.FileGetFileName(_CampaignFolder)));
                if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__, _ChosenGameSet.ID, CS_UtilitiesFileIO.FileGetFileName(_CampaignFolder))))
                    CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__, _ChosenGameSet.ID, CS_UtilitiesFileIO.FileGetFileName(_CampaignFolder)));
                if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__, _ChosenGameSet.ID, CS_UtilitiesFileIO.FileGetFileName(_CampaignFolder))))
                    CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__, _ChosenGameSet.ID, CS_UtilitiesFileIO.FileGetFileName(_CampaignFolder)));
                if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, _ChosenGameSet.ID, CS_UtilitiesFileIO.FileGetFileName(_CampaignFolder))))
                    CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, _ChosenGameSet.ID, CS_UtilitiesFileIO.FileGetFileName(_CampaignFolder)));
                if (!CS_UtilitiesFileIO.DirectoryExists(string.Format( CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__, _ChosenGameSet.ID, CS_UtilitiesFileIO.FileGetFileName(_CampaignFolder))))
                    CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__, _ChosenGameSet.ID, CS_UtilitiesFileIO.FileGetFileName(_CampaignFolder)));
            }
            
            // Create missing index files...
            FilesAreBeingReceived(3, "Checking Character & Campaign Indexes...");
            // Empty "{}" index files are written only when absent, so both index files exist
            // before the reindex and existing indexes are not replaced.
            if (!CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + "characters.json", _ChosenGameSet.ID)))
                CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + "characters.json", _ChosenGameSet.ID), "{}");

            if (!CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + "campaigns.json", _ChosenGameSet.ID)))
                CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + "campaigns.json", _ChosenGameSet.ID), "{}");

            // Rebuilds the game set and character indexes first, then the campaign indexes, each
            // yielded until it finishes.
            yield return CS_UtilitiesModule.ReindexGameSetAndCharacterFileSystem();
            yield return CS_UtilitiesModule.ReindexCampaignFileSystem();
            
            // Deletes the received archive, then reloads the game set list from disk so memory
            // matches the saved entries.
            CS_UtilitiesFileIO.FileDelete(_FileName);
            CS_GlobalData.GlobalDataInstance.GameSetsData.LoadJSON();
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
            // This message is skipped while a GM-driven sync from PerformSyncRemoteGameFile is
            // running.
            if (!CS_ServerSyncFunctions.ServerSyncFunctionsInstance.RemoteSyncingInProgress)
                CS_DialogModule.DialogController.DisplayInformationBox("GAMESET SYNCHRONISED<br>The host has sync'ed the gameset with this device.", 0f);
        }

        #endregion
    }
}
