/*
 * Shows one location record in a detail view and lets the user add, duplicate, remove or change
 * location records. PopulatePanel fills the title, source and description from a DS_LocationData,
 * keeps it as MainData, and attaches the four button handlers once. ClearPanel blanks the view and
 * disables the per-record buttons. Add, Duplicate and Remove first ask for confirmation through
 * the shared dialog controller, while Edit opens at once. Each editing path instantiates a
 * CS_LocationsEditor under the game dialog's transform, and its completion callback destroys that
 * editor and, on success, has MainEditorWindow refresh the search with the returned ID.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using SellaTro.Data;


namespace SellaTro
{
    public class CS_LocationsDetailPanel : MonoBehaviour
    {
        [Header("Dialog Specific")]
        public ScrollRect DialogScrollRect = null;
        /// <summary>
        /// Shown or hidden on each PopulatePanel call from _ExposeControls, and forced hidden when
        /// the record is the "NOTHING FOUND" placeholder.
        /// </summary>
        public GameObject EditorControls = null;
        public Button AddButton = null;
        public Button DuplicateButton = null;
        public Button DeleteButton = null;
        public Button EditButton = null;

        [Header("Location Specific Fields")]
        public TextMeshProUGUI Title = null;
        public TextMeshProUGUI Source = null;
        public Image Portrait = null;
        public CS_TMPLinkable Description = null;

        /// <summary>
        /// Not serialized, so the owning compendium editor must assign it before any button is
        /// used; AddData and every editor callback dereference it.
        /// </summary>
        [NonSerialized] public CS_CompendiumDataEditorLocations MainEditorWindow = null;

        //Private variables
        private DS_LocationsJSON.DS_LocationData MainData = null;
        /// <summary>
        /// Guards the one-time AddListener calls in PopulatePanel; without it every repopulate
        /// would stack another handler, and one click would open several dialogs.
        /// </summary>
        private bool ListenersAssigned = false;
        /// <summary>
        /// Holds the most recently opened editor so the completion callbacks can destroy it.
        /// </summary>
        private CS_LocationsEditor LocationEditor = null;
        [SerializeField] private GameObject LocationEditorPrefab = null;

        #region "VIEW FUNCTIONS"
        /// <summary>
        /// Called again whenever the selection changes. The handlers read MainData only when
        /// clicked, so they act on the record from the latest call. Only DialogScrollRect is
        /// null-checked; the other references must be set in the inspector.
        /// </summary>
        public void PopulatePanel(DS_LocationsJSON.DS_LocationData _LocationData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
        {
            MainData = _LocationData;

            //Set the Title
            Title.text = MainData.Name;

            // This visibility can be overridden at the end of the method for the placeholder
            // record.
            EditorControls.SetActive(_ExposeControls);
            AddButton.gameObject.SetActive(_ExposeAddButton);

            //Set the sourcr
            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(MainData.SourceID);

            //COMBINED LORE SECTION
            StringBuilder CombinedTextShort = new StringBuilder();
            // Example: Description "Old ruins" with an action script gives "<style=Description>Old
            // ruins</style><br><br>" followed by the centred green notice. If both fields are
            // empty, the panel gets an empty string.
            if (!String.IsNullOrEmpty(MainData.Description)) CombinedTextShort.AppendFormat("<style=Description>{0}</style><br><br>", MainData.Description);
            if (!String.IsNullOrEmpty(MainData.ActionScript)) CombinedTextShort.Append("<align=center><color=green>HAS ACTION SCRIPT ASSIGNED</color></align>");
            Description.SetText(CombinedTextShort.ToString());

            //Start the scroll at the top
            if (DialogScrollRect != null) DialogScrollRect.verticalNormalizedPosition = 1.0f;

            //Set the listeners
            if (!ListenersAssigned)
            {
                // Add, Duplicate and Delete each open a two-button confirmation. Only the second
                // button's action changes anything; Cancel does nothing.
                AddButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails ModalDetails = new ModalPanelDetails("", "Do you want to add a new location?");

                    ModalDetails.Button1Details = new EventButtonDetails("Cancel",
                        () =>
                        {
                            //Nothing to do here, just bail
                        });
                    ModalDetails.Button2Details = new EventButtonDetails("Add New Location",
                    () =>
                         {
                             AddData();
                         });

                    CS_DialogModule.DialogController.AskQuestion(ModalDetails, true);
                });

                DuplicateButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails ModalDetails = new ModalPanelDetails("", "Do you want to duplicate the selected location?");

                    ModalDetails.Button1Details = new EventButtonDetails("Cancel",
                        () =>
                        {
                            //Nothing to do here, just bail
                        });
                    ModalDetails.Button2Details = new EventButtonDetails("Duplicate Location",
                    () =>
                         {
                             DuplicateData();
                         });

                    CS_DialogModule.DialogController.AskQuestion(ModalDetails, true);
                });

                DeleteButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails ModalDetails = new ModalPanelDetails("", "Do you want to remove the selected location?");

                    ModalDetails.Button1Details = new EventButtonDetails("Cancel",
                        () =>
                        {
                            //Nothing to do here, just bail
                        });
                    ModalDetails.Button2Details = new EventButtonDetails("Remove Location",
                    () =>
                        {
                            DeleteData();
                        });

                    CS_DialogModule.DialogController.AskQuestion(ModalDetails, true);
                });

                // Edit opens the editor directly, with no confirmation step.
                EditButton.onClick.AddListener(() =>
                {
                    EditData();
                });

                ListenersAssigned = true;
            }

            // Re-enables the buttons that ClearPanel disables, so a cleared panel becomes usable
            // again once it is repopulated.
            DuplicateButton.interactable = true;
            DeleteButton.interactable = true;
            EditButton.interactable = true;
            // A record named "NOTHING FOUND" is treated as the empty-result placeholder, so its
            // controls are hidden and it cannot be edited, duplicated or removed.
            if (MainData.Name == "NOTHING FOUND") EditorControls.SetActive(false);
        }

        /// <summary>
        /// Leaves MainData and the visibility of EditorControls unchanged. Only the three
        /// per-record buttons are disabled, and AddButton stays usable.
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
        /// <summary>
        /// Opens the editor in Add mode with no source record. The callback uses Unity's overloaded
        /// null test, which also treats an already destroyed editor as null, and refreshes only
        /// when the editor reports success.
        /// </summary>
        private void AddData()
        {
            // Only the add path clears the search text; duplicate and edit keep it.
            MainEditorWindow.CompendiumEditorController.SearchInput.text = "";

            //Create the editor window
            LocationEditor = Instantiate(LocationEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_LocationsEditor>();

            //Send through a blank DS
            LocationEditor.SetData(null);

            //Populate it
            LocationEditor.PopulatePanel(
                "New Location",
                CS_GlobalCollections.ENUM_EditMode.Add,
                (_Success, _ID) =>
                {
                    //Destroy the editor
                    if (LocationEditor != null) Destroy(LocationEditor.gameObject);

                    //Refresh
                    if (_Success) MainEditorWindow.RefreshSearch(_ID);
                }
                );
        }

        /// <summary>
        /// Follows the same flow as AddData, but hands the editor the current MainData in Duplicate
        /// mode and leaves the search text alone.
        /// </summary>
        private void DuplicateData()
        {
            //Create the editor window
            LocationEditor = Instantiate(LocationEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_LocationsEditor>();

            //Send through this data which will populate the data
            LocationEditor.SetData(MainData);

            //Populate it
            LocationEditor.PopulatePanel(
                "Duplicate Location",
                CS_GlobalCollections.ENUM_EditMode.Duplicate,
                (_Success, _ID) =>
                {
                    //Destroy the editor
                    if (LocationEditor != null) Destroy(LocationEditor.gameObject);

                    //Refresh
                    if (_Success) MainEditorWindow.RefreshSearch(_ID);
                }
                );
        }

        /// <summary>
        /// This matches the selected entry itself, or on name, ignoring case, if it is not listed. Only the last matching entry is
        /// removed, because the loop runs backwards and returns after the first hit. If nothing
        /// matches, nothing is saved and the list is not refreshed.
        /// </summary>
        private void DeleteData()
        {
            // IndexOf returns -1 when MainData is not an element of the list, which switches the
            // loop below from index matching to name matching. Example: with five entries and
            // MainData at index 2, the loop visits 4, 3 and 2 and removes index 2. If MainData is
            // absent and entries 1 and 3 are both named "Cave", index 3 is removed.
            int SelectedIndex = CS_GlobalData.GlobalDataInstance.LocationListData.LocationJSON.LocationData.IndexOf(MainData);

            //Loop and find the equally displayed data and delete it
            for (int i = CS_GlobalData.GlobalDataInstance.LocationListData.LocationJSON.LocationData.Count - 1; i >= 0; i--)
            {
                // The name match throws if any stored entry has a null Name.
                if (SelectedIndex >= 0 ? i == SelectedIndex : CS_GlobalData.GlobalDataInstance.LocationListData.LocationJSON.LocationData[i].Name.Equals(MainData.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // The list is changed in memory first, then SaveJSON and LoadJSON run in that
                    // order, so the reload reflects the removal.
                    CS_GlobalData.GlobalDataInstance.LocationListData.LocationJSON.LocationData.RemoveAt(i);

                    //Save
                    CS_GlobalData.GlobalDataInstance.LocationListData.SaveJSON();
                    
                    //Reload
                    CS_GlobalData.GlobalDataInstance.LocationListData.LoadJSON();

                    //Refresh
                    MainEditorWindow.RefreshSearch("NOTHING FOUND");
                    
                    // Stopping here also means the loop never indexes the list after it has
                    // shrunk.
                    return;
                }
            }
        }

        /// <summary>
        /// Opens the editor in Edit mode on the current MainData. As in the other paths, the new
        /// instance replaces whatever LocationEditor held, and the callback destroys the instance
        /// that the field refers to when it fires.
        /// </summary>
        private void EditData()
        {
            //Create the editor window and send through this data
            LocationEditor = Instantiate(LocationEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_LocationsEditor>();
            LocationEditor.SetData(MainData);
            LocationEditor.PopulatePanel(
                "Change Location",
                CS_GlobalCollections.ENUM_EditMode.Edit,
                (_Success, _ID) =>
                {
                    //Destroy the editor
                    if (LocationEditor != null) Destroy(LocationEditor.gameObject);

                    //Refresh
                    if (_Success) MainEditorWindow.RefreshSearch(_ID);
                }
                );
        }
        #endregion
    }
}
