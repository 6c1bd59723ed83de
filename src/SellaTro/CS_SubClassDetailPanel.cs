/*
 * Shows one sub class in a detail panel: its name as title, its source, and a rich-text summary
 * built here from its class, type, description and action script. PopulatePanel stores the record
 * in MainData and wires the add, duplicate, remove and edit buttons once. The handlers read
 * MainData when clicked, so they act on the record shown last. Add, duplicate and edit spawn a
 * CS_SubClassEditor and destroy it from its callback, refreshing MainEditorWindow's search on
 * success. Remove deletes the matching record from the global sub class list, saves, reloads and
 * refreshes.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SellaTro.Data;

namespace SellaTro
{
    public class CS_SubClassDetailPanel : MonoBehaviour
    {
        /// <summary>
        /// Fills the panel for one sub class and turns duplicate, remove and edit back on.
        /// _ExposeControls and _ExposeAddButton set the visibility of the controls and of the add
        /// button. A sub class named "NOTHING FOUND" still hides the controls, because that check
        /// runs after them.
        /// </summary>
        public void PopulatePanel(DS_SubClassesJSON.DS_SubClassData _SubClassData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
        {
            // set class data
            MainData = _SubClassData;

            Title.text = MainData.SubClassName;

            // editor controls check
            EditorControls.SetActive(_ExposeControls);

            // show add button
            AddButton.gameObject.SetActive(_ExposeAddButton);

            // set up source
            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(MainData.SourceID);

            // The summary is TextMeshPro rich text assembled in three optional parts: a centered
            // class line, the description in the Description style, and a green action-script
            // marker. If all of those fields are empty, the description is set to an empty string.
            StringBuilder SB = new StringBuilder();

            // The header appears when either field has text. ClassName "Wizard" with no type gives
            // "Wizard | No Sub Class Type". An empty ClassName with type "Path" gives " | Path",
            // since a null or empty argument formats as nothing.
            if (!String.IsNullOrEmpty(MainData.ClassName) || !String.IsNullOrEmpty(MainData.SubClassType))
            {
                SB.Append("<align=center>");
                SB.AppendFormat("{0} | ", MainData.ClassName);
                SB.AppendFormat("{0}", (String.IsNullOrEmpty(MainData.SubClassType)) ? "No Sub Class Type" : MainData.SubClassType);
                SB.Append("</align><br><br>");
            }

            // Two line breaks after each part keep the next part visually separate.
            if (!String.IsNullOrEmpty(MainData.Description))
                SB.AppendFormat("<style=Description>{0}</style><br><br>", MainData.Description);

            // Only the presence of a script is shown, never its content.
            if (!String.IsNullOrEmpty(MainData.ActionScript))
                SB.Append("<align=center><color=green>HAS ACTION SCRIPT ASSIGNED</color></align>");

            Description.SetText(SB.ToString());
            if (DialogScrollRect != null)
            {
                // A value of 1 scrolls back to the top so a new record is not shown part-way down.
                // The scroll rect is optional.
                DialogScrollRect.verticalNormalizedPosition = 1f;
            }

            // listeners only once
            if (!ListenersAssigned)
            {
                // The guard keeps Unity from stacking duplicate click handlers across repeated
                // PopulatePanel calls. Each handler builds a dialog whose Cancel action is empty
                // and whose second button runs the action.
                AddButton.onClick.AddListener(() => {
                    // Set and show panel
                    ModalPanelDetails MPD = new ModalPanelDetails("", "Do you want to add a new sub class?")
                    {
                        Button1Details = new EventButtonDetails("Cancel", () => { })
                    };

                    MPD.Button2Details = new EventButtonDetails("Add New Sub Class", () => {
                        AddData();
                    });

                    CS_DialogModule.DialogController.AskQuestion(MPD, true);
                    });
                DuplicateButton.onClick.AddListener(() =>
                {
                    // Set and show panel
                    ModalPanelDetails MPD = new ModalPanelDetails("", "Do you want to duplicate the selected sub class?")
                    {
                        Button1Details = new EventButtonDetails("Cancel", () => { })
                    };

                    MPD.Button2Details = new EventButtonDetails("Duplicate Sub Class", () => {
                        DuplicateData();
                    });

                    CS_DialogModule.DialogController.AskQuestion(MPD, true);
                });
                DeleteButton.onClick.AddListener(() => {
                    // Set and show panel
                    ModalPanelDetails MPD = new ModalPanelDetails("", "Do you want to remove the selected sub class?")
                    {
                        Button1Details = new EventButtonDetails("Cancel", () => { })
                    };
                    MPD.Button2Details = new EventButtonDetails("Remove Sub Class", () => {
                        DeleteData();
                    });

                    CS_DialogModule.DialogController.AskQuestion(MPD, true);
                    });
                // Edit has no confirmation dialog.
                EditButton.onClick.AddListener(() =>
                {
                    EditData();
                });
                ListenersAssigned = true;
            }

            // set up buttons
            DuplicateButton.interactable = true;
            DeleteButton.interactable = true;
            EditButton.interactable = true;

            // The comparison is exact and case-sensitive and uses SubClassName, not ClassName.
            if (MainData.SubClassName == "NOTHING FOUND")
                EditorControls.SetActive(false);
        }

        /// <summary>
        /// Blanks the text and disables duplicate, remove and edit. MainData, the add button and
        /// the controls container are left unchanged.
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

        /// <summary>
        /// Clears the search box and opens an empty editor in Add mode. On success, the search
        /// reruns with the ID the editor returns.
        /// </summary>
        void AddData()
        {
            MainEditorWindow.CompendiumEditorController.SearchInput.text = "";

            // The prefab must carry a CS_SubClassEditor, and it is parented under the dialog
            // controller's transform. The callback destroys whatever SubClassEditor refers to at
            // that moment.
            SubClassEditor = Instantiate(SubClassEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SubClassEditor>();
            SubClassEditor.SetData(null);
            SubClassEditor.PopulatePanel("New Sub Class", CS_GlobalCollections.ENUM_EditMode.Add, (bool _Success, string _ID) =>
            {
                // kill editor
                if (SubClassEditor != null) Destroy(SubClassEditor.gameObject);
                
                if (_Success)
                {
                    MainEditorWindow.RefreshSearch(_ID);
                }
            });
        }

        void DuplicateData()
        {
            SubClassEditor = Instantiate(SubClassEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SubClassEditor>();
            // Seeds the editor with the current record in Duplicate mode; the search box keeps its
            // text.
            SubClassEditor.SetData(MainData);
            SubClassEditor.PopulatePanel("Duplicate Sub Class", CS_GlobalCollections.ENUM_EditMode.Duplicate, (bool _Success, string _ID) =>
            {
                // kill editor
                if (SubClassEditor != null) Destroy(SubClassEditor.gameObject);

                if (_Success)
                {
                    MainEditorWindow.RefreshSearch(_ID);
                }
            });
        }

        /// <summary>
        /// A record counts as a match only when both SubClassName and ClassName are equal ignoring
        /// case. A sub class with the same name under a different class is therefore kept. The scan
        /// runs from the end and stops after removing the first match. The list is saved and
        /// reloaded, and the search is refreshed with the string "NOTHING FOUND" rather than null.
        /// With no match, nothing is saved.
        /// </summary>
        void DeleteData()
        {
            for (int i = CS_GlobalData.GlobalDataInstance.SubClassListData.SubClassesJSON.SubClassData.Count - 1; i >= 0; i--)
            {
                if (CS_GlobalData.GlobalDataInstance.SubClassListData.SubClassesJSON.SubClassData[i].SubClassName.Equals(MainData.SubClassName, StringComparison.OrdinalIgnoreCase) &&
                    CS_GlobalData.GlobalDataInstance.SubClassListData.SubClassesJSON.SubClassData[i].ClassName.Equals(MainData.ClassName, StringComparison.OrdinalIgnoreCase))
                {
                    CS_GlobalData.GlobalDataInstance.SubClassListData.SubClassesJSON.SubClassData.RemoveAt(i);
                    CS_GlobalData.GlobalDataInstance.SubClassListData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.SubClassListData.LoadJSON();
                    MainEditorWindow.RefreshSearch("NOTHING FOUND");
                    return;
                }
            }
        }

        void EditData()
        {
            SubClassEditor = Instantiate(SubClassEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SubClassEditor>();
            // Seeds the editor with the current record in Edit mode under the title "Change Sub
            // Class".
            SubClassEditor.SetData(MainData);
            SubClassEditor.PopulatePanel("Change Sub Class", CS_GlobalCollections.ENUM_EditMode.Edit, (bool _Success, string _ID) =>
            {
                // kill editor
                if (SubClassEditor != null) Destroy(SubClassEditor.gameObject);

                if (_Success)
                {
                    MainEditorWindow.RefreshSearch(_ID);
                }
            });
        }

        // Inspector Public

        [Header("Dialog Specific")]
        public ScrollRect                                       DialogScrollRect = null;

        /// <summary>
        /// Holds the action controls; hidden by _ExposeControls or by the "NOTHING FOUND" check.
        /// </summary>
        public GameObject                                       EditorControls = null;
        public Button                                           AddButton = null;
        public Button                                           DuplicateButton = null;
        public Button                                           DeleteButton = null;
        public Button                                           EditButton = null;

        [Header("Sub Class Specific Fields")]
        public TextMeshProUGUI                                  Title = null;
        public TextMeshProUGUI                                  Source = null;
        public Image                                            Portrait = null;
        public CS_TMPLinkable                                   Description = null;

        #region Non Inspector Public

        /// <summary>
        /// Not serialized, so code must set it before any action runs. AddData, DeleteData and the
        /// successful editor callbacks all call into it.
        /// </summary>
        [NonSerialized]
        public CS_CompendiumDataEditorSubClasses                MainEditorWindow = null;

        #endregion

        // Local Vars.
        DS_SubClassesJSON.DS_SubClassData                       MainData = null;

        /// <summary>
        /// Becomes true after the first PopulatePanel, so listeners are added once per instance.
        /// </summary>
        bool                                                    ListenersAssigned = false;
        
        /// <summary>
        /// Holds the last editor spawned by add, duplicate or edit; its callback destroys it
        /// through this field.
        /// </summary>
        CS_SubClassEditor                                       SubClassEditor = null;


        // Inspector Private

        [SerializeField]
        GameObject                                              SubClassEditorPrefab = null;

    }
}
