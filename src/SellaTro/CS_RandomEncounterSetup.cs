/*
 * Runs a three-level editor for random encounter tables: tables, then the numbered ranges inside
 * the selected table, then the monster or NPC entries inside the selected range.
 * OpenRandomEncounterSetup wires every button, and OpenPanelLevel then shows one level at a time.
 * Each level's list field points straight at the global data, or at the selected parent's child
 * list, so every add, save, remove and move changes that data in place. The Save footer button
 * persists it with SaveJSON; the Cancel footer button calls LoadJSON after the user confirms. The
 * IsAdding flag, the three selection fields and the editor masks together decide what each detail
 * panel shows and what its Change button commits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SuperScrollView;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using SellaTro.Data;

namespace SellaTro
{
    public class CS_RandomEncounterSetup : BC_DialogBox
    {
        /// <summary>
        /// Request passed to OpenRandomEncounterSetup. Its four button details supply the footer
        /// titles and the callbacks run before closing, so it must be set before any footer button
        /// is pressed.
        /// </summary>
        private ModalPanelDetails ThisDialog;

        [Header("Dialog Fields")]
        [SerializeField] private Button button1 = null;
        [SerializeField] private Button button2 = null;
        [SerializeField] private Button button3 = null;
        [SerializeField] private Button button4 = null;
        [SerializeField] private TextMeshProUGUI button1Text = null;
        [SerializeField] private TextMeshProUGUI button2Text = null;
        [SerializeField] private TextMeshProUGUI button3Text = null;
        [SerializeField] private TextMeshProUGUI button4Text = null;

        [Header("Editor Specific Fields")]
        [SerializeField] private TextMeshProUGUI HeaderText = null;

        [Header("Header Level Control")]
        [SerializeField] private LoopListView2 HeaderScrollListView = null;
        [SerializeField] private GameObject HeaderPanel = null;
        [SerializeField] private Image HeaderEditorMask = null;
        [SerializeField] private Button HeaderChangeDetailsButton = null;
        [SerializeField] private Button HeaderCancelDetailsButton = null;
        [SerializeField] private Button HeaderAddItemButton = null;

        [Header("Header Level Fields")]
        [SerializeField] private TMP_InputField HeaderNameText = null;
        [SerializeField] private CS_EditWithButton HeaderDiceText = null;
        [SerializeField] private TMP_InputField HeaderDescriptionText = null;

        [Header("Range Level Controls")]
        [SerializeField] private LoopListView2 RangeScrollListView = null;
        [SerializeField] private GameObject RangePanel = null;
        [SerializeField] private Button RangeGoBackButton = null;
        [SerializeField] private Image RangeEditorMask = null;
        [SerializeField] private Button RangeChangeDetailsButton = null;
        [SerializeField] private Button RangeCancelDetailsButton = null;
        [SerializeField] private Button RangeAddItemButton = null;

        [Header("Range Level Fields")]
        [SerializeField] private TMP_InputField RangeFromText = null;
        [SerializeField] private TMP_InputField RangeToText = null;
        [SerializeField] private TMP_InputField RangeNameText = null;

        [Header("Item Level Controls")]
        [SerializeField] private LoopListView2 ItemScrollListView = null;
        [SerializeField] private GameObject ItemPanel = null;
        [SerializeField] private Button ItemGoBackButton = null;
        [SerializeField] private Image ItemEditorMask = null;
        [SerializeField] private Button ItemChangeDetailsButton = null;
        [SerializeField] private Button ItemCancelDetailsButton = null;
        [SerializeField] private Button ItemAddItemButton = null;

        [Header("Item Level Fields")]
        [SerializeField] private CS_EditWithButton ItemName = null;
        [SerializeField] private TMP_InputField ItemQtyMin = null;
        [SerializeField] private TMP_InputField ItemQtyMax = null;
        [SerializeField] private TMP_InputField ItemHPMin = null;
        [SerializeField] private TMP_InputField ItemHPMax = null;
        [SerializeField] private CS_EditWithButton ItemNPC = null;
        [SerializeField] private Toggle ItemGroupQtys = null;
        [SerializeField] private CS_DropDownWithButtonNew FriendlyStatusDropdown = null;
        /// <summary>
        /// Once true, OpenPanelLevel re-points the existing range list view at the newly selected
        /// table's ranges instead of calling InitListView again; ItemListSetup works the same way
        /// for items.
        /// </summary>
        private bool RangeListSetup = false;
        private bool ItemListSetup = false;
        /// <summary>
        /// Lets PopulateHeaderScrollSelect call InitListView only on the first opening and just
        /// reset the count on later openings.
        /// </summary>
        private bool HeaderListSetup = false;
        /// <summary>
        /// One flag shared by all three levels. When true, the Refresh*Panel methods show blank
        /// fields and the Change button commits through Add* instead of Save*. Cancel, Add* and
        /// Save* clear it.
        /// </summary>
        private bool IsAdding = false;

        /// <summary>
        /// Assigned the very list held by the global encounter data, not a copy, so edits here
        /// change that data directly.
        /// </summary>
        private List<DS_RandomEncountersJSON.DS_RandomEncounterData> HeaderList;
        private DS_RandomEncountersJSON.DS_RandomEncounterData CurrentlySelectedHeader;

        /// <summary>
        /// Always the EncounterRanges list of CurrentlySelectedHeader, so ranges added or removed
        /// here belong to that table.
        /// </summary>
        private List<DS_RandomEncountersJSON.DS_RandomEncounterDataRangeData> RangeList;
        private DS_RandomEncountersJSON.DS_RandomEncounterDataRangeData CurrentlySelectedRange;

        /// <summary>
        /// Always the EncounterItems list of CurrentlySelectedRange.
        /// </summary>
        private List<DS_RandomEncountersJSON.DS_RandomEncounterDataRangeItemData> ItemList;
        private DS_RandomEncountersJSON.DS_RandomEncounterDataRangeItemData CurrentlySelectedItem;

        /*==========================================================================================================*/
        //Setup Dialog
        public void OpenRandomEncounterSetup(ModalPanelDetails _DialogDetail)
        {
            // Stores the request, hides all four footer buttons, fills the table list, then shows
            // and wires only the buttons the request defines. It then wires every panel button,
            // starts on the table level with all three editors in view mode, and opens the dialog.
            // Each listener is removed before it is added, so opening the dialog again does not
            // stack a second handler on any button.
            ThisDialog = _DialogDetail;
            HeaderText.text = ThisDialog.Header;
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0;
            DialogAlpha = 0.9f;

            ClickToClose = false;

            // Hiding all four first means only buttons with details in this request end up
            // visible; a button left shown by an earlier request is turned off.
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);

            /*****/
            PopulateHeaderScrollSelect();

            // A footer button appears only when its details are present, and its title comes from
            // those details.
            if (ThisDialog.Button1Details != null)
            {
                button1.onClick.RemoveAllListeners();
                button1.onClick.AddListener(PressButton1Cancel);
                button1Text.text = ThisDialog.Button1Details.ButtonTitle;
                button1.gameObject.SetActive(true);
            }

            if (ThisDialog.Button2Details != null)
            {
                button2.onClick.RemoveAllListeners();
                button2.onClick.AddListener(PressButton2Save);
                button2Text.text = ThisDialog.Button2Details.ButtonTitle;
                button2.gameObject.SetActive(true);
            }

            if (ThisDialog.Button3Details != null)
            {
                button3.onClick.RemoveAllListeners();
                button3.onClick.AddListener(PressButton3Custom);
                button3Text.text = ThisDialog.Button3Details.ButtonTitle;
                button3.gameObject.SetActive(true);
            }

            if (ThisDialog.Button4Details != null)
            {
                button4.onClick.RemoveAllListeners();
                button4.onClick.AddListener(PressButton4Custom);
                button4Text.text = ThisDialog.Button4Details.ButtonTitle;
                button4.gameObject.SetActive(true);
            }

            /*****/
            HeaderAddItemButton.onClick.RemoveAllListeners();
            // Setting IsAdding before the refresh blanks the fields. The toggle then reads the
            // mask, so pressing Add while already editing leaves edit mode instead of staying in
            // it.
            HeaderAddItemButton.onClick.AddListener(() =>
            {
                IsAdding = true;
                RefreshHeaderPanel();
                EditHeaderDetails(!HeaderEditorMask.enabled);
            });

            HeaderCancelDetailsButton.onClick.RemoveAllListeners();
            // Clearing IsAdding before the refresh reloads the fields from the selected table, or
            // the placeholder text, so typed text is dropped without touching the data.
            HeaderCancelDetailsButton.onClick.AddListener(() =>
            {
                IsAdding = false;
                RefreshHeaderPanel();
                EditHeaderDetails(false);
            });

            HeaderChangeDetailsButton.onClick.RemoveAllListeners();
            // An enabled mask means edit mode is on, so this press commits through Save or Add and
            // then flips the mode. The table commit returns nothing, so this path always leaves
            // edit mode.
            HeaderChangeDetailsButton.onClick.AddListener(() =>
            {
                if (HeaderEditorMask.enabled)
                {
                    if (!IsAdding) SaveHeaderDetails();
                    else AddHeader();
                }
                EditHeaderDetails(!HeaderEditorMask.enabled);
            });

            HeaderDiceText.InputFieldButton.onClick.RemoveAllListeners();
            // The dice field is filled only through the draw/roll picker, not by typing.
            HeaderDiceText.InputFieldButton.onClick.AddListener(() =>
            {
                DrawRollSelect();
            });

            /*****/
            ItemName.InputFieldButton.onClick.RemoveAllListeners();
            // The item name is filled only through the monster picker.
            ItemName.InputFieldButton.onClick.AddListener(() =>
            {
                ItemSelect();
            });

            ItemNPC.InputFieldButton.onClick.RemoveAllListeners();
            // The NPC is filled only through the NPC picker, which refuses to open outside a
            // campaign.
            ItemNPC.InputFieldButton.onClick.AddListener(() =>
            {
                NPCSelect();
            });

            /*****/
            RangeGoBackButton.onClick.RemoveAllListeners();
            // Clearing the range selection means the next visit to the range level starts with
            // nothing selected. Level 1 only refreshes the table panel; it does not rebuild the
            // table list.
            RangeGoBackButton.onClick.AddListener(() =>
            {
                CurrentlySelectedRange = null;
                OpenPanelLevel(1);
            });

            RangeAddItemButton.onClick.RemoveAllListeners();
            // Same add pattern as the table level: blank the fields, then toggle edit mode.
            RangeAddItemButton.onClick.AddListener(() =>
            {
                IsAdding = true;
                RefreshRangePanel();
                EditRangeDetails(!RangeEditorMask.enabled);
            });

            RangeCancelDetailsButton.onClick.RemoveAllListeners();
            // Drops the typed range values and restores the selected range's stored values.
            RangeCancelDetailsButton.onClick.AddListener(() =>
            {
                IsAdding = false;
                RefreshRangePanel();
                EditRangeDetails(false);
            });

            RangeChangeDetailsButton.onClick.RemoveAllListeners();
            // A failed validation returns false, which keeps edit mode on so the user can correct
            // the numbers. The rejection message comes from ValidateRange.
            RangeChangeDetailsButton.onClick.AddListener(() =>
            {
                var success = true;
                if (RangeEditorMask.enabled)
                {
                    if (!IsAdding) success = SaveRangeDetails();
                    else success = AddRange();
                }
                if (success) EditRangeDetails(!RangeEditorMask.enabled);
            });

            /*****/
            ItemGoBackButton.onClick.RemoveAllListeners();
            // Clears the item selection before returning to ranges. CurrentlySelectedRange is
            // kept, so that range stays highlighted.
            ItemGoBackButton.onClick.AddListener(() =>
            {
                CurrentlySelectedItem = null;
                OpenPanelLevel(2);
            });

            ItemAddItemButton.onClick.RemoveAllListeners();
            ItemAddItemButton.onClick.AddListener(() =>
            {
                IsAdding = true;
                RefreshItemPanel();
                EditItemDetails(!ItemEditorMask.enabled);
            });

            ItemCancelDetailsButton.onClick.RemoveAllListeners();
            ItemCancelDetailsButton.onClick.AddListener(() =>
            {
                IsAdding = false;
                RefreshItemPanel();
                EditItemDetails(false);
            });

            ItemChangeDetailsButton.onClick.RemoveAllListeners();
            // As with ranges, a failed ValidateItem leaves the item editor in edit mode.
            ItemChangeDetailsButton.onClick.AddListener(() =>
            {
                var success = true;
                if (ItemEditorMask.enabled)
                {
                    if (!IsAdding) success = SaveItemDetails();
                    else success = AddItem();
                }
                if (success) EditItemDetails(!ItemEditorMask.enabled);
            });

            // The three labels are paired in order with the values 1, 0 and -1. Item FStatus is
            // stored as one of these values and is converted to and from the dropdown index with
            // GetIntValueByIndex and GetIndex.
            FriendlyStatusDropdown.SetUpDropdown(new List<string>() { "Friend", "Neutral", "Enemy"}, (Sprite[])null, (List<string>)null, new List<int>() { 1, 0, -1});

            // Opening level 1 after all the wiring makes the table panel reflect the current
            // selection.
            OpenPanelLevel(1);

            /*****/
            EditRangeDetails(false);
            // All three editors start in view mode. Open comes last, so the dialog appears already
            // filled.
            EditItemDetails(false);
            EditHeaderDetails(false);
            Open(false);
        }

        private void PressButton1Cancel()
        {
            // Asks for confirmation first. Every edit went straight into the shared lists, so only
            // the LoadJSON call on "Lose Changes" stands between them and the caller. "Go Back"
            // does nothing and leaves the dialog open.
            ModalPanelDetails details = new ModalPanelDetails("", "Exit without saving?");

            EventButtonDetails button1Details = new EventButtonDetails("Lose Changes", () =>
            {
                CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.LoadJSON();
                ThisDialog.Button1Details.Action();
                Close();
            });
            details.Button1Details = button1Details;

            EventButtonDetails button2Details = new EventButtonDetails("Go Back", () => { });
            details.Button2Details = button2Details;

            CS_DialogModule.DialogController.AskQuestion(details, true);
        }

        private void PressButton2Save()
        {
            // Persists the tables first, then rebuilds the lookup, because tables may have been
            // added, removed or reordered. Only after that does it run the caller's callback and
            // close.
            CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RebuildLookup();
            ThisDialog.Button2Details.Action();
            Close();
        }

        private void PressButton3Custom()
        {
            // Runs the caller's action and closes without saving or reloading, so the in-memory
            // edits stay as they are.
            ThisDialog.Button3Details.Action();
            Close();
        }

        private void PressButton4Custom()
        {
            // Same as the third button: no save and no reload.
            ThisDialog.Button4Details.Action();
            Close();
        }

        /*==========================================================================================================*/
        //Other Things
        private void OpenPanelLevel(int _Level)
        {
            // Exactly one of the three panels is active for levels 1 to 3; any other value hides
            // all three and refreshes nothing.
            HeaderPanel.gameObject.SetActive(_Level == 1);
            RangePanel.gameObject.SetActive(_Level == 2);
            ItemPanel.gameObject.SetActive(_Level == 3);

            if (_Level == 1) RefreshHeaderPanel();
            else if (_Level == 2)
            {
                // The first visit builds the list view; later visits rebind it to the selected
                // table's ranges. Either way a table must be selected, because
                // CurrentlySelectedHeader is read without a null check.
                if (!RangeListSetup) PopulateRangeScrollSelect();
                else
                {
                    // A missing range list is created and attached to the table, so ranges added
                    // later are stored on it.
                    if (CurrentlySelectedHeader.EncounterRanges == null) CurrentlySelectedHeader.EncounterRanges = new List<DS_RandomEncountersJSON.DS_RandomEncounterDataRangeData>();
                    RangeList = CurrentlySelectedHeader.EncounterRanges;
                    // Ranges are re-sorted ascending by RangeFrom on every visit. For example,
                    // 7-12 and 1-6 are shown as 1-6 and 7-12, so an order made with the move
                    // buttons lasts only until the next visit.
                    RangeList.Sort((x, y) => x.RangeFrom - y.RangeFrom);
                    RangeScrollListView.SetListItemCount(RangeList.Count, false);
                    RangeScrollListView.RefreshAllShownItem();
                    // With ranges present, the current selection is kept, so coming back from the
                    // item level still highlights the range just edited. With none, the selection
                    // is cleared.
                    if (RangeList != null && RangeList.Count > 0) RangeScrollListView.MovePanelToItemIndex(0, 0);
                    else CurrentlySelectedRange = null;
                    RefreshRangePanel();
                }
            }
            else if (_Level == 3)
            {
                if (!ItemListSetup) PopulateItemScrollSelect();
                else
                {
                    // Same rebinding as the range level; a range must be selected here.
                    if (CurrentlySelectedRange.EncounterItems == null) CurrentlySelectedRange.EncounterItems = new List<DS_RandomEncountersJSON.DS_RandomEncounterDataRangeItemData>();
                    ItemList = CurrentlySelectedRange.EncounterItems;
                    // Sorts by ItemName in descending order (y is compared with x), then by
                    // NPCName in ascending order. For example, "Goblin", "Orc" and "" become
                    // "Orc", "Goblin", "", so NPC-only entries with an empty item name fall to the
                    // end.
                    ItemList.Sort((x, y) => { var score = String.Compare(y.ItemName, x.ItemName); if (score == 0) score = String.Compare(x.NPCName, y.NPCName); return score; });
                    ItemScrollListView.SetListItemCount(ItemList.Count, false);
                    ItemScrollListView.RefreshAllShownItem();
                    if (ItemList != null && ItemList.Count > 0) ItemScrollListView.MovePanelToItemIndex(0, 0);
                    else CurrentlySelectedItem = null;
                    RefreshItemPanel();
                }
            }
        }

        private void DrawRollSelect()
        {
            // Opens the draw/roll picker preselected with the current dice value. "Use" takes only
            // the first chosen entry and pairs its name with its abbreviation, the same pairing
            // RefreshHeaderPanel rebuilds from a stored Dice key.
            ModalPanelDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>> details = new ModalPanelDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Draw/Roll Compendium", "Draw/Roll Compendium");
            EventButtonDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>> button1Details = new EventButtonDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Close", (x) => { });
            EventButtonDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>> button2Details = new EventButtonDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Use Draw/Roll", (x) =>
            {
                if (x != null && x.Count > 0) HeaderDiceText.AssignValues(x[0].Name, x[0].Abbr);
            });
            details.Button1Details = button1Details;
            details.Button2Details = button2Details;
            CS_DialogGameModule.DialogController.DrawRollMultiSelectDialog(details, false, HeaderDiceText.GetDBValue(), null, false);
        }

        /*==========================================================================================================*/
        //Header Level Stuff
        private void AddHeader()
        {
            DS_RandomEncountersJSON.DS_RandomEncounterData rng = new DS_RandomEncountersJSON.DS_RandomEncounterData();
            // The new TableID is one above the highest existing ID, or 1 for an empty list. For
            // example, IDs 1, 4 and 2 give 5; if 5 is later removed, the next new table gets 5
            // again.
            rng.TableID = CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData.Count == 0 ? 1 : CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData.Max(u => u.TableID) + 1;
            rng.TableName = HeaderNameText.text;
            rng.Dice = HeaderDiceText.GetDBValue();
            rng.Description = HeaderDescriptionText.text;
            rng.EncounterRanges = new List<DS_RandomEncountersJSON.DS_RandomEncounterDataRangeData>();
            // Appended at the end and selected. The list is not re-sorted by name until the dialog
            // is next opened.
            HeaderList.Add(rng);
            CurrentlySelectedHeader = rng;
            HeaderScrollListView.SetListItemCount(HeaderList.Count, false);
            HeaderScrollListView.RefreshAllShownItem();
            HeaderScrollListView.MovePanelToItemIndex(HeaderList.Count - 1, 0);
            // Clearing IsAdding before the refresh makes the panel show the new table's stored
            // values instead of blanks.
            IsAdding = false;
            RefreshHeaderPanel();
        }

        private void _RemoveHeader()
        {
            // The Yes handler reads CurrentlySelectedHeader when it is pressed, not when the
            // question is built, so it checks again that the selection is still in the list.
            if (CurrentlySelectedHeader == null) return;
            ModalPanelDetails details = new ModalPanelDetails("Remove \"" + CurrentlySelectedHeader.TableName + "\"", "Are you absolutely sure you want to remove \"" + CurrentlySelectedHeader.TableName + "\"?");
            EventButtonDetails button1Details = new EventButtonDetails("Yes", () =>
            {
                if (HeaderList.IndexOf(CurrentlySelectedHeader) < 0) return;
                var prevItem = HeaderList.IndexOf(CurrentlySelectedHeader);
                HeaderList.RemoveAt(HeaderList.IndexOf(CurrentlySelectedHeader));
                HeaderScrollListView.SetListItemCount(HeaderList.Count, false);
                HeaderScrollListView.RefreshAllShownItem();
                // Scrolls to the entry before the removed one; removing index 3 scrolls to index
                // 2.
                HeaderScrollListView.MovePanelToItemIndex(prevItem - 1, 0);
                CurrentlySelectedHeader = null;
                RefreshHeaderPanel();
            });
            details.Button1Details = button1Details;

            EventButtonDetails button2Details = new EventButtonDetails("No", () => { });
            details.Button2Details = button2Details;

            CS_DialogModule.DialogController.AskQuestionScroller(details, true);
        }

        private void MoveHeaderLine(bool _MoveUp)
        {
            // Moves the selected table one place by removing it and inserting it next to its old
            // spot. [A,B,C] with B moved up becomes [B,A,C]; moved down it becomes [A,C,B]. The
            // first row cannot move up and the last cannot move down. The next opening re-sorts
            // the tables by name.
            if (CurrentlySelectedHeader == null || HeaderList.IndexOf(CurrentlySelectedHeader) < 0) return;
            var currentItem = HeaderList.IndexOf(CurrentlySelectedHeader);
            if (_MoveUp && currentItem == 0) return;
            if (!_MoveUp && currentItem >= HeaderList.Count - 1) return;
            var temp = CurrentlySelectedHeader;
            HeaderList.RemoveAt(currentItem);
            HeaderList.Insert((_MoveUp ? currentItem - 1 : currentItem + 1), temp);
            CurrentlySelectedHeader = temp;
            HeaderScrollListView.SetListItemCount(HeaderList.Count, false);
            HeaderScrollListView.RefreshAllShownItem();
            HeaderScrollListView.MovePanelToItemIndex(HeaderList.IndexOf(CurrentlySelectedHeader), 0);
        }

        private void EditHeaderDetails(bool _EditingMode)
        {
            // The mask's enabled state doubles as the edit-mode flag read by the Add and Change
            // handlers. Field backgrounds and interactivity follow it, the Change button reads
            // "Save" while editing, and Cancel is usable only in edit mode.
            HeaderEditorMask.enabled = _EditingMode;
            HeaderNameText.targetGraphic.enabled = _EditingMode;
            HeaderDiceText.InputFieldButton.targetGraphic.enabled = _EditingMode;
            HeaderDescriptionText.targetGraphic.enabled = _EditingMode;

            HeaderNameText.interactable = _EditingMode;
            HeaderDiceText.InputFieldButton.interactable = _EditingMode;
            HeaderDescriptionText.interactable = _EditingMode;
            HeaderChangeDetailsButton.GetComponentInChildren<TextMeshProUGUI>().text = _EditingMode ? "Save" : "Change";
            HeaderCancelDetailsButton.interactable = _EditingMode;
        }

        private void RefreshHeaderPanel()
        {
            // Three states: adding (blank fields), a table selected (its values), or none
            // (placeholder text with both buttons disabled, so Change cannot save onto a null
            // table).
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
                // A dice key found in the draw/roll lookup is shown with its display name; an
                // unknown key is shown raw; a null key shows empty.
                if (CurrentlySelectedHeader.Dice != null && CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.LookUpDrawRollType.ContainsKey(CurrentlySelectedHeader.Dice))
                    HeaderDiceText.AssignValues(CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData[CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.LookUpDrawRollType[CurrentlySelectedHeader.Dice]].Name, CurrentlySelectedHeader.Dice);
                else if (CurrentlySelectedHeader.Dice != null)
                    HeaderDiceText.AssignValues(CurrentlySelectedHeader.Dice);
                else HeaderDiceText.AssignValues("");
                HeaderDescriptionText.text = CurrentlySelectedHeader.Description;

                HeaderChangeDetailsButton.interactable = true;
                HeaderCancelDetailsButton.interactable = false;
            }
            else
            {
                HeaderNameText.text = "Nothing Selected";
                HeaderDiceText.AssignValues("Nothing Selected");
                HeaderDescriptionText.text = "Nothing Selected";

                HeaderChangeDetailsButton.interactable = false;
                HeaderCancelDetailsButton.interactable = false;
            }
        }

        private void SaveHeaderDetails()
        {
            // Writes the fields into the selected table in place and redraws only its row. Change
            // is disabled when nothing is selected, so a selection exists here.
            CurrentlySelectedHeader.TableName = HeaderNameText.text;
            CurrentlySelectedHeader.Dice = HeaderDiceText.GetDBValue();
            CurrentlySelectedHeader.Description = HeaderDescriptionText.text;
            HeaderScrollListView.RefreshItemByItemIndex(HeaderList.IndexOf(CurrentlySelectedHeader));
            RefreshHeaderPanel();
            IsAdding = false;
        }

        private void PopulateHeaderScrollSelect()
        {
            // Tables are sorted by TableName each time the dialog opens.
            HeaderList = CS_GlobalData.GlobalDataInstance.RandomEncounterTableData.RandomEncountersJSON.RandomEncounterData;
            HeaderList.Sort((x, y) => String.Compare(x.TableName, y.TableName));
            // Drops a selection kept from an earlier opening if that table is no longer in the
            // list.
            if (HeaderList == null || !HeaderList.Contains(CurrentlySelectedHeader)) CurrentlySelectedHeader = null;

            int jumpToItem = 0;

            HeaderScrollListView.enabled = true;
            // InitListView binds OnHeaderGetItemByIndex once; later openings only reset the count
            // and redraw the rows.
            if (!HeaderListSetup) HeaderScrollListView.InitListView(HeaderList != null ? HeaderList.Count : 0, OnHeaderGetItemByIndex);
            else
            {
                HeaderScrollListView.SetListItemCount(HeaderList != null ? HeaderList.Count : 0, false);
                HeaderScrollListView.RefreshAllShownItem();
            }
            HeaderListSetup = true;
            // Starts scrolled to the first table.
            if (HeaderList != null && HeaderList.Count > 0) HeaderScrollListView.MovePanelToItemIndex(jumpToItem, 0);
            else CurrentlySelectedHeader = null;
        }

        private LoopListViewItem2 OnHeaderGetItemByIndex(LoopListView2 listView, int index)
        {
            // Called by the list view for each row it shows. It picks the "Selected" prefab for
            // the selected row, so the highlight comes from prefab choice and a selection change
            // must redraw both the old and the new row.
            if (index < 0 || index >= HeaderList.Count) return null;

            var details = HeaderList[index];

            if (details == null) return null;

            LoopListViewItem2 item;
            if (CurrentlySelectedHeader != null && index == HeaderList.IndexOf(CurrentlySelectedHeader)) item = listView.NewListViewItem("ListItemRandomEncounter1stEditorSelected");
            else item = listView.NewListViewItem("ListItemRandomEncounter1stEditor");

            CS_ListItemRandomEncounter1stEditor itemScript = item.GetComponent<CS_ListItemRandomEncounter1stEditor>();

            // Pooled row objects are reused, so Init runs only the first time a given row object
            // is handed out.
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                itemScript.Init();
            }

            UnityAction<DS_RandomEncountersJSON.DS_RandomEncounterData> selectFunction = (x) =>
            {
                // Clicking the selected row deselects it. With row 2 selected, clicking row 2 sets
                // the selection to null and redraws index -1 and row 2; clicking row 4 selects it
                // and redraws rows 4 and 2.
                int prevSelection = HeaderList.IndexOf(CurrentlySelectedHeader);
                if (prevSelection != HeaderList.IndexOf(x)) CurrentlySelectedHeader = x;
                else CurrentlySelectedHeader = null;
                HeaderScrollListView.RefreshItemByItemIndex(HeaderList.IndexOf(CurrentlySelectedHeader));
                HeaderScrollListView.RefreshItemByItemIndex(prevSelection);
            };

            UnityAction goToActionFunction = () =>
            {
                // The range level reads CurrentlySelectedHeader, not the row this closure was
                // built for, so a table must already be selected.
                OpenPanelLevel(2);
            };

            UnityAction removeActionFunction = () =>
            {
                _RemoveHeader();
            };

            UnityAction moveUpFunction = () =>
            {
                MoveHeaderLine(true);
            };

            UnityAction moveDownFunction = () =>
            {
                MoveHeaderLine(false);
            };

            // The flag tells the row script whether it is drawn as the selected row.
            if (CurrentlySelectedHeader != null && index == HeaderList.IndexOf(CurrentlySelectedHeader)) itemScript.SetItemData(details, selectFunction, removeActionFunction, goToActionFunction, moveUpFunction, moveDownFunction, true, index);
            else itemScript.SetItemData(details, selectFunction, removeActionFunction, goToActionFunction, moveUpFunction, moveDownFunction, false, index);
            // Each row build also reloads the detail panel from IsAdding and the current
            // selection, keeping it in step with the list after selection changes.
            RefreshHeaderPanel();
            return item;
        }

        /*==========================================================================================================*/
        //Header Range Stuff
        private bool ValidateRange()
        {
            // A range is valid when both texts parse as integers, the minimum does not exceed the
            // maximum, and both are above zero. "3" and "8" pass; "8" and "3" fail; "0" and "5"
            // fail; "abc" fails with the minimum message. Each failure shows its message and
            // returns false.
            if(!Int32.TryParse(RangeFromText.text, out int rFrom))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Minimum Range", 0f);
                return false;
            }
            if (!Int32.TryParse(RangeToText.text, out int rTo))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Maximum Range", 0f);
                return false;
            }
            if (rFrom > rTo || rFrom <= 0 || rTo <= 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Minimum Range cannot be greater than the maximum and both must be more than zero", 0f);
                return false;
            }

            return true;
        }

        private bool AddRange()
        {
            // Parsing happens only after validation, so the Int32.Parse calls below receive text
            // that is known to parse.
            if (!ValidateRange()) return false;

            DS_RandomEncountersJSON.DS_RandomEncounterDataRangeData rng = new DS_RandomEncountersJSON.DS_RandomEncounterDataRangeData();
            rng.RangeFrom = Int32.Parse(RangeFromText.text);
            rng.RangeTo = Int32.Parse(RangeToText.text);
            rng.RangeName = RangeNameText.text;
            // The new range gets an empty entry list, so the item level always has a list to bind
            // to.
            rng.EncounterItems = new List<DS_RandomEncountersJSON.DS_RandomEncounterDataRangeItemData>();
            // Appended at the end; the RangeFrom sort is applied only on the next visit to this
            // level.
            RangeList.Add(rng);
            CurrentlySelectedRange = rng;
            RangeScrollListView.SetListItemCount(RangeList.Count, false);
            RangeScrollListView.RefreshAllShownItem();
            RangeScrollListView.MovePanelToItemIndex(RangeList.Count - 1, 0);
            IsAdding = false;
            RefreshRangePanel();
            return true;
        }

        private void _RemoveRange()
        {
            // The Yes handler reads CurrentlySelectedRange when pressed, so it checks again that
            // the range is still in the list.
            if (CurrentlySelectedRange == null) return;
            ModalPanelDetails details = new ModalPanelDetails("Remove Selected Range", "Are you absolutely sure you want to remove the selected range?");
            EventButtonDetails button1Details = new EventButtonDetails("Yes", () =>
            {
                if (RangeList.IndexOf(CurrentlySelectedRange) < 0) return;
                var prevItem = RangeList.IndexOf(CurrentlySelectedRange);
                RangeList.RemoveAt(RangeList.IndexOf(CurrentlySelectedRange));
                RangeScrollListView.SetListItemCount(RangeList.Count, false);
                RangeScrollListView.RefreshAllShownItem();
                // Scrolls to the entry before the removed one, as the table removal does.
                RangeScrollListView.MovePanelToItemIndex(prevItem - 1, 0);
                CurrentlySelectedRange = null;
                RefreshRangePanel();
            });
            details.Button1Details = button1Details;

            EventButtonDetails button2Details = new EventButtonDetails("No", () => { });
            details.Button2Details = button2Details;

            CS_DialogModule.DialogController.AskQuestionScroller(details, true);
        }

        private void MoveRangeLine(bool _MoveUp)
        {
            // Same remove-then-insert move as for tables. The RangeFrom sort on the next visit
            // replaces this order.
            if (CurrentlySelectedRange == null || RangeList.IndexOf(CurrentlySelectedRange) < 0) return;
            var currentItem = RangeList.IndexOf(CurrentlySelectedRange);
            if (_MoveUp && currentItem == 0) return;
            if (!_MoveUp && currentItem >= RangeList.Count - 1) return;
            var temp = CurrentlySelectedRange;
            RangeList.RemoveAt(currentItem);
            RangeList.Insert((_MoveUp ? currentItem - 1 : currentItem + 1), temp);
            CurrentlySelectedRange = temp;
            RangeScrollListView.SetListItemCount(RangeList.Count, false);
            RangeScrollListView.RefreshAllShownItem();
            RangeScrollListView.MovePanelToItemIndex(RangeList.IndexOf(CurrentlySelectedRange), 0);
        }

        private void EditRangeDetails(bool _EditingMode)
        {
            // Same edit-mode toggle as the table editor, using the range mask as the flag.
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

        private void RefreshRangePanel()
        {
            // Same three states as the table panel: blank, selected values, or placeholder text
            // with both buttons disabled.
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
            else
            {
                RangeFromText.text = "Nothing Selected";
                RangeToText.text = "Nothing Selected";
                RangeNameText.text = "Nothing Selected";

                RangeChangeDetailsButton.interactable = false;
                RangeCancelDetailsButton.interactable = false;
            }
        }

        private bool SaveRangeDetails()
        {
            // A failed check leaves the range unchanged and returns false, which keeps the editor
            // in edit mode. A changed RangeFrom does not re-sort the list until the next visit.
            if (!ValidateRange()) return false;
            CurrentlySelectedRange.RangeFrom = Int32.Parse(RangeFromText.text);
            CurrentlySelectedRange.RangeTo = Int32.Parse(RangeToText.text);
            CurrentlySelectedRange.RangeName = RangeNameText.text;
            RangeScrollListView.RefreshItemByItemIndex(RangeList.IndexOf(CurrentlySelectedRange));
            RefreshRangePanel();
            IsAdding = false;
            return true;
        }

        private void PopulateRangeScrollSelect()
        {
            // Runs only on the first visit to the range level. The bound callback reads the
            // RangeList field at call time, so later visits only need to re-point that field.
            if (CurrentlySelectedHeader.EncounterRanges == null) CurrentlySelectedHeader.EncounterRanges = new List<DS_RandomEncountersJSON.DS_RandomEncounterDataRangeData>();
            RangeList = CurrentlySelectedHeader.EncounterRanges;
            RangeList.Sort((x, y) => x.RangeFrom - y.RangeFrom);

            int jumpToItem = 0;

            RangeScrollListView.enabled = true;
            RangeScrollListView.InitListView(RangeList != null ? RangeList.Count : 0, OnRangeGetItemByIndex);
            if (RangeList != null && RangeList.Count > 0) RangeScrollListView.MovePanelToItemIndex(jumpToItem, 0);
            else CurrentlySelectedRange = null;
            RefreshRangePanel();
            RangeListSetup = true;
        }

        private LoopListViewItem2 OnRangeGetItemByIndex(LoopListView2 listView, int index)
        {
            // Row builder for ranges. It follows the table version: a "Selected" prefab for the
            // selected row and one Init per pooled row object.
            if (index < 0 || index >= RangeList.Count) return null;

            var details = RangeList[index];

            if (details == null) return null;

            LoopListViewItem2 item;
            if (CurrentlySelectedRange != null && index == RangeList.IndexOf(CurrentlySelectedRange)) item = listView.NewListViewItem("ListItemRandomEncounter2ndEditorSelected");
            else item = listView.NewListViewItem("ListItemRandomEncounter2ndEditor");

            CS_ListItemRandomEncounter2ndEditor itemScript = item.GetComponent<CS_ListItemRandomEncounter2ndEditor>();

            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                itemScript.Init();
            }

            UnityAction<DS_RandomEncountersJSON.DS_RandomEncounterDataRangeData> selectFunction = (x) =>
            {
                // Same select-or-deselect toggle as the table rows.
                int prevSelection = RangeList.IndexOf(CurrentlySelectedRange);
                if (prevSelection != RangeList.IndexOf(x)) CurrentlySelectedRange = x;
                else CurrentlySelectedRange = null;
                RangeScrollListView.RefreshItemByItemIndex(RangeList.IndexOf(CurrentlySelectedRange));
                RangeScrollListView.RefreshItemByItemIndex(prevSelection);
            };

            UnityAction goToActionFunction = () =>
            {
                // The item level reads CurrentlySelectedRange, so a range must already be
                // selected.
                OpenPanelLevel(3);
            };

            UnityAction removeActionFunction = () =>
            {
                _RemoveRange();
            };

            UnityAction moveUpFunction = () =>
            {
                MoveRangeLine(true);
            };

            UnityAction moveDownFunction = () =>
            {
                MoveRangeLine(false);
            };

            if (CurrentlySelectedRange != null && index == RangeList.IndexOf(CurrentlySelectedRange)) itemScript.SetItemData(details, selectFunction, removeActionFunction, goToActionFunction, moveUpFunction, moveDownFunction, true, index);
            else itemScript.SetItemData(details, selectFunction, removeActionFunction, goToActionFunction, moveUpFunction, moveDownFunction, false, index);
            // Keeps the range detail panel in step with each list redraw.
            RefreshRangePanel();
            return item;
        }

        /*==========================================================================================================*/
        //Header Item Stuff
        private void ItemSelect()
        {
            // Opens the monster picker preselected with the current name. "Use" takes the first
            // monster, copies its HP into both HP fields as a fixed range, and clears the NPC, so
            // an entry holds a monster or an NPC, not both.
            ModalPanelDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>> details = new ModalPanelDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>>("Monster Compendium", "Monster Compendium");
            EventButtonDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>> button1Details = new EventButtonDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>>("Close", (x) => { });
            EventButtonDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>> button2Details = new EventButtonDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>>("Use Monster", (x) =>
            {
                if (x != null && x.Count > 0)
                {
                    ItemName.AssignValues(x[0].Name);
                    ItemHPMin.text = x[0].HP.ToString();
                    ItemHPMax.text = ItemHPMin.text;
                    ItemNPC.Clear();
                }
            });
            details.Button1Details = button1Details;
            details.Button2Details = button2Details;
            CS_DialogGameModule.DialogController.MonsterMultiSelectDialog(details, false, ItemName.GetDBValue(), null, false, true);
        }

        private void NPCSelect()
        {
            // NPCs can only be picked while a campaign is active; otherwise a message is shown and
            // nothing opens.
            if (String.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("NPC's are only selectable inside a campaign.", 0f);
                return;
            }

            ModalPanelDetails<UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>> details = new ModalPanelDetails<UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>>("NPC Compendium", "NPC Compendium");
            EventButtonDetails<UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>> button1Details = new EventButtonDetails<UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>>("Close", (x) => { });
            EventButtonDetails<UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>> button2Details = new EventButtonDetails<UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>>("Use NPC", (x) =>
            {
                if (x != null && x.Count > 0)
                {
                    // Stores the NPC's name and ID, zeroes both HP fields (ValidateItem also
                    // forces zero for NPC entries) and clears the monster name.
                    ItemNPC.AssignValues(x[0].CharacterName, x[0].CharacterID);
                    ItemHPMin.text = "0";
                    ItemHPMax.text = "0";
                    ItemName.Clear();
                    // Stamps the table with the current campaign at pick time, before the entry is
                    // saved. The item rows receive this CampaignID.
                    CurrentlySelectedHeader.CampaignID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID;
                }
            });
            details.Button1Details = button1Details;
            details.Button2Details = button2Details;
            CS_DialogGameModule.DialogController.NPCMultiSelectDialog(details, false, ItemNPC.GetDBValue(), null, false, false);
        }

        private bool ValidateItem()
        {
            // Quantity rules: the minimum may be zero, the maximum must be at least 1, and the
            // minimum must not exceed the maximum. "0" and "3" pass; "2" and "1" fail; "0" and "0"
            // fail.
            if (!Int32.TryParse(ItemQtyMin.text, out int rQMin))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Minimum Quantity", 0f);
                return false;
            }
            if (!Int32.TryParse(ItemQtyMax.text, out int rQMax))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Maximum Quantity", 0f);
                return false;
            }
            if (rQMin > rQMax || rQMin < 0 || rQMax <= 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Minimum Quantity cannot be greater than the maximum and both must be more than zero", 0f);
                return false;
            }

            // HP is checked with the same rules only for monster entries. For an NPC entry the HP
            // text is set to "0", so the later Int32.Parse reads 0 whatever the fields held.
            if (String.IsNullOrEmpty(ItemNPC.GetDBValue()))
            {
                if (!Int32.TryParse(ItemHPMin.text, out int rHPMin))
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("Invalid Minimum HP Max", 0f);
                    return false;
                }
                if (!Int32.TryParse(ItemHPMax.text, out int rHPMax))
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("Invalid Maximum HP Max", 0f);
                    return false;
                }
                if (rHPMin > rHPMax || rHPMin < 0 || rHPMax <= 0)
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("Minimum HP Max cannot be greater than the maximum and both must be more than zero", 0f);
                    return false;
                }
            }
            else
            {
                ItemHPMin.text = "0";
                ItemHPMax.text = "0";
            }

            return true;
        }

        private bool AddItem()
        {
            // Runs only after ValidateItem passes, so every Int32.Parse below receives parseable
            // text.
            if (!ValidateItem()) return false;

            DS_RandomEncountersJSON.DS_RandomEncounterDataRangeItemData rng = new DS_RandomEncountersJSON.DS_RandomEncounterDataRangeItemData();
            rng.ItemName = ItemName.GetDBValue();
            rng.QtyMin = Int32.Parse(ItemQtyMin.text);
            rng.QtyMax = Int32.Parse(ItemQtyMax.text);
            rng.HPMin = Int32.Parse(ItemHPMin.text);
            rng.HPMax = Int32.Parse(ItemHPMax.text);
            // NPCName holds the picker's stored value, which RefreshItemPanel treats as a key into
            // the campaign NPC lookup.
            rng.NPCName = ItemNPC.GetDBValue();
            rng.GroupTogether = ItemGroupQtys.isOn;
            // Converts the dropdown index back to the stored value, for example the "Enemy" row to
            // -1.
            rng.FStatus = FriendlyStatusDropdown.GetIntValueByIndex(FriendlyStatusDropdown.DropDownField.value);
            // Appended at the end; the name sort is applied only on the next visit to this level.
            ItemList.Add(rng);
            CurrentlySelectedItem = rng;
            ItemScrollListView.SetListItemCount(ItemList.Count, false);
            ItemScrollListView.RefreshAllShownItem();
            ItemScrollListView.MovePanelToItemIndex(ItemList.Count - 1, 0);
            IsAdding = false;
            RefreshItemPanel();
            return true;
        }

        private void _RemoveItem()
        {
            if (CurrentlySelectedItem == null) return;
            // The label prefers the NPC value when it is set, otherwise the item name. It is cut
            // to 30 characters in the title and 80 in the question, so a 45-character name shows
            // its first 30 in the title and all of it in the question.
            string itemName = CurrentlySelectedItem.NPCName.Length == 0 ? CurrentlySelectedItem.ItemName : CurrentlySelectedItem.NPCName;
            ModalPanelDetails details = new ModalPanelDetails("Remove \"" + itemName.Substring(0, Mathf.Min(30, itemName.Length)) + "\"", "Are you absolutely sure you want to remove \"" + itemName.Substring(0, Mathf.Min(80, itemName.Length)) + "\"?");
            EventButtonDetails button1Details = new EventButtonDetails("Yes", () =>
            {
                // The Yes handler reads CurrentlySelectedItem when pressed, so it checks again
                // that the entry is still in the list.
                if (ItemList.IndexOf(CurrentlySelectedItem) < 0) return;
                var prevItem = ItemList.IndexOf(CurrentlySelectedItem);
                ItemList.RemoveAt(ItemList.IndexOf(CurrentlySelectedItem));
                ItemScrollListView.SetListItemCount(ItemList.Count, false);
                ItemScrollListView.RefreshAllShownItem();
                ItemScrollListView.MovePanelToItemIndex(prevItem - 1, 0);
                CurrentlySelectedItem = null;
                RefreshItemPanel();
            });
            details.Button1Details = button1Details;

            EventButtonDetails button2Details = new EventButtonDetails("No", () => { });
            details.Button2Details = button2Details;

            CS_DialogModule.DialogController.AskQuestionScroller(details, true);
        }

        private void MoveItemLine(bool _MoveUp)
        {
            // Same remove-then-insert move as the other levels. The name sort on the next visit
            // replaces this order.
            if (CurrentlySelectedItem == null || ItemList.IndexOf(CurrentlySelectedItem) < 0) return;
            var currentItem = ItemList.IndexOf(CurrentlySelectedItem);
            if (_MoveUp && currentItem == 0) return;
            if (!_MoveUp && currentItem >= ItemList.Count - 1) return;
            var temp = CurrentlySelectedItem;
            ItemList.RemoveAt(currentItem);
            ItemList.Insert((_MoveUp ? currentItem - 1 : currentItem + 1), temp);
            CurrentlySelectedItem = temp;
            ItemScrollListView.SetListItemCount(ItemList.Count, false);
            ItemScrollListView.RefreshAllShownItem();
            ItemScrollListView.MovePanelToItemIndex(ItemList.IndexOf(CurrentlySelectedItem), 0);
        }

        private void EditItemDetails(bool _EditingMode)
        {
            // Same edit-mode toggle, also covering the grouping toggle and the friendly-status
            // dropdown.
            ItemEditorMask.enabled = _EditingMode;
            ItemName.InputFieldButton.targetGraphic.enabled = _EditingMode;
            ItemQtyMin.targetGraphic.enabled = _EditingMode;
            ItemQtyMax.targetGraphic.enabled = _EditingMode;
            ItemHPMin.targetGraphic.enabled = _EditingMode;
            ItemHPMax.targetGraphic.enabled = _EditingMode;
            ItemNPC.InputFieldButton.targetGraphic.enabled = _EditingMode;
            ItemGroupQtys.targetGraphic.enabled = _EditingMode;

            ItemName.InputFieldButton.interactable = _EditingMode;
            ItemQtyMin.interactable = _EditingMode;
            ItemQtyMax.interactable = _EditingMode;
            ItemHPMin.interactable = _EditingMode;
            ItemHPMax.interactable = _EditingMode;
            ItemNPC.InputFieldButton.interactable = _EditingMode;
            ItemGroupQtys.interactable = _EditingMode;
            FriendlyStatusDropdown.SetEnabled(_EditingMode, true);
            ItemChangeDetailsButton.GetComponentInChildren<TextMeshProUGUI>().text = _EditingMode ? "Save" : "Change";
            ItemCancelDetailsButton.interactable = _EditingMode;
        }

        private void RefreshItemPanel()
        {
            // Adding blanks every field, sets the dropdown to the index for -1 and enables the NPC
            // field only inside a campaign.
            if (IsAdding)
            {
                ItemName.AssignValues("");
                ItemQtyMin.text = "";
                ItemQtyMax.text = "";
                ItemHPMin.text = "";
                ItemHPMax.text = "";
                ItemNPC.AssignValues("");
                ItemGroupQtys.isOn = false;
                FriendlyStatusDropdown.DropDownField.value = FriendlyStatusDropdown.GetIndex(-1);
                ItemNPC.enabled = !String.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
                ItemChangeDetailsButton.interactable = true;
                ItemCancelDetailsButton.interactable = true;
            }
            else if (CurrentlySelectedItem != null)
            {
                ItemName.AssignValues(CurrentlySelectedItem.ItemName);
                ItemQtyMin.text = CurrentlySelectedItem.QtyMin.ToString();
                ItemQtyMax.text = CurrentlySelectedItem.QtyMax.ToString();
                ItemHPMin.text = CurrentlySelectedItem.HPMin.ToString();
                ItemHPMax.text = CurrentlySelectedItem.HPMax.ToString();
                    // NPC display rules: outside a campaign the raw stored value is shown; an
                    // empty value stays empty; a value found in the campaign NPC lookup shows that
                    // NPC's name and ID; any other value shows empty, and saving the entry then
                    // writes an empty NPCName.
                    if (String.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID)) ItemNPC.AssignValues(CurrentlySelectedItem.NPCName);
                    else if (CurrentlySelectedItem.NPCName.Length == 0) ItemNPC.AssignValues("");
                    else if (CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.LookUpID.ContainsKey(CurrentlySelectedItem.NPCName)) ItemNPC.AssignValues(CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData[CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.LookUpID[CurrentlySelectedItem.NPCName]].CharacterName, CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData[CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.LookUpID[CurrentlySelectedItem.NPCName]].CharacterID);
                    else ItemNPC.AssignValues("");
                ItemNPC.enabled = !String.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
                ItemGroupQtys.isOn = CurrentlySelectedItem.GroupTogether;
                // Shows the stored FStatus by converting it to its dropdown index.
                FriendlyStatusDropdown.DropDownField.value = FriendlyStatusDropdown.GetIndex(CurrentlySelectedItem.FStatus);
                ItemChangeDetailsButton.interactable = true;
                ItemCancelDetailsButton.interactable = false;
            }
            else
            {
                // With nothing selected, placeholder text fills the fields and both buttons are
                // disabled, so nothing can be saved.
                ItemName.AssignValues("Nothing Selected");
                ItemQtyMin.text = "Nothing Selected";
                ItemQtyMax.text = "Nothing Selected";
                ItemHPMin.text = "Nothing Selected";
                ItemHPMax.text = "Nothing Selected";
                ItemNPC.AssignValues("Nothing Selected");
                ItemGroupQtys.isOn = false;
                    FriendlyStatusDropdown.DropDownField.value = FriendlyStatusDropdown.GetIndex(-1);
                    ItemNPC.enabled = !String.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
                ItemChangeDetailsButton.interactable = false;
                ItemCancelDetailsButton.interactable = false;
            }
        }

        private bool SaveItemDetails()
        {
            // Validates before overwriting anything; a failure returns false and the editor stays
            // in edit mode. The list is not re-sorted until the next visit.
            if (!ValidateItem()) return false;
            CurrentlySelectedItem.ItemName = ItemName.GetDBValue();
            CurrentlySelectedItem.QtyMin = Int32.Parse(ItemQtyMin.text);
            CurrentlySelectedItem.QtyMax = Int32.Parse(ItemQtyMax.text);
            CurrentlySelectedItem.HPMin = Int32.Parse(ItemHPMin.text);
            CurrentlySelectedItem.HPMax = Int32.Parse(ItemHPMax.text);
            CurrentlySelectedItem.NPCName = ItemNPC.GetDBValue();
            CurrentlySelectedItem.GroupTogether = ItemGroupQtys.isOn;
            CurrentlySelectedItem.FStatus = FriendlyStatusDropdown.GetIntValueByIndex(FriendlyStatusDropdown.DropDownField.value);
            ItemScrollListView.RefreshItemByItemIndex(ItemList.IndexOf(CurrentlySelectedItem));
            RefreshItemPanel();
            IsAdding = false;
            return true;
        }

        private void PopulateItemScrollSelect()
        {
            // Runs only on the first visit to the item level, creating a missing entry list on the
            // selected range; later visits rebind in OpenPanelLevel.
            if (CurrentlySelectedRange.EncounterItems == null) CurrentlySelectedRange.EncounterItems = new List<DS_RandomEncountersJSON.DS_RandomEncounterDataRangeItemData>();
            ItemList = CurrentlySelectedRange.EncounterItems;

            ItemList.Sort((x, y) => { var score = String.Compare(y.ItemName, x.ItemName); if (score == 0) score = String.Compare(x.NPCName, y.NPCName); return score; });

            int jumpToItem = 0;

            ItemScrollListView.enabled = true;
            ItemScrollListView.InitListView(ItemList != null ? ItemList.Count : 0, OnItemGetItemByIndex);
            if (ItemList != null && ItemList.Count > 0) ItemScrollListView.MovePanelToItemIndex(jumpToItem, 0);
            else CurrentlySelectedItem = null;
            RefreshItemPanel();
            ItemListSetup = true;
        }

        private LoopListViewItem2 OnItemGetItemByIndex(LoopListView2 listView, int index)
        {
            // Row builder for entries, following the other levels: a "Selected" prefab for the
            // selected row and one Init per pooled row object.
            if (index < 0 || index >= ItemList.Count) return null;

            var details = ItemList[index];

            if (details == null) return null;

            LoopListViewItem2 item;
            if (CurrentlySelectedItem != null && index == ItemList.IndexOf(CurrentlySelectedItem)) item = listView.NewListViewItem("ListItemRandomEncounter3rdEditorSelected");
            else item = listView.NewListViewItem("ListItemRandomEncounter3rdEditor");

            CS_ListItemRandomEncounter3rdEditor itemScript = item.GetComponent<CS_ListItemRandomEncounter3rdEditor>();

            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                itemScript.Init();
            }

            UnityAction<DS_RandomEncountersJSON.DS_RandomEncounterDataRangeItemData> selectFunction = (x) =>
            {
                // Same select-or-deselect toggle as the other levels.
                int prevSelection = ItemList.IndexOf(CurrentlySelectedItem);
                if (prevSelection != ItemList.IndexOf(x)) CurrentlySelectedItem = x;
                else CurrentlySelectedItem = null;
                ItemScrollListView.RefreshItemByItemIndex(ItemList.IndexOf(CurrentlySelectedItem));
                ItemScrollListView.RefreshItemByItemIndex(prevSelection);
            };

            UnityAction goToActionFunction = () =>
            {
                //We're at the bottom so there is no GoTo
            };

            UnityAction removeActionFunction = () =>
            {
                _RemoveItem();
            };

            UnityAction moveUpFunction = () =>
            {
                MoveItemLine(true);
            };

            UnityAction moveDownFunction = () =>
            {
                MoveItemLine(false);
            };

            // CurrentlySelectedHeader stays set while the item level is shown, because only
            // table-level actions clear it, so its CampaignID can be read here.
            if (CurrentlySelectedItem != null && index == ItemList.IndexOf(CurrentlySelectedItem)) itemScript.SetItemData(CurrentlySelectedHeader.CampaignID, details, selectFunction, removeActionFunction, goToActionFunction, moveUpFunction, moveDownFunction, true, index);
            else itemScript.SetItemData(CurrentlySelectedHeader.CampaignID, details, selectFunction, removeActionFunction, goToActionFunction, moveUpFunction, moveDownFunction, false, index);
            // Keeps the entry detail panel in step with each list redraw.
            RefreshItemPanel();
            return item;
        }
    }
}
