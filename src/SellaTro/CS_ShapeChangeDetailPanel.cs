/*
 * Shows one shape change record in a detail panel and connects its buttons to add, duplicate, edit
 * and delete operations on the global shape change list. PopulatePanel copies the record's name,
 * source and description into the view, remembers the record in MainData and attaches the click
 * handlers the first time only. Add, Duplicate and Delete go through a confirmation modal, and
 * Edit does not. Editor actions create a CS_ShapeChangeEditor under the dialog controller; the
 * callback destroys it and, on success, passes the returned ID to MainEditorWindow.RefreshSearch.
 * Deletion removes one name match from the global list, saves, reloads and refreshes with NOTHING
 * FOUND.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SellaTro
{
    public class CS_ShapeChangeDetailPanel : MonoBehaviour
    {
        [Header("Dialog Specific")]
        public ScrollRect DialogScrollRect = null;
        public GameObject EditorControls = null;
        public Button AddButton = null;
        public Button DuplicateButton = null;
        public Button DeleteButton = null;
        public Button EditButton = null;

        [Header("Shape Change Specific Fields")]
        public TextMeshProUGUI Title = null;
        public TextMeshProUGUI Source = null;
        public Image Portrait = null;
        public CS_TMPLinkable Description = null;


        [NonSerialized]
        public CS_CompendiumDataEditorShapeChange MainEditorWindow = null;
        /// <summary>
        /// The selected record; handlers read it when clicked, so after another PopulatePanel call
        /// they act on the new record.
        /// </summary>
        private Data.DS_ShapeChangeJSON.DS_ShapeChangeData MainData = null;
        /// <summary>
        /// One-time guard for the listener wiring; repeated wiring would fire each action once per
        /// PopulatePanel call.
        /// </summary>
        private bool ListenersAssigned = false;
        /// <summary>
        /// The editor opened last; callbacks destroy whatever this field points at when they run.
        /// </summary>
        private CS_ShapeChangeEditor ShapeChangeEditor = null;
        [SerializeField]
        private GameObject ShapeChangeEditorPrefab = null;


        // All Shared Methods


        public void PopulatePanel(Data.DS_ShapeChangeJSON.DS_ShapeChangeData _ShapeChangeData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
        {
            // A null record throws at the Name read below. _ShowAllDetails is accepted but nothing
            // in this method reads it.
            MainData = _ShapeChangeData;
            Title.text = MainData.Name;

            // Applied before the NOTHING FOUND check, so that check can still hide EditorControls.
            EditorControls.SetActive(_ExposeControls);
            AddButton.gameObject.SetActive(_ExposeAddButton);

            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(MainData.SourceID);

            StringBuilder sbDescription = new StringBuilder();

            // The description goes inside a TextMeshPro style tag followed by two line breaks.
            // Example: Description "Wolf form" becomes "<style=Description>Wolf
            // form</style><br><br>"; an empty one gives an empty string.
            if (!string.IsNullOrEmpty(MainData.Description))
                sbDescription.AppendFormat("<style=Description>{0}</style><br><br>", MainData.Description);
            Description.SetText(sbDescription.ToString());

            // Scrolls to the top (normalized 1), because the previous record may have been
            // scrolled down.
            if (DialogScrollRect != null)
                DialogScrollRect.verticalNormalizedPosition = 1;

            // Handlers capture only the panel, which is why wiring them once covers every later
            // record.
            if (!ListenersAssigned)
            {
                AddButton.onClick.AddListener(() => {
                    ModalPanelDetails modalDialogBoxDetails = new ModalPanelDetails("", "Do you want to add a new shape change?");
                    modalDialogBoxDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    modalDialogBoxDetails.Button2Details = new EventButtonDetails("Add New Shape Change", () => { AddData(); });
                    CS_DialogModule.DialogController.AskQuestion(modalDialogBoxDetails);
                });

                DuplicateButton.onClick.AddListener(() => {
                    ModalPanelDetails modalDialogBoxDetails = new ModalPanelDetails("", "Do you want to duplicate the selected shape change?");
                    modalDialogBoxDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    modalDialogBoxDetails.Button2Details = new EventButtonDetails("Duplicate Shape Change", () => { DuplicateData(); });
                    CS_DialogModule.DialogController.AskQuestion(modalDialogBoxDetails);
                });

                DeleteButton.onClick.AddListener(() => {
                    ModalPanelDetails modalDialogBoxDetails = new ModalPanelDetails("", "Do you want to remove the selected shape change?");
                    modalDialogBoxDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    modalDialogBoxDetails.Button2Details = new EventButtonDetails("Remove Shape Change", () => { DeleteData(); });
                    CS_DialogModule.DialogController.AskQuestion(modalDialogBoxDetails);
                });

                EditButton.onClick.AddListener(() => { EditData(); });

                ListenersAssigned = true;
            }

            // Reverses ClearPanel; AddButton stays enabled throughout because AddData does not use
            // MainData.
            DuplicateButton.interactable = true;
            DeleteButton.interactable = true;
            EditButton.interactable = true;

            // Exact-case match; this name keeps the editor controls hidden even when
            // _ExposeControls is true.
            if (MainData.Name == "NOTHING FOUND")
                EditorControls.SetActive(false);
        }


        /// <summary>
        /// MainData and listeners stay as they were; only displayed text and button states change.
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
            // The search input is emptied before the editor opens; on success the search is
            // refreshed with the new ID.
            MainEditorWindow.CompendiumEditorController.SearchInput.text = "";
            ShapeChangeEditor = Instantiate(ShapeChangeEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_ShapeChangeEditor>();
            // Null tells the editor there is no source record, unlike Duplicate and Edit, which
            // pass MainData.
            ShapeChangeEditor.SetData(null);
            ShapeChangeEditor.PopulatePanel("New Shape Change", CS_GlobalCollections.ENUM_EditMode.Add, (_Success, _ID) => {
                // Destroyed editors compare equal to null in Unity, so this check avoids a second
                // Destroy; a false _Success skips the refresh.
                if (ShapeChangeEditor != null) Destroy(ShapeChangeEditor.gameObject);
                if (_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }

        void DuplicateData()
        {
            ShapeChangeEditor = Instantiate(ShapeChangeEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_ShapeChangeEditor>();
            // Seeds the editor with the shown record; the editor's Duplicate mode decides what
            // happens to it.
            ShapeChangeEditor.SetData(MainData);
            ShapeChangeEditor.PopulatePanel("Duplicate Shape Change", CS_GlobalCollections.ENUM_EditMode.Duplicate, (_Success, _ID) => {
                if (ShapeChangeEditor != null) Destroy(ShapeChangeEditor.gameObject);
                if (_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }

        void DeleteData()
        {
            // Scans from the end with a case-insensitive name match and breaks after the first
            // removal. Example: names Bear, Wolf, wolf with selection Wolf remove index 2 (wolf)
            // and keep Bear, Wolf.
            for (int i = CS_GlobalData.GlobalDataInstance.ShapeChangeData.ShapeChangeJSON.ShapeChangeData.Count - 1; i >= 0; --i)
            {
                if (CS_GlobalData.GlobalDataInstance.ShapeChangeData.ShapeChangeJSON.ShapeChangeData[i].Name.Equals(MainData.Name, StringComparison.OrdinalIgnoreCase))
                {
                    CS_GlobalData.GlobalDataInstance.ShapeChangeData.ShapeChangeJSON.ShapeChangeData.RemoveAt(i);
                    // The removal is written before LoadJSON runs; when nothing matches, no save
                    // or refresh happens.
                    CS_GlobalData.GlobalDataInstance.ShapeChangeData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.ShapeChangeData.LoadJSON();
                    // NOTHING FOUND is the name PopulatePanel checks to hide the editor controls.
                    MainEditorWindow.RefreshSearch("NOTHING FOUND");
                    break;
                }
            }
        }

        void EditData()
        {
            // Called directly by EditButton without a confirmation step; otherwise the same flow
            // as DuplicateData in Edit mode.
            ShapeChangeEditor = Instantiate(ShapeChangeEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_ShapeChangeEditor>();
            ShapeChangeEditor.SetData(MainData);
            ShapeChangeEditor.PopulatePanel("Change Shape Change", CS_GlobalCollections.ENUM_EditMode.Edit, (_Success, _ID) => {
                if (ShapeChangeEditor != null) Destroy(ShapeChangeEditor.gameObject);
                if (_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }
    }
}
