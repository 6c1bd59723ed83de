/*
 * Runs a searchable picker dialog over the global random encounter tables and hands the chosen
 * entries to a button action supplied by the caller. It works either as a single-select list or as
 * a checkbox multi-select list. OpenBuilder stores the dialog details, wires up to four buttons
 * and the search box, seeds the checked-state map from a list of table names, fills the scroll
 * list and then shows the dialog. Typing filters TempList, the list view rebuilds its rows from
 * TempList through OnGetItemByIndex, and clicking a row goes through PeformSearch to set
 * CurrentlySelectedItem and refresh the detail fields. Pressing a button builds ReturnList from
 * ActiveItems or from CurrentlySelectedItem, passes it to that button's action and then closes the
 * dialog.
 */
using System.Collections.Generic;
using SellaTro.Data;
using SellaTro.UI;
using SuperScrollView;
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Linq;


namespace SellaTro
{  
    /// <summary>
    /// Picker specialised on encounter data. TempList, CurrentlySelectedItem, ScrollListView,
    /// SearchInput and the button fields it uses all come from BC_BuilderDialog.
    /// </summary>
    public class CS_RandomEncounterMultiSelect : BC_BuilderDialog<DS_RandomEncountersJSON.DS_RandomEncounterData>
    {
        #region Data

        /// <summary>
        /// Holds the header text and up to four optional button definitions, each with a title and
        /// an action that receives the selected encounters.
        /// </summary>
        private ModalPanelDetails<UnityAction<List<DS_RandomEncountersJSON.DS_RandomEncounterData>>> ThisDialog;
        /// <summary>
        /// BuildReturnValue creates a new list on every button press, so a later press does not
        /// change a list already passed to an action.
        /// </summary>
        private List<DS_RandomEncountersJSON.DS_RandomEncounterData> ReturnList;
        
        /// <summary>
        /// Table names passed to OpenBuilder; in multi-select mode they decide which rows start
        /// checked.
        /// </summary>
        private List<string> OriginalList;
        /// <summary>
        /// Maps each encounter TableName to its checkbox state. It is filled only in multi-select
        /// mode and is keyed by name, so checks survive filtering and row recycling.
        /// </summary>
        private Dictionary<string, bool> ActiveItems;



        /// <summary>
        /// Chooses the row prefab, whether rows have checkboxes, and whether BuildReturnValue reads
        /// ActiveItems or CurrentlySelectedItem.
        /// </summary>
        private bool MultiSelect = false;
        

        #endregion
        #region UI Data
        

        /// <summary>
        /// Row prefab without a checkbox; it replaces the list prefab in single-select mode.
        /// </summary>
        [SerializeField] private GameObject ScrollListViewItemPrefabNoBool = null;
        [Header("Main Fields")]
        [SerializeField] private CS_TMPThemeable FieldName = null;
        [SerializeField] private CS_TMPLinkable FieldDescription = null;
        #endregion
        #region Dialog Methods

        /// <summary>
        /// This function will open the dialog and populate it with the available random encounters
        /// </summary>
        public void OpenBuilder(ModalPanelDetails<UnityAction<List<DS_RandomEncountersJSON.DS_RandomEncounterData>>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect)
        {
            // These fields must be set before InitSelecteditems and PopulateScrollSelect run,
            // because both read MultiSelect.
            ThisDialog = _DialogDetail;
            OriginalList = _CurrentList;
            MultiSelect = _MultiSelect;

            // Multi-select mode keeps the inherited prefab.
            if (!MultiSelect)
                ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;
            

            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;

            // Zero timers mean no auto-close and no wait before closing. With ClickToClose off,
            // the dialog ends only through a button or the empty-list path below.
            AutoCloseAfterSeconds = 0f;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = .9f;
            ClickToClose = false;

            // All four buttons are hidden first, so only those with details in ThisDialog become
            // visible; a null detail leaves its button hidden.
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);
            
            if(ThisDialog.Button1Details != null) {
                // Removing listeners before adding one keeps a single handler per button when the
                // dialog is opened again.
                CloseButton.onClick.RemoveAllListeners();
                CloseButton.onClick.AddListener(PressButton1);
                CloseButtonText.SetText(ThisDialog.Button1Details.ButtonTitle);
                CloseButton.gameObject.SetActive(true);
            }
            if(ThisDialog.Button2Details != null) {
                SelectButton.onClick.RemoveAllListeners();
                SelectButton.onClick.AddListener(PressButton2);
                SelectButtonText.SetText(ThisDialog.Button2Details.ButtonTitle);
                SelectButton.gameObject.SetActive(true);
            }
            if(ThisDialog.Button3Details != null) {
                CancelAllButton.onClick.RemoveAllListeners();
                CancelAllButton.onClick.AddListener(PressButton3);
                CancelAllButtonText.SetText(ThisDialog.Button3Details.ButtonTitle);
                CancelAllButton.gameObject.SetActive(true);
            }
            if(ThisDialog.Button4Details != null) {
                SaveAllButton.onClick.RemoveAllListeners();
                SaveAllButton.onClick.AddListener(PressButton4);
                SaveAllButtonText.SetText(ThisDialog.Button4Details.ButtonTitle);
                SaveAllButton.gameObject.SetActive(true);
            }

