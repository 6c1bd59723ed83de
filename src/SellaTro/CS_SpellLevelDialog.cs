/*
 * Shows a searchable, scrolling list of spell levels from the global rules reference data, with a
 * detail panel for the selected entry, and returns that entry through button callbacks supplied by
 * the caller. OpenBuilder wires up to four buttons and the search field, fills TempList and the
 * list view, and then opens the dialog. Typing filters TempList and selects its first row.
 * Clicking a row or ending an edit also selects by name, through PeformSearch, which keeps
 * CurrentlySelectedItem, the detail fields and ReturnValue in step.
 */
using SellaTro.Data;
using SuperScrollView;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using DS_RulesReferenceBasicNameDescAbbrWithIntLookupData = SellaTro.Data.DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrWithIntLookupData;



namespace SellaTro
{
	public class CS_SpellLevelDialog : BC_BuilderDialog<DS_RulesReferenceBasicNameDescAbbrWithIntLookupData>
	{
		// Controls
		[Header("Main Fields")]
		[SerializeField]
		private CS_TMPThemeable Abbr = null;
		[SerializeField]
		private CS_TMPThemeable Name = null;
		[SerializeField]
		private CS_TMPLinkable Description = null;
		[SerializeField]
		private CS_TMPThemeable LookUp = null;



		//Variables
		private ModalPanelDetails<UnityAction<DS_RulesReferenceBasicNameDescAbbrWithIntLookupData>> ThisDialog;
		/// <summary>
		/// This is the entry handed to whichever button is pressed. It is null when nothing
		/// matched, so button actions must accept null.
		/// </summary>
		private DS_RulesReferenceBasicNameDescAbbrWithIntLookupData ReturnValue;



		public void OpenBuilder(
			ModalPanelDetails<UnityAction<DS_RulesReferenceBasicNameDescAbbrWithIntLookupData>> _DialogDetail,
		  string _Prompt, bool _AllowEditing, string _CurrentValue)
		{
			ThisDialog = _DialogDetail;

			DialogHeader.SetText(ThisDialog.Header);
			PlaceholderText.text = _Prompt;

			AutoCloseAfterSeconds = 0.0f;
			DisplayBeforeAllowClose = 0.0f;
			DialogAlpha = 0.9f;
			ClickToClose = false;

			// All four buttons start hidden. Only those whose details the caller supplied are
			// shown, each bound to the PressButton method that reads the same details.
			CloseButton.gameObject.SetActive(value: false);
			SelectButton.gameObject.SetActive(value: false);
			CancelAllButton.gameObject.SetActive(value: false);
			SaveAllButton.gameObject.SetActive(value: false);

			if (ThisDialog.Button1Details != null)
			{
				// Clearing old listeners first means a click runs only this handler, even if the
				// dialog object was opened before.
				CloseButton.onClick.RemoveAllListeners();
				CloseButton.onClick.AddListener(PressButton1);
				CloseButtonText.SetText(ThisDialog.Button1Details.ButtonTitle);
				CloseButton.gameObject.SetActive(value: true);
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

				SaveAllButton.gameObject.SetActive(value: true);
			}

			SearchInput.onValueChanged.AddListener(IncrementSearch);
			SearchInput.onEndEdit.AddListener(CheckForCR);

			PopulateScrollSelect();

			// A preselected value replaces the first-row selection made by PopulateScrollSelect.
			// If no name matches it exactly, the selection is cleared and ReturnValue becomes
			// null.
			if (!string.IsNullOrEmpty(_CurrentValue))
				PeformSearch(_CurrentValue);

			Open(false);

			// With an empty table the dialog is opened and then closed again after an information
			// box tells the user.
			if (TempList.Count == 0)
			{
				CS_DialogModule.DialogController.DisplayInformationBox("No Spell Levels Available", "There are no spell levels to select.", 0.0f);
				Close();
			}
		}

		private void PressButton1()
		{
			// ReturnValue is passed as it stands, possibly null, and the dialog closes after the
			// action runs.
			ThisDialog.Button1Details.Action(ReturnValue);
			this.Close();
		}

		private void PressButton2()
		{
			ThisDialog.Button2Details.Action(ReturnValue);
			this.Close();
		}

