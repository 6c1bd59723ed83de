using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SellaTro.Data;
using SellaTroStart;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace SellaTro.Tests
{
    /// <summary>Jobs of game-set selection, character selection, the creator, the sheet and the dice, each driven through the start's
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

        /// <summary>Installed sample packs, the tier the cloud answers, signed in at the main menu (the free tier through its dialog).</summary>
        static Session Boot(string level)
        {
            if (level != null) Packs.InstalledDataFolder();
            PlayFab.PlayFabClientAPI.CloudScriptAnswers["GetLevel"] = level ?? "0";
            Session s = Session.Boot();
            Do(s, "key Space");
            if (level == null || level == "0") Do(s, "click Free Forever Version");
            Assert.Equal("SC__MainMenu", Scene);
            return s;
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
            Do(s, "click SelectButton");
            AssertShows(s, "You must read and accept the \"Sample Game Set\" Licence");
            Do(s, "click OK", "click No Thanks", "click SelectButton");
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
            AssertShows(s, "text Copy Set");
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
            Do(s, "click DesignerModeButton", "file " + Root + "portrait.png", "click SelectButton", "click Yes Please");
            Assert.True(File.Exists(SetFolder + "gsimage.png"));

            // out of designer mode the set opens (the games master's menu)
            Do(s, "click DesignerModeButton", "click SelectButton");
            Assert.Equal("SC_GamesMasterMenu", Scene);
        }
        [Fact]
        public void ChooseGameSet_ChangeImage_PickedFileOutsideTheDataFolderWithCapitals()
        {
            Session s = Boot("300");
            Do(s, "click NO THANKS", "click GamesMasterMenuButton", "click GoAloneButton", "click SelectButton", "click OK", "click Accept Licence");
            string picture = Path.Combine(Directory.CreateTempSubdirectory().FullName, "My Pictures", "Portrait.png");
            Directory.CreateDirectory(Path.GetDirectoryName(picture));
            File.Copy(Path.Combine(Packs.ContentFolder, "Data+Versions/19/StandaloneWindows64/gamesets/ugm_gs_sample/gsimage.png"), picture, true);
            File.Delete(SetFolder + "gsimage.png");
            Do(s, "click DesignerModeButton", "file " + picture, "click SelectButton", "click Yes Please");
            Assert.True(File.Exists(SetFolder + "gsimage.png"));
        }
        static DS_CharactersJSON Characters() => JsonUtility.FromJson<DS_CharactersJSON>(File.ReadAllText(SetFolder + "characters.json"));

        /// <summary>Player menu, go alone, the sample game set (its licence accepted) to character selection.</summary>
        static void ToCharacterSelection(Session s, bool firstTime)
        {
            Do(s, "click PlayerMenuButton", "click GoAloneButton", "click SelectButton");
            if (firstTime) Do(s, "click OK", "click Accept Licence", "click SelectButton");
            Assert.Equal("SC_CharacterSelection", Scene);
        }

        static void Duplicate(Session s, int portrait, string name) =>
            Do(s, "click DesignerModeButton", "click DuplicateButton " + portrait, "click Yes Please", "click NewName/InputFieldButton", "type InputBox " + name,
                "click Update", "click SaveButton", "click Close");

        [Fact]
        public void CharacterSelection_ListSearchDuplicateArchiveDelete_FreeUserSeesFirstOnly()
        {
            Session s = Boot("200");
            Do(s, "click NO THANKS");
            ToCharacterSelection(s, true);
            AssertShows(s, "button SelectButton \"Sample Hero\"");

            // search: the compendium of the set's characters opens the chosen one's sheet
            Do(s, "click SearchButton", "click Select Character");
            Assert.Equal("SC_CharacterSheet", Scene);
            Do(s, "click BackToMainMenuButton");

            // duplicate (player tier) twice, archive one through the creator, delete the other
            Duplicate(s, 1, "Twin Hero");
            Duplicate(s, 1, "Trio Hero");
            Assert.True(File.Exists(SetFolder + "characters/char_twinhero_000003.json"));
            AssertShows(s, "button SelectButton 3 \"Trio Hero\"");
            Do(s, "click DesignerModeButton", "click ChangeButton 2");
            Assert.Equal("SC_CharacterCreator", Scene);
            Do(s, "click ArchivedCharacter", "click SaveButton");
            Assert.Equal("SC_CharacterSelection", Scene);
            Assert.False(Shows(s, "Twin Hero"));
            Assert.True(Characters().CharacterAllData.Single(c => c.CharacterName == "Twin Hero").Archived);
            Do(s, "click ShowArchivedCharactersToggle");
            AssertShows(s, "button SelectButton 2 \"Twin Hero\"");
            Do(s, "click DesignerModeButton", "click DeleteButton 3", "click Yes Please", "click Yes Please");
            Assert.Equal(new[] { "Sample Hero", "Twin Hero" }, Characters().CharacterAllData.Select(c => c.CharacterName));
            Assert.False(File.Exists(SetFolder + "characters/char_triohero_000004.json"));

            // the free tier (the cloud now answers 0, same data folder) lists only the first of the two characters, and says so
            Engine.Reset();
            s = Boot(null);
            ToCharacterSelection(s, false);
            AssertShows(s, "TOO MANY CHARACTERS FOR FREE VERSION - DISPLAYING FIRST CHARACTER");
            Do(s, "click OK");
            AssertShows(s, "button SelectButton \"Sample Hero\"");
            Assert.False(Shows(s, "Twin Hero"));
        }
        /// <summary>The saved sheet of the one character whose file name starts so (its ID ends in the set's running number).</summary>
        static DS_CharacterSingleJSON.DS_CharacterDetailData Sheet(string id) =>
            JsonUtility.FromJson<DS_CharacterSingleJSON>(File.ReadAllText(Directory.GetFiles(SetFolder + "characters", id + "*.json").Single())).CharacterSingleData;

        /// <summary>A new character "Nova" from character selection (designer mode), opened on its sheet.</summary>
        static void NewCharacter(Session s)
        {
            Do(s, "click DesignerModeButton", "click AddCharacter", "click NewName/InputFieldButton", "type InputBox Nova", "click Update", "click SaveButton",
                "click Open Character");
            Assert.Equal("SC_CharacterSheet", Scene);
        }

        [Fact]
        public void NewCharacter_ThroughTheCreatorPanels_SavedInItsFileAndTheList()
        {
            Session s = Boot("200");
            Do(s, "click NO THANKS");
            ToCharacterSelection(s, true);

            // the new-entry dialog refuses an empty name with the code's message
            Do(s, "click DesignerModeButton", "click AddCharacter", "click SaveButton");
            AssertShows(s, "Character Name and ID cannot be blank");
            Do(s, "click OK", "click CancelButton", "click DesignerModeButton");
            NewCharacter(s);
            Assert.Equal("Nova", Sheet("char_nova_").CharacterName);
            Assert.Contains(Characters().CharacterAllData, c => c.CharacterID == Sheet("char_nova_").CharacterID && c.CharacterName == "Nova");

            // the creator's panels: name (an empty one refused), race, class, abilities, combat stats, skills
            Do(s, "click ChangeDetailsButton", "click Enter Edit Mode");
            Assert.Equal("SC_CharacterCreator", Scene);
            Do(s, "click CharacterName/InputFieldButton", "type InputBox", "click Update Name");
            AssertShows(s, "You cannot have a blank name");
            Do(s, "click OK", "click CharacterName/InputFieldButton", "type InputBox Nova Star", "click Update Name",
                "click Race/InputFieldButton", "click Choose Race",
                "click ClassesScrollList/AddButton", "click ToggleBox 2", "click Save Classes",
                "click CreatorButton 4", "click ChangeAbilityStatButton 1", "click buttonUp", "click Change Ability",
                "click CreatorButton 7", "click ArmourClass/InputFieldButton", "click buttonUp", "click Change AC",
                "click CreatorButton 9", "click SaveButton");
            Assert.Equal("SC_CharacterSheet", Scene);
            DS_CharacterSingleJSON.DS_CharacterDetailData nova = Sheet("char_nova_");
            Assert.Equal("Nova Star", nova.CharacterName);
            Assert.Equal("Human", nova.PersonalDetails.Race);
            Assert.Contains(nova.PersonalDetails.ClassStats, c => c.Name == "Wizard");
            Assert.Equal(11, nova.AbilityData.Single(a => a.Abbr == "STR").Value);
            Assert.Equal(11, nova.CombatStats.ArmourClass);
            Assert.Contains(Characters().CharacterAllData, c => c.CharacterName == "Nova Star");
        }
        [Fact]
        public void CharacterSheet_HitPointsRestsAddsQuestNoteLevelUpEditShapeSwitch()
        {
            Session s = Boot("200");
            Do(s, "click NO THANKS");
            ToCharacterSelection(s, true);
            Duplicate(s, 1, "Twin Hero");
            Do(s, "click Sample Hero");
            Assert.Equal("SC_CharacterSheet", Scene);
            AssertShows(s, "text Wizard L1");

            // hit points down by 5; a short rest (no hit die), then a long rest restores them
            Do(s, "click MainStatPanelButton", "click HP", "click Sub5Button", "click SaveButton");
            AssertShows(s, "HP / 1/ 6");
            Do(s, "click PopupButtonPanel", "click RestButton", "click Short Rest", "click No Thanks", "click Replenish", "click Oh Yes");
            AssertShows(s, "You Rested successfully");
            Do(s, "click DialogBackgroundButton", "click RestButton", "click Long Rest", "click Full Hit Dice", "click Yes Please", "click Replenish",
                "click Oh Yes", "click DialogBackgroundButton");
            AssertShows(s, "HP / 6/ 6");

            // equipment, a spell and a race trait through their multi-select dialogs; a quest and a note through their viewers
            Do(s, "click EquipmentButton", "click AddEquipmentButton", "click ToggleBox", "click Add Equipment",
                "click MagicButton", "click AddMagicButton", "click buttonUp", "click Show Spells", "click ToggleBox 2", "click Add Spell",
                "click FeaturesTraitsButton", "click AddFeatureOrTraitButton", "click ToggleBox", "click Accept",
                "click QuestsButton", "click AddQuestButton", "type QuestTitle Find the relic", "click SaveButton",
                "click NotesButton", "click AddNoteButton", "type NoteTitle Met a wizard", "click SaveButton");
            DS_CharacterSingleJSON.DS_CharacterDetailData hero = Sheet("char_sample_hero");
            Assert.Equal(6, hero.HitStats.HitPointsLeft);
            Assert.Equal(2, hero.Storage[0].StorageItems.Single(i => i.Name == "Dagger").Qty);
            Assert.Contains(hero.MagicData[0].SpellsForLevel[0].SpellData, sp => sp.Name == "Shield");
            Assert.Contains(hero.RaceTraitData, t => t.Name == "Versatile");
            Assert.Equal("Find the relic", hero.QuestData.Single().Name);
            Assert.Equal("Met a wizard", hero.NoteData.Single().Name);

            // enough experience offers a level up, made in the creator; editing goes there and back too
            Do(s, "click CharacterXPChangeButton", "click Plus100Button", "click Plus100Button", "click Plus100Button", "click SaveButton");
            AssertShows(s, "LEVEL UP TO L2");
            Do(s, "click OK", "click LevelUpButton", "click Level Change");
            Assert.Equal("SC_CharacterCreator", Scene);
            Do(s, "click ItemClickedButton 1", "click buttonUp", "click Change Level", "click SaveButton");
            AssertShows(s, "text Wizard L2");
            Do(s, "click ChangeDetailsButton", "click Enter Edit Mode");
            Assert.Equal("SC_CharacterCreator", Scene);
            Do(s, "click SaveButton");
            Assert.Equal("SC_CharacterSheet", Scene);

            // shape change (a polymorph into the set's monster, then back) and a switch to the other character
            Do(s, "click PopupButtonPanel", "click ChangeCharacterShapeButton", "click Polymorph", "click OK");
            AssertShows(s, "text Sample Hero (Goblin)");
            Do(s, "click ChangeCharacterShapeButton", "click Revert");
            AssertShows(s, "text Wizard L2");
            Do(s, "click ChangeCharacterButton", "click ButtonClick 2", "click OK");
            AssertShows(s, "text Twin Hero");
        }
        [Fact]
        public void CharacterSheet_ItemsMissingFromTheGameSet_ListedOnTheEquipmentTab()
        {
            Session s = Boot("0");
            ToCharacterSelection(s, true);
            // every item the sample hero carries gets a name the game set lacks (as once an item is deleted from the set)
            string file = Directory.GetFiles(SetFolder + "characters", "char_sample_hero*.json").Single();
            DS_CharacterSingleJSON hero = JsonUtility.FromJson<DS_CharacterSingleJSON>(File.ReadAllText(file));
            Assert.NotEmpty(hero.CharacterSingleData.Storage[0].StorageItems);
            foreach (var item in hero.CharacterSingleData.Storage[0].StorageItems) item.LookupName = "Lost Relic";
            File.WriteAllText(file, JsonUtility.ToJson(hero, true));
            Do(s, "click Sample Hero", "click EquipmentButton");
            AssertShows(s, "Lost Relic");
        }
        [Fact]
        public void CharacterSheet_AttackDamage_KeepsANegativeDiceModifier()
        {
            // an action's dice "1d4-1|1d6-2" with a +2 damage bonus on the first term, as the sheet's attack panel shows it
            DS_EquipmentList equipment = ScriptableObject.CreateInstance<DS_EquipmentList>();
            Assert.Equal("1d4+1piercing + 1d6-2fire", equipment.GetAttackDisplayText("1d4-1|1d6-2", "piercing|fire", "+2", false));
        }
        [Fact]
        public void Dice_RollDialogRollsAPhraseAndRefusesOthers_QuickRollInRange()
        {
            Session s = Boot("0");
            ToCharacterSelection(s, true);
            Do(s, "click Sample Hero", "click PopupButtonPanel", "click RollDiceButton", "type InputBox 2x6");
            AssertShows(s, "\"2x6\" is not a dice phrase.");

            // the dialog asks again; a dice phrase rolls on the dice tray: the total and each die
            Do(s, "type InputBox 2d6+3");
            Match roll = s.Screen.Select(l => Regex.Match(l, @"Total Rolled \(2d6\+3\) / (\d+) / (\d+), (\d+)$")).Single(m => m.Success);
            int[] dice = { int.Parse(roll.Groups[2].Value), int.Parse(roll.Groups[3].Value) };
            Assert.All(dice, d => Assert.InRange(d, 1, 6));
            Assert.Equal(dice.Sum() + 3, int.Parse(roll.Groups[1].Value));

            // the sample hero's quick roll (1d20) rolls on the tray and shows its result
            Do(s, "click button1 2", "click button1", "click QuickRoll1Button");
            Match quick = s.Screen.Select(l => Regex.Match(l, @"Quick Roll / Total Rolled \(1d20\) / (\d+)$")).Single(m => m.Success);
            Assert.InRange(int.Parse(quick.Groups[1].Value), 1, 20);
        }
    }
}
