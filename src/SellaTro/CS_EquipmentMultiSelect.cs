/*
 * Presents the global equipment catalogue as a searchable, scrollable list in a modal dialog,
 * letting the user pick one item or tick several, and hands the chosen equipment records to
 * whichever of up to four configured button actions is pressed. OpenBuilder wires the buttons and
 * search field, seeds tick state from the caller's name list, fills the list view and then opens
 * the dialog. TempList holds the current filtered, name-sorted view that the row callback,
 * searches and Enter handling all index into, while CurrentlySelectedItem drives the detail panel.
 * ActiveItems, keyed by equipment name, exists only in multi-select mode, and BuildReturnValue
 * turns it, or the single selection, into ReturnList just before a button action runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

using SellaTro.UI;
using static SellaTro.Data.DS_EquipmentJSON;
using SuperScrollView;

namespace SellaTro
{
    public class CS_EquipmentMultiSelect : BC_BuilderDialog<DS_EquipmentItemData>
    {
        /// <summary>
        /// Set at open; decides whether rows carry a toggle, whether ActiveItems is built, and how
        /// BuildReturnValue picks its result.
        /// </summary>
        private bool MultiSelect = false;

        /// <summary>
        /// Caller's dialog description: header text plus up to four optional buttons, each with a
        /// title and an action that receives the chosen equipment list.
        /// </summary>
        private ModalPanelDetails<UnityAction<List<DS_EquipmentItemData>>> ThisDialog;

        /// <summary>
        /// Rebuilt as a new list on every button press, so an action never sees the results of an
        /// earlier press.
        /// </summary>
        private List<DS_EquipmentItemData> ReturnList;
        private List<string> OriginalList;
        /// <summary>
        /// Tick state per equipment name; filled only in multi-select mode, so single-select code
        /// paths never read it.
        /// </summary>
        private Dictionary<string, bool> ActiveItems;

        /// <summary>
        /// Swapped into ScrollListViewItemPrefab for single-select so rows are built without a
        /// toggle.
        /// </summary>
        [SerializeField] private GameObject ScrollListViewItemPrefabNoBool = null;

        [Header("Main Fields")]
        [SerializeField] private CS_EquipmentDetailPanel EquipmentPanel = null;



        /// <summary>
        /// Order matters here: MultiSelect must be set before the prefab swap and
        /// InitSelecteditems, and PopulateScrollSelect must run before the _CurrentlySelected
        /// search so a preselected name overrides the default first-row selection.
        /// </summary>
        public void OpenBuilder(ModalPanelDetails<UnityAction<List<DS_EquipmentItemData>>> _DialogDetail, 
            string _Prompt, bool _AllowEditing, string _CurrentlySelected,
            List<string> _CurrentList, bool _MultiSelect)
        {
            ThisDialog = _DialogDetail;

            OriginalList = _CurrentList;
            MultiSelect = _MultiSelect;

            if (!MultiSelect)
                ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;

            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;

            // Zero auto-close and zero delay with click-to-close off keep the dialog up until one
            // of its buttons is pressed.
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            // Every button is hidden first and only those whose details are non-null are shown
            // again, so a null ButtonNDetails leaves that button hidden.
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            if (ThisDialog.Button1Details != null)
            {
                // Clearing listeners first stops handlers from earlier openings stacking on the
                // same button.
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

            SearchInput.onValueChanged.AddListener(IncrementSearch);
            SearchInput.onEndEdit.AddListener(CheckForCR);

            InitSelecteditems(OriginalList);

            PopulateScrollSelect();

            // The name must match exactly within TempList; an unknown name clears the detail panel
            // and the selection.
            if (!string.IsNullOrEmpty(_CurrentlySelected))
                PeformSearch(_CurrentlySelected);

            Open(false);

            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // TempList is the whole catalogue at this point, so a count of zero means there is no
            // equipment at all and the dialog closes again straight after opening.
            if (TempList.Count == 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("No Equipment Available", "There are no equipment to select.", 0);
                Close();
            }
        }



        /// <summary>
        /// Each PressButtonN follows the same steps: build ReturnList, pass it to the matching
        /// button's action, then close.
        /// </summary>
        void PressButton1()
        {
            BuildReturnValue();
            ThisDialog.Button1Details.Action(ReturnList);
            Close();
        }

        void PressButton2()
        {
            BuildReturnValue();
            ThisDialog.Button2Details.Action(ReturnList);
            Close();
        }

        void PressButton3()
        {
            BuildReturnValue();
            ThisDialog.Button3Details.Action(ReturnList);
            Close();
        }

        void PressButton4()
        {
            BuildReturnValue();
            ThisDialog.Button4Details.Action(ReturnList);
            Close();
        }

        /// <summary>
        /// Maps every catalogue name to false, then sets true for names in _CurrentList; unknown
        /// names are skipped and a null list leaves everything unticked. Example: catalogue {Axe,
        /// Rope} with list {Rope, Lamp} gives Axe false, Rope true.
        /// </summary>
        void InitSelecteditems(List<string> _CurrentList)
        {
            if (!MultiSelect)
                return;

            if (ActiveItems == null)
                ActiveItems = new Dictionary<string, bool>(CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.Count);
            else
                ActiveItems.Clear();

            // This ToDictionary result replaces the dictionary prepared above, and it throws if
            // two catalogue entries share a name.
            ActiveItems = CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData
                .ToDictionary(x => x.Name, x => false);

            if (_CurrentList != null)
            {
                for (int i = 0; i < _CurrentList.Count; i++)
                    if (ActiveItems.ContainsKey(_CurrentList[i]))
                        ActiveItems[_CurrentList[i]] = true;
            }
        }

        /// <summary>
        /// Multi-select walks the catalogue in stored order rather than TempList, so ticked items
        /// hidden by the current search are still returned. Single-select yields zero or one item,
        /// found through the LookUpEquipmentName index.
        /// </summary>
        void BuildReturnValue()
        {
            ReturnList = new List<DS_EquipmentItemData>();

            if (MultiSelect)
            {
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.Count; i++)
                {
                    if (ActiveItems.ContainsKey(CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].Name) &&
                        ActiveItems[CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i].Name])
                    {
                        DS_EquipmentItemData Equipment = CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[i];
                        ReturnList.Add(Equipment);
                    }
                }
            }
            else
            {
                // A null selection, such as after a search that matched nothing, produces an empty
                // list.
                if (CurrentlySelectedItem != null)
                    if (CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.LookUpEquipmentName.ContainsKey(CurrentlySelectedItem.Name))
                        ReturnList.Add(CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.LookUpEquipmentName[CurrentlySelectedItem.Name]]);
            }
        }

        void PopulateScrollSelect()
        {
            // OrderBy uses the default string comparer, whereas IncrementSearch sorts ordinal
            // ignoring case, so mixed-case names may be ordered differently after the first
            // search.
            TempList = CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.OrderBy(_Order => _Order.Name).ToList();
            int RefineSelectedScrollIndex = 0;

            ScrollListView.enabled = true;
            // Registers OnGetItemByIndex as the row factory for TempList.Count rows.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(RefineSelectedScrollIndex, 0);

                // Selecting the first row ensures the detail panel shows something on open.
                PeformSearch(TempList[0].Name);
            }
            else
            {
                SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }

        /// <summary>
        /// Search input has changed! Update the filter in the ScrollView display
        /// </summary>
        /// <param name="_InputSearch"></param>
        public void IncrementSearch(string _InputSearch)
        {
            // An empty search restores the full catalogue; otherwise names are filtered by
            // case-insensitive substring. Example: "ro" over Axe, Rope, Iron keeps Iron and Rope,
            // which the sort orders Iron, Rope, so Iron becomes selected.
            TempList = string.IsNullOrEmpty(_InputSearch) ? CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.OrderBy(_Order => _Order.Name).ToList()
                : CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.Where(_Equipment => CS_GeneralExtensions.ContainsIgnoreCase(_Equipment.Name, _InputSearch)).ToList();

            TempList.Sort((x, y) => string.Compare(x.Name, y.Name, System.StringComparison.OrdinalIgnoreCase));

            ScrollListView.SetListItemCount(TempList.Count, false);    // set list item count
            ScrollListView.RefreshAllShownItem();    // refresh all currently shown item

            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Name);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Check for Carriage Return/Enter key being pressed
        /// </summary>
        /// <param name="_InputSearch"></param>
        public void CheckForCR(string _InputSearch)
        {
            // Enter reselects the first visible row; with no rows, the field is reactivated so
            // typing can continue.
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else
                SearchInput.ActivateInputField();
        }



        /// <summary>
        /// Called by the list view for each visible index; returns null for an out-of-range index
        /// or a null entry. Rows are recycled, so data and callbacks are rebound on every call.
        /// </summary>
        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            DS_EquipmentItemData itemData;

            if (index < 0 || index >= TempList.Count)
                return null;


            itemData = TempList[index];

            if (itemData == null)
                return null;

            // get a reusable item, don't worry about whether it is created or not, the api will manage it
            LoopListViewItem2 item;

            // These template names must match the templates configured on the list view.
            if (MultiSelect)
                item = listView.NewListViewItem("ListItemWithBool");
            else
                item = listView.NewListViewItem("ListItem");

            // get item name script
            CS_ListItem itemScript = item.GetComponent<CS_ListItem>();

            // if this is a new item and not from reused items, item.IsInitHandlerCalled will be false.
            // you can do some initializations for a new item.
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;

                itemScript.Init();
            }

            // Each closure captures this call's itemData, so a recycled row acts on the item it
            // was last bound to.
            UnityAction ClickAction = () =>
            {
                PeformSearch(itemData.Name);
            };

            if (MultiSelect)
            {
                // Toggling first shows the item's details, then records the tick; names missing
                // from ActiveItems are ignored.
                UnityAction<bool> ButtonPassfail = (x) =>
                {
                    PeformSearch(itemData.Name);

                    if (ActiveItems.ContainsKey(itemData.Name))
                        ActiveItems[itemData.Name] = x;
                };

                // The initial toggle state is read from ActiveItems so recycled rows show the
                // correct tick.
                itemScript.SetItemData(itemData.Name, index, ClickAction, ButtonPassfail, ActiveItems.ContainsKey(itemData.Name) ? ActiveItems[itemData.Name] : false);
            }
            else
                itemScript.SetItemData(itemData.Name, index, ClickAction);

            return item;
        }

        /// <summary>
        /// Case-sensitive exact match on Name within TempList only, which also drives the detail
        /// panel; returns the match's index in TempList.
        /// </summary>
        public int PeformSearch(string _SearchString)
        {
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);

            PopulateGameSetDisplay();

            return TempList.IndexOf(CurrentlySelectedItem);
        }



        /// <summary>
        /// Display game set that is currently selected
        /// </summary>
        void PopulateGameSetDisplay()
        {
            // A matched item fills the panel and scrolls the details to the top; no match clears
            // both.
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();

                DetailScroll.verticalNormalizedPosition = 1;
            }
            else
                ClearDisplay();

            DetailScroll.verticalNormalizedPosition = 1;
        }

        void ClearDisplay()
        {
            EquipmentPanel.gameObject.SetActive(false);

            // Nulling the selection makes single-select BuildReturnValue return an empty list.
            CurrentlySelectedItem = null;
        }

        void PopulateItemDetails()
        {
            // The second argument is true only in GamesMaster mode; the remaining two flags are
            // always false here.
            EquipmentPanel.PopulatePanel(CurrentlySelectedItem, 
                CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster,
                false, false);

            EquipmentPanel.gameObject.SetActive(true);
        }



    }
}
