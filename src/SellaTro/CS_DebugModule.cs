using UnityEngine;

namespace SellaTro {
    public class CS_DebugModule : MonoBehaviour {
        /// <summary>
        /// Always logs to the Unity console. A popup is shown only when asked for: a persistent
        /// information box, or a footer message that closes after 5 when auto-close is set.
        /// </summary>
        static void DisplayMessage(string _Message, string _LogEntry, bool _DisplayPopUp, bool _PopUpAutoClose) {
            UnityEngine.Debug.Log(_Message);
            if (_DisplayPopUp && _PopUpAutoClose == false) {
                CS_DialogModule.DialogController.DisplayInformationBox(_LogEntry, 0f);
            } else if (_DisplayPopUp && _PopUpAutoClose == true) {
                CS_DialogModule.DialogController.DisplayFooterMessage(_LogEntry, 5, false);
            }
        }

        static void DisplayWarning(string _Message, string _LogEntry, bool _DisplayPopUp, bool _PopUpAutoClose) {
            UnityEngine.Debug.LogWarning(_Message);
            if (_DisplayPopUp && _PopUpAutoClose == false) {
                CS_DialogModule.DialogController.DisplayInformationBox(_LogEntry, 0f);
            } else if (_DisplayPopUp && _PopUpAutoClose == true) {
                CS_DialogModule.DialogController.DisplayFooterMessage(_LogEntry, 5, false);
            }
        }

        static void DisplayError(string _Message, string _LogEntry, bool _DisplayPopUp, bool _PopUpAutoClose) {
            UnityEngine.Debug.LogError(_Message);
            if (_DisplayPopUp && _PopUpAutoClose == false) {
                CS_DialogModule.DialogController.DisplayInformationBox(_LogEntry, 0f);
            } else if (_DisplayPopUp && _PopUpAutoClose == true) {
                CS_DialogModule.DialogController.DisplayFooterMessage(_LogEntry, 5, false);
            }
        }

        /// <summary>
        ///     Call the output for debug log / error / warning.
        /// </summary>
        /// <param name="_LogEntry">The log entry to add...</param>
        /// <param name="_DisplayPopUp">Enables a display popup message to show?</param>
        /// <param name="_PopUpAutoClose">Has a timer before it closes?</param>
        public static void Debug(string _LogEntry, bool _DisplayPopUp = false, bool _PopUpAutoClose = false) {
            Color _OutputColour = Color.black;
            // Each channel of the colour is scaled to 0..255 and written as two hex digits for a
            // rich-text colour tag. Black gives 000000. The popup receives the untagged entry, not
            // this tagged message.
            string _Message = string.Format("<color=#{0:X2}{1:X2}{2:X2}><b>(DEBUG) {3}</b></color>", (byte)(_OutputColour.r * 255f), (byte)(_OutputColour.g * 255f), (byte)(_OutputColour.b * 255f), _LogEntry);
            DisplayMessage(_Message, _LogEntry, _DisplayPopUp, _PopUpAutoClose);
        }

        /// <summary>
        ///     Call the output for debug info.
        /// </summary>
        /// <param name="_LogEntry">The log entry to add...</param>
        /// <param name="_DisplayPopUp">Enables a display popup message to show?</param>
        /// <param name="_PopUpAutoClose">Has a timer before it closes?</param>
        public static void Info(string _LogEntry, bool _DisplayPopUp = false, bool _PopUpAutoClose = false) {
            Color _OutputColour = Color.grey;
            // Color.grey has channels of 0.5, and 127.5 truncates to 127, so the tag becomes
            // 7F7F7F.
            string _Message = string.Format("<color=#{0:X2}{1:X2}{2:X2}><b><i>(INFO) {3}</i></b></color>", (byte)(_OutputColour.r * 255f), (byte)(_OutputColour.g * 255f), (byte)(_OutputColour.b * 255f), _LogEntry);
            DisplayMessage(_Message, _LogEntry, _DisplayPopUp, _PopUpAutoClose);
        }

