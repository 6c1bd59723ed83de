/*
 * Shows one poison record in a scrolling detail panel and offers add, duplicate, delete and edit
 * actions on the shared poison list. A caller passes a record to PopulatePanel, which fills the
 * title, source and description, sets which controls are visible, and wires the four buttons only
 * once. Add, duplicate and delete ask for confirmation in a dialog first, while edit opens at
 * once. Add, duplicate and edit spawn an editor from a prefab; when that editor reports back it is
 * destroyed and, on success, the owning window re-runs its search on the returned ID. Delete
 * changes the global list, saves, reloads and refreshes the search.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using SellaTro.Data;
using System.Text;

namespace SellaTro
{
    public class CS_PoisonsDetailPanel : MonoBehaviour
    {
        [Header("Dialog Specific")]
        public ScrollRect DialogScrollRect = null;
        public GameObject EditorControls = null;
        public Button AddButton = null;
        public Button DuplicateButton = null;
        public Button DeleteButton = null;
        public Button EditButton = null;

        [Header("Poison Specific Fields")]
        public TextMeshProUGUI Title = null;
        public TextMeshProUGUI Source = null;
        public Image Portrait = null;
        public CS_TMPLinkable Description = null;

        [NonSerialized]
        public CS_CompendiumDataEditorPoisons MainEditorWindow = null;

        /// <summary>
        /// The record on display; the button handlers read this field when clicked, not when wired,
        /// so they act on the record from the latest PopulatePanel call.
        /// </summary>
        private DS_PoisonsJSON.DS_PoisonData MainData = null;

        /// <summary>
        /// PopulatePanel runs once per selection; without this flag each call would add another set
        /// of listeners and one click would open several dialogs.
        /// </summary>
        private bool ListenersAssigned = false;
        /// <summary>
        /// Points at the editor opened by the latest action, and the completion callbacks destroy
        /// whatever this field refers to at that moment.
        /// </summary>
        private CS_PoisonsEditor PoisonEditor = null;
        [SerializeField] private GameObject PoisonEditorPrefab = null;

        //Straight through display of data with any specified exposed controls.
        public void PopulatePanel(DS_PoisonsJSON.DS_PoisonData _PoisonData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
        {
            MainData = _PoisonData;

            //Put the poison data into the boxes.
            Title.text = MainData.Category;
            EditorControls.SetActive(_ExposeControls);
            AddButton.gameObject.SetActive(_ExposeAddButton);

            // The source text is looked up in the rules reference data by the record's SourceID.
            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(MainData.SourceID);

            StringBuilder DescBuilder = new StringBuilder();

            // A null or empty description leaves the builder empty, so the linkable text is set to
            // nothing; otherwise it is wrapped in the Description style with two line breaks after
            // it.
            if (!string.IsNullOrEmpty(MainData.Description))
                DescBuilder.AppendFormat("<style=Description>{0}</style><br><br>", MainData.Description);

            Description.SetText(DescBuilder.ToString());

            if(DialogScrollRect != null)
                DialogScrollRect.verticalNormalizedPosition = 1f;

            if (ListenersAssigned == false)
            {
                // The listener only opens the question; AddData runs if the second button is
                // chosen, and Cancel does nothing.
                AddButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails ModalDetails = new ModalPanelDetails("", "Do you want to add a new poison?");
                    ModalDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    ModalDetails.Button2Details = new EventButtonDetails("Add New Poison", () => { AddData(); });
                    CS_DialogModule.DialogController.AskQuestion(ModalDetails, true);
                });

                DuplicateButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails ModalDetails = new ModalPanelDetails("", "Do you want to duplicate the selected poison?");
                    ModalDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    ModalDetails.Button2Details = new EventButtonDetails("Duplicate Poison", () => { DuplicateData(); });
                    CS_DialogModule.DialogController.AskQuestion(ModalDetails, true);
                });

                DeleteButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails ModalDetails = new ModalPanelDetails("", "Do you want to remove the selected poison?");
                    ModalDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    ModalDetails.Button2Details = new EventButtonDetails("Remove Poison", () => { DeleteData(); });
                    CS_DialogModule.DialogController.AskQuestion(ModalDetails, true);
                });

                // Unlike the other three actions, editing opens without a confirmation step.
                EditButton.onClick.AddListener(() =>
                {
                    EditData();
                });

                ListenersAssigned = true;
            }

            // Turned back on here because ClearPanel disables them.
            DuplicateButton.interactable = true;
            DeleteButton.interactable = true;
            EditButton.interactable = true;

            // Runs after the SetActive above, so the placeholder record for an empty search hides
            // the editor controls whatever _ExposeControls asked for.
            if (MainData.Category == "NOTHING FOUND")
                EditorControls.SetActive(false);
        }

        /// <summary>
        /// Blanks the text and disables the three record buttons, but leaves the visibility of
        /// EditorControls and the add button unchanged.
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

        #region Active Editor Functions.
        private void AddData()
        {
            //Clear the search so we don't refresh with an old term.
            MainEditorWindow.CompendiumEditorController.SearchInput.text = "";

            //Generate your editor panel.
            PoisonEditor = Instantiate(PoisonEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_PoisonsEditor>();
            // Passing null gives the editor no record to start from, which goes with the Add mode
            // below.
            PoisonEditor.SetData(null);

            // The editor is destroyed whether or not it succeeded; only on success is the search
            // refreshed with the ID the editor returned.
            PoisonEditor.PopulatePanel("New Poison", CS_GlobalCollections.ENUM_EditMode.Add, (_Success, _ID) =>
            {
                if (PoisonEditor != null)
                    Destroy(PoisonEditor.gameObject);

                if(_Success == true)
                    MainEditorWindow.RefreshSearch(_ID);
            });
        }

        private void DuplicateData()
        {
            //Generate your editor panel.
            PoisonEditor = Instantiate(PoisonEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_PoisonsEditor>();
            // The editor starts from the displayed record and runs in Duplicate mode.
            PoisonEditor.SetData(MainData);

            PoisonEditor.PopulatePanel("Duplicate Poison", CS_GlobalCollections.ENUM_EditMode.Duplicate, (_Success, _ID) =>
            {
                if (PoisonEditor != null)
                    Destroy(PoisonEditor.gameObject);

                if (_Success == true)
                    MainEditorWindow.RefreshSearch(_ID);
            });
        }

        /// <summary>
        /// Walks the list from the end, removes the first entry whose Category matches the shown
        /// one ignoring case, and stops. For example, with "Arsenic" at index 2 and "arsenic" at
        /// index 5, only index 5 is removed. If nothing matches, nothing is saved and the search is
        /// left alone.
        /// </summary>
        private void DeleteData()
        {
            //Remove data and save.
            int tInt = CS_GlobalData.GlobalDataInstance.PoisonData.PoisonsJSON.PoisonData.Count;

            for (int i = tInt - 1; i >= 0; i--)
            {
                if (CS_GlobalData.GlobalDataInstance.PoisonData.PoisonsJSON.PoisonData[i].Category.Equals(MainData.Category, StringComparison.OrdinalIgnoreCase) == true)
                {
                    CS_GlobalData.GlobalDataInstance.PoisonData.PoisonsJSON.PoisonData.RemoveAt(i);

                    //Save and reload data.
                    CS_GlobalData.GlobalDataInstance.PoisonData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.PoisonData.LoadJSON();

                    //Refresh the search information and go back to nothing selected.
                    MainEditorWindow.RefreshSearch("NOTHING FOUND");

                    // Returning here means at most one entry is removed per delete.
                    return;
                }
            }
        }

        private void EditData()
        {
            //Generate your editor panel.
            PoisonEditor = Instantiate(PoisonEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_PoisonsEditor>();
            // Same flow as duplicating, but in Edit mode, so the editor works on the shown record.
            PoisonEditor.SetData(MainData);

            PoisonEditor.PopulatePanel("Change Poison", CS_GlobalCollections.ENUM_EditMode.Edit, (_Success, _ID) =>
            {
                if (PoisonEditor != null)
                    Destroy(PoisonEditor.gameObject);

                if (_Success == true)
                    MainEditorWindow.RefreshSearch(_ID);
            });
        }
        #endregion
    }
}
