/*
 * Edits a list of draw/roll types and, for each type, its list of faces, inside a modal dialog
 * with two panel levels: headers (name, abbreviation, description) at level 1 and faces (name,
 * integer value, description) at level 2. OpenDrawRollEditor must run first: it binds HeaderList
 * to the list held in the global data, wires every button and opens at level 1. Adds, removals,
 * moves and detail edits change that shared list and its face lists in place; button 1 calls
 * LoadJSON and button 2 calls SaveJSON before running the caller's action. The selection fields,
 * the single IsAdding flag and the enabled state of each editor mask are shared by the scroll-list
 * callbacks, the refresh methods and the edit toggles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using SellaTro.Data;
using SuperScrollView;
using TMPro;
using static SellaTro.CS_GlobalData;
using static SellaTro.Data.DS_DrawRollTypesJSON;

namespace SellaTro {
    /// <summary>
    /// Dialog built on BC_DialogBox, using its Open, Close and display settings; up to four footer
    /// buttons come from the ModalPanelDetails passed in.
    /// </summary>
    public class CS_ActionScriptEditor : BC_DialogBox {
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
        /// <summary>
        /// Besides hiding the panel, the mask's enabled flag is the header editing-mode state; the
        /// change-details handler reads it to decide whether a press saves or starts editing.
        /// </summary>
        [SerializeField] private Image HeaderEditorMask = null;
        [SerializeField] private Button HeaderChangeDetailsButton = null;
        [SerializeField] private Button HeaderAddItemButton = null;

        [Header("Header Level Fields")]
        [SerializeField] private TMP_InputField HeaderNameText = null;
        [SerializeField] private TMP_InputField HeaderAbbrText = null;
        [SerializeField] private TMP_InputField HeaderDescriptionText = null;

        [Header("Face Level Controls")]
        [SerializeField] private LoopListView2 FaceScrollListView = null;
        [SerializeField] private GameObject FacePanel = null;
        [SerializeField] private Button FaceGoBackButton = null;
        [SerializeField] private Image FaceEditorMask = null;
        [SerializeField] private Button FaceChangeDetailsButton = null;
        [SerializeField] private Button FaceAddItemButton = null;

        [Header("Face Level Fields")]
        [SerializeField] private TMP_InputField FaceNameText = null;
        [SerializeField] private TMP_InputField FaceValueText = null;
        [SerializeField] private TMP_InputField FaceDescriptionText = null;

        /// <summary>
        /// Set by OpenDrawRollEditor; every footer button handler reads its ButtonNDetails.Action,
        /// so the dialog must be opened before any button is pressed.
        /// </summary>
        private ModalPanelDetails ThisDialog;

        /// <summary>
        /// False until the face list view has been initialised once; later visits to level 2 only
        /// reset the item count. Nothing in this class sets it back to false.
        /// </summary>
        bool FaceListSetup = false;

        /// <summary>
        /// Same list object as the one in GlobalDataInstance.DrawRollTypesData, so Add, RemoveAt
        /// and Insert here change the global data directly.
        /// </summary>
        List<DS_DrawRollTypeData> HeaderList;
        DS_DrawRollTypeData CurrentlySelectedHeader;
        /// <summary>
        /// Points at CurrentlySelectedHeader.FaceData, so face changes land on that header.
        /// </summary>
        List<DS_DrawRollTypeFaceData> FaceList;
        DS_DrawRollTypeFaceData CurrentlySelectedFace;
        /// <summary>
        /// One flag shared by both levels: the add buttons set it, AddHeader, AddFace and the save
        /// methods clear it, and while it is true the refresh methods show empty fields.
        /// </summary>
        bool IsAdding = false;

        // OPENING AND BUTTON ACTIONS

        public void OpenDrawRollEditor(ModalPanelDetails _DialogDetail) {
            // Order matters here: the header list is bound before the handlers that use it, and
            // the panel level and edit modes are set last, just before Open.
            ThisDialog = _DialogDetail;
            HeaderText.text = ThisDialog.Header;
            // No auto-close and no click-to-close, so the dialog closes only through its footer
            // buttons.
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0.0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);

            // Must come before OpenPanelLevel(1), because refreshing the header panel and building
            // rows read HeaderList and the selection it may clear.
            PopulateHeaderScrollSelect();

            if (ThisDialog.Button1Details != null) {
                button1.onClick.RemoveAllListeners();
                button1.onClick.AddListener(PressButton1Cancel);
                button1Text.text = ThisDialog.Button1Details.ButtonTitle;
                button1.gameObject.SetActive(true);
            }
            if (ThisDialog.Button2Details != null) {
                button2.onClick.RemoveAllListeners();
                button2.onClick.AddListener(PressButton2Save);
                button2Text.text = ThisDialog.Button2Details.ButtonTitle;
                button2.gameObject.SetActive(true);
            }
            if (ThisDialog.Button3Details != null) {
                button3.onClick.RemoveAllListeners();
                button3.onClick.AddListener(PressButton3Custom);
                button3Text.text = ThisDialog.Button3Details.ButtonTitle;
                button3.gameObject.SetActive(true);
            }
            if (ThisDialog.Button4Details != null) {
                button4.onClick.RemoveAllListeners();
                button4.onClick.AddListener(PressButton4Custom);
                button4Text.text = ThisDialog.Button4Details.ButtonTitle;
                button4.gameObject.SetActive(true);
            }

            // Earlier listeners are removed before these are added, so opening the dialog again
            // leaves a single handler on each of these buttons.
            HeaderAddItemButton.onClick.RemoveAllListeners();
            // Enters add mode: the refresh clears the fields, then editing is toggled from the
            // current mask state.
            HeaderAddItemButton.onClick.AddListener(delegate {
                IsAdding = true;
                RefreshHeaderPanel();
                EditHeaderDetails (!HeaderEditorMask.enabled);
            });
            HeaderChangeDetailsButton.onClick.RemoveAllListeners();
            // With the mask on, this press leaves editing, so the fields are committed first,
            // either into the selected header or as a new header, depending on IsAdding.
            HeaderChangeDetailsButton.onClick.AddListener(delegate {
                if (HeaderEditorMask.enabled == true) { 
                    // SAVING HERE (not going into editing anymore)
                    if (!IsAdding) {
                        SaveHeaderDetails();
                    } else {
                        AddHeader();
                    }
                }
                EditHeaderDetails (!HeaderEditorMask.enabled);
            });
            FaceGoBackButton.onClick.RemoveAllListeners();
            FaceGoBackButton.onClick.AddListener(delegate {
                // Returns to the header level, which hides the face panel and refreshes the header
                // details.
                OpenPanelLevel(1);
            });
            FaceAddItemButton.onClick.RemoveAllListeners();
            FaceAddItemButton.onClick.AddListener(delegate {
                IsAdding = true;
                RefreshFacePanel();
                EditFaceDetails (!FaceEditorMask.enabled);
            });
            FaceChangeDetailsButton.onClick.RemoveAllListeners();
            FaceChangeDetailsButton.onClick.AddListener(delegate {
                // Unlike the header handler, the face handler stays in editing mode when
                // validation fails, so the user can correct the value before the fields are
                // locked.
                bool ApprovedToEdit = true;
                if (FaceEditorMask.enabled == true) {
                    // SAVING HERE (not going into editing anymore)
                    if (!IsAdding) {
                        ApprovedToEdit = SaveFaceDetails();
                    } else {
                        ApprovedToEdit = AddFace();
                    }
                }
                if (ApprovedToEdit) {
                    EditFaceDetails (!FaceEditorMask.enabled);
                }
            });

            // DEFAULT LEVEL
            OpenPanelLevel(1);
            // Both detail panels start read-only, with the button reading "Change".
            EditFaceDetails(false);
            EditHeaderDetails(false);
            Open(false);
        }
        void PressButton1Cancel() {
            // LoadJSON runs before the caller's action and Close, so the caller's action runs
            // after the reload.
            GlobalDataInstance.DrawRollTypesData.LoadJSON();
            ThisDialog.Button1Details.Action();
            Close();
        }
        /// <summary>
        /// SaveJSON writes the shared list, including every in-place edit made in this dialog,
        /// before the caller's action runs.
        /// </summary>
        void PressButton2Save() {
            GlobalDataInstance.DrawRollTypesData.SaveJSON();
            ThisDialog.Button2Details.Action();
            Close();
        }
        void PressButton3Custom() {
            ThisDialog.Button3Details.Action();
            Close();
        }
        void PressButton4Custom() {
            ThisDialog.Button4Details.Action();
            Close();
        }


        // ---------------- HEADER PANEL METHODS ------------------

        void OpenPanelLevel(int _Level) {
            // Level 1 shows headers and level 2 shows faces; any other value hides both panels and
            // refreshes neither.
            HeaderPanel.gameObject.SetActive((_Level == 1));
            FacePanel.gameObject.SetActive((_Level == 2));

            if (_Level == 1) {
                RefreshHeaderPanel();
            } else if (_Level == 2) {
                // The first visit initialises the face list view. Each later visit rebinds
                // FaceList to the currently selected header's faces, creating an empty list on the
                // header if it has none.
                if (!FaceListSetup) {
                    PopulateFaceScrollSelect();
                } else { 
                    if (CurrentlySelectedHeader.FaceData == null) {
                        CurrentlySelectedHeader.FaceData = new List<DS_DrawRollTypeFaceData>();
                    }
                    FaceList = CurrentlySelectedHeader.FaceData;
                    // Face selection is cleared on every entry, so a face chosen under another
                    // header is not kept.
                    CurrentlySelectedFace = null;
                    FaceScrollListView.SetListItemCount(FaceList.Count, false);
                    FaceScrollListView.RefreshAllShownItem();
                    if (FaceList != null && FaceList.Count > 0) {
                        FaceScrollListView.MovePanelToItemIndex(0,0);
                    } else {
                        CurrentlySelectedFace = null;
                    }
                    RefreshFacePanel();
                }
            }
        }

        // BASIC FUNCTIONALITY
        void AddHeader() {
            // Builds a header from the three text fields, appends it, selects it and scrolls to
            // it; with 3 headers the new one goes to index 3 and the count becomes 4.
            DS_DrawRollTypeData NewHeader = new DS_DrawRollTypeData();
                NewHeader.Name = HeaderNameText.text;
                NewHeader.Abbr = HeaderAbbrText.text;
                NewHeader.Description = HeaderDescriptionText.text;
            HeaderList.Add(NewHeader);
            CurrentlySelectedHeader = NewHeader;
            HeaderScrollListView.SetListItemCount(HeaderList.Count, false);
            HeaderScrollListView.RefreshAllShownItem();
            HeaderScrollListView.MovePanelToItemIndex(HeaderList.Count-1, 0);
            // Leaving add mode before the refresh makes the panel show the new header instead of
            // empty fields.
            IsAdding = false;
            RefreshHeaderPanel();
        }
        /// <summary>
        /// Removal happens only when "Yes" is chosen in the confirmation dialog; the handler checks
        /// IndexOf again, since the selection may have changed while the question was shown.
        /// </summary>
        void _RemoveHeader() {
            if (CurrentlySelectedHeader == null) return;
            ModalPanelDetails NewDiag = new ModalPanelDetails("Remove \"" + CurrentlySelectedHeader.Name + "\"", "Are you absolutely sure you want to remove \"" + CurrentlySelectedHeader.Name + "\"?");
                NewDiag.Button1Details = new EventButtonDetails("Yes", delegate {
                    if (HeaderList.IndexOf(CurrentlySelectedHeader) < 0) return;
                    // The view scrolls to the row before the removed one; removing index 2 of 5
                    // scrolls to index 1 and leaves a count of 4.
                    int NewPosition = (HeaderList.IndexOf(CurrentlySelectedHeader));
                    HeaderList.RemoveAt(HeaderList.IndexOf(CurrentlySelectedHeader));
                    HeaderScrollListView.SetListItemCount(HeaderList.Count, false);
                    HeaderScrollListView.RefreshAllShownItem();
                    HeaderScrollListView.MovePanelToItemIndex(NewPosition - 1, 0);
                    CurrentlySelectedHeader = null;
                    RefreshHeaderPanel();
                });
                NewDiag.Button2Details = new EventButtonDetails("No", delegate{});
            CS_DialogModule.DialogController.AskQuestionScroller(NewDiag, true);
        }
        /// <summary>
        /// Swaps the selected header with its neighbour by removing and reinserting it. Moving C
        /// down in [A,B,C,D] removes it at 2, giving [A,B,D], then inserts at 3, giving [A,B,D,C].
        /// </summary>
        void MoveHeaderLine(bool _MoveUp) {
            if (CurrentlySelectedHeader == null || HeaderList.IndexOf(CurrentlySelectedHeader) < 0) return;
            int ThisNumber = HeaderList.IndexOf(CurrentlySelectedHeader);
            // The first row cannot move up and the last row cannot move down; both return with no
            // change.
            if (_MoveUp && ThisNumber == 0) return;
            if (!_MoveUp && ThisNumber >= (HeaderList.Count - 1)) return;
            DS_DrawRollTypeData TemporaryHeaderStorage = CurrentlySelectedHeader;
                HeaderList.RemoveAt(ThisNumber);
                HeaderList.Insert((_MoveUp ? (ThisNumber-1) : (ThisNumber+1)), TemporaryHeaderStorage);
            CurrentlySelectedHeader = TemporaryHeaderStorage;
            HeaderScrollListView.SetListItemCount(HeaderList.Count, false);
            HeaderScrollListView.RefreshAllShownItem();
            HeaderScrollListView.MovePanelToItemIndex(HeaderList.IndexOf(CurrentlySelectedHeader), 0);
        }

        // MOD LEVEL 1 - OPENING/CLOSING EDITING
        void EditHeaderDetails(bool _EditingMode) {
            // Turns the mask, the field backgrounds and the field input on or off together; the
            // button label shows the action a press will take next.
            HeaderEditorMask.enabled = _EditingMode;
            HeaderNameText.targetGraphic.enabled = _EditingMode;
            HeaderAbbrText.targetGraphic.enabled = _EditingMode;
            HeaderDescriptionText.targetGraphic.enabled = _EditingMode;
            HeaderNameText.interactable = _EditingMode;
            HeaderAbbrText.interactable = _EditingMode;
            HeaderDescriptionText.interactable = _EditingMode;
            HeaderChangeDetailsButton.GetComponentInChildren<TextMeshProUGUI>().text = (_EditingMode ? "Save" : "Change");
        }
        // REFRESH AND SELECTING ITEMS
        void RefreshHeaderPanel() {
            // Three states: adding shows blank fields, a selection shows its values, and no
            // selection shows placeholder text and disables the change button.
            if (IsAdding) {
                HeaderNameText.text = "";
                HeaderAbbrText.text = "";
                HeaderDescriptionText.text = "";
                HeaderChangeDetailsButton.interactable = true;
            } else if (CurrentlySelectedHeader != null) {
                HeaderNameText.text = CurrentlySelectedHeader.Name;
                HeaderAbbrText.text = CurrentlySelectedHeader.Abbr;
                HeaderDescriptionText.text = CurrentlySelectedHeader.Description;
                HeaderChangeDetailsButton.interactable = true;
            } else {
                HeaderNameText.text = "Nothing Selected";
                HeaderAbbrText.text = "Nothing Selected";
                HeaderDescriptionText.text = "Nothing Selected";
                HeaderChangeDetailsButton.interactable = false;
            }
        }
        void SaveHeaderDetails() {
            // Writes the fields into the selected header object in place, without checks, then
            // redraws only that row.
            CurrentlySelectedHeader.Name = HeaderNameText.text;
            CurrentlySelectedHeader.Abbr = HeaderAbbrText.text;
            CurrentlySelectedHeader.Description = HeaderDescriptionText.text;
            HeaderScrollListView.RefreshItemByItemIndex(HeaderList.IndexOf(CurrentlySelectedHeader));
            RefreshHeaderPanel();
            IsAdding = false;
        }

        // POPULATING
        void PopulateHeaderScrollSelect() {
            // A selection that is no longer in the reloaded list is dropped, so no stale object
            // stays selected after a reopen.
            HeaderList = GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData;
            if (HeaderList == null || !HeaderList.Contains(CurrentlySelectedHeader)) {
                CurrentlySelectedHeader = null;
            }
            int ShowingPosition = 0;
            HeaderScrollListView.enabled = true;
            // A missing list gives a view with zero rows instead of failing.
            HeaderScrollListView.InitListView(HeaderList != null ? HeaderList.Count : 0, OnHeaderGetItemByIndex);
            if (HeaderList != null && HeaderList.Count > 0) {
                HeaderScrollListView.MovePanelToItemIndex(ShowingPosition, 0);
            } else {
                CurrentlySelectedHeader = null;
            }
        }
        /// <summary>
        /// Row factory for the header scroll view: it picks the selected or plain prefab by
        /// comparing this index with the selection's index and calls Init once per pooled item.
        /// </summary>
        LoopListViewItem2 OnHeaderGetItemByIndex(LoopListView2 listView, int index) {
            if (index < 0 || index >= HeaderList.Count) return null;
            DS_DrawRollTypeData ThisData = HeaderList[index];
            if (ThisData == null) return null;

            LoopListViewItem2 item;
            bool _NotSelected = true;
            if (CurrentlySelectedHeader != null) _NotSelected = (index != HeaderList.IndexOf(CurrentlySelectedHeader));

            if (_NotSelected) {
                item = listView.NewListViewItem("ListItemDrawRoll1stEditor");
            } else { 
                item = listView.NewListViewItem("ListItemDrawRoll1stEditorSelected");
            }

            CS_ListItemDrawRoll1stEditor itemScript = item.GetComponent<CS_ListItemDrawRoll1stEditor>();
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                itemScript.Init();
            }

            // Clicking the selected row deselects it, and clicking any other row selects that one;
            // both the new and the previous rows are redrawn so the highlight moves.
            UnityAction<DS_DrawRollTypeData> ClickEvent1=delegate (DS_DrawRollTypeData x) {
                int PreviousHeader = HeaderList.IndexOf(CurrentlySelectedHeader);
                if (PreviousHeader != HeaderList.IndexOf(x)) {
                    CurrentlySelectedHeader = x;
                } else {
                    CurrentlySelectedHeader = null;
                }
                HeaderScrollListView.RefreshItemByItemIndex(HeaderList.IndexOf(CurrentlySelectedHeader));
                HeaderScrollListView.RefreshItemByItemIndex(PreviousHeader);
            };
            UnityAction ClickEvent2=delegate {
                OpenPanelLevel(2);
            };
            UnityAction ClickEvent3=delegate {
                _RemoveHeader();
            };
            UnityAction ClickEvent4=delegate {
                MoveHeaderLine(true);
            };
            UnityAction ClickEvent5=delegate {
                MoveHeaderLine(false);
            };
            // The remove action (ClickEvent3) is passed before the open action (ClickEvent2), so
            // the order of the item script's parameters decides which button does what.
            if (_NotSelected) {
                itemScript.SetItemData(ThisData, ClickEvent1, ClickEvent3, ClickEvent2, ClickEvent4, ClickEvent5, false, index);
            } else { 
                itemScript.SetItemData(ThisData, ClickEvent1, ClickEvent3, ClickEvent2, ClickEvent4, ClickEvent5, true, index);
            }

            // Refreshing the details while building each row keeps the panel in step with
            // selection changes that trigger row rebuilds.
            RefreshHeaderPanel();
            return item;
        }


        // ---------------- FACE PANEL METHODS ------------------

        bool ValidateFace() {
            // Only the value field is checked: it must parse as an int, so "12" and "-3" pass,
            // while "" and "1.5" show "Invalid Value" and return false.
            int ParsedInt;
            if (!int.TryParse(FaceValueText.text, out ParsedInt)) {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Value", 0f);
                return false;
            }
            return true;
        }
        // BASIC FUNCTIONALITY
        bool AddFace() {
            // Returns false with no change when the value is invalid; the caller then stays in
            // editing mode.
            if (!ValidateFace()) return false;
            DS_DrawRollTypeFaceData NewFace = new DS_DrawRollTypeFaceData();
                NewFace.FaceName = FaceNameText.text;
                // int.Parse receives the same text that ValidateFace has just accepted.
                NewFace.FaceValue = int.Parse(FaceValueText.text);
                NewFace.FaceDescription = FaceDescriptionText.text;
            FaceList.Add(NewFace);
            CurrentlySelectedFace = NewFace;
            FaceScrollListView.SetListItemCount(FaceList.Count, false);
            FaceScrollListView.RefreshAllShownItem();
            FaceScrollListView.MovePanelToItemIndex(FaceList.Count-1, 0);
            IsAdding = false;
            RefreshFacePanel();
            return true;
        }
        /// <summary>
        /// Same confirmation flow as header removal, acting on FaceList; the view scrolls to the
        /// row before the removed one.
        /// </summary>
        void _RemoveFace() {
            if (CurrentlySelectedFace == null) return;
            ModalPanelDetails NewDiag = new ModalPanelDetails("Remove \"" + CurrentlySelectedFace.FaceName + "\"", "Are you absolutely sure you want to remove \"" + CurrentlySelectedFace.FaceName + "\"?");
                NewDiag.Button1Details = new EventButtonDetails("Yes", delegate {
                    if (FaceList.IndexOf(CurrentlySelectedFace) < 0) return;
                    int NewPosition = (FaceList.IndexOf(CurrentlySelectedFace));
                    FaceList.RemoveAt(FaceList.IndexOf(CurrentlySelectedFace));
                    FaceScrollListView.SetListItemCount(FaceList.Count, false);
                    FaceScrollListView.RefreshAllShownItem();
                    FaceScrollListView.MovePanelToItemIndex(NewPosition - 1, 0);
                    CurrentlySelectedFace = null;
                    RefreshFacePanel();
                });
                NewDiag.Button2Details = new EventButtonDetails("No", delegate{});
            CS_DialogModule.DialogController.AskQuestionScroller(NewDiag, true);
        }
        /// <summary>
        /// Same remove-and-reinsert swap as MoveHeaderLine, with the same limits at the first and
        /// last rows.
        /// </summary>
        void MoveFaceLine(bool _MoveUp) {
            if (CurrentlySelectedFace == null || FaceList.IndexOf(CurrentlySelectedFace) < 0) return;
            int ThisNumber = FaceList.IndexOf(CurrentlySelectedFace);
            if (_MoveUp && ThisNumber == 0) return;
            if (!_MoveUp && ThisNumber >= (FaceList.Count - 1)) return;
            DS_DrawRollTypeFaceData TemporaryFaceStorage = CurrentlySelectedFace;
                FaceList.RemoveAt(ThisNumber);
                FaceList.Insert((_MoveUp ? (ThisNumber-1) : (ThisNumber+1)), TemporaryFaceStorage);
            CurrentlySelectedFace = TemporaryFaceStorage;
            FaceScrollListView.SetListItemCount(FaceList.Count, false);
            FaceScrollListView.RefreshAllShownItem();
            FaceScrollListView.MovePanelToItemIndex(FaceList.IndexOf(CurrentlySelectedFace), 0);
        }

        // MOD LEVEL 1 - OPENING/CLOSING EDITING
        void EditFaceDetails(bool _EditingMode) {
            // Face counterpart of EditHeaderDetails; the face mask's enabled flag is the face
            // editing-mode state.
            FaceEditorMask.enabled = _EditingMode;
            FaceNameText.targetGraphic.enabled = _EditingMode;
            FaceValueText.targetGraphic.enabled = _EditingMode;
            FaceDescriptionText.targetGraphic.enabled = _EditingMode;
            FaceNameText.interactable = _EditingMode;
            FaceValueText.interactable = _EditingMode;
            FaceDescriptionText.interactable = _EditingMode;
            FaceChangeDetailsButton.GetComponentInChildren<TextMeshProUGUI>().text = (_EditingMode ? "Save" : "Change");
        }
        // REFRESH AND SELECTING ITEMS
        void RefreshFacePanel() {
            if (IsAdding) {
                FaceNameText.text = "";
                FaceValueText.text = "";
                FaceDescriptionText.text = "";
                FaceChangeDetailsButton.interactable = true;
            } else if (CurrentlySelectedFace != null) {
                FaceNameText.text = CurrentlySelectedFace.FaceName;
                // The integer value is shown as text, so it passes ValidateFace again on save
                // unless it is edited.
                FaceValueText.text = CurrentlySelectedFace.FaceValue.ToString();
                FaceDescriptionText.text = CurrentlySelectedFace.FaceDescription;
                FaceChangeDetailsButton.interactable = true;
            } else {
                FaceNameText.text = "Nothing Selected";
                FaceValueText.text = "Nothing Selected";
                FaceDescriptionText.text = "Nothing Selected";
                FaceChangeDetailsButton.interactable = false;
            }
        }
        /// <summary>
        /// On invalid input it returns false before any field is written, so the face stays
        /// unchanged.
        /// </summary>
        bool SaveFaceDetails() {
            if (!ValidateFace()) return false;
            CurrentlySelectedFace.FaceName = FaceNameText.text;
            CurrentlySelectedFace.FaceValue = int.Parse(FaceValueText.text);
            CurrentlySelectedFace.FaceDescription = FaceDescriptionText.text;
            FaceScrollListView.RefreshItemByItemIndex(FaceList.IndexOf(CurrentlySelectedFace));
            RefreshFacePanel();
            IsAdding = false;
            return true;
        }

        // POPULATING
        void PopulateFaceScrollSelect() {
            // Creates an empty face list on the selected header if it has none, so new faces are
            // stored on that header.
            if (CurrentlySelectedHeader.FaceData == null) {
                CurrentlySelectedHeader.FaceData = new List<DS_DrawRollTypeFaceData>();
            }
            FaceList = CurrentlySelectedHeader.FaceData;
            int ShowingPosition = 0;
            FaceScrollListView.enabled = true;
            FaceScrollListView.InitListView(FaceList != null ? FaceList.Count : 0, OnFaceGetItemByIndex);
            if (FaceList != null && FaceList.Count > 0) {
                FaceScrollListView.MovePanelToItemIndex(ShowingPosition, 0);
            } else {
                CurrentlySelectedFace = null;
            }
            RefreshFacePanel();
            // Setting the flag last makes OpenPanelLevel use its reuse branch on every later
            // entry.
            FaceListSetup = true;
        }
        /// <summary>
        /// Row factory for the face scroll view, built the same way as OnHeaderGetItemByIndex but
        /// with the second-level prefabs and item script.
        /// </summary>
        LoopListViewItem2 OnFaceGetItemByIndex(LoopListView2 listView, int index) {
            if (index < 0 || index >= FaceList.Count) return null;
            DS_DrawRollTypeFaceData ThisData = FaceList[index];
            if (ThisData == null) return null;

            LoopListViewItem2 item;
            bool _NotSelected = true;
            if (CurrentlySelectedFace != null) _NotSelected = (index != FaceList.IndexOf(CurrentlySelectedFace));

            if (_NotSelected) {
                item = listView.NewListViewItem("ListItemDrawRoll2ndEditor");
            } else { 
                item = listView.NewListViewItem("ListItemDrawRoll2ndEditorSelected");
            }

            CS_ListItemDrawRoll2ndEditor itemScript = item.GetComponent<CS_ListItemDrawRoll2ndEditor>();
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                itemScript.Init();
            }

            UnityAction<DS_DrawRollTypeFaceData> ClickEvent1=delegate (DS_DrawRollTypeFaceData x) {
                int PreviousFace = FaceList.IndexOf(CurrentlySelectedFace);
                if (PreviousFace != FaceList.IndexOf(x)) {
                    CurrentlySelectedFace = x;
                } else {
                    CurrentlySelectedFace = null;
                }
                FaceScrollListView.RefreshItemByItemIndex(FaceList.IndexOf(CurrentlySelectedFace));
                FaceScrollListView.RefreshItemByItemIndex(PreviousFace);
            };
            // Faces have no level below them, so the open action is an empty handler.
            UnityAction ClickEvent2=delegate {
            };
            UnityAction ClickEvent3=delegate {
                _RemoveFace();
            };
            UnityAction ClickEvent4=delegate {
                MoveFaceLine(true);
            };
            UnityAction ClickEvent5=delegate {
                MoveFaceLine(false);
            };

            if (_NotSelected) {
                itemScript.SetItemData(ThisData, ClickEvent1, ClickEvent3, ClickEvent2, ClickEvent4, ClickEvent5, false, index);
            } else { 
                itemScript.SetItemData(ThisData, ClickEvent1, ClickEvent3, ClickEvent2, ClickEvent4, ClickEvent5, true, index);
            }

            // Keeps the face details in step with the selection as rows are rebuilt.
            RefreshFacePanel();
            return item;
        }
    }
}
