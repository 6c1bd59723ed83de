/*
 * Lets the user pick characters from every game set on disk through a filterable, searchable
 * scroll list, with a detail panel for the highlighted entry. OpenBuilder stores the filters and
 * mode, wires the buttons and the search box, and builds MainList from the game set folders. It
 * then seeds the checked states and fills the list. TempList is the filtered view that the
 * scroller, the search and the selection all index into; PopulateScrollSelect and IncrementSearch
 * rebuild it from MainList. Any configured button builds ReturnList, passes it to that button's
 * action and closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SuperScrollView;
using UnityEngine;
using UnityEngine.Events;
using SellaTro.Utilities.FileIO;
using SellaTro.Data;
using SellaTro.UI;
using SellaTro.Utilities;
using SellaTro.Utilities.ImageUtils;

namespace SellaTro
{
    /// <summary>
    /// Handles dialog boxes.
    /// </summary>
    public class CS_CharacterAllMultiSelect : BC_BuilderDialog <CS_ConnectedPlayerData>
    {
        /// <summary>
        /// Row prefix used only in single-select mode, where OpenBuilder swaps it in for
        /// ScrollListViewItemPrefab before the list is built.
        /// </summary>
        [SerializeField] private GameObject ScrollListViewItemPrefabNoBool = null;

        /// <summary>
        /// Carries the header text and up to four optional button definitions; each PressButtonN
        /// calls the matching button's Action.
        /// </summary>
        private ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> ThisDialog;


        /// <summary>
        /// Replaced with a new list by BuildReturnValue before every button action, so earlier
        /// results never carry over.
        /// </summary>
        private List<CS_ConnectedPlayerData> ReturnList;
        /// <summary>
        /// Unique IDs passed in as the starting selection; they only take effect in multi-select
        /// mode.
        /// </summary>
        private List<string> OriginalList;

        /// <summary>
        /// Maps each character's unique ID to its checkbox state. It is only filled when
        /// MultiSelect is true and stays unset otherwise.
        /// </summary>
        private Dictionary<string, bool> ActiveItems;
        /// <summary>
        /// Every character found on disk, unfiltered; both the filtered view and the returned
        /// results are drawn from it.
        /// </summary>
        private List<CS_ConnectedPlayerData> MainList;

        private bool MultiSelect = false;



        /// <summary>
        /// Detail panel for the highlighted character; ClearDisplay hides it whenever nothing is
        /// selected.
        /// </summary>
        [Header("Main Fields")]
        [SerializeField] private CS_SpectatorCharacterPanel CharacterPanel = null;

        /// <summary>
        /// Three cases. Null keeps every non-Polymorph character. An empty string keeps only the
        /// Character type. Any other text keeps characters whose CharacterID contains it, ignoring
        /// case.
        /// </summary>
        private string ShapePrefixFilter = null;

        /// <summary>
        /// When both game set filters are set, GameSetFilter wins and BaseGameSetFilter is ignored.
        /// </summary>
        private string BaseGameSetFilter = null;
        private string GameSetFilter = null;
        /// <summary>
        /// Only forwarded to CharacterPanel.PopulatePanel.
        /// </summary>
        private bool ViewingForShapes = false;
        /// <summary>
        /// Only matters with a non-empty prefix: true keeps any non-Polymorph type, false keeps
        /// only KnownShape entries.
        /// </summary>
        private bool ShapeShowOriginalForm = false;

        /// <summary>
        /// Order matters: MainList must exist before InitSelecteditems and PopulateScrollSelect
        /// read it, and TempList must be built before the empty check at the end.
        /// </summary>
        public void OpenBuilder(ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect, string _ShapePrefixFilter, bool _ShapeShowOriginalForm, string _BaseGameSetID, string _GameSetID, bool _ViewingForShapes)
        {
            ThisDialog = _DialogDetail;

            OriginalList = _CurrentList;

            MultiSelect = _MultiSelect;

            ShapePrefixFilter = _ShapePrefixFilter;

            ShapeShowOriginalForm = _ShapeShowOriginalForm;

            BaseGameSetFilter = _BaseGameSetID;

            GameSetFilter = _GameSetID;

            ViewingForShapes = _ViewingForShapes;

            // The list item template must be chosen before PopulateScrollSelect starts the
            // scroller.
            if (!MultiSelect)
                ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;

            DialogHeader.SetText(ThisDialog.Header);

            PlaceholderText.text = _Prompt;
            // Timers are zeroed and click-to-close is off, so the dialog only closes through its
            // buttons or the empty-list check.
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;


            /* Handle button setups */
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            // All four buttons were hidden above; each is shown again only if its details exist.
            // Listeners are cleared before adding, so reopening the same dialog does not stack
            // handlers.
            if (ThisDialog.Button1Details != null)
            {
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

            // Reads all game sets from disk on every open, so the list reflects any files added
            // since the last open.
            MainList = GenerateListFromAllGameSets();

            // Must run after MainList is built, because the checkbox dictionary is keyed from it.
            InitSelecteditems(OriginalList);

            PopulateScrollSelect();

            // PopulateScrollSelect has already highlighted the first row. This replaces it with
            // the requested ID, and if that ID is not in TempList the selection becomes null and
            // the panel hides.
            if (!string.IsNullOrEmpty(_CurrentlySelected))
                PeformSearch(_CurrentlySelected, true);


            /* Open the dialog box */
            Open();

            SellaTro.UI.CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // Checked after Open. If the filters left nothing to show, an information box appears
            // and the dialog closes at once.
            if (TempList.Count == 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("No Characters Available", "There are no characters to select.", 0);
                Close();
            }
        }

        /// <summary>
        /// Each button handler follows the same steps: build the result, hand it to that button's
        /// action, then close.
        /// </summary>
        private void PressButton1()
        {
            BuildReturnValue();
            ThisDialog.Button1Details.Action(ReturnList);
            Close();
        }

        private void PressButton2()
        {
            BuildReturnValue();
            ThisDialog.Button2Details.Action(ReturnList);
            Close();
        }

        private void PressButton3()
        {
            BuildReturnValue();
            ThisDialog.Button3Details.Action(ReturnList);
            Close();
        }

        private void PressButton4()
        {
            BuildReturnValue();
            ThisDialog.Button4Details.Action(ReturnList);
            Close();
        }

        /// <summary>
        /// Static and independent of dialog state. A game set is used only if both
        /// gamesetsingle.json and characters.json exist, and each listed character only if its own
        /// sheet file exists; missing files are skipped, not reported.
        /// </summary>
        public static List<CS_ConnectedPlayerData> GenerateListFromAllGameSets()
        {
            List<CS_ConnectedPlayerData> ReturnValue = new List<CS_ConnectedPlayerData>();

            if (CS_UtilitiesFileIO.DirectoryExists(CS_GlobalConst.__JSON_GAMESETS_ROOT__))
            {
                string[] _GameSetFolders = CS_UtilitiesFileIO.DirectoryGetAll(CS_GlobalConst.__JSON_GAMESETS_ROOT__);
                foreach (string _GameSetPath in _GameSetFolders)
                {
                    // The trailing separator is trimmed so the last path segment taken is the game
                    // set folder's own name.
                    string _GameSetFolder = CS_UtilitiesFileIO.FileGetFileName(CS_UtilitiesFileIO.FileGetFullPath(_GameSetPath).TrimEnd(CS_UtilitiesFileIO.FolderSeparator));

                    // The folder name fills both path templates; the game set and character list
                    // files sit directly under the game set root.
                    string _GameSetRoot = string.Format(CS_GlobalConst.__JSON_GAMESET__, _GameSetFolder);
                    string _GameSetCharacterRoot = string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, _GameSetFolder);
                    string _GameSetFile = _GameSetRoot + "gamesetsingle.json";
                    string _GameSetCharacterFile = _GameSetRoot + "characters.json";

                    if (CS_UtilitiesFileIO.FileExists(_GameSetFile) && CS_UtilitiesFileIO.FileExists(_GameSetCharacterFile))
                    {
                        DS_GameSetSingleJSON _GameSet = JsonUtility.FromJson<DS_GameSetSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(_GameSetFile));
                        DS_CharactersJSON _GameCharacters = JsonUtility.FromJson<DS_CharactersJSON>(CS_UtilitiesFileIO.FileReadAllText(_GameSetCharacterFile));

                        foreach (DS_CharacterSingleJSON.DS_CharacterData _CharacterReference in _GameCharacters.CharacterAllData)
                        {
                            // Sheet path is the character root plus CharacterID plus ".json". For
                            // example, "char_knight" gives ".../char_knight.json".
                            string _CharacterSheetPath = _GameSetCharacterRoot + _CharacterReference.CharacterID + ".json";
                            if (CS_UtilitiesFileIO.FileExists(_CharacterSheetPath))
                            {
                                // The thumbnail path comes from the sheet path by swapping "char_"
                                // for "imgtn_" and ".json" for ".png", so the example above
                                // becomes ".../imgtn_knight.png".
                                string _CharacterImagePath = _CharacterSheetPath.ReplaceIgnoreCase("char_", "imgtn_").ReplaceIgnoreCase(".json", ".png");

                                DS_CharacterSingleJSON _CharacterSheet = JsonUtility.FromJson<DS_CharacterSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(_CharacterSheetPath));

                                CS_ConnectedPlayerData _NewCharacter = new CS_ConnectedPlayerData();
                                // Entries are built as offline characters: no network ID (-1), no
                                // broadcast name or user, not ready and not disconnected.
                                _NewCharacter.NetworkID = -1;
                                _NewCharacter.RemoteGameCompatibilityVersion = CS_Globals.__REMOTE_GAME_COMPATIBILITY_VERSION__;
                                _NewCharacter.PlayerBroadcastName = "";
                                _NewCharacter.PlayerUser = "";
                                _NewCharacter.CharacterBaseGameSet = _GameSet.BaseGameSetID;
                                _NewCharacter.CharacterGameSet = _GameSet.ID;
                                _NewCharacter.ClientType = CS_GlobalCollections.ENUM_ClientType.Character;
                                _NewCharacter.IsReady = false;
                                _NewCharacter.HasDisconnected = false;
                                _NewCharacter.MainCharacter = true;
                                _NewCharacter.CharacterIsActive = true;
                                _NewCharacter.CharacterFolder = _CharacterSheetPath;
                                // This unique ID is the key used for the checked states, for the
                                // search by ID and for matching the returned entries.
                                _NewCharacter.CharacterUniqueID = CS_ConnectedPlayerData.GetUniqueCharacterID(_CharacterSheet.CharacterSingleData, _GameSet.ID);
                                _NewCharacter.CharacterImage = CS_UtilitiesImages.LoadImageFromFile(_CharacterImagePath);
                                _NewCharacter.CharacterSheet = _CharacterSheet.CharacterSingleData;
                                ReturnValue.Add(_NewCharacter);
                            }
                        }
                    }
                }
            }

            return ReturnValue;
        }

        /// <summary>
        /// Does nothing in single-select mode, where the selection is the highlighted item instead.
        /// </summary>
        private void InitSelecteditems(List<string> _CurrentList)
        {
            if (!MultiSelect)
                return;

            if (ActiveItems == null)
                ActiveItems = new Dictionary<string, bool>(MainList.Count);
            else
                ActiveItems.Clear();

            // Every known character starts unchecked. ToDictionary throws if two characters share
            // a unique ID.
            ActiveItems = MainList.ToDictionary(x => x.CharacterUniqueID, x => false);

                // Passed IDs that match no known character are ignored, and repeated IDs simply
                // set the same entry again.
                if (_CurrentList != null)
                {
                    for (int i = 0; i < _CurrentList.Count; i++)
                        if (ActiveItems.ContainsKey(_CurrentList[i]))
                            ActiveItems[_CurrentList[i]] = true;
                }
        }

        /// <summary>
        /// Turns the current UI state into ReturnList; every button handler calls it before
        /// invoking its action.
        /// </summary>
        private void BuildReturnValue()
        {
            ReturnList = new List<CS_ConnectedPlayerData>();

            // Walks MainList rather than TempList, so checked characters hidden by the current
            // search or filter are still returned, in disk-scan order.
            if (MultiSelect)
            {
                for (int i = 0; i < MainList.Count; i++)
                {
                    if (ActiveItems.ContainsKey(MainList[i].CharacterUniqueID) && ActiveItems[MainList[i].CharacterUniqueID])
                    {
                        ReturnList.Add(MainList[i]);
                    }
                }
            }
            else
            {
                // With nothing highlighted, the single-select result is an empty list. Otherwise
                // it holds the MainList entry whose unique ID matches the highlighted one.
                if (CurrentlySelectedItem != null)
                    foreach (CS_ConnectedPlayerData i in MainList)
                        if (i.CharacterUniqueID == CurrentlySelectedItem.CharacterUniqueID)
                        {

                            ReturnList.Add(i);

                            break;
                        }
            }
        }

        /// <summary>
        /// Dialog Helper Code.
        /// </summary>    
        private void PopulateScrollSelect()
        {
            /* Populate the full lists of sets */
            if (GameSetFilter != null)
                TempList = MainList.Where(s => s.CharacterGameSet == GameSetFilter).ToList();
            else if (BaseGameSetFilter != null)
                TempList = MainList.Where(s => s.CharacterBaseGameSet == BaseGameSetFilter).ToList();
            else
                TempList = MainList.ToList();

            /* Filter the list on prefix */
            if (ShapePrefixFilter == null)
                TempList = TempList.Where(s => s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character && (s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph)).OrderBy(s => s.CharacterSheet.CharacterName).ToList();
            else
            {
                // The empty string is a separate case: no ID matching, only the plain Character
                // type.
                if (ShapePrefixFilter != "")
                {
                    // The shape filters here must match the ones in IncrementSearch, or typing
                    // would show a different set than the first load.
                    if (ShapeShowOriginalForm)
                        TempList = TempList.Where(s => s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character && (s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph) && (s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter))).OrderBy(s => s.CharacterSheet.CharacterName).ToList();
                    else
                        TempList = TempList.Where(s => s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character && (s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.KnownShape) && (s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter))).OrderBy(s => s.CharacterSheet.CharacterName).ToList();
                }
                else
                    TempList = TempList.Where(s => s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character && (s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.Character)).OrderBy(s => s.CharacterSheet.CharacterName).ToList();
            }

            // Always 0, so the list opens at its top row.
            int _GoTo = 0;

            /* Start up scroller */

            ScrollListView.enabled = true;
            // The scroller asks OnGetItemByIndex for each visible row, so TempList must be final
            // before this call.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

            if (TempList != null && TempList.Count > 0)
            {
                /* Move to the start of the list */
                ScrollListView.MovePanelToItemIndex(_GoTo, 0f);

                // Highlights the first row by unique ID so the detail panel has content straight
                // away.
                PeformSearch(TempList[0].CharacterUniqueID, true);
            }
            else
            {
                // Nothing to pick, so the select button is hidden and the panel cleared.
                SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }

        /// <summary>
        /// Runs on every change to the search text. It rebuilds TempList from MainList with the
        /// same filters, adding a case-insensitive name match when the text is non-empty. For
        /// example, "an" keeps "Anna" and "Dylan". Empty text restores the unsearched view.
        /// </summary>
        public void IncrementSearch(string _InputSearch)
        {
            if (GameSetFilter != null)
                TempList = MainList.Where(s => s.CharacterGameSet == GameSetFilter).ToList();
            else if (BaseGameSetFilter != null)
                TempList = MainList.Where(s => s.CharacterBaseGameSet == BaseGameSetFilter).ToList();
            else
                TempList = MainList.ToList();

            if (ShapePrefixFilter == null)
                TempList = string.IsNullOrEmpty(_InputSearch) ? TempList.Where(s => s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character && (s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph)).OrderBy(s => s.CharacterSheet.CharacterName).ToList() :
                TempList.Where(s => s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character && (s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph) && (s.CharacterSheet.CharacterName.ContainsIgnoreCase(_InputSearch))).OrderBy(s => s.CharacterSheet.CharacterName).ToList();
            else
            {
                if (ShapePrefixFilter != "")
                {
                    if (ShapeShowOriginalForm)
                        TempList = string.IsNullOrEmpty(_InputSearch) ? TempList.Where(s => s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character && (s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph) && (s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter))).OrderBy(s => s.CharacterSheet.CharacterName).ToList() :
                        TempList.Where(s => s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character && (s.CharacterSheet.PlayingCharacterType != CS_GlobalCollections.ENUM_PlayingCharacterType.Polymorph) && (s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter)) && (s.CharacterSheet.CharacterName.ContainsIgnoreCase(_InputSearch))).OrderBy(s => s.CharacterSheet.CharacterName).ToList();
                    else
                        TempList = string.IsNullOrEmpty(_InputSearch) ? TempList.Where(s => s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character && (s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.KnownShape) && (s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter))).OrderBy(s => s.CharacterSheet.CharacterName).ToList() :
                        TempList.Where(s => s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character && (s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.KnownShape) && (s.CharacterSheet.CharacterID.ContainsIgnoreCase(ShapePrefixFilter)) && (s.CharacterSheet.CharacterName.ContainsIgnoreCase(_InputSearch))).OrderBy(s => s.CharacterSheet.CharacterName).ToList();
                }
                else
                    TempList = string.IsNullOrEmpty(_InputSearch) ? TempList.Where(s => s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character && (s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.Character)).OrderBy(s => s.CharacterSheet.CharacterName).ToList() :
                    TempList.Where(s => s.ClientType == CS_GlobalCollections.ENUM_ClientType.Character && (s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.Character) && (s.CharacterSheet.CharacterName.ContainsIgnoreCase(_InputSearch))).OrderBy(s => s.CharacterSheet.CharacterName).ToList();
            }

            /* Start up scroller */

            ScrollListView.SetListItemCount(TempList.Count);
            // The existing scroller is reused; only its count changes and the visible rows are
            // redrawn against the new TempList.
            ScrollListView.RefreshAllShownItem();

            if (TempList != null && TempList.Count > 0)
            {
                /* Move to the start of the list */
                ScrollListView.MovePanelToItemIndex(0, 0f);

                // Selects by name. Because Find returns the first name match and TempList[0] comes
                // first, this always highlights the top row, even when names repeat.
                PeformSearch(TempList[0].CharacterSheet.CharacterName, false);
            }
            else
            {
                ClearDisplay();
            }
        }

        /// <summary>
        /// Runs when editing ends. It re-highlights the top match, or puts focus back in the search
        /// box if nothing matched.
        /// </summary>
        public void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].CharacterSheet.CharacterName, false);
            else
                SearchInput.ActivateInputField();
        }

        /// <summary>
        /// Called by the scroller per visible row. An index outside TempList, or a null entry,
        /// yields no row.
        /// </summary>
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            if (index < 0 || index >= TempList.Count)
                return null;

            CS_ConnectedPlayerData itemData = TempList[index];
            if (itemData == null)
                return null;

            // Template names must match the prefabs set up on the list view for each mode.
            LoopListViewItem2 item;
            if (MultiSelect)
                item = listView.NewListViewItem("ListItemWithBool");
            else
                item = listView.NewListViewItem("ListItem");
            CS_ListItem ItemScript = item.GetComponent<CS_ListItem>();

            // Pooled items are reused, so Init runs only the first time an item is created.
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                ItemScript.Init(false);
            }

            // The closure captures this row's data, so clicking the row highlights the right
            // character even after the row is recycled.
            UnityAction _Action = delegate ()
            {
                PeformSearch(itemData.CharacterUniqueID, true);
            };

            if (MultiSelect)
            {
                // Toggling a checkbox also highlights that character, then stores the new state.
                // IDs missing from ActiveItems are ignored.
                UnityAction<bool> _ActionWithBool = delegate (bool x)
                {
                    
                        PeformSearch(itemData.CharacterUniqueID, true);

                    /* Update the select status */
                    if (ActiveItems.ContainsKey(itemData.CharacterUniqueID))
                        ActiveItems[itemData.CharacterUniqueID] = x;
                };

                // The checkbox is drawn from the stored state, so a check survives scrolling and
                // searching; missing IDs show as unchecked.
                ItemScript.SetItemData(itemData.CharacterSheet.CharacterName, index, _Action, _ActionWithBool, ActiveItems.ContainsKey(itemData.CharacterUniqueID) ? ActiveItems[itemData.CharacterUniqueID] : false);
            }
            else
                ItemScript.SetItemData(itemData.CharacterSheet.CharacterName, index, _Action);

            return item;
        }

        /// <summary>
        /// Sets CurrentlySelectedItem from TempList and refreshes the panel. It returns the item's
        /// index in TempList, or -1 when nothing matched.
        /// </summary>
        public int PeformSearch(string _SearchString, bool _SearchByUniqueID)
        {
            if (_SearchByUniqueID)
                CurrentlySelectedItem = TempList.Find(x => x.CharacterUniqueID == _SearchString);
            else
                CurrentlySelectedItem = TempList.Find(x => x.CharacterSheet.CharacterName == _SearchString);

            PopulateGameSetDisplay();
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        /// <summary>
        /// A value of 1 scrolls the detail view back to its top for each new selection.
        /// </summary>
        private void PopulateGameSetDisplay()
        {
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
                DetailScroll.verticalNormalizedPosition = 1;
            }
            else
                ClearDisplay();

            DetailScroll.verticalNormalizedPosition = 1;
        }

        /// <summary>
        /// Clearing CurrentlySelectedItem also means a single-select button press now returns an
        /// empty list.
        /// </summary>
        private void ClearDisplay()
        {
            /* Hide the characters sheet info */
            CharacterPanel.gameObject.SetActive(false);
            CurrentlySelectedItem = null;
        }

        private void PopulateItemDetails()
        {
            // Both form arguments use the Normal form type, and the sheet and thumbnail come from
            // the highlighted entry.
            CharacterPanel.PopulatePanel(-1, CurrentlySelectedItem.CharacterSheet, CurrentlySelectedItem.CharacterImage, (int)CS_GlobalCollections.ENUM_FormType.Normal, (int)CS_GlobalCollections.ENUM_FormType.Normal, null, ViewingForShapes);

            CharacterPanel.gameObject.SetActive(true);
        }
    }
}
