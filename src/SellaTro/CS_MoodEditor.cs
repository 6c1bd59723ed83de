/*
 * Edits a mood element, which is background audio taken from a downloaded bundle, a local campaign
 * file or a remote URL. Loading runs as a coroutine. It splits ElementData.Options on '|', sets
 * each control from the tokens it finds, and only then wires the UI listeners. SetUpDisplay is
 * rerun after most changes to switch controls and preview buttons on or off.
 * PopulateNewElementData writes the controls back into ElementData and rebuilds Options in the
 * same token format the loader reads. AddApplicableBundleItems fills three parallel bundle-item
 * lists that both the loader and the saver index by the same dropdown position.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine.UI;
using System.Text;
using SellaTro.Utilities.FileIO;
using SellaTro.Data;

namespace SellaTro
{
    /// <summary>
    /// Depends on the base editor's bundle dropdowns and the AvailableBundleID,
    /// AvailableBundleItemID and AvailableBundleItemIntDataList lists, which share one index per
    /// dropdown row.
    /// </summary>
    public class CS_MoodEditor : BC_CampaignEditor
    {
        [Header("----- DERIVED CLASS -----")]
        [SerializeField] TMP_InputField ButtonNameInput = null;
        [SerializeField] CS_DropDownWithButtonNew MoodTypeDropDown = null;
        [SerializeField] CS_EditWithButton FileNameEdit = null;
        [SerializeField] Toggle LoopToggle = null;
        [SerializeField] CS_EditWithButton LoopGapSecsEdit = null;
        [SerializeField] Toggle AutoStartToggle = null;
        [SerializeField] TextMeshProUGUI AutoStartText = null;
        [SerializeField] Button PreviewStartButton = null;
        [SerializeField] Button PreviewStopButton = null;
        [SerializeField] CS_IncDecControl VolumePercentageButton = null;

        /// <summary>
        /// Holds the latest file choice while it is checked; an invalid choice is reset to ""
        /// before it reaches FileNameEdit.
        /// </summary>
        string SoundFileName;

        /// <summary>
        /// Loading needs to wait on bundle-item generation, so it runs as a coroutine on this
        /// MonoBehaviour.
        /// </summary>
        protected override void LoadExistingElementData()
        {
            base.StartCoroutine(_LoadExistingElementDataIEnumerator());
        }

        /// <summary>
        /// Steps run in a fixed order: fill the dropdowns, restore control values from Options,
        /// call SetUpDisplay, then attach listeners. Because listeners are added last, setting
        /// values during loading does not fire them.
        /// </summary>
        IEnumerator _LoadExistingElementDataIEnumerator()
        {
            ElementData.ElementType = CS_GlobalCollections.ENUM_ElementType.Mood;
            // Rows map to source codes 0 bundle, 1 local file, 2 remote file; the rest of the
            // class branches on these dropdown values.
            MoodTypeDropDown.SetUpDropdown(new List<string> { "Downloaded UGM Bundle", "Local File (.wav .mp3 .ogg)", "Remote Server File (.wav .mp3 .ogg)" },
                                            null, null, new List<int> { 0, 1, 2 });
            GenerateAvailableBundles("moodpacks", false);

            string _TempOption = "";

            string[] AllOptions;
            // Options always becomes an array, so an empty value gives one empty token and every
            // lookup below simply fails to match.
            if (string.IsNullOrEmpty(ElementData.Options))
            {
                AllOptions = new string[] { "" };
            }
            else if (ElementData.Options.Contains("|"))
            {
                AllOptions = ElementData.Options.Split('|');
            }
            else
            {
                AllOptions = new string[] { ElementData.Options };
            }
            
            ButtonNameInput.text = ElementData.Title;

            // The FILESRC value is read with int.Parse, so a non-numeric value throws; a missing
            // token falls back to the bundle source.
            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "FILESRC:", ref _TempOption)) MoodTypeDropDown.DropDownField.value = MoodTypeDropDown.GetIntValueByIndex(int.Parse(_TempOption));
            else MoodTypeDropDown.DropDownField.value = 0;

            if (MoodTypeDropDown.DropDownField.value == 0)
            {
                FileNameEdit.AssignValues("");
                //>> CHECK FOR BUNDLE DROPDOWN >> DEFAULT IS 0
                BundleDropDown.DropDownField.value = 0;
                // Bundle index 0 stands for no bundle and is kept when no ID matches
                // ElementData.BundleID.
                for (int i = 0; i < AvailableBundleID.Count; i++)
                {
                    if (AvailableBundleID[i] == ElementData.BundleID)
                    {
                        BundleDropDown.DropDownField.value = i;
                        break;
                    }
                }
                //<< END


                //>> CHECK FOR BUNDLE ITEM DROPDOWN >> DEFAULT IS 0
                if (BundleDropDown.DropDownField.value != 0)
                {
                    // Yielding the nested coroutine waits for the item lists to be filled before
                    // the loop below indexes into them.
                    yield return GenerateAvailableBundleItems(AvailableBundleID[BundleDropDown.DropDownField.value], "bundleindex");

                    BundleItemDropDown.DropDownField.value = 0;
                    // Remembers the ID of the last header row that has variants, so a header match
                    // can be told apart from its "variant 1" row.
                    string _LastVariantID = null;
                    for (int i = 0; i < AvailableBundleItemID.Count; i++)
                    {
                        if (AvailableBundleItemIntDataList[i] > 0) _LastVariantID = AvailableBundleItemID[i];

                        // A stored VAR token means the header row itself was saved, because
                        // PopulateNewElementData writes VAR only when the selected row's int data
                        // is above zero.
                        if (AvailableBundleItemID[i] == ElementData.BundleItemID && CS_CampaignPlayerFunctions.GetOption(AllOptions, "VAR:", ref _TempOption))
                        {
                            //> WE HAVE A VARIANT, IF ZERO (DEFAULT) IT'S THE PRIMARY
                            BundleItemDropDown.DropDownField.value = i;
                            break;
                        }

                        if (AvailableBundleItemID[i] == ElementData.BundleItemID)
                        {
                            // Without VAR, a match on a header row means the saved row was
                            // "variant 1", which stores the same mood ID. The selection therefore
                            // moves one row down to that entry.
                            if (_LastVariantID == AvailableBundleItemID[i])
                            {
                                BundleItemDropDown.DropDownField.value = i + 1;
                                break;
                            }
                            BundleItemDropDown.DropDownField.value = i;
                            break;
                        }
                    }
                }
                else yield return GenerateAvailableBundleItems("", "bundleindex");
                //<< END
            }
            else
            {
                // Both file sources store their path in URL. For local files it is relative to the
                // campaign audio folder; for remote files it is the full address.
                if (MoodTypeDropDown.DropDownField.value == 1) FileNameEdit.AssignValues(ElementData.URL);
                else FileNameEdit.AssignValues(ElementData.URL);
                BundleDropDown.DropDownField.value = 0;
                BundleItemDropDown.DropDownField.value = 0;
            }

            // AUTOSTART and LOOP are bare flags, so only whether they are present matters.
            AutoStartToggle.isOn = CS_CampaignPlayerFunctions.GetOption(AllOptions, "AUTOSTART", ref _TempOption);

            LoopToggle.isOn = CS_CampaignPlayerFunctions.GetOption(AllOptions, "LOOP", ref _TempOption);
            // The gap is shown only when looping is on; otherwise it is forced to "None" with a
            // stored value of "0".
            if (LoopToggle.isOn)
            {
                if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "GAP:", ref _TempOption)) LoopGapSecsEdit.AssignValues(_TempOption + " Seconds", _TempOption);
                else LoopGapSecsEdit.AssignValues("None", "0");
            }
            else LoopGapSecsEdit.AssignValues("None", "0");                      
           
            // Volume is a percentage; 100 is used when no VOL token is present.
            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "VOL:", ref _TempOption)) VolumePercentageButton.AssignValues(int.Parse(_TempOption));
            else VolumePercentageButton.AssignValues(100);

            SetUpDisplay();

            MoodTypeDropDown.DropDownField.onValueChanged.AddListener(_ => { SetUpDisplay(); });
            // Changing the bundle rebuilds the item lists without waiting. Index 0 builds them
            // from an empty bundle ID.
            BundleDropDown.DropDownField.onValueChanged.AddListener(_NewBundleID =>
            {
                if (_NewBundleID != 0)
                {
                    StartCoroutine(GenerateAvailableBundleItems(AvailableBundleID[_NewBundleID], "bundleindex"));
                }
                else
                {
                    StartCoroutine(GenerateAvailableBundleItems("", "bundleindex"));
                }
            });
            BundleItemDropDown.DropDownField.onValueChanged.AddListener(_ => { SetUpDisplay(); });
            LoopToggle.onValueChanged.AddListener(x => { SetUpDisplay(); });
            // The gap picker allows 0 to 100 seconds. Cancel clears the gap, and any value of 0 or
            // less is stored as "None"/"0", so PopulateNewElementData writes no GAP token for it.
            LoopGapSecsEdit.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<int>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<int>>("", "Select loop end gap in seconds");
                _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (x) => { LoopGapSecsEdit.AssignValues("None", "0"); });
                _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Change", (x) =>
                {
                    if (x <= 0) LoopGapSecsEdit.AssignValues("None", "0");
                    else LoopGapSecsEdit.AssignValues(x.ToString() + " Seconds", x.ToString());
                });
                CS_DialogModule.DialogController.GetQuickInt(_ModalPanelDetails, 0, 100, LoopGapSecsEdit.GetDBValueInt());
            });
            AutoStartToggle.onValueChanged.AddListener(x => { SetUpDisplay(); });
            FileNameEdit.InputFieldButton.onClick.AddListener(() => { GetFileNameInformation(); });
            // Any playing audio is stopped first so the preview does not overlap it. Volume is
            // passed as a fraction, so 80 becomes 0.8.
            PreviewStartButton.onClick.AddListener(() =>
            {                                                                                                                                          
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.StopAudio(TNet.Target.All, 0f, true, true);
                // For a local file, the campaign audio folder path is built from the current game
                // set and campaign IDs, and the stored relative name is appended to it.
                if (MoodTypeDropDown.DropDownField.value == 0) CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlayMusicTrack(TNet.Target.All, AvailableBundleID[BundleDropDown.DropDownField.value], AvailableBundleItemID[BundleItemDropDown.DropDownField.value],
                                                                                                                                        CS_GlobalCollections.ENUM_AudioChangeMode.None, LoopToggle.isOn, VolumePercentageButton.GetDBValue() / 100f, false);
                else if (MoodTypeDropDown.DropDownField.value == 1) CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlayMusicFileTrack(TNet.Target.All, string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID) + FileNameEdit.GetDBValue(),
                                                                                                                                                CS_GlobalCollections.ENUM_AudioChangeMode.None, LoopToggle.isOn, VolumePercentageButton.GetDBValue() / 100f, false);
                else if (MoodTypeDropDown.DropDownField.value == 2) CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlayMusicFileTrack(TNet.Target.All, FileNameEdit.GetDBValue(),
                                                                                                                                                    CS_GlobalCollections.ENUM_AudioChangeMode.None, LoopToggle.isOn, VolumePercentageButton.GetDBValue() / 100f, false);
            });
            PreviewStopButton.onClick.AddListener(() => {  CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.StopAudio(TNet.Target.All, 0f, true, true);  });

            yield return null;
        }

        /// <summary>
        /// Source 1 opens a sound picker and source 2 a text prompt. Both write the result into
        /// FileNameEdit and refresh the display; other sources do nothing.
        /// </summary>
        void GetFileNameInformation()
        {
            if (MoodTypeDropDown.DropDownField.value == 1)
            {
                CS_UtilitiesModule.UtilitiesModuleInstance.SelectElementSound("Select Mood File", (_NewAudio) =>
                {
                    if (!string.IsNullOrEmpty(_NewAudio))
                    {
                        CS_DebugModule.Debug("LOCAL SOUND SELECTION: " + _NewAudio);
                        SoundFileName = _NewAudio;
                        // A name shorter than five characters is rejected and cleared. For
                        // example, "a.mp3" passes at exactly five.
                        if (SoundFileName.Length < 5)
                        {
                            CS_DialogModule.DialogController.DisplayInformationBox("The Sound File is invalid:  Too Short.");
                            SoundFileName = "";
                        }

                        // Strips as many leading characters as the campaign audio folder path has,
                        // leaving the relative name that preview and AfterSave append back to that
                        // path.
                        SoundFileName = string.IsNullOrEmpty(SoundFileName) ? "" : SoundFileName.Remove(0, string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__,
                                                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID).Length);
                        FileNameEdit.AssignValues(SoundFileName);
                        SetUpDisplay();
                    }
                });
            }
            else if (MoodTypeDropDown.DropDownField.value == 2)
            {
                // The prompt text shows the current remote value when there is one.
                ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Select Remote Sound File", !string.IsNullOrEmpty(FileNameEdit.GetDBValue()) ? FileNameEdit.GetDBValue() : "Type in the URL of the remote sound file");
                _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                _ModalPanelDetails.Button2Details = new EventButtonDetails("Add Remote", () => { }, (x) =>
                {
                    CS_DebugModule.Debug("SOUND SELECTION: " + x);
                    SoundFileName = x;
                    // Input shorter than five characters is rejected. Longer input must begin with
                    // "http", in any letter case, which covers both http and https.
                    if (SoundFileName.Length < 5)
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("The Sound File is invalid:  Too Short.");
                        SoundFileName = "";
                    }
                    else if (SoundFileName.Length > 5 && !SoundFileName.StartsWith("HTTP", StringComparison.OrdinalIgnoreCase))
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("The Sound File is invalid:  Must contain HTTP or HTTPS at the beginning.");
                        SoundFileName = "";
                    }

                    FileNameEdit.AssignValues(SoundFileName);
                    SetUpDisplay();
                });
                CS_DialogModule.DialogController.GetInput(_ModalPanelDetails);
            }
        }

        /// <summary>
        /// Shows the file field only for file sources and the bundle dropdowns only for the bundle
        /// source. The file field's title depends on the source.
        /// </summary>
        void SetUpDisplay()
        {
            FileNameEdit.gameObject.SetActive(MoodTypeDropDown.DropDownField.value != 0);
            FileNameEdit.SetTitleText((MoodTypeDropDown.DropDownField.value == 1) ? "Local Filename:" : "Remote Internet Filename:", null);
            BundleDropDown.gameObject.SetActive(MoodTypeDropDown.DropDownField.value == 0);
            BundleItemDropDown.gameObject.SetActive(MoodTypeDropDown.DropDownField.value == 0);

            LoopGapSecsEdit.gameObject.SetActive(false);
            AutoStartText.gameObject.SetActive(AutoStartToggle.isOn);

            // Preview is enabled when both a bundle and an item other than row 0 are chosen, or
            // when a file name is set.
            PreviewStartButton.interactable = !(BundleDropDown.DropDownField.value <= 0 || BundleItemDropDown.DropDownField.value <= 0) || !string.IsNullOrEmpty(FileNameEdit.GetDBValue());
            PreviewStopButton.interactable = PreviewStartButton.interactable;
        }

        /// <summary>
        /// Copies the controls back into ElementData. Fields that belong to the source not in use
        /// are cleared, so a saved element carries either bundle IDs or a URL.
        /// </summary>
        protected override void PopulateNewElementData()
        {
            ElementData.Title = ButtonNameInput.text;

            if (MoodTypeDropDown.DropDownField.value == 0)
            {
                ElementData.URL = "";
                // Both IDs are written only when both dropdowns are past row 0; otherwise both are
                // stored empty.
                ElementData.BundleID = (BundleDropDown.DropDownField.value > 0 && BundleItemDropDown.DropDownField.value > 0) ? AvailableBundleID[BundleDropDown.DropDownField.value] : "";
                ElementData.BundleItemID = (BundleDropDown.DropDownField.value > 0 && BundleItemDropDown.DropDownField.value > 0) ? AvailableBundleItemID[BundleItemDropDown.DropDownField.value] : "";
            }
            else
            {
                if (MoodTypeDropDown.DropDownField.value == 1) ElementData.URL = FileNameEdit.GetDBValue();
                else if (MoodTypeDropDown.DropDownField.value == 2) ElementData.URL = FileNameEdit.GetDBValue();
                ElementData.BundleID = "";
                ElementData.BundleItemID = "";
            }

            // Every token ends with '|'. For example, a local file with loop on, a 3 second gap
            // and volume 80 gives "FILESRC:1|LOOP|GAP:3|VOL:80|".
            StringBuilder _DB = new StringBuilder();
            _DB.Append("FILESRC:"); _DB.Append(MoodTypeDropDown.GetIntValueByIndex(MoodTypeDropDown.DropDownField.value)); _DB.Append("|");
            // The && stops the int-data list from being indexed unless the bundle source is
            // chosen. A positive value marks a header row, and it is stored as VAR so the loader
            // can reselect that row.
            if (MoodTypeDropDown.DropDownField.value == 0 && AvailableBundleItemIntDataList[BundleItemDropDown.DropDownField.value] > 0)
            {
                _DB.Append("VAR:"); _DB.Append(AvailableBundleItemIntDataList[BundleItemDropDown.DropDownField.value].ToString()); _DB.Append("|");
            }
            if (AutoStartToggle.isOn)
            {
                _DB.Append("AUTOSTART"); _DB.Append("|");
            }
            // GAP is written only inside LOOP, which matches the loader reading GAP only when LOOP
            // is found.
            if (LoopToggle.isOn)
            {
                _DB.Append("LOOP"); _DB.Append("|");
                if (LoopGapSecsEdit.GetDBValueInt() > 0)
                {
                    _DB.Append("GAP:"); _DB.Append(LoopGapSecsEdit.GetDBValueInt()); _DB.Append("|");
                }
            }
            // VOL is always written, so a saved element never falls back to the default of 100.
            _DB.Append("VOL:"); _DB.Append(VolumePercentageButton.GetDBValue()); _DB.Append("|");
            ElementData.Options = _DB.ToString();
        }

        /// <summary>
        /// For a local file, this polls once a second for as long as the file under the campaign
        /// audio folder reports as locked, then finishes. Other sources finish after a single
        /// frame.
        /// </summary>
        protected override IEnumerator AfterSave()
        {
            if (MoodTypeDropDown.DropDownField.value == 1 && !string.IsNullOrEmpty(FileNameEdit.GetDBValue()))
            {
                //>> WAIT UNTIL THE FILE SAVES TO DISK (IF WE HAVE CHANGED IT) >> CAN TAKE A WHILE >> WAIT UNTIL THE FILE IS COMPLETELY DONE BEFORE CONTINUING
                FileInfo _FileToCheck = new FileInfo(CS_UtilitiesFileIO.ReplaceMainFilePath(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID) + FileNameEdit.GetDBValue()));
                while (CS_UtilitiesFileIO.IsFileLocked(_FileToCheck)) yield return new WaitForSeconds(1f);
            }
            yield return null;
        }


        /// <summary>
        /// Adds one row per mood, plus, when the mood has variants, a "variant 1" row with the same
        /// mood ID and one row per variant string. For a mood with variants "a" and "b", the rows
        /// are (ID, "with variants", 2), (ID, "variant 1", -1), ("a", "variant 2", -1) and ("b",
        /// "variant 3", -1).
        /// </summary>
        protected override void AddApplicableBundleItems(DS_BundlePackIndex _BundleContent)
        {
            int _VariantCount;
            foreach (DS_BundlePackIndex.DS_MoodsData _MoodData in _BundleContent.MoodsData)
            {
                _VariantCount = 0;
                AvailableBundleItemID.Add(_MoodData.ID);
                // The display text uses the mood's name and falls back to its ID when the name is
                // empty.
                if (_MoodData.Variants.Count <= 0) AvailableBundleItemDisplayList.Add(string.IsNullOrEmpty(_MoodData.Name) ? _MoodData.ID : _MoodData.Name);
                else AvailableBundleItemDisplayList.Add(string.Format("{0} <i>(with variants)</i>", (string.IsNullOrEmpty(_MoodData.Name) ? _MoodData.ID : _MoodData.Name)));
                // The variant count is stored only on the header row. Rows added for variants get
                // -1, so only a header row is above zero.
                AvailableBundleItemIntDataList.Add(_MoodData.Variants.Count);
                if (_MoodData.Variants.Count > 0)
                {
                    AvailableBundleItemID.Add(_MoodData.ID);
                    AvailableBundleItemDisplayList.Add(string.Format("{0} (variant 1)", (string.IsNullOrEmpty(_MoodData.Name) ? _MoodData.ID : _MoodData.Name)));
                    AvailableBundleItemIntDataList.Add(-1);
                }
                foreach (string _Variant in _MoodData.Variants)
                {
                    _VariantCount += 1;
                    AvailableBundleItemID.Add(_Variant);
                    // Numbering starts at 2, because the mood's own entry is shown as variant 1.
                    AvailableBundleItemDisplayList.Add(string.Format("{0} (variant {1})", (string.IsNullOrEmpty(_MoodData.Name) ? _MoodData.ID : _MoodData.Name), _VariantCount + 1));
                    AvailableBundleItemIntDataList.Add(-1);
                }
            }
        }
    }
}
