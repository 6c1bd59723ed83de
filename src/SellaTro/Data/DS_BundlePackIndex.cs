/*
 * Holds a serializable description of a bundle pack: its identifying text, a list of image
 * strings, and lists of campaign, hardware preset, mood, music and sound effect entries that all
 * share one common base shape.
 */
using System;
using System.Collections.Generic;

namespace SellaTro.Data
{
    [Serializable]
    public class DS_BundlePackIndex
    {
        public string BundlePackID = "";
        public string BundlePackName = "";
        public string BundlePackDescription = "";

        /// <summary>
        /// Base fields shared by every entry list below; Name, Description and Search default to
        /// empty strings, while ID and Variants stay null unless set.
        /// </summary>
        [Serializable]
        public class DS_MoodCommon
        {
            public string Name = "";
            public string ID;
            public string Description = "";
            public string Search = "";
            public List<string> Variants;
        }

        public List<string> ImageData;
        public List<DS_MoodCommon> CampaignData;
        [Serializable]
        public class DS_HardwarePresetsData : DS_MoodCommon
        {
        }
        public List<DS_HardwarePresetsData> HardwarePresetsData;
        [Serializable]
        public class DS_MoodsData : DS_MoodCommon
        {
        }
        public List<DS_MoodsData> MoodsData;
        [Serializable]
        public class DS_MusicData : DS_MoodCommon
        {
            /// <summary>
            /// Only music entries carry loop settings; both flags start false and LoopInformation
            /// starts null.
            /// </summary>
            public bool IsLoop = false;
            public bool ContainsLoopInformation = false;
            public string LoopInformation;
        }
        public List<DS_MusicData> MusicData;
        [Serializable]
        public class DS_SFXData : DS_MoodCommon
        {
        }
        public List<DS_SFXData> SFXData;

        public void RebuildLookup()
        {

        }
    }
}
