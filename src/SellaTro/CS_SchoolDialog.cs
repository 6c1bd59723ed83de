/*
 * Shows a modal picker for schools, limited to those allowed for one class: a list of names, a
 * detail panel with name and description, and a search box that narrows the list as the user
 * types. OpenBuilder stores the class filter, sets up to four caller-supplied buttons, fills the
 * list sorted by name, selects the first school or the caller's current value and opens the
 * dialog. Every selection goes through PeformSearch, which finds the name in TempList, refreshes
 * the fields and stores the match in ReturnValue. Each button passes ReturnValue, possibly null,
 * to its callback and closes the dialog.
 */
using SellaTro.UI;
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

namespace SellaTro
{
    public class CS_SchoolDialog : BC_BuilderDialog<Data.DS_SchoolsJSON.DS_SchoolsData>
    {
        /*---------------------------------------------------*/

        [Header("Main Fields")]
        [SerializeField] private CS_TMPThemeable FieldName = null;
        [SerializeField] private CS_TMPLinkable FieldDescription = null;

        /// <summary>
        /// Caller's header and button set, read by each PressButton handler to find its callback.
        /// </summary>
        private ModalPanelDetails<UnityAction<Data.DS_SchoolsJSON.DS_SchoolsData>> ThisDialog;
        /// <summary>
        /// School handed to the button callbacks; null whenever no school is selected.
        /// </summary>
        private Data.DS_SchoolsJSON.DS_SchoolsData ReturnValue;

        /// <summary>
        /// Class name applied to every list build: a school qualifies when its Classes list is
        /// empty or holds an entry exactly equal to this value.
        /// </summary>
        private string ClassFilter;

        /*---------------------------------------------------*/
        public void OpenBuilder(ModalPanelDetails<UnityAction<Data.DS_SchoolsJSON.DS_SchoolsData>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentValue, string _ClassFilter)
        {
            ThisDialog = _DialogDetail;
            // Stored before PopulateScrollSelect runs, because that call and every later search
            // read it.
            ClassFilter = _ClassFilter;

            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;

            // Timed closing and click-outside closing are switched off, so the buttons or the
            // empty-list check below close the dialog.
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            // Buttons start hidden and reappear only where the caller supplied details; listeners
            // are cleared before adding so reopening does not leave two handlers on one button.
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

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

            // Typing re-filters on each change, and ending the edit re-selects the top match.
            SearchInput.onValueChanged.AddListener(IncrementSearch);
            SearchInput.onEndEdit.AddListener(CheckForCR);

            // Filling the list selects its first school, and a non-empty current value then
            // overrides that. Example: with schools [Abjuration, Evocation] and current value
            // "Evocation", Evocation is selected; a value excluded by the class filter finds
            // nothing and leaves ReturnValue null.
            PopulateScrollSelect();
            if (!string.IsNullOrEmpty(_CurrentValue))
                PeformSearch(_CurrentValue);
            Open();
            CS_UtilitiesUI.AutoSelectInput(SearchInput);
            // An empty list here means no school passes the class filter; the user is told so and
            // the dialog closes straight away.
            if (TempList.Count == 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("No Schools Available", "There are no schools to select.", 0);
                Close();
            }
        }

