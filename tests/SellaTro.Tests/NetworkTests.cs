using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PlayFab;
using SellaTroStart;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace SellaTro.Tests
{
    /// <summary>Network play: this process is one device, driven through the start's session; the other is a second process
    /// of the start (Device) on a copy of the data folder. Both start signed in with the sample game set and campaign installed (Packs);
    /// the tier each needs is the cloud answer the test sets for it.</summary>
    [Collection("Engine")]
    public class NetworkTests : IDisposable
    {
        const string Channel = "6";
        /// <summary>From the splash to the main menu: network play on (the prompt the player tier gets), and a broadcast name of its own.</summary>
        static string[] Start(string name) => new[] { "key Space", "click NETWORK PLAY", "click OpenSettingsMenu", "type BroadcastNameInput " + name, "click BackToMainMenuButton" };
        static readonly string[] HostGame = { "click GamesMasterMenuButton", "click START GAME", "click Start Local" };
        static readonly string[] ChooseCampaign = { "click ChooseGameSetButton", "click ButtonClick", "click Accept", "click ChooseCampaignButton", "click ButtonClick", "click Accept" };
        Device device;
        /// <summary>Held while the test runs (two-device tests of other runs on this machine use the same ports).</summary>
        readonly FileStream machineLock = Device.MachineLock();
        /// <summary>A copy of the installed data folder for the second device.</summary>
        readonly string deviceData;

        public NetworkTests()
        {
            string data = Packs.InstalledDataFolder();
            deviceData = Directory.CreateTempSubdirectory("device").FullName;
            foreach (string d in Directory.GetDirectories(data, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(Path.Combine(deviceData, Path.GetRelativePath(data, d)));
            foreach (string f in Directory.GetFiles(data, "*", SearchOption.AllDirectories)) File.Copy(f, Path.Combine(deviceData, Path.GetRelativePath(data, f)));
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

        static string Scene => SceneManager.GetActiveScene().name;

        /// <summary>The cloud's answers for this process (the test's own call): the subscription level, and for a GM its channel.</summary>
        static void Tier(string level, bool gm = false)
        {
            PlayFabClientAPI.CloudScriptAnswers["GetLevel"] = level;
            if (gm) PlayFabClientAPI.CloudScriptAnswers["GetGMDetails"] = new PlayFab.Json.JsonObject { ["GMChannel"] = Channel, ["GMMaxPlayers"] = "10" };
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

        [Fact]
        public void GamesMaster_HostsLobby_SeesJoiningPlayer_MessagesViewsAndKicks()
        {
            device = new Device(deviceData, "200", null, Start("Playa").Concat(new[] { "click PlayerMenuButton", "click JoinServerButton" }).ToArray());
            Tier("300", gm: true);
            Device.PortsFree();
            Session gm = Boot(Start("Tester").Concat(HostGame).Append("click ChannelContinueButton"));
            Assert.True(Scene == "SC_GamesMasterLobby", string.Join("\n", gm.Screen));
            Assert.True(Shows(gm, "(Your GM Channel: " + Channel + ")"));

            foreach (string l in new[] { "type ManualConnectInput 127.0.0.1", "click Plus5Button", "click Join Channel" }) device.Do(l);
            DeviceShows("Your Games Master / TESTER");
            Until(gm, "PLAYA is joining the game...");

            foreach (string l in new[] { "click GlobalMessageButton", "type Message Welcome to the table", "click SendMessageButton" }) Do(gm, l);
            DeviceShows("Global Message from GM: / Welcome to the table");
            device.Do("click Close");

            Do(gm, "click ViewButton");
            Assert.True(Shows(gm, "PLAYA's Details"), string.Join("\n", gm.Screen));
            Do(gm, "click KickButton");
            Do(gm, "click Kick Player");
            DeviceShows("You have been kicked from the server by the server administrator.");
            device.Do("click OK");
            DeviceShows("[scene SC__MainMenu]");
            gm.Do("wait 1");
            Assert.False(Shows(gm, "PLAYA"));
            Assert.Single(TNet.TNManager.GetPlayers(int.Parse(Channel)));

            // the player comes back (the prompt offers the last channel); closing the lobby stops the server and goes back to the
            // network menu, and the player's connection drops
            foreach (string l in new[] { "click PlayerMenuButton", "click JoinServerButton", "type ManualConnectInput 127.0.0.1", "click Join Channel" }) device.Do(l);
            Until(gm, "PLAYA is joining the game...");
            Do(gm, "click BackToMainMenuButton");
            Do(gm, "click Disconnect");
            Assert.Equal("SC__NetworkMenu", Scene);
            Assert.False(TNet.TNServerInstance.isActive || Shows(gm, "connection has dropped"));
            DeviceShows("You have been disconnected from the server because your connection has dropped.");
        }

        [Fact]
        public void Player_JoinsByManualIpAndLanList_WithPassPhrase_PicksCharacter_MessagesGm_ReachesSheet()
        {
            device = new Device(deviceData, "300", Channel, Start("GMaster").Concat(HostGame).Concat(new[] { "click ChannelSecurityButton/InputFieldButton",
                "type InputBox opensesame", "click Change" }).ToArray());
            Tier("200");
            var log = new List<string>();
            Application.logMessageReceived += (m, st, t) => log.Add(m);
            Session pl = Boot(Start("Tester").Append("click PlayerMenuButton"));
            Device.PortsFree();
            foreach (string l in ChooseCampaign.Prepend("click ChannelContinueButton")) device.Do(l);
            Assert.True(device.Shows("Start Campaign / Sample Campaign"), device.Log());

            // a wrong pass phrase: the channel refuses, the code logs why and goes back to the main menu
            foreach (string l in new[] { "click JoinServerButton", "click ChangeJoinPassPhraseButton", "type InputBox letmein", "click Accept Pass Phrase",
                "type ManualConnectInput 127.0.0.1", "click Plus5Button", "click Join Channel" }) Do(pl, l);
            Until(pl, "[scene SC__MainMenu]");
            Assert.Contains(log, m => m.Contains("There was a problem connecting to the server.") && m.Contains("Wrong password"));

            // the right one, through the LAN list
            foreach (string l in new[] { "click PlayerMenuButton", "click JoinServerButton", "click ChangeJoinPassPhraseButton", "type InputBox opensesame", "click Accept Pass Phrase" }) Do(pl, l);
            Until(pl, "127.0.0.1:5127 / (lan)");
            foreach (string l in new[] { "click 127.0.0.1:5127 / (lan)", "click Plus5Button", "click Join Channel" }) Do(pl, l);
            Until(pl, "Your Games Master / GMASTER");
            Assert.Equal("SC_PlayerLobby", Scene);

            foreach (string l in new[] { "click SendGMMessageButton", "type Message Ready when you are", "click SendMessageButton" }) Do(pl, l);
            DeviceShows("Ready when you are");

            // the GM's campaign lists the player's characters of its game set: pick one, ready; the GM starts, the player gets the sheet
            device.Do("click Close");
            Until(pl, "Sample Hero (Human)");
            foreach (string l in new[] { "click CharacterButton", "click IAmReadyButton" }) Do(pl, l);
            DeviceShows("Player: TESTER *");
            foreach (string l in new[] { "click StartCampaignButton", "click No Sync" }) device.Do(l);
            Until(pl, "[scene SC_CharacterSheet]");
            Assert.True(device.Shows("[scene SC_CampaignChapterSelection]"), device.Log());
        }

        [Fact]
        public void Spectator_LivingTableAndStreaming_JoinTheSpectatorLobby_SpectatorReachesEngine()
        {
            device = new Device(deviceData, "300", Channel, Start("GMaster").Concat(HostGame).ToArray());
            Tier("200");
            Session sp = Boot(Start("Tester"));
            Device.PortsFree();
            foreach (string l in ChooseCampaign.Prepend("click ChannelContinueButton")) device.Do(l);
            foreach (string mode in new[] { "Living Table", "Streaming", "Spectator" })
            {
                // the channel prompt offers the last channel joined (1 at first)
                foreach (string l in new[] { "click SpectatorMenuButton", "click " + mode, "click JoinServerButton", "type ManualConnectInput 127.0.0.1",
                    mode == "Living Table" ? "click Plus5Button" : "", "click Join Channel" }) Do(sp, l);
                Until(sp, "Your Games Master / GMASTER");
                Assert.Equal("SC_SpectatorLobby", Scene);
                DeviceShows("TESTER is joining the game...");
                if (mode == "Spectator") break;
                Do(sp, "click BackToMainMenuButton");
                Do(sp, "click Disconnect");
                Assert.Equal("SC__MainMenu", Scene);
                Assert.False(Shows(sp, "connection has dropped"));
            }
            Do(sp, "click IAmReadyButton");
            DeviceShows("Spectator: TESTER");
            foreach (string l in new[] { "click StartCampaignButton", "click No Sync" }) device.Do(l);
            Until(sp, "[scene SC_SpectatorEngine]");
        }

        [Fact]
        public void SecondGamesMaster_JoinsAsController_NoHostLobby_ReachesCampaignMenu()
        {
            device = new Device(deviceData, "300", Channel, Start("GMaster").Concat(HostGame).ToArray());
            Tier("300", gm: true);
            Session gc = Boot(Start("Tester").Append("click GamesMasterMenuButton"));
            Device.PortsFree();
            foreach (string l in ChooseCampaign.Prepend("click ChannelContinueButton")) device.Do(l);
            foreach (string l in new[] { "click GM CONTROLLER", "type ManualConnectInput 127.0.0.1", "click Plus5Button", "click Join Channel" }) Do(gc, l);
            Until(gc, "Your Games Master / GMASTER");
            Assert.Equal("SC_GamesMasterNoHostLobby", Scene);
            DeviceShows("TESTER is joining the game...");

            Do(gc, "click IAmReadyButton");
            DeviceShows("GM Controller: TESTER");
            foreach (string l in new[] { "click StartCampaignButton", "click No Sync" }) device.Do(l);
            Until(gc, "[scene SC_CampaignMenu]");
        }

        [Fact]
        public void RemoteServerEntries_PlayerJoinsTheHost_GmStartsRemoteOnIt()
        {
            // this process hosts channel 6; the cloud's remote entries (stubs/content/RemotePlayerServers, RemoteServers) point at it
            Tier("300", gm: true);
            Device.PortsFree();
            Session host = Boot(Start("Tester").Concat(HostGame).Append("click ChannelContinueButton"));
            device = new Device(deviceData, "200", null, Start("Playa").Concat(new[] { "click PlayerMenuButton", "click JoinServerButton" }).ToArray());
            DeviceShows("This Machine / (ugm remote)");
            foreach (string l in new[] { "click This Machine / (ugm remote)", "click Plus5Button", "click Join Channel" }) device.Do(l);
            DeviceShows("[scene SC_PlayerLobby]");
            Until(host, "PLAYA is joining the game...");

            // a GM of channel 7 (on the same data folder, network play on): Start Remote and the remote entry open its channel on this host's server
            device.Dispose();
            device = new Device(deviceData, "300", "7", "key Space", "click GamesMasterMenuButton", "click START GAME", "click Start Remote");
            DeviceShows("This Machine / (ugm remote)");
            foreach (string l in new[] { "click This Machine / (ugm remote)", "click ChannelContinueButton" }) device.Do(l);
            DeviceShows("(Your GM Channel: 7)");
            Assert.True(device.Shows("[scene SC_GamesMasterLobby]"), device.Log());
        }

        [Fact]
        public void GoAlone_OneProgram_ReachesGameSets_AndBack()
        {
            Tier("200");
            Session s = Boot(Start("Tester").Concat(new[] { "click PlayerMenuButton", "click GoAloneButton" }));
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
