/*
 * Loads, saves and searches background entries, and merges backgrounds that arrive with a pack
 * into existing JSON files. UpgradeJSON parses the incoming text once and passes it to DoTheUpdate
 * for the base file, for each game set whose BaseGameSetID equals the pack's ID, and for game sets
 * based on those. DoTheUpdate replaces entries flagged Bdl and not Ovr with the incoming ones and
 * keeps every other existing entry.
 */
using System;
using System.IO;
using System.Linq;
using SellaTro.Utilities.FileIO;
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Backgrounds File", menuName = "N3/Local Data/Backgrounds")]
    public class DS_BackgroundsList : BC_JSONLists
    {
        new public DS_BackgroundsJSON BackgroundsJSON = new();

        public override void LoadJSON()
        {
            this._LoadJSON<DS_BackgroundsJSON>(ref BackgroundsJSON);
        }

        public override void SaveJSON()
        {
            BackgroundsJSON.DataHeader.SetAmendedAt();
            this._SaveJSON<DS_BackgroundsJSON>(ref BackgroundsJSON); 
        }

        /// <summary>
        /// Scans the list in order and matches names ordinally, ignoring case. The first match
        /// wins, and no match returns null.
        /// </summary>
        public DS_BackgroundsJSON.DS_BackgroundData GetBackground(string _BackgroundName)
        {
            for (int _Index = 0; _Index < BackgroundsJSON.BackgroundData.Count; _Index++)
            {
                if (_BackgroundName.Equals(BackgroundsJSON.BackgroundData[_Index].Name, StringComparison.OrdinalIgnoreCase))
                {
                    return BackgroundsJSON.BackgroundData[_Index];
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing unless the folder and the file both exist and the file parses. The merged
        /// result is written back pretty-printed.
        /// </summary>
        void DoTheUpdate(DS_BackgroundsJSON _NewJSON, string _ExistingFilename)
        {
            if (CS_UtilitiesFileIO.DirectoryExists(CS_UtilitiesFileIO.FileGetFolderName(_ExistingFilename)) && CS_UtilitiesFileIO.FileExists(_ExistingFilename))
            {
                var _ExistingJSON = JsonUtility.FromJson<DS_BackgroundsJSON>(CS_UtilitiesFileIO.FileReadAllText(_ExistingFilename));
                if (_ExistingJSON != null)
                {
                    // Entries with Bdl true and Ovr false are dropped so they can be replaced. Any
                    // other entry survives and, through the name check below, blocks an incoming
                    // entry with the same name.
                    _ExistingJSON.BackgroundData.RemoveAll(x => (x.DataItem.Bdl == true && x.DataItem.Ovr == false));

                    // Example: the file holds A (Bdl, not Ovr) and B (not Bdl), and the pack
                    // brings A, B and C. A is removed, the incoming A and C are added, and the
                    // local B stays. Names are compared case-sensitively here.
                    foreach (var _RemoteItem in _NewJSON.BackgroundData.Where(x => !_ExistingJSON.BackgroundData.Any(y => x.Name == y.Name)))
                    {
                        _RemoteItem.DataItem.Bdl = true;
                        _RemoteItem.DataItem.Ovr = false;
                        _ExistingJSON.BackgroundData.Add(_RemoteItem);
                    }
                    _ExistingJSON.DataHeader.SetAmendedAt();
                    CS_UtilitiesFileIO.FileWriteAllText(_ExistingFilename, JsonUtility.ToJson(_ExistingJSON, true));
                }
            }
        }

        override protected void UpgradeJSON(string _NewJSONText, DS_PackIndex.DS_PackIndexData _PackIndexItem = null)
        {
            // Read the remote JSON that came with the DLC.
            var _NewJSON = JsonUtility.FromJson<DS_BackgroundsJSON>(_NewJSONText);

            if (_NewJSON != null)
            {
                // Update the base game file.
                DoTheUpdate(_NewJSON, JSONFilePathAndName);

                // Update the files of the game sets based on the pack, and of their overrides.
                foreach (var _GameSetData in CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData.Where(x => x.BaseGameSetID == _PackIndexItem.ID))
                {
                    // Example: game set ID GS1 with ResourceFile Backgrounds gives the
                    // __JSON_GAMESET__ prefix followed by GS1/Backgrounds.json.
                    DoTheUpdate(_NewJSON, string.Format(CS_GlobalConst.__JSON_GAMESET__ + "{0}/{1}{2}", _GameSetData.ID, ResourceFile, ".json"));

                    // Only one level of game sets based on each pack-based set is visited.
                    foreach (DS_GameSetsJSON.DS_GameSetData _GameSetOverrideData in CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData.Where(x => x.BaseGameSetID == _GameSetData.ID))
                    {
                        DoTheUpdate(_NewJSON, string.Format(CS_GlobalConst.__JSON_GAMESET__ + "{0}/{1}{2}", _GameSetOverrideData.ID, ResourceFile, ".json"));
                    }
                }
            }
        }
    }
}
