/*
 * Runs the skills editor panel. Skills from the global rules reference data are listed by name in
 * a recycled scroll list, narrowed by a search string, and the selected skill is handed to a
 * detail panel created on first use. The list is never cached: PopulateScrollSelect and
 * IncrementSearch each read SkillStatData again, so changes made to it elsewhere show up on the
 * next call. Both methods then select the first entry through PeformSearch, which sets
 * CurrentlySelectedItem and fills or clears the detail panel. TempList is shared by the scroll
 * callback, the selection lookup and the select-all actions, so a row index is a position in
 * TempList.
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

	public class CS_CompendiumRulesEditorSkills : BC_CompendiumDataPanel
	{
		private enum FilterType
		{
			Name
		}
		#region FIELDS

		//Editor Window
		[HeaderAttribute("Main Fields")]
		[SerializeField]
		private GameObject SpecialRollsPanelPrefab = null;
		/// <summary>
		/// Created from the prefab on the first selection and reused after that.
		/// </summary>
		private CS_SkillsDetailPanel SpecialRollsPanel = null;
		/// <summary>
		/// The skill shown in the detail panel, or null when the last name lookup found nothing.
		/// </summary>
		private DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData CurrentlySelectedItem;

		//Data Fields
		private List<DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData> TempList = null;
		/// <summary>
		/// Toggle state keyed by skill Name, so skills with the same name share one flag.
		/// </summary>
		internal Dictionary<string, bool> ActiveItems;

		//Misc Fields
		internal bool MultiSelect = false;

		FilterType CurrentFilter = FilterType.Name;

		#endregion

		#region EDITOR CONTROL
		protected override void SetWhatToDisplayForPanel()
		{
			EditorTitle.SetText("Skills Editor");
			EditorDescription.SetText("This is where you create, change and remove your skills");
			// FilterType has only Name, so there is nothing to switch to.
			CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
		}

		protected override void ClearDisplay()
		{
			CurrentlySelectedItem = null;
			// Also drops the stored search, so a later RefreshSearch applies no filter.
			CurrentSearch = null;

			SpecialRollsPanel.ClearPanel();
		}
		#endregion

		#region LIST
		internal override void PopulateScrollSelect()
		{
			// Rebuilt from the global data on every call and ordered by Name with the default
			// string comparer. For example, skills Stealth and Athletics are listed as Athletics,
			// Stealth.
			if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData.Count > 0)
				TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData
					.RulesReferencesJSON.SkillStatData.OrderBy(_Order => _Order.Name).ToList();
			else
				TempList = new List<DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData>()
				{
					new DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData()
					{
						// When there are no skills at all, a single placeholder is listed. It is
						// selected below, so the detail panel receives the placeholder entry.
						Abbr = "NOTHING FOUND",
						Name = "NOTHING FOUND"
					}
				};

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
				// back to the first row.
				CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
			}

			if (TempList != null && TempList.Count > 0)
			{
				//Goes to position X
				CompendiumEditorController.ScrollListView.MovePanelToItemIndex(Idx, 0);

				// Selects the first skill so the detail panel is filled as soon as the list opens.
				PeformSearch(TempList[0].Name);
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

			//Populate Temp List from the full skill list by Search Input
			if (string.IsNullOrEmpty(_InputSearch))
			{
				// An empty search shows every skill, or the placeholder when there are none.
				if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData.Count > 0)
					TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData
						.RulesReferencesJSON.SkillStatData.OrderBy(_Order => _Order.Name).ToList();
				else
					TempList = new List<DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData>()
					{
						new DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData()
						{
							Abbr = "NOTHING FOUND",
							Name = "NOTHING FOUND"
						}
					};
			}
			else
			{
				// Filters by ContainsIgnoreCase on Name. For example, "th" keeps both Athletics
				// and Stealth. A search with no match produces the single placeholder, so TempList
				// is never empty after this method.
				if (CS_GlobalData.GlobalDataInstance.RulesReferenceData
					.RulesReferencesJSON.SkillStatData.Count(_Rule => _Rule.Name.ContainsIgnoreCase(_InputSearch)) > 0)
					TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData
						.RulesReferencesJSON.SkillStatData
						.Where(_Rule => _Rule.Name.ContainsIgnoreCase(_InputSearch))
						.OrderBy(_Order => _Order.Name)
						.ToList();
				else
					TempList = new List<DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData>()
					{
						new DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData()
						{
							Abbr = "NOTHING FOUND",
							Name = "NOTHING FOUND"
						}
					};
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
				PeformSearch(TempList[0].Name);
			}
			else
			{
				ClearDisplay();
			}
		}

		internal override int PeformSearch(string _SearchString)
		{
			// This is an exact comparison on Name, and when two skills share a name the first in
			// sorted order wins, even when the second row was clicked.
			CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
			PopulateDataDisplay();

			// Returns -1 when no skill has that name.
			return TempList.IndexOf(CurrentlySelectedItem);
		}

		internal override void RefreshSearch(string _GotoRecord)
		{
			// The target is captured before IncrementSearch, because IncrementSearch selects the
			// first match and would overwrite the current selection. This lets a refresh keep the
			// skill that was being edited, or jump to _GotoRecord when one is given.
			string _SearchString = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Name : _GotoRecord;

			//PerformSearch
			IncrementSearch(CurrentSearch);
			// If the target is not in the filtered list, the selection becomes null and the
			// display is cleared.
			if (!string.IsNullOrEmpty(_SearchString)) PeformSearch(_SearchString);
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
			if (SpecialRollsPanel == null) SpecialRollsPanel = Instantiate(SpecialRollsPanelPrefab, transform).GetComponent<CS_SkillsDetailPanel>();

			// Set on every call so the detail panel can call back into this editor.
			SpecialRollsPanel.MainEditorWindow = this;

			SpecialRollsPanel.gameObject.SetActive(true);
			SpecialRollsPanel.PopulatePanel(CurrentlySelectedItem, true, true, true);
		}
		#endregion

		#region BUTTONS
		internal override void CheckForCR(string _InputSearch)
		{
			// Confirms the search by selecting the first shown skill. When nothing is shown, focus
			// goes back to the search box.
			if (TempList != null && TempList.Count > 0)
			{
				PeformSearch(TempList[0].Name);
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
				// Covers only the skills in TempList, that is, those that pass the current filter.
				// The indexer adds any missing key, and that lets later toggles on these rows be
				// recorded.
				foreach (DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData _Data in TempList)
				{
					ActiveItems[_Data.Name] = false;
				}

				// Redraws the visible rows so their toggles show the new state.
				CompendiumEditorController.ScrollListView.RefreshAllShownItem();
			});
			_ModalDetails.Button3Details = new EventButtonDetails("Select All", () =>
			{
				foreach (DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData _Data in TempList)
				{
					ActiveItems[_Data.Name] = true;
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
			DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData _ItemData = TempList[_Index];
			if (_ItemData == null)
			{
				return null;
			}

			//New Item / Recycle
			LoopListViewItem2 NewItem;
			// The template name selects the row layout, with a toggle when MultiSelect is set. The
			// flag is read on each fetch.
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
				PeformSearch(_ItemData.Name);
			});

			if (MultiSelect)
			{
				UnityAction<bool> _TempUnityActionWithBool = new UnityAction<bool>((x) =>
				{
					PeformSearch(_ItemData.Name);
					// Only names already in ActiveItems are updated. A skill that was never added
					// stays untracked and shows as false.
					if (ActiveItems.ContainsKey(_ItemData.Name)) ActiveItems[_ItemData.Name] = x;
				});
				ItemScript.SetItemData(_ItemData.Name, _Index, _TempUnityAction, _TempUnityActionWithBool, ActiveItems.ContainsKey(_ItemData.Name) ? ActiveItems[_ItemData.Name] : false);
			}
			else ItemScript.SetItemData(_ItemData.Name, _Index, _TempUnityAction);

			return NewItem;
		}
		#endregion
	}
}
