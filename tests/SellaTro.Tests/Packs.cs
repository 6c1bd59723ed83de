using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using SellaTroStart;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace SellaTro.Tests
{
    /// <summary>The content server's sample packs (stubs/content, listed in the README) installed as a user installs them, for the tests
    /// whose jobs need a game set. Use from a test (tests run one at a time, in the one data folder of the process):
    /// <code>
    ///   Packs.InstalledDataFolder();            // the data folder as it is after installing the game set and the campaign
    ///   Session s = Packs.ToMainMenu();         // boots the start on it, signed in, to the main menu
    ///   s.Do("click PlayerMenuButton"); ...     // then drive the screens
    /// </code>
    /// The first call in a run boots an empty data folder, registers the account <see cref="User"/> on the settings screen (whose
    /// restart signs in, so the cloud lists the content server's packs), opens the bundle manager from the main menu's prompt and
    /// installs <see cref="GameSet"/> and then <see cref="Campaign"/> with their Install buttons; that folder is kept and copied back
    /// over the data folder on each call. For a first run instead: <see cref="EmptyDataFolder"/>, then <see cref="FirstSignIn"/> (to the
    /// main menu) or <see cref="FirstRunToBundleManager"/>; packs are added with <see cref="InstallFromBundleManager"/> (the buttons) or
    /// <see cref="Install"/> (the bundle manager's install call, from any screen).</summary>
    public static class Packs
    {
        /// <summary>Pack IDs (bundle paths on the content server) and the folder IDs they install under.</summary>
        public const string GameSetID = "gamesets/ugm_gs_sample", CampaignID = "campaignpacks/ugm_cp_sample", MoodID = "moodpacks/ugm_mp_sample",
            ThemeID = "themepacks/ugm_tp_sample", ToolkitID = "contentpacks/ugm_tk_sample";
        public const string GameSet = "UGM_GS_SAMPLE", Campaign = "UGM_CP_SAMPLE", Mood = "UGM_MP_SAMPLE", Theme = "UGM_TP_SAMPLE", Toolkit = "UGM_TK_SAMPLE";
        /// <summary>The account the installed folder is signed in with.</summary>
        public const string User = "tester01", Password = "secret01";

        static string installed;

        static string Here([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        /// <summary>The repository's content folder (the stand-in content server).</summary>
        public static string ContentFolder => Path.GetFullPath(Path.Combine(Here(), "..", "..", "stubs", "content"));

        /// <summary>The one data folder of this process (CS_GlobalConst fixes it on first use), emptied, with the engine reset.</summary>
        public static string EmptyDataFolder()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SELLATRO_CONTENT")))
                Environment.SetEnvironmentVariable("SELLATRO_CONTENT", ContentFolder);
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SELLATRO_DATA")))
                Environment.SetEnvironmentVariable("SELLATRO_DATA", Directory.CreateTempSubdirectory("start").FullName);
            string root = Path.GetFullPath(Path.Combine(CS_GlobalConst.__JSON_ROOT__, ".."));
            Environment.SetEnvironmentVariable("SELLATRO_DATA", root);
            Engine.Reset();
            if (Directory.Exists(root)) Directory.Delete(root, true);
            Directory.CreateDirectory(root);
            Engine.Reset();
            CS_GlobalBundles.LoadedAssetBundles.Clear();
            return root;
        }

        /// <summary>The data folder holding the installed game set and campaign (installed once per run, then copied back).</summary>
        public static string InstalledDataFolder()
        {
            if (installed == null)
            {
                Environment.SetEnvironmentVariable("SELLATRO_CONTENT", ContentFolder);
                InstallFromBundleManager(FirstRunToBundleManager(), "GameSets", "Campaigns");
                Engine.Reset();
                string keep = Directory.CreateTempSubdirectory("packs").FullName;
                Copy(Path.GetFullPath(Path.Combine(CS_GlobalConst.__JSON_ROOT__, "..")), keep);
                installed = keep;
            }
            string data = EmptyDataFolder();
            Copy(installed, data);
            return data;
        }

        /// <summary>Boots the start on the data folder as it is and goes on, signed in, to the main menu.</summary>
        public static Session ToMainMenu()
        {
            Session s = Session.Boot();
            Do(s, "key Space", "click Free Forever Version");
            Assert.True(SceneManager.GetActiveScene().name == "SC__MainMenu", "not at the main menu:\n" + string.Join("\n", s.Screen));
            return s;
        }

        /// <summary>A first run on the (empty) data folder: boots and registers <see cref="User"/> on the settings screen, whose restart
        /// signs in, so the cloud lists the content server's packs; ends at the main menu, which offers the bundle manager ("No GameSets Detected").</summary>
        public static Session FirstSignIn()
        {
            Session s = Session.Boot();
            Do(s, "key Space", "click Register/Login", "type BroadcastNameInput Tester", "click RegistrationButton", "click PLAYER",
                "type Username " + User, "type EmailAddress " + User + "@example.org", "type Password " + Password, "type PasswordConfirm " + Password,
                "click AgreeTerms", "click RegisterButton", "click RESTART UGM", "key Space", "click Free Forever Version");
            Assert.True(SceneManager.GetActiveScene().name == "SC__MainMenu", "not at the main menu:\n" + string.Join("\n", s.Screen));
            return s;
        }

        /// <summary>Empties the data folder, signs in (<see cref="FirstSignIn"/>) and opens the bundle manager from the main menu's prompt.</summary>
        public static Session FirstRunToBundleManager()
        {
            EmptyDataFolder();
            Session s = FirstSignIn();
            Assert.True(s.Screen.Any(l => l.Contains("No GameSets Detected")), "no bundle manager prompt:\n" + string.Join("\n", s.Screen));
            Do(s, "click Yes Please");
            Assert.True(SceneManager.GetActiveScene().name == "SC__BundleManager", "not at the bundle manager:\n" + string.Join("\n", s.Screen));
            return s;
        }

        /// <summary>Installs a pack of the index by its ID through the bundle manager's own install call (what its Install button runs
        /// once the user says yes) and waits for it, wherever the session is.</summary>
        public static void Install(Session s, string id)
        {
            bool done = false;
            CS_GlobalBundles.GlobalBundlesInstance.StartCoroutine(Run(CS_GlobalBundles.GlobalBundlesInstance.DLCModule.CheckAndInstallBundle(id), () => done = true));
            for (int i = 0; i < 6000 && !done; i++) Engine.Step();
            Assert.True(done, "install of " + id + " did not end");
            s.Do("wait 1");
        }

        static IEnumerator Run(IEnumerator work, Action then) { yield return work; then(); }

        /// <summary>In the bundle manager's available list: for each kind (its filter: GameSets, Campaigns, Moods, Themes, Tools...) the
        /// filter, the first pack's Install button and "Yes Please".</summary>
        public static void InstallFromBundleManager(Session s, params string[] kinds)
        {
            foreach (string kind in kinds) Do(s, "click AvailableButton", "click FilterAvailable" + kind, "click InstallButton", "click Yes Please");
        }

        static void Do(Session s, params string[] lines)
        {
            foreach (string line in lines)
            {
                s.Do(line);
                Assert.True(s.Error == null && s.Exceptions.Count == 0, line + ": " + s.Error + string.Join("\n", s.Exceptions));
            }
        }

        static void Copy(string from, string to)
        {
            foreach (string d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(Path.Combine(to, Path.GetRelativePath(from, d)));
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) File.Copy(f, Path.Combine(to, Path.GetRelativePath(from, f)), true);
        }
    }
}
