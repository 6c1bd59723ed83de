using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using PlayFab;
using SellaTro.Cloud;
using SellaTroStart;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace SellaTro.Tests
{
    /// <summary>Network play (issue 17): this process is one device, driven through the start's session; the other is a second process
    /// of the start (Device). Each signs up through the real screens; the tier each needs is the cloud answer the test sets.</summary>
    [Collection("Engine")]
    public class NetworkTests : IDisposable
    {
        const string Channel = "6";
        static readonly string[] SignUp = { "key space", "click Register/Login", "type BroadcastNameInput {0}", "click RegistrationButton", "click PLAYER",
            "type Username {1}", "type EmailAddress {1}@example.org", "type Password secret01", "type PasswordConfirm secret01", "click AgreeTerms",
            "click RegisterButton", "click RESTART UGM", "key space", "click NETWORK PLAY" };
        static readonly string[] HostGame = { "click GamesMasterMenuButton", "click START GAME", "click Start Local" };
        Device device;
        /// <summary>Held while the test runs: network tests of other runs on this machine (the same ports) wait for it.</summary>
        readonly FileStream machineLock = Lock();

        public NetworkTests()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SELLATRO_CONTENT")))
                Environment.SetEnvironmentVariable("SELLATRO_CONTENT", Path.GetFullPath(Path.Combine(Here(), "..", "..", "stubs", "content")));
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SELLATRO_DATA")))
                Environment.SetEnvironmentVariable("SELLATRO_DATA", Directory.CreateTempSubdirectory("start").FullName);
            string root = Path.GetFullPath(Path.Combine(CS_GlobalConst.__JSON_ROOT__, ".."));
            Environment.SetEnvironmentVariable("SELLATRO_DATA", root);
            Engine.Reset();
            if (Directory.Exists(root)) Directory.Delete(root, true);
            Directory.CreateDirectory(root);
            CS_GlobalBundles.LoadedAssetBundles.Clear();
            CS_GlobalControllers.AppQuitting = false;   // a fresh program (an earlier test may have quit it)
        }

        public void Dispose()
        {
            device?.Dispose();
            TNet.TNManager.Disconnect();
            TNet.TNServerInstance.Stop();
            PlayFabClientAPI.CloudScriptAnswers.Clear();
            Engine.Reset();
            machineLock.Dispose();
        }

        static FileStream Lock()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (;;)
                try { return new FileStream(Path.Combine(Path.GetTempPath(), "sellatro-network-tests.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) when (clock.Elapsed < TimeSpan.FromMinutes(10)) { System.Threading.Thread.Sleep(500); }
        }

        static string Here([CallerFilePath] string file = "") => Path.GetDirectoryName(file);
        static string Scene => SceneManager.GetActiveScene().name;
        static IEnumerable<string> Lines(string name, string user, params string[] more) => SignUp.Select(l => string.Format(l, name, user)).Concat(more);

        static string Tier(string level, bool gm = false)
        {
            PlayFabClientAPI.CloudScriptAnswers["GetLevel"] = level;
            if (gm) PlayFabClientAPI.CloudScriptAnswers["GetGMDetails"] = new PlayFab.Json.JsonObject { ["GMChannel"] = Channel, ["GMMaxPlayers"] = "10" };
            return level;
        }

        /// <summary>This device: boots and types the lines (each must do what it says).</summary>
        static Session Boot(IEnumerable<string> lines)
        {
            Session s = Session.Boot();
            foreach (string l in lines) Do(s, l);
            return s;
        }

        static void Do(Session s, string line)
        {
            s.Do(line);
            Assert.True(s.Error == null, line + ": " + s.Error + "\n" + string.Join("\n", s.Screen));
        }

        static bool Shows(Session s, string text) => s.Screen.Any(l => l.Contains(text, StringComparison.OrdinalIgnoreCase));

        /// <summary>Waits (a second of game time per try, a minute of real time at most) until this device's screen shows the text.</summary>
        static void Until(Session s, string text)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!Shows(s, text) && clock.Elapsed < TimeSpan.FromMinutes(1)) s.Do("wait 1");
            Assert.True(Shows(s, text), "screen lacks \"" + text + "\":\n" + string.Join("\n", s.Screen));
        }

        void DeviceShows(string text) => Assert.True(device.Until(text), "device lacks \"" + text + "\":\n" + device.Log());

        /// <summary>Other test runs on this machine may hold the game and lobby ports: wait until both are free.</summary>
        static void PortsFree()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            for (;;)
            {
                try
                {
                    var tcp = new TcpListener(IPAddress.Loopback, 5127);
                    tcp.Start();
                    tcp.Stop();
                    new UdpClient(new IPEndPoint(IPAddress.Loopback, 5129)).Close();
                    return;
                }
                catch (SocketException) when (clock.Elapsed < TimeSpan.FromMinutes(5)) { System.Threading.Thread.Sleep(1000); }
            }
        }

        [Fact]
        public void GamesMaster_HostsLobby_SeesJoiningPlayer_MessagesViewsAndKicks()
        {
            device = new Device("200", null, Lines("Playa", "player01", "click PlayerMenuButton", "click JoinServerButton").ToArray());
            Tier("300", gm: true);
            PortsFree();
            Session gm = Boot(Lines("GMaster", "gmaster01", HostGame).Append("click ChannelContinueButton"));
            Assert.True(Scene == "SC_GamesMasterLobby", string.Join("\n", gm.Screen));
            Assert.True(Shows(gm, "(Your GM Channel: " + Channel + ")"));

            foreach (string l in new[] { "type ManualConnectInput 127.0.0.1", "click Plus5Button", "click Join Channel" }) device.Do(l);
            DeviceShows("Your Games Master / GMASTER");
            Until(gm, "PLAYA is joining the game...");

            foreach (string l in new[] { "click GlobalMessageButton", "type Message Welcome to the table", "click SendMessageButton" }) Do(gm, l);
            DeviceShows("Global Message from GM: / Welcome to the table");

            Do(gm, "click ViewButton");
            Assert.True(Shows(gm, "PLAYA's Details"), string.Join("\n", gm.Screen));
            Do(gm, "click KickButton");
            Do(gm, "click Kick Player");
            DeviceShows("You have been kicked from the server by the server administrator.");
            device.Do("click OK");
            DeviceShows("[scene SC__MainMenu]");
            gm.Do("wait 1");
            Assert.False(Shows(gm, "PLAYA"));
            Assert.Equal(1, TNet.TNManager.GetPlayers(int.Parse(Channel)).Count);
        }

        [Fact]
        public void Player_JoinsByManualIpAndLanList_WithPassPhrase_MessagesTheGm()
        {
            device = new Device("300", Channel, Lines("GMaster", "gmaster01", HostGame).Concat(new[] { "click ChannelSecurityButton/InputFieldButton",
                "type InputBox opensesame", "click Change" }).ToArray());
            Tier("200");
            var log = new List<string>();
            Application.logMessageReceived += (m, st, t) => log.Add(m);
            Session pl = Boot(Lines("Playa", "player01", "click PlayerMenuButton"));
            PortsFree();
            device.Do("click ChannelContinueButton");
            Assert.True(device.Shows("[scene SC_GamesMasterLobby]"), device.Log());

            // a wrong pass phrase: the channel refuses, the code logs why and goes back to the main menu
            foreach (string l in new[] { "click ChangeJoinPassPhraseButton", "type InputBox letmein", "click Accept Pass Phrase", "click JoinServerButton",
                "type ManualConnectInput 127.0.0.1", "click Plus5Button", "click Join Channel" }) Do(pl, l);
            Until(pl, "[scene SC__MainMenu]");
            Assert.Contains(log, m => m.Contains("There was a problem connecting to the server.") && m.Contains("Wrong password"));

            // the right one, through the LAN list
            foreach (string l in new[] { "click PlayerMenuButton", "click ChangeJoinPassPhraseButton", "type InputBox opensesame", "click Accept Pass Phrase", "click JoinServerButton" }) Do(pl, l);
            Until(pl, "127.0.0.1:5127 / (lan)");
            foreach (string l in new[] { "click 127.0.0.1:5127 / (lan)", "click Plus5Button", "click Join Channel" }) Do(pl, l);
            Until(pl, "Your Games Master / GMASTER");
            Assert.Equal("SC_PlayerLobby", Scene);

            foreach (string l in new[] { "click SendGMMessageButton", "type Message Ready when you are", "click SendMessageButton" }) Do(pl, l);
            DeviceShows("Ready when you are");

            // leaving is the player's own disconnect: straight to the main menu, no "connection has dropped"
            Do(pl, "click BackToMainMenuButton");
            Do(pl, "click Disconnect");
            Assert.Equal("SC__MainMenu", Scene);
            Assert.False(Shows(pl, "connection has dropped"));
            Assert.False(TNet.TNManager.isConnected);
        }

        [Fact]
        public void Spectator_LivingTableAndStreaming_JoinTheSpectatorLobby()
        {
            device = new Device("300", Channel, Lines("GMaster", "gmaster01", HostGame).ToArray());
            Tier("200");
            Session sp = Boot(Lines("Watcher", "watcher01"));
            PortsFree();
            device.Do("click ChannelContinueButton");
            foreach (string mode in new[] { "Spectator", "Living Table", "Streaming" })
            {
                // the channel prompt offers the last channel joined (1 at first)
                foreach (string l in new[] { "click SpectatorMenuButton", "click " + mode, "click JoinServerButton", "type ManualConnectInput 127.0.0.1",
                    mode == "Spectator" ? "click Plus5Button" : "", "click Join Channel" }) Do(sp, l);
                Until(sp, "Your Games Master / GMASTER");
                Assert.Equal("SC_SpectatorLobby", Scene);
                DeviceShows("WATCHER is joining the game...");
                Do(sp, "click BackToMainMenuButton");
                Do(sp, "click Disconnect");
                Assert.Equal("SC__MainMenu", Scene);
            }
        }

        [Fact]
        public void SecondGamesMaster_JoinsAsController_NoHostLobby()
        {
            device = new Device("300", Channel, Lines("GMaster", "gmaster01", HostGame).ToArray());
            Tier("300", gm: true);
            Session gc = Boot(Lines("Helper", "helper01", "click GamesMasterMenuButton"));
            PortsFree();
            device.Do("click ChannelContinueButton");
            foreach (string l in new[] { "click GM CONTROLLER", "type ManualConnectInput 127.0.0.1", "click Plus5Button", "click Join Channel" }) Do(gc, l);
            Until(gc, "Your Games Master / GMASTER");
            Assert.Equal("SC_GamesMasterNoHostLobby", Scene);
            DeviceShows("HELPER is joining the game...");

            // the host closes its lobby (and server): the controller's connection drops and it is told so
            foreach (string l in new[] { "click BackToMainMenuButton", "click Disconnect" }) device.Do(l);
            Assert.True(device.Shows("[scene SC__NetworkMenu]"), device.Log());
            Until(gc, "your connection has dropped");
            Do(gc, "click OK");
            Assert.Equal("SC__MainMenu", Scene);
        }

        [Fact]
        public void GoAlone_OneProgram_ReachesGameSets_AndBack()
        {
            Tier("200");
            Session s = Boot(Lines("Loner", "loner001", "click PlayerMenuButton", "click GoAloneButton"));
            Assert.Equal("SC_GameSetSelection", Scene);
            Assert.True(TNet.TNServerInstance.isLocal && TNet.TNManager.IsInChannel(3));
            // back: the network menu, which leaves the server and stops it
            Do(s, "click BackToPlayerMenuButton");
            Assert.Equal("SC__NetworkMenu", Scene);
            Assert.False(TNet.TNManager.isConnected || TNet.TNServerInstance.isActive);
            Assert.False(Shows(s, "connection has dropped"));
        }
    }
}
