/*
 * Shows a modal picker over the background entries in the global backgrounds data. It has a search
 * box, a name-sorted list and a detail panel for the chosen entry. OpenBuilder must run first: it
 * stores the caller's dialog details, shows and wires only the buttons those details define, hooks
 * the search box, fills the list and selects an entry. Typing, row clicks and finishing an edit
 * all select through PeformSearch, which updates CurrentlySelectedItem, the panel and ReturnValue
 * together. Each shown button passes ReturnValue to its caller-supplied action and then closes the
 * dialog.
 */
using System.Linq;
using UnityEngine;
using SuperScrollView;
using System;
using static SellaTro.Data.DS_BackgroundsJSON;
using SellaTro.UI;
using static SellaTro.CS_DialogModule;

namespace SellaTro
{
    public class CS_BackgroundDialog : BC_BuilderDialog<DS_BackgroundData>
    {

        //COMPONENTS//
        #region COMPONENTS


        //Main Fields
        [HeaderAttribute("Main Fields")]
        [SerializeField] private CS_BackgroundDetailPanel BackgroundPanel = null;

        #endregion



        //vars
        private ModalPanelDetails<UnityEngine.Events.UnityAction<DS_BackgroundData>> ThisDialog;

        /// <summary>
        /// The value every button action receives. It is null after a failed search or a cleared
        /// display.
        /// </summary>
        private DS_BackgroundData ReturnValue;


        #region FUNCTIONS

        /// <summary>
        /// Sets up and shows the dialog. A non-empty _CurrentValue replaces the first-entry default
        /// by exact name, and an unknown name leaves the panel hidden.
        /// </summary>
        public void OpenBuilder(ModalPanelDetails<UnityEngine.Events.UnityAction<DS_BackgroundData>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentValue)
        {
            ThisDialog = _DialogDetail;
            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;
            AutoCloseAfterSeconds = 0f;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;
            // Every button starts hidden, so only those given details in ThisDialog appear.
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            if (ThisDialog.Button1Details != null)
            {
                // Old listeners are removed first, so reopening the dialog does not stack button
                // handlers.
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

            // Every text change re-filters the list, and finishing an edit reselects the first
            // match.
            SearchInput.onValueChanged.AddListener(IncrementSearch);
            SearchInput.onEndEdit.AddListener(CheckForCR);

            // The list must exist before the exact-name search, because PeformSearch looks only
            // inside TempList.
            PopulateScrollSelect();

            if (!string.IsNullOrEmpty(_CurrentValue))
                PeformSearch(_CurrentValue);

            Open(false);

            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // TempList is still the full list here, so this only fires when the data holds no
            // backgrounds; the dialog opens and then closes behind the information box.
            if (TempList.Count == 0)
            {
                DialogController.DisplayInformationBox("No Backgrounds Available", "There are no backgrounds to select.", 0f);
                Close();
            }
        }


        /// <summary>
        /// Sends the current selection, possibly null, to the first button's action, then closes.
        /// The other three handlers match this one apart from the details used.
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
        /// Fills the list view with all backgrounds and selects the first entry. With none, it
        /// hides the select button and clears the panel.
        /// </summary>
        private void PopulateScrollSelect()
        {
            // OrderBy uses the default string comparer, which is culture-aware rather than a
            // character-code sort, so "apprentice" usually precedes "Zealot".
            TempList = CS_GlobalData.GlobalDataInstance.BackgroundsData.BackgroundsJSON.BackgroundData.OrderBy(_Order => _Order.Name).ToList();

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
        /// Rebuilds from the full data on every change. Both branches sort the same way as
        /// PopulateScrollSelect, so emptying the box restores the initial order.
        /// </summary>
        public void IncrementSearch(string _InputSearch)
        {
            TempList = string.IsNullOrEmpty(_InputSearch)
                ? CS_GlobalData.GlobalDataInstance.BackgroundsData.BackgroundsJSON.BackgroundData.OrderBy(_Order => _Order.Name).ToList()
                : CS_GlobalData.GlobalDataInstance.BackgroundsData.BackgroundsJSON.BackgroundData.Where(_Background => CS_GeneralExtensions.ContainsIgnoreCase(_Background.Name, _InputSearch)).OrderBy(_Order => _Order.Name).ToList();

            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();
            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(0, 0f);
                PeformSearch(TempList[0].Name);
            }
            else
            {
                // ClearDisplay here also nulls ReturnValue, so buttons cannot pass a stale entry.
                ClearDisplay();
            }
        }

        /// <summary>
        /// Reselects the first match, replacing any clicked row; with no matches, it refocuses the
        /// search box.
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
        /// List view callback for each shown row. It returns null for an index outside TempList or
        /// for null data. Pooled rows from the "ListItem" prefab get Init only once.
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

            // Captures this row's data and selects by name, so with duplicate names the first
            // entry of that name wins.
            void OnItemClick() => PeformSearch(itemData.Name);

            itemScript.SetItemData(itemData.Name, index, (OnItemClick));

            return itemObj;
        }

        /// <summary>
        /// Selects the first entry whose Name matches exactly, case included, refreshes the panel
        /// and returns the entry's index in TempList.
        /// </summary>
        public int PeformSearch(string _SearchString)
        {
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
            PopulateGameSetDisplay();
            ReturnValue = CurrentlySelectedItem;
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        /// <summary>
        /// Shows or hides the panel, then resets the detail scroll to its top, which is position 1.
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
        /// Hides the whole panel instead of clearing its fields, and drops both the selection and
        /// ReturnValue.
        /// </summary>
        private void ClearDisplay()
        {
            BackgroundPanel.gameObject.SetActive(false);
            CurrentlySelectedItem = null;
            ReturnValue = null;
        }

        private void PopulateItemDetails()
        {
            // The panel is filled before being made visible.
            BackgroundPanel.PopulatePanel(CurrentlySelectedItem, true, false, false);
            BackgroundPanel.gameObject.SetActive(true);
        }

        #endregion






        #endregion
    }
}
