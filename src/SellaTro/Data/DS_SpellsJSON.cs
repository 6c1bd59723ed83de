/*
 * Stores spell rows with a case-insensitive name index and supplies a comparer for sorting spells
 * by name. RebuildLookup maps each spell Name to its position in SpellData, so the index must be
 * rebuilt after the list is sorted or changed; otherwise lookups return the wrong row.
 */
using System;
using System.Collections.Generic;
using SellaTro.Data;
using UnityEngine;

/*************
 * Nonagon Prototype
 * Spell Data Store
 * Ver 0.001   2023-12-06    Creation of File / Classes
 *************/

namespace SellaTro.Data
{
    //**** Spells Data Store

    [Serializable()]
    public class DS_SpellsJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        [Serializable]

        public class DS_SpellData
        {
            public string Name;
            public string SourceID;
            public bool Concentration = false;
            public int Ritual;
            public string Type;
            public string CastTime;

            /// <summary>
            /// Each spell gets its own area-of-effect object, using the nested type from the rules
            /// reference store.
            /// </summary>
            public DS_RulesReferencesJSON.DS_AreaOfEffect AOE = new DS_RulesReferencesJSON.DS_AreaOfEffect();

            public string Components;
            public string Duration;
            public string Range;
            [TextArea(1, 10)]
            public string Details;

            [TextArea(1, 10)]
            public string HigherLevel;

            [TextArea(1, 10)]
            public string ActionScript;

            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
        }

        public List<DS_SpellData> SpellData;

        public Dictionary<string, int> LookUpName;


        public void RebuildLookup()
        {
            if (LookUpName == null)
                LookUpName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            else
                LookUpName.Clear();

            // A null spell name, or a name repeated in any letter case, makes Add throw.
            for (int i = 0; i < SpellData.Count; i++)
                LookUpName.Add(SpellData[i].Name, i);
        }
    }

    public class SpellDataComparer : IComparer<DS_SpellsJSON.DS_SpellData>
    {
        private readonly bool _SortAscending;

        public SpellDataComparer(bool sortAscending)
        {
            _SortAscending = sortAscending;
        }

        public int Compare(DS_SpellsJSON.DS_SpellData x, DS_SpellsJSON.DS_SpellData y)
        {
            // Nulls sort before any spell when ascending; the direction flip moves them to the end
            // when descending.
            if (x == null && y == null) 
                return 0;
            if (x == null) 
                return _ApplySortDirection(-1);
            if (y == null)
                return _ApplySortDirection(1);

            return _ApplySortDirection(_SortByName(x, y));
        }

        private int _SortByName(DS_SpellsJSON.DS_SpellData x, DS_SpellsJSON.DS_SpellData y)
        {
            // Uses string.CompareTo, which compares using the current culture; x.Name must be
            // non-null, or this throws.
            int result = x.Name.CompareTo(y.Name);
            if (result != 0) { return result; }
            return x.Name.CompareTo(y.Name);
        }

        private int _ApplySortDirection(int result)
        {
            // Descending negates the result, so a name that sorts first ascending (-1) sorts last
            // descending (1).
            return _SortAscending ? result : result * -1;
        }
    }

}
