/*
 * Edits one campaign encounter element: its title and description, an ordered list of encounter
 * rows, and a loot list. LoadExistingElementData fills the inputs, finds the stored encounter
 * record whose ElementID matches this element, and wires the panel buttons and toggles. Rows and
 * loot are then edited in the working lists TempEncounterList and TempLootList, and each accepted
 * change sets BC_CampaignPlayerElement.IsDirty. CurrentlySelectedItem is shared state: list rows
 * select it, and the move, remove, line change, rename and allegiance actions all act on it, with
 * move and remove doing nothing when it is null. AdditionalFileSave builds, adds and saves a new
 * encounter record from the working lists only when no matching record was found.
 */
using SuperScrollView;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Overrides three BC_CampaignEditor hooks; everything else is a private handler reached from
    /// UI buttons, toggles, list rows or dialog callbacks.
    /// </summary>
    public class CS_EncounterEditor : BC_CampaignEditor
    {
        /// <summary>
        /// Filled from ElementData.Title on load and copied back by PopulateNewElementData.
        /// </summary>
        [SerializeField]
        private TMP_InputField ButtonTitleInput = null;
        /// <summary>
        /// Filled from ElementData.Text on load and copied back by PopulateNewElementData.
        /// </summary>
        [SerializeField]
        private TMP_InputField DescriptionInput = null;

        /// <summary>
        /// Each of these three buttons opens a compendium selection dialog; the first chosen entry
        /// becomes a new row, or leads to a duplicate prompt.
        /// </summary>
        [SerializeField]
        private Button AddMonsterButton = null;
        [SerializeField]
        private Button AddNPCButton = null;
        [SerializeField]
        private Button AddRandomMonsterButton = null;
        /// <summary>
        /// Virtualised row list; its item count is kept equal to TempEncounterList.Count, and rows
        /// are built on demand by OnGetItemByIndex.
        /// </summary>
        [Header("Scroll List View Setup")]
        [SerializeField]
        private LoopListView2 ScrollListView = null;

        /// <summary>
        /// Controls of the line change panel: OpenLineChangePanel fills them from
        /// CurrentlySelectedItem, and SaveLineChange validates them and writes them back.
        /// </summary>
        [Header("Change Entry Setup")]
        [SerializeField]
        private GameObject ChangeLinePanel = null;
        /// <summary>
        /// Used when random quantity is off; SaveLineChange stores it into both Qty and QtyLeft.
        /// </summary>
        [SerializeField]
        private TMP_InputField SingleQtyInput = null;
        /// <summary>
        /// The listeners on these three toggles, added in LoadExistingElementData, switch the
        /// matching inputs between usable and greyed out.
        /// </summary>
        [SerializeField]
        private Toggle RandomQtyToggle = null;
        [SerializeField]
        private Toggle ForceRollToggle = null;
        [SerializeField]
        private Toggle RandomHPToggle = null;
        [SerializeField]
        private TMP_InputField MinQtyInput = null;
        [SerializeField]
        private TMP_InputField MaxQtyInput = null;
        /// <summary>
        /// Parsed only while ForceRollToggle is on; otherwise SaveLineChange stores ForceRange as
        /// -1.
        /// </summary>
        [SerializeField]
        private TMP_InputField ForceRollValueInput = null;
        /// <summary>
        /// Stored as ArrivalRound; a negative value is refused by SaveLineChange.
        /// </summary>
        [SerializeField]
        private TMP_InputField ArrivalRoundInput = null;
        /// <summary>
        /// Stored as GroupTogether; shown only for rows that are not NPC, temporary or random table
        /// rows.
        /// </summary>
        [SerializeField]
        private Toggle GroupQtys = null;
        [SerializeField]
        private TMP_InputField MinHPInput = null;
        [SerializeField]
        private TMP_InputField MaxHPInput = null;
        [SerializeField]
        private Button SaveLineButton = null;
        [SerializeField]
        private Button CancelLineButton = null;

        /// <summary>
        /// Loot panel: entries are edited in LootScrollList and copied into TempLootList only by
        /// SaveLootChange.
        /// </summary>
        [Header("Encounter Loot")]
        [SerializeField]
        private Button OpenLootButton = null;

        [SerializeField]
        private GameObject ChangeLootPanel = null;

        /// <summary>
        /// A new copy is instantiated for every loot add or edit, and its callback destroys it.
        /// </summary>
        [SerializeField]
        private GameObject MonsterLootPopupPrefab = null;
        /// <summary>
        /// Its ListItemData holds GenericMultiSelect entries whose Data is a DS_MonsterLoot;
        /// SaveLootChange reads them back in list order.
        /// </summary>
        [SerializeField]
        private CS_ListScroller LootScrollList = null;
        [SerializeField]
        private Button SaveLootButton = null;
        [SerializeField]
        private Button CancelLootButton = null;

        /// <summary>
        /// Stored encounter records with this element's ElementID; only the first one is read, and
        /// an empty list means a new record is created on save.
        /// </summary>
        private System.Collections.Generic.List<Data.DS_CampaignEncountersJSON.DS_CampaignEncounterData> TempHeader = null;
        /// <summary>
        /// Working list of encounter rows; its order is the display order, and the move, add and
        /// remove handlers change it directly.
        /// </summary>
        private System.Collections.Generic.List<Data.DS_CampaignEncountersJSON.DS_CampaignEncounterItemData> TempEncounterList = null;
        /// <summary>
        /// Working loot list; SaveLootChange replaces its contents from the loot panel.
        /// </summary>
        private System.Collections.Generic.List<Data.DS_CampaignEncountersJSON.DS_CampaignEncounterLootData> TempLootList = null;

        /// <summary>
        /// Row that the edit, move, remove, rename and allegiance actions target; null when nothing
        /// is selected.
        /// </summary>
        private Data.DS_CampaignEncountersJSON.DS_CampaignEncounterItemData CurrentlySelectedItem = null;

        /// <summary>
        /// Sets the element type, fills the title and description, loads the working lists and row
        /// view, then adds listeners to the panel controls and hides both sub-panels.
        /// </summary>
        protected override void LoadExistingElementData()
        {
            ElementData.ElementType = CS_GlobalCollections.ENUM_ElementType.Encounter;
            DescriptionInput.text = ElementData.Text;
            ButtonTitleInput.text = ElementData.Title;

            // Loads the working lists before any listener below can read or change them.
            PopulateScrollSelect();

            AddMonsterButton.onClick.AddListener(() => AddMonster());
            AddNPCButton.onClick.AddListener(() => AddNPC());
            AddRandomMonsterButton.onClick.AddListener(() => AddRandomMonster());

            SaveLineButton.onClick.AddListener(() => SaveLineChange());
            CancelLineButton.onClick.AddListener(() => ChangeLinePanel.SetActive(false));

            OpenLootButton.onClick.AddListener(() => OpenLootChangePanel());
            SaveLootButton.onClick.AddListener(() => SaveLootChange());
            CancelLootButton.onClick.AddListener(() => ChangeLootPanel.SetActive(false));
            // Passing null makes AddEditLoot create a new entry instead of editing one.
            LootScrollList.AddButton.onClick.AddListener(delegate { AddEditLoot(null, LootScrollList, "Loot Item", "Loot Items"); });
            // Switches between single and ranged quantity. Turning it on copies the min field into
            // the single field; turning it off copies the single field into both bounds, e.g.
            // single "3" gives min "3" and max "3".
            RandomQtyToggle.onValueChanged.AddListener(_IsRandomQuantity =>
            {
                if (_IsRandomQuantity)
                {
                    SingleQtyInput.text = MinQtyInput.text;
                }
                else
                {
                    MinQtyInput.text = SingleQtyInput.text;
                    MaxQtyInput.text = SingleQtyInput.text;
                }
                // targetGraphic and interactable are switched together, so the unused fields both
                // look and behave disabled.
                SingleQtyInput.targetGraphic.enabled = !_IsRandomQuantity;
                MinQtyInput.targetGraphic.enabled = _IsRandomQuantity;
                MaxQtyInput.targetGraphic.enabled = _IsRandomQuantity;
                SingleQtyInput.interactable = !_IsRandomQuantity;
                MinQtyInput.interactable = _IsRandomQuantity;
                MaxQtyInput.interactable = _IsRandomQuantity;
            });
            // Looks up the compendium entry whose Name equals the selected row's ItemName and
            // resets both HP fields to its HP. When no entry has that name, nothing changes,
            // including the fields' enabled state.
            RandomHPToggle.onValueChanged.AddListener(_IsRandomHP =>
            {
                Data.DS_MonstersJSON.DS_MonsterData _MonsterJSON = CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData.Find(y => y.Name == CurrentlySelectedItem.ItemName);
                if (_MonsterJSON != null)
                {
                    MinHPInput.text = _MonsterJSON.HP.ToString();
                    MaxHPInput.text = MinHPInput.text;
                    MinHPInput.targetGraphic.enabled = _IsRandomHP;
                    MaxHPInput.targetGraphic.enabled = _IsRandomHP;
                    MinHPInput.interactable = _IsRandomHP;
                    MaxHPInput.interactable = _IsRandomHP;
                }
            });
            // Only enables or disables the force roll value field; its text is left as it is.
            ForceRollToggle.onValueChanged.AddListener(_IsForceRoll =>
            {
                ForceRollValueInput.targetGraphic.enabled = _IsForceRoll;
                ForceRollValueInput.interactable = _IsForceRoll;
            });

            // Both sub-panels stay hidden until a row edit or the loot button opens them.
            ChangeLinePanel.SetActive(false);
            ChangeLootPanel.SetActive(false);
        }
        /// <summary>
        /// Copies the two inputs back into ElementData; the encounter rows and loot are saved
        /// separately by AdditionalFileSave.
        /// </summary>
        protected override void PopulateNewElementData()
        {
            ElementData.Text = DescriptionInput.text;
            ElementData.Title = ButtonTitleInput.text;
        }

        /// <summary>
        /// Adds a record only when PopulateScrollSelect found none for this element; when a record
        /// exists, the coroutine adds and saves nothing.
        /// </summary>
        protected override System.Collections.IEnumerator AdditionalFileSave()
        {
            if (TempHeader == null || TempHeader.Count == 0)
            {
                // Marks the element dirty, since a new encounter record is added.
                BC_CampaignPlayerElement.IsDirty = true;
                Data.DS_CampaignEncountersJSON.DS_CampaignEncounterData _NewCampaignEncounterData = new Data.DS_CampaignEncountersJSON.DS_CampaignEncounterData();
                _NewCampaignEncounterData.ElementID = ElementData.ElementID;
                // The null checks leave the new record's own list values in place when a working
                // list is missing.
                if (TempEncounterList != null) _NewCampaignEncounterData.EncounterItems = TempEncounterList;
                if (TempLootList != null) _NewCampaignEncounterData.EncounterLoot = TempLootList;
                CS_GlobalData.GlobalDataInstance.CampaignEncountersData.CampaignEncountersJSON.CampaignEncounterData.Add(_NewCampaignEncounterData);
                CS_GlobalData.GlobalDataInstance.CampaignEncountersData.SaveJSON();
            }
            // Yields once so the method fits the IEnumerator signature the base class expects.
            yield return null;
        }

        /// <summary>
        /// Loads the working lists from the first matching record, or starts empty lists, then sets
        /// up the row view at the first row.
        /// </summary>
        private void PopulateScrollSelect()
        {
            // ToList returns an empty list rather than null when nothing matches, so the else
            // branch below handles a brand new element.
            TempHeader = CS_GlobalData.GlobalDataInstance.CampaignEncountersData.CampaignEncountersJSON.CampaignEncounterData.Where(x => x.ElementID.Equals(ElementData.ElementID)).ToList();

            if (TempHeader != null && TempHeader.Count > 0)
            {
                TempEncounterList = TempHeader[0].EncounterItems;
                TempLootList = TempHeader[0].EncounterLoot;
                // An already generated encounter shows a notice that temporary rows are drawn in
                // red.
                if (TempHeader[0].IsGenerated) CS_DialogModule.DialogController.DisplayInformationBox("<b>Encounter Already Generated</b><br>Temporary items are displayed in <color=red>RED</color> and will effect the encounter when you go back to it.");
            }
            else
            {
                // Fresh lists, so add and move work on an element that has no stored record yet.
                TempEncounterList = new System.Collections.Generic.List<Data.DS_CampaignEncountersJSON.DS_CampaignEncounterItemData>();
                TempLootList = new System.Collections.Generic.List<Data.DS_CampaignEncountersJSON.DS_CampaignEncounterLootData>();
            }

            // Row index the view scrolls to after setup.
            int _GoToHere = 0;
            ScrollListView.enabled = true;
            // The count passed here bounds the indexes OnGetItemByIndex is asked for.
            ScrollListView.InitListView(TempEncounterList != null ? TempEncounterList.Count : 0, OnGetItemByIndex);
            // With no rows there is nothing to select, so any earlier selection is cleared.
            if (TempEncounterList != null && TempEncounterList.Count > 0) ScrollListView.MovePanelToItemIndex(_GoToHere);
            else CurrentlySelectedItem = null;

        }
        /// <summary>
        /// Builds the row view for one index: it picks the selected or normal prefab, initialises
        /// it once, and hands it the row data plus callbacks for selection, move, remove and edit.
        /// </summary>
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            // Indexes outside TempEncounterList, or a null row, yield no item.
            if (index < 0 || index >= TempEncounterList.Count) return null;
            Data.DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _EncounterSelect = TempEncounterList[index];
            if (_EncounterSelect == null) return null;

            LoopListViewItem2 item;

            // The selected row uses a separate prefab name, so a selection change needs its old
            // and new rows refreshed to swap prefabs.
            if (CurrentlySelectedItem != null && index == TempEncounterList.IndexOf(CurrentlySelectedItem)) item = listView.NewListViewItem("ListItemEncounterElementSelected");
            else item = listView.NewListViewItem("ListItemEncounterElement");

            CS_ListItemEncounterElement ItemScript = item.GetComponent<CS_ListItemEncounterElement>();
            // Item objects can be handed out again by the list view, so Init runs only the first
            // time a given item is used.
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                ItemScript.Init();
            }
            // Toggles the selection. E.g. with row 1 selected, clicking row 3 selects it and
            // refreshes rows 3 and 1; clicking row 3 again clears the selection and refreshes row
            // 3 through the second call.
            UnityEngine.Events.UnityAction<Data.DS_CampaignEncountersJSON.DS_CampaignEncounterItemData> _SelectLineMethod =
                (x) =>
                {
                    int _Index = TempEncounterList.IndexOf(CurrentlySelectedItem);
                    if (_Index != TempEncounterList.IndexOf(x)) CurrentlySelectedItem = x;
                    else CurrentlySelectedItem = null;
                    ScrollListView.RefreshItemByItemIndex(TempEncounterList.IndexOf(CurrentlySelectedItem));
                    ScrollListView.RefreshItemByItemIndex(_Index);
                };
            // The move, remove and edit callbacks act on CurrentlySelectedItem, not on the row
            // that holds the button.
            UnityEngine.Events.UnityAction _MoveTop = () => { MoveEncounterLine(true); };
            UnityEngine.Events.UnityAction _RemoveMethod = () => { RemoveEncounterLine(); };
            UnityEngine.Events.UnityAction _MoveBottom = () => { MoveEncounterLine(false); };
            // Offers entry change, rename and, except on random table rows, allegiance change for
            // the selected row.
            UnityEngine.Events.UnityAction _EditMethod = () =>
            {
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("\"" + CurrentlySelectedItem.ItemName + "\" Already Added", "Change entry details for this monster?")
                {
                    Button1Details = new EventButtonDetails("Cancel", () => { }),
                    Button2Details = new EventButtonDetails("Change Entry", () => { OpenLineChangePanel(); }),
                    Button3Details = new EventButtonDetails("Change Name", () => StartCoroutine(ChangeTheName())),
                };
                if (!CurrentlySelectedItem.IsRandItem) _ModelDetails.Button4Details = new EventButtonDetails("Change Allegiance", () => StartCoroutine(ChangeAllegiance()));
                CS_DialogModule.DialogController.AskQuestionScroller(_ModelDetails);
            };
            // The flag and index passed here let the row view show its selected state and
            // position.
            if (CurrentlySelectedItem != null && index == TempEncounterList.IndexOf(CurrentlySelectedItem)) ItemScript.SetItemData(_EncounterSelect, _SelectLineMethod, _MoveTop, _RemoveMethod, _MoveBottom, _EditMethod, true, index);
            else ItemScript.SetItemData(_EncounterSelect, _SelectLineMethod, _MoveTop, _RemoveMethod, _MoveBottom, _EditMethod, false, index);

            return item;
        }

        /// <summary>
        /// Opens the monster selection dialog; only the first chosen monster, x[0], is used.
        /// </summary>
        private void AddMonster()
        {
            ModalPanelDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<Data.DS_MonstersJSON.DS_MonsterData>>> _MonsterMultiDetails =
                  new ModalPanelDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<Data.DS_MonstersJSON.DS_MonsterData>>>("Monster Compendium", "Monster Compendium")
                  {
                      Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<Data.DS_MonstersJSON.DS_MonsterData>>>("Cancel",
                          x => { }),
                      Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<Data.DS_MonstersJSON.DS_MonsterData>>>("Add",
                          x =>
                          {
                              // Matches rows by ItemName; when one is found it becomes the
                              // selection before the duplicate prompt appears.
                              CurrentlySelectedItem = TempEncounterList.Find(y => y.ItemName == x[0].Name);
                              if (CurrentlySelectedItem == null)
                              {
                                  // A new row defaults to quantity 1 with no randomness, counts as
                                  // an enemy, and sets both HP bounds to the monster's compendium
                                  // HP.
                                  Data.DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _NewLineData = new Data.DS_CampaignEncountersJSON.DS_CampaignEncounterItemData();
                                  _NewLineData.ItemName = x[0].Name;
                                  _NewLineData.Qty = 1;
                                  _NewLineData.QtyLeft = _NewLineData.Qty;
                                  _NewLineData.NPCName = null;
                                  _NewLineData.IsTemporary = false;
                                  _NewLineData.IsRandQty = false;
                                  _NewLineData.IsRandItem = false;
                                  _NewLineData.IsRandHP = false;
                                  _NewLineData.RandHPMin = x[0].HP;
                                  _NewLineData.RandHPMax = x[0].HP;
                                  _NewLineData.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Enemy;
                                  TempEncounterList.Add(_NewLineData);
                                  CurrentlySelectedItem = _NewLineData;
                                  // The count is updated before the refresh so the view knows the
                                  // new last row, which it then scrolls to.
                                  ScrollListView.SetListItemCount(TempEncounterList.Count, false);
                                  ScrollListView.RefreshAllShownItem();
                                  ScrollListView.MovePanelToItemIndex(TempEncounterList.Count - 1);
                                  BC_CampaignPlayerElement.IsDirty = true;
                              }
                              else
                              {
                                  // A duplicate monster becomes a second separate row with the
                                  // same defaults; the existing row is left unchanged.
                                  ModalPanelDetails _ModelDetails = new ModalPanelDetails("\"" + CurrentlySelectedItem.ItemName + "\" Already Added", "Do you want to add another monster of this type?")
                                  {
                                      Button1Details = new EventButtonDetails("Cancel", () => { }),
                                      Button2Details = new EventButtonDetails("Add Entry", () => 
                                      {
                                          Data.DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _NewLineData = new Data.DS_CampaignEncountersJSON.DS_CampaignEncounterItemData();
                                          _NewLineData.ItemName = x[0].Name;
                                          _NewLineData.Qty = 1;
                                          _NewLineData.QtyLeft = _NewLineData.Qty;
                                          _NewLineData.NPCName = null;
                                          _NewLineData.IsTemporary = false;
                                          _NewLineData.IsRandQty = false;
                                          _NewLineData.IsRandItem = false;
                                          _NewLineData.IsRandHP = false;
                                          _NewLineData.RandHPMin = x[0].HP;
                                          _NewLineData.RandHPMax = x[0].HP;
                                          _NewLineData.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Enemy;
                                          TempEncounterList.Add(_NewLineData);
                                          CurrentlySelectedItem = _NewLineData;
                                          ScrollListView.SetListItemCount(TempEncounterList.Count, false);
                                          ScrollListView.RefreshAllShownItem();
                                          ScrollListView.MovePanelToItemIndex(TempEncounterList.Count - 1);
                                          BC_CampaignPlayerElement.IsDirty = true;
                                      })
                                  };
                                  CS_DialogModule.DialogController.AskQuestionScroller(_ModelDetails);
                              }
                          })
                  };

            // The dialog calls the Add callback with the selected monsters.
            CS_DialogGameModule.DialogController.MonsterMultiSelectDialog(_MonsterMultiDetails);
        }
        /// <summary>
        /// Opens the random encounter table dialog; only the first chosen table, x[0], is used.
        /// </summary>
        private void AddRandomMonster()
        {
            ModalPanelDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<Data.DS_RandomEncountersJSON.DS_RandomEncounterData>>> _MonsterMultiDetails =
                  new ModalPanelDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<Data.DS_RandomEncountersJSON.DS_RandomEncounterData>>>("Random Encounter Compendium", "Random Encounter Compendium")
                  {
                      Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<Data.DS_RandomEncountersJSON.DS_RandomEncounterData>>>("Cancel",
                          x => { }),
                      Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<Data.DS_RandomEncountersJSON.DS_RandomEncounterData>>>("Add",
                          x =>
                          {
                              // Random table rows are matched by TableID, not by name.
                              CurrentlySelectedItem = TempEncounterList.Find(y => y.TableID == x[0].TableID);
                              if (CurrentlySelectedItem == null)
                              {
                                  Data.DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _NewLineData = new Data.DS_CampaignEncountersJSON.DS_CampaignEncounterItemData();
                                  _NewLineData.ItemName = x[0].TableName;
                                  _NewLineData.TableID = x[0].TableID;
                                  _NewLineData.Qty = 1;
                                  _NewLineData.QtyLeft = _NewLineData.Qty;
                                  _NewLineData.NPCName = null;
                                  _NewLineData.IsTemporary = false;
                                  _NewLineData.IsRandQty = false;
                                  // IsRandItem marks a table row: the edit dialog then omits the
                                  // allegiance option, and the line panel shows force roll instead
                                  // of HP and grouping.
                                  _NewLineData.IsRandItem = true;
                                  // -1 leaves force roll off, since OpenLineChangePanel turns the
                                  // toggle on only when ForceRange is above zero.
                                  _NewLineData.ForceRange = -1;
                                  _NewLineData.IsRandHP = false;
                                  _NewLineData.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Enemy;
                                  TempEncounterList.Add(_NewLineData);
                                  CurrentlySelectedItem = _NewLineData;
                                  ScrollListView.SetListItemCount(TempEncounterList.Count, false);
                                  ScrollListView.RefreshAllShownItem();
                                  ScrollListView.MovePanelToItemIndex(TempEncounterList.Count - 1);
                                  BC_CampaignPlayerElement.IsDirty = true;
                              }
                              else
                              {
                                  // A duplicate table raises the existing row's quantity instead
                                  // of adding a row, e.g. Qty 1 becomes 2 and QtyLeft is reset to
                                  // 2.
                                  ModalPanelDetails _ModelDetails = new ModalPanelDetails("\"" + x[0].TableName + "\" Already Added", "Do you want to increase the quantity to draw a double random encounter?")
                                  {
                                      Button1Details = new EventButtonDetails("Cancel", () => { }),
                                      Button2Details = new EventButtonDetails("Increase Qty", () => 
                                      {
                                          CurrentlySelectedItem.Qty++;
                                          CurrentlySelectedItem.QtyLeft = CurrentlySelectedItem.Qty;
                                          ScrollListView.RefreshItemByItemIndex(TempEncounterList.IndexOf(CurrentlySelectedItem));
                                          ScrollListView.MovePanelToItemIndex(TempEncounterList.IndexOf(CurrentlySelectedItem));
                                          BC_CampaignPlayerElement.IsDirty = true;
                                      })
                                  };
                                  CS_DialogModule.DialogController.AskQuestionScroller(_ModelDetails);
                              }
                          })
                  };

            CS_DialogGameModule.DialogController.RandomEncounterMultiSelectDialog(_MonsterMultiDetails);
        }
        /// <summary>
        /// Opens the campaign NPC dialog; only the first chosen character, x[0], is used.
        /// </summary>
        private void AddNPC()
        {
            ModalPanelDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<Data.DS_CharacterSingleJSON.DS_CharacterData>>> _NPCMultiDetails =
                  new ModalPanelDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<Data.DS_CharacterSingleJSON.DS_CharacterData>>>("Campaign NPC Compendium", "Campaign NPC Compendium")
                  {
                      Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<Data.DS_CharacterSingleJSON.DS_CharacterData>>>("Cancel",
                          x => { }),
                      Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<Data.DS_CharacterSingleJSON.DS_CharacterData>>>("Add",
                          x =>
                          {
                              // NPCName holds the character's CharacterID, and that is what
                              // duplicates are matched on.
                              CurrentlySelectedItem = TempEncounterList.Find(y => y.NPCName == x[0].CharacterID);
                              if (CurrentlySelectedItem == null)
                              {
                                  Data.DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _NewLineData = new Data.DS_CampaignEncountersJSON.DS_CampaignEncounterItemData();
                                  _NewLineData.ItemName = x[0].CharacterName;
                                  _NewLineData.Qty = 1;
                                  _NewLineData.QtyLeft = _NewLineData.Qty;
                                  _NewLineData.NPCName = x[0].CharacterID;
                                  _NewLineData.IsTemporary = false;
                                  _NewLineData.IsRandQty = false;
                                  _NewLineData.IsRandItem = false;
                                  _NewLineData.IsRandHP = false;
                                  // New NPC rows start neutral, unlike monster and table rows,
                                  // which start as enemies.
                                  _NewLineData.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Neutral;
                                  TempEncounterList.Add(_NewLineData);
                                  CurrentlySelectedItem = _NewLineData;
                                  ScrollListView.SetListItemCount(TempEncounterList.Count, false);
                                  ScrollListView.RefreshAllShownItem();
                                  ScrollListView.MovePanelToItemIndex(TempEncounterList.Count - 1);
                                  BC_CampaignPlayerElement.IsDirty = true;
                              }
                              else
                              {
                                  // An NPC can appear only once; the view scrolls to the existing
                                  // row instead of adding another.
                                  CS_DialogModule.DialogController.DisplayInformationBox("\"" + CurrentlySelectedItem.ItemName + "\" is already on the encounter list.");
                                  ScrollListView.MovePanelToItemIndex(TempEncounterList.IndexOf(CurrentlySelectedItem));
                              }
                          })
                  };

            CS_DialogGameModule.DialogController.NPCMultiSelectDialog(_NPCMultiDetails);
        }

        /// <summary>
        /// Swaps the selected row with its neighbour. E.g. index 2 moved up is removed and
        /// reinserted at 1; the last row moved down, or the first moved up, is left alone.
        /// </summary>
        private void MoveEncounterLine(bool _MoveUp)
        {
            // Nothing happens without a selection that is still in the list.
            if (CurrentlySelectedItem == null || TempEncounterList.IndexOf(CurrentlySelectedItem) < 0) return;
            int _Index = TempEncounterList.IndexOf(CurrentlySelectedItem);
            if (_MoveUp && _Index == 0) return;
            if (!_MoveUp && _Index >= (TempEncounterList.Count - 1)) return;
            Data.DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _RemoveItem = CurrentlySelectedItem;
            TempEncounterList.RemoveAt(_Index);
            TempEncounterList.Insert(_MoveUp ? _Index - 1 : _Index + 1, _RemoveItem);
            // The selection is set to the moved row again so it keeps its highlight at the new
            // index.
            CurrentlySelectedItem = _RemoveItem;
            ScrollListView.SetListItemCount(TempEncounterList.Count, false);
            ScrollListView.RefreshAllShownItem();
            // Scrolls to the moved row's new index.
            ScrollListView.MovePanelToItemIndex(TempEncounterList.IndexOf(CurrentlySelectedItem));
            BC_CampaignPlayerElement.IsDirty = true;
        }
        /// <summary>
        /// Asks for confirmation, then removes the selected row and scrolls to the row above where
        /// it was.
        /// </summary>
        private void RemoveEncounterLine()
        {
            if (CurrentlySelectedItem == null) return;
            ModalPanelDetails _RemoveLineModalPanelDetails = new ModalPanelDetails("Remove \"" + CurrentlySelectedItem.ItemName + "\"",
                "Are you absolutely sure you want to remove \"" + CurrentlySelectedItem.ItemName + "\"?")
            {
                Button1Details = new EventButtonDetails("Yes", () =>
                {
                    // The row is looked up again when Yes is pressed, and the removal stops if it
                    // is gone from the list by then.
                    if (TempEncounterList.IndexOf(CurrentlySelectedItem) < 0) return;
                    int _IndexToMoveTo = TempEncounterList.IndexOf(CurrentlySelectedItem);
                    TempEncounterList.RemoveAt(TempEncounterList.IndexOf(CurrentlySelectedItem));
                    ScrollListView.SetListItemCount(TempEncounterList.Count, false);
                    ScrollListView.RefreshAllShownItem();
                    ScrollListView.MovePanelToItemIndex(_IndexToMoveTo - 1);
                    BC_CampaignPlayerElement.IsDirty = true;
                }),
                Button2Details = new EventButtonDetails("No", () => { })
            };
            CS_DialogModule.DialogController.AskQuestionScroller(_RemoveLineModalPanelDetails);
        }

        /// <summary>
        /// Sets the line panel fields and their visibility for the selected row's kind. NPC rows
        /// show only the arrival round, temporary rows add single quantity, random table rows add
        /// quantity and force roll, and all other rows add quantity, random HP and grouping.
        /// </summary>
        private void OpenLineChangePanel()
        {
            // Setting these toggles can fire the listeners registered in LoadExistingElementData.
            // Turning the quantity toggle on copies the min field, still holding the previous
            // row's value, into the single quantity, which is therefore set after it. The HP
            // listener overwrites the HP fields with compendium HP, which is why the stored HP
            // range is written into the fields further down, after the toggles are set.
            RandomQtyToggle.isOn = CurrentlySelectedItem.IsRandQty;
            SingleQtyInput.text = CurrentlySelectedItem.Qty.ToString();
            RandomHPToggle.isOn = CurrentlySelectedItem.IsRandHP;
            // For NPC rows the toggles are turned off before hiding them, so SaveLineChange stores
            // no random quantity, HP or force roll.
            if (!string.IsNullOrEmpty(CurrentlySelectedItem.NPCName))
            {
                RandomQtyToggle.isOn = false;
                ForceRollToggle.isOn = false;
                RandomHPToggle.isOn = false;
                RandomQtyToggle.gameObject.SetActive(false);
                MinQtyInput.gameObject.SetActive(false);
                MaxQtyInput.gameObject.SetActive(false);
                RandomHPToggle.gameObject.SetActive(false);
                MinHPInput.gameObject.SetActive(false);
                MaxHPInput.gameObject.SetActive(false);
                ForceRollToggle.gameObject.SetActive(false);
                ForceRollValueInput.gameObject.SetActive(false);
                GroupQtys.gameObject.SetActive(false);
                SingleQtyInput.gameObject.SetActive(false);
            }
            else if (!CurrentlySelectedItem.IsTemporary)
            {
                // A ranged row shows its stored bounds; otherwise both bounds mirror the single
                // quantity just set above.
                if (RandomQtyToggle.isOn)
                {
                    MinQtyInput.text = CurrentlySelectedItem.RandQtyMin.ToString();
                    MaxQtyInput.text = CurrentlySelectedItem.RandQtyMax.ToString();
                }
                else
                {
                    MinQtyInput.text = SingleQtyInput.text;
                    MaxQtyInput.text = SingleQtyInput.text;
                }
                MinHPInput.text = CurrentlySelectedItem.RandHPMin.ToString();
                MaxHPInput.text = CurrentlySelectedItem.RandHPMax.ToString();
                // Random table rows show force roll and hide grouping and HP, and grouping is
                // switched off.
                if (CurrentlySelectedItem.IsRandItem)
                {
                    // E.g. ForceRange -1 from AddRandomMonster leaves the toggle off, while 2
                    // turns it on with "2" in the field.
                    ForceRollToggle.isOn = CurrentlySelectedItem.ForceRange > 0 ? true : false;
                    ForceRollValueInput.text = CurrentlySelectedItem.ForceRange.ToString();
                    GroupQtys.isOn = false;
                    ForceRollToggle.gameObject.SetActive(true);
                    ForceRollValueInput.gameObject.SetActive(true);
                    GroupQtys.gameObject.SetActive(false);
                    RandomHPToggle.gameObject.SetActive(false);
                    MinHPInput.gameObject.SetActive(false);
                    MaxHPInput.gameObject.SetActive(false);
                }
                else
                {
                    ForceRollToggle.isOn = false;
                    // Matches the -1 that SaveLineChange stores when force roll is off.
                    ForceRollValueInput.text = "-1";
                    GroupQtys.isOn = CurrentlySelectedItem.GroupTogether;
                    ForceRollToggle.gameObject.SetActive(false);
                    ForceRollValueInput.gameObject.SetActive(false);
                    GroupQtys.gameObject.SetActive(true);
                    RandomHPToggle.gameObject.SetActive(true);
                    MinHPInput.gameObject.SetActive(true);
                    MaxHPInput.gameObject.SetActive(true);
                }
                // Quantity controls are shown for every non-NPC, non-temporary row.
                SingleQtyInput.gameObject.SetActive(true);
                RandomQtyToggle.gameObject.SetActive(true);
                MinQtyInput.gameObject.SetActive(true);
                MaxQtyInput.gameObject.SetActive(true);
            }
            else
            {
                // Temporary rows show only the single quantity besides the arrival round.
                SingleQtyInput.gameObject.SetActive(true);
                RandomQtyToggle.gameObject.SetActive(false);
                MinQtyInput.gameObject.SetActive(false);
                MaxQtyInput.gameObject.SetActive(false);
                RandomHPToggle.gameObject.SetActive(false);
                MinHPInput.gameObject.SetActive(false);
                MaxHPInput.gameObject.SetActive(false);
                ForceRollToggle.gameObject.SetActive(false);
                ForceRollValueInput.gameObject.SetActive(false);
                GroupQtys.gameObject.SetActive(false);
            }
            // The arrival round is filled and shown for every kind of row.
            ArrivalRoundInput.text = CurrentlySelectedItem.ArrivalRound.ToString();
            ChangeLinePanel.SetActive(true);
        }
        /// <summary>
        /// Parses every field, checks them in order, and writes all values into the selected row
        /// only when every check passes. A failed check puts a corrected value in the field and
        /// stops, leaving the panel open so Save can be pressed again.
        /// </summary>
        private void SaveLineChange()
        {
            // TryParse leaves 0 when the text is not a number, so empty or invalid fields fall
            // into the zero checks below.
            int.TryParse(SingleQtyInput.text, out int _SingleQty);
            int.TryParse(MinQtyInput.text, out int _MinQty);
            int.TryParse(MaxQtyInput.text, out int _MaxQty);
            int.TryParse(MinHPInput.text, out int _MinHP);
            int.TryParse(MaxHPInput.text, out int _MaxHP);
            // -1 is stored when force roll is off.
            int _ForceRange = -1;
            if (ForceRollToggle.isOn)
            {
                int.TryParse(ForceRollValueInput.text, out _ForceRange);
                // Temporary rows accept any force roll value; other rows need at least 1.
                if (_ForceRange <= 0 & !CurrentlySelectedItem.IsTemporary)
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("Force Roll must be more than zero<br>(Setting to 1)");
                    ForceRollValueInput.text = "1";
                    return;
                }
            }
            int.TryParse(ArrivalRoundInput.text, out int _ArrivalRound);
            // A single quantity of zero or less is reset to 1 in the field and nothing is saved.
            if (_SingleQty <= 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Single Quantity must be more than zero<br>(Setting to 1)");
                SingleQtyInput.text = "1";
            }
            else
            {
                // Temporary rows skip the quantity range and HP checks.
                if (!CurrentlySelectedItem.IsTemporary)
                {
                    // Ranged quantity needs min >= 0, max > 0 and min <= max. E.g. min 4 and max 2
                    // sets the min field to "2" and stops.
                    if (RandomQtyToggle.isOn)
                    {
                        if (_MinQty < 0)
                        {
                            CS_DialogModule.DialogController.DisplayInformationBox("Minimum Random Quantity must be zero or greater<br>(Setting to 1)");
                            MinQtyInput.text = "1";
                            return;
                        }
                        else if (_MaxQty <= 0)
                        {
                            CS_DialogModule.DialogController.DisplayInformationBox("Maximum Random Quantity must be more than zero<br>(Setting to 1)");
                            MaxQtyInput.text = "1";
                            return;
                        }
                        else if (_MinQty > _MaxQty)
                        {
                            CS_DialogModule.DialogController.DisplayInformationBox("Minimum Random Quantity cannot be greater than the Maximum<br>(Setting Min to Max)");
                            MinQtyInput.text = MaxQtyInput.text;
                            return;
                        }
                    }
                    else
                    {
                        // With random quantity off, both bound fields are set to mirror the single
                        // quantity.
                        MinQtyInput.text = SingleQtyInput.text;
                        MaxQtyInput.text = SingleQtyInput.text;
                    }
                    // The same three checks as for quantity, applied to the HP range.
                    if (RandomHPToggle.isOn)
                    {
                        if (_MinHP < 0)
                        {
                            CS_DialogModule.DialogController.DisplayInformationBox("Minimum Random HP Max must be zero or greater<br>(Setting to 1)");
                            MinHPInput.text = "1";
                            return;
                        }
                        else if (_MaxHP <= 0)
                        {
                            CS_DialogModule.DialogController.DisplayInformationBox("Maximum Random HP Max must be more than zero<br>(Setting to 1)");
                            MaxHPInput.text = "1";
                            return;
                        }
                        else if (_MinHP > _MaxHP)
                        {
                            CS_DialogModule.DialogController.DisplayInformationBox("Minimum Random HP Max cannot be greater than the Maximum<br>(Setting Min to Max)");
                            MinHPInput.text = MaxHPInput.text;
                            return;
                        }
                    }
                    else
                    {
                        // With random HP off, both HP fields are set to "0".
                        MinHPInput.text = "0";
                        MaxHPInput.text = "0";
                    }
                }
                // A negative arrival round is reset to 1 in the field and nothing is saved.
                if (_ArrivalRound < 0)
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("Arrival Round/Reinforcements value needs to be zero or above<br>(Setting to 1)");
                    ArrivalRoundInput.text = "1";
                }
                else
                {
                    // QtyLeft is reset to the new quantity along with Qty.
                    CurrentlySelectedItem.Qty = _SingleQty;
                    CurrentlySelectedItem.QtyLeft = _SingleQty;
                    CurrentlySelectedItem.GroupTogether = GroupQtys.isOn;
                    CurrentlySelectedItem.IsRandQty = RandomQtyToggle.isOn;
                    CurrentlySelectedItem.RandQtyMin = _MinQty;
                    CurrentlySelectedItem.RandQtyMax = _MaxQty;
                    CurrentlySelectedItem.IsRandHP = RandomHPToggle.isOn;
                    CurrentlySelectedItem.RandHPMin = _MinHP;
                    CurrentlySelectedItem.RandHPMax = _MaxHP;
                    CurrentlySelectedItem.ForceRange = _ForceRange;
                    CurrentlySelectedItem.ArrivalRound = _ArrivalRound;
                    // Redraws the edited row, scrolls to it and closes the panel.
                    ScrollListView.RefreshItemByItemIndex(TempEncounterList.IndexOf(CurrentlySelectedItem));
                    ScrollListView.MovePanelToItemIndex(TempEncounterList.IndexOf(CurrentlySelectedItem));
                    BC_CampaignPlayerElement.IsDirty = true;
                    ChangeLinePanel.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Opens a loot popup under this object. With an entry it edits that entry's title and
        /// value in place; with null it adds a new entry unless one with the same link or name is
        /// already listed. The popup is destroyed after its callback.
        /// </summary>
        private void AddEditLoot(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller, string _Type, string _Types)
        {
            CS_MonsterLootEditor _MonsterLootEditor = Instantiate(MonsterLootPopupPrefab, gameObject.transform).GetComponent<CS_MonsterLootEditor>();
            if (_ItemData != null)
            {
                _MonsterLootEditor.EditLootData(_ItemData, "", _Type, _Types,
                    (_Success, _) =>
                    {
                        if (_Success)
                        {
                            Data.DS_MonstersJSON.DS_MonsterLoot _EditedData = (Data.DS_MonstersJSON.DS_MonsterLoot)(_ItemData.Data);
                            // Title text: name only when SingleQty is 0, name and range when
                            // RandQty is set, otherwise name and single quantity. E.g. RandQty
                            // with MinQty 1 and MaxQty 4 gives "Name<pos=75%>1-4", placing the
                            // quantity at 75% of the line width.
                            _ItemData.Title = string.Format(_EditedData.SingleQty == 0 ? "{0}" : _EditedData.RandQty ? "{0}<pos=75%>{1}-{2}" : "{0}<pos=75%>{1}", _EditedData.Name, (_EditedData.RandQty ? _EditedData.MinQty : _EditedData.SingleQty), _EditedData.MaxQty);
                            _ItemData.Value = _EditedData.SingleQty;
                            // The entry keeps its ID, so only its displayed text changes.
                            _ListScroller.EditItemDisplayText(_ItemData.ID, _ItemData.Title);
                        }
                        // Runs whether or not the edit succeeded, so a cancelled popup is also
                        // removed.
                        if (_MonsterLootEditor != null) Destroy(_MonsterLootEditor.gameObject);
                    });
            }
            else
            {
                // New entry path: the result is checked for duplicates before it is listed.
                _MonsterLootEditor.NewLootData("", _Type, _Types,
                    (_Success, _Return) =>
                    {
                        if (_Success)
                        {
                            bool _LinkDuplicate = false;
                            // An entry linked to an existing item (Link > 0) is a duplicate when a
                            // listed entry has that link number. Any entry is a duplicate when a
                            // listed ID equals its name.
                            foreach (CS_ListScrollerItem item in _ListScroller.ListItemData)
                            {
                                if ((_Return.Data as Data.DS_MonstersJSON.DS_MonsterLoot).Link > 0 && item.ItemData.Data is Data.DS_MonstersJSON.DS_MonsterLoot _ListedLoot && _ListedLoot.Link == (_Return.Data as Data.DS_MonstersJSON.DS_MonsterLoot).Link)
                                {
                                    _LinkDuplicate = true;
                                    break;
                                }
                                else if (item.ItemData.ID == (_Return.Data as Data.DS_MonstersJSON.DS_MonsterLoot).Name)
                                {
                                    _LinkDuplicate = true;
                                    break;
                                }
                            }
                            if (!_LinkDuplicate)
                            {
                                // The returned entry is used as it is, with its ID, title and
                                // value filled in before adding.
                                _ItemData = _Return;
                                Data.DS_MonstersJSON.DS_MonsterLoot _EditedData = (Data.DS_MonstersJSON.DS_MonsterLoot)(_ItemData.Data);
                                // A new entry's ID is its name, matching the IDs built in
                                // OpenLootChangePanel.
                                _ItemData.ID = (_Return.Data as Data.DS_MonstersJSON.DS_MonsterLoot).Name;
                                _ItemData.Title = string.Format(_EditedData.SingleQty == 0 ? "{0}" : _EditedData.RandQty ? "{0}<pos=75%>{1}-{2}" : "{0}<pos=75%>{1}", _EditedData.Name, (_EditedData.RandQty ? _EditedData.MinQty : _EditedData.SingleQty), _EditedData.MaxQty);
                                _ItemData.Value = _EditedData.SingleQty;
                                _ListScroller.AddItem(_ItemData);
                            }
                            else CS_DialogModule.DialogController.DisplayInformationBox("This is already on the list.");
                        }
                        // Removes the popup after both outcomes, including a duplicate or a
                        // cancel.
                        if (_MonsterLootEditor != null) Destroy(_MonsterLootEditor.gameObject);
                    });
            }
        }

        /// <summary>
        /// Fills the loot scroller from TempLootList and shows the panel. Entries are copied back
        /// only by SaveLootChange; Cancel only hides the panel.
        /// </summary>
        private void OpenLootChangePanel()
        {
            // Clicking a listed entry opens it for editing through AddEditLoot with that entry's
            // data.
            LootScrollList.GenerateListView(TempLootList.Select(_LootList => new GenericMultiSelect
            {
                ID = _LootList.Name,
                Title = string.Format(_LootList.SingleQty == 0 ? "{0}" : _LootList.RandQty ? "{0}<pos=75%>{1}-{2}" : "{0}<pos=75%>{1}", _LootList.Name, (_LootList.RandQty ? _LootList.MinQty : _LootList.SingleQty), _LootList.MaxQty),
                Description = _LootList.Name,
                Data = _LootList
            }).ToList(), (x, y) => AddEditLoot(y.ItemData, LootScrollList, "Loot Item", "Loot Items"), null);
            ChangeLootPanel.SetActive(true);
        }
        /// <summary>
        /// Replaces TempLootList with one record per loot scroller entry, in list order, then marks
        /// the element dirty and closes the panel.
        /// </summary>
        private void SaveLootChange()
        {
            TempLootList.Clear();
            for(int i = 0; i < LootScrollList.ListItemData.Count; i++)
            {
                // The cast requires every entry's Data to be a DS_MonsterLoot, as built by
                // OpenLootChangePanel and the loot popup.
                Data.DS_MonstersJSON.DS_MonsterLoot _MonsterLootData = (Data.DS_MonstersJSON.DS_MonsterLoot)LootScrollList.ListItemData[i].ItemData.Data;
                // Each saved record is marked available and not temporary, whatever the earlier
                // record held.
                Data.DS_CampaignEncountersJSON.DS_CampaignEncounterLootData _NewLootData = new Data.DS_CampaignEncountersJSON.DS_CampaignEncounterLootData
                {
                    ForceRoll = _MonsterLootData.ForceRoll,
                    ForceVal = _MonsterLootData.ForceVal,
                    IsAvail = true,
                    IsTemp = false,
                    Link = _MonsterLootData.Link,
                    MaxQty = _MonsterLootData.MaxQty,
                    MinQty = _MonsterLootData.MinQty,
                    Name = _MonsterLootData.Name,
                    RandQty = _MonsterLootData.RandQty,
                    SingleQty = _MonsterLootData.SingleQty
                };
                TempLootList.Add(_NewLootData);
            }
            BC_CampaignPlayerElement.IsDirty = true;
            ChangeLootPanel.SetActive(false);
        }

        /// <summary>
        /// Asks for a display name for the selected row and waits for a dialog button before
        /// redrawing the row.
        /// </summary>
        private System.Collections.IEnumerator ChangeTheName()
        {
            bool _Continue = false;
            string _CurrentName;
            // Without a selection the coroutine ends at once.
            if (CurrentlySelectedItem != null) _CurrentName = CurrentlySelectedItem.OverrideName;
            else yield break;
            // The dialog starts with the current override name.
            ModalPanelDetails _ModelDetails = new ModalPanelDetails("Enter New Name", _CurrentName)
            {
                Button1Details = new EventButtonDetails("Cancel", () => { _Continue = true; }),
                Button2Details = new EventButtonDetails("Original Name", () => 
                {
                    // Original Name empties the override.
                    CurrentlySelectedItem.OverrideName = "";
                    _Continue = true;
                }),
                Button3Details = new EventButtonDetails("Save New Name", () => { }, (x) => 
                {
                    CurrentlySelectedItem.OverrideName = x;
                    _Continue = true;
                }),
            };
            CS_DialogModule.DialogController.GetInput(_ModelDetails);
            while (_Continue == false) yield return null;
            // Runs after any of the buttons, Cancel included, so the row is redrawn and marked
            // dirty even when nothing changed.
            ScrollListView.RefreshItemByItemIndex(TempEncounterList.IndexOf(CurrentlySelectedItem));
            ScrollListView.MovePanelToItemIndex(TempEncounterList.IndexOf(CurrentlySelectedItem));
            BC_CampaignPlayerElement.IsDirty = true;
        }

        /// <summary>
        /// Asks for friendly, neutral or enemy status for the selected row and waits for a choice
        /// before redrawing it.
        /// </summary>
        private System.Collections.IEnumerator ChangeAllegiance()
        {
            bool _Continue = false;
            int _CurrentAllegiance;
            if (CurrentlySelectedItem != null) _CurrentAllegiance = CurrentlySelectedItem.FriendlyStatus;
            else yield break;
            ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Change Allegiance?");
            // Closing the dialog ends the wait without changing the status.
            _ModelDetails.CloseDetails = new EventButtonDetails("", () => { _Continue = true; });
            _ModelDetails.Button1Details = new EventButtonDetails("Friend", () => 
            {
                CurrentlySelectedItem.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Friendly;
                _Continue = true; 
            });
            _ModelDetails.Button2Details = new EventButtonDetails("Neutral", () => 
            {
                CurrentlySelectedItem.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Neutral;
                _Continue = true;
            });
            _ModelDetails.Button3Details = new EventButtonDetails("Enemy", () => 
            {
                CurrentlySelectedItem.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Enemy;
                _Continue = true;
            });
            CS_DialogModule.DialogController.AskQuestion(_ModelDetails, false);
            while (_Continue == false) yield return null;
            // Runs after any choice or after closing the dialog, so the row is redrawn and marked
            // dirty either way.
            ScrollListView.RefreshItemByItemIndex(TempEncounterList.IndexOf(CurrentlySelectedItem));
            ScrollListView.MovePanelToItemIndex(TempEncounterList.IndexOf(CurrentlySelectedItem));
            BC_CampaignPlayerElement.IsDirty = true;
        }
    }
}
