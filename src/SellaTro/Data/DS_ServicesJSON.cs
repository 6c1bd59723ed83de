/*
 * Stores services as categories, each holding a list of priced service items with a CS_Cost and an
 * action script, under a shared data header. RebuildLookup builds no index, so items are reached
 * by walking ServiceData and then each category's ServiceItem list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/*************
 * Nonagon Prototype
 * Services Data Store
 * Ver 0.001   2023-12-11    Creation of File / Classes
 *************/

namespace SellaTro.Data
{
    //**** Services Data Store
    [Serializable()]
    public class DS_ServicesJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        [Serializable]
        public class DS_ServiceData
        {
            public string Category;
            public string SourceID;
            [TextArea(1, 10)]
            public string Description;
            public List<DS_ServiceDataItemData> ServiceItem = new List<DS_ServiceDataItemData>();
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
        }
        [Serializable]
        public class DS_ServiceDataItemData
        {
            public string Name;
            public string SourceID;
            /// <summary>
            /// Multiline(4) gives a fixed four-line box in the Inspector, unlike the scrolling
            /// TextArea used on the category description.
            /// </summary>
            [Multiline(4)]
            public string Description;
            public CS_Cost Cost;
            [TextArea(1, 10)]
            public string ActionScript;
        }

        public List<DS_ServiceData> ServiceData;

        public void RebuildLookup()
        {
        }
    }
}
