/*
 * Checks that the JSON lists of CS_GlobalData save to and load from disk, and that the backup
 * archive and the portrait resizer keep file contents intact. The constructor gives every test an
 * empty data folder, a new CS_GlobalData whose lists SceneTable.SetUpJsonLists has wired to their
 * files, and the game set "set1", so game-set files land under gamesets/set1/. A test writes
 * through one list object and reads back through a second one made by Reopen. That second object
 * shares only the file settings, so a passing load shows the data came from disk and not from
 * memory. Iterator jobs are drained with MoveNext instead of running as coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.ImageUtils;
using SellaTroStart;
using UnityEngine;
using Xunit;

namespace SellaTro.Tests
{
    /// <summary>The data layer: JSON lists of CS_GlobalData, given their ResourceFile/FileType by the start's scene table,
    /// loading and saving through BC_JSONLists in an emptied data folder.</summary>
    [Collection("Engine")]
    public class DataLayerTests : IDisposable
    {
        /// <summary>
        /// Made anew for each test, since xUnit builds one instance of this class per test; every
        /// test works on it or on copies made by Reopen.
        /// </summary>
        readonly CS_GlobalData Data;

        /// <summary>
        /// Order matters here: the variable is set before __JSON_ROOT__ is read on the next step,
        /// and the folder is emptied and recreated before the component and its lists are built.
        /// </summary>
        public DataLayerTests()
        {
            // CS_GlobalConst fixes its folders on first use: the data folder of this process, emptied here (as StartTests does)
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SELLATRO_DATA")))
                Environment.SetEnvironmentVariable("SELLATRO_DATA", Directory.CreateTempSubdirectory("data").FullName);
            // The parent of the JSON root is what gets deleted, so anything a test wrote next to
            // the JSON folder, such as the backup archive under ugm_backups, is removed as well.
            string root = Path.GetFullPath(Path.Combine(CS_GlobalConst.__JSON_ROOT__, ".."));
            Environment.SetEnvironmentVariable("SELLATRO_DATA", root);   // the code's file helper keeps the case of this folder only
            Engine.Reset();
            // Deleting and recreating gives every test a JSON folder with no files. The first-load
            // tests rely on this when they expect files written as "{}".
            if (Directory.Exists(root)) Directory.Delete(root, true);
            Directory.CreateDirectory(CS_GlobalConst.__JSON_ROOT__);
            // Cleared before the new component is added, so no CS_GlobalData left from an earlier
            // test remains in the static field.
            CS_GlobalData.GlobalDataInstance = null;
            Data = new GameObject("GlobalControllersPrefab").AddComponent<CS_GlobalData>();
            // Sets each list's private ResourceFile and FileType, which are exactly the two fields
            // Reopen copies.
            SceneTable.SetUpJsonLists(Data);
            // With the set id "set1", game-set lists save under gamesets/set1/, as the field-data
            // test asserts.
            Data.GameStatesData.GameStatesJSON.CurrentGameSetID = "set1";
        }

        public void Dispose() => Engine.Reset();

        /// <summary>A second list asset of the same file, as a fresh engine asset would be.</summary>
        static T Reopen<T>(T list) where T : BC_JSONLists
        {
            // A new instance holds none of the original's in-memory entries, so whatever it shows
            // after LoadJSON was read from the file.
            T copy = ScriptableObject.CreateInstance<T>();
            foreach (string field in new[] { "ResourceFile", "FileType" })
            {
                // Both fields are private members declared on BC_JSONLists, so they are looked up
                // on that base type. Reflection on T itself would not return a base class's
                // private fields.
                FieldInfo f = typeof(BC_JSONLists).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic);
                f.SetValue(copy, f.GetValue(list));
            }
            return copy;
        }

        /// <summary>
        /// One book, RULES, with one chapter, Combat, and one section, Actions, holding an entry
        /// per argument with Detail "&lt;name&gt; text". Repeated arguments stay repeated, so
        /// Book("Attack", "Dodge", "Attack") has three entries.
        /// </summary>
        static DS_CompendiumJSON.DS_CompendiumBooksData Book(params string[] entries) => new DS_CompendiumJSON.DS_CompendiumBooksData
        {
            BookID = "RULES", Title = "Rules", Chapters = new List<DS_CompendiumJSON.DS_CompendiumChapterData> { new DS_CompendiumJSON.DS_CompendiumChapterData {
                ChapterName = "Combat", Sections = new List<DS_CompendiumJSON.DS_CompendiumSectionData> { new DS_CompendiumJSON.DS_CompendiumSectionData {
                    SectionName = "Actions", Entries = entries.Select(e => new DS_CompendiumJSON.DS_CompendiumEntryData { EntryName = e, Detail = e + " text" }).ToList() } } } }
        };

        [Fact]
        public void FieldData_SavedInTheGameSetFolder_LoadsAgainWithItsNameLookup()
        {
            Data.FieldData.FieldDataJSON.FieldData.AddRange(new[] { new DS_FieldDataJSON.DS_FieldData { Name = "Strength" }, new DS_FieldDataJSON.DS_FieldData { Name = "Dexterity" } });
            // Saving while the game set is "set1" writes the file inside that set's folder.
            Data.FieldData.SaveJSON();
            Assert.True(File.Exists(CS_GlobalConst.__JSON_ROOT__ + "gamesets/set1/fielddata.json"));

            DS_FieldDataList loaded = Reopen(Data.FieldData);
            loaded.LoadJSON();
            Assert.Equal(new[] { "Strength", "Dexterity" }, loaded.FieldDataJSON.FieldData.Select(f => f.Name));
            // GetField returns the very object held in the loaded list, and null for a name the
            // list lacks.
            Assert.Same(loaded.FieldDataJSON.FieldData[1], loaded.GetField("Dexterity"));
            Assert.Null(loaded.GetField("Wisdom"));
        }

        [Fact]
        public void Lookup_LoadedAgain_KeepsItsItemsSortedByName()
        {
            // Added out of order as Longsword, Axe, Dagger; after a reload they read Axe, Dagger,
            // Longsword.
            foreach (string name in new[] { "Longsword", "Axe", "Dagger" })
                Data.LookupData.LookupJSON.LookupData.Add(new DS_LookupJSON.DS_LookupData { Name = name });
            Data.LookupData.SaveJSON();

            DS_LookupList loaded = Reopen(Data.LookupData);
            loaded.LoadJSON();
            Assert.Equal(new[] { "Axe", "Dagger", "Longsword" }, loaded.LookupJSON.LookupData.Select(l => l.Name));
            Assert.NotNull(loaded.GetLookup("Dagger"));
        }

        [Fact]
        public void GameStates_FirstLoadWithoutFile_HasTheBlankValues()
        {
            // No gamestates.json exists yet. Loading creates the file as "{}" and fills the state
            // with the blank values -3, -1 and -1.
            DS_GameStatesList states = Reopen(Data.GameStatesData);
            states.LoadJSON();
            Assert.Equal("{}", File.ReadAllText(CS_GlobalConst.__JSON_ROOT__ + "gamestates.json"));
            Assert.Equal(-3, states.GameStatesJSON.CurrentEnhancementIndex);
            Assert.Equal(-1, states.GameStatesJSON.CurrentSpellClass);
            Assert.Equal(-1, states.GameStatesJSON.CurrentStorage);
        }

        [Fact]
        public void Characters_FirstLoadWithoutFile_ListsNone()
        {
            // in the game set's folder the file is made as "{}" and read back: the engine's reader leaves no list null
            Directory.CreateDirectory(CS_GlobalConst.__JSON_ROOT__ + "gamesets/set1");
            Data.CharactersData.LoadJSON();
            Assert.Empty(Data.CharactersData.CharactersAllJSON.CharacterAllData);
        }

        [Fact]
        public void Bundles_LocalFileCreated_LoadsAnEmptyIndexThatAnswersQueries()
        {
            // The load is an iterator; calling MoveNext until it returns false runs every step in
            // place, with no coroutine runner.
            IEnumerator load = Data.BundlesData.CheckLocalFileCreatedAndLoad();
            while (load.MoveNext()) { }
            Assert.Equal("{}", File.ReadAllText(CS_GlobalConst.__JSON_ROOT__ + "bundles.json"));
            Assert.Empty(Data.BundlesData.BundlesJSON.BundleData);
            // With an empty index, a lookup answers false and null rather than failing.
            Assert.False(Data.BundlesData.BundleExists("ugm_core"));
            Assert.Null(Data.BundlesData.GetBundle("ugm_core"));
        }

        [Fact]
        public void CompendiumSearch_SameEntryInCompendiumAndManual_ListedOnce()
        {
            // The compendium lists Attack twice and Dodge once, and the manual lists Dodge and
            // Help. Across both, the search must give Attack, Dodge and Help, each once.
            Data.CompendiumData.CompendiumJSON.CompendiumBooksData.Add(Book("Attack", "Dodge", "Attack"));
            Data.CompendiumData.SaveJSON();
            // The manual's book list is replaced outright by a list holding one book.
            Data.ManualData.ManualJSON.ManualBooksData = new List<DS_CompendiumJSON.DS_CompendiumBooksData> { Book("Dodge", "Help") };
            Data.ManualData.SaveJSON();
            // Both lists are reloaded from their files, so the search works on what was saved.
            Data.CompendiumData.LoadJSON();
            Data.ManualData.LoadJSON();

            var select = new GameObject("CompendiumSelect").AddComponent<CS_CompendiumSelect>();
            // SetTempList is private and is called by reflection with "ALLBOOKS" and null; it
            // fills the TempList read next.
            typeof(CS_CompendiumSelect).GetMethod("SetTempList", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(select, new object[] { "ALLBOOKS", null });
            // TempList is a private field declared on the base class of CS_CompendiumSelect, so it
            // is fetched through BaseType.
            var rows = (List<DS_CompendiumJSON.BC_CompendiumFlattened>)typeof(CS_CompendiumSelect).BaseType
                .GetField("TempList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(select);
            Assert.Equal(new[] { "Attack", "Dodge", "Help" }, rows.Select(r => r.Entry));
        }

        [Fact]
        public void Backup_DataFolderWithCapitalsAndALargeFile_ArchivedAndRestoredWhole()
        {
            // a name with capitals, as a case-sensitive disk keeps it, and a body larger than the archive stream's buffer
            string file = Path.Combine(CS_GlobalConst.__JSON_ROOT__, "gamesets", "set1", "Notes", "Map.PNG");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // 300000 bytes from a Random with a fixed seed, so every run archives the same
            // content.
            byte[] body = new byte[300000];
            new System.Random(36).NextBytes(body);
            File.WriteAllBytes(file, body);
            // The archive sits outside the JSON root, so deleting that folder before the restore
            // leaves the archive in place.
            string archive = Path.GetFullPath(CS_GlobalConst.__JSON_ROOT__ + "../ugm_backups/nightly.n3");
            IEnumerator job = CS_LoadSaveCompressionModule.CompressDirectoryNew(CS_GlobalConst.__JSON_ROOT__, archive, null, null, null, new[] { ".ds_store" });
            // Draining the iterator finishes the whole archive before the folder is deleted below.
            while (job.MoveNext()) { }

            Directory.Delete(CS_GlobalConst.__JSON_ROOT__, true);
            var names = new List<string>();
            // The callback receives each restored entry's name, a path relative to the target
            // folder, as the assertion below shows.
            job = CS_LoadSaveCompressionModule.DecompressToDirectory(archive, CS_GlobalConst.__JSON_ROOT__, (name, _) => names.Add(name));
            while (job.MoveNext()) { }
            Assert.Contains(Path.Combine("gamesets", "set1", "Notes", "Map.PNG"), names);
            // restored where the program's file helper reads it (lower case below the data folder)
            Assert.Equal(body, CS_UtilitiesFileIO.FileReadAllBytes(CS_GlobalConst.__JSON_ROOT__ + "gamesets/set1/Notes/Map.PNG"));
        }

        [Fact]
        public void PortraitImage_MissingFileSavesNothing_ResizedCopyLeavesTheCallersTexture()
        {
            string saved = CS_GlobalConst.__JSON_ROOT__ + "img_hero.png";
            // A source path with no file behind it produces no output file.
            CS_UtilitiesImages.SaveAndResizeImageToFile(CS_GlobalConst.__JSON_ROOT__ + "missing.png", saved, 64f);
            Assert.False(File.Exists(saved));

            Texture2D picked = new Texture2D(200, 100);
            // A 200×100 texture resized with 50 gives a 50×25 file, keeping the 2:1 ratio.
            CS_UtilitiesImages.SaveAndResizeImageToFile(picked, saved, 50f);
            // The caller's texture is still 200×100 afterwards, so resizing leaves it unchanged.
            Assert.Equal((200, 100), (picked.width, picked.height));
            Texture2D resized = CS_UtilitiesImages.LoadImageFromFile(saved);
            Assert.Equal((50, 25), (resized.width, resized.height));
        }
    }
}
