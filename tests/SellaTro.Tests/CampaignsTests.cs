using System;
using System.IO;
using System.Linq;
using SellaTroStart;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace SellaTro.Tests
{
    /// <summary>Jobs of the campaigns, on the sample packs installed as a user installs them, at the GM tier the test sets
    /// (total immersion where the audio needs it), through the start's session from the main menu: Games Master, designer mode, the
    /// sample game set, campaign selection, the campaign menu, chapters, locations, areas and the campaign player.</summary>
    [Collection("Engine")]
    public class CampaignsTests : IDisposable
    {
        public CampaignsTests() => Packs.InstalledDataFolder();

        public void Dispose()
        {
            PlayFab.PlayFabClientAPI.CloudScriptAnswers.Remove("GetLevel");
            Engine.Reset();
            // the program's own statics outlive the engine's reset (one run of the program per test)
            CS_CampaignPlayerController.DesignerMode = false;
            BC_CampaignPlayerElement.IsDirty = false;
        }

        static string Scene => SceneManager.GetActiveScene().name;
        static string GameSetFolder => CS_GlobalConst.__JSON_ROOT__ + "gamesets/ugm_gs_sample/";
        static string CampaignFolder => GameSetFolder + "campaigns/ugm_cp_sample/";
        static string Text(string file) => File.ReadAllText(file);
        static bool Shows(Session s, string text) => s.Screen.Any(l => l.Contains(text, StringComparison.OrdinalIgnoreCase));
        static void AssertShows(Session s, string text) => Assert.True(Shows(s, text), "screen lacks \"" + text + "\":\n" + string.Join("\n", s.Screen));

        /// <summary>Runs typed lines; each must do what it says.</summary>
        static void Do(Session s, params string[] lines)
        {
            foreach (string line in lines)
            {
                s.Do(line);
                Assert.True(s.Error == null, line + ": " + s.Error + "\n" + string.Join("\n", s.Screen));
            }
        }

        /// <summary>Closes the footers the initiative rolls leave open.</summary>
        static void CloseFooters(Session s)
        {
            for (int n; (n = s.Screen.Count(l => l.Contains("button DialogBackgroundButton"))) > 0;)
                Do(s, "click DialogBackgroundButton" + (n > 1 ? " " + n : ""));
        }

        /// <summary>The N of "click ButtonRightClick N" for the first initiative row of that name (the rolls decide where it is).</summary>
        static int Row(Session s, string name) =>
            s.Screen.TakeWhile(l => !System.Text.RegularExpressions.Regex.IsMatch(l, @"text \d+ " + name)).Count(l => l.Contains("ButtonRightClick")) + 1;

        /// <summary>Main menu (GM tier) -> Games Master -> designer mode -> the sample game set (licence accepted) -> campaign selection.</summary>
        static Session ToCampaigns(string level = "300")
        {
            PlayFab.PlayFabClientAPI.CloudScriptAnswers["GetLevel"] = level;
            Session s = Session.Boot();
            Do(s, "key Space", "click NO THANKS", "click GamesMasterMenuButton", "click GoAloneButton", "click SelectButton", "click OK", "click Accept Licence",
                "click SelectButton", "click RunCampaignButton");
            Assert.Equal("SC_CampaignSelection", Scene);
            return s;
        }

        /// <summary>Campaign selection -> the sample campaign (licence accepted) with the sample hero as test character -> campaign menu.</summary>
        static Session ToCampaignMenu(string level = "300")
        {
            Session s = ToCampaigns(level);
            Do(s, "click SelectButton", "click OK", "click Accept Licence", "click SelectButton", "click ToggleBox", "click OK");
            Assert.Equal("SC_CampaignMenu", Scene);
            return s;
        }

        /// <summary>Campaign menu -> chapter list -> chapter one -> its location -> its area in the campaign player.</summary>
        static Session ToCampaignPlayer(string level = "300")
        {
            Session s = ToCampaignMenu(level);
            Do(s, "click CampaignPlayerButton", "click SelectButton", "click SelectButton", "click SelectButton");
            Assert.Equal("SC_CampaignPlayer", Scene);
            return s;
        }

        /// <summary>Names the entry in the open "new ... setup" dialog and saves it.</summary>
        static void NameAndSave(Session s, string name) => Do(s, "click NewName/InputFieldButton", "type InputBox " + name, "click Update", "click SaveButton");

        [Fact]
        public void CampaignSelection_AddDuplicateArchiveDelete_LicenceAndTestCharactersOpenTheMenu()
        {
            Session s = ToCampaigns();
            // a new campaign without a name is refused; with one it gets its folders (the duplicators list them all)
            Do(s, "click DesignerModeButton", "click AddCampaign", "click SaveButton");
            AssertShows(s, "Campaign Name and ID cannot be blank");
            Do(s, "click OK");
            NameAndSave(s, "Camp Two");
            AssertShows(s, "text Camp Two");
            string campaigns = GameSetFolder + "campaigns/";
            string two = Directory.GetDirectories(campaigns, "usr_cp_camptwo*").Single();
            foreach (string folder in new[] { "npcs", "areaelements", "portraits", "maps", "images", "audio" })
                Assert.True(Directory.Exists(Path.Combine(two, folder)), folder);
            // duplicate the new campaign
            Do(s, "click DesignerModeButton", "click DuplicateButton 2", "click Yes Please");
            NameAndSave(s, "Camp Three");
            AssertShows(s, "Do you want to open the new duplicated campaign: Camp Three");
            Do(s, "click Close");
            Assert.Single(Directory.GetDirectories(campaigns, "usr_cp_campthree*"));
            // archive it (hidden): listed again only with the hidden ones shown
            Do(s, "click DesignerModeButton", "click ChangeButton 3", "click IsVisible", "click CloseButton", "click Yes Please");
            Assert.False(Shows(s, "text Camp Three"));
            Assert.Contains("\"HideCampaign\": true", Text(GameSetFolder + "campaigns.json"));
            Do(s, "click ShowHiddenCampaignsToggle");
            AssertShows(s, "text Camp Three");
            // delete it
            Do(s, "click DesignerModeButton", "click DeleteButton 3", "click Yes Please", "click Yes Please");
            Assert.Empty(Directory.GetDirectories(campaigns, "usr_cp_campthree*"));
            Assert.DoesNotContain("Camp Three", Text(GameSetFolder + "campaigns.json"));
            // the sample campaign's licence: viewed and accepted, then it opens with a test character
            Do(s, "click ViewLicenceButton 1");
            AssertShows(s, "Sample Campaign License");
            Do(s, "click Accept Licence", "click SelectButton 1");
            AssertShows(s, "Select Traditional Characters");
            Do(s, "click ToggleBox", "click OK");
            Assert.Equal("SC_CampaignMenu", Scene);
            AssertShows(s, "THE \"Sample Campaign\" OVERVIEW");
        }

        [Fact]
        public void NPCs_AddDuplicateDelete_OpenTheSheet_EditInTheCreator()
        {
            Session s = ToCampaignMenu();
            Do(s, "click CampaignNPCsButton", "click DesignerModeButton", "click AddNPC");
            NameAndSave(s, "Grik the Goblin");
            AssertShows(s, "Do you want to open the new NPC: Grik the Goblin");
            Do(s, "click Close");
            AssertShows(s, "text Grik the Goblin");
            string npcs = CampaignFolder + "npcs/";
            Assert.Single(Directory.GetFiles(npcs, "npc_grikthegoblin*.json"));
            Assert.Contains("Grik the Goblin", Text(CampaignFolder + "campaignnpcs.json"));
            // duplicate, then delete the copy
            Do(s, "click DesignerModeButton", "click DuplicateButton", "click Yes Please");
            NameAndSave(s, "Grak");
            Do(s, "click Close");
            AssertShows(s, "text Grak");
            Assert.Single(Directory.GetFiles(npcs, "npc_grak_*.json"));
            Do(s, "click DesignerModeButton", "click DeleteButton 4", "click Yes Please", "click Yes Please");
            Assert.False(Shows(s, "text Grak"));
            Assert.Empty(Directory.GetFiles(npcs, "npc_grak_*.json"));
            // the NPC's sheet (after the sample campaign's two), through the GM quick controls, and back
            Do(s, "click SelectButton 3");
            Assert.Equal("SC_CharacterSheet", Scene);
            AssertShows(s, "text Grik the Goblin");
            Do(s, "click BackToMainMenuButton");
            Assert.Equal("SC_NPCSelection", Scene);
            // edited in the creator and saved to its file
            Do(s, "click DesignerModeButton", "click ChangeButton 3");
            Assert.Equal("SC_CharacterCreator", Scene);
            Do(s, "click RoleplayNotes/InputFieldButton", "type InputBox Sneaky and greedy.", "click Update Notes", "click SaveButton");
            Assert.Equal("SC_NPCSelection", Scene);
            Assert.Contains("\"RoleplayNotes\": \"Sneaky and greedy.\"", Text(Directory.GetFiles(npcs, "npc_grikthegoblin*.json").Single()));
        }

        /// <summary>A picture to pick for a map (the program reads picked paths lower-cased, as it writes its own files).</summary>
        static string MapPicture()
        {
            string picture = Path.Combine(CS_GlobalConst.__JSON_ROOT__, "..", "pick", "map.png");
            Directory.CreateDirectory(Path.GetDirectoryName(picture));
            File.Copy(Path.Combine(Packs.ContentFolder, "Data+Versions", "19", "StandaloneWindows64", "campaignpacks", "ugm_cp_sample", "cpimage.png"), picture, true);
            return Path.GetFullPath(picture);
        }

        [Fact]
        public void ChaptersLocationsAreas_ListAndMapViews_AddEditMoveDuplicate_MapImage_Pin()
        {
            Session s = ToCampaignMenu();
            string picture = MapPicture();
            Do(s, "click CampaignPlayerButton", "click DesignerModeButton", "click AddCampaignChapter", "type InputBox Chapter Two", "click Set New Name");
            AssertShows(s, "text Chapter Two");
            // edit its subtitle and its map image in the viewer (designer buttons show after the list is rebuilt in designer mode)
            Do(s, "click DesignerModeButton", "click DesignerModeButton", "click ChangeButton 2", "click SubTitle/InputFieldButton",
                "type InputBox Down the valley", "click Update", "file " + picture, "click MapImageButton", "click CloseButton", "click Yes Please");
            Assert.Contains("\"SubTitle\": \"Down the valley\"", Text(CampaignFolder + "campaignchapters.json"));
            Assert.True(File.Exists(CampaignFolder + "maps/chap_2.png"));
            // move it before chapter one, then duplicate it
            Do(s, "click DesignerModeButton", "click DesignerModeButton", "click MoveRightButton 1");
            Assert.Matches("\"Name\": \"Chapter One\",[^}]*\"DisplayOrder\": 2", Text(CampaignFolder + "campaignchapters.json"));
            Do(s, "click DuplicateButton 2", "click Yes Please", "type InputBox Chapter Three", "click Set New Name");
            AssertShows(s, "text Chapter Three");
            // the world map: a new image and a pin for chapter one, saved on leaving the map
            Do(s, "click ChangeViewButton");
            Assert.Equal("SC_CampaignChapterMapSelect", Scene);
            Do(s, "click DesignerModeButton", "file " + picture, "click ChangeImage", "click Select Image");
            Assert.True(File.Exists(CampaignFolder + "maps/wld_world_map.png"));
            Do(s, "pick DropDownField Chapter One (1)", "click CampaignAreaViewerButton");
            AssertShows(s, "text The road to the cave.");
            Do(s, "click CloseButton", "click DropDownFieldButton", "point MapImage 100 50", "click DesignerModeButton", "click ChangeViewButton", "click Yes Please");
            Assert.Equal("SC_CampaignChapterSelection", Scene);
            Assert.Matches("\"Name\": \"Chapter One\",[^}]*\"CoordInfo\": \\{\\s*\"x\": 100,\\s*\"y\": 50", Text(CampaignFolder + "campaignchapters.json"));
            // chapter one's locations: add one, see both on the map
            Do(s, "click SelectButton 2", "click DesignerModeButton", "click AddCampaignLocation", "type InputBox Hidden Spring", "click Set New Name", "click ChangeViewButton");
            Assert.Equal("SC_CampaignLocationMapSelect", Scene);
            AssertShows(s, "A:Goblin Cave / 2:Hidden Spring");
            Assert.Contains("Hidden Spring", Text(CampaignFolder + "campaignlocations.json"));
            // the goblin cave's areas: add one, pin it on the area map
            Do(s, "click ChangeViewButton", "click SelectButton 1", "click DesignerModeButton", "click AddCampaignArea", "type InputBox Back Tunnel", "click Set New Name",
                "click ChangeViewButton", "click DesignerModeButton", "pick DropDownField Back Tunnel (2)", "click DropDownFieldButton", "point MapImage 40 30",
                "click DesignerModeButton", "click ChangeViewButton", "click Yes Please");
            Assert.Equal("SC_CampaignAreaSelection", Scene);
            Assert.Matches("\"Name\": \"Back Tunnel\",[^}]*\"CoordInfo\": \\{\\s*\"x\": 40,\\s*\"y\": 30", Text(CampaignFolder + "campaignareas.json"));
        }

        [Fact]
        public void Areas_DeletingAreaOne_KeepsTheFilesOfAreaTen()
        {
            Session s = ToCampaignMenu();
            Do(s, "click CampaignPlayerButton", "click SelectButton", "click SelectButton", "click DesignerModeButton");
            for (int i = 2; i <= 9; i++) Do(s, "click AddCampaignArea", "type InputBox Area " + i, "click Set New Name");
            // area 10 is a copy of area 1, with its own element files
            Do(s, "click DuplicateButton 1", "click Yes Please", "type InputBox Area Ten", "click Set New Name");
            string area10 = CampaignFolder + "areaelements/ae_chap_1_loc_1_area_10.json";
            Assert.True(File.Exists(area10));
            Do(s, "click DeleteButton 1", "click Yes Please", "click Yes Please");
            Assert.False(File.Exists(CampaignFolder + "areaelements/ae_chap_1_loc_1_area_1.json"));
            Assert.True(File.Exists(area10));
            Assert.True(File.Exists(CampaignFolder + "areaelements/loot_chap_1_loc_1_area_10.json"));
        }

        static System.Collections.Generic.List<Data.DS_CampaignElementsJSON.DS_CampaignElementData> Elements =>
            CS_GlobalData.GlobalDataInstance.CampaignElementsData.CampaignElementsJSON.CampaignElementData;

        static Data.DS_CampaignElementsJSON.DS_CampaignElementData Element(string text) => Elements.Single(e => e.Text == text);

        /// <summary>Saves the open element editor (whichever kind it is).</summary>
        static void SaveEditor(Session s)
        {
            BC_CampaignEditor editor = UnityEngine.Object.FindObjectOfType<BC_CampaignEditor>();
            Assert.NotNull(editor);
            Do(s, "click " + editor.name + "/SaveButton");
            Assert.Null(UnityEngine.Object.FindObjectOfType<BC_CampaignEditor>());
        }

        [Fact]
        public void CampaignPlayer_Designer_AddEachKindThroughItsEditor_EditReorderSaveUndo_TrackTitles()
        {
            Session s = ToCampaignPlayer("400");
            string file = CampaignFolder + "areaelements/ae_chap_1_loc_1_area_1.json";
            Do(s, "click ToggleDesignerButton");
            // an element kind dropped on the top half of the first element goes above it
            Do(s, "drag GMNote StoryTextPrefab(Clone) top", "type DescriptionInput Watch the ridge.");
            SaveEditor(s);
            Assert.Equal(1, Element("Watch the ridge.").Order);
            Assert.Equal(2, Element("Smoke drifts from a cave mouth in the hillside.").Order);
            // moved down again, then edited
            Do(s, "click MoveElementDown 1");
            Assert.Equal(2, Element("Watch the ridge.").Order);
            Do(s, "click EditElement 1", "type StoryInput Smoke and ash.");
            SaveEditor(s);
            Assert.Equal(1, Element("Smoke and ash.").Order);
            // one of each kind through its editor (as a drop on track 1's empty slot calls it), saved as its editor opens
            Do(s, "drag Timer Track1NoItemsAdd");
            SaveEditor(s);
            int count = Elements.Count - 1;
            var kinds = Enum.GetValues<CS_GlobalCollections.ENUM_ElementType>().Where(k => k != CS_GlobalCollections.ENUM_ElementType.None).ToList();
            foreach (var kind in kinds.Where(k => k != CS_GlobalCollections.ENUM_ElementType.Timer))
            {
                CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.CreateNewElement(kind, null, true, null);
                Engine.RunFrames(3);
                BC_CampaignEditor editor = UnityEngine.Object.FindObjectOfType<BC_CampaignEditor>();
                Assert.True(editor != null, kind.ToString());
                editor.GetComponentsInChildren<UnityEngine.UI.Button>().First(b => b.name == "SaveButton").onClick.Invoke();
                for (int i = 0; i < 100 && UnityEngine.Object.FindObjectOfType<BC_CampaignEditor>() != null; i++) Engine.Step();
                Assert.True(UnityEngine.Object.FindObjectOfType<BC_CampaignEditor>() == null, kind + " editor did not save");
            }
            Assert.Equal(count + kinds.Count, Elements.Count);
            Do(s, "click SaveButton", "click Save", "click DialogBackgroundButton");
            string saved = Text(file);
            Assert.Contains("Smoke and ash.", saved);
            // hardware presets and special tools are made in the story text editor, as story text
            foreach (var kind in kinds.Where(k => k != CS_GlobalCollections.ENUM_ElementType.HardwarePreset && k != CS_GlobalCollections.ENUM_ElementType.SpecialTool))
                Assert.Contains("\"ElementType\": " + (int)kind + ",", saved);
            // an unsaved change is undone
            Do(s, "drag Spacer Track1NoItemsAdd");
            SaveEditor(s);
            Do(s, "click UndoButton", "click Undo");
            Assert.Equal(count + kinds.Count, Elements.Count);
            Assert.Equal(saved, Text(file));
            // track titles
            Do(s, "click ToggleDesignerButton", "click ToggleCustomiserButton", "click CustomiserTrackTitleChangeButton", "click Track One", "type InputBox Story", "click Update Name");
            AssertShows(s, "text Story");
            Assert.Contains("\"Track1Name\": \"Story\"", Text(CampaignFolder + "campaignsingle.json"));
        }

        [Fact]
        public void AbilityCheckEditor_AnAbilityPickedBeforeTheCheckValueChanges_IsSaved()
        {
            Session s = ToCampaignPlayer();
            // a check value, an ability for it, then the value changed again
            Do(s, "click ToggleDesignerButton", "drag AbilityCheck Track1NoItemsAdd", "type ButtonNameInput Climb", "click DCCheckButton0", "click Plus10Button", "click Change",
                "pick AbilityCheckDropDown0/DropDownField Strength", "click DCCheckButton0", "click Plus5Button", "click Change");
            SaveEditor(s);
            Assert.Equal("ABILITY0:STR|DCVALUE0:15|", Elements.Single(e => e.Title == "Climb").Options);
        }

        /// <summary>An audio file to pick (in the data folder: the program reads picked paths lower-cased).</summary>
        static string AudioFile(string name)
        {
            string file = Path.GetFullPath(Path.Combine(CS_GlobalConst.__JSON_ROOT__, "..", "pick", name));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.Copy(Path.Combine(Packs.ContentFolder, "..", "..", "tests", "SellaTro.Tests", "data", "night_owl - slow_tune.ogg"), file, true);
            return file;
        }

        /// <summary>Adds a music, mood or SFX element that plays a local file in a loop, through its editor.</summary>
        static void AddAudioElement(Session s, string kind, string name)
        {
            Do(s, "drag " + kind + " Track1NoItemsAdd", "type ButtonNameInput " + name, "pick " + kind + "TypeDropDown/DropDownField Local File (.wav .mp3 .ogg)",
                "file " + AudioFile(name.ToLowerInvariant() + ".ogg"), "click InputFieldButton", "click LoopToggle");
            SaveEditor(s);
        }

        static Crosstales.DJ.Turntable[] Turntables(string kind) => typeof(CS_GlobalAudio).GetFields().Where(f => f.Name.StartsWith("Turntable" + kind))
            .Select(f => (Crosstales.DJ.Turntable)f.GetValue(CS_GlobalAudio.GlobalAudioInstance)).ToArray();

        /// <summary>The file a turntable of the kind is playing (null when none plays).</summary>
        static string Playing(string kind) => Turntables(kind).Where(t => t.isAudioPlaying).Select(t => t.Record.FilePath).FirstOrDefault();

        [Fact]
        public void RunElements_EncounterXPLootTimersJump_ImageMapClueNote_AudioAtTotalImmersion()
        {
            Session s = ToCampaignPlayer("400");
            string folder = CampaignFolder + "areaelements/";
            // XP award: all of it to the test character
            Do(s, "click AwardXPButton", "click BalanceXPTotalButton", "click Save Awards");
            AssertShows(s, "Award Left / 0xp");
            Assert.Contains("XPLEFT:0|", Text(folder + "ae_chap_1_loc_1_area_1.json"));
            Assert.Contains("\"Experience\": 100", Text(GameSetFolder + "characters/char_sample_hero.json"));
            // encounter: initiative (monsters rolled, the test character's roll asked), turns, hit points, closed with its state saved
            Do(s, "click StartEncounterButton", "click Roll");
            AssertShows(s, "Round 1 : Turn 1");
            CloseFooters(s);
            Do(s, "click InitNextButton");
            AssertShows(s, "Round 1 : Turn 2");
            // the first goblin's row in the initiative order (the rolls decide where it is)
            Do(s, "click ButtonRightClick " + Row(s, "Goblin"), "click Hit Points", "click Sub5Button", "click Save Hit Points");
            AssertShows(s, "HP / 2/ 7");
            Do(s, "click Close");
            AssertShows(s, "Goblin Guards (STARTED)");
            Assert.Contains("\"HPLeft\": 2,", Text(folder + "enc_chap_1_loc_1_area_1.json"));
            Assert.Contains("\"CurrentTurns\": 2,", Text(folder + "enc_chap_1_loc_1_area_1.json"));
            // loot distribution: the dagger taken out of the campaign loot
            Do(s, "click AwardLootButton", "click ToggleBox", "click Choose", "click ButtonClick", "click AddTransaction", "click Finish Looting");
            AssertShows(s, "LOOTING SAVED!");
            Assert.Contains("\"QtyLeft\": 0", Text(folder + "loot_chap_1_loc_1_area_1.json"));
            // a rounds timer runs with the rounds; jump to an area (here the same one)
            Do(s, "click OK", "click ToggleTrack3Button", "click StartStopTimerButton");
            AssertShows(s, "Rnd Timer (Running) / Reinforcements");
            Do(s, "click JumpButton", "click Yes");
            Assert.Equal("SC_CampaignPlayer", Scene);
            // image, map, clue and GM note shown; music, mood and SFX from campaign files through the turntables
            Do(s, "click ToggleDesignerButton");
            foreach (string kind in new[] { "Image", "Map", "Clue" })
            {
                Do(s, "drag " + kind + " Track1NoItemsAdd", "type TitleInput " + kind + " Shown", "file " + MapPicture(), "click " + kind + "Editor(Clone)/ElementImageButton", "click Change Image");
                SaveEditor(s);
            }
            AddAudioElement(s, "Music", "Night Tune");
            AddAudioElement(s, "Mood", "Gloom");
            AddAudioElement(s, "SFX", "Clang");
            Do(s, "click ToggleDesignerButton");
            foreach (string kind in new[] { "Image", "Map", "Clue" })
            {
                Do(s, "click " + kind + "Prefab(Clone)/ElementImageButton");
                Assert.Contains(s.Screen.SkipWhile(l => !l.Contains("button BackgroundImageButton")), l => l.Contains("text " + kind + " Shown"));
                Do(s, "click BackgroundImageButton");
            }
            AssertShows(s, "The goblins flee when one of them falls.");
            Do(s, "click PlayMusic");
            Assert.EndsWith("audio/chap_1_loc_1_area_1night tune.ogg", Playing("Music"));
            Do(s, "click PlaySFX");
            Assert.EndsWith("audio/chap_1_loc_1_area_1clang.ogg", Playing("SFX"));
            Do(s, "click PlayMood");
            Assert.Contains(Turntables("Music"), t => t.isAudioPlaying && t.Record.FilePath.EndsWith("audio/chap_1_loc_1_area_1gloom.ogg"));
            // a real-time timer counts down (started and stopped by its button)
            Do(s, "click ToggleDesignerButton", "drag Timer Track1NoItemsAdd", "type ButtonTitleInput Torch", "click MinutesRoundsButton", "click Plus1Button", "click Update");
            SaveEditor(s);
            Do(s, "click ToggleDesignerButton");
            UnityEngine.UI.Button timer = UnityEngine.Object.FindObjectsOfType<CS_TimerElement>().Single(t => t.ElementData.Title == "Torch").GetComponentsInChildren<UnityEngine.UI.Button>().First(b => b.name == "StartStopTimerButton");
            timer.onClick.Invoke();
            Engine.RunSeconds(5);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>(), t => t.text == "\"Torch\" Timer: 00:55");
            timer.onClick.Invoke();
        }

        [Fact]
        public void QuickControls_QuickAudio_DicePolling_AudioElementsRefusedBelowTotalImmersion()
        {
            Session s = ToCampaignPlayer();
            // a campaign quick control (scene text), saved with the campaign and shown when pressed
            Do(s, "click OpenQuickControlsButton", "click AddQuickControlButton", "click Campaign", "type ButtonNameInput Night Falls", "type TitleInput Night",
                "type DescriptionInput The torches gutter.", "click SaveCampaignQuickControlPanel");
            Assert.Contains("\"Name\": \"Night Falls\"", Text(CampaignFolder + "campaignsingle.json"));
            Do(s, "click Night Falls");
            AssertShows(s, "text The torches gutter.");
            // a campaign quick audio button (a local file, looped) plays through an SFX turntable
            Do(s, "click AddQuickAudioButton", "click Campaign", "type ButtonNameInput Thunder", "pick AudioSourceDropDown/DropDownField Local File (.wav .mp3 .ogg)",
                "file " + AudioFile("thunder.ogg"), "click InputFieldButton", "click LoopToggle", "click SaveCampaignQuickAudioPanel", "click Thunder");
            Assert.EndsWith("audio/cpga_thunder.ogg", Playing("SFX"));
            // the dice polling engine: the test character's row under the game set's DC columns; Ask To Roll asks and closes it
            Do(s, "click DicePollingButton");
            Assert.Contains(s.Screen.SkipWhile(l => !l.StartsWith("dialog DicePollingEngine")), l => l.Contains("text Sample Hero"));
            AssertShows(s, "button DCClick3");
            Do(s, "click Ask To Roll");
            Assert.DoesNotContain(s.Screen, l => l.StartsWith("dialog DicePollingEngine"));
            // below total immersion a music element with a file or address is refused with the code's message
            Do(s, "click OpenQuickControlsButton", "click ToggleDesignerButton", "drag Music Track1NoItemsAdd", "type ButtonNameInput Far Tune",
                "pick MusicTypeDropDown/DropDownField Remote Server File (.wav .mp3 .ogg)", "click InputFieldButton", "type InputBox https://example.org/far.mp3", "click Add Remote");
            SaveEditor(s);
            Do(s, "click ToggleDesignerButton", "click PlayMusic");
            AssertShows(s, "Upgrade for Total Immersion / Mood, Music and SFX are only available for the Total Immersion Tier.");
            Assert.Null(Playing("Music"));
        }

        [Fact]
        public void XPAward_AfterAnEncounter_CountsOnceInCharactersAndTheHerosFile_WhichKeepsItsHitPoints()
        {
            Session s = ToCampaignPlayer();
            // the hero loses 5 of its 6 hit points in the encounter, closed with its state saved
            Do(s, "click StartEncounterButton", "click Roll");
            CloseFooters(s);
            Do(s, "click ButtonRightClick " + Row(s, "Sample Hero"), "click Hit Points", "click Sub5Button", "click Save Hit Points", "click Close");
            // the XP element's 100 xp, all to the hero: counted once in characters.json and in the hero's file, which keeps its hit points
            Do(s, "click AwardXPButton", "click BalanceXPTotalButton", "click Save Awards");
            string file = Text(GameSetFolder + "characters/char_sample_hero.json");
            Assert.Contains("\"Experience\": 100,", Text(GameSetFolder + "characters.json"));
            Assert.Contains("\"Experience\": 100,", file);
            Assert.Contains("\"HitPointsLeft\": 1,", file);
        }

        [Fact]
        public void Encounter_PartyOneJoins_EachNPCsHitPointsReachItsFileAtClose()
        {
            Session s = ToCampaignPlayer();
            Do(s, "click StartEncounterButton", "click Roll");
            CloseFooters(s);
            Do(s, "click AddPartyToEncounterButton", "click Party 1", "click Accept Round", "click Accept Round");
            CloseFooters(s);
            Do(s, "click ButtonRightClick " + Row(s, "Brother Ansel"), "click Hit Points", "click Sub5Button", "click Save Hit Points");
            Do(s, "click ButtonRightClick " + Row(s, "Sister Mora"), "click Hit Points", "click Sub1Button", "click Save Hit Points", "click Close");
            Assert.Contains("\"HitPointsLeft\": 3,", Text(CampaignFolder + "npcs/npc_brother_ansel.json"));
            Assert.Contains("\"HitPointsLeft\": 7,", Text(CampaignFolder + "npcs/npc_sister_mora.json"));
        }

        [Fact]
        public void LootEditor_RandomLineChangedAfterAPlainOne_KeepsItsQuantity()
        {
            // the guards' loot: the dagger (2), then a rope of 1 whose quantity is rolled from 3 to 6
            string file = CampaignFolder + "areaelements/loot_chap_1_loc_1_area_1.json";
            File.WriteAllText(file, Text(file).Replace("\"Qty\": 1,", "\"Qty\": 2,").Replace("                }\n            ],", "                }, {\"ItemName\": \"Rope\", "
                + "\"OverrideName\": \"Rope\", \"Qty\": 1, \"QtyLeft\": 1, \"IsTemporary\": false, \"IsRandQty\": true, \"RandQtyMin\": 3, \"RandQtyMax\": 6}\n            ],"));
            Session s = ToCampaignPlayer();
            // the dagger's line opened and cancelled, then the rope's saved as it is
            Do(s, "click ToggleDesignerButton", "click LootListPrefab(Clone)/EditElement", "click ButtonClick 1", "click ButtonChangeQty 1", "click CancelLineButton",
                "click ButtonClick 2", "click ButtonChangeQty 2", "click SaveLineButton");
            SaveEditor(s);
            Do(s, "click SaveButton", "click Save");
            Assert.Matches("\"ItemName\": \"Rope\",\\s*\"OverrideName\": \"Rope\",\\s*\"Qty\": 1,", Text(file));
        }

        [Fact]
        public void EncounterEditor_RandomLineChangedAfterAPlainOne_KeepsItsQuantity()
        {
            // the goblins (2), then a goblin line of 1 whose quantity is rolled from 3 to 6
            string file = CampaignFolder + "areaelements/enc_chap_1_loc_1_area_1.json";
            File.WriteAllText(file, Text(file).Replace("\n            ],\n            \"EncounterLoot\"", ", {\"ItemName\": \"Goblin\", \"OverrideName\": \"Scout\", "
                + "\"Qty\": 1, \"QtyLeft\": 1, \"IsTemporary\": false, \"IsRandQty\": true, \"RandQtyMin\": 3, \"RandQtyMax\": 6}\n            ],\n            \"EncounterLoot\""));
            Session s = ToCampaignPlayer();
            // the goblins' line opened and cancelled, then the scout's saved as it is
            Do(s, "click ToggleDesignerButton", "click EncounterPrefab(Clone)/EditElement", "click ButtonClick 1", "click ButtonChangeQty", "click Change Entry",
                "click CancelLineButton", "click ButtonClick 2", "click ButtonChangeQty", "click Change Entry", "click SaveLineButton");
            SaveEditor(s);
            Do(s, "click SaveButton", "click Save");
            Assert.Matches("\"Qty\": 1,[^}]*\"OverrideName\": \"Scout\"", Text(file));
        }

        [Fact]
        public void StoryText_ATableLinkBesideALookupOfAnotherKind_OpensTheTableAndTellsItsColumnsDoNotMatch()
        {
            Session s = ToCampaignPlayer();
            // the lookup takes link 0 and the table link 1; the table names two columns but one header
            Do(s, "click ToggleDesignerButton", "click EditElement 1", "type StoryInput <table><title>Loot</title><subtitle></subtitle><linkname></linkname><col>2</col>"
                + "<colwidth>90|90</colwidth><header>Roll</header><line>1|Rope</line></table> <lu>MONSTER|Goblin</lu>");
            SaveEditor(s);
            // "Loot" is on the third line of the 100-wide text (after the wrapped title "Arrival")
            Do(s, "click ToggleDesignerButton", "point StoryTextPrefab(Clone)/Description -23 -58");
            Assert.True(s.Exceptions.Count == 0, string.Join("\n", s.Exceptions));
            AssertShows(s, "The 'Loot' table column count do not match");
        }

        [Fact]
        public void Encounter_RandomTableJoinsDuringPlay_NumbersItsGoblinAfterTheOthers_SavesEachGroupOnce()
        {
            // a table of the game set (as the random encounters editor saves it): a goblin, then a group of 4 and a group of 5
            string line(int qty, bool group) => "{\"ItemName\": \"Goblin\", \"QtyMin\": " + qty + ", \"QtyMax\": " + qty + ", \"NPCName\": \"\", \"GroupTogether\": " + (group ? "true" : "false") + "}";
            File.WriteAllText(GameSetFolder + "randomencounters.json", "{\"RandomEncounterData\": [{\"TableName\": \"Cave\", \"TableID\": 1, \"Dice\": \"1d6\", \"EncounterRanges\": [{\"RangeName\": \"Goblins\", \"RangeFrom\": 1, \"RangeTo\": 6, \"EncounterItems\": ["
                + line(1, false) + ", " + line(4, true) + ", " + line(5, true) + "]}]}]}");
            Session s = ToCampaignPlayer();
            Do(s, "click StartEncounterButton", "click Roll");
            CloseFooters(s);
            Do(s, "click AddRandomListButton", "click ButtonClick", "click Add", "click Accept Round", "click Accept Qty", "wait 2");
            // the table's goblin is numbered after the two goblins already there, and each group keeps its own saved record
            AssertShows(s, "Goblin (3)");
            Assert.Contains("\"Qty\": 4,", Text(CampaignFolder + "areaelements/enc_chap_1_loc_1_area_1.json"));
        }
    }
}
