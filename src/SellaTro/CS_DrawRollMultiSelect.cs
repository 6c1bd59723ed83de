/*
 * Shows a searchable, scrollable list of every draw/roll type in the global data and hands the
 * chosen ones to a caller-supplied button action. OpenBuilder configures the dialog and buttons,
 * seeds the checked set, fills the list and opens it. The list is ordered by each entry's FaceData
 * count, and search matches either Name or Abbr. Typing rebuilds TempList, shared by the list view
 * callback and PeformSearch. In multi-select mode row toggles are recorded in ActiveItems;
 * otherwise the highlighted entry is the answer, and any configured button builds ReturnList,
 * passes it to its action and closes the dialog.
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
    public class CS_DrawRollMultiSelect : BC_BuilderDialog<DS_DrawRollTypesJSON.DS_DrawRollTypeData>
    {
        /// <summary>
        /// Set on each OpenBuilder call: true gives toggle rows and returns every checked entry,
        /// false returns only the highlighted one.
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
        private ModalPanelDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>> ThisDialog;
        /// <summary>
        /// Created anew by BuildReturnValue on every button press, so each callback gets its own
        /// list.
        /// </summary>
        private List<DS_DrawRollTypesJSON.DS_DrawRollTypeData> ReturnList;
        /// <summary>
        /// Names the caller passed as already chosen; only used to seed ActiveItems.
        /// </summary>
        private List<string> OriginalList;
        /// <summary>
        /// Checked state keyed by every name in the global data, not only the filtered TempList, so
        /// checks survive a search that hides their rows.
        /// </summary>
        private Dictionary<string, bool> ActiveItems;

        /// <summary>
        /// Detail pane text, filled by PopulateItemDetails and emptied by ClearDisplay.
        /// </summary>
        [Header("Main Fields")]
        [SerializeField] private CS_TMPThemeable FieldName = null;
        [SerializeField] private CS_TMPLinkable FieldDescription = null;

        /// <summary>
        /// _CurrentList names the entries to pre-check in multi-select mode; _CurrentlySelected,
        /// when given, may be a Name or an Abbr and is highlighted instead of the first row.
        /// </summary>
        public void OpenBuilder(ModalPanelDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect)
        {
            ThisDialog = _DialogDetail;
            OriginalList = _CurrentList;
            MultiSelect = _MultiSelect;

            // Swapped before PopulateScrollSelect builds rows, so single-select rows carry no
            // toggle.
            if (!MultiSelect)
                ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;

            //Set Header
            DialogHeader.SetText(ThisDialog.Header);

            //Prompt
            PlaceholderText.text = _Prompt;
            // Neither a timer nor a click outside closes the dialog; only its buttons do.
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            //Allowed Buttons
            CloseButton.gameObject.SetActive(false);
            // All four buttons start hidden; each block below shows one only when its
            // ButtonNDetails exists.
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            if (ThisDialog.Button1Details != null)
            {
                // Clearing listeners first stops a reused dialog from also firing a handler bound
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
            // Ending the edit, such as pressing Return, re-highlights the top match through
            // CheckForCR.
            SearchInput.onEndEdit.AddListener(CheckForCR);

            // Must precede PopulateScrollSelect, because OnGetItemByIndex reads ActiveItems for
            // each row's toggle in multi-select mode.
            InitSelecteditems(OriginalList);

            //Load Search List
            PopulateScrollSelect();

            // Runs after the first row was highlighted, so the given Name or Abbr replaces that
            // default; TempList still holds every entry here.
            if (!string.IsNullOrEmpty(_CurrentlySelected))
                PeformSearch(_CurrentlySelected);

            Open(false);
            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // With no entries the dialog is opened and closed at once, leaving only the
            // information box.
            if (TempList.Count == 0)
            {
                DialogController.DisplayInformationBox("No Cards/Dice Available", "There are no cards or dice to select.", 0f);
                Close();
            }
        }

        /// <summary>
        /// Builds ReturnList and passes it to button 1's action, then closes; PressButton2 to
        /// PressButton4 do the same for their buttons.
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
        /// Single-select mode keeps no checked set.
        /// </summary>
        private void InitSelecteditems(List<string> _CurrentList)
        {
            if (!MultiSelect) return;

            // ActiveItems is then rebuilt with ToDictionary, which throws if two entries share a
            // Name.
            if (ActiveItems == null)
                ActiveItems = new Dictionary<string, bool>(CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData.Count);
            else
                ActiveItems.Clear();

            //Set Bool Items
            ActiveItems = CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData.ToDictionary(x => x.Name, x => false);

            // All names start unchecked; names in _CurrentList unknown to the global data are
            // ignored.
            if (_CurrentList != null)
            {
                for (int _i = 0; _i < _CurrentList.Count; _i++)
                {
                    if (ActiveItems.ContainsKey(_CurrentList[_i]))
                        ActiveItems[_CurrentList[_i]] = true;
                }
            }
        }

        /// <summary>
        /// Always yields a list, empty when nothing is chosen.
        /// </summary>
        private void BuildReturnValue()
        {
            ReturnList = new List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>();

            if (MultiSelect)
            {
                // Walks the global data, not TempList, so checked entries hidden by the current
                // search are still returned, in data order rather than display order.
                for (int _i = 0; _i < CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData.Count; _i++)
                {
                    if(ActiveItems.ContainsKey(CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData[_i].Name) && ActiveItems[CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData[_i].Name])
                    {
                        var _AddItem = CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData[_i];

                        ReturnList.Add(_AddItem);
                    }
                }
            }
            else
            {
                // Returns the first global entry whose Name equals the highlighted one's; with no
                // highlight, as after a search with no matches, the list stays empty.
                if (CurrentlySelectedItem != null)
                {
                    for (int i = 0; i < CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData.Count; i++)
                    {
                        if (CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData[i].Name == CurrentlySelectedItem.Name)
                        {
                            ReturnList.Add(CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData[i]);
                            break;
                        }
                    }
                }
            }
        }

        //Populate Scroll Lists
        private void PopulateScrollSelect()
        {
            // Sorted ascending by FaceData count; OrderBy keeps ties in data order, so counts 6,
            // 2, 6 listed as X, Y, Z display as Y, X, Z.
            TempList = CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData.OrderBy(_Order => _Order.FaceData.Count).ToList();

            int _Index = 0;

            ScrollListView.enabled = true;
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

            // Highlighting the first row keeps the pane filled whenever entries exist.
            if (TempList != null && TempList.Count > 0)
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
            TempList = string.IsNullOrEmpty(_InputSearch) ? CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData.OrderBy(_Order => _Order.FaceData.Count).ToList() : CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData.Where(s => s.Name.ContainsIgnoreCase(_InputSearch) || s.Abbr.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.FaceData.Count).ToList();

            // Runs on each change of the search text: empty text restores the full list, otherwise
            // entries whose Name or Abbr matches through ContainsIgnoreCase, kept in face-count
            // order. Resizing and refreshing makes the view re-query OnGetItemByIndex.
            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();

            // The top match becomes the highlighted entry, so a single-select press returns it;
            // with no matches the selection is cleared.
            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Name);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Re-highlights the first entry of the current TempList, or returns focus to the search
        /// field when the list is empty.
        /// </summary>
        public void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else
                SearchInput.ActivateInputField();
        }

        /// <summary>
        /// Called by the list view for each row it shows; rows are pooled, so each call rebinds
        /// text, index and actions to the current TempList entry.
        /// </summary>
        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            if (index < 0 || index >= TempList.Count)
                return null;

            //Init Values                  
            DS_DrawRollTypesJSON.DS_DrawRollTypeData itemData = TempList[index];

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
                // Toggling highlights the row and stores its state; the starting toggle value
                // comes from ActiveItems so reused rows show the right state.
                UnityAction<bool> _AddActions = (bool x) => { PeformSearch(itemData.Name); if (ActiveItems.ContainsKey(itemData.Name)) ActiveItems[itemData.Name] = x; };
                itemScript.SetItemData(itemData.Name, index, _AddAction, _AddActions, ActiveItems.ContainsKey(itemData.Name) ? ActiveItems[itemData.Name] : false);
            }
            else
                itemScript.SetItemData(itemData.Name, index, _AddAction);

            return item;
        }

        /// <summary>
        /// Takes the first entry in TempList whose Name or Abbr equals the string exactly; an entry
        /// filtered out by the search gives no selection and clears the pane. Returns that entry's
        /// position in TempList.
        /// </summary>
        public int PeformSearch(string _SearchString)
        {
            //Find matching item in Temp List
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString || x.Abbr == _SearchString);

            //Assign Display Values
            PopulateGameSetDisplay();

            //Return Index
            return TempList.IndexOf(CurrentlySelectedItem);
        }
        #endregion

        #region Display Game Data
        /// <summary>
        /// Shows the highlighted entry or clears the pane, then scrolls the detail pane to its top
        /// either way.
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
