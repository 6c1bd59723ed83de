/*
 * Runs the game set settings editor panel. A fixed list of four named setting sections is shown in
 * a recycled scroll list and can be narrowed by a search string. The chosen section is handed to a
 * detail panel that is created on first use. PopulateScrollSelect builds the list and selects its
 * first entry, IncrementSearch rebuilds TempList from OriginalList and selects the first match,
 * and PeformSearch sets CurrentlySelectedItem and then fills or clears the detail panel. TempList
 * is the shared state that the scroll callback, the selection lookup and the select-all actions
 * all read, so list indexes are positions in TempList.
 */
namespace SellaTro
{
	using Data;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.Events;
	using SuperScrollView;
	using System.Collections.Generic;
	using static CS_GeneralExtensions;
	using static CS_DialogModule;

	public class CS_CompendiumRulesEditorGameSetSettings : BC_CompendiumDataPanel
	{
		private enum FilterType
		{
			Name
		}
		#region FIELDS

		//Editor Window
		[HeaderAttribute("Main Fields")]
		[SerializeField]
		private GameObject GameSetSettingsPanelPrefab = null;
		/// <summary>
		/// Created from the prefab on the first selection and reused after that.
		/// </summary>
		private CS_GameSetSettingsDetailPanel GameSetSettingsPanel = null;
		/// <summary>
		/// The entry shown in the detail panel, or null when the last lookup found no entry with
		/// the requested text.
		/// </summary>
		private DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData CurrentlySelectedItem;

		//Data Fields
		private List<DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData> OriginalList = null;
		/// <summary>
		/// The entries currently shown, in display order. After any search it holds at least one
		/// entry, because a search with no match produces a single placeholder.
		/// </summary>
		private List<DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData> TempList = null;
		/// <summary>
		/// Multi-select toggle state keyed by the entry's Detail text, so entries with the same
		/// text share one flag.
		/// </summary>
		internal Dictionary<string, bool> ActiveItems;

		//Misc Fields
		internal bool MultiSelect = false;

		FilterType CurrentFilter = FilterType.Name;

		#endregion

		#region EDITOR CONTROL
		protected override void SetWhatToDisplayForPanel()
		{
			EditorTitle.SetText("Game Set Settings Editor");
			EditorDescription.SetText("This is where you modify your Game Set Settings");
			// FilterType has only Name, so there is nothing to switch to.
			CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
		}

		protected override void ClearDisplay()
		{
			// Also drops the stored search, so a later RefreshSearch applies no filter.
			CurrentlySelectedItem = null;
			CurrentSearch = null;

			GameSetSettingsPanel.ClearPanel();
		}
		#endregion

		#region LIST
		internal override void PopulateScrollSelect()
		{
			// The section list is built here in code, not read from data, and the IDs 1 to 4 set
			// the display order.
			OriginalList = new List<DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData>() {
				new DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData(1, "Main Settings"),
				new DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData(2, "Titles and Headings"),
				new DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData(3, "Button Text"),
				new DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData(4, "Main Text"),
			};

			TempList = OriginalList.OrderBy(_Order => _Order.ID).ToList();

			int Idx = 0;

			CompendiumEditorController.ScrollListView.enabled = true;

			// The list view is initialized once. Later calls only rebind the item callback and set
			// the new count.
			if (!ListViewAssigned)
			{
				CompendiumEditorController.ScrollListView.InitListView(TempList.Count, onGetItemByIndexFunction);
			}
			else
			{
				CompendiumEditorController.ScrollListView.mOnGetItemByIndex = onGetItemByIndexFunction;
				// Passing false keeps the current scroll position, and the move below then scrolls
				// back to the first item.
				CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
			}


			if (TempList != null && TempList.Count > 0)
			{
				//Goes to position X
				CompendiumEditorController.ScrollListView.MovePanelToItemIndex(Idx, 0);

				// Selects the first entry (ID 1 here), so the detail panel is filled as soon as
				// the list opens.
				PeformSearch(TempList[0].Detail);
			}
			else
			{
				ClearDisplay();
			}

			ListViewAssigned = true;
		}

		internal override void IncrementSearch(string _InputSearch)
		{
			CurrentSearch = _InputSearch;

			//Populate Temp List from the full list by Search Input
			if(string.IsNullOrEmpty(_InputSearch)) TempList = OriginalList.OrderBy(_Order => _Order.ID).ToList();
			else
			{
				// Matching uses ContainsIgnoreCase on Detail. For example, "Main" keeps IDs 1 and
				// 4, giving Main Settings then Main Text. With no match, a single ID 0 placeholder
				// is listed, and because it is selected below, the detail panel receives that
				// placeholder entry.
				if(OriginalList.Count(_Rule => _Rule.Detail.ContainsIgnoreCase(_InputSearch)) > 0) TempList = OriginalList.Where(_Rule => _Rule.Detail.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.ID).ToList();
				else TempList = new List<DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData>() { new DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData(0, "NOTHING FOUND") };
			}

			//Update amount of items to show in the scrolling list
			CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);

			//Refresh All items to reset each item script themself
			CompendiumEditorController.ScrollListView.RefreshAllShownItem();

			//Post Search Information
			if (TempList != null && TempList.Count > 0)
			{
				//Goes to position X
				CompendiumEditorController.ScrollListView.MovePanelToItemIndex(0, 0);

				//Post Search Action
				PeformSearch(TempList[0].Detail);
			}
			else
			{
				ClearDisplay();
			}
		}

		internal override int PeformSearch(string _SearchString)
		{
			// This is an exact, case-sensitive comparison on Detail, and when two entries share
			// the same text the first one wins.
			CurrentlySelectedItem = TempList.Find(x => x.Detail == _SearchString);
			PopulateDataDisplay();

			// Returns -1 when no entry has that text.
			return TempList.IndexOf(CurrentlySelectedItem);
		}

