/*
 * Drives the locations tab of the compendium editor. It builds a name-sorted working list
 * (TempList) from the global location data, serves its rows to the SuperScrollView loop list
 * through OnGetItemByIndex, and shows the chosen entry in a detail panel that is created on first
 * use. PopulateScrollSelect binds the list view and IncrementSearch refilters by name. Both then
 * select the first row through PeformSearch, which looks the row up by name and passes the match
 * to PopulateDataDisplay. TempList, CurrentlySelectedItem and CurrentSearch are shared by these
 * calls, so every selection is resolved against the current filtered list.
 */
using SuperScrollView;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro {
    /// <summary>
    /// Handles the list of locations and the display of the selected location
    /// </summary>
    public class CS_CompendiumDataEditorLocations : BC_CompendiumDataPanel {
        #region Instance + Variables
        [Header("Main Fields")]
        [SerializeField] private GameObject LocationPanelPrefab = null;

        /// <summary>
        /// Stays null until PopulateItemDetails first instantiates it from LocationPanelPrefab
        /// under this transform; later calls reuse that same instance.
        /// </summary>
        private CS_LocationsDetailPanel LocationPanel = null;
        private SellaTro.Data.DS_LocationsJSON.DS_LocationData CurrentlySelectedItem;
        /// <summary>
        /// Rows index straight into this list. When nothing matches, it holds one placeholder entry
        /// named "NOTHING FOUND", so after a populate or a search it is never empty.
        /// </summary>
        private List<SellaTro.Data.DS_LocationsJSON.DS_LocationData> TempList = null;

        /// <summary>
        /// Checked state of each row in multi-select mode, keyed by location name, so entries that
        /// share a name share one flag.
        /// </summary>
        internal Dictionary<string, bool> ActiveItems;
        internal bool MultiSelect = false;

        private enum FilterType { Name, }
        private FilterType CurrentFilter = FilterType.Name;

        #endregion

        #region Main Page Display

        protected override void SetWhatToDisplayForPanel() {
            EditorTitle.SetText("Location Editor");
            EditorDescription.SetText("This is where you create, change and remove your game set locations");
            // The filter toggle is hidden here; FilterType has only the Name value.
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clearing CurrentSearch means the next RefreshSearch calls IncrementSearch with null,
        /// which rebuilds the full, unfiltered list.
        /// </summary>
        protected override void ClearDisplay() {
            CurrentlySelectedItem = null;
            CurrentSearch = null;
            LocationPanel.ClearPanel();
        }

        #endregion

        #region Tab Events

        #region Main Interface
        /// <summary>
        /// Populates the Scroll Select
        /// </summary>
        internal override void PopulateScrollSelect() {
            // Populate the list
            if (CS_GlobalData.GlobalDataInstance.LocationListData.LocationJSON.LocationData.Count > 0)
                TempList = CS_GlobalData.GlobalDataInstance.LocationListData.LocationJSON.LocationData.OrderBy((_Order) => _Order.Name).ToList();
            else
                TempList = new List<SellaTro.Data.DS_LocationsJSON.DS_LocationData> { new SellaTro.Data.DS_LocationsJSON.DS_LocationData() { Name = "NOTHING FOUND" } };

            // Record the index number we are using to load
            int ListPosition = 0;
            // Enable the Scroll List View
            CompendiumEditorController.ScrollListView.enabled = true;
            // Overwrite Records with the new ones
            if (!ListViewAssigned)
                CompendiumEditorController.ScrollListView.InitListView(TempList.Count, onGetItemByIndexFunction);
            else {
                // After the first call the list view is already initialised, so only the item
                // callback and the row count are swapped in. Passing false keeps the scroll
                // position, and MovePanelToItemIndex below then sets it explicitly.
                CompendiumEditorController.ScrollListView.mOnGetItemByIndex = onGetItemByIndexFunction;
                CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            }
            // Once loaded if we have record(s), move to the correct record and select it if we are loaded successfully
            if (TempList != null && TempList.Count > 0) {
                // ListPosition is 0, so the view scrolls to the top and that row is selected. With
                // the placeholder list, this selects the "NOTHING FOUND" entry, and PeformSearch
                // finds it and shows it in the detail panel.
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(ListPosition, 0);
                PeformSearch(TempList[0].Name);
            }
            else {
                ClearDisplay();
            }
            // Flag the ListView as assigned
            ListViewAssigned = true;
        }

        /// <summary>
        /// Runs the search and renders the list, triggered by the Search Input
        /// </summary>
        internal override void IncrementSearch(string _InputSearch) {
            // Kept so that RefreshSearch can rerun the same filter later.
            CurrentSearch = _InputSearch;
            if (string.IsNullOrEmpty(_InputSearch)) {
                // Populate the list
                if (CS_GlobalData.GlobalDataInstance.LocationListData.LocationJSON.LocationData.Count > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.LocationListData.LocationJSON.LocationData.OrderBy((_Order) => _Order.Name).ToList();
                else
                    TempList = new List<SellaTro.Data.DS_LocationsJSON.DS_LocationData> { new SellaTro.Data.DS_LocationsJSON.DS_LocationData() { Name = "NOTHING FOUND" } };

            }
            else {
                // Matching is a case-insensitive substring test on Name. For example, "gate" keeps
                // "North Gate" and "Gatehouse", which are then sorted as "Gatehouse", "North
                // Gate".
                if (CS_GlobalData.GlobalDataInstance.LocationListData.LocationJSON.LocationData.Count(_Service => _Service.Name.ContainsIgnoreCase(_InputSearch)) > 0)
                    TempList =
                        CS_GlobalData.GlobalDataInstance.LocationListData.LocationJSON.LocationData
                        .Where((_Service =>
                            _Service.Name.ContainsIgnoreCase(_InputSearch) ))
                        .OrderBy((_Order) => _Order.Name)
                        .ToList();
                else
                    TempList = new List<SellaTro.Data.DS_LocationsJSON.DS_LocationData> { new SellaTro.Data.DS_LocationsJSON.DS_LocationData() { Name = "NOTHING FOUND" } };

            }
            // Assign data to the Loop List
            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            // Rows already on screen are redrawn because their index may now point at a different
            // entry.
            CompendiumEditorController.ScrollListView.RefreshAllShownItem();

            // Once loaded if we have record(s), move to the correct record and select it if we are loaded successfully
            if (TempList != null && TempList.Count > 0) {
                // Each new search returns to the top row and selects it, replacing the previous
                // selection.
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Name);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Peforms a search of the item selected
        /// </summary>
        internal override int PeformSearch(string _SearchString) {
            // Exact, case-sensitive name match that takes the first hit. If no entry matches,
            // CurrentlySelectedItem becomes null and PopulateDataDisplay clears the panel.
            CurrentlySelectedItem = TempList.Find((x) => x.Name == _SearchString);
            // Run search event for the item in the list
            PopulateDataDisplay();
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        internal override void RefreshSearch(string _GotoRecord) {
            // The target falls back to the current selection's name. It is read before
            // IncrementSearch, which resets the selection to row 0. For example, with "Harbor"
            // selected under the search "ha", the refresh reruns "ha" and then reselects "Harbor"
            // if it is still in the filtered list.
            var GotoRecord = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Name : _GotoRecord;
            IncrementSearch(CurrentSearch);
            if (!string.IsNullOrEmpty(GotoRecord)) PeformSearch(GotoRecord);
        }
        #endregion

        #region Panel Details
        /// <summary>
        /// Triggers the displaying of the selected item's data
        /// </summary>
        private void PopulateDataDisplay() {
            // A null selection, such as a failed name lookup, routes to ClearDisplay, which also
            // drops the stored search text.
            if (CurrentlySelectedItem != null) {
                PopulateItemDetails();
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Populates the Item Details Panel Details
        /// </summary>
        private void PopulateItemDetails() {
            // Load the panel if we haven't
            if (LocationPanel == null) LocationPanel = Instantiate(LocationPanelPrefab, this.transform).GetComponent<CS_LocationsDetailPanel>();
            // This back-reference is set again on every display, not only when the panel is
            // created.
            LocationPanel.MainEditorWindow = this;
            LocationPanel.gameObject.SetActive(true);
            LocationPanel.PopulatePanel(CurrentlySelectedItem, true, true, true);
        }
        #endregion
        #endregion

        #region ScrollRect Functions

        internal override void CheckForCR(string _InputSearch) {
            // _InputSearch is not read. The first row of the current list is reselected; without a
            // list, focus goes back to the search field.
            if (TempList != null && TempList.Count > 0) PeformSearch(TempList[0].Name);
            else CompendiumEditorController.SearchInput.ActivateInputField();
        }

        internal override void ChangeFilter() {
            // Both branches empty the search box; the branch chosen by CurrentFilter decides the
            // placeholder text.
            if (CurrentFilter == FilterType.Name) {
                CompendiumEditorController.SearchInput.text = "";
                CompendiumEditorController.SearchPlaceholderText.text = "Filter by CR...";
            }
            else {
                CurrentFilter = FilterType.Name;
                CompendiumEditorController.SearchInput.text = "";
                CompendiumEditorController.SearchPlaceholderText.text = "Filter by name...";
            }
        }

        /// <summary>
        /// Shows a three-button dialog. The two action buttons write false or true for each name in
        /// TempList, so only the filtered entries change. Names that are missing from ActiveItems
        /// are added by the indexer. Visible rows are then redrawn so that their toggles show the
        /// new state.
        /// </summary>
        internal override void SelectAllItemsInView() {
            ModalPanelDetails SelectAllSpells = new ModalPanelDetails("", "Do you want to select or deselect all spells for this level?");
            SelectAllSpells.Button1Details = new EventButtonDetails("Cancel", delegate { });
            SelectAllSpells.Button2Details = new EventButtonDetails("Deselect All", delegate {
                foreach (var SSLEntity in TempList)
                    ActiveItems[SSLEntity.Name] = false;

                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });
            SelectAllSpells.Button3Details = new EventButtonDetails("Select All", delegate {
                foreach (var SSLEntity in TempList)
                    ActiveItems[SSLEntity.Name] = true;
                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });
            CS_DialogModule.DialogController.AskQuestion(SelectAllSpells, true);
        }
        #endregion

        #region onGetItemByIndexFunction

        /// <summary>
        /// Loop list callback. It returns null for out-of-range indices or null entries. Otherwise
        /// it gets a row from the "ListItemWithBool" or "ListItem" template, depending on
        /// MultiSelect.
        /// </summary>
        protected override LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index) {
            if (_Index < 0 || _Index >= TempList.Count)
                return null;

            var _ItemData = TempList[_Index];
            if (_ItemData == null)
                return null;

            LoopListViewItem2 item;
            if (MultiSelect)
                item = _ListView.NewListViewItem("ListItemWithBool");
            else
                item = _ListView.NewListViewItem("ListItem");

            CS_ListItem itemScript = item.GetComponent<CS_ListItem>();
            // Rows are reused by the loop list and keep this flag, so Init runs once per row
            // object and not on every binding.
            if (item.IsInitHandlerCalled == false) {
                item.IsInitHandlerCalled = true;
                itemScript.Init(false);
            }

            // A click reselects by name through PeformSearch, so if names repeat, the first entry
            // with that name is shown.
            UnityAction ShowEntityInfoEvent = delegate { PeformSearch(_ItemData.Name); };
            if (MultiSelect) {
                // A toggle first selects the row and then stores the flag only for names already
                // in ActiveItems. Unknown names are drawn unchecked.
                UnityAction<bool> SelectItemsForMulti = delegate (bool x) {
                    PeformSearch(_ItemData.Name);
                    if (ActiveItems.ContainsKey(_ItemData.Name)) ActiveItems[_ItemData.Name] = x;
                };
                itemScript.SetItemData(_ItemData.Name, _Index, ShowEntityInfoEvent, SelectItemsForMulti, ActiveItems.ContainsKey(_ItemData.Name) ? ActiveItems[_ItemData.Name] : false);
            }
            else
                itemScript.SetItemData(_ItemData.Name, _Index, ShowEntityInfoEvent);
            return item;
        }
        #endregion
    }
}
