/*
 * Offers a caller-supplied list of generic entries in a searchable, scrollable modal dialog where
 * the user picks one entry or ticks several, and returns the chosen entries to whichever of up to
 * four button actions is pressed. GenericMultiSelect is the entry type: ID keys tick state and
 * matching, Title is what is listed and searched, and Description is shown in the detail area.
 * CS_GenericMultiSelect keeps FullList as the source, TempList as the filtered view in caller
 * order, CurrentlySelectedItem for the detail fields, and ActiveItems by ID in multi-select mode.
 * OpenBuilder must run before any other member, since everything else reads the state it sets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

using SellaTro.UI;
using SuperScrollView;

namespace SellaTro
{
    /// <summary>
    /// Value and Data are carried through to the button actions untouched by the dialog.
    /// </summary>
    public class GenericMultiSelect
    {
        public string ID;
        public string Title;
        public string Description;
        public int Value = 0;
        public object Data = null;

        public GenericMultiSelect() { }

        public GenericMultiSelect(string _ID, string _Title, string _Description, int _Value = 0, object _Data = null)
        {
            ID = _ID;
            Title = _Title;
            Description = _Description;
            Value = _Value;
            Data = _Data;
        }

        /// <summary>
        /// Without a description, the Title is copied into Description so the detail area still
        /// shows text.
        /// </summary>
        public GenericMultiSelect(string _ID, string _Title, int _Value, object _Data = null)
        {
            ID = _ID;
            Title = _Title;
            Description = _Title;
            Value = _Value;
            Data = _Data;
        }

        /// <summary>
        /// Value is fixed at 0 and Description copies Title.
        /// </summary>
        public GenericMultiSelect(string _ID, string _Title, object _Data = null)
        {
            ID = _ID;
            Title = _Title;
            Description = _Title;
            Value = 0;
            Data = _Data;
        }
    }

    public class CS_GenericMultiSelect : BC_BuilderDialog<GenericMultiSelect>
    {
        private bool MultiSelect = false;

        /// <summary>
        /// Caller's dialog description: header text and up to four optional buttons, each with an
        /// action receiving the chosen entries.
        /// </summary>
        private ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> ThisDialog;

        private List<GenericMultiSelect> ReturnList;
        /// <summary>
        /// Source list owned by the caller; filters and results are drawn from it, never from
        /// TempList alone.
        /// </summary>
        private List<GenericMultiSelect> FullList;

        /// <summary>
        /// IDs supplied by the caller that seed the ticks.
        /// </summary>
        private List<string> OriginalList;
        /// <summary>
        /// Tick state per entry ID; built only in multi-select mode.
        /// </summary>
        private Dictionary<string, bool> ActiveItems;

        [SerializeField] private GameObject ScrollListViewItemPrefabNoBool = null;

        [Header("Main Fields")]
        [SerializeField] private CS_TMPThemeable FieldName = null;
        [SerializeField] private CS_TMPLinkable FieldDescription = null;



        /// <summary>
        /// _CurrentList holds IDs but _CurrentlySelected is matched against Title. The order of
        /// steps matches the equipment dialog: mode first, ticks, list, preselection, open.
        /// </summary>
        public void OpenBuilder(ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> _DialogDetail, 
            string _Prompt, List<GenericMultiSelect> _FullList, bool _AllowEditing, 
            string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect)
        {
            ThisDialog = _DialogDetail;

            OriginalList = _CurrentList;
            MultiSelect = _MultiSelect;
            FullList = _FullList;

            if (!MultiSelect)
                ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;

            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;

            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            // Only buttons whose details are non-null are shown, and each handler replaces any
            // listeners left from an earlier opening.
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

            InitSelecteditems(OriginalList);

            PopulateScrollSelect();

            if (!string.IsNullOrEmpty(_CurrentlySelected))
                PeformSearch(_CurrentlySelected);

            Open(false);

            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // With an empty FullList, an information box appears and the dialog closes straight
            // after opening.
            if (TempList.Count == 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("No Items Available", "There are no items to select.", 0);
                Close();
            }
        }



        /// <summary>
        /// Each PressButtonN builds ReturnList, passes it to the matching action, then closes.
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
        /// Maps every FullList ID to false, then ticks IDs found in _CurrentList; unknown IDs are
        /// skipped, and ToDictionary throws on duplicate IDs. Example: IDs {a, b} with list {b, z}
        /// gives a false, b true.
        /// </summary>
        void InitSelecteditems(List<string> _CurrentList)
        {
            if (!MultiSelect)
                return;

            if (ActiveItems == null)
                ActiveItems = new Dictionary<string, bool>(FullList.Count);
            else
                ActiveItems.Clear();

            ActiveItems = FullList.ToDictionary(x => x.ID, x => false);

            if (_CurrentList != null)
            {
                for (int i = 0; i < _CurrentList.Count; i++)
                    if (ActiveItems.ContainsKey(_CurrentList[i]))
                        ActiveItems[_CurrentList[i]] = true;
            }
        }

        /// <summary>
        /// Multi-select returns ticked entries in FullList order, including ones the current search
        /// hides. Single-select scans for the first entry whose ID equals the selection's ID and
        /// returns at most one entry.
        /// </summary>
        void BuildReturnValue()
        {
            ReturnList = new List<GenericMultiSelect>();

            if (MultiSelect)
            {
                for (int i = 0; i < FullList.Count; i++)
                {
                    if (ActiveItems.ContainsKey(FullList[i].ID) &&
                        ActiveItems[FullList[i].ID])
                    {
                        GenericMultiSelect item = FullList[i];
                        ReturnList.Add(item);
                    }
                }
            }
            else
            {
                if (CurrentlySelectedItem != null)
                {
                    for (int i = 0; i < FullList.Count; i++)
                        if (FullList[i].ID == CurrentlySelectedItem.ID)
                        {
                            ReturnList.Add(FullList[i]);
                            break;
                        }
                }
            }
        }

        void PopulateScrollSelect()
        {
            // A copy in caller order; unlike the equipment dialog, no sorting is applied.
            TempList = FullList.ToList();
            int RefineSelectedScrollIndex = 0;

            ScrollListView.enabled = true;
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(RefineSelectedScrollIndex, 0);

                // Selects the first entry so the detail fields show something on open.
                PeformSearch(TempList[0].Title);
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
            // An empty search restores every entry; otherwise Title is filtered by
            // case-insensitive substring, keeping FullList order.
            TempList = string.IsNullOrEmpty(_InputSearch) ? FullList.ToList()
                : FullList.Where(s => CS_GeneralExtensions.ContainsIgnoreCase(s.Title, _InputSearch)).ToList();

            ScrollListView.SetListItemCount(TempList.Count, false);    // set list item count
            ScrollListView.RefreshAllShownItem();    // refresh all currently shown item

            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Title);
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
            // Enter selects the first visible entry, or refocuses the empty search field.
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Title);
            else
                SearchInput.ActivateInputField();
        }



        /// <summary>
        /// Row factory for visible indexes; returns null for an out-of-range index or a null entry,
        /// and rebinds data and callbacks on every call because rows are recycled.
        /// </summary>
        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            GenericMultiSelect itemData;

            if (index < 0 || index >= TempList.Count)
                return null;


            itemData = TempList[index];

            if (itemData == null)
                return null;

            // get a reusable item, don't worry about whether it is created or not, the api will manage it
            LoopListViewItem2 item;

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

            // Clicking assigns the entry directly instead of searching by Title, so among entries
            // sharing a Title the clicked one is the one selected.
            UnityAction ClickAction = () =>
            {
                CurrentlySelectedItem = itemData;
                PopulateGameSetDisplay();
            };

            if (MultiSelect)
            {
                // Toggling shows details via a Title search, which picks the first entry with that
                // Title, while the tick is stored under the clicked entry's ID.
                UnityAction<bool> ButtonPassfail = (x) =>
                {
                    PeformSearch(itemData.Title);

                    if (ActiveItems.ContainsKey(itemData.ID))
                        ActiveItems[itemData.ID] = x;
                };

                // The initial toggle state comes from ActiveItems so recycled rows reflect earlier
                // ticks.
                itemScript.SetItemData(itemData.Title, index, ClickAction, ButtonPassfail, ActiveItems.ContainsKey(itemData.ID) ? ActiveItems[itemData.ID] : false);
            }
            else
                itemScript.SetItemData(itemData.Title, index, ClickAction);

            return item;
        }

        /// <summary>
        /// Case-sensitive exact Title match within TempList, which also refreshes the detail
        /// fields; returns the match's index in TempList.
        /// </summary>
        public int PeformSearch(string _SearchString)
        {
            CurrentlySelectedItem = TempList.Find(x => x.Title == _SearchString);

            PopulateGameSetDisplay();

            return TempList.IndexOf(CurrentlySelectedItem);
        }



        /// <summary>
        /// Display game set that is currently selected
        /// </summary>
        void PopulateGameSetDisplay()
        {
            // A selected entry fills the fields and scrolls to the top; none clears them.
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
            FieldName.ClearText();
            FieldDescription.ClearText();

            // Clearing the selection makes single-select BuildReturnValue return an empty list.
            CurrentlySelectedItem = null;
        }

        void PopulateItemDetails()
        {
            // Detail fields show the Title and Description; Value and Data are not displayed.
            FieldName.SetText(CurrentlySelectedItem.Title);
            FieldDescription.SetText(CurrentlySelectedItem.Description);
        }




    }
}
