/*
 * Drives the sub class page of the compendium editor: a working copy of the global sub class list,
 * sorted by SubClassName, is fed row by row to the controller's ScrollListView, and the chosen
 * entry is shown in a detail panel created on first use. PopulateScrollSelect and IncrementSearch
 * rebuild TempList and then select its first row through PeformSearch, which looks up an entry by
 * exact SubClassName and hands it to PopulateDataDisplay. Searching tests SubClassName, ClassName
 * and SubClassType, while selection and the ActiveItems tick states are keyed by SubClassName
 * alone. Each row label shows class and type above the sub class name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using SuperScrollView;
using static SellaTro.Data.DS_SubClassesJSON;

namespace SellaTro
{
    public class CS_CompendiumDataEditorSubClasses : BC_CompendiumDataPanel
    {
        /// <summary>
        /// Prefab for the detail panel; PopulateItemDetails instantiates it once under this object
        /// and reuses that instance for every later selection.
        /// </summary>
        [Header("Main Fields")]
        [SerializeField]
        private GameObject SubClassPanelPrefab = null;

        /// <summary>
        /// The currently selected sub class
        /// </summary>
        private DS_SubClassData CurrentlySelectedItem;

        /// <summary>
        /// The SubClass detail panel
        /// </summary>
        private CS_SubClassDetailPanel SubClassPanel = null;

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
            EditorTitle.SetText("Sub Class Editor");
            EditorDescription.SetText("This is where you create, change and remove your game set sub classes");
            // Hides the filter switch; FilterType here offers only Name.
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clear the Display
        /// </summary>
        protected override void ClearDisplay()
        {
            // Drops both the selection and the remembered search text, so a later RefreshSearch
            // rebuilds the unfiltered list. Expects SubClassPanel to have been created already by
            // PopulateItemDetails.
            CurrentlySelectedItem = null;
            CurrentSearch = null;
            SubClassPanel.ClearPanel();
        }

        /// <summary>
        /// A temp list
        /// </summary>
        private List<DS_SubClassData> TempList = null;

        /// <summary>
        /// Whether the list allows selecting multiple items
        /// </summary>
        internal bool MultiSelect = false;

        /// <summary>
        /// Populate the list scroll view
        /// </summary>
        internal override void PopulateScrollSelect()
        {
            // An empty list becomes one placeholder row named NOTHING FOUND; otherwise entries are
            // sorted by SubClassName, e.g. School of Illusion, Path of the Berserker, Circle of
            // the Land become Circle of the Land, Path of the Berserker, School of Illusion.
            if (CS_GlobalData.GlobalDataInstance.SubClassListData.SubClassesJSON.SubClassData.Count > 0)
                TempList = CS_GlobalData.GlobalDataInstance.SubClassListData.SubClassesJSON.SubClassData.OrderBy(_Order => _Order.SubClassName).ToList();
            else
                TempList = new List<DS_SubClassData> { new DS_SubClassData { SubClassName = "NOTHING FOUND" } };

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
                // Scrolls to the top row and selects it, so the detail panel shows the first entry
                // after every rebuild; with the placeholder row this selects the NOTHING FOUND
                // entry.
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(SelectedRecord, 0);         
                PeformSearch(TempList[0].SubClassName);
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
                if (CS_GlobalData.GlobalDataInstance.SubClassListData.SubClassesJSON.SubClassData.Count > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.SubClassListData.SubClassesJSON.SubClassData.OrderBy(_Order => _Order.SubClassName).ToList();
                else
                    TempList = new List<DS_SubClassData> { new DS_SubClassData { SubClassName = "NOTHING FOUND" } };
            }
            else
            {
                // An entry is kept when ContainsIgnoreCase holds for any of its three fields; with
                // no match the placeholder row is shown, and kept entries are still sorted by
                // SubClassName rather than grouped by class.
                if (CS_GlobalData.GlobalDataInstance.SubClassListData.SubClassesJSON.SubClassData.Count(_Subclass => _Subclass.SubClassName.ContainsIgnoreCase(_InputSearch) || _Subclass.ClassName.ContainsIgnoreCase(_InputSearch) || _Subclass.SubClassType.ContainsIgnoreCase(_InputSearch)) > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.SubClassListData.SubClassesJSON.SubClassData.Where(_Subclass => _Subclass.SubClassName.ContainsIgnoreCase(_InputSearch) || _Subclass.ClassName.ContainsIgnoreCase(_InputSearch) || _Subclass.SubClassType.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.SubClassName).ToList();
                else
                    TempList = new List<DS_SubClassData> { new DS_SubClassData { SubClassName = "NOTHING FOUND" } };
            }

            // Call the Refresh Function
            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);

            // Stop it Jumping
            CompendiumEditorController.ScrollListView.RefreshAllShownItem();

            if (TempList != null && TempList.Count > 0)
            {
                // Every keystroke resets the scroll position and the selection to the first match;
                // RefreshSearch reselects a different entry afterwards when needed.
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].SubClassName);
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
            // Matches on the exact SubClassName and takes the first hit, so two classes' sub
            // classes with the same name resolve to the earlier one in sorted order. A name not in
            // TempList leaves the selection null, which clears the display, and the return value
            // is then -1; otherwise it is the row index.
            CurrentlySelectedItem = TempList.Find(x => x.SubClassName == _SearchString);
            PopulateDataDisplay();
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        /// <summary>
        /// Refresh the Search
        /// </summary>
        /// <param name="_GotoRecord"></param>
        internal override void RefreshSearch(string _GotoRecord)
        {
            // The target name is captured before IncrementSearch reselects the first row; with no
            // argument this uses the selected sub class, if any.
            var SelectRecord = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.SubClassName : _GotoRecord;
            // If the remembered entry no longer matches the replayed search, PeformSearch finds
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
            if (SubClassPanel == null)
                SubClassPanel = Instantiate(SubClassPanelPrefab, transform).GetComponent<CS_SubClassDetailPanel>();

            SubClassPanel.MainEditorWindow = this;
            SubClassPanel.gameObject.SetActive(true);
            SubClassPanel.PopulatePanel(CurrentlySelectedItem, true, true, true);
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
                PeformSearch(TempList[0].SubClassName);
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
            // The dialog changes ActiveItems only for the rows in TempList, that is the entries
            // matching the current search; entries sharing a SubClassName share one state; Cancel
            // does nothing.
            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", "Do you want to select or deselect all spells for this level?");
            _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails("Deselect All", () =>
            {
                foreach (DS_SubClassData SubClassData in TempList)
                {
                    // The indexer adds a missing name as a new key, unlike the row tick handler,
                    // which only updates names already present.
                    ActiveItems[SubClassData.SubClassName] = false;
                }
                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });
            _ModalPanelDetails.Button3Details = new EventButtonDetails("Select All", () =>
            {
                foreach (DS_SubClassData SubClassData in TempList)
                {
                    ActiveItems[SubClassData.SubClassName] = true;
                }
                // Redraws the visible rows so their ticks show the new states.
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

            DS_SubClassData _ItemData = TempList[_Index];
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
                // Selects by SubClassName, not by the composite label shown on the row.
                PeformSearch(_ItemData.SubClassName);
            };

            // For ClassName Wizard, SubClassType Arcane Tradition and SubClassName School of
            // Evocation the label is "<size=12>Wizard | Arcane Tradition<br></size><size=18>School
            // of Evocation</size>": a small class and type line over a larger name.
            if (!MultiSelect)
                ItemScript.SetItemData(string.Format("<size=12>{0} | {1}<br></size><size=18>{2}</size>", _ItemData.ClassName, _ItemData.SubClassType, _ItemData.SubClassName), _Index, SearchAction);
            else
            {
                // Do Boolean Stuff
                UnityAction<bool> ChangeActive = x =>
                {
                    // Ticking a row also selects that entry; the new state is stored only for
                    // names ActiveItems already holds, so a tick on an untracked entry is not
                    // recorded.
                    PeformSearch(_ItemData.SubClassName);
                    if (ActiveItems.ContainsKey(_ItemData.SubClassName))
                        ActiveItems[_ItemData.SubClassName] = x;
                };
                // Same label as the single-select row; an entry with no key in ActiveItems is
                // shown unticked.
                ItemScript.SetItemData(string.Format("<size=12>{0} | {1}<br></size><size=18>{2}</size>", _ItemData.ClassName, _ItemData.SubClassType, _ItemData.SubClassName), _Index, SearchAction, ChangeActive, ActiveItems.ContainsKey(_ItemData.SubClassName) ? ActiveItems[_ItemData.SubClassName] : false);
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
