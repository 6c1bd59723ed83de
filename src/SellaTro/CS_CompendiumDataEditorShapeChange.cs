/*
 * Drives a compendium editor page for shape change records. The layout matches the services page,
 * but every row is keyed by Name. PopulateScrollSelect builds a Name-sorted TempList from the
 * global data and binds it to the shared list view; IncrementSearch and RefreshSearch later resize
 * and redraw that view. Each rebuild selects the first row through PeformSearch, which fills a
 * lazily created detail panel or clears it. A search with no match shows a "NOTHING FOUND" row
 * instead of an empty list, and clicking a row also selects through PeformSearch.
 */
using UnityEngine;
using SuperScrollView;
using System.Linq;
using SellaTro.Data;
using UnityEngine.Events;
using System.Collections.Generic;

namespace SellaTro
{
    public class CS_CompendiumDataEditorShapeChange : BC_CompendiumDataPanel
    {
        #region Properties

        #region main data fields
        [Header("Main Fields")]
        [SerializeField] private GameObject ShapeChangePanelPrefab = null;
        #endregion

        #region local fields
        /// <summary>
        /// Created from ShapeChangePanelPrefab the first time a record is shown and reused after
        /// that.
        /// </summary>
        private CS_ShapeChangeDetailPanel ShapeChangePanel = null;
        private DS_ShapeChangeJSON.DS_ShapeChangeData CurrentlySelectedItem;
        /// <summary>
        /// Backing list for the visible rows; list view indexes are indexes into this list.
        /// </summary>
        private List<DS_ShapeChangeJSON.DS_ShapeChangeData> TempList = null;
        internal bool MultiSelect = false;
        /// <summary>
        /// Multi-select flags keyed by Name, so records with equal names share one flag.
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
            EditorTitle.SetText($"Shape Change Editor");
            EditorDescription.SetText("This is where you create, change and remove your game set Shape Changes");
            CompendiumEditorController.ChangeFilterButton.gameObject.SetActive(false);
        }
        #endregion

        #region Private local Functions
        protected override void ClearDisplay()
        {
            // Also drops the stored search text, so a later RefreshSearch rebuilds the unfiltered
            // list.
            CurrentlySelectedItem = null;
            CurrentSearch = null;
            ShapeChangePanel.ClearPanel();
        }

        internal override void PopulateScrollSelect()
        {
            int _StartIndex = 0;

            // With no data, a single placeholder row keeps the list non-empty, and it is then
            // selected and shown like a record.
            if (CS_GlobalData.GlobalDataInstance.ShapeChangeData.ShapeChangeJSON.ShapeChangeData.Count > 0)
                TempList = CS_GlobalData.GlobalDataInstance.ShapeChangeData.ShapeChangeJSON.ShapeChangeData.OrderBy(_Order => _Order.Name).ToList();
            else
            {
                TempList = new List<DS_ShapeChangeJSON.DS_ShapeChangeData>
                {
                    new DS_ShapeChangeJSON.DS_ShapeChangeData
                    {
                        Name = "NOTHING FOUND"
                    }
                };
            }

            CompendiumEditorController.ScrollListView.enabled = true;

            // The first call initialises the list view. Later calls rebind the item callback and
            // reset the row count.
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
                // Selects by Name, so when names are duplicated, the first in sorted order is
                // shown.
                PeformSearch(TempList[0].Name);
            }
            else
            {
                ClearDisplay();
            }

