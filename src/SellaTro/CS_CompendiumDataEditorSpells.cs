/*
 * Drives the spell page of the compendium editor: it builds a name-sorted working copy of the
 * global spell list, feeds it row by row to the controller's ScrollListView, and shows the chosen
 * spell in a detail panel created on first use. PopulateScrollSelect and IncrementSearch rebuild
 * TempList and then select its first row through PeformSearch, which finds a spell by exact name
 * and hands it to PopulateDataDisplay. Row callbacks, Enter handling and the select-all dialog all
 * read TempList, so it is rebuilt before the view's row count is set. In multi-select mode each
 * row also carries a tick state kept in ActiveItems, keyed by spell name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using SuperScrollView;
using static SellaTro.Data.DS_SpellsJSON;

namespace SellaTro
{
    public class CS_CompendiumDataEditorSpells : BC_CompendiumDataPanel
    {
        /// <summary>
        /// Prefab for the detail panel; PopulateItemDetails instantiates it once under this object
        /// and reuses that instance for every later selection.
        /// </summary>
        [Header("Main Fields")]
        [SerializeField]
        private GameObject SpellPanelPrefab = null;

        /// <summary>
        /// The currently selected spell
        /// </summary>
        private DS_SpellData CurrentlySelectedItem;

        /// <summary>
        /// The spell detail panel
        /// </summary>
        private CS_SpellDetailPanel SpellPanel = null;

        /// <summary>
        /// The FilterType
        /// </summary>
        private FilterType CurrentFilter = FilterType.Name;

        /// <summary>
        /// The active state of each item, keyed by name
        /// </summary>
        internal Dictionary<string, bool> ActiveItems;

        /// <summary>
        /// Set what to display
        /// </summary>
        protected override void SetWhatToDisplayForPanel()
        {
            EditorTitle.SetText("Spell Editor");
            EditorDescription.SetText("This is where you create, change and remove your game set spells");
            // Hides the filter switch; FilterType here offers only Name.
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clear the Display
        /// </summary>
        protected override void ClearDisplay()
        {
            // Drops both the selection and the remembered search text, so a later RefreshSearch
            // rebuilds the unfiltered list. Expects SpellPanel to have been created already by
            // PopulateItemDetails.
            CurrentlySelectedItem = null;
            CurrentSearch = null;
            SpellPanel.ClearPanel();
        }

        /// <summary>
        /// A temp list
        /// </summary>
        private List<DS_SpellData> TempList = null;

        /// <summary>
        /// Whether the list allows selecting multiple items
        /// </summary>
        internal bool MultiSelect = false;

        /// <summary>
        /// Populate the list scroll view
        /// </summary>
        internal override void PopulateScrollSelect()
        {
            // An empty spell list is replaced by one placeholder row named NOTHING FOUND, so the
            // view always has a row to draw; otherwise rows are sorted by Name, e.g. Shield,
            // Fireball, Aid become Aid, Fireball, Shield.
            if (CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData.Count > 0)
                TempList = CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData.OrderBy(_Order => _Order.Name).ToList();
            else
                TempList = new List<DS_SpellData> { new DS_SpellData { Name = "NOTHING FOUND" } };

            int SelectedRecord = 0;
            CompendiumEditorController.ScrollListView.enabled = true;
            // The first call initialises the controller's ScrollListView with this panel's row
            // callback; later calls only rebind that callback and reset the row count on the
            // already initialised view.
            if (!ListViewAssigned)
                CompendiumEditorController.ScrollListView.InitListView(TempList.Count, onGetItemByIndexFunction);
            else
            {
                CompendiumEditorController.ScrollListView.mOnGetItemByIndex = onGetItemByIndexFunction;
                CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            }
            
            if (TempList != null && TempList.Count > 0)
            {
                // Scrolls to the top row and selects it, so the detail panel shows the first spell
                // after every rebuild; with the placeholder row this selects the NOTHING FOUND
                // entry.
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(SelectedRecord, 0);         
                PeformSearch(TempList[0].Name);
            }
            else
            {
                ClearDisplay();
            }

            // Marks the view as initialised so the next call takes the rebind branch.
            ListViewAssigned = true;
        }

        /// <summary>
        /// The Search String
        /// </summary>
        /// <param name="_InputSearch"></param>
        internal override void IncrementSearch(string _InputSearch)
        {
            // Stored before filtering so RefreshSearch can replay the same filter later.
            CurrentSearch = _InputSearch;
            if (string.IsNullOrEmpty(_InputSearch))
            {
                if (CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData.Count > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData.OrderBy(_Order => _Order.Name).ToList();
                else
                    TempList = new List<DS_SpellData> { new DS_SpellData { Name = "NOTHING FOUND" } };
            }
            else
            {
                // Matches are counted first; with none, the placeholder row is shown instead of an
                // empty list, and with some they are sorted by Name like the unfiltered list.
                if (CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData.Count(_Spell => _Spell.Name.ContainsIgnoreCase(_InputSearch)) > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData.Where(_Spell => _Spell.Name.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Name).ToList();
                else
                    TempList = new List<DS_SpellData> { new DS_SpellData { Name = "NOTHING FOUND" } };
            }

            // Call the Refresh Function
            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);

            // Stop it Jumping
            CompendiumEditorController.ScrollListView.RefreshAllShownItem();

            if (TempList != null && TempList.Count > 0)
            {
                // Every keystroke resets the scroll position and the selection to the first match;
                // RefreshSearch reselects a different spell afterwards when needed.
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Name);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// The Search String
        /// </summary>
        /// <param name="_SearchString"></param>
        internal override int PeformSearch(string _SearchString)
        {
            // Matches on the exact Name and takes the first hit, so spells sharing a name resolve
            // to the earlier one in sorted order. A name not in TempList leaves the selection
            // null, which clears the display, and the return value is then -1; otherwise it is the
            // row index.
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
            PopulateDataDisplay();
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        /// <summary>
        /// Refresh the Search
        /// </summary>
        /// <param name="_GotoRecord"></param>
        internal override void RefreshSearch(string _GotoRecord)
        {
            // The target name is captured before IncrementSearch, because that call reselects the
            // first row and would lose the current selection; with no argument and no selected
            // spell the first row stays selected.
            var SelectRecord = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Name : _GotoRecord;
            // If the remembered spell no longer matches the replayed search, PeformSearch finds
            // nothing and the display is cleared rather than left on the first match.
            IncrementSearch(CurrentSearch);
            if (!string.IsNullOrEmpty(SelectRecord))
                PeformSearch(SelectRecord);
        }

        /// <summary>
        /// Populate the Data Display
        /// </summary>
        private void PopulateDataDisplay()
        {
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Populate the Item Details
        /// </summary>
        private void PopulateItemDetails()
        {
            // Created lazily on the first selection and parented to this panel; the same instance
            // is reused afterwards.
            if (SpellPanel == null)
                SpellPanel = Instantiate(SpellPanelPrefab, transform).GetComponent<CS_SpellDetailPanel>();

            SpellPanel.MainEditorWindow = this;
            SpellPanel.gameObject.SetActive(true);
            SpellPanel.PopulatePanel(CurrentlySelectedItem, true, true, true);
        }

        /// <summary>
        /// Check for CR Input
        /// </summary>
        /// <param name="_InputSearch"></param>
        internal override void CheckForCR(string _InputSearch)
        {
            // Enter selects the first row of the current filter; before the first
            // PopulateScrollSelect TempList is null, so focus goes back to the search box instead.
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else
                CompendiumEditorController.SearchInput.ActivateInputField();
        }

        /// <summary>
        /// Change the Filter
        /// </summary>
        internal override void ChangeFilter()
        {
            // Either branch empties the search box and sets its placeholder text; only the second
            // branch assigns CurrentFilter.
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
        /// Select All items in View
        /// </summary>
        internal override void SelectAllItemsInView()
        {
            // The dialog changes ActiveItems only for the rows in TempList, that is the spells
            // matching the current search; Cancel does nothing.
            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", "Do you want to select or deselect all spells for this level?");
            _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails("Deselect All", () =>
            {
                foreach (DS_SpellData SpellData in TempList)
                {                    
                    // The indexer adds a missing name as a new key, unlike the row tick handler,
                    // which only updates names already present.
                    ActiveItems[SpellData.Name] = false;
                }
                // Redraws the visible rows so their ticks show the new states.
                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });
            _ModalPanelDetails.Button3Details = new EventButtonDetails("Select All", () =>
            {
                foreach (DS_SpellData SpellData in TempList)
                {
                    ActiveItems[SpellData.Name] = true;
                }
                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });

            CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails, true);
        }

        /// <summary>
        /// Override for Populating the List
        /// </summary>
        /// <param name="_ListView"></param>
        /// <param name="_Index"></param>
        /// <returns></returns>
        protected override LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index)
        {
            if (_Index < 0 || _Index >= TempList.Count)
                return null;

            DS_SpellData _ItemData = TempList[_Index];
            if (_ItemData == null)
                return null;

            LoopListViewItem2 Item = null;
            // Single-select rows use the ListItem template; multi-select rows use
            // ListItemWithBool, which is given a bool state and a change handler below.
            if (!MultiSelect)
                Item = _ListView.NewListViewItem("ListItem");
            else
                Item = _ListView.NewListViewItem("ListItemWithBool");

            var ItemScript = Item.GetComponent<CS_ListItem>();
            // List items are pooled and handed out again, so Init runs only the first time a given
            // item object is used.
            if (Item.IsInitHandlerCalled == false)
            {
                Item.IsInitHandlerCalled = true;
                ItemScript.Init(false);
            }

            // Search Action
            UnityAction SearchAction = () =>
            {
                // Captures this row's spell, so a click selects it by name through the same path
                // as a search.
                PeformSearch(_ItemData.Name);
            };

            if (!MultiSelect)
                ItemScript.SetItemData(_ItemData.Name, _Index, SearchAction);
            else
            {
                // Do Boolean Stuff
                UnityAction<bool> ChangeActive = x =>
                {
                    // Ticking a row also selects that spell; the new state is stored only for
                    // names ActiveItems already holds, so a tick on an untracked spell is not
                    // recorded.
                    PeformSearch(_ItemData.Name);
                    if (ActiveItems.ContainsKey(_ItemData.Name))
                        ActiveItems[_ItemData.Name] = x;
                };
                // A spell with no entry in ActiveItems is shown unticked.
                ItemScript.SetItemData(_ItemData.Name, _Index, SearchAction, ChangeActive, ActiveItems.ContainsKey(_ItemData.Name) ? ActiveItems[_ItemData.Name] : false);
            }

            return Item;

        }

        /// <summary>
        /// Filter Type
        /// </summary>
        private enum FilterType
        {
            Name,
        }

    }

}
