/*
 * Keeps the campaign's area records in a JSON-backed list and handles the area files on disk. Area
 * files are found by a key of the form chap_C_loc_L_area_A, built from an area's three IDs. File
 * searches match by prefix, so IsWholeAreaKey drops hits that belong to a longer key of another
 * listed area. Duplicating an area first adds and saves the cloned record, then copies the
 * element, encounter and loot JSON files and rewrites the IDs inside the element files, then
 * copies portrait, audio, image and map files, and only then runs the completion callback.
 * Validation gathers the same kinds of files for one area and deletes them, with folder paths and
 * current IDs taken from the shared global game state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using SellaTro.Utilities.FileIO;

namespace SellaTro.Data
{
    // -----------------------------------------------------------------------------
    // [Data] CampaignAreaList : Collection of current campaign areas
    // -----------------------------------------------------------------------------

    [CreateAssetMenu(fileName = "New Campaign Area File", menuName = "N3/Local Data/CampaignAreas")]
    public class DS_CampaignAreaList : BC_JSONLists
	{
        /// <summary>
        /// The area records held in memory: LoadJSON fills this and SaveJSON writes it back, while
        /// GetAreaData and IsWholeAreaKey search its CampaignAreaData list.
        /// </summary>
        public DS_CampaignAreasJSON CampaignAreasJSON = new DS_CampaignAreasJSON();

        public override void LoadJSON() { _LoadJSON<DS_CampaignAreasJSON>(ref CampaignAreasJSON); }

        /// <summary>
        /// Stamps the header's amended time before writing, so every save through this method
        /// updates it.
        /// </summary>
        public override void SaveJSON()
        {
            CampaignAreasJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_CampaignAreasJSON>(ref CampaignAreasJSON);
        }

        /// <summary>
        /// Hands out element IDs from the counter kept in the global game state's current area data
        /// and returns the value from before the increment, so a counter at 5 returns 5 and leaves
        /// 6. The save call that follows is this list's own SaveJSON.
        /// </summary>
        public uint GetNextElementID()
        {
            uint ReturnValue = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaData.NextElementID;
            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaData.NextElementID++;
            SaveJSON();
            return ReturnValue;
        }

        /// <summary>
        /// Linear scan that returns the first record whose chapter, location and area IDs all
        /// match, or null when none does; the lookup rebuilt after adding records is not used here.
        /// </summary>
        public DS_CampaignAreasJSON.DS_CampaignAreaData GetAreaData(uint _Chapter, uint _Location, uint _Area)
        {
            foreach (DS_CampaignAreasJSON.DS_CampaignAreaData iCampaignArea in CampaignAreasJSON.CampaignAreaData)            
            { if (iCampaignArea.ChapterID == _Chapter && iCampaignArea.LocationID == _Location && iCampaignArea.AreaID == _Area) { return iCampaignArea; } }

            return null;
        }

        // True when the area key in the file name is not the start of the longer key of another area of the same
        // location. Audio names follow the key directly, so "..._area_101 theme.ogg" is area 1's unless an area 10 or 101 exists.
        private bool IsWholeAreaKey(string _FileName, string _Key)
        {
            // Only the file name is searched, so a folder in the path that contains the key cannot
            // produce a match.
            string _Name = System.IO.Path.GetFileName(_FileName);
            // Case-insensitive first occurrence; a name without the key gives -1, and the method
            // then returns false.
            int _Index = _Name.IndexOf(_Key, StringComparison.OrdinalIgnoreCase);
            // Example: for key chap_1_loc_2_area_1 and a listed area 12 in chapter 1, location 2,
            // the name chap_1_loc_2_area_12.png gives false, because its text from the key onward
            // starts with the longer key. Only areas present in CampaignAreaData count, so files
            // of an unlisted area 12 pass as area 1's.
            return _Index >= 0 && !CampaignAreasJSON.CampaignAreaData.Exists(x => ("chap_" + x.ChapterID + "_loc_" + x.LocationID + "_area_" + x.AreaID).Length > _Key.Length &&
                _Name.Substring(_Index).StartsWith("chap_" + x.ChapterID + "_loc_" + x.LocationID + "_area_" + x.AreaID, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Coroutine whose nested steps run in order only when a Unity coroutine runner drives it
        /// and waits on the enumerators it yields. With null override data the copy stays in the
        /// current chapter and location.
        /// </summary>
        public IEnumerator DuplicateAndCopyAllAreaFilesAndRecords(DS_CampaignChapterJSON.DS_CampaignChapterData _OverrideChapterData, DS_CampaignLocationsJSON.DS_CampaignLocationData _OverrideLocationData, DS_CampaignAreasJSON.DS_CampaignAreaData _OriginalAreaData, string _NewName, UnityEngine.Events.UnityAction _Completed)
        {
            // 1.) Duplicate the current Campaign Area entry under a new name
            DS_CampaignAreasJSON.DS_CampaignAreaData _NewCampaignArea = new DS_CampaignAreasJSON.DS_CampaignAreaData();

            // The object created above is replaced by the clone. Steps 2 and 3 read the source IDs
            // from _OriginalAreaData, so the edits below must change only the clone.
            _NewCampaignArea = _OriginalAreaData.CloneWithNoReference();
            _NewCampaignArea.Status = CS_GlobalCollections.ENUM_CampaignStatus.InDevelopment;
            // Each override falls back to the game state's current chapter or location when it is
            // null; the location override also decides the area ID below.
            _NewCampaignArea.ChapterID = _OverrideChapterData != null ? _OverrideChapterData.ChapterID : CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID;            
            _NewCampaignArea.LocationID = _OverrideLocationData != null ? _OverrideLocationData.LocationID : CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID;
            // With a location override the area number is kept, so area 3 copied to location 4
            // becomes chap_C_loc_4_area_3; without one, a new number comes from the locations
            // data's GetNextAreaID.
            _NewCampaignArea.AreaID = _OverrideLocationData != null ? _OriginalAreaData.AreaID : CS_GlobalData.GlobalDataInstance.CampaignLocationsData.GetNextAreaID();

            _NewCampaignArea.Name = _NewName;

            // Only copies made without a location override get the display order 9999; the others
            // keep the value cloned from the source.
            if (_OverrideLocationData == null) { _NewCampaignArea.DisplayOrder = 9999; }

            // The new record goes into the global area list and is saved before any file is
            // copied.
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.CampaignAreaData.Add(_NewCampaignArea);
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.SaveJSON();
            // Rebuilt after the add so that lookups keyed on the list include the new record.
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.RebuildLookup();

            // ---------------

            // 2.) Scan the folder for any AE/ENC/LOOT files, duplicate/rename in new folder, fix AE Chapter/Location/Area Ref
            yield return DuplicateAreaElementJSONS(_OriginalAreaData.ChapterID, _NewCampaignArea.ChapterID, _OriginalAreaData.LocationID, _NewCampaignArea.LocationID, _OriginalAreaData.AreaID, _NewCampaignArea.AreaID);

            // 3.) Scan AREA (IMG/MAP/AUD) where TLA matches old, copy and rename to new for all files
            yield return DuplicateExternalFiles(_OriginalAreaData.ChapterID, _NewCampaignArea.ChapterID, _OriginalAreaData.LocationID, _NewCampaignArea.LocationID, _OriginalAreaData.AreaID, _NewCampaignArea.AreaID);

            // Runs only after both file steps have returned; a null callback is skipped.
            _Completed?.Invoke();
        }

        /// <summary>
        /// Copies the source area's ae_, enc_ and loot_ JSON files to names carrying the new key,
        /// then rewrites the IDs inside the copied element files. All the work happens before the
        /// single yield at the end.
        /// </summary>
        IEnumerator DuplicateAreaElementJSONS(uint _OriginalChapter, uint _DuplicateChapter, uint _OriginalLocation, uint _DuplicateLocation, uint _OriginalArea, uint _DuplicateArea)
        {
            // Build a From / To List and run the copy
            List<string> _FromFilename = new List<string>();
            // Kept index-aligned with _FromFilename: entry i of this list is the target for entry
            // i of that one.
            List<string> _ToFilename = new List<string>();
            // The folder comes from the current game set and campaign IDs, not from the IDs being
            // copied.
            string _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AREA_ELEMENTS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            // The key has no terminator, so the search for area 1 also matches area 10, 11 and so on; for example
            // "chap_2_loc_3_area_1*" also picks up "chap_2_loc_3_area_12". Such files are skipped below.
            string _FileFormat = "chap_" + _OriginalChapter.ToString() + "_loc_" + _OriginalLocation.ToString() + "_area_" + _OriginalArea.ToString();
                        
            // Check Campaign Element
            foreach (string _FileName in CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, "ae_" + _FileFormat + "*"))
            {
                _FromFilename.Add(_FileName);
                // string.Replace is ordinal and case-sensitive and replaces every occurrence of
                // the key in the returned path, so a key written in different case is left
                // unchanged.
                _ToFilename.Add(_FileName.Replace(_FileFormat, "chap_" + _DuplicateChapter.ToString() + "_loc_" + _DuplicateLocation.ToString() + "_area_" + _DuplicateArea.ToString()));
            }

            // Check Campaign Encounter
            foreach (string _FileName in CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, "enc_" + _FileFormat + "*"))
            {
                _FromFilename.Add(_FileName);
                // Same mapping as for ae_ files: the prefix stays and only the key changes, so a
                // name beginning enc_chap_1_loc_2_area_3 becomes enc_chap_1_loc_5_area_3 with the
                // rest kept.
                _ToFilename.Add(_FileName.Replace(_FileFormat, "chap_" + _DuplicateChapter.ToString() + "_loc_" + _DuplicateLocation.ToString() + "_area_" + _DuplicateArea.ToString()));
            }

            // Check Campaign Loot
            foreach (string _FileName in CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, "loot_" + _FileFormat + "*"))
            {
                _FromFilename.Add(_FileName);
                _ToFilename.Add(_FileName.Replace(_FileFormat, "chap_" + _DuplicateChapter.ToString() + "_loc_" + _DuplicateLocation.ToString() + "_area_" + _DuplicateArea.ToString()));
            }

            // Copy all checked files
            for (int _ElementIndex = 0; _ElementIndex < _FromFilename.Count; _ElementIndex++)
            { if (IsWholeAreaKey(_FromFilename[_ElementIndex], _FileFormat) && CS_UtilitiesFileIO.FileExists(_FromFilename[_ElementIndex])) { CS_UtilitiesFileIO.FileCopy(_FromFilename[_ElementIndex], _ToFilename[_ElementIndex], true); } }

            // Run through checks to make sure it fixes internal file title in Campaign Element
            for (int _ElementIndex = 0; _ElementIndex < _ToFilename.Count; _ElementIndex++)
            {
                // Applies the same whole-key filter to the source name as the copy loop, so only
                // files that passed it are reopened; missing targets are skipped.
                if (IsWholeAreaKey(_FromFilename[_ElementIndex], _FileFormat) && _ToFilename[_ElementIndex].Substring(0, 3).Equals("ae_", StringComparison.OrdinalIgnoreCase) && CS_UtilitiesFileIO.FileExists(_ToFilename[_ElementIndex]))
                {
                    // Parsed with JsonUtility, so the copied file must hold the
                    // DS_CampaignElementsJSON layout.
                    DS_CampaignElementsJSON _UpdatedElementJSON = JsonUtility.FromJson<DS_CampaignElementsJSON>(CS_UtilitiesFileIO.FileReadAllText(_ToFilename[_ElementIndex]));
                    int _ElementIndex2 = 0;

                    // Every record in the file gets the duplicate IDs, whatever IDs it held
                    // before.
                    for (; _ElementIndex2 < _UpdatedElementJSON.CampaignElementData.Count; _ElementIndex2++)
                    {
                        _UpdatedElementJSON.CampaignElementData[_ElementIndex2].ChapterID = _DuplicateChapter;
                        _UpdatedElementJSON.CampaignElementData[_ElementIndex2].LocationID = _DuplicateLocation;
                        _UpdatedElementJSON.CampaignElementData[_ElementIndex2].AreaID = _DuplicateArea;
                    }

                    // Save back the file, update it...
                    CS_UtilitiesFileIO.FileWriteAllText(_ToFilename[_ElementIndex], JsonUtility.ToJson(_UpdatedElementJSON, true));                    
                }
            }

            // Single yield after all the synchronous work, so the caller resumes on a later frame.
            yield return null;
        }

        /// <summary>
        /// Copies the source area's portrait, audio, image and map files into the same folders
        /// under the new key; their contents are copied as they are, with nothing rewritten.
        /// </summary>
        IEnumerator DuplicateExternalFiles(uint _OriginalChapter, uint _DuplicateChapter, uint _OriginalLocation, uint _DuplicateLocation, uint _OriginalArea, uint _DuplicateArea)
        {
            // Build a From / To List and run the copy
            List<string> _FromFilename = new List<string>();
            List<string> _ToFilename = new List<string>();
            string _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            // Unlike the element JSON search, these folders are matched on the key with no prefix
            // in front of it.
            string _FileFormat = "chap_" + _OriginalChapter.ToString() + "_loc_" + _OriginalLocation.ToString() + "_area_" + _OriginalArea.ToString();

            // Check Campaign Portraits
            foreach (string _FileName in CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*"))
            {
                _FromFilename.Add(_FileName);
                _ToFilename.Add(_FileName.Replace(_FileFormat, "chap_" + _DuplicateChapter.ToString() + "_loc_" + _DuplicateLocation.ToString() + "_area_" + _DuplicateArea.ToString()));
            }

            // The same two lists keep growing across all four folders, so one copy loop at the end
            // handles them all.
            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            // Check Campaign Audio
            foreach (string _FileName in CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*"))
            {
                _FromFilename.Add(_FileName);
                _ToFilename.Add(_FileName.Replace(_FileFormat, "chap_" + _DuplicateChapter.ToString() + "_loc_" + _DuplicateLocation.ToString() + "_area_" + _DuplicateArea.ToString()));
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            // Check Campaign Images
            foreach (string _FileName in CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*"))
            {
                _FromFilename.Add(_FileName);
                _ToFilename.Add(_FileName.Replace(_FileFormat, "chap_" + _DuplicateChapter.ToString() + "_loc_" + _DuplicateLocation.ToString() + "_area_" + _DuplicateArea.ToString()));
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            // Check Campaign Maps
            foreach (string _FileName in CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*"))
            {
                _FromFilename.Add(_FileName);
                _ToFilename.Add(_FileName.Replace(_FileFormat, "chap_" + _DuplicateChapter.ToString() + "_loc_" + _DuplicateLocation.ToString() + "_area_" + _DuplicateArea.ToString()));
            }

            // Copy all checked files
            for (int _ElementIndex = 0; _ElementIndex < _FromFilename.Count; _ElementIndex++)
            { if (IsWholeAreaKey(_FromFilename[_ElementIndex], _FileFormat) && CS_UtilitiesFileIO.FileExists(_FromFilename[_ElementIndex])) { CS_UtilitiesFileIO.FileCopy(_FromFilename[_ElementIndex], _ToFilename[_ElementIndex], true); } }

            yield return null;
        }

        /// <summary>
        /// Gathers one area's files from five folders into a list paired with in-use flags, then
        /// deletes each unflagged entry that passes IsWholeAreaKey and still exists. The area
        /// record itself stays in CampaignAreaData.
        /// </summary>
        public IEnumerator ValidateAllAreaFilesAndRecords(DS_CampaignAreasJSON.DS_CampaignAreaData _CampaignAreaData, UnityEngine.Events.UnityAction _Completed)
        {
            // Build a list of all area files
            List<string> _AllFiles = new List<string>();
            // Parallel to _AllFiles: every entry starts as false.
            List<bool> _FileInUse = new List<bool>();
            string _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            string _FileFormat = "chap_" + _CampaignAreaData.ChapterID.ToString() + "_loc_" + _CampaignAreaData.LocationID.ToString() + "_area_" + _CampaignAreaData.AreaID.ToString();

            foreach (string _FileName in CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*"))
            {
                _AllFiles.Add(_FileName);
                _FileInUse.Add(false);
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            foreach (string _FileName in CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*"))
            {
                _AllFiles.Add(_FileName);
                _FileInUse.Add(false);
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            foreach (string _FileName in CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*"))
            {
                _AllFiles.Add(_FileName);
                _FileInUse.Add(false);
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            foreach (string _FileName in CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*"))
            {
                _AllFiles.Add(_FileName);
                _FileInUse.Add(false);
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AREA_ELEMENTS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            // This search has a leading wildcard, so files of this area with any prefix, such as
            // ae_, enc_ or loot_, are gathered.
            foreach (string _FileName in CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, "*" + _FileFormat + "*"))
            {
                _AllFiles.Add(_FileName);
                _FileInUse.Add(false);
            }

            // No flag is ever set to true in this method, so every collected file of this area
            // that still exists is deleted.
            for (int _ElementIndex = 0; _ElementIndex < _AllFiles.Count; _ElementIndex++)
            { if (!_FileInUse[_ElementIndex] && IsWholeAreaKey(_AllFiles[_ElementIndex], _FileFormat) && CS_UtilitiesFileIO.FileExists(_AllFiles[_ElementIndex])) { CS_UtilitiesFileIO.FileDelete(_AllFiles[_ElementIndex]); } }

            yield return null;

            // The callback runs after the yield, with all deletions already finished before it.
            _Completed?.Invoke();
        }
    };
};
