using System;
using System.IO;
using System.Linq;
using SellaTro.Data;
using SellaTroStart;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace SellaTro.Tests
{
    /// <summary>Jobs of issue 14 (game-set selection, character selection, creator, sheet, dice), each driven through the start's
    /// session on the sample game set installed through the bundle manager; the tier is the cloud stand-in's answer set here.</summary>
    [Collection("Engine")]
    public class CharactersTests : IDisposable
    {
        public void Dispose()
        {
            Engine.Reset();
            PlayFab.PlayFabClientAPI.CloudScriptAnswers.Clear();
        }

        static string Root => CS_GlobalConst.__JSON_ROOT__;
        static string SetFolder => Root + "gamesets/ugm_gs_sample/";
        static string Scene => SceneManager.GetActiveScene().name;

        /// <summary>Installed sample packs, the tier the cloud answers, signed in at the main menu.</summary>
        static Session Boot(string level)
        {
            Packs.InstalledDataFolder();
            PlayFab.PlayFabClientAPI.CloudScriptAnswers["GetLevel"] = level;
            return Packs.ToMainMenu();
        }

        static void Do(Session s, params string[] lines)
        {
            foreach (string line in lines)
            {
                s.Do(line);
                Assert.True(s.Error == null && s.Exceptions.Count == 0, line + ": " + s.Error + string.Join("\n", s.Exceptions) + "\n" + string.Join("\n", s.Screen));
            }
        }

        static bool Shows(Session s, string text) => s.Screen.Any(l => l.Contains(text, StringComparison.OrdinalIgnoreCase));
        static void AssertShows(Session s, string text) => Assert.True(Shows(s, text), "screen lacks \"" + text + "\":\n" + string.Join("\n", s.Screen));

        static DS_GameSetsJSON GameSets() => JsonUtility.FromJson<DS_GameSetsJSON>(File.ReadAllText(Root + "gamesets.json"));

        [Fact]
        public void ChooseGameSet_LicenceGate_ViewLicence_DesignerMode()
        {
            Session s = Boot("300");
            Do(s, "click NO THANKS", "click GamesMasterMenuButton", "click GoAloneButton");
            Assert.Equal("SC_GameSetSelection", Scene);

            // the licence gate: declining keeps the set locked (saved as not accepted), accepting saves it
            Do(s, "click Sample Game Set");
            AssertShows(s, "You must read and accept the \"Sample Game Set\" Licence");
            Do(s, "click OK", "click No Thanks", "click Sample Game Set");
            AssertShows(s, "You must read and accept");
            Assert.False(GameSets().GameSetData[0].LicenceAccepted);
            Do(s, "click OK", "click Accept Licence");
            Assert.True(GameSets().GameSetData[0].LicenceAccepted);
            Do(s, "click View Game Set License");
            AssertShows(s, "Sample content for SellaTro's stand-in content server");
            Do(s, "click OK");

            // designer mode (games master): duplicate, move, hide through the viewer, delete, change the image
            Do(s, "click DesignerModeButton", "click DuplicateButton", "click Yes Please", "click NewName/InputFieldButton", "type InputBox Copy Set",
                "click Update", "click SaveButton", "click Close");
            AssertShows(s, "button SelectButton 2 \"Copy Set\"");
            Assert.True(Directory.Exists(Root + "gamesets/usr_gs_copyset_000001"));
            Do(s, "click DesignerModeButton", "click MoveRightButton 1");
            Assert.Equal(new[] { 2, 1 }, GameSets().GameSetData.Select(g => g.DisplayOrder));
            Do(s, "click ChangeButton 2", "click IsVisible", "click CloseButton", "click Yes Please");
            Assert.True(GameSets().GameSetData[1].HideGameSet);
            Assert.False(Shows(s, "Copy Set"));
            Do(s, "click ShowHiddenGameSetsToggle", "click DesignerModeButton", "click DeleteButton", "click Yes Please", "click Yes Please");
            Assert.Equal(new[] { "UGM_GS_SAMPLE" }, GameSets().GameSetData.Select(g => g.ID));
            Assert.False(Directory.Exists(Root + "gamesets/usr_gs_copyset_000001"));
            // a picked file inside the data folder (the program lower-cases the paths it opens, below the data folder's own)
            File.Copy(Path.Combine(Packs.ContentFolder, "Data+Versions/19/StandaloneWindows64/gamesets/ugm_gs_sample/gsimage.png"), Root + "portrait.png", true);
            Do(s, "click DesignerModeButton", "file " + Root + "portrait.png", "click Sample Game Set", "click Yes Please");
            Assert.True(File.Exists(SetFolder + "gsimage.png"));

            // out of designer mode the set opens (the games master's menu)
            Do(s, "click DesignerModeButton", "click Sample Game Set");
            Assert.Equal("SC_GamesMasterMenu", Scene);
        }
    }
}
