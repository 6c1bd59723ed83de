using SellaTro.Data;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace SellaTro
{
    #region Custom Property Drawers
    #endregion
    #region Class Declaration
    public class CS_EquipmentDetailPanel : MonoBehaviour
    {
        #region Inspector Settings
        [Header("Dialog Specific")]
        public ScrollRect DialogScrollRect = null;
        public GameObject EditorControls = null;

        public Button AddButton = null;
        public Button DuplicateButton = null;
        public Button DeleteButton = null;
        public Button EditButton = null;

        [Header("Equipment Specific Fields")]
        public TextMeshProUGUI Title = null;

        public TextMeshProUGUI Source = null;

        public Image Portrait = null;

        public CS_TMPLinkable Description = null;
        #endregion Inspector Settings

        #region Public Access
        #region Functions
        /// <summary>
        /// Populate the detail panel with the given equipment item
        /// </summary>
        public void PopulatePanel(DS_EquipmentJSON.DS_EquipmentItemData _EquipmentData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
        {
            MainData = _EquipmentData;
            Title.text = MainData.Name;
            EditorControls.SetActive(_ExposeControls);
            AddButton.gameObject.SetActive(_ExposeAddButton);
            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(MainData.SourceID);

            DS_CharacterSingleJSON.DS_StorageItemData StorageItemData = null;
            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle != null && CS_GlobalControllers.GameMode != CS_GlobalCollections.ENUM_GameMode.GamesMaster)
            {
                for (int s = 0; s < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage.Count; s++)
                {
                    for (int e = 0; e < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[s].StorageItems.Count; e++)
                        if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[s].StorageItems[e].LookupName == _EquipmentData.Name)
                        {
                            StorageItemData = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[s].StorageItems[e];
                            break;
                        }
                    if (StorageItemData != null) break;
                }
            }

            if (StorageItemData == null)
            {
                StorageItemData = new DS_CharacterSingleJSON.DS_StorageItemData();
                StorageItemData.LookupName = MainData.Name;
                StorageItemData.Name = MainData.Name;
                StorageItemData.IsKnown = CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster;
                StorageItemData.IsAttuned = CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster;
                StorageItemData.IsCostKnown = CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster;
                StorageItemData.EquipStackData = new List<CS_StackingModule.DS_StackData>();
            }
            Description.SetText(CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentDescription(true, MainData, StorageItemData));

            if (DialogScrollRect != null) DialogScrollRect.verticalNormalizedPosition = 1f;

            // Add Event Listeners
            if (!ListenersAssigned)
            {
                AddButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails AddDetails = new ModalPanelDetails("", "Do you want to add a new equipment?");
                    AddDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    AddDetails.Button2Details = new EventButtonDetails("Add New Equipment", () => { AddData(); });

                    CS_DialogModule.DialogController.AskQuestion(AddDetails, true);
                });
                DuplicateButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails DuplicateDetails = new ModalPanelDetails("", "Do you want to duplicate the selected equipment?");
                    DuplicateDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    DuplicateDetails.Button2Details = new EventButtonDetails("Duplicate Equipment", () => { DuplicateData(); });

                    CS_DialogModule.DialogController.AskQuestion(DuplicateDetails, true);
                });
                DeleteButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails DeleteDetails = new ModalPanelDetails("", "Do you want to remove the selected equipment?");
                    DeleteDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    DeleteDetails.Button2Details = new EventButtonDetails("Remove Equipment", () => { DeleteData(); });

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
        public CS_CompendiumDataEditorEquipment MainEditorWindow = null;

        /// <summary>
        /// The main data to use... 
        /// </summary>
        private DS_EquipmentJSON.DS_EquipmentItemData MainData = null;

        // Private properties
        private bool ListenersAssigned = false;
        private CS_EquipmentEditor EquipmentEditor = null;
        #endregion Local Properties


        #region Local Fields
        [SerializeField]
        private GameObject EquipmentEditorPrefab = null;
        #endregion Local Fields


        #region Local Methods
        /// <summary>
        /// Open the editor to add a new equipment item
        /// </summary>
        private void AddData()
        {
            // Clear any search
            MainEditorWindow.CompendiumEditorController.SearchInput.text = "";

            // Open the equipment editor window
            EquipmentEditor = Instantiate(EquipmentEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_EquipmentEditor>();
            EquipmentEditor.SetData(null);
            EquipmentEditor.PopulatePanel("New Equipment", CS_GlobalCollections.ENUM_EditMode.Add, (bool _Success, string _ID) =>
            {
                if (EquipmentEditor != null) Destroy(EquipmentEditor.gameObject);
                if (_Success)
                {
                    MainEditorWindow.RefreshSearch(_ID);
                }
            });
        }

        /// <summary>
        /// Open the editor to duplicate the selected equipment item
        /// </summary>
        private void DuplicateData()
        {
            // Open the equipment editor window
            EquipmentEditor = Instantiate(EquipmentEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_EquipmentEditor>();
            EquipmentEditor.SetData(MainData);
            EquipmentEditor.PopulatePanel("Duplicate Equipment", CS_GlobalCollections.ENUM_EditMode.Duplicate, (bool _Success, string _ID) =>
            {
                if (EquipmentEditor != null) Destroy(EquipmentEditor.gameObject);
                if (_Success)
                {
                    MainEditorWindow.RefreshSearch(_ID);
                }
            });
        }

        /// <summary>
        /// Remove the selected equipment item
        /// </summary>
        private void DeleteData()
        {
            // Remove from game data values and save
            for (int i = CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.Count - 1; i >= 0; i--)
            {
                if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].Name.Equals(MainData.Name, StringComparison.OrdinalIgnoreCase))
                {
                    CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.RemoveAt(i);
                    CS_GlobalData.GlobalDataInstance.EquipmentListData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.EquipmentListData.LoadJSON();

                    MainEditorWindow.RefreshSearch(null);

                    return;
                }
            }
        }

        /// <summary>
        /// Open the editor to change the selected equipment item
        /// </summary>
        private void EditData()
        {
            // Open the equipment editor window
            EquipmentEditor = Instantiate(EquipmentEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_EquipmentEditor>();
            EquipmentEditor.SetData(MainData);
            EquipmentEditor.PopulatePanel("Change Equipment", CS_GlobalCollections.ENUM_EditMode.Edit, (bool _Success, string _ID) =>
            {
                if (EquipmentEditor != null) Destroy(EquipmentEditor.gameObject);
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
