/*
 * Shows one school record in a detail panel and connects its Add, Duplicate, Delete and Edit
 * buttons to changes on the shared school list. PopulatePanel fills the title, source and
 * rich-text description from the record, stores it in MainData and wires the button handlers once.
 * ClearPanel blanks the view and disables the buttons that need a selection. Add, Duplicate and
 * Delete ask for confirmation through a modal dialog first; Edit opens the editor straight away.
 * The editor actions spawn an editor prefab whose callback destroys it and, on success, has
 * MainEditorWindow refresh its search with the returned ID, while deletion edits the global list
 * in place, saves, reloads and refreshes.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SellaTro
{
    public class CS_SchoolsDetailPanel : MonoBehaviour
    {
        [Header("Dialog Specific")]
        public ScrollRect DialogScrollRect = null;
        public GameObject EditorControls = null;
        public Button AddButton = null;
        public Button DuplicateButton = null;
        public Button DeleteButton = null;
        public Button EditButton = null;

        [Header("School Specific Fields")]
        public TextMeshProUGUI Title = null;
        public TextMeshProUGUI Source = null;
        public Image Portrait = null;
        public CS_TMPLinkable Description = null;


        [NonSerialized]
        public CS_CompendiumDataEditorSchools MainEditorWindow = null;
        /// <summary>
        /// The record last passed to PopulatePanel. The button handlers read it when they run, not
        /// when they are wired, so they act on whichever record is shown at click time.
        /// </summary>
        private Data.DS_SchoolsJSON.DS_SchoolsData MainData = null;
        /// <summary>
        /// Makes the listener wiring happen once; without it each PopulatePanel call would stack
        /// another handler and one click would open several dialogs.
        /// </summary>
        private bool ListenersAssigned = false;
        /// <summary>
        /// The editor opened last; the completion callbacks read this field at call time to find
        /// what to destroy.
        /// </summary>
        private CS_SchoolsEditor SchoolEditor = null;
        [SerializeField]
        private GameObject SchoolEditorPrefab = null;


        // All Shared Methods


        public void PopulatePanel(Data.DS_SchoolsJSON.DS_SchoolsData _SchoolData, bool _ShowAllDetails = true, bool _ExposeControls = true, bool _ExposeAddButton = true)
        {
            // A null record throws at the Name read below. _ShowAllDetails has a default like the
            // other flags, so callers may pass only the record.
            MainData = _SchoolData;
            Title.text = MainData.Name;

            // Visibility comes from the flags first; the NOTHING FOUND check at the end runs later
            // so it can override _ExposeControls.
            EditorControls.SetActive(_ExposeControls);
            AddButton.gameObject.SetActive(_ExposeAddButton);

            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(MainData.SourceID);

            StringBuilder sbDescription = new StringBuilder();

            // Example: empty Description with ActionScript set yields only the centered green
            // notice; both empty yields an empty string, which still replaces the previous text.
            if (!string.IsNullOrEmpty(MainData.Description))
                sbDescription.AppendFormat("<style=Description>{0}</style><br><br>", MainData.Description);
            if (!string.IsNullOrEmpty(MainData.ActionScript))
                sbDescription.Append("<align=center><color=green>HAS ACTION SCRIPT ASSIGNED</color></align>");
            Description.SetText(sbDescription.ToString());

            // A normalized value of 1 is the top of a ScrollRect, so each record starts scrolled
            // to its title.
            if (DialogScrollRect != null)
                DialogScrollRect.verticalNormalizedPosition = 1;

            if (!ListenersAssigned)
            {
                AddButton.onClick.AddListener(() => {
                    ModalPanelDetails modalDialogBoxDetails = new ModalPanelDetails("", "Do you want to add a new school?");
                    modalDialogBoxDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    modalDialogBoxDetails.Button2Details = new EventButtonDetails("Add New School", () => { AddData(); });
                    CS_DialogModule.DialogController.AskQuestion(modalDialogBoxDetails);
                });

                DuplicateButton.onClick.AddListener(() => {
                    ModalPanelDetails modalDialogBoxDetails = new ModalPanelDetails("", "Do you want to duplicate the selected school?");
                    modalDialogBoxDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    modalDialogBoxDetails.Button2Details = new EventButtonDetails("Duplicate School", () => { DuplicateData(); });
                    CS_DialogModule.DialogController.AskQuestion(modalDialogBoxDetails);
                });

                DeleteButton.onClick.AddListener(() => {
                    ModalPanelDetails modalDialogBoxDetails = new ModalPanelDetails("", "Do you want to remove the selected school?");
                    modalDialogBoxDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    modalDialogBoxDetails.Button2Details = new EventButtonDetails("Remove School", () => { DeleteData(); });
                    CS_DialogModule.DialogController.AskQuestion(modalDialogBoxDetails);
                });

                EditButton.onClick.AddListener(() => { EditData(); });

                ListenersAssigned = true;
            }

            // Undoes what ClearPanel disabled. AddButton is left alone in both places because
            // AddData does not use MainData.
            DuplicateButton.interactable = true;
            DeleteButton.interactable = true;
            EditButton.interactable = true;

            // Exact, case-sensitive comparison; a record with this name leaves the editor controls
            // hidden whatever _ExposeControls said.
            if (MainData.Name == "NOTHING FOUND")
                EditorControls.SetActive(false);
        }


        /// <summary>
        /// Leaves MainData, the listeners and the control visibility unchanged; a later
        /// PopulatePanel restores text and button states.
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


        // Control Buttons
        void AddData()
        {
            // The search box is emptied before the editor opens; the ID returned in the callback
            // is what RefreshSearch then receives.
            MainEditorWindow.CompendiumEditorController.SearchInput.text = "";
            SchoolEditor = Instantiate(SchoolEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SchoolsEditor>();
            // Passing null instead of MainData means the editor starts without the selected
            // record.
            SchoolEditor.SetData(null);
            SchoolEditor.PopulatePanel("New School", CS_GlobalCollections.ENUM_EditMode.Add, (_Success, _ID) => {
                // Unity's null check is false for an editor already destroyed, which keeps this
                // from destroying it twice; when _Success is false the list is not refreshed.
                if (SchoolEditor != null) Destroy(SchoolEditor.gameObject);
                if (_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }

        void DuplicateData()
        {
            SchoolEditor = Instantiate(SchoolEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SchoolsEditor>();
            SchoolEditor.SetData(MainData);
            SchoolEditor.PopulatePanel("Duplicate School", CS_GlobalCollections.ENUM_EditMode.Duplicate, (_Success, _ID) => {
                if (SchoolEditor != null) Destroy(SchoolEditor.gameObject);
                if (_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }

        void DeleteData()
        {
            // Scans from the end and removes only the first case-insensitive name match. Going
            // backwards keeps RemoveAt from shifting unvisited indices. Example: names A, b, B
            // with selection b remove index 2 (B) and leave A, b.
            for (int i = CS_GlobalData.GlobalDataInstance.SchoolListData.SchoolsJSON.SchoolsData.Count - 1; i >= 0; --i)
            {
                if (CS_GlobalData.GlobalDataInstance.SchoolListData.SchoolsJSON.SchoolsData[i].Name.Equals(MainData.Name, StringComparison.OrdinalIgnoreCase))
                {
                    CS_GlobalData.GlobalDataInstance.SchoolListData.SchoolsJSON.SchoolsData.RemoveAt(i);
                    // The removal is saved before LoadJSON runs. If no name matches, nothing is
                    // saved and the search is not refreshed.
                    CS_GlobalData.GlobalDataInstance.SchoolListData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.SchoolListData.LoadJSON();
                    // The same name PopulatePanel checks to hide the editor controls.
                    MainEditorWindow.RefreshSearch("NOTHING FOUND");
                    break;
                }
            }
        }

        void EditData()
        {
            // Same flow as DuplicateData but in Edit mode, and EditButton calls it without a
            // confirmation dialog.
            SchoolEditor = Instantiate(SchoolEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SchoolsEditor>();
            SchoolEditor.SetData(MainData);
            SchoolEditor.PopulatePanel("Change School", CS_GlobalCollections.ENUM_EditMode.Edit, (_Success, _ID) => {
                if (SchoolEditor != null) Destroy(SchoolEditor.gameObject);
                if (_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }
    }
}
