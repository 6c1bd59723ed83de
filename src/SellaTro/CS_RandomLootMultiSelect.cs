/*
 * Runs a filterable picker dialog over the global random loot tables and passes the chosen entries
 * to a button action supplied by the caller. It works either as one pick or as a set of checked
 * tables. OpenBuilder records the dialog details and mode, wires up to four buttons and the search
 * field, builds the checked-state map from incoming table names, fills the list and opens the
 * dialog. Search text narrows TempList, OnGetItemByIndex builds rows from TempList, and selecting
 * a row goes through PeformSearch, which sets CurrentlySelectedItem and updates the detail fields.
 * A button press builds ReturnList, invokes that button's action with it and closes the dialog.
 */
using System.Collections.Generic;
using SellaTro.Data;
using SellaTro.UI;
using SuperScrollView;
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Linq;


namespace SellaTro
{  
    /// <summary>
    /// Picker specialised on loot data. TempList, CurrentlySelectedItem, ScrollListView,
    /// SearchInput and the buttons are inherited from BC_BuilderDialog.
    /// </summary>
    public class CS_RandomLootMultiSelect : BC_BuilderDialog<DS_RandomLootJSON.DS_RandomLootData>
    {
        #region Data

        /// <summary>
        /// Header plus up to four optional button definitions, each with a title and an action
        /// taking the selected loot tables.
        /// </summary>
        private ModalPanelDetails<UnityAction<List<DS_RandomLootJSON.DS_RandomLootData>>> ThisDialog;
        /// <summary>
        /// Replaced with a new list by BuildReturnValue on each press, so lists already handed to
        /// actions are not altered later.
        /// </summary>
        private List<DS_RandomLootJSON.DS_RandomLootData> ReturnList;
        
        /// <summary>
        /// Loot table names given to OpenBuilder; in multi-select mode they mark which rows start
        /// checked.
        /// </summary>
        private List<string> OriginalList;
        /// <summary>
        /// TableName to checked flag, filled only in multi-select mode. Keying by name keeps checks
        /// across filtering and row reuse.
        /// </summary>
        private Dictionary<string, bool> ActiveItems;



        /// <summary>
        /// Decides the row prefab, whether rows show checkboxes, and which source BuildReturnValue
        /// reads.
        /// </summary>
        private bool MultiSelect = false;
        

        #endregion
        #region UI Data
        

        /// <summary>
        /// Checkbox-free row prefab, used as the list prefab when only one table can be picked.
        /// </summary>
        [SerializeField] private GameObject ScrollListViewItemPrefabNoBool = null;
        [Header("Main Fields")]
        [SerializeField] private CS_TMPThemeable FieldName = null;
        [SerializeField] private CS_TMPLinkable FieldDescription = null;
        #endregion
        #region Dialog Methods

        /// <summary>
        /// This function will open the dialog and populate it with the available random loot tables
        /// </summary>
        public void OpenBuilder(ModalPanelDetails<UnityAction<List<DS_RandomLootJSON.DS_RandomLootData>>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect)
        {
            // MultiSelect has to be stored before InitSelecteditems and PopulateScrollSelect,
            // which branch on it.
            ThisDialog = _DialogDetail;
            OriginalList = _CurrentList;
            MultiSelect = _MultiSelect;

            // In multi-select mode the inherited prefab stays in place.
            if (!MultiSelect)
                ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;
            

            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;

            // Zero timers disable auto-close and the close delay. Without ClickToClose, only a
            // button or the empty-list case below can end the dialog.
            AutoCloseAfterSeconds = 0f;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = .9f;
            ClickToClose = false;

            // Every button starts hidden; only those with details in ThisDialog are shown again.
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);
            
            if(ThisDialog.Button1Details != null) {
                // Removing old listeners stops handlers from piling up when the dialog is
                // reopened.
                CloseButton.onClick.RemoveAllListeners();
                CloseButton.onClick.AddListener(PressButton1);
                CloseButtonText.SetText(ThisDialog.Button1Details.ButtonTitle);
                CloseButton.gameObject.SetActive(true);
            }
            if(ThisDialog.Button2Details != null) {
                SelectButton.onClick.RemoveAllListeners();
                SelectButton.onClick.AddListener(PressButton2);
                SelectButtonText.SetText(ThisDialog.Button2Details.ButtonTitle);
                SelectButton.gameObject.SetActive(true);
            }
            if(ThisDialog.Button3Details != null) {
                CancelAllButton.onClick.RemoveAllListeners();
                CancelAllButton.onClick.AddListener(PressButton3);
                CancelAllButtonText.SetText(ThisDialog.Button3Details.ButtonTitle);
                CancelAllButton.gameObject.SetActive(true);
            }
            if(ThisDialog.Button4Details != null) {
                SaveAllButton.onClick.RemoveAllListeners();
                SaveAllButton.onClick.AddListener(PressButton4);
                SaveAllButtonText.SetText(ThisDialog.Button4Details.ButtonTitle);
                SaveAllButton.gameObject.SetActive(true);
            }

