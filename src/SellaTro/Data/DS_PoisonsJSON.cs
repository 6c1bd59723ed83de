/*
 * Describes poisons as serializable data in two levels: categories, each with a data item, a
 * description and a list of individual poisons carrying cost, description, effect, duration and
 * script text. The class only stores values; no field is checked or computed here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Data
{
    [System.Serializable]
    public class DS_PoisonsJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        public Dictionary<string, Vector2Int> LookUpName;
        public List<DS_PoisonData> PoisonData;

        public void RebuildLookup() { }

        [System.Serializable]
        public class DS_PoisonData
        {
            public string Category;
            public string SourceID;
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();

            /// <summary>
            /// TextArea shows this string as a multi-line box in the Unity inspector, from 1 to 10
            /// lines tall.
            /// </summary>
            [TextArea(1, 10)]
            public string Description;
            /// <summary>
            /// Each category begins with an empty poison list, whereas PoisonData stays null until
            /// set.
            /// </summary>
            public List<DS_PoisonDataItemData> PoisonItem = new List<DS_PoisonDataItemData>();       
        }
        [System.Serializable]
        public class DS_PoisonDataItemData
        {
            public string Name;
            public string SourceID;
            public CS_Cost Cost;

            [TextArea(1, 10)]
            public string Description;
            [TextArea(1, 10)]
            public string Effect;
            [TextArea(1, 10)]
            public string Duration;
            [TextArea(1, 10)]
            public string ActionScript;
        }
    }
}