            // Each keystroke refilters through IncrementSearch; ending the edit goes to
            // CheckForCR.
            SearchInput.onValueChanged.AddListener(IncrementSearch);
            SearchInput.onEndEdit.AddListener(CheckForCR);

            // Checked states must exist before rows are bound, since OnGetItemByIndex reads
            // ActiveItems in multi-select mode.
            InitSelecteditems(OriginalList);
            PopulateScrollSelect();

            // Runs after PopulateScrollSelect has selected the first row, so it overrides that
            // choice. A name that is not in TempList finds nothing and clears the detail panel.
            if(!String.IsNullOrEmpty(_CurrentlySelected))
                PeformSearch(_CurrentlySelected);

            Open(false);
            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // With no encounter tables, the dialog opens and then closes at once behind an
            // information box, and no button action runs.
            if(TempList.Count == 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("No Random Encounters Available", "There are no random encounters to select." , 0f);
                Close();
            }
            
        }

        /// <summary>
        /// Every button handler follows the same order: build the result, pass it to that button's
        /// action, then close. Buttons 1 to 4 drive the Close, Select, CancelAll and SaveAll
        /// controls.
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
        /// Resets ActiveItems to one false entry per encounter TableName, then sets true for each
        /// name in _CurrentList that exists. Unknown names and a null list are ignored. In
        /// single-select mode it returns at once and leaves ActiveItems as it was.
        /// </summary>
        private void InitSelecteditems(List<string> _CurrentList)
        {
            if(!MultiSelect)
                return;

            if(this.ActiveItems == null)
                this.ActiveItems = new Dictionary<string, bool>(CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData.Count);
            else
                this.ActiveItems.Clear();

            // ToDictionary throws if two encounters share a TableName. Example: tables A, B, C
            // with _CurrentList [C, X] give {A:false, B:false, C:true}.
            this.ActiveItems = CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData.ToDictionary(x => x.TableName, x => false);
            
            if(_CurrentList != null)
            {
                for(int a = 0; a < _CurrentList.Count; a++)
                {
                    if(this.ActiveItems.ContainsKey(_CurrentList[a]))
                        this.ActiveItems[_CurrentList[a]] = true;
                }
            }
        }

        /// <summary>
        /// Multi-select mode walks the full global list, not TempList, so checked tables hidden by
        /// the current search are still returned, in global order. Single-select mode yields zero
        /// or one element.
        /// </summary>
        private void BuildReturnValue()
        {
            ReturnList = new List<DS_RandomEncountersJSON.DS_RandomEncounterData>();

            if(MultiSelect)
            {
                for(int a = 0; a < CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData.Count; a++)
                {
                    if(this.ActiveItems.ContainsKey(CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData[a].TableName) && this.ActiveItems[CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData[a].TableName] )
                    {
                        ReturnList.Add(CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData[a]);
                    }
                }
            }
            else
            {
                // CurrentlySelectedItem is null after a search with no match or after the display
                // is cleared; in that case ReturnList stays empty.
                if(CurrentlySelectedItem != null)
                {
                    // Looks up the selection by TableName in the global list and takes only the
                    // first match.
                    for(int a = 0; a < CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData.Count; a++)
                        if(CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData[a].TableName == CurrentlySelectedItem.TableName )
                        {
                            ReturnList.Add(CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData[a]);
                            break;
                        }
                }
            }
        }
        #endregion
        #region Scroll Select Methods

