/*
 * Shows one lore record, titled by its Category, and lets the user add, duplicate, remove or
 * change lore records. PopulatePanel stores the record as MainData, renders its description and
 * attaches the button handlers once. ClearPanel blanks the text and disables the per-record
 * buttons. Add, Duplicate and Remove ask for confirmation through the shared dialog controller
 * before acting, while Edit opens directly. Each editing path instantiates a CS_LoreEditor under
 * the game dialog's transform; its callback destroys the editor and, on success, has
 * MainEditorWindow refresh the search.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using SellaTro.Data;


namespace SellaTro
{
    public class CS_LoreDetailPanel : MonoBehaviour
    {
        [Header("Dialog Specific")]
        public ScrollRect DialogScrollRect = null;
        /// <summary>
        /// Its visibility comes from _ExposeControls and is forced off for the "NOTHING FOUND"
        /// placeholder.
        /// </summary>
        public GameObject EditorControls = null;
        public Button AddButton = null;
        public Button DuplicateButton = null;
        public Button DeleteButton = null;
        public Button EditButton = null;

        [Header("Lore Specific Fields")]
        public TextMeshProUGUI Title = null;
        public TextMeshProUGUI Source = null;
        public Image Portrait = null;
        public CS_TMPLinkable Description = null;

        /// <summary>
        /// Assigned in code by the owning compendium editor. Adding and every editor callback
        /// dereference it, so it must be set before the buttons are used.
        /// </summary>
        [NonSerialized] public CS_CompendiumDataEditorLore MainEditorWindow = null;

        //Private variables
        private DS_LoreJSON.DS_LoreData MainData = null;
        /// <summary>
        /// Makes the AddListener block run only once; repeated PopulatePanel calls would otherwise
        /// attach duplicate handlers, and one click would fire each of them.
        /// </summary>
        private bool ListenersAssigned = false;
        /// <summary>
        /// The editor most recently instantiated; the completion callbacks destroy it through this
        /// field.
        /// </summary>
        private CS_LoreEditor LoreEditor = null;
        [SerializeField] private GameObject LoreEditorPrefab = null;

        #region "VIEW FUNCTIONS"
        /// <summary>
        /// Repeated calls only swap MainData and refresh the text. The handlers attached on the
        /// first call read MainData when clicked, so they follow the current selection. Only
        /// DialogScrollRect may be left unassigned.
        /// </summary>
        public void PopulatePanel(DS_LoreJSON.DS_LoreData _LoreData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
        {
            MainData = _LoreData;

            //Set the Title
            Title.text = MainData.Category;

            // This may be overridden at the end of the method when the category is the
            // placeholder.
            EditorControls.SetActive(_ExposeControls);
            AddButton.gameObject.SetActive(_ExposeAddButton);

            //Set the sourcr
            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(MainData.SourceID);

            //COMBINED LORE SECTION
            StringBuilder CombinedTextShort = new StringBuilder();
            // Unlike the location panel, no action-script notice is added. An empty Description
            // gives the linkable text an empty string.
            if (!String.IsNullOrEmpty(MainData.Description)) CombinedTextShort.AppendFormat("<style=Description>{0}</style><br><br>", MainData.Description);
            Description.SetText(CombinedTextShort.ToString());

            //Start the scroll at the top
            if (DialogScrollRect != null) DialogScrollRect.verticalNormalizedPosition = 1.0f;

            //Set the listeners
            if (!ListenersAssigned)
            {
                // Each of the three data-changing buttons goes through a confirmation whose second
                // button runs the action; Cancel has an empty body.
                AddButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails ModalDetails = new ModalPanelDetails("", "Do you want to add a new Lore?");

                    ModalDetails.Button1Details = new EventButtonDetails("Cancel",
                        () =>
                        {
                            //Nothing to do here, just bail
                        });
                    ModalDetails.Button2Details = new EventButtonDetails("Add New Lore",
                    () =>
                         {
                             AddData();
                         });

                    CS_DialogModule.DialogController.AskQuestion(ModalDetails, true);
                });

                DuplicateButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails ModalDetails = new ModalPanelDetails("", "Do you want to duplicate the selected Lore?");

                    ModalDetails.Button1Details = new EventButtonDetails("Cancel",
                        () =>
                        {
                            //Nothing to do here, just bail
                        });
                    ModalDetails.Button2Details = new EventButtonDetails("Duplicate Lore",
                    () =>
                         {
                             DuplicateData();
                         });

                    CS_DialogModule.DialogController.AskQuestion(ModalDetails, true);
                });

                DeleteButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails ModalDetails = new ModalPanelDetails("", "Do you want to remove the selected Lore?");

                    ModalDetails.Button1Details = new EventButtonDetails("Cancel",
                        () =>
                        {
                            //Nothing to do here, just bail
                        });
                    ModalDetails.Button2Details = new EventButtonDetails("Remove Lore",
                    () =>
                        {
                            DeleteData();
                        });

                    CS_DialogModule.DialogController.AskQuestion(ModalDetails, true);
                });

                // Edit skips the confirmation and opens the editor straight away.
                EditButton.onClick.AddListener(() =>
                {
                    EditData();
                });

                ListenersAssigned = true;
            }

            // Undoes the disabling done by ClearPanel for any real record.
            DuplicateButton.interactable = true;
            DeleteButton.interactable = true;
            EditButton.interactable = true;
            // The placeholder is detected by Category rather than a name, and its controls are
            // hidden so it cannot be changed or removed.
            if (MainData.Category == "NOTHING FOUND") EditorControls.SetActive(false);
        }

        /// <summary>
        /// Disables only the per-record buttons. AddButton, EditorControls visibility and MainData
        /// stay as they were.
        /// </summary>
        public void ClearPanel()
        {
            Title.text = "Nothing Selected";
            Source.text = "";
            Description.ClearText();

            DuplicateButton.interactable = false;
            DeleteButton.interactable = false;
            EditButton.interactable = false;
        }
        #endregion

        #region "DATA FUNCTIONS"
        private void AddData()
        {
            // The search text is cleared only when adding; the duplicate and edit paths keep it.
            MainEditorWindow.CompendiumEditorController.SearchInput.text = "";

            //Create the editor window
            LoreEditor = Instantiate(LoreEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_LoreEditor>();

            //Send through a blank DS
            LoreEditor.SetData(null);

            //Populate it
            LoreEditor.PopulatePanel(
                "New Lore",
                CS_GlobalCollections.ENUM_EditMode.Add,
                (_Success, _ID) =>
                {
                    //Destroy the editor
                    if (LoreEditor != null) Destroy(LoreEditor.gameObject);

                    //Refresh
                    if (_Success) MainEditorWindow.RefreshSearch(_ID);
                }
                );
        }

        /// <summary>
        /// Like AddData, but passes the current MainData in Duplicate mode and does not touch the
        /// search text.
        /// </summary>
        private void DuplicateData()
        {
            //Create the editor window
            LoreEditor = Instantiate(LoreEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_LoreEditor>();

            //Send through this data which will populate the data
            LoreEditor.SetData(MainData);

            //Populate it
            LoreEditor.PopulatePanel(
                "Duplicate Lore",
                CS_GlobalCollections.ENUM_EditMode.Duplicate,
                (_Success, _ID) =>
                {
                    //Destroy the editor
                    if (LoreEditor != null) Destroy(LoreEditor.gameObject);

                    //Refresh
                    if (_Success) MainEditorWindow.RefreshSearch(_ID);
                }
                );
        }

        /// <summary>
        /// The selected entry itself is removed, so other entries in the same category stay.
        /// </summary>
        private void DeleteData()
        {
            //Loop and find the equally displayed data and delete it
            for (int i = CS_GlobalData.GlobalDataInstance.LoreData.LoreJSON.LoreData.Count - 1; i >= 0; i--)
            {
                // Matches by identity, not by Category or Equals, so MainData must be the very
                // instance stored in LoreData. If no element matches, the loop ends without
                // removing, saving or refreshing.
                if (ReferenceEquals(CS_GlobalData.GlobalDataInstance.LoreData.LoreJSON.LoreData[i], MainData))
                {
                    // Saving then reloading, in that order, makes the reloaded list reflect the
                    // removal.
                    CS_GlobalData.GlobalDataInstance.LoreData.LoreJSON.LoreData.RemoveAt(i);

                    //Save
                    CS_GlobalData.GlobalDataInstance.LoreData.SaveJSON();
                    
                    //Reload
                    CS_GlobalData.GlobalDataInstance.LoreData.LoadJSON();

                    //Refresh
                    MainEditorWindow.RefreshSearch("NOTHING FOUND");
                    
                    // Stops after the first hit, so the loop never indexes the shortened list.
                    return;
                }
            }
        }

        /// <summary>
        /// Passes the current MainData in Edit mode. The callback's second value, named _TagIndex
        /// here, goes to RefreshSearch just as the ID does in the other paths.
        /// </summary>
        private void EditData()
        {
            //Create the editor window and send through this data
            LoreEditor = Instantiate(LoreEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_LoreEditor>();
            LoreEditor.SetData(MainData);
            LoreEditor.PopulatePanel(
                "Change Lore",
                CS_GlobalCollections.ENUM_EditMode.Edit,
                (_Success, _TagIndex) =>
                {
                    //Destroy the editor
                    if (LoreEditor != null) Destroy(LoreEditor.gameObject);

                    //Refresh
                    if (_Success) MainEditorWindow.RefreshSearch(_TagIndex);
                }
                );
        }
        #endregion
    }
}
