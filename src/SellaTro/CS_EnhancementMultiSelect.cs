/*
 * Runs a modal picker for enhancements, limited to those listed for one class at one level that
 * also match an enhancement type and an optional race and sub-race. OpenBuilder stores the filters
 * and the caller's buttons, seeds the checked-state dictionary in multi-select mode, builds the
 * filtered TempList and opens the dialog, then closes it again with a notice when nothing
 * qualifies. Typing in the search box rebuilds TempList with the same filters plus a name test.
 * The scroll view pulls its rows from TempList through OnGetItemByIndex, so its item count must
 * follow every change to TempList. Clicking a row selects it for the detail panel, and toggling a
 * row in multi-select mode also records it in ActiveItems; any shown button builds a result list
 * from that state, hands it to its action and closes.
 */
using static SellaTro.Data.DS_ClassEnhancementsJSON;
using static SellaTro.Data.DS_EnhancementsJSON;
using SellaTro.UI;
using SuperScrollView;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
namespace SellaTro
{
	// Allow for selecting one or more Enhancements
    public class CS_EnhancementMultiSelect : BC_BuilderDialog<DS_EnhancementsData>
    {
		/// <summary>
		/// Caller-supplied header and up to four button definitions; each button's action receives
		/// the list built by BuildReturnValue.
		/// </summary>
		private ModalPanelDetails<UnityAction<List<DS_EnhancementsData>>> ThisDialog;

        /// <summary>
        /// Rebuilt on every button press, and empty when nothing is selected or checked.
        /// </summary>
        private List<DS_EnhancementsData> ReturnList;
        /// <summary>
        /// Names the caller treats as already chosen; used only to pre-check items in multi-select
        /// mode.
        /// </summary>
        private List<string> OriginalList;

        private bool MultiSelect = false;
        /// <summary>
        /// Maps every enhancement name in the global data to its checked state, not just the
        /// filtered ones, so checks survive search filtering and preselected names outside the
        /// current filter are still returned. Stays unset in single-select mode.
        /// </summary>
        private Dictionary<string, bool> ActiveItems;

        private string FilterClass;
        private int FilterLevel;
        private string FilterRace;
        private string FilterSubRace;
        /// <summary>
        /// Always compared for equality in the filters, so the default None admits only
        /// enhancements whose type is None.
        /// </summary>
        private CS_GlobalCollections.ENUM_EnhancementType FilterType = CS_GlobalCollections.ENUM_EnhancementType.None;

        #region Unity Setup
        /// <summary>
        /// Row prefab without a toggle, swapped in for single-select use.
        /// </summary>
        [SerializeField] private GameObject ScrollListViewItemPrefabNoBool = null;

        [Header("Main Fields")]
        [SerializeField] private CS_EnhancementDetailPanel EnhancementPanel = null;
        #endregion
        #region Class Variables

