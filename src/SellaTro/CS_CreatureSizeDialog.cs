/*
 * Lets the user search and pick a creature size from the rules reference data, showing its name
 * and description, and returns the pick through caller-supplied button actions. OpenBuilder sets
 * up to four buttons from the modal details, attaches search handlers, fills the list and selects
 * the first size, or the caller's current value when given. Each keystroke rebuilds TempList from
 * the global creature-size list, filtered by name and sorted ordinally, then selects the top
 * entry. Row clicks, Enter and typing all select through PeformSearch, which keeps
 * CurrentlySelectedItem and ReturnValue in step.
 */
namespace SellaTro
{
	#region Namespace Directives

	using Data;

	using System;
	using System.Collections.Generic;
	using System.Linq;

	using TMPro;

	using UnityEngine;
	using UnityEngine.Events;

	using SuperScrollView;

    using SellaTro.UI;

    using static SellaTro.CS_DialogModule;

	#endregion  // Namespace Directives

	public class CS_CreatureSizeDialog
							: BC_BuilderDialog<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescData>
	{
        // Private Data.
        private ModalPanelDetails<UnityAction<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescData>> ThisDialog = null;
        /// <summary>
        /// The creature size passed to a button's action; it mirrors CurrentlySelectedItem and is
        /// null when no item is selected.
        /// </summary>
        private DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescData ReturnValue = null;

        #region Main Data


        [Header("Main Fields")]

        [SerializeField]
		private CS_TMPThemeable Name = null;

		[SerializeField]
		private CS_TMPLinkable Description = null;

		#endregion  // Main Data


		#region BaseDialog Implementation


		/// <summary>
		/// PopulateScrollSelect runs before the current value is looked up, since PeformSearch
		/// searches only TempList. A given current value then replaces the default selection of the
		/// first item.
		/// </summary>
		public void OpenBuilder(	ModalPanelDetails<UnityAction<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescData>> _DialogDetail,
									string _Prompt,
									bool _AllowEditing,
                                    string _CurrentValue)
		{
            ThisDialog = _DialogDetail;

            // Dialog Header
            DialogHeader.SetText(ThisDialog.Header);

            // Placeholder Text
            PlaceholderText.text = _Prompt;

			// Settings
			AutoCloseAfterSeconds = 0;
			DisplayBeforeAllowClose = (float) 0;
			DialogAlpha = 0.9f;
			ClickToClose = false;

            // Buttons
            CloseButton.gameObject.SetActive(false);

            SelectButton.gameObject.SetActive(false);

            CancelAllButton.gameObject.SetActive(false);

            SaveAllButton.gameObject.SetActive(false);

            // Details 1 to 4 feed CloseButton, SelectButton, CancelAllButton and SaveAllButton in
            // that order, and each only invokes the caller's action. Hiding all four beforehand
            // keeps an unused slot hidden across reopenings.
            if(ThisDialog.Button1Details != null)
            {
                // Removing old listeners stops a reopened dialog from invoking the same action
                // twice per click.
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

            PopulateScrollSelect();

            // A value matching no Name leaves nothing selected and ReturnValue null.
            if (!string.IsNullOrEmpty(_CurrentValue))
                PeformSearch(_CurrentValue);

            Open(false);

            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // An empty creature-size list shows an information box and closes the dialog straight
            // away.
            if (TempList.Count == 0)
            {
                DialogController.DisplayInformationBox("No Creature Sizes Available",
                                                            "There are no creature sizes to select.",
                                                            0);

                Close();
            }
        }


		private void PressButton1()
		{
			// May pass null when no creature size is selected.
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


		#endregion  // BaseDialog Implementation


		#region Scroll List


		private void PopulateScrollSelect()
		{
            // Source order is kept here; sorting only happens once the user types.
            TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CreatureSize.ToList();

			int SelectedItemIndex = 0;

			ScrollListView.enabled = true;
            // Rows are produced on demand by OnGetItemByIndex, which reads TempList, so the list
            // is assigned first.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

			if (TempList != null && TempList.Count > 0)
			{
				ScrollListView.MovePanelToItemIndex(SelectedItemIndex, 0);

				PeformSearch(TempList[0].Name);
            }
			else
			{
				// An empty list leaves nothing to select, so the select button is hidden and the
				// fields are cleared.
				SelectButton.gameObject.SetActive(false);

				ClearDisplay();
            }
		}


        public void IncrementSearch(string _InputSearch)
        {
            // Each call filters the full global list afresh with a case-insensitive name match.
            // Removing text therefore brings items back, and an empty box shows all sizes.
            TempList = String.IsNullOrEmpty(_InputSearch) ? CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CreatureSize.ToList() :
                                                            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CreatureSize.Where(s => s.Name.ContainsIgnoreCase(_InputSearch))
                                                                                                                                .ToList();

            // Character-code ordering puts capitals first: "Tiny" sorts before "huge" because 'T'
            // is 84 and 'h' is 104.
            TempList.Sort(delegate(DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescData x, DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescData y)
            {
                return string.Compare(x.Name, y.Name, StringComparison.Ordinal);
            });

            // Resizes and redraws the visible rows to match the rebuilt TempList.
            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();

            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(0, 0);

                PeformSearch(TempList[0].Name);
            }
            else
                ClearDisplay();
        }


        /// <summary>
        /// Fired when editing finishes: selects the top match, or refocuses the search box if the
        /// filter left nothing.
        /// </summary>
        public void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else
                SearchInput.ActivateInputField();
        }


        /// <summary>
        /// Returns no row for an index outside TempList or a null entry. A row's click selects its
        /// size by name, so duplicate names resolve to the first one in TempList.
        /// </summary>
        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            if (index < 0 || index >= TempList.Count)
            {
                return null;
            }


            DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescData itemData = TempList[index];

            if (itemData == null)
            {
                return null;
            }


            LoopListViewItem2 item = listView.NewListViewItem("ListItem");

            CS_ListItem ListItem = item.GetComponent<CS_ListItem>();

            // The list view may reuse items, so Init is guarded to run only once per item.
            if (!item.IsInitHandlerCalled)
            {
                item.IsInitHandlerCalled = true;
                ListItem.Init(false);
            }

            UnityAction SelectAction = delegate
            {
                PeformSearch(itemData.Name);
            };

            ListItem.SetItemData(itemData.Name, index, SelectAction);

            return item;
        }


