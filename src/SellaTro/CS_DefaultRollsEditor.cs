using SellaTro.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    // This is meant to be used as a generic Rule Editor
    public class CS_DefaultRollsEditor : BC_CompendiumDataEditor
    {
        #region Class Variables

        // The storage for the Data this Editor will be working on
        private DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup OriginalData = null;


        [Header("Tab Buttons")]
        [SerializeField] private Button MainDetailsButton = null;
        [SerializeField] private Button SpecialRollsButton = null;


        [Header("Tabs")]

        // The Scroll Rect for all Panels
        [SerializeField] private ScrollRect MainScrollRect = null;

        // The different Tabs used in the Editor
        [SerializeField] private GameObject MainDetailsTab = null;
        [SerializeField] private GameObject SpecialRollsTab = null;


        [Header("Rule Specific Fields")]
        [SerializeField] private CS_EditWithButton NameEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_EditWithButton ActionScriptEditor = null;
        [SerializeField] private CS_EditWithButton ValueEditor = null;


        [Header("Special Rolls")]
        [SerializeField] private CS_ListScroller SpecialRollsScrollList = null;
        private List<string> SpecialRollsCache = new List<string>();



        #endregion


        #region Called from Compendium

        // Setup the button for functionality
        public void SetData(DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup _TableData)
        {
            OriginalData = _TableData;

            // Setup tab button listeners
            MainDetailsButton.onClick.AddListener(() => { SetActiveTab(MainDetailsTab); });
            SpecialRollsButton.onClick.AddListener(() => { SetActiveTab(SpecialRollsTab); });

            // Listener for opening the Value popup for editing the value
            ValueEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails PanelData = new ModalPanelDetails("Change Rule Value", ValueEditor.GetDisplayText());
                PanelData.Button1Details = new EventButtonDetails("Cancel", () => { });
                // Only the second button hands the entered text to the value editor; Cancel leaves
                // the current value as it is.
                PanelData.Button2Details = new EventButtonDetails("Update Value", () => { }, (string x) => { ValueEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput(PanelData);
            });


            // Setup the confirmation on the Add button for Special Rolls
            SpecialRollsScrollList.AddButton.onClick.AddListener(() => AddEditSpecialRolls(null, SpecialRollsScrollList, "Special Roll", "Special Rolls"));



            // Disable Editing of Name and Description
            NameEditor.SetEnabled(false, true);
            DescriptionEditor.SetEnabled(false, true);
            // The source button and action script field are hidden because these built-in rules
            // take neither.
            SourceButton.gameObject.SetActive(false);
            ActionScriptEditor.gameObject.SetActive(false);
        }

        #endregion


        #region Private Functions

        // This will be used to pass the data over you need to display all the details
        protected override void PopulateDisplay()
        {
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                // Duplicate mode only changes the displayed name; saving in that mode stores
                // nothing.
                NameEditor.AssignValues(OriginalData.Name + " (Copy)");
            }
            else
            {
                NameEditor.AssignValues(OriginalData.Name);
            }

            DescriptionEditor.AssignValues(OriginalData.Description);
            ValueEditor.AssignValues(OriginalData.Value);


            GenerateCache();

            //////////// Special Rolls
            SpecialRollsScrollList.GenerateListView(SpecialRollsCache.Join(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial, _SpecialRollList => _SpecialRollList, _SpecialRollLookup => _SpecialRollLookup.Name, (_SpecialRollList, _SpecialRollLookup) =>
            {
                return new GenericMultiSelect()
                {
                    ID = _SpecialRollLookup.Name,
                    Title = _SpecialRollLookup.Name,
                    Description = _SpecialRollLookup.Description,
                    Data = _SpecialRollList
                };


            }).ToList(), new UnityAction<string, CS_ListScrollerItem>((_ID, _ItemData) => AddEditSpecialRolls(_ItemData.ItemData, SpecialRollsScrollList, "Special Roll", "Special Rolls")), new UnityAction<string>((_Delete) =>
            {

                // Removes every copy of the deleted name from the cache, so duplicates added
                // earlier go with it and the stored list no longer holds that roll.
                SpecialRollsCache.RemoveAll(x => x == _Delete);
            }));

            SetActiveTab(MainDetailsTab);
        }

        // If no data was passed in it will default to creation mode and clear all Inputs
        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            DescriptionEditor.Clear();
            ActionScriptEditor.Clear();
            ValueEditor.Clear();

            SpecialRollsScrollList.Clear();


            SetActiveTab(MainDetailsTab);
        }

        // This is required to be here as it is in the base class but not required for this function
        protected override void SetWhatIsAvailableForThisGameSet() { }

        protected override bool ValidateData()
        {
            // Only emptiness is checked; any non-empty text from the value editor is accepted as
            // the rule value.
            if (string.IsNullOrEmpty(ValueEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Value", "Rule Value cannot be blank.");
                return false;
            }

            return true;
        }

        // Logic for what is done when Save button is pressed
        protected override void SaveData()
        {
            // Stops before any data is touched, so a blank value leaves the stored rule unchanged.
            if (!ValidateData())
                return;

            //Grab data for use later
            DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup DataHolder = null;

            // Check to see if you are editing and you are not duplicating
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                // Only Edit mode writes anything; a null OriginalData skips both the update and
                // the file save without warning.
                DataHolder = OriginalData;
                if (DataHolder != null)
                {
                    PopulateDataForSaving(DataHolder);

                    // Save Data
                    CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                // Adding and duplicating are locked for these rules
            }

            // Reloads from the stored file on every save path, including Add and Duplicate where
            // nothing was written, so any in-memory change not yet saved is dropped.
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.LoadJSON();

            // DataHolder stays null outside Edit mode, so the callback then gets a null name while
            // still reporting true.
            Finished?.Invoke(true, DataHolder?.Name);
        }

        protected void PopulateDataForSaving(DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup _UpdateData)
        {
            _UpdateData.Value = ValueEditor.GetDBValue();

            // The stored list is cleared and refilled from the cache, so the cache is the only
            // record of edits; if GenerateCache has not run, the saved list comes out empty.
            _UpdateData.SpecialRolls.Clear();


            foreach (string _SpecialRoll in SpecialRollsCache)
            {
                _UpdateData.SpecialRolls.Add(_SpecialRoll);
            }

            // Save to Globals
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[_UpdateData.Index] = _UpdateData;
        }

        #endregion



        #region Editor


        // Opens the selected tab and closes all other tabs
        private void SetActiveTab(GameObject _TabToOpen)
        {
            MainDetailsTab.SetActive(_TabToOpen == MainDetailsTab);
            SpecialRollsTab.SetActive(_TabToOpen == SpecialRollsTab);


            // reset to top
            MainScrollRect.verticalNormalizedPosition = 1;

            // correct scroll rect to given parent because unity doesnt like tabs
            _TabToOpen.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(_TabToOpen.GetComponent<RectTransform>().sizeDelta.x, _TabToOpen.GetComponent<RectTransform>().sizeDelta.y);
        }


        #region Special Rolls

        private void GenerateCache()
        {
            SpecialRollsCache.Clear();

            // Rebuilds the cache from the global RollsMain entry at OriginalData.Index rather than
            // from OriginalData itself, so Index must point at this rule or another rule's rolls
            // are loaded.
            foreach (string _SpecialRoll in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[OriginalData.Index].SpecialRolls)
            {
                SpecialRollsCache.Add(_SpecialRoll);
            }
        }

        // Refreshes the given Special Roll when editing, or opens a selection dialog to add new Special Rolls
        private void AddEditSpecialRolls(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller, string _Type, string _Types)
        {
            if (_ItemData != null)
            {
                //Edit an Item
                //Populate a holder
                DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup _TempLookup = null;
                // Linear search by name; the first special roll whose name matches the item's Data
                // is used.
                for (int E = 0; E < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial.Count; E++)
                {
                    if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial[E].Name == (_ItemData.Data as string))
                    {
                        _TempLookup = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial[E];
                        break;
                    }
                }

                if (_TempLookup != null)
                {
                    //Set the title and data;
                    _ItemData.Title = _TempLookup.Name;
                    // The item's Value is reset to 0 on each refresh and its Data set to the
                    // looked-up name, keeping Data equal to what the cache holds.
                    _ItemData.Value = 0;
                    _ItemData.Data = _TempLookup.Name;
                    _ListScroller.EditItemDisplayText(_ItemData.ID, _ItemData.Title);
                }
                else
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("Cannot find " + _Type + ": " + (string)_ItemData.Data);
                }
            }
            else if (_ItemData == null)
            {
                // Adding a new one
                //Grab our current IDs to lock them
                List<string> CurrentIds = _ListScroller.GetIDs();


                //Populate the select list,
                List<GenericMultiSelect> SelectList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial.Select(_SelectList => new GenericMultiSelect()
                {
                    ID = _SelectList.Name,
                    Title = _SelectList.Name,
                    Description = _SelectList.Description,
                }).ToList();

                //Then, make our panel details
                ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> panelDetails = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>(_Type + " Selection", _Types);

                panelDetails.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", _ =>
                {
                });
                panelDetails.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Choose " + _Type, _Results =>
                {
                    foreach (GenericMultiSelect Select in _Results)
                    {
                        GenericMultiSelect EditedTempLookup = null;
                        string EditedTempData = null;
                        //Try to edit
                        foreach (CS_ListScrollerItem Item in _ListScroller.ListItemData)
                        {
                            //If we find a match
                            if (Item.ItemData.ID == Select.ID)
                            {
                                EditedTempLookup = Item.ItemData;
                                EditedTempData = (string)Item.ItemData.Data;
                                break;
                            }
                        }

                        if (EditedTempLookup != null)
                        {
                            //Set the title and data;
                            EditedTempLookup.Title = EditedTempLookup.ID;
                            EditedTempLookup.Value = 0;
                            EditedTempLookup.Data = EditedTempLookup.ID;
                            _ListScroller.EditItemDisplayText(EditedTempLookup.ID, EditedTempLookup.Title);
                        }
                        else
                        {
                            // A new roll is added to both the cache and the list, keyed by its
                            // name, so saving and display stay in step.
                            string NewStringContainer = Select.ID;

                            //And into our system
                            SpecialRollsCache.Add(NewStringContainer);

                            _ItemData = new GenericMultiSelect()
                            {
                                ID = Select.ID,
                                Title = Select.ID,
                                Description = Select.ID,
                                Value = 0,
                                Data = NewStringContainer
                            };
                            _ListScroller.AddItem(_ItemData);
                        }
                    }
                });

                //Populate and send up
                CS_DialogGameModule.DialogController.GenericMultiSelectDialog(panelDetails, SelectList, false, null, CurrentIds, false);
            }
        }

        #endregion



        #endregion
    }
}
