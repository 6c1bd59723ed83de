/*
 * A modal picker for ability entries taken from the global rules-reference data. OpenBuilder wires
 * up to four footer buttons from the supplied details, hooks the search field, fills the scrolling
 * list and opens the dialog. TempList holds the current filtered entries and is shared by the row
 * builder, the search handlers and PeformSearch. PeformSearch sets CurrentlySelectedItem, which
 * fills the detail pane, and ReturnValue, which a pressed button passes to its action before the
 * dialog closes. Typing refilters the list by name and selects the first match.
 */
using SellaTro.Data;
using SellaTro.UI;
using SuperScrollView;
using System;
using System.Collections.Concurrent;
using System.Linq;
using UnityEngine;

namespace SellaTro
{
    /// <summary>
    /// The generic argument fixes the entry type that is listed and handed back: records with name,
    /// description, abbreviation and lookup text.
    /// </summary>
    public class CS_AbilityDialog : BC_BuilderDialog<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData>
    {
        #region Fields
        /// <summary>
        /// Detail-pane fields, filled by PopulateItemDetails and cleared by ClearDisplay.
        /// </summary>
        [Header("Main Fields")]
        [SerializeField]
        private CS_TMPThemeable Abbr = null;
        [SerializeField]
        private CS_TMPThemeable Name = null;
        [SerializeField]
        private CS_TMPLinkable Description = null;
        [SerializeField]
        private CS_TMPThemeable LookUp = null;
        #endregion

        #region Properties
        /// <summary>
        /// Kept from OpenBuilder; its Button1Details to Button4Details decide which footer buttons
        /// appear and what each one runs.
        /// </summary>
        private ModalPanelDetails<UnityEngine.Events.UnityAction<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData>> ThisDialog = null;
        /// <summary>
        /// Passed to whichever button is pressed; PeformSearch sets it, and a search with no hits
        /// sets it to null, so an action can receive null.
        /// </summary>
        private DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData ReturnValue = null;
        #endregion

        #region Methods
        /// <summary>
        /// Order matters: the list must be filled before the _CurrentValue preselect, because
        /// PeformSearch only looks inside TempList. Focus goes to the search input only after Open.
        /// </summary>
        public void OpenBuilder(ModalPanelDetails<UnityEngine.Events.UnityAction<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentValue)
        {
            ThisDialog = _DialogDetail;
            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;

            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            // All four buttons are hidden first, so only those with details are shown; Button1 to
            // Button4 map to the Close, Select, CancelAll and SaveAll buttons in that order.
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);

            if (ThisDialog.Button1Details != null)
            {
                // Clearing the listeners first stops a reused button from also running a handler
                // from an earlier opening.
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

            
            // IncrementSearch refilters on each keystroke; CheckForCR runs when editing ends.
            SearchInput.onValueChanged.AddListener(IncrementSearch);
            SearchInput.onEndEdit.AddListener(CheckForCR);

            PopulateScrollSelect();

            // The preselect needs an exact, case-sensitive name; with no match the pane is cleared
            // and ReturnValue stays null.
            if (!String.IsNullOrEmpty(_CurrentValue)) PeformSearch(_CurrentValue);

            Open();
                
            CS_UtilitiesUI.AutoSelectInput(SearchInput);



            // With no ability data the dialog shows an information box and closes right after
            // opening.
            if (TempList.Count == 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("No Abilities Available", "There are no abilities to select.");
                Close();
            }

        }

        /// <summary>
        /// Each handler passes the current ReturnValue, possibly null, to the matching button's
        /// action and then closes.
        /// </summary>
        private void PressButton1()
        {
            ThisDialog.Button1Details.Action(ReturnValue);
            Close();
        }
        private void PressButton2()
        {
            ThisDialog.Button2Details.Action(ReturnValue);
            Close();
        }
        private void PressButton3()
        {
            ThisDialog.Button3Details.Action(ReturnValue);
            Close();
        }
        private void PressButton4()
        {
            ThisDialog.Button4Details.Action(ReturnValue);
            Close();
        }
        private void PopulateScrollSelect()
        {
            // A full copy of the ability list, not sorted here, unlike IncrementSearch.
            TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.ToList();

            int _TestIndex = 0;

            // Enable the ScrollListView and setup the item count
            ScrollListView.enabled = true;
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

            // Handle the state when TempList has items
            if (TempList != null && TempList.Count > 0)
            {
                // The first entry is scrolled into view and selected, so a selection exists on
                // open.
                ScrollListView.MovePanelToItemIndex(_TestIndex, 0);
                PeformSearch(TempList[0].Name); // Perform search on the first item
            }
            else
            {
                // Handle the state when TempList does not have items
                SelectButton.gameObject.SetActive(false);
                ClearDisplay(); // Clear display as nothing is found
            }




        }

