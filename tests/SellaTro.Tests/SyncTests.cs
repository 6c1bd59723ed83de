using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using SellaTroStart;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace SellaTro.Tests
{
    /// <summary>Jobs of device sync and the GM's running campaign reaching the players (issue 18), through the start's session.</summary>
    [Collection("Engine")]
    public class SyncTests : IDisposable
    {
        public SyncTests()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SELLATRO_CONTENT")))
                Environment.SetEnvironmentVariable("SELLATRO_CONTENT", Path.GetFullPath(Path.Combine(Here(), "..", "..", "stubs", "content")));
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SELLATRO_DATA")))
                Environment.SetEnvironmentVariable("SELLATRO_DATA", Directory.CreateTempSubdirectory("start").FullName);
            string root = Path.GetFullPath(Path.Combine(CS_GlobalConst.__JSON_ROOT__, ".."));
            Engine.Reset();
            if (Directory.Exists(root)) Directory.Delete(root, true);
            Directory.CreateDirectory(root);
            Engine.Reset();
            CS_GlobalBundles.LoadedAssetBundles.Clear();
        }

        public void Dispose() { PlayFab.PlayFabClientAPI.CloudScriptAnswers.Clear(); Engine.Reset(); }

        static string Here([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        static void AssertShows(Session s, string text) =>
            Assert.True(s.Screen.Any(l => l.Contains(text, StringComparison.OrdinalIgnoreCase)), "screen lacks \"" + text + "\":\n" + string.Join("\n", s.Screen));

        static void Lines(Session s, params string[] lines)
        {
            foreach (string line in lines) { s.Do(line); Assert.True(s.Error == null, line + ": " + s.Error); }
        }

        /// <summary>A player-tier user registers through the settings screen, restarts, enables network play and opens the sync room as MASTER.</summary>
        static Session ToSyncRoomAsMaster()
        {
            PlayFab.PlayFabClientAPI.CloudScriptAnswers["GetLevel"] = "200";
            Session s = Session.Boot();
            Lines(s, "key space", "click Register/Login", "type BroadcastNameInput Master", "click RegistrationButton", "click PLAYER",
                "type Username tester01", "type EmailAddress tester01@example.org", "type Password secret01", "type PasswordConfirm secret01",
                "click AgreeTerms", "click RegisterButton", "click RESTART UGM", "key space", "click NETWORK PLAY", "click No Thanks",
                "click SystemOptionsButton", "click DeviceSyncButton", "click StartServerButton", "click Continue As MASTER");
            Assert.Equal("SC__SyncDevices", SceneManager.GetActiveScene().name);
            return s;
        }

        [Fact]
        public void DeviceSync_NoSlave_EachSendAnswersNoDevicesConnected()
        {
            Session s = ToSyncRoomAsMaster();
            AssertShows(s, "MASTER (SENDER) SYNC ROOM");
            AssertShows(s, "No Backup Selected");
            foreach (string send in new[] { "ToggleSlaveSyncButton", "SyncSettingsButton", "SyncGameSetButton", "SyncBackupFileButton" })
            {
                Lines(s, "click " + send);
                AssertShows(s, "NO DEVICES CONNECTED");
                Lines(s, "click OK");
            }
        }
    }
}
