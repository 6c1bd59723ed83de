/*
 * Holds the list of action script records read from JSON, each with a name, ID, description,
 * script text, raw text, type and a shared data item block. It also keeps two case-insensitive
 * indexes that map a record's name and its ID to its position in the list. RebuildLookup must run
 * after the list is filled or reordered, because the indexes store list positions rather than the
 * records themselves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Data
{
    /*
        Json structure:
            [
                {
                    "Name": "",
                    "ID": "",
                    "Description": "",
                    "ActionScript": "",
                    "ASType": menu,
                    "DataItem": {
                        "Status": menu,
                        "DisplayOrder": #,
                        "Archived": boolean,
                        "ArchivedGameSetID": "",
                        "Custom": boolean,
                    },
                    "Raw": "",
                }
            ]
    */
    [Serializable]
    public class DS_ActionScriptsJSON : I_JSONable
    {
        public Dictionary<string, int> LookUpActionScriptName;
        public Dictionary<string, int> LookUpActionScriptID;

        /// <summary>
        /// Creates or clears both indexes and refills them from ActionScriptsData in list order.
        /// Because Dictionary.Add is used, a null key throws, and so do two names or two IDs that
        /// differ only by letter case; after such a throw the index holds only the entries added
        /// before it.
        /// </summary>
        public void RebuildLookup()
        {
            if (LookUpActionScriptName == null) LookUpActionScriptName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase); else LookUpActionScriptName.Clear();
            for (int i = 0; i < ActionScriptsData.Count; i++) LookUpActionScriptName.Add(ActionScriptsData[i].Name, i);
            if (LookUpActionScriptID == null) LookUpActionScriptID = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase); else LookUpActionScriptID.Clear();
            for (int i = 0; i < ActionScriptsData.Count; i++) LookUpActionScriptID.Add(ActionScriptsData[i].ID, i);
        }

        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        public List<DS_ActionScriptsData> ActionScriptsData;
		
        [Serializable]
        public class DS_ActionScriptsData 
        {
            public string Name;
            public string ID;
            [TextArea(1, 10)]
            public string Description;
            [TextArea(1, 10)]
            public string ActionScript;
            [TextArea(1, 10)]
            public string Raw;
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
            public CS_GlobalCollections.ENUM_ActionScriptType ASType = CS_GlobalCollections.ENUM_ActionScriptType.None;
            /// <summary>
            /// Sets only the name and an empty description. The other strings stay null, while
            /// DataItem and ASType keep their field defaults.
            /// </summary>
            public DS_ActionScriptsData(string _Name) 
            { 
                Name = _Name; Description = "";
            }
        }
    }
}
