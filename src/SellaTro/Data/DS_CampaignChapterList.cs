/*
 * Keeps the campaign chapter list as a ScriptableObject asset that loads and saves through the
 * JSON base class, and manages each chapter's media files on disk. A file belongs to a chapter by
 * a name tag of the form chap_<id>, searched in the current game set and campaign's portrait,
 * audio, image and map folders, plus the area element folder when validating. Duplication runs as
 * a coroutine in a fixed order: a cloned record with a new chapter ID is added and saved, the
 * tagged files are copied under the new tag, then each location of the original chapter is
 * duplicated into the new one by the location list, which in turn duplicates its areas. Validation
 * collects the chapter's tagged files and deletes them.
 */
using SellaTro.Utilities.FileIO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Campaign Chapter File", menuName = "N3/Local Data/CampaignChapters")]
    public class DS_CampaignChapterList : BC_JSONLists
    {
        /// <summary>
        /// Loaded chapter records; LoadJSON and SaveJSON pass this field by ref to the base class
        /// helpers, so they may assign a new instance to it.
        /// </summary>
        public DS_CampaignChapterJSON CampaignChaptersJSON = new DS_CampaignChapterJSON();

        public override void LoadJSON()
        {
            _LoadJSON<DS_CampaignChapterJSON>(ref CampaignChaptersJSON);
        }

        public override void SaveJSON()
        {
            // The header's amended stamp is set before the write so the saved file carries it.
            CampaignChaptersJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_CampaignChapterJSON>(ref CampaignChaptersJSON);
        }

        /// <summary>
        /// Returns the current counter and then increments it, so the first caller gets the stored
        /// value. The game states hold the current chapter's record of this list, so SaveJSON here
        /// writes the counter with the chapter file.
        /// </summary>
        public uint GetNextLocationID()
        {
            uint _LocationID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterData.NextLocationID;
            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterData.NextLocationID++;
            SaveJSON();
            return _LocationID;
        }

        /// <summary>
        /// Linear search that returns the first record whose ChapterID equals _Chapter, or null
        /// when none does, including on an empty list, so callers must check for null.
        /// </summary>
        public DS_CampaignChapterJSON.DS_CampaignChapterData GetChapterData(uint _Chapter)
        {
            for (int a = 0; a < CampaignChaptersJSON.CampaignChapterData.Count; ++a)
            {
                DS_CampaignChapterJSON.DS_CampaignChapterData _CampaignChapterData = CampaignChaptersJSON.CampaignChapterData[a];
                if (_CampaignChapterData.ChapterID == _Chapter)
                {
                    return _CampaignChapterData;
                }
            }

            return null;
        }

        /// <summary>
        /// Coroutine: the body only runs as it is iterated, for example by StartCoroutine, and
        /// _Completed may be null.
        /// </summary>
        public IEnumerator DuplicateAndCopyAllChapterFilesAndRecords(DS_CampaignChapterJSON.DS_CampaignChapterData _OriginalChapterData, string _NewName, UnityAction _Completed)
        {
            DS_CampaignChapterJSON.DS_CampaignChapterData _NewCampaignChapter = new DS_CampaignChapterJSON.DS_CampaignChapterData();
            // The copy starts as a clone of the original, then its status, ID, name and display
            // order are overwritten; the ID comes from the campaign counter, so a counter of 5
            // gives the copy ID 5 and leaves 6.
            _NewCampaignChapter = _OriginalChapterData.CloneWithNoReference();
            _NewCampaignChapter.Status = CS_GlobalCollections.ENUM_CampaignStatus.InDevelopment;
            _NewCampaignChapter.ChapterID = CS_GlobalData.GlobalDataInstance.CampaignSingleData.GetNextChapterID();
            _NewCampaignChapter.Name = _NewName;
            _NewCampaignChapter.DisplayOrder = 9999;

            // The record is added to the globally held chapter list and saved before any file is
            // copied.
            CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.CampaignChapterData.Add(_NewCampaignChapter);
            CS_GlobalData.GlobalDataInstance.CampaignChaptersData.SaveJSON();
            // The lookup is rebuilt after the add so it includes the new record.
            CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.RebuildLookup();

            // Nested yield: the chapter's tagged files are all copied before any location is
            // duplicated. Because the tag test accepts an underscore after the tag, location files
            // such as chap_1_loc_3.png are copied here too, as chap_5_loc_3.png when the new ID is
            // 5.
            yield return DuplicateExternalFiles(_OriginalChapterData.ChapterID, _NewCampaignChapter.ChapterID);

            // Count is read on every pass while each location duplicate appends to this same list;
            // the appended records carry the new chapter ID, so as long as it differs from the
            // original they fail the test. Example: 3 locations, 2 of them in chapter 1, grow to 5
            // entries, and the loop visits all 5.
            for (int i = 0; i < CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData.Count; ++i)
            {
                if (CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData[i].ChapterID == _OriginalChapterData.ChapterID)
                {
                    // Passing the new chapter makes the location copy keep its LocationID and
                    // DisplayOrder and take the new ChapterID; the empty callback is enough
                    // because the yield itself waits for the copy to finish.
                    yield return CS_GlobalData.GlobalDataInstance.CampaignLocationsData.DuplicateAndCopyAllLocationFilesAndRecords(_NewCampaignChapter, CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData[i], CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData[i].Name, () => { });
                }
            }

            // Runs after every nested duplicate has finished.
            _Completed?.Invoke();
        }

        /// <summary>
        /// Builds parallel source and target lists, index i of one pairing with index i of the
        /// other, then copies each pair. All copies run in one step; the single yield after them
        /// only ends the coroutine a frame later.
        /// </summary>
        IEnumerator DuplicateExternalFiles(uint _OriginalChapter, uint _DuplicateChapter)
        {
            List<string> _FromFilename = new List<string>();
            List<string> _ToFilename = new List<string>();

            // Folders are resolved from the current game set and campaign in the game states, not
            // from the chapter record.
            string _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            // The search pattern ends in a wildcard, so "chap_1*" also finds "chap_12_loc_3.png";
            // such files of other chapters are skipped in the loops.
            string _FileFormat = "chap_" + _OriginalChapter.ToString();
            string[] _FilesToCheck = CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*");
            foreach (string _FileName in _FilesToCheck)
            {
                // Filtering before both Adds keeps the two lists aligned by index.
                if (!IsChapterFile(_FileName, _FileFormat)) continue;
                _FromFilename.Add(_FileName);
                // Replace changes every occurrence of the tag in the path string; chap_1_loc_3.png
                // becomes chap_5_loc_3.png for a new chapter 5.
                _ToFilename.Add(_FileName.Replace(_FileFormat, "chap_" + _DuplicateChapter));
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            _FilesToCheck = CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*");
            foreach (string _FileName in _FilesToCheck)
            {
                if (!IsChapterFile(_FileName, _FileFormat)) continue;
                _FromFilename.Add(_FileName);
                _ToFilename.Add(_FileName.Replace(_FileFormat, "chap_" + _DuplicateChapter));
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            _FilesToCheck = CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*");
            foreach (string _FileName in _FilesToCheck)
            {
                if (!IsChapterFile(_FileName, _FileFormat)) continue;
                _FromFilename.Add(_FileName);
                _ToFilename.Add(_FileName.Replace(_FileFormat, "chap_" + _DuplicateChapter));
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            _FilesToCheck = CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*");
            foreach (string _FileName in _FilesToCheck)
            {
                if (!IsChapterFile(_FileName, _FileFormat)) continue;
                _FromFilename.Add(_FileName);
                _ToFilename.Add(_FileName.Replace(_FileFormat, "chap_" + _DuplicateChapter));
            }

            // Existence is checked again just before each copy; a missing source is skipped
            // without error.
            for (int i = 0; i < _FromFilename.Count; ++i)
            {
                if (CS_UtilitiesFileIO.FileExists(_FromFilename[i]))
                {
                    CS_UtilitiesFileIO.FileCopy(_FromFilename[i], _ToFilename[i], true);
                }
            }

            yield return null;
        }

        /// <summary>
        /// Gathers the chapter's tagged files from the four media folders plus area elements, each
        /// with an in-use flag. No flag is set to true here, so every listed file that still exists
        /// is deleted, and the callback runs a frame later; a null callback is allowed.
        /// </summary>
        public IEnumerator ValidateAllChapterFilesAndRecords(DS_CampaignChapterJSON.DS_CampaignChapterData _CampaignChapterData, UnityAction _Completed)
        {
            List<string> _AllFiles = new List<string>();
            List<bool> _FileInUse = new List<bool>();

            string _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            // Same tag as duplication; chapter 3 gives chap_3, which also lists chap_30 files
            // until IsChapterFile drops them.
            string _FileFormat = "chap_" + _CampaignChapterData.ChapterID;
            string[] _FilesToCheck = CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*");
            foreach (string _FileName in _FilesToCheck)
            {
                if (!IsChapterFile(_FileName, _FileFormat)) continue;
                _AllFiles.Add(_FileName);
                _FileInUse.Add(false);
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            _FilesToCheck = CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*");
            foreach (string _FileName in _FilesToCheck)
            {
                if (!IsChapterFile(_FileName, _FileFormat)) continue;
                _AllFiles.Add(_FileName);
                _FileInUse.Add(false);
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            _FilesToCheck = CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*");
            foreach (string _FileName in _FilesToCheck)
            {
                if (!IsChapterFile(_FileName, _FileFormat)) continue;
                _AllFiles.Add(_FileName);
                _FileInUse.Add(false);
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            _FilesToCheck = CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, _FileFormat + "*");
            foreach (string _FileName in _FilesToCheck)
            {
                if (!IsChapterFile(_FileName, _FileFormat)) continue;
                _AllFiles.Add(_FileName);
                _FileInUse.Add(false);
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AREA_ELEMENTS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            // Area element names may carry the tag anywhere, so this pattern has a wildcard on
            // both sides; IsChapterFile searches the whole name, not just its start.
            _FilesToCheck = CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, "*" + _FileFormat + "*");
            foreach (string _FileName in _FilesToCheck)
            {
                if (!IsChapterFile(_FileName, _FileFormat)) continue;
                _AllFiles.Add(_FileName);
                _FileInUse.Add(false);
            }

            for (int i = 0; i < _AllFiles.Count; ++i)
            {
                if (!_FileInUse[i])
                {
                    // A file removed since it was listed is skipped.
                    if (CS_UtilitiesFileIO.FileExists(_AllFiles[i]))
                    {
                        CS_UtilitiesFileIO.FileDelete(_AllFiles[i]);
                    }
                }
            }

            yield return null;

            _Completed?.Invoke();
        }

        /// <summary>
        /// True when the file name, with its directory removed, contains the tag and some
        /// occurrence is followed by a non-digit or by the end. For chap_1: chap_1_loc_3.png is
        /// true ('_' follows at index 6), chap_12.png is false ('2' follows the only occurrence),
        /// and a name ending in chap_1 is true. Only the character after a match is checked, not
        /// the one before.
        /// </summary>
        private static bool IsChapterFile(string _FilePath, string _FileFormat)
        {
            string _Name = System.IO.Path.GetFileName(_FilePath);
            int _Index = _Name.IndexOf(_FileFormat);
            while (_Index >= 0)
            {
                int _End = _Index + _FileFormat.Length;
                if (_End >= _Name.Length || !char.IsDigit(_Name[_End])) return true;
                // The next search starts one character past the last hit, so every later
                // occurrence is tried before returning false.
                _Index = _Name.IndexOf(_FileFormat, _Index + 1);
            }
            return false;
        }
    }
}
