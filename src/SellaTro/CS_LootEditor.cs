/*
 * Runs the loot page of the campaign editor, where the user builds the list of item and
 * random-table lines attached to one loot element. Loading finds the stored loot record for the
 * element and edits its line list in place, or starts a new list when no record exists. A
 * scrolling list view draws each line through OnGetItemByIndex, and a line becomes selected when
 * its row button is clicked. The add, move, remove and change actions all work on that selected
 * line. Every change sets the shared IsDirty flag. A new record is appended and written to JSON
 * only when saving finds no record for the element.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using SuperScrollView;

namespace SellaTro
{
    //--CLASS TO MANAGE LOOT EDITOR IN CAMPAIGN EDITOR-->
    public class CS_LootEditor : BC_CampaignEditor
    {
        /// <summary>
        /// Loot records whose ElementID matches this element. Only the first is used, and
        /// AdditionalFileSave creates a record only when this is null or empty.
        /// </summary>
        List<Data.DS_CampaignLootJSON.DS_CampaignLootData> TempHeader;
        /// <summary>
        /// Loot lines being edited. When a record exists this is the same List object as that
        /// record's LootItems, so edits change the loaded global data directly. Otherwise it is a
        /// fresh list that AdditionalFileSave attaches to a new record.
        /// </summary>
        List<Data.DS_CampaignLootJSON.DS_CampaignLootDataItemData> TempList;

        //-->
        Data.DS_CampaignLootJSON.DS_CampaignLootDataItemData CurrentlySelectedItem;

        [SerializeField]
        TMP_InputField ButtonTitleInput = null;     //<-- INPUT FIELD TO ALLOW EDITING THE BUTTON TITLE
        [SerializeField]
        TMP_InputField DescriptionInput = null;     //<-- INPUT FIELD TO ALLOW EDITING THE ELEMENT DESCRIPTION
        [SerializeField]
        Button AddLootButton = null;                 //<-- BUTTON TO ADD LOOT FROM THE EQUIPMENT COMPENDIUM
        [SerializeField]
        Button AddRandomLootButton = null;           //<-- BUTTON TO ADD LOOT FROM THE RANDOM LOOT COMPENDIUM

        //--->
        [Header("Scroll List View Setup")]
        [SerializeField]
        LoopListView2 ScrollListView = null;

        //--->
        [Header("Change Entry Setup")]
        [SerializeField]
        GameObject ChangeLinePanel = null;
        [SerializeField]
        TMP_InputField SingleQtyInput = null;
        [SerializeField]
        Toggle RandomQtyToggle = null;
        [SerializeField]
        Toggle ForceRollToggle = null;
        [SerializeField]
        TMP_InputField MinQtyInput = null;
        [SerializeField]
        TMP_InputField MaxQtyInput = null;
        [SerializeField]
        TextMeshProUGUI ForceRollValueHeader = null;
        [SerializeField]
        TMP_InputField ForceRollValueInput = null;
        [SerializeField]
        Button SaveLineButton = null;
        [SerializeField]
        Button CancelLineButton = null;

        //--->
        protected override void LoadExistingElementData()
        {
            //--DEFINE ELEMENT TYPE-->
            ElementData.ElementType = CS_GlobalCollections.ENUM_ElementType.Loot;

            //-POPULATE EXISTING ELEMENT DATA-->
            DescriptionInput.text = ElementData.Text;
            ButtonTitleInput.text = ElementData.Title;

            //-LOAD EXISTING LOOT-->
            PopulateScrollSelect();

            //-ADD A LISTENERS-->
            AddLootButton.onClick.AddListener(() => { AddLoot(); });
            AddRandomLootButton.onClick.AddListener(() => { AddRandomLoot(); });
            SaveLineButton.onClick.AddListener(() => { SaveLineChange(); });
            // Keeps the two quantity modes consistent when the toggle flips. Turning random on
            // seeds the single field from min. Turning it off collapses min and max onto the
            // single value, so single 4 gives min 4 and max 4.
            RandomQtyToggle.onValueChanged.AddListener((_IsRandomQuantity) => 
            {
                if (_IsRandomQuantity)
                    SingleQtyInput.text = MinQtyInput.text;
                else
                {
                    MinQtyInput.text = SingleQtyInput.text;
                    MaxQtyInput.text = SingleQtyInput.text;
                }

                // Hiding the target graphic removes the field's visible box as well as blocking
                // input, so only the active quantity mode looks editable.
                SingleQtyInput.targetGraphic.enabled = !_IsRandomQuantity;
                MinQtyInput.targetGraphic.enabled = _IsRandomQuantity;
                MaxQtyInput.targetGraphic.enabled = _IsRandomQuantity;

                SingleQtyInput.interactable = !_IsRandomQuantity;
                MinQtyInput.interactable = _IsRandomQuantity;
                MaxQtyInput.interactable = _IsRandomQuantity;
            });
            // The force roll value field is usable only while its toggle is on. SaveLineChange
            // ignores the field and stores -1 when the toggle is off.
            ForceRollToggle.onValueChanged.AddListener((_IsForceRoll) =>
            {
                ForceRollValueInput.targetGraphic.enabled = _IsForceRoll;
                ForceRollValueInput.interactable = _IsForceRoll;
            });
            // Cancel only hides the panel, so nothing typed there reaches the line. The panel
            // starts hidden until OpenLineChangePanel shows it.
            CancelLineButton.onClick.AddListener(() => ChangeLinePanel.SetActive(false));
            ChangeLinePanel.SetActive(false);
        }

        //--->
        protected override void PopulateNewElementData()
        {
            //-SAVE EDITABLE FIELDS-->
            ElementData.Text = DescriptionInput.text;
            // Only the title and description are copied here. The loot lines live in TempList and
            // reach storage through AdditionalFileSave or through the shared list itself.
            ElementData.Title = ButtonTitleInput.text;
        }

        //--->
        protected override IEnumerator AdditionalFileSave()
        {
            // When a record already exists, nothing is added or saved here, because edits went
            // straight into its LootItems. Otherwise a new record is built with this element's ID
            // and the current lines, added to the global loot data, and the whole loot JSON is
            // written.
            if (TempHeader == null || TempHeader.Count == 0)
            {
                BC_CampaignPlayerElement.IsDirty = true;
                Data.DS_CampaignLootJSON.DS_CampaignLootData _NewCampaignLootData = new Data.DS_CampaignLootJSON.DS_CampaignLootData();
                _NewCampaignLootData.ElementID = ElementData.ElementID;
                if (TempList != null)
                    _NewCampaignLootData.LootItems = TempList;
                CS_GlobalData.GlobalDataInstance.CampaignLootData.CampaignLootJSON.CampaignLootData.Add(_NewCampaignLootData);
                CS_GlobalData.GlobalDataInstance.CampaignLootData.SaveJSON();
            }

            // All the save work above runs before this single yield.
            yield return null;
        }

        //--POPULATE SCROLL SELECT-->
        void PopulateScrollSelect()
        {
            // Matches loot records by element ID. Where/ToList returns an empty list when nothing
            // matches, and that case falls to the else branch.
            TempHeader = CS_GlobalData.GlobalDataInstance.CampaignLootData.CampaignLootJSON.CampaignLootData.Where(s => s.ElementID.Equals(ElementData.ElementID)).ToList();
            if (TempHeader != null && TempHeader.Count > 0)
            {
                TempList = TempHeader[0].LootItems;
                // A record already marked as generated only triggers an information box. The lines
                // still load and stay editable.
                if (TempHeader[0].IsGenerated)
                    CS_DialogModule.DialogController.DisplayInformationBox("<b>Loot Already Generated</b><br>Temporary items are displayed in <color=red>RED</color> and will effect the loot when you go back to it.");
            }
            else
                TempList = new List<Data.DS_CampaignLootJSON.DS_CampaignLootDataItemData>();

            // The list always opens scrolled to the first line.
            int _ItemIndex = 0;

            ScrollListView.enabled = true;
            // Gives the list view the row count and the row builder. The view then calls
            // OnGetItemByIndex for each index it needs to show.
            ScrollListView.InitListView(TempList != null ? TempList.Count : 0, OnGetItemByIndex);

            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(_ItemIndex, 0);

            }
            else
            { 
                // With no lines there is nothing to select, so any earlier selection is dropped.
                CurrentlySelectedItem = null;
            }
        }

        //-->
        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            // Builds or reuses the row for one index. Out-of-range indexes and null lines return
            // null, so no row is drawn for them.
            if (index < 0 || index >= TempList.Count) return null;
            Data.DS_CampaignLootJSON.DS_CampaignLootDataItemData _ListNest = TempList[index];
            if (_ListNest == null) return null;

            LoopListViewItem2 _Item;
            // The selected line is found by reference through IndexOf and drawn with its own
            // prefab. All other rows use the plain prefab.
            if (CurrentlySelectedItem != null && index == TempList.IndexOf(CurrentlySelectedItem) )
                _Item = listView.NewListViewItem("ListItemLootElementSelected");
            else
                _Item = listView.NewListViewItem("ListItemLootElement");

            CS_ListItemLootElement _ListItemScript = _Item.GetComponent<CS_ListItemLootElement>();

            // List view items are pooled and reused, so Init runs only the first time a given item
            // instance is handed out.
            if (!_Item.IsInitHandlerCalled)
            {
                _Item.IsInitHandlerCalled = true;
                _ListItemScript.Init();
            }

            UnityEngine.Events.UnityAction<Data.DS_CampaignLootJSON.DS_CampaignLootDataItemData> _LineButtonAction =
                new UnityEngine.Events.UnityAction<Data.DS_CampaignLootJSON.DS_CampaignLootDataItemData>( (x) => 
                {
                    // Clicking the selected row again clears the selection, and clicking any other
                    // row selects it. Both the new and the old index are refreshed so they swap
                    // prefabs. Example: with row 2 selected, clicking row 5 selects 5 and redraws
                    // rows 5 and 2.
                    int _PreviouslySelected = TempList.IndexOf(CurrentlySelectedItem);
                    if (_PreviouslySelected != TempList.IndexOf(x))
                        CurrentlySelectedItem = x;
                    else
                        CurrentlySelectedItem = null;

                    ScrollListView.RefreshItemByItemIndex(TempList.IndexOf(CurrentlySelectedItem));
                    ScrollListView.RefreshItemByItemIndex(_PreviouslySelected);

                });
            // The move, remove and change buttons ignore this row's index and act on
            // CurrentlySelectedItem, so they affect whichever line is selected.
            UnityEngine.Events.UnityAction _MoveUpButtonAction =
                new UnityEngine.Events.UnityAction( () =>
                {
                    MoveLootLine(true);
                });
            UnityEngine.Events.UnityAction _RemoveButtonAction =
                new UnityEngine.Events.UnityAction(() =>
                {
                    RemoveLootLine();
                });
            UnityEngine.Events.UnityAction _MoveDownButtonAction =
                new UnityEngine.Events.UnityAction(() =>
                {
                    MoveLootLine(false);
                });
            UnityEngine.Events.UnityAction _ChangeButtonAction =
                new UnityEngine.Events.UnityAction(() =>
                {
                    OpenLineChangePanel();
                });



            // The row script receives the line, the five actions, whether the row is selected, and
            // its index.
            if (CurrentlySelectedItem != null && index == TempList.IndexOf(CurrentlySelectedItem))
                _ListItemScript.SetItemData(_ListNest, _LineButtonAction, _MoveUpButtonAction, _RemoveButtonAction, _MoveDownButtonAction, _ChangeButtonAction, true, index);
            else
                _ListItemScript.SetItemData(_ListNest, _LineButtonAction, _MoveUpButtonAction, _RemoveButtonAction, _MoveDownButtonAction, _ChangeButtonAction, false, index);

            return _Item;
        }

        //--ADD LOOT CLICK-->
        void AddLoot()
        {
            ModalPanelDetails<UnityEngine.Events.UnityAction<List<Data.DS_EquipmentJSON.DS_EquipmentItemData>>> _ComlpendiumDialog =
                new ModalPanelDetails<UnityEngine.Events.UnityAction<List<Data.DS_EquipmentJSON.DS_EquipmentItemData>>>("Equipment Compendium", "Equipment Compendium");
            _ComlpendiumDialog.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<Data.DS_EquipmentJSON.DS_EquipmentItemData>>>("Cancel", delegate { });
            // Only the first picked equipment entry, x[0], is used, so the callback expects at
            // least one selection.
            _ComlpendiumDialog.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<Data.DS_EquipmentJSON.DS_EquipmentItemData>>>("Add", delegate (List<Data.DS_EquipmentJSON.DS_EquipmentItemData> x) 
            {
                // Lines are matched by ItemName. A match also becomes the selection even if the
                // user then cancels the question below.
                CurrentlySelectedItem = TempList.Find(y => y.ItemName == x[0].Name);

                //-IF NOT FOUND THEN CREATE NEW AN ADD IT-->
                if (CurrentlySelectedItem == null)
                {
                    //-->
                    Data.DS_CampaignLootJSON.DS_CampaignLootDataItemData _NewLootnest = new Data.DS_CampaignLootJSON.DS_CampaignLootDataItemData();
                    // A new equipment line shows its own name, has quantity 1 with QtyLeft equal
                    // to it, and uses no random quantity or random table.
                    _NewLootnest.ItemName = x[0].Name;
                    _NewLootnest.OverrideName = x[0].Name;
                    _NewLootnest.Qty = 1;
                    _NewLootnest.QtyLeft = _NewLootnest.Qty;
                    _NewLootnest.IsTemporary = false;
                    _NewLootnest.IsRandQty = false;
                    _NewLootnest.IsRandItem = false;

                    TempList.Add(_NewLootnest);
                    CurrentlySelectedItem = _NewLootnest;

                    // Grows the row count, redraws the visible rows, then scrolls so the appended
                    // last line is at the top of the view.
                    ScrollListView.SetListItemCount(TempList.Count, false);
                    ScrollListView.RefreshAllShownItem();
                    ScrollListView.MovePanelToItemIndex(TempList.Count - 1, 0);
                    BC_CampaignPlayerElement.IsDirty = true;
                }
                else
                {
                    ModalPanelDetails _QuestionDialog = new ModalPanelDetails("\"" + CurrentlySelectedItem.ItemName + "\" Already Added", "Do you want to add another entry for this loot?");
                    _QuestionDialog.Button1Details = new EventButtonDetails("Cancel", delegate { });
                    // The "Increase Qty" choice appends a second, separate line with quantity 1
                    // and selects it. The existing line's quantity is left unchanged.
                    _QuestionDialog.Button2Details = new EventButtonDetails("Increase Qty", delegate 
                    {
                        Data.DS_CampaignLootJSON.DS_CampaignLootDataItemData _NewLootnest = new Data.DS_CampaignLootJSON.DS_CampaignLootDataItemData();
                        _NewLootnest.ItemName = x[0].Name;
                        _NewLootnest.OverrideName = x[0].Name;
                        _NewLootnest.Qty = 1;
                        _NewLootnest.QtyLeft = _NewLootnest.Qty;
                        _NewLootnest.IsTemporary = false;
                        _NewLootnest.IsRandQty = false;
                        _NewLootnest.IsRandItem = false;

                        TempList.Add(_NewLootnest);
                        CurrentlySelectedItem = _NewLootnest;

                        ScrollListView.SetListItemCount(TempList.Count, false);
                        ScrollListView.RefreshAllShownItem();
                        ScrollListView.MovePanelToItemIndex(TempList.Count - 1, 0);
                        BC_CampaignPlayerElement.IsDirty = true;

                    });
                    CS_DialogModule.DialogController.AskQuestionScroller(_QuestionDialog, true);
                }


            });
            CS_DialogGameModule.DialogController.EquipmentMultiSelectDialog(_ComlpendiumDialog, false);

        }

        //-->
        void AddRandomLoot()
        {

            ModalPanelDetails<UnityEngine.Events.UnityAction<List<Data.DS_RandomLootJSON.DS_RandomLootData>>> _ComlpendiumDialog =
                new ModalPanelDetails<UnityEngine.Events.UnityAction<List<Data.DS_RandomLootJSON.DS_RandomLootData>>>("Random Loot Compendium", "Random Loot Compendium");
            _ComlpendiumDialog.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<Data.DS_RandomLootJSON.DS_RandomLootData>>>("Cancel", delegate { });
            // As with equipment, only the first picked table, x[0], is used.
            _ComlpendiumDialog.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<Data.DS_RandomLootJSON.DS_RandomLootData>>>("Add", delegate (List<Data.DS_RandomLootJSON.DS_RandomLootData> x) 
            {
                // Random table lines are matched by TableID rather than by name.
                CurrentlySelectedItem = TempList.Find(y => y.TableID == x[0].TableID);
                if (CurrentlySelectedItem == null)
                {
                    Data.DS_CampaignLootJSON.DS_CampaignLootDataItemData _NewLootnest = new Data.DS_CampaignLootJSON.DS_CampaignLootDataItemData();
                    _NewLootnest.ItemName = x[0].TableName;
                    // A table line keeps the table name in ItemName and an empty OverrideName, and
                    // carries the TableID.
                    _NewLootnest.OverrideName = "";
                    _NewLootnest.TableID = x[0].TableID;
                    _NewLootnest.Qty = 1;
                    _NewLootnest.QtyLeft = _NewLootnest.Qty;
                    _NewLootnest.IsTemporary = false;
                    _NewLootnest.IsRandQty = false;
                    // IsRandItem makes OpenLineChangePanel show the force roll controls for this
                    // line. ForceRange -1 is the "no forced roll" value that SaveLineChange also
                    // stores when the toggle is off.
                    _NewLootnest.IsRandItem = true;
                    _NewLootnest.ForceRange = -1;

                    TempList.Add(_NewLootnest);
                    CurrentlySelectedItem = _NewLootnest;

                    ScrollListView.SetListItemCount(TempList.Count, false);
                    ScrollListView.RefreshAllShownItem();
                    ScrollListView.MovePanelToItemIndex(TempList.Count - 1, 0);
                    BC_CampaignPlayerElement.IsDirty = true;
                }
                else
                {
                    ModalPanelDetails _QuestionDialog = new ModalPanelDetails("\"" + x[0].TableName + "\" Already Added", "Do you want to increase the quantity to double up on the random loot?");
                    _QuestionDialog.Button1Details = new EventButtonDetails("Cancel", delegate { });
                    _QuestionDialog.Button2Details = new EventButtonDetails("Increase Qty", delegate 
                    {
                        // For tables, a repeat pick raises the existing line instead of adding a
                        // new one, and QtyLeft is reset to match. Example: Qty 2 becomes 3, and
                        // QtyLeft becomes 3.
                        CurrentlySelectedItem.Qty += 1;
                        CurrentlySelectedItem.QtyLeft = CurrentlySelectedItem.Qty;
                        ScrollListView.RefreshItemByItemIndex(TempList.IndexOf(CurrentlySelectedItem));
                        ScrollListView.MovePanelToItemIndex(TempList.IndexOf(CurrentlySelectedItem), 0);
                        BC_CampaignPlayerElement.IsDirty = true;
                    });
                    CS_DialogModule.DialogController.AskQuestionScroller(_QuestionDialog, true);
                }
            });
            CS_DialogGameModule.DialogController.RandomLootMultiSelectDialog(_ComlpendiumDialog, false);
        }

        //-->
        void MoveLootLine(bool _MoveUp)
        {
            // Does nothing without a selection, or when the selected line is no longer in the
            // list, for example after it was removed.
            if (CurrentlySelectedItem == null || TempList.IndexOf(CurrentlySelectedItem) < 0) return;

            int _ItemIndex = TempList.IndexOf(CurrentlySelectedItem);

            // Stops at the ends. Up is blocked at index 0, and down is blocked at the last index.
            if (_MoveUp && _ItemIndex == 0) return;
            else if (!_MoveUp && _ItemIndex >= TempList.Count - 1) return;

            //-CHANGE LIST-->
            Data.DS_CampaignLootJSON.DS_CampaignLootDataItemData _LootNest = CurrentlySelectedItem;
            // Swaps with the neighbour by removing and reinserting. With [A,B,C] and B selected,
            // moving up gives [B,A,C], and moving down inserts at index 2 of [A,C] to give
            // [A,C,B].
            TempList.RemoveAt(_ItemIndex);
            TempList.Insert(_MoveUp ? _ItemIndex - 1 : _ItemIndex + 1, _LootNest);
            CurrentlySelectedItem = _LootNest;

            //-REFRESH DATA-->
            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();
            ScrollListView.MovePanelToItemIndex(TempList.IndexOf(CurrentlySelectedItem), 0);
            BC_CampaignPlayerElement.IsDirty = true;
        }

        //-->
        void RemoveLootLine()
        {
            // Asks for confirmation before removing the selected line. "Yes" is the first button
            // here.
            if (CurrentlySelectedItem == null) return;

            ModalPanelDetails _QuestionDialog = new ModalPanelDetails("Remove \"" + CurrentlySelectedItem.ItemName + "\"", "Are you absolutely sure you want to remove \"" + CurrentlySelectedItem.ItemName + "\"?");
            _QuestionDialog.Button1Details = new EventButtonDetails("Yes", delegate 
            {
                // The list may have changed while the dialog was open, so the index is checked
                // again. The selection still points at the removed line afterwards, so its IndexOf
                // is -1, and MoveLootLine and this check treat that as nothing to act on.
                if (TempList.IndexOf(CurrentlySelectedItem) < 0) return;
                int _PriorPosition = TempList.IndexOf(CurrentlySelectedItem);
                TempList.RemoveAt(TempList.IndexOf(CurrentlySelectedItem));
                ScrollListView.SetListItemCount(TempList.Count, false);
                ScrollListView.RefreshAllShownItem();
                // Scrolls to the line just above where the removed line used to be.
                ScrollListView.MovePanelToItemIndex(_PriorPosition - 1, 0);
                BC_CampaignPlayerElement.IsDirty = true;
            });
            _QuestionDialog.Button2Details = new EventButtonDetails("No", delegate { });
            CS_DialogModule.DialogController.AskQuestionScroller(_QuestionDialog, true);
        }

        //-->
        void SetUpChangePanelDisplay()
        {
        }

        //-->
        void OpenLineChangePanel()
        {
            //-SETUP PANEL DATA-->
            // The toggle is set first: turning it on copies the min field, still holding the
            // previous line's value, into the single quantity, which is then set from this line.
            RandomQtyToggle.isOn = CurrentlySelectedItem.IsRandQty;
            // Reads CurrentlySelectedItem directly, so a line must be selected before the panel
            // opens.
            SingleQtyInput.text = CurrentlySelectedItem.Qty.ToString();
            if (RandomQtyToggle.isOn)
            {
                MinQtyInput.text = CurrentlySelectedItem.RandQtyMin.ToString();
                MaxQtyInput.text = CurrentlySelectedItem.RandQtyMax.ToString();
            }
            else
            {
                // For a fixed quantity, min and max mirror the single value, so switching to
                // random later starts from a range of one value.
                MinQtyInput.text = SingleQtyInput.text;
                MaxQtyInput.text = SingleQtyInput.text;
            }

            if (CurrentlySelectedItem.IsRandItem)
            {
                // Force roll counts as set only when ForceRange is above zero. The field still
                // shows the raw value, including -1.
                ForceRollToggle.isOn = CurrentlySelectedItem.ForceRange > 0;
                ForceRollValueInput.text = CurrentlySelectedItem.ForceRange.ToString();

                ForceRollValueHeader.gameObject.SetActive(true);
                ForceRollToggle.gameObject.SetActive(true);
                ForceRollValueInput.gameObject.SetActive(true);
            }
            else
            {
                // Lines that are not random tables hide the force roll controls and reset them to
                // off and -1, so saving stores -1 for them.
                ForceRollToggle.isOn = false;
                ForceRollValueInput.text = "-1";

                ForceRollValueHeader.gameObject.SetActive(false);
                ForceRollToggle.gameObject.SetActive(false);
                ForceRollValueInput.gameObject.SetActive(false);
            }

            //-OPEN PANEL-->
            ChangeLinePanel.SetActive(true);
        }

        //-->
        void SaveLineChange()
        {
            int _SingleQty;
            // TryParse leaves the value at 0 when the text is empty or not a number, so bad input
            // fails the checks below.
            int.TryParse(SingleQtyInput.text, out _SingleQty);

            int _MinQty;
            int.TryParse(MinQtyInput.text, out _MinQty);

            int _MaxQty;
            int.TryParse(MaxQtyInput.text, out _MaxQty);

            int _ForceRng;
            if (ForceRollToggle.isOn)
            {
                int.TryParse(ForceRollValueInput.text, out _ForceRng);
                // A force roll of zero or less stops the save after resetting the field to 1. The
                // user must press save again.
                if (_ForceRng <= 0)
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("Force Roll must be more than zero<br>(Setting to 1)");
                    ForceRollValueInput.text = "1";
                    return;
                }
            }
            else
                _ForceRng = -1;

            //--> VALIDATE
            if (_SingleQty <= 0)
            {
                // Only the first failing check is reported, and only its field is corrected.
                // Nothing is stored until every check passes. Min and max are checked even in
                // fixed mode, where they hold the single value copied when the panel opened or the
                // toggle was turned off.
                CS_DialogModule.DialogController.DisplayInformationBox("Single Quantity must be more than zero<br>(Setting to 1)");
                SingleQtyInput.text = "1";
            }
            else if (_MinQty < 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Minimum Random Quantity must be zero or greater<br>(Setting to 1)");
                MinQtyInput.text = "1";
            }
            else if (_MaxQty <= 0)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Maximum Random Quantity must be more than zero<br>(Setting to 1)");
                MaxQtyInput.text = "1";
            }
            else if (_MinQty > _MaxQty)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Minimum Random Quantity cannot be greater than the Maximum<br>(Setting Min to Max)");
                // Example: with min 5 and max 2, min is rewritten to 2 and the line stays
                // unchanged until saved again.
                MinQtyInput.text = _MaxQty.ToString();
            }
            else
            { 
                //-->
                CurrentlySelectedItem.Qty = _SingleQty;
                // Saving resets QtyLeft to the new quantity. Min and max are stored whatever the
                // random toggle says.
                CurrentlySelectedItem.QtyLeft = _SingleQty;
                CurrentlySelectedItem.IsRandQty = RandomQtyToggle.isOn;
                CurrentlySelectedItem.RandQtyMin = _MinQty;
                CurrentlySelectedItem.RandQtyMax = _MaxQty;
                CurrentlySelectedItem.ForceRange = _ForceRng;

                //-->
                ScrollListView.RefreshItemByItemIndex(TempList.IndexOf(CurrentlySelectedItem));
                // Redraws just this line's row, scrolls to it and closes the panel.
                ScrollListView.MovePanelToItemIndex(TempList.IndexOf(CurrentlySelectedItem), 0);
                BC_CampaignPlayerElement.IsDirty = true;
                ChangeLinePanel.SetActive(false);
            }
        }


    }
}
