using SellaTro.Data;
using SuperScrollView;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    /// <summary>
    /// Editor panel for generators: keeps a working copy of the global generator data sorted by
    /// type and then category, and uses the category string as the key for selection, search and
    /// tick state.
    /// </summary>
    public class CS_CompendiumDataEditorGenerators : BC_CompendiumDataPanel
    {
        [Header("Main Fields")]
        [SerializeField] private GameObject GeneratorPanelPrefab = null;

        // Current Details Panel
        private CS_GeneratorsDetailPanel GeneratorPanel = null;
        /// <summary>
        /// Null whenever nothing is selected; the detail panel is cleared in that state.
        /// </summary>
        private DS_GeneratorsJSON.DS_GeneratorData CurrentlySelectedItem;
        /// <summary>
        /// Never left empty once populated: with no data or no match it holds one placeholder whose
        /// category is "NOTHING FOUND".
        /// </summary>
        private List<DS_GeneratorsJSON.DS_GeneratorData> TempList = null;
        /// <summary>
        /// Tick state keyed by category, so generators of different types that share a category
        /// share one tick.
        /// </summary>
        internal Dictionary<string, bool> ActiveItems;
        internal bool MultiSelect = false;

        /// <summary>
        /// Only one filter exists, so the else branch of ChangeFilter is never taken.
        /// </summary>
        private enum FilterType
        {
            Name
        }
        private FilterType CurrentFilter = FilterType.Name;

        protected override void SetWhatToDisplayForPanel()
        {
            EditorTitle.SetText("Generator Editor");
            EditorDescription.SetText("This is where you create, change and remove your game set generators");

            // Hide the change filter button
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets the selection and the remembered search, so a later RefreshSearch starts from an
        /// unfiltered list.
        /// </summary>
        protected override void ClearDisplay()
        {
            CurrentlySelectedItem = null;
            CurrentSearch = null;

            // Throws if the detail panel has not yet been created, since it is only instantiated
            // on the first selection.
            GeneratorPanel.ClearPanel();
        }

        /// <summary>
        /// Rebuilds the working list in type-then-category order and binds it to the shared scroll
        /// view, then selects the first row.
        /// </summary>
        internal override void PopulateScrollSelect()
        {
            // Create a list with the data in type and category order  
            if (CS_GlobalData.GlobalDataInstance.GeneratorsData.GeneratorsJSON.GeneratorData.Count > 0)
                TempList = CS_GlobalData.GlobalDataInstance.GeneratorsData.GeneratorsJSON.GeneratorData.OrderBy(_Order => _Order.CategoryTypes).ThenBy(_Order => _Order.Category).ToList();
            else
                TempList = new List<DS_GeneratorsJSON.DS_GeneratorData>() { new DS_GeneratorsJSON.DS_GeneratorData() { Category = "NOTHING FOUND" } };

            // Set the search index for the inital search
            int SearchIndex = 0;

            // Enable the list view render
            CompendiumEditorController.ScrollListView.enabled = true;

            // Setup the list with the amount in items
            if (!ListViewAssigned)
                CompendiumEditorController.ScrollListView.InitListView(TempList.Count, onGetItemByIndexFunction, null);
            else
            {
                // The scroll view is shared between editors, so on later calls the item callback
                // is rebound to this panel before the count changes.
                CompendiumEditorController.ScrollListView.mOnGetItemByIndex = onGetItemByIndexFunction;
                CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            }

            // Always true here because the placeholder keeps the list non-empty, so ClearDisplay
            // is not reached from this method.
            if (TempList != null && TempList.Count > 0)
            {
                // Goto the first item in the list and display the details
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(SearchIndex, 0);
                // Selection is by category, so the first row of the sorted list is found again by
                // its category.
                PeformSearch(TempList[0].Category);
            }
            else
            {
                ClearDisplay();
            }

            // Set the first time as complete
            ListViewAssigned = true;
        }

        /// <summary>
        /// Filters by a case-insensitive substring of the category, not the type, or restores the
        /// full list when the text is null or empty.
        /// </summary>
        internal override void IncrementSearch(string _InputSearch)
        {
            // Record the current searched for string
            CurrentSearch = _InputSearch;

            // Get pre-search data if the search criteria is empty
            if (string.IsNullOrEmpty(_InputSearch))
            {
                // Create a temp list for the items in type and category order 
                if (CS_GlobalData.GlobalDataInstance.GeneratorsData.GeneratorsJSON.GeneratorData.Count > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.GeneratorsData.GeneratorsJSON.GeneratorData.OrderBy(_Order => _Order.CategoryTypes).ThenBy(_Order => _Order.Category).ToList();
                else
                    TempList = new List<DS_GeneratorsJSON.DS_GeneratorData>() { new DS_GeneratorsJSON.DS_GeneratorData() { Category = "NOTHING FOUND" } };
            }
            else
            {
                // Query data by category, create a temp list for the parts in type and category order 
                if (CS_GlobalData.GlobalDataInstance.GeneratorsData.GeneratorsJSON.GeneratorData.Count(_Generator => _Generator.Category.ContainsIgnoreCase(_InputSearch)) > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.GeneratorsData.GeneratorsJSON.GeneratorData.Where(_Generator => _Generator.Category.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.CategoryTypes).ThenBy(_Order => _Order.Category).ToList();
                else
                    TempList = new List<DS_GeneratorsJSON.DS_GeneratorData>() { new DS_GeneratorsJSON.DS_GeneratorData() { Category = "NOTHING FOUND" } };
            }

            // Set the amount of items in the list view
            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);

            // Refresh the shown items
            CompendiumEditorController.ScrollListView.RefreshAllShownItem();


            // Selecting row 0 after each keystroke keeps the detail panel in step with the top
            // match.
            if (TempList != null && TempList.Count > 0)
            {
                // Go to the first item in the scoll list and display the item
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Category);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Finds the first entry with an exactly matching category, so with a shared category
        /// across types the earlier type in sort order wins; returns -1 when none matches.
        /// </summary>
        internal override int PeformSearch(string _SearchString)
        {
            // Set the search for the item 
            CurrentlySelectedItem = TempList.Find(x => x.Category == _SearchString);

            // Populae the data display
            PopulateDataDisplay();

            // Return the item index
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        /// <summary>
        /// Re-applies the remembered filter and then reselects the given category or the one
        /// selected before.
        /// </summary>
        internal override void RefreshSearch(string _GotoRecord)
        {
            // Get the current search string, if none supplied
            string _LastSearched = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Category : _GotoRecord;

            // Do the search, to refresh the data
            IncrementSearch(CurrentSearch);

            // Perform the search on the previous search details
            if (_LastSearched != null && _LastSearched != "") PeformSearch(_LastSearched);
        }

        /// <summary>
        /// A null selection clears the display instead of showing an empty detail panel.
        /// </summary>
        private void PopulateDataDisplay()
        {
            if (CurrentlySelectedItem != null)
            {
                // Populate item details
                PopulateItemDetails();
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// The detail panel is created once and then reused for every selection.
        /// </summary>
        private void PopulateItemDetails()
        {
            // Create the details panel if needed
            if (this.GeneratorPanel == null) this.GeneratorPanel = Instantiate(GeneratorPanelPrefab, this.transform).GetComponent<CS_GeneratorsDetailPanel>();

            // Set the main editor panel
            this.GeneratorPanel.MainEditorWindow = this;

            // Enable Object View
            this.GeneratorPanel.gameObject.SetActive(true);

            // Populate the generator details panel
            this.GeneratorPanel.PopulatePanel(CurrentlySelectedItem, true, true, true);
        }

        /// <summary>
        /// Pressing return selects the top match; the else branch only runs if the list is null or
        /// empty.
        /// </summary>
        internal override void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Category);
            else
                CompendiumEditorController.SearchInput.ActivateInputField();
        }

        /// <summary>
        /// Clears the search text; with only one filter type the current filter stays on name.
        /// </summary>
        internal override void ChangeFilter()
        {
            // Clear the filter data when looking for a different record type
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

        /// <summary>
        /// Offers ticking or unticking every row currently listed; entries are keyed by category,
        /// so the placeholder can gain an entry too.
        /// </summary>
        internal override void SelectAllItemsInView()
        {
            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", "Do you want to select or deselect all spells for this level?");
            _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails("Deselect All", () => { foreach (var _Item in TempList) { ActiveItems[_Item.Category] = false; } CompendiumEditorController.ScrollListView.RefreshAllShownItem(); });
            _ModalPanelDetails.Button3Details = new EventButtonDetails("Select All", () => { foreach (var _Item in TempList) { ActiveItems[_Item.Category] = true; } CompendiumEditorController.ScrollListView.RefreshAllShownItem(); });

            CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails, true);
        }


        /// <summary>
        /// Supplies the scroll view with the row at the given index; the row text comes from
        /// GetDisplayName rather than the raw category.
        /// </summary>
        protected override LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index)
        {
            // Check for given index
            if (_Index < 0 || _Index >= TempList.Count) return null;

            // Get the item by it's index
            DS_GeneratorsJSON.DS_GeneratorData _ItemData = TempList[_Index];

            // Check that the item exists
            if (_ItemData == null) return null;

            // Create the list view item
            LoopListViewItem2 item;
            // The prefab name must match one set up on the scroll view.
            if (MultiSelect)
                item = _ListView.NewListViewItem("ListItemWithBool");
            else
                item = _ListView.NewListViewItem("ListItem");

            // Get the component
            CS_ListItem _ListItem = item.GetComponent<CS_ListItem>();

            // Check that the item has not been viewed already
            if (!item.IsInitHandlerCalled)
            {
                // Pooled rows are reused, so Init runs only the first time a row object is made.
                item.IsInitHandlerCalled = true;
                _ListItem.Init(false);
            }

            // Create the unity action to select the item
            UnityAction _Event = () => { CurrentlySelectedItem = _ItemData; PopulateDataDisplay(); };

            // Create the bool event if applicable
            if (MultiSelect)
            {
                // A toggle change also selects the item, and only updates categories already
                // present, so toggling never adds new keys.
                UnityAction<bool> _EventWithValue = (x) => { PeformSearch(_ItemData.Category); if (ActiveItems.ContainsKey(_ItemData.Category)) ActiveItems[_ItemData.Category] = x; }; // Write data to trap changes

                // Set the data for this list item with a bool toggle
                _ListItem.SetItemData(GetDisplayName(_ItemData), _Index, _Event, _EventWithValue, ActiveItems.ContainsKey(_ItemData.Category) ? ActiveItems[_ItemData.Category] : false); // Send in the bool data from the main dictionary
            }
            else
                // Set the data for this list item
                _ListItem.SetItemData(GetDisplayName(_ItemData), _Index, _Event);

            // Return the data
            return item;
        }

        /// <summary>
        /// Builds two-line rich text: a small type label over the category, e.g. "Quest" at size 12
        /// and the category at size 18.
        /// </summary>
        private string GetDisplayName(DS_GeneratorsJSON.DS_GeneratorData _ItemData)
        {
            // Type values outside the known generator types, including the placeholder's default
            // type when it is not among them, show "NOTHING FOUND".
            string _Name = _ItemData.CategoryTypes switch
            {
                (int)CS_GlobalCollections.ENUM_GeneratorType.FirstName => $"<size=12>First Name<br></size><size=18>{_ItemData.Category}</size>",
                (int)CS_GlobalCollections.ENUM_GeneratorType.Surname => $"<size=12>Surname<br></size><size=18>{_ItemData.Category}</size>",
                (int)CS_GlobalCollections.ENUM_GeneratorType.PlaceName => $"<size=12>Place Name<br></size><size=18>{_ItemData.Category}</size>",
                (int)CS_GlobalCollections.ENUM_GeneratorType.PlaceDescription => $"<size=12>Place Description<br></size><size=18>{_ItemData.Category}</size>",
                (int)CS_GlobalCollections.ENUM_GeneratorType.Quest => $"<size=12>Quest<br></size><size=18>{_ItemData.Category}</size>",
                (int)CS_GlobalCollections.ENUM_GeneratorType.Hooks => $"<size=12>Hook<br></size><size=18>{_ItemData.Category}</size>",
                _ => "NOTHING FOUND",
            };

            return _Name;
        }
    }
}