        /// <summary>
        /// The level entry for FilterClass and FilterLevel found by PopulateScrollSelect; the names
        /// in its EnhancementDetails decide which enhancements can appear. IncrementSearch reads it
        /// without a null check, so PopulateScrollSelect has to run before any search.
        /// </summary>
        private DS_ClassEnhancementsByLevel ClassEnhancementsByLevel = null;
        #endregion
        #region Return Functions
        /// <summary>
        /// The order of steps matters here: ActiveItems must exist before PopulateScrollSelect
        /// builds rows that read it, and the list must be populated before the caller's preselected
        /// name can be looked up in it.
        /// </summary>
        public void OpenBuilder(ModalPanelDetails<UnityAction<List<DS_EnhancementsData>>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect, string _FilterClass,
            int _FilterLevel, string _FilterRace, string _FilterSubRace, CS_GlobalCollections.ENUM_EnhancementType _FilterType)
        {
            ThisDialog = _DialogDetail;
            OriginalList = _CurrentList;
            MultiSelect = _MultiSelect;
            FilterClass = _FilterClass;
            FilterLevel = _FilterLevel;
            FilterRace = _FilterRace;
            FilterSubRace = _FilterSubRace;
            FilterType = _FilterType;

            // In single-select mode the toggle-less prefab replaces ScrollListViewItemPrefab;
            // multi-select keeps the prefab already assigned.
            if (MultiSelect == false) { ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool; }

            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0;
            DialogAlpha = .90f;
            ClickToClose = false;

            // All four buttons start hidden and only those with details supplied are shown again
            // below, so the dialog can show anywhere from none to four buttons.
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            // Listeners are cleared before adding, so reusing the dialog does not also fire the
            // handler from an earlier opening.
            if (ThisDialog.Button1Details != null) { CloseButton.onClick.RemoveAllListeners(); CloseButton.onClick.AddListener(PressButton1); CloseButtonText.SetText(ThisDialog.Button1Details.ButtonTitle); CloseButton.gameObject.SetActive(true); }
            if (ThisDialog.Button2Details != null) { SelectButton.onClick.RemoveAllListeners(); SelectButton.onClick.AddListener(PressButton2); SelectButtonText.SetText(ThisDialog.Button2Details.ButtonTitle); SelectButton.gameObject.SetActive(true); }
            if (ThisDialog.Button3Details != null) { CancelAllButton.onClick.RemoveAllListeners(); CancelAllButton.onClick.AddListener(PressButton3); CancelAllButtonText.SetText(ThisDialog.Button3Details.ButtonTitle); CancelAllButton.gameObject.SetActive(true); }
            if (ThisDialog.Button4Details != null) { SaveAllButton.onClick.RemoveAllListeners(); SaveAllButton.onClick.AddListener(PressButton4); SaveAllButtonText.SetText(ThisDialog.Button4Details.ButtonTitle); SaveAllButton.gameObject.SetActive(true); }

            SearchInput.onValueChanged.AddListener(IncrementSearch);
            SearchInput.onEndEdit.AddListener(CheckForCR);

            // Must run before PopulateScrollSelect, since multi-select row setup reads
            // ActiveItems.
            InitSelecteditems(OriginalList);

            PopulateScrollSelect();
            // Overrides the first-row selection made during population; a name that is not in the
            // filtered list leaves nothing selected and hides the detail panel.
            if (string.IsNullOrEmpty(_CurrentlySelected) == false) { PeformSearch(_CurrentlySelected); }

            base.Open(false);

            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // The dialog is opened first and then closed again, after a notice, when the filters
            // matched nothing.
            if (TempList.Count == 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("No Enhancements Available", "There are no enhancements to select.", 0);
                Close();
            }
        }

        /// <summary>
        /// Each button handler builds the result from the current state, passes it to that button's
        /// action and only then closes the dialog.
        /// </summary>
        private void PressButton1()
        {
            BuildReturnValue();
            ThisDialog.Button1Details.Action(ReturnList);
            Close();
        }

        private void PressButton2()
        {
            BuildReturnValue();
            ThisDialog.Button2Details.Action(ReturnList);
            Close();
        }

        private void PressButton3()
        {
            BuildReturnValue();
            ThisDialog.Button3Details.Action(ReturnList);
            Close();
        }

        private void PressButton4()
        {
            BuildReturnValue();
            ThisDialog.Button4Details.Action(ReturnList);
            Close();
        }

