/*
 * Shows a modal dialog for browsing and searching rule entries from compendium and manual books,
 * and hands the chosen entry back to a caller. OpenBuilder fills a book dropdown from global data,
 * wires the buttons and search input, then builds the first list. After that, typing, changing
 * book or changing filter rebuilds TempList through SetTempList and selects its first entry. The
 * scroll list draws rows on demand from TempList through OnGetItemByIndex, and clicking a row
 * selects that row's entry by name. CurrentlySelectedItem is the shared selection: PeformSearch
 * sets it, ClearDisplay nulls it, and each button press wraps it in a list for the caller's action
 * before closing.
 */
using System.Collections.Generic;
using System.Linq;
using SellaTro.Data;
using SellaTro.UI;
using SuperScrollView;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    /// <summary>
    /// Dialog over flattened compendium entries, where each item carries book title, chapter,
    /// section, entry name, type and detail text.
    /// </summary>
    public class CS_CompendiumSelect : BC_BuilderDialog<DS_CompendiumJSON.BC_CompendiumFlattened>
    {
        #region Main Fields

        /// <summary>
        /// These references are assigned in the Unity inspector and start as null. OpenBuilder uses
        /// them without null checks, so each one must be set on the prefab.
        /// </summary>
        [Header("Main Fields")]

        [SerializeField]
        private GameObject
            ScrollListViewItemPrefabNoBool = null;

        /// <summary>
        /// Panel that renders the selected entry's details. It is shown by PopulateItemDetails and
        /// hidden by ClearDisplay.
        /// </summary>
        [SerializeField]
        private CS_SpectatorCompendiumPanel
            CompendiumPanel = null;

        /// <summary>
        /// Dropdown whose option index is used directly as an index into BookDBValues.
        /// </summary>
        [SerializeField]
        private CS_DropDownWithButton
            BookSelect = null;

        /// <summary>
        /// Display labels for the book dropdown, kept parallel to BookDBValues so both lists must
        /// always be added to in pairs.
        /// </summary>
        private List<string> BookDBNames = null;
        /// <summary>
        /// Book identifiers matching BookDBNames by position. Example: with two manuals and three
        /// compendium books, indexes 0 to 2 are ALLBOOKS, ALLRULES and the separator, 3 and 4 are
        /// the manual IDs, and 5 to 7 are the compendium IDs.
        /// </summary>
        private List<string> BookDBValues = null;

        /// <summary>
        /// Passed through to CompendiumPanel.PopulatePanel whenever an entry is displayed.
        /// </summary>
        private bool ShowAllDetails = true;

        #endregion

        /// <summary>
        /// Sets up and opens the dialog. The caller's button actions receive a list holding zero or
        /// one selected entry. The steps run in order: book lists first, then the dropdown, the
        /// buttons, and the input listeners, and only then is the list populated. This order
        /// matters because PopulateScrollSelect reads both the dropdown value and BookDBValues.
        /// </summary>
        public void OpenBuilder(ModalPanelDetails<UnityAction<List<DS_CompendiumJSON.BC_CompendiumFlattened>>> _DialogDetail, string _Prompt, bool _ShowAllDetails)
        {
            // The dialog details are stored so the PressButton handlers can reach each button's
            // Action later.
            ThisDialog = _DialogDetail;
            ShowAllDetails = _ShowAllDetails;

            // Swaps the base dialog's row prefab for the inspector-assigned one before the list
            // view is initialised in PopulateScrollSelect.
            ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;

            // The header comes from the dialog details, while the prompt becomes the search
            // field's placeholder. The filter setup further down may replace that placeholder.
            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;

            //Set popup options
            AutoCloseAfterSeconds = 0;
            // Popup behaviour settings consumed by the base dialog: the dialog is drawn at 0.9
            // alpha, and it is not closed by clicking, so it ends only through its buttons.
            DisplayBeforeAllowClose = 0;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            //Reset Button Fields
            CloseButton.gameObject.SetActive(false);
            // All four buttons start hidden. Only the ones whose ButtonNDetails are non-null are
            // shown again below.
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            // The lists are created lazily and then cleared, so reopening the dialog rebuilds the
            // options instead of appending to the previous ones.
            BookDBNames ??= new();
            BookDBNames.Clear();

            BookDBValues ??= new();
            BookDBValues.Clear();

            // Three fixed options always sit at indexes 0 to 2, ahead of any real book.
            // SetTempList recognises these values by string, so the spellings here and there must
            // match.
            BookDBNames.Add("All Books");
            BookDBValues.Add("ALLBOOKS");

            BookDBNames.Add("All Rules");
            BookDBValues.Add("ALLRULES");

            // The separator is itself a selectable option. SetTempList treats it like All Books
            // for compendium data but matches no manual book.
            BookDBNames.Add("----------");
            BookDBValues.Add("----------");

            // Manual books are listed before compendium books, and each is shown with a v prefix
            // on its version.
            foreach (DS_CompendiumJSON.DS_CompendiumBooksData _Manual in CS_GlobalData.GlobalDataInstance.ManualData.ManualJSON.ManualBooksData)
            {
                BookDBNames.Add($"{_Manual.Title} (v{_Manual.Version})");
                BookDBValues.Add(_Manual.BookID);
            }

            foreach (DS_CompendiumJSON.DS_CompendiumBooksData _Comp in CS_GlobalData.GlobalDataInstance.CompendiumData.CompendiumJSON.CompendiumBooksData)
            {
                // The LOOKUPS compendium book shows its version in brackets without the v prefix.
                // Every other compendium book gets the prefix.
                if (_Comp.BookID == "LOOKUPS")
                    BookDBNames.Add($"{_Comp.Title} ({_Comp.Version})");
                else
                    BookDBNames.Add($"{_Comp.Title} (v{_Comp.Version})");

                // Each book's ID is added in the same iteration as its label, which keeps the two
                // lists aligned by index.
                BookDBValues.Add(_Comp.BookID);
            }

            //Dialog Options
            BookSelect.DropDownText.text = "";
            // The old options are cleared before adding, so the dropdown indexes line up with the
            // freshly rebuilt BookDBNames.
            BookSelect.DropDownField.ClearOptions();
            BookSelect.DropDownField.AddOptions(BookDBNames);
            // The handler ignores the new index and reruns the current search text.
            // IncrementSearch reads the dropdown value itself, so a book change reapplies whatever
            // filter text is already typed.
            BookSelect.SetUpControl();
            BookSelect.DropDownField.onValueChanged.AddListener((int _Index) =>
            {
                IncrementSearch(SearchInput.text);
            });

            // Each optional button is wired the same way. RemoveAllListeners runs before
            // AddListener so that repeated OpenBuilder calls leave exactly one handler on that
            // button.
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

            // Every text change refilters the list. Ending the edit, for example by pressing
            // Enter, selects the top result through CheckForCR.
            SearchInput.onValueChanged.AddListener(IncrementSearch);
            SearchInput.onEndEdit.AddListener(CheckForCR);

            // Filter Update
            if (ChangeFilterButton != null)
            {
                // When a filter toggle button exists, the placeholder shows the current filter
                // mode and overrides the _Prompt set earlier.
                ChangeFilterButton.onClick.AddListener(ChangeFilter);
                PlaceholderText.text = "Filter by Name...";
            }

            // The list is built before Open. With no filter text, this first pass lists every
            // entry of the selected book, which is index 0, All Books, on a freshly cleared
            // dropdown.
            PopulateScrollSelect();
            Open(false);

            // Focus handling for the search field runs after the dialog is opened.
            CS_UtilitiesUI.AutoSelectInput(SearchInput);

        }

        /// <summary>
        /// Name matches the search text against chapter, section and entry names. DeepSearch also
        /// matches the entry's detail text.
        /// </summary>
        private enum FilterType
        {
            Name,
            DeepSearch
        }

        /// <summary>
        /// Starts at Name and is changed only by ChangeFilter. SetTempList reads it only when the
        /// search text is non-empty.
        /// </summary>
        private FilterType CurrentFilter = FilterType.Name;

        #region Button Functions

        /// <summary>
        /// All four button handlers follow the same order: build ReturnList from the current
        /// selection, pass it to that button's action, then close. Building first means the action
        /// sees the selection as it was at the moment of the press.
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
        /// Set in OpenBuilder. Each PressButton handler dereferences its ButtonNDetails, which is
        /// safe because a button is only made active and wired when its details are non-null.
        /// </summary>
        private ModalPanelDetails<UnityAction<List<DS_CompendiumJSON.BC_CompendiumFlattened>>> ThisDialog;

        #endregion

        /// <summary>
        /// Replaced with a new list on every button press, so a list handed to one action is not
        /// reused for the next press.
        /// </summary>
        private List<DS_CompendiumJSON.BC_CompendiumFlattened> ReturnList;

        /// <summary>
        /// Produces an empty list when nothing is selected, for example after ClearDisplay.
        /// Otherwise it produces a one-item list containing the current entry.
        /// </summary>
        private void BuildReturnValue()
        {
            ReturnList = new();
            if (CurrentlySelectedItem != null)
                ReturnList.Add(CurrentlySelectedItem);
        }

        /// <summary>
        /// Initial fill of the list view for the selected book with no text filter. The list view
        /// is given TempList.Count rows and draws them through OnGetItemByIndex. When the list is
        /// non-empty, the view scrolls to the top and the first entry is selected; when it is
        /// empty, the Select button is hidden and the detail panel is cleared.
        /// </summary>
        private void PopulateScrollSelect()
        {
            SetTempList(BookDBValues[BookSelect.DropDownField.value], null);

            int ScrollIndex = 0;

            ScrollListView.enabled = true;
            // InitListView reads TempList.Count directly, relying on SetTempList having just
            // assigned a list from ToList.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(ScrollIndex, 0);
                PeformSearch(TempList[0].Entry);
            }
            else
            {
                SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }
        
        /// <summary>
        /// Rebuilds TempList from the selected book and the given text, then resizes and redraws
        /// the existing list view instead of reinitialising it. The first match becomes the
        /// selection, and an empty result clears the detail panel. The text comes from SearchInput
        /// changes, or from the dropdown handler passing SearchInput.text.
        /// </summary>
        public void IncrementSearch(string _InputSearch)
        {
            SetTempList(BookDBValues[BookSelect.DropDownField.value], _InputSearch);

            // Reload Scroll List
            ScrollListView.SetListItemCount(TempList.Count, false);
            // RefreshAllShownItem redraws the visible rows, since the row indexes now point into a
            // different TempList.
            ScrollListView.RefreshAllShownItem();

            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Entry);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Builds TempList by flattening book, chapter, section and entry into one item per entry,
        /// compendium books first, then manual books. The book filter differs between the two
        /// sources. Compendium books match their ID, ALLBOOKS, ALLRULES or the separator. Manual
        /// books match only their ID or ALLBOOKS. So All Rules lists compendium entries only, and
        /// picking a single manual lists only that manual. Union drops items that are equal under
        /// the item type's default equality.
        /// </summary>
        private void SetTempList(string _BookSelect, string _InputSearch)
        {
            if (string.IsNullOrEmpty(_InputSearch))
            {
                // Null or empty search text: every entry of the matching books is listed, and
                // CurrentFilter is ignored.
                TempList =
                    CS_GlobalData.GlobalDataInstance.CompendiumData.CompendiumJSON.CompendiumBooksData
                            .Where(x => x.BookID == _BookSelect || _BookSelect == "ALLBOOKS" || _BookSelect == "ALLRULES" || _BookSelect == "----------")
                            .SelectMany(_Books => _Books.Chapters
                                                        .SelectMany(_Chapters => _Chapters.Sections
                                                                                            .SelectMany(_Sections => _Sections.Entries
                                                                                                                    .Select(_Entries => new DS_CompendiumJSON.BC_CompendiumFlattened(
                                                                                                                                                                                        _Books.Title,
                                                                                                                                                                                        _Chapters.ChapterName,
                                                                                                                                                                                        _Sections.SectionName,
                                                                                                                                                                                        _Entries.EntryName,
                                                                                                                                                                                        _Entries.Type,
                                                                                                                                                                                        _Entries.Detail))))
                                                    ).Union(
                                                        CS_GlobalData.GlobalDataInstance.ManualData.ManualJSON.ManualBooksData
                                                            .Where(x => x.BookID == _BookSelect || _BookSelect == "ALLBOOKS")
                                                            .SelectMany(_Books => _Books.Chapters
                                                                                        .SelectMany(_Chapters => _Chapters.Sections
                                                                                                                            .SelectMany(_Sections => _Sections.Entries
                                                                                                                                                    .Select(_Entries => new DS_CompendiumJSON.BC_CompendiumFlattened(
                                                                                                                                                                                                                        _Books.Title,
                                                                                                                                                                                                                        _Chapters.ChapterName,
                                                                                                                                                                                                                        _Sections.SectionName,
                                                                                                                                                                                                                        _Entries.EntryName,
                                                                                                                                                                                                                        _Entries.Type,
                                                                                                                                                                                                                        _Entries.Detail))))
                                                        )
                                        ).ToList();
            }
            else if (CurrentFilter == FilterType.Name)
            {
                // Name filter: an entry is kept when its chapter, section or entry name contains
                // the search text, as tested by ContainsIgnoreCase. Example: searching "par" keeps
                // an entry named "Parry", and also every entry in a chapter whose name contains
                // "par".
                TempList =
                    CS_GlobalData.GlobalDataInstance.CompendiumData.CompendiumJSON.CompendiumBooksData
                            .Where(x => x.BookID == _BookSelect || _BookSelect == "ALLBOOKS" || _BookSelect == "ALLRULES" || _BookSelect == "----------")
                            .SelectMany(_Books => _Books.Chapters
                                                        .SelectMany(_Chapters => _Chapters.Sections
                                                                                            .SelectMany(_Sections =>
                                                                                                        {
                                                                                                            // The flattened entries of one section are built
                                                                                                            // first and then filtered, so the chapter and
                                                                                                            // section names attached to each item take part in
                                                                                                            // the match.
                                                                                                            IEnumerable<DS_CompendiumJSON.BC_CompendiumFlattened> Temp =
                                                                                                                _Sections.Entries
                                                                                                                        .Select(_Entries => new DS_CompendiumJSON.BC_CompendiumFlattened(
                                                                                                                                                                    _Books.Title,
                                                                                                                                                                    _Chapters.ChapterName,
                                                                                                                                                                    _Sections.SectionName,
                                                                                                                                                                    _Entries.EntryName,
                                                                                                                                                                    _Entries.Type,
                                                                                                                                                                    _Entries.Detail))
                                                                                                                        .Where(s => s.Chapter.ContainsIgnoreCase(_InputSearch)
                                                                                                                                    || s.Section.ContainsIgnoreCase(_InputSearch)
                                                                                                                                    || s.Entry.ContainsIgnoreCase(_InputSearch));
                                                                                                            // The filtered entries of this section are returned
                                                                                                            // as a lazy sequence. Nothing is evaluated until the
                                                                                                            // final ToList.
                                                                                                            return Temp;
                                                                                                        }
                                                                                                        )
                                                                                            )
                                                    ).Union(
                                                        CS_GlobalData.GlobalDataInstance.ManualData.ManualJSON.ManualBooksData
                                                            .Where(x => x.BookID == _BookSelect || _BookSelect == "ALLBOOKS")
                                                            .SelectMany(_Books => _Books.Chapters
                                                                                        .SelectMany(_Chapters => _Chapters.Sections
                                                                                                                            .SelectMany(_Sections =>
                                                                                                                                        {
                                                                                                                                            // Same name filter applied to manual books, which
                                                                                                                                            // are restricted only by their ID or ALLBOOKS.
                                                                                                                                            IEnumerable<DS_CompendiumJSON.BC_CompendiumFlattened> Temp =
                                                                                                                                                _Sections.Entries
                                                                                                                                                        .Select(_Entries => new DS_CompendiumJSON.BC_CompendiumFlattened(
                                                                                                                                                                                                                    _Books.Title,
                                                                                                                                                                                                                    _Chapters.ChapterName,
                                                                                                                                                                                                                    _Sections.SectionName,
                                                                                                                                                                                                                    _Entries.EntryName,
                                                                                                                                                                                                                    _Entries.Type,
                                                                                                                                                                                                                    _Entries.Detail))
                                                                                                                                                        .Where(s => s.Chapter.ContainsIgnoreCase(_InputSearch)
                                                                                                                                                                    || s.Section.ContainsIgnoreCase(_InputSearch)
                                                                                                                                                                    || s.Entry.ContainsIgnoreCase(_InputSearch));
                                                                                                                                            return Temp;
                                                                                                                                        }
                                                                                                                            )
                                                                                                        )
                                                        )
                                        ).ToList();
            }
            else
            {
                // DeepSearch filter: the same three name fields as the Name filter, plus the
                // entry's Detail text. This can match far more entries than a name search.
                TempList =
                    CS_GlobalData.GlobalDataInstance.CompendiumData.CompendiumJSON.CompendiumBooksData
                            .Where(x => x.BookID == _BookSelect || _BookSelect == "ALLBOOKS" || _BookSelect == "ALLRULES" || _BookSelect == "----------")
                            .SelectMany(_Books => _Books.Chapters
                                                        .SelectMany(_Chapters => _Chapters.Sections
                                                                                            .SelectMany(_Sections =>
                                                                                                        {
                                                                                                            // The Detail field is checked last, after the three
                                                                                                            // name fields, within the same OR chain.
                                                                                                            IEnumerable<DS_CompendiumJSON.BC_CompendiumFlattened> Temp =
                                                                                                                _Sections.Entries
                                                                                                                        .Select(_Entries => new DS_CompendiumJSON.BC_CompendiumFlattened(
                                                                                                                                                                    _Books.Title,
                                                                                                                                                                    _Chapters.ChapterName,
                                                                                                                                                                    _Sections.SectionName,
                                                                                                                                                                    _Entries.EntryName,
                                                                                                                                                                    _Entries.Type,
                                                                                                                                                                    _Entries.Detail))
                                                                                                                        .Where(s => s.Chapter.ContainsIgnoreCase(_InputSearch)
                                                                                                                                    || s.Section.ContainsIgnoreCase(_InputSearch)
                                                                                                                                    || s.Entry.ContainsIgnoreCase(_InputSearch)
                                                                                                                                    || s.Detail.ContainsIgnoreCase(_InputSearch));
                                                                                                            // Returns the lazily filtered compendium entries for
                                                                                                            // this section.
                                                                                                            return Temp;
                                                                                                        }
                                                                                                        )
                                                                                            )
                                                    ).Union(
                                                        CS_GlobalData.GlobalDataInstance.ManualData.ManualJSON.ManualBooksData
                                                            .Where(x => x.BookID == _BookSelect || _BookSelect == "ALLBOOKS")
                                                            .SelectMany(_Books => _Books.Chapters
                                                                                        .SelectMany(_Chapters => _Chapters.Sections
                                                                                                                            .SelectMany(_Sections =>
                                                                                                                                        {
                                                                                                                                            // Manual-book half of the deep search, with the same
                                                                                                                                            // four-field match.
                                                                                                                                            IEnumerable<DS_CompendiumJSON.BC_CompendiumFlattened> Temp =
                                                                                                                                                _Sections.Entries
                                                                                                                                                        .Select(_Entries => new DS_CompendiumJSON.BC_CompendiumFlattened(
                                                                                                                                                                                                                    _Books.Title,
                                                                                                                                                                                                                    _Chapters.ChapterName,
                                                                                                                                                                                                                    _Sections.SectionName,
                                                                                                                                                                                                                    _Entries.EntryName,
                                                                                                                                                                                                                    _Entries.Type,
                                                                                                                                                                                                                    _Entries.Detail))
                                                                                                                                                        .Where(s => s.Chapter.ContainsIgnoreCase(_InputSearch)
                                                                                                                                                                    || s.Section.ContainsIgnoreCase(_InputSearch)
                                                                                                                                                                    || s.Entry.ContainsIgnoreCase(_InputSearch)
                                                                                                                                                                    || s.Detail.ContainsIgnoreCase(_InputSearch));
                                                                                                                                            // Returns this section's matching manual entries,
                                                                                                                                            // which Union appends after the compendium results.
                                                                                                                                            return Temp;
                                                                                                            }
                                                                                                            )
                                                                                                        )
                                                        )
                                        ).ToList();

            }
        }

        /// <summary>
        /// Runs when editing of the search field ends. If there are results, the first one is
        /// selected again. If there are none, focus goes back to the input so the user can keep
        /// typing.
        /// </summary>
        public void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Entry);
            else
                SearchInput.ActivateInputField();
        }

        #region Scroll View

        /// <summary>
        /// Row provider for the LoopListView2. It returns null for an index outside TempList or for
        /// a null item, so nothing is drawn in either case. Rows are taken from the
        /// "ListItemCategory" prefab entry, and Init(false) runs only once per row object because
        /// the IsInitHandlerCalled flag survives reuse.
        /// </summary>
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            if (index < 0 || index >= TempList.Count)
            {
                return null;
            }

            DS_CompendiumJSON.BC_CompendiumFlattened itemData = TempList[index];
            if (itemData == null)
            {
                return null;
            }
            LoopListViewItem2 item;

            item = listView.NewListViewItem("ListItemCategory");
            CS_ListItemCategory itemScript = item.GetComponent<CS_ListItemCategory>();
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                itemScript.Init(false);
            }

            // The click action captures this row's item and selects by its Entry name. If several
            // entries share a name, PeformSearch picks the first one in TempList, not necessarily
            // this row's item.
            UnityAction _Action = () =>
            {
                PeformSearch(itemData.Entry);
            };

            // Row subtitle rules. If the chapter equals the entry, the subtitle is blank. If the
            // section is empty or equals the entry, only the chapter is shown. Otherwise "Chapter
            // / Section" is shown. Example: chapter Combat, section Melee, entry Parry gives the
            // subtitle "Combat / Melee".
            if (itemData.Chapter == itemData.Entry)
                itemScript.SetItemData("", itemData.Entry, index, _Action);
            else if (string.IsNullOrEmpty(itemData.Section) || itemData.Section == itemData.Entry)
                itemScript.SetItemData($"{itemData.Chapter}", itemData.Entry, index, _Action);
            else
                itemScript.SetItemData($"{itemData.Chapter} / {itemData.Section}", itemData.Entry, index, _Action);

            return item;
        }

        /// <summary>
        /// Selects the first entry in TempList whose Entry equals the given string exactly and
        /// refreshes the detail panel. It returns that entry's index. When nothing matches, the
        /// selection becomes null and the panel is cleared.
        /// </summary>
        public int PeformSearch(string _SearchString)
        {
            CurrentlySelectedItem = TempList.Find(x => x.Entry == _SearchString);
            PopulateDisplay();
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        /// <summary>
        /// Shows the selected entry or clears the panel when there is none. Either way, the detail
        /// scroll is reset to the top, since 1 is the top position for a vertical normalized
        /// scroll.
        /// </summary>
        private void PopulateDisplay()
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
        /// Hiding the panel and nulling the selection together means a later button press returns
        /// an empty list.
        /// </summary>
        private void ClearDisplay()
        {
            CompendiumPanel.gameObject.SetActive(false);
            CurrentlySelectedItem = null;
        }

        #endregion

        #region Output Functions

        /// <summary>
        /// Passes ShowAllDetails so the panel can vary how much of the entry it renders. The panel
        /// is activated after it has been populated.
        /// </summary>
        private void PopulateItemDetails()
        {
            CompendiumPanel.PopulatePanel(CurrentlySelectedItem, ShowAllDetails);
            CompendiumPanel.gameObject.SetActive(true);
        }

        /// <summary>
        /// Toggles between the Name and DeepSearch filters and updates the placeholder to name the
        /// active mode. The search text is cleared, so the next text entered is matched under the
        /// new mode.
        /// </summary>
        private void ChangeFilter()
        {
            if (CurrentFilter == FilterType.Name)
            {
                CurrentFilter = FilterType.DeepSearch;
                SearchInput.text = "";
                PlaceholderText.text = "Deep Search Filter...";
            }
            else
            {
                CurrentFilter = FilterType.Name;
                SearchInput.text = "";
                PlaceholderText.text = "Filter by Name...";
            }
        }

        #endregion

    }
}
