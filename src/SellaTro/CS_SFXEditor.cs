/*
 * Edits a sound-effect element whose audio comes from one of three sources: an item inside a
 * downloaded bundle, a file in the campaign's local audio folder, or a remote HTTP address.
 * Loading parses the pipe-separated Options into the dropdowns, toggles and volume control. It
 * waits for the bundle item lists to be generated before matching the saved item, then wires the
 * listeners, and SetUpDisplay is re-run after each change to show the controls for the current
 * source. Saving writes the source-specific fields and rebuilds Options, and AfterSave holds the
 * save until a chosen local file is no longer locked. AddApplicableBundleItems builds the parallel
 * item lists that the selection logic and the VAR option depend on.
 */
using System.Collections;
using System.IO;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SellaTro.Data;
using static SellaTro.CS_GlobalCollections;
using SellaTro.Utilities.FileIO;

namespace SellaTro
{
    public class CS_SFXEditor : BC_CampaignEditor
    {
        [Header("----- DERIVED CLASS -----")]
        [SerializeField]
        private TMP_InputField ButtonNameInput = null;

        [SerializeField]
        private CS_DropDownWithButtonNew SFXTypeDropDown = null;
        [SerializeField]
        private CS_EditWithButton FileNameEdit = null;

        [SerializeField]
        private Toggle LoopToggle = null;
        [SerializeField]
        private CS_EditWithButton LoopGapSecsEdit = null;        
        
        [SerializeField]
        private Toggle AutoStartToggle = null;
        [SerializeField]
        private TextMeshProUGUI AutoStartText = null;

        //Preview Settings
        [SerializeField]
        private Button PreviewStartButton = null;
        [SerializeField]
        private Button PreviewStopButton = null;
        
        [SerializeField]
        private CS_IncDecControl VolumePercentageButton = null;

        /// <summary>
        /// Working copy of the picked file name or URL while the dialog callbacks validate it; only
        /// FileNameEdit's value is saved.
        /// </summary>
        private string SoundFileName;

        protected override void LoadExistingElementData()
        {
            StartCoroutine(_LoadExistingElementDataIEnumerator());
        }
        /// <summary>
        /// The only real waits are the bundle item generations; the final yield just ends the
        /// coroutine.
        /// </summary>
        private IEnumerator _LoadExistingElementDataIEnumerator()
        {
            ElementData.ElementType = ENUM_ElementType.SFX;

            //This is always added back in.
            SFXTypeDropDown.SetUpDropdown(new System.Collections.Generic.List<string>() { "Downloaded UGM Bundle", 
                                                                                          "Local File (.wav .mp3 .ogg)",
                                                                                          "Remote Server File (.wav .mp3 .ogg)" },
                                          null,
                                          null,
                                          new System.Collections.Generic.List<int>() { 0,
                                                                                       1,
                                                                                       2});

            //Populate available Bundles.
            GenerateAvailableBundles("moodpacks");

            //Setup the Option Data.
            string _TempOption = "";
            string[] AllOptions;
            // Same token split as the other editors: empty Options gives one empty token, no pipe
            // gives a single token, otherwise split on '|'.
            if (string.IsNullOrEmpty(ElementData.Options))
                AllOptions = new string[] { "" };
            else if (ElementData.Options.Contains("|"))
                AllOptions = ElementData.Options.Split('|');
            else
                AllOptions = new string[] { ElementData.Options };

            //Setup Sfx Item Information

            ButtonNameInput.text = ElementData.Title;

            // FILESRC holds the source number. The type dropdown's values 0, 1 and 2 equal their
            // positions, so converting with GetIntValueByIndex lands on the same index, and code
            // below compares DropDownField.value directly with 0, 1 and 2. Elements without
            // FILESRC default to the bundle source.
            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "FILESRC:", ref _TempOption))
                SFXTypeDropDown.DropDownField.value = SFXTypeDropDown.GetIntValueByIndex(int.Parse(_TempOption));
            else
                SFXTypeDropDown.DropDownField.value = 0;


