/*
 * Shows a modal picker over the global random roll tables, where the user can search by name or
 * dice text, see the highlighted table's name and description, and either pick one table or tick
 * several. OpenBuilder sets up the inherited dialog, wires up to four buttons and the search
 * field, seeds the tick state from the passed names and fills the scroll list. Any button builds a
 * result list from the global table data, hands it to that button's action and closes the dialog.
 * TempList holds the current filtered view, which the row callback, the search and the selection
 * all share; ActiveItems holds tick state by table name and is filled only in multi-select mode.
 */
using System.Linq;
using UnityEngine;
using SellaTro.Data;
using System.Collections.Generic;
using UnityEngine.Events;
using SellaTro.UI;
using System;
using SuperScrollView;

namespace SellaTro 
{   public class CS_RandomDrawRollsMultiSelect : BC_BuilderDialog<DS_RandomRollTablesJSON.DS_RandomRollTableData>
    {
        /// <summary>
        /// The button actions receive the list that BuildReturnValue builds when their button is
        /// pressed.
        /// </summary>
        private ModalPanelDetails<UnityAction<List<DS_RandomRollTablesJSON.DS_RandomRollTableData>>> ThisDialog;
        private List<DS_RandomRollTablesJSON.DS_RandomRollTableData> ReturnList;
        /// <summary>
        /// Table names to pre-tick; only InitSelecteditems reads them.
        /// </summary>
        private List<string> OriginalList;
        /// <summary>
        /// Keyed by table Name, so two tables with the same Name would make ToDictionary throw.
        /// </summary>
        private Dictionary<string,bool> ActiveItems;
        private bool MultiSelect = false;
        /// <summary>
        /// A row prefab without a toggle, used in place of the inherited prefab when only one table
        /// may be picked.
        /// </summary>
        [SerializeField] GameObject ScrollListViewItemPrefabNoBool = null;
        [Header("Main Fields")]
        [SerializeField] private CS_TMPThemeable FieldName = null;
        [SerializeField] private CS_TMPLinkable FieldDescription = null;
        public void OpenBuilder (ModalPanelDetails<UnityAction<List<DS_RandomRollTablesJSON.DS_RandomRollTableData>>> _DialogDetail, string _Prompt, bool  _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect)
        {   ThisDialog = _DialogDetail;
            OriginalList = _CurrentList;
            MultiSelect = _MultiSelect;
            if (!MultiSelect) ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;
            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text=_Prompt;  
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);
            // A button is shown only when its details exist; RemoveAllListeners stops handlers
            // from a previous opening stacking up on the same button.
            if (ThisDialog.Button1Details != null)
            {   CloseButton.onClick.RemoveAllListeners();
                CloseButton.onClick.AddListener(()=>PressButton1());
                CloseButtonText.SetText(ThisDialog.Button1Details.ButtonTitle);            
                CloseButton.gameObject.SetActive(true);
            }

            if (ThisDialog.Button2Details != null)
            {   SelectButton.onClick.RemoveAllListeners();
                SelectButton.onClick.AddListener(()=>PressButton2());
                SelectButtonText.SetText(ThisDialog.Button2Details.ButtonTitle);      
                SelectButton.gameObject.SetActive(true);
            }

            if (ThisDialog.Button3Details != null)
            {   CancelAllButton.onClick.RemoveAllListeners();
                CancelAllButton.onClick.AddListener(()=>PressButton3());
                CancelAllButtonText.SetText(ThisDialog.Button3Details.ButtonTitle);            
                CancelAllButton.gameObject.SetActive(true);
            }
            if (ThisDialog.Button4Details != null)
            {   SaveAllButton.onClick.RemoveAllListeners();
                SaveAllButton.onClick.AddListener(()=>PressButton4());
                SaveAllButtonText.SetText(ThisDialog.Button4Details.ButtonTitle);         
                SaveAllButton.gameObject.SetActive(true);
            }

            // Typing refilters the list, and ending the edit selects the top match.
            SearchInput.onValueChanged.AddListener(IncrementSearch);
            SearchInput.onEndEdit.AddListener(CheckForCR);

            // Tick state must exist before the list is populated, because OnGetItemByIndex reads
            // ActiveItems when it binds each row.
            InitSelecteditems(OriginalList); 
            PopulateScrollSelect();
            
            // This runs after PopulateScrollSelect, so it overrides the default first-item
            // selection; if no table matches the name or dice text, the details are cleared.
            if (!string.IsNullOrEmpty(_CurrentlySelected)) PeformSearch(_CurrentlySelected);
            
            Open(false);
            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // An empty table list shows an information box and closes the dialog that was just
            // opened.
            if (TempList.Count == 0)
            {   CS_DialogModule.DialogController.DisplayInformationBox("No Random Card/Dice Available", "There are no random cards or dice to select.", 0f);
                Close();
            }
        }

        /// <summary>
        /// All four button handlers follow the same order: build the result first, then pass it to
        /// the action, then close.
        /// </summary>
        private void PressButton1()
        {   BuildReturnValue();
            ThisDialog.Button1Details.Action(ReturnList);            
            Close();
        }

        private void PressButton2()
        {   BuildReturnValue();
            ThisDialog.Button2Details.Action(ReturnList);            
            Close();
        }

        private void PressButton3()
        {   BuildReturnValue();
            ThisDialog.Button3Details.Action(ReturnList);            
            Close();
        }

        private void PressButton4()
        {   BuildReturnValue();
            ThisDialog.Button4Details.Action(ReturnList);            
            Close();
        }

