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
    public class CS_EnhancementDetailPanel : MonoBehaviour
    {
        #region Inspector Settings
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
        #endregion Inspector Settings

        #region Public Access
        #region Functions
        /// <summary>
        /// Populate the detail panel with the given enhancement
        /// </summary>
        public void PopulatePanel(DS_EnhancementsJSON.DS_EnhancementsData _EnhancementData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
        {
            MainData = _EnhancementData;
            Title.text = MainData.Name;
            EditorControls.SetActive(_ExposeControls);
            AddButton.gameObject.SetActive(_ExposeAddButton);
            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(MainData.SourceID);

            StringBuilder Details = new StringBuilder();
            Details.Append("<style=Description>");
            Details.Append("<align=center>");
            Details.AppendFormat("<color={0}>{1} {2}{3}</color><br>",
                MainData.IsPassive ? "orange" : "green",
                MainData.IsPassive ? "PASSIVE" : "ACTIVE",
                MainData.EnhancementType == CS_GlobalCollections.ENUM_EnhancementType.ClassFeature ? "Class Feature" : MainData.EnhancementType == CS_GlobalCollections.ENUM_EnhancementType.Trait ? "Race Trait" : "Feat",
                MainData.MultiUseQty ? " (Multi Use Qty)" : ""
                );
            if (!string.IsNullOrEmpty(MainData.Range))
            {
                int TryMetres;
                if (int.TryParse(MainData.Range, out TryMetres))
                    Details.AppendFormat("<b>RANGE:</b> {0} {1}<br>", MainData.Range, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28]);
                else Details.AppendFormat("<b>RANGE:</b> {0}<br>", MainData.Range);
            }
            if (!string.IsNullOrEmpty(MainData.RaceRequirements)) Details.AppendFormat("RACE REQUIREMENT: {0}<br>", MainData.RaceRequirements);
            if (!string.IsNullOrEmpty(MainData.SubRaceRequirements)) Details.AppendFormat("SUB RACE REQUIREMENT: {0}<br>", MainData.SubRaceRequirements);
            if (!string.IsNullOrEmpty(MainData.OtherRequirements)) Details.AppendFormat("OTHER REQUIREMENTS: {0}<br>", MainData.OtherRequirements);
            if (MainData.StartingUsesMax > 0) Details.AppendFormat("START MAX USES: {0} | RESET: {1}<br>", MainData.StartingUsesMax, CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupResetTrigger(MainData.UsesReset)?.Name);
            Details.Append("</align>");
            Details.AppendFormat("<br>{0}<br>", MainData.Description);
            if (MainData.AOE.Type > 0 && CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAOEType(MainData.AOE.Type) != null)
            {
                Details.Append("<br><u>AREA OF EFFECT</u><br>");
                Details.AppendFormat("Type:<pos=30%>{0}<br>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAOEType(MainData.AOE.Type).Detail);
                Details.AppendFormat("Targets:<pos=30%>{0}<br>", MainData.AOE.Targets);
                Details.AppendFormat("Range:<pos=30%>{0} {1}<br>", MainData.AOE.Range, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28]);
                Details.AppendFormat("Size:<pos=30%>X:{0}, Y:{1}, Z:{2}<br>", MainData.AOE.Size.x, MainData.AOE.Size.y, MainData.AOE.Size.z);
                if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAOERay(MainData.AOE.Ray) != null) Details.AppendFormat("Ray:<pos=30%>{0}<br>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAOERay(MainData.AOE.Ray).Detail);
                if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAOEEffect(MainData.AOE.Effect) != null) Details.AppendFormat("Effect:<pos=30%>{0}<br>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAOEEffect(MainData.AOE.Effect).Detail);
            }

            if (!string.IsNullOrEmpty(MainData.ActionScript)) Details.Append("<align=center><color=green>HAS ACTION SCRIPT ASSIGNED</color></align>");
            Details.Append("</style>");

            Description.SetText(Details.ToString());

            if (DialogScrollRect != null) DialogScrollRect.verticalNormalizedPosition = 1f;

            // Add Event Listeners
            if (!ListenersAssigned)
            {
                AddButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails AddDetails = new ModalPanelDetails("", "Do you want to add a new enhancement?");
                    AddDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    AddDetails.Button2Details = new EventButtonDetails("Add New Enhancement", () => { AddData(); });

                    CS_DialogModule.DialogController.AskQuestion(AddDetails, true);
                });
                DuplicateButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails DuplicateDetails = new ModalPanelDetails("", "Do you want to duplicate the selected enhancement?");
                    DuplicateDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    DuplicateDetails.Button2Details = new EventButtonDetails("Duplicate Enhancement", () => { DuplicateData(); });

                    CS_DialogModule.DialogController.AskQuestion(DuplicateDetails, true);
                });
                DeleteButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails DeleteDetails = new ModalPanelDetails("", "Do you want to remove the selected enhancement?");
                    DeleteDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    DeleteDetails.Button2Details = new EventButtonDetails("Remove Enhancement", () => { DeleteData(); });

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
        public CS_CompendiumDataEditorEnhancements MainEditorWindow = null;

        /// <summary>
        /// The main data to use... 
        /// </summary>
        private DS_EnhancementsJSON.DS_EnhancementsData MainData = null;

        // Private properties
        private bool ListenersAssigned = false;
        private CS_EnhancementEditor EnhancementEditor = null;
        #endregion Local Properties


        #region Local Fields
        [SerializeField]
        private GameObject EnhancementEditorPrefab = null;
        #endregion Local Fields


        #region Local Methods
        /// <summary>
        /// Open the editor to add a new enhancement
        /// </summary>
        private void AddData()
        {
            // Clear any search
            MainEditorWindow.CompendiumEditorController.SearchInput.text = "";

            // Open the enhancement editor window
            EnhancementEditor = Instantiate(EnhancementEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_EnhancementEditor>();
            EnhancementEditor.SetData(null);
            EnhancementEditor.PopulatePanel("New Enhancement", CS_GlobalCollections.ENUM_EditMode.Add, (bool _Success, string _ID) =>
            {
                if (EnhancementEditor != null) Destroy(EnhancementEditor.gameObject);
                if (_Success)
                {
                    MainEditorWindow.RefreshSearch(_ID);
                }
            });
        }

        /// <summary>
        /// Open the editor to duplicate the selected enhancement
        /// </summary>
        private void DuplicateData()
        {
            // Open the enhancement editor window
            EnhancementEditor = Instantiate(EnhancementEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_EnhancementEditor>();
            EnhancementEditor.SetData(MainData);
            EnhancementEditor.PopulatePanel("Duplicate Enhancement", CS_GlobalCollections.ENUM_EditMode.Duplicate, (bool _Success, string _ID) =>
            {
                if (EnhancementEditor != null) Destroy(EnhancementEditor.gameObject);
                if (_Success)
                {
                    MainEditorWindow.RefreshSearch(_ID);
                }
            });
        }

        /// <summary>
        /// Remove the selected enhancement
        /// </summary>
        private void DeleteData()
        {
            // Remove from game data values and save
            for (int i = CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.Count - 1; i >= 0; i--)
            {
                if (CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData[i].Name.Equals(MainData.Name, StringComparison.OrdinalIgnoreCase))
                {
                    CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.RemoveAt(i);
                    CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.RebuildClassEnhancements();

                    CS_GlobalData.GlobalDataInstance.EnhancementListData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.EnhancementListData.LoadJSON();

                    MainEditorWindow.RefreshSearch(null);

                    return;
                }
            }
        }

        /// <summary>
        /// Open the editor to change the selected enhancement
        /// </summary>
        private void EditData()
        {
            // Open the enhancement editor window
            EnhancementEditor = Instantiate(EnhancementEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_EnhancementEditor>();
            EnhancementEditor.SetData(MainData);
            EnhancementEditor.PopulatePanel("Change Enhancement", CS_GlobalCollections.ENUM_EditMode.Edit, (bool _Success, string _ID) =>
            {
                if (EnhancementEditor != null) Destroy(EnhancementEditor.gameObject);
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
