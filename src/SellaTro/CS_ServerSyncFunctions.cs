/*
 * Carries device-to-device sync traffic over TNet. Each public broadcast walks
 * ConnectedPlayersList and sends to devices whose NetworkID differs from the local entries in
 * MyPlayers. Each underscored [RFC] handler on the receiving device hands the payload to
 * SyncDevicesController or its static helpers. File, settings and backup senders first send
 * _TNSyncFilesBeingReceived with type 1 and then the payload to each target. A single instance is
 * kept in a static field set in Awake, and IsListening gates both directions. Backup names from
 * the network must be plain file names or are ignored, and the backup root directory is created on
 * demand before files are handed off.
 */
using System.Collections.Generic;

using UnityEngine;

using TNet;

using SellaTro.Data;

using SellaTro.Utilities.FileIO;

namespace SellaTro
{
    [RequireComponent(typeof(TNObject))]
    public class CS_ServerSyncFunctions : TNBehaviour
    {
        /// <summary>
        /// Controller the handlers forward to; most handlers return early when it is null, except
        /// those that call static controller methods.
        /// </summary>
        public CS_SyncDevicesController SyncDevicesController = null;

        public bool IsListening = true;

        public bool RemoteSyncingInProgress = false;

        public static CS_ServerSyncFunctions ServerSyncFunctionsInstance;





        /// <summary>
        /// Keeps the first instance in the static field; any later copy destroys its whole
        /// GameObject.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (ServerSyncFunctionsInstance == null)
                ServerSyncFunctionsInstance = this;
            else if (ServerSyncFunctionsInstance != this)
                Destroy(gameObject);
        }



        /// <summary>
        /// Receiving end of SendCurrentListToSlaveDevices. It replaces the shared
        /// ConnectedPlayersList with the received list outright rather than merging, refreshes the
        /// connected-device list filter, then forces a full garbage collection after the previous
        /// list reference is dropped.
        /// </summary>
        [RFC]
        private void _TNSendCurrentListToSlaveDevices(System.Collections.Generic.List<CS_ConnectedPlayerData> _ConnectedPlayersList)
        {
            if (!IsListening || SyncDevicesController == null)
                return;

            CS_DebugModule.NetworkInfo("Send Current List To Slave Devices Received");

            CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList = _ConnectedPlayersList;

            SyncDevicesController.SyncDevicesConnectedDeviceList.RefreshFilter();

            System.GC.Collect();
        }



        /// <summary>
        /// Sends the whole ConnectedPlayersList to each listed player whose NetworkID differs from
        /// an entry in MyPlayers. The inner loop breaks after the first differing entry, so each
        /// player gets at most one send. With one local entry that means every other device, and
        /// with MyPlayers empty nothing is sent. Example: list IDs 1, 2 and 3 with MyPlayers
        /// holding 1 sends to 2 and 3.
        /// </summary>
        public void SendCurrentListToSlaveDevices()
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Send Current List To Slave Devices Sent");

