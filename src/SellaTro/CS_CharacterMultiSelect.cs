/*
 * Shows a searchable, scrollable list of connected character entries in a modal dialog and hands
 * the chosen entries to whichever of up to four configured buttons is pressed. OpenBuilder stores
 * the options, builds the tick-state map, fills the list and opens the dialog. After that,
 * search-box edits rebuild TempList, and the scroll view calls OnGetItemByIndex to bind each row.
 * Clicking a row shows that character in the detail panel; in multi-select mode a row's toggle
 * also records its state in ActiveItems. Pressing a button runs BuildReturnValue and then passes
 * ReturnList to that button's action.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;
using SuperScrollView;

namespace SellaTro
{
    /// <summary>
    /// Single- or multi-select picker over CS_GlobalNetworking's ConnectedPlayersList, shown
    /// through the list and detail parts of the base builder dialog.
    /// </summary>
    public class CS_CharacterMultiSelect : BC_BuilderDialog<CS_ConnectedPlayerData>
    {
        /// <summary>
        /// Header text plus up to four optional button details; each action receives the list built
        /// by BuildReturnValue.
        /// </summary>
        ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> ThisDialog;
        /// <summary>
        /// Rebuilt from scratch on every button press, so a callback never sees entries left over
        /// from an earlier press.
        /// </summary>
        List<CS_ConnectedPlayerData> ReturnList;
        /// <summary>
        /// Unique IDs to tick when the dialog opens; only used in multi-select mode.
        /// </summary>
        List<string> OriginalList;
        /// <summary>
        /// Maps CharacterUniqueID to ticked state. It is filled only in multi-select mode and stays
        /// null until the first multi-select open.
        /// </summary>
        Dictionary<string, bool> ActiveItems = null;
        bool MultiSelect = false;
        /// <summary>
        /// Null, empty and non-empty values each choose a different listing mode in
        /// PopulateScrollSelect and IncrementSearch.
        /// </summary>
        string ShapePrefixFilter = null;
        /// <summary>
        /// Read only when ShapePrefixFilter is non-empty. True lists non-Polymorph matches; false
        /// lists only KnownShape matches.
        /// </summary>
        bool ShapeShowOriginalForm = false;

        /// <summary>
        /// Row template without a toggle, swapped in for single-select mode.
        /// </summary>
        [SerializeField] GameObject ScrollListViewItemPrefabNoBool = null;
        [Header("Main Fields")]
        [SerializeField] CS_SpectatorCharacterPanel CharacterPanel = null;

        /// <summary>
        /// The fields are stored first because InitSelecteditems, PopulateScrollSelect and the row
        /// binder all read MultiSelect and the shape filter options. _CurrentlySelected is matched
        /// against CharacterUniqueID, not the character name. If it names an entry the filter
        /// excludes, the selection becomes null and the detail panel is cleared, replacing the
        /// first-row selection made during population. An empty result list shows an information
        /// box and closes the dialog right after opening.
        /// </summary>
        public void OpenBuilder(ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _DialogDetail,
            string _Prompt, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect, string _ShapePrefixFilter, bool _ShapeShowOriginalForm)
        {
            ThisDialog = _DialogDetail;
            OriginalList = _CurrentList;
            MultiSelect = _MultiSelect;
            ShapePrefixFilter = _ShapePrefixFilter;
            ShapeShowOriginalForm = _ShapeShowOriginalForm;

            // Single-select rows carry no toggle, so the base dialog's item prefab is replaced
            // with the toggle-less one.
            if (!MultiSelect)
                ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;

            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;
            AutoCloseAfterSeconds = 0f;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;
            
            // All four buttons start hidden, and each is shown again below only when its details
            // are supplied. Unused buttons stay hidden.
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            if (ThisDialog.Button1Details != null)
            {
                // Clearing listeners before adding keeps a reopened dialog from firing one
                // button's action more than once per click.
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

            // Must run before PopulateScrollSelect, because binding a row reads ActiveItems to set
            // the row's initial toggle state.
            InitSelecteditems(OriginalList);

            // Runs after the buttons are configured, so its empty-list branch can hide
            // SelectButton even when Button2Details was supplied.
            PopulateScrollSelect();

            if (!string.IsNullOrEmpty(_CurrentlySelected))
                PeformSearch(_CurrentlySelected, true);

            SelectAllInView.onClick.AddListener(() => { SelectAllCharactersInView(); });
            // ActiveItems is never built in single-select mode, so the select-all prompt would
            // have no map to write to; the button is hidden instead.
            if (!MultiSelect)
                SelectAllInView.gameObject.SetActive(false);

            Open(false);

            SellaTro.UI.CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // TempList here is the filtered list from PopulateScrollSelect, so characters hidden
            // by the shape filter do not count.
            if (TempList.Count == 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("No Characters Available", "There are no characters to select.", 0f);
                Close();
            }
        }

        void PressButton1()
        {
            // The result is built before the callback so that it reflects the ticks or the
            // selection at the moment of the press. The dialog closes only after the action
            // returns.
            BuildReturnValue();
            ThisDialog.Button1Details.Action.Invoke(ReturnList);
            Close();
        }

        void PressButton2()
        {
            BuildReturnValue();
            ThisDialog.Button2Details.Action.Invoke(ReturnList);
            Close();
        }

        void PressButton3()
        {
            BuildReturnValue();
            ThisDialog.Button3Details.Action.Invoke(ReturnList);
            Close();
        }

        void PressButton4()
        {
            BuildReturnValue();
            ThisDialog.Button4Details.Action.Invoke(ReturnList);
            Close();
        }

        void InitSelecteditems(List<string> _CurrentList)
        {
            // In single-select mode the result comes from CurrentlySelectedItem, so no tick map is
            // needed.
            if (!MultiSelect)
                return;

            if (ActiveItems == null)
                ActiveItems = new Dictionary<string, bool>(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count);
            else
                ActiveItems.Clear();

            // ActiveItems is rebuilt here, so the capacity-sized dictionary made above is never
            // used. ToDictionary throws if two connected Character or Traditional entries share a
            // CharacterUniqueID.
            ActiveItems = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Where(s => s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character || s.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional)
                                      .ToDictionary(x => x.CharacterUniqueID, x => false);

            if (_CurrentList != null)
            {
                // Preselected IDs that are not among the connected or traditional characters are
                // ignored.
                for (int L = 0; L < _CurrentList.Count; L++)
                    if (ActiveItems.ContainsKey(_CurrentList[L]))
                        ActiveItems[_CurrentList[L]] = true;
            }
        }

        /// <summary>
        /// Multi-select walks the live connected list in its own order, not the name-sorted
        /// TempList. Ticked entries therefore come back even when the current search hides them.
        /// For example, with A (Character, ticked), B (Traditional, unticked) and C of another
        /// client type, the result is [A]. A preselected ID the shape filter never lists stays
        /// ticked and is returned as well. Single-select returns either an empty list or the one
        /// entry whose unique ID matches the selection.
        /// </summary>
        void BuildReturnValue()
        {
            ReturnList = new List<CS_ConnectedPlayerData>();

            if (MultiSelect)
            {
                for (int LL = 0; LL < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; LL++)
                    if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[LL].ClientType == CS_GlobalCollections.ENUM_ClientType.Character || CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[LL].ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional)
                        if (ActiveItems.ContainsKey(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[LL].CharacterUniqueID) && ActiveItems[CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[LL].CharacterUniqueID])
                        {
                            ReturnList.Add(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[LL]);
                        }
            }
            else
            {
                if (CurrentlySelectedItem != null)
                {
                    // The selected entry is looked up again by unique ID in the live list, and the
                    // loop stops at the first match.
                    foreach (CS_ConnectedPlayerData ConnectedPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                        if (ConnectedPlayer.CharacterUniqueID == CurrentlySelectedItem.CharacterUniqueID)
                        {
                            ReturnList.Add(ConnectedPlayer);
                            break;
                        }
                }
            }
        }

        void PopulateScrollSelect()
        {
            // The three filter modes depend on ShapePrefixFilter. With null, every non-Polymorph
            // character, network or traditional, is listed. With a non-empty prefix, only entries whose
            // CharacterID contains it are listed. With an empty string, only plain Character types
            // are listed. IncrementSearch repeats these branches, so any change here has to be
            // made there too.
            if (ShapePrefixFilter == null)
                TempList = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Where(s => (s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character || s.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional)
                                                   && s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph)
                                                   .OrderBy(s => s.CharacterSheet.CharacterName).ToList();
            else if (ShapePrefixFilter != "")
            {
                // Both sub-branches require the CharacterID to contain the prefix. They differ
                // only in the PlayingCharacterType test, "not Polymorph" against "exactly
                // KnownShape".
                if (ShapeShowOriginalForm)
                    TempList = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Where(s => (s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character || s.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional)
                                                       && s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph && s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter))
                                                       .OrderBy(s => s.CharacterSheet.CharacterName).ToList();
                else
                    TempList = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Where(s => (s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character || s.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional)
                                                       && s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.KnownShape && s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter))
                                                       .OrderBy(s => s.CharacterSheet.CharacterName).ToList();
            }
            else
                TempList = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Where(s => (s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character || s.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional)
                                                       && s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.Character)
                                                       .OrderBy(s => s.CharacterSheet.CharacterName).ToList();

            // Zero puts the view at the top row, which matches the first entry selected just
            // below.
            int TrackCharacterIndex = 0;

            ScrollListView.enabled = true;
            // Binding is lazy. The scroll view asks OnGetItemByIndex for each visible index, so
            // TempList must be assigned before this call.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(TrackCharacterIndex, 0);
                // The top row is selected by unique ID so the detail panel is filled. OpenBuilder
                // may replace this with its own initial selection.
                PeformSearch(TempList[0].CharacterUniqueID, true);
            }
            else
            {
                // With nothing listed, there is nothing to confirm; the panel is hidden and the
                // selection nulled.
                SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }

        public void IncrementSearch(string _InputSearch)
        {
            // In each branch a non-empty search narrows the empty-search list by character name.
            if (ShapePrefixFilter == null)
                TempList = string.IsNullOrEmpty(_InputSearch) ? CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Where(s => (s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character || s.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional)
                                                                                                             && s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph).OrderBy(s => s.CharacterSheet.CharacterName).ToList()
                                                              : CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Where(s => (s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character || s.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional)
                                                                                                             && s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph && s.CharacterSheet.CharacterName.ContainsIgnoreCase(_InputSearch))
                                                                                                             .OrderBy(s => s.CharacterSheet.CharacterName).ToList();
            else if (ShapePrefixFilter != "")
            {
                if (ShapeShowOriginalForm)
                    TempList = string.IsNullOrEmpty(_InputSearch) ? CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Where(s => (s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character || s.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional)
                                                             && s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph && s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter)).OrderBy(s => s.CharacterSheet.CharacterName).ToList()
                                  : CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Where(s => (s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character || s.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional) 
                                                                 && s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph && s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter) && s.CharacterSheet.CharacterName.ContainsIgnoreCase(_InputSearch))
                                                                 .OrderBy(s => s.CharacterSheet.CharacterName).ToList();
                else
                    TempList = string.IsNullOrEmpty(_InputSearch) ? CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Where(s => (s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character || s.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional)
                                                                 && s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.KnownShape 
                                                                 && s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter)).OrderBy(s => s.CharacterSheet.CharacterName).ToList()
                                  : CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Where(s => (s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character || s.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional) 
                                                                 && s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.KnownShape && s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter)
                                                                 && s.CharacterSheet.CharacterName.ContainsIgnoreCase(_InputSearch)).OrderBy(s => s.CharacterSheet.CharacterName).ToList();
            }
            else
                TempList = string.IsNullOrEmpty(_InputSearch) ? CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Where(s => (s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character || s.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional) && s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.Character)
                                                                  .OrderBy(s => s.CharacterSheet.CharacterName).ToList()
                                                              : CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Where(s => (s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character || s.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional) && s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.Character && s.CharacterSheet.CharacterName.ContainsIgnoreCase(_InputSearch))
                                                                  .OrderBy(s => s.CharacterSheet.CharacterName).ToList();

            // The item count is updated without resetting the position, and then every shown row
            // is rebound. Rebinding is needed because the entry at each index can change even when
            // the count does not.
            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();

            if (TempList != null && TempList.Count > 0)
            {
                // After each keystroke the view jumps to the first match, and that match becomes
                // the selection.
                ScrollListView.MovePanelToItemIndex(0, 0);
                // Matches by name. Because TempList is sorted by name, Find returns the first
                // entry with that name, which is the entry at index 0.
                PeformSearch(TempList[0].CharacterSheet.CharacterName, false);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// On end-edit, the top result is reselected. With no results, focus goes back to the
        /// search box so typing can continue.
        /// </summary>
        public void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].CharacterSheet.CharacterName, false);
            else
                SearchInput.ActivateInputField();
        }

        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            // Indexes outside TempList produce no row, as does a null entry.
            if (index < 0 || index >= TempList.Count)
                return null;

            CS_ConnectedPlayerData itemData = TempList[index];

            if (itemData == null)
                return null;

            LoopListViewItem2 item;

            // These template names must match row prefabs registered with the loop list view. The
            // toggle variant is used only in multi-select mode.
            if (MultiSelect)
                item = listView.NewListViewItem("ListItemWithBool");
            else
                item = listView.NewListViewItem("ListItem");

            CS_ListItem ItemScript = item.GetComponent<CS_ListItem>();

            // Rows are pooled and reused, so the one-time Init runs only on a row's first use.
            // SetItemData below runs on every bind, so a recycled row shows its new entry.
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                ItemScript.Init(false);
            }

            UnityAction ButtonAction = delegate //this delegate captures the itemData that was created prior
            {
                PeformSearch(itemData.CharacterUniqueID, true);
            };

            if (MultiSelect)
            {
                // Toggling also selects the row, so the detail panel always shows the character
                // that was last toggled.
                UnityAction<bool> ButtonBoolAction = delegate (bool _BoolState) //this delegate captures the itemData that was created prior
                {
                    PeformSearch(itemData.CharacterUniqueID, true);
                    // The ContainsKey guard means a toggle on an entry missing from the map is not
                    // recorded and has no effect on the result.
                    if (ActiveItems.ContainsKey(itemData.CharacterUniqueID))
                        ActiveItems[itemData.CharacterUniqueID] = _BoolState;
                };

                // The toggle's starting state comes from ActiveItems, so ticks survive scrolling
                // and searching. A missing key shows as unticked.
                ItemScript.SetItemData(itemData.CharacterSheet.CharacterName, index, ButtonAction, ButtonBoolAction
                    , ActiveItems.ContainsKey(itemData.CharacterUniqueID) ? ActiveItems[itemData.CharacterUniqueID] : false);
            }
            else
                ItemScript.SetItemData(itemData.CharacterSheet.CharacterName, index, ButtonAction);

            return item;
        }

        /// <summary>
        /// The search covers only TempList, the currently filtered rows. A match hidden by the
        /// search or the shape filter gives null, which clears the panel.
        /// </summary>
        public int PeformSearch(string _SearchString, bool _SearchByUniqueID)
        {
            if (_SearchByUniqueID)
                CurrentlySelectedItem = TempList.Find(x => x.CharacterUniqueID == _SearchString);
            else
                CurrentlySelectedItem = TempList.Find(x => x.CharacterSheet.CharacterName == _SearchString);

            PopulateGameSetDisplay();
            // Returns the position of the selection in TempList, or -1 when nothing matched.
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        void PopulateGameSetDisplay()
        {
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
                // Scrolls the detail view back to the top so a newly selected character is shown
                // from its start.
                DetailScroll.verticalNormalizedPosition = 1;
            }
            else
                ClearDisplay();

            DetailScroll.verticalNormalizedPosition = 1;
        }

        void ClearDisplay()
        {
            // Nulling the selection as well means that in single-select mode a later button press
            // returns an empty list.
            CharacterPanel.gameObject.SetActive(false);
            CurrentlySelectedItem = null;
        }

        void PopulateItemDetails()
        {
            CharacterPanel.PopulatePanel(-1, CurrentlySelectedItem.CharacterSheet, CurrentlySelectedItem.CharacterImage, 4, 4, null, false);
            CharacterPanel.gameObject.SetActive(true);
        }

        void SelectAllCharactersInView()
        {
            // A separate local confirmation dialog; the field of the same name, which holds the
            // caller's buttons, is not changed.
            ModalPanelDetails ThisDialog = new ModalPanelDetails("", "Do you want to select or deselect all characters?");
            ThisDialog.Button1Details = new EventButtonDetails("Cancel",
                                                () => { });
            ThisDialog.Button2Details = new EventButtonDetails("Deselect All",
                                                delegate
                                                {
                                                    // Only the rows now listed are changed. If a search
                                                    // has narrowed the list to two rows, only those two
                                                    // are cleared, and every other entry keeps its tick
                                                    // state.
                                                    foreach (CS_ConnectedPlayerData PlayMode in TempList)
                                                    {
                                                        ActiveItems[PlayMode.CharacterUniqueID] = false;
                                                    }
                                                    // Rebinding the shown rows makes their toggles
                                                    // reflect the new ActiveItems values; rows scrolled
                                                    // out of view pick them up when next bound.
                                                    ScrollListView.RefreshAllShownItem();
                                                });
            ThisDialog.Button3Details = new EventButtonDetails("Select All",
                                                delegate
                                                {
                                                    foreach (CS_ConnectedPlayerData PlayMode in TempList)
                                                    {
                                                        // Every TempList entry is a Character or Traditional
                                                        // entry, and InitSelecteditems keyed the map on all
                                                        // of those, so this indexer updates existing keys.
                                                        ActiveItems[PlayMode.CharacterUniqueID] = true;
                                                    }
                                                    ScrollListView.RefreshAllShownItem();
                                                });

            CS_DialogModule.DialogController.AskQuestion(ThisDialog, true);
        }
    }
}