        /// <summary>
        /// This function populates the left side scroll list
        /// </summary>
        private void PopulateScrollSelect()
        {
            // Copies the global list into TempList without sorting; only IncrementSearch sorts.
            this.TempList = CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData.ToList();
            int _CurrentIndex = 0;

            ScrollListView.enabled = true;
            // Sizes the list view to TempList and registers OnGetItemByIndex as the row factory.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

            // mainly for default setting - show the first item
            if(TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(_CurrentIndex, 0f);
                PeformSearch(TempList[0].TableName);
            }
            else
            {
                // With nothing to show, the Select button is hidden even if ThisDialog defined it.
                SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }
        
        /// <summary>
        /// This function is called when the search input alters to re-populate the list with the matching items
        /// </summary>
        /// <param name="_InputSearch"></param>
        public void IncrementSearch(string _InputSearch)
        {
            //filter the list by removing the items with values that don't contain the indicated search string
            this.TempList = (string.IsNullOrEmpty(_InputSearch)) ? CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData.ToList() :  CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData.Where(s => ( s.TableName.ContainsIgnoreCase(_InputSearch) ) ).ToList();
            // Ordinal comparison sorts by character code, so uppercase comes before lowercase:
            // "Zombies" lands before "ambush" because 'Z' (90) is less than 'a' (97).
            this.TempList.Sort((x, y) => string.Compare(x.TableName, y.TableName, StringComparison.Ordinal));
            // reset the number, scrolland refresh
            ScrollListView.SetListItemCount(this.TempList.Count, false);
            // Changing the count alone does not rebind visible rows; the refresh makes them read
            // the new TempList indices.
            ScrollListView.RefreshAllShownItem();

            // set a default position and display
            if(TempList != null && TempList.Count > 0)
            {
                // Jumps to the top and selects the first match, so the details always show an
                // entry from the current filter; with no match the panel is cleared.
                ScrollListView.MovePanelToItemIndex(0, 0f);
                PeformSearch(TempList[0].TableName);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Called when editing ends. It reselects the first match, or, when there is none, returns
        /// focus to the search box so typing can continue.
        /// </summary>
        public void CheckForCR(string _InputSearch)
        {
            if(TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].TableName);
            else
                SearchInput.ActivateInputField();
        }
        
        /// <summary>
        /// This function is used to handle the spawning in of the ScrollList items as well as populating them with the correct resource data
        /// </summary>
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            // The list view can ask for indices beyond the current TempList after a filter change;
            // returning null means no row.
            if (index < 0 || index >= TempList.Count)
                return null;

            // Get our Item Data based on the index
            DS_RandomEncountersJSON.DS_RandomEncounterData itemData = TempList[index];

            // If our Item Data wasn't null create the item
            if (itemData != null)
            {
                LoopListViewItem2 item = null;

                // The name passed to NewListViewItem picks the row prefab: the checkbox row in
                // multi-select mode, the plain row otherwise.
                if(MultiSelect )
                    item = listView.NewListViewItem("ListItemWithBool");
                else
                    item = listView.NewListViewItem("ListItem");

                CS_ListItem _Field = item.GetComponent<CS_ListItem>();

                // Rows are pooled and reused, so this flag ensures Init runs once per row object.
                if (!item.IsInitHandlerCalled)
                {
                    item.IsInitHandlerCalled = true;
                    _Field.Init(false);
                }

                // Captures itemData, so a click selects this row's entry.
                UnityAction _OpenAction = () => { PeformSearch(itemData.TableName); };

                if(MultiSelect)
                {
                    // Toggling also selects the row, then stores the new state in ActiveItems
                    // under the TableName, so the state persists when the row object is recycled
                    // for another entry.
                    UnityAction<bool> _TOAction = (x) => {
                        PeformSearch(itemData.TableName);
                        if(ActiveItems.ContainsKey(itemData.TableName))
                            ActiveItems[itemData.TableName] = x;
                        };
                    // The checkbox starts from ActiveItems and defaults to unchecked for names not
                    // in the map.
                    _Field.SetItemData(itemData.TableName, index, _OpenAction, _TOAction, ActiveItems.ContainsKey(itemData.TableName) ? ActiveItems[itemData.TableName] : false);
                }
                else
                    _Field.SetItemData(itemData.TableName, index, _OpenAction);
                
                return item;
            }
            else
                return null;
        }

        
        /// <summary>
        /// This function handles the item selection and passes the data on for display purposes
        /// </summary>
        /// <param name="_SearchString">the search string</param>
        /// <returns>int index of the selected item</returns>
        public int PeformSearch(string _SearchString)
        {
            // Exact, case-sensitive match on TableName within the filtered TempList only; with
            // duplicate names the first one wins. Returns -1 when nothing matches, for example
            // searching "Goblins" while the filter shows only "Bandits".
            CurrentlySelectedItem = TempList.Find(x => x.TableName == _SearchString );

            PopulateGameSetDisplay();

            return TempList.IndexOf(CurrentlySelectedItem);
        }

        #endregion
        #region Display Data

        /// <summary>
        /// A found item fills the name and description fields; otherwise the fields are cleared.
        /// Either way the detail scroll returns to the top, since 1 is the top for a vertical
        /// normalized position.
        /// </summary>
        private void PopulateGameSetDisplay()
        {
            if(CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
                DetailScroll.verticalNormalizedPosition = 1f;
            }
            else
                ClearDisplay();

            DetailScroll.verticalNormalizedPosition = 1f;
        }

        private void ClearDisplay()
        {
            //Clears the display data
            FieldName.ClearText();
            FieldDescription.ClearText();
            
            // Clearing the selection here means a button press that follows returns an empty list
            // in single-select mode.
            CurrentlySelectedItem = null;
        }

        // Sets the detail fields based on the currently selected item
        private void PopulateItemDetails()
        {
            FieldName.SetText(CurrentlySelectedItem.TableName);
            FieldDescription.SetText(CurrentlySelectedItem.Description);
        }
        #endregion

    }
}
