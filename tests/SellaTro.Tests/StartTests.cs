/*
 * Tests of the program's start, driven through Session.Boot and typed lines on the data folder
 * emptied by the constructor. Each test checks one route: the first run, the free-version gate
 * after a key press, the backup route from start-up, each main-menu button, the no-game-sets
 * prompt, and error handling in the session. ToMainMenu signs a new account in through the cloud
 * module directly, not through the Settings screens, and ReturnToMainMenu brings a test back to
 * the main menu between routes. Some tests reach private members by reflection, or start
 * coroutines on the program's global instances, and then let them run with "wait" lines.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using SellaTro.Cloud;
using SellaTroStart;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace SellaTro.Tests
{
    /// <summary>Jobs of the start: first run to the splash, the free-version gate, backup from start-up, the main menu.
    /// Each test drives the program through the start's own session (scene table, typed lines) on an empty data folder.</summary>
    [Collection("Engine")]
    public class StartTests : IDisposable
    {
        // CS_GlobalConst fixes its folders on first use, so every test of the process works in that one folder, emptied here.
        public StartTests() => Packs.EmptyDataFolder();

        /// <summary>
        /// Only the engine is reset here; the next test's constructor empties the folder again.
        /// </summary>
        public void Dispose() => Engine.Reset();

        static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// Returns a bool so a test can also assert that something is absent; AssertShows adds the
        /// screen to the failure message.
        /// </summary>
        static bool Shows(Session s, string text) => s.Screen.Any(l => l.Contains(text, StringComparison.OrdinalIgnoreCase));
        static void AssertShows(Session s, string text) => Assert.True(Shows(s, text), "screen lacks \"" + text + "\":\n" + string.Join("\n", s.Screen));

        /// <summary>Boots to the splash, signs a new free account in (as the registration dialog does) and continues to the main menu.</summary>
        static Session ToMainMenu()
        {
            Session s = Session.Boot();
            bool? registered = null;
            // The callback writes a nullable flag; if it has not run within the five frames, the
            // flag is still null and Assert.True fails.
            CS_PlayFabModule.PlayFabModuleInstance.RegisterUser("tester01", "tester01@example.org", "secret01", (ok, msg) => registered = ok);
            Engine.RunFrames(5);
            Assert.True(registered);
            // Once signed in, the screen after Space offers "Free Forever Version", which leads to
            // the main menu.
            s.Do("key Space");
            AssertShows(s, "Free Forever Version");
            s.Do("click Free Forever Version");
            Assert.Equal("SC__MainMenu", Scene);
            return s;
        }

        /// <summary>The test's jump back to the main menu (closing what the last route left open), with valid settings and its modal prompt
        /// (no game sets) answered "No Thanks".</summary>
        static void ReturnToMainMenu(Session s)
        {
            // Dialog boxes left over from the last route are destroyed so their buttons cannot
            // take the next click.
            foreach (BC_DialogBox d in UnityEngine.Object.FindObjectsOfType<BC_DialogBox>()) UnityEngine.Object.Destroy(d.gameObject);
            // The flag is set in memory only, before the main menu is reloaded through the scene
            // loader; "wait 2" lets the load finish before the prompt is answered.
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SettingsAreValid = true;
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__MainMenu");
            s.Do("wait 2");
            s.Do("click No Thanks");
            Assert.Null(s.Error);
        }

        [Fact]
        public void FirstRun_CreatesData_RebootsOnce_ShowsPressAKey()
        {
            int startUps = 0;
            // Counts loads of the start-up scene; on an empty folder, Boot must load it twice. The
            // finally block removes the handler.
            Action<Scene, LoadSceneMode> count = (scene, mode) => { if (scene.name == SceneTable.StartUpScene) startUps++; };
            SceneManager.sceneLoaded += count;
            try
            {
                Session s = Session.Boot();
                Assert.Equal(2, startUps);
                // the program writes its files under lower-case names
                foreach (string file in new[] { "versions", "settings", "gamesets", "gamestates", "bundles", "manual", "themes" })
                    Assert.True(File.Exists(CS_GlobalConst.__JSON_ROOT__ + file + ".json"), file);
                Assert.Contains("\"SettingsAreValid\"", File.ReadAllText(CS_GlobalConst.__JSON_ROOT__ + "settings.json"));
                Assert.True(File.Exists(CS_GlobalConst.__CACHE_ROOT__ + "packindex"));
                Assert.Equal(SceneTable.StartUpScene, Scene);
                AssertShows(s, "PRESS A KEY");
            }
            finally { SceneManager.sceneLoaded -= count; }
        }

        [Fact]
        public void AnyKey_FreeUserNotSignedIn_RegisterLoginGoesToSettings()
        {
            Session s = Session.Boot();
            s.Do("key Space");
            // Screen lines name the kind of control first, then its name and its quoted text.
            AssertShows(s, "text Free Version");
            AssertShows(s, "button button1 \"Register/Login\"");
            s.Do("click Register/Login");
            Assert.Null(s.Error);
            Assert.Equal("SC__Settings", Scene);
            // the saved settings are shown in their dropdowns
            AssertShows(s, "dropdown ThemeDropdown/DropDownField = \"UGM Fantasy Default Theme\"");
        }

        [Fact]
        public void AnyKey_SignedInFreeUser_FreeForeverGoesToMainMenu()
        {
            // ToMainMenu signs in through the cloud module, and the tier stays free.
            Session s = ToMainMenu();
            // the tier stays free: only the Subscribe button, no Games Master button
            AssertShows(s, "button SubscribeMenuButton");
            Assert.False(Shows(s, "button GamesMasterMenuButton"));
        }

        [Fact]
        public void UKey_DuringStartUp_GoesToBackupRestore()
        {
            // With Boot(1f), the session is still on the start-up scene and shows
            // ForceBackupButton, so these tests can act before the splash.
            Session s = Session.Boot(1f);
            AssertShows(s, "button ForceBackupButton");
            s.Do("key U");
            Assert.Equal("SC__BackupRestore", Scene);
            // Entering through the U key also sets the global flag that the backup screen reads.
            Assert.True(CS_GlobalData.GlobalDataInstance.ForceRestoreResetScreen);
        }

        [Fact]
        public void UKey_DuringStartUp_EscapeOnBackupRestoreReboots()
        {
            Session s = Session.Boot(1f);
            s.Do("key U");
            Assert.Equal("SC__BackupRestore", Scene);
            s.Do("key Escape");
            // Escape on the backup screen loads the start-up scene again.
            Assert.Equal(SceneTable.StartUpScene, Scene);
        }

        [Fact]
        public void ForceBackupButton_DuringStartUp_GoesToBackupRestore()
        {
            Session s = Session.Boot(1f);
            s.Do("click ForceBackupButton");
            Assert.Null(s.Error);
            Assert.Equal("SC__BackupRestore", Scene);
        }

        [Fact]
        public void MainMenu_EachButtonReachesItsScene()
        {
            Session s = ToMainMenu();
            // Each route lists the lines to type and the scene they must reach; the spectator
            // routes need a second click to pick the mode.
            var routes = new (string[] Lines, string Scene)[]
            {
                (new[] { "click That's Great" }, "SC__Settings"),
                (new[] { "click SystemOptionsButton" }, "SC__SystemOptions"),
                (new[] { "click PlayerMenuButton" }, "SC__NetworkMenu"),
                (new[] { "click SpectatorMenuButton", "click Spectator" }, "SC__NetworkMenu"),
                (new[] { "click SpectatorMenuButton", "click Living Table" }, "SC__NetworkMenu"),
                (new[] { "click SpectatorMenuButton", "click Streaming" }, "SC__NetworkMenu"),
                (new[] { "click RebootButton", "click Yes Please" }, SceneTable.StartUpScene),
            };
            foreach (var route in routes)
            {
                // The first route starts where ToMainMenu left off; every later route returns to
                // the main menu first if the last one left it.
                if (Scene != "SC__MainMenu") ReturnToMainMenu(s);
                foreach (string line in route.Lines)
                {
                    s.Do(line);
                    Assert.True(s.Error == null, line + ": " + s.Error);
                }
                Assert.Equal(route.Scene, Scene);
            }
        }

        [Fact]
        public void MainMenu_Subscribe_OpensTheSubscribeDialog()
        {
            Session s = ToMainMenu();
            // Called even at the main menu, so dialogs are cleared and the no-game-sets prompt is
            // answered before Subscribe.
            ReturnToMainMenu(s);
            s.Do("click SubscribeMenuButton");
            Assert.Null(s.Error);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<CS_SubscribeUpgradeComingSoon>());
        }

        [Fact]
        public void MainMenu_NoGameSets_PromptOpensBundleManager()
        {
            Session s = ToMainMenu();
            // Reloads the main menu on a folder with no game sets installed, so the prompt
            // appears.
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SettingsAreValid = true;
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__MainMenu");
            s.Do("wait 2");
            AssertShows(s, "No GameSets Detected");
            s.Do("click Yes Please");
            Assert.Equal("SC__BundleManager", Scene);
            // its tables work for the scene's one controller
            Assert.Single(UnityEngine.Object.FindObjectsOfType<CS_BundleManagerController>());
        }

        /// <summary>A component whose coroutine hides its own object in its last step.</summary>
        sealed class SelfHiding : MonoBehaviour
        {
            /// <summary>
            /// Yields one frame and then deactivates its own object, while its coroutine is still
            /// running.
            /// </summary>
            IEnumerator Start() { yield return null; gameObject.SetActive(false); }
        }

        [Fact]
        public void HandlerThrows_LoggedWithBang_SessionGoesOn()
        {
            Session s = Session.Boot();
            var boom = new GameObject("Boom").AddComponent<UnityEngine.UI.Button>();
            // Clicking the button makes its listener throw; the session records the exception and
            // goes on without setting s.Error.
            boom.onClick.AddListener(() => throw new InvalidOperationException("boom"));
            s.Do("click Boom");
            // The recorded text starts "Type: message", and whatever follows " (" is cut off
            // before comparing.
            Assert.Equal("InvalidOperationException: boom", Assert.Single(s.Exceptions).Split(" (")[0]);
            new GameObject("Hider").AddComponent<SelfHiding>();
            s.Do("key Space");
            // s.Exceptions is empty after the next line, and the object that hides itself during
            // that frame causes no exception.
            Assert.Empty(s.Exceptions);
            AssertShows(s, "Free Version");
        }

        [Fact]
        public void InstallBundle_ContentServerBundle_AsksWithItsSize()
        {
            Session s = ToMainMenu();
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SettingsAreValid = true;
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__MainMenu");
            s.Do("wait 2");
            s.Do("click Yes Please");
            // Passing true also finds the table while its object is inactive.
            var table = UnityEngine.Object.FindObjectOfType<CS_BundleManagerAvailableBundleTable>(true);
            var pack = new SellaTro.Data.DS_PackIndex.DS_PackIndexData { ID = "freshinstall/ugm_core_fresh_install", FolderID = "UGM_CORE_FRESH_INSTALL" };
            // The private InstallBundle coroutine is called through reflection with a pack record
            // built by hand, and is run on the global canvas so the waits below advance it.
            CS_GlobalCanvas.GlobalCanvasInstance.StartCoroutine((IEnumerator)typeof(CS_BundleManagerAvailableBundleTable)
                .GetMethod("InstallBundle", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(table, new object[] { pack, "Game Set Pack" }));
            s.Do("wait 2");
            // the size check (a HEAD on the bundle) passes: the install question, not "a problem fetching the bundle package"
            AssertShows(s, "Install Bundle UGM_CORE_FRESH_INSTALL?");
        }

        [Fact]
        public void RecordFileSize_ContentServerMp3_ReadFromTheContentFolder()
        {
            // The same file is reached on disk under the content folder and by URL under the
            // content server root, so FileSize must equal the file's length.
            string file = Path.Combine(UnityEngine.Networking.UnityWebRequest.ContentFolder, "Data+Versions", "Previews", "preview.mp3");
            var record = new Crosstales.DJ.Model.Record(UnityEngine.Networking.UnityWebRequest.ContentServerRoot + "Data+Versions/Previews/preview.mp3");
            Assert.Equal(new FileInfo(file).Length, record.FileSize);
        }

        [Fact]
        public void MainMenu_Quit_EndsTheProgram()
        {
            Session s = ToMainMenu();
            ReturnToMainMenu(s);
            s.Do("click QuitButton");
            s.Do("click Yes Please");
            // The quit button only asks first; the session ends after "Yes Please".
            Assert.True(s.Ended);
        }
    }
}
