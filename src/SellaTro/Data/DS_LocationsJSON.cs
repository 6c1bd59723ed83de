using System;
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Data
{
    //**** Locations Data Store
    [Serializable]
    public class DS_LocationsJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        [Serializable]
        public class DS_LocationData
        {
            public string Name;
            public string SourceID;
            [TextArea(2, 10)]
            public string Description;
            /// <summary>
            /// Names of the monsters found at this location.
            /// </summary>
            public List<string> Monsters = new List<string>();
            [TextArea(1, 10)]
            public string ActionScript;

            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
        }

        public List<DS_LocationData> LocationData = new List<DS_LocationData>();

        /// <summary>
        /// Empty: locations are found by walking the list by Name (DS_LocationsList.GetLocation).
        /// </summary>
        public void RebuildLookup()
        {
        }
    }
}
