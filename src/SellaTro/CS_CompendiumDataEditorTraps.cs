/*
 * Lists the game set's traps in a shared virtualized scroll list and shows the selected trap in a
 * detail panel that is built from a prefab on first use. Rows are keyed, sorted, searched and
 * labelled by each trap's Category. PopulateScrollSelect and IncrementSearch rebuild TempList from
 * the global trap data and select the first row. PeformSearch turns a Category string into the
 * first matching trap and calls PopulateDataDisplay, which fills or clears the panel.
 * OnGetItemByIndex builds visible rows from TempList on demand, and in multi-select mode
 * ActiveItems holds a checked flag per Category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static SellaTro.CS_DialogModule;
using SuperScrollView;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro {
    public class CS_CompendiumDataEditorTraps : BC_CompendiumDataPanel {
        //PANELS
        [Header("Main Fields")]
        [SerializeField] private GameObject TrapPanelPrefab = null;

        //LISTS
        private List<Data.DS_TrapsJSON.DS_TrapData> TempList = null;

        //MAIN CLASS OBJECTS
        private CS_TrapsDetailPanel TrapPanel = null;
        /// <summary>
        /// Trap shown in the detail panel; null when nothing is selected, which is the state
        /// ClearDisplay restores.
        /// </summary>
        private Data.DS_TrapsJSON.DS_TrapData CurrentlySelectedItem;

        /// <summary>
        /// Checked state per Category for multi-select rows, so traps that share a Category share
        /// one flag.
        /// </summary>
        internal Dictionary<string, bool> ActiveItems;
        /// <summary>
        /// Chooses the row template in OnGetItemByIndex: "ListItemWithBool" with a checkbox bound
        /// to ActiveItems, or plain "ListItem".
        /// </summary>
        internal bool MultiSelect = false;

        //OTHER SETTINGS
        private enum FilterType {
            Name
        }

        private FilterType CurrentFilter = FilterType.Name;

        /// <summary>
        /// Sets the editor heading and hides the shared filter-change button for this editor.
        /// </summary>
        protected override void SetWhatToDisplayForPanel() {
            EditorTitle.SetText("Trap Editor");
            EditorDescription.SetText("This is where you create, change and remove your game set traps");
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }
        /// <summary>
        /// Resets both the selection and the remembered search text, so a later RefreshSearch lists
        /// every trap again.
        /// </summary>
        protected override void ClearDisplay() {
            CurrentlySelectedItem = null;
            CurrentSearch = null;
            TrapPanel.ClearPanel();
        }

        internal override void PopulateScrollSelect() {
            //ORDER RESULTS BASED ON CATEGORY
            if (CS_GlobalData.GlobalDataInstance.TrapListData.TrapsJSON.TrapData.Count > 0) {
                // OrderBy is stable, so traps that share a Category keep their stored order and
                // show as several rows with the same label.
                TempList = CS_GlobalData.GlobalDataInstance.TrapListData.TrapsJSON.TrapData.OrderBy(_Order => _Order.Category).ToList();
            } else {
                // With no traps, a single placeholder whose Category is "NOTHING FOUND" is listed
                // so the view still has a row; selecting it passes that placeholder to the detail
                // panel.
                TempList = new List<Data.DS_TrapsJSON.DS_TrapData> {
                    new Data.DS_TrapsJSON.DS_TrapData {Category = "NOTHING FOUND"}
                };
            }

            //DISPLAY RESULTS
            var _ItemIndex = 0;
            CompendiumEditorController.ScrollListView.enabled = true;
            // The first call registers the row callback and count through InitListView. Later
            // calls point the existing view's callback back at this editor and resize it.
            // ListViewAssigned is set at the end so that later calls take the second branch.
            if (!ListViewAssigned) {
                CompendiumEditorController.ScrollListView.InitListView(TempList.Count, onGetItemByIndexFunction);
            } else {
                CompendiumEditorController.ScrollListView.mOnGetItemByIndex = onGetItemByIndexFunction;
                CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            }

            if (TempList != null && TempList.Count > 0) {
                // Scrolls to the top row and selects the first trap in Category order.
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(_ItemIndex);
                PeformSearch(TempList[0].Category);
            } else {
                ClearDisplay();
            }

            ListViewAssigned = true;
        }
        /// <summary>
        /// Rebuilds TempList for the search text and stores it in CurrentSearch for RefreshSearch.
        /// Null or empty text lists every trap; otherwise only traps whose Category passes
        /// ContainsIgnoreCase are listed. Both cases sort by Category and fall back to the "NOTHING
        /// FOUND" placeholder.
        /// </summary>
        internal override void IncrementSearch(string _InputSearch) {
            //PERFORM SEARCH
            CurrentSearch = _InputSearch;
            if (string.IsNullOrEmpty(_InputSearch)){
                if (CS_GlobalData.GlobalDataInstance.TrapListData.TrapsJSON.TrapData.Count > 0) {
                    TempList = CS_GlobalData.GlobalDataInstance.TrapListData.TrapsJSON.TrapData.OrderBy(_Order => _Order.Category).ToList();
                } else {
                    TempList = new List<Data.DS_TrapsJSON.DS_TrapData> {
                        new Data.DS_TrapsJSON.DS_TrapData {Category = "NOTHING FOUND"}
                    };
                }
            }else {
                // Counting the matches decides between the filtered list and the placeholder; the
                // same predicate then builds the list.
                if (CS_GlobalData.GlobalDataInstance.TrapListData.TrapsJSON.TrapData.Count(_Trap => _Trap.Category.ContainsIgnoreCase(_InputSearch)) > 0) {
                    TempList = CS_GlobalData.GlobalDataInstance.TrapListData.TrapsJSON.TrapData.Where(_Trap => _Trap.Category.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Category).ToList();
                } else {
                    TempList = new List<Data.DS_TrapsJSON.DS_TrapData> {
                        new Data.DS_TrapsJSON.DS_TrapData {Category = "NOTHING FOUND"}
                    };
                }
            }

            //LOAD RESULTS INTO LIST
            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            // Redraws the rows already on screen so they match the rebuilt TempList.
            CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            if(TempList != null && TempList.Count > 0) {
                // Each new search scrolls back to the top and selects the first match.
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(0);
                PeformSearch(TempList[0].Category);
            }else {
                ClearDisplay();
            }
        }
        /// <summary>
        /// Matches Category exactly and takes the first hit, so with two traps in "Pit" only the
        /// earlier one in sorted order is reached by this lookup. When nothing matches, the display
        /// is cleared and -1 is returned.
        /// </summary>
        internal override int PeformSearch(string _SearchString) {
            CurrentlySelectedItem = TempList.Find(x => x.Category == _SearchString);

            PopulateDataDisplay();

            return TempList.IndexOf(CurrentlySelectedItem);
        }
        internal override void RefreshSearch(string _GotoRecord) {
            // The Category is captured before IncrementSearch runs, because IncrementSearch
            // reselects the first row and would otherwise overwrite CurrentlySelectedItem.
            // Reselection goes through PeformSearch, so it lands on the first trap with that
            // Category.
            var _RecordToUse = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Category : _GotoRecord;

            //MAKE SURE OUR LIST ITEM GETS UPDATED
            IncrementSearch(CurrentSearch);

            // If no trap in TempList still has this Category, nothing stays selected, and
            // ClearDisplay also drops the search text.
            if (!string.IsNullOrEmpty(_RecordToUse)) {
                PeformSearch(_RecordToUse);
            }
        }

        //CREATE ITEM DATA DISPLAY SECTION
        private void PopulateDataDisplay() {
            if (CurrentlySelectedItem != null) {
                PopulateItemDetails();
            } else {
                ClearDisplay();
            }
        }
        private void PopulateItemDetails() {
            // Creates the detail panel under this object from the prefab on first use and reuses
            // it afterwards; the back-reference and the active state are set again on every call.
            if (!TrapPanel) TrapPanel = Instantiate(TrapPanelPrefab, transform).GetComponent<CS_TrapsDetailPanel>();
            TrapPanel.MainEditorWindow = this;
            TrapPanel.gameObject.SetActive(true);
            TrapPanel.PopulatePanel(CurrentlySelectedItem);
        }

        /// <summary>
        /// Selects the first listed trap; if TempList is null or empty, the search field gets focus
        /// instead. The input argument is not read.
        /// </summary>
        internal override void CheckForCR(string _InputSearch) {
            if(TempList != null && TempList.Count > 0) {
                PeformSearch(TempList[0].Category);
            }else {
                CompendiumEditorController.SearchInput.ActivateInputField();
            }
        }

        /// <summary>
        /// Empties the search input and swaps the placeholder hint according to CurrentFilter.
        /// </summary>
        internal override void ChangeFilter() {
            if(CurrentFilter == FilterType.Name) {
                CompendiumEditorController.SearchInput.text = "";
                CompendiumEditorController.SearchPlaceholderText.text = "Filter by CR...";
            }else {
                CurrentFilter = FilterType.Name;
                CompendiumEditorController.SearchInput.text = "";
                CompendiumEditorController.SearchPlaceholderText.text = "Filter by name...";
            }
        }
        internal override void SelectAllItemsInView() {
            // Select All and Deselect All write a flag for every Category in the current TempList
            // and add keys that are missing; traps with the same Category collapse to one key.
            var _SelectDescriptorPopUp = new ModalPanelDetails("", "Do you want to select or deselect all spells for this level?");
            _SelectDescriptorPopUp.Button1Details = new EventButtonDetails("Cancel", delegate {});
            _SelectDescriptorPopUp.Button2Details = new EventButtonDetails("Deselect All", delegate {
                foreach (var _Descriptor in TempList) {
                    ActiveItems[_Descriptor.Category] = false;
                }

                // Redraws the visible rows so their checkboxes pick up the new ActiveItems values.
                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });
            _SelectDescriptorPopUp.Button3Details = new EventButtonDetails("Select All", delegate {
                foreach (var _Descriptor in TempList) {
                    ActiveItems[_Descriptor.Category] = true;
                }

                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });

            DialogController.AskQuestion(_SelectDescriptorPopUp, true);
        }

        /// <summary>
        /// Row factory that the scroll view calls for each index it needs to show; indexes out of
        /// range and null entries produce no row. Pooled items run Init once, guarded by
        /// IsInitHandlerCalled, while the label, index and callbacks are set again on every call.
        /// </summary>
        protected override LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index) {
            if (_Index < 0 || _Index >= TempList.Count) {return null;}

            var _ItemData = TempList[_Index];
            if (_ItemData == null) {return null;}

            LoopListViewItem2 _Item;
            if (MultiSelect) {
                _Item = _ListView.NewListViewItem("ListItemWithBool");
            } else {
                _Item = _ListView.NewListViewItem("ListItem");
            }

            var _ListItemScript = _Item.GetComponent<CS_ListItem>();
            if (!_Item.IsInitHandlerCalled) {
                _Item.IsInitHandlerCalled = true;
                _ListItemScript.Init();
            }

            // A click selects this row's own trap object directly, without a Category lookup, so
            // each of several traps that share a Category can be opened.
            UnityAction _PeformSearchFromListing = delegate {
                CurrentlySelectedItem = _ItemData;
                PopulateDataDisplay();
            };
            if (MultiSelect) {
                // The checkbox path selects through PeformSearch instead, which lands on the first
                // trap with this Category, and stores the flag only for a Category already in
                // ActiveItems.
                UnityAction<bool> _AdditionFromList = delegate(bool x) {
                    PeformSearch(_ItemData.Category);

                    if (ActiveItems.ContainsKey(_ItemData.Category)) {
                        ActiveItems[_ItemData.Category] = x;
                    }
                };

                // A Category without a key in ActiveItems shows as unchecked.
                _ListItemScript.SetItemData(_ItemData.Category, _Index, _PeformSearchFromListing, _AdditionFromList, ActiveItems.ContainsKey(_ItemData.Category) ? ActiveItems[_ItemData.Category] : false);
            } else {
                _ListItemScript.SetItemData(_ItemData.Category, _Index, _PeformSearchFromListing);
            }

            return _Item;
        }
    }
}
