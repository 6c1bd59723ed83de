/*
 * Holds a single campaign record as a ScriptableObject asset loaded and saved through the JSON
 * base class, hands out new chapter IDs from a counter kept in the game states, and reports which
 * media files of a campaign are in use. ValidateAllCampaignFiles lists every file in the game
 * set's audio folder and the campaign's five media folders, marks a file used when an image name
 * contains wld_world_map or its path contains a quick audio button URL, and logs each file in
 * green or red; it deletes nothing.
 */
using SellaTro.Utilities.FileIO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Campaign Single File", menuName = "N3/Local Data/CampaignSingle")]
    public class DS_CampaignSingleList : BC_JSONLists
    {
        public DS_CampaignSingleJSON CampaignSingleJSON = new DS_CampaignSingleJSON();

        public override void LoadJSON()
        {
            _LoadJSON<DS_CampaignSingleJSON>(ref CampaignSingleJSON);
        }

        public override void SaveJSON()
        {
            CampaignSingleJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_CampaignSingleJSON>(ref CampaignSingleJSON);
        }

        /// <summary>
        /// Returns the stored value, then increments it and saves; a counter of 5 returns 5 and
        /// leaves 6. Chapter duplication calls this for each new chapter.
        /// </summary>
        public uint GetNextChapterID()
        {
            uint _ChapterID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignSingleData.NextChapterID;
            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignSingleData.NextChapterID++;
            SaveJSON();
            return _ChapterID;
        }

        /// <summary>
        /// Coroutine that runs only as it is iterated and calls _Completed a frame after logging.
        /// _CampaignID selects the campaign folders, while the game set comes from the game states.
        /// </summary>
        public IEnumerator ValidateAllCampaignFiles(string _CampaignID, UnityAction _Completed)
        {
            List<string> _AllFiles = new List<string>();
            List<bool> _FileInUse = new List<bool>();

            // The pattern * lists every file in the folder; game set audio is included so game set
            // buttons can mark it.
            string _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_AUDIO__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
            string[] _FilesToCheck = CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, "*");
            foreach (string _FileName in _FilesToCheck)
            {
                _AllFiles.Add(_FileName);
                _FileInUse.Add(false);
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _CampaignID);
            _FilesToCheck = CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, "*");
            foreach (string _FileName in _FilesToCheck)
            {
                _AllFiles.Add(_FileName);
                _FileInUse.Add(false);
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _CampaignID);
            _FilesToCheck = CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, "*");
            foreach (string _FileName in _FilesToCheck)
            {
                _AllFiles.Add(_FileName);
                _FileInUse.Add(false);
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _CampaignID);
            _FilesToCheck = CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, "*");
            foreach (string _FileName in _FilesToCheck)
            {
                _AllFiles.Add(_FileName);

                // Images whose path contains wld_world_map, in any case, start marked in use;
                // every other file starts unmarked.
                if (_FileName.ContainsIgnoreCase("wld_world_map"))
                {
                    _FileInUse.Add(true);
                }
                else
                {
                    _FileInUse.Add(false);
                }
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _CampaignID);
            _FilesToCheck = CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, "*");
            foreach (string _FileName in _FilesToCheck)
            {
                _AllFiles.Add(_FileName);
                _FileInUse.Add(false);
            }

            _FolderToCheck = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AREA_ELEMENTS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _CampaignID);
            _FilesToCheck = CS_UtilitiesFileIO.FileGetAll(_FolderToCheck, "*");
            foreach (string _FileName in _FilesToCheck)
            {
                _AllFiles.Add(_FileName);
                _FileInUse.Add(false);
            }

            // Game set buttons are checked first, then the campaign's; buttons with a null or
            // empty URL are skipped.
            for (int i = 0; i < CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.QuickAudioButtons.Count; ++i)
            {
                if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.QuickAudioButtons[i].URL))
                {
                    CheckThisFileIsInUse(CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.QuickAudioButtons[i].URL, _AllFiles, _FileInUse);
                }
            }

            // The campaign buttons come from the globally loaded campaign record, whichever
            // _CampaignID was passed.
            for (int i = 0; i < CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.QuickAudioButtons.Count; ++i)
            {
                if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.QuickAudioButtons[i].URL))
                {
                    CheckThisFileIsInUse(CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.QuickAudioButtons[i].URL, _AllFiles, _FileInUse);
                }
            }

            for (int i = 0; i < _AllFiles.Count; ++i)
            {
                // Rich-text colour tags show used files in green and unused ones in red in the
                // Unity console; this log is the method's only output.
                Debug.Log(string.Format("<color={0}>{1}</color>", _FileInUse[i] ? "green" : "red", _AllFiles[i]));
            }

            yield return null;

            _Completed?.Invoke();
        }

        /// <summary>
        /// Marks only the first listed path that contains _FileToCheck, ignoring case, then
        /// returns; later matches stay unmarked. Example: a URL of door.wav marks whichever of
        /// trapdoor.wav or door.wav comes first in the list.
        /// </summary>
        void CheckThisFileIsInUse(string _FileToCheck, List<string> _AllFiles, List<bool> _FileInUse)
        {
            for (int a = 0; a < _AllFiles.Count; ++a)
            {
                if (_AllFiles[a].ContainsIgnoreCase(_FileToCheck))
                {
                    _FileInUse[a] = true;
                    return;
                }
            }
        }
    }
}
