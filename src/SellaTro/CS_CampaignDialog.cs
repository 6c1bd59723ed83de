/*
 * Shows a searchable, scrollable list of the campaigns in the global campaign data, with a detail
 * panel for the selected one, and passes the selection back through button actions the caller
 * supplies. OpenBuilder wires up to four buttons from the modal details, hooks up the search box
 * and fills the list. It then preselects the first campaign, or the caller's current value if one
 * is given. Typing rebuilds TempList from the global data, filtered and ordinally sorted, then
 * selects its first entry, and clicking a row selects that campaign by name. Every path that picks
 * an item goes through PeformSearch, which sets CurrentlySelectedItem and ReturnValue together.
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

	public class CS_CampaignDialog
							: BC_BuilderDialog<DS_CampaignsJSON.DS_CampaignData>
	{
		// Private Data.
		private ModalPanelDetails<UnityAction<DS_CampaignsJSON.DS_CampaignData>> ThisDialog = null;
		/// <summary>
		/// The campaign handed to whichever button action fires; PeformSearch and ClearDisplay keep
		/// it equal to CurrentlySelectedItem, and it is null when nothing is selected.
		/// </summary>
		private DS_CampaignsJSON.DS_CampaignData ReturnValue = null;

		#region Main Data


		[Header("Main Fields")]

		[SerializeField]
		private CS_TMPThemeable ID = null;
		
		[SerializeField]
		private CS_TMPThemeable Name = null;
		
		[SerializeField]
		private CS_TMPLinkable Description = null;
		
		[SerializeField]
		private CS_TMPLinkable Detail = null;

		#endregion  // Main Data


		#region BaseDialog Implementation


		/// <summary>
		/// TempList must be filled before the current value is searched, because PeformSearch looks
		/// only within TempList. PopulateScrollSelect therefore runs first, and the caller's value
		/// then overrides its default first-item selection.
		/// </summary>
		public void OpenBuilder(	ModalPanelDetails<UnityAction<DS_CampaignsJSON.DS_CampaignData>> _DialogDetail,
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

            // Detail slots map in order: details 1 drive CloseButton, 2 SelectButton, 3
            // CancelAllButton and 4 SaveAllButton. Each slot just runs the caller's action,
            // whatever the button is named. All four were hidden above, so a slot without details
            // stays hidden even if an earlier opening showed it.
            if(ThisDialog.Button1Details != null)
            {
                // Clearing listeners first keeps a reopened dialog from firing the action more
                // than once per click.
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

            // If no campaign's Name equals this value, PeformSearch clears the display and
            // ReturnValue becomes null rather than staying on the first item.
            if (!string.IsNullOrEmpty(_CurrentValue))
                PeformSearch(_CurrentValue);

            Open(false);

            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // When there are no campaigns at all, an information box is shown and the dialog
            // closes at once.
            if (TempList.Count == 0)
            {
                DialogController.DisplayInformationBox("No Campaigns Available",
                                                            "There are no campaigns to select.",
                                                            0);

                Close();
            }
        }


		private void PressButton1()
		{
			// ReturnValue can be null here, for example after a search that matched nothing, so
			// the action must cope with null.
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
            // The initial list keeps the source order of the campaign data; only IncrementSearch
            // sorts.
            TempList = CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.CampaignData.ToList();

			int SelectedItemIndex = 0;

			ScrollListView.enabled = true;
            // The list view calls OnGetItemByIndex for each visible row, so TempList must already
            // be assigned.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

			if (TempList != null && TempList.Count > 0)
			{
				ScrollListView.MovePanelToItemIndex(SelectedItemIndex, 0);

				PeformSearch(TempList[0].Name);
            }
			else
			{
				// With nothing to pick, the select button is hidden and the detail fields are
				// emptied.
				SelectButton.gameObject.SetActive(false);

				ClearDisplay();
            }
		}


        public void IncrementSearch(string _InputSearch)
        {
            // Filtering always restarts from the global data, not the previous TempList, so
            // deleting characters widens the results again. An empty box restores every campaign.
            TempList = String.IsNullOrEmpty(_InputSearch) ? CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.CampaignData.ToList() :
                                                            CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.CampaignData.Where(    s => s.Name.ContainsIgnoreCase(_InputSearch))
                                                                                                                                .ToList();

            // Ordinal comparison orders by character code, so uppercase sorts before lowercase:
            // "Zeta" lands before "alpha" because 'Z' is 90 and 'a' is 97.
            TempList.Sort(delegate(DS_CampaignsJSON.DS_CampaignData x, DS_CampaignsJSON.DS_CampaignData y)
            {
                return string.Compare(x.Name, y.Name, StringComparison.Ordinal);
            });

            // The count and the shown rows are refreshed so the view matches the new TempList
            // before the first entry is selected.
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
        /// Runs when editing ends, such as on Enter. It reselects the top match, or puts focus back
        /// into the search box when nothing matches.
        /// </summary>
        public void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else
                SearchInput.ActivateInputField();
        }


        /// <summary>
        /// Indexes outside TempList and null entries yield no row. Each row's click closure
        /// captures its campaign and selects it by name, so two campaigns sharing a name both
        /// select the first one in TempList.
        /// </summary>
        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            if (index < 0 || index >= TempList.Count)
            {
                return null;
            }

            DS_CampaignsJSON.DS_CampaignData itemData = TempList[index];

            if (itemData == null)
            {
                return null;
            }


            LoopListViewItem2 item = listView.NewListViewItem("ListItem");

            CS_ListItem ListItem = item.GetComponent<CS_ListItem>();

            // Items handed back by the list view may be reused, so the flag makes Init run once
            // per item instance.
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
        /// Matches on exact, case-sensitive Name and takes the first hit. Returns that item's index
        /// in TempList, or -1 when nothing matches and TempList has no null entry.
        /// </summary>
        public int PeformSearch(string _SearchString)
        {
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);

            PopulateGameSetDisplay();

            // On a miss, PopulateGameSetDisplay has already nulled both fields through
            // ClearDisplay. This assignment keeps ReturnValue equal to CurrentlySelectedItem in
            // either case.
            ReturnValue = CurrentlySelectedItem;
            
            return TempList.IndexOf(CurrentlySelectedItem);
        }


        private void PopulateGameSetDisplay()
        {
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();

                // 1 is the top of a ScrollRect, so each new selection's text starts from its
                // beginning.
                DetailScroll.verticalNormalizedPosition = 1;
            }
            else
                ClearDisplay();

            DetailScroll.verticalNormalizedPosition = 1;
        }


        /// <summary>
        /// Also drops the selection, so a later button press passes null.
        /// </summary>
        private void ClearDisplay()
        {
            ID.ClearText();
            Name.ClearText();
            Description.ClearText();
            Detail.ClearText();

            CurrentlySelectedItem = null;
            ReturnValue = null;
        }


        /// <summary>
        /// The Description field shows the campaign's SubTitle, and the Detail field shows its
        /// Description.
        /// </summary>
        private void PopulateItemDetails()
        {
            ID.SetText(CurrentlySelectedItem.CampaignID);
            Name.SetText(CurrentlySelectedItem.Name);
            Description.SetText(CurrentlySelectedItem.SubTitle);
            Detail.SetText(CurrentlySelectedItem.Description);
        }
        #endregion  // Other Input Methods
    }
}
