/*
 * Lets the user view and edit one campaign location record in a panel built on BC_Viewer.
 * SetUpComponents fills the status and card-type dropdowns and wires each editable control to a
 * modal input or an image picker; every accepted change sets Dirty. OpenViewer stores the record
 * that LoadViewer later copies into the controls. SaveViewer copies the controls back into the
 * record, writes the locations JSON and rebuilds its lookup. The parallel ID and display lists map
 * dropdown indices to enum integers, so they must be filled before LoadViewer or SaveViewer index
 * into them.
 */
using SellaTro.Data;
using SellaTro.Utilities;
using SellaTro.Utilities.FileIO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_CampaignLocationViewer : BC_Viewer
    {
        // Child Components
        [Header("ReadOnly Components")]
        [SerializeField] private CS_EditWithButton ID = null;
        /// <summary>
        /// Identity fields shown for reference only; LoadViewer disables their buttons whatever the
        /// ReadOnly flag is.
        /// </summary>
        [SerializeField] private CS_EditWithButton BaseID = null;
        [SerializeField] private CS_EditWithButton CampaignID = null;
        [SerializeField] private CS_EditWithButton CampaignChapterID = null;
        [SerializeField] private CS_EditWithButton CampaignLocationID = null;
        [Header("Child Components")]
        [SerializeField] private CS_ClickableLabel NameLabel = null;
        [SerializeField] private CS_EditWithButton MapLabel = null;
        [SerializeField] private CS_DropDownWithButton StatusDropDown = null;
        [SerializeField] private CS_DropDownWithButton CardTypeDropDown = null;
        [SerializeField] private Button IconImageButton = null;
        [SerializeField] private Image IconImage = null;
        [SerializeField] private Button MapImageButton = null;
        [SerializeField] private Image MapImage = null;
        [SerializeField] private CS_EditWithButton SubTitle = null;
        [SerializeField] private CS_EditWithButton Description = null;
        [SerializeField] private CS_EditWithButton Stats = null;

        // Private Variables
        private List<string> AvailableStatusesDisplayList = new List<string>();
        /// <summary>
        /// Parallel to AvailableStatusesDisplayList and to the dropdown options: position i in each
        /// refers to the same status, e.g. option 3 is "Ready" with ID 30.
        /// </summary>
        private List<int> AvailableStatusesID = new List<int>();
        private List<string> AvailableCardTypeDisplayList = new List<string>();
        /// <summary>
        /// Same parallel-list rule as the status lists, for the card-type dropdown.
        /// </summary>
        private List<int> AvailableCardTypeID = new List<int>();

        // Child Objects
        private DS_CampaignLocationsJSON.DS_CampaignLocationData ViewerData;



        // Below are functions that are used to content populate on bind only
        protected override IEnumerator SetUpComponents()
        {
            // This needs to be called first
            StartCoroutine(base.SetUpComponents());

            // Both generators clear their lists and options before refilling, so running setup
            // again does not duplicate entries.
            GenerateAvailableStatuses();
            GenerateAvailableSpecialCardTypes();

            // Opens a text-input modal prefilled with the current name. Cancel does nothing;
            // Update writes the typed text to the label and sets Dirty. Nothing reaches ViewerData
            // until SaveViewer.
            NameLabel.onClickActions = () =>
            {
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("Change Name", NameLabel.TMProText.text);
                _ModelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                _ModelDetails.Button2Details = new EventButtonDetails("Update", () => { }, (x) => { Dirty = true; NameLabel.TMProText.text = x; });
                CS_DialogModule.DialogController.GetInput(_ModelDetails);
            };
            // Any change of selection marks the viewer dirty; the chosen index is only turned into
            // an enum value in SaveViewer.
            StatusDropDown.DropDownField.onValueChanged.AddListener((_) => { Dirty = true; });
            CardTypeDropDown.DropDownField.onValueChanged.AddListener((_) => { Dirty = true; });
            IconImageButton.onClick.AddListener(() =>
            {
                // Dirty is set on click, before SelectImage runs, so opening the picker is enough
                // to mark the viewer changed.
                Dirty = true;
                // The chapter/location suffix is appended to the format constant before
                // string.Format fills its placeholders with the current game set and campaign IDs;
                // ChapterID 2 and LocationID 5 give a name ending "chap_2_loc_5.png". LoadViewer
                // builds the same path, so both must stay identical for a picked image to be the
                // one loaded next time.
                string _BundlePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__ + "chap_" + ViewerData.ChapterID.ToString() + "_loc_" + ViewerData.LocationID.ToString() + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
                StartCoroutine(SelectImage(IconImage, $"Pick New Portrait Image", _BundlePath));
            });
            MapImageButton.onClick.AddListener(() =>
            {
                Dirty = true;
                // Same path rule as the portrait, using the maps folder constant instead.
                string _BundlePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + "chap_" + ViewerData.ChapterID.ToString() + "_loc_" + ViewerData.LocationID.ToString() + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
                StartCoroutine(SelectImage(MapImage, $"Pick New Map Image", _BundlePath));
            });
            MapLabel.InputFieldButton.onClick.AddListener(() =>
            {
                // Shows the control's display text in the modal, while SaveViewer stores
                // GetDBValue, so the two forms of the value may differ.
                ModalPanelDetails _ModelDetails = new ModalPanelDetails($"Change Map Label", MapLabel.GetDisplayText());
                _ModelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                _ModelDetails.Button2Details = new EventButtonDetails("Update", () => { }, (x) => { Dirty = true; MapLabel.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(_ModelDetails, true);
            });
            SubTitle.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails _ModelDetails = new ModalPanelDetails($"Change Sub Title", SubTitle.GetDisplayText());
                _ModelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                _ModelDetails.Button2Details = new EventButtonDetails("Update", () => { }, (x) => { Dirty = true; SubTitle.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(_ModelDetails, true);
            });
            Description.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails _ModelDetails = new ModalPanelDetails($"Change Description", Description.GetDisplayText());
                _ModelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                _ModelDetails.Button2Details = new EventButtonDetails("Update", () => { }, (x) => { Dirty = true; Description.AssignValues(x); });
                // Description and Stats use a multi-line input so the user can enter line breaks;
                // the single-line fields above use the shorter overload.
                CS_DialogModule.DialogController.GetInput(_ModelDetails, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.MultiLineNewline);
            });
            Stats.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails _ModelDetails = new ModalPanelDetails($"Change Stats", Stats.GetDisplayText());
                _ModelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                _ModelDetails.Button2Details = new EventButtonDetails("Update", () => { }, (x) => { Dirty = true; Stats.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(_ModelDetails, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.MultiLineNewline);
            });

            // Finishes the coroutine after one frame; the base setup was started as its own
            // coroutine and is not awaited here.
            yield return null;
        }

        public void OpenViewer(bool _ReadOnly, DS_CampaignLocationsJSON.DS_CampaignLocationData _CampaignLocationData, UnityAction _onCloseAction)
        {
            // LoadViewer and the image click handlers read ViewerData, so it is stored before the
            // base open logic runs.
            ViewerData = _CampaignLocationData;

            // This needs to be called first
            OpenViewerInternal(_ReadOnly, _onCloseAction);
        }

        protected override void SaveViewer()
        {
            // Base save runs first; the field copies below follow it.
            base.SaveViewer();

            ViewerData.Name = NameLabel.TMProText.text;
            ViewerData.MapLabel = MapLabel.GetDBValue();
            // The dropdown index is mapped through the ID list before the cast: index 4 gives 40,
            // which becomes the matching ENUM_CampaignStatus value.
            ViewerData.Status = (CS_GlobalCollections.ENUM_CampaignStatus)AvailableStatusesID[StatusDropDown.DropDownField.value];
            ViewerData.CardType = (CS_GlobalCollections.ENUM_CampaignCardTypes)AvailableCardTypeID[CardTypeDropDown.DropDownField.value];
            ViewerData.SubTitle = SubTitle.GetDBValue();
            ViewerData.Description = Description.GetDBValue();
            ViewerData.Stats = Stats.GetDBValue();

            // Writes the whole locations data set to JSON, then rebuilds the lookup from the same
            // collection.
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.RebuildLookup();
        }

        // Below are base methods from BC_Viewer that can be overwritten
        protected override void LoadViewer()
        {
            // These default paths use the same format as the image click handlers.
            string DefaultImageFilePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__ + "chap_" + ViewerData.ChapterID.ToString() + "_loc_" + ViewerData.LocationID.ToString() + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            string DefaultMapFilePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + "chap_" + ViewerData.ChapterID.ToString() + "_loc_" + ViewerData.LocationID.ToString() + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            ID.AssignValues(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
            BaseID.AssignValues(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID);
            CampaignID.AssignValues(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            CampaignChapterID.AssignValues(ViewerData.ChapterID.ToString());
            CampaignLocationID.AssignValues(ViewerData.LocationID.ToString());

            // Images load in a separate coroutine, so the fields below are filled without waiting
            // for them.
            StartCoroutine(LoadTheImages(DefaultImageFilePath, DefaultMapFilePath));

            // Looks for the enum value equal to the record's status, then for its index in
            // AvailableStatusesID; a Status of 40 selects index 4. If the value is not in the
            // list, the dropdown keeps its current selection. The break leaves only the inner
            // loop.
            foreach (int _Status in System.Enum.GetValues(typeof(CS_GlobalCollections.ENUM_CampaignStatus)).Cast<int>())
            {
                if (_Status == (int)ViewerData.Status)
                {
                    for (int i = 0; i < AvailableStatusesID.Count; i++)
                    {
                        if (AvailableStatusesID[i] == _Status)
                        {
                            StatusDropDown.DropDownField.value = i;
                            break;
                        }
                    }
                }
            }

            // Same lookup for the card type: CardType 10 selects index 1 ("Simple Story Text").
            foreach (int _CardType in System.Enum.GetValues(typeof(CS_GlobalCollections.ENUM_CampaignCardTypes)).Cast<int>())
            {
                if (_CardType == (int)ViewerData.CardType)
                {
                    for (int i = 0; i < AvailableCardTypeID.Count; i++)
                    {
                        if (AvailableCardTypeID[i] == _CardType)
                        {
                            CardTypeDropDown.DropDownField.value = i;
                            break;
                        }
                    }
                }
            }

            NameLabel.TMProText.text = ViewerData.Name;
            MapLabel.AssignValues(ViewerData.MapLabel);
            SubTitle.AssignValues(ViewerData.SubTitle);
            Description.AssignValues(ViewerData.Description);
            Stats.AssignValues(ViewerData.Stats);

            // The identity fields are always locked; the controls below follow the ReadOnly flag.
            ID.InputFieldButton.interactable = false;
            BaseID.InputFieldButton.interactable = false;
            CampaignID.InputFieldButton.interactable = false;
            CampaignChapterID.InputFieldButton.interactable = false;
            CampaignLocationID.InputFieldButton.interactable = false;
            IconImageButton.interactable = !ReadOnly;
            MapImageButton.interactable = !ReadOnly;
            StatusDropDown.DropDownField.interactable = !ReadOnly;
            CardTypeDropDown.DropDownField.interactable = !ReadOnly;
            NameLabel.Interactable = !ReadOnly;
            MapLabel.InputFieldButton.interactable = !ReadOnly;
            SubTitle.InputFieldButton.interactable = !ReadOnly;
            Description.InputFieldButton.interactable = !ReadOnly;
            Stats.InputFieldButton.interactable = !ReadOnly;

            // This needs to be called last
            base.LoadViewer();
        }

        /// <summary>
        /// Loads the icon and then the map image in turn. The icon's bundle asset name comes from
        /// its file name without extension, while the map uses the record's BundleMapImageID.
        /// </summary>
        private IEnumerator LoadTheImages(string _ImageFileName, string _MapFileName)
        {
            yield return CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(IconImage, _ImageFileName, ViewerData.BundleID, CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_ImageFileName), CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon");
            yield return CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(MapImage, _MapFileName, ViewerData.BundleID, ViewerData.BundleMapImageID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon");
        }

        // Child Functions
        private void GenerateAvailableStatuses()
        {
            // Resets both lists, the caption text and the dropdown options so the rebuilt lists
            // start empty and stay aligned.
            AvailableStatusesID.Clear();
            AvailableStatusesDisplayList.Clear();
            StatusDropDown.DropDownText.text = "";

            StatusDropDown.DropDownField.ClearOptions();

            // SaveViewer casts these integers straight to ENUM_CampaignStatus, so each must be a
            // value of that enum, and LoadViewer finds the selection by matching them.
            AvailableStatusesID.Add(0);
            AvailableStatusesDisplayList.Add("None");

            AvailableStatusesID.Add(10);
            AvailableStatusesDisplayList.Add("In Development");

            AvailableStatusesID.Add(20);
            AvailableStatusesDisplayList.Add("Not Ready");

            AvailableStatusesID.Add(30);
            AvailableStatusesDisplayList.Add("Ready");

            AvailableStatusesID.Add(40);
            AvailableStatusesDisplayList.Add("Active");

            AvailableStatusesID.Add(50);
            AvailableStatusesDisplayList.Add("Completed");

            AvailableStatusesID.Add(60);
            AvailableStatusesDisplayList.Add("Archived");

            // Options are added in list order, which keeps dropdown index i aligned with
            // AvailableStatusesID[i].
            StatusDropDown.DropDownField.AddOptions(AvailableStatusesDisplayList);

            StatusDropDown.SetUpControl();
            // Defaults to "None" until LoadViewer selects the record's status.
            StatusDropDown.DropDownField.value = 0;
            StatusDropDown.RefreshSizes();
        }

        /// <summary>
        /// Builds the card-type options like GenerateAvailableStatuses does; these IDs are cast to
        /// ENUM_CampaignCardTypes in SaveViewer and compared in LoadViewer.
        /// </summary>
        private void GenerateAvailableSpecialCardTypes()
        {
            AvailableCardTypeID.Clear();
            AvailableCardTypeDisplayList.Clear();
            CardTypeDropDown.DropDownText.text = "";

            CardTypeDropDown.DropDownField.ClearOptions();

            AvailableCardTypeID.Add(0);
            AvailableCardTypeDisplayList.Add("Normal");

            AvailableCardTypeID.Add(10);
            AvailableCardTypeDisplayList.Add("Simple Story Text");

            CardTypeDropDown.DropDownField.AddOptions(AvailableCardTypeDisplayList);

            CardTypeDropDown.SetUpControl();
            // Defaults to "Normal" until LoadViewer selects the record's card type.
            CardTypeDropDown.DropDownField.value = 0;
            CardTypeDropDown.RefreshSizes();
        }
    }
}
