/*
 * Shows one proficiency record in a scrolling detail panel and lets the user add, duplicate,
 * delete or edit entries in the global proficiency list. PopulatePanel writes the name, source and
 * a styled description, marks records that carry an action script, sets control visibility, and
 * attaches the button listeners on the first call only. Add, duplicate and delete each go through
 * a confirmation dialog, while edit does not. The add, duplicate and edit paths spawn an editor
 * from a prefab whose completion callback destroys it and, on success, asks the owning window to
 * search for the returned ID. Delete removes the entry, saves, reloads and refreshes to the
 * placeholder result.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using TMPro;
using SellaTro.Data;
using System.Text;

namespace SellaTro
{
    public class CS_ProficienciesDetailPanel : MonoBehaviour
    {
        [Header("Dialog Specific")]
        public ScrollRect DialogScrollRect = null;
        public GameObject EditorControls = null;
        public Button AddButton = null;
        public Button DuplicateButton = null;
        public Button DeleteButton = null;
        public Button EditButton = null;

        [Header("Proficiency Specific Fields")]
        public TextMeshProUGUI Title = null;
        public TextMeshProUGUI Source = null;
        public Image Portrait = null;
        public CS_TMPLinkable Description = null;

        [NonSerialized]
        public CS_CompendiumDataEditorProficiencies MainEditorWindow = null;

        /// <summary>
        /// Holds the record shown; the listeners read it when clicked, so they always act on the
        /// latest record passed in.
        /// </summary>
        private DS_ProficiencyJSON.DS_ProficiencyData MainData = null;

        /// <summary>
        /// Stops repeated PopulatePanel calls from stacking duplicate listeners on the same
        /// buttons.
        /// </summary>
        private bool ListenersAssigned = false;
        /// <summary>
        /// Points at the editor spawned by the latest action; each callback destroys the object
        /// this field points to when the callback runs.
        /// </summary>
        private CS_ProficienciesEditor ProficiencyEditor = null;
        /// <summary>
        /// Set in the inspector; each add, duplicate or edit instantiates a fresh copy under the
        /// dialog controller's transform.
        /// </summary>
        [SerializeField] private GameObject ProficiencyEditorPrefab = null;

        //Straight through display of data with any specified exposed controls.
        public void PopulatePanel(DS_ProficiencyJSON.DS_ProficiencyData _ProficiencyData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
        {
            MainData = _ProficiencyData;

            //Put the proficiency data into the boxes.
            Title.text = MainData.Name;
            EditorControls.SetActive(_ExposeControls);
            AddButton.gameObject.SetActive(_ExposeAddButton);

            // The source line is resolved from SourceID through the rules reference data.
            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(MainData.SourceID);

            StringBuilder DescBuilder = new StringBuilder();

            // A null or empty description adds nothing; otherwise the text is wrapped in the
            // Description style and followed by two breaks.
            if (!string.IsNullOrEmpty(MainData.Description))
                DescBuilder.AppendFormat("<style=Description>{0}</style><br><br>", MainData.Description);

            // Only a marker line is shown for an action script, not the script itself. With a
            // description "Use tools" and a script set, the result is the styled "Use tools", two
            // breaks, then the centred green marker.
            if (!string.IsNullOrEmpty(MainData.ActionScript))
                DescBuilder.Append("<align=center><color=green>HAS ACTION SCRIPT ASSIGNED</color></align>");

            Description.SetText(DescBuilder.ToString());

            // Setting 1 scrolls to the top, so a newly selected record is not shown part-way down.
            if(DialogScrollRect != null)
                DialogScrollRect.verticalNormalizedPosition = 1f;

            if (ListenersAssigned == false)
            {
                // Each listener only builds and shows a two-button question; the data change runs
                // from the second button's callback, and Cancel is a no-op.
                AddButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails ModalDetails = new ModalPanelDetails("", "Do you want to add a new proficiency?");
                    ModalDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    ModalDetails.Button2Details = new EventButtonDetails("Add New Proficiency", () => { AddData(); });
                    CS_DialogModule.DialogController.AskQuestion(ModalDetails, true);
                });

                DuplicateButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails ModalDetails = new ModalPanelDetails("", "Do you want to duplicate the selected proficiency?");
                    ModalDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    ModalDetails.Button2Details = new EventButtonDetails("Duplicate Proficiency", () => { DuplicateData(); });
                    CS_DialogModule.DialogController.AskQuestion(ModalDetails, true);
                });

                DeleteButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails ModalDetails = new ModalPanelDetails("", "Do you want to remove the selected proficiency?");
                    ModalDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    ModalDetails.Button2Details = new EventButtonDetails("Remove Proficiency", () => { DeleteData(); });
                    CS_DialogModule.DialogController.AskQuestion(ModalDetails, true);
                });

                // Editing skips confirmation and opens the editor directly.
                EditButton.onClick.AddListener(() =>
                {
                    EditData();
                });

                ListenersAssigned = true;
            }

            // Re-enabled on every populate because ClearPanel leaves them disabled.
            DuplicateButton.interactable = true;
            DeleteButton.interactable = true;
            EditButton.interactable = true;

            // Runs after the visibility set above, so the "NOTHING FOUND" placeholder never shows
            // editor controls even when the caller asked for them.
            if (MainData.Name == "NOTHING FOUND")
                EditorControls.SetActive(false);
        }

        /// <summary>
        /// Only text and button interactability are reset; EditorControls and the add button keep
        /// whatever visibility they had.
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
            ProficiencyEditor = Instantiate(ProficiencyEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_ProficienciesEditor>();
            // Null seeds no record, which goes with Add mode.
            ProficiencyEditor.SetData(null);

            // The callback gets a success flag and an ID, destroys the editor either way, and
            // refreshes the search on that ID only when the editor succeeded.
            ProficiencyEditor.PopulatePanel("New Proficiency", CS_GlobalCollections.ENUM_EditMode.Add, (_Success, _ID) =>
            {
                if (ProficiencyEditor != null)
                    Destroy(ProficiencyEditor.gameObject);

                if(_Success == true)
                    MainEditorWindow.RefreshSearch(_ID);
            });
        }

        private void DuplicateData()
        {
            //Generate your editor panel.
            ProficiencyEditor = Instantiate(ProficiencyEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_ProficienciesEditor>();
            // The displayed record seeds the editor, which then runs in Duplicate mode.
            ProficiencyEditor.SetData(MainData);

            ProficiencyEditor.PopulatePanel("Duplicate Proficiency", CS_GlobalCollections.ENUM_EditMode.Duplicate, (_Success, _ID) =>
            {
                if (ProficiencyEditor != null)
                    Destroy(ProficiencyEditor.gameObject);

                if (_Success == true)
                    MainEditorWindow.RefreshSearch(_ID);
            });
        }

        /// <summary>
        /// Searches backwards from the last index for an entry whose Name equals the shown one,
        /// ignoring case, and removes only that first hit. For a list of five with matches at
        /// indices 1 and 3, only index 3 goes. With no match, the list, the file and the search are
        /// untouched.
        /// </summary>
        private void DeleteData()
        {
            //Remove data and save.
            int tInt = CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData.Count;

            for (int i = tInt - 1; i >= 0; i--)
            {
                if (CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData[i].Name.Equals(MainData.Name, StringComparison.OrdinalIgnoreCase) == true)
                {
                    CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData.RemoveAt(i);

                    //Save and reload data.
                    CS_GlobalData.GlobalDataInstance.ProficiencyData.SaveJSON();
                    // The list is saved with the entry removed and then reloaded through LoadJSON
                    // before the window refreshes.
                    CS_GlobalData.GlobalDataInstance.ProficiencyData.LoadJSON();

                    //Refresh the search information and go back to nothing selected.
                    MainEditorWindow.RefreshSearch("NOTHING FOUND");

                    // Stops after one removal, so other entries with the same name stay in the
                    // list.
                    return;
                }
            }
        }

        private void EditData()
        {
            //Generate your editor panel.
            ProficiencyEditor = Instantiate(ProficiencyEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_ProficienciesEditor>();
            // Seeded with the displayed record and run in Edit mode rather than Duplicate.
            ProficiencyEditor.SetData(MainData);

            ProficiencyEditor.PopulatePanel("Change Proficiency", CS_GlobalCollections.ENUM_EditMode.Edit, (_Success, _ID) =>
            {
                if (ProficiencyEditor != null)
                    Destroy(ProficiencyEditor.gameObject);

                if (_Success == true)
                    MainEditorWindow.RefreshSearch(_ID);
            });
        }
        #endregion
    }
}
