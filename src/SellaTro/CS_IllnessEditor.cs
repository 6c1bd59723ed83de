/*
 * Edits one illness category record and the list of illness items it holds. SetData must run
 * first: it stores the record and wires the buttons, and PopulateDisplay then reads that record,
 * so a null record would fail there. Each item in the list scroller carries a JSON round-trip copy
 * of its data. AddEditItem opens a CS_IllnessItemEditor popup on one entry and updates the
 * scroller when the popup reports back. SaveData validates the input, then writes the UI values
 * into the stored record (Edit) or into a new record appended to the global illness list (Add or
 * Duplicate), saves and reloads that list, and reports the category through Finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using SellaTro.Data;

namespace SellaTro {
    public class CS_IllnessEditor : BC_CompendiumDataEditor {
        /// <summary>
        /// The record being edited, null until SetData runs. In Edit mode, saving writes straight
        /// into this object. In Add and Duplicate it only seeds the display.
        /// </summary>
        private DS_IllnessJSON.DS_IllnessData OriginalData = null;

        [Header("Illness Specific Fields")]
        [SerializeField] private GameObject ItemPopupPrefab = null;
        [SerializeField] private CS_EditWithButton CategoryEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_ListScroller IllnessItemsScrollList = null;

        /// <summary>
        /// Each call appends listeners with AddListener, so calling this twice on one instance
        /// makes every handler run twice per click.
        /// </summary>
        public void SetData(DS_IllnessJSON.DS_IllnessData _TableData) {
            OriginalData = _TableData;

            CategoryEditor.InputFieldButton.onClick.AddListener(delegate () {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Illness Category", CategoryEditor.GetDisplayText());

                _Details.Button1Details = new EventButtonDetails("Cancel", delegate () {
                });

                // The confirmed text goes only into CategoryEditor, and the record itself is not
                // touched until SaveData.
                _Details.Button2Details = new EventButtonDetails("Update Category", delegate () {
                }, delegate (string _Confirmed) {
                    CategoryEditor.AssignValues(_Confirmed);
                });

                CS_DialogModule.DialogController.GetInput(_Details);
            });

            DescriptionEditor.InputFieldButton.onClick.AddListener(delegate () {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Illness Description", DescriptionEditor.GetDisplayText());

                _Details.Button1Details = new EventButtonDetails("Cancel", delegate () {
                });

                _Details.Button2Details = new EventButtonDetails("Update Description", delegate () {
                }, delegate (string _Confirmed) {
                    DescriptionEditor.AssignValues(_Confirmed);
                });

                // The description uses a multi-line input where Enter inserts a newline, unlike
                // the single-line category prompt.
                CS_DialogModule.DialogController.GetInput(_Details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            SourceButton.onClick.AddListener(delegate () {
                ModalPanelDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> _Details = new ModalPanelDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");

                _Details.Button1Details = new EventButtonDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close", delegate (List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> x) {
                });

                // Only the first entry of the multi-select result is used. An empty selection
                // leaves the current source as it was.
                _Details.Button2Details = new EventButtonDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source", delegate (List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> _Source) {
                    if (_Source.Count > 0) {
                        // Populate our Source UI
                        SourceText.text = _Source[0].DisplayStyle;
                        SourceID = _Source[0].Lookup;
                    }
                });

                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(_Details);
            });

            // Passing null selects the add path of AddEditItem.
            IllnessItemsScrollList.AddButton.onClick.AddListener(delegate () {
                AddEditItem(null, IllnessItemsScrollList);
            });
        }

        protected override void PopulateDisplay() {
            // Populate our Source UI
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;

            // Data
            // If we are duplicating, add (Copy) to the end of the names / titles
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) {
                // Duplicating "Fever" shows "Fever (Copy)", so the copy starts with a category
                // name that differs from its source.
                CategoryEditor.AssignValues(OriginalData.Category + " (Copy)");
            } else {
                CategoryEditor.AssignValues(OriginalData.Category);
            }
            DescriptionEditor.AssignValues(OriginalData.Description);
            // Each illness is keyed by its Name, and a copy of its data object is carried in Data.
            // Editing an entry therefore changes only the copy, which PopulateDataForSaving later
            // collects.
            IllnessItemsScrollList.GenerateListView(OriginalData.IllnessItem.Select(_IllnessList => new GenericMultiSelect() { ID = _IllnessList.Name, Title = _IllnessList.Name, Description = _IllnessList.Description, Data = JsonUtility.FromJson<DS_IllnessJSON.DS_IllnessDataItemData>(JsonUtility.ToJson(_IllnessList)) }).ToList(),
                delegate (string x, CS_ListScrollerItem y) {
                    // The entry's own GenericMultiSelect is handed to the popup, so edits land in
                    // the copied Data object that PopulateDataForSaving later collects.
                    AddEditItem(y.ItemData, IllnessItemsScrollList);
                });
        }

        /// <summary>
        /// Resets every field to blank, with SourceID as an empty string and the default source
        /// display text.
        /// </summary>
        protected override void ClearDisplay() {
            // Populate our Source UI
            CategoryEditor.Clear();
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay();
            SourceID = "";
            DescriptionEditor.Clear();
            IllnessItemsScrollList.Clear();
        }

        /// <summary>
        /// Empty override: this editor shows the same fields for every game set.
        /// </summary>
        protected override void SetWhatIsAvailableForThisGameSet() {
        }

        private void AddEditItem(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller) {
            // The popup is created as a child of this editor. Both callbacks below destroy it
            // whether or not the user saved.
            CS_IllnessItemEditor _IllnessItemEditor = Instantiate(ItemPopupPrefab, gameObject.transform).GetComponent<CS_IllnessItemEditor>();
            if (_ItemData != null) {
                // Editing an Existing Item. - The ID _ListScroller will remain the same and we can reference the Data from the ListScroller, so we don't need to do anything with it.  We just return true or false
                _IllnessItemEditor.EditLinkData(_ItemData, "Edit " + CategoryEditor.GetDisplayText(), delegate (bool _Success, GenericMultiSelect _) {
                    if (_Success) {
                        // Update the original display text
                        DS_IllnessJSON.DS_IllnessDataItemData _EditedItem = (DS_IllnessJSON.DS_IllnessDataItemData)_ItemData.Data;
                        // The item editor has already written the new values into _ItemData.Data,
                        // so only the title needs refreshing. The ID is not changed, so renaming
                        // "Chills" to "Shivers" changes the title but leaves the entry keyed as
                        // "Chills".
                        _ItemData.Title = _EditedItem.Name;
                        _ListScroller.EditItemDisplayText(_ItemData.ID, _ItemData.Title);
                    }

                    if (_IllnessItemEditor != null) Destroy(_IllnessItemEditor.gameObject);
                });
            } else {
                // We are adding an item, we need to pass the new item back and add it to the DS
                _IllnessItemEditor.NewLinkData("New Illness", delegate (bool _Success, GenericMultiSelect _Return) {
                    if (_Success) {
                        // Check to ensure that it's not already on our list
                        bool _OnList = false;
                        // The duplicate test compares each existing ID with the new Name using
                        // ordinal, case-sensitive equality, so "Cough" and "cough" both get
                        // through.
                        foreach (CS_ListScrollerItem _Item in _ListScroller.ListItemData) {
                            if (_Item.ItemData.ID == (_Return.Data as DS_IllnessJSON.DS_IllnessDataItemData).Name) {
                                _OnList = true;
                                break;
                            }
                        }

                        if (!_OnList) {
                            _ItemData = _Return;
                            DS_IllnessJSON.DS_IllnessDataItemData _EditedItem = (DS_IllnessJSON.DS_IllnessDataItemData)_ItemData.Data;
                            // The ID is set to the item's Name, which is the key the duplicate
                            // check and EditItemDisplayText use.
                            _ItemData.ID = (_Return.Data as DS_IllnessJSON.DS_IllnessDataItemData).Name;
                            _ItemData.Title = _EditedItem.Name;
                            _ListScroller.AddItem(_ItemData);
                        } else {
                            // A duplicate is not added, but the popup is still destroyed below, so
                            // the entered values are discarded.
                            CS_DialogModule.DialogController.DisplayInformationBox("This is already on the list.");
                        }
                    }

                    if (_IllnessItemEditor != null) Destroy(_IllnessItemEditor.gameObject);
                });
            }
        }

        /// <summary>
        /// The category must be non-blank. When adding or duplicating, any category that
        /// GetIllnessCategory finds is rejected. When editing, a match is rejected only if the new
        /// text differs from the original ignoring case: renaming "Fever" to "FEVER" passes, but
        /// renaming it to an existing "Chills" fails.
        /// </summary>
        protected override bool ValidateData() {
            // Need to Validate that we don't already have an Illness for this name
            if (string.IsNullOrEmpty(CategoryEditor.GetDBValue())) {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Illness", "Illness Name cannot be blank.");
                return false;
            } else if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) && CS_GlobalData.GlobalDataInstance.IllnessListData.GetIllnessCategory(CategoryEditor.GetDBValue()) != null) {
                // We Are Adding
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Illness", "Illness name already exists.  Either create a new illness or change the existing one.");
                return false;
            } else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && CS_GlobalData.GlobalDataInstance.IllnessListData.GetIllnessCategory(CategoryEditor.GetDBValue()) != null && OriginalData != null && !OriginalData.Category.Equals(CategoryEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase)) {
                // We are editing
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Illness", "Illness name already exists.  Either create a new illness or change the existing one.");
                return false;
            } else {
                return true;
            }
        }

        protected override void SaveData() {
            // Validate we have what we wanted / needed
            if (!ValidateData()) {
                // ValidateData has already shown the reason, so the editor stays open with nothing
                // written.
                return;
            }

            // Save Table
            DS_IllnessJSON.DS_IllnessData _UpdateData = null;
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit) {
                // In Edit mode the record already sits in the global list, so filling it in place
                // is enough, with no Add.
                _UpdateData = OriginalData;
                if (_UpdateData != null) {
                    PopulateDataForSaving(_UpdateData);

                    CS_GlobalData.GlobalDataInstance.IllnessListData.SaveJSON();
                }
            } else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) {
                // Add and Duplicate build a fresh record, so OriginalData is left unchanged even
                // when it was the source of a duplicate.
                _UpdateData = new DS_IllnessJSON.DS_IllnessData();
                PopulateDataForSaving(_UpdateData);

                CS_GlobalData.GlobalDataInstance.IllnessListData.IllnessJSON.IllnessData.Add(_UpdateData);
                CS_GlobalData.GlobalDataInstance.IllnessListData.SaveJSON();
            }
            // This runs after both the edit and add paths, so the global list is re-read once the
            // save is written.
            CS_GlobalData.GlobalDataInstance.IllnessListData.LoadJSON();

            // Reports success with the category name that was saved, taken from the record just
            // filled.
            Finished?.Invoke(true, _UpdateData.Category);
        }

        /// <summary>
        /// Copies the UI state into the given record. The item list is rebuilt in the scroller's
        /// order from each entry's Data object, which is either the JSON copy made in
        /// PopulateDisplay or the object returned by the item popup.
        /// </summary>
        protected void PopulateDataForSaving(DS_IllnessJSON.DS_IllnessData _UpdateData) {
            _UpdateData.Category = CategoryEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            _UpdateData.Description = DescriptionEditor.GetDBValue();

            // We Clear it regardless and add it back based on whats in our LS
            _UpdateData.IllnessItem.Clear();
            foreach (CS_ListScrollerItem _IllnessItem in IllnessItemsScrollList.ListItemData) _UpdateData.IllnessItem.Add(_IllnessItem.ItemData.Data as DS_IllnessJSON.DS_IllnessDataItemData);
        }
    }
}