        /// <summary>
        /// Seeds ActiveItems with every known enhancement unchecked, then checks the names in
        /// _CurrentList; names missing from the global data are ignored. Does nothing in
        /// single-select mode.
        /// </summary>
        private void InitSelecteditems(List<string> _CurrentList)
        {
            if (MultiSelect == false) { return; }

            if (ActiveItems == null)
            {
                ActiveItems = new Dictionary<string, bool>(CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.Count);
            }
            else { ActiveItems.Clear(); }

            // ToDictionary needs unique names in the enhancement data; a duplicate name makes it
            // throw an ArgumentException.
            ActiveItems = CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.ToDictionary(x => x.Name, x => false);

            if (_CurrentList != null) { for (int i = 0; i < _CurrentList.Count; i++) { if (ActiveItems.ContainsKey(_CurrentList[i])) { ActiveItems[_CurrentList[i]] = true; } } }
        }
        /// <summary>
        /// The result follows the order of the global enhancement data, not the sorted display
        /// order.
        /// </summary>
        private void BuildReturnValue() 
        {
            ReturnList = new List<DS_EnhancementsData>();

            // Checked items come from ActiveItems across all enhancements, so an item hidden by
            // the current search or filters still counts. For example, a preselected name that
            // fails the race filter is never shown but is still returned.
            if (MultiSelect)
            {
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.Count; i++)
                {
                    if (ActiveItems.ContainsKey(CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData[i].Name) &&
                        ActiveItems[CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData[i].Name] == true)
                    {
                        DS_EnhancementsData _Enhancement = CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData[i];
                        ReturnList.Add(_Enhancement);
                    }
                }
            }
            else
            {
                // Single-select returns at most one entry, the first global enhancement with the
                // selected name; with no selection the list stays empty.
                if (CurrentlySelectedItem != null)
                {
                    for (int i = 0; i < CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.Count; i++)
                    {
                        if (CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData[i].Name == CurrentlySelectedItem.Name)
                        {
                            ReturnList.Add(CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData[i]);
                            break;
                        }
                    }
                }
            }
        }
        #endregion
        #region Scroll View Populate
        private void PopulateScrollSelect()
        {
            //Gets the temporary values for this class and level
            ClassEnhancementsByLevel = null;
            foreach (DS_ClassEnhancementsData _ClassEnhancement in CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.ClassEnhancementsJSON.ClassEnhancementsData)
            {
                // Only the first class whose name matches is used, and within it the first level
                // entry that matches. If nothing matches, the field stays null and the list is empty.
                if (_ClassEnhancement.Name == FilterClass)
                {
                    foreach (DS_ClassEnhancementsByLevel _ClassByLevel in _ClassEnhancement.ClassEnhancements)
                    {
                        if (_ClassByLevel.Level == FilterLevel)
                        {
                            ClassEnhancementsByLevel = _ClassByLevel;
                            break;
                        }
                    }

                    break;
                }
            }

            // With no matching class and level entry the list is empty, which makes OpenBuilder
            // close the dialog.
            if (ClassEnhancementsByLevel == null)
            {
                TempList = new List<DS_EnhancementsData>();
            }
            else if (string.IsNullOrEmpty(FilterRace) == false && string.IsNullOrEmpty(FilterSubRace) == false)
            {
                TempList = CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.Where(_Enhancement =>
                                ClassEnhancementsByLevel.EnhancementDetails.Any(_ClassEnhancements =>
                                _ClassEnhancements.Name == _Enhancement.Name) &&
                                _Enhancement.RaceRequirements == FilterRace &&
                                _Enhancement.SubRaceRequirements == FilterSubRace &&
                                _Enhancement.EnhancementType == FilterType).ToList();
            }
            else if (string.IsNullOrEmpty(FilterRace) == false)
            {
                TempList = CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.Where(_Enhancement =>
                                ClassEnhancementsByLevel.EnhancementDetails.Any(_ClassEnhancements =>
                                _ClassEnhancements.Name == _Enhancement.Name) &&
                                _Enhancement.RaceRequirements == FilterRace &&
                                string.IsNullOrEmpty(_Enhancement.SubRaceRequirements) &&
                                _Enhancement.EnhancementType == FilterType).ToList();
            }
            else
            {
                TempList = CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.Where(_Enhancement =>
                                ClassEnhancementsByLevel.EnhancementDetails.Any(_ClassEnhancements =>
                                _ClassEnhancements.Name == _Enhancement.Name) &&
                                _Enhancement.EnhancementType == FilterType).ToList();
            }

            int _ScrollPosition = 0;
            ScrollListView.enabled = true;
            // Sizes the view to TempList.Count and registers OnGetItemByIndex to build rows as
            // they scroll into view.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);
            // Scrolls to the first row and selects it; an empty list hides the Select button even
            // when the caller defined it, and clears the detail panel.
            if (TempList != null && TempList.Count > 0) { ScrollListView.MovePanelToItemIndex(_ScrollPosition, 0); PeformSearch(TempList[0].Name); }
            else { SelectButton.gameObject.SetActive(false); ClearDisplay(); }
        }

