using SellaTro.Data;
using SellaTro.Utilities;
using SellaTro.Utilities.FileIO;
using System;
using UnityEngine;
// The main thread for the action script parser.
// Call a public function to start the root from within as many threads as you want at once.

namespace SellaTro
{
    public class CS_GlobalActionScripts : MonoBehaviour
    {
        public static CS_GlobalActionScripts GlobalActionScriptsInstance;

        // Start of Action Script operators.
        const string __CMD_INT__ = "<INT>";

        const string __CMD_BOOL__ = "<BOOL>";

        const string __CMD_STRING__ = "<STRING>";

        const string __CMD_ADDABILTYMOD__ = "<ADDABILTYMOD>";

        const string __CMD_ADDSTATMOD__ = "<ADDSTATMOD>";

        const string __CMD_ADDSKILLMOD__ = "<ADDSKILLMOD>";

        const string __CMD_SWITCH__ = "<SWITCH>";
        const string __CMD_SWITCHEND__ = "<SWITCH-END>";
        const string __CMD_CASE__ = "<CASE>";

        const string __CMD_SELECT__ = "<SELECT>";
        const string __CMD_SELECTEND__ = "<SELECT-END>";

        const string __CMD_CHOOSE__ = "<CHOOSE>";
        const string __CMD_CHOOSEEND__ = "<CHOOSE-END>";

        const string __CMD_DRAWROLL__ = "<DRAWROLL>";
        const string __CMD_TAKENRPT__ = "<TAKENRPT>";
        // End of Action Script operators.

        void Awake()
        {
            // Keeps one instance per scene load; a later copy destroys its whole GameObject, not
            // just this component.
            if (GlobalActionScriptsInstance == null)
                GlobalActionScriptsInstance = this;
            else if (GlobalActionScriptsInstance != this)
                Destroy(gameObject);
        }

        /// <summary>
        /// Runs only the first Script found with a matching ScriptID.
        /// </summary>
        /// <param name="_ScriptID"></param>
        public void RunScriptByID(string _ScriptID)
        {
            // Throws if GlobalDataInstance has not been assigned yet, so this must not be called
            // before that object's own setup has run.
            DS_ActionScriptsJSON.DS_ActionScriptsData SO = CS_GlobalData.GlobalDataInstance.ActionScriptsData.GetActionScriptID(_ScriptID);

            // An unmatched ID does nothing and logs nothing.
            if (SO != null)
                RunScript(SO.ActionScript);
        }

        /// <summary>
        /// Runs a compressed script.
        /// Use a script selection to send _ScriptToExecute to this function.
        /// </summary>
        /// <param name="_ScriptToExecute"></param>
        void RunScript(string _ScriptToExecute)
        {
            // Split the string up based on these universal dilimeters.
            // \n = script read next line, tabs become spaces.
            // | = end of _FunctionToCall.
            string[] NewScriptLine = GetDecompressedActionScript(_ScriptToExecute).Replace("\t", "  ")
                .Split('\n');

            // Reused for each line; it holds only the split of the current line.
            string[] NewFunctCall;

            // One of these lines is one full script call.
            foreach (string S in NewScriptLine) 
            {
                // Pipe-separated parts run left to right in the order written; an empty part (from
                // a trailing or doubled pipe) falls through to the switch and is logged as
                // unknown.
                NewFunctCall = S.Split('|');

                CS_DebugModule.Debug("                    -- SCRIPT START --");

                // Go through all of the lines of 1 single script call.
                foreach (string SL in NewFunctCall)
                    CallCorrectFunction(SL);

                CS_DebugModule.Debug("                   -- SCRIPT FINISH --");
            }
        }

        /// <summary>
        /// void CallCorrectFunction(string _FunctionToCall)
        /// Processes a single value or command of a script.
        /// </summary>
        /// <param name="_FunctionToCall"></param>
        void CallCorrectFunction(string _FunctionToCall)
        {
            // String does not start with an operator like "<INT>".
            if (_FunctionToCall.Length > 0 && _FunctionToCall[0] != '<')
                CS_DebugModule.Debug(
                    $"<color=yellow>\"{_FunctionToCall}\" VALUE PROCESSED</color>");
            // Dice Notation processing.
            else if (_FunctionToCall.Length > 4 && _FunctionToCall.Substring(0, 5) == "<DICE")
                CS_DebugModule.Debug($"<color=yellow>\"{_FunctionToCall}\" VALUE PROCESSED</color>");
            else 
            {
                // Check for a command, otherwise return an error.
                switch (_FunctionToCall)
                {
                    case __CMD_ADDABILTYMOD__:
                        CS_DebugModule.Debug("<color=green>ADD ABILITY MOD COMMAND INITIATED</color>");
                        break;
                    case __CMD_ADDSTATMOD__:
                        CS_DebugModule.Debug("<color=green>ADD STAT MOD COMMAND INITIATED</color>");
                        break;
                    case __CMD_ADDSKILLMOD__:
                        CS_DebugModule.Debug("<color=green>ADD SKILL MOD COMMAND INITIATED</color>");
                        break;
                    case __CMD_DRAWROLL__:
                        CS_DebugModule.Debug("<color=green>DRAW & ROLL COMMAND INITIATED</color>");
                        break;
                    case __CMD_TAKENRPT__:
                        CS_DebugModule.Debug("<color=green>TAKEN KEEP ROLLING COMMAND INITIATED</color>");
                        break;
                    // Declared operators without a case here, such as INT, SWITCH or CHOOSE, also
                    // land in this branch.
                    default:
                        CS_DebugModule.Debug($"<color=red>{_FunctionToCall} COMMAND UNKNOWN</color>");
                        break;
                }
            }
        }

        /// <summary>
        /// Produces the packed form that RunScriptByID expects to find stored under a ScriptID.
        /// </summary>
        public string GetCompressedActionScript(string _ActionScript)
        {
            return CS_LoadSaveCompressionModule.CompressString(_ActionScript);
        }

        public string GetDecompressedActionScript(string _ActionScript)
        {
            return CS_LoadSaveCompressionModule.DeCompressString(_ActionScript);
        }
    }
}