            // IncrementSearch refilters on every change; CheckForCR handles the end of editing.
            SearchInput.onValueChanged.AddListener(IncrementSearch);
            SearchInput.onEndEdit.AddListener(CheckForCR);

            // Must come before the list is populated, because row binding reads ActiveItems in
            // multi-select mode.
            InitSelecteditems(OriginalList);
            PopulateScrollSelect();

            // Replaces the first-row selection made by PopulateScrollSelect. If the name is absent
            // from TempList, the detail panel is cleared instead.
            if(!String.IsNullOrEmpty(_CurrentlySelected))
                PeformSearch(_CurrentlySelected);

            Open(false);
            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // When no loot tables exist, an information box appears and the dialog closes without
            // calling any button action.
            if(TempList.Count == 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("No Random Loot Available", "There are no random loot to select." , 0f);
                Close();
            }
            
        }

        /// <summary>
        /// All four handlers use the same order: build the result, call that button's action with
        /// it, then close. They belong to the Close, Select, CancelAll and SaveAll controls in
        /// turn.
        /// </summary>
        private void PressButton1()
        {
            BuildReturnValue();
            ThisDialog.Button1Details.Action(ReturnList);
            Close();
        }
        private void PressButton2()
        {
            BuildReturnValue();
            ThisDialog.Button2Details.Action(ReturnList);
            Close();
        }
        private void PressButton3()
        {
            BuildReturnValue();
            ThisDialog.Button3Details.Action(ReturnList);
            Close();
        }
        private void PressButton4()
        {
            BuildReturnValue();
            ThisDialog.Button4Details.Action(ReturnList);
            Close();
        }
        
        /// <summary>
        /// Rebuilds ActiveItems with every loot TableName set to false, then sets true for each
        /// name in _CurrentList that is present. Null lists and unknown names have no effect. In
        /// single-select mode it returns immediately.
        /// </summary>
        private void InitSelecteditems(List<string> _CurrentList)
        {
            if(!MultiSelect)
                return;

            if(this.ActiveItems == null)
                this.ActiveItems = new Dictionary<string, bool>(CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData.Count);
            else
                this.ActiveItems.Clear();

            // ToDictionary throws when two loot tables share a TableName. Example: tables Gold,
            // Gems with _CurrentList [Gems] give {Gold:false, Gems:true}.
            this.ActiveItems = CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData.ToDictionary(x => x.TableName, x => false);
            
            if(_CurrentList != null)
            {
                for(int a = 0; a < _CurrentList.Count; a++)
                {
                    if(this.ActiveItems.ContainsKey(_CurrentList[a]))
                        this.ActiveItems[_CurrentList[a]] = true;
                }
            }
        }

        /// <summary>
        /// In multi-select mode it scans the whole global list rather than TempList, so checked
        /// tables filtered out of view are still included, in global order. In single-select mode
        /// the list holds at most one entry.
        /// </summary>
        private void BuildReturnValue()
        {
            ReturnList = new List<DS_RandomLootJSON.DS_RandomLootData>();

            if(MultiSelect)
            {
                for(int a = 0; a < CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData.Count; a++)
                {
                    if(this.ActiveItems.ContainsKey(CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData[a].TableName) && this.ActiveItems[CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData[a].TableName] )
                    {
                        ReturnList.Add(CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData[a]);
                    }
                }
            }
            else
            {
                // No selection, such as after a search with no match, leaves ReturnList empty.
                if(CurrentlySelectedItem != null)
                {
                    // Finds the selected table by name in the global list and stops at the first
                    // match.
                    for(int a = 0; a < CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData.Count; a++)
                        if(CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData[a].TableName == CurrentlySelectedItem.TableName )
                        {
                            ReturnList.Add(CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData[a]);
                            break;
                        }
                }
            }
        }
        #endregion
        #region Scroll Select Methods

