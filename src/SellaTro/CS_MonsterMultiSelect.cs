/*
 * Runs a modal dialog for picking one or several monsters from the global monster list.
 * OpenBuilder stores the dialog details and preselected names, sets up to four buttons and the
 * search field, records which names start ticked, fills the scroll list sorted by name and shows
 * the first or preselected monster in the detail panel. Typing narrows TempList by name or by CR.
 * The list view then asks OnGetItemByIndex for each visible row, and the row callbacks select a
 * monster and, in multi-select, record its tick in ActiveItems. Any button press builds
 * ReturnList, passes it to that button's action and closes the dialog.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using SuperScrollView;
using SellaTro.UI;
using SellaTro.Data;

namespace SellaTro
{
    public class CS_MonsterMultiSelect : BC_BuilderDialog<DS_MonstersJSON.DS_MonsterData>
    {
        /// <summary>
        /// Switches rows to checkbox rows and makes BuildReturnValue read the ticks in ActiveItems
        /// instead of the single current selection.
        /// </summary>
        private bool MultiSelect = false;
        private bool ShowAllDetails = true;
        /// <summary>
        /// Row prefab used instead of the base prefab when the dialog is single-select.
        /// </summary>
        [SerializeField] private GameObject ScrollListViewItemPrefabNoBool = null;

        #region Initialise Fields

        [Header("Main Fields")]
        [SerializeField] private CS_MonsterDetailPanel MonsterPanel = null;

        private ModalPanelDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>> ThisDialog;
        private List<DS_MonstersJSON.DS_MonsterData> ReturnList;

        /// <summary>
        /// Names that start ticked; only InitSelecteditems reads them.
        /// </summary>
        private List<string> OriginalList;

        /// <summary>
        /// Tick state keyed by monster name; rebuilt on each multi-select open and left untouched
        /// in single-select mode.
        /// </summary>
        private Dictionary<string, bool> ActiveItems;
        #region Filter switch
        /// <summary>
        /// CR matches CR_Int as text, so the search must equal it exactly.
        /// </summary>
        private enum FilterType { Name = 0, CR }
        private FilterType CurrentFilter = FilterType.Name;
        #endregion

        #endregion

        #region Dialog Controls

        public void OpenBuilder(ModalPanelDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect, bool _ShowAllDetails)
        {
            ThisDialog = _DialogDetail;

            OriginalList = _CurrentList;
            MultiSelect = _MultiSelect;

            ShowAllDetails = _ShowAllDetails;

            // Set before PopulateScrollSelect so the list is built with the non-checkbox row.
            if (!MultiSelect) ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;

            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;

            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0;
            DialogAlpha = .9f;

            ClickToClose = false;

            // All four buttons are hidden first and each is shown again only if its details are
            // given, so a reopened dialog drops buttons from an earlier call.
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            if(ThisDialog.Button1Details != null)
            {
                // Clearing listeners keeps one handler per button across repeated opens.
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

            // Removing before adding leaves exactly one subscription of each handler, however
            // often the dialog is opened.
            SearchInput.onValueChanged.RemoveListener(IncrementSearch);
            SearchInput.onEndEdit.RemoveListener(CheckForCR);
            SearchInput.onValueChanged.AddListener(IncrementSearch);
            SearchInput.onEndEdit.AddListener(CheckForCR);

            if(ChangeFilterButton != null)
            {
                ChangeFilterButton.onClick.RemoveListener(ChangeFilter);
                ChangeFilterButton.onClick.AddListener(ChangeFilter);
                // When a filter button exists this placeholder replaces the caller's prompt.
                PlaceholderText.text = "Filter by name...";
            }

            // Ticks must exist before rows are built, because OnGetItemByIndex reads ActiveItems
            // for each checkbox.
            InitSelecteditems(OriginalList); 

            PopulateScrollSelect();

            // Shows the preselected monster only if its exact name is in TempList; otherwise the
            // detail panel is cleared.
            if(!string.IsNullOrEmpty(_CurrentlySelected)) PeformSearch(_CurrentlySelected);

            Open();

            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // The empty case is checked after Open, so the dialog opens briefly, then shows the
            // information box and closes.
            if (TempList.Count == 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("No Monsters Available", "There are no monsters to select.");
                Close();
            }
        }

        /// <summary>
        /// Each button handler follows the same order: build the result, hand it to that button's
        /// action, then close.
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

        /// <summary>
        /// Example: monsters A, B, C and _CurrentList ["B", "X"] give {A:false, B:true, C:false};
        /// "X" is ignored because it has no key.
        /// </summary>
        private void InitSelecteditems (List<string> _CurrentList)
        {
            if (!MultiSelect)
                return;

            if (ActiveItems == null)
                ActiveItems = new Dictionary<string, bool>(CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData.Count);
            else
                ActiveItems.Clear();

            // Keys are monster names, so two monsters with the same name make ToDictionary throw.
            ActiveItems = CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData.ToDictionary(x => x.Name, x => false);

            if(_CurrentList != null)
            {
                for (int i = 0; i < _CurrentList.Count; i++)
                    if (ActiveItems.ContainsKey(_CurrentList[i])) ActiveItems[_CurrentList[i]] = true;
            }
        }

        /// <summary>
        /// Multi-select walks the global list in its stored order, not the filtered TempList, so
        /// ticked monsters hidden by the current search are still returned.
        /// </summary>
        private void BuildReturnValue()
        {
            ReturnList = new List<DS_MonstersJSON.DS_MonsterData>();

            if (MultiSelect)
            {
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData.Count; i++)
                {
                    if(ActiveItems.ContainsKey(CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i].Name) && ActiveItems[CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i].Name])
                    {
                        DS_MonstersJSON.DS_MonsterData Monster = CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[i];

                        ReturnList.Add(Monster);
                    }
                }
            }
            else
            {
                // Single-select returns the current selection resolved through the name-to-index
                // lookup, or an empty list when nothing is selected or the name is unknown.
                if (CurrentlySelectedItem != null) if (CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.LookUpMonsterName.ContainsKey(CurrentlySelectedItem.Name)) ReturnList.Add(CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.LookUpMonsterName[CurrentlySelectedItem.Name]]);
            }
        }

        #endregion

        #region ScrollList Controls

        private void PopulateScrollSelect()
        {
            // Always starts from the full list sorted by name, whatever the search box holds.
            TempList = CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData.OrderBy(_Order => _Order.Name).ToList();

            int GoToIndex = 0; // default is first item
            ScrollListView.enabled = true;
            // Rows are created lazily: the view calls OnGetItemByIndex only for the indexes it
            // needs to show.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);
            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(GoToIndex, 0);
                // Selecting the first row fills the detail panel straight away.
                PeformSearch(TempList[0].Name);
            }
            else
            {
                // With no monsters the Select button is hidden and the panel cleared.
                SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }

        #region Search

        /// <summary>
        /// Empty text restores the full name-sorted list. A name search keeps rows whose name
        /// contains the text in any case, in the global list's order rather than sorted. A CR
        /// search is exact, so "5" matches CR_Int 5 but not 15. The view is then resized and jumps
        /// to the first match, whose details are shown.
        /// </summary>
        public void IncrementSearch(string _InputSearch)
        {
            if (CurrentFilter == FilterType.Name)
                TempList = string.IsNullOrEmpty(_InputSearch) ?
                CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData.OrderBy(_Order => _Order.Name).ToList() :
                CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData.Where(_Monster => _Monster.Name.ContainsIgnoreCase(_InputSearch)).ToList();
            else
                TempList = string.IsNullOrEmpty(_InputSearch) ?
                CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData.OrderBy(_Order => _Order.Name).ToList() :
                CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData.Where(_Monster => _Monster.CR_Int.ToString().Equals(_InputSearch)).ToList();

            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();


            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Name);
            }
            else ClearDisplay();
        }

        /// <summary>
        /// When editing ends, the first match is selected again; with no matches the input is
        /// refocused so the user can keep typing.
        /// </summary>
        public void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0) PeformSearch(TempList[0].Name);
            else SearchInput.ActivateInputField();
        }
        #endregion
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            // Indexes outside TempList, or null entries, produce no row.
            if (index < 0 || index >= TempList.Count) return null;

            DS_MonstersJSON.DS_MonsterData itemData = TempList[index];

            if (itemData == null) return null;

            LoopListViewItem2 item;
            if (MultiSelect)
                 item = listView.NewListViewItem("ListItemWithBool");
            else
                 item = listView.NewListViewItem("ListItem");

            CS_ListItem itemScript = item.GetComponent<CS_ListItem>();
            // Row objects are pooled, so Init runs only the first time an item is created.
            if (item.IsInitHandlerCalled == false)
            { 
                item.IsInitHandlerCalled = true;
                itemScript.Init();
            }

            

            // Callbacks are rebuilt on every bind, so a recycled row always acts on the monster it
            // now shows.
            UnityAction _Action = new UnityAction(() => { PeformSearch(itemData.Name); });

            if (MultiSelect)
            {
                // Toggling a checkbox both shows that monster and stores its new tick state.
                UnityAction<bool> _ActionBool = new UnityAction<bool>((x) => { PeformSearch(itemData.Name); if (ActiveItems.ContainsKey(itemData.Name)) ActiveItems[itemData.Name] = x; });

                itemScript.SetItemData(itemData.Name, index, _Action, _ActionBool, ActiveItems.ContainsKey(itemData.Name) ? ActiveItems[itemData.Name] : false);
            }            
            else itemScript.SetItemData(itemData.Name, index, _Action);

            return item;
        }

        /// <summary>
        /// Finds the first TempList entry with exactly this name, shows it or clears the panel, and
        /// returns its index, or -1 when nothing matches.
        /// </summary>
        public int PeformSearch(string _SearchString)
        {
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);

            PopulateGameSetDisplay();

            return TempList.IndexOf(CurrentlySelectedItem);
        }
        #endregion

        #region Detail Panel
        private void PopulateGameSetDisplay()
        {
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
                // Resets the detail scroll to the top for the newly shown monster.
                DetailScroll.verticalNormalizedPosition = 1;
            }
            else ClearDisplay();

            //forcing layout rebuild didn't work, just setting to the top.
            DetailScroll.verticalNormalizedPosition = 1;
        }

        /// <summary>
        /// Dropping the selection also makes a single-select button press return an empty list.
        /// </summary>
        private void ClearDisplay()
        {
            MonsterPanel.gameObject.SetActive(false);
            CurrentlySelectedItem = null;
        }

        private void PopulateItemDetails()
        {
            // The second argument is true only in GamesMaster game mode.
            MonsterPanel.PopulatePanel(CurrentlySelectedItem, CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster);
            MonsterPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// Toggles between name and CR filtering and empties the search box. Clearing text that was
        /// not already empty raises onValueChanged, which runs IncrementSearch and restores the
        /// full list.
        /// </summary>
        private void ChangeFilter()
        {
            if(CurrentFilter == FilterType.Name)
            {
                CurrentFilter = FilterType.CR;
                SearchInput.text = "";
                PlaceholderText.text = "Filter by CR...";
            }
            else
            {
                CurrentFilter = FilterType.Name;
                SearchInput.text = "";
                PlaceholderText.text = "Filter by name...";
            }
        }
        #endregion
    }
}