        /// <summary>
        /// An empty input restores the full list; otherwise names containing the text in any case
        /// are kept, e.g. "str" keeps "Strength". Ordinal sort puts "Dexterity" before "Strength",
        /// and uppercase before lowercase.
        /// </summary>
        public void IncrementSearch(String _InputSearch)
        {
            TempList = String.IsNullOrEmpty(_InputSearch) ? CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.ToList() : CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Where(s => s.Name.ContainsIgnoreCase(_InputSearch)).ToList();
            TempList.Sort((x, y) => String.Compare(x.Name, y.Name, StringComparison.Ordinal));

            // The count changes and the visible rows are rebound, because each index may now point
            // to a different entry.
            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();
            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Name); // Perform search on the first item
            }
            else
            {
                ClearDisplay(); // Clear display as nothing is found
                ReturnValue = null;
            }

        }

        /// <summary>
        /// When editing ends, the first filtered entry is reselected; an empty list returns focus
        /// to the input so typing can go on.
        /// </summary>
        public void CheckForCR(String _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name); // Perform search on the first item
            else
                SearchInput.ActivateInputField();

        }

        /// <summary>
        /// Row builder called by the list view for each visible index; it returns null for a bad
        /// index or a null entry.
        /// </summary>
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            // Validate the index       
            if (index < 0 || index >= TempList.Count)
            {
                // Handle the edge case when index is out of range
                return null;
            }

            var itemData = TempList[index];

            // Check whether the data is null
            if (itemData == null)
            {
                // Handle the edge case when the data is null
                return null;
            }

            // Create or reuse an item
            var item = listView.NewListViewItem("ListItem");
            // Items are pooled, so Init runs only the first time a given item is created, which
            // the IsInitHandlerCalled flag tracks.
            var itemScript = item.GetComponent<CS_ListItem>();

            if (!item.IsInitHandlerCalled)
            {
                item.IsInitHandlerCalled = true;
                itemScript.Init();
            }

            // Define the action to be performed
            UnityEngine.Events.UnityAction _Action = () => {
                // The closure captures this row's entry, so a click selects it by name even after
                // the list has been filtered again.
                PeformSearch(itemData.Name);
            };

            itemScript.SetItemData(itemData.Name, index, _Action);

            return item;
        }

        /// <summary>
        /// The first entry in TempList with exactly this name becomes the selection. The result is
        /// its index, or -1 when nothing matched and the list has no null entries.
        /// </summary>
        public int PeformSearch(String _SearchString)
        {
            // Find the item in the list that matches the search string
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);

            // Populate the setting based on the search results
            PopulateGameSetDisplay();

            // Update the return value if necessary
            ReturnValue = CurrentlySelectedItem;

            // Return the index of the selected item in the list
            return TempList.IndexOf(CurrentlySelectedItem);
        }


        private void PopulateGameSetDisplay()
        {
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
                // Setting the value to 1 scrolls the detail text back to the top for each new
                // selection.
                DetailScroll.verticalNormalizedPosition = 1;
            }
            else
            {
                ClearDisplay();
            }
            DetailScroll.verticalNormalizedPosition = 1;



        }

        /// <summary>
        /// This also drops CurrentlySelectedItem, but ReturnValue is left as it was; callers set
        /// that themselves.
        /// </summary>
        private void ClearDisplay()
        {
            Abbr.ClearText();
            Name.ClearText();
            Description.ClearText();
            LookUp.ClearText();

          
            CurrentlySelectedItem = null;
        }

        private void PopulateItemDetails()
        {
            Abbr.SetText(CurrentlySelectedItem.Abbr);
            Name.SetText(CurrentlySelectedItem.Name);
            Description.SetText(CurrentlySelectedItem.Description);
            LookUp.SetText(CurrentlySelectedItem.Lookup);


        }
        #endregion

    }
}
