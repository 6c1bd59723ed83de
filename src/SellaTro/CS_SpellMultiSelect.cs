/*
 * Shows a modal spell picker over the global spell catalog, which can be narrowed to one class's
 * spell list at one level, with a search box, a detail panel for the highlighted spell and, in
 * multi-select mode, a toggle on each row. OpenBuilder must run first: it stores the filters and
 * dialog details, builds the toggle map, fills TempList and opens the dialog. Typing, pressing
 * Enter and clicking rows all rebuild or read TempList and go through PeformSearch, which sets
 * CurrentlySelectedItem and refreshes the panel. Each of the up to four buttons the caller
 * supplies turns that state into a spell list via BuildReturnValue, passes it to its action and
 * closes the dialog.
 */
using System.Collections.Generic;
using System.Linq;
using SellaTro.Data;
using SellaTro.UI;
using UnityEngine;

namespace SellaTro
{
    public class CS_SpellMultiSelect : BC_BuilderDialog<DS_SpellsJSON.DS_SpellData>
    {
        /// <summary>
        /// Row prefab without a toggle; it is swapped in for single selection so rows can only be
        /// clicked.
        /// </summary>
        [SerializeField] private GameObject ScrollListViewItemPrefabNoBool = null;
        /// <summary>
        /// Chooses between toggle-based selection kept in ActiveItems and the single highlighted
        /// item; nearly every method reads it, so it must be set before the list is built.
        /// </summary>
        private bool MultiSelect = false;
        
        #region Main Fields
        [Header("Main Fields")]
        [SerializeField] private CS_SpellDetailPanel SpellPanel = null;
        #endregion

        /// <summary>
        /// Caller's header and button definitions; each button's action receives the built spell
        /// list.
        /// </summary>
        private ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_SpellsJSON.DS_SpellData>>> ThisDialog;
        /// <summary>
        /// Replaced with a new list on every button press, so each action gets the result of that
        /// press alone.
        /// </summary>
        private List<DS_SpellsJSON.DS_SpellData> ReturnList;
        /// <summary>
        /// Spell names preselected when the dialog opened; names that are not in the catalog are
        /// ignored.
        /// </summary>
        private List<string> OriginalList;
        /// <summary>
        /// Maps every catalog spell name to its toggle state; it is built only in multi-select mode
        /// and survives search changes, so toggles persist while the visible list is filtered.
        /// </summary>
        private Dictionary<string, bool> ActiveItems;
        /// <summary>
        /// The class filter applies only when this is non-null and FilterLevel is zero or more; a
        /// null class or a level of -1 shows the whole catalog.
        /// </summary>
        private string FilterClass;
        private int FilterLevel;
        /// <summary>
        /// Level entry found for the filter, or null when the class or that level has no entry.
        /// </summary>
        private DS_ClassSpellsJSON.DS_ClassSpellsByLevel ClassSpellByLevel = null;
        
