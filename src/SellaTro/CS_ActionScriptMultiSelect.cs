/*
 * Picker dialog over the global action script list, optionally narrowed to one script type.
 * OpenBuilder sets the mode and filter that every list is built on, so it must run first. TempList
 * holds the scripts now shown, sorted by name and narrowed by the search box, and PeformSearch
 * makes one of them CurrentlySelectedItem and shows its fields. In multi-select mode ActiveItems
 * keeps each name's checkbox state. Whichever configured button is pressed, BuildReturnValue turns
 * the selection into a list, hands it to that button's action and closes the dialog.
 */
using System.Collections.Generic;
using System.Linq;
using SellaTro.Data;
using SellaTro.UI;
using SuperScrollView;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    /// <summary>
    /// Picker over the global action script list, keyed by Name. A type filter other than None lists only the scripts of that type.
    /// </summary>
    public class CS_ActionScriptMultiSelect : BC_BuilderDialog<DS_ActionScriptsJSON.DS_ActionScriptsData>
	{
		private ModalPanelDetails<UnityAction<List<DS_ActionScriptsJSON.DS_ActionScriptsData>>> ThisDialog;
		private List<DS_ActionScriptsJSON.DS_ActionScriptsData> ReturnList;
		private List<string> OriginalList;
		/// <summary>
		/// Name to checked state, built only in multi-select mode; single-select never creates or
		/// reads it.
		/// </summary>
		private Dictionary<string, bool> ActiveItems;

		private bool MultiSelect = false;
		private CS_GlobalCollections.ENUM_ActionScriptType ActionScriptFilter = CS_GlobalCollections.ENUM_ActionScriptType.None;

		[SerializeField]
		private GameObject ScrollListViewItemPrefabNoBool = null;

		[Header("Main Fields")]
		[SerializeField]
		private CS_TMPThemeable FieldName = null;
		[SerializeField]
		private CS_TMPLinkable FieldDescription = null;
		[SerializeField]
		private CS_TMPThemeable FieldActionScript = null;

		public void OpenBuilder(ModalPanelDetails<UnityAction<List<DS_ActionScriptsJSON.DS_ActionScriptsData>>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect, CS_GlobalCollections.ENUM_ActionScriptType _ActionScriptFilter)
		{
			ThisDialog = _DialogDetail;
			OriginalList = _CurrentList;
			MultiSelect = _MultiSelect;
			ActionScriptFilter = _ActionScriptFilter;

			// Single-select uses the item prefab without a checkbox.
			if (!MultiSelect) ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;

			DialogHeader.SetText(ThisDialog.Header);
			PlaceholderText.text = _Prompt;
			AutoCloseAfterSeconds = 0;
			DisplayBeforeAllowClose = 0;
			DialogAlpha = 0.9f;
			ClickToClose = false;
			CloseButton.gameObject.SetActive(false);
			SelectButton.gameObject.SetActive(false);
			CancelAllButton.gameObject.SetActive(false);
			SaveAllButton.gameObject.SetActive(false);

			// Each of the four buttons is shown only when its details are set; old listeners are
			// cleared first so the button runs just this action.
			if (ThisDialog.Button1Details != null)
			{
				CloseButton.onClick.RemoveAllListeners();
				CloseButton.onClick.AddListener(() => PressButton(ThisDialog.Button1Details));
				CloseButtonText.SetText(ThisDialog.Button1Details.ButtonTitle);
				CloseButton.gameObject.SetActive(true);
			}
			if (ThisDialog.Button2Details != null)
			{
				SelectButton.onClick.RemoveAllListeners();
				SelectButton.onClick.AddListener(() => PressButton(ThisDialog.Button2Details));
				SelectButtonText.SetText(ThisDialog.Button2Details.ButtonTitle);
				SelectButton.gameObject.SetActive(true);
			}
			if (ThisDialog.Button3Details != null)
			{
				CancelAllButton.onClick.RemoveAllListeners();
				CancelAllButton.onClick.AddListener(() => PressButton(ThisDialog.Button3Details));
				CancelAllButtonText.SetText(ThisDialog.Button3Details.ButtonTitle);
				CancelAllButton.gameObject.SetActive(true);
			}
			if (ThisDialog.Button4Details != null)
			{
				SaveAllButton.onClick.RemoveAllListeners();
				SaveAllButton.onClick.AddListener(() => PressButton(ThisDialog.Button4Details));
				SaveAllButtonText.SetText(ThisDialog.Button4Details.ButtonTitle);
				SaveAllButton.gameObject.SetActive(true);
			}

			SearchInput.onValueChanged.AddListener(IncrementSearch);
			SearchInput.onEndEdit.AddListener(CheckForCR);

			// Order matters: ActiveItems must exist before rows with checkboxes are drawn, and the
			// first script highlighted by PopulateScrollSelect is then replaced by
			// _CurrentlySelected, or cleared if no script has that name.
			InitSelecteditems(OriginalList);
			PopulateScrollSelect();
			if (!string.IsNullOrEmpty(_CurrentlySelected)) PeformSearch(_CurrentlySelected);

			Open(false);

			CS_UtilitiesUI.AutoSelectInput(SearchInput);

			// With nothing to offer, a notice is shown and the dialog closes without calling any
			// button action.
			if (TempList.Count == 0)
			{
				CS_DialogModule.DialogController.DisplayInformationBox("No Action Scripts Available", "There are no action scripts to select.", 0f);
				Close();
			}
		}

		private void PressButton(EventButtonDetails<UnityAction<List<DS_ActionScriptsJSON.DS_ActionScriptsData>>> _ButtonDetails)
		{
			// Every button, whatever its title, receives the built list before the dialog closes.
			BuildReturnValue();
			_ButtonDetails.Action.Invoke(ReturnList);
			Close();
		}

		/// <summary>
		/// The scripts this dialog offers: all of them, or those of the filter type.
		/// </summary>
		private IEnumerable<DS_ActionScriptsJSON.DS_ActionScriptsData> AvailableScripts()
		{
			// Evaluated anew on each call, so every list reflects the global data at that moment.
			return CS_GlobalData.GlobalDataInstance.ActionScriptsData.ActionScriptsJSON.ActionScriptsData.Where(x => ActionScriptFilter == CS_GlobalCollections.ENUM_ActionScriptType.None || x.ASType == ActionScriptFilter);
		}

		private void InitSelecteditems(List<string> _CurrentList)
		{
			if (!MultiSelect) return;

			ActiveItems = new Dictionary<string, bool>();
			// Every offered script starts unchecked; scripts sharing a name share one entry.
			foreach (DS_ActionScriptsJSON.DS_ActionScriptsData _Script in AvailableScripts()) ActiveItems[_Script.Name] = false;

			// Pre-selected names that are not among the offered scripts are ignored.
			if (_CurrentList != null)
				foreach (string _Name in _CurrentList)
					if (ActiveItems.ContainsKey(_Name)) ActiveItems[_Name] = true;
		}

		/// <summary>
		/// Multi-select results follow the global data order; single-select returns the highlighted script.
		/// </summary>
		private void BuildReturnValue()
		{
			// Example: scripts A, B and C in the global data with C and A checked give [A, C],
			// regardless of the order they were ticked or shown.
			ReturnList = MultiSelect
				? AvailableScripts().Where(x => ActiveItems.ContainsKey(x.Name) && ActiveItems[x.Name]).ToList()
				: new List<DS_ActionScriptsJSON.DS_ActionScriptsData>();

			// Single-select gives an empty list when nothing is highlighted.
			if (!MultiSelect && CurrentlySelectedItem != null) ReturnList.Add(CurrentlySelectedItem);
		}

		private void PopulateScrollSelect()
		{
			TempList = AvailableScripts().OrderBy(_Order => _Order.Name).ToList();

			ScrollListView.enabled = true;
			ScrollListView.InitListView(TempList.Count, OnGetItemByIndex, null);
			if (TempList.Count > 0)
			{
				ScrollListView.MovePanelToItemIndex(0, 0);
				// The first script by name is highlighted at the start.
				PeformSearch(TempList[0].Name);
			}
			else
			{
				// With nothing listed, the select button is hidden and the detail fields are
				// cleared.
				SelectButton.gameObject.SetActive(false);
				ClearDisplay();
			}
		}

		/// <summary>
		/// Case-insensitive substring filter on the name; the first match is selected after each keystroke.
		/// </summary>
		public void IncrementSearch(string _InputSearch)
		{
			// Example: typing "heal" keeps "Minor Heal" and "HEALING", sorted by name; an empty
			// box lists all offered scripts again.
			TempList = AvailableScripts().Where(x => string.IsNullOrEmpty(_InputSearch) || x.Name.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Name).ToList();

			// Reuses the list view set up in PopulateScrollSelect, changing only its item count,
			// then redraws the rows shown.
			ScrollListView.SetListItemCount(TempList.Count, false);
			ScrollListView.RefreshAllShownItem();

			if (TempList.Count > 0)
			{
				ScrollListView.MovePanelToItemIndex(0, 0);
				PeformSearch(TempList[0].Name);
			}
			else ClearDisplay();
		}

		public void CheckForCR(string _InputSearch)
		{
			// When editing ends, the first match is picked again; with no match, focus returns to
			// the search box.
			if (TempList != null && TempList.Count > 0) PeformSearch(TempList[0].Name);
			else SearchInput.ActivateInputField();
		}

		LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
		{
			// Out-of-range indexes and null entries yield no row.
			if (index < 0 || index >= TempList.Count) return null;

			DS_ActionScriptsJSON.DS_ActionScriptsData itemData = TempList[index];
			if (itemData == null) return null;

			LoopListViewItem2 item = listView.NewListViewItem(MultiSelect ? "ListItemWithBool" : "ListItem");

			CS_ListItem itemScript = item.GetComponent<CS_ListItem>();
			// A pooled item is initialised only the first time it is handed out.
			if (item.IsInitHandlerCalled == false)
			{
				item.IsInitHandlerCalled = true;
				itemScript.Init(false);
			}

			// The row captures its script, so a click highlights that script by name even after
			// TempList changes.
			UnityAction action = () => { PeformSearch(itemData.Name); };

			if (MultiSelect)
			{
				// Ticking a box also highlights its row; the state is stored by name, so it
				// survives search filtering and row reuse.
				UnityAction<bool> BoolAction = (x) =>
				{
					PeformSearch(itemData.Name);
					if (ActiveItems.ContainsKey(itemData.Name)) ActiveItems[itemData.Name] = x;
				};
				itemScript.SetItemData(itemData.Name, index, action, BoolAction, ActiveItems.ContainsKey(itemData.Name) && ActiveItems[itemData.Name]);
			}
			else itemScript.SetItemData(itemData.Name, index, action);

			return item;
		}

		/// <summary>
		/// Exact, case-sensitive name match picks the first script with that name; returns its
		/// position in TempList, or -1 with the details cleared when none matches.
		/// </summary>
		public int PeformSearch(string _SearchString)
		{
			CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
			if (CurrentlySelectedItem != null) PopulateItemDetails();
			else ClearDisplay();
			// The details scroll back to the top on every selection.
			DetailScroll.verticalNormalizedPosition = 1;

			return TempList.IndexOf(CurrentlySelectedItem);
		}

		private void ClearDisplay()
		{
			FieldName.ClearText();
			FieldDescription.ClearText();
			FieldActionScript.ClearText();

			// Clearing also drops the selection, so single-select then returns an empty list.
			CurrentlySelectedItem = null;
		}

		private void PopulateItemDetails()
		{
			FieldName.SetText(CurrentlySelectedItem.Name);
			FieldDescription.SetText(CurrentlySelectedItem.Description);
			FieldActionScript.SetText(CurrentlySelectedItem.ActionScript);
		}
	}
}