        /// <summary>
        ///     Call the output for debug network info.
        /// </summary>
        /// <param name="_LogEntry">The log entry to add...</param>
        /// <param name="_DisplayPopUp">Enables a display popup message to show?</param>
        /// <param name="_PopUpAutoClose">Has a timer before it closes?</param>
        public static void NetworkInfo(string _LogEntry, bool _DisplayPopUp = false, bool _PopUpAutoClose = false) {
            Color _OutputColour = Color.blue;
            string _Message = string.Format("<color=#{0:X2}{1:X2}{2:X2}><b><i>(NET INFO) {3}</i></b></color>", (byte)(_OutputColour.r * 255f), (byte)(_OutputColour.g * 255f), (byte)(_OutputColour.b * 255f), _LogEntry);
            DisplayMessage(_Message, _LogEntry, _DisplayPopUp, _PopUpAutoClose);
        }

        /// <summary>
        ///     Call the output for debug network item.
        /// </summary>
        /// <param name="_LogEntry">The log entry to add...</param>
        /// <param name="_DisplayPopUp">Enables a display popup message to show?</param>
        /// <param name="_PopUpAutoClose">Has a timer before it closes?</param>
        public static void NetworkListItem(string _LogEntry, bool _DisplayPopUp = false, bool _PopUpAutoClose = false) {
            Color _OutputColour = Color.blue;
            string _Message = string.Format("<color=#{0:X2}{1:X2}{2:X2}><i>(NET LIST) >> {3}</i></color>", (byte)(_OutputColour.r * 255f), (byte)(_OutputColour.g * 255f), (byte)(_OutputColour.b * 255f), _LogEntry);
            DisplayMessage(_Message, _LogEntry, _DisplayPopUp, _PopUpAutoClose);
        }

        /// <summary>
        ///     Call the output for debug info.
        /// </summary>
        /// <param name="_LogEntry">The log entry to add...</param>
        /// <param name="_DisplayPopUp">Enables a display popup message to show?</param>
        /// <param name="_PopUpAutoClose">Has a timer before it closes?</param>
        public static void ListItem(string _LogEntry, bool _DisplayPopUp = false, bool _PopUpAutoClose = false) {
            Color _OutputColour = Color.grey;
            string _Message = string.Format("<color=#{0:X2}{1:X2}{2:X2}><i>(LIST) >> {3}</i></color>", (byte)(_OutputColour.r * 255f), (byte)(_OutputColour.g * 255f), (byte)(_OutputColour.b * 255f), _LogEntry);
            DisplayMessage(_Message, _LogEntry, _DisplayPopUp, _PopUpAutoClose);
        }

        /// <summary>
        ///     Call the output for debug important message.
        /// </summary>
        /// <param name="_LogEntry">The log entry to add...</param>
        /// <param name="_DisplayPopUp">Enables a display popup message to show?</param>
        /// <param name="_PopUpAutoClose">Has a timer before it closes?</param>
        public static void Important(string _LogEntry, bool _DisplayPopUp = false, bool _PopUpAutoClose = false) {
            Color _OutputColour = Color.grey;
            string _Message = string.Format("<color=#{0:X2}{1:X2}{2:X2}><b>(IMPORTANT) ----------: {3}</b></color>", (byte)(_OutputColour.r * 255f), (byte)(_OutputColour.g * 255f), (byte)(_OutputColour.b * 255f), _LogEntry);
            DisplayMessage(_Message, _LogEntry, _DisplayPopUp, _PopUpAutoClose);
        }

        /// <summary>
        ///     Call the output for debug heading.
        /// </summary>
        /// <param name="_LogEntry">The log entry to add...</param>
        /// <param name="_DisplayPopUp">Enables a display popup message to show?</param>
        /// <param name="_PopUpAutoClose">Has a timer before it closes?</param>
        public static void Heading(string _LogEntry, bool _DisplayPopUp = false, bool _PopUpAutoClose = false) {
            Color _OutputColour = Color.grey;
            // Only the console text is upper-cased. The popup keeps the entry as it was passed in.
            string _Message = string.Format("<color=#{0:X2}{1:X2}{2:X2}><b>(HEADING) ---\\/\\/\\/\\/---{3}</b></color>", (byte)(_OutputColour.r * 255f), (byte)(_OutputColour.g * 255f), (byte)(_OutputColour.b * 255f), _LogEntry.ToUpper());
            DisplayMessage(_Message, _LogEntry, _DisplayPopUp, _PopUpAutoClose);
        }

