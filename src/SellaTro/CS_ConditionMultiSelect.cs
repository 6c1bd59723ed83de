/*
 * Shows a searchable, scrollable list of every condition in the global data and hands the chosen
 * ones to a caller-supplied button action. OpenBuilder configures the dialog and its buttons,
 * seeds the checked set, fills the list and opens it. Typing in the search field rebuilds
 * TempList, and both the list view callback and PeformSearch read that list. Highlighting a row
 * shows its name and description in the detail pane. In multi-select mode each row carries a
 * toggle recorded in ActiveItems; otherwise the highlighted item is the answer, and any configured
 * button builds ReturnList, passes it to its action and closes the dialog.
 */
using System.Collections.Generic;
using static SellaTro.CS_DialogModule;
using SellaTro.UI;
using SellaTro.Data;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using SuperScrollView;

namespace SellaTro
{
    public class CS_ConditionMultiSelect : BC_BuilderDialog<DS_ConditionsJSON.DS_ConditionData>
    {
        /// <summary>
        /// Set on each OpenBuilder call: true gives toggle rows and returns every checked
        /// condition, false returns only the highlighted one.
        /// </summary>
        private bool MultiSelect = false;

        /// <summary>
        /// Row prefab swapped into the base ScrollListViewItemPrefab when the dialog opens in
        /// single-select mode.
        /// </summary>
        [SerializeField]
        private GameObject ScrollListViewItemPrefabNoBool = null;

        /// <summary>
        /// Holds the header text and up to four button descriptions; each button's Action receives
        /// ReturnList.
        /// </summary>
        private ModalPanelDetails<UnityAction<List<DS_ConditionsJSON.DS_ConditionData>>> ThisDialog;
        /// <summary>
        /// Created anew by BuildReturnValue on every button press, so each callback gets its own
        /// list.
        /// </summary>
        private List<DS_ConditionsJSON.DS_ConditionData> ReturnList;
        /// <summary>
        /// Names the caller passed in as already chosen; only used to seed ActiveItems.
        /// </summary>
        private List<string> OriginalList;
        /// <summary>
        /// Checked state keyed by every condition name in the global data rather than by the
        /// filtered TempList, so an item stays checked while a search hides it.
        /// </summary>
        private Dictionary<string, bool> ActiveItems;

        /// <summary>
        /// Detail pane text, filled by PopulateItemDetails and emptied by ClearDisplay.
        /// </summary>
        [Header("Main Fields")]
        [SerializeField] private CS_TMPThemeable FieldName = null;
        [SerializeField] private CS_TMPLinkable FieldDescription = null;

        /// <summary>
        /// _CurrentList names the conditions to pre-check in multi-select mode, and
        /// _CurrentlySelected, when given, is highlighted in place of the first row.
        /// </summary>
        public void OpenBuilder(ModalPanelDetails<UnityAction<List<DS_ConditionsJSON.DS_ConditionData>>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect)
        {
            ThisDialog = _DialogDetail;
            OriginalList = _CurrentList;
            MultiSelect = _MultiSelect;

            // Swapped before PopulateScrollSelect creates any rows, so single-select rows are
            // built without a toggle.
            if (!MultiSelect)
                ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;

            //Set Header
            DialogHeader.SetText(ThisDialog.Header);

            //Prompt
            PlaceholderText.text = _Prompt;
            // The dialog neither closes on a timer nor on a click outside it; only the buttons
            // close it.
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            //Allowed Buttons
            CloseButton.gameObject.SetActive(false);
            // All four buttons start hidden, and each block below shows one only when its
            // ButtonNDetails is present.
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            if (ThisDialog.Button1Details != null)
            {
                // Clearing listeners first keeps a reused dialog from also firing a handler bound
                // on an earlier opening.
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

            //Search Field           
            SearchInput.onValueChanged.AddListener(IncrementSearch);
            // Ending the edit, for example by pressing Return, re-highlights the top match through
            // CheckForCR.
            SearchInput.onEndEdit.AddListener(CheckForCR);

            // Must run before PopulateScrollSelect, because OnGetItemByIndex reads ActiveItems to
            // set each row's toggle in multi-select mode.
            InitSelecteditems(OriginalList);

            //Load Search List
            PopulateScrollSelect();

            // Runs after PopulateScrollSelect has highlighted the first row, so the given name
            // replaces that default; TempList then holds every condition, so any existing name is
            // found.
            if (!string.IsNullOrEmpty(_CurrentlySelected))
                PeformSearch(_CurrentlySelected);

            Open(false);
            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // With no conditions at all the dialog is opened and closed at once, leaving only the
            // information box.
            if (TempList.Count == 0)
            {
                DialogController.DisplayInformationBox("No Conditions Available", "There are no conditions to select.", 0f);
                Close();
            }
        }

        /// <summary>
        /// Builds ReturnList and passes it to button 1's action before closing; PressButton2 to
        /// PressButton4 do the same for their own buttons.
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
        /// Single-select mode keeps no checked set, so nothing is prepared.
        /// </summary>
        private void InitSelecteditems(List<string> _CurrentList)
        {
            if (!MultiSelect) return;

            // The dictionary is then rebuilt from the global data with ToDictionary, which throws
            // if two conditions share a name.
            if (ActiveItems == null)
                ActiveItems = new Dictionary<string, bool>(CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData.Count);
            else
                ActiveItems.Clear();

            //Set Bool Items
            ActiveItems = CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData.ToDictionary(x => x.Name, x => false);

            // Every name starts unchecked; names in _CurrentList that are absent from the global
            // data are skipped rather than added.
            if(_CurrentList != null)
            {
                for (int _i = 0; _i < _CurrentList.Count; _i++)
                    if (ActiveItems.ContainsKey(_CurrentList[_i])) ActiveItems[_CurrentList[_i]] = true;
            }
        }

        /// <summary>
        /// Always produces a list, empty when nothing is chosen.
        /// </summary>
        private void BuildReturnValue()
        {
            ReturnList = new List<DS_ConditionsJSON.DS_ConditionData>();

            if (MultiSelect)
            {
                // Walks the global data rather than TempList, so checked items hidden by the
                // search are still returned, in data order. Example: with A and C checked and a
                // search showing only B, the result is A, C.
                for (int _i = 0; _i < CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData.Count; _i++)
                {
                    if (ActiveItems.ContainsKey(CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData[_i].Name) && ActiveItems[CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData[_i].Name])
                    {
                        var _addItem = CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData[_i];
                        ReturnList.Add(_addItem);                       
                    }
                }
            }
            else
            {
                // LookUpConditions maps a name to its index in ConditionData; when no item is
                // highlighted, such as after a search with no matches, the list stays empty.
                if (CurrentlySelectedItem != null)
                    if (CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.LookUpConditions.ContainsKey(CurrentlySelectedItem.Name))
                        ReturnList.Add(CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData[CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.LookUpConditions[CurrentlySelectedItem.Name]]);
            }
        }

        //Populate Scroll Lists
        private void PopulateScrollSelect()
        {
            // The full list sorted by Name; the list view asks OnGetItemByIndex for rows on
            // demand.
            TempList = CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData.OrderBy(_Order => _Order.Name).ToList();

            int _Index = 0;

            ScrollListView.enabled = true;
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

            // Highlighting the first row keeps the detail pane filled whenever items exist.
            if(TempList != null && TempList.Count > 0)
            {                
                ScrollListView.MovePanelToItemIndex(_Index, 0);
                PeformSearch(TempList[0].Name);
            }
            else
            {
                // With nothing listed the Select button is hidden and the pane cleared.
                SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }

        #region Search Lists
        //Search Lists
        public void IncrementSearch(string _InputSearch)
        {
            //Load Search List
            TempList = string.IsNullOrEmpty(_InputSearch) ? CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData.OrderBy(_Order => _Order.Name).ToList() : CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData.Where(_Condition => _Condition.Name.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Name).ToList();
            
            // Runs on each change of the search text: empty text restores the full list, otherwise
            // only names matched by ContainsIgnoreCase, still sorted by name. Resizing and
            // refreshing makes the view re-query OnGetItemByIndex against the new TempList.
            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();

            // The top match becomes the highlighted item, so a single-select button press returns
            // it; with no matches the selection is cleared.
            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Name);
            }
            else
                ClearDisplay(); 
        }

