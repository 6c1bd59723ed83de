/*
 * Drives the game-set editors through a scripted session and checks both what the screen shows and
 * what lands in the game set's JSON files. Every test boots a fresh session, walks it to the GM
 * menu and then to the editors, feeds it text commands through Run, and reads the affected files
 * back through SetFile after each save. The constructor plants a cloud-script answer before each
 * test and Dispose removes it and resets the engine afterwards. Because the class sits in the
 * xUnit "Engine" collection, its tests run one at a time rather than in parallel with other tests
 * of that collection.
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
    /// <summary>Jobs of the game-set editors at the GM tier, on the sample game set installed through the bundle manager:
    /// main menu -> Games Master -> DESIGNER MODE -> the sample set -> GM menu -> the editors, driven through the start's session.</summary>
    [Collection("Engine")]
    public class GameSetEditorsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this setup runs before each test and
        /// pairs with Dispose after it.
        /// </summary>
        public GameSetEditorsTests()
        {
            Packs.InstalledDataFolder();
            // The canned "GetLevel" answer stays in a shared static map, so it must be removed
            // again in Dispose or it would reach tests that run later.
            PlayFab.PlayFabClientAPI.CloudScriptAnswers["GetLevel"] = "300";
        }

        public void Dispose()
        {
            PlayFab.PlayFabClientAPI.CloudScriptAnswers.Remove("GetLevel");
            // Runs after the answer is removed, so each following test starts from a reset engine
            // with no leftover answer.
            Engine.Reset();
        }

        static string Scene => SceneManager.GetActiveScene().name;
        /// <summary>
        /// Reads the file from disk on every call, so a check made right after a save sees what
        /// that save wrote; for example SetFile("spells") reads gamesets/&lt;lower-cased set
        /// name&gt;/spells.json under the JSON root.
        /// </summary>
        static string SetFile(string name) => File.ReadAllText(CS_GlobalConst.__JSON_ROOT__ + "gamesets/" + Packs.GameSet.ToLowerInvariant() + "/" + name + ".json");

        /// <summary>
        /// Runs the commands in order and stops at the first one that leaves an error or any
        /// exception, because the assertion throws. The failure message holds the command, the
        /// error, the exceptions and the whole screen. An empty array runs nothing, which the
        /// per-kind extra steps rely on.
        /// </summary>
        static void Run(Session s, params string[] lines)
        {
            foreach (string line in lines)
            {
                s.Do(line);
                Assert.True(s.Error == null && s.Exceptions.Count == 0, line + ": " + s.Error + string.Join("\n", s.Exceptions) + "\n" + string.Join("\n", s.Screen));
            }
        }

        /// <summary>
        /// A substring match on any single screen line is enough, so the text only has to appear
        /// inside one line, not fill it.
        /// </summary>
        static void AssertShows(Session s, string text) =>
            Assert.True(s.Screen.Any(l => l.Contains(text)), "screen lacks \"" + text + "\":\n" + string.Join("\n", s.Screen));

        /// <summary>Signed in at the GM tier (no free-version dialog): Games Master, designer mode, the sample set (its licence accepted), to the GM menu.</summary>
        static Session ToGamesMasterMenu()
        {
            Session s = Session.Boot();
            // Each command must succeed before the next is sent; the scene check below then
            // confirms the walk ended on the GM menu.
            Run(s, "key Space", "click NO THANKS", "click GamesMasterMenuButton", "click DESIGNER MODE", "click DesignerModeButton", "click DesignerModeButton",
                "click SelectButton", "click OK", "click Accept Licence", "click SelectButton");
            Assert.Equal("SC_GamesMasterMenu", Scene);
            return s;
        }

        static Session ToEditors()
        {
            // Reuses the whole GM-menu walk, so any failure there shows up here as well.
            Session s = ToGamesMasterMenu();
            Run(s, "click CompendiumAndRulesEditorButton");
            Assert.Equal("SC_GameSetEditors", Scene);
            return s;
        }

        /// <summary>
        /// Checks both ways out of the editors: back to the GM menu, then on to campaign selection.
        /// </summary>
        [Fact]
        public void GamesMasterMenu_GoesToTheEditorsAndToCampaigns()
        {
            Session s = ToEditors();
            Run(s, "click BackToMainMenuButton");
            Assert.Equal("SC_GamesMasterMenu", Scene);
            // the sample set has a character, so running a campaign goes on to campaign selection
            Run(s, "click RunCampaignButton");
            Assert.Equal("SC_CampaignSelection", Scene);
        }

        [Fact]
        public void CompendiumDataEditor_EachKind_AddEditSaveDelete()
        {
            // kind button, its name field, its file, what else a new entry needs
            var kinds = new (string Button, string Name, string File, string[] More)[]
            {
                ("BackgroundsButton", "NameEditor", "backgrounds", null), ("ClassButton", "NameEditor", "classes", null),
                ("EnhancementButton", "NameEditor", "enhancements", null), ("SpellButton", "NameEditor", "spells", null),
                ("EquipmentButton", "NameEditor", "equipment", null), ("MonstersButton", "NameEditor", "monsters", null),
                ("RacesButton", "NameEditor", "races", null), ("SubRacesButton", "NameEditor", "subraces", null),
                ("ConditionsButton", "NameEditor", "conditions", null), ("ServicesButton", "CategoryEditor", "services", null),
                ("IllnessButton", "CategoryEditor", "illness", null),
                ("GeneratorsButton", "CategoryEditor", "generators", new[] { "pick DropDownField First Names" }),
                ("LanguagesButton", "NameEditor", "languages", null), ("LocationsButton", "NameEditor", "locations", null),
                ("LoreButton", "CategoryEditor", "lore", null), ("OrganisationsButton", "OrganisationNameEditor", "organisations", null),
                ("PoisonsButton", "CategoryEditor", "poisons", null), ("ProficiencyButton", "NameEditor", "proficiency", null),
                ("SchoolsButton", "NameEditor", "schools", null),
                ("SubClassesButton", "SubClassNameEditor", "subclasses", new[] { "click ClassNameEditor/InputFieldButton", "click Save Classes" }),
                ("TrapsButton", "CategoryEditor", "traps", null), ("ShapeChangeButton", "NameEditor", "shapechanges", null),
            };
            // The same session is reused for every kind below, so each kind has to leave its file
            // as it found it for the next one.
            Session s = ToEditors();
            Run(s, "click EditCompendiumDataButton");
            // an entry without a name is refused
            Run(s, "click AddButton", "click button2", "click SaveButton");
            AssertShows(s, "text Invalid Background / Background Name cannot be blank.");
            // OK dismisses the dialog and Cancel drops the unsaved entry before the loop starts.
            Run(s, "click OK", "click CancelButton");
            foreach (var k in kinds)
            {
                // The name is built from the file name, e.g. "Zed spells", so each kind's entry
                // can be told apart from the set's own entries.
                string name = "Zed " + k.File;
                Run(s, "click " + k.Button, "click AddButton", "click button2", "click " + k.Name + "/InputFieldButton", "type InputBox " + name, "click button2");
                // Only the generators and sub-classes kinds carry extra steps; for the rest More
                // is null and an empty array runs nothing.
                Run(s, k.More ?? new string[0]);
                Run(s, "click SaveButton");
                // A substring check on the raw file text, so it passes wherever the name appears
                // in the JSON.
                Assert.Contains(name, SetFile(k.File));
                AssertShows(s, "text " + name);
                // The edit changes only the description, so the saved entry must still be found by
                // the same name for the delete that follows.
                Run(s, "click EditButton", "click DescriptionEditor/InputFieldButton", "type InputBox Edited " + k.File, "click button2", "click SaveButton");
                Assert.Contains("Edited " + k.File, SetFile(k.File));
                // After the delete, neither the name nor the edited description may remain, which
                // keeps the file clean for the next kind in the loop.
                Run(s, "click DeleteButton", "click button2");
                Assert.DoesNotContain(name, SetFile(k.File));
                Assert.DoesNotContain("Edited " + k.File, SetFile(k.File));
            }
        }

        [Fact]
        public void SubClassesEditor_EditedIntoAClassThatHasTheName_IsRefused()
        {
            // "Evoker" of the Wizard, and "Evoker" of a new class; the second one moved to the Wizard is refused
            Session s = ToEditors();
            // A new class "Zed Mage" is created first so the second "Evoker" has a class to belong
            // to.
            Run(s, "click EditCompendiumDataButton", "click ClassButton", "click AddButton", "click button2", "click NameEditor/InputFieldButton",
                "type InputBox Zed Mage", "click button2", "click SaveButton", "click SubClassesButton");
            // Each pass adds one "Evoker" and links it to a class through a search and the Save
            // Classes choice, giving one Evoker under each class.
            foreach (string cls in new[] { "Wizard", "Zed Mage" })
                Run(s, "click AddButton", "click button2", "click SubClassNameEditor/InputFieldButton", "type InputBox Evoker", "click button2",
                    "click ClassNameEditor/InputFieldButton", "type SearchInput " + cls, "click Save Classes", "click SaveButton");
            // Reopens the Zed Mage Evoker and tries to move it to the Wizard, where an Evoker
            // already exists.
            Run(s, "type SearchInput Zed Mage", "click EditButton", "click ClassNameEditor/InputFieldButton", "type SearchInput Wizard", "click Save Classes", "click SaveButton");
            // Exactly one "ClassName": "Wizard" may remain in the file, so the refused move must
            // not have been written; the pattern depends on the file's key, colon and space
            // layout.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(SetFile("subclasses"), "\"ClassName\": \"Wizard\""));
            AssertShows(s, "text Invalid Sub Class");
        }

        [Fact]
        public void CompendiumDataEditor_NewTrait_JoinsTheClassEnhancements()
        {
            Session s = ToEditors();
            // The Trait type is picked from the type dropdown before saving; it is this type that
            // the second file check below depends on.
            Run(s, "click EditCompendiumDataButton", "click EnhancementButton", "click AddButton", "click button2",
                "click NameEditor/InputFieldButton", "type InputBox Zed Trait", "click button2", "pick TypeEditor/DropDownField Trait", "click SaveButton");
            Assert.Contains("Zed Trait", SetFile("enhancements"));
            // A Trait saved in the enhancements editor must also appear in the class enhancements
            // file.
            Assert.Contains("Zed Trait", SetFile("classenhancements"));
        }

        [Fact]
        public void EquipmentEditor_PickedResistance_KeptWhenReopenedAndSavedAgain()
        {
            // Parses the equipment file again on each call and takes the first entry named "Zed
            // Shield"; First throws if none is found.
            Newtonsoft.Json.Linq.JToken resistances() => Newtonsoft.Json.Linq.JObject.Parse(SetFile("equipment"))["EquipmentData"].First(e => (string)e["Name"] == "Zed Shield")["Resistances"];
            Session s = ToEditors();
            // Opens the resistance picker from the list's add button, ticks a damage-type toggle
            // and confirms with Choose Damage Types before saving.
            Run(s, "click EditCompendiumDataButton", "click EquipmentButton", "click AddButton", "click button2", "click NameEditor/InputFieldButton", "type InputBox Zed Shield",
                "click button2", "click ResistancesScrollList/AddButton", "click ToggleBox", "click Choose Damage Types", "click SaveButton");
            // Single asserts exactly one resistance was stored; whichever damage type was ticked
            // is kept as the value to compare against.
            string picked = (string)resistances().Single();
            // Reopening and saving without any change must write back the same single resistance.
            Run(s, "click EditButton", "click SaveButton");
            Assert.Equal(picked, (string)resistances().Single());
        }

        [Fact]
        public void LanguagesAndLocationsEditors_ActionScript_EditedAndSaved()
        {
            Session s = ToEditors();
            Run(s, "click EditCompendiumDataButton");
            // Both editors take the same steps; only the button and the file differ.
            foreach (var (button, file) in new[] { ("LanguagesButton", "languages"), ("LocationsButton", "locations") })
            {
                // The action script text, e.g. "Zed script languages", is typed after the name and
                // must be in the file once saved.
                Run(s, "click " + button, "click AddButton", "click button2", "click NameEditor/InputFieldButton", "type InputBox Zed " + file, "click button2",
                    "click ActionScriptEditor/InputFieldButton", "type InputBox Zed script " + file, "click button2", "click SaveButton");
                Assert.Contains("Zed script " + file, SetFile(file));
            }
        }

        [Fact]
        public void CompendiumRulesEditor_SettingsAndRules_AddEditSave()
        {
            Session s = ToEditors();
            Run(s, "click EditCompendiumRulesButton");
            // game-set settings: rename the set (its own file and the list of sets)
            Run(s, "click EditButton", "click GameSetNameEditor/InputFieldButton", "type InputBox Renamed Set", "click button2", "click SaveButton");
            Assert.Contains("Renamed Set", SetFile("gamesetsingle"));
            Assert.Contains("Renamed Set", File.ReadAllText(CS_GlobalConst.__JSON_ROOT__ + "gamesets.json"));
            // abilities, special rolls and sources: a new rule (its name and the field it needs), then its description edited
            string[] rule(string button, string name, string field, string value) => new[] { "click " + button, "click AddButton", "click button2",
                "click NameEditor/InputFieldButton", "type InputBox " + name, "click button2", "click " + field + "/InputFieldButton", "type InputBox " + value,
                "click button2", "click SaveButton", "click EditButton", "click DescriptionEditor/InputFieldButton", "type InputBox About " + name,
                "click button2", "click SaveButton" };
            // The rule helper saves the entry with its name and required field, then reopens it to
            // add "About <name>" as the description; for Luck this gives Name "Luck", Description
            // "About Luck", Abbr "LCK".
            Run(s, rule("AbilitiesButton", "Luck", "AbbrEditor", "LCK"));
            Run(s, rule("SpecialRollsButton", "Lucky Roll", "ValueEditor", "3d6"));
            Run(s, rule("AvailableSourcesButton", "Homebrew", "LookupEditor", "HB"));
            // a new skill, then edited to use an ability
            Run(s, "click SkillsButton", "click AddButton", "click button2", "click NameEditor/InputFieldButton", "type InputBox Luckiness", "click button2",
                "click AbbrEditor/InputFieldButton", "type InputBox LKN", "click button2", "click SaveButton",
                "click EditButton", "pick DropDownField Wisdom", "click SaveButton");
            // a default roll's value, and a special roll added to it (its tab's button shares the editor menu's name)
            Run(s, "click DefaultRollsButton", "click EditButton", "click ValueEditor/InputFieldButton", "type InputBox 2d10", "click button2",
                "click SpecialRollsButton 1", "click SpecialRollsScrollList/AddButton", "type GenericMultiSelect(Clone)/SearchInput Disadvantage",
                "click Choose Special Roll", "click SaveButton");
            // All five checks below read one snapshot of the rules file taken after every save
            // above.
            string rules = SetFile("rulesreferences");
            // The \s* joins require Name, Description and Abbr to sit next to each other in that
            // order within one entry.
            Assert.Matches("\"Name\": \"Luck\",\\s*\"Description\": \"About Luck\",\\s*\"Abbr\": \"LCK\"", rules);
            // [^}]* keeps the match inside the Luckiness object, so picking Wisdom must have
            // stored "WIS" as that skill's base ability.
            Assert.Matches("\"Name\": \"Luckiness\",[^}]*\"BaseAbility\": \"WIS\"", rules);
            // [^\]]* stops at the first closing bracket, so Disadvantage must appear after the
            // 2d10 value before any array closes.
            Assert.Matches("\"Value\": \"2d10\",[^\\]]*\"Disadvantage\"", rules);
            Assert.Matches("\"Name\": \"Lucky Roll\",[^}]*\"Description\": \"About Lucky Roll\",\\s*\"Value\": \"3d6\"", rules);
            Assert.Matches("\"Name\": \"Homebrew\",\\s*\"Description\": \"About Homebrew\",\\s*\"Lookup\": \"HB\"", rules);
        }

        [Fact]
        public void CompendiumRulesEditor_RenamedSkill_ChangesOnlyThatSkillInTheClasses()
        {
            // "Arc" renamed to "Arx": the Wizard's "Arcana" is another skill and keeps its name
            Session s = ToEditors();
            // The new skill "Arc" is saved with the abbreviation ARX and then renamed to "Arx"
            // through a second edit.
            Run(s, "click EditCompendiumRulesButton", "click SkillsButton", "click AddButton", "click button2", "click NameEditor/InputFieldButton",
                "type InputBox Arc", "click button2", "click AbbrEditor/InputFieldButton", "type InputBox ARX", "click button2", "click SaveButton",
                "click EditButton", "click NameEditor/InputFieldButton", "type InputBox Arx", "click button2", "click SaveButton");
            // The rename itself reached the rules file.
            Assert.Contains("\"Name\": \"Arx\"", SetFile("rulesreferences"));
            // The class's "Arcana" must be untouched even though it starts with the old name
            // "Arc".
            Assert.Matches("\"ProfSkills\": \"Arcana\"", SetFile("classes"));
            // "Arcana" itself renamed: the Wizard's entry follows it
            Run(s, "type SearchInput Arcana", "click EditButton", "click NameEditor/InputFieldButton", "type InputBox Arcane Arts", "click button2", "click SaveButton");
            // Renaming the skill the class really uses must carry the new name into the classes
            // file.
            Assert.Matches("\"ProfSkills\": \"Arcane Arts\"", SetFile("classes"));
        }

        [Fact]
        public void CompendiumRulesEditor_RenamedAbility_LeavesOtherTextInTheClassesAndRaces()
        {
            // "In" and "Core", new abilities renamed: the Wizard's "INT" save and the Human's "ability score" are other text
            Session s = ToEditors();
            // Both new abilities are added in the same editor, one after the other.
            Run(s, "click EditCompendiumRulesButton", "click AbilitiesButton");
            // Each pass adds an ability, saves it, then reopens it and renames it, e.g. "In" with
            // INN becomes "Insight".
            foreach (var (name, abbr, renamed) in new[] { ("In", "INN", "Insight"), ("Core", "COR", "Heart") })
                Run(s, "click AddButton", "click button2", "click NameEditor/InputFieldButton", "type InputBox " + name, "click button2",
                    "click AbbrEditor/InputFieldButton", "type InputBox " + abbr, "click button2", "click SaveButton",
                    "click EditButton", "click NameEditor/InputFieldButton", "type InputBox " + renamed, "click button2", "click SaveButton");
            // The second rename, "Core" to "Heart", reached the rules file.
            Assert.Contains("\"Name\": \"Heart\"", SetFile("rulesreferences"));
            // The exact save list must be unchanged, so no part of "INT" was rewritten by the
            // rename of "In".
            Assert.Contains("\"ProfSaves\": \"INT, WIS\"", SetFile("classes"));
            // The exact race text must be unchanged, so "score" was not rewritten by the rename of
            // "Core".
            Assert.Contains("\"AbilityScoreIncrease\": \"+1 to every ability score.\"", SetFile("races"));
        }

        [Fact]
        public void CompendiumRulesEditor_DuplicatedAbilitySkillAndSpecialRoll_LeaveReferencesOnTheOriginals()
        {
            Session s = ToEditors();
            // Strength is found by search and duplicated, and the copy gets the new abbreviation
            // STX so it differs from the original.
            Run(s, "click EditCompendiumRulesButton", "click AbilitiesButton", "type SearchInput Strength", "click DuplicateButton", "click button2",
                "click AbbrEditor/InputFieldButton", "type InputBox STX", "click button2", "click SaveButton");
            // The skill and special-roll duplicates are confirmed through the Duplicate Rule
            // choice; the special-roll copy is saved with no change at all.
            Run(s, "click SkillsButton", "click DuplicateButton", "click Duplicate Rule",
                "click AbbrEditor/InputFieldButton", "type InputBox ARC2", "click button2", "click SaveButton");
            Run(s, "click SpecialRollsButton", "click DuplicateButton", "click Duplicate Rule", "click SaveButton");
            string rules = SetFile("rulesreferences");
            // The copy's name gets " (Copy)" added, and [^}]* keeps its STX abbreviation inside
            // the same object.
            Assert.Matches("\"Name\": \"Strength \\(Copy\\)\",[^}]*\"Abbr\": \"STX\"", rules);
            Assert.Contains("\"Arcana (Copy)\"", rules);
            Assert.Contains("\"Advantage (Copy)\"", rules);
            // the monsters keep the original ability, the class the original skill, and Initiative the original special roll
            Assert.Contains("\"Abbr\": \"STR\"", SetFile("monsters"));
            // No monster may point at the copy's STX abbreviation.
            Assert.DoesNotContain("STX", SetFile("monsters"));
            Assert.Matches("\"ProfSkills\": \"Arcana\"", SetFile("classes"));
            // The Initiative roll's list must hold only "Advantage": [^\]]* stays inside that
            // list, and \s* allows only whitespace around its single item.
            Assert.Matches("\"Name\": \"Initiative\",[^\\]]*\"SpecialRolls\": \\[\\s*\"Advantage\"\\s*\\]", rules);
        }

        [Fact]
        public void PoisonsEditor_DuplicatedCategory_ItemEditLeavesTheOriginal()
        {
            Session s = ToEditors();
            // Creates the category "Zed Venoms" with one poison, "Sting" with effect "Sleep",
            // saving the item popup first and then the category editor.
            Run(s, "click EditCompendiumDataButton", "click PoisonsButton", "click AddButton", "click button2",
                "click CategoryEditor/InputFieldButton", "type InputBox Zed Venoms", "click button2",
                "click PoisonItemsScrollList/AddButton", "click NameEditor/InputFieldButton", "type InputBox Sting", "click button2",
                "click EffectEditor/InputFieldButton", "type InputBox Sleep", "click button2", "click ItemPopupPrefab(Clone)/SaveButton",
                "click PoisonEditorPrefab(Clone)/SaveButton");
            // the copy's poison gets another effect; the original category keeps its own
            Run(s, "click DuplicateButton", "click Duplicate Poison", "click ItemClickedButton", "click EffectEditor/InputFieldButton",
                "type InputBox Coma", "click button2", "click ItemPopupPrefab(Clone)/SaveButton", "click PoisonEditorPrefab(Clone)/SaveButton");
            // ((?!"Category")[\s\S])* crosses any text, newlines included, except the start of
            // another category, so "Sleep" must belong to the original category; the comma
            // straight after the name keeps "(Copy)" out of this match.
            Assert.Matches("\"Category\": \"Zed Venoms\",((?!\"Category\")[\\s\\S])*\"Effect\": \"Sleep\"", SetFile("poisons"));
            // The same pattern for the copy, which must now hold "Coma" as its poison's effect.
            Assert.Matches("\"Category\": \"Zed Venoms \\(Copy\\)\",((?!\"Category\")[\\s\\S])*\"Effect\": \"Coma\"", SetFile("poisons"));
        }

        [Fact]
        public void ServicesPoisonsAndTrapsEditors_ItemCostSaved_DuplicateLeavesTheOriginal()
        {
            Session s = ToEditors();
            Run(s, "click EditCompendiumDataButton");
            // The cost flag is true for services and poisons and false for traps, whose items get
            // no cost in this test.
            foreach (var (button, file, list, cost) in new[] { ("ServicesButton", "services", "ServiceItemsScrollList", true),
                ("PoisonsButton", "poisons", "PoisonItemsScrollList", true), ("TrapsButton", "traps", "TrapItemsScrollList", false) })
            {
                // Each pass adds a category named after its file, e.g. "Zed services", with one
                // item "Zed item".
                Run(s, "click " + button, "click AddButton", "click button2", "click CategoryEditor/InputFieldButton", "type InputBox Zed " + file, "click button2",
                    "click " + list + "/AddButton", "click NameEditor/InputFieldButton", "type InputBox Zed item", "click button2");
                // a cost of 5 sp (the second click reaches the cost dialog's own amount field)
                if (cost) Run(s, "click CostEditor/InputFieldButton", "click CostEditor/InputFieldButton", "click Plus5Button", "click OK", "pick DropDownField Silver", "click Update");
                // The item popup is saved before the category, otherwise the item would not be in
                // the saved category.
                Run(s, "click ItemPopupPrefab(Clone)/SaveButton", "click SaveButton");
                // the copy's item gets an action script; both items keep the cost, the original has no script
                Run(s, "click DuplicateButton", "click button2", "click ItemClickedButton", "click ActionScriptEditor/InputFieldButton", "type InputBox Zed script",
                    "click button2", "click ItemPopupPrefab(Clone)/SaveButton", "click SaveButton");
                // With a cost the original and its copy each hold Cost 5 with "sp", giving 2
                // matches; traps set none, giving 0; [^}]* keeps cost and unit inside one object.
                Assert.Equal(cost ? 2 : 0, System.Text.RegularExpressions.Regex.Matches(SetFile(file), "\"Cost\": 5,[^}]*\"Abbr\": \"sp\"").Count);
                // Only the copy's item received the script, so it must occur exactly once in the
                // file.
                Assert.Single(System.Text.RegularExpressions.Regex.Matches(SetFile(file), "Zed script"));
            }
        }

        [Fact]
        public void MonsterEditor_CancelledEditAndDuplicate_LeaveTheOriginal()
        {
            // Parses the monsters file again on each call and takes the first entry with the given
            // name; First throws if none is found.
            Newtonsoft.Json.Linq.JToken monster(string name) => Newtonsoft.Json.Linq.JObject.Parse(SetFile("monsters"))["MonsterData"].First(m => (string)m["Name"] == name);
            Session s = ToEditors();
            // an edit of the Goblin's Stealth skill cancelled, then the Goblin saved unchanged
            Run(s, "click EditCompendiumDataButton", "click MonstersButton", "click EditButton", "click ItemClickedButton 9", "click Plus1Button", "click OK", "click CancelButton",
                "click EditButton", "click SaveButton");
            // The cancelled +1 must not stick, so the Goblin's first skill value is still 6 after
            // the unchanged save.
            Assert.Equal(6, (int)monster("Goblin")["SkillData"][0]["Value"]);
            // the copy's Stealth skill and Nimble Escape trait get new values
            Run(s, "click DuplicateButton", "click button2", "click ItemClickedButton 9", "click Plus1Button", "click OK",
                "click ItemClickedButton 12", "click ValueEditor/InputFieldButton", "click Plus5Button", "click OK", "click MonsterLinkPopupPrefab(Clone)/SaveButton",
                "click DataEditorPrefab(Clone)/SaveButton");
            // The copy took the +1, so its first skill value is 6 + 1 = 7.
            Assert.Equal(7, (int)monster("Goblin (Copy)")["SkillData"][0]["Value"]);
            // The copy's first trait value went from 0 by Plus5 to 5.
            Assert.Equal(5, (int)monster("Goblin (Copy)")["TraitData"][0]["Value"]);
            // The original Goblin keeps its skill value of 6 and, below, its trait value of 0, so
            // the edits reached only the copy.
            Assert.Equal(6, (int)monster("Goblin")["SkillData"][0]["Value"]);
            Assert.Equal(0, (int)monster("Goblin")["TraitData"][0]["Value"]);
        }

        [Fact]
        public void TableEditors_AddATableAndAnEntry_Save()
        {
            Session s = ToEditors();
            // Adds a draw/roll type Coin (CN) with one face Heads of value 1, then saves the
            // changes.
            Run(s, "click DiceAndCardsButton", "click HeaderAddItemButton", "type HeaderNameText Coin", "type HeaderAbbrText CN", "click HeaderChangeDetailsButton",
                "click ButtonChange", "click FaceAddItemButton", "type FaceNameText Heads", "type FaceValueText 1", "click FaceChangeDetailsButton", "click Save Changes");
            // [^\]]* forbids crossing a closing bracket, so Heads must come after the Coin entry
            // before any list closes.
            Assert.Matches("\"Name\": \"Coin\",[^\\]]*\"FaceName\": \"Heads\"", SetFile("drawrolltypes"));
            // the random tables: a table (rolled on a draw/roll type), then its entries
            string[] table(string name) => new[] { "click HeaderAddItemButton", "type HeaderNameText " + name, "click HeaderDiceText/InputFieldButton",
                "type SearchInput d6", "click Use Draw/Roll", "click HeaderChangeDetailsButton", "click ButtonChange" };
            // The table helper adds a header whose dice are picked by searching "d6" and choosing
            // Use Draw/Roll, then applies the header change.
            Run(s, "click RandomRollAndDrawButton");
            Run(s, table("Weather"));
            // The Weather entry covers rolls 1 to 3 with the text Rain.
            Run(s, "click ItemAddItemButton", "type ItemMinText 1", "type ItemMaxText 3", "type ItemDescriptionText Rain", "click ItemChangeDetailsButton",
                "click Save Changes");
            // [^\]]* forbids crossing a closing bracket, so Rain must come after the Weather name
            // before any list closes.
            Assert.Matches("\"Name\": \"Weather\",[^\\]]*\"Description\": \"Rain\"", SetFile("randomrolltables"));
            // The range helper adds a range from 1 to 6 with the given name, applies it, starts a
            // new entry and opens the entry's name picker, which the caller then answers.
            string[] range(string name) => new[] { "click RangeAddItemButton", "type RangeFromText 1", "type RangeToText 6", "type RangeNameText " + name,
                "click RangeChangeDetailsButton", "click ButtonChange", "click ItemAddItemButton", "click ItemName/InputFieldButton" };
            Run(s, "click RandomLootButton");
            // The loot table and its range are built in one run by joining both command lists.
            Run(s, table("Goblin Loot").Concat(range("Coins")).ToArray());
            // Use Equipment answers the picker opened by the range helper, and the quantity runs
            // from 1 to 2.
            Run(s, "click Use Equipment", "type ItemQtyMin 1", "type ItemQtyMax 2", "click ItemChangeDetailsButton", "click Save Changes");
            // Table, range and item must appear in that order before any list closes; the picked
            // item is stored as Dagger.
            Assert.Matches("\"TableName\": \"Goblin Loot\",[^\\]]*\"RangeName\": \"Coins\",[^\\]]*\"ItemName\": \"Dagger\"", SetFile("randomloot"));
            Run(s, "click RandomEncountersButton");
            Run(s, table("Cave").Concat(range("Goblins")).ToArray());
            // Use Monster answers the same picker for encounters, with a quantity from 1 to 4.
            Run(s, "click Use Monster", "type ItemQtyMin 1", "type ItemQtyMax 4", "click ItemChangeDetailsButton", "click Save Changes");
            // The encounter table, range and picked monster, Goblin, must appear in that order
            // before any list closes.
            Assert.Matches("\"TableName\": \"Cave\",[^\\]]*\"RangeName\": \"Goblins\",[^\\]]*\"ItemName\": \"Goblin\"", SetFile("randomencounters"));
        }

        [Fact]
        public void ActionScriptBrowser_ListsTheSetsScripts()
        {
            Session s = ToEditors();
            // The browser must list the set's scripts: the name shown below and, below that, its
            // description text.
            Run(s, "click ActionScriptsSelectorButton");
            AssertShows(s, "text Second Wind");
            AssertShows(s, "text Regain hit points equal to 1d10 plus your level.");
            Run(s, "click Close");
        }

        [Fact]
        public void SpectatorDesigner_SavesLoadsAndClearsAFirstTemplate()
        {
            Session s = ToEditors();
            // Saving before a name is given must raise the blank-name message checked next.
            Run(s, "click SpectatorDesignerButton", "click SaveButton", "click CloseButton");
            AssertShows(s, "text Template Name cannot be blank.");
            // After naming the template "First" and accepting, closing writes it to the templates
            // file.
            Run(s, "click OK", "click NameTextBox/InputFieldButton", "type InputBox First", "click Accept", "click CloseButton");
            // The first template saved gets ID 1, right after its name.
            Assert.Matches("\"Name\": \"First\",\\s*\"ID\": 1,", SetFile("spectatortemplates"));
            // the load menu lists the templates as the designer opens
            Run(s, "click BackToMainMenuButton", "click SpectatorDesignerButton", "click LoadButton");
            // The dropdown line must show "First" both as its value and as its only option.
            AssertShows(s, "dropdown DropDownField = \"First\" [First]");
            Run(s, "click CloseButton");
            // Closing after the load leaves the spectator ID at 1, the ID of the loaded template;
            // the u suffix makes the comparison use the same unsigned type as the field.
            Assert.Equal(1u, CS_SpectatorStreamingEngine.SpectatorID);
            Run(s, "click ReloadButton", "click ClearButton");
            // Reload followed by Clear brings the spectator ID back to 0.
            Assert.Equal(0u, CS_SpectatorStreamingEngine.SpectatorID);
        }
    }
}