            // Set after setup so the next call uses the rebind branch.
            ListViewAssigned = true;
        }

        internal override void IncrementSearch(string _InputSearch)
        {
            // Remembered for RefreshSearch to rebuild the same view.
            CurrentSearch = _InputSearch;

            if (string.IsNullOrEmpty(_InputSearch))
            {
                if (CS_GlobalData.GlobalDataInstance.ShapeChangeData.ShapeChangeJSON.ShapeChangeData.Count > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.ShapeChangeData.ShapeChangeJSON.ShapeChangeData.OrderBy(_Order => _Order.Name).ToList();
                else
                {
                    TempList = new List<DS_ShapeChangeJSON.DS_ShapeChangeData>
                    {
                        new DS_ShapeChangeJSON.DS_ShapeChangeData
                        {
                            Name = "NOTHING FOUND"
                        }
                    };
                }
            }
            else
            {
                // Matches are counted first, so a search that hits nothing also gets the
                // placeholder. For example, names "Bear" and "Wolf" with a search matching neither
                // give one "NOTHING FOUND" row, which is then selected.
                if (CS_GlobalData.GlobalDataInstance.ShapeChangeData.ShapeChangeJSON.ShapeChangeData.Count(_Service => _Service.Name.ContainsIgnoreCase(_InputSearch)) > 0)
                    TempList = CS_GlobalData.GlobalDataInstance.ShapeChangeData.ShapeChangeJSON.ShapeChangeData.Where(_Service => _Service.Name.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Name).ToList();
                else
                {
                    TempList = new List<DS_ShapeChangeJSON.DS_ShapeChangeData>
                    {
                        new DS_ShapeChangeJSON.DS_ShapeChangeData
                        {
                            Name = "NOTHING FOUND"
                        }
                    };
                }
            }

            // The count is updated before the redraw so the callback is only asked for valid
            // indexes.
            CompendiumEditorController.ScrollListView.SetListItemCount(TempList.Count, false);
            CompendiumEditorController.ScrollListView.RefreshAllShownItem();

            if (TempList != null && TempList.Count > 0)
            {
                CompendiumEditorController.ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].Name);

            }
            else
                ClearDisplay();
        }

        internal override int PeformSearch(string _SearchString)
        {
            // Exact, case-sensitive Name comparison, where the first match wins. With no match the
            // selection becomes null and the panel is cleared.
            CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);

            PopulateDataDisplay();

            return TempList.IndexOf(CurrentlySelectedItem);
        }

        internal override void RefreshSearch(string _GotoRecord)
        {
            // An empty _GotoRecord uses the current selection's Name, if anything is selected.
            var _SearchName = string.IsNullOrEmpty(_GotoRecord) ? CurrentlySelectedItem?.Name : _GotoRecord;

            // Rebuilding selects row 0 first. The remembered name is then reselected, or the panel
            // is cleared if that name is gone from the view.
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
            // Built once as a child of this object; later selections reuse it.
            if (ShapeChangePanel == null)
                ShapeChangePanel = Instantiate(ShapeChangePanelPrefab, transform).GetComponent<CS_ShapeChangeDetailPanel>();

            // Back-reference to this editor, set before the panel is filled.
            ShapeChangePanel.MainEditorWindow = this;

            ShapeChangePanel.gameObject.SetActive(true);
            ShapeChangePanel.PopulatePanel(CurrentlySelectedItem, true, true, true);
        }

        internal override void CheckForCR(string _InputSearch)
        {
            // On submit, the top row is selected. With an empty list, focus returns to the search
            // field.
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].Name);
            else
                CompendiumEditorController.SearchInput.ActivateInputField();
        }

        internal override void ChangeFilter()
        {
            // CurrentFilter can only be Name. This branch clears the search text and sets the CR
            // placeholder, leaving CurrentFilter unchanged.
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
            // Cancel does nothing. The other buttons set the flag for every row in TempList, the
            // current view including any placeholder, and then redraw the shown rows.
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
                    // The indexer adds missing Name keys, so ActiveItems must be assigned first.
                    ActiveItems[_Item.Name] = false;
                }

                CompendiumEditorController.ScrollListView.RefreshAllShownItem();
            });

            _Details.Button3Details = new EventButtonDetails("Select All",
                () =>
                {
                    foreach (var _Item in TempList)
                    {
                        ActiveItems[_Item.Name] = true;
                    }

                    CompendiumEditorController.ScrollListView.RefreshAllShownItem();
                });

            CS_DialogModule.DialogController.AskQuestion(_Details, true);
        }

        protected override LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index)
        {
            // List view callback per shown row. An out-of-range index or a null entry yields no
            // item.
            if (_Index < 0 || _Index >= TempList.Count) return null;

            var _ItemData = TempList[_Index];

            if (_ItemData == null) return null;

            LoopListViewItem2 _Tempitem;

            // The template name chooses the row prefab with a toggle in multi-select mode.
            if (MultiSelect)
                _Tempitem = _ListView.NewListViewItem("ListItemWithBool");
            else
                _Tempitem = _ListView.NewListViewItem("ListItem");

            CS_ListItem _Component = _Tempitem.GetComponent<CS_ListItem>();

            // Items are reused, so Init runs only the first time each item is handed out.
            if (!_Tempitem.IsInitHandlerCalled)
            {
                _Tempitem.IsInitHandlerCalled = true;
                _Component.Init(false);
            }

            // Selects by Name, so clicking any of several rows with the same Name shows the first
            // of them.
            UnityAction _ChangeToItem = () =>
            {
                PeformSearch(_ItemData.Name);
            };

            if (MultiSelect)
            {
                UnityAction<bool> _MultiSelectAction = (x) =>
                {
                    PeformSearch(_ItemData.Name);

                    // The toggle changes only keys that already exist, unlike Select All, which
                    // adds them.
                    if (ActiveItems.ContainsKey(_ItemData.Name))
                        ActiveItems[_ItemData.Name] = x;
                };

                // Rows with no key in ActiveItems start unchecked.
                _Component.SetItemData(_ItemData.Name, _Index, _ChangeToItem, _MultiSelectAction, ActiveItems.ContainsKey(_ItemData.Name) ? ActiveItems[_ItemData.Name] : false);
            }
            else
            {
                _Component.SetItemData(_ItemData.Name, _Index, _ChangeToItem);
            }

            return _Tempitem;
        }
        #endregion
    }
}
