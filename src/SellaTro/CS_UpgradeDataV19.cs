/*
 * Upgrades each game set's saved JSON data before the data is loaded, then returns control through
 * a callback. The override runs the upgrade as a nested coroutine, forces a garbage collection,
 * and then invokes the callback. The upgrade walks each entry under the game sets root. For each
 * one it deletes psionics.json, and for each JSON file in its fixed list that exists, it reads the
 * file, strips placeholder entries whose name or category matches a "No ..." text, rebuilds the
 * lookup and writes the file back. It then turns monster actions that name an equipment item into
 * links, and recreates shapechanges.json with two default entries. The sections run in that order
 * because the monster pass reads back files that the cleanup sections have just rewritten.
 */
using System.Collections;
using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    /// <summary>
    /// Derives from BC_UpgradeData and overrides only the pre-load file system hook. It declares no
    /// fields, so every value the upgrade uses lives in locals of the coroutine. Nothing passes
    /// from one game set to the next except what has been written to disk.
    /// </summary>
    public class CS_UpgradeDataV19 : BC_UpgradeData
    {
        //**********************************************************************
        //**********************************************************************
        // Subclass Container Methods:
        //**********************************************************************
        //**********************************************************************
        #region Subclass Container Methods:

        protected override IEnumerator DoPreDataLoad_FileSystemUpdate(UnityAction _FinishedForceReboot)
        {
            // Yielding the nested IEnumerator makes Unity run UpgradeDataTo19 to completion,
            // including its final one-frame wait, before the next line runs. The collection and
            // the callback therefore happen only after every game set has been rewritten. If any
            // read or parse throws, the coroutine stops here and never reaches the callback.
            yield return UpgradeDataTo19();

            // The upgrade parses and serialises many JSON documents per game set and drops each
            // object right after writing it. A forced collection reclaims that garbage before the
            // caller carries on.
            System.GC.Collect();

            // The null-conditional call lets callers pass no callback. When a callback is given,
            // it is raised once after the files are rewritten. It is also raised when there was no
            // game sets root and nothing changed.
            _FinishedForceReboot?.Invoke();
        }

        /// <summary>
        /// Does all of its work synchronously. There is no yield inside the game set loop, so every
        /// game set is processed in a single step, and the only yield is the trailing null. Each
        /// section has its own existence check, so a game set missing a file just skips that
        /// section. A second run finds no placeholders, adds no rolls once RollsMain has seven
        /// entries, skips actions already turned into links, and rebuilds the same shape change
        /// file.
        /// </summary>
        private IEnumerator UpgradeDataTo19()
        {
            // Without the root folder there are no game sets to upgrade. The method then falls
            // straight through to its final yield, and the caller still gets its callback.
            if (CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__JSON_GAMESETS_ROOT__))
            {
                // Each returned entry is handled as one game set folder. The order of this array
                // sets only the order of processing and of the debug log lines.
                string[] _AllGS = CS_UtilitiesFileIO.DirectoryGetAll(CS_GlobalConst.__JSON_GAMESETS_ROOT__);
                for (int i = 0; i < _AllGS.Length; i++)
                {
                    string _GameSetFolderName = _AllGS[i];
                    // The full path is trimmed of trailing separators before its last segment is
                    // taken, so the folder's own name is used. For example, ".../gamesets/abc/"
                    // becomes ".../gamesets/abc", whose last segment is "abc". This ID is
                    // formatted into the __JSON_GAMESET__ template for every file path below.
                    string _GameSetID = CS_UtilitiesFileIO.FileGetFileName(CS_UtilitiesFileIO.FileGetFullPath(_GameSetFolderName).TrimEnd(CS_UtilitiesFileIO.FolderSeparator));

                    // Logged once per game set, so the removal messages that follow can be read
                    // against the set they belong to.
                    CS_DebugModule.Debug($"GS ---> {_GameSetID}");

                    string _PsionicsFilename = $"psionics.json";
                    // psionics.json is removed outright rather than cleaned. The existence check
                    // means delete is only called on game sets that actually have the file.
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _PsionicsFilename, _GameSetID)))
                        CS_UtilitiesFileIO.FileDelete(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _PsionicsFilename, _GameSetID));

                    // Rules References Fix
                    string _UpdateFilename = $"rulesreferences.json";
                    // The placeholder text this section matches. The same local is reassigned
                    // before every later section, so each section must set it before its own loop.
                    // The comparisons use OrdinalIgnoreCase, so "no rules" and "NO RULES" also
                    // match, while "No Rules " with a trailing space does not.
                    string _NothingFoundText = $"No Rules";
                    // Every file path here appends the file name to the template and then formats
                    // the game set ID into it. The same expression is therefore rebuilt for the
                    // existence check, the read and the write of each section.
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        // JsonUtility.FromJson throws if the text is not valid JSON. That ends the
                        // whole upgrade for this game set and for all game sets after it, and the
                        // callback is not reached.
                        DS_RulesReferencesJSON _UpdateJSON = JsonUtility.FromJson<DS_RulesReferencesJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        // The lookup is rebuilt from the freshly parsed lists before any edits,
                        // and again after them at the end of the section. Whatever it holds then
                        // matches the lists both while they are edited and when they are written.
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Rules
                        for (int j = _UpdateJSON.RollsMain.Count - 1; j >= 0; j--)
                        {
                            // The loops run from the end toward index 0 because RemoveAt shifts
                            // later items down. Take the list [A, "No Rules", "No Rules"]: a
                            // forward loop would remove index 1, move the second placeholder into
                            // index 1, step on to index 2 and miss it. Running backwards checks
                            // every entry exactly once.
                            if (_UpdateJSON.RollsMain[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.RollsMain.RemoveAt(j);
                                CS_DebugModule.Debug("RULES ---> Rolls Main (Removed NO RULES)");
                            }
                        }
                        // RollsSpecial is only cleaned, never padded with defaults, so a list
                        // whose only entries were placeholders ends up empty.
                        for (int j = _UpdateJSON.RollsSpecial.Count - 1; j >= 0; j--)
                        {
                            if (_UpdateJSON.RollsSpecial[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.RollsSpecial.RemoveAt(j);
                                CS_DebugModule.Debug("RULES ---> Rolls Special (Removed NO RULES)");
                            }
                        }
                        // Ability and skill stat data and the sources list use the same "No Rules"
                        // text as the two roll lists. One placeholder text therefore covers all
                        // five lists in this file.
                        for (int j = _UpdateJSON.AbilityStatData.Count - 1; j >= 0; j--)
                        {
                            if (_UpdateJSON.AbilityStatData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.AbilityStatData.RemoveAt(j);
                                CS_DebugModule.Debug("RULES ---> Abilities (Removed NO RULES)");
                            }
                        }
                        for (int j = _UpdateJSON.SkillStatData.Count - 1; j >= 0; j--)
                        {
                            if (_UpdateJSON.SkillStatData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.SkillStatData.RemoveAt(j);
                                CS_DebugModule.Debug("RULES ---> Skills (Removed NO RULES)");
                            }
                        }
                        // Sources are cleaned last; the removals in one list have no effect on the
                        // others, so the order of these five loops does not change the result.
                        for (int j = _UpdateJSON.AvailableSources.Count - 1; j >= 0; j--)
                        {
                            if (_UpdateJSON.AvailableSources[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.AvailableSources.RemoveAt(j);
                                CS_DebugModule.Debug("RULES ---> Sources (Removed NO RULES)");
                            }
                        }
                        // Make sure there is always a Rolls-Main list
                        if (_UpdateJSON.RollsMain.Count == 0)
                            _UpdateJSON.RollsMain.Add(new DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup() { Index = 0, Name = "Initiative Rolls", Description = "This is the roll that is made to determine the initiative order.", Value = "d20" });
                        // The checks run in sequence, and each compares against the count left by
                        // the one before it, so a short list is topped up to seven entries in one
                        // pass. A list left with 3 entries gains Skill Check (Index 3), Attack
                        // (4), Death Save (5) and Spell Attack (6). An empty list gains all seven,
                        // starting with Initiative.
                        if (_UpdateJSON.RollsMain.Count == 1)
                            _UpdateJSON.RollsMain.Add(new DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup() { Index = 1, Name = "Ability Check Rolls", Description = "This is roll that is made when you need to make an ability check.", Value = "d20" });
                        // Existing entries are never changed. Each added entry's Index is the
                        // position it takes in the list, and a list that already has seven or more
                        // entries is left as it is.
                        if (_UpdateJSON.RollsMain.Count == 2)
                            _UpdateJSON.RollsMain.Add(new DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup() { Index = 2, Name = "Ability Save Rolls", Description = "This is roll that is made when you need to make an ability save.", Value = "d20" });
                        if (_UpdateJSON.RollsMain.Count == 3)
                            _UpdateJSON.RollsMain.Add(new DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup() { Index = 3, Name = "Skill Check Rolls", Description = "This is roll that is made when you need to make a skill check.", Value = "d20" });
                        if (_UpdateJSON.RollsMain.Count == 4)
                            _UpdateJSON.RollsMain.Add(new DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup() { Index = 4, Name = "Attack Roll", Description = "This is roll that is used for all attack rolls.", Value = "d20" });
                        if (_UpdateJSON.RollsMain.Count == 5)
                            _UpdateJSON.RollsMain.Add(new DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup() { Index = 5, Name = "Death Save", Description = "This is roll that is used for death saves.", Value = "d20" });
                        // Spell Attack is the last default, so Index 6 is the highest this step
                        // assigns. Every default roll uses the value "d20".
                        if (_UpdateJSON.RollsMain.Count == 6)
                            _UpdateJSON.RollsMain.Add(new DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup() { Index = 6, Name = "Spell Attack", Description = "This is roll that is used for spell attacks.", Value = "d20" });

                        // Rebuilt after both the removals and the additions, so the lookup
                        // includes the default rolls that were just appended.
                        _UpdateJSON.RebuildLookup();
                        // The file is rewritten whenever it exists, even if nothing was removed or
                        // added. ToJson with true writes indented JSON, so the formatting of every
                        // existing file may change on upgrade.
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Background Fix
                    _UpdateFilename = $"backgrounds.json";
                    // Reuses the same locals with new values. Each section declares its own
                    // _UpdateJSON inside its own block, so the different DS_ types do not clash.
                    _NothingFoundText = $"No Backgrounds";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_BackgroundsJSON _UpdateJSON = JsonUtility.FromJson<DS_BackgroundsJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Backgrounds
                        for (int j = _UpdateJSON.BackgroundData.Count - 1; j >= 0; j--)
                        {
                            // Only the Name field is compared, and Equals needs the whole string
                            // to match. A background named, for example, "No Backgrounds Yet" is
                            // kept.
                            if (_UpdateJSON.BackgroundData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.BackgroundData.RemoveAt(j);
                                CS_DebugModule.Debug("BACKGROUNDS ---> (Removed NO BACKGROUNDS)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        // Same write-back as the rules file: it happens whenever the file exists,
                        // whether or not anything was removed.
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Class Fix
                    _UpdateFilename = $"classes.json";
                    _NothingFoundText = $"No Classes";
                    // Classes are the only section with two placeholder spellings, and both are
                    // removed in the same pass. For example, entries "No Class", "no classes" and
                    // "Fighter" leave only "Fighter".
                    string _2ndNothingFoundText = "No Class";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_ClassesJSON _UpdateJSON = JsonUtility.FromJson<DS_ClassesJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Classes
                        for (int j = _UpdateJSON.ClassData.Count - 1; j >= 0; j--)
                        {
                            // The two comparisons are joined by ||, so an entry is removed when
                            // either one matches. Each removed entry writes one log line.
                            if (_UpdateJSON.ClassData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase) ||
                           _UpdateJSON.ClassData[j].Name.Equals(_2ndNothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.ClassData.RemoveAt(j);
                                CS_DebugModule.Debug("CLASSES ---> (Removed NO CLASSES)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Condition Fix
                    _UpdateFilename = $"conditions.json";
                    // The placeholder is plural, while the log line below is singular. Only this
                    // text decides what is removed.
                    _NothingFoundText = $"No Conditions";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_ConditionsJSON _UpdateJSON = JsonUtility.FromJson<DS_ConditionsJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Conditions
                        for (int j = _UpdateJSON.ConditionData.Count - 1; j >= 0; j--)
                        {
                            // Every entry equal to the placeholder is removed, not just the first,
                            // so duplicated placeholders all go in this one loop.
                            if (_UpdateJSON.ConditionData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.ConditionData.RemoveAt(j);
                                CS_DebugModule.Debug("CONDITIONS ---> (Removed NO CONDITION)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Enhancement Fix
                    _UpdateFilename = $"enhancements.json";
                    // Each section reads its own list field, here EnhancementsData. Adding a new
                    // file type means changing both the DS_ type and the list name used in its
                    // loop.
                    _NothingFoundText = $"No Enhancements";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_EnhancementsJSON _UpdateJSON = JsonUtility.FromJson<DS_EnhancementsJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Enhancements
                        for (int j = _UpdateJSON.EnhancementsData.Count - 1; j >= 0; j--)
                        {
                            if (_UpdateJSON.EnhancementsData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.EnhancementsData.RemoveAt(j);
                                CS_DebugModule.Debug("ENHANCEMENTS ---> (Removed NO ENHANCEMENT)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Equipment Fix
                    _UpdateFilename = $"equipment.json";
                    // Equipment is cleaned and written here before the monster link pass reads
                    // equipment.json again. Placeholder items are therefore gone by the time
                    // equipment names are used as link targets.
                    _NothingFoundText = $"No Equipment";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_EquipmentJSON _UpdateJSON = JsonUtility.FromJson<DS_EquipmentJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Equipment
                        for (int j = _UpdateJSON.EquipmentData.Count - 1; j >= 0; j--)
                        {
                            if (_UpdateJSON.EquipmentData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.EquipmentData.RemoveAt(j);
                                CS_DebugModule.Debug("EQUIPMENT ---> (Removed NO EQUIPMENT)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Generators Fix
                    _UpdateFilename = $"generators.json";
                    _NothingFoundText = $"No Generators";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_GeneratorsJSON _UpdateJSON = JsonUtility.FromJson<DS_GeneratorsJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Generators
                        for (int j = _UpdateJSON.GeneratorData.Count - 1; j >= 0; j--)
                        {
                            // Generators are matched by Category rather than Name, so a generator
                            // whose category is "No Generators" is removed whatever its name.
                            // Illness, lore, poisons, services and traps are matched by Category
                            // in the same way.
                            if (_UpdateJSON.GeneratorData[j].Category.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.GeneratorData.RemoveAt(j);
                                CS_DebugModule.Debug("GENERATORS ---> (Removed NO GENERATOR)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Illness Fix
                    _UpdateFilename = $"illness.json";
                    // The file name is singular (illness.json) while the placeholder text is
                    // plural. Each must match what is actually on disk and in the data for the
                    // section to have any effect.
                    _NothingFoundText = $"No Illnesses";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_IllnessJSON _UpdateJSON = JsonUtility.FromJson<DS_IllnessJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Illnesses
                        for (int j = _UpdateJSON.IllnessData.Count - 1; j >= 0; j--)
                        {
                            if (_UpdateJSON.IllnessData[j].Category.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.IllnessData.RemoveAt(j);
                                CS_DebugModule.Debug("ILLNESSES ---> (Removed NO ILLNESSES)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Language Fix
                    _UpdateFilename = $"languages.json";
                    // Languages follow the same read, clean, rebuild and write pattern, matching
                    // on Name.
                    _NothingFoundText = $"No Languages";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_LanguagesJSON _UpdateJSON = JsonUtility.FromJson<DS_LanguagesJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Languages
                        for (int j = _UpdateJSON.LanguageData.Count - 1; j >= 0; j--)
                        {
                            if (_UpdateJSON.LanguageData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.LanguageData.RemoveAt(j);
                                CS_DebugModule.Debug("LANGUAGES ---> (Removed NO LANGUAGES)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Locations Fix
                    _UpdateFilename = $"locations.json";
                    // Locations are matched on Name. A location whose Name equals the placeholder
                    // in any letter case is removed.
                    _NothingFoundText = $"No Locations";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_LocationsJSON _UpdateJSON = JsonUtility.FromJson<DS_LocationsJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Locations
                        for (int j = _UpdateJSON.LocationData.Count - 1; j >= 0; j--)
                        {
                            if (_UpdateJSON.LocationData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.LocationData.RemoveAt(j);
                                CS_DebugModule.Debug("LOCATIONS ---> (Removed NO LOCATIONS)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Lore Fix
                    _UpdateFilename = $"lore.json";
                    _NothingFoundText = $"No Lore";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_LoreJSON _UpdateJSON = JsonUtility.FromJson<DS_LoreJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Lore
                        for (int j = _UpdateJSON.LoreData.Count - 1; j >= 0; j--)
                        {
                            // Lore placeholders are found by Category, so lore entries with any
                            // name are removed if their category is the placeholder text.
                            if (_UpdateJSON.LoreData[j].Category.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.LoreData.RemoveAt(j);
                                CS_DebugModule.Debug("LORE ---> (Removed NO LORE)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Monsters Fix
                    _UpdateFilename = $"monsters.json";
                    // Monster placeholders are removed here and monsters.json is rewritten. The
                    // link pass below then reads a file without them and writes it a second time.
                    _NothingFoundText = $"No Monsters";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_MonstersJSON _UpdateJSON = JsonUtility.FromJson<DS_MonstersJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Monsters
                        for (int j = _UpdateJSON.MonsterData.Count - 1; j >= 0; j--)
                        {
                            if (_UpdateJSON.MonsterData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.MonsterData.RemoveAt(j);
                                CS_DebugModule.Debug("MONSTERS ---> (Removed NO MONSTERS)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Organisations Fix
                    _UpdateFilename = $"organisations.json";
                    _NothingFoundText = $"No Organisations";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_OrganisationsJSON _UpdateJSON = JsonUtility.FromJson<DS_OrganisationsJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Organisations
                        for (int j = _UpdateJSON.OrganisationData.Count - 1; j >= 0; j--)
                        {
                            // Organisations are matched on Name, using the British spelling used
                            // throughout this section's file name and text.
                            if (_UpdateJSON.OrganisationData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.OrganisationData.RemoveAt(j);
                                CS_DebugModule.Debug("ORGANISATIONS ---> (Removed NO ORGANISATIONS)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Poisons Fix
                    _UpdateFilename = $"poisons.json";
                    _NothingFoundText = $"No Poisons";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_PoisonsJSON _UpdateJSON = JsonUtility.FromJson<DS_PoisonsJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Poisons
                        for (int j = _UpdateJSON.PoisonData.Count - 1; j >= 0; j--)
                        {
                            // Poisons are matched by Category, like generators and traps.
                            if (_UpdateJSON.PoisonData[j].Category.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.PoisonData.RemoveAt(j);
                                CS_DebugModule.Debug("POISONS ---> (Removed NO POISONS)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Proficiency Fix
                    _UpdateFilename = $"proficiency.json";
                    // The file name is proficiency.json while the placeholder text is the plural
                    // "No Proficiencies".
                    _NothingFoundText = $"No Proficiencies";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_ProficiencyJSON _UpdateJSON = JsonUtility.FromJson<DS_ProficiencyJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Proficiency
                        for (int j = _UpdateJSON.ProficiencyData.Count - 1; j >= 0; j--)
                        {
                            if (_UpdateJSON.ProficiencyData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.ProficiencyData.RemoveAt(j);
                                CS_DebugModule.Debug("PROFICIENCY ---> (Removed NO PROFICIENCY)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Races Fix
                    _UpdateFilename = $"races.json";
                    _NothingFoundText = $"No Races";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_RacesJSON _UpdateJSON = JsonUtility.FromJson<DS_RacesJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Races
                        for (int j = _UpdateJSON.RaceData.Count - 1; j >= 0; j--)
                        {
                            // Races are cleaned here independently of sub races; sub races have
                            // their own section with their own file and placeholder text.
                            if (_UpdateJSON.RaceData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.RaceData.RemoveAt(j);
                                CS_DebugModule.Debug("RACES ---> (Removed NO RACES)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Schools Fix
                    _UpdateFilename = $"schools.json";
                    _NothingFoundText = $"No Schools";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_SchoolsJSON _UpdateJSON = JsonUtility.FromJson<DS_SchoolsJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Schools
                        for (int j = _UpdateJSON.SchoolsData.Count - 1; j >= 0; j--)
                        {
                            // The list field is SchoolsData, plural, unlike most other sections.
                            if (_UpdateJSON.SchoolsData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.SchoolsData.RemoveAt(j);
                                CS_DebugModule.Debug("SCHOOLS ---> (Removed NO SCHOOLS)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Services Fix
                    _UpdateFilename = $"services.json";
                    _NothingFoundText = $"No Services";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_ServicesJSON _UpdateJSON = JsonUtility.FromJson<DS_ServicesJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Services
                        for (int j = _UpdateJSON.ServiceData.Count - 1; j >= 0; j--)
                        {
                            // Services are matched by Category, so the whole list is scanned for
                            // entries in the placeholder category.
                            if (_UpdateJSON.ServiceData[j].Category.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.ServiceData.RemoveAt(j);
                                CS_DebugModule.Debug("SERVICES ---> (Removed NO SERVICES)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Spells Fix
                    _UpdateFilename = $"spells.json";
                    _NothingFoundText = $"No Spells";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_SpellsJSON _UpdateJSON = JsonUtility.FromJson<DS_SpellsJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Spells
                        for (int j = _UpdateJSON.SpellData.Count - 1; j >= 0; j--)
                        {
                            // Spells are matched on Name; like every section, the spells file is
                            // written back even when no placeholder was found.
                            if (_UpdateJSON.SpellData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.SpellData.RemoveAt(j);
                                CS_DebugModule.Debug("SPELLS ---> (Removed NO SPELLS)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Sub Classes Fix
                    _UpdateFilename = $"subclasses.json";
                    _NothingFoundText = $"No Sub Classes";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_SubClassesJSON _UpdateJSON = JsonUtility.FromJson<DS_SubClassesJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Sub Classes
                        for (int j = _UpdateJSON.SubClassData.Count - 1; j >= 0; j--)
                        {
                            // Sub classes compare SubClassName rather than Name, so this is the
                            // field that must hold "No Sub Classes" for an entry to be removed.
                            if (_UpdateJSON.SubClassData[j].SubClassName.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.SubClassData.RemoveAt(j);
                                CS_DebugModule.Debug("SUB CLASSES ---> (Removed NO SUB CLASSES)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Sub Races Fix
                    _UpdateFilename = $"subraces.json";
                    _NothingFoundText = $"No Sub Races";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_SubRacesJSON _UpdateJSON = JsonUtility.FromJson<DS_SubRacesJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No SubRaces
                        for (int j = _UpdateJSON.SubRaceData.Count - 1; j >= 0; j--)
                        {
                            // Sub races are matched on Name against "No Sub Races". The log line
                            // written on removal is the same text as the organisations section.
                            if (_UpdateJSON.SubRaceData[j].Name.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.SubRaceData.RemoveAt(j);
                                CS_DebugModule.Debug("ORGANISATIONS ---> (Removed NO ORGANISATIONS)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Trap Fix
                    _UpdateFilename = $"traps.json";
                    _NothingFoundText = $"No Traps";
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)))
                    {
                        DS_TrapsJSON _UpdateJSON = JsonUtility.FromJson<DS_TrapsJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID)));
                        _UpdateJSON.RebuildLookup();
                        // Clean up the No Traps
                        for (int j = _UpdateJSON.TrapData.Count - 1; j >= 0; j--)
                        {
                            // Traps are the last cleanup section and match on Category. After
                            // this, every listed file that exists has been rewritten for this game
                            // set.
                            if (_UpdateJSON.TrapData[j].Category.Equals(_NothingFoundText, System.StringComparison.OrdinalIgnoreCase))
                            {
                                _UpdateJSON.TrapData.RemoveAt(j);
                                CS_DebugModule.Debug("TRAPS ---> (Removed NO TRAPS)");
                            }
                        }
                        _UpdateJSON.RebuildLookup();
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _UpdateFilename, _GameSetID), JsonUtility.ToJson(_UpdateJSON, true));
                    }

                    // Monsters
                    string _EquipmentFilename = $"equipment.json";
                    // The monster pass runs after all the cleanup sections because it reads
                    // equipment.json and monsters.json back from disk in their cleaned form.
                    string _MonsterFilename = $"monsters.json";
                    // Both files are needed: equipment names are the link targets, and monsters
                    // are what gets changed. If either file is missing, the pass is skipped and no
                    // links are made.
                    if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _EquipmentFilename, _GameSetID)) && CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _MonsterFilename, _GameSetID)))
                    {
                        // Read back from disk rather than reusing the cleanup sections' objects,
                        // which went out of scope at the end of their blocks.
                        DS_EquipmentJSON _EquipmentJSON = JsonUtility.FromJson<DS_EquipmentJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _EquipmentFilename, _GameSetID)));
                        DS_MonstersJSON _MonsterJSON = JsonUtility.FromJson<DS_MonstersJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _MonsterFilename, _GameSetID)));
                        // The equipment lookup is rebuilt before LookUpEquipmentName is queried
                        // below, so that query sees the names in the file that was just read.
                        _EquipmentJSON.RebuildLookup();
                        _MonsterJSON.RebuildLookup();

                        // Turn monster actions that name an equipment item into links
                        foreach (DS_MonstersJSON.DS_MonsterData _Monster in _MonsterJSON.MonsterData)
                        {
                            // Every action of every monster is checked. Monsters with no actions
                            // contribute nothing.
                            foreach (DS_MonstersJSON.DS_MonsterLinks _Attack in _Monster.ActionData)
                            {
                                // Null or empty names are skipped before the lookup. An action
                                // already turned into a link has an empty Name, so it is not
                                // processed again on a later run.
                                if (!string.IsNullOrEmpty(_Attack.Name) && _EquipmentJSON.LookUpEquipmentName.ContainsKey(_Attack.Name))
                                {
                                    // The item name moves into Link and Name is cleared. For
                                    // example, an action named "Longsword" that matches an
                                    // equipment entry ends with Link "Longsword" and Name "".
                                    // Actions that match no equipment keep their Name and Link as
                                    // they were.
                                    _Attack.Link = _Attack.Name;
                                    _Attack.Name = "";
                                    // One line per converted action, naming the monster and the
                                    // equipment item it now links to.
                                    CS_DebugModule.Debug(string.Format("MONSTER ---> {0} ({1})", _Monster.Name, _Attack.Link));
                                }
                            }
                        }

                        // Only monsters.json is written back; the equipment data is used purely
                        // for the lookup. The file is written whenever this pass runs, even if no
                        // action changed.
                        CS_UtilitiesFileIO.FileWriteAllText(string.Format(CS_GlobalConst.__JSON_GAMESET__ + _MonsterFilename, _GameSetID), JsonUtility.ToJson(_MonsterJSON, true));
                    }

                    // Shapechanges Fix
                    string _ShapeChangeFilename = string.Format(CS_GlobalConst.__JSON_GAMESET__ + $"shapechanges.json", _GameSetID);
                    // Any existing shape change file is deleted whenever it exists, so entries it
                    // held do not survive this step.
                    if (CS_UtilitiesFileIO.FileExists(_ShapeChangeFilename))
                        CS_UtilitiesFileIO.FileDelete(_ShapeChangeFilename);

                    // The list is created in the initializer, so the Add calls below have a list
                    // to fill on this new object.
                    DS_ShapeChangeJSON _ShapeChangeJSON = new DS_ShapeChangeJSON() { ShapeChangeData = new System.Collections.Generic.List<DS_ShapeChangeJSON.DS_ShapeChangeData>() };
                    // Each game set ends up with exactly these two entries, Polymorph first and
                    // Wildshape second, whether or not it had the file before.
                    _ShapeChangeJSON.ShapeChangeData.Add(new DS_ShapeChangeJSON.DS_ShapeChangeData() { Name = "Polymorph", Description = "This is the shape change conditions for the Polymorph spell." });
                    _ShapeChangeJSON.ShapeChangeData.Add(new DS_ShapeChangeJSON.DS_ShapeChangeData() { Name = "Wildshape", Description = "This is the shape change conditions for the Druid Wildshape." });
                    // The lookup is built before writing, following the same order as the cleanup
                    // sections.
                    _ShapeChangeJSON.RebuildLookup();
                    // Written inside the loop for each game set, so even a game set with none of
                    // the other files has this file written for it.
                    CS_UtilitiesFileIO.FileWriteAllText(_ShapeChangeFilename, JsonUtility.ToJson(_ShapeChangeJSON, true));
                }
            }
            // The only yield, reached after all game sets are done. The caller resumes one frame
            // later. When the root folder is missing, this yield is all the method does.
            yield return null;
        }

        #endregion
    }
}
