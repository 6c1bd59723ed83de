/*
 * Backs the theme editor screen with a name-sorted working copy of the RollsSpecial list from the
 * global rules-reference data. It feeds that copy to the shared LoopListView2 scroll view through
 * an item callback and shows the selected entry in a CS_ThemesDetailPanel instantiated from a
 * prefab. Typing a search rebuilds the copy and selects its first entry, and clicking a row
 * selects by name. PopulateScrollSelect must run first because every other method reads TempList,
 * and multi-select mode keeps per-name toggles in ActiveItems.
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
    public class CS_CompendiumRulesEditorThemes : BC_CompendiumDataPanel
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
        /// Instantiated from SpecialRollsPanelPrefab when the first entry is selected and kept
        /// afterwards; ClearDisplay dereferences it, so it must exist before any clear.
        /// </summary>
        private CS_ThemesDetailPanel SpecialRollsPanel = null;
        /// <summary>
        /// Entry displayed in the theme panel; assigned in PeformSearch and reset to null in
        /// ClearDisplay.
        /// </summary>
        private DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup CurrentlySelectedItem = null;
        /// <summary>
        /// Per-name toggle state for multi-select mode; row toggles change only names already
        /// present, while the dialog in SelectAllItemsInView writes every name in TempList.
        /// </summary>
        internal Dictionary<string, bool> ActiveItems = null;
        /// <summary>
        /// Working list indexed by the scroll view; the rebuild methods never leave it empty, using
        /// a single "NOTHING FOUND" entry when the source or the filter yields nothing.
        /// </summary>
        private List<DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup> TempList = null;
        #endregion

        #region FIELDS - AUTOMATIC
        /// <summary>
        /// Switches rows between the plain prefab and the prefab with a toggle.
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
        /// Writes the theme editor's title and description and hides the shared filter button.
        /// </summary>
        protected override void SetWhatToDisplayForPanel()
        {
            EditorTitle.SetText("Theme Editor");
            EditorDescription.SetText("This is where you create, activate change and remove your themes");
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clearing CurrentSearch here means the next RefreshSearch shows the unfiltered list.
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
        /// Rebuilds from the full source ordered by Name; for example, "Night" and "Day" are listed
        /// as "Day", "Night".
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
                // On later calls the existing view keeps its setup; only the item callback and
                // count change, and the scroll position is not reset.
                CompendiumEditorController.ScrollListView.mOnGetItemByIndex = onGetItemByIndexFunction;
                CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            }

            // 3. display the first item
            if (TempList != null && TempList.Count > 0)
            {
                // Jumps to the top and shows the first entry, or the placeholder if the source was
                // empty.
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(InitItemIndex, 0);
                PeformSearch(TempList[0].Name);
            }
            else
            {
                ClearDisplay();
            }

            // Marks the view initialised so InitListView is not called a second time.
            ListViewAssigned = true;
        }

        /// <summary>
        /// Rebuilds TempList from the entries whose Name passes ContainsIgnoreCase with the input,
        /// sorted by Name, then selects the first; an empty or null input gives the whole list, and
        /// the input is saved for RefreshSearch.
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
                // Filtering happens twice, once to check for any match and once to build the list;
                // no match yields the placeholder entry.
                if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial.Where(_Rule => _Rule.Name.ContainsIgnoreCase(_InputSearch)).Count() > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial
                        .Where(_Rule => _Rule.Name.ContainsIgnoreCase(_InputSearch))
                        .OrderBy(_Order => _Order.Name).ToList();
                else
                    TempList = new List<DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup>() { new DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup() { Name = "NOTHING FOUND" } };
            }

            // 1. refresh the list (displays what is actually in the list)
            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            // Rebinds the visible rows to the rebuilt list through OnGetItemByIndex.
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
        /// Finds the first entry whose Name matches exactly, case included, shows it and returns
        /// IndexOf's result; a name outside TempList leaves nothing selected and clears the panel.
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
            // Remembers the target before IncrementSearch moves the selection to the first entry;
            // with "Night" selected under search "n", the refresh ends on "Night" again.
            string RefreshRecord = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Name : _GotoRecord;

            // A remembered name that no longer passes the filter is not found, and the resulting
            // ClearDisplay resets CurrentSearch too.
            IncrementSearch(CurrentSearch);
            if (!string.IsNullOrEmpty(RefreshRecord))
                PeformSearch(RefreshRecord);
        }
        #endregion

        #region DATA DISPLAY METHODS
        /// <summary>
        /// Falls back to ClearDisplay when PeformSearch matched nothing.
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
        /// Creates the panel as a child of this object on first use, then points it back at this
        /// editor and fills it with the selection.
        /// </summary>
        private void PopulateItemDetails()
        {
            // General/Details
            if (SpecialRollsPanel == null)
                SpecialRollsPanel = Instantiate(SpecialRollsPanelPrefab, transform).GetComponent<CS_ThemesDetailPanel>();
            SpecialRollsPanel.MainEditorWindow = this;
            SpecialRollsPanel.gameObject.SetActive(true);
            SpecialRollsPanel.PopulatePanel(CurrentlySelectedItem);
        }
        #endregion

        #region UI COMMAND METHODS
        /// <summary>
        /// Return key picks the first entry in TempList; otherwise the search field regains focus.
        /// </summary>
        internal override void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else
                CompendiumEditorController.SearchInput.ActivateInputField();
        }

        /// <summary>
        /// The first branch always runs because CurrentFilter is never set to another value; it
        /// empties the search text and shows the CR placeholder.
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
        /// The dialog's select and deselect buttons set the flag for every name currently in
        /// TempList, the placeholder included when shown, then refresh the rows on screen.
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
        /// Supplies the row for an index: null when the index is out of range or the entry is null,
        /// otherwise a pooled row bound to that entry.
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
                // Rows come from a pool and are rebound to other indices, so the one-time Init
                // runs only for a newly created object.
                item.IsInitHandlerCalled = true;
                itemScript.Init(false);
            }

            // The delegate holds the entry, not the index, so it still selects the right name
            // after recycling.
            UnityAction ClickFunction = delegate {
                PeformSearch(_ItemData.Name);
            };
            if (MultiSelect)
            {
                // Selects this entry first, then records the new toggle value only when its name
                // is already a key in ActiveItems.
                UnityAction<bool> ToggleFunction = delegate (bool x) {
                    PeformSearch(_ItemData.Name);
                    if (ActiveItems.ContainsKey(_ItemData.Name))
                        ActiveItems[_ItemData.Name] = x;
                };
                // Missing names start with the toggle off.
                itemScript.SetItemData(_ItemData.Name, _Index, ClickFunction, ToggleFunction, ActiveItems.ContainsKey(_ItemData.Name) ? ActiveItems[_ItemData.Name] : false);
            }
            else
                itemScript.SetItemData(_ItemData.Name, _Index, ClickFunction);
            return item;
        }

    }
}
