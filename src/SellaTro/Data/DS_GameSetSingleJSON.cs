/*
 * Holds one game set's settings as a single serializable object, including counters for the next
 * character, campaign and NPC IDs. CloneFromSingleData builds a DS_GameSetsJSON.DS_GameSetData
 * from these fields under a new ID and name. RebuildLookup does nothing, because the class keeps
 * no lookup table.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SellaTro.Data
{
    [Serializable]
    public class DS_GameSetSingleJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        public BC_DataItemJSON DataItem = new BC_DataItemJSON();
        public int ManualDataUpdateVersion = -1;

        public bool ReadOnlySet = false;

        public string Name;
        public string ID;
        public string BaseGameSetID;
        public uint NextCharacterID = 0;
        public uint NextCampaignID = 0;
        public uint NextNPCID = 0;

        [TextArea(2, 10)]
        public string SubTitle;
        [TextArea(2, 10)]
        public string Description;
        [TextArea(2, 10)]
        public string Stats;
        public string BundleID;

        public List<CS_CampaignQuickControlsQuickControls.QuickControlButton> QuickControlButtons = new List<CS_CampaignQuickControlsQuickControls.QuickControlButton>();
        public List<CS_CampaignQuickControlsQuickAudio.QuickAudioButton> QuickAudioButtons = new List<CS_CampaignQuickControlsQuickAudio.QuickAudioButton>();

        public uint SpectatorID = 0;

        /// <summary>
        /// Copies the text, flag, bundle and spectator fields. The two button lists are assigned by
        /// reference, so the new data and this object share the same list instances, and edits to
        /// either list show in both. DataHeader, DataItem and the three Next*ID counters are not
        /// copied; the result keeps whatever DS_GameSetData sets them to.
        /// </summary>
        public DS_GameSetsJSON.DS_GameSetData CloneFromSingleData(string _NewID, string _NewName)
        {
            DS_GameSetsJSON.DS_GameSetData _Data = new DS_GameSetsJSON.DS_GameSetData();
            _Data.ID = _NewID;
            _Data.Name = _NewName;
            _Data.BaseGameSetID = BaseGameSetID;
            _Data.SubTitle = SubTitle;
            _Data.Description = Description;
            _Data.Stats = Stats;
            _Data.ManualDataUpdateVersion = ManualDataUpdateVersion;
            _Data.ReadOnlySet = ReadOnlySet;
            _Data.BundleID = BundleID;
            _Data.QuickControlButtons = QuickControlButtons;
            _Data.QuickAudioButtons = QuickAudioButtons;
            _Data.SpectatorID = SpectatorID;

            return _Data;
        }
        public void RebuildLookup() { }
    }
}
