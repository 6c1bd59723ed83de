using System.Collections.Generic;
using System.Linq;
using SellaTro.Data;
using SuperScrollView;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    /// <summary>
    /// Compendium editor class for Illness
    /// Inherits the base compendium class which is an abstract and stores most of the information
    /// </summary>
    public class CS_CompendiumDataEditorIllness : BC_CompendiumDataPanel
    {
        /// <summary>
        /// The illness list is keyed, searched and sorted by Category throughout this class.
        /// Category is the field shown, matched and used as the selection key.
        /// </summary>
        [Header("Main Fields")]
        [SerializeField] private GameObject IllnessPanelPrefab = null; // We keep a reference to our data panel prefab so we can later instaniate
        
        /// <summary>
        /// Created lazily by PopulateItemDetails on first use and reused afterwards, so there is
        /// only ever one detail panel per editor.
        /// </summary>
        private CS_IllnessDetailPanel IllnessPanel = null; // This is the actual class reference that is main interface with the class
        /// <summary>
        /// Null means nothing is shown. PopulateDataDisplay clears the panel in that case instead
        /// of populating it.
        /// </summary>
        private SellaTro.Data.DS_IllnessJSON.DS_IllnessData CurrentlySelectedItem; // Keeps track of our current object we are viewing in the detail panel
        /// <summary>
        /// Never left empty once built. An empty source or a search with no hits is replaced by one
        /// placeholder entry, so TempList[0] is always readable.
        /// </summary>
        private List<SellaTro.Data.DS_IllnessJSON.DS_IllnessData> TempList = null; // object that holds our list of results for the scroll data
        /// <summary>
        /// Keyed by Category, so illnesses that share a category share one selection flag.
        /// </summary>
        internal Dictionary<string, bool> ActiveItems; // Selection state of each item in multi select mode
        internal bool MultiSelect = false; // set to true to enable multi select mode

        private FilterType CurrentFilter = FilterType.Name; // The filtering type
        private enum FilterType { Name };
        
        /// <summary>
        /// Sets the titlte and desc and changes a small button
        /// </summary>
        protected override void SetWhatToDisplayForPanel()
        {
            EditorTitle.SetText("Illness Editor");
            EditorDescription.SetText("This is where you create, change and remove your game set illnesses");
            // There is only the Name filter, so the filter switch button is hidden for this
            // editor.
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Clears the object that holds what we are looking at, the name search string and calls a clear on the panel prefab
        /// </summary> 
        protected override void ClearDisplay()
        {
            CurrentlySelectedItem = null;
            // Also resetting the search means a later RefreshSearch rebuilds the unfiltered list.
            CurrentSearch = null;
            IllnessPanel.ClearPanel();
        }

        /// <summary>
        /// Populate scroll list creates the entire data and populates the list with all the illnesses
        /// Since there is also a filter serach, if the back button is pressed, the program goes back to 
        /// this one instead of the list that was searched, this allows the data to refesh in the side panel no matter what. 
        /// Then the first one is open
        /// </summary>
        internal override void PopulateScrollSelect()
        {
            // A placeholder row keeps the scroll list at one item minimum. For example, no
            // illnesses gives a count of 1 showing "NOTHING FOUND".
            if (CS_GlobalData.GlobalDataInstance.IllnessListData.IllnessJSON.IllnessData.Count > 0)
                TempList =
                    CS_GlobalData.GlobalDataInstance.IllnessListData.IllnessJSON.IllnessData.OrderBy(_Order => _Order.Category).ToList();
            else TempList = new List<SellaTro.Data.DS_IllnessJSON.DS_IllnessData>() { new SellaTro.Data.DS_IllnessJSON.DS_IllnessData() { Category = "NOTHING FOUND" } };

            int index = 0;
            CompendiumEditorController.ScrollListView.enabled = true;

            // InitListView runs only on the first call. Later calls rebind the delegate and resize
            // the existing list instead of initialising it again.
            if (!ListViewAssigned)
                CompendiumEditorController.ScrollListView.InitListView(TempList.Count, onGetItemByIndexFunction);
            else
            {
                CompendiumEditorController.ScrollListView.mOnGetItemByIndex = onGetItemByIndexFunction;

                // This is informing the list that the data has changed and to populate it based upon the gameobject that 
                // is assigned to it..
                // Setting it to false is keeping it at the top of the list, instead of reseting it back to the first item
                // since we are placing it at the first search item, this is more proper
                CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            }

            // Because of the placeholder, this is always true here, so the first entry is always
            // selected on population.
            if (TempList != null && TempList.Count > 0)
            {
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(index, 0);
                // The placeholder is a real object, so selecting it fills the detail panel with an
                // empty illness rather than clearing it.
                PeformSearch(TempList[0].Category);
            }
            else
            {
                ClearDisplay();
            }

            // Set last so the first call still takes the InitListView path above.
            ListViewAssigned = true;
        }
        
        /// <summary>
        /// Takes in the current string of search text from the input field and populates the 
        /// display list based upon that. This is also a fall through method so if nothing is entered
        /// every record will appear in the list.
        /// At the end of the method it calls to the scroll list to set its count and populate the display
        /// no matter if they are data items or no results
        ///
        /// Once at the end the first element is always shown in the detail panel.
        /// </summary>
        /// <param name="_InputSearch"></param>
        internal override void IncrementSearch(string _InputSearch)
        {
            // Stored so RefreshSearch can rebuild this same filtered list after an edit.
            CurrentSearch = _InputSearch;
            if (string.IsNullOrEmpty(_InputSearch))
            {
                if (CS_GlobalData.GlobalDataInstance.IllnessListData.IllnessJSON.IllnessData.Count > 0)
                    TempList =
                        CS_GlobalData.GlobalDataInstance.IllnessListData.IllnessJSON.IllnessData.OrderBy(_Order  => _Order.Category).ToList();
                else TempList = new List<SellaTro.Data.DS_IllnessJSON.DS_IllnessData>() { new SellaTro.Data.DS_IllnessJSON.DS_IllnessData() { Category = "NOTHING FOUND", } };
            }
            else
            {
                // Matching is a case-insensitive substring test on Category. For example, "fev"
                // matches "Fever". The source is scanned twice: once to count hits and once to
                // build the list.
                if (CS_GlobalData.GlobalDataInstance.IllnessListData.IllnessJSON.IllnessData.Count(_Illness => _Illness.Category.ContainsIgnoreCase(_InputSearch)) > 0)
                    TempList =
                        CS_GlobalData.GlobalDataInstance.IllnessListData.IllnessJSON.IllnessData.Where(_Illness => _Illness.Category.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Category).ToList();
                else TempList = new List<SellaTro.Data.DS_IllnessJSON.DS_IllnessData>() { new SellaTro.Data.DS_IllnessJSON.DS_IllnessData() { Category = "NOTHING FOUND", } };
            }

            // The count must be updated before the refresh so the list asks OnGetItemByIndex only
            // for indices within the new TempList.
            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            if (TempList != null && TempList.Count > 0)
            {
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Category);
            }
            else ClearDisplay();
        }
        
        /// <summary>
        /// Used to perform the actual search and set the details panel to the selected item
        /// returns the found element in the main search collection to use to set the list view
        /// to an index position
        /// </summary>
        /// <param name="_SearchString"></param>
        /// <returns>int</returns>
        internal override int PeformSearch(string _SearchString)
        {
            // Matches by exact, case-sensitive Category against the current TempList only. With
            // duplicates, the first in sorted order wins. With no match, the selection becomes
            // null and the panel is cleared.
            CurrentlySelectedItem = TempList.Find(x => x.Category == _SearchString);
            PopulateDataDisplay();
            // Returns -1 when nothing matched.
            return TempList.IndexOf(CurrentlySelectedItem);
        }
        
        /// <summary>
        /// Main function that allows us to be able to refresh a search 
        /// without going back to the beginning of the list and selecting the first record
        /// We use the stored string in the current selected record to do the search
        /// </summary>
        /// <param name="_GotoRecord"></param>
        internal override void RefreshSearch(string _GotoRecord)
        {
            // Captured before IncrementSearch, because that call reselects the first entry and
            // would overwrite CurrentlySelectedItem. With an empty argument, the current selection
            // is used, if any.
            string gotrecord = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Category : _GotoRecord;
            IncrementSearch(CurrentSearch);
            // Reselects the earlier record if it survives the rebuilt filter. Otherwise the
            // display is cleared.
            if (!string.IsNullOrEmpty(gotrecord)) PeformSearch(gotrecord);
        }
        
        /// <summary>
        /// New method, if we are clearing the display we clear, else we poppulate the item details. 
        /// </summary>
        private void PopulateDataDisplay()
        {
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
            }
            else ClearDisplay();
        }
        
        /// <summary> 
        /// Instantiates the detail panel once if it does not exist yet, sets it active
        /// and populates it with the currently selected item
        /// </summary>
        private void PopulateItemDetails()
        {
            // Parented under this editor so the panel lives and is destroyed with it.
            if (IllnessPanel == null) IllnessPanel = Instantiate(IllnessPanelPrefab, this.transform).GetComponent<CS_IllnessDetailPanel>();
            // Reassigned on every call so the panel always points back at this editor.
            IllnessPanel.MainEditorWindow = this;
            IllnessPanel.gameObject.SetActive(true);
            IllnessPanel.PopulatePanel(CurrentlySelectedItem, true, true, true);
        } 
        
        /// <summary>
        /// Selects the first item of the list and displays it in the detail panel,
        /// if there is none the search input is activated again
        /// </summary>
        /// <param name="_InputSearch"></param>
        internal override void CheckForCR(string _InputSearch)
        {
            // Because TempList always holds at least one entry once built, the input is refocused
            // only before the first population.
            if (TempList != null && TempList.Count > 0) PeformSearch(TempList[0].Category);
            else CompendiumEditorController.SearchInput.ActivateInputField();
        }
        
        /// <summary>
        /// Clears the search input and resets the prompt text
        /// </summary>
        internal override void ChangeFilter()
        {
            if(CurrentFilter == FilterType.Name)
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
        /// Calls the modal for multi, passes in a unity event list of objects to set visibility
        /// </summary>
        internal override void SelectAllItemsInView()
        {
            ModalPanelDetails details = new ModalPanelDetails("", "Do you want to select or deselect all spells for this level?");

            details.Button1Details = new EventButtonDetails("Cancel", () =>
            {
                return;
            });
            details.Button2Details = new EventButtonDetails("Deselect All", () =>
            {
                // Applies only to the currently filtered entries, placeholder included. The
                // indexer adds missing keys, so ActiveItems must already exist.
                foreach (var _Item in TempList)
                {
                    ActiveItems[_Item.Category] = false;
                }

                // Redraws the visible rows so their toggles pick up the new flags.
                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });
            details.Button3Details = new EventButtonDetails("Select All", () =>
            {
                foreach (var _Item in TempList)
                {
                    ActiveItems[_Item.Category] = true;
                }
                
                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });

            CS_DialogModule.DialogController.AskQuestion(details, true);
        }
        
        /// <summary>
        /// Uses the list view delegate to set the contents of each of the list items
        /// This uses the temporary list to iterate and has a fall through method in case the list is empty, we cannot search an object
        /// that has no items
        /// </summary>
        /// <param name="_ListView"></param>
        /// <param name="_Index"></param>
        /// <returns></returns>
        protected override LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index)
        {

            // Return if the index is invalid
            if (_Index < 0 || _Index >= TempList.Count) return null;
            
            // Grab the data item by its index
            var ItemData = TempList[_Index];
            
            // return if not valid
            if (ItemData == null) return null;

            // Create the list item
            LoopListViewItem2 Item;

            // Row prefab names must match templates registered on the list view. The boolean
            // variant carries the selection toggle.
            if (MultiSelect) Item = _ListView.NewListViewItem("ListItemWithBool");
            else Item = _ListView.NewListViewItem("ListItem");

            // Rows are pooled and recycled across indices, so everything below must be rebound on
            // every call.
            CS_ListItem ItemScript = Item.GetComponent<CS_ListItem>();

            // Initialization can only happen once. Think of it like the awake method
            if (Item.IsInitHandlerCalled == false)
            {
                Item.IsInitHandlerCalled = true;
                // Runs once per pooled row, not once per data index.
                ItemScript.Init(false);
            }

            // Each rebinding captures this index's entry, replacing the handlers left from the
            // row's previous use.
            UnityAction ButtonEvent = () => { CurrentlySelectedItem = ItemData; PopulateDataDisplay(); };

            if (MultiSelect)
            {
                UnityAction<bool> BoolEvent = x =>
                {
                    PeformSearch(ItemData.Category);
                    // Only existing keys are updated, so a toggle on an entry absent from
                    // ActiveItems selects it without recording the flag.
                    if (ActiveItems.ContainsKey(ItemData.Category)) ActiveItems[ItemData.Category] = x;
                };

                ItemScript.SetItemData(ItemData.Category, _Index, ButtonEvent, BoolEvent,
                    ActiveItems.ContainsKey(ItemData.Category) ? ActiveItems[ItemData.Category] : false);
            }
            else ItemScript.SetItemData(ItemData.Category, _Index, ButtonEvent);

            return Item;
        }
    }
}