        /// <summary>
        /// Re-highlights the first entry of the current TempList; with an empty list it puts focus
        /// back on the search field instead.
        /// </summary>
        public void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else
                SearchInput.ActivateInputField();
        }

        /// <summary>
        /// Called by the list view for each row it shows; row objects are pooled, so every call
        /// rebinds text, index and actions to the current TempList entry.
        /// </summary>
        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            if (index < 0 || index >= TempList.Count)
                return null;

            //Init Values                  
            DS_ConditionsJSON.DS_ConditionData itemData = TempList[index];

            if (itemData == null)
                return null;

            //Get new Item
            LoopListViewItem2 item;

            if (MultiSelect)
                item = listView.NewListViewItem("ListItemWithBool");
            else
                item = listView.NewListViewItem("ListItem");

            CS_ListItem itemScript = item.GetComponent<CS_ListItem>();


            // Init runs once per pooled row object, not on every reuse.
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                itemScript.Init(false);
            }

            UnityAction _AddAction = () => { PeformSearch(itemData.Name); };

            if (MultiSelect)
            {
                // Toggling highlights the row and records its state; the initial toggle value
                // comes from ActiveItems, so a reused row shows the right state.
                UnityAction<bool> _AddActions = (bool x) => { PeformSearch(itemData.Name); if (ActiveItems.ContainsKey(itemData.Name)) ActiveItems[itemData.Name] = x; };
                itemScript.SetItemData(itemData.Name, index, _AddAction, _AddActions, ActiveItems.ContainsKey(itemData.Name) ? ActiveItems[itemData.Name] : false); 
            }
            else
                itemScript.SetItemData(itemData.Name, index, _AddAction);

            return item;
        }

        /// <summary>
        /// Exact, case-sensitive name match within TempList only, so a name filtered out by the
        /// search gives no selection and clears the pane. Returns the match's position in TempList.
        /// </summary>
        public int PeformSearch(string _SearchString)
        {
            //Find matching item in Temp List
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);

            //Assign Display Values
            PopulateGameSetDisplay();

            //Return Index
            return TempList.IndexOf(CurrentlySelectedItem);
        }
        #endregion

        #region Display Game Data
        /// <summary>
        /// Shows the highlighted item or clears the pane, then scrolls the detail pane back to its
        /// top either way.
        /// </summary>
        private void PopulateGameSetDisplay()
        {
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
        /// Nulling CurrentlySelectedItem here makes a single-select BuildReturnValue return an
        /// empty list.
        /// </summary>
        private void ClearDisplay()
        {
            FieldName.ClearText();
            FieldDescription.ClearText();         

            CurrentlySelectedItem = null;
        }

        private void PopulateItemDetails()
        {            
            FieldName.SetText(CurrentlySelectedItem.Name);
            FieldDescription.SetText(CurrentlySelectedItem.Description);       
        }
        #endregion        
    }
}
