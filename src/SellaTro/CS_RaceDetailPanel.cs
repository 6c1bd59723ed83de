/*
 * Displays one race record in a scrolling detail panel and drives add, duplicate, delete and edit
 * actions on the global race list. PopulatePanel fills the name and source, builds one styled
 * description from whichever race fields are filled in, sets control visibility, and wires the
 * buttons on its first call only. Records that are the "NOTHING FOUND" placeholder or flagged
 * Special get no editor controls. Add, duplicate and edit open an editor from a prefab whose
 * callback destroys it and, on success, re-runs the owning window's search with the returned ID.
 * Delete removes the entry, saves and reloads the list, then refreshes the search with null.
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
    public class CS_RaceDetailPanel : MonoBehaviour
    {
        [Header("Dialog Specific")]
        public ScrollRect DialogScrollRect = null;
        public GameObject EditorControls = null;
        public Button AddButton = null;
        public Button DuplicateButton = null;
        public Button DeleteButton = null;
        public Button EditButton = null;

        [Header("Enhancement Specific Fields")]
        public TextMeshProUGUI Title = null;
        public TextMeshProUGUI Source = null;
        public Image Portrait = null;
        public CS_TMPLinkable Description = null;

        [NonSerialized]
        public CS_CompendiumDataEditorRaces MainEditorWindow = null;

        /// <summary>
        /// The shown record; the listeners read this field at click time, so they follow the latest
        /// PopulatePanel call.
        /// </summary>
        private DS_RacesJSON.DS_RaceData MainData = null;

        /// <summary>
        /// Keeps the listeners from being added again on every PopulatePanel call, which would open
        /// one dialog per earlier call.
        /// </summary>
        private bool ListenersAssigned = false;
        /// <summary>
        /// Refers to the editor from the latest action; each callback destroys whatever this field
        /// refers to when it runs.
        /// </summary>
        private CS_RaceEditor DataEditor = null;
        /// <summary>
        /// Assigned in the inspector and instantiated fresh under the dialog controller for each
        /// add, duplicate or edit.
        /// </summary>
        [SerializeField] private GameObject DataEditorPrefab = null;

        //Straight through display of data with any specified exposed controls.
        public void PopulatePanel(DS_RacesJSON.DS_RaceData _TableData, bool _ShowAllDetails = true, bool _ExposeControls = true, bool _ExposeAddButton = true)
        {
            MainData = _TableData;

            //Put the race data into the boxes.
            Title.text = MainData.Name;
            EditorControls.SetActive(_ExposeControls);
            AddButton.gameObject.SetActive(_ExposeAddButton);

            // Looks up the displayed source text from the record's SourceID in the rules reference
            // data.
            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(MainData.SourceID);

            StringBuilder DescBuilder = new StringBuilder();

            // One Description style tag wraps every section, closed after the last one, so each
            // section shares the same style.
            DescBuilder.Append("<style=Description>");

            // Each filled field adds a label, a break, its value and two breaks, and empty or null
            // fields are skipped. With only Age "Adults at 18" and Speed "30 ft" set, the text is
            // the opening tag, "Age:<br>Adults at 18<br><br>Speed:<br>30 ft<br><br>", then the
            // closing tag.
            if (string.IsNullOrEmpty(MainData.Note) == false)
                DescBuilder.AppendFormat("Race Notes:<br>{0}<br><br>", MainData.Note);

            if (string.IsNullOrEmpty(MainData.AbilityScoreIncrease) == false)
                DescBuilder.AppendFormat("Ability Score Increase:<br>{0}<br><br>", MainData.AbilityScoreIncrease);

            if (string.IsNullOrEmpty(MainData.Age) == false)
                DescBuilder.AppendFormat("Age:<br>{0}<br><br>", MainData.Age);

            if (string.IsNullOrEmpty(MainData.Alignment) == false)
                DescBuilder.AppendFormat("Alignment:<br>{0}<br><br>", MainData.Alignment);

            if (string.IsNullOrEmpty(MainData.Size) == false)
                DescBuilder.AppendFormat("Size:<br>{0}<br><br>", MainData.Size);

            if (string.IsNullOrEmpty(MainData.Speed) == false)
                DescBuilder.AppendFormat("Speed:<br>{0}<br><br>", MainData.Speed);

            if (string.IsNullOrEmpty(MainData.Languages) == false)
                DescBuilder.AppendFormat("Languages:<br>{0}<br><br>", MainData.Languages);

            // Only a centred green marker shows that an action script exists; the script text is
            // not displayed.
            if (!string.IsNullOrEmpty(MainData.ActionScript))
                DescBuilder.Append("<align=center><color=green>HAS ACTION SCRIPT ASSIGNED</color></align>");

            DescBuilder.Append("</style>");

            Description.SetText(DescBuilder.ToString());

            // A value of 1 scrolls to the top so each new record starts from its first section.
            if(DialogScrollRect != null)
                DialogScrollRect.verticalNormalizedPosition = 1f;

            if (ListenersAssigned == false)
            {
                // The listener only asks for confirmation; AddData runs from the second button,
                // and Cancel does nothing.
                AddButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails ModalDetails = new ModalPanelDetails("", "Do you want to add a new race?");
                    ModalDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    ModalDetails.Button2Details = new EventButtonDetails("Add New Race", () => { AddData(); });
                    CS_DialogModule.DialogController.AskQuestion(ModalDetails, true);
                });

                DuplicateButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails ModalDetails = new ModalPanelDetails("", "Do you want to duplicate the selected race?");
                    ModalDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    ModalDetails.Button2Details = new EventButtonDetails("Duplicate Race", () => { DuplicateData(); });
                    CS_DialogModule.DialogController.AskQuestion(ModalDetails, true);
                });

                DeleteButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails ModalDetails = new ModalPanelDetails("", "Do you want to remove the selected race?");
                    ModalDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    ModalDetails.Button2Details = new EventButtonDetails("Remove Race", () => { DeleteData(); });
                    CS_DialogModule.DialogController.AskQuestion(ModalDetails, true);
                });

                // Editing opens without a confirmation dialog.
                EditButton.onClick.AddListener(() =>
                {
                    EditData();
                });

                ListenersAssigned = true;
            }

            // Turned back on because ClearPanel disables these three buttons.
            DuplicateButton.interactable = true;
            DeleteButton.interactable = true;
            EditButton.interactable = true;

            // Checked after the visibility set above, so it overrides _ExposeControls; Special
            // records and the placeholder both hide the controls.
            if (MainData.Name == "NOTHING FOUND" || MainData.Special)
                EditorControls.SetActive(false);
        }

        /// <summary>
        /// Resets text and disables the record buttons, leaving EditorControls and the add button
        /// visibility unchanged.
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
            DataEditor = Instantiate(DataEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_RaceEditor>();
            // Null gives the editor no starting record, matching Add mode.
            DataEditor.SetData(null);

            // The editor is destroyed on either outcome; only success triggers a search refresh
            // with the ID the editor reports.
            DataEditor.PopulatePanel("New Race", CS_GlobalCollections.ENUM_EditMode.Add, (_Success, _ID) =>
            {
                if (DataEditor != null)
                    Destroy(DataEditor.gameObject);

                if(_Success == true)
                    MainEditorWindow.RefreshSearch(_ID);
            });
        }

        private void DuplicateData()
        {
            //Generate your editor panel.
            DataEditor = Instantiate(DataEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_RaceEditor>();
            // Seeds the editor with the displayed race and opens it in Duplicate mode.
            DataEditor.SetData(MainData);

            DataEditor.PopulatePanel("Duplicate Race", CS_GlobalCollections.ENUM_EditMode.Duplicate, (_Success, _ID) =>
            {
                if (DataEditor != null)
                    Destroy(DataEditor.gameObject);

                if (_Success == true)
                    MainEditorWindow.RefreshSearch(_ID);
            });
        }

        /// <summary>
        /// Walks the race list from the end, removes the first entry whose Name matches the shown
        /// one ignoring case, then saves, reloads and returns. With matches at indices 0 and 4,
        /// only index 4 is removed. If no name matches, the loop ends with no save and no refresh.
        /// </summary>
        private void DeleteData()
        {
            //Remove data and save.
            int tInt = CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData.Count;

            for (int i = tInt - 1; i >= 0; i--)
            {
                if (CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData[i].Name.Equals(MainData.Name, StringComparison.OrdinalIgnoreCase) == true)
                {
                    CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData.RemoveAt(i);

                    //Save and reload data.
                    CS_GlobalData.GlobalDataInstance.RaceListData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.RaceListData.LoadJSON();

                    //Refresh the search information and go back to nothing selected.
                    MainEditorWindow.RefreshSearch(null);

                    // Only one matching entry is removed per delete.
                    return;
                }
            }
        }

        private void EditData()
        {
            //Generate your editor panel.
            DataEditor = Instantiate(DataEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_RaceEditor>();
            // Seeds the editor with the displayed race and opens it in Edit mode.
            DataEditor.SetData(MainData);

            DataEditor.PopulatePanel("Change Race", CS_GlobalCollections.ENUM_EditMode.Edit, (_Success, _ID) =>
            {
                if (DataEditor != null)
                    Destroy(DataEditor.gameObject);

                if (_Success == true)
                    MainEditorWindow.RefreshSearch(_ID);
            });
        }
        #endregion
    }
}
