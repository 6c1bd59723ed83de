/*
 * Lists the default roll rules from the global rules reference data in the compendium editor's
 * shared scroll list and shows the chosen one in a detail panel. PopulateScrollSelect and
 * IncrementSearch rebuild TempList, size the list view to it and select row 0. OnGetItemByIndex
 * builds each visible row, and a row's click handler selects by name through PeformSearch.
 * PeformSearch sets CurrentlySelectedItem, and PopulateDataDisplay fills the detail panel,
 * creating it from the prefab on first use, or clears it. In multi-select mode, ActiveItems holds
 * a toggle per name, and SelectAllItemsInView can set every listed name at once after asking
 * through a dialog.
 */
using SellaTro.Data;
using SuperScrollView;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro
{
    public class CS_CompendiumRulesEditorDefaultRolls : BC_CompendiumDataPanel
    {
        [Header("Main Fields")]
        [SerializeField]
        private GameObject DefaultRollsPanelPrefab = null;

        /// <summary>
        /// Created by PopulateItemDetails from DefaultRollsPanelPrefab as a child of this panel on
        /// first use, then reused for every later selection.
        /// </summary>
        private CS_DefaultRollsDetailPanel DefaultRollsPanel = null;
        /// <summary>
        /// Entry shown in the detail panel; null means nothing is selected.
        /// </summary>
        private DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup CurrentlySelectedItem = null;
        /// <summary>
        /// Rows currently in the list view, in display order. It is replaced before the item count
        /// changes, because OnGetItemByIndex reads from it.
        /// </summary>
        private List<DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup> TempList = null;
        /// <summary>
        /// Toggle state per roll name, read only when MultiSelect is on. Row toggles update
        /// existing keys only, while SelectAllItemsInView also adds missing ones.
        /// </summary>
        internal Dictionary<string, bool> ActiveItems = null;
        /// <summary>
        /// When set, rows use the "ListItemWithBool" template with a toggle instead of "ListItem".
        /// </summary>
        internal bool MultiSelect = false;
        private FilterType CurrentFilter = FilterType.Name;

        protected override void SetWhatToDisplayForPanel()
        {
            EditorTitle.SetText("Default Rolls Editor");
            EditorDescription.SetText("This is where you create, change and remove your default roll rules");
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }

        protected override void ClearDisplay()
        {
            CurrentlySelectedItem = null;
            // Also drops CurrentSearch, so a later RefreshSearch rebuilds the unfiltered list.
            CurrentSearch = null;
            DefaultRollsPanel.ClearPanel();
        }

        internal override void PopulateScrollSelect()
        {
            // Unlike IncrementSearch, this keeps RollsMain's stored order. With rolls stored as
            // "B", "A", the list reads B, A and B is selected, but any later search or refresh
            // reorders it to A, B.
            if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain.Count > 0) TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain.ToList();
            else
            {
                TempList = new List<DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup>()
                {
                    new DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup()
                    {
                        Name = "NOTHING FOUND"
                    }
                };
            }

            int TempIndex = 0;
            CompendiumEditorController.ScrollListView.enabled = true;
            // The list view belongs to the shared controller. After the first call, only the row
            // callback is pointed back at this panel and the count updated, rather than
            // initialising it again.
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
        /// Empty text gives every roll, and other text keeps rolls whose Name passes
        /// ContainsIgnoreCase; both results are sorted by name. When nothing matches, the list
        /// holds only the "NOTHING FOUND" placeholder, which is then selected after the list is
        /// resized, redrawn and scrolled to the top.
        /// </summary>
        internal override void IncrementSearch(string _InputSearch)
        {
            CurrentSearch = _InputSearch;

            if (string.IsNullOrEmpty(_InputSearch))
            {
                if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain.Count > 0) TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain.OrderBy(_Order => _Order.Name).ToList();
                else
                {
                    TempList = new List<DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup>()
                    {
                        new DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup()
                        {
                            Name = "NOTHING FOUND"
                        }
                    };
                }
            }
            else
            {
                if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain.Count(_Rule => _Rule.Name.ContainsIgnoreCase(_InputSearch)) > 0) TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain.Where(_Rule => _Rule.Name.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Name).ToList();
                else
                {
                    TempList = new List<DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup>()
                    {
                        new DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup()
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
        /// detail panel. Returns that entry's index, or -1 when none has the name, in which case
        /// the display is cleared.
        /// </summary>
        internal override int PeformSearch(string _SearchString)
        {
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
            PopulateDataDisplay();

            return TempList.IndexOf(CurrentlySelectedItem);
        }

        internal override void RefreshSearch(string _GotoRecord)
        {
            // The current name is saved before IncrementSearch resets the selection to row 0. An
            // empty argument uses the current selection, if any.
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
            if (DefaultRollsPanel == null) DefaultRollsPanel = Instantiate(DefaultRollsPanelPrefab, this.transform).GetComponent<CS_DefaultRollsDetailPanel>();

            // Gives the detail panel a reference back to this editor before it is filled.
            DefaultRollsPanel.MainEditorWindow = this;
            DefaultRollsPanel.gameObject.SetActive(true);
            DefaultRollsPanel.PopulatePanel(CurrentlySelectedItem, true, true, true);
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
            // Name is the only FilterType value, so this branch always runs. It clears the search
            // text and changes the placeholder to "Filter by CR...".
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
            // Cancel does nothing. The other two buttons set every name in TempList to false or
            // true, covering only the rows the current search shows, and the indexer adds any name
            // not yet in ActiveItems, including the placeholder when it is the only row.
            ModalPanelDetails ConfirmChangesDialog = new ModalPanelDetails("", "Do you want to select or deselect all spells for this level?");
            ConfirmChangesDialog.Button1Details = new EventButtonDetails("Cancel", delegate { });
            ConfirmChangesDialog.Button2Details = new EventButtonDetails("Deselect All", delegate
            {
                foreach (DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup SpellDiscription in TempList) { ActiveItems[SpellDiscription.Name] = false; }
                // Redraws the visible rows so their toggles show the new values.
                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });
            ConfirmChangesDialog.Button3Details = new EventButtonDetails("Select All", delegate
            {
                foreach (DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup SpellDiscription in TempList) { ActiveItems[SpellDiscription.Name] = true; }
                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });

            CS_DialogModule.DialogController.AskQuestion(ConfirmChangesDialog);
        }

        protected override LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index)
        {
            // Returning null tells the list view there is no row at that index.
            if (_Index < 0 || _Index >= TempList.Count) return null;
            DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup ItemData = TempList[_Index];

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
