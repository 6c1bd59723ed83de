using SellaTro.Data;
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace SellaTro
{
    #region Custom Property Drawers
    #endregion
    #region Class Declaration
    public class CS_ConditionsDetailPanel : MonoBehaviour
    {
        #region Inspector Settings
        [Header("Dialog Specific")]
        public ScrollRect DialogScrollRect = null;
        public GameObject EditorControls = null;

        public Button AddButton = null;
        public Button DuplicateButton = null;
        public Button DeleteButton = null;
        public Button EditButton = null;

        [Header("Condition Specific Fields")]
        public TextMeshProUGUI Title = null;

        public TextMeshProUGUI Source = null;

        public Image Portrait = null;

        public CS_TMPLinkable Description = null;
        #endregion Inspector Settings

        #region Public Access
        #region Functions
        /// <summary>
        /// Populate the detail panel with the given condition
        /// </summary>
        public void PopulatePanel(DS_ConditionsJSON.DS_ConditionData _ConditionData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
        {
            MainData = _ConditionData;
            Title.text = MainData.Name;
            EditorControls.SetActive(_ExposeControls);
            AddButton.gameObject.SetActive(_ExposeAddButton);
            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(MainData.SourceID);

            StringBuilder Details = new StringBuilder();
            if (MainData.HasValue) Details.AppendLine("<align=center><style=GMBold>(This condition has a value)</style></align>");
            if (!string.IsNullOrEmpty(MainData.Description)) Details.AppendFormat("<style=Description>{0}</style><br><br>", MainData.Description);
            if (!string.IsNullOrEmpty(MainData.ActionScript)) Details.Append("<align=center><color=green>HAS ACTION SCRIPT ASSIGNED</color></align>");

            Description.SetText(Details.ToString());

            if (DialogScrollRect != null) DialogScrollRect.verticalNormalizedPosition = 1f;

            // Add Event Listeners
            if (!ListenersAssigned)
            {
                AddButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails AddDetails = new ModalPanelDetails("", "Do you want to add a new condition?");
                    AddDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    AddDetails.Button2Details = new EventButtonDetails("Add New Condition", () => { AddData(); });

                    CS_DialogModule.DialogController.AskQuestion(AddDetails, true);
                });
                DuplicateButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails DuplicateDetails = new ModalPanelDetails("", "Do you want to duplicate the selected condition?");
                    DuplicateDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    DuplicateDetails.Button2Details = new EventButtonDetails("Duplicate Condition", () => { DuplicateData(); });

                    CS_DialogModule.DialogController.AskQuestion(DuplicateDetails, true);
                });
                DeleteButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails DeleteDetails = new ModalPanelDetails("", "Do you want to remove the selected condition?");
                    DeleteDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    DeleteDetails.Button2Details = new EventButtonDetails("Remove Condition", () => { DeleteData(); });

                    CS_DialogModule.DialogController.AskQuestion(DeleteDetails, true);
                });
                EditButton.onClick.AddListener(() =>
                {
                    EditData();
                });

                ListenersAssigned = true;
            }
            DuplicateButton.interactable = true;
            DeleteButton.interactable = true;
            EditButton.interactable = true;

            if (MainData.Name == "NOTHING FOUND") EditorControls.SetActive(false);
        }

        /// <summary>
        /// Clear the detail panel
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
        #endregion Functions
        #endregion Public Access


        #region Local Properties
        /// <summary>
        /// Main Window Reference To Controller call back
        /// </summary>
        [NonSerialized]
        public CS_CompendiumDataEditorConditions MainEditorWindow = null;

        /// <summary>
        /// The main data to use... 
        /// </summary>
        private DS_ConditionsJSON.DS_ConditionData MainData = null;

        // Private properties
        private bool ListenersAssigned = false;
        private CS_ConditionsEditor ConditionEditor = null;
        #endregion Local Properties


        #region Local Fields
        [SerializeField]
        private GameObject ConditionEditorPrefab = null;
        #endregion Local Fields


        #region Local Methods
        /// <summary>
        /// Open the editor to add a new condition
        /// </summary>
        private void AddData()
        {
            // Clear any search
            MainEditorWindow.CompendiumEditorController.SearchInput.text = "";

            // Open the condition editor window
            ConditionEditor = Instantiate(ConditionEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_ConditionsEditor>();
            ConditionEditor.SetData(null);
            ConditionEditor.PopulatePanel("New Condition", CS_GlobalCollections.ENUM_EditMode.Add, (bool _Success, string _ID) =>
            {
                if (ConditionEditor != null) Destroy(ConditionEditor.gameObject);
                if (_Success)
                {
                    MainEditorWindow.RefreshSearch(_ID);
                }
            });
        }

        /// <summary>
        /// Open the editor to duplicate the selected condition
        /// </summary>
        private void DuplicateData()
        {
            // Open the condition editor window
            ConditionEditor = Instantiate(ConditionEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_ConditionsEditor>();
            ConditionEditor.SetData(MainData);
            ConditionEditor.PopulatePanel("Duplicate Condition", CS_GlobalCollections.ENUM_EditMode.Duplicate, (bool _Success, string _ID) =>
            {
                if (ConditionEditor != null) Destroy(ConditionEditor.gameObject);
                if (_Success)
                {
                    MainEditorWindow.RefreshSearch(_ID);
                }
            });
        }

        /// <summary>
        /// Remove the selected condition
        /// </summary>
        private void DeleteData()
        {
            // Remove from game data values and save
            for (int i = CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData.Count - 1; i >= 0; i--)
            {
                if (CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData[i].Name.Equals(MainData.Name, StringComparison.OrdinalIgnoreCase))
                {
                    CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData.RemoveAt(i);
                    CS_GlobalData.GlobalDataInstance.ConditionsData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.ConditionsData.LoadJSON();

                    MainEditorWindow.RefreshSearch("NOTHING FOUND");

                    return;
                }
            }
        }

        /// <summary>
        /// Open the editor to change the selected condition
        /// </summary>
        private void EditData()
        {
            // Open the condition editor window
            ConditionEditor = Instantiate(ConditionEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_ConditionsEditor>();
            ConditionEditor.SetData(MainData);
            ConditionEditor.PopulatePanel("Change Condition", CS_GlobalCollections.ENUM_EditMode.Edit, (bool _Success, string _ID) =>
            {
                if (ConditionEditor != null) Destroy(ConditionEditor.gameObject);
                if (_Success)
                {
                    MainEditorWindow.RefreshSearch(_ID);
                }
            });
        }
        #endregion Local Methods


        #region Local Structs
        #endregion Local Structs

        #region Local Enums
        #endregion Local Enums

        #region Local Classes
        #endregion
    }
    #endregion Class Declaration
}
