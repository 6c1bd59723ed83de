/*
 * Loads, saves and looks up action script entries held in a JSON-backed Unity asset. LoadJSON
 * hands the shared _LoadJSON a callback that sorts the scripts by name, and SaveJSON stamps the
 * header before writing. Both getters turn a key into a list index through lookup dictionaries,
 * which they reach through the global data instance rather than through this object.
 */
using System;
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Action Scripts File", menuName = "N3/Local Data/ActionScripts")]
    public class DS_ActionScriptsList : BC_JSONLists
    {
        /// <summary>
        /// The new modifier hides a same-named member of BC_JSONLists, so code that holds the base
        /// type does not see this field.
        /// </summary>
        new public DS_ActionScriptsJSON ActionScriptsJSON = new();

        public override void LoadJSON()
        {
            this._LoadJSON<DS_ActionScriptsJSON>(ref ActionScriptsJSON, () =>
            {
                ActionScriptsJSON.ActionScriptsData.Sort((x, y) => String.Compare(x.Name, y.Name));
            });
        }

        public override void SaveJSON()
        {
            ActionScriptsJSON.DataHeader.SetAmendedAt();
            this._SaveJSON<DS_ActionScriptsJSON>(ref ActionScriptsJSON);
        }

        public DS_ActionScriptsJSON.DS_ActionScriptsData GetActionScriptName(string _ScriptName)
        {
            // A name missing from the lookup returns null. A name that is found gives an index
            // into ActionScriptsData, so the lookup has to match the list's current order.
            if (CS_GlobalData.GlobalDataInstance.ActionScriptsData.ActionScriptsJSON.LookUpActionScriptName.ContainsKey(_ScriptName))
                return CS_GlobalData.GlobalDataInstance.ActionScriptsData.ActionScriptsJSON.ActionScriptsData[CS_GlobalData.GlobalDataInstance.ActionScriptsData.ActionScriptsJSON.LookUpActionScriptName[_ScriptName]];
            else
                return null;
        }

        public DS_ActionScriptsJSON.DS_ActionScriptsData GetActionScriptID(string _ScriptID)
        {
            if (CS_GlobalData.GlobalDataInstance.ActionScriptsData.ActionScriptsJSON.LookUpActionScriptID.ContainsKey(_ScriptID))
                return CS_GlobalData.GlobalDataInstance.ActionScriptsData.ActionScriptsJSON.ActionScriptsData[CS_GlobalData.GlobalDataInstance.ActionScriptsData.ActionScriptsJSON.LookUpActionScriptID[_ScriptID]];
            else
                return null;
        }

    }
}
