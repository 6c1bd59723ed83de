/*
 * Lists the abilities from the global rules reference data in a scrolling list, filters them by a
 * case-insensitive name substring, and shows the selected ability in a detail panel. The owning
 * controller forwards search-field edits to IncrementSearch and end-of-edit to CheckForCR, while
 * the shared list view calls OnGetItemByIndex for each visible row. TempList is the state
 * everything shares: each rebuild sorts it by name, the row callback indexes into it, and
 * PeformSearch looks up the selection in it by exact name. When nothing matches, a single "NOTHING
 * FOUND" entry takes the place of the results, so the list always has at least one row to select.
 */
using SellaTro.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using SellaTro.Data;
using SuperScrollView;
using UnityEngine.Events;
using static SellaTro.Data.DS_RulesReferencesJSON;

namespace SellaTro
{
    /// <summary>
    /// This controls the Compendium Rules / Abilities Editor
    /// </summary>
    public class CS_CompendiumRulesEditorAbilities : BC_CompendiumDataPanel
    {
        #region To Assign
        [Header("Main Fields")]
        [SerializeField]
        GameObject SpecialRollsPanelPrefab = null;

        /// <summary>
        /// Created from SpecialRollsPanelPrefab under this transform on the first
        /// PopulateItemDetails call and reused after that.
        /// </summary>
        CS_AbilitiesDetailPanel SpecialRollsPanel = null;
        #endregion

        /// <summary>
        /// Set only by PeformSearch through a name lookup in TempList; null when the name is not in
        /// the current list.
        /// </summary>
        DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData CurrentlySelectedItem = null;

        /// <summary>
        /// Must be reassigned before SetListItemCount is called, because OnGetItemByIndex reads
        /// rows from it by index.
        /// </summary>
        List<DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData> TempList = null;

        /// <summary>
        /// Checkbox state per ability name for multi-select mode; rows read it to show their
        /// checkbox, and names with no key show as unchecked.
        /// </summary>
        internal Dictionary<string, bool> ActiveItems;
        internal bool MultiSelect = false;

        enum FilterType
        {
            Name
        }
        /// <summary>
        /// Name is the only FilterType value, so this field never holds anything else.
        /// </summary>
        FilterType CurrentFilter = FilterType.Name;

        protected override void SetWhatToDisplayForPanel()
        {
            EditorTitle.SetText("Abilities Editor");
            EditorDescription.SetText("This is where you create, change and remove your abilities");

            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }

        protected override void ClearDisplay()
        {
            CurrentlySelectedItem = null;
            CurrentSearch = null;

            SpecialRollsPanel.ClearPanel();
        }

        internal override void PopulateScrollSelect()
        {
            // An empty data set becomes one placeholder row, so the first-row selection below
            // still finds an entry; PeformSearch then matches the placeholder by its name and
            // shows it.
            if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Count > 0)
                TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.OrderBy(_Order => _Order.Name).ToList();
            else TempList = new List<DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData>() { new DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData() { Abbr = "NOTHING FOUND", Name = "NOTHING FOUND" } };

            int _ItemIndex = 0;

            CompendiumEditorController.ScrollListView.enabled = true;
            // ListViewAssigned is shared through the base class, so later panels reuse the
            // initialised list view by swapping in their own index callback and item count instead
            // of calling InitListView again.
            if (!ListViewAssigned) CompendiumEditorController.ScrollListView.InitListView(TempList.Count, onGetItemByIndexFunction);
            else
            {
                CompendiumEditorController.ScrollListView.mOnGetItemByIndex = onGetItemByIndexFunction;

                CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            }

            if (TempList != null && TempList.Count > 0)
            {
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(_ItemIndex, 0f);
                PeformSearch(TempList[0].Name);
            }
            else
            {
                ClearDisplay();
            }

            ListViewAssigned = true;
        }

        /// <summary>
        /// For example, typing "str" keeps every ability whose name contains "str" in any case,
        /// such as "Strength", sorts them by name and selects the first; empty input restores the
        /// full sorted list.
        /// </summary>
        internal override void IncrementSearch(string _InputSearch)
        {
            CurrentSearch = _InputSearch;

            if (string.IsNullOrEmpty(_InputSearch))
            {
                if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Count > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.OrderBy(_Order => _Order.Name).ToList();
                else TempList = new List<DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData>() { new DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData() { Abbr = "NOTHING FOUND", Name = "NOTHING FOUND" } };
            }
            else
            {
                if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Count(_Rule => _Rule.Name.ContainsIgnoreCase(_InputSearch)) > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Where(_Rule => _Rule.Name.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Name).ToList();
                else TempList = new List<DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData>() { new DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData() { Abbr = "NOTHING FOUND", Name = "NOTHING FOUND" } };
            }


            // Rows already on screen keep their old content after the count changes, so they are
            // redrawn from the new TempList.
            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            CompendiumEditorController.ScrollListView.RefreshAllShownItem();

            if (TempList != null && TempList.Count > 0)
            {
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(0, 0);

                PeformSearch(TempList[0].Name);
            }
            else ClearDisplay();
        }

