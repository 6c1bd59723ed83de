using System;
using UnityEngine;
using System.Linq;
using SellaTro.Data;
using SellaTro.UI;
using SuperScrollView;
using UnityEngine.Events;

namespace SellaTro
{
	/// <summary>
	/// Pick-list over the difficulty class table; search narrows TempList, and any configured
	/// button hands back the entry last shown in the detail panel.
	/// </summary>
	public class CS_DifficultyClassDialog : BC_BuilderDialog<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrWithIntLookupDataWithInt>
	{
		#region Local Variables

		private ModalPanelDetails<UnityAction<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrWithIntLookupDataWithInt>> ThisDialog;
		
		[Header("Main Fields")]
		[SerializeField] private CS_TMPThemeable Name = null;
		[SerializeField] private CS_TMPLinkable Description = null;
		
		/// <summary>
		/// Mirrors CurrentlySelectedItem after every PeformSearch, so it is null when nothing
		/// matched or the list is empty; button actions must accept null.
		/// </summary>
		private DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrWithIntLookupDataWithInt ReturnValue;
		#endregion
		
		#region BaseMethodOverrides

		/// <summary>
		/// _AllowEditing is not read here. A non-empty _CurrentValue selects only on an exact,
		/// case-sensitive name match; otherwise the details are cleared.
		/// </summary>
		public void OpenBuilder(ModalPanelDetails<UnityAction<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrWithIntLookupDataWithInt>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentValue)
		{
			ThisDialog = _DialogDetail;
				
			#region Note
			// The below details are only valid when there are assigned Actions fo each button

			// .Header				The text in the title bar at the top of the dialog
			// .Message				The main body text of the dialog
			// .Button1Details
			//		.ButtonTitle	The text on button 1
			//		.UnityAction	The command requested by button 1
			// .Button2Details
			//		.ButtonTitle	The text on button 2
			//		.UnityAction	The command requested by button 2
			// .Button3Details
			//		.ButtonTitle	The text on button 3
			//		.UnityAction	The command requested by button 3
			// .Button4Details
			//		.ButtonTitle	The text on button 4
			//		.UnityAction	The command requested by button 4

			// set dialog main header see Header Title Bar in the hierarchy
			DialogHeader.SetText(ThisDialog.Header);
			
			// set search placeholder prompt
			PlaceholderText.text = _Prompt;

			// sets the position or the action to take when the dialog is closed
			AutoCloseAfterSeconds = 0f;
			
			// set the time before a dialog can be closed - the close button will not appear
			DisplayBeforeAllowClose = 0f;
			
			// sets the strength of transparency when the dialog is opened
			DialogAlpha = 0.90f;

			// this allows you to close the dialog by clicking the background
			ClickToClose = false;
			
			// hide all the buttons by default
			CloseButton.gameObject.SetActive(false);
			SelectButton.gameObject.SetActive(false);
			CancelAllButton.gameObject.SetActive(false);
			SaveAllButton.gameObject.SetActive(false);
		
			// conditional set up of buttons 1-
			if(ThisDialog.Button1Details != null)
			{
				// Clearing listeners first stops a reused dialog from firing the previous caller's
				// action as well.
				CloseButton.onClick.RemoveAllListeners();
				CloseButton.onClick.AddListener(PressButton1);
				CloseButtonText.SetText(ThisDialog.Button1Details.ButtonTitle);
				CloseButton.gameObject.SetActive(true);
			}

			if(ThisDialog.Button2Details != null)
			{
				SelectButton.onClick.RemoveAllListeners();
				SelectButton.onClick.AddListener(PressButton2);
				SelectButtonText.SetText(ThisDialog.Button2Details.ButtonTitle);
				SelectButton.gameObject.SetActive(true);
			}

			if(ThisDialog.Button3Details != null)
			{
				CancelAllButton.onClick.RemoveAllListeners();
				CancelAllButton.onClick.AddListener(PressButton3);
				CancelAllButtonText.SetText(ThisDialog.Button3Details.ButtonTitle);
				CancelAllButton.gameObject.SetActive(true);
			}

			if(ThisDialog.Button4Details != null)
			{
				SaveAllButton.onClick.RemoveAllListeners();
				SaveAllButton.onClick.AddListener(PressButton4);
				SaveAllButtonText.SetText(ThisDialog.Button4Details.ButtonTitle);
				SaveAllButton.gameObject.SetActive(true);
			}
			
			#endregion

			// local events for this dialog
			SearchInput.onValueChanged.AddListener(IncrementSearch);
			// Search listeners are added on each open without removal, so reopening the same
			// instance runs IncrementSearch and CheckForCR once per earlier open.
			SearchInput.onEndEdit.AddListener(CheckForCR);
			
			// its important to set the dialog populated before opening
			PopulateScrollSelect();
			
			// If there is a current setting, automatically search it
			if (!string.IsNullOrEmpty(_CurrentValue))
				PeformSearch(_CurrentValue);

			// due to the coroutines in the dialog, always call this last
			Open();

			// wait a single frame for the dialogs internal coroutines to work then run the following reset
			CS_UtilitiesUI.AutoSelectInput(SearchInput);

			
			// The empty check runs after Open so the dialog opens and then closes behind the
			// information box instead of never showing.
			if (TempList.Count == 0)
			{
				CS_DialogModule.DialogController.DisplayInformationBox("No Difficulty Classes Available", "There are no difficulty classes to select.");
				Close();
			}
		}

