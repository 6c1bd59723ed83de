/*
 * Lets the user pick classes from the global class list, either one at a time or by ticking
 * several. OpenBuilder stores the dialog details and sets the mode, then shows only the buttons
 * whose details exist. It wires the search box, builds the tick state, fills the scroll list and
 * opens the dialog. TempList holds the current filtered, name-ordered view and is shared by the
 * row callback, the search handlers and the selection lookup. ActiveItems holds the tick state by
 * class name. Any button press builds ReturnList, hands it to that button's Action and closes the
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using SellaTro.Data;
using SellaTro.UI;

namespace SellaTro
{
    public class CS_ClassMultiSelect : BC_BuilderDialog<DS_ClassesJSON.DS_ClassData>
    {
        /// <summary>
        /// Each non-null ButtonNDetails here becomes one visible button, and its Action receives
        /// the list built at the moment of the press.
        /// </summary>
        private ModalPanelDetails<UnityAction<List<DS_ClassesJSON.DS_ClassData>>> ThisDialog;

        // Return value
        private List<DS_ClassesJSON.DS_ClassData> ReturnList;
        /// <summary>
        /// Names to pre-tick; only read once, when OpenBuilder passes it to InitSelecteditems.
        /// </summary>
        private List<string> OriginalList;

        // Dictionary Selects
        private bool MultiSelect = false;
        /// <summary>
        /// Class name to ticked state, built only in multi-select mode; row checkboxes write it and
        /// BuildReturnValue reads it.
        /// </summary>
        private Dictionary<string, bool> ActiveItems;

        /// <summary>
        /// Replaces ScrollListViewItemPrefab when MultiSelect is false.
        /// </summary>
        [SerializeField]
        private GameObject ScrollListViewItemPrefabNoBool = null;

        [Header("Main Fields")]
        [SerializeField]
        private CS_ClassDetailPanel ClassPanel = null;

        // ########################################################################################
        // BuilderDialog Specific Methods - Some override base BuilderDialog methods
        // ########################################################################################

        public void OpenBuilder(ModalPanelDetails<UnityAction<List<DS_ClassesJSON.DS_ClassData>>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect)
        {
            // MultiSelect must be set before the prefab swap and InitSelecteditems below, since
            // both branch on it.
            ThisDialog = _DialogDetail;
            OriginalList = _CurrentList;
            MultiSelect = _MultiSelect;

            if (!MultiSelect)
                ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;

            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;
            // Zero auto-close time and no click-to-close mean the dialog only closes through a
            // button or the empty-list check at the end.
            AutoCloseAfterSeconds = 0f;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            // All four buttons start hidden, so a button left out of the dialog details never
            // shows up with stale text or listeners.
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            if (ThisDialog.Button1Details != null)
            {
                // Clearing listeners before adding means that reopening the dialog binds each
                // button to a single press handler.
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

            if (ThisDialog.Button4Details != null) {
                SaveAllButton.onClick.RemoveAllListeners();
                SaveAllButton.onClick.AddListener(PressButton4);
                SaveAllButtonText.SetText(ThisDialog.Button4Details.ButtonTitle);
                SaveAllButton.gameObject.SetActive(true);
            }

            // IncrementSearch refilters on every keystroke, and CheckForCR reselects the first
            // match when editing ends.
            SearchInput.onValueChanged.AddListener(IncrementSearch);
            SearchInput.onEndEdit.AddListener(CheckForCR);

            // Tick state must exist before PopulateScrollSelect, because rows read ActiveItems
            // when they are created.
            InitSelecteditems(OriginalList);
            PopulateScrollSelect();

            // PopulateScrollSelect has already selected the first row; a given name overrides
            // that, and an unknown name leaves the detail panel cleared.
            if (!string.IsNullOrEmpty(_CurrentlySelected))
                PeformSearch(_CurrentlySelected);

            this.Open(false);
            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // With no classes the dialog opens, shows an information box and closes again at once.
            if (TempList.Count == 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("No Classes Available", "There are no classes to select.", 0);
                this.Close();
            }
        }


        /// <summary>
        /// ReturnList is rebuilt on every press, so each action gets the selection as it stands at
        /// that moment.
        /// </summary>
        private void PressButton1()
        {
            BuildReturnValue();
            ThisDialog.Button1Details.Action(ReturnList);
            this.Close();
        }

        private void PressButton2()
        {
            BuildReturnValue();
            ThisDialog.Button2Details.Action(ReturnList);
            this.Close();
        }

        private void PressButton3()
        {
            BuildReturnValue();
            ThisDialog.Button3Details.Action(ReturnList);
            this.Close();
        }

        private void PressButton4()
        {
            BuildReturnValue();
            ThisDialog.Button4Details.Action(ReturnList);
            this.Close();
        }

        private void InitSelecteditems(List<string> _CurrentList)
        {
            // In single-select mode ActiveItems is left untouched, because only
            // CurrentlySelectedItem matters there.
            if (!MultiSelect)
                return;

            if (ActiveItems is null)
                ActiveItems = new Dictionary<string, bool>(CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.Count);
            else
                ActiveItems.Clear();

            // Every class starts unticked. ToDictionary throws if two classes share a name. With
            // classes A, B, C and a current list of [B, X], only B becomes true and X is ignored.
            ActiveItems = CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.ToDictionary(x => x.Name, x => false);
            if (_CurrentList != null)
            {
                for (var i = 0; i < _CurrentList.Count; i++)
                {
                    if (ActiveItems.ContainsKey(_CurrentList[i]))
                        ActiveItems[_CurrentList[i]] = true;
                }
            }
        }

        private void BuildReturnValue()
        {
            ReturnList = new List<DS_ClassesJSON.DS_ClassData>();
            // Walks the full ClassData in stored order rather than TempList, so ticked classes
            // hidden by the current search are still returned.
            if (MultiSelect)
            {
                for (var i = 0; i < CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.Count; i++)
                {
                    if (ActiveItems.ContainsKey(CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData[i].Name) && ActiveItems[CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData[i].Name])
                    {
                        var ItemToAdd = CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData[i];
                        ReturnList.Add(ItemToAdd);
                    }
                }
            }
            else
            {
                // The name is mapped through LookUpClass to an index into ClassData. With nothing
                // selected the list is returned empty.
                if (CurrentlySelectedItem != null)
                    if (CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.LookUpClass.ContainsKey(CurrentlySelectedItem.Name))
                        ReturnList.Add(CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData[CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.LookUpClass[CurrentlySelectedItem.Name]]);
            }
        }

        /// <summary>
        /// Display the list of available items.
        /// </summary>
        private void PopulateScrollSelect()
        {
            // Resets the view to all classes using OrderBy's default string ordering, unlike the
            // ordinal re-sort that IncrementSearch applies.
            TempList = CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.OrderBy(_Order => _Order.Name).ToList();

            var index = 0;

            ScrollListView.enabled = true;
            // The list view asks OnGetItemByIndex for each visible row, using indices into
            // TempList.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);
            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(index, 0);
                PeformSearch(TempList[0].Name);
            }
            else
            {
                // With nothing to show, Select is hidden and the detail panel is blanked.
                SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }

        /// <summary>
        /// Search for class list
        /// </summary>
        /// <param name="_InputSearch"></param>
        public void IncrementSearch(string _InputSearch)
        {
            // An empty search shows every class; otherwise only names matching ContainsIgnoreCase
            // are kept.
            TempList = string.IsNullOrEmpty(_InputSearch) ? CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.OrderBy(_Order => _Order.Name).ToList() : CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.Where(_Class => _Class.Name.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Name).ToList();
            // The ordinal sort overrides the OrderBy order. For example, "Zed" now comes before
            // "alpha", because ordinal comparison puts uppercase letters first.
            TempList.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.Ordinal));

            // Changing the count and refreshing makes the shown rows rebuild from the new
            // TempList; the first match then becomes the selection.
            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();
            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Name);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Helper to find first result
        /// </summary>
        /// <param name="_InputSearch"></param>
        public void CheckForCR(string _InputSearch)
        {
            // Pressing enter on a search with results selects the top match; with no results focus
            // returns to the input.
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else
                SearchInput.ActivateInputField();
        }

        /// <summary>
        /// Create the loop list
        /// </summary>
        /// <param name="listView"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        SuperScrollView.LoopListViewItem2 OnGetItemByIndex(SuperScrollView.LoopListView2 listView, int index)
        {
            DS_ClassesJSON.DS_ClassData itemData = null;
            // Out-of-range indices return null, which tells the list view there is no row there.
            if (index < 0 || index >= TempList.Count)
            {
                return null;
            }

            itemData = TempList[index];
            if (itemData == null)
            {
                return null;
            }


            SuperScrollView.LoopListViewItem2 item;
            // The template name must match the prefab chosen in OpenBuilder for the current mode.
            if (MultiSelect)
                item = listView.NewListViewItem("ListItemWithBool");
            else
                item = listView.NewListViewItem("ListItem");

            var ItemScript = item.GetComponent<CS_ListItem>();
            // Pooled rows are reused, so Init runs only the first time a given row object is
            // handed out.
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                ItemScript.Init(false);
            }

            // The lambdas capture this row's itemData, so a click or tick acts on the class the
            // row shows at bind time.
            UnityAction OnPush = () => { PeformSearch(itemData.Name); };
            if (MultiSelect)
            {
                UnityAction<bool> OnEdit = (x) =>
                {
                    PeformSearch(itemData.Name);
                    // Ticking a row also selects it, so the detail panel follows the row being
                    // ticked.
                    if (ActiveItems.ContainsKey(itemData.Name)) ActiveItems[itemData.Name] = x;
                };
                // A class missing from ActiveItems shows as unticked.
                ItemScript.SetItemData(itemData.Name, index, OnPush, OnEdit, (ActiveItems.ContainsKey(itemData.Name)) ? ActiveItems[itemData.Name] : false);
            } 
            else
                ItemScript.SetItemData(itemData.Name, index, OnPush);

            return item;
        }

        /// <summary>
        /// Search the list for a class by name
        /// </summary>
        /// <param name="_SearchString"></param>
        /// <returns></returns>
        public int PeformSearch(string _SearchString)
        {
            // Exact, case-sensitive name match within TempList only. A class filtered out by the
            // search cannot be selected, and the panel is cleared instead.
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
            PopulateGameSetDisplay();
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        /// <summary>
        /// Display the class details
        /// </summary>
        private void PopulateGameSetDisplay()
        {
            // The detail scroll is reset to the top whether the panel is filled or cleared.
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
                DetailScroll.verticalNormalizedPosition = 1f;
            }
            else
                ClearDisplay();

            DetailScroll.verticalNormalizedPosition = 1f;
        }

        /// <summary>
        /// Blank the class detail panel
        /// </summary>
        private void ClearDisplay()
        {
            ClassPanel.gameObject.SetActive(false);
            // Nulling the selection here means a button pressed in single-select mode afterwards
            // returns an empty list.
            CurrentlySelectedItem = null;
        }

        private void PopulateItemDetails()
        {
            // Fills the detail panel from the selected class before making it visible.
            ClassPanel.PopulatePanel(CurrentlySelectedItem, true, false, false);
            ClassPanel.gameObject.SetActive(true);
        }

    }
}
