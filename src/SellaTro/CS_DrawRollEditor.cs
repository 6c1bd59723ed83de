/*
 * Provides a two-level modal editor for draw roll types and the faces of each type, working in
 * place on the shared global list of types. The header level lists every type and edits the
 * selected one's name, abbreviation, description and physical dice choice. Opening a type's faces
 * switches to the face level, which edits the face list stored inside the currently selected
 * header. Both levels follow the same cycle: a selection in a scroll list feeds a detail panel,
 * and a Change/Save button toggles edit mode and commits the typed values back into the data
 * objects. Edits go straight into the loaded data, so the dialog's cancel button reloads the JSON
 * to discard them and its save button writes the JSON out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using SuperScrollView;
using System;
using SellaTro.Data;

namespace SellaTro
{
    /// <summary>
    /// The selected header and face are stored as object references, not indexes, so a row's
    /// position is always found again with IndexOf after any insert, remove or reorder.
    /// </summary>
    public class CS_DrawRollEditor : BC_DialogBox
    {
        [Header("Dialog Fields")]
        [SerializeField] Button button1 = null;
        [SerializeField] Button button2 = null;
        [SerializeField] Button button3 = null;
        [SerializeField] Button button4 = null;

        [SerializeField] TextMeshProUGUI button1Text = null;
        [SerializeField] TextMeshProUGUI button2Text = null;
        [SerializeField] TextMeshProUGUI button3Text = null;
        [SerializeField] TextMeshProUGUI button4Text = null;

        [Header("Editor Specific Fields")]
        [SerializeField] TextMeshProUGUI HeaderText = null;

        [Header("Header Level Control")]
        [SerializeField] LoopListView2 HeaderScrollListView = null;
        [SerializeField] GameObject HeaderPanel = null;
        [SerializeField] Image HeaderEditorMask = null;
        [SerializeField] Button HeaderChangeDetailsButton = null;
        [SerializeField] Button HeaderCancelDetailsButton = null;
        [SerializeField] Button HeaderAddItemButton = null;

        [Header("Header Level Fields")]
        [SerializeField] TMP_InputField HeaderNameText = null;
        [SerializeField] TMP_InputField HeaderAbbrText = null;
        [SerializeField] TMP_InputField HeaderDescriptionText = null;
        [SerializeField] CS_DropDownWithButtonNew HeaderPhysicalDiceDropDown = null;

        [Header("Face Level Controls")]
        [SerializeField] LoopListView2 FaceScrollListView = null;
        [SerializeField] GameObject FacePanel = null;
        [SerializeField] Button FaceGoBackButton = null;
        [SerializeField] Image FaceEditorMask = null;
        [SerializeField] Button FaceChangeDetailsButton = null;
        [SerializeField] Button FaceCancelDetailsButton = null;
        [SerializeField] Button FaceAddItemButton = null;

        [Header("Face Level Fields")]
        [SerializeField] TMP_InputField FaceNameText = null;
        [SerializeField] TMP_InputField FaceValueText = null;
        [SerializeField] TMP_InputField FaceDescriptionText = null;

        /// <summary>
        /// Holds the caller's title and up to four button definitions; each PressButton handler
        /// calls back into the matching details object before closing.
        /// </summary>
        private ModalPanelDetails ThisDialog;

        /// <summary>
        /// Points at the same list object as the global DrawRollTypeData, so every add, remove,
        /// reorder and field edit made here changes the loaded data directly.
        /// </summary>
        private List<DS_DrawRollTypesJSON.DS_DrawRollTypeData> HeaderList;
        private DS_DrawRollTypesJSON.DS_DrawRollTypeData CurrentlySelectedHeader;

        /// <summary>
        /// False until the face scroll view has been initialised once; later visits to the face
        /// level only swap the list and reset the item count.
        /// </summary>
        private bool FaceListSetup = false;
        private List<DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData> FaceList;
        private DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData CurrentlySelectedFace;

        /// <summary>
        /// Shared by both levels: it makes the Refresh methods show blank fields and makes the
        /// Change/Save button create a new entry instead of overwriting the selected one.
        /// </summary>
        private bool IsAdding = false;

        /// <summary>
        /// Sets up the dialog and opens it. The header list is bound before any listeners are
        /// wired. The face list is only bound later, on the first move to level 2, because it
        /// depends on which header is selected.
        /// </summary>
        public void OpenDrawRollEditor(ModalPanelDetails _DialogDetail)
        {
            ThisDialog = _DialogDetail;

            HeaderText.text = ThisDialog.Header;

            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0.0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            // All four buttons start hidden, and each one is shown again only when the caller
            // supplied details for it below.
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);

            //deal with header level of this
            PopulateHeaderScrollSelect();

            // Each button's old listeners are removed before the new handler is attached, so a
            // reused dialog cannot fire an earlier caller's action.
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


            // Sets adding mode and clears the fields before flipping edit mode. The flip is based
            // on the mask's current state rather than forced on.
            HeaderAddItemButton.onClick.AddListener(delegate
            {
                IsAdding = true;
                RefreshHeaderPanel();
                EditHeaderDetails(!HeaderEditorMask.enabled);
            });
            // Leaves adding mode and refills the panel from the selected header. Typed values are
            // only copied into the data on Save, so cancelling discards them.
            HeaderCancelDetailsButton.onClick.AddListener(delegate
            {
                IsAdding = false;
                RefreshHeaderPanel();
                EditHeaderDetails(false);
            });
            // The mask being enabled means the panel is already in edit mode, so this press is a
            // Save: it either overwrites the selected header or appends a new one, then leaves
            // edit mode. Otherwise the press only enters edit mode.
            HeaderChangeDetailsButton.onClick.AddListener(delegate
            {
                if (HeaderEditorMask.enabled)
                {
                    if (!IsAdding)
                        SaveHeaderDetails();
                    else
                        AddHeader();
                }

                EditHeaderDetails(!HeaderEditorMask.enabled);
            });

            // The first list holds the labels shown to the user and the third holds the values
            // stored in PhysicalDice, matched by position. AddHeader and SaveHeaderDetails store
            // the value at the chosen index, and RefreshHeaderPanel maps a stored value back to
            // its index.
            HeaderPhysicalDiceDropDown.SetUpDropdown(new List<string> { "NO Physical Dice Model", "d2 (UGM Coin)", "d2", "d3", "d4", "d6", "d8", "d10", "d12", "d20", "d100" }, null, new List<string> { "", "d1", "d2", "d3", "d4", "d6", "d8", "d10", "d12", "d20", "d100" });

            //then we deal with the second level
            FaceGoBackButton.onClick.AddListener(delegate
            {
                // Returning to level 1 also runs RefreshHeaderPanel, so the detail panel shows the
                // header that is still selected.
                OpenPanelLevel(1);
            });

            // Works like the header Add button, but clears the face fields instead.
            FaceAddItemButton.onClick.AddListener(delegate
            {
                IsAdding = true;
                RefreshFacePanel();
                EditFaceDetails(!FaceEditorMask.enabled);
            });
            FaceCancelDetailsButton.onClick.AddListener(delegate
            {
                IsAdding = false;
                RefreshFacePanel();
                EditFaceDetails(false);
            });
            // Unlike the header version, this only leaves edit mode when the save or add succeeds.
            // If ValidateFace rejects the value, the panel stays editable so the user can correct
            // it.
            FaceChangeDetailsButton.onClick.AddListener(delegate
            {
                bool _TempFlag = true;
                if (FaceEditorMask.enabled)
                {
                    if (!IsAdding)
                        _TempFlag = SaveFaceDetails();
                    else
                        _TempFlag = AddFace();
                }

                if (_TempFlag)
                    EditFaceDetails(!FaceEditorMask.enabled);
            });

            // Starts on the header level with both detail panels out of edit mode, so the masks
            // are disabled and the first Change press on either level enters editing.
            OpenPanelLevel(1);
            EditFaceDetails(false);
            EditHeaderDetails(false);
            Open(false);
        }

        /// <summary>
        /// Reloading the JSON throws away every in-memory change made through HeaderList and the
        /// face lists before the caller's action runs.
        /// </summary>
        private void PressButton1Cancel()
        {
            CS_GlobalData.GlobalDataInstance.DrawRollTypesData.LoadJSON();

            ThisDialog.Button1Details.Action();
            Close();
        }

        /// <summary>
        /// Writes the edited data out, then rebuilds the lookup so later reads by other code see
        /// the added, renamed or removed types.
        /// </summary>
        private void PressButton2Save()
        {
            CS_GlobalData.GlobalDataInstance.DrawRollTypesData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.RebuildLookup();

            ThisDialog.Button2Details.Action();
            Close();
        }

        /// <summary>
        /// Neither this handler nor button 4 reloads or saves, so any in-memory edits stay as they
        /// are when the dialog closes.
        /// </summary>
        private void PressButton3Custom()
        {
            ThisDialog.Button3Details.Action();
            Close();
        }

        private void PressButton4Custom()
        {
            ThisDialog.Button4Details.Action();
            Close();
        }

        /// <summary>
        /// Shows only the panel for the given level (1 = headers, 2 = faces). Level 2 reads
        /// CurrentlySelectedHeader.FaceData, so a header must be selected before it is called; it
        /// is reached from that header's row.
        /// </summary>
        private void OpenPanelLevel(int _Level)
        {
            HeaderPanel.gameObject.SetActive(_Level == 1);
            FacePanel.gameObject.SetActive(_Level == 2);

            if (_Level == 1)
            {
                RefreshHeaderPanel();
            }
            else if (_Level == 2)
            {
                // The first visit initialises the face view with its item callback. Later visits
                // keep that view and point FaceList at the newly selected header's faces, clear
                // the face selection and reset the item count.
                if (!FaceListSetup)
                    PopulateFaceScrollSelect();
                else
                {
                    // A header with no faces gets an empty list attached here, so that AddFace has
                    // a list to append to and the new faces end up inside the header's data.
                    if (CurrentlySelectedHeader.FaceData == null)
                        CurrentlySelectedHeader.FaceData = new List<DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData>();

                    FaceList = CurrentlySelectedHeader.FaceData;
                    CurrentlySelectedFace = null;
                    FaceScrollListView.SetListItemCount((FaceList != null) ? FaceList.Count : 0, false);
                    FaceScrollListView.RefreshAllShownItem();

                    if (FaceList != null && FaceList.Count > 0)
                        FaceScrollListView.MovePanelToItemIndex(0, 0);
                    else
                        CurrentlySelectedFace = null;

                    RefreshFacePanel();
                }
            }
        }

        /// <summary>
        /// Builds a new header from the panel fields, appends it at the end, selects it and scrolls
        /// to it. For example, with 3 headers the new one lands at index 3 and the view moves to
        /// index 3.
        /// </summary>
        private void AddHeader()
        {
            DS_DrawRollTypesJSON.DS_DrawRollTypeData NewHeader = new DS_DrawRollTypesJSON.DS_DrawRollTypeData();
            NewHeader.Name = HeaderNameText.text;
            NewHeader.Abbr = HeaderAbbrText.text;
            NewHeader.Description = HeaderDescriptionText.text;
            NewHeader.PhysicalDice = HeaderPhysicalDiceDropDown.GetStringValueByIndex(HeaderPhysicalDiceDropDown.DropDownField.value);

            HeaderList.Add(NewHeader);
            CurrentlySelectedHeader = NewHeader;

            HeaderScrollListView.SetListItemCount((HeaderList != null) ? HeaderList.Count : 0, false);
            HeaderScrollListView.RefreshAllShownItem();
            HeaderScrollListView.MovePanelToItemIndex(HeaderList.Count - 1, 0);

            // Adding mode is cleared before the refresh so the panel shows the new header's values
            // instead of blank fields.
            IsAdding = false;

            RefreshHeaderPanel();
        }

        /// <summary>
        /// Asks for confirmation before deleting. The Yes delegate reads CurrentlySelectedHeader
        /// when it runs, not when the question is asked.
        /// </summary>
        private void _RemoveHeader()
        {
            if (CurrentlySelectedHeader == null)
                return;

            ModalPanelDetails confirmDetails = new ModalPanelDetails("Remove \"" + CurrentlySelectedHeader.Name + "\"",
                                                                        "Are you absolutely sure you want to remove \"" + CurrentlySelectedHeader.Name + "\"?");
            confirmDetails.Button1Details = new EventButtonDetails("Yes",
                                                                        delegate
                                                                        {
                                                                            // The header may have been removed from the list
                                                                            // already, for example by an earlier confirmation.
                                                                            // In that case the list is left untouched.
                                                                            if (HeaderList.IndexOf(CurrentlySelectedHeader) < 0)
                                                                                return;

                                                                            int indexDel = HeaderList.IndexOf(CurrentlySelectedHeader);
                                                                            HeaderList.RemoveAt(HeaderList.IndexOf(CurrentlySelectedHeader));
                                                                            HeaderScrollListView.SetListItemCount((HeaderList != null) ? HeaderList.Count : 0, false);
                                                                            HeaderScrollListView.RefreshAllShownItem();
                                                                            // Scrolls to the row above the removed one. For
                                                                            // example, removing index 4 moves the view to index
                                                                            // 3.
                                                                            HeaderScrollListView.MovePanelToItemIndex(indexDel - 1, 0);

                                                                            CurrentlySelectedHeader = null;

                                                                            RefreshHeaderPanel();
                                                                        });
            confirmDetails.Button2Details = new EventButtonDetails("No", delegate { });

            CS_DialogModule.DialogController.AskQuestionScroller(confirmDetails, true);
        }

        /// <summary>
        /// Swaps the selected header with its neighbour. It does nothing at the list edges: moving
        /// index 0 up, or the last index down, is ignored.
        /// </summary>
        private void MoveHeaderLine(bool _MoveUp)
        {
            if (CurrentlySelectedHeader == null || HeaderList.IndexOf(CurrentlySelectedHeader) < 0)
                return;

            int _Index = HeaderList.IndexOf(CurrentlySelectedHeader);

            if (_MoveUp && _Index == 0)
                return;
            if (!_MoveUp && _Index >= (HeaderList.Count - 1))
                return;

            DS_DrawRollTypesJSON.DS_DrawRollTypeData TempHeader = CurrentlySelectedHeader;

            // Example with [A, B, C] and B at index 1: moving up removes B to give [A, C], then
            // inserts it at 0 to give [B, A, C]. Moving down removes B and inserts it at 2 to give
            // [A, C, B].
            HeaderList.RemoveAt(_Index);
            HeaderList.Insert((_MoveUp) ? _Index - 1 : _Index + 1, TempHeader);

            CurrentlySelectedHeader = TempHeader;

            // The whole visible range is redrawn because two rows changed place, then the view
            // follows the moved header to its new index.
            HeaderScrollListView.SetListItemCount((HeaderList != null) ? HeaderList.Count : 0, false);
            HeaderScrollListView.RefreshAllShownItem();
            HeaderScrollListView.MovePanelToItemIndex(HeaderList.IndexOf(CurrentlySelectedHeader), 0);
        }

        /// <summary>
        /// Turns the header detail fields and dropdown on or off as a group. The mask's enabled
        /// state is what the button handlers later read to tell whether a press means Save or
        /// Change.
        /// </summary>
        private void EditHeaderDetails(bool _EditingMode)
        {
            HeaderEditorMask.enabled = _EditingMode;

            HeaderNameText.targetGraphic.enabled = _EditingMode;
            HeaderAbbrText.targetGraphic.enabled = _EditingMode;
            HeaderDescriptionText.targetGraphic.enabled = _EditingMode;

            HeaderNameText.interactable = _EditingMode;
            HeaderAbbrText.interactable = _EditingMode;
            HeaderDescriptionText.interactable = _EditingMode;

            HeaderPhysicalDiceDropDown.SetEnabled(_EditingMode, true);

            // The same button shows Save while editing and Change otherwise. Its click handler
            // picks its action from the mask state, not from this label.
            HeaderChangeDetailsButton.GetComponentInChildren<TextMeshProUGUI>().text = (_EditingMode) ? "Save" : "Change";
            HeaderCancelDetailsButton.interactable = _EditingMode;
        }

        /// <summary>
        /// Fills the header detail panel from one of three states, in priority order: adding (blank
        /// fields), a selected header (its values), or nothing selected (placeholder text). The
        /// Change button is disabled only in the last case, which keeps SaveHeaderDetails from
        /// running without a selection.
        /// </summary>
        private void RefreshHeaderPanel()
        {
            if (IsAdding)
            {
                HeaderNameText.text = "";
                HeaderAbbrText.text = "";
                HeaderDescriptionText.text = "";
                HeaderPhysicalDiceDropDown.DropDownField.value = 0;

                HeaderChangeDetailsButton.interactable = true;
                HeaderCancelDetailsButton.interactable = true;
            }
            else if (CurrentlySelectedHeader != null)
            {
                HeaderNameText.text = CurrentlySelectedHeader.Name;
                HeaderAbbrText.text = CurrentlySelectedHeader.Abbr;
                HeaderDescriptionText.text = CurrentlySelectedHeader.Description;
                // Maps the stored PhysicalDice value back to its position in the dropdown's value
                // list, so the matching label is shown.
                HeaderPhysicalDiceDropDown.DropDownField.value = HeaderPhysicalDiceDropDown.GetIndex(CurrentlySelectedHeader.PhysicalDice);

                HeaderChangeDetailsButton.interactable = true;
                HeaderCancelDetailsButton.interactable = false;
            }
            else
            {
                HeaderNameText.text = "Nothing Selected";
                HeaderAbbrText.text = "Nothing Selected";
                HeaderDescriptionText.text = "Nothing Selected";
                HeaderPhysicalDiceDropDown.DropDownField.value = 0;

                HeaderChangeDetailsButton.interactable = false;
                HeaderCancelDetailsButton.interactable = false;
            }
        }

        /// <summary>
        /// Copies the panel fields into the selected header object. That object is also the entry
        /// in the global list, so the data changes at once, and only its row is redrawn.
        /// </summary>
        private void SaveHeaderDetails()
        {
            CurrentlySelectedHeader.Name = HeaderNameText.text;
            CurrentlySelectedHeader.Abbr = HeaderAbbrText.text;
            CurrentlySelectedHeader.Description = HeaderDescriptionText.text;
            CurrentlySelectedHeader.PhysicalDice = HeaderPhysicalDiceDropDown.GetStringValueByIndex(HeaderPhysicalDiceDropDown.DropDownField.value);

            HeaderScrollListView.RefreshItemByItemIndex(HeaderList.IndexOf(CurrentlySelectedHeader));

            RefreshHeaderPanel();

            IsAdding = false;
        }

        //this all deals with filling up the scrollview with the right elements
        private void PopulateHeaderScrollSelect()
        {
            // Binds the view to the live global list rather than a copy; see HeaderList.
            HeaderList = CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData;

            int _DefaultIndex = 0;
            HeaderScrollListView.enabled = true;
            // InitListView takes the item-building callback. OnHeaderGetItemByIndex then builds
            // rows on demand from HeaderList using their index.
            HeaderScrollListView.InitListView((HeaderList != null) ? HeaderList.Count : 0, OnHeaderGetItemByIndex);

            if (HeaderList != null && HeaderList.Count > 0)
                HeaderScrollListView.MovePanelToItemIndex(_DefaultIndex, 0);
            else
                CurrentlySelectedHeader = null;
        }

        /// <summary>
        /// Called by the loop list each time a row is shown or refreshed. Indexes outside
        /// HeaderList, or null entries, yield null instead of a row.
        /// </summary>
        private LoopListViewItem2 OnHeaderGetItemByIndex(LoopListView2 listView, int index)
        {
            if (index < 0 || index >= HeaderList.Count)
            { return null; }

            DS_DrawRollTypesJSON.DS_DrawRollTypeData itemData = HeaderList[index];
            if (itemData == null)
            { return null; }

            LoopListViewItem2 item;
            // Selected and unselected rows are created from two different item prefab names, so
            // refreshing a row is what changes how its selection looks.
            if (CurrentlySelectedHeader != null && index == HeaderList.IndexOf(CurrentlySelectedHeader))
                item = listView.NewListViewItem("ListItemDrawRoll1stEditorSelected");
            else
                item = listView.NewListViewItem("ListItemDrawRoll1stEditor");

            CS_ListItemDrawRoll1stEditor itemScript = item.GetComponent<CS_ListItemDrawRoll1stEditor>();
            // Loop list items are pooled and reused, so Init runs only the first time a given item
            // object is handed out.
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                itemScript.Init();
            }

            // Clicking a row selects it, and clicking the already selected row deselects it.
            // Example: with index 2 selected, clicking row 5 sets temp to 2, selects 5, and
            // redraws rows 5 and 2. Clicking row 5 again finds the same index, sets the selection
            // to null, and redraws row 5 so it shows as unselected.
            UnityAction<DS_DrawRollTypesJSON.DS_DrawRollTypeData> toggleAction = delegate (DS_DrawRollTypesJSON.DS_DrawRollTypeData _HeaderSelected)
            {
                int temp = HeaderList.IndexOf(CurrentlySelectedHeader);

                if (temp != HeaderList.IndexOf(_HeaderSelected))
                    CurrentlySelectedHeader = _HeaderSelected;
                else
                    CurrentlySelectedHeader = null;

                HeaderScrollListView.RefreshItemByItemIndex(HeaderList.IndexOf(CurrentlySelectedHeader));
                HeaderScrollListView.RefreshItemByItemIndex(temp);
            };

            UnityAction goToFacesAction = delegate
            {
                OpenPanelLevel(2);
            };

            UnityAction removeAction = delegate
            {
                _RemoveHeader();
            };

            UnityAction moveHeaderLineUp = delegate
            {
                MoveHeaderLine(true);
            };

            UnityAction moveHeaderLineDown = delegate
            {
                MoveHeaderLine(false);
            };

            // The row script receives the same selected flag that chose the prefab, along with the
            // row's index.
            if (CurrentlySelectedHeader != null && index == HeaderList.IndexOf(CurrentlySelectedHeader))
                itemScript.SetItemData(itemData, toggleAction, removeAction, goToFacesAction, moveHeaderLineUp, moveHeaderLineDown, true, index);
            else
                itemScript.SetItemData(itemData, toggleAction, removeAction, goToFacesAction, moveHeaderLineUp, moveHeaderLineDown, false, index);

            // Runs on every row build, so a selection change, which redraws rows, also updates the
            // detail panel.
            RefreshHeaderPanel();

            return item;
        }

        /// <summary>
        /// Accepts only text that int.TryParse reads as an integer. For example, "12" and "-3"
        /// pass, while "abc" or an empty field shows an "Invalid Value" box and returns false.
        /// </summary>
        private bool ValidateFace()
        {
            int flag;

            if (!int.TryParse(FaceValueText.text, out flag))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Value", 0);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does the same as AddHeader for faces, but first validates the value. It returns false
        /// without changing anything, so the caller keeps edit mode open.
        /// </summary>
        private bool AddFace()
        {
            if (!ValidateFace())
                return false;

            DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData NewFace = new DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData();
            NewFace.FaceName = FaceNameText.text;
            // int.Parse cannot throw here because ValidateFace has just parsed the same text.
            NewFace.FaceValue = int.Parse(FaceValueText.text);
            NewFace.FaceDescription = FaceDescriptionText.text;

            // FaceList is the selected header's FaceData list, so the new face is stored inside
            // that header.
            FaceList.Add(NewFace);
            CurrentlySelectedFace = NewFace;

            FaceScrollListView.SetListItemCount((FaceList != null) ? FaceList.Count : 0, false);
            FaceScrollListView.RefreshAllShownItem();
            FaceScrollListView.MovePanelToItemIndex(FaceList.Count - 1, 0);

            IsAdding = false;

            RefreshFacePanel();

            return true;
        }

        /// <summary>
        /// Confirmed deletion of the selected face. It has the same late-read and already-removed
        /// checks as _RemoveHeader.
        /// </summary>
        private void _RemoveFace()
        {
            if (CurrentlySelectedFace == null)
                return;

            ModalPanelDetails confirmDetails = new ModalPanelDetails("Remove \"" + CurrentlySelectedFace.FaceName + "\"",
                                                                        "Are you absolutely sure you want to remove \"" + CurrentlySelectedFace.FaceName + "\"?");
            confirmDetails.Button1Details = new EventButtonDetails("Yes",
                                                                        delegate
                                                                        {
                                                                            if (FaceList.IndexOf(CurrentlySelectedFace) < 0)
                                                                                return;

                                                                            int indexDel = FaceList.IndexOf(CurrentlySelectedFace);
                                                                            FaceList.RemoveAt(FaceList.IndexOf(CurrentlySelectedFace));
                                                                            FaceScrollListView.SetListItemCount((FaceList != null) ? FaceList.Count : 0, false);
                                                                            FaceScrollListView.RefreshAllShownItem();
                                                                            FaceScrollListView.MovePanelToItemIndex(indexDel - 1, 0);

                                                                            CurrentlySelectedFace = null;

                                                                            RefreshFacePanel();
                                                                        });
            confirmDetails.Button2Details = new EventButtonDetails("No", delegate { });

            CS_DialogModule.DialogController.AskQuestionScroller(confirmDetails, true);
        }

        /// <summary>
        /// Reorders faces in the same way as MoveHeaderLine. It is ignored at index 0 when moving
        /// up and at the last index when moving down.
        /// </summary>
        private void MoveFaceLine(bool _MoveUp)
        {
            if (CurrentlySelectedFace == null || FaceList.IndexOf(CurrentlySelectedFace) < 0)
                return;

            int _Index = FaceList.IndexOf(CurrentlySelectedFace);

            if (_MoveUp && _Index == 0)
                return;
            if (!_MoveUp && _Index >= (FaceList.Count - 1))
                return;

            DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData TempFace = CurrentlySelectedFace;

            FaceList.RemoveAt(_Index);
            FaceList.Insert((_MoveUp) ? _Index - 1 : _Index + 1, TempFace);

            CurrentlySelectedFace = TempFace;

            FaceScrollListView.SetListItemCount((FaceList != null) ? FaceList.Count : 0, false);
            FaceScrollListView.RefreshAllShownItem();
            FaceScrollListView.MovePanelToItemIndex(FaceList.IndexOf(CurrentlySelectedFace), 0);
        }

        /// <summary>
        /// The face panel has no dropdown, so only the three input fields, the mask and the two
        /// buttons change state.
        /// </summary>
        private void EditFaceDetails(bool _EditingMode)
        {
            FaceEditorMask.enabled = _EditingMode;

            FaceNameText.targetGraphic.enabled = _EditingMode;
            FaceValueText.targetGraphic.enabled = _EditingMode;
            FaceDescriptionText.targetGraphic.enabled = _EditingMode;

            FaceNameText.interactable = _EditingMode;
            FaceValueText.interactable = _EditingMode;
            FaceDescriptionText.interactable = _EditingMode;

            FaceChangeDetailsButton.GetComponentInChildren<TextMeshProUGUI>().text = (_EditingMode) ? "Save" : "Change";
            FaceCancelDetailsButton.interactable = _EditingMode;
        }

        /// <summary>
        /// Same three states as RefreshHeaderPanel. The value field shows FaceValue as text, and
        /// ValidateFace checks that text again on save.
        /// </summary>
        private void RefreshFacePanel()
        {
            if (IsAdding)
            {
                FaceNameText.text = "";
                FaceValueText.text = "";
                FaceDescriptionText.text = "";

                FaceChangeDetailsButton.interactable = true;
                FaceCancelDetailsButton.interactable = true;
            }
            else if (CurrentlySelectedFace != null)
            {
                FaceNameText.text = CurrentlySelectedFace.FaceName;
                FaceValueText.text = CurrentlySelectedFace.FaceValue.ToString();
                FaceDescriptionText.text = CurrentlySelectedFace.FaceDescription;

                FaceChangeDetailsButton.interactable = true;
                FaceCancelDetailsButton.interactable = false;
            }
            else
            {
                FaceNameText.text = "Nothing Selected";
                FaceValueText.text = "Nothing Selected";
                FaceDescriptionText.text = "Nothing Selected";

                FaceChangeDetailsButton.interactable = false;
                FaceCancelDetailsButton.interactable = false;
            }
        }

        /// <summary>
        /// Returns false and leaves the selected face unchanged if the value text is not an
        /// integer. Otherwise it writes all three fields into the face and redraws its row.
        /// </summary>
        private bool SaveFaceDetails()
        {
            if (!ValidateFace())
                return false;

            CurrentlySelectedFace.FaceName = FaceNameText.text;
            CurrentlySelectedFace.FaceValue = int.Parse(FaceValueText.text);
            CurrentlySelectedFace.FaceDescription = FaceDescriptionText.text;

            FaceScrollListView.RefreshItemByItemIndex(FaceList.IndexOf(CurrentlySelectedFace));

            RefreshFacePanel();

            IsAdding = false;

            return true;
        }

        //this all deals with filling up the scrollview with the right elements
        private void PopulateFaceScrollSelect()
        {
            // Runs only on the first visit to level 2. Later visits rebind the list inside
            // OpenPanelLevel instead.
            if (CurrentlySelectedHeader.FaceData == null)
                CurrentlySelectedHeader.FaceData = new List<DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData>();

            FaceList = CurrentlySelectedHeader.FaceData;

            int _DefaultIndex = 0;
            FaceScrollListView.enabled = true;
            FaceScrollListView.InitListView((FaceList != null) ? FaceList.Count : 0, OnFaceGetItemByIndex);

            if (FaceList != null && FaceList.Count > 0)
                FaceScrollListView.MovePanelToItemIndex(_DefaultIndex, 0);
            else
                CurrentlySelectedFace = null;

            RefreshFacePanel();

            // Set last, so the next OpenPanelLevel(2) takes the rebind path instead of
            // initialising the view again.
            FaceListSetup = true;
        }

        /// <summary>
        /// Row builder for faces. It follows the same pattern as OnHeaderGetItemByIndex, but uses
        /// the face prefabs and the face selection.
        /// </summary>
        private LoopListViewItem2 OnFaceGetItemByIndex(LoopListView2 listView, int index)
        {
            if (index < 0 || index >= FaceList.Count)
            { return null; }

            DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData itemData = FaceList[index];
            if (itemData == null)
            { return null; }

            LoopListViewItem2 item;
            if (CurrentlySelectedFace != null && index == FaceList.IndexOf(CurrentlySelectedFace))
                item = listView.NewListViewItem("ListItemDrawRoll2ndEditorSelected");
            else
                item = listView.NewListViewItem("ListItemDrawRoll2ndEditor");

            CS_ListItemDrawRoll2ndEditor itemScript = item.GetComponent<CS_ListItemDrawRoll2ndEditor>();
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                itemScript.Init();
            }

            // Same toggle rule as the header rows: clicking a different face selects it, and
            // clicking the selected one clears the selection. Both the old and new rows are
            // redrawn.
            UnityAction<DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData> toggleAction = delegate (DS_DrawRollTypesJSON.DS_DrawRollTypeFaceData _FaceSelected)
            {
                int temp = FaceList.IndexOf(CurrentlySelectedFace);
                
                if (temp != FaceList.IndexOf(_FaceSelected))
                    CurrentlySelectedFace = _FaceSelected;
                else
                    CurrentlySelectedFace = null;
                FaceScrollListView.RefreshItemByItemIndex(FaceList.IndexOf(CurrentlySelectedFace));
                FaceScrollListView.RefreshItemByItemIndex(temp);
            };

            // Faces have no deeper level, but the row script's SetItemData still takes a go-to
            // action, so it gets a delegate that does nothing.
            UnityAction goToFacesAction = delegate { };

            UnityAction removeAction = delegate
            {
                _RemoveFace();
            };

            UnityAction moveFaceLineUp = delegate
            {
                MoveFaceLine(true);
            };

            UnityAction moveFaceLineDown = delegate
            {
                MoveFaceLine(false);
            };

            if (CurrentlySelectedFace != null && index == FaceList.IndexOf(CurrentlySelectedFace))
                itemScript.SetItemData(itemData, toggleAction, removeAction, goToFacesAction, moveFaceLineUp, moveFaceLineDown, true, index);
            else
                itemScript.SetItemData(itemData, toggleAction, removeAction, goToFacesAction, moveFaceLineUp, moveFaceLineDown, false, index);

            // Keeps the face detail panel in step with the selection whenever a row is rebuilt.
            RefreshFacePanel();

            return item;
        }
    }
}
