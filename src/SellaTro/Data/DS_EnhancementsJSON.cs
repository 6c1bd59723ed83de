/*
 * Holds enhancement records in EnhancementsData, with a case-insensitive name-to-index dictionary
 * that RebuildLookup recreates from the list. Each record pairs description and requirement
 * strings with use limits, a passive flag and an area of effect typed from DS_RulesReferencesJSON.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SellaTro.Data
{
    [System.Serializable]
    public class DS_EnhancementsJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        public Dictionary<string, int> LookUpEnhancementName;
        public List<DS_EnhancementsData> EnhancementsData;

        public void RebuildLookup()
        {
            if (LookUpEnhancementName == null)
            { LookUpEnhancementName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase); }
            else { LookUpEnhancementName.Clear(); }
            // Index i of the list becomes the value for its Name, so the third entry maps to 2.
            // Add throws if a Name is null or repeats ignoring case.
            for (int _i = 0; _i < EnhancementsData.Count; _i++)
            { LookUpEnhancementName.Add(EnhancementsData[_i].Name, _i); }
        }

        [System.Serializable]
        public class DS_EnhancementsData
        {
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
            public string Name;
            public string SourceID;
            public CS_GlobalCollections.ENUM_EnhancementType EnhancementType;
            public string RaceRequirements;
            public string SubRaceRequirements;
            public string OtherRequirements;
            public int StartingUsesMax;
            public bool MultiUseQty = false;
            public string UsesReset;
            public string Range;
            /// <summary>
            /// Defaults to true, so a newly constructed record counts as passive until it is set
            /// otherwise.
            /// </summary>
            public bool IsPassive = true;
            [TextArea(1, 10)]
            public string Description;
            [TextArea(1, 10)]
            public string ActionScript;
            public DS_RulesReferencesJSON.DS_AreaOfEffect AOE = new DS_RulesReferencesJSON.DS_AreaOfEffect();
        }
    }
}
