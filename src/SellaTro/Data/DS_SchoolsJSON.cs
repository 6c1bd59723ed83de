/*
 * Holds magic school rows under a shared data header; each row has a name, source, description, a
 * list of class names and an action script. RebuildLookup builds no index, so rows are found by
 * scanning SchoolsData.
 */
using System;
using System.Collections.Generic;
using SellaTro.Data;
using UnityEngine;

/*************
 * Nonagon Prototype
 * Schools Data Store
 * Ver 0.001   2023-12-13    Creation of File / Classes
 *************/

namespace SellaTro.Data
{
    //**** Schools Data Store

    [Serializable()]
    public class DS_SchoolsJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        [Serializable]

        public class DS_SchoolsData
        {
            public string Name;
            public string SourceID;
            [TextArea(2, 10)]
            public string Description;
            /// <summary>
            /// Starts empty rather than null, so a new school can take class names straight away.
            /// </summary>
            public List<string> Classes = new List<string>();
            [TextArea(1, 10)]
            public string ActionScript;

            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
        }

        public List<DS_SchoolsData> SchoolsData;

        public void RebuildLookup()
        {
        }
    }
}
