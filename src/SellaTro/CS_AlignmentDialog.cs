/*
 * Shows a modal picker over the alignment entries in the global rules reference data. It has a
 * search box, a scrolling name list and four detail text fields. OpenBuilder must run first: it
 * stores the caller's dialog details, wires up to four buttons and the search box, fills the list
 * and selects an entry. Typing, row clicks and finishing an edit all select through PeformSearch,
 * which sets CurrentlySelectedItem, refreshes the detail fields and copies the entry into
 * ReturnValue. Each shown button hands ReturnValue to its caller-supplied action and closes the
 * dialog.
 */
using System.Linq;
using UnityEngine;
using SuperScrollView;
using System;
using static SellaTro.Data.DS_RulesReferencesJSON;
using SellaTro.UI;
using static SellaTro.CS_DialogModule;

namespace SellaTro
{
    public class CS_AlignmentDialog : BC_BuilderDialog<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData>
    {

        //vars
        private ModalPanelDetails<UnityEngine.Events.UnityAction<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData>> ThisDialog;

        /// <summary>
        /// The value every button action receives. PeformSearch keeps it equal to
        /// CurrentlySelectedItem, so it is null whenever the last search matched nothing.
        /// </summary>
        private DS_RulesReferenceBasicNameDescAbbrWithStrLookupData ReturnValue;

        //COMPONENTS//
        #region COMPONENTS


        //Main Fields
        [HeaderAttribute("Main Fields")]
        [SerializeField] private CS_TMPThemeable Abbr = null;
        [SerializeField] private CS_TMPThemeable Name = null;
        [SerializeField] private CS_TMPLinkable Description = null;
        [SerializeField] private CS_TMPThemeable LookUp = null;

        #endregion





        #region FUNCTIONS

        /// <summary>
        /// Sets up and shows the dialog. A non-empty _CurrentValue replaces the first-entry default
        /// by exact name; if no alignment has that name, the selection and details end up empty,
        /// but the dialog stays open.
        /// </summary>
        public void OpenBuilder(ModalPanelDetails<UnityEngine.Events.UnityAction<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentValue)
        {
            ThisDialog = _DialogDetail;
            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;
            AutoCloseAfterSeconds = 0f;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;
            // All four buttons start hidden, so only those whose details are present in ThisDialog
            // are shown below.
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            if (ThisDialog.Button1Details != null)
            {
                // Old listeners are removed before adding, so reopening the dialog does not stack
                // button handlers.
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

            // Every text change re-filters the list, and finishing an edit, such as pressing
            // Enter, reselects the first match.
            SearchInput.onValueChanged.AddListener(IncrementSearch);
            SearchInput.onEndEdit.AddListener(CheckForCR);

            // The list must be filled first, because PeformSearch only looks inside TempList.
            PopulateScrollSelect();

            if (!string.IsNullOrEmpty(_CurrentValue))
                PeformSearch(_CurrentValue);

            Open(false);

            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // TempList is still the full alignment list here, so this only trips when the data
            // holds no alignments; the dialog is opened and then closed behind the information
            // box.
            if (TempList.Count == 0)
            {
                DialogController.DisplayInformationBox("No Alignments Available", "There are no alignments to select.", 0f);
                Close();
            }
        }


        /// <summary>
        /// Passes the current selection, possibly null, to the first button's action, then closes.
        /// The other three handlers differ only in which details they use.
        /// </summary>
        private void PressButton1()
        {
            ThisDialog.Button1Details.Action.Invoke(ReturnValue);
            Close();
        }

        private void PressButton2()
        {
            ThisDialog.Button2Details.Action.Invoke(ReturnValue);
            Close();
        }

        private void PressButton3()
        {
            ThisDialog.Button3Details.Action.Invoke(ReturnValue);
            Close();
        }

        private void PressButton4()
        {
            ThisDialog.Button4Details.Action.Invoke(ReturnValue);
            Close();
        }



        /// <summary>
        /// Loads every alignment in data order, without the sort that IncrementSearch applies. It
        /// sizes the list view, scrolls to the top and selects the first entry. With no entries, it
        /// hides the select button and clears the details instead.
        /// </summary>
        private void PopulateScrollSelect()
        {
            TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.Alignments.ToList();

            int index = 0;

            ScrollListView.enabled = true;
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);
            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(index, 0f);
                PeformSearch(TempList[0].Name);
            }
            else
            {
                SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }

        /// <summary>
        /// Rebuilds TempList from the full data on each change rather than narrowing the previous
        /// result, so deleting characters widens the list again.
        /// </summary>
        public void IncrementSearch(string _InputSearch)
        {
            TempList = string.IsNullOrEmpty(_InputSearch)
                ? CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.Alignments.ToList()
                : CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.Alignments.Where(s => CS_GeneralExtensions.ContainsIgnoreCase(s.Name, _InputSearch)).ToList();

            // Ordinal order compares character codes, so "Zeal" sorts before "apathy". The
            // data-order list from PopulateScrollSelect can therefore reshuffle once anything is
            // typed, even if the box is then emptied.
            TempList.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.Ordinal));

            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();
            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(0, 0f);
                PeformSearch(TempList[0].Name);
            }
            else
            {
                ClearDisplay();
                // Needed because this ClearDisplay leaves ReturnValue alone. Without it, the
                // buttons would still pass the previous selection.
                ReturnValue = null;
            }
        }

        /// <summary>
        /// Selects the first match again, replacing any row clicked since the last keystroke. With
        /// no matches, it puts focus back in the search box.
        /// </summary>
        public void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
            {
                PeformSearch(TempList[0].Name);
            }
            else
            {
                SearchInput.ActivateInputField();
            }
        }

        /// <summary>
        /// Called by the list view for each row it shows. It returns null for an index outside
        /// TempList or for null data, so no row is built. Rows come from the "ListItem" prefab and
        /// may be reused, so Init runs only the first time a row object is seen.
        /// </summary>
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            if (index < 0 || index >= TempList.Count)
            {
                return null;
            }

            var itemData = TempList[index];
            if (itemData == null)
            {
                return null;
            }
            LoopListViewItem2 itemObj = listView.NewListViewItem("ListItem");
            CS_ListItem itemScript = itemObj.GetComponent<CS_ListItem>();
            if (itemObj.IsInitHandlerCalled == false)
            {
                itemObj.IsInitHandlerCalled = true;
                itemScript.Init(false);
            }

            // The closure captures this row's data and selects by name. With duplicate names, a
            // click selects the first entry of that name.
            void OnItemClick() => PeformSearch(itemData.Name);

            itemScript.SetItemData(itemData.Name, index, (OnItemClick));

            return itemObj;
        }

        /// <summary>
        /// Selects the first TempList entry whose Name equals the string exactly, case included,
        /// and returns its index in TempList. With no match, the details clear and ReturnValue
        /// becomes null.
        /// </summary>
        public int PeformSearch(string _SearchString)
        {
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
            PopulateGameSetDisplay();
            ReturnValue = CurrentlySelectedItem;
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        /// <summary>
        /// Fills or clears the detail fields, then scrolls the detail area back to its top, which
        /// is normalized position 1.
        /// </summary>
        private void PopulateGameSetDisplay()
        {
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
                DetailScroll.verticalNormalizedPosition = 1;
            }
            else
            {
                ClearDisplay();
            }
            DetailScroll.verticalNormalizedPosition = 1;
        }


        #region POPULATE DISPLAY METHODS

        /// <summary>
        /// Clears the fields and the selection but not ReturnValue; PeformSearch and
        /// IncrementSearch reset that themselves.
        /// </summary>
        private void ClearDisplay()
        {
            Abbr.ClearText();
            Name.ClearText();
            Description.ClearText();
            LookUp.ClearText();
            CurrentlySelectedItem = null;
        }

        /// <summary>
        /// Only reached when CurrentlySelectedItem is non-null.
        /// </summary>
        private void PopulateItemDetails()
        {
            Abbr.SetText(CurrentlySelectedItem.Abbr);
            Name.SetText(CurrentlySelectedItem.Name);
            Description.SetText(CurrentlySelectedItem.Description);
            LookUp.SetText(CurrentlySelectedItem.Lookup);
        }

        #endregion






        #endregion

    }
}
