/*
 * Shows one special roll setup record from the rules reference data in a detail panel and offers
 * add, duplicate, delete and edit actions on it. PopulatePanel stores the record, writes its
 * value, description and action-script marker as plain rich text, and wires the buttons on its
 * first call. Add, Duplicate and Delete go through a confirmation dialog, while Edit opens a
 * special rolls editor prefab at once. Deleting also strips the roll's name from the special-roll
 * lists of the main rolls before one save and reload. Editor callbacks destroy the editor and, on
 * success, refresh the owning window's search with the returned ID.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SellaTro.Data;

namespace SellaTro
{
    public class CS_ThemesDetailPanel : MonoBehaviour
    {
        [Header("Dialog Specific")]
        public ScrollRect DialogScrollRect = null;
        /// <summary>
        /// Parent of the action buttons; hidden when _ExposeControls is false or for the
        /// placeholder record.
        /// </summary>
        public GameObject EditorControls = null;
        public Button AddButton = null;
        public Button DuplicateButton = null;
        public Button DeleteButton = null;
        public Button EditButton = null;
        [Header("Rule Specific Fields")]
        public TextMeshProUGUI Title = null;
        public TextMeshProUGUI Source = null;
        public Image Portrait = null;
        /// <summary>
        /// A plain TextMeshProUGUI, so it is filled by assigning text and cleared by assigning an
        /// empty string.
        /// </summary>
        public TextMeshProUGUI Description = null;

        /// <summary>
        /// Not serialized; code must assign it before AddData or any refresh runs.
        /// </summary>
        [NonSerialized]
        public CS_CompendiumRulesEditorThemes MainEditorWindow = null;
        //holds the currently displayed data
        private DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup MainData = null;

        /// <summary>
        /// Stops the onClick listeners from being added again on later PopulatePanel calls.
        /// </summary>
        bool ListenersAssigned = false;
        /// <summary>
        /// Latest spawned editor; callbacks destroy whatever this field refers to when they run.
        /// </summary>
        CS_SpecialRollsEditor SpecialRollsEditor = null;
        [SerializeField] GameObject SpecialRollsEditorPrefab = null;

        /// <summary>
        /// All three flags default to true, so a caller can pass only the record and get every
        /// control shown.
        /// </summary>
        public void PopulatePanel(DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup _SpecialRollsData, bool _ShowAllDetails = true, bool _ExposeControls = true, bool _ExposeAddButton = true)
        {
            MainData = _SpecialRollsData;

            Title.text = MainData.Name;
            EditorControls.SetActive(_ExposeControls);
            AddButton.gameObject.SetActive(_ExposeAddButton);


            // The source line is the display text for the record's SourceID.
            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(_SpecialRollsData.SourceID);


            StringBuilder sb = new StringBuilder();
            // The value line comes first in the GMGold style, then the description; each is
            // skipped when empty.
            if (!string.IsNullOrEmpty(MainData.Value))
                sb.AppendFormat("<style=GMGold>Value: {0}</style><br><br>", MainData.Value);

            if (!string.IsNullOrEmpty(MainData.Description))
                sb.AppendFormat("<style=Description>{0}</style><br><br>", MainData.Description);

            //look for an ActionScript implkementation
            if (!string.IsNullOrEmpty(MainData.ActionScript))
                sb.Append("<align=center><color=green>HAS ACTION SCRIPT ASSIGNED</color></align>");

            //set the final content
            Description.text = sb.ToString();

            //reset the scrollrect
            if (DialogScrollRect != null)
                DialogScrollRect.verticalNormalizedPosition = 1;

            //put listeners here
            if (ListenersAssigned == false)
            {
                // Listeners call methods that read MainData at click time, so later selections act
                // on the current record.
                AddButton.onClick.AddListener(delegate
                {
                    // Only the second button runs the action; the Cancel delegate is empty.
                    ModalPanelDetails myMPD = new ModalPanelDetails("", "Do you want to add a new special roll?");
                    myMPD.Button1Details = new EventButtonDetails("Cancel", delegate
                    {

                    });
                    myMPD.Button2Details = new EventButtonDetails("Add New Rule", delegate
                    {
                        AddData();
                    });
                    CS_DialogModule.DialogController.AskQuestion(myMPD, true);
                });

                DuplicateButton.onClick.AddListener(delegate
                {
                    ModalPanelDetails myMPD = new ModalPanelDetails("", "Do you want to duplicate the selected special roll?");
                    myMPD.Button1Details = new EventButtonDetails("Cancel", delegate
                    {

                    });
                    myMPD.Button2Details = new EventButtonDetails("Duplicate Rule", delegate
                    {
                        DuplicateData();
                    });
                    CS_DialogModule.DialogController.AskQuestion(myMPD, true);
                });

                DeleteButton.onClick.AddListener(delegate
                {
                    ModalPanelDetails myMPD = new ModalPanelDetails("", "Do you want to remove the selected special roll?");
                    myMPD.Button1Details = new EventButtonDetails("Cancel", delegate
                    {

                    });
                    myMPD.Button2Details = new EventButtonDetails("Remove Rule", delegate
                    {
                        DeleteData();
                    });
                    CS_DialogModule.DialogController.AskQuestion(myMPD, true);
                });
                // Edit opens the editor without asking first.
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

            // Runs after SetActive(_ExposeControls), so the placeholder name DeleteData passes to
            // RefreshSearch always hides the controls, Add included.
            if (MainData.Name == "NOTHING FOUND")
            {
                EditorControls.SetActive(false);
            }
        }
        /// <summary>
        /// Blanks the text and disables three buttons, keeping MainData and the control group's
        /// visibility.
        /// </summary>
        public void ClearPanel()
        {
            Title.text = "Nothing Selected";
            Source.text = "";
            Description.text = "";

            DuplicateButton.interactable = false;
            DeleteButton.interactable = false;
            EditButton.interactable = false;
        }

        void AddData()
        {
            // Only the add path clears the search text first.
            MainEditorWindow.CompendiumEditorController.SearchInput.text = "";
            SpecialRollsEditor = Instantiate(SpecialRollsEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SpecialRollsEditor>();
            // A new roll has no source record; Duplicate and Edit pass MainData.
            SpecialRollsEditor.SetData(null);
            // Destroys the editor on either outcome and refreshes with the returned ID only on
            // success.
            SpecialRollsEditor.PopulatePanel("New Special Roll", CS_GlobalCollections.ENUM_EditMode.Add, delegate (bool _Success, string _ID)
            {
                if (SpecialRollsEditor != null) Destroy(SpecialRollsEditor.gameObject);
                if(_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }
        void DuplicateData()
        {
            SpecialRollsEditor = Instantiate(SpecialRollsEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SpecialRollsEditor>();
            SpecialRollsEditor.SetData(MainData);
            SpecialRollsEditor.PopulatePanel("Duplicate Special Roll", CS_GlobalCollections.ENUM_EditMode.Duplicate, delegate (bool _Success, string _ID)
            {
                if (SpecialRollsEditor != null) Destroy(SpecialRollsEditor.gameObject);
                if (_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }
        void DeleteData()
        {
            // Scans from the end so RemoveAt does not shift unvisited entries. The name match here
            // is case-insensitive, and the break means only the last matching entry is removed. If
            // nothing matches, no links are touched and nothing is saved.
            for (int i = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial.Count - 1;i >=0;i--)
            {
                if(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial[i].Name.Equals(MainData.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    //remove the special roll from the punchlist
                    CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial.RemoveAt(i);

                    //scan each roll and remove the special roll link if present
                    for (int j = 0; j < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain.Count;j++)
                    {
                        // Each main roll loses at most one link, the last matching one, and the
                        // comparison is the exact, case-sensitive ==. For example, deleting
                        // Advantage removes a RollsSpecial entry named advantage, but a link
                        // stored as advantage stays in SpecialRolls.
                        for (int k = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[j].SpecialRolls.Count - 1; k >= 0; k-- )
                        {
                            if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[j].SpecialRolls[k] == MainData.Name)
                            {
                                CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[j].SpecialRolls.RemoveAt(k);
                                break;
                            }
                        }
                    }

                    //save and reload data
                    CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
                    // Saving happens once, after both the removal and the link cleanup, and the
                    // data is reloaded before the window refreshes to the placeholder.
                    CS_GlobalData.GlobalDataInstance.RulesReferenceData.LoadJSON();
                    //refresh the viewport
                    MainEditorWindow.RefreshSearch("NOTHING FOUND");
                    break;
                }
            }
        }
        void EditData()
        {
            SpecialRollsEditor = Instantiate(SpecialRollsEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SpecialRollsEditor>();
            SpecialRollsEditor.SetData(MainData);
            SpecialRollsEditor.PopulatePanel("Change Special Roll", CS_GlobalCollections.ENUM_EditMode.Edit, delegate (bool _Success, string _ID)
            {
                if (SpecialRollsEditor != null) Destroy(SpecialRollsEditor.gameObject);
                if (_Success) MainEditorWindow.RefreshSearch(_ID);
            });
        }
    }
}