		internal override void RefreshSearch(string _GotoRecord)
		{
			// The target is captured before IncrementSearch, because IncrementSearch selects the
			// first match and would overwrite the current selection. For example, with the filter
			// "Main" and Main Text selected, a refresh reselects Main Text instead of Main
			// Settings.
			string _SearchString = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Detail : _GotoRecord;

			//PerformSearch
			IncrementSearch(CurrentSearch);
			// If the target is not in the filtered list, the selection becomes null and the
			// display is cleared.
			if(!string.IsNullOrEmpty(_SearchString)) PeformSearch(_SearchString);
		}
		#endregion

		#region DATA
		private void PopulateDataDisplay()
		{
			if (CurrentlySelectedItem != null)
			{
				PopulateItemDetails();
			}
			else
			{
				ClearDisplay();
			}
		}

		private void PopulateItemDetails()
		{
			//Instantiate Panel if needed
			if(GameSetSettingsPanel == null) GameSetSettingsPanel = Instantiate(GameSetSettingsPanelPrefab, transform).GetComponent<CS_GameSetSettingsDetailPanel>();

			// Set on every call so the detail panel can call back into this editor.
			GameSetSettingsPanel.MainEditorWindow = this;

			GameSetSettingsPanel.gameObject.SetActive(true);
			GameSetSettingsPanel.PopulatePanel(CurrentlySelectedItem, true, true, false);
		}
		#endregion

		#region BUTTONS
		internal override void CheckForCR(string _InputSearch)
		{
			// Confirms the search by selecting the first shown entry. When nothing is shown, focus
			// goes back to the search box.
			if (TempList != null && TempList.Count > 0)
			{
				PeformSearch(TempList[0].Detail);
			}
			else
			{
				CompendiumEditorController.SearchInput.ActivateInputField();
			}
		}

		internal override void ChangeFilter()
		{
			// CurrentFilter stays Name here, so this clears the search text and replaces the
			// placeholder prompt.
			if (CurrentFilter == FilterType.Name)
			{
				CompendiumEditorController.SearchInput.text = "";
				CompendiumEditorController.SearchPlaceholderText.text = "Filter by CR...";
			}
			else
			{
				CurrentFilter = FilterType.Name;

				CompendiumEditorController.SearchInput.text = "";
				CompendiumEditorController.SearchPlaceholderText.text = "Filter by name...";
			}
		}

		internal override void SelectAllItemsInView()
		{
			ModalPanelDetails _ModalDetails = new ModalPanelDetails("", "Do you want to select or deselect all spells for this level?");
			_ModalDetails.Button1Details = new EventButtonDetails("Cancel", () => { /* NOTHING HAPPENS */ });
			_ModalDetails.Button2Details = new EventButtonDetails("Deselect All", () =>
			{
				// Covers only the entries in TempList, that is, those that pass the current
				// filter. The indexer adds any key not yet present, and that lets later toggles on
				// these rows be recorded.
				foreach (DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData _Data in TempList)
				{
					ActiveItems[_Data.Detail] = false;
				}

				// Redraws the visible rows so their toggles show the new state.
				CompendiumEditorController.ScrollListView.RefreshAllShownItem();
			});
			_ModalDetails.Button3Details = new EventButtonDetails("Select All", () =>
			{
				foreach (DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData _Data in TempList)
				{
					ActiveItems[_Data.Detail] = true;
				}

				CompendiumEditorController.ScrollListView.RefreshAllShownItem();
			});

			DialogController.AskQuestion(_ModalDetails);
		}
		#endregion

		#region LIST ITEM HANDLER
		protected override LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index)
		{
			// The scroll view can ask for indexes outside the list, and returning null tells it
			// there is no row there.
			if (_Index < 0 || _Index >= TempList.Count)
			{
				return null;
			}

			//Get Item By Index - Return if null
			DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData _ItemData = TempList[_Index];
			if (_ItemData == null)
			{
				return null;
			}

			//New Item / Recycle
			LoopListViewItem2 NewItem;
			// The template name selects the row layout. MultiSelect is read on each fetch, so rows
			// fetched after it changes use the new layout.
			if (MultiSelect) NewItem = _ListView.NewListViewItem("ListItemWithBool");
			else NewItem = _ListView.NewListViewItem("ListItem");
			CS_ListItem ItemScript = NewItem.GetComponent<CS_ListItem>();

			// Rows are pooled and recycled, so Init runs only once for each row object.
			if (NewItem.IsInitHandlerCalled == false)
			{
				NewItem.IsInitHandlerCalled = true;
				ItemScript.Init();
			}

			//Actions for this item - Used for assignments to buttons
			UnityAction _TempUnityAction = new UnityAction(() =>
			{
				PeformSearch(_ItemData.Detail);
			});

			if (MultiSelect)
			{
				UnityAction<bool> _TempUnityActionWithBool = new UnityAction<bool>((x) =>
				{
					PeformSearch(_ItemData.Detail);
					// Only keys already in ActiveItems are updated. An entry that was never added
					// stays untracked and shows as false.
					if (ActiveItems.ContainsKey(_ItemData.Detail)) ActiveItems[_ItemData.Detail] = x;
				});
				ItemScript.SetItemData(_ItemData.Detail, _Index, _TempUnityAction, _TempUnityActionWithBool, ActiveItems.ContainsKey(_ItemData.Detail) ? ActiveItems[_ItemData.Detail] : false);
			}
			else ItemScript.SetItemData(_ItemData.Detail, _Index, _TempUnityAction);

			return NewItem;
		}
		#endregion
	}
}