		private void PressButton3()
		{
			ThisDialog.Button3Details.Action(ReturnValue);
			this.Close();
		}

		private void PressButton4()
		{
			ThisDialog.Button4Details.Action(ReturnValue);
			this.Close();
		}

		void PopulateScrollSelect()
		{
			// The initial list keeps the table's own order, while IncrementSearch sorts by name.
			TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpellLevelTable.ToList();

			int IndexToSelect = 0;

			ScrollListView.enabled = true;
			ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

			if (TempList != null && TempList.Count > 0)
			{
				ScrollListView.MovePanelToItemIndex(IndexToSelect, 0);
				PeformSearch(TempList[0].Name);
			}
			else
			{
				SelectButton.gameObject.SetActive(false);
				ClearDisplay();
			}
		}

		public void IncrementSearch(string _InputSearch)
		{
			// An empty query restores the whole table. Otherwise only names matched by
			// ContainsIgnoreCase are kept.
			if (string.IsNullOrEmpty(_InputSearch))
				TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpellLevelTable.ToList();
			else
				TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpellLevelTable.Where(s => s.Name.ContainsIgnoreCase(_InputSearch)).ToList();

			// An ordinal sort compares character codes, so "Zeta" sorts before "alpha" because
			// uppercase letters come first.
			TempList.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.Ordinal));

			// The list view takes the new count and redraws its visible rows, which
			// OnGetItemByIndex builds from the updated TempList.
			ScrollListView.SetListItemCount(TempList.Count, false);
			ScrollListView.RefreshAllShownItem();

			if (TempList != null && TempList.Count > 0)
			{
				ScrollListView.MovePanelToItemIndex(0, 0);
				PeformSearch(TempList[0].Name);
			}
			else
			{
				ClearDisplay();
				// ClearDisplay does not reset ReturnValue, so it is cleared here to stop a button
				// returning an entry that is no longer shown.
				ReturnValue = null;
			}

		}

		/// <summary>
		/// On end of edit, the top match is selected. When nothing matches, focus goes back to the
		/// search field.
		/// </summary>
		public void CheckForCR(string _InputSearch)
		{
			if (TempList != null && TempList.Count > 0)
				PeformSearch(TempList[0].Name);
			else
				SearchInput.ActivateInputField();
		}


		LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
		{
			if (index < 0 || index >= TempList.Count)
				return null;

			var itemData = TempList[index];
			if (itemData == null)
				return null; // if return null, the list will show nothing at this x, y position

			LoopListViewItem2 item = listView.NewListViewItem("ListItem");
			CS_ListItem itemScript = item.GetComponent<CS_ListItem>();

			// Items are reused by the list view, so Init runs only the first time a given item is
			// handed out.
			if (item.IsInitHandlerCalled == false)
			{
				item.IsInitHandlerCalled = true;
				itemScript.Init(false);
			}

			// The click handler captures this row's entry and reselects it by name.
			UnityAction PerformButton = delegate { PeformSearch(itemData.Name); };
			itemScript.SetItemData(itemData.Name, index, PerformButton);

			return item;
		}

		/// <summary>
		/// Selects the first entry whose name equals the string exactly, case included, then shows
		/// it and stores it as ReturnValue. It returns the entry's index in TempList, or -1 when
		/// nothing matches, in which case the fields are blanked and ReturnValue is null.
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
				// In a Unity ScrollRect a vertical normalized position of 1 is the top, so each
				// new selection shows its details from the start.
				DetailScroll.verticalNormalizedPosition = 1;
			}
			else
				ClearDisplay();

			DetailScroll.verticalNormalizedPosition = 1;
		}


		private void ClearDisplay()
		{
			Abbr.ClearText();
			Name.ClearText();
			Description.ClearText();
			LookUp.ClearText();

			// Every path that blanks the fields also drops the selection.
			CurrentlySelectedItem = null;
		}

		private void PopulateItemDetails()
		{
			Abbr.SetText(CurrentlySelectedItem.Abbr);
			Name.SetText(CurrentlySelectedItem.Name);
			Description.SetText(CurrentlySelectedItem.Description);
			// Lookup is an integer, shown as its decimal text.
			LookUp.SetText(CurrentlySelectedItem.Lookup.ToString());
		}

	}
}
