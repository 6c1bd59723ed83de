/*
 * Tests that drive the Settings, Help and cloud-test screens through a Session by typing lines
 * such as "click X" or "slide X -10", then check the active scene, the session's screen lines and
 * the JSON files the program writes. The constructor gives each test an emptied data folder, and
 * Dispose clears the stubbed cloud-script answers and resets the engine. Saved values are checked
 * twice: in the file right after Back, and on the screen after an Engine.Reset and a fresh boot,
 * so they must come from disk and not from memory. The class is in the "Engine" xUnit collection,
 * so it never runs at the same time as other classes in that collection.
 */
using System;
using System.IO;
using System.Linq;
using SellaTroStart;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace SellaTro.Tests
{
    /// <summary>Jobs of Settings above the free tier, sound and theme settings, the help screen, the cloud test screen.</summary>
    [Collection("Engine")]
    public class SettingsTests : IDisposable
    {
        public SettingsTests() => Packs.EmptyDataFolder();

        /// <summary>
        /// Answers stubbed by a test, such as "GetLevel" in the first one, are cleared here so they
        /// cannot reach the next test.
        /// </summary>
        public void Dispose() { PlayFab.PlayFabClientAPI.CloudScriptAnswers.Clear(); Engine.Reset(); }

        static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// Matches a substring of any screen line, ignoring case; a failure message includes the
        /// whole screen to show what was there instead.
        /// </summary>
        static void Shows(Session s, string text) => Assert.True(s.Screen.Any(l => l.Contains(text, StringComparison.OrdinalIgnoreCase)), "screen lacks \"" + text + "\":\n" + string.Join("\n", s.Screen));

        /// <summary>
        /// Stops at the first line that sets s.Error and returns the session, so it can wrap
        /// Session.Boot() or a helper directly; unlike the Do in Packs, it does not check
        /// s.Exceptions.
        /// </summary>
        static Session Do(Session s, params string[] lines)
        {
            foreach (string line in lines) { s.Do(line); Assert.True(s.Error == null, line + ": " + s.Error); }
            return s;
        }

        /// <summary>
        /// Reads the file again on each access, so an assert made after Back sees what Back just
        /// wrote; plain concatenation needs __JSON_ROOT__ to end with a separator.
        /// </summary>
        static string SavedSettings => File.ReadAllText(CS_GlobalConst.__JSON_ROOT__ + "settings.json");

        /// <summary>A new user's first start: the splash, then "Register/Login" opens Settings, where a broadcast name is typed.</summary>
        static Session ToSettings() => Do(Session.Boot(), "key Space", "click Register/Login", "type BroadcastNameInput Tester");

        [Fact]
        public void Settings_PlayerTier_NetworkPlayKeptAfterBackAndRestart()
        {
            // The stub must be in place before the boot and registration below, which call the
            // cloud script.
            PlayFab.PlayFabClientAPI.CloudScriptAnswers["GetLevel"] = "200";
            // registered as a player through the Settings screens, restarted signed in: the main menu offers network play
            Session s = Do(ToSettings(), "click RegistrationButton", "click PLAYER", "type Username tester01", "type EmailAddress tester01@example.org",
                "type Password secret01", "type PasswordConfirm secret01", "click AgreeTerms", "click RegisterButton", "click RESTART UGM", "key Space");
            Assert.Equal("SC__MainMenu", Scene);
            Do(s, "click NETWORK PLAY", "click No Thanks", "click OpenSettingsMenu");
            Shows(s, "dropdown AllowNetworkPlay = \"Enabled\"");
            Shows(s, "toggle ReceiveNetworkSoundCues [x]");
            // Changes one toggle each way, then leaves with Back, which is the point where
            // settings.json is written for the two regex checks after it.
            Do(s, "click ReceiveNetworkSoundCues", "click EnableDebugMode", "click BackToMainMenuButton");
            Assert.Equal("SC__MainMenu", Scene);
            Assert.Matches("\"AllowedConnections\":\\s*1", SavedSettings);
            Assert.Matches("\"ConnectionMethod\":\\s*1", SavedSettings);
            // After the reset, a new boot reaches the main menu with only Space and the prompt's
            // "No Thanks", so the sign-in from the first boot carries over.
            Engine.Reset();
            s = Do(Session.Boot(), "key Space", "click No Thanks", "click OpenSettingsMenu");
            Shows(s, "dropdown AllowNetworkPlay = \"Enabled\"");
            Shows(s, "toggle ReceiveNetworkSoundCues [ ]");
            Shows(s, "toggle EnableDebugMode [x]");
            Do(s, "click BackToMainMenuButton");
            Assert.Matches("\"ConnectionMethod\":\\s*1", SavedSettings);
        }

        [Fact]
        public void Settings_SoundSlider_SavedOnBack()
        {
            Session s = ToSettings();
            Shows(s, "slider MusicVolumeSlider = -6");
            Do(s, "slide MusicVolumeSlider -10", "click BackToMainMenuButton", "click No Thanks", "click OpenSettingsMenu");
            // The file stores the slider value scaled: a slider value of -10 is saved as -10000,
            // and the slider shows -10 again when the screen reopens.
            Assert.Matches("\"MusicVolume\":\\s*-10000", SavedSettings);
            Shows(s, "slider MusicVolumeSlider = -10");
        }

        [Fact]
        public void Settings_InstalledThemePicked_SavedAndLoaded()
        {
            Session s = Packs.FirstSignIn();
            // The theme pack is installed through the bundle manager's install call, without
            // leaving the main menu.
            Packs.Install(s, Packs.ThemeID);
            // the program lists the installed packs' themes as it starts
            Engine.Reset();
            s = Do(Packs.ToMainMenu(), "click No Thanks", "click OpenSettingsMenu", "pick ThemeDropdown/DropDownField Sample Theme", "click BackToMainMenuButton");
            // The dropdown entry is picked by its display name, "Sample Theme", but themes.json
            // records the pack's folder ID.
            Assert.Matches("\"CurrentTheme\":\\s*\"UGM_TP_SAMPLE\"", File.ReadAllText(CS_GlobalConst.__JSON_ROOT__ + "themes.json"));
            Engine.Reset();
            s = Do(Packs.ToMainMenu(), "click No Thanks", "click OpenSettingsMenu");
            // After a second reset, both the loaded theme object and the dropdown come from
            // themes.json.
            Assert.Equal("Sample Theme", CS_GlobalTheme.GlobalThemeInstance.CurrentTheme.Name);
            Shows(s, "dropdown ThemeDropdown/DropDownField = \"Sample Theme\"");
        }

        [Fact]
        public void Help_MainMenuHelpButton_OpensAndCloses()
        {
            Session s = Do(ToSettings(), "click BackToMainMenuButton", "click No Thanks", "click HelpButton");
            Assert.True(CS_HelpScreen.HelpScreenInstance.IsHelpOpen);
            Do(s, "click HelpScreenCanvas");
            Assert.False(CS_HelpScreen.HelpScreenInstance.IsHelpOpen);
        }

        [Fact]
        public void CloudTestsScreen_EachButtonAnswersInADialog()
        {
            Session s = Session.Boot();
            // Loads the cloud-test scene straight from the scene table, without going through any
            // menu; "click OK" closes what opens first.
            s.LoadScene(SceneTable.CloudTestsScene);
            Do(s, "click OK");
            foreach (string button in new[] { "Register", "Authenticate", "AccountRecovery", "GetLevel", "GetGMDetails", "GetRemoteServers", "GetBundles" })
            {
                Do(s, "click Test" + button + "Button");
                Assert.True(s.Screen.Any(l => l.StartsWith("dialog ")), button + " showed no dialog");
                // Only the GetRemoteServers button has its dialog text checked; it must report one
                // server.
                Assert.True(button != "GetRemoteServers" || s.Screen.Any(l => l.Contains("SERVER LIST RETURNED 1 SERVERS")), string.Join("\n", s.Screen));
                // Each dialog is closed before the next button, so the check above always sees the
                // newest dialog.
                Do(s, "click DialogBackgroundButton");
            }
        }
    }
}
