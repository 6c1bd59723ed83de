/*
 * Runs an editor panel for background records. It keeps a working list, TempList, that is drawn
 * from the global backgrounds data and sorted by Name, and feeds it to a recycling scroll list
 * view. The selected record is shown in a detail panel that is created on first use.
 * PopulateScrollSelect sets up or rebinds the list view and selects the first row. IncrementSearch
 * rebuilds TempList from a case-insensitive name filter and again selects the first row, while
 * PeformSearch turns a name into the current selection and redraws the detail panel. When nothing
 * matches, TempList holds a single placeholder record named "NOTHING FOUND", so the list shows one
 * row instead of none.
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
	///   Clients can create, update and delete backgrounds using this panel
	/// </summary>
	public class CS_CompendiumDataEditorBackgrounds : BC_CompendiumDataPanel
    { 
		#region Data Members 

		/// <summary>
		///   Gets or sets the currently selected background.
		/// </summary>
		/// <value>
		///   The currently selected background.
		/// </value>
		private DS_BackgroundsJSON.DS_BackgroundData CurrentlySelectedItem;
		#endregion

		#region Main Fields
		/// <summary>
		///   The background panel prefab
		/// </summary>
		[Header("Main Fields")]
		[SerializeField]
		private GameObject BackgroundPanelPrefab = null;

		/// <summary>
		///   The background panel
		/// </summary>
		private CS_BackgroundDetailPanel BackgroundPanel = null;

		/// <summary>
		///   The temporary list
		/// </summary>
		private List<DS_BackgroundsJSON.DS_BackgroundData> TempList = null;

		/// <summary>
		///   When TRUE items can be selected/deselected from view
		/// </summary>
		internal bool MultiSelect = false;
		#endregion

		/// <summary>
		/// Toggle state for multi-select rows, keyed by record name, so records with the same name
		/// share one flag. Rows read a missing key as off. The row toggle only updates keys that
		/// already exist, while the select-all dialog adds a key for every row in TempList.
		/// </summary>
		internal Dictionary<String, Boolean> ActiveItems;		
		#region Function Fields
		/// <summary>
		///   The type constants
		/// </summary>
		private enum FilterType : int
		{
			/// <summary>
			/// Name is the only member, and it matches the case-insensitive name filter used in
			/// IncrementSearch.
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
		/// Sets the shared header texts and hides the filter-change button, because FilterType
		/// offers only Name.
		/// </summary>
		protected override void SetWhatToDisplayForPanel()
        {
            EditorTitle.SetText("Background Editor");
            EditorDescription.SetText("This is where you create, change and remove your game set backgrounds");
            
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Clears both the selection and the stored search text, so a later RefreshSearch reruns
        /// with no filter. BackgroundPanel is only created in PopulateItemDetails.
        /// </summary>
        protected override void ClearDisplay()
        {
            CurrentlySelectedItem = null;
            CurrentSearch = null;

            BackgroundPanel.ClearPanel();
        }

		internal override void PopulateScrollSelect()
        {
            // Builds a Name-sorted copy of all backgrounds. With zero records it builds a one-row
            // list holding the placeholder, which PeformSearch can still find by name and show.
            TempList = CS_GlobalData.GlobalDataInstance.BackgroundsData.BackgroundsJSON.BackgroundData.Count > 0 ? CS_GlobalData.GlobalDataInstance.BackgroundsData.BackgroundsJSON.BackgroundData.OrderBy(_Order => _Order.Name).ToList() : new List<DS_BackgroundsJSON.DS_BackgroundData> { new DS_BackgroundsJSON.DS_BackgroundData { Name = "NOTHING FOUND" } };

            int initIndex = 0;

            // On the first call InitListView registers the row callback. Later calls only swap in
            // this panel's callback and reset the row count instead of initialising again.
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
                // Scrolls to the top and selects row 0 by name. For example, sorted ["Acolyte",
                // "Sage"] selects "Acolyte".
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(initIndex, 0);
                PeformSearch(TempList[0].Name);
            }
            else
            {
                ClearDisplay();
            }

            // Set after the first pass so that every later call takes the rebind branch.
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
            // Stored so that RefreshSearch can rerun the same filter later.
            CurrentSearch = _InputSearch;

            if (String.IsNullOrEmpty(_InputSearch))
            {
                TempList = CS_GlobalData.GlobalDataInstance.BackgroundsData.BackgroundsJSON.BackgroundData.Count > 0 ? CS_GlobalData.GlobalDataInstance.BackgroundsData.BackgroundsJSON.BackgroundData.OrderBy(_Order => _Order.Name).ToList() : new List<DS_BackgroundsJSON.DS_BackgroundData> { new DS_BackgroundsJSON.DS_BackgroundData { Name = "NOTHING FOUND" } };
            }
            else
            {
                // Counts the matches first; zero matches gives the placeholder row. For example,
                // "sa" matches "Sage" and "Sailor" but not "Acolyte".
                if (CS_GlobalData.GlobalDataInstance.BackgroundsData.BackgroundsJSON.BackgroundData.Count(_Background => _Background.Name.ContainsIgnoreCase(_InputSearch)) > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.BackgroundsData.BackgroundsJSON.BackgroundData.Where(_Background => _Background.Name.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Name).ToList();
                else
                    TempList = new List<DS_BackgroundsJSON.DS_BackgroundData> { new DS_BackgroundsJSON.DS_BackgroundData { Name = "NOTHING FOUND" } };
            }

            // The row count is updated before RefreshAllShownItem, so the redraw calls
            // OnGetItemByIndex against the new TempList.
            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            CompendiumEditorController.ScrollListView.RefreshAllShownItem();

            if (TempList != null && TempList.Count > 0)
            {
                // Every filter change moves the selection to the first matching row.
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
            // Uses an exact, case-sensitive match within TempList only, and the first match wins
            // if names repeat. A name outside the current filter gives null, which clears the
            // display, and IndexOf then returns -1.
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);

            PopulateDataDisplay();

            return TempList.IndexOf(CurrentlySelectedItem);
        }

		/// <summary>
		///   Refreshes the search performed.
		/// </summary>
		internal override void RefreshSearch(String _GotoRecord)
        {
	        // The name is captured before IncrementSearch, because IncrementSearch reselects the
	        // first row. With no _GotoRecord, this reads the current selection's Name, if a
	        // selection exists.
	        var returnRecord = String.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Name : _GotoRecord;

	        IncrementSearch(CurrentSearch);

	        // Reselects the saved name. If that record has been filtered out or renamed, Find
	        // returns null and the display is cleared.
	        if (!String.IsNullOrEmpty(returnRecord))
		        PeformSearch(returnRecord);
        }

        /// <summary>
        ///   Populates the data display based on the search.
        /// </summary>
        private void PopulateDataDisplay()
        {
			// A null selection goes to ClearDisplay, which also resets CurrentSearch.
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
	        // The detail panel is instantiated under this object on the first display and reused
	        // after that.
	        if (BackgroundPanel == null)
		        BackgroundPanel = Instantiate(BackgroundPanelPrefab, transform).GetComponent<CS_BackgroundDetailPanel>();

	        // Gives the detail panel a reference to this editor each time it is shown.
	        BackgroundPanel.MainEditorWindow = this;
			BackgroundPanel.gameObject.SetActive(true);
			BackgroundPanel.PopulatePanel(CurrentlySelectedItem, true, true, true);		
		}

        /// <summary>
        ///   Checks the input for CR and searches based on value if so
        /// </summary>
        /// <param name="_InputSearch">
        ///   The input search.
        /// </param>
        internal override void CheckForCR(String _InputSearch)
        {
            // Ignores the passed text and reselects row 0 of TempList. TempList is only null
            // before it is first built, and every assignment leaves it non-empty.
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
            // Both branches empty the search box. CurrentFilter starts as Name and is only ever
            // assigned Name, so the first branch sets the placeholder text.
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
	        // Shows a three-button dialog in which Cancel does nothing.
	        ModalPanelDetails EnterNameModalPanel = new ModalPanelDetails("", $"Do you want to select or deselect all spells for this level?");
	        EnterNameModalPanel.Button1Details = new EventButtonDetails("Cancel", ()=>
	        {
	        });
	        
	        EnterNameModalPanel.Button2Details = new EventButtonDetails("Deselect All", ()=>
	        {
		        // Sets false for every row currently in TempList, adding keys through the indexer.
		        // Rows outside the current filter keep their earlier state. The list is then
		        // redrawn so the toggles update.
		        foreach (DS_BackgroundsJSON.DS_BackgroundData BackgroundData in TempList)
		        {
			        ActiveItems[BackgroundData.Name] = false;
		        }
		        
		        CompendiumEditorController.ScrollListView.RefreshAllShownItem();
	        });
	        
	        EnterNameModalPanel.Button3Details = new EventButtonDetails("Select All", ()=>
	        {
		        // Same as the deselect button, but sets every row in TempList to true.
		        foreach (DS_BackgroundsJSON.DS_BackgroundData BackgroundData in TempList)
		        {
			        ActiveItems[BackgroundData.Name] = true;
		        }
		        CompendiumEditorController.ScrollListView.RefreshAllShownItem();
	        });
	        
	        CS_DialogModule.DialogController.AskQuestion(EnterNameModalPanel, true);
        }
        #endregion

        #region List View
        protected override LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index)
        {
            // An out-of-range index yields no row.
            if (_Index < 0 || _Index >= TempList.Count) return null;

            DS_BackgroundsJSON.DS_BackgroundData _ItemData = TempList[_Index];
            if (_ItemData == null) return null;

            LoopListViewItem2 ListItem = null;

            // The prefab name depends on the mode: rows with a toggle are used only when
            // MultiSelect is on.
            if (MultiSelect)
                ListItem = _ListView.NewListViewItem("ListItemWithBool");
            else
                ListItem = _ListView.NewListViewItem("ListItem");

            CS_ListItem LI_ListItem = ListItem.GetComponent<CS_ListItem>();
            // Pooled items are recycled, so Init runs once per item instance, not once per bind.
            if (ListItem.IsInitHandlerCalled == false)
            {
                ListItem.IsInitHandlerCalled = true;
                LI_ListItem.Init(false);
            }

            // Clicking the row selects its record by name. The closure captures the record bound
            // to this row at this call.
            UnityAction ShowItemAction = () =>
            {
                PeformSearch(_ItemData.Name);
            };

            if (MultiSelect)
            {
                // The toggle also selects the row, then stores the flag only for a name that is
                // already a key, so an unseeded name keeps no state from the toggle.
                UnityAction<Boolean> ActiveItemAction = (Boolean _Active) =>
                {
                    PeformSearch(_ItemData.Name);

                    if (ActiveItems.ContainsKey(_ItemData.Name))
                        ActiveItems[_ItemData.Name] = _Active;
                };

                // The initial toggle shows the stored flag, or off when the name has no key.
                LI_ListItem.SetItemData(_ItemData.Name, _Index, ShowItemAction, ActiveItemAction, ActiveItems.ContainsKey(_ItemData.Name) ? ActiveItems[_ItemData.Name] : false);
            }
            else
                LI_ListItem.SetItemData(_ItemData.Name, _Index, ShowItemAction);

            return ListItem;
        }
        #endregion
    }
}