        /// <summary>
        /// Duplicate names resolve to the first match; the returned index is -1 when the name is
        /// not in the current TempList.
        /// </summary>
        internal override int PeformSearch(string _SearchString)
        {
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);

            PopulateDataDisplay();

            return TempList.IndexOf(CurrentlySelectedItem);
        }

        /// <summary>
        /// The record is captured before IncrementSearch moves the selection to the first row, and
        /// then selected again; if the current filter excludes it, Find returns null and the
        /// display is cleared.
        /// </summary>
        internal override void RefreshSearch(string _GotoRecord)
        {
            string _RecordToGoto = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Name : _GotoRecord;

            IncrementSearch(CurrentSearch);

            if (!string.IsNullOrEmpty(_RecordToGoto)) PeformSearch(_RecordToGoto);
        }

        private void PopulateDataDisplay()
        {
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
            }
            else ClearDisplay();
        }

        private void PopulateItemDetails()
        {
            if (SpecialRollsPanel == null)
                SpecialRollsPanel = Instantiate(SpecialRollsPanelPrefab, transform).GetComponent<CS_AbilitiesDetailPanel>();
            // Assigned on every call so the panel can refer back to this editor.
            SpecialRollsPanel.MainEditorWindow = this;

            SpecialRollsPanel.gameObject.SetActive(true);

            SpecialRollsPanel.PopulatePanel(CurrentlySelectedItem, true, true, true);
        }

        /// <summary>
        /// Enter selects the first row of the filtered list; the else branch refocuses the search
        /// field.
        /// </summary>
        internal override void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else CompendiumEditorController.SearchInput.ActivateInputField();
        }

        /// <summary>
        /// Because CurrentFilter only ever holds Name, the first branch runs, clearing the search
        /// text and changing the placeholder.
        /// </summary>
        internal override void ChangeFilter()
        {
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
        /// Select All and Deselect All write every name in TempList through the indexer, which adds
        /// missing keys, and then redraw the visible rows; Cancel does nothing.
        /// </summary>
        internal override void SelectAllItemsInView()
        {
            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", "Do you want to select or deselect all spells for this level?");
            _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
            {
            });
            _ModalPanelDetails.Button2Details = new EventButtonDetails("Deselect All", () =>
            {
                foreach (var _Item in TempList)
                {
                    ActiveItems[_Item.Name] = false;
                }

                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });
            _ModalPanelDetails.Button3Details = new EventButtonDetails("Select All", () =>
            {
                foreach (var _Item in TempList)
                {
                    ActiveItems[_Item.Name] = true;
                }

                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });

            CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails);
        }

        /// <summary>
        /// Returns null for indexes outside TempList so the list view stops there; the row prefab
        /// name follows MultiSelect.
        /// </summary>
        protected override LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index)
        {
            if (_Index < 0 || _Index >= TempList.Count)
                return null;

            var _ItemData = TempList[_Index];

            if (_ItemData == null)
                return null;


            LoopListViewItem2 _Item;
            if (MultiSelect) _Item = _ListView.NewListViewItem("ListItemWithBool");
            else _Item = _ListView.NewListViewItem("ListItem");


            CS_ListItem _CRStats = _Item.GetComponent<CS_ListItem>();

            // List items are pooled and reused, so Init runs only the first time an item is built.
            if (_Item.IsInitHandlerCalled == false)
            {
                _Item.IsInitHandlerCalled = true;

                _CRStats.Init();
            }
            // The closures capture this row's data, so a click selects by that name even after the
            // pooled item is rebound.
            UnityAction _DelegateButton = () =>
            {
                PeformSearch(_ItemData.Name);
            };

            if (MultiSelect)
            {                           
                // Ticking a box also selects the row, but it stores the new state only for names
                // that already have a key in ActiveItems.
                UnityAction<bool> _DelegateCheckbox = (x) =>
                {
                    PeformSearch(_ItemData.Name);

                    if (ActiveItems.ContainsKey(_ItemData.Name)) ActiveItems[_ItemData.Name] = x;
                };

                _CRStats.SetItemData(_ItemData.Name, _Index, _DelegateButton, _DelegateCheckbox, ActiveItems.ContainsKey(_ItemData.Name) ? ActiveItems[_ItemData.Name] : false);
            }
            else _CRStats.SetItemData(_ItemData.Name, _Index, _DelegateButton);

            return _Item;
        }
    }
}