            //Setup UGM SFX
            if (SFXTypeDropDown.DropDownField.value == 0)
            {
                FileNameEdit.AssignValues("");

                #region UGM Bundle Dropdown setup.
                // Index 0 is the no-bundle entry; it stays selected when no available bundle ID
                // equals the saved BundleID.
                BundleDropDown.DropDownField.value = 0;
                for (int i = 0; i < AvailableBundleID.Count; i++)
                {
                    if (AvailableBundleID[i] == ElementData.BundleID)
                    {
                        BundleDropDown.DropDownField.value = i;
                        break;
                    }
                }
                #endregion

                #region UGM Bundle Item Dropdown setup.
                if (BundleDropDown.DropDownField.value != 0)
                {
                    // Awaited so the item lists for the chosen bundle are in place before the loop
                    // below reads them.
                    yield return GenerateAvailableBundleItems(AvailableBundleID[BundleDropDown.DropDownField.value]);

                    BundleItemDropDown.DropDownField.value = 0;
                    // Tracks the ID of the most recent entry whose int data is positive, that is,
                    // a parent entry that has variants.
                    string _LastVariantID = null;
                    for (int i = 0; i < AvailableBundleItemID.Count; i++)
                    {
                        if (AvailableBundleItemIntDataList[i] > 0)
                            _LastVariantID = AvailableBundleItemID[i];

                        // With a VAR option saved, the first entry carrying the ID wins, which is
                        // the parent entry. VAR is only written when such an entry was selected,
                        // so this restores that choice.
                        if (AvailableBundleItemID[i] == ElementData.BundleItemID   //If ID matches and VAR specified.
                            && CS_CampaignPlayerFunctions.GetOption(AllOptions, "VAR:", ref _TempOption))
                        {
                            BundleItemDropDown.DropDownField.value = i;
                            break;
                        }
                        else if (AvailableBundleItemID[i] == ElementData.BundleItemID)      //If ID matches but no VAR specified.
                        {
                            // The first match for a parent with variants sets _LastVariantID on
                            // the same pass, so this branch picks the "(variant 1)" entry right
                            // after it. Example: item Rain with variants RainB and RainC is listed
                            // as Rain(2), Rain(-1), RainB(-1), RainC(-1). A saved ID Rain with no
                            // VAR selects the entry after the parent, while a saved RainB only
                            // matches at its own position and takes the else branch.
                            if (_LastVariantID == AvailableBundleItemID[i])       //If we found a Variant Header with the same ID as the last Variant and continue to this point,
                            {                                                     //  we have found the last variant for the ID and should default to the first ID that is not a Header. (v1)
                                BundleItemDropDown.DropDownField.value = i + 1;
                                break;
                            }
                            else
                            {
                                BundleItemDropDown.DropDownField.value = i;
                                break;
                            }
                        }
                    }
                } 
                else
                    yield return GenerateAvailableBundleItems();
                #endregion
            }

            //Setup File SFX
            else
            {
                // Both file sources keep their path or address in URL, so the two branches load
                // the same way.
                if (SFXTypeDropDown.DropDownField.value == 1)
                    FileNameEdit.AssignValues(ElementData.URL);        //Local file.
                else
                    FileNameEdit.AssignValues(ElementData.URL);        //Internet file.

                // Bundle selectors go back to index 0 so a file-based element carries no leftover
                // bundle choice.
                BundleDropDown.DropDownField.value = 0;
                BundleItemDropDown.DropDownField.value = 0;
            }

            //Setup advanced values/options.
            AutoStartToggle.isOn = CS_CampaignPlayerFunctions.GetOption(AllOptions, "AUTOSTART", ref _TempOption);
            // LOOP is a bare flag. GAP is only read while looping, and the gap field holds a
            // display text plus a numeric value, e.g. GAP:3 gives "3 Seconds" and 3.
            LoopToggle.isOn = CS_CampaignPlayerFunctions.GetOption(AllOptions, "LOOP", ref _TempOption);

