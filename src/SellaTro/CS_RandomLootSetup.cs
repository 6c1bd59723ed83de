using System.Collections.Generic;
using System.Linq;
using SellaTro.Data;
using SuperScrollView;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary> Handles all of the Random Loot Setup Modal Flow. This is considered the top of the "state stack" for anything setup related within the code </summary>
    public class CS_RandomLootSetup : BC_DialogBox
    {
        // Fields
        [Header("Dialog Fields"), SerializeField] private Button button1 = null;
        [SerializeField] private Button button2 = null;
        [SerializeField] private Button button3 = null;
        [SerializeField] private Button button4 = null;
        [SerializeField] private TextMeshProUGUI button1Text = null;
        [SerializeField] private TextMeshProUGUI button2Text = null;
        [SerializeField] private TextMeshProUGUI button3Text = null;
        [SerializeField] private TextMeshProUGUI button4Text = null;
        [Header("Editor Specific Fields"), SerializeField] private TextMeshProUGUI HeaderText = null;
        [Header("Header Level Control"), SerializeField] private LoopListView2 HeaderScrollListView = null;
        [SerializeField] private GameObject HeaderPanel = null;
        [SerializeField] private Image HeaderEditorMask = null;
        [SerializeField] private Button HeaderChangeDetailsButton = null;
        [SerializeField] private Button HeaderCancelDetailsButton = null;
        [SerializeField] private Button HeaderAddItemButton = null;
        [Header("Header Level Fields"), SerializeField] private TMP_InputField HeaderNameText = null;
        [SerializeField] private CS_EditWithButton HeaderDiceText = null;
        [SerializeField] private TMP_InputField HeaderDescriptionText = null; // Modal uses Rich Text
        [Header("Range Level Controls"), SerializeField] private LoopListView2 RangeScrollListView = null;
        [SerializeField] private GameObject RangePanel = null;
        [SerializeField] private Button RangeGoBackButton = null;
        [SerializeField] private Image RangeEditorMask = null;
        [SerializeField] private Button RangeChangeDetailsButton = null;
        [SerializeField] private Button RangeCancelDetailsButton = null;
        [SerializeField] private Button RangeAddItemButton = null;
        [Header("Range Level Fields"), SerializeField] private TMP_InputField RangeFromText = null;
        [SerializeField] private TMP_InputField RangeToText = null;
        [SerializeField] private TMP_InputField RangeNameText = null; // Modal uses Rich Text
        [Header("Item Level Controls"), SerializeField] private LoopListView2 ItemScrollListView = null;
        [SerializeField] private GameObject ItemPanel = null;
        [SerializeField] private Button ItemGoBackButton = null;
        [SerializeField] private Image ItemEditorMask = null;
        [SerializeField] private Button ItemChangeDetailsButton = null;
        [SerializeField] private Button ItemCancelDetailsButton = null;
        [SerializeField] private Button ItemAddItemButton = null;
        [Header("Item Level Fields"), SerializeField] private CS_EditWithButton ItemName = null;
        [SerializeField] private TMP_InputField ItemQtyMin = null;
        [SerializeField] private TMP_InputField ItemQtyMax = null;

        // Internal Use
        private ModalPanelDetails ThisDialog = null;
        private List<DS_RandomLootJSON.DS_RandomLootData> HeaderList = null; // USE THIS INTERNALLY FOR SORTED Headers
        /// <summary>
        /// Once set, this flag stays true for the lifetime of the component.
        /// </summary>
        private bool RangeListSetup = false; // This is to ensure you don't refresh from the data base twice for no reason
        private DS_RandomLootJSON.DS_RandomLootData CurrentlySelectedHeader = null;
        private List<DS_RandomLootJSON.DS_RandomLootDataRangeData> RangeList = null; // USE THIS INTERNALLY FOR SORTED RollRange
        private bool ItemListSetup = false; // This is to ensure you don't refresh from the data base twice for no reason
        private DS_RandomLootJSON.DS_RandomLootDataRangeData CurrentlySelectedRange = null;
        private List<DS_RandomLootJSON.DS_RandomLootDataRangeItemData> ItemList = null; // USE THIS INTERNALLY FOR SORTED Loot
        private bool IsAdding = false;
        private DS_RandomLootJSON.DS_RandomLootDataRangeItemData CurrentlySelectedItem = null;

        /// <summary>
        /// Opens the Random Loot Setup Editor with a given Modal Panel Details
        /// </summary>
        /// <param name="_DialogDetail">Custom Modal Panel Details</param>
        public void OpenRandomLootSetup(ModalPanelDetails _DialogDetail)
        {
            // Setup Modal -----------------------------------------------------------------------------
            ThisDialog = _DialogDetail;
            HeaderText.text = ThisDialog.Header; // Set Text
            // There is no auto-close and no click-to-close, so the dialog closes only through its
            // buttons.
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            // Set Buttons
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);

            CurrentlySelectedHeader = null;
            CurrentlySelectedRange = null;
            CurrentlySelectedItem = null;
            IsAdding = false;
            PopulateHeaderScrollSelect();

            if (ThisDialog.Button1Details != null) // Close (Lose Changes)
            {
                // Listeners are cleared first so that opening the dialog again does not stack
                // handlers on the same button.
                button1.onClick.RemoveAllListeners();
                button1.onClick.AddListener(PressButton1Cancel);
                button1Text.text = ThisDialog.Button1Details.ButtonTitle; // Change Button Text
                button1.gameObject.SetActive(true);
            }

            if (ThisDialog.Button2Details != null) // Save
            {
                button2.onClick.RemoveAllListeners();
                button2.onClick.AddListener(PressButton2Save);
                button2Text.text = ThisDialog.Button2Details.ButtonTitle;
                button2.gameObject.SetActive(true);
            }

            if (ThisDialog.Button3Details != null) // Custom
            {
                button3.onClick.RemoveAllListeners();
                button3.onClick.AddListener(PressButton3Custom);
                button3Text.text = ThisDialog.Button3Details.ButtonTitle;
                button3.gameObject.SetActive(true);
            }

            if (ThisDialog.Button4Details != null) // Custom
            {
                button4.onClick.RemoveAllListeners();
                button4.onClick.AddListener(PressButton4Custom);
                button4Text.text = ThisDialog.Button4Details.ButtonTitle;
                button4.gameObject.SetActive(true);
            }

            // Header Level Setup
            void HeaderAddBtnPress()
            {
                // IsAdding is one flag shared by all three levels. Any Add button sets it, and
                // Cancel, a successful add or a save clears it.
                IsAdding = true;
                RefreshHeaderPanel();
                // The Add button toggles the editor. Pressing it while the editor is already open
                // closes the editor, and IsAdding stays true until Cancel or a successful add.
                EditHeaderDetails(!HeaderEditorMask.enabled);
            }
            HeaderAddItemButton.onClick.RemoveAllListeners();
            HeaderAddItemButton.onClick.AddListener(HeaderAddBtnPress);
            void HeaderCancelBtnPress()
            {
                IsAdding = false;
                RefreshHeaderPanel();
                EditHeaderDetails(false);
            }
            HeaderCancelDetailsButton.onClick.RemoveAllListeners();
            HeaderCancelDetailsButton.onClick.AddListener(HeaderCancelBtnPress);
            void HeaderChangeBtnPress()
            {
                // The mask is checked before it is toggled. Mask on means the user is pressing
                // Save, so the data is written first and then the editor closes. Mask off means
                // the editor only opens.
                if (HeaderEditorMask.enabled) { if (!IsAdding) { SaveHeaderDetails(); } else { AddHeader(); } }
                EditHeaderDetails(!HeaderEditorMask.enabled);
            }
            HeaderChangeDetailsButton.onClick.RemoveAllListeners();
            HeaderChangeDetailsButton.onClick.AddListener(HeaderChangeBtnPress);
            HeaderDiceText.InputFieldButton.onClick.RemoveListener(DrawRollSelect);
            HeaderDiceText.InputFieldButton.onClick.AddListener(DrawRollSelect);

            // Range Level Setup
            ItemName.InputFieldButton.onClick.RemoveListener(ItemSelect);
            ItemName.InputFieldButton.onClick.AddListener(ItemSelect);
            // Going back clears the range selection, so re-entering level 2 from another table
            // does not keep a range that belongs to the old table.
            void RangeOpenHeaderPanel() { CurrentlySelectedRange = null; OpenPanelLevel(1); }
            RangeGoBackButton.onClick.RemoveAllListeners();
            RangeGoBackButton.onClick.AddListener(RangeOpenHeaderPanel);
            void RangeAddBtnPress()
            {
                IsAdding = true;
                RefreshRangePanel();
                EditRangeDetails(!RangeEditorMask.enabled);
            }
            RangeAddItemButton.onClick.RemoveAllListeners();
            RangeAddItemButton.onClick.AddListener(RangeAddBtnPress);
            void RangeCancelBtnPress()
            {
                IsAdding = false;
                RefreshRangePanel();
                EditRangeDetails(false);
            }
            RangeCancelDetailsButton.onClick.RemoveAllListeners();
            RangeCancelDetailsButton.onClick.AddListener(RangeCancelBtnPress);
            void RangeChangeBtnPress()
            {
                bool ContinueExit = true;
                // A failed validation returns false, so the editor stays open with the typed
                // values and the user can correct them. Only a successful save or add toggles the
                // editor off.
                if (RangeEditorMask.enabled) { if (!IsAdding) { ContinueExit = SaveRangeDetails(); } else { ContinueExit = AddRange(); } }
                if (ContinueExit) { EditRangeDetails(!RangeEditorMask.enabled); }
            }
            RangeChangeDetailsButton.onClick.RemoveAllListeners();
            RangeChangeDetailsButton.onClick.AddListener(RangeChangeBtnPress);

            // Item Level Setup
            void ItemOpenRangePanel() { CurrentlySelectedItem = null; OpenPanelLevel(2); }
            ItemGoBackButton.onClick.RemoveAllListeners();
            ItemGoBackButton.onClick.AddListener(ItemOpenRangePanel);
            void ItemAddBtnPress()
            {
                IsAdding = true;
                RefreshItemPanel();
                EditItemDetails(!ItemEditorMask.enabled);
            }
            ItemAddItemButton.onClick.RemoveAllListeners();
            ItemAddItemButton.onClick.AddListener(ItemAddBtnPress);
            void ItemCancelBtnPress()
            {
                IsAdding = false;
                RefreshItemPanel();
                EditItemDetails(false);
            }
            ItemCancelDetailsButton.onClick.RemoveAllListeners();
            ItemCancelDetailsButton.onClick.AddListener(ItemCancelBtnPress);
            void ItemChangeBtnPress()
            {
                bool ContinueExit = true;
                // As with ranges, the item editor closes only after ValidateItem passes, and
                // otherwise keeps the invalid input on screen.
                if (ItemEditorMask.enabled) { if (!IsAdding) { ContinueExit = SaveItemDetails(); } else { ContinueExit = AddItem(); } }
                if (ContinueExit) { EditItemDetails(!ItemEditorMask.enabled); }
            }
            ItemChangeDetailsButton.onClick.RemoveAllListeners();
            ItemChangeDetailsButton.onClick.AddListener(ItemChangeBtnPress);

            // Open Base Panels
            OpenPanelLevel(1);
            EditRangeDetails(false); // Edit and Refresh disables
            EditItemDetails(false); // Edit and Refresh disables
            EditHeaderDetails(false); // Must be after Refresh Range and Item panel calls or they become enabled onced agian

            //THIS DOES NOT CLOSE OTHER THAN THE CLOSE BUTTON
            Open(false); // Do not use Automation settings built into dialog system
        }

        /// <summary>
        /// Just Close it without saving and run Button 1s Action (CLOSE & LOSE)
        /// </summary>
        private void PressButton1Cancel()
        {
            ModalPanelDetails Confirm = new("", "Exit without saving?");
            // The edits were made in place on the loaded data, so reloading the JSON is the only
            // way changes are dropped. The reload has to happen before the caller's action runs so
            // that the action sees the restored data.
            void Confirmed()
            {
                //Loads the data back in
                CS_GlobalData.GlobalDataInstance.RandomLootTableData.LoadJSON();
                ThisDialog.Button1Details.Action();
                Close();
            }
            Confirm.Button1Details = new("Lose Changes", Confirmed);
            Confirm.Button2Details = new("Go Back", delegate { });
            CS_DialogModule.DialogController.AskQuestion(Confirm, true);
        }

        /// <summary>
        /// Save Details, Close, and run Button 2's Action (SAVE)
        /// </summary>
        private void PressButton2Save()
        {
            CS_GlobalData.GlobalDataInstance.RandomLootTableData.SaveJSON();
            // Tables may have been added, removed or reordered, so the lookup is rebuilt from the
            // saved list before the caller's action uses it.
            CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RebuildLookup();
            ThisDialog.Button2Details.Action();
            Close();
        }

        /// <summary>
        /// Close and run Button 3's Action
        /// </summary>
        private void PressButton3Custom()
        {
            ThisDialog.Button3Details.Action();
            Close();
        }

        /// <summary>
        /// Close and run Button 4's Action
        /// </summary>
        private void PressButton4Custom()
        {
            ThisDialog.Button4Details.Action();
            Close();
        }

        /// <summary>
        /// Opens the a panel and disables all others as well as populating the required scroll boxes
        /// </summary>
        /// <param name="_Level">1 - header; 2 - range; 3 - item</param>
        private void OpenPanelLevel(int _Level)
        {
            // Switch Panel Active State
            HeaderPanel.gameObject.SetActive(_Level == 1);
            RangePanel.gameObject.SetActive(_Level == 2);
            // Levels 2 and 3 call InitListView only the first time, guarded by RangeListSetup and
            // ItemListSetup. After that the list is re-pointed at the currently selected parent's
            // children, re-sorted and resized with SetListItemCount. This branch needs
            // CurrentlySelectedHeader (level 2) or CurrentlySelectedRange (level 3) to be
            // non-null, and a null child list is replaced with an empty one first.
            ItemPanel.gameObject.SetActive(_Level == 3);

            // Refresh and Populate of each level
            if (_Level == 1) { RefreshHeaderPanel(); } // No need to populate as its done at start
            else if (_Level == 2) { if (!RangeListSetup) { PopulateRangeScrollSelect(); } else { CurrentlySelectedHeader.LootRanges ??= new(); RangeList = CurrentlySelectedHeader.LootRanges; RangeList.Sort((x, y) => x.RangeFrom - y.RangeFrom); RangeScrollListView.SetListItemCount(RangeList.Count, bResetPos: false); RangeScrollListView.RefreshAllShownItem(); if (RangeList != null && RangeList.Count > 0) { RangeScrollListView.MovePanelToItemIndex(0, 0); } else { CurrentlySelectedRange = null; } RefreshRangePanel(); } } // Check which item you came in from
            else if (_Level == 3) { if (!ItemListSetup) { PopulateItemScrollSelect(); } else { CurrentlySelectedRange.LootItems ??= new(); ItemList = CurrentlySelectedRange.LootItems; ItemList.Sort((x, y) => string.Compare(x.ItemName, y.ItemName)); ItemScrollListView.SetListItemCount(ItemList.Count, bResetPos: false); ItemScrollListView.RefreshAllShownItem(); if (ItemList != null && ItemList.Count > 0) { ItemScrollListView.MovePanelToItemIndex(0, 0); } else { CurrentlySelectedItem = null; } RefreshItemPanel(); } }
        }

        private void DrawRollSelect()
        {
            ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>> dialogDetails = new("Draw/Roll Compendium", "Draw/Roll Compendium");

            // Close
            UnityEngine.Events.UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>> btn1 = x => { };
            dialogDetails.Button1Details = new("Close", btn1);

            // Use Draw Roll
            void SelectRoll(List<DS_DrawRollTypesJSON.DS_DrawRollTypeData> x) { if (x != null && x.Count > 0) { HeaderDiceText.AssignValues(x[0].Name, x[0].Abbr); } }
            // Only the first selected entry is used, and an empty or null selection leaves the
            // dice field unchanged.
            UnityEngine.Events.UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>> btn2 = SelectRoll;
            dialogDetails.Button2Details = new("Use Draw/Roll", btn2);

            CS_DialogGameModule.DialogController.DrawRollMultiSelectDialog(dialogDetails, false, HeaderDiceText.GetDBValue());
        }

        /// <summary>
        /// Adds a current "UI" version of Header
        /// </summary>
        private void AddHeader()
        {
            // The new TableID is one above the highest existing TableID, not the list count, so
            // IDs stay unique after deletions. For example, tables with IDs 1, 4 and 7 give 8, and
            // an empty list gives 1. It reads the global list, which is the same list object as
            // HeaderList, so the table added below is counted next time.
            DS_RandomLootJSON.DS_RandomLootData data = new()
            {
                TableID = CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData.Count == 0 ? 1 : CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData.Max(u => u.TableID) + 1,
                TableName = HeaderNameText.text,
                Dice = HeaderDiceText.GetDBValue(),
                Description = HeaderDescriptionText.text,
                LootRanges = new()
            };

            //Add to the main list
            HeaderList.Add(data);

            // The new entry becomes the selection, and the list scrolls to the end, where Add put
            // it.
            CurrentlySelectedHeader = data;
            HeaderScrollListView.SetListItemCount(HeaderList.Count, bResetPos: false);
            HeaderScrollListView.RefreshAllShownItem();
            HeaderScrollListView.MovePanelToItemIndex(HeaderList.Count - 1, 0);
            IsAdding = false;
            RefreshHeaderPanel();
        }

        /// <summary>
        /// Removes the currently selected "UI" version of Header
        /// </summary>
        private void _RemoveHeader()
        {
            if (CurrentlySelectedHeader == null) { return; }

            ModalPanelDetails Confirm = new("Remove \"" + CurrentlySelectedHeader.TableName + "\"", "Are you absolutely sure you want to remove \"" + CurrentlySelectedHeader.TableName + "\"?");
            void Yes()
            {
                if (HeaderList.IndexOf(CurrentlySelectedHeader) < 0)
                {
                    return; // Something failed return early
                }
                int curIndex = HeaderList.IndexOf(CurrentlySelectedHeader);

                // Remove from main list (otherwise do not remove from sorted list)
                HeaderList.RemoveAt(HeaderList.IndexOf(CurrentlySelectedHeader));

                HeaderScrollListView.SetListItemCount(HeaderList.Count, bResetPos: false);
                HeaderScrollListView.RefreshAllShownItem();
                // This scrolls to the row above the removed one to keep the view roughly where it
                // was.
                HeaderScrollListView.MovePanelToItemIndex(curIndex - 1, 0); // Attempt to keep it in the same scrolling position it was previously (roughly)
                CurrentlySelectedHeader = null;
                RefreshHeaderPanel();
            }
            Confirm.Button1Details = new("Yes", Yes);
            Confirm.Button2Details = new("No", delegate { });
            CS_DialogModule.DialogController.AskQuestionScroller(Confirm, true);
        }

        /// <summary>
        /// Swaps the current index with the one above or below depending on the args.
        /// </summary>
        /// <param name="_MoveUp">True - Up, False - Down</param>
        private void MoveHeaderLine(bool _MoveUp)
        {
            if (CurrentlySelectedHeader == null || HeaderList.IndexOf(CurrentlySelectedHeader) < 0)
            {
                return; // Something failed return early
            }
            int curIndex = HeaderList.IndexOf(CurrentlySelectedHeader);
            // Try to move up guard
            if (_MoveUp && curIndex == 0) { return; }
            if (!_MoveUp && curIndex >= HeaderList.Count - 1) { return; }

            DS_RandomLootJSON.DS_RandomLootData switchLine = CurrentlySelectedHeader;

            // Switch Index Locations (Addittionally we know ANYTHING in the Sorted Header IS in the main Header list)

            HeaderList.RemoveAt(curIndex);
            // Removing the row and then inserting it at the neighbour's index swaps it with that
            // neighbour. For example, a row at index 2 moved up is removed and put back at index
            // 1, which pushes the old row 1 down to index 2.
            HeaderList.Insert(_MoveUp ? curIndex - 1 : curIndex + 1, switchLine);

            CurrentlySelectedHeader = switchLine;
            HeaderScrollListView.SetListItemCount(HeaderList.Count, bResetPos: false);
            HeaderScrollListView.RefreshAllShownItem();
            HeaderScrollListView.MovePanelToItemIndex(HeaderList.IndexOf(CurrentlySelectedHeader), 0);
        }

        /// <summary>
        /// Enables and disables the editor panels
        /// </summary>
        /// <param name="_EditingMode"></param>
        private void EditHeaderDetails(bool _EditingMode)
        {
            // Select Panel
            HeaderEditorMask.enabled = _EditingMode;
            HeaderNameText.targetGraphic.enabled = _EditingMode;
            HeaderDiceText.InputFieldButton.targetGraphic.enabled = _EditingMode;
            HeaderDescriptionText.targetGraphic.enabled = _EditingMode;
            HeaderNameText.interactable = _EditingMode;
            HeaderDiceText.InputFieldButton.interactable = _EditingMode;
            HeaderDescriptionText.interactable = _EditingMode;
            // The same button reads "Save" while editing and "Change" otherwise, which matches the
            // toggle in the press handlers.
            HeaderChangeDetailsButton.GetComponentInChildren<TextMeshProUGUI>().text = _EditingMode ? "Save" : "Change";
            HeaderCancelDetailsButton.interactable = _EditingMode;
        }

        /// <summary>
        /// Fills up the select panel with the currently selected item or in editor mode starts with a blank slate
        /// </summary>
        private void RefreshHeaderPanel()
        {
            if (IsAdding)
            {
                HeaderNameText.text = "";
                HeaderDiceText.AssignValues("");
                HeaderDescriptionText.text = "";
                HeaderChangeDetailsButton.interactable = true;
                HeaderCancelDetailsButton.interactable = true;
            }
            else if (CurrentlySelectedHeader != null)
            {
                HeaderNameText.text = CurrentlySelectedHeader.TableName;
                // A dice code found in the draw/roll lookup shows its display name and keeps the
                // code as its stored value. A code that isn't in the lookup is shown as it is, and
                // a null code shows as empty.
                if (CurrentlySelectedHeader.Dice != null && CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.LookUpDrawRollType.ContainsKey(CurrentlySelectedHeader.Dice))
                {
                    HeaderDiceText.AssignValues(CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData[CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.LookUpDrawRollType[CurrentlySelectedHeader.Dice]].Name, CurrentlySelectedHeader.Dice);
                }
                else if (CurrentlySelectedHeader.Dice != null) { HeaderDiceText.AssignValues(CurrentlySelectedHeader.Dice); }
                else { HeaderDiceText.AssignValues(""); }
                HeaderDescriptionText.text = CurrentlySelectedHeader.Description;
                HeaderChangeDetailsButton.interactable = true;
                HeaderCancelDetailsButton.interactable = false;
            }
            else { HeaderNameText.text = "Nothing Selected"; HeaderDiceText.AssignValues("Nothing Selected"); HeaderDescriptionText.text = "Nothing Selected"; HeaderChangeDetailsButton.interactable = false; HeaderCancelDetailsButton.interactable = false; }

        }

        /// <summary>
        /// Saves the current Editor details to the Currently Selected "UI" version of Header
        /// </summary>
        private void SaveHeaderDetails()
        {
            // Assign Values that arnt duplicated
            CurrentlySelectedHeader.TableName = HeaderNameText.text;
            // The stored entry is overwritten without validation. This relies on the Change button
            // being interactable only while an entry is selected or being added.
            CurrentlySelectedHeader.Dice = HeaderDiceText.GetDBValue();
            CurrentlySelectedHeader.Description = HeaderDescriptionText.text;

            // Do not change the order of anything after this point, needs to be updated in main and sorted lists

            // Refresh Header - USE INDEX OF HERE
            HeaderScrollListView.RefreshItemByItemIndex(HeaderList.IndexOf(CurrentlySelectedHeader));
            RefreshHeaderPanel();
            IsAdding = false;
        }

        /// <summary>
        /// Populates the Header Scroll select panel with data from the database
        /// </summary>
        private void PopulateHeaderScrollSelect()
        {
            // Grabs the Loot Tables and sorts by Name
            HeaderList = CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData;
            // HeaderList is the global RandomLootData list itself, not a copy. Sorting it and
            // every add, remove or move on it change the stored data directly, which is why
            // cancelling has to reload the JSON and saving only needs SaveJSON.
            HeaderList.Sort((x, y) => string.Compare(x.TableName, y.TableName));
            int StartIndex = 0;

            // Enable List View Object and populate it with elements/prefabs from saved lists
            HeaderScrollListView.enabled = true;
            HeaderScrollListView.InitListView((HeaderList != null ? HeaderList.Count : 0), OnHeaderGetItemByIndex); // this is the key line for setting up
            if (HeaderList != null && HeaderList.Count > 0) { HeaderScrollListView.MovePanelToItemIndex(StartIndex, 0); /*scroll to the index*/ } else { CurrentlySelectedHeader = null; }
        }

        /// <summary>
        /// Gets called by the select panel scroll loopListView live as you move through the list
        /// </summary>
        /// <param name="listView">The Header list view</param>
        /// <param name="index">Index of the item in the list</param>
        /// <returns>A script instance You have to create a LoopListViewItem2 instance by calling the listView.NewListViewItem method</returns>
        private LoopListViewItem2 OnHeaderGetItemByIndex(LoopListView2 listView, int index)
        {
            // Check to ensure index is in bounds
            if (index < 0 || index >= HeaderList.Count)
            {
                return null;
            }
            DS_RandomLootJSON.DS_RandomLootData originalHeaderData = HeaderList[index];

            // Check to ensure data exists
            if (originalHeaderData == null)
            {
                return null;
            }

            LoopListViewItem2 item = null;
            // Use the Selected Prefab for the selected line, otherwise the initial one
            if (CurrentlySelectedHeader != null && index == HeaderList.IndexOf(CurrentlySelectedHeader)) // This is to detect selected
            {
                // The selected row is built from a separate prefab. Because of that, changing the
                // selection means the row has to be rebuilt through RefreshItemByItemIndex, not
                // just restyled.
                item = listView.NewListViewItem("ListItemRandomLoot1stEditorSelected"); //Note that Selected is always checked first
            }
            else
            {
                item = listView.NewListViewItem("ListItemRandomLoot1stEditor"); //This is only called on default state
            }

            // Check to make sure everything populated
            CS_ListItemRandomLoot1stEditor itemScript = item.GetComponent<CS_ListItemRandomLoot1stEditor>();
            // Pooled items are reused, so Init runs only once per pooled instance. SetItemData
            // below runs on every fetch.
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                //Run anything that needs to  be ran once here
                itemScript.Init(); //Debug on init doesnt work for running Start on the parent
            }

            // This portion is for making pressable elements functional
            void HeaderPressFunc(DS_RandomLootJSON.DS_RandomLootData x)
            {
                // The old index is taken before the selection changes so both rows can be redrawn.
                // Clicking the selected row again clears the selection, and clicking another row
                // moves the selection to it.
                int aIndex = HeaderList.IndexOf(CurrentlySelectedHeader); // Save index before any possible change

                if (aIndex != HeaderList.IndexOf(x))
                {
                    CurrentlySelectedHeader = x;
                }
                else
                {
                    CurrentlySelectedHeader = null;
                }

                HeaderScrollListView.RefreshItemByItemIndex(HeaderList.IndexOf(CurrentlySelectedHeader));
                HeaderScrollListView.RefreshItemByItemIndex(aIndex); // Refreshes the last selected
            }

            void HeaderRangePressFunc() // This is the select range Action
            {
                OpenPanelLevel(2);
            }

            void HeaderTrashPressFunc() // This is Action of deleting the contents of the window item
            {
                _RemoveHeader();
            }

            void HeaderMoveUpPressFunc() // This is Action of moving the line up
            {
                MoveHeaderLine(true);
            }

            void HeaderMoveDownPressFunc() // This is Action of moving the line down
            {
                MoveHeaderLine(false);
            }

            // Populate the Item with Data and instructions for the item "alterations"
            if (CurrentlySelectedHeader != null && index == HeaderList.IndexOf(CurrentlySelectedHeader))
            {
                itemScript.SetItemData(originalHeaderData, HeaderPressFunc, HeaderTrashPressFunc, HeaderRangePressFunc, HeaderMoveUpPressFunc, HeaderMoveDownPressFunc, true, index);
            }
            else
            {
                itemScript.SetItemData(originalHeaderData, HeaderPressFunc, HeaderTrashPressFunc, HeaderRangePressFunc, HeaderMoveUpPressFunc, HeaderMoveDownPressFunc, false, index);
            }

            // Rows are built as they scroll into view, so the detail panel is synced here as well,
            // to follow a selection change that triggered a row rebuild.
            RefreshHeaderPanel(); // This is so we can enable the selection settings

            return item; // Returns the item back to the scroll loop list
        }

        /// <summary>
        /// Used as a general function to detect if you put some valid numbers in
        /// </summary>
        /// <returns>True if both values are positive and in order</returns>
        private bool ValidateRange()
        {
            // Range From
            if (!int.TryParse(RangeFromText.text, out int rangeFrom))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Minimum Range");
                return false;
            }
            // Range To
            if (!int.TryParse(RangeToText.text, out int rangeTo))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Maximum Range");
                return false;
            }
            // Less Than
            if (rangeFrom > rangeTo || rangeFrom <= 0 || rangeTo <= 0) // Both values must be positive
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Minimum Range cannot be greater than the maximum and both must be more than zero");
                return false;
            }
            // Reaching here means both bounds parsed, From is at least 1 and To is at least From.
            // For example, 3 to 3 passes, 0 to 5 fails and 6 to 2 fails.
            return true;
        }

        /// <summary>
        /// Adds the Range info to the panel and ups the item count
        /// </summary>
        /// <returns>Successful add or not</returns>
        private bool AddRange()
        {
            // Check to see if its valid
            if (!ValidateRange()) { return false; }

            // Create new range info
            DS_RandomLootJSON.DS_RandomLootDataRangeData data = new()
            {
                RangeFrom = int.Parse(RangeFromText.text),
                RangeTo = int.Parse(RangeToText.text),
                RangeName = RangeNameText.text,
                LootItems = new()
            };

            //Add to the main list
            RangeList.Add(data);
            CurrentlySelectedRange = data;
            RangeScrollListView.SetListItemCount(RangeList.Count, bResetPos: false);
            RangeScrollListView.RefreshAllShownItem();
            RangeScrollListView.MovePanelToItemIndex(RangeList.Count - 1, 0);
            IsAdding = false;
            RefreshRangePanel();

            return true;
        }


        /// <summary>
        /// Removes the currently selected "UI" version of Range
        /// </summary> 
        private void _RemoveRange()
        {
            if (CurrentlySelectedRange == null) { return; }

            ModalPanelDetails Confirm = new("Remove Selected Range", "Are you absolutely sure you want to remove the selected range?");
            void Yes()
            {
                if (RangeList.IndexOf(CurrentlySelectedRange) < 0)
                {
                    return; // Something failed return early
                }
                int curIndex = RangeList.IndexOf(CurrentlySelectedRange);

                // Remove from main list (otherwise do not remove from sorted list)
                RangeList.RemoveAt(RangeList.IndexOf(CurrentlySelectedRange));

                RangeScrollListView.SetListItemCount(RangeList.Count, bResetPos: false);
                RangeScrollListView.RefreshAllShownItem();
                RangeScrollListView.MovePanelToItemIndex(curIndex - 1, 0); // Attempt to keep it in the same scrolling position it was previously (roughly)
                CurrentlySelectedRange = null;
                RefreshRangePanel();
            }
            Confirm.Button1Details = new("Yes", Yes);
            Confirm.Button2Details = new("No", delegate { });
            CS_DialogModule.DialogController.AskQuestionScroller(Confirm, true);
        }

        /// <summary>
        /// Swaps the current index with the one above or below depending on the args.
        /// </summary>
        /// <param name="_MoveUp">True - Up, False - Down</param>
        private void MoveRangeLine(bool _MoveUp)
        {
            if (CurrentlySelectedRange == null || RangeList.IndexOf(CurrentlySelectedRange) < 0)
            {
                return; // Something failed return early
            }
            int curIndex = RangeList.IndexOf(CurrentlySelectedRange);
            // Try to move up guard
            if (_MoveUp && curIndex == 0) { return; }
            if (!_MoveUp && curIndex >= RangeList.Count - 1) { return; }

            DS_RandomLootJSON.DS_RandomLootDataRangeData switchLine = CurrentlySelectedRange;

            // Switch Index Locations (Addittionally we know ANYTHING in the Sorted Range IS in the main Range list)

            RangeList.RemoveAt(curIndex);
            RangeList.Insert(_MoveUp ? curIndex - 1 : curIndex + 1, switchLine);

            CurrentlySelectedRange = switchLine;
            RangeScrollListView.SetListItemCount(RangeList.Count, bResetPos: false);
            RangeScrollListView.RefreshAllShownItem();
            RangeScrollListView.MovePanelToItemIndex(RangeList.IndexOf(CurrentlySelectedRange), 0);
        }

        /// <summary>
        /// Enables and disables the editor panels
        /// </summary>
        /// <param name="_EditingMode"></param>
        private void EditRangeDetails(bool _EditingMode)
        {
            // Select Panel
            RangeEditorMask.enabled = _EditingMode;
            RangeFromText.targetGraphic.enabled = _EditingMode;
            RangeToText.targetGraphic.enabled = _EditingMode;
            RangeNameText.targetGraphic.enabled = _EditingMode;
            RangeFromText.interactable = _EditingMode;
            RangeToText.interactable = _EditingMode;
            RangeNameText.interactable = _EditingMode;
            RangeChangeDetailsButton.GetComponentInChildren<TextMeshProUGUI>().text = _EditingMode ? "Save" : "Change";
            RangeCancelDetailsButton.interactable = _EditingMode;
        }

        /// <summary>
        /// Fills up the select panel with the currently selected item or in editor mode starts with a blank slate
        /// </summary>
        private void RefreshRangePanel()
        {
            if (IsAdding)
            {
                RangeFromText.text = "";
                RangeToText.text = "";
                RangeNameText.text = "";
                RangeChangeDetailsButton.interactable = true;
                RangeCancelDetailsButton.interactable = true;
            }
            else if (CurrentlySelectedRange != null)
            {
                RangeFromText.text = CurrentlySelectedRange.RangeFrom.ToString();
                RangeToText.text = CurrentlySelectedRange.RangeTo.ToString();
                RangeNameText.text = CurrentlySelectedRange.RangeName;
                RangeChangeDetailsButton.interactable = true;
                RangeCancelDetailsButton.interactable = false;
            }
            else { RangeFromText.text = "Nothing Selected"; RangeToText.text = "Nothing Selected"; RangeNameText.text = "Nothing Selected"; RangeChangeDetailsButton.interactable = false; RangeCancelDetailsButton.interactable = false; }

        }

        /// <summary>
        /// Saves the current Editor details to the Currently Selected "UI" version of Range
        /// </summary>
        private bool SaveRangeDetails()
        {
            // Check to see if its valid
            if (!ValidateRange()) { return false; }

            // Assign Values that arnt duplicated
            CurrentlySelectedRange.RangeFrom = int.Parse(RangeFromText.text);
            // Values are parsed again after ValidateRange succeeded, so these int.Parse calls
            // receive text that has already parsed once.
            CurrentlySelectedRange.RangeTo = int.Parse(RangeToText.text);
            CurrentlySelectedRange.RangeName = RangeNameText.text;

            // Do not change the order of anything after this point, needs to be updated in main and sorted lists

            // Refresh Range - USE INDEX OF HERE
            RangeScrollListView.RefreshItemByItemIndex(RangeList.IndexOf(CurrentlySelectedRange));
            RefreshRangePanel();
            IsAdding = false;
            return true;
        }

        /// <summary>
        /// Populates the Range Scroll select panel with data from the database
        /// </summary>
        private void PopulateRangeScrollSelect()
        {
            // Grabs the Ranges of the selected Header and sorts by the start of the range
            if (CurrentlySelectedHeader.LootRanges == null)
            {
                CurrentlySelectedHeader.LootRanges = new();
            }

            RangeList = CurrentlySelectedHeader.LootRanges;
            // Ranges sort by their start value, so 5-10 entered before 1-4 shows after it.
            // Subtraction works as a comparer here because validation keeps both bounds at 1 or
            // more.
            RangeList.Sort((x, y) => x.RangeFrom - y.RangeFrom);
            int StartIndex = 0;

            // Enable List View Object and populate it with elements/prefabs from saved lists
            RangeScrollListView.enabled = true;
            RangeScrollListView.InitListView((RangeList != null ? RangeList.Count : 0), OnRangeGetItemByIndex); // this is the key line for setting up

            if (RangeList != null && RangeList.Count > 0) { RangeScrollListView.MovePanelToItemIndex(StartIndex, 0); /*scroll to the index*/ } else { CurrentlySelectedRange = null; }

            // Refresh Panel Visuals
            RefreshRangePanel();

            //so we dont repopulate again
            RangeListSetup = true;
        }

        /// <summary>
        /// Gets called by the select panel scroll loopListView live as you move through the list
        /// </summary>
        /// <param name="listView">The Range list view</param>
        /// <param name="index">Index of the item in the list</param>
        /// <returns>A script instance You have to create a LoopListViewItem2 instance by calling the listView.NewListViewItem method</returns>
        private LoopListViewItem2 OnRangeGetItemByIndex(LoopListView2 listView, int index)
        {
            // Check to ensure index is in bounds
            if (index < 0 || index >= RangeList.Count)
            {
                return null;
            }
            DS_RandomLootJSON.DS_RandomLootDataRangeData originalRangeData = RangeList[index];

            // Check to ensure data exists
            if (originalRangeData == null)
            {
                return null;
            }

            LoopListViewItem2 item = null;
            // Use the Selected Prefab for the selected line, otherwise the initial one
            if (CurrentlySelectedRange != null && index == RangeList.IndexOf(CurrentlySelectedRange)) // This is to detect selected
            {
                item = listView.NewListViewItem("ListItemRandomLoot2ndEditorSelected"); //Note that Selected is always checked first
            }
            else
            {
                item = listView.NewListViewItem("ListItemRandomLoot2ndEditor"); //This is only called on default state
            }

            // Check to make sure everything populated
            CS_ListItemRandomLoot2ndEditor itemScript = item.GetComponent<CS_ListItemRandomLoot2ndEditor>();
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                //Run anything that needs to  be ran once here
                itemScript.Init(); //Debug on init doesnt work for running Start on the parent
            }

            // This portion is for making pressable elements functional
            void RangePressFunc(DS_RandomLootJSON.DS_RandomLootDataRangeData x)
            {
                int aIndex = RangeList.IndexOf(CurrentlySelectedRange); // Save index before any possible change

                if (aIndex != RangeList.IndexOf(x))
                {
                    CurrentlySelectedRange = x;
                }
                else
                {
                    CurrentlySelectedRange = null;
                }

                RangeScrollListView.RefreshItemByItemIndex(RangeList.IndexOf(CurrentlySelectedRange));
                RangeScrollListView.RefreshItemByItemIndex(aIndex); // Refreshes the last selected
            }

            void RangeItemPressFunc() // This is the select items Action
            {
                OpenPanelLevel(3);
            }

            void RangeTrashPressFunc() // This is Action of deleting the contents of the window item
            {
                _RemoveRange();
            }

            void RangeMoveUpPressFunc() // This is Action of moving the line up
            {
                MoveRangeLine(true);
            }

            void RangeMoveDownPressFunc() // This is Action of moving the line down
            {
                MoveRangeLine(false);
            }

            // Populate the Item with Data and instructions for the item "alterations"
            if (CurrentlySelectedRange != null && index == RangeList.IndexOf(CurrentlySelectedRange))
            {
                itemScript.SetItemData(originalRangeData, RangePressFunc, RangeTrashPressFunc, RangeItemPressFunc, RangeMoveUpPressFunc, RangeMoveDownPressFunc, true, index);
            }
            else
            {
                itemScript.SetItemData(originalRangeData, RangePressFunc, RangeTrashPressFunc, RangeItemPressFunc, RangeMoveUpPressFunc, RangeMoveDownPressFunc, false, index);
            }

            RefreshRangePanel(); // This is so we can enable the selection settings

            return item; // Returns the item back to the scroll loop list
        }

        private void ItemSelect()
        {
            ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_EquipmentJSON.DS_EquipmentItemData>>> dialogDetails = new("Equipment Compendium", "Equipment Compendium");

            // Close Button
            UnityEngine.Events.UnityAction<List<DS_EquipmentJSON.DS_EquipmentItemData>> btn1 = delegate { };
            dialogDetails.Button1Details = new("Close", btn1);

            // Use Action Button
            void ItemResult(List<DS_EquipmentJSON.DS_EquipmentItemData> x) { if (x != null && x.Count > 0) { ItemName.AssignValues(x[0].Name); } }
            UnityEngine.Events.UnityAction<List<DS_EquipmentJSON.DS_EquipmentItemData>> btn2 = ItemResult;
            dialogDetails.Button2Details = new("Use Equipment", btn2);

            // Open the Equipment select
            CS_DialogGameModule.DialogController.EquipmentMultiSelectDialog(dialogDetails, false, ItemName.GetDBValue());
        }

        /// <summary>
        /// Used as a general function to detect if you put some valid numbers in
        /// </summary>
        /// <returns>True if the values are valid and in order</returns>
        private bool ValidateItem()
        {
            // Qty Min
            if (!int.TryParse(ItemQtyMin.text, out int itemMin))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Minimum Quantity");
                return false;
            }
            // Qty Max
            if (!int.TryParse(ItemQtyMax.text, out int itemMax))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Maximum Quantity");
                return false;
            }
            // Less Than
            if (itemMin > itemMax || itemMin < 0 || itemMax <= 0) // Minimum may be zero, maximum must be positive
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Minimum Quantity cannot be greater than the maximum and both must be more than zero");
                return false;
            }
            // Reaching here means the minimum is 0 or more and the maximum is at least 1 and not
            // below the minimum. For example, 0 to 2 passes, 0 to 0 fails and 3 to 1 fails.
            return true;
        }

        /// <summary>
        /// Adds the Item info to the panel and ups the item count
        /// </summary>
        /// <returns>Successful add or not</returns>
        private bool AddItem()
        {
            // Check to see if its valid
            if (!ValidateItem()) { return false; }

            // Create new Item
            DS_RandomLootJSON.DS_RandomLootDataRangeItemData data = new()
            {
                ItemName = ItemName.GetDBValue(),
                QtyMin = int.Parse(ItemQtyMin.text),
                QtyMax = int.Parse(ItemQtyMax.text)
            };

            //Add to the main list
            ItemList.Add(data);
            CurrentlySelectedItem = data;
            ItemScrollListView.SetListItemCount(ItemList.Count, bResetPos: false);
            ItemScrollListView.RefreshAllShownItem();
            ItemScrollListView.MovePanelToItemIndex(ItemList.Count - 1, 0);
            IsAdding = false;
            RefreshItemPanel();
            return true;
        }


        /// <summary>
        /// Removes the currently selected "UI" version of Item
        /// </summary>
        private void _RemoveItem()
        {
            if (CurrentlySelectedItem == null) { return; }

            // Names are cut to 30 characters in the title and 80 in the question. Mathf.Min keeps
            // shorter names whole, so the slice never runs past the end of the string.
            ModalPanelDetails Confirm = new("Remove \"" + CurrentlySelectedItem.ItemName[..Mathf.Min(30, CurrentlySelectedItem.ItemName.Length)] + "\"", "Are you absolutely sure you want to remove \"" + CurrentlySelectedItem.ItemName[..Mathf.Min(80, CurrentlySelectedItem.ItemName.Length)] + "\"?");
            void Yes()
            {
                if (ItemList.IndexOf(CurrentlySelectedItem) < 0)
                {
                    return; // Something failed return early
                }
                int curIndex = ItemList.IndexOf(CurrentlySelectedItem);

                // Remove from main list (otherwise do not remove from sorted list)
                ItemList.RemoveAt(ItemList.IndexOf(CurrentlySelectedItem));

                ItemScrollListView.SetListItemCount(ItemList.Count, bResetPos: false);
                ItemScrollListView.RefreshAllShownItem();
                ItemScrollListView.MovePanelToItemIndex(curIndex - 1, 0); // Attempt to keep it in the same scrolling position it was previously (roughly)
                CurrentlySelectedItem = null;
                RefreshItemPanel();
            }
            Confirm.Button1Details = new("Yes", Yes);
            Confirm.Button2Details = new("No", delegate { });
            CS_DialogModule.DialogController.AskQuestionScroller(Confirm, true);
        }

        /// <summary>
        /// Swaps the current index with the one above or below depending on the args.
        /// </summary>
        /// <param name="_MoveUp">True - Up, False - Down</param>
        private void MoveItemLine(bool _MoveUp)
        {
            if (CurrentlySelectedItem == null || ItemList.IndexOf(CurrentlySelectedItem) < 0)
            {
                return; // Something failed return early
            }
            int curIndex = ItemList.IndexOf(CurrentlySelectedItem);
            // Try to move up guard
            if (_MoveUp && curIndex == 0) { return; }
            if (!_MoveUp && curIndex >= ItemList.Count - 1) { return; }

            DS_RandomLootJSON.DS_RandomLootDataRangeItemData switchLine = CurrentlySelectedItem;

            // Switch Index Locations (Addittionally we know ANYTHING in the Sorted Item IS in the main Item list)

            ItemList.RemoveAt(curIndex);
            ItemList.Insert(_MoveUp ? curIndex - 1 : curIndex + 1, switchLine);

            CurrentlySelectedItem = switchLine;
            ItemScrollListView.SetListItemCount(ItemList.Count, bResetPos: false);
            ItemScrollListView.RefreshAllShownItem();
            ItemScrollListView.MovePanelToItemIndex(ItemList.IndexOf(CurrentlySelectedItem), 0);
        }

        /// <summary>
        /// Enables and disables the editor panels
        /// </summary>
        /// <param name="_EditingMode"></param>
        private void EditItemDetails(bool _EditingMode)
        {
            // Select Panel
            ItemEditorMask.enabled = _EditingMode;
            ItemName.InputFieldButton.targetGraphic.enabled = _EditingMode;
            ItemQtyMin.targetGraphic.enabled = _EditingMode;
            ItemQtyMax.targetGraphic.enabled = _EditingMode;
            ItemName.InputFieldButton.interactable = _EditingMode;
            ItemQtyMin.interactable = _EditingMode;
            ItemQtyMax.interactable = _EditingMode;
            ItemChangeDetailsButton.GetComponentInChildren<TextMeshProUGUI>().text = _EditingMode ? "Save" : "Change";
            ItemCancelDetailsButton.interactable = _EditingMode;
        }

        /// <summary>
        /// Fills up the select panel with the currently selected item or in editor mode starts with a blank slate
        /// </summary>
        private void RefreshItemPanel()
        {
            if (IsAdding)
            {
                ItemName.AssignValues("");
                ItemQtyMin.text = "";
                ItemQtyMax.text = "";
                ItemChangeDetailsButton.interactable = true;
                ItemCancelDetailsButton.interactable = true;
            }
            else if (CurrentlySelectedItem != null)
            {
                ItemName.AssignValues(CurrentlySelectedItem.ItemName);
                ItemQtyMin.text = CurrentlySelectedItem.QtyMin.ToString();
                ItemQtyMax.text = CurrentlySelectedItem.QtyMax.ToString();
                ItemChangeDetailsButton.interactable = true;
                ItemCancelDetailsButton.interactable = false;
            }
            else { ItemName.AssignValues("Nothing Selected"); ItemQtyMin.text = "Nothing Selected"; ItemQtyMax.text = "Nothing Selected"; ItemChangeDetailsButton.interactable = false; ItemCancelDetailsButton.interactable = false; }

        }

        /// <summary>
        /// Saves the current Editor details to the Currently Selected "UI" version of Item
        /// </summary>
        private bool SaveItemDetails()
        {
            // Check to see if its valid
            if (!ValidateItem()) { return false; }

            // Assign Values that arnt duplicated
            CurrentlySelectedItem.ItemName = ItemName.GetDBValue();
            CurrentlySelectedItem.QtyMin = int.Parse(ItemQtyMin.text);
            CurrentlySelectedItem.QtyMax = int.Parse(ItemQtyMax.text);

            // Do not change the order of anything after this point, needs to be updated in main and sorted lists

            // Refresh Item - USE INDEX OF HERE
            ItemScrollListView.RefreshItemByItemIndex(ItemList.IndexOf(CurrentlySelectedItem));
            RefreshItemPanel();
            IsAdding = false;
            return true;
        }

        /// <summary>
        /// Populates the Item Scroll select panel with data from the database
        /// </summary>
        private void PopulateItemScrollSelect()
        {
            // Grabs the Items of the selected Range and sorts by Name
            if (CurrentlySelectedRange.LootItems == null)
            {
                CurrentlySelectedRange.LootItems = new();
            }

            ItemList = CurrentlySelectedRange.LootItems;
            // Items sort by name using string.Compare, which is culture-aware. Manual moves only
            // last until the list is next sorted, on repopulate or on re-entering this level.
            ItemList.Sort((x, y) => string.Compare(x.ItemName, y.ItemName));
            int StartIndex = 0;

            // Enable List View Object and populate it with elements/prefabs from saved lists
            ItemScrollListView.enabled = true;
            ItemScrollListView.InitListView((ItemList != null ? ItemList.Count : 0), OnItemGetItemByIndex); // this is the key line for setting up

            if (ItemList != null && ItemList.Count > 0) { ItemScrollListView.MovePanelToItemIndex(StartIndex, 0); /*scroll to the index*/ } else { CurrentlySelectedItem = null; }

            // Refresh Panel Visuals
            RefreshItemPanel();

            //so we dont repopulate again
            ItemListSetup = true;
        }

        /// <summary>
        /// Gets called by the select panel scroll loopListView live as you move through the list
        /// </summary>
        /// <param name="listView">The Item list view</param>
        /// <param name="index">Index of the item in the list</param>
        /// <returns>A script instance You have to create a LoopListViewItem2 instance by calling the listView.NewListViewItem method</returns>
        private LoopListViewItem2 OnItemGetItemByIndex(LoopListView2 listView, int index)
        {
            // Check to ensure index is in bounds
            if (index < 0 || index >= ItemList.Count)
            {
                return null;
            }
            DS_RandomLootJSON.DS_RandomLootDataRangeItemData originalItemData = ItemList[index];

            // Check to ensure data exists
            if (originalItemData == null)
            {
                return null;
            }

            LoopListViewItem2 item = null;
            // Use the Selected Prefab for the selected line, otherwise the initial one
            if (CurrentlySelectedItem != null && index == ItemList.IndexOf(CurrentlySelectedItem)) // This is to detect selected
            {
                item = listView.NewListViewItem("ListItemRandomLoot3rdEditorSelected"); //Note that Selected is always checked first
            }
            else
            {
                item = listView.NewListViewItem("ListItemRandomLoot3rdEditor"); //This is only called on default state
            }

            // Check to make sure everything populated
            CS_ListItemRandomLoot3rdEditor itemScript = item.GetComponent<CS_ListItemRandomLoot3rdEditor>();
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                //Run anything that needs to  be ran once here
                itemScript.Init(); //Debug on init doesnt work for running Start on the parent
            }

            // This portion is for making pressable elements functional
            void ItemPressFunc(DS_RandomLootJSON.DS_RandomLootDataRangeItemData x)
            {
                int aIndex = ItemList.IndexOf(CurrentlySelectedItem); // Save index before any possible change

                if (aIndex != ItemList.IndexOf(x))
                {
                    CurrentlySelectedItem = x;
                }
                else
                {
                    CurrentlySelectedItem = null;
                }

                ItemScrollListView.RefreshItemByItemIndex(ItemList.IndexOf(CurrentlySelectedItem));
                ItemScrollListView.RefreshItemByItemIndex(aIndex); // Refreshes the last selected
            }

            // Items are the lowest level, so the row's expand button has nothing to open.
            void ItemEmptyPressFunc() // This is the select expand Action
            {
                // Does nothing
            }

            void ItemTrashPressFunc() // This is Action of deleting the contents of the window item
            {
                _RemoveItem();
            }

            void ItemMoveUpPressFunc() // This is Action of moving the line up
            {
                MoveItemLine(true);
            }

            void ItemMoveDownPressFunc() // This is Action of moving the line down
            {
                MoveItemLine(false);
            }

            // Populate the Item with Data and instructions for the item "alterations"
            if (CurrentlySelectedItem != null && index == ItemList.IndexOf(CurrentlySelectedItem))
            {
                itemScript.SetItemData(originalItemData, ItemPressFunc, ItemTrashPressFunc, ItemEmptyPressFunc, ItemMoveUpPressFunc, ItemMoveDownPressFunc, true, index);
            }
            else
            {
                itemScript.SetItemData(originalItemData, ItemPressFunc, ItemTrashPressFunc, ItemEmptyPressFunc, ItemMoveUpPressFunc, ItemMoveDownPressFunc, false, index);
            }

            RefreshItemPanel(); // This is so we can enable the selection settings

            return item; // Returns the item back to the scroll loop list
        }
    }
}
