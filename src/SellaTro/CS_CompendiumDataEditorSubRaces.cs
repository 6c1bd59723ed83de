/*
 * Lists the game set's sub-races in a shared virtualized scroll list and shows the selected one in
 * a detail panel that is built from a prefab on first use. PopulateScrollSelect and
 * IncrementSearch rebuild TempList from the global sub-race data, sorted by Name, and then select
 * the first row. PeformSearch turns a name into an entry of TempList and calls
 * PopulateDataDisplay, which fills or clears the panel. OnGetItemByIndex builds each visible row
 * from TempList on demand, so TempList has to be rebuilt before the list view's item count is
 * changed. In multi-select mode, ActiveItems holds a checked flag keyed by sub-race name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static SellaTro.CS_DialogModule;
using SuperScrollView;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro {
    public class CS_CompendiumDataEditorSubRaces : BC_CompendiumDataPanel {
        //PANELS
        [Header("Main Fields")]
        [SerializeField] private GameObject MainPanelPrefab = null;

        //LISTS
        private List<Data.DS_SubRacesJSON.DS_SubRaceData> TempList = null;

        //MAIN CLASS OBJECTS
        private CS_SubRaceDetailPanel MainPanel = null;
        /// <summary>
        /// Entry shown in the detail panel; null when nothing is selected, which is the state
        /// ClearDisplay restores.
        /// </summary>
        private Data.DS_SubRacesJSON.DS_SubRaceData CurrentlySelectedItem;

        /// <summary>
        /// Checked state per sub-race name for multi-select rows; a missing key reads as unchecked.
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
            EditorTitle.SetText("Sub-Race Editor");
            EditorDescription.SetText("This is where you create, change and remove your game set sub-races");
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }
        /// <summary>
        /// Resets both the selection and the remembered search text, so a later RefreshSearch lists
        /// every sub-race again rather than the last filtered set.
        /// </summary>
        protected override void ClearDisplay() {
            CurrentlySelectedItem = null;
            CurrentSearch = null;
            MainPanel.ClearPanel();
        }

        internal override void PopulateScrollSelect() {
            //ORDER RESULTS BASED ON NAME
            if (CS_GlobalData.GlobalDataInstance.SubRaceListData.SubRacesJSON.SubRaceData.Count > 0) {
                // OrderBy gives an alphabetical, stable row order, and OnGetItemByIndex maps row
                // indexes straight into this list.
                TempList = CS_GlobalData.GlobalDataInstance.SubRaceListData.SubRacesJSON.SubRaceData.OrderBy(_Order => _Order.Name).ToList();
            } else {
                // With no sub-races, a single placeholder entry named "NOTHING FOUND" is listed so
                // the view still has a row; selecting it passes that placeholder to the detail
                // panel.
                TempList = new List<Data.DS_SubRacesJSON.DS_SubRaceData> {
                    new Data.DS_SubRacesJSON.DS_SubRaceData {Name = "NOTHING FOUND"}
                };
            }

            //DISPLAY RESULTS
            var _ItemIndex = 0;
            CompendiumEditorController.ScrollListView.enabled = true;
            // The first call registers the row callback and count through InitListView. Later
            // calls point the existing view's callback back at this editor, resize it and redraw
            // the visible rows so they show the new TempList contents. ListViewAssigned is set at
            // the end so that later calls take the second branch.
            if (!ListViewAssigned) {
                CompendiumEditorController.ScrollListView.InitListView(TempList.Count, onGetItemByIndexFunction);
            } else {
                CompendiumEditorController.ScrollListView.mOnGetItemByIndex = onGetItemByIndexFunction;
                CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            }

            if (TempList != null && TempList.Count > 0) {
                // Scrolls to the top row and selects it, so the detail panel opens on the first
                // sub-race in name order.
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(_ItemIndex);
                PeformSearch(TempList[0].Name);
            }else {
                ClearDisplay();
            }

            ListViewAssigned = true;
        }
        /// <summary>
        /// Rebuilds TempList for the search text and stores it in CurrentSearch for RefreshSearch.
        /// Null or empty text lists everything; otherwise only sub-races whose Name passes
        /// ContainsIgnoreCase are listed. Both cases sort by Name and fall back to the "NOTHING
        /// FOUND" placeholder, so an input with no match shows one placeholder row and puts the
        /// placeholder in the panel.
        /// </summary>
        internal override void IncrementSearch(string _InputSearch) {
            //PERFORM SEARCH
            CurrentSearch = _InputSearch;
            if (string.IsNullOrEmpty(_InputSearch)){
                if (CS_GlobalData.GlobalDataInstance.SubRaceListData.SubRacesJSON.SubRaceData.Count > 0) {
                    TempList = CS_GlobalData.GlobalDataInstance.SubRaceListData.SubRacesJSON.SubRaceData.OrderBy(_Order => _Order.Name).ToList();
                } else {
                    TempList = new List<Data.DS_SubRacesJSON.DS_SubRaceData> {
                        new Data.DS_SubRacesJSON.DS_SubRaceData {Name = "NOTHING FOUND"}
                    };
                }
            }else {
                // Counting the matches decides between the filtered list and the placeholder, and
                // the same predicate is then applied again to build the list.
                if (CS_GlobalData.GlobalDataInstance.SubRaceListData.SubRacesJSON.SubRaceData.Count(_SubRace => _SubRace.Name.ContainsIgnoreCase(_InputSearch)) > 0) {
                    TempList = CS_GlobalData.GlobalDataInstance.SubRaceListData.SubRacesJSON.SubRaceData.Where(_SubRace => _SubRace.Name.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Name).ToList();
                } else {
                    TempList = new List<Data.DS_SubRacesJSON.DS_SubRaceData> {
                        new Data.DS_SubRacesJSON.DS_SubRaceData {Name = "NOTHING FOUND"}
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
                PeformSearch(TempList[0].Name);
            }else {
                ClearDisplay();
            }
        }
        /// <summary>
        /// Selects the first TempList entry whose Name equals the string exactly, so when names
        /// repeat, only the earliest in sorted order can be reached this way. A name missing from
        /// TempList leaves the selection null, which clears the display, and the returned index is
        /// then -1.
        /// </summary>
        internal override int PeformSearch(string _SearchString) {
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);

            PopulateDataDisplay();

            return TempList.IndexOf(CurrentlySelectedItem);
        }
        internal override void RefreshSearch(string _GotoRecord) {
            // The record name is captured before IncrementSearch runs, because IncrementSearch
            // reselects the first row and would otherwise overwrite CurrentlySelectedItem. With no
            // argument the current selection is kept: after "Hill Dwarf" is edited, the list is
            // rebuilt and "Hill Dwarf" is selected again if it still matches the search.
            var _RecordToUse = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Name : _GotoRecord;

            //MAKE SURE OUR LIST ITEM GETS UPDATED
            IncrementSearch(CurrentSearch);

            // If the record is no longer in TempList, PeformSearch leaves nothing selected, and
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
            if (!MainPanel) MainPanel = Instantiate(MainPanelPrefab, transform).GetComponent<CS_SubRaceDetailPanel>();
            MainPanel.MainEditorWindow = this;
            MainPanel.gameObject.SetActive(true);
            MainPanel.PopulatePanel(CurrentlySelectedItem);
        }

        /// <summary>
        /// Selects the first listed entry; if TempList is null or empty, the search field gets
        /// focus instead. The input argument is not read.
        /// </summary>
        internal override void CheckForCR(string _InputSearch) {
            if(TempList != null && TempList.Count > 0) {
                PeformSearch(TempList[0].Name);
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
            // The choice applies only to the entries in the current TempList, so an active search
            // narrows which flags change.
            var _SelectDescriptorPopUp = new ModalPanelDetails("", "Do you want to select or deselect all sub-races?");
            _SelectDescriptorPopUp.Button1Details = new EventButtonDetails("Cancel", delegate {});
            _SelectDescriptorPopUp.Button2Details = new EventButtonDetails("Deselect All", delegate {
                foreach (var _Descriptor in TempList) {
                    // Indexer assignment adds names that are missing, unlike the row checkbox,
                    // which only updates names already present.
                    ActiveItems[_Descriptor.Name] = false;
                }

                // Redraws the visible rows so their checkboxes pick up the new ActiveItems values.
                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });
            _SelectDescriptorPopUp.Button3Details = new EventButtonDetails("Select All", delegate {
                foreach (var _Descriptor in TempList) {
                    ActiveItems[_Descriptor.Name] = true;
                }

                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });

            DialogController.AskQuestion(_SelectDescriptorPopUp, true);
        }

        /// <summary>
        /// Row factory that the scroll view calls for each index it needs to show; indexes out of
        /// range and null entries produce no row. Items come from pooled templates, so Init runs
        /// once per item, guarded by IsInitHandlerCalled, while the label, index and callbacks are
        /// set again on every call.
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

            // The delegate captures this row's entry, so a click selects it by name through
            // PeformSearch.
            UnityAction _PeformSearchFromListing = delegate {
                PeformSearch(_ItemData.Name);
            };
            if (MultiSelect) {
                // Toggling the checkbox also selects the row, and the flag is stored only when the
                // name is already a key in ActiveItems.
                UnityAction<bool> _AdditionFromList = delegate(bool x) {
                    PeformSearch(_ItemData.Name);

                    if (ActiveItems.ContainsKey(_ItemData.Name)) {
                        ActiveItems[_ItemData.Name] = x;
                    }
                };

                // A name without a key in ActiveItems shows as unchecked.
                _ListItemScript.SetItemData(_ItemData.Name, _Index, _PeformSearchFromListing, _AdditionFromList, ActiveItems.ContainsKey(_ItemData.Name) ? ActiveItems[_ItemData.Name] : false);
            } else {
                _ListItemScript.SetItemData(_ItemData.Name, _Index, _PeformSearchFromListing);
            }

            return _Item;
        }
    }
}