        /*---------------------------------------------------*/
        private void PressButton1()
        {
            // ReturnValue can be null after a search with no match, so every callback must handle
            // null; the dialog closes afterwards.
            ThisDialog.Button1Details.Action.Invoke(ReturnValue);
            Close();
        }
        /*---------------------------------------------------*/
        private void PressButton2()
        {
            ThisDialog.Button2Details.Action.Invoke(ReturnValue);
            Close();
        }
        /*---------------------------------------------------*/
        private void PressButton3()
        {
            ThisDialog.Button3Details.Action.Invoke(ReturnValue);
            Close();
        }
        /*---------------------------------------------------*/
        private void PressButton4()
        {
            ThisDialog.Button4Details.Action.Invoke(ReturnValue);
            Close();
        }
        /*---------------------------------------------------*/
        private void PopulateScrollSelect()
        {
            // Example: with ClassFilter "Wizard", schools with Classes [] or [Wizard, Sorcerer]
            // are kept and one with [Cleric] is dropped; the result is sorted by name so index 0
            // is alphabetically first.
            TempList = CS_GlobalData.GlobalDataInstance.SchoolListData.SchoolsJSON.SchoolsData.Where(_School => _School.Classes.Count == 0 || _School.Classes.Exists(x => x == ClassFilter)).OrderBy(_Order => _Order.Name).ToList();
            int StartingIndex = 0;
            ScrollListView.enabled = true;
            // The scroll view builds rows on demand from TempList through OnGetItemByIndex.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);
            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(StartingIndex, 0);
                PeformSearch(TempList[0].Name);
            }
            else
            {
                // No school to pick, so the select button is hidden and the fields are blanked.
                SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }
        /*---------------------------------------------------*/
        public void IncrementSearch(string _InputSearch)
        {
            // Both branches keep the class filter, so typing only narrows the class-filtered list
            // and never widens it; the text is matched against Name with ContainsIgnoreCase.
            TempList = string.IsNullOrEmpty(_InputSearch) ? CS_GlobalData.GlobalDataInstance.SchoolListData.SchoolsJSON.SchoolsData.Where(_School => _School.Classes.Count == 0 || _School.Classes.Exists(x => x == ClassFilter)).OrderBy(_Order => _Order.Name).ToList()
                : CS_GlobalData.GlobalDataInstance.SchoolListData.SchoolsJSON.SchoolsData.Where(_School => _School.Name.ContainsIgnoreCase(_InputSearch) && (_School.Classes.Count == 0 || _School.Classes.Exists(x => x == ClassFilter))).OrderBy(_Order => _Order.Name).ToList();
            // The count is updated before the redraw so the view stops asking for rows past the
            // new end.
            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();

            if (TempList != null && TempList.Count > 0)
            {
                int StartingIndex = 0;
                ScrollListView.MovePanelToItemIndex(StartingIndex, 0);
                // Each keystroke moves the selection to the top match.
                PeformSearch(TempList[0].Name);
            }
            else
            {
                ClearDisplay();
                // No school matches, so both the selection and ReturnValue are cleared and a
                // button press passes null.
                ReturnValue = null;
            }
        }
        /*---------------------------------------------------*/
        public void CheckForCR(string _InputSearch)
        {
            // When editing ends, the top match is re-selected, or focus returns to the search box
            // if nothing matched.
            if(TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else
                SearchInput.ActivateInputField();
        }
        /*---------------------------------------------------*/
        SuperScrollView.LoopListViewItem2 OnGetItemByIndex(SuperScrollView.LoopListView2 listView, int index)
        {
            // Returns null for an index outside TempList or a null entry instead of building a
            // row.
            if (index < 0 || index >= TempList.Count)
                return null;

            Data.DS_SchoolsJSON.DS_SchoolsData itemData = TempList[index];
            if (itemData == null)
                return null;

            SuperScrollView.LoopListViewItem2 item = listView.NewListViewItem("ListItem");
            CS_ListItem ItemScript = item.GetComponent<CS_ListItem>();
            // The item's flag keeps Init to one run per item object, while its text and click
            // action are set on every call.
            if (!item.IsInitHandlerCalled)
            {
                item.IsInitHandlerCalled = true;
                ItemScript.Init();
            }

            // A row click selects its school by name, the same path that searching and ending an
            // edit use.
            UnityAction ListItemAction = () => { PeformSearch(itemData.Name); };
            ItemScript.SetItemData(itemData.Name, index, ListItemAction);
            return item;
        }
        /*---------------------------------------------------*/
        public int PeformSearch(string _SearchString)
        {
            // The match uses ==, so it is exact and case-sensitive, and only schools in the
            // filtered TempList can be found; any other name yields null and cleared fields.
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
            PopulateGameSetDisplay();
            ReturnValue = CurrentlySelectedItem;
            // Returns the selection's position in TempList, or -1 when nothing matched and the
            // list holds no nulls.
            return TempList.IndexOf(CurrentlySelectedItem);
        }
        /*---------------------------------------------------*/
        private void PopulateGameSetDisplay()
        {
            // Whichever branch runs, the detail scroll ends at 1, so a newly chosen school's
            // description is not shown part-way down.
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
                DetailScroll.verticalNormalizedPosition = 1;

            }
            else
                ClearDisplay();
            DetailScroll.verticalNormalizedPosition = 1;
        }
        /*---------------------------------------------------*/
        private void ClearDisplay()
        {
            FieldName.ClearText();
            FieldDescription.ClearText();
            // Dropping the selection here is what makes PeformSearch store null in ReturnValue
            // when no school matched.
            CurrentlySelectedItem = null;
        }
        /*---------------------------------------------------*/
        private void PopulateItemDetails()
        {
            FieldName.SetText(CurrentlySelectedItem.Name);
            FieldDescription.SetText(CurrentlySelectedItem.Description);
        }
    }
}
