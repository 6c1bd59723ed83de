/*
 * Tests that drive the campaign designer editors, the hold-to-repeat button, the GM quick
 * controls, several pickers and the lore editor through their real components, then check the data
 * those components write. Make builds each component on an inactive object, fills its serialized
 * references and then activates it, so its awake runs with the references in place. Get and Set
 * reach private fields by reflection. The constructor and Dispose reset the engine and clear the
 * static singletons, so each test starts clean. GlobalData and CampaignArea build the shared state
 * the editors write into, and tests advance time with Step, RunFrames or RunSeconds before
 * asserting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SellaTro.Data;
using SellaTro.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace SellaTro.Tests
{
    /// <summary>Jobs of the campaign element editors, the hold-to-repeat button and the GM quick controls, driven through the program's
    /// own components on the stand-in engine (each component made as a scene holds it: serialized references filled, then awake).</summary>
    [Collection("Engine")]
    public class EditorsTests : IDisposable
    {
        /// <summary>
        /// Lets Get and Set reach both private and public instance fields.
        /// </summary>
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public EditorsTests()
        {
            // xUnit builds a new class instance for every test, so this reset runs before each
            // one.
            Engine.Reset();
            // The singletons are static and outlive a test, so they are cleared here; otherwise a
            // component from an earlier test could still be seen through them.
            CS_GlobalData.GlobalDataInstance = null;
            CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance = null;
            CS_CampaignQuickControls.CampaignQuickControlsInstance = null;
        }

        /// <summary>
        /// The reset is repeated on dispose so the next test in the "Engine" collection, which
        /// xUnit runs one at a time, finds no objects left over from this one.
        /// </summary>
        public void Dispose() => Engine.Reset();

        static T Make<T>(Transform parent = null) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            // Inactive first, so the component's awake cannot run before its serialized references
            // exist.
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
            T c = go.AddComponent<T>();
            Engine.FillSerializedFields(c);
            // Activation is the point at which awake runs, now with every filled reference
            // available.
            go.SetActive(true);
            return c;
        }

        static T Get<T>(object o, string field)
        {
            // DeclaredOnly on each type up the base chain is needed because GetField on a derived
            // type does not return private fields of its base classes. The most derived
            // declaration wins if two classes use the same name.
            for (Type t = o.GetType(); t != null; t = t.BaseType)
                if (t.GetField(field, All | BindingFlags.DeclaredOnly) is FieldInfo f) return (T)f.GetValue(o);
            // Reached only when no class in the chain declares the field; the message names the
            // runtime type.
            throw new MissingFieldException(o.GetType().Name, field);
        }

        /// <summary>
        /// Unlike Get, this looks only at the object's own runtime type, so it is used for fields
        /// declared there.
        /// </summary>
        static void Set(object o, string field, object value) => o.GetType().GetField(field, All).SetValue(o, value);

        static PointerEventData Pointer() => new PointerEventData(EventSystem.current);

        static CS_GlobalData GlobalData()
        {
            // Chapter 3, location 4, area 5 and NextElementID 7 are the values the designer test
            // expects on a new element.
            CS_GlobalData data = Make<CS_GlobalData>();
            data.GameStatesData.GameStatesJSON.CurrentCampaignChapterID = 3;
            data.GameStatesData.GameStatesJSON.CurrentCampaignLocationID = 4;
            data.GameStatesData.GameStatesJSON.CurrentCampaignAreaID = 5;
            data.GameStatesData.GameStatesJSON.CurrentCampaignAreaData = new DS_CampaignAreasJSON.DS_CampaignAreaData { NextElementID = 7 };
            // A fresh empty list, so Single and Empty assertions count only the elements the test
            // adds.
            data.CampaignElementsData.CampaignElementsJSON.CampaignElementData = new List<DS_CampaignElementsJSON.DS_CampaignElementData>();
            return data;
        }

        /// <summary>An element as its prefab holds it: not yet linked to the elements before and after it on the track.</summary>
        static T Unlinked<T>(T element) where T : BC_CampaignPlayerElement
        {
            // Make fills the neighbour references with objects of their own; those are destroyed
            // so the element stands alone on its track.
            foreach (BC_CampaignPlayerElement link in new[] { element.PreviousElement, element.NextElement })
                if (link != null) UnityEngine.Object.DestroyImmediate(link.gameObject);
            element.PreviousElement = element.NextElement = null;
            return element;
        }

        /// <summary>The area runner's element functions with its three track objects, which the sizer shares as in the scene.</summary>
        static CS_CampaignPlayerFunctions CampaignArea()
        {
            CS_CampaignPlayerFunctions functions = Make<CS_CampaignPlayerFunctions>();
            CS_CampaignPlayerSizer sizer = Get<CS_CampaignPlayerSizer>(functions, "CampaignDesignerSizer");
            // Each track object is given to the functions as TrackN and to the sizer as
            // TrackNRoot, so both work on the same transform.
            foreach (string n in new[] { "1", "2", "3" })
            {
                var track = (RectTransform)new GameObject("Track" + n).transform;
                Set(functions, "Track" + n, track);
                Set(sizer, "Track" + n + "Root", track);
            }
            return functions;
        }

        [Fact]
        public void Designer_AddsStoryTextElement_AboveTheItemDroppedOn()
        {
            CS_GlobalData data = GlobalData();
            CS_CampaignPlayerFunctions functions = CampaignArea();
            var prefab = new GameObject("StoryTextPrefab");
            // The prefab stays inactive so the template's awake never runs; instances made from it
            // start from the filled references.
            prefab.SetActive(false);
            CS_StoryTextElement template = prefab.AddComponent<CS_StoryTextElement>();
            Engine.FillSerializedFields(template);
            // Unlinked, so every copy made from the template starts without neighbours.
            Unlinked(template);
            Set(functions, "StoryTextPrefab", prefab);
            Transform track2 = Get<RectTransform>(functions, "Track2");
            var existing = new GameObject("Existing");
            // The existing item on Track2 is the drop target the editor receives.
            existing.transform.SetParent(track2, false);

            CS_StoryTextEditor editor = Make<CS_StoryTextEditor>();
            editor.OpenElementEditor(null, existing, true, null);
            Get<TMP_InputField>(editor, "StoryInput").text = "The door creaks open.";
            Get<Button>(editor, "SaveButton").OnPointerClick(Pointer());
            // Three frames give the save time to place the element and destroy the editor.
            Engine.RunFrames(3);

            DS_CampaignElementsJSON.DS_CampaignElementData added = Assert.Single(data.CampaignElementsData.CampaignElementsJSON.CampaignElementData);
            Assert.Equal(CS_GlobalCollections.ENUM_ElementType.StoryText, added.ElementType);
            Assert.Equal("The door creaks open.", added.Text);
            Assert.Equal("SPD:100|", added.Options);
            // ElementID 7 comes from NextElementID; 3, 4 and 5 come from the current chapter,
            // location and area; track 2 is the dropped-on item's track and order is 1.
            Assert.Equal((7u, 3u, 4u, 5u, 2, 1), (added.ElementID, added.ChapterID, added.LocationID, added.AreaID, added.Track, added.Order));
            // Adding consumes the ID, so the counter moves from 7 to 8.
            Assert.Equal(8u, data.GameStatesData.GameStatesJSON.CurrentCampaignAreaData.NextElementID);
            // Index 0 shows the new element was placed above the existing item.
            Assert.Same(added, track2.GetChild(0).GetComponent<BC_CampaignPlayerElement>().ElementData);
            // Unity's overloaded equality treats a destroyed object as null, which shows the
            // editor closed itself.
            Assert.True(editor == null);
        }

        [Fact]
        public void Designer_EditsAnExistingElementInPlace()
        {
            CS_GlobalData data = GlobalData();
            CS_CampaignPlayerFunctions functions = CampaignArea();
            // The editor module is made up front; the element's edit button opens the editor
            // through it.
            Make<CS_DialogElementEditorModule>();
            var old = new DS_CampaignElementsJSON.DS_CampaignElementData { ElementID = 2, Title = "Gate", Text = "Old text", Track = 1, Order = 1, ElementType = CS_GlobalCollections.ENUM_ElementType.StoryText };
            data.CampaignElementsData.CampaignElementsJSON.CampaignElementData.Add(old);
            CS_StoryTextElement element = Unlinked(Make<CS_StoryTextElement>(Get<RectTransform>(functions, "Track1")));
            element.ElementData = old;
            // One frame, so the element runs its start-up with ElementData already assigned.
            Engine.Step();

            Get<Button>(element, "EditElement").OnPointerClick(Pointer());
            // Found in the scene because the edit click is what created it.
            CS_StoryTextEditor editor = UnityEngine.Object.FindObjectOfType<CS_StoryTextEditor>();
            Assert.Equal("Old text", Get<TMP_InputField>(editor, "StoryInput").text);
            Get<TMP_InputField>(editor, "StoryInput").text = "New text";
            Get<Button>(editor, "SaveButton").OnPointerClick(Pointer());
            Engine.RunFrames(3);

            // Same instance and a single entry: an edit changes the stored record and does not add
            // a new one.
            Assert.Same(old, Assert.Single(data.CampaignElementsData.CampaignElementsJSON.CampaignElementData));
            // ID 2 is kept and the counter stays at 7, since editing takes no new element ID.
            Assert.Equal(("New text", 2u, 7u), (old.Text, old.ElementID, data.GameStatesData.GameStatesJSON.CurrentCampaignAreaData.NextElementID));
            Assert.Contains("New text", element.Description.text);
        }

        [Fact]
        public void Designer_CancelledEditor_LeavesTheAreaUnchanged()
        {
            CS_GlobalData data = GlobalData();
            // Only the area functions exist and the drop target is null; the cancel path needs
            // neither tracks nor a prefab.
            Make<CS_CampaignPlayerFunctions>();
            CS_StoryTextEditor editor = Make<CS_StoryTextEditor>();
            editor.OpenElementEditor(null, null, true, null);
            Get<Button>(editor, "CancelButton").OnPointerClick(Pointer());
            Engine.RunFrames(2);

            Assert.Empty(data.CampaignElementsData.CampaignElementsJSON.CampaignElementData);
            Assert.True(editor == null);
        }

        [Fact]
        public void Stepper_HeldButtonRepeatsEachFrame_AndReleaseIsNoClick()
        {
            CS_IncDecControl stepper = Make<CS_IncDecControl>();
            stepper.AssignValues(0);
            Engine.Step();
            CS_Button inc = Get<CS_Button>(stepper, "IncFieldButton");

            inc.OnPointerDown(Pointer());
            // After 0.4 seconds the value is still 0, so holding has not yet begun to repeat.
            Engine.RunSeconds(0.4f);
            Assert.Equal(0, stepper.GetDBValue());
            // After 0.8 seconds in total the hold counts as long and the value has stepped more
            // than once.
            Engine.RunSeconds(0.4f);
            Assert.True(inc.IsLongHolding);
            int held = stepper.GetDBValue();
            Assert.True(held > 1);
            inc.OnPointerUp(Pointer());
            // The click that ends a long hold must not add another step, so the value stays at the
            // held count.
            inc.OnPointerClick(Pointer());
            Engine.RunFrames(3);
            Assert.Equal(held, stepper.GetDBValue());

            // A one-frame press followed by a click is a plain click and adds exactly one.
            inc.OnPointerDown(Pointer());
            Engine.Step();
            inc.OnPointerUp(Pointer());
            inc.OnPointerClick(Pointer());
            Assert.Equal(held + 1, stepper.GetDBValue());
        }

        [Fact]
        public void QuickButton_LongPressFiresOnce()
        {
            CS_Button button = Make<CS_Button>();
            int presses = 0;
            button.onLongPress.AddListener(() => presses++);
            button.OnPointerDown(Pointer());
            // Two seconds of holding still fires the long-press listener only once.
            Engine.RunSeconds(2f);
            Assert.Equal(1, presses);
        }

        [Fact]
        public void QuickControls_ListGameSetAndCampaignButtons_WhenOpened()
        {
            CS_GlobalData data = GlobalData();
            // The campaign's ID is set so its quick audio buttons are listed next to the game
            // set's.
            data.GameStatesData.GameStatesJSON.CurrentCampaignID = "cmp1";
            data.GameSetSingleData.GameSetSingleJSON.QuickAudioButtons.Add(new CS_CampaignQuickControlsQuickAudio.QuickAudioButton { Name = "Thunder" });
            data.CampaignSingleData.CampaignSingleJSON.QuickAudioButtons.Add(new CS_CampaignQuickControlsQuickAudio.QuickAudioButton { Name = "Bell" });
            CS_CampaignQuickControls controls = Make<CS_CampaignQuickControls>();
            Engine.Step();

            controls.ToggleDetailPanel(0f);

            CS_CampaignQuickControlsQuickAudio[] shown = Get<Transform>(controls, "QuickAudioParent").GetComponentsInChildren<CS_CampaignQuickControlsQuickAudio>();
            // Game set buttons come first and are flagged global; campaign buttons follow and are
            // not.
            Assert.Equal(new[] { ("Thunder", true), ("Bell", false) }, Array.ConvertAll(shown, b => (b.QuickButtonData.Name, b.QuickButtonData.IsGlobal)));
            Assert.True(Get<CanvasGroup>(controls, "DetailPanel").gameObject.activeSelf);
            // A second call closes the detail panel it just opened.
            controls.ToggleDetailPanel(0f);
            Assert.False(Get<CanvasGroup>(controls, "DetailPanel").gameObject.activeSelf);
        }

        [Fact]
        public void ActionScriptPicker_OfAType_ReturnsTheChosenScript()
        {
            CS_GlobalData data = GlobalData();
            data.ActionScriptsData.ActionScriptsJSON.ActionScriptsData = new List<DS_ActionScriptsJSON.DS_ActionScriptsData>
            {
                new DS_ActionScriptsJSON.DS_ActionScriptsData("Heal") { ASType = CS_GlobalCollections.ENUM_ActionScriptType.Generic },
                new DS_ActionScriptsJSON.DS_ActionScriptsData("Short Rest") { ASType = CS_GlobalCollections.ENUM_ActionScriptType.CoreRules },
                new DS_ActionScriptsJSON.DS_ActionScriptsData("Long Rest") { ASType = CS_GlobalCollections.ENUM_ActionScriptType.CoreRules },
            };
            List<DS_ActionScriptsJSON.DS_ActionScriptsData> chosen = null;
            var details = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_ActionScriptsJSON.DS_ActionScriptsData>>>("Action Scripts", "")
            {
                Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_ActionScriptsJSON.DS_ActionScriptsData>>>("Select", x => chosen = x)
            };
            CS_ActionScriptMultiSelect picker = Make<CS_ActionScriptMultiSelect>();

            // The picker is limited to CoreRules scripts, so the Generic "Heal" entry is never
            // offered.
            picker.OpenBuilder(details, "Filter...", false, "Short Rest", null, false, CS_GlobalCollections.ENUM_ActionScriptType.CoreRules);
            // -1 is returned for a name that is not in the filtered list.
            Assert.Equal(-1, picker.PeformSearch("Heal"));
            picker.PeformSearch("Short Rest");
            // Selecting passes the chosen list to the Button2 action, which stores it in chosen.
            Get<Button>(picker, "SelectButton").OnPointerClick(Pointer());

            Assert.Equal("Short Rest", Assert.Single(chosen).Name);
        }

        /// <summary>Ann and her Polymorph and KnownShape forms (CharacterIDs under "C1") on this device, Anna at a traditional seat; each
        /// with the sample game set's hero sheet under its rules, the detail panel showing six abilities as its prefab does.</summary>
        static BC_BuilderDialog<CS_ConnectedPlayerData> CharacterPicker(bool _Local, string _ShapePrefix)
        {
            // The sample game set is read from the content folder; its rules and hero sheet back
            // every test character.
            string sample = System.IO.Path.Combine(Packs.ContentFolder, "Data+Versions/19/StandaloneWindows64/gamesets/ugm_gs_sample/");
            DS_RulesReferencesJSON rules = GlobalData().RulesReferenceData.RulesReferencesJSON = JsonUtility.FromJson<DS_RulesReferencesJSON>(System.IO.File.ReadAllText(sample + "rulesreferences.json"));
            // The lookup is rebuilt after loading so the sheets can resolve their rules.
            rules.RebuildLookup();
            // Networking is a singleton too, and the constructor does not clear it, so it is
            // cleared here before a new one is made.
            CS_GlobalNetworking.GlobalNetworkingInstance = null;
            CS_GlobalNetworking net = Make<CS_GlobalNetworking>();
            foreach (var (name, client, type, id) in new[] { ("Ann", CS_GlobalCollections.ENUM_ClientType.Character, CS_GlobalCollections.ENUM_PlayingCharacterType.Character, "C1"),
                ("Ann Wolf", CS_GlobalCollections.ENUM_ClientType.Character, CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph, "C1-Wolf"),
                ("Ann Bear", CS_GlobalCollections.ENUM_ClientType.Character, CS_GlobalCollections.ENUM_PlayingCharacterType.KnownShape, "C1-Bear"),
                ("Anna", CS_GlobalCollections.ENUM_ClientType.Traditional, CS_GlobalCollections.ENUM_PlayingCharacterType.Character, "C2") })
            {
                // Each player gets a fresh parse of the hero sheet, so no two players share a
                // sheet object.
                var sheet = JsonUtility.FromJson<DS_CharacterSingleJSON>(System.IO.File.ReadAllText(sample + "char_sample_hero.json")).CharacterSingleData;
                (sheet.CharacterName, sheet.CharacterID, sheet.PlayingCharacterType) = (name, id, type);
                // The unique ID is the display name, which the theory's Shown reads back.
                var player = new CS_ConnectedPlayerData { CharacterUniqueID = name, ClientType = client, CharacterSheet = sheet };
                net.ConnectedPlayersList.Add(player);
                // Each player is added both as connected and as one of this device's players.
                net.MyPlayers.Add(player);
            }
            var details = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<CS_ConnectedPlayerData>>>("Characters", "");
            BC_BuilderDialog<CS_ConnectedPlayerData> picker = _Local ? Make<CS_CharacterLocalMultiSelect>() : Make<CS_CharacterMultiSelect>();
            // Six ability panels stand in for the list the panel's prefab holds.
            Get<CS_SpectatorCharacterPanel>(picker, "CharacterPanel").AbilityStats = new List<CS_AbilityPanel> { Make<CS_AbilityPanel>(), Make<CS_AbilityPanel>(),
                Make<CS_AbilityPanel>(), Make<CS_AbilityPanel>(), Make<CS_AbilityPanel>(), Make<CS_AbilityPanel>() };
            if (_Local)
                ((CS_CharacterLocalMultiSelect)picker).OpenBuilder(details, "", false, null, null, true, _ShapePrefix, true, false);
            else
                ((CS_CharacterMultiSelect)picker).OpenBuilder(details, "", false, null, null, true, _ShapePrefix, true);
            return picker;
        }

        [Theory]
        [InlineData(false, null)]
        [InlineData(false, "C1")]
        [InlineData(true, null)]
        [InlineData(true, "C1")]
        public void CharacterPicker_Search_NarrowsTheListItOpensWith(bool _Local, string _ShapePrefix)
        {
            BC_BuilderDialog<CS_ConnectedPlayerData> picker = CharacterPicker(_Local, _ShapePrefix);
            // TempList is re-read on every call, so each call reflects the latest search.
            List<string> Shown() => Get<List<CS_ConnectedPlayerData>>(picker, "TempList").ConvertAll(x => x.CharacterUniqueID);
            List<string> opened = Shown();

            Get<TMP_InputField>(picker, "SearchInput").text = "ann";
            // Every name opened with contains "ann" in some case, so that search leaves the list
            // unchanged.
            Assert.Equal(opened, Shown());
            Get<TMP_InputField>(picker, "SearchInput").text = "bear";
            // Only one name contains "bear", so the search narrows the list to that single entry.
            Assert.Equal(new List<string> { "Ann Bear" }, Shown());
        }

        [Fact]
        public void CharacterAllPicker_Search_LeavesPolymorphFormsOut()
        {
            string sample = Path.Combine(Packs.ContentFolder, "Data+Versions/19/StandaloneWindows64/gamesets/ugm_gs_sample/"), hero = File.ReadAllText(sample + "char_sample_hero.json");
            // The data folder is emptied so the picker sees only the two characters written below.
            Packs.EmptyDataFolder();
            string set = CS_GlobalConst.__JSON_ROOT__ + "gamesets/ugm_gs_sample/";
            Directory.CreateDirectory(set + "characters");
            File.Copy(sample + "GameSetSingle.json", set + "gamesetsingle.json");
            // The characters index lists both IDs; the picker loads each from
            // characters/<ID>.json.
            File.WriteAllText(set + "characters.json", "{\"CharacterAllData\":[{\"CharacterID\":\"char_sample_hero\"},{\"CharacterID\":\"char_sample_wolf\"}]}");
            File.WriteAllText(set + "characters/char_sample_hero.json", hero);
            // the same hero in a Polymorph form, named so that a search for the hero finds it too
            File.WriteAllText(set + "characters/char_sample_wolf.json", hero.Replace("char_sample_hero", "char_sample_wolf").Replace("Sample Hero", "Sample Hero Wolf").Replace("\"PlayingCharacterType\": 0", "\"PlayingCharacterType\": 2"));
            GlobalData().RulesReferenceData.RulesReferencesJSON = JsonUtility.FromJson<DS_RulesReferencesJSON>(File.ReadAllText(sample + "rulesreferences.json"));
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RebuildLookup();

            // The check runs both without an ID prefix and with one that matches both characters.
            foreach (string prefix in new[] { null, "char_sample" })
            {
                CS_CharacterAllMultiSelect picker = Make<CS_CharacterAllMultiSelect>();
                Get<CS_SpectatorCharacterPanel>(picker, "CharacterPanel").AbilityStats = new List<CS_AbilityPanel> { Make<CS_AbilityPanel>(), Make<CS_AbilityPanel>(),
                    Make<CS_AbilityPanel>(), Make<CS_AbilityPanel>(), Make<CS_AbilityPanel>(), Make<CS_AbilityPanel>() };
                picker.OpenBuilder(new ModalPanelDetails<UnityEngine.Events.UnityAction<List<CS_ConnectedPlayerData>>>("Characters", ""), "", false, null, null, false, prefix, true, null, null, false);
                Get<TMP_InputField>(picker, "SearchInput").text = "sample";
                // The Polymorph copy also matches "sample", yet only the base hero remains.
                Assert.Equal("Sample Hero", Assert.Single(Get<List<CS_ConnectedPlayerData>>(picker, "TempList")).CharacterSheet.CharacterName);
            }
        }

        [Fact]
        public void LoreEditor_RefusesACategoryThatExists()
        {
            CS_GlobalData data = GlobalData();
            data.LoreData.LoreJSON.LoreData = new List<DS_LoreJSON.DS_LoreData> { new DS_LoreJSON.DS_LoreData { Category = "Dragons" } };
            Make<CS_DialogModule>();
            CS_LoreEditor editor = Make<CS_LoreEditor>();
            bool? saved = null;
            editor.SetData(null);
            editor.PopulatePanel("New Lore", CS_GlobalCollections.ENUM_EditMode.Add, (ok, id) => saved = ok);

            // "dragons" differs from the stored "Dragons" only in case, and it is still refused.
            Get<CS_EditWithButton>(editor, "CategoryEditor").AssignValues("dragons");
            editor.SaveButton.OnPointerClick(Pointer());

            // The save callback never runs and the lore list keeps its one entry; a dialog box is
            // shown instead.
            Assert.Null(saved);
            Assert.Single(data.LoreData.LoreJSON.LoreData);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<CS_DialogBox>());
        }

        [Fact]
        public void QuickControls_ReturnFromSheet_KeepsTheEncounterToReopen()
        {
            CS_CampaignQuickControls controls = Make<CS_CampaignQuickControls>();
            CS_CampaignQuickControls.ReturnCharSheetToPreviousScreen = true;
            CS_CampaignQuickControls.EncounterToReturnOpen = 12;

            // Passing false clears the return flag but keeps encounter 12 to reopen.
            controls.ClearReturnFlags(false);
            Assert.Equal((false, 12u), (CS_CampaignQuickControls.ReturnCharSheetToPreviousScreen, CS_CampaignQuickControls.EncounterToReturnOpen));
            // The default call also resets the encounter to 0.
            controls.ClearReturnFlags();
            Assert.Equal(0u, CS_CampaignQuickControls.EncounterToReturnOpen);
        }
    }
}