        /// <summary>
        /// Set data for this dialog and open it.
        /// </summary>
        /// <param name="_Prompt"></param>
        /// <param name="_CurrentlySelected"></param>
        /// <param name="_CurrentList"></param>
        public void OpenBuilder(ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_SpellsJSON.DS_SpellData>>> _DialogDetail,
            string _Prompt, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect,
            string _FilterClass, int _FilterLevel)
        {
            ThisDialog = _DialogDetail;
            OriginalList = _CurrentList;
            MultiSelect = _MultiSelect;

            FilterClass = _FilterClass;
            FilterLevel = _FilterLevel;
            
            // Swaps the row prefab before any rows are created; OnGetItemByIndex requests rows by
            // template name to match this choice.
            if (!MultiSelect)
                ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;

            // Show the header on the dialog.
            DialogHeader.SetText(ThisDialog.Header);

            // Set the placeholdertext.
            PlaceholderText.text = _Prompt;

            // Reset on every open so settings left by an earlier use of this dialog do not carry
            // over.
            AutoCloseAfterSeconds = 0.0f;
            DisplayBeforeAllowClose = 0.0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            // All four buttons are hidden first, and then each one the caller supplied details for
            // is rewired and shown, so a reopened dialog never keeps a stale button or listener.
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            // Button1 drives CloseButton, Button2 SelectButton, Button3 CancelAllButton and
            // Button4 SaveAllButton, whatever titles they are given.
            if (ThisDialog.Button1Details != null)
            {
                CloseButton.onClick.RemoveAllListeners();
                CloseButton.onClick.AddListener(PressButton1);
                CloseButtonText.SetText(ThisDialog.Button1Details.ButtonTitle);
                CloseButton.gameObject.SetActive(true);
            }

            if (ThisDialog.Button2Details != null)
            {
                SelectButton.onClick.RemoveAllListeners();
                SelectButton.onClick.AddListener(PressButton2);
                SelectButtonText.SetText(ThisDialog.Button2Details.ButtonTitle);
                SelectButton.gameObject.SetActive(true);
            }

            if (ThisDialog.Button3Details != null)
            {
                CancelAllButton.onClick.RemoveAllListeners();
                CancelAllButton.onClick.AddListener(PressButton3);
                CancelAllButtonText.SetText(ThisDialog.Button3Details.ButtonTitle);
                CancelAllButton.gameObject.SetActive(true);
            }

            if (ThisDialog.Button4Details != null)
            {
                SaveAllButton.onClick.RemoveAllListeners();
                SaveAllButton.onClick.AddListener(PressButton4);
                SaveAllButtonText.SetText(ThisDialog.Button4Details.ButtonTitle);
                SaveAllButton.gameObject.SetActive(true);
            }

            // Add listeners for capturing changed input.
            SearchInput.onValueChanged.RemoveListener(IncrementSearch);
            // Removing before adding keeps exactly one listener of each kind when the dialog is
            // opened again.
            SearchInput.onValueChanged.AddListener(IncrementSearch);
            SearchInput.onEndEdit.RemoveListener(CheckForCR);
            SearchInput.onEndEdit.AddListener(CheckForCR);

            // Get the data for the scroll selector.
            InitSelecteditems(OriginalList);
            // InitSelecteditems has to run first, because the rows created here read their toggle
            // states from ActiveItems.
            PopulateScrollSelect();

            // Select the current item from the passed in parameter or the first item in the list.
            if (!string.IsNullOrEmpty(_CurrentlySelected))
                PeformSearch(_CurrentlySelected);
            
            SelectAllInView.onClick.RemoveAllListeners();
            SelectAllInView.onClick.AddListener(() => { SelectAllSpellsInView(); });
            // Shown only with multi-select and an active class/level filter; for example, it stays
            // hidden when FilterLevel is -1.
            SelectAllInView.gameObject.SetActive(MultiSelect && FilterLevel >= 0 && FilterClass != null);
            
            Open(false);

            // Set the focus to the search bar.
            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // An empty list, such as a class with no spells at the requested level, shows a notice
            // and closes the dialog right after it opened.
            if (TempList.Count == 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("No Spells Available", 
                    "There are no spells to select.", 0.0f);
                Close();
            }
        }
        
        #region Button Presses
        /// <summary>
        /// Every button builds the return list and hands it to its action before closing, whatever
        /// its title, so a cancel-style button also receives the current selection.
        /// </summary>
        private void PressButton1()
        {
            BuildReturnValue(); 
            ThisDialog.Button1Details.Action.Invoke(ReturnList);
            Close();
        }

        private void PressButton2()
        {
            BuildReturnValue();
            ThisDialog.Button2Details.Action.Invoke(ReturnList);
            Close();
        }

        private void PressButton3()
        {
            BuildReturnValue();
            ThisDialog.Button3Details.Action.Invoke(ReturnList);
            Close();
        }

        private void PressButton4()
        {
            BuildReturnValue();
            ThisDialog.Button4Details.Action.Invoke(ReturnList);
            Close();
        }
        #endregion
        
        #region Private Methods
        
        /// <summary>
        /// Sets the initial selection status of the options.
        /// </summary>
        /// <param name="_CurrentList"></param>
        private void InitSelecteditems(List<string> _CurrentList)
        {
            // Single-select mode skips the map entirely, so ActiveItems stays null or keeps the
            // states from an earlier multi-select session.
            if (!MultiSelect)
                return;
            
            if (ActiveItems == null)
                ActiveItems = new Dictionary<string, bool>(CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData.Count);
            else
                ActiveItems.Clear();

            // Rebuilt from the full catalog on each open with every value false; ToDictionary
            // throws ArgumentException if two catalog spells share a name.
            ActiveItems = CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData.ToDictionary(x => x.Name, x => false);
            
            if (_CurrentList != null)
            {
                // Unknown names are skipped, and a name listed twice is simply set to true again.
                for (int i = 0; i < _CurrentList.Count; i++)
                {
                    if (ActiveItems.ContainsKey(_CurrentList[i]))
                        ActiveItems[_CurrentList[i]] = true;
                }
            }
        }
        
        /// <summary>
        /// Create a list of selected objects.
        /// </summary>
        private void BuildReturnValue()
        {
            ReturnList = new List<DS_SpellsJSON.DS_SpellData>();
            // Multi-select walks the full catalog rather than TempList, so toggled spells hidden
            // by the current search are still returned, in catalog order.
            if (MultiSelect)
            {
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData.Count; i++)
                {
                    if (ActiveItems.ContainsKey(CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData[i].Name) && 
                        ActiveItems[CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData[i].Name])
                    {
                        DS_SpellsJSON.DS_SpellData _Spell = CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData[i];
                        ReturnList.Add(_Spell);
                    }
                }                
            }
            else
            {
                // Single-select returns at most the highlighted spell, fetched from the catalog
                // through the index in LookUpName; with nothing highlighted the list is empty.
                if (CurrentlySelectedItem != null)
                    if (CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.LookUpName.ContainsKey(CurrentlySelectedItem.Name))
                        ReturnList.Add(CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON
                            .SpellData[CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.LookUpName[CurrentlySelectedItem.Name]]);
            }
        }
        