        private void InitSelecteditems(List<string> _CurrentList)
        {   if (!MultiSelect)return;

            if (ActiveItems==null) ActiveItems= new Dictionary<string, bool>(CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RandomRollTableData.Count);
            else ActiveItems.Clear();

            ActiveItems = CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RandomRollTableData.ToDictionary(x => x.Name, x => false);

            if (_CurrentList!=null)
            {   for (int i = 0; i < _CurrentList.Count; i++) 
                {   if (ActiveItems.ContainsKey(_CurrentList[i]))ActiveItems[_CurrentList[i]]=true;
                }
            }           
        }

        /// <summary>
        /// In multi-select mode the result follows global data order, not the sorted or filtered
        /// view, and it includes ticked tables hidden by the current search. In single-select mode
        /// it holds the first global table whose Name equals the selected item's, or stays empty
        /// when nothing is selected.
        /// </summary>
        private void BuildReturnValue()
        {   ReturnList  = new List<DS_RandomRollTablesJSON.DS_RandomRollTableData>();
            if (MultiSelect)
            {   for (int i = 0; i < CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RandomRollTableData.Count; i++)
                {   if (ActiveItems.ContainsKey(CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RandomRollTableData[i].Name) && ActiveItems[CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RandomRollTableData[i].Name])
                    {   ReturnList.Add(CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RandomRollTableData[i]);
                    } 
                }
            } else
            {   if (CurrentlySelectedItem!=null)
                {   for (int i = 0; i < CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RandomRollTableData.Count; i++)
                        if (CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RandomRollTableData[i].Name == CurrentlySelectedItem.Name)
                        {   ReturnList.Add(CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RandomRollTableData[i]);
                            break;
                        }
                }
            }

        }

        private void PopulateScrollSelect()
        {   TempList = CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RandomRollTableData.ToList();
            int iSelect = 0;
            ScrollListView.enabled = true;
            ScrollListView.InitListView(TempList.Count,OnGetItemByIndex,null); 
            if (TempList!=null && TempList.Count>0)
            {   ScrollListView.MovePanelToItemIndex(iSelect,0);
                PeformSearch(TempList[0].Name);
            }
            else
            {   SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }

        public void IncrementSearch(string _InputSearch)
        {   TempList = string.IsNullOrEmpty(_InputSearch) ? CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RandomRollTableData.ToList() : CS_GlobalData.GlobalDataInstance.RandomRollTablesData.RandomRollTablesJSON.RandomRollTableData.Where(s=>s.Name.ContainsIgnoreCase(_InputSearch)||s.Dice.ContainsIgnoreCase(_InputSearch)).ToList();            
            TempList.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase));
            ScrollListView.SetListItemCount(TempList.Count,false);
            // Forces the visible rows to rebind against the new TempList, so they do not show
            // stale entries.
            ScrollListView.RefreshAllShownItem();

            if (TempList!=null && TempList.Count>0)
            {   ScrollListView.MovePanelToItemIndex(0,0);
                PeformSearch(TempList[0].Name);
            }
            else ClearDisplay();
        }

        /// <summary>
        /// When editing ends, the top match becomes the selection; with no matches the input is
        /// refocused so the user can keep typing.
        /// </summary>
        public void CheckForCR(string _InputSearch)
        {   if (TempList!=null && TempList.Count>0) PeformSearch(TempList[0].Name);
            else SearchInput.ActivateInputField();
        }

        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {   if (index < 0 || index >= TempList.Count) return null;

            var itemData = TempList[index];
            if (itemData == null) return null;
            LoopListViewItem2 item;
            // The template name has to agree with the prefab chosen in OpenBuilder, so that rows
            // with a toggle appear only in multi-select mode.
            if(MultiSelect)
                item = listView.NewListViewItem("ListItemWithBool"); 
            else
                item = listView.NewListViewItem("ListItem"); 

            var Item = item.GetComponent<CS_ListItem>();
            // Row objects are reused by the list view, so Init runs once per object while
            // SetItemData rebinds it on every call.
            if (item.IsInitHandlerCalled == false)
            {   item.IsInitHandlerCalled = true;
                Item.Init(false);
            }

            // Both closures capture the itemData bound in this call, so a click acts on the table
            // the row currently shows.
            UnityAction clickActionRow = () =>PeformSearch(itemData.Name);
            if (MultiSelect) 
            {   UnityAction<bool> clickActionBool = (x) => {   PeformSearch(itemData.Name);
                                                                if (ActiveItems.ContainsKey(itemData.Name)) ActiveItems[itemData.Name] = x;
                                                            };
                Item.SetItemData(itemData.Name, index, clickActionRow, clickActionBool, ActiveItems.ContainsKey(itemData.Name)? ActiveItems[itemData.Name] : false);
            } else
                Item.SetItemData(itemData.Name, index, clickActionRow);

            return item;
        }

        public int PeformSearch(string _SearchString)
        {   CurrentlySelectedItem = TempList.Find (x => x.Name == _SearchString || x.Dice == _SearchString);
            PopulateGameSetDisplay();
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        private void PopulateGameSetDisplay()
        {   if (CurrentlySelectedItem != null)
            {   PopulateItemDetails();
                // Each new selection starts its details scrolled to the top.
                DetailScroll.verticalNormalizedPosition = 1;
            } else ClearDisplay();
            DetailScroll.verticalNormalizedPosition = 1;
        }

        private void ClearDisplay()
        {   FieldName.ClearText();
            FieldDescription.ClearText();
            // Clearing also drops the selection, so a single-select button press then returns an
            // empty list.
            CurrentlySelectedItem=null;      
        }

        private void PopulateItemDetails ()
        {   FieldName.SetText(CurrentlySelectedItem.Name);
            FieldDescription.SetText(CurrentlySelectedItem.Description);
        }
    }
}
