using System;
using System.Collections.Generic;

namespace SellaTro.Data
{
    //**** Lookup Data Store: named values shown by the lookup component
    [Serializable]
    public class DS_LookupJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        [Serializable]
        public class DS_LookupData
        {
            public string Name;
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
        }

        public List<DS_LookupData> LookupData = new List<DS_LookupData>();

        /// <summary>
        /// Empty: entries are found by walking the list by Name (DS_LookupList.GetLookup).
        /// </summary>
        public void RebuildLookup()
        {
        }
    }
}