		/// <summary>
		/// Buttons fire the caller's action before closing, so the action sees ReturnValue while
		/// the dialog is still up.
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
        
		/// <summary>
		/// This is the standard way to populate the scroll list before use.
		/// Be sure to use MovePanelToItemIndex() if you need the list to start on a tagged index.
		/// Search by item field can be called next if the panel is moved because moving the panel will position render
		/// the item data at that index.
		/// </summary>
		private void PopulateScrollSelect()
		{
			// Load Rules References Source
			TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DifficultyClassTable.ToList();

			// The first open lists the table in its stored order; only IncrementSearch sorts, so
			// the first entry shown may change after the first keystroke.
			var selectIndex = 0;
			ScrollListView.enabled = true;
			// The list view is initialised with the item count before any move, because
			// MovePanelToItemIndex needs items to position.
			ScrollListView.InitListView(TempList.Count,OnGetItemByIndex);
			if(TempList != null && TempList.Count > 0)
			{
				ScrollListView.MovePanelToItemIndex(selectIndex, 0);
				PeformSearch(TempList[0].Name);
			}
			else
			{
				SelectButton.gameObject.SetActive(false);
				ClearDisplay();
			}
		}

		/// <summary>
		/// This is the standard way to manage the list with input controls.
		/// </summary>
		/// <param name="_InputSearch"></param>
		public void IncrementSearch(string _InputSearch)
		{
			// Each keystroke rebuilds TempList from the full table with a case-insensitive
			// substring match; an empty string restores every entry.
			TempList = string.IsNullOrEmpty(_InputSearch)
				? CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DifficultyClassTable.ToList()
				: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DifficultyClassTable.Where(s => s.Name.ContainsIgnoreCase(_InputSearch)).ToList();
			
			// Sorting after filtering keeps index 0 the alphabetically first match, which is the
			// entry auto-selected below.
			TempList.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase));
			ScrollListView.SetListItemCount(TempList.Count, false);
			ScrollListView.RefreshAllShownItem();

			if(TempList != null && TempList.Count > 0)
			{
				ScrollListView.MovePanelToItemIndex(0, 0);
				// Selection goes by name, so with duplicate names Find returns the first and the
				// detail panel cannot show a later duplicate.
				PeformSearch(TempList[0].Name);
			}
			else
			{
				ClearDisplay();
				ReturnValue = null;
			}
		}
		
		/// <summary>
		/// On end of edit, the top match is confirmed; with no matches focus goes back to the
		/// search field so typing can continue.
		/// </summary>
		public void CheckForCR(string _InputSearch)
		{
			if(TempList != null && TempList.Count > 0)

				PeformSearch(TempList[0].Name);

			else
			{
				SearchInput.ActivateInputField();
			}
		}
		
		private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
		{
			// The scroll view may ask for indexes beyond a shrunk TempList between a count change
			// and refresh; returning null skips them.
			if (index < 0 || index >= TempList.Count)
			{
				return null;
			}
			 
			DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrWithIntLookupDataWithInt itemData = TempList[index];
			if (itemData == null)
			{
				return null;
			}
			
			LoopListViewItem2 item = listView.NewListViewItem("ListItem");
			CS_ListItem itemScript = item.GetComponent<CS_ListItem>();
			 
			// Pooled items are reused, so Init runs only once per item instance.
			if (item.IsInitHandlerCalled == false)
			{
				item.IsInitHandlerCalled = true;
				itemScript.Init();
			}

			// The closure captures this row's data, so a click selects by its name even after the
			// list is refiltered.
			UnityAction action = delegate {
				PeformSearch(itemData.Name); };
			
			itemScript.SetItemData(itemData.Name, index, action);
			
			return item;
		}
		#endregion

		#region Utility Functions

		/// <summary>
		/// Returns the index in TempList of the selected entry, or -1 when no name matches exactly.
		/// </summary>
		public int PeformSearch(string _SearchString)
		{
			CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
			PopulateGameSetDisplay();
			ReturnValue = CurrentlySelectedItem;
			return TempList.IndexOf(CurrentlySelectedItem);
		}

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
		
		private void ClearDisplay()
		{
			Name.ClearText();
			Description.ClearText();
			CurrentlySelectedItem = null;
		}
		
		private void PopulateItemDetails()
		{
			Name.SetText(CurrentlySelectedItem.Name);
			// An Integer of zero or less shows only the description, without the experience line.
			if (CurrentlySelectedItem.Integer > 0)
				Description.SetText($"<b>DC Experience: {CurrentlySelectedItem.Integer}</b><br>{CurrentlySelectedItem.Description}");
			else
				Description.SetText(CurrentlySelectedItem.Description);
		}
		
		#endregion
	}
}
