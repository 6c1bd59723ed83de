/*
 * Shows one service record in a detail panel and connects its buttons to add, duplicate, edit and
 * delete operations on the global service list. Services are identified by Category: it is the
 * panel title, the value checked for the NOTHING FOUND name, and the key DeleteData matches on.
 * PopulatePanel stores the record, renders its text and wires the handlers once, and ClearPanel
 * blanks the view until the next PopulatePanel. Each editor action creates a CS_ServicesEditor
 * from the prefab under the dialog controller, and its callback destroys it and refreshes
 * MainEditorWindow's search with the returned ID on success.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SellaTro
{
    public class CS_ServicesDetailPanel : MonoBehaviour
    {
        [Header("Dialog Specific")]
        public ScrollRect DialogScrollRect = null;
        public GameObject EditorControls = null;
        public Button AddButton = null;
        public Button DuplicateButton = null;
        public Button DeleteButton = null;
        public Button EditButton = null;

        [Header("Service Specific Fields")]
        public TextMeshProUGUI Title = null;
        public TextMeshProUGUI Source = null;
        public Image Portrait = null;
        public CS_TMPLinkable Description = null;


        [NonSerialized]
        public CS_CompendiumDataEditorServices MainEditorWindow = null;
        /// <summary>
        /// Read by the button handlers at click time, so they follow the latest PopulatePanel call.
        /// </summary>
        private Data.DS_ServicesJSON.DS_ServiceData MainData = null;
        /// <summary>
        /// Set after the first wiring so that later PopulatePanel calls do not stack duplicate
        /// click handlers.
        /// </summary>
        private bool ListenersAssigned = false;
        /// <summary>
        /// Holds the open editor so its completion callback can find and destroy it.
        /// </summary>
        private CS_ServicesEditor ServiceEditor = null;
        [SerializeField]
        private GameObject ServiceEditorPrefab = null;


        // All Shared Methods


        public void PopulatePanel(Data.DS_ServicesJSON.DS_ServiceData _ServiceData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
        {
            // Unlike the schools panel, all four parameters are required. A null record throws at
            // the Category read below.
            MainData = _ServiceData;
            Title.text = MainData.Category;

            // Set before the Category check at the end, which may hide EditorControls again.
            EditorControls.SetActive(_ExposeControls);
            AddButton.gameObject.SetActive(_ExposeAddButton);

            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(MainData.SourceID);

            StringBuilder sbDescription = new StringBuilder();

            // Only the description is rendered; an empty or null one leaves an empty string that
            // clears the old text.
            if (!string.IsNullOrEmpty(MainData.Description))
                sbDescription.AppendFormat("<style=Description>{0}</style><br><br>", MainData.Description);
            Description.SetText(sbDescription.ToString());

            // 1 is the top of the ScrollRect, so the new record shows from its start.
            if (DialogScrollRect != null)
                DialogScrollRect.verticalNormalizedPosition = 1;

            // The handlers capture the panel rather than the record, which is why wiring them once
            // is enough.
            if (!ListenersAssigned)
            {
                AddButton.onClick.AddListener(() => {
                    ModalPanelDetails modalDialogBoxDetails = new ModalPanelDetails("", "Do you want to add a new service?");
                    modalDialogBoxDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    modalDialogBoxDetails.Button2Details = new EventButtonDetails("Add New Service", () => { AddData(); });
                    CS_DialogModule.DialogController.AskQuestion(modalDialogBoxDetails);
                });

                DuplicateButton.onClick.AddListener(() => {
                    ModalPanelDetails modalDialogBoxDetails = new ModalPanelDetails("", "Do you want to duplicate the selected service?");
                    modalDialogBoxDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    modalDialogBoxDetails.Button2Details = new EventButtonDetails("Duplicate Service", () => { DuplicateData(); });
                    CS_DialogModule.DialogController.AskQuestion(modalDialogBoxDetails);
                });

                DeleteButton.onClick.AddListener(() => {
                    ModalPanelDetails modalDialogBoxDetails = new ModalPanelDetails("", "Do you want to remove the selected service?");
                    modalDialogBoxDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    modalDialogBoxDetails.Button2Details = new EventButtonDetails("Remove Service", () => { DeleteData(); });
                    CS_DialogModule.DialogController.AskQuestion(modalDialogBoxDetails);
                });

                EditButton.onClick.AddListener(() => { EditData(); });

                ListenersAssigned = true;
            }

            // Restores the buttons ClearPanel disabled; AddButton needs no selection and is never
            // disabled.
            DuplicateButton.interactable = true;
            DeleteButton.interactable = true;
            EditButton.interactable = true;

            // Case-sensitive match, while DeleteData compares categories ignoring case.
            if (MainData.Category == "NOTHING FOUND")
                EditorControls.SetActive(false);
        }


        /// <summary>
        /// Changes only text and button states; MainData still holds the previous record.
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
            // Emptying the search first, then refreshing with the editor's returned ID on success.
            MainEditorWindow.CompendiumEditorController.SearchInput.text = "";
            ServiceEditor = Instantiate(ServiceEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_ServicesEditor>();
            ServiceEditor.SetData(null);
            ServiceEditor.PopulatePanel("New Service", CS_GlobalCollections.ENUM_EditMode.Add, (_Success, _ID) => {
                // Unity reports a destroyed editor as null, so this does not destroy it twice; a
                // false _Success skips the refresh.
                if (ServiceEditor != null) Destroy(ServiceEditor.gameObject);
                if (_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }

        void DuplicateData()
        {
            ServiceEditor = Instantiate(ServiceEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_ServicesEditor>();
            // Duplicate and Edit both seed the editor with MainData and differ only in title and
            // edit mode.
            ServiceEditor.SetData(MainData);
            ServiceEditor.PopulatePanel("Duplicate Service", CS_GlobalCollections.ENUM_EditMode.Duplicate, (_Success, _ID) => {
                if (ServiceEditor != null) Destroy(ServiceEditor.gameObject);
                if (_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }

        void DeleteData()
        {
            // Backwards scan with a case-insensitive Category match; only the first hit from the
            // end is removed. Example: categories Inn, inn with selection Inn remove index 1 (inn)
            // and keep Inn.
            for (int i = CS_GlobalData.GlobalDataInstance.ServicesData.ServiceJSON.ServiceData.Count - 1; i >= 0; --i)
            {
                if (CS_GlobalData.GlobalDataInstance.ServicesData.ServiceJSON.ServiceData[i].Category.Equals(MainData.Category, StringComparison.OrdinalIgnoreCase))
                {
                    CS_GlobalData.GlobalDataInstance.ServicesData.ServiceJSON.ServiceData.RemoveAt(i);
                    // Saved before LoadJSON runs; with no match nothing is saved or refreshed.
                    CS_GlobalData.GlobalDataInstance.ServicesData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.ServicesData.LoadJSON();
                    // Refreshing with NOTHING FOUND hands PopulatePanel the name it uses to hide
                    // the editor controls.
                    MainEditorWindow.RefreshSearch("NOTHING FOUND");
                    break;
                }
            }
        }

        void EditData()
        {
            // Opened directly by EditButton, with no confirmation step.
            ServiceEditor = Instantiate(ServiceEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_ServicesEditor>();
            ServiceEditor.SetData(MainData);
            ServiceEditor.PopulatePanel("Change Service", CS_GlobalCollections.ENUM_EditMode.Edit, (_Success, _ID) => {
                if (ServiceEditor != null) Destroy(ServiceEditor.gameObject);
                if (_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }
    }
}
