/*
 * Edits one poison category record, covering the category name, description, source and a list of
 * poison items, and saves it into the global poison store. SetData keeps the record and attaches
 * listeners. Text fields and the source are changed through modal dialogs, while items are added
 * or edited in a popup instantiated from a prefab and destroyed when it reports back.
 * PopulateDisplay fills the widgets from OriginalData, so SetData has to run first. SaveData
 * validates, fills the original or a new record from the widgets, saves and reloads the JSON, then
 * reports the category through Finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using static SellaTro.Data.DS_PoisonsJSON;
using static SellaTro.Data.DS_RulesReferencesJSON;

namespace SellaTro
{
    /// <summary>
    /// Poison version of the base compendium editor. SourceButton, SourceText, SourceID, EditMode
    /// and Finished are used here but are not declared in this class.
    /// </summary>
    public class CS_PoisonsEditor : BC_CompendiumDataEditor
    {
        //Locals
        DS_PoisonData OriginalData = null;
        
        [Header("Poison Specific Fields")]
        [SerializeField] GameObject ItemPopupPrefab = null;
        [SerializeField] private CS_EditWithButton CategoryEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        /// <summary>
        /// Each list item holds a poison's name in ID and the poison object itself in Data.
        /// </summary>
        [SerializeField] private CS_ListScroller PoisonItemsScrollList = null;

        // Input
        public void SetData(DS_PoisonData _TableData)
        {
            // Setup the Locals
            OriginalData = _TableData;
            
            // OnClicks
            
            // On Category Clicked
            CategoryEditor.InputFieldButton.onClick.AddListener(delegate {
                // Create Params
                ModalPanelDetails _TextEditor = new ModalPanelDetails("Change Poison Category", CategoryEditor.GetDisplayText());
                _TextEditor.Button1Details = new EventButtonDetails("Cancel", () => { });
                // The entered text only updates the widget. The record changes on save.
                _TextEditor.Button2Details = new EventButtonDetails("Update Category", () => { }, (string x) => { CategoryEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(_TextEditor, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
            });

            // On Description Clicked
            DescriptionEditor.InputFieldButton.onClick.AddListener(delegate {
                // Create Params
                ModalPanelDetails _TextEditor = new ModalPanelDetails("Change Poison Description", DescriptionEditor.GetDisplayText());
                _TextEditor.Button1Details = new EventButtonDetails("Cancel", () => { });
                _TextEditor.Button2Details = new EventButtonDetails("Update Description", () => { }, (string x) => { DescriptionEditor.AssignValues(x); });
                // Description accepts multi-line text, unlike the single-line category prompt.
                CS_DialogModule.DialogController.GetInput(_TextEditor, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineSubmit);
            });

            // On Source Clicked
            SourceButton.onClick.AddListener(delegate
            {
                // Create Params
                ModalPanelDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>> _EditParams = new ModalPanelDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
                _EditParams.Button1Details = new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Close", (List<DS_RulesReferenceSourceLookupData> x) => { });
                // Only the first selected source is kept. An empty selection changes nothing.
                _EditParams.Button2Details = new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Save Source", (List<DS_RulesReferenceSourceLookupData> _Source) => { if (_Source.Count > 0) { SourceText.text = _Source[0].DisplayStyle; SourceID = _Source[0].Lookup; } });
                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(_EditParams, false, null, null, false);
            });
            
            // On Item Add List Clicked
            PoisonItemsScrollList.AddButton.onClick.AddListener(delegate { AddEditItem(null, PoisonItemsScrollList); });
        }

        #region Abstracts
        protected override void PopulateDisplay()
        {
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;
            // " (Copy)" is appended because an unchanged duplicate would hit the existing-category
            // check in ValidateData.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) CategoryEditor.AssignValues(OriginalData.Category + " (Copy)");
            else CategoryEditor.AssignValues(OriginalData.Category);
            DescriptionEditor.AssignValues(OriginalData.Description);
            // Each list item's Data holds a copy of the stored poison object, so edits made in
            // the item editor only reach the stored data when it is saved.
            PoisonItemsScrollList.GenerateListView(OriginalData.PoisonItem.Select(_PoisonList => new GenericMultiSelect() { ID = _PoisonList.Name, Title = _PoisonList.Name, Description = _PoisonList.Description, Data = JsonUtility.FromJson<DS_PoisonDataItemData>(JsonUtility.ToJson(_PoisonList)) }).ToList(), (x, y) => AddEditItem(y.ItemData, PoisonItemsScrollList));
        }

        protected override void ClearDisplay()
        {
            CategoryEditor.Clear();
            // Null asks the rules reference data for its display of having no source.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            DescriptionEditor.Clear();
            PoisonItemsScrollList.Clear();
        }

        /// <summary>
        /// Poisons have no game-set-specific fields to enable or hide.
        /// </summary>
        protected override void SetWhatIsAvailableForThisGameSet()
        {
        }

        // Add PoisonItem or Edit PoisonItem based on a PoisonItem
        private void AddEditItem(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller)
        {
            // Setup Selector
            CS_PoisonsItemEditor _PoisonItemEditor = Instantiate(ItemPopupPrefab, gameObject.transform).GetComponent<CS_PoisonsItemEditor>();

            // On EDIT an item.
            if (_ItemData != null)
            {
                // On a successful edit, the title is refreshed from the Name in the item's Data.
                // The item's ID keeps its earlier value, so the list row is found under the old
                // ID.
                _PoisonItemEditor.EditLinkData(_ItemData, "Edit " + CategoryEditor.GetDisplayText(), (bool _Success, GenericMultiSelect _) => {
                    // Success handling
                    if (_Success) { DS_PoisonDataItemData _PoisonData = (DS_PoisonDataItemData)_ItemData.Data; _ItemData.Title = _PoisonData.Name; _ListScroller.EditItemDisplayText(_ItemData.ID, _ItemData.Title); }
                    // The popup is destroyed whether the edit succeeded or was cancelled.
                    if (_PoisonItemEditor != null) Destroy(_PoisonItemEditor.gameObject);
                });
            }
            else
            {
                // On ADD item
                _PoisonItemEditor.NewLinkData("New Poison", (bool _Success, GenericMultiSelect _Return) => {
                    // Success Handling
                    if (_Success)
                    {
                        // Check if we exist
                        bool _Exists = false;
                        // A new item is rejected when an existing row's ID equals its name. The
                        // comparison uses string ==, so it is case-sensitive.
                        foreach (CS_ListScrollerItem _Item in _ListScroller.ListItemData) if (_Item.ItemData.ID == (_Return.Data as DS_PoisonDataItemData).Name) { _Exists = true; break; }
                        if (!_Exists)
                        {
                            _ItemData = _Return;
                            DS_PoisonDataItemData _PoisonData = (DS_PoisonDataItemData)_ItemData.Data;
                            // The poison name becomes the row ID, which the duplicate check above
                            // matches against.
                            _ItemData.ID = (_Return.Data as DS_PoisonDataItemData).Name;
                            _ItemData.Title = _PoisonData.Name;
                            _ListScroller.AddItem(_ItemData);
                        }
                        else CS_DialogModule.DialogController.DisplayInformationBox("This is already on the list.");
                    }
                    // Post Success Tidying Up
                    if (_PoisonItemEditor != null) Destroy(_PoisonItemEditor.gameObject);
                });
            }            
        }
        
        /// <summary>
        /// Returns false after a message box for the first failed check. The checks are a blank
        /// category, a category already taken when adding or duplicating, and renaming an edited
        /// record to another existing category.
        /// </summary>
        protected override bool ValidateData()
        {
            // You must have an Title.
            if (string.IsNullOrEmpty(CategoryEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Poison", "Poison Category cannot be blank.", 0);
                return false;
            }

            // New Poison, Check Poison Doesn't Exist
            if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) && CS_GlobalData.GlobalDataInstance.PoisonData.GetPoisonCategory(CategoryEditor.GetDBValue()) != null)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Poison", "Poison Category already exists.  Either create a new poison or change the existing one.", 0);
                return false;
            }

            // On Edit check there's not a poison with this name already
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && CS_GlobalData.GlobalDataInstance.PoisonData.GetPoisonCategory(CategoryEditor.GetDBValue()) != null && OriginalData != null && !OriginalData.Category.Equals(CategoryEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
            {
                // Keeping the original category passes, because the comparison ignores case.
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Poison", "Poison Category already exists.  Either create a new poison or change the existing one.", 0);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns early without calling Finished if validation fails.
        /// </summary>
        protected override void SaveData()
        {
            // Validate
            if (!ValidateData()) return;

            // Do Saving
            DS_PoisonData _NewData = null;

            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                // Edit mode fills the record passed to SetData, which is the object already held
                // in the store's list.
                _NewData = OriginalData;
                if (_NewData != null)
                {
                    PopulateDataForSaving(_NewData);
                    CS_GlobalData.GlobalDataInstance.PoisonData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                _NewData = new DS_PoisonData();
                PopulateDataForSaving(_NewData);
                // The new record is appended to the in-memory list before saving and reloading.
                CS_GlobalData.GlobalDataInstance.PoisonData.PoisonsJSON.PoisonData.Add(_NewData);
                CS_GlobalData.GlobalDataInstance.PoisonData.SaveJSON();
            }

            // Reload items
            CS_GlobalData.GlobalDataInstance.PoisonData.LoadJSON();

            // Return Information
            Finished?.Invoke(true, _NewData.Category);
        }

        /// <summary>
        /// Copies the widget values into the given record. The item list is cleared first, so items
        /// removed from the UI are dropped.
        /// </summary>
        protected void PopulateDataForSaving(DS_PoisonData _UpdateData)
        {
            _UpdateData.Category = CategoryEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            _UpdateData.Description = DescriptionEditor.GetDBValue();
            _UpdateData.PoisonItem.Clear();
            // The Data objects held by the list rows, which are the copies made in PopulateDisplay
            // or returned by the popup, are stored directly in the record in list order.
            foreach (CS_ListScrollerItem _Item in PoisonItemsScrollList.ListItemData) _UpdateData.PoisonItem.Add(_Item.ItemData.Data as DS_PoisonDataItemData);
        }
        #endregion
    }
}