        //Topmost function for incremental search
        public void IncrementSearch(string _InputSearch)
        {
            //Populate the list
            if (string.IsNullOrEmpty(_InputSearch))
            {
                // An empty search box restores the full filtered list through the same three race
                // branches as PopulateScrollSelect, reusing ClassEnhancementsByLevel from that
                // population.
                if (string.IsNullOrEmpty(FilterRace) == false && string.IsNullOrEmpty(FilterSubRace) == false)
                {
                    TempList = CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.Where(_Enhancement =>
                        ClassEnhancementsByLevel.EnhancementDetails.Any(_ClassEnhancements =>
                        _ClassEnhancements.Name == _Enhancement.Name) &&
                        _Enhancement.RaceRequirements == FilterRace &&
                        _Enhancement.SubRaceRequirements == FilterSubRace &&
                        _Enhancement.EnhancementType == FilterType).ToList();
                }
                else if (string.IsNullOrEmpty(FilterRace) == false)
                {
                    TempList = CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.Where(_Enhancement =>
                        ClassEnhancementsByLevel.EnhancementDetails.Any(_ClassEnhancements =>
                        _ClassEnhancements.Name == _Enhancement.Name) &&
                        _Enhancement.RaceRequirements == FilterRace &&
                        string.IsNullOrEmpty(_Enhancement.SubRaceRequirements) &&
                        _Enhancement.EnhancementType == FilterType).ToList();
                }
                else
                {
                    TempList = CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.Where(_Enhancement =>
                        ClassEnhancementsByLevel.EnhancementDetails.Any(_ClassEnhancements =>
                        _ClassEnhancements.Name == _Enhancement.Name) &&
                        _Enhancement.EnhancementType == FilterType).ToList();
                }
            }
            else
            {
                // Non-empty text adds a ContainsIgnoreCase test on the name to the same three
                // branches.
                if (string.IsNullOrEmpty(FilterRace) == false && string.IsNullOrEmpty(FilterSubRace) == false)
                {
                    TempList = CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.Where(_Enhancement =>
                        ClassEnhancementsByLevel.EnhancementDetails.Any(_ClassEnhancements =>
                        _ClassEnhancements.Name == _Enhancement.Name) &&
                        _Enhancement.RaceRequirements == FilterRace &&
                        _Enhancement.SubRaceRequirements == FilterSubRace &&
                        _Enhancement.EnhancementType == FilterType &&
                        _Enhancement.Name.ContainsIgnoreCase(_InputSearch)).ToList();
                }
                else if (string.IsNullOrEmpty(FilterRace) == false)
                {
                    TempList = CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.Where(_Enhancement =>
                        ClassEnhancementsByLevel.EnhancementDetails.Any(_ClassEnhancements =>
                        _ClassEnhancements.Name == _Enhancement.Name) &&
                        _Enhancement.RaceRequirements == FilterRace &&
                        string.IsNullOrEmpty(_Enhancement.SubRaceRequirements) &&
                        _Enhancement.EnhancementType == FilterType &&
                        _Enhancement.Name.ContainsIgnoreCase(_InputSearch)).ToList();
                }
                else
                {
                    TempList = CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.Where(_Enhancement =>
                        ClassEnhancementsByLevel.EnhancementDetails.Any(_ClassEnhancements =>
                        _ClassEnhancements.Name == _Enhancement.Name) &&
                        _Enhancement.EnhancementType == FilterType &&
                        _Enhancement.Name.ContainsIgnoreCase(_InputSearch)).ToList();
                }
            }

            // An ordinal sort compares character codes, so "Zeal" (Z is 90) sorts before "aura" (a
            // is 97). The list built by PopulateScrollSelect keeps data order until the first
            // search.
            TempList.Sort((x, y) => string.Compare(x.Name, y.Name, System.StringComparison.Ordinal));

            // The item count must be reset whenever TempList changes, so OnGetItemByIndex is not
            // asked for rows past its end; RefreshAllShownItem then rebinds the visible rows to
            // the new entries.
            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();

            // After each keystroke the first match becomes the selection. With no match the
            // selection is cleared, so a single-select button then returns an empty list.
            if (TempList != null && TempList.Count > 0) { ScrollListView.MovePanelToItemIndex(0, 0); PeformSearch(TempList[0].Name); }
            else { ClearDisplay(); }
        }
        //Fire off search request on inputfield exit (for Tab)
        public void CheckForCR(string _InputSearch)
        {
            // Ending the edit selects the first match; with no matches, focus goes back to the
            // input.
            if (TempList != null && TempList.Count > 0) { PeformSearch(TempList[0].Name); }
            else { SearchInput.ActivateInputField(); }
        }
        //Populate scroll panel
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            // Index and null guards return no row instead of throwing.
            if (index < 0 || index >= TempList.Count) { return null; }
            DS_EnhancementsData itemData = TempList[index];
            if (itemData == null) { return null; }

