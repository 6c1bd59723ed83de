/*
 * Shows one background record in a detail panel and offers add, duplicate, delete and edit actions
 * on the global backgrounds list. PopulatePanel stores the record in MainData, fills the title,
 * source and rich-text description, and on its first call wires the buttons. Add, Duplicate and
 * Delete ask for confirmation through a modal dialog, while Edit opens at once. Add, Duplicate and
 * Edit spawn a background editor prefab whose callback destroys it and, on success, refreshes the
 * owning window's search. Delete edits the list, saves, reloads and refreshes directly, so
 * MainEditorWindow must be assigned before these actions run.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SellaTro.Data;

namespace SellaTro
{
    public class CS_BackgroundDetailPanel : MonoBehaviour
    {
        [Header("Dialog Specific")]
        public ScrollRect DialogScrollRect = null;
        /// <summary>
        /// Parent of the four action buttons; it is hidden as a whole when _ExposeControls is false
        /// or when the placeholder record is shown.
        /// </summary>
        public GameObject EditorControls = null;
        public Button AddButton = null;
        public Button DuplicateButton = null;
        public Button DeleteButton = null;
        public Button EditButton = null;
        [Header("Background Specific Fields")]
        public TextMeshProUGUI Title = null;
        public TextMeshProUGUI Source = null;
        public Image Portrait = null;
        public CS_TMPLinkable Description = null;

        /// <summary>
        /// Not serialized, so it has to be assigned from code; AddData reads its search input, and
        /// every edit path calls its RefreshSearch.
        /// </summary>
        [NonSerialized]
        public CS_CompendiumDataEditorBackgrounds MainEditorWindow = null;
        //holds the currently displayed data
        private DS_BackgroundsJSON.DS_BackgroundData MainData = null;

        /// <summary>
        /// Set after the first PopulatePanel call so the onClick listeners are added only once;
        /// without it, every new selection would add another listener and one click would open
        /// several dialogs.
        /// </summary>
        bool ListenersAssigned = false;
        /// <summary>
        /// Most recently spawned editor; the completion callbacks read this field when they run,
        /// not the instance they were created with.
        /// </summary>
        CS_BackgroundEditor BackgroundEditor = null;
        [SerializeField] GameObject BackgroundEditorPrefab = null;

        /// <summary>
        /// Expects a non-null record, since MainData.Name is read right away. Button visibility
        /// comes from the two flags, and the placeholder check at the end can hide the controls
        /// again.
        /// </summary>
        public void PopulatePanel(DS_BackgroundsJSON.DS_BackgroundData _BackgroundData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
        {
            MainData = _BackgroundData;

            Title.text = MainData.Name;
            EditorControls.SetActive(_ExposeControls);
            AddButton.gameObject.SetActive(_ExposeAddButton);


            // The source line is the display text that the rules reference data returns for the
            // record's SourceID.
            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(_BackgroundData.SourceID);


            // The description is wrapped in the Description style and followed by two breaks, then
            // the action-script marker is appended; a record with neither yields an empty string.
            StringBuilder sb = new StringBuilder();

            if (!string.IsNullOrEmpty(MainData.Description))
                sb.AppendFormat("<style=Description>{0}</style><br><br>", MainData.Description);

            //look for an ActionScript implkementation
            if (!string.IsNullOrEmpty(MainData.ActionScript))
                sb.Append("<align=center><color=green>HAS ACTION SCRIPT ASSIGNED</color></align>");

            //set the final content
            Description.SetText(sb.ToString());

            //reset the scrollrect
            if (DialogScrollRect != null)
                DialogScrollRect.verticalNormalizedPosition = 1;

            //put listeners here
            if (ListenersAssigned == false)
            {
                // These delegates call methods that read MainData at click time, so later
                // selections are picked up without rewiring the buttons.
                AddButton.onClick.AddListener(delegate
                {
                    // Only the second button runs the action; the Cancel delegate is empty.
                    ModalPanelDetails myMPD = new ModalPanelDetails("", "Do you want to add a new background?");
                    myMPD.Button1Details = new EventButtonDetails("Cancel", delegate
                    {

                    });
                    myMPD.Button2Details = new EventButtonDetails("Add New Background", delegate
                    {
                        AddData();
                    });
                    CS_DialogModule.DialogController.AskQuestion(myMPD, true);
                });

                DuplicateButton.onClick.AddListener(delegate
                {
                    ModalPanelDetails myMPD = new ModalPanelDetails("", "Do you want to duplicate the selected background?");
                    myMPD.Button1Details = new EventButtonDetails("Cancel", delegate
                    {

                    });
                    myMPD.Button2Details = new EventButtonDetails("Duplicate Background", delegate
                    {
                        DuplicateData();
                    });
                    CS_DialogModule.DialogController.AskQuestion(myMPD, true);
                });

                DeleteButton.onClick.AddListener(delegate
                {
                    ModalPanelDetails myMPD = new ModalPanelDetails("", "Do you want to remove the selected background?");
                    myMPD.Button1Details = new EventButtonDetails("Cancel", delegate
                    {

                    });
                    myMPD.Button2Details = new EventButtonDetails("Remove Background", delegate
                    {
                        DeleteData();
                    });
                    CS_DialogModule.DialogController.AskQuestion(myMPD, true);
                });
                // Edit skips the confirmation step and opens the editor directly.
                EditButton.onClick.AddListener(delegate
                {
                    EditData();
                });
                ListenersAssigned = true;
            }

            //show the control buttons
            DuplicateButton.interactable = true;
            // Re-enabled here because ClearPanel disables them.
            DeleteButton.interactable = true;
            EditButton.interactable = true;

            // NOTHING FOUND is the name DeleteData passes to RefreshSearch. Because this check
            // runs after SetActive(_ExposeControls), it overrides that flag, keeps the placeholder
            // from being duplicated, deleted or edited, and also hides Add inside the group.
            if (MainData.Name == "NOTHING FOUND")
            {
                EditorControls.SetActive(false);
            }
        }
        /// <summary>
        /// Resets the shown text and disables Duplicate, Delete and Edit, but keeps MainData and
        /// leaves Add and the control group's visibility unchanged.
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

        void AddData()
        {
            // Only the add path clears the window's search text before opening the editor.
            MainEditorWindow.CompendiumEditorController.SearchInput.text = "";
            BackgroundEditor = Instantiate(BackgroundEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_BackgroundEditor>();
            // A new background has no source record; Duplicate and Edit pass MainData instead.
            BackgroundEditor.SetData(null);
            // The editor is destroyed whether or not it succeeded; only on success is the returned
            // ID handed to RefreshSearch.
            BackgroundEditor.PopulatePanel("New Background", CS_GlobalCollections.ENUM_EditMode.Add, delegate (bool _Success, string _ID)
            {
                if (BackgroundEditor != null) Destroy(BackgroundEditor.gameObject);
                if(_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }
        void DuplicateData()
        {
            BackgroundEditor = Instantiate(BackgroundEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_BackgroundEditor>();
            BackgroundEditor.SetData(MainData);
            BackgroundEditor.PopulatePanel("Duplicate Background", CS_GlobalCollections.ENUM_EditMode.Duplicate, delegate (bool _Success, string _ID)
            {
                if (BackgroundEditor != null) Destroy(BackgroundEditor.gameObject);
                if (_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }
        void DeleteData()
        {
            // Walks the list from the end so RemoveAt cannot shift an index not yet visited, and
            // matches names case-insensitively. Because of the break, only the last match is
            // removed: with Acolyte at index 0 and ACOLYTE at index 1, deleting Acolyte removes
            // index 1 only. If nothing matches, nothing is saved or refreshed.
            for (int i = CS_GlobalData.GlobalDataInstance.BackgroundsData.BackgroundsJSON.BackgroundData.Count - 1; i >= 0; i--)
            {
                if (CS_GlobalData.GlobalDataInstance.BackgroundsData.BackgroundsJSON.BackgroundData[i].Name.Equals(MainData.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    CS_GlobalData.GlobalDataInstance.BackgroundsData.BackgroundsJSON.BackgroundData.RemoveAt(i);
                    // The removal is saved first; then the data is reloaded and the window
                    // refreshed to the placeholder name.
                    CS_GlobalData.GlobalDataInstance.BackgroundsData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.BackgroundsData.LoadJSON();
                    MainEditorWindow.RefreshSearch("NOTHING FOUND");
                    break;
                }
            }
        }
        void EditData()
        {
            BackgroundEditor = Instantiate(BackgroundEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_BackgroundEditor>();
            BackgroundEditor.SetData(MainData);
            BackgroundEditor.PopulatePanel("Change Background", CS_GlobalCollections.ENUM_EditMode.Edit, delegate (bool _Success, string _ID)
            {
                if (BackgroundEditor != null) Destroy(BackgroundEditor.gameObject);
                if(_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }
    }
}