            foreach (CS_ConnectedPlayerData _NetworkPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                foreach (CS_ConnectedPlayerData _FoundPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_NetworkPlayer.NetworkID != _FoundPlayer.NetworkID)
                    {
                        tno.Send("_TNSendCurrentListToSlaveDevices", _NetworkPlayer.NetworkID, CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList);
                        break;
                    }
                }
            }
        }





        /// <summary>
        /// Passes the received flag straight to PerformEnableSlaveSync.
        /// </summary>
        [RFC]
        private void _TNEnableSlaveSync(bool _EnableSlaveSync)
        {
            if (!IsListening || SyncDevicesController == null)
                return;

            CS_DebugModule.NetworkInfo("Send Enable Slave Sync Received");

            SyncDevicesController.PerformEnableSlaveSync(_EnableSlaveSync);
        }



        /// <summary>
        /// Uses the same skip-local-player loop as SendCurrentListToSlaveDevices, sending only the
        /// boolean.
        /// </summary>
        public void EnableSlaveSync(bool _EnableSlaveSync)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Send Enable Slave Sync Sent");

            foreach (CS_ConnectedPlayerData _NetworkPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                foreach (CS_ConnectedPlayerData _FoundPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_NetworkPlayer.NetworkID != _FoundPlayer.NetworkID)
                    {
                        tno.Send("_TNEnableSlaveSync", _NetworkPlayer.NetworkID, _EnableSlaveSync);
                        break;
                    }
                }
            }
        }





        /// <summary>
        /// Needs no SyncDevicesController check because FilesAreBeingReceived is static; _Type is
        /// passed through untouched.
        /// </summary>
        [RFC]
        private void _TNSyncFilesBeingReceived(byte _Type)
        {
            if (!IsListening)
                return;

            CS_DebugModule.NetworkInfo("Sync Message Received");

            CS_SyncDevicesController.FilesAreBeingReceived(_Type);
        }



        /// <summary>
        /// Overload that notifies one device by NetworkID instead of looping over the list.
        /// </summary>
        public void SyncFilesBeingReceived(byte _Type, int _NetworkID)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Sync Message Sent");

            tno.Send("_TNSyncFilesBeingReceived", _NetworkID, _Type);
        }



        /// <summary>
        /// Broadcast overload using the same skip-local-player loop.
        /// </summary>
        public void SyncFilesBeingReceived(byte _Type)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Sync Message Sent");

            foreach (CS_ConnectedPlayerData _NetworkPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                foreach (CS_ConnectedPlayerData _FoundPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_NetworkPlayer.NetworkID != _FoundPlayer.NetworkID)
                    {
                        tno.Send("_TNSyncFilesBeingReceived", _NetworkPlayer.NetworkID, _Type);
                        break;
                    }
                }
            }
        }





        /// <summary>
        /// Hands the received settings object to PerformSyncSettings; does nothing without a
        /// controller.
        /// </summary>
        [RFC]
        private void _TNSyncSettings(DS_SettingsJSON _SettingsData)
        {
            if (!IsListening || SyncDevicesController == null)
                return;

            CS_DebugModule.NetworkInfo("Send Sync Settings Received");

            SyncDevicesController.PerformSyncSettings(_SettingsData);
        }



        /// <summary>
        /// For each remote device, the type 1 notice is sent before the settings, in that order, so
        /// the notice call is issued first.
        /// </summary>
        public void SyncSettings(DS_SettingsJSON _SettingsData)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Send Sync Settings Sent");

            foreach (CS_ConnectedPlayerData _NetworkPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                foreach (CS_ConnectedPlayerData _FoundPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_NetworkPlayer.NetworkID != _FoundPlayer.NetworkID)
                    {
                        tno.Send("_TNSyncFilesBeingReceived", _NetworkPlayer.NetworkID, (byte)1);
                        tno.Send("_TNSyncSettings", _NetworkPlayer.NetworkID, _SettingsData);
                        break;
                    }
                }
            }
        }





        /// <summary>
        /// Backup without a bundle: the name is checked before the root directory is created or any
        /// data is passed on, and null is passed as the bundle.
        /// </summary>
        [RFC]
        private void _TNSyncBackupFileOnly(string _BackupName, byte[] _FileMainData)
        {
            if (!IsListening || SyncDevicesController == null)
                return;

            CS_DebugModule.NetworkInfo("Send Sync Backup File Only Received");

            // A name that is not a plain file name is dropped silently, with no reply to the
            // sender.
            if (!IsPlainFileName(_BackupName))
                return;

            if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__BACKUPRESTORE_ROOT__))
                CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__BACKUPRESTORE_ROOT__);

            SyncDevicesController.PerformSyncBackupFile(_BackupName, _FileMainData, null);
        }



        /// <summary>
        /// Same checks as the file-only handler, then passes both the main and bundle arrays to
        /// PerformSyncBackupFile.
        /// </summary>
        [RFC]
        private void _TNSyncBackupFileAndBundle(string _BackupName, byte[] _FileMainData, byte[] _FileBundleData)
        {
            if (!IsListening || SyncDevicesController == null)
                return;

            CS_DebugModule.NetworkInfo("Send Sync Backup and Bundle File Received");

            if (!IsPlainFileName(_BackupName))
                return;

            if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__BACKUPRESTORE_ROOT__))
                CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__BACKUPRESTORE_ROOT__);

            SyncDevicesController.PerformSyncBackupFile(_BackupName, _FileMainData, _FileBundleData);
        }



        /// <summary>
        /// True only for a non-empty name with no directory part: GetFileName strips everything up
        /// to the last separator, so equality means none was present. Example: "save.bak" passes,
        /// while "sub/save.bak" yields "save.bak" and fails; "." and ".." are rejected explicitly.
        /// </summary>
        private static bool IsPlainFileName(string _Name)
        {
            return !string.IsNullOrEmpty(_Name)
                && _Name == System.IO.Path.GetFileName(_Name)
                && _Name != "."
                && _Name != "..";
        }



        /// <summary>
        /// Chooses the RFC by whether a bundle exists: a non-null _FileBundleData goes through
        /// _TNSyncBackupFileAndBundle, and null goes through _TNSyncBackupFileOnly. The name is
        /// sent as given, and the receivers apply the plain-name check.
        /// </summary>
        public void SyncBackupFile(string _BackupName, byte[] _FileMainData, byte[] _FileBundleData)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Send Sync Backup File Sent");

            foreach (CS_ConnectedPlayerData _NetworkPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                foreach (CS_ConnectedPlayerData _FoundPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_NetworkPlayer.NetworkID != _FoundPlayer.NetworkID)
                    {
                        tno.Send("_TNSyncFilesBeingReceived", _NetworkPlayer.NetworkID, (byte)1);

                        if (_FileBundleData != null)
                            tno.Send("_TNSyncBackupFileAndBundle", _NetworkPlayer.NetworkID, _BackupName, _FileMainData, _FileBundleData);
                        else
                            tno.Send("_TNSyncBackupFileOnly", _NetworkPlayer.NetworkID, _BackupName, _FileMainData);
                        break;
                    }
                }
            }
        }





        /// <summary>
        /// Ensures the backup root exists, then passes the game set payload and its inclusion
        /// options to PerformSyncGameSet.
        /// </summary>
        [RFC]
        private void _TNSyncFile(byte[] _FileData, DS_GameSetsJSON.DS_GameSetData _GameSetData, bool _IncludeCharacters, string[] _IncludedCampaigns)
        {
            if (!IsListening || SyncDevicesController == null)
                return;

            CS_DebugModule.NetworkInfo("Send Sync File Received");

            if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__BACKUPRESTORE_ROOT__))
                CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__BACKUPRESTORE_ROOT__);

            SyncDevicesController.PerformSyncGameSet(_FileData, _GameSetData, _IncludeCharacters, _IncludedCampaigns);
        }



        /// <summary>
        /// Skips the controller null check because PerformSyncRemoteGameFile is static. It runs as
        /// a coroutine on this component, so it stops if this GameObject is destroyed or
        /// deactivated.
        /// </summary>
        [RFC]
        private void _TNSyncFileForRemoteGame(byte[] _FileData, DS_GameSetsJSON.DS_GameSetData _GameSetData)
        {
            if (!IsListening)
                return;

            CS_DebugModule.NetworkInfo("Direct Send Sync File Received");

            if (!CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__BACKUPRESTORE_ROOT__))
                CS_UtilitiesFileIO.DirectoryCreate(CS_GlobalConst.__BACKUPRESTORE_ROOT__);

            StartCoroutine(CS_SyncDevicesController.PerformSyncRemoteGameFile(_FileData, _GameSetData));
        }



        /// <summary>
        /// Broadcast to every non-local device: the notice goes first, then the file with its game
        /// set data and inclusion options.
        /// </summary>
        public void SyncFile(byte[] _FileData, DS_GameSetsJSON.DS_GameSetData _GameSetData, bool _IncludeCharacters, string[] _IncludedCampaigns)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Send Sync File Sent");

            foreach (CS_ConnectedPlayerData _NetworkPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                foreach (CS_ConnectedPlayerData _FoundPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_NetworkPlayer.NetworkID != _FoundPlayer.NetworkID)
                    {
                        tno.Send("_TNSyncFilesBeingReceived", _NetworkPlayer.NetworkID, (byte)1);
                        tno.Send("_TNSyncFile", _NetworkPlayer.NetworkID, _FileData, _GameSetData, _IncludeCharacters, _IncludedCampaigns);
                        break;
                    }
                }
            }
        }



        /// <summary>
        /// Direct send to one device by NetworkID: the notice goes first, then the file and game
        /// set data, with no inclusion options.
        /// </summary>
        public void SyncFileForRemoteGame(byte[] _FileData, DS_GameSetsJSON.DS_GameSetData _GameSetData, int _NetworkID)
        {
            if (!IsListening)
                return;


            CS_DebugModule.NetworkInfo("Direct Send Sync File Sent");

            tno.Send("_TNSyncFilesBeingReceived", _NetworkID, (byte)1);
            tno.Send("_TNSyncFileForRemoteGame", _NetworkID, _FileData, _GameSetData);
        }
    }
}
