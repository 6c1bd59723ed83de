/*
 * Edits one campaign quick audio button in a Unity panel: a coroutine copies the button's name,
 * URL, bundle IDs and pipe-separated Options string into the controls, wires the listeners, and
 * the Save handler writes the controls back into the button. Audio can come from a downloaded
 * bundle, a local file or a remote URL; SetUpDisplay shows the bundle or filename controls that
 * match the chosen source and enables the preview buttons. Bundle choices come from
 * GenerateAvailableBundles, while the item list is rebuilt by the GenerateAvailableBundleItems
 * coroutine, which reads an index TextAsset from the bundle and lists SFX or music entries with
 * their variants. QuickButton and ReturnAction are shared by the open coroutine and every handler,
 * so OpenCampaignQuickAudioPanel must run before any control is used.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using System;
using System.Linq;
using SellaTro.Utilities.FileIO;

namespace SellaTro
{
    /// <summary>
    /// Panel component whose fields are serialized references set in the Unity inspector; every
    /// method reads or writes those controls directly.
    /// </summary>
    public class CS_CampaignQuickAudioButtonPanel : MonoBehaviour
    {
        [SerializeField] TMP_InputField ButtonNameInput = null;
        [SerializeField] CS_DropDownWithButtonNew AudioTypeDropDown = null;
        [SerializeField] CS_DropDownWithButtonNew AudioSourceDropDown = null;
        /// <summary>
        /// Holds the chosen file name or URL; its DB value is what preview plays and what Save
        /// stores in QuickButton.URL.
        /// </summary>
        [SerializeField] CS_EditWithButton FileNameEdit = null;
        [SerializeField] UnityEngine.UI.Toggle LoopToggle = null;
        /// <summary>
        /// Its DB value is the loop gap in whole seconds, read back with GetDBValueInt; its display
        /// text is "None" or "N Seconds".
        /// </summary>
        [SerializeField] CS_EditWithButton LoopGapSecsEdit = null;
        /// <summary>
        /// Volume as a whole percentage, 100 by default; preview divides it by 100, so 80 becomes
        /// 0.8f.
        /// </summary>
        [SerializeField] CS_IncDecControl VolumePercentageButton = null;
        [SerializeField] CS_DropDownWithButtonNew BundleDropDown = null;
        /// <summary>
        /// Item dropdown whose int list carries each row's variant count; only the "with variants"
        /// row has a count above zero.
        /// </summary>
        [SerializeField] CS_DropDownWithButtonNew BundleItemDropDown = null;

        [Header("Preview")]
        [SerializeField] UnityEngine.UI.Button PreviewStartButton = null;
        [SerializeField] UnityEngine.UI.Button PreviewStopButton = null;

        [Header("Save / Cancel")]
        [SerializeField] UnityEngine.UI.Button SaveCampaignQuickAudioPanel = null;
        [SerializeField] UnityEngine.UI.Button CancelCampaignQuickAudioPanel = null;

        /// <summary>
        /// Invoked with true after Save has written the controls into QuickButton, or with false on
        /// Cancel.
        /// </summary>
        UnityAction<bool> ReturnAction;
        /// <summary>
        /// The button being edited; read when the panel opens and written by
        /// SaveQuickButtonAndInvoke.
        /// </summary>
        CS_CampaignQuickControlsQuickAudio.QuickAudioButton QuickButton;

        /// <summary>
        /// Last file name or URL picked through GetFileNameInformation, reset to empty when a pick
        /// fails validation.
        /// </summary>
        string SoundFileName;

        /// <summary>
        /// Coroutine, so it has to be started with StartCoroutine; it yields while the bundle item
        /// list loads, and the controls are only fully set and wired after it finishes.
        /// </summary>
        public IEnumerator OpenCampaignQuickAudioPanel(
            CS_CampaignQuickControlsQuickAudio.QuickAudioButton _QuickButton,
            UnityAction<bool> _Return
        )
        {
            ReturnAction = _Return;
            QuickButton = _QuickButton;

            // Each value here equals its position, and the same holds for the source list below;
            // the saved FILETYPE and FILESRC numbers come from GetIntValueByIndex and are turned
            // back into dropdown indices the same way, so a stored number maps onto the same row.
            AudioTypeDropDown.SetUpDropdown(
                new List<string>() { "SFX", "Music" }, null, null,
                new List<int>() { 0, 1 }                    // 0 = SFX, 1 = Music
            );

            AudioSourceDropDown.SetUpDropdown(
                new List<string>() { "Downloaded UGM Bundle", "Local File (.wav .mp3 .ogg)", "Remote Server File (.wav .mp3 .ogg)" }, null, null,
                new List<int>() { 0, 1, 2 }                    // 0 = Bundle, 1 = Local, 2 = Remote
            );

            // Fills the bundle dropdown with bundles whose ID starts with this prefix; it has to
            // run before the stored BundleID is looked up further down.
            GenerateAvailableBundles("moodpacks");

            // Pull the Global Campaign Audio Info / Options Out
            string _TempOption = "";
            string[] _AllOptions;
            // Options looks like "FILETYPE:0|FILESRC:0|VAR:2|LOOP|GAP:5|VOL:80|"; an empty string
            // becomes one empty entry so GetOption still gets an array to search, and Split keeps
            // the empty element after the final pipe.
            if (string.IsNullOrEmpty(QuickButton.Options))
                _AllOptions = new string[] { "" };
            else if (QuickButton.Options.Contains("|"))
                _AllOptions = QuickButton.Options.Split('|');
            else
                _AllOptions = new string[] { QuickButton.Options };

            ButtonNameInput.text = QuickButton.Name;

            // int.Parse throws FormatException if the stored FILETYPE value is not a whole number;
            // a missing key falls back to SFX.
            if (CS_CampaignPlayerFunctions.GetOption(_AllOptions, "FILETYPE:", ref _TempOption))
                AudioTypeDropDown.DropDownField.value = AudioTypeDropDown.GetIntValueByIndex(int.Parse(_TempOption));
            else
                AudioTypeDropDown.DropDownField.value = 0;

            if (CS_CampaignPlayerFunctions.GetOption(_AllOptions, "FILESRC:", ref _TempOption))
                AudioSourceDropDown.DropDownField.value = AudioSourceDropDown.GetIntValueByIndex(int.Parse(_TempOption));
            else
                AudioSourceDropDown.DropDownField.value = 0;

            // Source 0 is a bundle: the file name is blanked and the bundle and item dropdowns are
            // restored instead.
            if (AudioSourceDropDown.DropDownField.value == 0)
            {
                FileNameEdit.AssignValues("");

                // No stored BundleID selects row 0, the "No Bundle Selected" placeholder added by
                // GenerateAvailableBundles.
                BundleDropDown.DropDownField.value = string.IsNullOrEmpty(QuickButton.BundleID) ? 0 : BundleDropDown.GetIndex(QuickButton.BundleID);

                if (BundleDropDown.DropDownField.value != 0)
                {
                    // Waits for the item list of the chosen bundle to be built, because the loop
                    // below searches that list for the stored item.
                    yield return GenerateAvailableBundleItems(BundleDropDown.GetStringValueByIndex(BundleDropDown.DropDownField.value), "bundleindex");

                    int _NumberOfVariants = 0;
                    // A VAR entry is only written by Save when the "with variants" row was picked;
                    // if it is missing or not a number, the count stays 0.
                    if (CS_CampaignPlayerFunctions.GetOption(_AllOptions, "VAR:", ref _TempOption)) int.TryParse(_TempOption, out _NumberOfVariants);

                    List<string> _StringList = BundleItemDropDown.GetStringList();

                    // The same ID can appear on two rows. For an item "door" with two variants the
                    // list is 0 placeholder, 1 "door (with variants)" with count 2, 2 "door
                    // (variant 1)" with count 0, then rows 3 and 4 for the variant IDs. With VAR:2
                    // the first test matches row 1, and without VAR the second test matches row 2.
                    for (int i = 0; i < _StringList.Count; i++)
                    {
                        if (_NumberOfVariants > 0 && QuickButton.BundleItemID.Equals(_StringList[i], StringComparison.OrdinalIgnoreCase) && BundleItemDropDown.GetIntList()[i] > 0)
                        {
                            BundleItemDropDown.DropDownField.value = i;
                            break;
                        }

                        if (_NumberOfVariants == 0 && QuickButton.BundleItemID.Equals(_StringList[i], StringComparison.OrdinalIgnoreCase) && BundleItemDropDown.GetIntList()[i] == 0)
                        {
                            BundleItemDropDown.DropDownField.value = i;
                            break;
                        }
                    }

                }
                else
                {
                    // With no bundle, the item list is still rebuilt so it holds only its
                    // placeholder row.
                    yield return GenerateAvailableBundleItems("", "bundleindex");
                    BundleItemDropDown.DropDownField.value = 0;
                }
            }
            else
            {
                if (AudioSourceDropDown.DropDownField.value == 1)
                    FileNameEdit.AssignValues(QuickButton.URL);
                else
                    FileNameEdit.AssignValues(QuickButton.URL);

                // File sources do not use the bundle controls, so both go back to their
                // placeholder rows.
                BundleDropDown.DropDownField.value = 0;
                BundleItemDropDown.DropDownField.value = 0;
            }

            // LOOP is a flag with no value; whether the key is present sets the toggle.
            LoopToggle.isOn = CS_CampaignPlayerFunctions.GetOption(_AllOptions, "LOOP", ref _TempOption);

            if (LoopToggle.isOn)
            {
                // The gap is only restored when looping is on; otherwise it shows "None" with DB
                // value "0", the same as an unset gap.
                if (CS_CampaignPlayerFunctions.GetOption(_AllOptions, "GAP:", ref _TempOption))
                    LoopGapSecsEdit.AssignValues(_TempOption + " Seconds", _TempOption);
                else
                    LoopGapSecsEdit.AssignValues("None", "0");
            }
            else
                LoopGapSecsEdit.AssignValues("None", "0");

            // int.Parse throws on a VOL value that is not a whole number; a missing VOL means full
            // volume, 100.
            if (CS_CampaignPlayerFunctions.GetOption(_AllOptions, "VOL:", ref _TempOption))
                VolumePercentageButton.AssignValues(int.Parse(_TempOption));
            else
                VolumePercentageButton.AssignValues(100);

            // Runs once after every control holds its restored value, so visibility and the
            // preview buttons match the loaded state.
            SetUpDisplay();

            // Save and Cancel handlers are cleared first; the other listeners are added on every
            // open and never removed here, so opening the panel again adds a second set of them.
            SaveCampaignQuickAudioPanel.onClick.RemoveAllListeners();
            // Writes the controls into QuickButton before reporting success, so the caller sees
            // the edited values when ReturnAction(true) runs.
            SaveCampaignQuickAudioPanel.onClick.AddListener(() =>
            {
                SaveQuickButtonAndInvoke();
                ReturnAction(true);
            });

            CancelCampaignQuickAudioPanel.onClick.RemoveAllListeners();
            CancelCampaignQuickAudioPanel.onClick.AddListener(() =>
            {
                ReturnAction(false);
            });

            AudioTypeDropDown.DropDownField.onValueChanged.AddListener((_) =>
            {
                SetUpDisplay();
            });

            AudioSourceDropDown.DropDownField.onValueChanged.AddListener((_) =>
            {
                SetUpDisplay();
            });

            // The argument is the new dropdown index; the item list is rebuilt for the bundle ID
            // at that index, and the placeholder row's ID is "", which produces only the
            // placeholder item.
            BundleDropDown.DropDownField.onValueChanged.AddListener((_NewBundleID) =>
            {
                // StartCoroutine returns at the first yield, so the rebuild may still be waiting
                // on the bundle load when the next line runs.
                if (_NewBundleID >= 0)
                    StartCoroutine
                    (
                        GenerateAvailableBundleItems
                        (
                            BundleDropDown.GetStringValueByIndex(BundleDropDown.DropDownField.value),
                            "bundleindex"
                        )
                    );
                else
                    StartCoroutine
                    (
                        GenerateAvailableBundleItems
                        (
                            "",
                            "bundleindex"
                        )
                    );

                // Puts the item selection back on the placeholder, because a row index from the
                // old bundle would point at an unrelated item in the new list.
                BundleItemDropDown.DropDownField.value = 0;
            });

            BundleItemDropDown.DropDownField.onValueChanged.AddListener((_) =>
            {
                SetUpDisplay();
            });

            LoopToggle.onValueChanged.AddListener((x) =>
            {
                SetUpDisplay();
            });

            LoopGapSecsEdit.InputFieldButton.onClick.AddListener(() =>
            {
                // Opens an integer picker for the loop gap; the generic UnityAction<int> lets each
                // button receive the chosen number.
                ModalPanelDetails<UnityAction<int>> _LoopGapDetails = new ModalPanelDetails<UnityAction<int>>
                (
                    "",
                    "Select loop end gap in seconds"
                );
                _LoopGapDetails.Button1Details = new EventButtonDetails<UnityAction<int>>
                (
                    "Cancel",
                    (x) =>
                    {
                        // Cancel does not keep the previous gap: it resets the editor to "None"
                        // with value 0.
                        LoopGapSecsEdit.AssignValues("None", "0");
                    }
                );
                _LoopGapDetails.Button2Details = new EventButtonDetails<UnityAction<int>>
                (
                    "Change",
                    (x) =>
                    {
                        // Zero is shown as "None", so Save writes no GAP entry for it.
                        if (x > 0)
                            LoopGapSecsEdit.AssignValues(x.ToString() + " Seconds", x.ToString());
                        else
                            LoopGapSecsEdit.AssignValues("None", "0");
                    }
                );

                // Limits the gap to 0 through 100 seconds and starts the picker at the current DB
                // value.
                CS_DialogModule.DialogController.GetQuickInt
                (
                    _LoopGapDetails,
                    0,
                    100,
                    LoopGapSecsEdit.GetDBValueInt()
                );
            });

            FileNameEdit.InputFieldButton.onClick.AddListener(() =>
            {
                GetFileNameInformation();
            });

            PreviewStartButton.onClick.AddListener(() =>
            {
                // Stops current audio before each preview, so pressing Preview twice restarts the
                // sound instead of layering it.
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.StopAudio(TNet.Target.All, 0, true, true);

                // Preview uses the source dropdown to choose where the sound comes from; SFX or
                // music is chosen by QuickButton.AudioType.
                if (AudioSourceDropDown.DropDownField.value == 0)
                {
                    // Bundle preview passes the bundle ID and item ID from the selected dropdown
                    // rows, not the values already stored in QuickButton.
                    if (QuickButton.AudioType == CS_GlobalCollections.ENUM_AudioType.SFX)
                        CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFX
                            (
                                TNet.Target.All,
                                BundleDropDown.GetStringValueByIndex(BundleDropDown.DropDownField.value),
                                BundleItemDropDown.GetStringValueByIndex(BundleItemDropDown.DropDownField.value),
                                LoopToggle.isOn,
                                VolumePercentageButton.GetDBValue() / 100.0f
                            );
                    else if (QuickButton.AudioType == CS_GlobalCollections.ENUM_AudioType.Music)
                        CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlayMusicTrack
                            (
                                TNet.Target.All,
                                BundleDropDown.GetStringValueByIndex(BundleDropDown.DropDownField.value),
                                BundleItemDropDown.GetStringValueByIndex(BundleItemDropDown.DropDownField.value),
                                CS_GlobalCollections.ENUM_AudioChangeMode.None,
                                LoopToggle.isOn,
                                VolumePercentageButton.GetDBValue() / 100.0f
                            );
                }
                else if (AudioSourceDropDown.DropDownField.value == 1)
                {
                    // Global buttons resolve the stored file name under the game set's audio path;
                    // other buttons use the current campaign's path.
                    if (QuickButton.IsGlobal)
                    {
                        // The stored value is split into name and extension: the game set ID fills
                        // {0}, the bare name fills the {1} placed after the constant, and the
                        // extension is appended literally; ReplaceMainFilePath then rewrites the
                        // resulting path.
                        if (QuickButton.AudioType == CS_GlobalCollections.ENUM_AudioType.SFX)
                            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFXFile
                                (
                                    TNet.Target.All,
                                    CS_UtilitiesFileIO.ReplaceMainFilePath
                                    (
                                        string.Format
                                        (
                                            CS_GlobalConst.__JSON_GAMESET_AUDIO__ + "{1}" + CS_UtilitiesFileIO.FileGetFileExtension(FileNameEdit.GetDBValue()),
                                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                                            CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(FileNameEdit.GetDBValue())
                                        )
                                    ),
                                    LoopToggle.isOn,
                                    VolumePercentageButton.GetDBValue() / 100.0f
                                );
                        else if (QuickButton.AudioType == CS_GlobalCollections.ENUM_AudioType.Music)
                            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlayMusicFileTrack
                                (
                                    TNet.Target.All,
                                    CS_UtilitiesFileIO.ReplaceMainFilePath
                                    (
                                        string.Format
                                        (
                                            CS_GlobalConst.__JSON_GAMESET_AUDIO__ + "{1}" + CS_UtilitiesFileIO.FileGetFileExtension(FileNameEdit.GetDBValue()),
                                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                                            CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(FileNameEdit.GetDBValue())
                                        )
                                    ),
                                    CS_GlobalCollections.ENUM_AudioChangeMode.None,
                                    LoopToggle.isOn,
                                    VolumePercentageButton.GetDBValue() / 100.0f
                                );
                    }
                    else
                    {
                        // For campaign audio the format takes three arguments: game set ID {0},
                        // campaign ID {1} and the bare file name in the {2} appended after the
                        // constant.
                        if (QuickButton.AudioType == CS_GlobalCollections.ENUM_AudioType.SFX)
                            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFXFile
                                (
                                    TNet.Target.All,
                                    CS_UtilitiesFileIO.ReplaceMainFilePath
                                    (
                                        string.Format
                                        (
                                            CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__ + "{2}" + CS_UtilitiesFileIO.FileGetFileExtension(FileNameEdit.GetDBValue()),
                                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID,
                                            CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(FileNameEdit.GetDBValue())
                                        )
                                    ),
                                    LoopToggle.isOn,
                                    VolumePercentageButton.GetDBValue() / 100.0f
                                );
                        else if (QuickButton.AudioType == CS_GlobalCollections.ENUM_AudioType.Music)
                            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlayMusicFileTrack
                                (
                                    TNet.Target.All,
                                    CS_UtilitiesFileIO.ReplaceMainFilePath
                                    (
                                        string.Format
                                        (
                                            CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__ + "{2}" + CS_UtilitiesFileIO.FileGetFileExtension(FileNameEdit.GetDBValue()),
                                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID,
                                            CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(FileNameEdit.GetDBValue())
                                        )
                                    ),
                                    CS_GlobalCollections.ENUM_AudioChangeMode.None,
                                    LoopToggle.isOn,
                                    VolumePercentageButton.GetDBValue() / 100.0f
                                );
                    }
                }
                else if (AudioSourceDropDown.DropDownField.value == 2)
                {
                    // Remote sources pass the stored URL unchanged to the same file-playing calls
                    // used for local files.
                    if (QuickButton.AudioType == CS_GlobalCollections.ENUM_AudioType.SFX)
                        CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFXFile
                            (
                                TNet.Target.All,
                                FileNameEdit.GetDBValue(),
                                LoopToggle.isOn,
                                VolumePercentageButton.GetDBValue() / 100.0f
                            );
                    else if (QuickButton.AudioType == CS_GlobalCollections.ENUM_AudioType.Music)
                        CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlayMusicFileTrack
                            (
                                TNet.Target.All,
                                FileNameEdit.GetDBValue(),
                                CS_GlobalCollections.ENUM_AudioChangeMode.None,
                                LoopToggle.isOn,
                                VolumePercentageButton.GetDBValue() / 100.0f
                            );
                }
            });

            PreviewStopButton.onClick.AddListener(() =>
            {
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.StopAudio(TNet.Target.All, 0, true, true);
            });
        }

        /// <summary>
        /// Recomputes control visibility, the filename title, the preview buttons and the source
        /// title from the current control values; it is called after loading and after every
        /// relevant change.
        /// </summary>
        void SetUpDisplay()
        {
            // The filename editor is shown for local and remote sources, and the bundle dropdowns
            // only for source 0.
            FileNameEdit.gameObject.SetActive(AudioSourceDropDown.DropDownField.value != 0);
            FileNameEdit.SetTitleText
            (
                AudioSourceDropDown.DropDownField.value == 1 ? "Local Filename:" : "Remote Internet Filename:",
                null
            );
            BundleDropDown.gameObject.SetActive(AudioSourceDropDown.DropDownField.value == 0);
            BundleItemDropDown.gameObject.SetActive(AudioSourceDropDown.DropDownField.value == 0);
            // The loop gap editor is hidden here whatever the loop toggle says.
            LoopGapSecsEdit.gameObject.SetActive(false);

            PreviewStartButton.interactable = false;
            // && binds tighter than ||, so preview is enabled when both a bundle and an item are
            // chosen, or when any file name is set.
            if (BundleDropDown.DropDownField.value > 0 && BundleItemDropDown.DropDownField.value > 0 || !string.IsNullOrEmpty(FileNameEdit.GetDBValue()))
                PreviewStartButton.interactable = true;

            PreviewStopButton.interactable = PreviewStartButton.interactable;

            // The source title follows the audio type: value 0 gives "SFX Source:", value 1 gives
            // "Music Source:".
            if (AudioTypeDropDown.GetIntValueByIndex(AudioTypeDropDown.DropDownField.value) == 0)
            {
                AudioSourceDropDown.SetTitle("SFX Source:");
            }
            else if (AudioTypeDropDown.GetIntValueByIndex(AudioTypeDropDown.DropDownField.value) == 1)
            {
                AudioSourceDropDown.SetTitle("Music Source:");
            }
        }

        /// <summary>
        /// Opens the picker that fits the current source: a sound browser for local files and a
        /// text prompt for remote URLs. Bundle sources open nothing.
        /// </summary>
        void GetFileNameInformation()
        {
            if (AudioSourceDropDown.DropDownField.value == 1)
            {
                // Global buttons browse the global sound list and other buttons browse the
                // campaign sound list; both callbacks validate the pick the same way.
                if (QuickButton.IsGlobal)
                {
                    CS_UtilitiesModule.UtilitiesModuleInstance.SelectGlobalSound
                    (
                        "Select Global Audio File",
                        (_NewAudio) =>
                    {
                        // An empty result means nothing was picked, and the current value is left
                        // as it is.
                        if (!string.IsNullOrEmpty(_NewAudio))
                        {
                            CS_DebugModule.Debug("LOCAL SOUND SELECTION: " + _NewAudio);

                            SoundFileName = _NewAudio;

                            // Names shorter than five characters are rejected; for example "a.mp"
                            // has length 4 and is cleared after the message.
                            if (SoundFileName.Length < 5)
                            {
                                CS_DialogModule.DialogController.DisplayInformationBox("The Sound File is invalid:  Too Short.", 0);
                                SoundFileName = "";   // Set back to empty for the Input Field
                            }

                            // Only the file-name part is stored, because the preview rebuilds the
                            // full path from the game set or campaign folder.
                            SoundFileName = string.IsNullOrEmpty(SoundFileName) ? "" : CS_UtilitiesFileIO.FileGetFileName(SoundFileName);

                            FileNameEdit.AssignValues(SoundFileName);
                            SetUpDisplay();
                        }
                    }
                    );
                }
                else
                {
                    CS_UtilitiesModule.UtilitiesModuleInstance.SelectCampaignSound
                    (
                        "Select Campaign Audio File",
                        (_NewAudio) =>
                        {
                            if (!string.IsNullOrEmpty(_NewAudio))
                            {
                                CS_DebugModule.Debug("LOCAL SOUND SELECTION: " + _NewAudio);

                                SoundFileName = _NewAudio;

                                if (SoundFileName.Length < 5)
                                {
                                    CS_DialogModule.DialogController.DisplayInformationBox("The Sound File is invalid:  Too Short.", 0);
                                    SoundFileName = "";   // Set back to empty for the Input Field
                                }

                                SoundFileName = string.IsNullOrEmpty(SoundFileName) ? "" : CS_UtilitiesFileIO.FileGetFileName(SoundFileName);

                                // Updating the editor and then SetUpDisplay turns the preview
                                // buttons on or off to match the new value.
                                FileNameEdit.AssignValues(SoundFileName);
                                SetUpDisplay();
                            }
                        }
                    );
                }
            }
            else if (AudioSourceDropDown.DropDownField.value == 2)
            {
                // Prefills the prompt with the current value when it already starts with HTTP (any
                // case); otherwise it shows instructions in its place.
                ModalPanelDetails _ModalURLRemote = new ModalPanelDetails
                (
                    "Select Remote Sound File",
                    FileNameEdit.GetDBValue().StartsWith("HTTP", StringComparison.OrdinalIgnoreCase) ? FileNameEdit.GetDBValue() : "Type in the URL of the remote sound file"
                );

                _ModalURLRemote.Button1Details = new EventButtonDetails
                (
                    "Cancel",
                    () =>
                    { }
                );
                // Only the second, one-argument callback receives the typed text; the
                // parameterless one does nothing.
                _ModalURLRemote.Button2Details = new EventButtonDetails
                (
                    "Add Remote",
                    () =>
                    { },
                    (x) =>
                    {
                        CS_DebugModule.Debug("SOUND SELECTION: " + x);

                        SoundFileName = x;

                        // Input shorter than five characters is cleared; longer input must start
                        // with "HTTP" in any case, so both http and https URLs pass.
                        if (SoundFileName.Length < 5)
                        {
                            CS_DialogModule.DialogController.DisplayInformationBox("The Sound File is invalid:  Too Short.", 0);
                            SoundFileName = "";   // Set back to empty for the Input Field
                        }
                        else if (SoundFileName.Length > 5 && !SoundFileName.StartsWith("HTTP", StringComparison.OrdinalIgnoreCase))
                        {
                            CS_DialogModule.DialogController.DisplayInformationBox("The Sound File is invalid:  Must contain HTTP or HTTPS at the beginning.", 0);
                            SoundFileName = "";   // Set back to empty for the Input Field
                        }

                        // A rejected entry is written as empty, which also leaves the preview
                        // disabled unless a bundle item is selected.
                        FileNameEdit.AssignValues(SoundFileName);
                        SetUpDisplay();
                    }
                );

                CS_DialogModule.DialogController.GetInput(_ModalURLRemote);
            }
        }

        /// <summary>
        /// Copies every control into QuickButton and rebuilds Options from scratch, so a key that
        /// is not written here is dropped from the saved string.
        /// </summary>
        void SaveQuickButtonAndInvoke()
        {
            QuickButton.Name = ButtonNameInput.text;
            // URL, BundleID and BundleItemID are all saved whatever the source, so the fields for
            // the unused source keep their placeholder or blank values.
            QuickButton.URL = FileNameEdit.GetDBValue();
            QuickButton.BundleID = BundleDropDown.GetStringValueByIndex(BundleDropDown.DropDownField.value);
            QuickButton.BundleItemID = BundleItemDropDown.GetStringValueByIndex(BundleItemDropDown.DropDownField.value);

            // Each entry is written as KEY:value followed by a pipe, including the last one, in
            // the same form the open coroutine splits and reads back.
            System.Text.StringBuilder _NewOptions = new System.Text.StringBuilder();

            _NewOptions.Append("FILETYPE:");
            _NewOptions.Append(AudioTypeDropDown.GetIntValueByIndex(AudioTypeDropDown.DropDownField.value));
            _NewOptions.Append("|");

            _NewOptions.Append("FILESRC:");
            _NewOptions.Append(AudioSourceDropDown.GetIntValueByIndex(AudioSourceDropDown.DropDownField.value));
            _NewOptions.Append("|");

            // VAR is written only for bundle sources when the selected row has a variant count,
            // which is true only on a "with variants" row; for "door" with two variants this gives
            // "VAR:2|".
            if (AudioSourceDropDown.GetIntValueByIndex(AudioSourceDropDown.DropDownField.value) == 0 && BundleItemDropDown.GetIntValueByIndex(BundleItemDropDown.DropDownField.value) > 0)
            {
                _NewOptions.Append("VAR:");
                _NewOptions.Append(BundleItemDropDown.GetIntValueByIndex(BundleItemDropDown.DropDownField.value));
                _NewOptions.Append("|");
            }

            // GAP is nested under LOOP and skipped when zero, so a loop with no gap saves only
            // "LOOP|".
            if (LoopToggle.isOn)
            {
                _NewOptions.Append("LOOP");
                _NewOptions.Append("|");

                if (LoopGapSecsEdit.GetDBValueInt() > 0)
                {
                    _NewOptions.Append("GAP:");
                    _NewOptions.Append(LoopGapSecsEdit.GetDBValueInt());
                    _NewOptions.Append("|");
                }
            }

            // Volume is always written; an untouched panel therefore saves "VOL:100|".
            _NewOptions.Append("VOL:");
            _NewOptions.Append(VolumePercentageButton.GetDBValue());
            _NewOptions.Append("|");

            QuickButton.Options = _NewOptions.ToString();
        }

#region SubMethods
        /// <summary>
        /// Builds the bundle dropdown from the loaded bundle data, sorted by display name with a
        /// placeholder in row 0 whose ID is "".
        /// </summary>
        void GenerateAvailableBundles(string _Filter, bool _OnlyCurrentCampaign = false)
        {
            List<Data.DS_BundlesJSON.DS_BundleData> _AvailBundles = new List<Data.DS_BundlesJSON.DS_BundleData>();

            // In campaign-only mode, the single bundle whose ID equals the current campaign's
            // asset bundle is kept; if that ID is empty, no bundle is listed.
            if (_OnlyCurrentCampaign && !string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle))
            {
                foreach (var _BundleList in CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData)
                    if (_BundleList.BundleID == CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) _AvailBundles.Add(_BundleList);
            }
            else if (!_OnlyCurrentCampaign)
            {
                // Ordinal prefix match, so the filter is case-sensitive: "moodpacks" does not
                // match "MoodPacks".
                foreach (var _BundleList in CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData)
                    if (_BundleList.BundleID.StartsWith(_Filter, StringComparison.Ordinal)) _AvailBundles.Add(_BundleList);
            }

            // The name and ID lists sort by the same key, and OrderBy is stable, so each row's
            // name and ID stay paired even when names repeat.
            BundleDropDown.SetUpDropdown(
                _AvailBundles.OrderBy(_BundleList => _BundleList.Name).Select(_BundleList => _BundleList.Name).Prepend("No Bundle Selected").ToList(),
                null,
                _AvailBundles.OrderBy(_BundleList => _BundleList.Name).Select(_BundleList => _BundleList.BundleID).Prepend("").ToList(),
                null);
        }

        /// <summary>
        /// Coroutine that fills the item dropdown for one bundle from the TextAsset named by
        /// _FileIndexName; the dropdown is rebuilt at the end in every case, holding only the
        /// placeholder when nothing can be read.
        /// </summary>
        IEnumerator GenerateAvailableBundleItems(string _BundleID, string _FileIndexName)
        {
            List<BundleItems> _AvailableBundleItems = new List<BundleItems>();

            // Empty and "None" bundle IDs skip loading and go straight to the placeholder-only
            // list.
            if (!string.IsNullOrEmpty(_BundleID) && _BundleID != "None")
            {
                AssetBundleRequest _BundleRequest = null;

                // A bundle that is registered but not yet loaded is loaded first, and the
                // coroutine waits until that finishes.
                if (!string.IsNullOrEmpty(_BundleID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_BundleID) && CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle == null)
                    yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(_BundleID);

                // If the bundle is still unknown or unloaded after that wait, no items are added.
                if (!string.IsNullOrEmpty(_BundleID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_BundleID) && CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle != null)
                {
                    // Loads the index asset asynchronously and waits for the request to finish
                    // before reading its asset.
                    _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_BundleID].LoadedAssetBundle.LoadAssetAsync<TextAsset>(_FileIndexName);
                    yield return _BundleRequest;

                    // The as-cast gives null when the asset is missing or not a TextAsset, and no
                    // items are added in that case.
                    TextAsset _BundleItemJSON = _BundleRequest.asset as TextAsset;

                    if (_BundleItemJSON != null)
                    {
                        Data.DS_BundlePackIndex _BundleContents = JsonUtility.FromJson<Data.DS_BundlePackIndex>(_BundleItemJSON.text);

                        // Which entries are listed depends on the audio type selected when this
                        // runs.
                        AddApplicableBundleItems(_BundleContents, _AvailableBundleItems);
                    }
                }
                else
                    yield return null;
            }
            else
                yield return null;

            // Three parallel lists are built from the same items in the same order, each with a
            // placeholder at row 0: the names shown, the IDs stored, and the variant counts used
            // on load and save.
            BundleItemDropDown.SetUpDropdown(
                _AvailableBundleItems.Select(_BundleItemList => _BundleItemList.Name).Prepend("No Bundle Item Selected").ToList(),
                null,
                _AvailableBundleItems.Select(_BundleItemList => _BundleItemList.ID).Prepend("").ToList(),
                _AvailableBundleItems.Select(_BundleItemList => _BundleItemList.NumberOfVariants).Prepend(0).ToList()
            );
        }

        /// <summary>
        /// Appends the bundle's SFX entries when the type value is 0 or its music entries when it
        /// is 1; any other value adds nothing.
        /// </summary>
        void AddApplicableBundleItems(Data.DS_BundlePackIndex _BundleContent, List<BundleItems> _AvailableBundleItems)
        {
            if (AudioTypeDropDown.GetIntValueByIndex(AudioTypeDropDown.DropDownField.value) == 0)        // 0 = SFX
            {
                
                foreach (Data.DS_BundlePackIndex.DS_SFXData _SFXData in _BundleContent.SFXData)
                {
                    // An entry with variants gives one "with variants" row carrying the count,
                    // then a "variant 1" row for the base ID, then one row per variant ID numbered
                    // from 2. Two variants give four rows in total.
                    if (_SFXData.Variants.Count > 0)
                    {
                        // An empty Name falls back to the ID for the display text.
                        _AvailableBundleItems.Add(new BundleItems(_SFXData.ID, string.Format("{0} <i>(with variants)</i>", string.IsNullOrEmpty(_SFXData.Name) ? _SFXData.ID : _SFXData.Name), _SFXData.Variants.Count));
                        _AvailableBundleItems.Add(new BundleItems(_SFXData.ID, string.Format("{0} <i>(variant 1)</i>", string.IsNullOrEmpty(_SFXData.Name) ? _SFXData.ID : _SFXData.Name), 0));
                        for (int i = 0; i < _SFXData.Variants.Count; i++)
                            _AvailableBundleItems.Add(new BundleItems(_SFXData.Variants[i], string.Format("{0} <i>(variant {1})</i>", string.IsNullOrEmpty(_SFXData.Name) ? _SFXData.ID : _SFXData.Name, i + 2), 0));
                    }
                    else
                        _AvailableBundleItems.Add(new BundleItems(_SFXData.ID, string.IsNullOrEmpty(_SFXData.Name) ? _SFXData.ID : _SFXData.Name, 0));
                }
            }
            else if (AudioTypeDropDown.GetIntValueByIndex(AudioTypeDropDown.DropDownField.value) == 1)   // 1 = MUSIC
            {
                foreach (Data.DS_BundlePackIndex.DS_MusicData _MusicData in _BundleContent.MusicData)
                {
                    // Music entries are listed with the same row rules as SFX entries.
                    if (_MusicData.Variants.Count > 0)
                    {
                        _AvailableBundleItems.Add(new BundleItems(_MusicData.ID, string.Format("{0} <i>(with variants)</i>", string.IsNullOrEmpty(_MusicData.Name) ? _MusicData.ID : _MusicData.Name), _MusicData.Variants.Count));
                        _AvailableBundleItems.Add(new BundleItems(_MusicData.ID, string.Format("{0} <i>(variant 1)</i>", string.IsNullOrEmpty(_MusicData.Name) ? _MusicData.ID : _MusicData.Name), 0));
                        for (int i = 0; i < _MusicData.Variants.Count; i++)
                            _AvailableBundleItems.Add(new BundleItems(_MusicData.Variants[i], string.Format("{0} <i>(variant {1})</i>", string.IsNullOrEmpty(_MusicData.Name) ? _MusicData.ID : _MusicData.Name, i + 2), 0));
                    }
                    else
                        _AvailableBundleItems.Add(new BundleItems(_MusicData.ID, string.IsNullOrEmpty(_MusicData.Name) ? _MusicData.ID : _MusicData.Name, 0));
                }
            }
        }

        /// <summary>
        /// One row of the item dropdown: the ID that is played and saved, the label shown, and a
        /// variant count that is non-zero only on a "with variants" row.
        /// </summary>
        public class BundleItems
        {
            public string ID;
            public string Name;
            public int NumberOfVariants;

            public BundleItems(string _ID, string _Name, int _NumberOfVariants)
            {
                ID = _ID;
                Name = _Name;
                NumberOfVariants = _NumberOfVariants;
            }
        }
#endregion
    }
}
