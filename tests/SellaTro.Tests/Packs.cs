using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using SellaTroStart;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace SellaTro.Tests
{
    /// <summary>The content server's sample packs (stubs/content, listed in the README) installed as a user installs them, for the tests
    /// whose jobs need a game set. Use from a test (tests run one at a time, in one data folder per process):
    /// <code>
    ///   Packs.InstalledDataFolder();            // the data folder as it is after installing the game set and the campaign
    ///   Session s = Packs.ToMainMenu();         // boots the start on it, signed in, to the main menu
    ///   s.Do("click CurrentGameSetButton"); ... // then drive the screens
    /// </code>
    /// The first call in a run boots a new data folder, registers the account "tester01" (password "secret01"), restarts so the
    /// cloud lists the pack index, and installs <see cref="GameSet"/> and then <see cref="Campaign"/> through the bundle manager's
    /// install call (CS_DLCModule.CheckAndInstallBundle, as its Install button does after asking); that folder is kept and copied
    /// back over the data folder on each call. <see cref="EmptyDataFolder"/> gives an empty folder instead (a first run).</summary>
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
                string root = EmptyDataFolder();
                Session s = FirstSignIn();
                Install(s, GameSetID);
                Install(s, CampaignID);
                Engine.Reset();
                string keep = Directory.CreateTempSubdirectory("packs").FullName;
                Copy(root, keep);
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
            s.Do("key Space");
            s.Do("click Free Forever Version");
            Assert.True(SceneManager.GetActiveScene().name == "SC__MainMenu", "not at the main menu:\n" + string.Join("\n", s.Screen));
            return s;
        }

        /// <summary>On an empty data folder: boots and registers <see cref="User"/> on the settings screen, whose restart signs in,
        /// so the cloud lists the content server's packs; ends at the main menu.</summary>
        public static Session FirstSignIn()
        {
            Session s = Session.Boot();
            foreach (string line in new[] { "key Space", "click Register/Login", "type BroadcastNameInput Tester", "click RegistrationButton", "click PLAYER",
                "type Username " + User, "type EmailAddress " + User + "@example.org", "type Password " + Password, "type PasswordConfirm " + Password,
                "click AgreeTerms", "click RegisterButton", "click RESTART UGM", "key Space", "click Free Forever Version" })
            {
                s.Do(line);
                Assert.True(s.Error == null, line + ": " + s.Error);
            }
            Assert.True(SceneManager.GetActiveScene().name == "SC__MainMenu", "not at the main menu:\n" + string.Join("\n", s.Screen));
            return s;
        }

        /// <summary>Installs a pack of the index by its ID through the bundle manager's install call and waits for it.</summary>
        public static void Install(Session s, string id)
        {
            bool done = false;
            CS_GlobalBundles.GlobalBundlesInstance.StartCoroutine(Run(CS_GlobalBundles.GlobalBundlesInstance.DLCModule.CheckAndInstallBundle(id), () => done = true));
            for (int i = 0; i < 6000 && !done; i++) Engine.Step();
            Assert.True(done, "install of " + id + " did not end");
            s.Do("wait 1");
        }

        static IEnumerator Run(IEnumerator work, Action then) { yield return work; then(); }

        static void Copy(string from, string to)
        {
            foreach (string d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(Path.Combine(to, Path.GetRelativePath(from, d)));
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) File.Copy(f, Path.Combine(to, Path.GetRelativePath(from, f)), true);
        }
    }
}
