/*
 * Runs a two-level editor dialog for random roll tables: a scrolling list of tables, where each
 * table opens a second scrolling list of roll ranges with a minimum, maximum, description and
 * effect. OpenRandomDrawRollsSetup must run first. It binds the caller's ModalPanelDetails to up
 * to four footer buttons, wires every editor button, fills the table list and opens the dialog.
 * Both lists are the global RandomRollTablesData collections edited in place, so Save writes them
 * out and Cancel reloads them to throw edits away. The selection fields and IsAdding are shared by
 * the list cell callbacks and the details panels, which are redrawn from them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using SuperScrollView;
using SellaTro.Data;

namespace SellaTro
{
    /// <summary>
    /// Dialog whose footer buttons forward to the actions in the ModalPanelDetails passed at open,
    /// and whose body edits tables (headers) and their roll ranges (faces).
    /// </summary>
    public class CS_RandomDrawRollSetup : BC_DialogBox
    {
        [Header("Editor Specific Fields")]
        [SerializeField] private TextMeshProUGUI HeaderText = null;

        [Header("Dialog Fields")]
        [SerializeField] private Button button1 = null;
        [SerializeField] private Button button2 = null;
        [SerializeField] private Button button3 = null;
        [SerializeField] private Button button4 = null;
        [SerializeField] private TextMeshProUGUI button1Text = null;
        [SerializeField] private TextMeshProUGUI button2Text = null;
        [SerializeField] private TextMeshProUGUI button3Text = null;
        [SerializeField] private TextMeshProUGUI button4Text = null;
        /// <summary>
        /// The details passed at open. Each footer press invokes the matching Button*Details.Action
        /// from here before closing.
        /// </summary>
        private ModalPanelDetails ThisDialog;

        //  If the dialog needs setup based on the information given at open, it gets done here (lastly)
        public void OpenRandomDrawRollsSetup(ModalPanelDetails _DialogDetail)
        {
            // Stored first because the header text, the footer buttons and their press handlers
            // all read from it.
            ThisDialog = _DialogDetail;

            HeaderText.text = ThisDialog.Header;

            //  Default Values
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            // Every footer button starts hidden, so only those with non-null details in ThisDialog
            // are shown below.
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);

            //  Populate Data
            PopulateHeaderScrollSelect();

            // Listeners are cleared before adding, so reopening the dialog does not stack a second
            // handler on the same button.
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

            HeaderAddItemButton.onClick.RemoveAllListeners();
            // Enters add mode, which blanks the fields, and flips the editor. If the editor is
            // already open, this press closes it while still in add mode.
            HeaderAddItemButton.onClick.AddListener(() =>
            {
                IsAdding = true;
                RefreshHeaderPanel();
                EditHeaderDetails(!HeaderEditorMask.enabled);
            });

            HeaderCancelDetailsButton.onClick.RemoveAllListeners();
            HeaderCancelDetailsButton.onClick.AddListener(() =>
            {
                IsAdding = false;
                RefreshHeaderPanel();
                EditHeaderDetails(false);
            });

            HeaderChangeDetailsButton.onClick.RemoveAllListeners();
            // In edit mode, a press commits the fields, either as an edit of the selected table or
            // as a new one, depending on IsAdding. The editor is then toggled, so a press outside
            // edit mode just opens it.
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
            // The dice field is not typed into; its button opens a compendium picker through
            // DrawRollSelect.
            HeaderDiceText.InputFieldButton.onClick.AddListener(() =>
            {
                DrawRollSelect();
            });

            ItemGoBackButton.onClick.RemoveAllListeners();
            ItemGoBackButton.onClick.AddListener(() =>
            {
                // Clears the face selection before returning to the table list. The next table
                // opened then starts with nothing selected, unless the list view reselects a cell.
                CurrentlySelectedItem = null;
                OpenPanelLevel(1);
            });

            ItemAddItemButton.onClick.RemoveAllListeners();
            ItemAddItemButton.onClick.AddListener(() =>
            {
                IsAdding = true;
                RefreshFacePanel();
                EditFaceDetails(!ItemEditorMask.enabled);
            });

            ItemCancelDetailsButton.onClick.RemoveAllListeners();
            ItemCancelDetailsButton.onClick.AddListener(() =>
            {
                IsAdding = false;
                RefreshFacePanel();
                EditFaceDetails(false);
            });

            ItemChangeDetailsButton.onClick.RemoveAllListeners();
            // Unlike the header version, this only leaves edit mode when validation passes. Bad
            // min or max input keeps the editor open so it can be corrected.
            ItemChangeDetailsButton.onClick.AddListener(() =>
            {
                bool _SavedChanges = true;

                if (ItemEditorMask.enabled)
                {
                    if (!IsAdding) _SavedChanges = SaveFaceDetails();
                    else _SavedChanges = AddFace();
                }

                if (_SavedChanges) EditFaceDetails(!ItemEditorMask.enabled);
            });

            // Setup order: show the table level, force both editors out of edit mode, then call
            // Open(false) last, once every field and listener is in place.
            OpenPanelLevel(1);
            EditFaceDetails(false);
            EditHeaderDetails(false);
            Open(false);
        }

        /// <summary>
        /// Asks for confirmation in a nested dialog. Only "Lose Changes" discards; "Go Back" does
        /// nothing and leaves this editor open.
        /// </summary>
        private void PressButton1Cancel()
        {
            ModalPanelDetails _ExitCheck = new ModalPanelDetails("", "Exit without saving?");

            _ExitCheck.Button1Details = new EventButtonDetails("Lose Changes", () =>
            {
                // The table list is the global collection edited in place, so reloading it from
                // JSON is what undoes unsaved adds, edits, removals and reorders.
                CS_GlobalData.GlobalDataInstance.RandomRollTablesData.LoadJSON();
                ThisDialog.Button1Details.Action.Invoke();
                Close();
            });

            _ExitCheck.Button2Details = new EventButtonDetails("Go Back", () =>
            {
            });

            CS_DialogModule.DialogController.AskQuestion(_ExitCheck, true);
        }

        private void PressButton2Save()
        {
            // Persists the in-memory tables, then calls RebuildLookup on them, before running the
            // caller's save action and closing.
            CS_GlobalData.GlobalDataInstance.RandomRollTablesData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RebuildLookup();
            ThisDialog.Button2Details.Action.Invoke();
            Close();
        }

        private void PressButton3Custom()
        {
            ThisDialog.Button3Details.Action.Invoke();
            Close();
        }

        private void PressButton4Custom()
        {
            ThisDialog.Button4Details.Action.Invoke();
            Close();
        }


        //  Editor Functions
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

        [Header("Item Level Controls")]
        [SerializeField] private LoopListView2 ItemScrollListView = null;
        [SerializeField] private GameObject ItemPanel = null;
        [SerializeField] private Button ItemGoBackButton = null;
        [SerializeField] private Image ItemEditorMask = null;
        [SerializeField] private Button ItemChangeDetailsButton = null;
        [SerializeField] private Button ItemCancelDetailsButton = null;
        [SerializeField] private Button ItemAddItemButton = null;
        [Header("Item Level Fields")]
        [SerializeField] private TMP_InputField ItemMinText = null;
        [SerializeField] private TMP_InputField ItemMaxText = null;
        [SerializeField] private TMP_InputField ItemDescriptionText = null;
        [SerializeField] private TMP_InputField ItemEffectText = null;

        /// <summary>
        /// Points at the global RandomRollTableData list itself, not a copy. Every add, remove and
        /// move below changes the data that Save writes or Cancel reloads.
        /// </summary>
        private List<DS_RandomRollTablesJSON.DS_RandomRollTableData> HeaderList;
        private DS_RandomRollTablesJSON.DS_RandomRollTableData CurrentlySelectedHeader;
        /// <summary>
        /// Points at the selected table's RollItem list, so face edits land directly in that table.
        /// </summary>
        private List<DS_RandomRollTablesJSON.DS_RandomRollTableItemData> ItemList;
        private DS_RandomRollTablesJSON.DS_RandomRollTableItemData CurrentlySelectedItem;
        /// <summary>
        /// Set after the face list view's first InitListView. Later visits to level 2 only rebind
        /// and resize the view instead of initialising it again.
        /// </summary>
        private bool ItemListSetup = false;
        /// <summary>
        /// Shared by both panels: true while the details fields are blank for a new entry, instead
        /// of showing the selection.
        /// </summary>
        private bool IsAdding = false;

        /// <param name="_Level">0=null, 1=Header, 2=Items</param>
        private void OpenPanelLevel(int _Level)
        {
            // Only 1 and 2 show a panel. Any other value, such as 0, hides both.
            HeaderPanel.gameObject.SetActive(_Level == 1);
            ItemPanel.gameObject.SetActive(_Level == 2);

            if (_Level == 1) RefreshHeaderPanel();
            else if (_Level == 2)
            {
                // Level 2 dereferences CurrentlySelectedHeader, so it assumes a table is selected.
                // The cell's open-panel callback is the path that calls it.
                if (!ItemListSetup) PopulateFaceScrollSelect();
                else
                {
                    // A missing RollItem list is replaced with an empty one stored on the table,
                    // so faces added later are saved with it.
                    if (CurrentlySelectedHeader.RollItem == null) CurrentlySelectedHeader.RollItem = new List<DS_RandomRollTablesJSON.DS_RandomRollTableItemData>();
                    ItemList = CurrentlySelectedHeader.RollItem;
                    // Resizes the existing view to the newly bound table's faces and jumps to the
                    // first one, or clears the face selection when the table has none.
                    ItemScrollListView.SetListItemCount(ItemList.Count, false);
                    ItemScrollListView.RefreshAllShownItem();
                    if (ItemList != null && ItemList.Count > 0) ItemScrollListView.MovePanelToItemIndex(0, 0f);
                    else CurrentlySelectedItem = null;

                    RefreshFacePanel();
                }
            }
        }



        private void DrawRollSelect()
        {
            // The picker is typed to return a list of draw/roll types, though only the first
            // chosen entry is used.
            ModalPanelDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>> Multi_Question = new ModalPanelDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Draw/Roll Compendium", "Draw/Roll Compendium");

            Multi_Question.Button1Details = new EventButtonDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Close", x =>
            {
            }
            );
            Multi_Question.Button2Details = new EventButtonDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Use Draw/Roll", x =>
            {
                // Stores the type's Name for display and its Abbr as the value GetDBValue returns.
                // Header Dice therefore holds the abbreviation, which RefreshHeaderPanel looks up
                // again.
                if (x != null && x.Count > 0) HeaderDiceText.AssignValues(x[0].Name, x[0].Abbr);
            }
            );

            // Passes the current dice value so the picker can start from the existing choice.
            CS_DialogGameModule.DialogController.DrawRollMultiSelectDialog(Multi_Question, false, HeaderDiceText.GetDBValue(), null, false);
        }

        private void AddHeader()
        {
            DS_RandomRollTablesJSON.DS_RandomRollTableData _NewData = new DS_RandomRollTablesJSON.DS_RandomRollTableData();

            // New IDs are one above the current highest, or 1 for an empty list. For example,
            // existing IDs 1, 4 and 2 give 5.
            _NewData.TableID = CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RandomRollTableData.Count == 0 ? 1 : CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RandomRollTableData.Max(u => u.TableID) + 1;

            //  Get first Value from assigned dialog
            _NewData.Name = HeaderNameText.text;
            _NewData.Dice = HeaderDiceText.GetDBValue();
            _NewData.Description = HeaderDescriptionText.text;
            _NewData.RollItem = new List<DS_RandomRollTablesJSON.DS_RandomRollTableItemData>();

            // The new table is appended and selected, and the view scrolls to the last row. The
            // alphabetical sort only happens on the next PopulateHeaderScrollSelect.
            HeaderList.Add(_NewData);
            CurrentlySelectedHeader = _NewData;
            HeaderScrollListView.SetListItemCount(HeaderList.Count, false);
            HeaderScrollListView.RefreshAllShownItem();
            HeaderScrollListView.MovePanelToItemIndex(HeaderList.Count - 1, 0f);
            IsAdding = false;
            RefreshHeaderPanel();
        }

        private void _RemoveHeader()
        {
            // Nothing happens without a selection. Otherwise a confirmation dialog asks before
            // removing the table by name.
            if (CurrentlySelectedHeader == null) return;

            ModalPanelDetails _LeaveCheck = new ModalPanelDetails("Remove \"" + CurrentlySelectedHeader.Name + "\"", "Are you absolutely sure you want to remove \"" + CurrentlySelectedHeader.Name + "\"?");

            _LeaveCheck.Button1Details = new EventButtonDetails("Yes", () =>
            {
                // The index is rechecked inside the "Yes" handler because the selection may have
                // changed or been removed while the question was open.
                if (HeaderList.IndexOf(CurrentlySelectedHeader) < 0) return;
                int _IX = HeaderList.IndexOf(CurrentlySelectedHeader);
                HeaderList.RemoveAt(HeaderList.IndexOf(CurrentlySelectedHeader));
                HeaderScrollListView.SetListItemCount(HeaderList.Count, false);
                HeaderScrollListView.RefreshAllShownItem();
                // After removal the view scrolls to the row above the removed one, and the
                // selection is cleared.
                HeaderScrollListView.MovePanelToItemIndex(_IX - 1, 0f);
                CurrentlySelectedHeader = null;
                RefreshHeaderPanel();
            });

            _LeaveCheck.Button2Details = new EventButtonDetails("No", () =>
            {
            });

            CS_DialogModule.DialogController.AskQuestionScroller(_LeaveCheck, true);
        }

        //  Move line up and down
        private void MoveHeaderLine(bool _MoveUp)
        {
            // Moves the selected table one row. A missing selection, the top row moving up, or the
            // bottom row moving down are no-ops.
            if (CurrentlySelectedHeader == null || HeaderList.IndexOf(CurrentlySelectedHeader) < 0) return;

            int _IX = HeaderList.IndexOf(CurrentlySelectedHeader);

            if (_MoveUp && _IX == 0) return;
            else if (!_MoveUp && _IX >= HeaderList.Count - 1) return;

            DS_RandomRollTablesJSON.DS_RandomRollTableData _TempRef = CurrentlySelectedHeader;

            HeaderList.RemoveAt(_IX);
            // For example, with [A, B, C] and B moving up, _IX is 1. Removal gives [A, C], and
            // inserting at 0 gives [B, A, C].
            HeaderList.Insert(_MoveUp ? _IX - 1 : _IX + 1, _TempRef);

            CurrentlySelectedHeader = _TempRef;
            // The whole view is redrawn because two rows swapped, then it scrolls to the moved
            // row's new index.
            HeaderScrollListView.SetListItemCount(HeaderList.Count, false);
            HeaderScrollListView.RefreshAllShownItem();
            HeaderScrollListView.MovePanelToItemIndex(HeaderList.IndexOf(CurrentlySelectedHeader), 0f);
        }

        private void EditHeaderDetails(bool _EditingMode)
        {
            // The mask's enabled state doubles as the edit-mode flag that the Change/Save and Add
            // handlers read.
            HeaderEditorMask.enabled = _EditingMode;

            // Outside edit mode the input backgrounds are hidden and input is blocked, so the
            // fields read as plain labels.
            HeaderNameText.targetGraphic.enabled = _EditingMode;
            HeaderDiceText.InputFieldButton.targetGraphic.enabled = _EditingMode;
            HeaderDescriptionText.targetGraphic.enabled = _EditingMode;

            HeaderNameText.interactable = _EditingMode;
            HeaderDiceText.InputFieldButton.interactable = _EditingMode;
            HeaderDescriptionText.interactable = _EditingMode;

            // The same button reads "Save" while editing and "Change" otherwise. Its handler
            // relies on this pairing with the mask.
            HeaderChangeDetailsButton.GetComponentInChildren<TextMeshProUGUI>().text = (_EditingMode ? "Save" : "Change");
            HeaderCancelDetailsButton.interactable = _EditingMode;
        }

        /// <summary>
        /// Fills the table details from add mode (blank), the selected table, or a "Nothing
        /// Selected" placeholder. The Change button is disabled only when nothing is selected.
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
            else
            {
                if (CurrentlySelectedHeader != null)
                {
                    HeaderNameText.text = CurrentlySelectedHeader.Name;
                    // Dice is a key into LookUpDrawRollType, which gives an index into
                    // DrawRollTypeData. A known key shows that type's Name and keeps the key as
                    // the stored value.
                    if (CurrentlySelectedHeader.Dice != null && CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.LookUpDrawRollType.ContainsKey(CurrentlySelectedHeader.Dice)) HeaderDiceText.AssignValues(CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData[CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.LookUpDrawRollType[CurrentlySelectedHeader.Dice]].Name, CurrentlySelectedHeader.Dice);
                    else if (CurrentlySelectedHeader.Dice != null) HeaderDiceText.AssignValues(CurrentlySelectedHeader.Dice);
                    else HeaderDiceText.AssignValues("");
                    // When a table is selected but not being edited, Cancel is disabled because
                    // there is nothing to cancel.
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
        }

        /// <summary>
        /// Writes the fields into the selected table and redraws only its row. It assumes a
        /// selection exists, which the Change button being enabled implies.
        /// </summary>
        private void SaveHeaderDetails()
        {
            CurrentlySelectedHeader.Name = HeaderNameText.text;
            CurrentlySelectedHeader.Dice = HeaderDiceText.GetDBValue();
            CurrentlySelectedHeader.Description = HeaderDescriptionText.text;
            HeaderScrollListView.RefreshItemByItemIndex(HeaderList.IndexOf(CurrentlySelectedHeader));
            RefreshHeaderPanel();
            IsAdding = false;
        }

        //  Header SCROLLER element
        private void PopulateHeaderScrollSelect()
        {
            // Binds to the global list and sorts it by name in place with string.Compare, which is
            // culture-sensitive and places null names first. The saved order follows this sort.
            HeaderList = CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RandomRollTableData;

            HeaderList.Sort((x, y) => string.Compare(x.Name, y.Name));

            int _DefaultSelectedInt = 0;

            HeaderScrollListView.enabled = true;
            // The row count is 0 when there is no list. OnHeaderGetItemByIndex supplies each row
            // as it scrolls into view.
            HeaderScrollListView.InitListView(HeaderList != null ? HeaderList.Count : 0, OnHeaderGetItemByIndex);
            if (HeaderList != null && HeaderList.Count > 0) HeaderScrollListView.MovePanelToItemIndex(_DefaultSelectedInt, 0f);
            else CurrentlySelectedHeader = null;
        }

        /// <summary>
        /// Builds or reuses a row for the list view. Out-of-range indexes and null entries return
        /// null, so no row is shown for them.
        /// </summary>
        private LoopListViewItem2 OnHeaderGetItemByIndex(LoopListView2 listView, int index)
        {
            //  Check if null
            if (index < 0 || index >= HeaderList.Count) return null;
            DS_RandomRollTablesJSON.DS_RandomRollTableData thisCell = HeaderList[index];
            if (thisCell == null) return null;

            LoopListViewItem2 item;
            // The selected row uses a separate prefab name, so highlighting is done by swapping
            // the pooled prefab rather than restyling the cell.
            if (CurrentlySelectedHeader != null && index == HeaderList.IndexOf(CurrentlySelectedHeader)) item = listView.NewListViewItem("ListItemRandomDrawRoll1stEditorSelected");
            else item = listView.NewListViewItem("ListItemRandomDrawRoll1stEditor");

            CS_ListItemRandomDrawRoll1stEditor CellResponse = item.GetComponent<CS_ListItemRandomDrawRoll1stEditor>();

            // Pooled items are reused, so Init runs only the first time a given item object is
            // handed out.
            if (!item.IsInitHandlerCalled)
            {
                item.IsInitHandlerCalled = true;
                CellResponse.Init();
            }

            // Clicking the selected row clears the selection, and clicking any other row selects
            // it. Both the new and old rows are redrawn so their prefabs swap.
            UnityAction<DS_RandomRollTablesJSON.DS_RandomRollTableData> OnSelect = (x) =>
            {
                int _IX = HeaderList.IndexOf(CurrentlySelectedHeader);

                if (_IX == HeaderList.IndexOf(x)) CurrentlySelectedHeader = null;
                else CurrentlySelectedHeader = x;

                HeaderScrollListView.RefreshItemByItemIndex(HeaderList.IndexOf(CurrentlySelectedHeader));
                HeaderScrollListView.RefreshItemByItemIndex(_IX);
            };

            UnityAction OnOpenPanel = () =>
            {
                OpenPanelLevel(2);
            };

            UnityAction OnRemoveItem = () =>
            {
                _RemoveHeader();
            };

            UnityAction OnMoveUp = () =>
            {
                MoveHeaderLine(true);
            };

            UnityAction OnMoveDown = () =>
            {
                MoveHeaderLine(false);
            };

            // The bool tells the cell whether it is the selected row, matching the prefab chosen
            // above.
            if (CurrentlySelectedHeader != null && index == HeaderList.IndexOf(CurrentlySelectedHeader)) CellResponse.SetItemData(thisCell, OnSelect, OnRemoveItem, OnOpenPanel, OnMoveUp, OnMoveDown, true, index);
            else CellResponse.SetItemData(thisCell, OnSelect, OnRemoveItem, OnOpenPanel, OnMoveUp, OnMoveDown, false, index);

            // Called whenever any row is built, which keeps the details panel in step with
            // selection changes.
            RefreshHeaderPanel();

            return item;
        }





        /// <summary>
        /// Both fields must parse as integers, so blank text or the "Nothing Selected" placeholder
        /// fails. Each failure shows its own message. For example, min 3 and max 1 fail, min 0
        /// fails, and min 2 and max 5 pass; equal values are allowed.
        /// </summary>
        private bool ValidateFace()
        {
            if (!int.TryParse(ItemMinText.text, out int _Min))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Minimum Roll");
                return false;
            }
            if (!int.TryParse(ItemMaxText.text, out int _Max))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Maximum Roll");
                return false;
            }

            if (_Min > _Max || _Min <= 0 || _Max <= 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Minimum Roll cannot be greater than the maximum and both must be more than zero");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false without changing anything if validation fails. Otherwise it appends the
        /// face, selects it and scrolls to it, keeping the editor open for the caller to close.
        /// </summary>
        private bool AddFace()
        {
            if (!ValidateFace()) return false;

            DS_RandomRollTablesJSON.DS_RandomRollTableItemData _NewData = new DS_RandomRollTablesJSON.DS_RandomRollTableItemData();

            //  Get first Value from assigned dialog
            _NewData.MinRoll = int.Parse(ItemMinText.text); ;
            _NewData.MaxRoll = int.Parse(ItemMaxText.text); ;
            _NewData.Description = ItemDescriptionText.text;
            _NewData.Effect = ItemEffectText.text;

            // ItemList is the selected table's RollItem, so the face is added to that table
            // directly. Sorting by MinRoll waits until the list is next populated.
            ItemList.Add(_NewData);
            CurrentlySelectedItem = _NewData;
            ItemScrollListView.SetListItemCount(ItemList.Count, false);
            ItemScrollListView.RefreshAllShownItem();
            ItemScrollListView.MovePanelToItemIndex(ItemList.Count - 1, 0f);
            IsAdding = false;
            RefreshFacePanel();
            return true;
        }

        private void _RemoveFace()
        {
            if (CurrentlySelectedItem == null) return;

            // The description is cut to its first 30 characters for the title and 80 for the
            // question. Shorter descriptions are shown whole.
            ModalPanelDetails _LeaveCheck = new ModalPanelDetails("Remove \"" + CurrentlySelectedItem.Description.Substring(0, Mathf.Min(30, CurrentlySelectedItem.Description.Length)) + "\"", "Are you absolutely sure you want to remove \"" + CurrentlySelectedItem.Description.Substring(0, Mathf.Min(80, CurrentlySelectedItem.Description.Length)) + "\"?");

            _LeaveCheck.Button1Details = new EventButtonDetails("Yes", () =>
            {
                // Rechecked when "Yes" is pressed, in case the face was already removed or the
                // selection changed while the question was open.
                if (ItemList.IndexOf(CurrentlySelectedItem) < 0) return;
                int _IX = ItemList.IndexOf(CurrentlySelectedItem);
                ItemList.RemoveAt(ItemList.IndexOf(CurrentlySelectedItem));
                ItemScrollListView.SetListItemCount(ItemList.Count, false);
                ItemScrollListView.RefreshAllShownItem();
                ItemScrollListView.MovePanelToItemIndex(_IX - 1, 0f);
                CurrentlySelectedItem = null;
                RefreshFacePanel();
            });

            _LeaveCheck.Button2Details = new EventButtonDetails("No", () =>
            {
            });

            CS_DialogModule.DialogController.AskQuestionScroller(_LeaveCheck, true);
        }

        //  Move line up and down
        private void MoveFaceLine(bool _MoveUp)
        {
            // Same one-step reorder as MoveHeaderLine. Moving the first face up or the last face
            // down does nothing.
            if (CurrentlySelectedItem == null || ItemList.IndexOf(CurrentlySelectedItem) < 0) return;

            int _IX = ItemList.IndexOf(CurrentlySelectedItem);

            if (_MoveUp && _IX == 0) return;
            else if (!_MoveUp && _IX >= ItemList.Count - 1) return;

            DS_RandomRollTablesJSON.DS_RandomRollTableItemData _TempRef = CurrentlySelectedItem;

            ItemList.RemoveAt(_IX);
            ItemList.Insert(_MoveUp ? _IX - 1 : _IX + 1, _TempRef);

            CurrentlySelectedItem = _TempRef;
            ItemScrollListView.SetListItemCount(ItemList.Count, false);
            ItemScrollListView.RefreshAllShownItem();
            ItemScrollListView.MovePanelToItemIndex(ItemList.IndexOf(CurrentlySelectedItem), 0f);
        }

        /// <summary>
        /// Same edit-mode toggle as EditHeaderDetails, covering the four face fields. The mask's
        /// enabled state is the flag read by the face button handlers.
        /// </summary>
        private void EditFaceDetails(bool _EditingMode)
        {
            ItemEditorMask.enabled = _EditingMode;

            ItemMinText.targetGraphic.enabled = _EditingMode;
            ItemMaxText.targetGraphic.enabled = _EditingMode;
            ItemDescriptionText.targetGraphic.enabled = _EditingMode;
            ItemEffectText.targetGraphic.enabled = _EditingMode;

            ItemMinText.interactable = _EditingMode;
            ItemMaxText.interactable = _EditingMode;
            ItemDescriptionText.interactable = _EditingMode;
            ItemEffectText.interactable = _EditingMode;

            ItemChangeDetailsButton.GetComponentInChildren<TextMeshProUGUI>().text = (_EditingMode ? "Save" : "Change");
            ItemCancelDetailsButton.interactable = _EditingMode;
        }

        /// <summary>
        /// Add mode blanks all four fields. Otherwise they show the selected face, with rolls as
        /// text, or "Nothing Selected", which disables Change.
        /// </summary>
        private void RefreshFacePanel()
        {
            if (IsAdding)
            {
                ItemMinText.text = "";
                ItemMaxText.text = "";
                ItemDescriptionText.text = "";
                ItemEffectText.text = "";
                ItemChangeDetailsButton.interactable = true;
                ItemCancelDetailsButton.interactable = true;
            }
            else
            {
                if (CurrentlySelectedItem != null)
                {
                    ItemMinText.text = CurrentlySelectedItem.MinRoll.ToString();
                    ItemMaxText.text = CurrentlySelectedItem.MaxRoll.ToString();
                    ItemDescriptionText.text = CurrentlySelectedItem.Description;
                    ItemEffectText.text = CurrentlySelectedItem.Effect;
                    ItemChangeDetailsButton.interactable = true;
                    ItemCancelDetailsButton.interactable = false;
                }
                else
                {
                    ItemMinText.text = "Nothing Selected";
                    ItemMaxText.text = "Nothing Selected";
                    ItemDescriptionText.text = "Nothing Selected";
                    ItemEffectText.text = "Nothing Selected";
                    ItemChangeDetailsButton.interactable = false;
                    ItemCancelDetailsButton.interactable = false;
                }
            }
        }

        /// <summary>
        /// Validation runs first, so a failed parse leaves the selected face unchanged and returns
        /// false. On success, only that face's row is redrawn.
        /// </summary>
        private bool SaveFaceDetails()
        {
            if (!ValidateFace()) return false;

            CurrentlySelectedItem.MinRoll = int.Parse(ItemMinText.text);
            CurrentlySelectedItem.MaxRoll = int.Parse(ItemMaxText.text);
            CurrentlySelectedItem.Description = ItemDescriptionText.text;
            CurrentlySelectedItem.Effect = ItemEffectText.text;
            ItemScrollListView.RefreshItemByItemIndex(ItemList.IndexOf(CurrentlySelectedItem));
            RefreshFacePanel();
            IsAdding = false;
            return true;
        }

        //  Face SCROLLER element
        private void PopulateFaceScrollSelect()
        {
            // A missing RollItem list is replaced and stored on the table, so ItemList always
            // points at a live list inside the selected table.
            if(CurrentlySelectedHeader.RollItem == null) CurrentlySelectedHeader.RollItem = new List<DS_RandomRollTablesJSON.DS_RandomRollTableItemData>();
            ItemList = CurrentlySelectedHeader.RollItem;

            // Sorts faces in place by ascending MinRoll. For example, minimums 5, 1 and 3 become
            // 1, 3 and 5.
            ItemList.Sort((x, y) => x.MinRoll - y.MinRoll);

            int _DefaultSelectedInt = 0;

            ItemScrollListView.enabled = true;
            ItemScrollListView.InitListView(ItemList != null ? ItemList.Count : 0, OnFaceGetItemByIndex);
            if (ItemList != null && ItemList.Count > 0) ItemScrollListView.MovePanelToItemIndex(_DefaultSelectedInt, 0f);
            else CurrentlySelectedItem = null;
            RefreshFacePanel();
            // Marks the view as initialised, so later visits to level 2 take the rebind path in
            // OpenPanelLevel.
            ItemListSetup = true;
        }

        /// <summary>
        /// Same row-building steps as OnHeaderGetItemByIndex, using the face list, the face prefabs
        /// and CurrentlySelectedItem.
        /// </summary>
        private LoopListViewItem2 OnFaceGetItemByIndex(LoopListView2 listView, int index)
        {
            //  Check if null
            if (index < 0 || index >= ItemList.Count) return null;
            DS_RandomRollTablesJSON.DS_RandomRollTableItemData thisCell = ItemList[index];
            if (thisCell == null) return null;

            LoopListViewItem2 item;
            if (CurrentlySelectedItem != null && index == ItemList.IndexOf(CurrentlySelectedItem)) item = listView.NewListViewItem("ListItemRandomDrawRoll2ndEditorSelected");
            else item = listView.NewListViewItem("ListItemRandomDrawRoll2ndEditor");

            CS_ListItemRandomDrawRoll2ndEditor CellResponse = item.GetComponent<CS_ListItemRandomDrawRoll2ndEditor>();

            if (!item.IsInitHandlerCalled)
            {
                item.IsInitHandlerCalled = true;
                CellResponse.Init();
            }

            UnityAction<DS_RandomRollTablesJSON.DS_RandomRollTableItemData> OnSelect = (x) =>
            {
                int _IX = ItemList.IndexOf(CurrentlySelectedItem);

                if (_IX == ItemList.IndexOf(x)) CurrentlySelectedItem = null;
                else CurrentlySelectedItem = x;

                ItemScrollListView.RefreshItemByItemIndex(ItemList.IndexOf(CurrentlySelectedItem));
                ItemScrollListView.RefreshItemByItemIndex(_IX);
            };

            // Faces have no deeper level, so the cell's open action is left empty.
            UnityAction OnOpenPanel = () =>
            {
                //Do Nothing
            };

            UnityAction OnRemoveItem = () =>
            {
                _RemoveFace();
            };

            UnityAction OnMoveUp = () =>
            {
                MoveFaceLine(true);
            };

            UnityAction OnMoveDown = () =>
            {
                MoveFaceLine(false);
            };

            if (CurrentlySelectedItem != null && index == ItemList.IndexOf(CurrentlySelectedItem)) CellResponse.SetItemData(thisCell, OnSelect, OnRemoveItem, OnOpenPanel, OnMoveUp, OnMoveDown, true, index);
            else CellResponse.SetItemData(thisCell, OnSelect, OnRemoveItem, OnOpenPanel, OnMoveUp, OnMoveDown, false, index);

            // Keeps the face details panel in step with selection whenever a face row is rebuilt.
            RefreshFacePanel();

            return item;
        }
    }
}
