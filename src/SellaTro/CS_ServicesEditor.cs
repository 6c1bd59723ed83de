/*
 * Edits one service category, made up of a name (Category), a description, a source reference and
 * a list of service items, through controls inherited from a compendium editor base class. SetData
 * has to run before the display is filled, because it stores the record that PopulateDisplay,
 * ValidateData and SaveData all read, and it wires every button handler. Items are added or edited
 * in a popup made from a prefab, and the changes stay in the list rows' data. On save, SaveData
 * copies everything into the original record (Edit) or into a new record appended to the global
 * services list (Add or Duplicate). It then writes and reloads the JSON and reports the category
 * name through Finished.
 */
using System.Linq;
using UnityEngine;
using SellaTro;
using SellaTro.Data;
using System.Collections.Generic;
using TMPro;

namespace SellaTro
{
    public class CS_ServicesEditor : BC_CompendiumDataEditor
    {
        /// <summary>
        /// Holds the record being edited, or the template in Duplicate mode. In Edit mode this
        /// object is changed in place on save.
        /// </summary>
        private DS_ServicesJSON.DS_ServiceData OriginalData = null;

        [Header("Service Specific Fields")]
        [SerializeField] private GameObject ItemPopupPrefab = null;
        [SerializeField] private CS_EditWithButton CategoryEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_ListScroller ServiceItemsScrollList = null;

        /// <summary>
        /// Listeners are added with AddListener, not replaced, so each call to SetData adds one
        /// more handler to every button.
        /// </summary>
        public void SetData(DS_ServicesJSON.DS_ServiceData _TableData)
        {
            OriginalData = _TableData;

            CategoryEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails details = new ModalPanelDetails("Change Service Category", CategoryEditor.GetDisplayText());
                details.Button1Details = new EventButtonDetails("Cancel", () =>
                {
                });
                // The second callback receives the text typed into the dialog as x. Only this path
                // writes to the editor, so Cancel leaves the category unchanged.
                details.Button2Details = new EventButtonDetails("Update Category", () =>
                {
                }, (x) =>
                {
                    CategoryEditor.AssignValues(x);
                });
                CS_DialogModule.DialogController.GetInput(details, true, TMP_InputField.ContentType.Standard);
            });

            DescriptionEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails details = new ModalPanelDetails("Change Service Description", DescriptionEditor.GetDisplayText());
                details.Button1Details = new EventButtonDetails("Cancel", () =>
                {
                });
                details.Button2Details = new EventButtonDetails("Update Description", () =>
                {
                }, (x) =>
                {
                    DescriptionEditor.AssignValues(x);
                });
                // This uses the same flow as the category, but with multi-line input, so a
                // description can contain line breaks.
                CS_DialogModule.DialogController.GetInput(details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            SourceButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> listDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
                listDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close", new UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>((x) =>
                {
                }));
                listDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source", new UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>((_Source) =>
                {
                    // Only the first selected source is kept. An empty selection leaves the
                    // current text and SourceID as they were.
                    if (_Source.Count > 0)
                    {
                        SourceText.text = _Source[0].DisplayStyle;
                        SourceID = _Source[0].Lookup;
                    }
                }));
                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(listDetails, false, null, null, false);
            });

            // Passing null makes AddEditItem take its new-item path.
            ServiceItemsScrollList.AddButton.onClick.AddListener(() => AddEditItem(null, ServiceItemsScrollList));
        }

        // -----------------------------------------------------------------------
        //  Summary :   Populate the UI
        // -----------------------------------------------------------------------
        protected override void PopulateDisplay()
        {
            // The visible text is looked up from the global rules reference data. SourceID holds
            // the raw id, which is the value PopulateDataForSaving stores.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;
            // In Duplicate mode, " (Copy)" is appended, so "Lodging" becomes "Lodging (Copy)".
            // ValidateData then checks that new name against the existing categories.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
                CategoryEditor.AssignValues(OriginalData.Category + " (Copy)");
            else
                CategoryEditor.AssignValues(OriginalData.Category);
            DescriptionEditor.AssignValues(OriginalData.Description);
            // Each row's ID is the service name, which is what the duplicate check in AddEditItem
            // compares against. Data is a copy of the stored service, so edits reach it only on save.
            ServiceItemsScrollList.GenerateListView(OriginalData.ServiceItem.Select(_ServiceList => new GenericMultiSelect()
            {
                ID = _ServiceList.Name,
                Title = _ServiceList.Name,
                Description = _ServiceList.Description,
                Data = JsonUtility.FromJson<DS_ServicesJSON.DS_ServiceDataItemData>(JsonUtility.ToJson(_ServiceList)),
            }).ToList(), new UnityEngine.Events.UnityAction<string, CS_ListScrollerItem>((x, y) => AddEditItem(y.ItemData, ServiceItemsScrollList)));
        }

        // -----------------------------------------------------------------------
        //  Summary :   Clear out data
        // -----------------------------------------------------------------------
        protected override void ClearDisplay()
        {
            CategoryEditor.Clear();
            // This resets the same pair of fields that PopulateDisplay sets: the display text for
            // a null source and an empty SourceID.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            DescriptionEditor.Clear();
        }

        protected override void SetWhatIsAvailableForThisGameSet()
        {
            
        }

        /// <summary>
        /// A null _ItemData means a new item, and any other value edits that row. The popup is
        /// parented to this editor, and each callback destroys it whether the edit succeeded or
        /// not.
        /// </summary>
        private void AddEditItem(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller)
        {
            GameObject editPopup = Instantiate(ItemPopupPrefab, gameObject.transform);
            CS_ServicesItemEditor itemEditor = editPopup.GetComponent<CS_ServicesItemEditor>();
            if (_ItemData != null)
            {
                itemEditor.EditLinkData(_ItemData, "Edit " + CategoryEditor.GetDisplayText(), (_Success, _) =>
                {
                    if (_Success)
                    {
                        // The new title is read back from the row's own Data object, so it
                        // reflects whatever that object holds after the popup reports success.
                        // Only the title changes: ID keeps the name the row was created with, and
                        // EditItemDisplayText finds the row by that ID.
                        var link = (DS_ServicesJSON.DS_ServiceDataItemData)_ItemData.Data;

                        _ItemData.Title = link.Name;
                        _ListScroller.EditItemDisplayText(_ItemData.ID, _ItemData.Title);
                    }

                    // Unity's overloaded null check also treats an already destroyed component as
                    // null, so the popup is never destroyed twice.
                    if (itemEditor != null)
                        Destroy(itemEditor.gameObject);
                });
            }
            else
            {
                itemEditor.NewLinkData("New Service", (_Success, _Return) =>
                {
                    if (_Success)
                    {
                        bool itemIsTheSame = false;
                        // The check compares each row's ID with the new item's Name using ordinal,
                        // case-sensitive string equality. For example, "Bath" is rejected if a row
                        // has ID "Bath", but "bath" is accepted.
                        foreach (var compareItem in _ListScroller.ListItemData)
                        {
                            if (compareItem.ItemData.ID == (_Return.Data as DS_ServicesJSON.DS_ServiceDataItemData).Name)
                            {
                                itemIsTheSame = true;
                                break;
                            }
                        }
                        if (!itemIsTheSame)
                        {
                            _ItemData = _Return;
                            var link = (DS_ServicesJSON.DS_ServiceDataItemData)_ItemData.Data;

                            // The ID is set to the item name so that later duplicate checks and
                            // EditItemDisplayText can find this row.
                            _ItemData.ID = (_Return.Data as DS_ServicesJSON.DS_ServiceDataItemData).Name;
                            _ItemData.Title = link.Name;
                            _ListScroller.AddItem(_ItemData);
                        }
                        else
                        {
                            CS_DialogModule.DialogController.DisplayInformationBox("This is already on the list.");
                        }
                    }

                    if (itemEditor != null)
                        Destroy(itemEditor.gameObject);
                });
            }
        }

        protected override bool ValidateData()
        {
            // The checks run in order, and the first one that fails shows its message and returns
            // false. Category is what the messages call the service name.
            if (string.IsNullOrEmpty(CategoryEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Service", "Service Name cannot be blank.");
                return false;
            }
            else if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) && CS_GlobalData.GlobalDataInstance.ServicesData.GetServiceCategory(CategoryEditor.GetDBValue()) != null)
            {
                // When adding or duplicating, any existing category found under this name counts
                // as a clash.
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Service", "Service name already exists.  Either create a new service or change the existing one.");
                return false;
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && CS_GlobalData.GlobalDataInstance.ServicesData.GetServiceCategory(CategoryEditor.GetDBValue()) != null && OriginalData != null && !OriginalData.Category.Equals(CategoryEditor.GetDBValue(), System.StringComparison.OrdinalIgnoreCase))
            {
                // When editing, a match is rejected only if the name differs, ignoring case, from
                // the original category. Saving without renaming therefore passes even though the
                // lookup finds the record itself.
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Service", "Service name already exists.  Either create a new service or change the existing one.");
                return false;
            }
            else return true;
        }

        protected override void SaveData()
        {
            // SaveData runs the validation itself, so a failed check writes nothing and Finished
            // is not raised.
            if (!ValidateData())
                return;

            DS_ServicesJSON.DS_ServiceData newData = null;
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                // The record passed to SetData is updated directly, so no new entry is added to
                // the global list.
                newData = OriginalData;
                if (newData != null)
                {
                    PopulateDataForSaving(newData);
                    CS_GlobalData.GlobalDataInstance.ServicesData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                // A fresh record is filled and appended to the global ServiceData list before the
                // JSON is written.
                newData = new DS_ServicesJSON.DS_ServiceData();
                PopulateDataForSaving(newData);
                CS_GlobalData.GlobalDataInstance.ServicesData.ServiceJSON.ServiceData.Add(newData);
                CS_GlobalData.GlobalDataInstance.ServicesData.SaveJSON();
            }

            // The JSON is reloaded after writing, so the global data is rebuilt from what was just
            // saved. Finished then receives the saved category name.
            CS_GlobalData.GlobalDataInstance.ServicesData.LoadJSON();
            Finished?.Invoke(true, newData.Category);
        }

        protected void PopulateDataForSaving(DS_ServicesJSON.DS_ServiceData _UpdateData)
        {
            _UpdateData.Category = CategoryEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            _UpdateData.Description = DescriptionEditor.GetDBValue();
            // The item list is cleared and rebuilt from the rows in display order, so rows removed
            // from the scroller are dropped. The items are the JSON copies made in
            // PopulateDisplay, so a duplicated service does not share item objects with its
            // source. The "as" cast yields null for any row whose Data is of another type.
            _UpdateData.ServiceItem.Clear();
            foreach (var ListModsItem in ServiceItemsScrollList.ListItemData)
                _UpdateData.ServiceItem.Add(ListModsItem.ItemData.Data as DS_ServicesJSON.DS_ServiceDataItemData);
        }
    }
}