        /// <summary>
        /// This function populates the left side scroll list
        /// </summary>
        private void PopulateScrollSelect()
        {
            // TempList starts as an unsorted copy of the global list; sorting happens only in
            // IncrementSearch.
            this.TempList = CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData.ToList();
            int _CurrentIndex = 0;

            ScrollListView.enabled = true;
            // Sets the row count from TempList and registers OnGetItemByIndex to build each row.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

            // mainly for default setting - show the first item
            if(TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(_CurrentIndex, 0f);
                PeformSearch(TempList[0].TableName);
            }
            else
            {
                // An empty list hides the Select button even when ThisDialog defines it.
                SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }
        
        /// <summary>
        /// This function is called when the search input alters to re-populate the list with the matching items
        /// </summary>
        /// <param name="_InputSearch"></param>
        public void IncrementSearch(string _InputSearch)
        {
            //filter the list by removing the items with values that don't contain the indicated search string
            this.TempList = (string.IsNullOrEmpty(_InputSearch)) ? CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData.ToList() :  CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData.Where(s => ( s.TableName.ContainsIgnoreCase(_InputSearch) ) ).ToList();
            // Ordinal order compares character codes, so "Zinc" sorts before "armor" because 'Z'
            // (90) is less than 'a' (97).
            this.TempList.Sort((x, y) => string.Compare(x.TableName, y.TableName, StringComparison.Ordinal));
            // reset the number, scrolland refresh
            ScrollListView.SetListItemCount(this.TempList.Count, false);
            // Visible rows are rebound so they show the new TempList contents at their indices.
            ScrollListView.RefreshAllShownItem();

            // set a default position and display
            if(TempList != null && TempList.Count > 0)
            {
                // Scrolls to the top and selects the first match; an empty filter result clears
                // the details.
                ScrollListView.MovePanelToItemIndex(0, 0f);
                PeformSearch(TempList[0].TableName);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Called when the user finishes editing. It selects the first match, or puts focus back in
        /// the search field when none is left.
        /// </summary>
        public void CheckForCR(string _InputSearch)
        {
            if(TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].TableName);
            else
                SearchInput.ActivateInputField();
        }
        
        /// <summary>
        /// This function is used to handle the spawning in of the ScrollList items as well as populating them with the correct resource data
        /// </summary>
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            // Indices outside the current TempList can be requested after filtering; null means no
            // row is created.
            if (index < 0 || index >= TempList.Count)
                return null;

            // Get our Item Data based on the index
            DS_RandomLootJSON.DS_RandomLootData itemData = TempList[index];

            // If our Item Data wasn't null create the item
            if (itemData != null)
            {
                LoopListViewItem2 item = null;

                // The prefab name given to NewListViewItem selects the checkbox row or the plain
                // row.
                if(MultiSelect )
                    item = listView.NewListViewItem("ListItemWithBool");
                else
                    item = listView.NewListViewItem("ListItem");

                CS_ListItem _Field = item.GetComponent<CS_ListItem>();

                // Pooled rows are reused, so this flag makes Init run only on a row object's first
                // use.
                if (!item.IsInitHandlerCalled)
                {
                    item.IsInitHandlerCalled = true;
                    _Field.Init(false);
                }

                // The closure keeps this row's itemData, so the click selects the entry the row
                // was built for.
                UnityAction _OpenAction = () => { PeformSearch(itemData.TableName); };

                if(MultiSelect)
                {
                    // The toggle selects the row and records the new state in ActiveItems by
                    // TableName, so a recycled row object cannot carry a stale check to another
                    // table.
                    UnityAction<bool> _TOAction = (x) => {
                        PeformSearch(itemData.TableName);
                        if(ActiveItems.ContainsKey(itemData.TableName))
                            ActiveItems[itemData.TableName] = x;
                        };
                    // The checkbox state is read from ActiveItems and defaults to false for names
                    // missing from the map.
                    _Field.SetItemData(itemData.TableName, index, _OpenAction, _TOAction, ActiveItems.ContainsKey(itemData.TableName) ? ActiveItems[itemData.TableName] : false);
                }
                else
                    _Field.SetItemData(itemData.TableName, index, _OpenAction);
                
                return item;
            }
            else
                return null;
        }

        
        /// <summary>
        /// This function handles the item selection and passes the data on for display purposes
        /// </summary>
        /// <param name="_SearchString">the search string</param>
        /// <returns>int index of the selected item</returns>
        public int PeformSearch(string _SearchString)
        {
            // Exact, case-sensitive TableName match within the current filter only; the first
            // duplicate wins. Returns -1 if nothing matches, for example "Gems" while only "Gold"
            // is listed.
            CurrentlySelectedItem = TempList.Find(x => x.TableName == _SearchString );

            PopulateGameSetDisplay();

            return TempList.IndexOf(CurrentlySelectedItem);
        }

        #endregion
        #region Display Data

        /// <summary>
        /// Shows the selected table's name and description, or clears the fields when nothing is
        /// selected. The detail scroll then goes back to the top (1 is the top).
        /// </summary>
        private void PopulateGameSetDisplay()
        {
            if(CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
                DetailScroll.verticalNormalizedPosition = 1f;
            }
            else
                ClearDisplay();

            DetailScroll.verticalNormalizedPosition = 1f;
        }

        private void ClearDisplay()
        {
            //Clears the display data
            FieldName.ClearText();
            FieldDescription.ClearText();
            
            // Clearing the selection means a button press that follows yields an empty list in
            // single-select mode.
            CurrentlySelectedItem = null;
        }

        // Sets the detail fields based on the currently selected item
        private void PopulateItemDetails()
        {
            FieldName.SetText(CurrentlySelectedItem.TableName);
            FieldDescription.SetText(CurrentlySelectedItem.Description);
        }
        #endregion

    }
}
