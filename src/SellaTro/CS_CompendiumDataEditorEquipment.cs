using SellaTro.Data;
using SuperScrollView;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    /// <summary>
    /// Editor panel for equipment: keeps a name-sorted working copy of the global equipment data,
    /// drives the scroll list from it and shows the chosen item in one reused detail panel.
    /// </summary>
    public class CS_CompendiumDataEditorEquipment : BC_CompendiumDataPanel
    {
        [Header("Main Fields")]
        [SerializeField] private GameObject EquipmentPanelPrefab = null;

        // Current Details Panel
        private CS_EquipmentDetailPanel EquipmentPanel = null;
        /// <summary>
        /// Null whenever nothing is selected; the detail panel is cleared in that state.
        /// </summary>
        private DS_EquipmentJSON.DS_EquipmentItemData CurrentlySelectedItem;
        /// <summary>
        /// Never left empty once populated: with no data or no match it holds one placeholder entry
        /// named "NOTHING FOUND", so the list always has at least one row and index 0 is always
        /// valid.
        /// </summary>
        private List<DS_EquipmentJSON.DS_EquipmentItemData> TempList = null;
        /// <summary>
        /// Tick state per item name for multi-select mode, so duplicate names share one entry.
        /// </summary>
        internal Dictionary<string, bool> ActiveItems;
        internal bool MultiSelect = false;

        /// <summary>
        /// Only one filter exists, so the else branch of ChangeFilter is never taken.
        /// </summary>
        private enum FilterType
        {
            Name
        }
        private FilterType CurrentFilter = FilterType.Name;

        protected override void SetWhatToDisplayForPanel()
        {
            EditorTitle.SetText("Equipment Editor");
            EditorDescription.SetText("This is where you create, change and remove your game set equipment");

            // Hide the change filter button
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets the selection and the remembered search, so a later RefreshSearch starts from an
        /// unfiltered list.
        /// </summary>
        protected override void ClearDisplay()
        {
            CurrentlySelectedItem = null;
            CurrentSearch = null;

            // Throws if the detail panel has not yet been created, since it is only instantiated
            // on the first selection.
            EquipmentPanel.ClearPanel();
        }

        /// <summary>
        /// Rebuilds the working list from the global data and binds it to the shared scroll view,
        /// then selects the first row.
        /// </summary>
        internal override void PopulateScrollSelect()
        {
            // Create a list with the data in name order  
            if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.Count > 0)
                TempList = CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.OrderBy(_Order => _Order.Name).ToList();
            else
                TempList = new List<DS_EquipmentJSON.DS_EquipmentItemData>() { new DS_EquipmentJSON.DS_EquipmentItemData() { Name = "NOTHING FOUND" } };

            // Set the search index for the inital search
            int SearchIndex = 0;

            // Enable the list view render
            CompendiumEditorController.ScrollListView.enabled = true;

            // Setup the list with the amount in items
            if (!ListViewAssigned)
                CompendiumEditorController.ScrollListView.InitListView(TempList.Count, onGetItemByIndexFunction, null);
            else
            {
                // The scroll view is shared between editors, so on later calls the item callback
                // is rebound to this panel before the count changes.
                CompendiumEditorController.ScrollListView.mOnGetItemByIndex = onGetItemByIndexFunction;
                CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            }

            // Always true here because the placeholder entry keeps the list non-empty, so
            // ClearDisplay is not reached from this method.
            if (TempList != null && TempList.Count > 0)
            {
                // Goto the first item in the list and display the details
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(SearchIndex, 0);
                // Selecting by name picks the first item with that name; with the placeholder,
                // nothing matches in the global data but the placeholder itself is found in
                // TempList.
                PeformSearch(TempList[0].Name);
            }
            else
            {
                ClearDisplay();
            }

            // Set the first time as complete
            ListViewAssigned = true;
        }

        /// <summary>
        /// Runs on each change to the search box: filters by a case-insensitive substring of the
        /// name, or restores the full sorted list when the text is null or empty.
        /// </summary>
        internal override void IncrementSearch(string _InputSearch)
        {
            // Record the current searched for string
            CurrentSearch = _InputSearch;

            // Get pre-search data if the search criteria is empty
            if (string.IsNullOrEmpty(_InputSearch))
            {
                // Create a temp list for the items in name order 
                if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.Count > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.OrderBy(_Order => _Order.Name).ToList();
                else
                    TempList = new List<DS_EquipmentJSON.DS_EquipmentItemData>() { new DS_EquipmentJSON.DS_EquipmentItemData() { Name = "NOTHING FOUND" } };
            }
            else
            {
                // Query data by name, create a temp list for the parts in name order 
                if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.Count(_Equipment => _Equipment.Name.ContainsIgnoreCase(_InputSearch)) > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.Where(_Equipment => _Equipment.Name.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Name).ToList();
                else
                    TempList = new List<DS_EquipmentJSON.DS_EquipmentItemData>() { new DS_EquipmentJSON.DS_EquipmentItemData() { Name = "NOTHING FOUND" } };
            }

            // Set the amount of items in the list view
            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);

            // Refresh the shown items
            CompendiumEditorController.ScrollListView.RefreshAllShownItem();


            // Selecting row 0 after each keystroke keeps the detail panel in step with the top
            // match.
            if (TempList != null && TempList.Count > 0)
            {
                // Go to the first item in the scoll list and display the item
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Name);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Finds the first entry whose name matches exactly and returns its index, or -1 when none
        /// matches, in which case the display is cleared.
        /// </summary>
        internal override int PeformSearch(string _SearchString)
        {
            // Set the search for the item 
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);

            // Populae the data display
            PopulateDataDisplay();

            // Return the item index
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        /// <summary>
        /// Re-applies the remembered filter and then reselects either the given record or the one
        /// selected before, so edits show without losing the position.
        /// </summary>
        internal override void RefreshSearch(string _GotoRecord)
        {
            // Get the current search string, if none supplied
            string _LastSearched = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Name : _GotoRecord;

            // Do the search, to refresh the data
            IncrementSearch(CurrentSearch);

            // Perform the search on the previous search details
            if (_LastSearched != null && _LastSearched != "") PeformSearch(_LastSearched);
        }

        /// <summary>
        /// A null selection clears the display instead of showing an empty detail panel.
        /// </summary>
        private void PopulateDataDisplay()
        {
            if (CurrentlySelectedItem != null)
            {
                // Populate item details
                PopulateItemDetails();
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// The detail panel is created once and then reused for every selection.
        /// </summary>
        private void PopulateItemDetails()
        {
            // Create the details panel if needed
            if (this.EquipmentPanel == null) this.EquipmentPanel = Instantiate(EquipmentPanelPrefab, this.transform).GetComponent<CS_EquipmentDetailPanel>();

            // Set the main editor panel
            this.EquipmentPanel.MainEditorWindow = this;

            // Enable Object View
            this.EquipmentPanel.gameObject.SetActive(true);

            // Populate the equipment details panel
            this.EquipmentPanel.PopulatePanel(CurrentlySelectedItem, true, true, true);
        }

        /// <summary>
        /// Pressing return selects the top match; the else branch only runs if the list is null or
        /// empty.
        /// </summary>
        internal override void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else
                CompendiumEditorController.SearchInput.ActivateInputField();
        }

        /// <summary>
        /// Clears the search text; with only one filter type the current filter stays on name.
        /// </summary>
        internal override void ChangeFilter()
        {
            // Clear the filter data when looking for a different record type
            if (CurrentFilter == FilterType.Name)
            {
                CompendiumEditorController.SearchInput.text = "";
                CompendiumEditorController.SearchPlaceholderText.text = "Filter by CR...";
            }
            else
            {
                CurrentFilter = FilterType.Name;
                CompendiumEditorController.SearchInput.text = "";
                CompendiumEditorController.SearchPlaceholderText.text = "Filter by name...";
            }
        }

        /// <summary>
        /// Offers ticking or unticking every row currently listed, not every item in the data; each
        /// choice redraws the visible rows.
        /// </summary>
        internal override void SelectAllItemsInView()
        {
            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", "Do you want to select or deselect all spells for this level?");
            _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
            // Indexing by name adds missing keys, so the placeholder row can gain an entry too.
            _ModalPanelDetails.Button2Details = new EventButtonDetails("Deselect All", () => { foreach (var _Item in TempList) { ActiveItems[_Item.Name] = false; } CompendiumEditorController.ScrollListView.RefreshAllShownItem(); });
            _ModalPanelDetails.Button3Details = new EventButtonDetails("Select All", () => { foreach (var _Item in TempList) { ActiveItems[_Item.Name] = true; } CompendiumEditorController.ScrollListView.RefreshAllShownItem(); });

            CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails, true);
        }

        /// <summary>
        /// Supplies the scroll view with the row at the given index, picking the toggle prefab when
        /// multi-select is on.
        /// </summary>
        protected override LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index)
        {
            // Check for given index
            if (_Index < 0 || _Index >= (TempList.Count)) return null;

            // Get the data
            DS_EquipmentJSON.DS_EquipmentItemData _ItemData = TempList[_Index];

            // Check for invalid data 
            if (_ItemData == null) return null;

            // Create the list view item
            LoopListViewItem2 item;
            // The prefab name must match one set up on the scroll view.
            if (MultiSelect)
                item = _ListView.NewListViewItem("ListItemWithBool");
            else
                item = _ListView.NewListViewItem("ListItem");

            // Get the component
            CS_ListItem _ListItem = item.GetComponent<CS_ListItem>();

            // Check that the item has not been viewed already
            if (!item.IsInitHandlerCalled)
            {
                // Pooled rows are reused, so Init runs only the first time a row object is made.
                item.IsInitHandlerCalled = true;
                _ListItem.Init(false);
            }

            // Create the unity action to select the item
            UnityAction _Event = () => { PeformSearch(_ItemData.Name); };


            // Create the bool event if applicable
            if (MultiSelect)
            {
                // A toggle change also selects the item, and only updates names already present,
                // so toggling never adds new keys.
                UnityAction<bool> _EventWithValue = (x) => { PeformSearch(_ItemData.Name); if (ActiveItems.ContainsKey(_ItemData.Name)) ActiveItems[_ItemData.Name] = x; }; // Write data to trap changes

                // Set the data for this list item with a bool toggle
                _ListItem.SetItemData(_ItemData.Name, _Index, _Event, _EventWithValue, ActiveItems.ContainsKey(_ItemData.Name) ? ActiveItems[_ItemData.Name] : false); // Send in the bool data from the main dictionary
            }
            else
                // Set the data for this list item
                _ListItem.SetItemData(_ItemData.Name, _Index, _Event);


            // Return the data
            return item;
        }
    }
}
