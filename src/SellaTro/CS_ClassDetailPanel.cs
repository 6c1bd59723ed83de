/*
 * Shows one class record in a detail panel and offers add, duplicate, delete and edit actions on
 * the global class list. PopulatePanel stores the record in MainData and builds a rich-text sheet.
 * The sheet has centered hit dice and proficiency lines, then description, equipment, advancement
 * and spell casting text. On its first call, PopulatePanel also wires the buttons. Add, Duplicate
 * and Delete go through a confirmation dialog, while Edit opens a class editor prefab at once.
 * Editor callbacks destroy the editor and refresh the owning window's search on success, while
 * Delete removes the entry, saves, reloads and refreshes to the placeholder name.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SellaTro.Data;

namespace SellaTro
{
    public class CS_ClassDetailPanel : MonoBehaviour
    {
        [Header("Dialog Specific")]
        public ScrollRect DialogScrollRect = null;
        /// <summary>
        /// Parent of the four action buttons; it is hidden for the placeholder record, for records
        /// flagged Special, or when _ExposeControls is false.
        /// </summary>
        public GameObject EditorControls = null;
        public Button AddButton = null;
        public Button DuplicateButton = null;
        public Button DeleteButton = null;
        public Button EditButton = null;
        [Header("Class Specific Fields")]
        public TextMeshProUGUI Title = null;
        public TextMeshProUGUI Source = null;
        public Image Portrait = null;
        public CS_TMPLinkable Description = null;

        /// <summary>
        /// Not serialized, so code must assign it; AddData clears its search input, and the edit
        /// paths call its RefreshSearch.
        /// </summary>
        [NonSerialized]
        public CS_CompendiumDataEditorClasses MainEditorWindow = null;
        //holds the currently displayed data
        private DS_ClassesJSON.DS_ClassData MainData = null;

        /// <summary>
        /// Keeps the onClick listeners from being added again on each PopulatePanel call, which
        /// would otherwise open one dialog per stacked listener.
        /// </summary>
        bool ListenersAssigned = false;
        /// <summary>
        /// Latest spawned editor; callbacks destroy whatever this field refers to when they run.
        /// </summary>
        CS_ClassEditor ClassEditor = null;
        [SerializeField] GameObject ClassEditorPrefab = null;

        /// <summary>
        /// Expects a non-null record, since its Name and fields are read immediately.
        /// </summary>
        public void PopulatePanel(DS_ClassesJSON.DS_ClassData _ClassData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
        {
            MainData = _ClassData;

            Title.text = MainData.Name;
            EditorControls.SetActive(_ExposeControls);
            AddButton.gameObject.SetActive(_ExposeAddButton);


            // The source line is the display text the rules reference data returns for SourceID.
            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(_ClassData.SourceID);


            // The whole sheet sits inside one Description style block, which the closing tag
            // further down ends.
            StringBuilder sb = new StringBuilder();
            sb.Append("<style=Description>");
            sb.Append("<align=center>");
            // The three hit dice labels use entry 15 of MainCommonAttributes, upper-cased, so that
            // list needs at least 16 entries or the indexer throws.
            sb.AppendFormat("{0}: {1}<br>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15].ToUpper(), MainData.HitDice);
            sb.AppendFormat("{0} 1ST LEVEL: {1}<br>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15].ToUpper(), MainData.HitDice1stLevel);
            sb.AppendFormat("{0} HIGHER LEVEL: {1}<br>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15].ToUpper(), MainData.HitDiceHigherLevels);

            sb.Append("<br>");
            // Proficiency lines are always written, even when a field is empty, so each label
            // still appears.
            sb.AppendFormat("ARMOUR: {0}<br>", MainData.ProfArmour);
            sb.AppendFormat("WEAPONS: {0}<br>", MainData.ProfWeapons);
            sb.AppendFormat("TOOLS: {0}<br>", MainData.ProfTools);
            sb.AppendFormat("SAVES: {0}<br>", MainData.ProfSaves);
            sb.AppendFormat("SKILLS: {0}<br><br>", MainData.ProfSkills);
            // Alignment ends here, so the longer text sections below are not centered.
            sb.Append("</align>");

            // Description and spell casting help are skipped when empty, while starting equipment
            // and the advancement table are always written.
            if (!string.IsNullOrEmpty(MainData.Description))
                sb.AppendFormat("DESCRIPTION: {0}<br><br>", MainData.Description);

            sb.AppendFormat("STARTING EQUIPMENT: {0}<br><br>", MainData.StartingEquipment);
            sb.AppendFormat("ADVANCEMENT TABLE: {0}<br><br>", MainData.AdvancementTable);

            if (!string.IsNullOrEmpty(MainData.SpellCastingAbilityHelp))
                sb.AppendFormat("SPELL CASTING: {0}<br><br>", MainData.SpellCastingAbilityHelp);

            //look for an ActionScript implkementation
            if (!string.IsNullOrEmpty(MainData.ActionScript))
                sb.Append("<align=center><color=green>HAS ACTION SCRIPT ASSIGNED</color></align>");
            // The action-script marker falls inside the style block before it closes.
            sb.Append("</style>");

            //set the final content
            Description.SetText(sb.ToString());

            //reset the scrollrect
            if (DialogScrollRect != null)
                DialogScrollRect.verticalNormalizedPosition = 1;

            //put listeners here
            if (ListenersAssigned == false)
            {
                // Listeners call methods that read MainData at click time, so a later selection
                // needs no rewiring.
                AddButton.onClick.AddListener(delegate
                {
                    // Only the second button runs the action; the Cancel delegate is empty.
                    ModalPanelDetails myMPD = new ModalPanelDetails("", "Do you want to add a new class?");
                    myMPD.Button1Details = new EventButtonDetails("Cancel", delegate
                    {

                    });
                    myMPD.Button2Details = new EventButtonDetails("Add New Class", delegate
                    {
                        AddData();
                    });
                    CS_DialogModule.DialogController.AskQuestion(myMPD, true);
                });

                DuplicateButton.onClick.AddListener(delegate
                {
                    ModalPanelDetails myMPD = new ModalPanelDetails("", "Do you want to duplicate the selected class?");
                    myMPD.Button1Details = new EventButtonDetails("Cancel", delegate
                    {

                    });
                    myMPD.Button2Details = new EventButtonDetails("Duplicate Class", delegate
                    {
                        DuplicateData();
                    });
                    CS_DialogModule.DialogController.AskQuestion(myMPD, true);
                });

                DeleteButton.onClick.AddListener(delegate
                {
                    ModalPanelDetails myMPD = new ModalPanelDetails("", "Do you want to remove the selected class?");
                    myMPD.Button1Details = new EventButtonDetails("Cancel", delegate
                    {

                    });
                    myMPD.Button2Details = new EventButtonDetails("Remove Class", delegate
                    {
                        DeleteData();
                    });
                    CS_DialogModule.DialogController.AskQuestion(myMPD, true);
                });
                // Edit opens without a confirmation question.
                EditButton.onClick.AddListener(delegate
                {
                    EditData();
                });
                ListenersAssigned = true;
            }

            //show the control buttons
            DuplicateButton.interactable = true;
            DeleteButton.interactable = true;
            EditButton.interactable = true;

            // Runs after SetActive(_ExposeControls) so it overrides that flag. The placeholder
            // name and Special records both lose every control, including Add.
            if (MainData.Name == "NOTHING FOUND" || MainData.Special)
            {
                EditorControls.SetActive(false);
            }
        }
        /// <summary>
        /// Clears the text and disables three buttons; MainData and the control group's visibility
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

        void AddData()
        {
            // Only the add path clears the search text before spawning the editor.
            MainEditorWindow.CompendiumEditorController.SearchInput.text = "";
            ClassEditor = Instantiate(ClassEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_ClassEditor>();
            // A new class has no source record, whereas Duplicate and Edit pass MainData.
            ClassEditor.SetData(null);
            // The editor is destroyed on either outcome; the returned ID goes to RefreshSearch
            // only on success.
            ClassEditor.PopulatePanel("New Class", CS_GlobalCollections.ENUM_EditMode.Add, delegate (bool _Success, string _ID)
            {
                if (ClassEditor != null) Destroy(ClassEditor.gameObject);
                if(_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }
        void DuplicateData()
        {
            ClassEditor = Instantiate(ClassEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_ClassEditor>();
            ClassEditor.SetData(MainData);
            ClassEditor.PopulatePanel("Duplicate Class", CS_GlobalCollections.ENUM_EditMode.Duplicate, delegate (bool _Success, string _ID)
            {
                if (ClassEditor != null) Destroy(ClassEditor.gameObject);
                if (_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }
        void DeleteData()
        {
            // Runs backwards so RemoveAt leaves unvisited indices in place, comparing names
            // case-insensitively. The break removes only the last match: with Wizard at 0 and
            // wizard at 2, deleting Wizard removes index 2. With no match, nothing is saved.
            for (int i = CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.Count - 1; i >= 0; i--)
            {
                if (CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData[i].Name.Equals(MainData.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.RemoveAt(i);
                    // The removal is saved before the reload, and the window is then pointed at
                    // the placeholder name.
                    CS_GlobalData.GlobalDataInstance.ClassListData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.ClassListData.LoadJSON();
                    MainEditorWindow.RefreshSearch("NOTHING FOUND");
                    break;
                }
            }
        }
        void EditData()
        {
            ClassEditor = Instantiate(ClassEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_ClassEditor>();
            ClassEditor.SetData(MainData);
            ClassEditor.PopulatePanel("Change Class", CS_GlobalCollections.ENUM_EditMode.Edit, delegate (bool _Success, string _ID)
            {
                if (ClassEditor != null) Destroy(ClassEditor.gameObject);
                if(_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }
    }
}
