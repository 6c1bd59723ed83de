/*
 * Shows a dialog where the user picks one or more of their local player characters, taken from the
 * global networking MyPlayers list. OpenBuilder stores the options, wires up to four buttons,
 * seeds ActiveItems with the checked IDs and fills the scroll list from a filtered, name-sorted
 * TempList. TempList is the shared state: the scroll callback, typing in the search box, Enter and
 * row clicks all read it, and clicks and searches go through PeformSearch to set
 * CurrentlySelectedItem and refresh the detail panel. Any button builds ReturnList from the
 * checked IDs (multi-select) or the current item (single select), hands it to that button's
 * action, then closes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

using static SellaTro.CS_DialogModule;
using SellaTro.UI;
using SuperScrollView;

namespace SellaTro
{
    /// <summary>
    /// Dialog for selecting one or more local characters.
    /// </summary>
    public class CS_CharacterLocalMultiSelect : BC_BuilderDialog<CS_ConnectedPlayerData>
    {
        /// <summary>
        /// Header and up to four button details, each with its own callback; PressButtonN invokes
        /// the matching button's Action.
        /// </summary>
        private ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> ThisDialog;
        /// <summary>
        /// Replaced with a new list on every button press, so a list passed to an earlier callback
        /// is never changed afterwards.
        /// </summary>
        private List<CS_ConnectedPlayerData> ReturnList;
        /// <summary>
        /// IDs the caller marks as already chosen; they are read only once, to seed ActiveItems.
        /// </summary>
        private List<string> OriginalList;
        /// <summary>
        /// Keyed by CharacterUniqueID, with true meaning checked; built only in multi-select mode.
        /// </summary>
        private Dictionary<string, bool> ActiveItems;
        private bool MultiSelect = false;
        /// <summary>
        /// Picks one of three filters: null keeps every non-Polymorph player entry, a non-empty
        /// string keeps entries whose CharacterID contains it, and an empty string keeps only
        /// Character entries.
        /// </summary>
        private string ShapePrefixFilter = null;
        /// <summary>
        /// Matters only with a non-empty prefix: true keeps any non-Polymorph match, false keeps
        /// only KnownShape matches.
        /// </summary>
        private bool ShapeShowOriginalForm = false;

        /// <summary>
        /// Row prefab without a checkbox, swapped in when the dialog is single-select.
        /// </summary>
        [SerializeField] GameObject ScrollListViewItemPrefabNoBool = null;

        /// <summary>
        /// The detailed character panel.
        /// </summary>
        [Header("Main Fields")]
        [SerializeField]
        private CS_SpectatorCharacterPanel CharacterPanel = null;

        /// <summary>
        /// Passed as the last argument to CharacterPanel.PopulatePanel.
        /// </summary>
        private bool ViewingForShapes = false;

        /// <summary>
        /// Setup order matters: ActiveItems must exist before the rows are built, and the list must
        /// be filled before the caller's selection is looked up in TempList.
        /// </summary>
        public void OpenBuilder(ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList,
            bool _MultiSelect, string _ShapePrefixFilter, bool _ShapeShowOriginalForm, bool _ViewingForShapes)
        {
            // Save the dialog data.
            ThisDialog = _DialogDetail;
            OriginalList = _CurrentList;
            MultiSelect = _MultiSelect;
            ShapePrefixFilter = _ShapePrefixFilter;
            ShapeShowOriginalForm = _ShapeShowOriginalForm;
            ViewingForShapes = _ViewingForShapes;

            // The prefab is swapped before PopulateScrollSelect asks the list for rows.
            if (!MultiSelect)
                ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;

            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;

            // Reset some values that may mess up dialogs.
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            // All four buttons are hidden first, so a button left visible by an earlier use stays
            // hidden when this dialog gives it no details.
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            // Reassign buttons.
            if (ThisDialog.Button1Details != null)
            {
                // Clearing listeners first stops a reused dialog from firing an earlier caller's
                // handler as well.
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

            // listener for search
            SearchInput.onValueChanged.AddListener(IncrementSearch);

            // listener for search - initial selection on pressing Enter
            SearchInput.onEndEdit.AddListener(CheckForCR);

            // build dictionary of active items if doing multiselect
            InitSelecteditems(OriginalList);

            // Create the list items.
            PopulateScrollSelect();

            // PopulateScrollSelect has already selected the first row; this replaces it with the
            // caller's ID, and if that ID is not in TempList the selection becomes null and the
            // panel is cleared.
            if (!string.IsNullOrEmpty(_CurrentlySelected))
            {
                PeformSearch(_CurrentlySelected, true);
            }

            // Show the dialog.
            Open(false);

            // put cursor into the search box
            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // The check runs after Open, so the dialog opens and then closes at once when nothing
            // matched; no button action runs, so the caller gets no callback.
            if (TempList.Count == 0)
            {
                DialogController.DisplayInformationBox("No Local Characters Available", "There are no local characters to select.", 0f);

                Close();
            }
        }

        /// <summary>
        /// The listener is added only when Button1Details is non-null, so its Action can be read
        /// here; the other three follow the same pattern.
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
        /// In single-select mode this returns at once, leaving ActiveItems untouched.
        /// </summary>
        private void InitSelecteditems(List<string> _CurrentList)
        {
            if (!MultiSelect)
                return;

            if (ActiveItems == null)
                ActiveItems = new Dictionary<string, bool>(CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count);
            else
                ActiveItems.Clear();

            // Every Player-type entry starts unchecked; ToDictionary throws if two of them share a
            // CharacterUniqueID.
            ActiveItems = CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where(s => s.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player).ToDictionary(x => x.CharacterUniqueID, x => false);

            // For example, with players A, B and C and a current list of {B, X}, the result is
            // A=false, B=true, C=false; X is ignored because it has no key.
            if (_CurrentList != null)
            {
                // Now change the ones that are already selected to be true.
                for (int i = 0; i < _CurrentList.Count; i++)
                {
                    if (ActiveItems.ContainsKey(_CurrentList[i]))
                        ActiveItems[_CurrentList[i]] = true;
                }
            }
        }

        /// <summary>
        /// Multi-select results follow MyPlayers order, not the alphabetical list order, and
        /// include checked characters that the current search hides. Single select finds the first
        /// MyPlayers entry with the selected ID and returns an empty list when nothing is selected.
        /// </summary>
        private void BuildReturnValue()
        {
            ReturnList = new List<CS_ConnectedPlayerData>();

            if (MultiSelect)
            {
                for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count; i++)
                {
                    if (CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers[i].ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player)
                        if (ActiveItems.ContainsKey(CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers[i].CharacterUniqueID) && ActiveItems[CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers[i].CharacterUniqueID])
                        {
                            ReturnList.Add(CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers[i]);
                        }
                }
            }
            else
            {
                if (CurrentlySelectedItem != null)
                {
                    foreach (CS_ConnectedPlayerData Data in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                    {
                        if (Data.CharacterUniqueID == CurrentlySelectedItem.CharacterUniqueID)
                        {
                            ReturnList.Add(Data);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Populates the content select box.
        /// </summary>
        private void PopulateScrollSelect()
        {
            // The three branches follow ShapePrefixFilter as described on that field, and each
            // sorts by CharacterName.
            if (ShapePrefixFilter == null)
                TempList = CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where(s => s.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph).OrderBy(s => s.CharacterSheet.CharacterName).ToList();
            else if (ShapePrefixFilter != "")
            {
                if (ShapeShowOriginalForm)
                    TempList = CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where(s => s.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph && s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter)).OrderBy(s => s.CharacterSheet.CharacterName).ToList();
                else
                    TempList = CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where(s => s.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.KnownShape && s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter)).OrderBy(s => s.CharacterSheet.CharacterName).ToList();
            }
            else
                TempList = CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where(s => s.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.Character).OrderBy(s => s.CharacterSheet.CharacterName).ToList();



            // Stays zero, so the list always starts scrolled to its first row.
            int NewIndex = 0;

            ScrollListView.enabled = true;
            // Rows are created on demand through OnGetItemByIndex, which reads TempList, so
            // TempList must be set before this call.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(NewIndex, 0);
                // The first row is selected by unique ID, which fills the detail panel as the
                // dialog opens.
                PeformSearch(TempList[0].CharacterUniqueID, true);
            }
            else
            {
                // With no rows, the Select button is hidden so it cannot return an empty choice.
                SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }

        /// <summary>
        /// Search based on input string.
        /// </summary>
        /// <param name="_InputSearch"></param>
        public void IncrementSearch(string _InputSearch)
        {
            // Uses the same three filters as PopulateScrollSelect and adds a case-insensitive
            // substring match on CharacterName; an empty search restores the unfiltered set. For
            // example, typing "ar" keeps both "Aria" and "Bart".
            if (ShapePrefixFilter == null)
                TempList = string.IsNullOrEmpty(_InputSearch) ?
                    CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where(s => s.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph).OrderBy(s => s.CharacterSheet.CharacterName).ToList()
                    : CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where(s => s.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph && s.CharacterSheet.CharacterName.ContainsIgnoreCase(_InputSearch)).OrderBy(s => s.CharacterSheet.CharacterName).ToList();
            else if (ShapePrefixFilter != "")
            {
                if (ShapeShowOriginalForm)
                    TempList = string.IsNullOrEmpty(_InputSearch) ?
                        CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where(s => s.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph && s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter)).OrderBy(s => s.CharacterSheet.CharacterName).ToList()
                        : CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where(s => s.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph && s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter) && s.CharacterSheet.CharacterName.ContainsIgnoreCase(_InputSearch)).OrderBy(s => s.CharacterSheet.CharacterName).ToList();
                else
                    TempList = string.IsNullOrEmpty(_InputSearch) ?
                        CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where(s => s.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.KnownShape && s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter)).OrderBy(s => s.CharacterSheet.CharacterName).ToList()
                        : CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where(s => s.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.KnownShape && s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter) && s.CharacterSheet.CharacterName.ContainsIgnoreCase(_InputSearch)).OrderBy(s => s.CharacterSheet.CharacterName).ToList();
            }
            else
                TempList = string.IsNullOrEmpty(_InputSearch) ?
                    CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where(s => s.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.Character).OrderBy(s => s.CharacterSheet.CharacterName).ToList()
                    : CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where(s => s.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player && s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.Character && s.CharacterSheet.CharacterName.ContainsIgnoreCase(_InputSearch)).OrderBy(s => s.CharacterSheet.CharacterName).ToList();

            // Row indices now point at new TempList entries, so the visible rows are rebound
            // through OnGetItemByIndex.
            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();
            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(0, 0);
                // The match is by name, and Find returns the first entry with that name, which is
                // TempList[0] itself.
                PeformSearch(TempList[0].CharacterSheet.CharacterName, false);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Runs when editing ends: it selects the first visible entry, or puts focus back in the
        /// search box when none matched.
        /// </summary>
        public void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].CharacterSheet.CharacterName, false);
            else
                SearchInput.ActivateInputField();
        }

        /// <summary>
        /// Called by the scroll list for each row index it needs to show; returning null for an
        /// out-of-range index or a null entry gives it no item.
        /// </summary>
        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            if (index < 0 || index >= TempList.Count)
                return null;

            CS_ConnectedPlayerData itemData = TempList[index];

            // Now that we have the data, create the scroll item.
            if (itemData == null)
                return null;

            LoopListViewItem2 Item;

            // The template names must match the prefabs set up on the list view for the checkbox
            // and plain rows.
            if (MultiSelect)
                Item = listView.NewListViewItem("ListItemWithBool");
            else
                Item = listView.NewListViewItem("ListItem");

            CS_ListItem ItemScript = Item.GetComponent<CS_ListItem>();

            // Rows are pooled and reused, so Init runs only the first time a pooled row is handed
            // out.
            if (Item.IsInitHandlerCalled == false)
            {
                Item.IsInitHandlerCalled = true;
                ItemScript.Init(false);
            }

            // Create the listener that goes into the Action property.
            UnityAction ItemSelect = () =>
            {
                PeformSearch(itemData.CharacterUniqueID, true);
            };

            if (MultiSelect)
            {
                // Ticking a box both shows that character and records the state; IDs without a key
                // in ActiveItems are not added.
                UnityAction<bool> ItemChecked = (x) =>
                {
                    PeformSearch(itemData.CharacterUniqueID, true);

                    if (ActiveItems.ContainsKey(itemData.CharacterUniqueID))
                        ActiveItems[itemData.CharacterUniqueID] = x;
                };

                // The initial checkbox state comes from ActiveItems, so a recycled row shows the
                // state stored for its new character.
                ItemScript.SetItemData(itemData.CharacterSheet.CharacterName, index, ItemSelect, ItemChecked, ActiveItems.ContainsKey(itemData.CharacterUniqueID) ? ActiveItems[itemData.CharacterUniqueID] : false);
            }
            else
                ItemScript.SetItemData(itemData.CharacterSheet.CharacterName, index, ItemSelect);

            return Item;
        }

        /// <summary>
        /// Locates the item in the list that matches the text of the scroll item.
        /// </summary>
        /// <param name="_SearchString"> The text to search.</param>
        /// <returns> Returns the index of the item in the list.</returns>
        public int PeformSearch(string _SearchString, bool _SearchByUniqueID)
        {
            // Locate the match in the list.
            // Search by unique ID or by character name - either way could be for a another player character or a shape by the same name.
            if (_SearchByUniqueID)
                CurrentlySelectedItem = TempList.Find(x => x.CharacterUniqueID == _SearchString);
            else
                CurrentlySelectedItem = TempList.Find(x => x.CharacterSheet.CharacterName == _SearchString);

            // Populate the rest of the panel.
            PopulateGameSetDisplay();

            // Return the index value.
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        /// <summary>
        /// Populates the panel on the right based on the currently selected item.
        /// </summary>
        private void PopulateGameSetDisplay()
        {
            // Populate the item details.
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
                // A value of 1 scrolls the ScrollRect to its top, so each newly shown character
                // starts at the top of its details.
                DetailScroll.verticalNormalizedPosition = 1;
            }
            else
                ClearDisplay();

            DetailScroll.verticalNormalizedPosition = 1;
        }

        /// <summary>
        /// Dropping the selection as well as hiding the panel means a single-select button pressed
        /// now returns an empty list.
        /// </summary>
        private void ClearDisplay()
        {
            CharacterPanel.gameObject.SetActive(false);
            CurrentlySelectedItem = null;
        }

        /// <summary>
        /// Populates all the panel values of the currently selected item.
        /// </summary>
        private void PopulateItemDetails()
        {
            // The first argument is always -1 and the mode and sub-menu are fixed; only the sheet,
            // image and ViewingForShapes vary with the selection.
            CharacterPanel.PopulatePanel(-1, CurrentlySelectedItem.CharacterSheet, CurrentlySelectedItem.CharacterImage, (int)CS_GlobalCollections.ENUM_PeeredMode.LocalPreparation, (int)CS_CharacterSheet.ENUM_SubMenuStates.CharacterStats, null, ViewingForShapes);
            CharacterPanel.gameObject.SetActive(true);
        }
    }
}