            LoopListViewItem2 ReturnItem;

            // The prefab name chooses between a row with a toggle and a plain row.
            if (MultiSelect) { ReturnItem = listView.NewListViewItem("ListItemWithBool"); }
            else { ReturnItem = listView.NewListViewItem("ListItem"); }

            CS_ListItem ListItemScript = ReturnItem.GetComponent<CS_ListItem>();

            // Init runs once per row object, tracked by IsInitHandlerCalled; a reused row only
            // gets new data below.
            if (ReturnItem.IsInitHandlerCalled == false)
            {
                ReturnItem.IsInitHandlerCalled = true;
                ListItemScript.Init(false);
            }

            // The closures capture this index's itemData, so a reused row acts on the entry it now
            // shows.
            UnityAction _ItemClickEvent = () => { PeformSearch(itemData.Name); };
            if (MultiSelect)
            {
                // Toggling both selects the item for display and records its checked state; names
                // missing from ActiveItems are never added.
                UnityAction<bool> _ItemToggleClickEvent = x => 
                { PeformSearch(itemData.Name);
                    if (ActiveItems.ContainsKey(itemData.Name)) { ActiveItems[itemData.Name] = x; } 
                };
                // The initial toggle state is read from ActiveItems, so checks persist when rows
                // scroll away and are rebuilt or when the search changes.
                ListItemScript.SetItemData(itemData.Name, index, _ItemClickEvent, _ItemToggleClickEvent, ActiveItems.ContainsKey(itemData.Name) ? ActiveItems[itemData.Name] : false);
            }
            else { ListItemScript.SetItemData(itemData.Name, index, _ItemClickEvent); }

            return ReturnItem;
        }

        /// <summary>
        /// Matches the exact name against TempList only; no match sets the selection to null and
        /// clears the display. Callers here ignore the returned index.
        /// </summary>
        public int PeformSearch(string _SearchString)
        {
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
            PopulateGameSetDisplay();
            
            return TempList.IndexOf(CurrentlySelectedItem);
        }
        #endregion
        #region Display Functions
        /// <summary>
        /// Shows the panel for the current selection or clears it, then scrolls the detail view to
        /// the top, where a vertical normalized position of 1 is the top.
        /// </summary>
        private void PopulateGameSetDisplay()
        {
            //Display the data
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
                DetailScroll.verticalNormalizedPosition = 1;
            }
            else { ClearDisplay(); }

            DetailScroll.verticalNormalizedPosition = 1;
        }

        /// <summary>
        /// Clearing the selection here makes later single-select button presses return an empty
        /// list.
        /// </summary>
        private void ClearDisplay()
        {
            EnhancementPanel.gameObject.SetActive(false);
            CurrentlySelectedItem = null;
        }

        /// <summary>
        /// The panel is filled before it is activated, so it appears with the new item's data.
        /// </summary>
        private void PopulateItemDetails()
        {
            EnhancementPanel.PopulatePanel(CurrentlySelectedItem, true, false,false);
            EnhancementPanel.gameObject.SetActive(true);
        }
        #endregion
    }
}
