/*
 * Runs the campaign editing panel: it shows one campaign's summary record and its separate
 * per-campaign JSON file, lets the user edit them through dialogs and dropdowns, and writes the
 * edits back to both. SetUpComponents wires the control listeners and builds the status list.
 * OpenViewer stores the summary record, reads the matching single-campaign file, then hands off to
 * the base viewer. LoadViewer copies both records into the controls, and SaveViewer copies the
 * controls back into both records before saving. LoadViewer and SaveViewer both depend on
 * ViewerData and ViewerSingleData, which only OpenViewer assigns, and on the status lists that
 * SetUpComponents fills.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using SellaTro.Utilities.FileIO;
using SellaTro.Data;

namespace SellaTro
{
    /// <summary>
    /// The Campaigns view that allows editing campaigns with button and dropdown support.
    /// </summary>
    public class CS_CampaignViewer : BC_Viewer
    {
        /// <summary>
        /// Display-only fields: LoadViewer disables their buttons whatever the ReadOnly setting is,
        /// and both ID and CampaignID show ViewerData.CampaignID.
        /// </summary>
        [Header("ReadOnly Components")]
        [SerializeField] private CS_EditWithButton ID = null;
        [SerializeField] private CS_EditWithButton BaseID = null;
        [SerializeField] private CS_EditWithButton CampaignID = null;

        [Header("Child Components")]
        [SerializeField] private CS_ClickableLabel NameLabel = null;
        [SerializeField] private CS_DropDownWithButton StatusDropDown = null;
        [SerializeField] private Button IconImageButton = null;

        [SerializeField] private Image IconImage = null;
        [SerializeField] private Toggle IsVisible = null;

        [SerializeField] private CS_EditWithButton SubTitle = null;
        [SerializeField] private CS_EditWithButton Description = null;
        [SerializeField] private CS_EditWithButton Stats = null;
        [SerializeField] private CS_DropDownWithButtonNew SpectatorIDDropDown = null;

        /// <summary>
        /// ViewerData is the entry from the shared campaigns collection, which is saved through
        /// CampaignData.SaveJSON; ViewerSingleData holds the contents of the per-campaign
        /// CampaignSingle JSON file and is written back on its own.
        /// </summary>
        private DS_CampaignsJSON.DS_CampaignData ViewerData;
        private DS_CampaignSingleJSON ViewerSingleData;

        /// <summary>
        /// These are parallel lists: dropdown index i shows AvailableStatusesDisplayList[i] and
        /// stands for the status value AvailableStatusesID[i].
        /// </summary>
        List<string> AvailableStatusesDisplayList = new List<string>();
        List<int> AvailableStatusesID = new List<int>();

        /// <summary>
        /// Features sets up the components and adds all listeners to the buttons and controls.
        /// </summary>
        protected override IEnumerator SetUpComponents()
        {
            //base sets up ok button and closeview button and back drop. if null skips those
            StartCoroutine(base.SetUpComponents());

            // This must run before LoadViewer or SaveViewer, because both index into
            // AvailableStatusesID; with empty lists the dropdown index would fall outside the
            // list.
            GenerateAvailableStatuses();

            //Sets up Listener to NameLabel to popup Dialog box upon clicking Name
            NameLabel.onClickActions = () =>
            {
                ModalPanelDetails newmod = new ModalPanelDetails("Change Name", NameLabel.TMProText.text);
                newmod.Button1Details = new EventButtonDetails("Cancel", () => { });
                // Only the Update callback gets the entered text x, so Dirty is set and the label
                // changes only on Update; Cancel leaves both as they were.
                newmod.Button2Details = new EventButtonDetails("Update", () => { }, (x) => { Dirty = true; NameLabel.TMProText.text = x; });
                CS_DialogModule.DialogController.GetInput(newmod, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
            };

            //Sets up Listener to Status Dropdown
            StatusDropDown.DropDownField.onValueChanged.AddListener((_) => Dirty = true);

            //Sets up Listener to IconImage Onclick
            IconImageButton.onClick.AddListener(() =>
            {
                Dirty = true;
                // The campaign folder format is filled with the current game set ID and this
                // campaign's ID, then cpimage.png is appended. Dirty is set as soon as the button
                // is clicked, before any image is picked.
                string _ImagePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__ + "cpimage.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, ViewerData.CampaignID);
                StartCoroutine(this.SelectImage(IconImage, "Pick New Portrait Image", _ImagePath, null));

            });

            //Sets up Listener to IsVisible MarkDirty
            IsVisible.onValueChanged.AddListener((_) => Dirty = true);

            //Sets up Listener to SubTitle
            SubTitle.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails newmod = new ModalPanelDetails("Change Sub Title", SubTitle.GetDisplayText());
                newmod.Button1Details = new EventButtonDetails("Cancel", () => { });
                newmod.Button2Details = new EventButtonDetails("Update", () => { }, (x) => { Dirty = true; SubTitle.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(newmod, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
            });

            //Sets up Listener to Description Button
            Description.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails newmod = new ModalPanelDetails("Change Description", Description.GetDisplayText());
                newmod.Button1Details = new EventButtonDetails("Cancel", () => { });
                newmod.Button2Details = new EventButtonDetails("Update", () => { }, (x) => { Dirty = true; Description.AssignValues(x); });
                // Description and Stats use MultiLineNewline, so Enter adds a new line; Name and
                // SubTitle stay single-line.
                CS_DialogModule.DialogController.GetInput(newmod, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            //Sets up Listener to Stats Button
            Stats.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails newmod = new ModalPanelDetails("Change Stats", Stats.GetDisplayText());
                newmod.Button1Details = new EventButtonDetails("Cancel", () => { });
                newmod.Button2Details = new EventButtonDetails("Update", () => { }, (x) => { Dirty = true; Stats.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput(newmod, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // A placeholder template with ID 0 is put in front of the loaded templates. The names
            // and IDs come from the same sequence, so their indexes line up. For example,
            // templates {5,"A"} and {7,"B"} give names [Use Game Set Template, A, B] and IDs
            // [0,5,7], so choosing B (index 2) stores 7. Prepend builds a new sequence and does
            // not add the placeholder to the stored template list.
            SpectatorIDDropDown.SetUpDropdown(
                CS_GlobalData.GlobalDataInstance.SpectatorTemplatesData.SpectatorTemplateJSON.SpectatorTemplateData.Prepend(new DS_SpectatorTemplatesJSON.DS_SpectatorTemplateData() { ID = 0, Name = "Use Game Set Template" }).Select(_Templates => _Templates.Name).ToList(),
                null,
                CS_GlobalData.GlobalDataInstance.SpectatorTemplatesData.SpectatorTemplateJSON.SpectatorTemplateData.Prepend(new DS_SpectatorTemplatesJSON.DS_SpectatorTemplateData() { ID = 0, Name = "Use Game Set Template" }).Select(_Templates => _Templates.ID).ToArray());
            //Sets up Listener to SpectatorIDDropDown MarkDirty
            SpectatorIDDropDown.DropDownField.onValueChanged.AddListener((_Index) => Dirty = true);
            // The base setup was started as its own coroutine and is not awaited here, so this
            // method ends after one frame whether or not the base has finished.
            yield return null;
        }

        /// <summary>
        /// Loads JSON data and sets the viewer up with the available data.
        /// </summary>
        /// <param name="_ReadOnly">Whether the data should be read only or not.</param>
        /// <param name="_CampaignData">The data to populate the viewer with.</param>
        /// <param name="_onCloseAction">The action to run when the viewer closes.</param>
        public void OpenViewer(bool _ReadOnly, DS_CampaignsJSON.DS_CampaignData _CampaignData, UnityEngine.Events.UnityAction _onCloseAction)
        {
            ViewerData = _CampaignData;
            // The path is the formatted campaign folder followed by CampaignSingle.json;
            // SaveViewer builds the same path so it writes back to the file read here.
            string _CampaignJSONFilePath = string.Format("{0}CampaignSingle{1}", string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, ViewerData.CampaignID), ".json");
            // The file is read synchronously and replaces ViewerSingleData, so the single-campaign
            // data is ready before the base viewer opens.
            ViewerSingleData = JsonUtility.FromJson<DS_CampaignSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(_CampaignJSONFilePath));
            OpenViewerInternal(_ReadOnly, _onCloseAction);
        }

        protected override void SaveViewer()
        {
            base.SaveViewer();
            //callback from the save button
            string _CampaignJSONFilePath = string.Format("{0}CampaignSingle{1}", string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, ViewerData.CampaignID), ".json");

            //put the db save data here
            ViewerData.Status = (CS_GlobalCollections.ENUM_CampaignStatus)AvailableStatusesID[StatusDropDown.DropDownField.value];
            // The record stores a hide flag, so it is the inverse of the visibility toggle: toggle
            // on gives HideCampaign false.
            ViewerData.HideCampaign = !IsVisible.isOn;
            ViewerData.Name = NameLabel.TMProText.text;
            ViewerData.SubTitle = SubTitle.GetDBValue();
            ViewerData.Description = Description.GetDBValue();
            ViewerData.Stats = Stats.GetDBValue();

            //put the json save data here
            ViewerSingleData.Status = (CS_GlobalCollections.ENUM_CampaignStatus)AvailableStatusesID[StatusDropDown.DropDownField.value];
            ViewerSingleData.Name = NameLabel.TMProText.text;
            ViewerSingleData.SubTitle = SubTitle.GetDBValue();
            ViewerSingleData.Description = Description.GetDBValue();
            ViewerSingleData.Stats = Stats.GetDBValue();
            // The selected index maps back to a template ID through the array given to
            // SetUpDropdown; the placeholder entry saves 0.
            ViewerSingleData.OverrideSpectatorID = SpectatorIDDropDown.GetUIntValueByIndex(SpectatorIDDropDown.DropDownField.value).Value;

            // The collection is saved and its lookup rebuilt before the single file is written, so
            // lookups read the edited values such as the new name.
            CS_GlobalData.GlobalDataInstance.CampaignData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.RebuildLookup();
            CS_UtilitiesFileIO.FileWriteAllText(_CampaignJSONFilePath, UnityEngine.JsonUtility.ToJson(ViewerSingleData, true));
        }

        /// <summary>
        /// Sets the viewer up with the passed-in data. Also calls the base viewer LoadViewer.
        /// </summary>
        protected override void LoadViewer()
        {
            // The image path is built the same way as in the icon button listener.
            string _ImagePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__ + "cpimage.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, ViewerData.CampaignID);

            ID.AssignValues(ViewerData.CampaignID);
            BaseID.AssignValues(ViewerData.BaseGameSetID);
            CampaignID.AssignValues(ViewerData.CampaignID);

            // The image loads in a coroutine, so the icon can appear after the other fields are
            // filled. The call is given the file path, the bundle ID, the asset names cpimage and
            // newcampaignicon, and the current game set bundle.
            StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(IconImage, _ImagePath, ViewerData.BundleID, "cpimage", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon"));

            // Every enum value is checked, but only the one equal to the campaign's status
            // searches AvailableStatusesID for its index. For example, status 30 selects index 3,
            // Ready. If no status matches, the dropdown keeps the index it had before.
            foreach (int _StatusEnumValue in Enum.GetValues(typeof(CS_GlobalCollections.ENUM_CampaignStatus)).Cast<int>())
            {
                if (_StatusEnumValue == (int)ViewerData.Status)
                {
                    for (int x = 0; x < AvailableStatusesID.Count; x++)
                    {
                        if (AvailableStatusesID[x] == _StatusEnumValue)
                        {
                            StatusDropDown.DropDownField.value = x;
                            break;
                        }
                    }
                }
            }

            // In Unity, setting a toggle's isOn or a dropdown's value to a different value fires
            // onValueChanged, and the listeners added in SetUpComponents then set Dirty.
            IsVisible.isOn = !ViewerData.HideCampaign;
            NameLabel.TMProText.text = ViewerData.Name;
            SubTitle.AssignValues(ViewerData.SubTitle);
            Description.AssignValues(ViewerData.Description);
            Stats.AssignValues(ViewerData.Stats);

            // GetIndex turns the stored override ID into its option index; an ID of 0 selects the
            // Use Game Set Template entry at index 0.
            SpectatorIDDropDown.DropDownField.value = SpectatorIDDropDown.GetIndex(ViewerSingleData.OverrideSpectatorID);

            //enable or disable the components that we don't want user to edit
            ID.InputFieldButton.interactable = false;
            BaseID.InputFieldButton.interactable = false;
            CampaignID.InputFieldButton.interactable = false;

            // Every editable control follows ReadOnly, so a read-only open shows the values but
            // accepts no input.
            IconImageButton.interactable = !ReadOnly;
            StatusDropDown.DropDownField.interactable = !ReadOnly;
            IsVisible.interactable = !ReadOnly;
            NameLabel.Interactable = !ReadOnly;
            SubTitle.InputFieldButton.interactable = !ReadOnly;
            Description.InputFieldButton.interactable = !ReadOnly;
            Stats.InputFieldButton.interactable = !ReadOnly;
            SpectatorIDDropDown.SetEnabled(!ReadOnly, true);

            // The base LoadViewer runs last, after every control has been filled and its
            // interactable state set.
            base.LoadViewer();
        }

        /// <summary>
        /// Builds a fixed list of seven statuses, with values from 0 to 60 in steps of 10. It
        /// clears everything first, so calling it again does not add duplicate options.
        /// </summary>
        private void GenerateAvailableStatuses()
        {
            //Create Status List
            AvailableStatusesID.Clear();
            AvailableStatusesDisplayList.Clear();
            StatusDropDown.DropDownText.text = "";
            StatusDropDown.DropDownField.ClearOptions();

            // Value 0, None, goes in at index 0, so the default selection set below is None.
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

            StatusDropDown.DropDownField.AddOptions(AvailableStatusesDisplayList);
            StatusDropDown.SetUpControl();
            // Starts the selection at index 0; LoadViewer later changes it to match the campaign's
            // status.
            StatusDropDown.DropDownField.value = 0;
            StatusDropDown.RefreshSizes();
        }
    }
}
