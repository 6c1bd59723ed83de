/*
 * Runs the theme editor's list and detail view. It copies the RollsSpecial entries from the global
 * rules-reference data into a name-sorted working list and hands that list to the shared
 * LoopListView2 scroll view through an item callback. The chosen entry is shown in a
 * CS_ThemesDetailPanel created from the SpecialRollsPanelPrefab. Searching rebuilds the working
 * list and reselects its first entry, and clicking a row selects by name. PopulateScrollSelect has
 * to run before the search methods because they all read TempList, and an optional multi-select
 * mode keeps per-name toggle state in ActiveItems.
 */
using System.Collections.Generic;
using System.Linq;


using static SellaTro.CS_DialogModule;

using SellaTro.Data;


using SuperScrollView;


using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    public class CS_CompendiumRulesEditorSpecialRolls : BC_CompendiumDataPanel
    {
        #region FIELDS - PUBLIC
        #endregion

        #region FIELDS - SERIALISED
        [Header("Main Fields")]
        [SerializeField]
        private GameObject SpecialRollsPanelPrefab = null;
        #endregion

        #region FIELDS - HIDDEN
        /// <summary>
        /// Created lazily from SpecialRollsPanelPrefab on the first selection and reused
        /// afterwards; ClearDisplay calls into it directly, so it must exist before any clear.
        /// </summary>
        private CS_SpecialRollsDetailPanel SpecialRollsPanel = null;
        /// <summary>
        /// Entry currently shown in the detail panel; only PeformSearch sets it, and ClearDisplay
        /// resets it to null.
        /// </summary>
        private DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup CurrentlySelectedItem = null;
        /// <summary>
        /// Toggle state keyed by rule name, used only in multi-select mode; row toggles update
        /// existing keys, while Select All and Deselect All write a key for every entry in
        /// TempList.
        /// </summary>
        internal Dictionary<string, bool> ActiveItems = null;
        /// <summary>
        /// Name-sorted working list that the scroll view indexes into; after PopulateScrollSelect
        /// or IncrementSearch it holds at least one entry, a placeholder named "NOTHING FOUND" when
        /// nothing qualifies.
        /// </summary>
        private List<DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup> TempList = null;
        #endregion

        #region FIELDS - AUTOMATIC
        /// <summary>
        /// Picks the row prefab and whether rows carry a toggle in OnGetItemByIndex.
        /// </summary>
        internal bool MultiSelect = false;
        FilterType CurrentFilter = FilterType.Name;
        #endregion


        private enum FilterType
        {
            Name,
        }

        #region BASE METHODS
        /// <summary>
        /// Sets this editor's header texts and hides the controller's filter button.
        /// </summary>
        protected override void SetWhatToDisplayForPanel()
        {
            EditorTitle.SetText("Special Rolls Editor");
            EditorDescription.SetText("This is where you create, change and remove your special roll rules");
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Also nulls CurrentSearch, so a later RefreshSearch rebuilds the full unfiltered list.
        /// </summary>
        protected override void ClearDisplay()
        {
            CurrentlySelectedItem = null;
            CurrentSearch = null;
            SpecialRollsPanel.ClearPanel();
        }
        #endregion

        #region SCROLLVIEW METHODS
        /// <summary>
        /// Full rebuild sorted by Name; for example, rules "Stealth" and "Attack" become "Attack",
        /// "Stealth", and an empty source gives the single placeholder entry.
        /// </summary>
        internal override void PopulateScrollSelect()
        {
            //sort original list & set to temp list
            if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial.Count > 0)
                TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial.OrderBy(_Order => _Order.Name).ToList();
            else
                TempList = new List<DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup>() { new DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup() { Name = "NOTHING FOUND" } };

            int InitItemIndex = 0;
            if (CompendiumEditorController.ScrollListView.enabled == false)
                CompendiumEditorController.ScrollListView.enabled = true;

            // 2. check if assigned, if not create, otherwise refresh panel
            if (!ListViewAssigned)
                CompendiumEditorController.ScrollListView.InitListView(TempList.Count, onGetItemByIndexFunction);
            else
            {
                // The view was initialised by an earlier call, so only the callback and item count
                // are swapped in, without resetting the scroll position.
                CompendiumEditorController.ScrollListView.mOnGetItemByIndex = onGetItemByIndexFunction;
                CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            }

            // 3. display the first item
            if (TempList != null && TempList.Count > 0)
            {
                // Scrolls to the top and selects the first entry, which is the placeholder when
                // the source is empty.
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(InitItemIndex, 0);
                PeformSearch(TempList[0].Name);
            }
            else
            {
                ClearDisplay();
            }

            // Makes later calls take the refresh branch instead of calling InitListView again.
            ListViewAssigned = true;
        }

        /// <summary>
        /// Filters the source rules by Name against the input and reselects the first match; a null
        /// or empty input restores the full sorted list, and the input is kept in CurrentSearch so
        /// RefreshSearch can repeat it.
        /// </summary>
        internal override void IncrementSearch(string _InputSearch)
        {
            // 0. search for that item
            CurrentSearch = _InputSearch;
            if (string.IsNullOrEmpty(_InputSearch))
            {
                if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial.Count > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial.OrderBy(_Order => _Order.Name).ToList();
                else
                    TempList = new List<DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup>() { new DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup() { Name = "NOTHING FOUND" } };
            }
            else
            {
                // The same filter runs twice, once to test for any match and once to build the
                // sorted list; with no match the placeholder entry is used.
                if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial.Where(_Rule => _Rule.Name.ContainsIgnoreCase(_InputSearch)).Count() > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial
                        .Where(_Rule => _Rule.Name.ContainsIgnoreCase(_InputSearch))
                        .OrderBy(_Order => _Order.Name).ToList();
                else
                    TempList = new List<DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup>() { new DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup() { Name = "NOTHING FOUND" } };
            }

            // 1. refresh the list (displays what is actually in the list)
            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            // Rows already on screen are rebound through OnGetItemByIndex to the new TempList
            // contents.
            CompendiumEditorController.ScrollListView.RefreshAllShownItem();

            // 2. display the first item
            if (TempList != null && TempList.Count > 0)
            {
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Name);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Selects the first TempList entry whose Name equals the string exactly and shows it,
        /// returning the index IndexOf gives; a name outside the current filter selects null and
        /// clears the display.
        /// </summary>
        internal override int PeformSearch(string _SearchString)
        {
            // perform search
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
            // now set the child panels
            PopulateDataDisplay();
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        internal override void RefreshSearch(string _GotoRecord)
        {
            // The name is captured before IncrementSearch reselects the first entry; with
            // "Stealth" selected and search "st", the refresh ends on "Stealth" rather than on
            // whatever sorts first.
            string RefreshRecord = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Name : _GotoRecord;

            // If the captured name has dropped out of the filtered list, the next PeformSearch
            // finds nothing and ClearDisplay also wipes CurrentSearch.
            IncrementSearch(CurrentSearch);
            if (!string.IsNullOrEmpty(RefreshRecord))
                PeformSearch(RefreshRecord);
        }
        #endregion

        #region DATA DISPLAY METHODS
        /// <summary>
        /// Shows the selection, or clears the panel when PeformSearch found no match.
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
        /// Instantiates under this object's transform only once, then reuses the panel, giving it a
        /// back reference to this editor before filling it.
        /// </summary>
        private void PopulateItemDetails()
        {
            // General/Details
            if (SpecialRollsPanel == null)
                SpecialRollsPanel = Instantiate(SpecialRollsPanelPrefab, transform).GetComponent<CS_SpecialRollsDetailPanel>();
            SpecialRollsPanel.MainEditorWindow = this;
            SpecialRollsPanel.gameObject.SetActive(true);
            SpecialRollsPanel.PopulatePanel(CurrentlySelectedItem);
        }
        #endregion

        #region UI COMMAND METHODS
        /// <summary>
        /// Pressing return selects the first listed entry; the else branch puts focus back on the
        /// search input.
        /// </summary>
        internal override void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else
                CompendiumEditorController.SearchInput.ActivateInputField();
        }

        /// <summary>
        /// CurrentFilter is only ever assigned Name, so the first branch runs, clearing the search
        /// text and setting the CR placeholder.
        /// </summary>
        internal override void ChangeFilter()
        {
            // change the placeholder
            // set the type fo filter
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
        /// Opens a three-button dialog; the select and deselect choices write a value for every
        /// name in the current filtered TempList, including the placeholder when it is shown, then
        /// redraw the visible rows.
        /// </summary>
        internal override void SelectAllItemsInView()
        {
            ModalPanelDetails details = new ModalPanelDetails("", "Do you want to select or deselect all spells for this level?");
            details.Button1Details = new EventButtonDetails("Cancel", delegate { });
            details.Button2Details = new EventButtonDetails("Deselect All", delegate
            {
                foreach (var item in TempList)
                {
                    ActiveItems[item.Name] = false;
                }
                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });
            details.Button3Details = new EventButtonDetails("Select All", delegate
            {
                foreach (var item in TempList)
                {
                    ActiveItems[item.Name] = true;
                }
                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });

            DialogController.AskQuestion(details);
        }
        #endregion

        /// <summary>
        /// Row callback for the scroll view: returns null outside TempList's range or for a null
        /// entry, and otherwise binds a pooled row to the entry at that index.
        /// </summary>
        protected override LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index)
        {
            if (_Index < 0 || _Index >= TempList.Count)
                return null;

            DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup _ItemData = TempList[_Index];
            if (_ItemData == null)
                return null;
            LoopListViewItem2 item;
            // the prefab name is passed when you create the ListView, see the Item Prefab Source of the LoopListView2 component.
            if (MultiSelect)
                item = _ListView.NewListViewItem("ListItemWithBool");
            else
                item = _ListView.NewListViewItem("ListItem");
            CS_ListItem itemScript = item.GetComponent<CS_ListItem>();

            // if it is a new created object, we should call this.
            if (item.IsInitHandlerCalled == false)
            {
                // Pooled rows are reused for different indices, so Init runs only the first time
                // an object is handed out.
                item.IsInitHandlerCalled = true;
                itemScript.Init(false);
            }

            // Captures the entry itself, so a click selects by its name even after rows are
            // recycled.
            UnityAction ClickFunction = delegate {
                PeformSearch(_ItemData.Name);
            };
            if (MultiSelect)
            {
                // Selects the row's rule, then stores the toggle value only if ActiveItems already
                // has that name, so unknown names are never added here.
                UnityAction<bool> ToggleFunction = delegate (bool x) {
                    PeformSearch(_ItemData.Name);
                    if (ActiveItems.ContainsKey(_ItemData.Name))
                        ActiveItems[_ItemData.Name] = x;
                };
                // The initial toggle state comes from ActiveItems and is false when the name has
                // no key.
                itemScript.SetItemData(_ItemData.Name, _Index, ClickFunction, ToggleFunction, ActiveItems.ContainsKey(_ItemData.Name) ? ActiveItems[_ItemData.Name] : false);
            }
            else
                itemScript.SetItemData(_ItemData.Name, _Index, ClickFunction);
            return item;
        }

    }
}
