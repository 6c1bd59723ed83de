/*
 * Holds draw and roll types as a list of DS_DrawRollTypeData records, each with its own list of
 * faces. RebuildLookup rebuilds a case-insensitive dictionary from each type's Abbr to its list
 * index. Lookups are valid only if that call has followed the latest change to the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SellaTro.Data
{
    [System.Serializable]
    public class DS_DrawRollTypesJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        public Dictionary<string, int> LookUpDrawRollType;
        public List<DS_DrawRollTypeData> DrawRollTypeData;

        /// <summary>
        /// An existing dictionary is reused and cleared rather than replaced, so references already
        /// held to it stay valid while indexes from a previous list are dropped.
        /// </summary>
        public void RebuildLookup()
        {
            if (LookUpDrawRollType == null)
            { LookUpDrawRollType = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase); }
            else { LookUpDrawRollType.Clear(); }
            // Keys come from Abbr, not Name, so two types may share a Name but not an Abbr. A null
            // Abbr, or one that repeats ignoring case, makes Add throw.
            for (int _i = 0; _i < DrawRollTypeData.Count; _i++)
            { LookUpDrawRollType.Add(DrawRollTypeData[_i].Abbr, _i); }
        }

        [System.Serializable]
        public class DS_DrawRollTypeData
        {
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
            public string Name;
            public string Abbr;
            public string PhysicalDice = "";
            [TextArea(1, 10)]
            public string Description;
            public List<DS_DrawRollTypeFaceData> FaceData;
        }
        [System.Serializable]
        public class DS_DrawRollTypeFaceData
        {
            public string FaceName;
            public int FaceValue;
            [TextArea(1, 10)]
            public string FaceDescription;
            public string FaceImage;
            public string BackFaceImage;
        }
    }
}
