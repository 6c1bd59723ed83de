/*
 * Runs an editor panel for class records in the same way as the background editor, drawing from
 * the global class list data instead. A Name-sorted working list, TempList, feeds a shared
 * recycling scroll list view. The chosen record is shown in a detail panel that is created lazily.
 * Filtering rebuilds TempList and selects the first row, and a placeholder record named "NOTHING
 * FOUND" stands in when there are no matches. In multi-select mode, per-name toggle flags in
 * ActiveItems drive the row checkboxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaTro.Data;
using UnityEngine;
using UnityEngine.Events;
using SuperScrollView;

namespace SellaTro
{
	/// <summary>
	///   Clients can create, update and delete classes using this panel
	/// </summary>
	public class CS_CompendiumDataEditorClasses : BC_CompendiumDataPanel
    { 
		#region Data Members 

		/// <summary>
		///   Gets or sets the currently selected class.
		/// </summary>
		/// <value>
		///   The currently selected class.
		/// </value>
		private DS_ClassesJSON.DS_ClassData CurrentlySelectedItem;
		#endregion

		#region Main Fields
		/// <summary>
		///   The class panel prefab
		/// </summary>
		[Header("Main Fields")]
		[SerializeField]
		private GameObject ClassPanelPrefab = null;

		/// <summary>
		///   The class panel
		/// </summary>
		private CS_ClassDetailPanel ClassPanel = null;

		/// <summary>
		///   The temporary list
		/// </summary>
		private List<DS_ClassesJSON.DS_ClassData> TempList = null;

		/// <summary>
		///   When TRUE items can be selected/deselected from view
		/// </summary>
		internal bool MultiSelect = false;


		/// <summary>
		/// Multi-select flags keyed by class name. A missing key reads as unselected. Keys are
		/// added only by the select-all dialog, and the row toggle updates only keys that exist.
		/// </summary>
		internal Dictionary<String, Boolean> ActiveItems;
		#endregion

		#region Function Fields
		/// <summary>
		///   The type constants
		/// </summary>
		private enum FilterType : int
		{
			/// <summary>
			/// Name is the sole filter type.
			/// </summary>
			Name
		}

		/// <summary>
		///   The current filter
		/// </summary>
		private FilterType CurrentFilter = FilterType.Name;
		#endregion

		#region Main Methods
		/// <summary>
		/// Sets the header texts and hides the filter button, since only name filtering exists.
		/// </summary>
		protected override void SetWhatToDisplayForPanel()
        {
            EditorTitle.SetText("Class Editor");
            EditorDescription.SetText("This is where you create, change and remove your game set classes");
            
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Also clears CurrentSearch, so a later RefreshSearch runs unfiltered. ClassPanel exists
        /// only after PopulateItemDetails has run.
        /// </summary>
        protected override void ClearDisplay()
        {
            CurrentlySelectedItem = null;
            CurrentSearch = null;

            ClassPanel.ClearPanel();
        }

		internal override void PopulateScrollSelect()
        {
            // Takes every class sorted by Name, or a single placeholder row when the data is
            // empty.
            TempList = CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.Count > 0 ? CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.OrderBy(_Order => _Order.Name).ToList() : new List<DS_ClassesJSON.DS_ClassData> { new DS_ClassesJSON.DS_ClassData { Name = "NOTHING FOUND" } };

            int initIndex = 0;

            // The first call initialises the list view with this panel's callback. After that,
            // only the callback and the row count are replaced.
            CompendiumEditorController.ScrollListView.enabled = true;
            if (!ListViewAssigned)
                CompendiumEditorController.ScrollListView.InitListView(TempList.Count, onGetItemByIndexFunction, null);
            else
            {
                CompendiumEditorController.ScrollListView.mOnGetItemByIndex = onGetItemByIndexFunction;
                CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            }

            if (TempList != null && TempList.Count > 0)
            {
                // Shows the top of the list and selects the first class. For example, ["Bard",
                // "Cleric"] selects "Bard".
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(initIndex, 0);
                PeformSearch(TempList[0].Name);
            }
            else
            {
                ClearDisplay();
            }

            ListViewAssigned = true;
        }
        #endregion

		#region Searching
		/// <summary>
		///   Increments the search.
		/// </summary>
		/// <param name="_InputSearch">
		///   The input search.
		/// </param>
		internal override void IncrementSearch(String _InputSearch)
        {
            // Kept so that RefreshSearch can reapply this filter.
            CurrentSearch = _InputSearch;

            if (String.IsNullOrEmpty(_InputSearch))
            {
                TempList = CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.Count > 0 ? CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.OrderBy(_Order => _Order.Name).ToList() : new List<DS_ClassesJSON.DS_ClassData> { new DS_ClassesJSON.DS_ClassData { Name = "NOTHING FOUND" } };
            }
            else
            {
                // Finds substring matches regardless of case. For example, "er" keeps "Cleric" and
                // "Ranger" and drops "Bard". No match leaves only the placeholder.
                if (CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.Count(_Class => _Class.Name.ContainsIgnoreCase(_InputSearch)) > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.Where(_Class => _Class.Name.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Name).ToList();
                else
                    TempList = new List<DS_ClassesJSON.DS_ClassData> { new DS_ClassesJSON.DS_ClassData { Name = "NOTHING FOUND" } };
            }

            // The count is changed before the shown rows are redrawn from the new list.
            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            CompendiumEditorController.ScrollListView.RefreshAllShownItem();

            if (TempList != null && TempList.Count > 0)
            {
                // After each filter change the selection moves to the first row.
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Name);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        ///   Peform a search based on the inputted string
        /// </summary>
        internal override int PeformSearch(String _SearchString)
        {
            // Matches exactly and case-sensitively inside TempList, returning the first hit on
            // duplicates. A miss gives null, clears the panel and returns -1.
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);

            PopulateDataDisplay();

            return TempList.IndexOf(CurrentlySelectedItem);
        }

		/// <summary>
		///   Refreshes the search performed.
		/// </summary>
		internal override void RefreshSearch(String _GotoRecord)
        {
	        // The name is captured before IncrementSearch reselects the first row. With no
	        // _GotoRecord, the current selection is used, if any.
	        var returnRecord = String.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Name : _GotoRecord;

	        IncrementSearch(CurrentSearch);

	        // Restores the saved name after the refilter. If the record is no longer in TempList,
	        // the display is cleared.
	        if (!String.IsNullOrEmpty(returnRecord))
		        PeformSearch(returnRecord);
        }

        /// <summary>
        ///   Populates the data display based on the search.
        /// </summary>
        private void PopulateDataDisplay()
        {
			// With no selection, ClearDisplay runs and also drops CurrentSearch.
			if (CurrentlySelectedItem != null)
	        {
		        PopulateItemDetails();
	        }
			else
				ClearDisplay();
		}

		/// <summary>
		///   Fills the display fields with the data.
		/// </summary>
		private void PopulateItemDetails()
        {
	        // The detail panel is created once under this object and then reused.
	        if (ClassPanel == null)
		        ClassPanel = Instantiate(ClassPanelPrefab, transform).GetComponent<CS_ClassDetailPanel>();

	        // Hands the panel a reference back to this editor on every display.
	        ClassPanel.MainEditorWindow = this;
			ClassPanel.gameObject.SetActive(true);
			ClassPanel.PopulatePanel(CurrentlySelectedItem, true, true, true);		
		}

        /// <summary>
        ///   Checks the input for CR and searches based on value if so
        /// </summary>
        /// <param name="_InputSearch">
        ///   The input search.
        /// </param>
        internal override void CheckForCR(String _InputSearch)
        {
            // The input text is not used; row 0 of TempList is reselected. TempList is null only
            // before the list is first populated.
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else
                CompendiumEditorController.SearchInput.ActivateInputField();
        }

        /// <summary>
        ///   Changes the filter type.
        /// </summary>
        internal override void ChangeFilter()

		{
            // CurrentFilter is initialised to Name and only ever set to Name, so this first branch
            // is the one that runs. Both branches reset the search text.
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

        internal override  void SelectAllItemsInView()
        {
	        // Cancel closes the dialog with no change, while the other two buttons set every
	        // listed row.
	        ModalPanelDetails EnterNameModalPanel = new ModalPanelDetails("", $"Do you want to select or deselect all spells for this level?");
	        EnterNameModalPanel.Button1Details = new EventButtonDetails("Cancel", ()=>
	        {
	        });
	        
	        EnterNameModalPanel.Button2Details = new EventButtonDetails("Deselect All", ()=>
	        {
		        // Writes false for each class in TempList, creating keys where needed. Classes
		        // hidden by the filter are untouched.
		        foreach (DS_ClassesJSON.DS_ClassData ClassData in TempList)
		        {
			        ActiveItems[ClassData.Name] = false;
		        }
		        
		        CompendiumEditorController.ScrollListView.RefreshAllShownItem();
	        });
	        
	        EnterNameModalPanel.Button3Details = new EventButtonDetails("Select All", ()=>
	        {
		        // Writes true for each listed class, then redraws the shown rows.
		        foreach (DS_ClassesJSON.DS_ClassData ClassData in TempList)
		        {
			        ActiveItems[ClassData.Name] = true;
		        }
		        CompendiumEditorController.ScrollListView.RefreshAllShownItem();
	        });
	        
	        CS_DialogModule.DialogController.AskQuestion(EnterNameModalPanel, true);
        }
        #endregion

        #region List View
        protected override LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index)
        {
            // Indexes outside TempList produce no row.
            if (_Index < 0 || _Index >= TempList.Count) return null;

            DS_ClassesJSON.DS_ClassData _ItemData = TempList[_Index];
            if (_ItemData == null) return null;

            LoopListViewItem2 ListItem = null;

            // Picks the toggle row prefab only in multi-select mode.
            if (MultiSelect)
                ListItem = _ListView.NewListViewItem("ListItemWithBool");
            else
                ListItem = _ListView.NewListViewItem("ListItem");

            CS_ListItem LI_ListItem = ListItem.GetComponent<CS_ListItem>();
            // Init runs once per pooled item, because recycled items keep IsInitHandlerCalled set.
            if (ListItem.IsInitHandlerCalled == false)
            {
                ListItem.IsInitHandlerCalled = true;
                LI_ListItem.Init(false);
            }

            // Selecting a row looks up its class by the name captured at bind time.
            UnityAction ShowItemAction = () =>
            {
                PeformSearch(_ItemData.Name);
            };

            if (MultiSelect)
            {
                // Selects the class, then records the toggle only for names that already have a
                // key.
                UnityAction<Boolean> ActiveItemAction = (Boolean _Active) =>
                {
                    PeformSearch(_ItemData.Name);

                    if (ActiveItems.ContainsKey(_ItemData.Name))
                        ActiveItems[_ItemData.Name] = _Active;
                };

                // Shows the stored flag, or false when the name has no entry.
                LI_ListItem.SetItemData(_ItemData.Name, _Index, ShowItemAction, ActiveItemAction, ActiveItems.ContainsKey(_ItemData.Name) ? ActiveItems[_ItemData.Name] : false);
            }
            else
                LI_ListItem.SetItemData(_ItemData.Name, _Index, ShowItemAction);

            return ListItem;
        }
        #endregion
    }
}
