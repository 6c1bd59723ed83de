/*
 * Stores subclass rows, each tied to a parent class by ClassName, and indexes them by a
 * Search_DoubleString key built from the class name and the subclass name. RebuildLookup must run
 * after SubClassData is loaded, and it maps each key to the row's list position.
 */
using System;
using System.Collections.Generic;
using SellaTro.Data;
using UnityEngine;
using static SellaTro.CS_GlobalCollections;

/*************
 * Nonagon Prototype
 * SubClass Data Store
 * Ver 0.001   2023-11-30    Creation of File / Classes
 *************/

namespace SellaTro.Data
{
    //**** SubClass Data Store
    [Serializable()]
    public class DS_SubClassesJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        /// <summary>
        /// Created without a comparer, so key matching relies on Search_DoubleString's own equality
        /// rather than the case-insensitive comparer that the string-keyed stores use.
        /// </summary>
        public Dictionary<Search_DoubleString, int> LookUpClass;

        [Serializable]
        public class DS_SubClassData
        {
            public string ClassName;
            public string SubClassName;
            public string SubClassType;
            public string SourceID;
            [TextArea(2, 10)]
            public string Description;
            [TextArea(1, 10)]
            public string ActionScript;

            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
        }

        public List<DS_SubClassData> SubClassData;

        public void RebuildLookup()
        {
            if (LookUpClass == null)
                LookUpClass = new Dictionary<Search_DoubleString, int>();
            else
                LookUpClass.Clear();

            for (int i = 0; i < SubClassData.Count; i++)
                LookUpClass.Add(new Search_DoubleString { String1 = SubClassData[i].ClassName, String2 = SubClassData[i].SubClassName }, i);
        }
    }
}
