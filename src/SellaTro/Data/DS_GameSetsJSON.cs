using System;
using System.Collections.Generic;

namespace SellaTro.Data
{
    [Serializable]
    public class DS_GameSetsJSON : I_JSONable
    {
        [Serializable]
        public class DS_GameSetData : BC_DataItemJSON
        {
            /// <summary>
            /// A fresh GUID is assigned in the constructor, but JsonUtility overwrites it with the
            /// stored ID on load.
            /// </summary>
            public string ID = null; // Unique identifier for a game set
            public string Name = null; // Display name of the game set
            public string FriendlyID = null;
            public int FriendlyNo = 1;
            public bool HasDuplicate = false;
            public string SetType = null;
            public string Key = null;  // A value that can be used to lock engine proint.
            public string PatchBundleID = null;

            public DS_GameSetData() : base()
            {
                ID = Guid.NewGuid().ToString();
                Name = "";
                SetType = "Campaign";
            }

        }

        // Serialized
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        public List<DS_GameSetData> GameSetData = new List<DS_GameSetData>();

        // Non serialized
        public Dictionary<string, int> LookupID = new Dictionary<string, int>();

        /// <summary>
        /// Will be called after LoadJSON.
        /// </summary>
        public void RebuildLookup()
        {
            // Add throws if two game sets share an ID.
            this.LookupID.Clear();
            for (int i = 0; i < this.GameSetData.Count; i++)
                this.LookupID.Add(this.GameSetData[i].ID, i);
        }

    }
}