        /// <summary>
        ///     Call the output for debug heading end.
        /// </summary>
        /// <param name="_LogEntry">The log entry to add...</param>
        /// <param name="_DisplayPopUp">Enables a display popup message to show?</param>
        /// <param name="_PopUpAutoClose">Has a timer before it closes?</param>
        public static void HeadingEnd(string _LogEntry, bool _DisplayPopUp = false, bool _PopUpAutoClose = false) {
            Color _OutputColour = Color.grey;
            string _Message = string.Format("<color=#{0:X2}{1:X2}{2:X2}><b>(HEADING-END) ---\\/\\/\\/\\/---{3}</b></color>", (byte)(_OutputColour.r * 255f), (byte)(_OutputColour.g * 255f), (byte)(_OutputColour.b * 255f), _LogEntry.ToUpper());
            DisplayMessage(_Message, _LogEntry, _DisplayPopUp, _PopUpAutoClose);
        }

        /// <summary>
        ///     Call the output for debug warnings.
        /// </summary>
        /// <param name="_LogEntry">The log entry to add...</param>
        /// <param name="_DisplayPopUp">Enables a display popup message to show?</param>
        /// <param name="_PopUpAutoClose">Has a timer before it closes?</param>
        public static void Warning(string _LogEntry, bool _DisplayPopUp = false, bool _PopUpAutoClose = false) {
            // Warnings go through the warning path, so they log with Unity's warning level.
            Color _OutputColour = Color.magenta;
            string _Message = string.Format("<color=#{0:X2}{1:X2}{2:X2}><b>(WARNING) {3}</b></color>", (byte)(_OutputColour.r * 255f), (byte)(_OutputColour.g * 255f), (byte)(_OutputColour.b * 255f), _LogEntry);
            DisplayWarning(_Message, _LogEntry, _DisplayPopUp, _PopUpAutoClose);
        }

        /// <summary>
        ///     Call the output for debug error.
        /// </summary>
        /// <param name="_LogEntry">The log entry to add...</param>
        /// <param name="_DisplayPopUp">Enables a display popup message to show?</param>
        /// <param name="_PopUpAutoClose">Has a timer before it closes?</param>
    public static void Error(string _LogEntry, bool _DisplayPopUp = false, bool _PopUpAutoClose = false) {
            Color _OutputColour = Color.red;
            string _Message = string.Format("<color=#{0:X2}{1:X2}{2:X2}><b>(ERROR) {3}</b></color>", (byte)(_OutputColour.r * 255f), (byte)(_OutputColour.g * 255f), (byte)(_OutputColour.b * 255f), _LogEntry);
            DisplayError(_Message, _LogEntry, _DisplayPopUp, _PopUpAutoClose);
        }

        /// <summary>
        ///     Call the output for debug special check.
        /// </summary>
        /// <param name="_LogEntry">The log entry to add...</param>
        /// <param name="_DisplayPopUp">Enables a display popup message to show?</param>
        /// <param name="_PopUpAutoClose">Has a timer before it closes?</param>
        public static void SpecialCheck(string _LogEntry, bool _DisplayPopUp = false, bool _PopUpAutoClose = false) {
            Color _OutputColour = Color.grey;
            string _Message = string.Format("<color=#{0:X2}{1:X2}{2:X2}><b>(SPECIALCHECK) ----------: {3}</b></color>", (byte)(_OutputColour.r * 255f), (byte)(_OutputColour.g * 255f), (byte)(_OutputColour.b * 255f), _LogEntry);
            DisplayMessage(_Message, _LogEntry, _DisplayPopUp, _PopUpAutoClose);
        }
    }
}
