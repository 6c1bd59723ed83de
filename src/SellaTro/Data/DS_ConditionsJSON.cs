/*
 * Holds a loaded set of conditions as a list of DS_ConditionData records plus a case-insensitive
 * name-to-index dictionary. RebuildLookup fills that dictionary from the list, so it must run
 * after the list is loaded or changed and before any lookup by name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace SellaTro.Data
{
    [System.Serializable]
    public class DS_ConditionsJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
  
        /// <summary>
        /// Maps each condition's Name to its position in ConditionData. It stays null until
        /// RebuildLookup runs.
        /// </summary>
        public Dictionary<string, int> LookUpConditions;
        public List<DS_ConditionData> ConditionData;

        public void RebuildLookup()
        {
            if (LookUpConditions == null)
            { LookUpConditions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase); }
            else { LookUpConditions.Clear(); }
            // Dictionary.Add throws on a null Name, or on two names that differ only in letter
            // case, such as "Poisoned" and "poisoned".
            for (int _i = 0; _i < ConditionData.Count; _i++)
            { LookUpConditions.Add(ConditionData[_i].Name, _i); }
        }

        [System.Serializable]
        public class DS_ConditionData
        {
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
            public string Name;
            public string SourceID;
            [TextArea(1, 10)]
            public string Description;
            [TextArea(1, 10)]
            public string ActionScript;
            public bool HasValue = false;
            public int ImageIndex = 0;
            public CS_GlobalCollections.ENUM_ConditionType ConditionType = CS_GlobalCollections.ENUM_ConditionType.NegativeCondition;
        }

    }
}
