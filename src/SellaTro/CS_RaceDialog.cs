/*
 * Shows a modal picker over the global race list: a scrolling list of names, a panel with the
 * chosen race's details, and a search box that narrows the list as the user types. OpenBuilder
 * sets up to four caller-supplied buttons, fills the list sorted by name, selects the first race
 * or the caller's current value, then opens the dialog. Every way of selecting ends in
 * PeformSearch, which looks the name up in TempList, refreshes the detail fields and stores the
 * match in ReturnValue. Each button passes ReturnValue, which may be null, to its callback and
 * then closes the dialog.
 */
using SellaTro.UI;
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

namespace SellaTro
{
    public class CS_RaceDialog : BC_BuilderDialog<Data.DS_RacesJSON.DS_RaceData>
    {
        /*---------------------------------------------------*/

        [Header("Main Fields")]
        [SerializeField] private CS_TMPThemeable FieldName = null;
        [SerializeField] private CS_TMPLinkable FieldNote = null;
        [SerializeField] private CS_TMPThemeable FieldAbilityIncrease = null;
        [SerializeField] private CS_TMPThemeable FieldAge = null;
        [SerializeField] private CS_TMPThemeable FieldAlignment = null;
        [SerializeField] private CS_TMPThemeable FieldSize = null;
        [SerializeField] private CS_TMPThemeable FieldSpeed = null;
        [SerializeField] private CS_TMPThemeable FieldLanguages = null;

        /// <summary>
        /// Caller's header and button set; the PressButton handlers read their callbacks from here,
        /// so it must be assigned before any button can be clicked.
        /// </summary>
        private ModalPanelDetails<UnityAction<Data.DS_RacesJSON.DS_RaceData>> ThisDialog;
        /// <summary>
        /// Race handed to whichever button callback fires; it follows the current selection and is
        /// null when the search matches nothing.
        /// </summary>
        private Data.DS_RacesJSON.DS_RaceData ReturnValue;