        #endregion  // Scroll List


        #region Other Input Methods


        /// <summary>
        /// Finds the first item whose Name equals the string exactly, including case. Returns its
        /// TempList index, or -1 if nothing matches and no null entry is present.
        /// </summary>
        public int PeformSearch(string _SearchString)
        {
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);

            PopulateGameSetDisplay();

            // A miss has already cleared both fields through ClearDisplay, so this keeps them
            // equal either way.
            ReturnValue = CurrentlySelectedItem;
            
            return TempList.IndexOf(CurrentlySelectedItem);
        }


        private void PopulateGameSetDisplay()
        {
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();

                // A normalized position of 1 scrolls the details back to the top for each new
                // selection.
                DetailScroll.verticalNormalizedPosition = 1;
            }
            else
                ClearDisplay();

            DetailScroll.verticalNormalizedPosition = 1;
        }


        /// <summary>
        /// Clearing the selection here means a button pressed afterwards hands null to its action.
        /// </summary>
        private void ClearDisplay()
        {
            Name.ClearText();
            Description.ClearText();

            CurrentlySelectedItem = null;
            ReturnValue = null;
        }


        private void PopulateItemDetails()
        {
            Name.SetText(CurrentlySelectedItem.Name);
            Description.SetText(CurrentlySelectedItem.Description);
        }
        #endregion  // Other Input Methods
    }
}
