/*
 * Runs a reusable panel for creating a Game Set, Character, NPC or Campaign entry that has a name,
 * an ID and notes. GetNewEntry relabels the three fields for the chosen type and stores the return
 * and cancel callbacks in fields. On its first call only, it also wires the buttons. While the ID
 * field is not interactable, editing the name also rebuilds the ID from the name's allowed
 * characters, and the override button unlocks the ID for manual typing. Save takes the next
 * counter for the entry type from global data, saves that data, appends the counter to the ID and
 * passes ID, name and notes to the return callback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_AddNewWithID : MonoBehaviour
    {
        #region Variables
        [Header("Add New Components")]
        [SerializeField] private TextMeshProUGUI                        Title                       = null;
        [SerializeField] private CS_EditWithButton                      NewName                     = null;
        [SerializeField] private CS_EditWithButton                      NewID                       = null;
        [SerializeField] private CS_EditWithButton                      NewNotes                    = null;
        [SerializeField] private Button                                 OverrideIDButton            = null;
        [SerializeField] private Button                                 SaveButton                  = null;
        [SerializeField] private Button                                 CancelButton                = null;
        [SerializeField] private Button                                 CloseButton                 = null;

        /// <summary>
        /// The listeners read ReturnAction, CancelAction and EntryType from these fields rather
        /// than from GetNewEntry's parameters, so each later call retargets the listeners that were
        /// wired on the first call.
        /// </summary>
        private UnityAction<string, string, string>                     ReturnAction                = null;
        private UnityAction                                             CancelAction                = null;
        private ENUM_EntryType                                          EntryType;
        /// <summary>
        /// Guards the one-time wiring in GetNewEntry; without it each call would add another set of
        /// listeners, and one click would run every handler several times.
        /// </summary>
        private bool                                                    ListenersAdded              = false;

        /// <summary>
        /// An ID keeps only characters that pass ValidIDChars.ContainsIgnoreCase; anything absent
        /// from this string, such as a space or a hyphen, is dropped.
        /// </summary>
        private string                                                  ValidIDChars                = "0123456789abcdefghijklmnopqrstuvwxyz";
        private string                                                  ValidNameChars;

        public enum ENUM_EntryType { GameSet, Character, NPC, Campaign }
        #endregion

        #region Unity Startup Functions
        private void Start()
        {
            // Names also allow space, hyphen and underscore. The name listener reads this value
            // when a click arrives, so it depends on Start having run by then.
            ValidNameChars                                              = $"{ValidIDChars} -_";
        }

        /// <summary>
        /// Listeners are added to the buttons on the first call only; later calls on the same
        /// instance update the title, entry type and actions.
        /// </summary>
        public void GetNewEntry(string _Title, ENUM_EntryType _EntryType, UnityAction<string, string, string> _ReturnAction, UnityAction _CancelAction)
        {
            ReturnAction                                                = _ReturnAction;
            CancelAction                                                = _CancelAction;
            EntryType                                                   = _EntryType;

            Title.text                                                  = _Title;
            // Each entry starts by calling SetEnabled(false, true) on the ID field; the name
            // listener generates the ID only while the ID button is not interactable.
            NewID.SetEnabled(false, true);

            // Only the field labels differ per type; an EntryType outside these four leaves the
            // previous labels in place.
            switch (_EntryType)
            {
                case ENUM_EntryType.GameSet:
                    NewID.SetTitleText("Game Set ID:");
                    NewName.SetTitleText("Game Set Name:");
                    NewNotes.SetTitleText("Game Set Description:");
                    break;
                case ENUM_EntryType.Character:
                    NewID.SetTitleText("Character ID:");
                    NewName.SetTitleText("Character Name:");
                    NewNotes.SetTitleText("Character Roleplay Notes");
                    break;
                case ENUM_EntryType.NPC:
                    NewID.SetTitleText("NPC ID:");
                    NewName.SetTitleText("NPC Name:");
                    NewNotes.SetTitleText("NPC Roleplay Notes");
                    break;
                case ENUM_EntryType.Campaign:
                    NewID.SetTitleText("Campaign ID:");
                    NewName.SetTitleText("Campaign Name:");
                    NewNotes.SetTitleText("Campaign Description");
                    break;
            }

            if (ListenersAdded)
                return;
            ListenersAdded                                              = true;

            // Name edit opens a modal input prefilled with the current name, and Update filters
            // the typed text before storing it.
            NewName.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails _ModalPanelDetails                    = new ModalPanelDetails("Change Name", NewName.GetDisplayText());
                _ModalPanelDetails.Button1Details                       = new EventButtonDetails("Cancel", delegate { });
                _ModalPanelDetails.Button2Details                       = new EventButtonDetails("Update", delegate { }, delegate (string x)
                {
                    System.Text.StringBuilder   _NewIDString            = new System.Text.StringBuilder();

                    // The ID follows the name only while the ID field is locked. For example,
                    // typing "sir bob-1" gives the ID "sirbob1" and the name "sir bob-1".
                    if (!NewID.InputFieldButton.interactable)
                    {
                        for (int i = 0; i < x.Length; i++)
                            if (ValidIDChars.ContainsIgnoreCase(x[i].ToString()))
                                _NewIDString.Append(x[i]);

                        NewID.AssignValues(_NewIDString.ToString().Trim());
                        // Clearing lets the same builder collect the name; without it the name
                        // would start with the ID characters.
                        _NewIDString.Clear();
                    }

                    for (int i = 0; i < x.Length; i++)
                        if (ValidNameChars.ContainsIgnoreCase(x[i].ToString()))
                            _NewIDString.Append(x[i]);

                    // Trim runs after filtering and removes the leading or trailing spaces that
                    // the name filter keeps, so " sir bob " becomes "sir bob".
                    NewName.AssignValues(_NewIDString.ToString().Trim());
                });
                CS_DialogModule.DialogController.GetInput(_ModalPanelDetails, true);
            });

            // Manual ID edit is reachable only once the ID button is interactable, and the typed
            // text goes through the same ID filter.
            NewID.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails _ModalPanelDetails                    = new ModalPanelDetails("Manually Change ID", NewID.GetDisplayText());
                _ModalPanelDetails.Button1Details                       = new EventButtonDetails("Cancel", delegate { });
                _ModalPanelDetails.Button2Details                       = new EventButtonDetails("Update", delegate { }, delegate (string x)
                {
                    System.Text.StringBuilder   _NewIDString            = new System.Text.StringBuilder();

                    for (int i = 0; i < x.Length; i++)
                        if (ValidIDChars.ContainsIgnoreCase(x[i].ToString()))
                            _NewIDString.Append(x[i]);

                    NewID.AssignValues(_NewIDString.ToString().Trim());
                });
                CS_DialogModule.DialogController.GetInput(_ModalPanelDetails, true);
            });

            NewNotes.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails _ModalPanelDetails                    = new ModalPanelDetails("Change Notes", NewNotes.GetDisplayText());
                _ModalPanelDetails.Button1Details                       = new EventButtonDetails("Cancel", delegate { });
                _ModalPanelDetails.Button2Details                       = new EventButtonDetails("Update", delegate { }, delegate (string x)
                {
                    // Notes are kept as typed apart from Trim, and the input opens as multi-line.
                    NewNotes.AssignValues(x.Trim());
                });
                CS_DialogModule.DialogController.GetInput(_ModalPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // Unlocking asks for confirmation first, while locking again happens at once; both
            // paths call SetEnabled with the negated current interactable state.
            OverrideIDButton.onClick.AddListener(delegate
            {
                if (!NewID.InputFieldButton.interactable)
                {
                    ModalPanelDetails _ModalPanelDetails                    = new ModalPanelDetails("Override ID", "Do you want to override and manually change the Filename ID?");
                    _ModalPanelDetails.Button1Details                       = new EventButtonDetails("Override", delegate
                    {
                        NewID.SetEnabled(!NewID.InputFieldButton.interactable, true);
                    });
                    _ModalPanelDetails.Button2Details                       = new EventButtonDetails("Cancel", delegate { });
                    CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails, true);
                }
                else
                    NewID.SetEnabled(!NewID.InputFieldButton.interactable, true);
            });

            // The per-type counter is incremented and its JSON saved before ReturnAction runs, so
            // each Save click uses up one counter value.
            SaveButton.onClick.AddListener(delegate
            {
                uint _IncrementalID;

                switch (EntryType)
                {
                    case ENUM_EntryType.GameSet:
                        Data.DS_GameSetsJSON    _GameSetsJSON           = CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON;
                        // Pre-increment: a stored NextGameSetID of 4 gives this entry 5 and leaves
                        // 5 stored. The three branches below work the same way on the single game
                        // set's counters.
                        _IncrementalID                                  = ++_GameSetsJSON.NextGameSetID;
                        CS_GlobalData.GlobalDataInstance.GameSetsData.SaveJSON();
                        break;
                    case ENUM_EntryType.Character:
                        Data.DS_GameSetSingleJSON _GameSetCharactersJSON = CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON;
                        _IncrementalID                                  = ++_GameSetCharactersJSON.NextCharacterID;
                        CS_GlobalData.GlobalDataInstance.GameSetSingleData.SaveJSON();
                        break;
                    case ENUM_EntryType.NPC:
                        Data.DS_GameSetSingleJSON _GameSetNPCsJSON      = CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON;
                        _IncrementalID                                  = ++_GameSetNPCsJSON.NextNPCID;
                        CS_GlobalData.GlobalDataInstance.GameSetSingleData.SaveJSON();
                        break;
                    case ENUM_EntryType.Campaign:
                        Data.DS_GameSetSingleJSON _GameSetCampaignsJSON = CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON;
                        _IncrementalID                                  = ++_GameSetCampaignsJSON.NextCampaignID;
                        CS_GlobalData.GlobalDataInstance.GameSetSingleData.SaveJSON();
                        break;
                    default:
                        // Only an EntryType outside the four named values reaches here, and the
                        // suffix is then 000000.
                        _IncrementalID                                  = 0;
                        break;
                }

                // Appends the counter as six zero-padded digits, so ID "sirbob" with counter 42
                // becomes "sirbob_000042"; values past 999999 print in full.
                NewID.AssignValues($"{NewID.GetDisplayText()}_{_IncrementalID.ToString("000000")}");
                // The values are read back from the fields' display text, so the return callback
                // receives the suffixed ID.
                ReturnAction?.Invoke(NewID.GetDisplayText(), NewName.GetDisplayText(), NewNotes.GetDisplayText());
            });

            // Cancel and Close both run the same CancelAction, and neither hides the panel in this
            // code.
            CancelButton.onClick.AddListener(delegate
            {
                CancelAction?.Invoke();
            });

            CloseButton.onClick.AddListener(delegate
            {
                CancelAction?.Invoke();
            });
        }
        #endregion
    }
}