        /*---------------------------------------------------*/
        public void OpenBuilder(ModalPanelDetails<UnityAction<Data.DS_RacesJSON.DS_RaceData>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentValue)
        {
            ThisDialog = _DialogDetail;

            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;

            // Timed closing and click-outside closing are switched off, so the dialog stays up
            // until a configured button is pressed or the empty-list check below closes it.
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            // All four buttons start hidden, and only those whose details the caller supplied are
            // shown below, so a dialog can have any subset of them.
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            if (ThisDialog.Button1Details != null)
            {
                // Old listeners are removed before the new one is added so that reopening the
                // dialog does not stack a second handler on the same button.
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

            // Each change to the text re-filters the list, and ending the edit re-selects the top
            // entry.
            SearchInput.onValueChanged.AddListener(IncrementSearch);
            SearchInput.onEndEdit.AddListener(CheckForCR);

            // Filling the list already selects its first race, and a non-empty current value then
            // replaces that selection. Example: with list [Dwarf, Elf] and current value "Elf",
            // ReturnValue becomes Elf; a value not in the list clears the fields and leaves
            // ReturnValue null.
            PopulateScrollSelect();
            if (!string.IsNullOrEmpty(_CurrentValue))
                PeformSearch(_CurrentValue);
            Open();
            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // With no races at all, the user is told so and the dialog closes at once, so no
            // button can be pressed over an empty list.
            if(TempList.Count == 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("No Races Available", "There are no races to select.", 0);
                Close();
            }
        }

        /*---------------------------------------------------*/
        private void PressButton1()
        {
            // Passes the current ReturnValue, which is null when nothing matched, so callbacks
            // must accept null; the dialog closes after the callback returns.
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
            // Sorted by name so that index 0 is alphabetically first; TempList is what the scroll
            // view and every name lookup read from.
            TempList = CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData.OrderBy(_Order => _Order.Name).ToList();
            int StartingIndex = 0;
            ScrollListView.enabled = true;
            // OnGetItemByIndex is the callback the list view uses to build each visible row from
            // TempList.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);
            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(StartingIndex, 0);
                PeformSearch(TempList[0].Name);
            }
            else
            {
                // With nothing to select, the select button is hidden and the detail fields are
                // blanked.
                SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }
        /*---------------------------------------------------*/
        public void IncrementSearch(string _InputSearch)
        {
            // An empty search restores the full sorted list; otherwise only races whose Name
            // passes ContainsIgnoreCase for the text are kept, still sorted by name. Example:
            // typing "El" against [Dwarf, Elf, Half-Elf] leaves [Elf, Half-Elf] and selects Elf.
            TempList = string.IsNullOrEmpty(_InputSearch) ? CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData.OrderBy(_Order => _Order.Name).ToList() :
                CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData.Where(_Race => _Race.Name.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Name).ToList();

            // The count is updated and the shown rows redrawn so rows from the previous filter do
            // not keep showing old names.
            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();

            if (TempList != null && TempList.Count > 0)
            {
                int StartingIndex = 0;
                ScrollListView.MovePanelToItemIndex(StartingIndex, 0);
                // The top match becomes the selection on every keystroke, so after typing
                // ReturnValue follows the first visible row.
                PeformSearch(TempList[0].Name);
            }
            else
            {
                ClearDisplay();
                // ClearDisplay already nulls the selection; ReturnValue is nulled too so a button
                // press passes null rather than the previously chosen race.
                ReturnValue = null;
            }
        }
        /*---------------------------------------------------*/
        public void CheckForCR(string _InputSearch)
        {
            // Runs when editing ends: re-selects the top match, or puts focus back into the search
            // box when the filter left nothing.
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else
                SearchInput.ActivateInputField();
        }
        /*---------------------------------------------------*/
        SuperScrollView.LoopListViewItem2 OnGetItemByIndex(SuperScrollView.LoopListView2 listView, int index)
        {
            // Returns null for any index outside TempList or any null entry instead of building a
            // row.
            if (index < 0 || index >= TempList.Count)
                return null;

            Data.DS_RacesJSON.DS_RaceData itemData = TempList[index];
            if (itemData == null)
                return null;

            SuperScrollView.LoopListViewItem2 item = listView.NewListViewItem("ListItem");
            CS_ListItem ItemScript = item.GetComponent<CS_ListItem>();
            // The same item object can be handed out again; the flag makes Init run once per
            // object while SetItemData runs on every call.
            if (!item.IsInitHandlerCalled)
            {
                item.IsInitHandlerCalled = true;
                ItemScript.Init();
            }

            // Clicking a row selects its race by name through the same path as searching.
            UnityAction ListItemAction = () => { PeformSearch(itemData.Name); };
            ItemScript.SetItemData(itemData.Name, index, ListItemAction);
            return item;
        }
        /*---------------------------------------------------*/
        public int PeformSearch(string _SearchString)
        {
            // The name match uses ==, so it is exact and case-sensitive; with duplicate names the
            // first in sorted order wins, and a null result makes PopulateGameSetDisplay clear the
            // fields.
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
            PopulateGameSetDisplay();
            ReturnValue = CurrentlySelectedItem;
            // Position of the selection in TempList, or -1 when no race had that name and TempList
            // holds no null entries.
            return TempList.IndexOf(CurrentlySelectedItem);
        }
        /*---------------------------------------------------*/
        private void PopulateGameSetDisplay()
        {
            // Both branches leave the detail scroll at 1, which for a Unity ScrollRect is the top,
            // so each new selection is shown from its start.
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
            FieldNote.ClearText();
            FieldAbilityIncrease.ClearText();
            FieldAge.ClearText();
            FieldAlignment.ClearText();
            FieldSize.ClearText();
            FieldSpeed.ClearText();
            FieldLanguages.ClearText();
            // Also drops the selection, so any PeformSearch that reaches here stores null in
            // ReturnValue.
            CurrentlySelectedItem = null;
        }
        /*---------------------------------------------------*/
        private void PopulateItemDetails()
        {
            FieldName.SetText(CurrentlySelectedItem.Name);
            FieldNote.SetText(CurrentlySelectedItem.Note);
            // Only the ability increase is wrapped in underline and bold rich-text tags; the other
            // fields are shown as stored.
            FieldAbilityIncrease.SetText(string.Format("<u><b>{0}</b></u>", CurrentlySelectedItem.AbilityScoreIncrease));
            FieldAge.SetText(CurrentlySelectedItem.Age);
            FieldAlignment.SetText(CurrentlySelectedItem.Alignment);
            FieldSize.SetText(CurrentlySelectedItem.Size);
            FieldSpeed.SetText(CurrentlySelectedItem.Speed);
            FieldLanguages.SetText(CurrentlySelectedItem.Languages);
        }
    }
}
