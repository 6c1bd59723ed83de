/*
 * Drives the lore tab of the compendium editor, where each entry is identified by its Category. It
 * builds a Category-sorted TempList from the global lore data, serves its rows to the
 * SuperScrollView loop list, and shows the selected entry in a detail panel that is created on
 * first use. PopulateScrollSelect binds the list view and IncrementSearch filters by Category.
 * Both then select row 0 through PeformSearch, which matches Category exactly. A plain row click
 * assigns the clicked entry directly, while search, refresh and multi-select toggles go through
 * the Category lookup. When categories repeat, these two paths can therefore select different
 * entries.
 */
using SuperScrollView;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro {
    /// <summary>
    /// Handles the list of lore entries and the display of the selected entry
    /// </summary>
    public class CS_CompendiumDataEditorLore : BC_CompendiumDataPanel {
        #region Instance + Variables
        [Header("Main Fields")]
        [SerializeField] private GameObject LorePanelPrefab = null;

        /// <summary>
        /// Null until PopulateItemDetails first instantiates it from LorePanelPrefab; later calls
        /// reuse that instance.
        /// </summary>
        private CS_LoreDetailPanel LorePanel = null;
        private SellaTro.Data.DS_LoreJSON.DS_LoreData CurrentlySelectedItem;
        /// <summary>
        /// Sorted by Category. When nothing matches, it holds one placeholder entry whose Category
        /// is "NOTHING FOUND", so after a populate or a search it always has at least one row.
        /// </summary>
        private List<SellaTro.Data.DS_LoreJSON.DS_LoreData> TempList = null;

        /// <summary>
        /// Multi-select flags keyed by Category, so all entries in the same category share one
        /// checked state.
        /// </summary>
        internal Dictionary<string, bool> ActiveItems;
        internal bool MultiSelect = false;

        private enum FilterType { Name, }
        private FilterType CurrentFilter = FilterType.Name;

        #endregion

        #region Main Page Display

        protected override void SetWhatToDisplayForPanel() {
            EditorTitle.SetText("Lore Editor");
            EditorDescription.SetText("This is where you create, change and remove your game set Lore");
            // The filter button is hidden; FilterType offers only Name.
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets the selection and the stored search, so a later RefreshSearch rebuilds the full
        /// Category-sorted list.
        /// </summary>
        protected override void ClearDisplay() {
            CurrentlySelectedItem = null;
            CurrentSearch = null;
            LorePanel.ClearPanel();
        }

        #endregion

        #region Tab Events

        #region Main Interface
        /// <summary>
        /// Populates the Scroll Select
        /// </summary>
        internal override void PopulateScrollSelect() {
            // Populate the list
            if (CS_GlobalData.GlobalDataInstance.LoreData.LoreJSON.LoreData.Count > 0)
                TempList = CS_GlobalData.GlobalDataInstance.LoreData.LoreJSON.LoreData.OrderBy((_Order) => _Order.Category).ToList();
            else
                TempList = new List<SellaTro.Data.DS_LoreJSON.DS_LoreData> { new SellaTro.Data.DS_LoreJSON.DS_LoreData() { Category = "NOTHING FOUND" } };

            // Record the index number we are using to load
            int ListPosition = 0;
            // Enable the Scroll List View
            CompendiumEditorController.ScrollListView.enabled = true;
            // Overwrite Records with the new ones
            if (!ListViewAssigned)
                CompendiumEditorController.ScrollListView.InitListView(TempList.Count, onGetItemByIndexFunction);
            else {
                // On later calls only the item callback and the count are replaced; the position
                // is reset by MovePanelToItemIndex just below.
                CompendiumEditorController.ScrollListView.mOnGetItemByIndex = onGetItemByIndexFunction;
                CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            }
            // Once loaded if we have record(s), move to the correct record and select it if we are loaded successfully
            if (TempList != null && TempList.Count > 0) {
                // The top row is always selected here. For the placeholder list, that means
                // showing the "NOTHING FOUND" entry in the detail panel.
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(ListPosition, 0);
                PeformSearch(TempList[0].Category);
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
            // Stored for RefreshSearch, which replays this filter after edits.
            CurrentSearch = _InputSearch;
            if (string.IsNullOrEmpty(_InputSearch)) {
                // Populate the list
                if (CS_GlobalData.GlobalDataInstance.LoreData.LoreJSON.LoreData.Count > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.LoreData.LoreJSON.LoreData.OrderBy((_Order) => _Order.Category).ToList();
                else
                    TempList = new List<SellaTro.Data.DS_LoreJSON.DS_LoreData> { new SellaTro.Data.DS_LoreJSON.DS_LoreData() { Category = "NOTHING FOUND" } };

            }
            else {
                // Case-insensitive substring test on Category. For example, "myth" keeps "Myths"
                // and "Old Myth", which are then ordered "Myths", "Old Myth".
                if (CS_GlobalData.GlobalDataInstance.LoreData.LoreJSON.LoreData.Count(_Service => _Service.Category.ContainsIgnoreCase(_InputSearch)) > 0)
                    TempList =
                        CS_GlobalData.GlobalDataInstance.LoreData.LoreJSON.LoreData
                        .Where((_Service =>
                            _Service.Category.ContainsIgnoreCase(_InputSearch) ))
                        .OrderBy((_Order) => _Order.Category)
                        .ToList();
                else
                    TempList = new List<SellaTro.Data.DS_LoreJSON.DS_LoreData> { new SellaTro.Data.DS_LoreJSON.DS_LoreData() { Category = "NOTHING FOUND" } };

            }
            // Assign data to the Loop List
            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            // Visible rows are redrawn because each index may now map to a different entry.
            CompendiumEditorController.ScrollListView.RefreshAllShownItem();

            // Once loaded if we have record(s), move to the correct record and select it if we are loaded successfully
            if (TempList != null && TempList.Count > 0) {
                // A search always returns to the first row and selects it.
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Category);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Peforms a search of the item selected
        /// </summary>
        internal override int PeformSearch(string _SearchString) {
            // With several entries in one Category, this returns the first of them. OrderBy is
            // stable, so that is the one that came first in the source data.
            CurrentlySelectedItem = TempList.Find((x) => x.Category == _SearchString);
            // Run search event for the item in the list
            PopulateDataDisplay();
            // Gives the row position of the match in the current TempList.
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        internal override void RefreshSearch(string _GotoRecord) {
            // Uses the current selection's Category when no target is given, read before
            // IncrementSearch moves the selection to row 0. If that Category is no longer in the
            // filtered list, the lookup fails and the display is cleared.
            var GotoRecord = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Category : _GotoRecord;
            IncrementSearch(CurrentSearch);
            if (!string.IsNullOrEmpty(GotoRecord)) PeformSearch(GotoRecord);
        }
        #endregion

        #region Panel Details
        /// <summary>
        /// Triggers the displaying of the selected item's data
        /// </summary>
        private void PopulateDataDisplay() {
            // A null selection, for example from an unmatched Category, clears the panel and the
            // stored search.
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
            if (LorePanel == null) LorePanel = Instantiate(LorePanelPrefab, this.transform).GetComponent<CS_LoreDetailPanel>();
            // Reassigned on each display so that the panel always refers to this editor.
            LorePanel.MainEditorWindow = this;
            LorePanel.gameObject.SetActive(true);
            LorePanel.PopulatePanel(CurrentlySelectedItem, true, true, true);
        }
        #endregion
        #endregion

        #region ScrollRect Functions

        internal override void CheckForCR(string _InputSearch) {
            // _InputSearch is not used. The first row is reselected when a list exists; otherwise
            // the search field gets focus again.
            if (TempList != null && TempList.Count > 0) PeformSearch(TempList[0].Category);
            else CompendiumEditorController.SearchInput.ActivateInputField();
        }

        internal override void ChangeFilter() {
            // The search text is emptied in both branches; the placeholder text follows
            // CurrentFilter.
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
        /// The dialog's action buttons set every Category in TempList to false or to true, so only
        /// the filtered entries change. Assigning through the indexer adds any missing keys. The
        /// visible rows are then refreshed to show their new toggle state.
        /// </summary>
        internal override void SelectAllItemsInView() {
            ModalPanelDetails SelectAllSpells = new ModalPanelDetails("", "Do you want to select or deselect all spells for this level?");
            SelectAllSpells.Button1Details = new EventButtonDetails("Cancel", delegate { });
            SelectAllSpells.Button2Details = new EventButtonDetails("Deselect All", delegate {
                foreach (var SSLEntity in TempList)
                    ActiveItems[SSLEntity.Category] = false;

                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });
            SelectAllSpells.Button3Details = new EventButtonDetails("Select All", delegate {
                foreach (var SSLEntity in TempList)
                    ActiveItems[SSLEntity.Category] = true;
                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });
            CS_DialogModule.DialogController.AskQuestion(SelectAllSpells, true);
        }
        #endregion

        #region onGetItemByIndexFunction

        /// <summary>
        /// Returns null for out-of-range indices or null entries. Otherwise it takes a row from the
        /// template that matches MultiSelect and binds it to the entry's Category.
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
            // Reused rows keep IsInitHandlerCalled, so each row object runs Init only once.
            if (item.IsInitHandlerCalled == false) {
                item.IsInitHandlerCalled = true;
                itemScript.Init(false);
            }

            // Assigns the clicked entry directly instead of looking it up, so the exact row is
            // shown even when other entries share its Category.
            UnityAction ShowEntityInfoEvent = delegate { CurrentlySelectedItem = _ItemData; PopulateDataDisplay(); };
            if (MultiSelect) {
                UnityAction<bool> SelectItemsForMulti = delegate (bool x) {
                    // A toggle goes through the Category lookup, which can select an earlier entry
                    // of the same Category. The flag is stored only for Categories already in
                    // ActiveItems.
                    PeformSearch(_ItemData.Category);
                    if (ActiveItems.ContainsKey(_ItemData.Category)) ActiveItems[_ItemData.Category] = x;
                };
                itemScript.SetItemData(_ItemData.Category, _Index, ShowEntityInfoEvent, SelectItemsForMulti, ActiveItems.ContainsKey(_ItemData.Category) ? ActiveItems[_ItemData.Category] : false);
            }
            else
                itemScript.SetItemData(_ItemData.Category, _Index, ShowEntityInfoEvent);
            return item;
        }
        #endregion
    }
}