            if (LoopToggle.isOn)
            {
                if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "GAP:", ref _TempOption))
                    LoopGapSecsEdit.AssignValues(_TempOption + " Seconds", _TempOption);
                else
                    LoopGapSecsEdit.AssignValues("None", "0");
            }
            else
                LoopGapSecsEdit.AssignValues("None", "0");

            // Volume is stored as a whole percentage; a missing VOL means full volume, 100.
            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "VOL:", ref _TempOption))
                VolumePercentageButton.AssignValues(int.Parse(_TempOption));
            else
                VolumePercentageButton.AssignValues(100);


            //Setup display.
            SetUpDisplay();


            #region Add Listener events.
            //Listen for the ON VALUE CHANGED events.
            SFXTypeDropDown.DropDownField.onValueChanged.AddListener(delegate (int _) {
                SetUpDisplay();
            });
            // The argument is the new dropdown index, not a bundle ID, and index 0 regenerates the
            // list without a bundle. The coroutine is started but not awaited, so the item
            // dropdown refills after the handler returns.
            BundleDropDown.DropDownField.onValueChanged.AddListener(delegate (int _NewBundleID)
            {
                if (_NewBundleID != 0)
                    StartCoroutine(GenerateAvailableBundleItems(AvailableBundleID[_NewBundleID]));
                else
                    StartCoroutine(GenerateAvailableBundleItems());
            });
            BundleItemDropDown.DropDownField.onValueChanged.AddListener(delegate (int _) {
                SetUpDisplay();
            });

            LoopToggle.onValueChanged.AddListener(delegate (bool x)
            {
                SetUpDisplay();
            });
            //Listen for Button Presses.
            LoopGapSecsEdit.InputFieldButton.onClick.AddListener(() =>
            {
                // Asks for a whole number from 0 to 100 seconds, starting at the current gap.
                // Cancelling and any value of 0 or less both set the gap back to None/0.
                ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _NewDetails = 
                    new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "Select loop end gap in seconds");

                _NewDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", delegate
                {
                    LoopGapSecsEdit.AssignValues("None", "0");
                });
                _NewDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Change", delegate (int x)
                {
                    if (x <= 0)
                        LoopGapSecsEdit.AssignValues("None", "0");
                    else
                        LoopGapSecsEdit.AssignValues(x.ToString() + " Seconds", x.ToString());
                });

                //Launch the Modal Panel
                CS_DialogModule.DialogController.GetQuickInt(_NewDetails, 0, 100, LoopGapSecsEdit.GetDBValueInt());
            });

            AutoStartToggle.onValueChanged.AddListener(delegate (bool x)
            {
                SetUpDisplay();
            });
            //Listen for Button Presses.
            FileNameEdit.InputFieldButton.onClick.AddListener(() =>
            {
                GetFileNameInformation();
            });
            //TEST BUTTONS
            PreviewStartButton.onClick.AddListener(() =>
            {                
                // Audio already playing for all players is stopped first so previews do not stack.
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.StopAudio((TNet.Target)CS_ServerConst.ENUM_Target.ALLPLAYERS, 0.0f, true, true);

                //Populate Preview data.

                if (SFXTypeDropDown.DropDownField.value == 0)
                {
                    // The bundle and item indexes pick IDs from the parallel lists, and the
                    // percentage becomes a 0–1 factor, e.g. 75 gives 0.75.
                    CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFX((TNet.Target)CS_ServerConst.ENUM_Target.ALLPLAYERS, AvailableBundleID[BundleDropDown.DropDownField.value], AvailableBundleItemID[BundleItemDropDown.DropDownField.value],
                                                                                     LoopToggle.isOn, VolumePercentageButton.GetDBValue() / 100.0f);
                }
                else if (SFXTypeDropDown.DropDownField.value == 1)
                {
                    // The stored local name is relative, so the audio folder for the current game
                    // set and campaign is put back in front of it here.
                    CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFXFile((TNet.Target)CS_ServerConst.ENUM_Target.ALLPLAYERS,
                                                                                         string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__,
                                                                                                       CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                                                                                                       CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID) +
                                                                                         FileNameEdit.GetDBValue(),
                                                                                         LoopToggle.isOn, VolumePercentageButton.GetDBValue() / 100.0f);
                }
                else if (SFXTypeDropDown.DropDownField.value == 2)
                {
                    // Remote files pass the stored address as is, with an extra false argument
                    // that the local-file call omits.
                    CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFXFile((TNet.Target)CS_ServerConst.ENUM_Target.ALLPLAYERS,
                                                                                         FileNameEdit.GetDBValue(),
                                                                                         LoopToggle.isOn, VolumePercentageButton.GetDBValue() / 100.0f,
                                                                                         false);
                }   
            });
            PreviewStopButton.onClick.AddListener(() =>
            {
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.StopAudio((TNet.Target)CS_ServerConst.ENUM_Target.ALLPLAYERS, 0.0f, true, true);
            });
            #endregion



            yield return null;
        }
        private void GetFileNameInformation()
        {
            // Each file source uses its own picker; for the bundle source neither branch runs.
            if (SFXTypeDropDown.DropDownField.value == 1)   //LOCAL FILES MUST BE AVAILABLE in the folder.
            {
                CS_UtilitiesModule.UtilitiesModuleInstance.SelectElementSound("Select SFX File", delegate (string _NewAudio)
                {
                    if (!string.IsNullOrEmpty(_NewAudio))
                    {
                        CS_DebugModule.Debug("LOCAL SOUND SELECTION: " + _NewAudio, false, false);
                        SoundFileName = _NewAudio;

                        // Names under five characters are refused. A kept name then has as many
                        // leading characters removed as the formatted campaign audio folder string
                        // has, so the stored name is relative to that folder. For example, a path
                        // twelve characters longer than the folder string keeps only its last
                        // twelve.
                        if (SoundFileName.Length < 5)
                        {
                            CS_DialogModule.DialogController.DisplayInformationBox("The Sound File is invalid:  Too Short.");
                            SoundFileName = "";
                        }

                        //Setup Locally Saved Files.
                        SoundFileName = string.IsNullOrEmpty(SoundFileName) ? "" :
                                        SoundFileName.Remove(0,        //No need to add the temp folder.
                                                            string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__,
                                                                          CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                                                                          CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID).Length);                        

                        FileNameEdit.AssignValues(SoundFileName);

                        SetUpDisplay();
                    }
                });
            }
            else if (SFXTypeDropDown.DropDownField.value == 2)   //INTERNET FILES MUST BE READACHABLE BY THE CLIENT.
            {
                // The prompt shows the current address when one is set.
                ModalPanelDetails _NewDetails = new ModalPanelDetails("Select Remote Sound File", 
                                                                      !string.IsNullOrEmpty(FileNameEdit.GetDBValue()) ? FileNameEdit.GetDBValue() : "Type in the URL of the remote sound file");

                _NewDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                _NewDetails.Button2Details = new EventButtonDetails("Add Remote", delegate { }, delegate (string x)
                {
                    CS_DebugModule.Debug("SOUND SELECTION: " + x, false, false);
                    SoundFileName = x;

                                // Entries under five characters are refused, and longer ones must
                                // start with HTTP in any letter case, which covers both http and
                                // https. A refused entry clears the field.
                                if (SoundFileName.Length < 5)
                                {
                                    CS_DialogModule.DialogController.DisplayInformationBox("The Sound File is invalid:  Too Short.");
                                    SoundFileName = "";
                                }
                                else if (SoundFileName.Length > 5 && !SoundFileName.ToUpper().StartsWith("HTTP"))
                                {
                                    CS_DialogModule.DialogController.DisplayInformationBox("The Sound File is invalid:  Must contain HTTP or HTTPS at the beginning.");
                                    SoundFileName = "";
                                }

                    FileNameEdit.AssignValues(SoundFileName);

                    SetUpDisplay();
                });

                //Launch the Modal Panel
                CS_DialogModule.DialogController.GetInput(_NewDetails, true);
            }
        }

        private void SetUpDisplay()
        {
            // Source 0 shows the bundle selectors and hides the file field; sources 1 and 2 do the
            // reverse, with the field title naming local or remote.
            FileNameEdit.gameObject.SetActive(SFXTypeDropDown.DropDownField.value != 0);
            FileNameEdit.SetTitleText(SFXTypeDropDown.DropDownField.value == 1 ? "Local Filename:" : "Remote Internet Filename:");

            BundleDropDown.gameObject.SetActive(SFXTypeDropDown.DropDownField.value == 0);
            BundleItemDropDown.gameObject.SetActive(SFXTypeDropDown.DropDownField.value == 0);

            LoopGapSecsEdit.gameObject.SetActive(false);    //Not currently functional.

            AutoStartText.gameObject.SetActive(AutoStartToggle.isOn);

            // Preview is offered when a real bundle and item are both chosen or when the file
            // field has a value; stop is enabled exactly when start is.
            PreviewStartButton.interactable = (BundleDropDown.DropDownField.value > 0 && BundleItemDropDown.DropDownField.value > 0) ||
                                              !string.IsNullOrEmpty(FileNameEdit.GetDBValue());
            PreviewStopButton.interactable = PreviewStartButton.interactable;

        }

        protected override void PopulateNewElementData()
        {
            ElementData.Title = ButtonNameInput.text;


            if (SFXTypeDropDown.DropDownField.value == 0)
            {
                ElementData.URL = "";       //Not used by UGM files.

                // Bundle and item IDs are saved only when both selectors are past index 0;
                // otherwise both are blank.
                ElementData.BundleID = (BundleDropDown.DropDownField.value > 0 && BundleItemDropDown.DropDownField.value > 0) ?
                                       AvailableBundleID[BundleDropDown.DropDownField.value] :
                                       "";

                ElementData.BundleItemID = (BundleDropDown.DropDownField.value > 0 && BundleItemDropDown.DropDownField.value > 0) ?
                                           AvailableBundleItemID[BundleItemDropDown.DropDownField.value] :
                                           "";
            }
            else
            {
                if (SFXTypeDropDown.DropDownField.value == 1)       //Local File.
                    ElementData.URL = FileNameEdit.GetDBValue();
                else if (SFXTypeDropDown.DropDownField.value == 2)  //Remote File.
                    ElementData.URL = FileNameEdit.GetDBValue();

                ElementData.BundleID = "";       //Not used by file.
                ElementData.BundleItemID = "";   //Not used by file.
            }




            // Example: a local file with looping on, gap 0, volume 80 and autostart off produces
            // "FILESRC:1|LOOP|VOL:80|". FILESRC and VOL are always written.
            StringBuilder _sb = new StringBuilder();

            _sb.Append("FILESRC:");
            _sb.Append(SFXTypeDropDown.GetIntValueByIndex(SFXTypeDropDown.DropDownField.value));
            _sb.Append("|");

            // VAR records the selected entry's variant count, which is positive only on a parent
            // entry with variants, e.g. VAR:2. Loading only checks whether VAR is present.
            if (SFXTypeDropDown.DropDownField.value == 0 && AvailableBundleItemIntDataList[BundleItemDropDown.DropDownField.value] > 0)
            {
                _sb.Append("VAR:");
                _sb.Append(AvailableBundleItemIntDataList[BundleItemDropDown.DropDownField.value].ToString());
                _sb.Append("|");
            }

            if (AutoStartToggle.isOn)
            {
                _sb.Append("AUTOSTART");
                _sb.Append("|");
            }

            if (LoopToggle.isOn)
            {
                _sb.Append("LOOP");
                _sb.Append("|");

                // GAP is written only for a positive gap, so a gap of 0 leaves just LOOP.
                if (LoopGapSecsEdit.GetDBValueInt() > 0)
                {
                    _sb.Append("GAP:");
                    _sb.Append(LoopGapSecsEdit.GetDBValueInt());
                    _sb.Append("|");
                }
            }

            _sb.Append("VOL:");
            _sb.Append(VolumePercentageButton.GetDBValue());
            _sb.Append("|");

            ElementData.Options = _sb.ToString();
        }

        protected override IEnumerator AfterSave()
        {
            // Only the local source refers to a file in the campaign audio folder, so only it is
            // checked.
            if (SFXTypeDropDown.DropDownField.value == 1)       //LOCAL FILE:  Make sure the file copy thread is complete.
            {
                //No need to attempt copying this file if it doesn't even exist.
                if (!string.IsNullOrEmpty(FileNameEdit.GetDBValue()))
                {
                    // The full path is lower-cased (as the file was written) before the lock check.
                    FileInfo _FileToCheck = new FileInfo(CS_UtilitiesFileIO.ReplaceMainFilePath(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__,
                                                                                                              CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                                                                                                              CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID
                                                                                            ) + FileNameEdit.GetDBValue()
                                                                                        ));

                    // Checks once per second while the file reports as locked, holding back the
                    // rest of the save until it is free.
                    while (CS_UtilitiesFileIO.IsFileLocked(_FileToCheck))
                        yield return new WaitForSeconds(1);
                }
            }

            yield return null;
        }

        
        /// <summary>
        /// Each SFX item adds one entry to the three parallel lists (ID, display text, int data),
        /// with the variant count as its int data. An item with variants then adds a "(variant 1)"
        /// entry that reuses the item's own ID, plus one entry per variant string numbered from 2,
        /// all marked -1. These -1 and positive values are what the load matching and the VAR
        /// option read.
        /// </summary>
        protected override void AddApplicableBundleItems(DS_BundlePackIndex _BundleContent)
        {
            int _VariantCount;
            foreach (DS_BundlePackIndex.DS_SFXData _Item in _BundleContent.SFXData)
            {
                _VariantCount = 0;

                AvailableBundleItemID.Add(_Item.ID);
                // Items without a name are shown by their ID.
                if (_Item.Variants.Count > 0)
                    AvailableBundleItemDisplayList.Add(string.Format("{0} <i>(with variants)</i>", string.IsNullOrEmpty(_Item.Name) ? _Item.ID : _Item.Name));
                else
                    AvailableBundleItemDisplayList.Add(string.IsNullOrEmpty(_Item.Name) ? _Item.ID : _Item.Name);
                AvailableBundleItemIntDataList.Add(_Item.Variants.Count);        //Set the raw Variant count only here so the parent header is visible for the ID with MS.

                if (_Item.Variants.Count > 0)        //Setup an empty header for all variant Sfx ID's.
                {
                    AvailableBundleItemID.Add(_Item.ID);
                    AvailableBundleItemDisplayList.Add(string.Format("{0} (variant 1)", string.IsNullOrEmpty(_Item.Name) ? _Item.ID : _Item.Name));
                    AvailableBundleItemIntDataList.Add(-1);     //For indicating a Header Item Variant.
                }

                foreach (string _Variant in _Item.Variants)
                {
                    _VariantCount++;
                    AvailableBundleItemID.Add(_Variant);
                    AvailableBundleItemDisplayList.Add(string.Format("{0} (variant {1})", string.IsNullOrEmpty(_Item.Name) ? _Item.ID : _Item.Name, _VariantCount + 1));
                    AvailableBundleItemIntDataList.Add(-1);     //For indicating a standard Variant Item.
                }
            }
        }
    }
}
