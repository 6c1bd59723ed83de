/*
 * Lists the available sources from the global rules reference data in the compendium editor's
 * shared scroll list and shows the chosen one in a detail panel. PopulateScrollSelect and
 * IncrementSearch rebuild TempList sorted by name, size the list view to it and select row 0. The
 * list view then calls OnGetItemByIndex for each visible row, and a row's click handler selects by
 * name through PeformSearch. PeformSearch sets CurrentlySelectedItem, and PopulateDataDisplay
 * either fills the detail panel, creating it from the prefab on first use, or clears it. When no
 * source matches, TempList holds one placeholder entry named "NOTHING FOUND", so a rebuild always
 * leaves at least one row to select.
 */
using SellaTro.Data;
using SuperScrollView;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro
{
    public class CS_CompendiumRulesEditorAvailableSources : BC_CompendiumDataPanel
    {
        [Header("Main Fields")]
        [SerializeField]
        private GameObject AvailableSourcesPanelPrefab = null;

        /// <summary>
        /// Created by PopulateItemDetails from AvailableSourcesPanelPrefab as a child of this panel
        /// the first time a row is shown, then reused for every later selection.
        /// </summary>
        private CS_AvailableSourcesDetailPanel AvailableSourcesPanel = null;
        /// <summary>
        /// Entry shown in the detail panel; null means nothing is selected.
        /// </summary>
        private DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData CurrentlySelectedItem = null;
        /// <summary>
        /// Rows currently in the list view, in display order. OnGetItemByIndex reads from it, so it
        /// is replaced before the list view's item count is changed.
        /// </summary>
        private List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> TempList = null;
        /// <summary>
        /// Toggle state per source name, read only when MultiSelect is on. A row whose name has no
        /// key shows unchecked, and toggling that row does not add a key.
        /// </summary>
        internal Dictionary<string, bool> ActiveItems = null;
        /// <summary>
        /// When set, rows use the "ListItemWithBool" template with a toggle instead of the plain
        /// "ListItem" template.
        /// </summary>
        internal bool MultiSelect = false;
        private FilterType CurrentFilter = FilterType.Name;

        protected override void SetWhatToDisplayForPanel()
        {
            EditorTitle.SetText("Available Sources Editor");
            EditorDescription.SetText("This is where you create, activate, change and remove your available sources");
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Also drops CurrentSearch, so a later RefreshSearch rebuilds the unfiltered list.
        /// </summary>
        protected override void ClearDisplay()
        {
            CurrentlySelectedItem = null;
            CurrentSearch = null;
            AvailableSourcesPanel.ClearPanel();
        }

        internal override void PopulateScrollSelect()
        {
            // Sorted by name so the order matches IncrementSearch. With sources "B" and "A", the
            // list reads A, B and A is selected.
            if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AvailableSources.Count > 0) TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AvailableSources.OrderBy(_Order => _Order.Name).ToList();
            else
            {
                TempList = new List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>()
                {
                    new DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData()
                    {
                        Name = "NOTHING FOUND"
                    }
                };
            }

            int TempIndex = 0;
            CompendiumEditorController.ScrollListView.enabled = true;
            // The list view belongs to the shared controller. After the first call, only the row
            // callback is pointed back at this panel and the count updated, rather than
            // initialising the list view again.
            if (!ListViewAssigned) CompendiumEditorController.ScrollListView.InitListView(TempList.Count, onGetItemByIndexFunction);
            else
            {
                CompendiumEditorController.ScrollListView.mOnGetItemByIndex = onGetItemByIndexFunction;
                CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            }

            if (TempList != null && TempList.Count > 0)
            {
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(TempIndex, 0);
                // Selection goes by name, so the first entry with that name in TempList is the one
                // shown.
                PeformSearch(TempList[0].Name);
            }
            else
            {
                ClearDisplay();
            }
            ListViewAssigned = true;
        }

        /// <summary>
        /// Empty text gives every source, and other text keeps sources whose Name passes
        /// ContainsIgnoreCase; both results are sorted by name. The list is then resized, redrawn
        /// and scrolled to the top, and its first row is selected, which is the placeholder when
        /// nothing matches.
        /// </summary>
        internal override void IncrementSearch(string _InputSearch)
        {
            CurrentSearch = _InputSearch;

            if (string.IsNullOrEmpty(_InputSearch))
            {
                if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AvailableSources.Count > 0) TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AvailableSources.OrderBy(_Order => _Order.Name).ToList();
                else
                {
                    TempList = new List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>()
                    {
                        new DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData()
                        {
                            Name = "NOTHING FOUND"
                        }
                    };
                }
            }
            else
            {
                if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AvailableSources.Count(_Rule => _Rule.Name.ContainsIgnoreCase(_InputSearch)) > 0) TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AvailableSources.Where(_Rule => _Rule.Name.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Name).ToList();
                else
                {
                    TempList = new List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>()
                    {
                        new DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData()
                        {
                            Name = "NOTHING FOUND"
                        }
                    };
                }
            }

            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            if (TempList != null && TempList.Count > 0)
            {
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Name);
            }
            else ClearDisplay();
        }

        /// <summary>
        /// Selects the first TempList entry whose Name equals the string exactly and refreshes the
        /// detail panel. Returns that entry's index, or -1 when no entry has the name, in which
        /// case the display is cleared.
        /// </summary>
        internal override int PeformSearch(string _SearchString)
        {
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
            PopulateDataDisplay();

            return TempList.IndexOf(CurrentlySelectedItem);
        }

        internal override void RefreshSearch(string _GotoRecord)
        {
            // An empty argument keeps the current selection, if there is one. The name
            // is saved before IncrementSearch replaces TempList and moves the selection to row 0.
            string GotoRecord = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Name : _GotoRecord;
            IncrementSearch(CurrentSearch);
            if (!string.IsNullOrEmpty(GotoRecord)) PeformSearch(GotoRecord);
        }

        private void PopulateDataDisplay()
        {
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
            }
            else ClearDisplay();
        }

        private void PopulateItemDetails()
        {
            // Only the first selection instantiates the prefab; the component is taken from the
            // new object's root.
            if (AvailableSourcesPanel == null) AvailableSourcesPanel = Instantiate(AvailableSourcesPanelPrefab, this.transform).GetComponent<CS_AvailableSourcesDetailPanel>();

            // Gives the detail panel a reference back to this editor before it is filled.
            AvailableSourcesPanel.MainEditorWindow = this;
            AvailableSourcesPanel.gameObject.SetActive(true);
            AvailableSourcesPanel.PopulatePanel(CurrentlySelectedItem, true, true, true);
        }

        /// <summary>
        /// Selects the first listed row, or puts focus back in the search field when there is none.
        /// </summary>
        internal override void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0) PeformSearch(TempList[0].Name);
            else CompendiumEditorController.SearchInput.ActivateInputField();
        }

        internal override void ChangeFilter()
        {
            // Name is the only FilterType value, so CurrentFilter is always Name and this branch
            // runs. It clears the search text and changes the placeholder to "Filter by CR...".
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

        internal override void SelectAllItemsInView()
        {
        }

        protected override LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index)
        {
            // Returning null tells the list view there is no row at that index.
            if (_Index < 0 || _Index >= TempList.Count) return null;
            DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData ItemData = TempList[_Index];

            if (ItemData == null) return null;

            LoopListViewItem2 item;
            if (MultiSelect) item = _ListView.NewListViewItem("ListItemWithBool");
            else item = _ListView.NewListViewItem("ListItem");

            CS_ListItem listitem = item.GetComponent<CS_ListItem>();
            // Row objects are reused by the list view, so Init runs only the first time a given
            // row object is handed out.
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                listitem.Init();
            }

            // A click selects this row's entry by name through PeformSearch.
            UnityEngine.Events.UnityAction ListClick = () => { PeformSearch(ItemData.Name); };
            if (MultiSelect)
            {
                // Toggling also selects the row, then stores the new state only when the name is
                // already a key in ActiveItems.
                UnityEngine.Events.UnityAction<bool> ListToggle = (x) =>
                {
                    PeformSearch(ItemData.Name);
                    if (ActiveItems.ContainsKey(ItemData.Name)) ActiveItems[ItemData.Name] = x;
                };
                listitem.SetItemData(ItemData.Name, _Index, ListClick, ListToggle, ActiveItems.ContainsKey(ItemData.Name) ? ActiveItems[ItemData.Name] : false);
            }
            else listitem.SetItemData(ItemData.Name, _Index, ListClick);

            return item;
        }

        /// <summary>
        /// Has a single value, so ChangeFilter never leaves the Name branch.
        /// </summary>
        private enum FilterType
        {
            Name
        }
    }
}
