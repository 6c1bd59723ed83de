/*
 * Shows one game set in an editable panel and writes edits back to both the shared game-set list
 * and that set's own JSON file. OpenViewer keeps the list entry, reads the per-set file and hands
 * control to the base class. LoadViewer and SaveViewer both rely on that stored entry and file
 * data, so OpenViewer must run before either of them. SetUpComponents wires each control so that a
 * confirmed edit sets Dirty and updates only the on-screen value. SaveViewer then copies those
 * values into both data objects and persists them.
 */
using System.Collections;
using System.Linq;
using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.ImageUtils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_GameSetViewer : BC_Viewer
    {
        /// <summary>
        /// Entry from the shared game-set list; LoadViewer reads it and SaveViewer writes into it.
        /// </summary>
        private DS_GameSetsJSON.DS_GameSetData ViewerData;
        /// <summary>
        /// Contents of the set's GameSetSingle JSON file, read in OpenViewer and rewritten in full
        /// by SaveViewer.
        /// </summary>
        private DS_GameSetSingleJSON ViewerSingleData;

        /// <summary>
        /// LoadViewer always disables the edit buttons on ID and BaseID, so these two only display
        /// values.
        /// </summary>
        [Header("ReadOnly Components")] [SerializeField] private CS_EditWithButton ID = null;
        [SerializeField] private CS_EditWithButton BaseID = null;

        [Header("Child Components")] [SerializeField] private CS_ClickableLabel NameLabel = null;
        [SerializeField] private Button IconImageButton = null;
        [SerializeField] private Image IconImage = null;
        [SerializeField] private Toggle IsVisible = null;
        [SerializeField] private CS_EditWithButton SubTitle = null;
        [SerializeField] private CS_EditWithButton Description = null;
        [SerializeField] private CS_EditWithButton Stats = null;
        [SerializeField] private CS_DropDownWithButtonNew SpectatorIDDropDown = null;

        protected override IEnumerator SetUpComponents()
        {
            StartCoroutine(base.SetUpComponents());

            // Each text edit opens an input dialog seeded with the current text. Cancel does
            // nothing. Update sets Dirty and changes only the displayed value, and nothing is
            // stored until SaveViewer runs.
            NameLabel.onClickActions = () =>
            {
                ModalPanelDetails details = new ModalPanelDetails("Change Name", NameLabel.TMProText.text)
                {
                    Button1Details = new EventButtonDetails("Cancel", () => { }),
                    Button2Details = new EventButtonDetails("Update", () => { }, OnFinished: (string x) =>
                    {
                        Dirty = true;
                        NameLabel.TMProText.text = x;
                    })
                };

                CS_DialogModule.DialogController.GetInput(details);
            };

            IconImageButton.onClick.AddListener(() =>
            {
                Dirty = true;

                // ViewerData.ID is read when the button is clicked, not at setup, so the image
                // path always matches the set currently open.
                string filepath = string.Format(CS_GlobalConst.__JSON_GAMESET__ + "gsimage.png", ViewerData.ID);
                StartCoroutine(SelectImage(IconImage, "Pick New Portrait Image", filepath));
            });

            // The new toggle value is ignored here; SaveViewer reads IsVisible.isOn directly.
            IsVisible.onValueChanged.AddListener((bool _) => Dirty = true);

            SubTitle.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails details = new ModalPanelDetails("Change Sub Title", SubTitle.GetDisplayText())
                {
                    Button1Details = new EventButtonDetails("Cancel", () => { }),
                    Button2Details = new EventButtonDetails("Update", () => { }, OnFinished: (string x) =>
                    {
                        Dirty = true;
                        SubTitle.AssignValues(x);
                    })
                };

                CS_DialogModule.DialogController.GetInput(details);
            });
            Description.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails details = new ModalPanelDetails("Change Description", Description.GetDisplayText())
                {
                    Button1Details = new EventButtonDetails("Cancel", () => { }),
                    Button2Details = new EventButtonDetails("Update", () => { }, OnFinished: (string x) =>
                    {
                        Dirty = true;
                        Description.AssignValues(x);
                    })
                };

                // Description and Stats use a multi-line input that accepts newlines, while Name
                // and SubTitle use the default single-line call.
                CS_DialogModule.DialogController.GetInput(details, true, TMP_InputField.ContentType.Standard,
                    TMP_InputField.LineType.MultiLineNewline);
            });
            Stats.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails details = new ModalPanelDetails("Change Stats", Stats.GetDisplayText())
                {
                    Button1Details = new EventButtonDetails("Cancel", () => { }),
                    Button2Details = new EventButtonDetails("Update", () => { }, OnFinished: (string x) =>
                    {
                        Dirty = true;
                        Stats.AssignValues(x);
                    })
                };

                CS_DialogModule.DialogController.GetInput(details, true, TMP_InputField.ContentType.Standard,
                    TMP_InputField.LineType.MultiLineNewline);
            });


            // The names and the IDs come from the same sequence with the same entry prepended, so
            // dropdown index i maps to IDs[i]. For example, templates A (ID 5) and B (ID 9) give
            // the options [default, A, B] and the IDs [0, 5, 9], so index 0 stands for ID 0.
            SpectatorIDDropDown.SetUpDropdown(
                CS_GlobalData.GlobalDataInstance.SpectatorTemplatesData.SpectatorTemplateJSON.SpectatorTemplateData
                    .Prepend(new DS_SpectatorTemplatesJSON.DS_SpectatorTemplateData()
                    {
                        ID = 0
                        , Name = "UGM Default Template"
                    })
                    .Select(_Templates => _Templates.Name).ToList()
                , null
                , CS_GlobalData.GlobalDataInstance.SpectatorTemplatesData.SpectatorTemplateJSON.SpectatorTemplateData
                    .Prepend(new DS_SpectatorTemplatesJSON.DS_SpectatorTemplateData()
                    {
                        ID = 0
                        , Name = "UGM Default Template"
                    })
                    .Select(_Templates => _Templates.ID).ToArray());
            SpectatorIDDropDown.DropDownField.onValueChanged.AddListener((int _Index) => Dirty = true);

            // Setup finishes in one frame.
            yield return null;
        }

        public void OpenViewer(bool _ReadOnly, DS_GameSetsJSON.DS_GameSetData _GameSetData, UnityAction _onCloseAction)
        {
            ViewerData = _GameSetData;

            // The path is the root, then the set ID, then "/GameSetSingle.json". For example, ID 7
            // gives "<root>7/GameSetSingle.json". SaveViewer builds the same path so that it
            // overwrites this file.
            string filepath = string.Format("{0}{1}/GameSetSingle{2}", CS_GlobalConst.__JSON_GAMESETS_ROOT__,
                ViewerData.ID, ".json");
            ViewerSingleData =
                JsonUtility.FromJson<DS_GameSetSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(filepath));

            OpenViewerInternal(_ReadOnly, _onCloseAction);
        }

        protected override void SaveViewer()
        {
            // The base save runs before any data here is updated.
            base.SaveViewer();

            string filepath = string.Format("{0}{1}/GameSetSingle{2}", CS_GlobalConst.__JSON_GAMESETS_ROOT__,
                ViewerData.ID, ".json");

            // The toggle shows visibility, so it is stored inverted as HideGameSet. LoadViewer
            // applies the same inversion.
            ViewerData.HideGameSet = !IsVisible.isOn;
            ViewerData.Name = NameLabel.TMProText.text;
            ViewerData.SubTitle = SubTitle.GetDBValue();
            ViewerData.Description = Description.GetDBValue();
            ViewerData.Stats = Stats.GetDBValue();
            // The selected index is turned back into a template ID through the array built in
            // SetUpComponents, so index 0 stores ID 0.
            ViewerData.SpectatorID = SpectatorIDDropDown.GetUIntValueByIndex(SpectatorIDDropDown.DropDownField.value)
                .Value;
            
            // Only name, subtitle, description and stats are copied into the per-set file.
            // Visibility and spectator ID are stored only in the list entry.
            ViewerSingleData.Name = NameLabel.TMProText.text;
            ViewerSingleData.SubTitle = SubTitle.GetDBValue();
            ViewerSingleData.Description = Description.GetDBValue();
            ViewerSingleData.Stats = Stats.GetDBValue();

            // The list is saved first and its lookup rebuilt, then the per-set file is written as
            // indented JSON.
            CS_GlobalData.GlobalDataInstance.GameSetsData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.RebuildLookup();
            CS_UtilitiesFileIO.FileWriteAllText(filepath,
                JsonUtility.ToJson(ViewerSingleData, true));
        }

        protected override void LoadViewer()
        {
            string filepath = string.Format(CS_GlobalConst.__JSON_GAMESET__ + "gsimage.png",
                ViewerData.ID);
            ID.AssignValues(ViewerData.ID);
            BaseID.AssignValues(ViewerData.BaseGameSetID);
            // The image loads as a coroutine, so it can appear after the rest of the fields are
            // filled. The on-disk path is passed together with the set's bundle ID and fallback
            // asset names.
            StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(IconImage, filepath
                , ViewerData.BundleID
                , "gsimage"
                , "freshinstall/ugm_core_fresh_install"
                , "newgameseticon"
            ));
            IsVisible.isOn = !ViewerData.HideGameSet;
            NameLabel.TMProText.text = ViewerData.Name;
            SubTitle.AssignValues(ViewerData.SubTitle);
            Description.AssignValues(ViewerData.Description);
            Stats.AssignValues(ViewerData.Stats);
            // GetIndex turns the stored ID back into the index of the list built at setup.
            SpectatorIDDropDown.DropDownField.value = SpectatorIDDropDown.GetIndex(ViewerData.SpectatorID);

            ID.InputFieldButton.interactable = false;
            BaseID.InputFieldButton.interactable = false;
            // Most controls are locked if either the set is marked ReadOnlySet or the viewer was
            // opened read-only. The visibility toggle is locked only by the viewer's read-only
            // flag.
            IconImageButton.interactable = !ViewerData.ReadOnlySet && !ReadOnly;
            IsVisible.interactable = !ReadOnly;
            NameLabel.Interactable = !ViewerData.ReadOnlySet && !ReadOnly;
            SubTitle.InputFieldButton.interactable = !ViewerData.ReadOnlySet && !ReadOnly;
            Description.InputFieldButton.interactable = !ViewerData.ReadOnlySet && !ReadOnly;
            Stats.InputFieldButton.interactable = !ViewerData.ReadOnlySet && !ReadOnly;
            SpectatorIDDropDown.SetEnabled(!ViewerData.ReadOnlySet && !ReadOnly);
            // The base load is called last, after every field and interactable state is set.
            base.LoadViewer();
        }

    }
}
