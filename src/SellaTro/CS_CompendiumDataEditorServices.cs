/*
 * Drives a compendium editor page for service records. It builds a sorted working list (TempList)
 * from the global service data, binds it to the shared scrolling list view, and shows the chosen
 * row in a detail panel created on first use. PopulateScrollSelect sets up the list view, so it
 * has to run before IncrementSearch or RefreshSearch, which only resize and redraw it. Rows are
 * keyed and matched by Category for sorting, searching, selection and the multi-select flags. Each
 * rebuild scrolls to the top and selects the first row through PeformSearch, which then fills or
 * clears the detail panel.
 */
using UnityEngine;
using SuperScrollView;
using System.Linq;
using SellaTro.Data;
using UnityEngine.Events;
using System.Collections.Generic;

namespace SellaTro
{
    public class CS_CompendiumDataEditorServices : BC_CompendiumDataPanel
    {
        #region Properties

        #region main data fields
        [Header("Main Fields")]
        [SerializeField] private GameObject ServicePanelPrefab = null;
        #endregion

        #region local fields
        /// <summary>
        /// Detail panel instance, created from ServicePanelPrefab the first time a row is shown and
        /// reused after that.
        /// </summary>
        private CS_ServicesDetailPanel ServicePanel = null;
        private DS_ServicesJSON.DS_ServiceData CurrentlySelectedItem;
        /// <summary>
        /// Backing list for the visible rows. A list view index is an index into this list, so
        /// replacing the list must be paired with a SetListItemCount call.
        /// </summary>
        private List<DS_ServicesJSON.DS_ServiceData> TempList = null;
        internal bool MultiSelect = false;
        /// <summary>
        /// Per-row check state for multi-select, keyed by Category, so rows that share a Category
        /// also share one flag.
        /// </summary>
        internal Dictionary<string, bool> ActiveItems;
        private FilterType CurrentFilter = FilterType.Name;
        #endregion

        private enum FilterType
        {
            Name = 0
        }
        #endregion

        #region Monobehaviours Functions
        protected override void SetWhatToDisplayForPanel()
        {
            EditorTitle.SetText($"Service Editor");
            EditorDescription.SetText("This is where you create, change and remove your game set services");
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }
        #endregion

        #region Private local Functions
        protected override void ClearDisplay()
        {
            // Besides emptying the detail panel, this forgets the search text, so a later
            // RefreshSearch rebuilds the unfiltered list.
            CurrentlySelectedItem = null;
            CurrentSearch = null;
            ServicePanel.ClearPanel();
        }

        internal override void PopulateScrollSelect()
        {
            int _StartIndex = 0;

            // An empty data set still yields one placeholder row titled "NOTHING FOUND". The list
            // therefore has at least one row here, and that row is selected below like a real
            // record.
            if (CS_GlobalData.GlobalDataInstance.ServicesData.ServiceJSON.ServiceData.Count > 0)
                TempList = CS_GlobalData.GlobalDataInstance.ServicesData.ServiceJSON.ServiceData.OrderBy(_Order => _Order.Category).ToList();
            else
            {
                TempList = new List<DS_ServicesJSON.DS_ServiceData>
                {
                    new DS_ServicesJSON.DS_ServiceData
                    {
                        Category = "NOTHING FOUND"
                    }
                };
            }

            CompendiumEditorController.ScrollListView.enabled = true;

            // The first call creates the list view with this page's item callback. Later calls
            // rebind mOnGetItemByIndex and reset the count instead of initialising again.
            if (!ListViewAssigned)
                CompendiumEditorController.ScrollListView.InitListView(TempList.Count, onGetItemByIndexFunction);
            else
            {
                CompendiumEditorController.ScrollListView.mOnGetItemByIndex = onGetItemByIndexFunction;
                CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            }

            if (TempList != null && TempList.Count > 0)
            {
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(_StartIndex, 0);
                // Selecting the first row by its Category fills the detail panel. When categories
                // are duplicated, the first match in sorted order is picked.
                PeformSearch(TempList[0].Category);
            }
            else
            {
                ClearDisplay();
            }

            // Set last so that the next call takes the rebind branch above.
            ListViewAssigned = true;
        }