        /// <summary>
        /// Populating the scroll selection
        /// </summary>
        private void PopulateScrollSelect()
        {
            // Reset so a level entry from a previous open cannot leak into this filter.
            ClassSpellByLevel = null;
            // Only the first class with a matching name is examined; the outer break ends the scan
            // even when that class has no entry for the level.
            foreach (DS_ClassSpellsJSON.DS_ClassSpellData _ClassSpellData in CS_GlobalData.GlobalDataInstance.ClassSpellListData.ClassSpellsJSON.ClassSpellData)
            {
                if (_ClassSpellData.Name == FilterClass)
                {
                    foreach (DS_ClassSpellsJSON.DS_ClassSpellsByLevel _ClassSpellsByLevel in _ClassSpellData.ClassSpells)
                    {
                        if (_ClassSpellsByLevel.Level == FilterLevel)
                        {
                            // Stays null if the class or level is not found, and the filtered
                            // list below is then empty.
                            ClassSpellByLevel = _ClassSpellsByLevel;
                            break;
                        }
                    }

                    break;
                }
            }
            
            // For example, with a class filter at level 2, TempList holds the spells named in that
            // class's level-2 list, sorted by name; with no filter it holds the whole catalog,
            // sorted.
            if (FilterLevel >= 0 && FilterClass != null)
                TempList = CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData
                    .Where(_Spell => ClassSpellByLevel != null && ClassSpellByLevel.SpellName.Any(_ClassSpells => 
                        _ClassSpells == _Spell.Name))
                    .OrderBy(_Order => _Order.Name).ToList();
            else
                TempList = CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData
                    .OrderBy(_Order => _Order.Name).ToList();
                
            var _SelectIndex = 0;
            ScrollListView.enabled = true;
            // The list view builds each visible row through OnGetItemByIndex, so TempList has to
            // be filled before this call.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);
            // The first spell is highlighted on open; with no spells the Select button is hidden
            // even if the caller configured it.
            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(_SelectIndex, 0);
                PeformSearch(TempList[0].Name);
            }
            else
            {
                SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }

        /// <summary>
        /// Filters the list of spells by the search input.
        /// </summary>
        /// <param name="_InputSearch"> The input coming from the search bar.</param>
        public void IncrementSearch(string _InputSearch)
        {
            // If the search is empty, show all data.
            if (string.IsNullOrEmpty(_InputSearch))
            {
                // Uses the same two filters as PopulateScrollSelect; an empty search restores the
                // full filtered list.
                if (FilterLevel >= 0 && FilterClass != null)
                    TempList = CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData
                        .Where(_Spell => ClassSpellByLevel.SpellName.Any(_ClassSpells => 
                            _ClassSpells == _Spell.Name))
                        .OrderBy(_Order => _Order.Name).ToList();
                else
                    TempList = CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData
                        .OrderBy(_Order => _Order.Name).ToList();
            }
            else
            {
                // A search term matches anywhere in the name, ignoring case; for example, "ray"
                // matches both "Ray" and "X-RAY".
                if (FilterLevel >= 0 && FilterClass != null)
                    TempList = CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData
                        .Where(_Spell => ClassSpellByLevel.SpellName.Any(_ClassSpells => 
                            _ClassSpells == _Spell.Name)
                        && _Spell.Name.ContainsIgnoreCase(_InputSearch))
                        .OrderBy(_Order => _Order.Name).ToList();
                else
                    TempList = CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData
                        .Where(_Spell => _Spell.Name.ContainsIgnoreCase(_InputSearch))
                        .OrderBy(_Order => _Order.Name).ToList();
            }
            // Sort the options alphabetically.
            TempList.Sort((x,y) => string.Compare(x.Name, y.Name, System.StringComparison.Ordinal));
            
            // The ordinal sort above puts uppercase before lowercase ("Zap" before "arc"), which
            // can differ from the culture order OrderBy uses. The count is then updated without
            // resetting the view, and visible rows are redrawn from the new TempList.
            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();

            // After every keystroke the first match becomes the highlighted spell, or the panel is
            // cleared.
            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(0, 0.0f);
                PeformSearch(TempList[0].Name);
            }
            else
                ClearDisplay();
        }
        
        /// <summary>
        /// Check for Carriage Return on the search box.
        /// </summary>
        public void CheckForCR(string _InputSearch)
        {
            // Ending the edit confirms the top result; with no results, focus returns to the
            // search box so typing can continue.
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else
                SearchInput.ActivateInputField();
        }
        
        /// <summary>
        /// Scroll options populate method.
        /// </summary>
        /// <param name="listView">The scroller.</param>
        /// <param name="index">The index of the item to be selected.</param>
        SuperScrollView.LoopListViewItem2 OnGetItemByIndex(SuperScrollView.LoopListView2 listView, int index)
        {
            // An index beyond a shrunken TempList gets no row.
            if (index < 0 || index >= TempList.Count) return null;

            DS_SpellsJSON.DS_SpellData itemData = TempList[index];
            if (itemData == null) return null;

            // Using two different prefabs that have different event settings on the prefab. 
            SuperScrollView.LoopListViewItem2 item;
            // Template names must match the prefabs the list view was set up with; only
            // multi-select rows carry a toggle.
            if (MultiSelect)
                item = listView.NewListViewItem("ListItemWithBool");
            else
                item = listView.NewListViewItem("ListItem");
            
            CS_ListItem itemScript = item.GetComponent<CS_ListItem>();
            // Rows are reused, so the one-time Init runs only when a row is first used.
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                itemScript.Init(false);
            }

            // Clicking a row highlights the spell bound to this index when the row was set up.
            UnityEngine.Events.UnityAction _CloseAction = () =>
            {
                PeformSearch(itemData.Name);
            };

            if (MultiSelect)
            {
                // Toggling also highlights the spell and then stores the new state; names missing
                // from ActiveItems are not added.
                UnityEngine.Events.UnityAction<bool> _ToggleAction = (x) =>
                {
                    PeformSearch(itemData.Name);
                    if (ActiveItems.ContainsKey(itemData.Name))
                        ActiveItems[itemData.Name] = x;
                };
                
                // The toggle is drawn from ActiveItems, so a reused row shows this spell's state
                // rather than the previous spell's.
                itemScript.SetItemData(itemData.Name, index, _CloseAction, _ToggleAction, 
                    ActiveItems.ContainsKey(itemData.Name) ? ActiveItems[itemData.Name] : false);
            }
            else
                itemScript.SetItemData(itemData.Name, index, _CloseAction);
            
            return item;
        }
        
        /// <summary>
        /// Searches for a string in the data collection and passes the data for that index
        /// instead of the index.
        /// </summary>
        /// <param name="_SearchString"></param>
        public int PeformSearch(string _SearchString)
        {
            // Exact, case-sensitive match within TempList only; a name outside the current filter
            // or search yields null, which clears the panel.
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
            PopulateGameSetDisplay();
            // Returns -1 when nothing matched.
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        /// <summary>
        /// Determine if the display should be cleared and if not, populate the fields
        /// on the details panel.
        /// </summary>
        private void PopulateGameSetDisplay()
        {
            // The panel shows the match, or it is hidden and the selection cleared; either way the
            // detail scroll goes back to the top.
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
                DetailScroll.verticalNormalizedPosition = 1.0f;
            }
            else
            {
                ClearDisplay();
            }
            DetailScroll.verticalNormalizedPosition = 1.0f;
        }
        
        /// <summary>
        /// Clear the fields on the details panel.
        /// </summary>
        private void ClearDisplay()
        {
            SpellPanel.gameObject.SetActive(false);
            // Clearing the selection means a button pressed now in single-select mode returns an
            // empty list.
            CurrentlySelectedItem = null;
        }
        
        /// <summary>
        /// Show the data for the current object in the detail panel.
        /// </summary>
        private void PopulateItemDetails()
        {
            SpellPanel.PopulatePanel(CurrentlySelectedItem, true, false, false);
            SpellPanel.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Provides a quick way to change the selected information
        /// </summary>
        private void SelectAllSpellsInView()
        {
            // Offers three choices; Cancel does nothing.
            var _Data = new ModalPanelDetails(
                "", "Do you want to select or deselect all spells for this level?");
            
            _Data.Button1Details = new EventButtonDetails("Cancel", () => { });
            _Data.Button2Details = new EventButtonDetails("Deselect All", () => 
            {
                // Works on TempList, so only the spells in the current filtered and searched view
                // change; the indexer adds a key if one is missing.
                foreach (var c in TempList)
                {
                    ActiveItems[c.Name] = false;
                }
                // Redraws the visible rows so their toggles show the new states.
                ScrollListView.RefreshAllShownItem();
            });
            _Data.Button3Details = new EventButtonDetails("Select All", () => 
            {
                foreach (var c in TempList)
                {
                    ActiveItems[c.Name] = true;
                }
                ScrollListView.RefreshAllShownItem();
            });

            CS_DialogModule.DialogController.AskQuestion(_Data, true);
        }
        #endregion
    }
}
