using System;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using SellaTro.Data;
using SellaTro.UI;
using SuperScrollView;
using UnityEngine.Events;

namespace SellaTro
{
	/// <summary>
	/// Same search-and-select flow as the difficulty class dialog, over game sets, with a larger
	/// detail panel including the hidden flag.
	/// </summary>
	public class CS_GameSetDialog : BC_BuilderDialog<DS_GameSetsJSON.DS_GameSetData>
	{
		#region Local Variables

		/// <summary>
		/// Holds the header and up to four button definitions; a null button entry leaves that
		/// button hidden.
		/// </summary>
		private ModalPanelDetails<UnityEngine.Events.UnityAction<DS_GameSetsJSON.DS_GameSetData>> ThisDialog;
		
		[Header("Main Fields")]
		[SerializeField] private CS_TMPThemeable GameSetID = null;
		[SerializeField] private CS_TMPThemeable GameSetName = null;
		[SerializeField] private CS_TMPLinkable GameSetDescription = null;
		[SerializeField] private CS_TMPLinkable GameSetNotes = null;
		[SerializeField] private CS_TMPThemeable GameSetStats = null;
		[SerializeField] private Toggle GameSetHidden = null;
		
		/// <summary>
		/// Set from CurrentlySelectedItem on every search, so a button may pass null when no game
		/// set matched.
		/// </summary>
		private DS_GameSetsJSON.DS_GameSetData ReturnValue;
		#endregion
		
		#region BaseMethodOverrides
		
		/// <summary>
		/// _AllowEditing is unused here. _CurrentValue must equal a game set name exactly, case
		/// included, or the detail panel ends up blank.
		/// </summary>
		public void OpenBuilder(ModalPanelDetails<UnityEngine.Events.UnityAction<DS_GameSetsJSON.DS_GameSetData>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentValue)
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
				// Listeners are replaced, not stacked, so only this opening's caller receives the
				// chosen game set.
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
			// These listeners accumulate across opens of the same instance, so each later open
			// adds another call per search event.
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
			
			// With no game sets the dialog is opened and then closed at once, leaving only the
			// information box.
			if (TempList.Count == 0)
			{
				CS_DialogModule.DialogController.DisplayInformationBox("No Game Sets Available", "There are no game sets to select.");
				Close();
			}
		}

		/// <summary>
		/// The action is invoked before Close so it gets the current ReturnValue.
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
			// Sorts the shared global list in place, so every other reader of GameSetData sees it
			// name-ordered from here on; order matches the search path's sort.
			CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase));
			TempList = CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData.ToList();
			
			var selectIndex = 0;
			ScrollListView.enabled = true;
			// Count must be set before MovePanelToItemIndex, which can only scroll to an existing
			// item.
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
			// Filter is a case-insensitive substring on Name; an empty string brings back all game
			// sets.
			TempList = string.IsNullOrEmpty(_InputSearch)
				? CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData.ToList()
				: CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData.Where(s => s.Name.ContainsIgnoreCase(_InputSearch)).ToList();
			
			TempList.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase));
			// The count change is followed by a refresh so rows still on screen rebind to the new
			// TempList.
			ScrollListView.SetListItemCount(TempList.Count, false);
			ScrollListView.RefreshAllShownItem();

			if(TempList != null && TempList.Count > 0)
			{
				ScrollListView.MovePanelToItemIndex(0, 0);
				// The top sorted match is selected automatically; if names repeat, only the first
				// is ever selected.
				PeformSearch(TempList[0].Name);
			}
			else
			{
				ClearDisplay();
				ReturnValue = null;
			}
		}
		
		/// <summary>
		/// Enter confirms the first match; with nothing listed the input regains focus.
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
			// Guards requests outside the current TempList range after filtering shrinks it.
			if (index < 0 || index >= TempList.Count)
			{
				return null;
			}
			 
			DS_GameSetsJSON.DS_GameSetData itemData = TempList[index];
			if (itemData == null)
			{
				return null;
			}
			
			LoopListViewItem2 item = listView.NewListViewItem("ListItem");
			CS_ListItem itemScript = item.GetComponent<CS_ListItem>();
			 
			if (item.IsInitHandlerCalled == false)
			{
				item.IsInitHandlerCalled = true;
				itemScript.Init();
			}

			// Each row's click selects by its own captured name rather than by index.
			UnityAction action = delegate {
				PeformSearch(itemData.Name); };
			
			itemScript.SetItemData(itemData.Name, index, action);
			
			return item;
		}
		#endregion

		#region Utility Functions

		/// <summary>
		/// Exact, case-sensitive name lookup; returns -1 and clears the panel when not found.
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
			GameSetID.ClearText();
			GameSetName.ClearText();
			GameSetDescription.ClearText();
			GameSetNotes.ClearText();
			GameSetStats.ClearText();
			// Hidden toggle reset to off so a cleared panel doesn't carry over the last game set's
			// flag.
			GameSetHidden.isOn = false;
			
			CurrentlySelectedItem = null;
		}
		
		private void PopulateItemDetails()
		{
			GameSetID.SetText(CurrentlySelectedItem.ID);
			GameSetName.SetText(CurrentlySelectedItem.Name);
			// SubTitle feeds the description field and Description feeds notes.
			GameSetDescription.SetText(CurrentlySelectedItem.SubTitle);
			GameSetNotes.SetText(CurrentlySelectedItem.Description);
			GameSetStats.SetText(CurrentlySelectedItem.Stats);
			GameSetHidden.isOn = CurrentlySelectedItem.HideGameSet;
		}
		
		#endregion
	}
}