        internal override void IncrementSearch(string _InputSearch)
        {
            // Stored so RefreshSearch can rebuild the same filtered view later.
            CurrentSearch = _InputSearch;

            if (string.IsNullOrEmpty(_InputSearch))
            {
                if (CS_GlobalData.GlobalDataInstance.ServicesData.ServiceJSON.ServiceData.Count > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.ServicesData.ServiceJSON.ServiceData.OrderBy(_Order => _Order.Category).ToList();
                else
                {
                    TempList = new List<DS_ServicesJSON.DS_ServiceData>
                    {
                        new DS_ServicesJSON.DS_ServiceData
                        {
                            Category = "NOTHING FOUND"
                        }
                    };
                }
            }
            else
            {
                // Only empty data gets the placeholder. When data exists but no Category passes
                // ContainsIgnoreCase, TempList becomes empty, the list shows zero rows and the
                // else branch below clears the display.
                if (CS_GlobalData.GlobalDataInstance.ServicesData.ServiceJSON.ServiceData.Count > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.ServicesData.ServiceJSON.ServiceData.Where(_Service => _Service.Category.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Category).ToList();
                else
                {
                    TempList = new List<DS_ServicesJSON.DS_ServiceData>
                    {
                        new DS_ServicesJSON.DS_ServiceData
                        {
                            Category = "NOTHING FOUND"
                        }
                    };
                }
            }

            // The count changes before the redraw, so the list view asks OnGetItemByIndex only for
            // indexes that exist in the new TempList.
            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            CompendiumEditorController.ScrollListView.RefreshAllShownItem();

            if (TempList != null && TempList.Count > 0)
            {
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Category);

            }
            else
                ClearDisplay();
        }

        internal override int PeformSearch(string _SearchString)
        {
            // Exact, case-sensitive comparison on Category, where the first match wins. With no
            // match the selection becomes null and PopulateDataDisplay clears the panel.
            CurrentlySelectedItem = TempList.Find(x => x.Category == _SearchString);

            PopulateDataDisplay();

            return TempList.IndexOf(CurrentlySelectedItem);
        }

        internal override void RefreshSearch(string _GotoRecord)
        {
            // With no record given, this reads CurrentlySelectedItem before it is reset; with no
            // selection, the first row stays selected.
            var _SearchName = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Category : _GotoRecord;

            // Rebuilding selects row 0, so the remembered record is reselected afterward. If it is
            // no longer in the filtered list, PeformSearch leaves nothing selected and clears the
            // panel.
            IncrementSearch(CurrentSearch);

            if (!string.IsNullOrEmpty(_SearchName))
                PeformSearch(_SearchName);
        }

        private void PopulateDataDisplay()
        {
            if (CurrentlySelectedItem != null)
            {
                PopulateItemDetails();
            }
            else
                ClearDisplay();
        }

        private void PopulateItemDetails()
        {
            // Instantiated once under this object's transform; later selections reuse the same
            // panel.
            if (ServicePanel == null)
                ServicePanel = Instantiate(ServicePanelPrefab, transform).GetComponent<CS_ServicesDetailPanel>();

            // Gives the panel a back-reference to this editor before it is filled.
            ServicePanel.MainEditorWindow = this;

            ServicePanel.gameObject.SetActive(true);
            ServicePanel.PopulatePanel(CurrentlySelectedItem, true, true, true);
        }

        internal override void CheckForCR(string _InputSearch)
        {
            // On submit, the first row of the current list is selected. With an empty list, focus
            // goes back to the search field.
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Category);
            else
                CompendiumEditorController.SearchInput.ActivateInputField();
        }

        internal override void ChangeFilter()
        {
            // FilterType has only Name, so CurrentFilter stays Name here. This branch clears the
            // search text and shows the CR placeholder without changing CurrentFilter.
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
            // Cancel does nothing. The other two buttons set the flag for every row in TempList,
            // meaning the current filtered view including any placeholder row, and then redraw the
            // shown rows.
            ModalPanelDetails _Details = new ModalPanelDetails("", $"Do you want to select or deselect all spells for this level?");

            _Details.Button1Details = new EventButtonDetails("Cancel",
                () =>
                {
                });

            _Details.Button2Details = new EventButtonDetails("Deselect All",
            () =>
            {
                foreach (var _Item in TempList)
                {
                    // The indexer adds missing keys, so ActiveItems must already be assigned when
                    // this runs.
                    ActiveItems[_Item.Category] = false;
                }

                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });

            _Details.Button3Details = new EventButtonDetails("Select All",
                () =>
                {
                    foreach (var _Item in TempList)
                    {
                        ActiveItems[_Item.Category] = true;
                    }

                    CompendiumEditorController.ScrollListView.RefreshAllShownItem();
                });

            CS_DialogModule.DialogController.AskQuestion(_Details, true);
        }

        protected override LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index)
        {
            // Called by the list view for each row it needs to show. Indexes outside TempList and
            // null entries produce no item.
            if (_Index < 0 || _Index >= TempList.Count) return null;

            var _ItemData = TempList[_Index];

            if (_ItemData == null) return null;

            LoopListViewItem2 _Tempitem;

            // The template name picks the row prefab that carries a toggle in multi-select mode.
            if (MultiSelect)
                _Tempitem = _ListView.NewListViewItem("ListItemWithBool");
            else
                _Tempitem = _ListView.NewListViewItem("ListItem");

            CS_ListItem _Component = _Tempitem.GetComponent<CS_ListItem>();

            // Items come from the list view and can be reused, so Init runs only on the first use
            // of each item.
            if (!_Tempitem.IsInitHandlerCalled)
            {
                _Tempitem.IsInitHandlerCalled = true;
                _Component.Init(false);
            }

            // Captures this row's record directly, so a click selects it even when another row
            // shares its Category.
            UnityAction _ChangeToItem = () =>
            {
                CurrentlySelectedItem = _ItemData;
                PopulateDataDisplay();
            };

            if (MultiSelect)
            {
                UnityAction<bool> _MultiSelectAction = (x) =>
                {
                    PeformSearch(_ItemData.Category);

                    // Unlike Select All, the toggle only updates an existing key and never adds
                    // one.
                    if (ActiveItems.ContainsKey(_ItemData.Category))
                        ActiveItems[_ItemData.Category] = x;
                };

                // Rows without a key start unchecked.
                _Component.SetItemData(_ItemData.Category, _Index, _ChangeToItem, _MultiSelectAction, ActiveItems.ContainsKey(_ItemData.Category) ? ActiveItems[_ItemData.Category] : false);
            }
            else
            {
                _Component.SetItemData(_ItemData.Category, _Index, _ChangeToItem);
            }

            return _Tempitem;
        }
        #endregion
    }
}
