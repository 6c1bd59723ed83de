using System;
using System.Collections.Generic;

namespace SellaTro.Data
{
    [Serializable]
    public class DS_ManualJSON : I_JSONable
    {
        [Serializable]
        public class DS_ManualData : BC_DataItemJSON
        {
            public string ID = null; // Unique identifier for a manual
            public string Manual = null; // Display name of the manual
            /// <summary>
            /// Key is carried as plain data; nothing here reads it.
            /// </summary>
            public string Key = null;  // A value that can be used to lock engine proint.
            public List<DS_ManualLine> Lines = null;

            public DS_ManualData() : base()
            {
                ID = Guid.NewGuid().ToString();
                Manual = "";
                Lines = new List<DS_ManualLine>();
            }

        }

        [Serializable]
        public class DS_ManualLine
        {
            public string Line;
            public string ArgOne;
            public string ArgTwo;
        }

        // Serialized
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        public List<DS_ManualData> ManualData = new List<DS_ManualData>();

        // Non serialized
        public Dictionary<string, int> LookupID = new Dictionary<string, int>();

        /// <summary>
        /// Will be called after LoadJSON.
        /// </summary>
        public void RebuildLookup()
        {
            this.LookupID.Clear();
            // Add throws if two manuals share an ID.
            for (int i = 0; i < this.ManualData.Count; i++)
                this.LookupID.Add(this.ManualData[i].ID, i);
        }

    }
}
