/*
 * Drives a Unity panel that creates or edits one monster loot entry: either a named equipment item
 * or a link to a random loot table, with a fixed or random quantity and an optional forced roll.
 * NewLootData or EditLootData must be called before the panel is used. Each one fills the widgets
 * and stores the target record and the callback, and the first call also wires the button and
 * toggle listeners. The listeners open modal dialogs and write the picked values back into the
 * widgets and into the Link, RandomLootData and LootType fields. SaveData checks the widgets,
 * copies them into the record held by ItemData and passes it to the stored callback, while Cancel
 * passes false with no data.
 */
namespace SellaTro
{
   using System.Collections.Generic;
   using TMPro;
   using UnityEngine;
   using UnityEngine.Events;
   using UnityEngine.UI;
   using SellaTro.Data;

   public class CS_MonsterLootEditor : MonoBehaviour
   {
      [Header("Main")]
      [SerializeField] private TextMeshProUGUI TitleText = null;
      [SerializeField] private Button          SaveButton = null;
      [SerializeField] private Button          CancelButton = null;
      [Header("Fields")]
      [SerializeField] private CS_EditWithButton NameEditor = null;
      [SerializeField] private CS_EditWithButton SingleQtyEditor = null;
      [SerializeField] private Toggle             RandomQty = null;
      [SerializeField] private CS_EditWithButton QtyMinEditor = null;
      [SerializeField] private CS_EditWithButton QtyMaxEditor = null;
      [SerializeField] private Toggle             ForceRoll = null;
      [SerializeField] private CS_EditWithButton ForceValEditor = null;

      /// <summary>
      /// Table ID of the chosen random loot list, copied from TableID; 0 marks a single named
      /// equipment item.
      /// </summary>
      private uint Link;

      /// <summary>
      /// Wrapper handed back to the caller on save; its Data property holds the loot record that
      /// SetData writes into.
      /// </summary>
      private GenericMultiSelect ItemData = null;   
      private DS_MonstersJSON.DS_MonsterLoot MonsterLoot = null;
      private UnityAction<bool, GenericMultiSelect> SaveAction = null;
      /// <summary>
      /// The chosen random loot table, kept so its Dice can bound the forced roll value; null after
      /// a single item is picked.
      /// </summary>
      private DS_RandomLootJSON.DS_RandomLootData RandomLootData = null;
      private string LootType = null;
      /// <summary>
      /// Stops listeners from being added again on later opens, which would make one click run
      /// several handlers and open several dialogs.
      /// </summary>
      private bool ComponentsSetUp = false;

      private void SetUpComponents(string _Type, string _Types)
      {
         // Set before the guard so that prompt text, built from this field when a button is
         // clicked, uses the latest type even after setup has already run.
         LootType = _Type;
         if (ComponentsSetUp)
            return;
         ComponentsSetUp = true;
         NameEditor.InputFieldButton.onClick.AddListener(() =>
         {
            ModalPanelDetails questionBox = new ModalPanelDetails("Equipment or Random Equipment", "Do you want to include a named item or a random list of equipment?");
            questionBox.Button1Details = new EventButtonDetails("Random List", () =>
            {
               ModalPanelDetails<UnityAction<List<DS_RandomLootJSON.DS_RandomLootData>>> dialogBox = new ModalPanelDetails<UnityAction<List<DS_RandomLootJSON.DS_RandomLootData>>>("Random Loot Compendium", "Random Loot Compendium");
               dialogBox.Button1Details = new EventButtonDetails<UnityAction<List<DS_RandomLootJSON.DS_RandomLootData>>>("Cancel", (List<DS_RandomLootJSON.DS_RandomLootData> _Item) => { });
               dialogBox.Button2Details = new EventButtonDetails<UnityAction<List<DS_RandomLootJSON.DS_RandomLootData>>>("Accept", (List<DS_RandomLootJSON.DS_RandomLootData> _Item) =>
               {
                  // Only the first picked table is used; an empty list leaves the current choice
                  // untouched.
                  if (_Item.Count > 0)
                  {
                     RandomLootData = _Item[0];
                     NameEditor.AssignValues(_Item[0].TableName);
                     Link = _Item[0].TableID;
                     // Picking a table resets the forced roll to off with value 1, but makes the
                     // toggle usable, because a forced roll needs the table's dice.
                     ForceRoll.isOn = false;
                     ForceValEditor.AssignValuesInt(1);
                     ForceRoll.interactable = true;
                     ForceValEditor.SetEnabled(false);
                  }
               });
               CS_DialogGameModule.DialogController.RandomLootMultiSelectDialog(dialogBox);
            });
            questionBox.Button2Details = new EventButtonDetails("Single Item", () =>
            {
               ModalPanelDetails<UnityAction<List<DS_EquipmentJSON.DS_EquipmentItemData>>> dialogBox = new ModalPanelDetails<UnityAction<List<DS_EquipmentJSON.DS_EquipmentItemData>>>("Equipment Compendium", "Equipment Compendium");
               dialogBox.Button1Details = new EventButtonDetails<UnityAction<List<DS_EquipmentJSON.DS_EquipmentItemData>>>("Cancel", (List<DS_EquipmentJSON.DS_EquipmentItemData> _Item) => { });
               dialogBox.Button2Details = new EventButtonDetails<UnityAction<List<DS_EquipmentJSON.DS_EquipmentItemData>>>("Accept", (List<DS_EquipmentJSON.DS_EquipmentItemData> _Item) =>
               {
                  if (_Item.Count > 0)
                  {
                     // Picking a named item drops any table, sets Link back to 0 and locks the
                     // forced roll off.
                     RandomLootData = null;
                     NameEditor.AssignValues(_Item[0].Name);
                     Link = 0;
                     ForceRoll.isOn = false;
                     ForceRoll.interactable = false;
                     ForceValEditor.SetEnabled(false);
                  }
               });
               // The current name is passed as the selection to show, or null when nothing has
               // been picked yet.
               CS_DialogGameModule.DialogController.EquipmentMultiSelectDialog(dialogBox, false, string.IsNullOrEmpty(NameEditor.GetDBValue()) ? null : NameEditor.GetDBValue());
            });
            CS_DialogModule.DialogController.AskQuestion(questionBox);
         });

         SingleQtyEditor.InputFieldButton.onClick.AddListener(() =>
         {
            ModalPanelDetails<UnityAction<int>> dialogBox = new ModalPanelDetails<UnityAction<int>>("", "Select the new " + LootType + " value?  Set to {0}.");
            dialogBox.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", (int _ValueToAssign) =>
            {
               // Copying into min and max keeps a collapsed range, so picking 3 gives 3 to 3 if
               // random quantity is turned on later.
               SingleQtyEditor.AssignValuesInt(_ValueToAssign);
               QtyMinEditor.AssignValues(SingleQtyEditor);
               QtyMaxEditor.AssignValues(SingleQtyEditor);
            });
            // The dialog allows any int here; values of zero or below are only rejected later by
            // ValidateData.
            CS_DialogModule.DialogController.GetQuickIntAdv(dialogBox, SingleQtyEditor.GetDBValueInt(), int.MinValue, int.MaxValue);
         });
         QtyMinEditor.InputFieldButton.onClick.AddListener(() =>
         {
            ModalPanelDetails<UnityAction<int>> dialogBox = new ModalPanelDetails<UnityAction<int>>("", "Select the minimum quantity " + LootType + " value?  Set to {0}.");
            dialogBox.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", (int _ValueToAssign) =>
            {
               QtyMinEditor.AssignValuesInt(_ValueToAssign);
               // Picking a minimum also sets the single quantity field to 1.
               SingleQtyEditor.AssignValues("1");
            });
            // The minimum may be zero, while the maximum dialog below starts at one.
            CS_DialogModule.DialogController.GetQuickIntAdv(dialogBox, QtyMinEditor.GetDBValueInt(), 0, int.MaxValue);
         });
         QtyMaxEditor.InputFieldButton.onClick.AddListener(() =>
         {
            ModalPanelDetails<UnityAction<int>> dialogBox = new ModalPanelDetails<UnityAction<int>>("", "Select the maximum quantity " + LootType + " value?  Set to {0}.");
            dialogBox.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", (int _ValueToAssign) =>
            {
               QtyMaxEditor.AssignValuesInt(_ValueToAssign);
            });
            CS_DialogModule.DialogController.GetQuickIntAdv(dialogBox, QtyMaxEditor.GetDBValueInt(), 1, int.MaxValue);
         });
         RandomQty.onValueChanged.AddListener((bool _IsRandomQuantity) =>
         {
            // Turning random on copies min into the single field; turning it off collapses min and
            // max to the single value, so a fixed 4 becomes the range 4 to 4.
            if (_IsRandomQuantity)
            {
               SingleQtyEditor.AssignValues(QtyMinEditor);
            }
            else
            {
               QtyMinEditor.AssignValues(SingleQtyEditor);
               QtyMaxEditor.AssignValues(SingleQtyEditor);
            }
            SingleQtyEditor.SetEnabled(!_IsRandomQuantity);
            QtyMinEditor.SetEnabled(_IsRandomQuantity);
            QtyMaxEditor.SetEnabled(_IsRandomQuantity);
         });

         ForceRoll.onValueChanged.AddListener((bool _IsForceRoll) =>
         {
            ForceValEditor.SetEnabled(_IsForceRoll);
         });

         ForceValEditor.InputFieldButton.onClick.AddListener(() =>
         {
            // Looks up the draw roll type named by the table's Dice. The toggle is only
            // interactable once a table has been chosen.
            DS_DrawRollTypesJSON.DS_DrawRollTypeData TempDrawRoll = CS_GlobalData.GlobalDataInstance.DrawRollTypesData.GetDrawRoll(RandomLootData.Dice);
            if (TempDrawRoll != null)
            {
               ModalPanelDetails<UnityAction<int>> dialogBox = new ModalPanelDetails<UnityAction<int>>("", "Select the force roll for this " + LootType + " value?  Set to {0}.");
               dialogBox.Button1Details = new EventButtonDetails<UnityAction<int>>("OK", (int _ValueToAssign) =>
               {
                  ForceValEditor.AssignValuesInt(_ValueToAssign);
               });
               // Bounds the forced value by the dice's face count, so a draw roll with 6 faces
               // allows 1 to 6.
               CS_DialogModule.DialogController.GetQuickIntAdv(dialogBox, ForceValEditor.GetDBValueInt(), 1, TempDrawRoll.FaceData.Count);
            }
            else
               CS_DialogModule.DialogController.DisplayInformationBox("Invalid Dice", "This Random Loot has an invalid dice type.  Check in the random loot editor.");
         });

         SaveButton.onClick.AddListener(() => SaveData());
         CancelButton.onClick.AddListener(() => Cancel());
      }

      private List<GenericMultiSelect> GetPickList()
      {
         return null;
      }

      /// <summary>
      /// Starts a fresh record and wraps it in a new GenericMultiSelect, so nothing the caller
      /// holds changes until the callback hands the wrapper over.
      /// </summary>
      public void NewLootData(string _Header, string _Type, string _Types, UnityAction<bool, GenericMultiSelect> _SaveAction)
      {
         ItemData = new GenericMultiSelect();
         MonsterLoot = new DS_MonstersJSON.DS_MonsterLoot();
         ItemData.Data = MonsterLoot;
         SaveAction = _SaveAction;
         // Listeners are added on the first call only; later calls just update the type text.
         SetUpComponents(_Type, _Types);

         TitleText.text = _Header;
         NameEditor.AssignValues("");
         SingleQtyEditor.AssignValuesInt(1);
         // Setting isOn fires onValueChanged only when the value actually changes; the min and max
         // assignments after it overwrite anything the listener copied.
         RandomQty.isOn = false;
         QtyMinEditor.AssignValuesInt(1);
         QtyMaxEditor.AssignValuesInt(1);
         ForceRoll.isOn = false;
         ForceValEditor.AssignValuesInt(1);
         Link = 0;
         ForceRoll.isOn = false;
         ForceRoll.interactable = false;
         ForceValEditor.SetEnabled(false);
      }

      public void EditLootData(GenericMultiSelect _ItemData, string _Header, string _Type, string _Types, UnityAction<bool, GenericMultiSelect> _SaveAction)
      {
         // Works on the caller's own record; SetData later changes this same object in place.
         MonsterLoot = _ItemData.Data as DS_MonstersJSON.DS_MonsterLoot;
         ItemData = _ItemData;
         SaveAction = _SaveAction;
         SetUpComponents(_Type, _Types);

         TitleText.text = _Header;
         NameEditor.AssignValues(MonsterLoot.Name);
         SingleQtyEditor.AssignValuesInt(MonsterLoot.SingleQty);
         // The toggle is set before min and max, so values copied by its listener are replaced by
         // the stored ones. For example, RandQty false with SingleQty 4 gives min 4 and max 4.
         RandomQty.isOn = MonsterLoot.RandQty;
         QtyMinEditor.AssignValuesInt(MonsterLoot.RandQty ? MonsterLoot.MinQty : MonsterLoot.SingleQty);
         QtyMaxEditor.AssignValuesInt(MonsterLoot.RandQty ? MonsterLoot.MaxQty : MonsterLoot.SingleQty);
         Link = MonsterLoot.Link;
         // Restores RandomLootData by matching TableID against Link, so the forced roll dialog can
         // find the dice; the first match wins.
         foreach (var TempData in CS_GlobalData.GlobalDataInstance.RandomLootTableData.RandomLootJSON.RandomLootData)
         {
            if (TempData.TableID == Link)
            {
               RandomLootData = TempData;
               break;
            }
         }
         // The forced roll is restored only when the entry links to a table that is still found;
         // otherwise it is forced off and locked. A stored ForceRoll of false shows value 1.
         if (Link > 0 && RandomLootData != null)
         {
            ForceRoll.isOn = MonsterLoot.ForceRoll;
            ForceValEditor.AssignValuesInt(MonsterLoot.ForceRoll ? MonsterLoot.ForceVal : 1);
            ForceRoll.interactable = true;
            ForceValEditor.SetEnabled(ForceRoll.isOn, ForceRoll.isOn);
         }
         else
         {
            ForceRoll.isOn = false;
            ForceRoll.interactable = false;
            ForceValEditor.SetEnabled(false);
         }
      }

      private void SetData(string _Name, int _SingleQty, bool _RandQty, int _MinQty, int _MaxQty, bool _ForceRoll, int _ForceVal, uint _Link)
      {
         // Re-reads the record from ItemData and overwrites every field, so the callback receives
         // the same object with the new values.
         MonsterLoot = ItemData.Data as DS_MonstersJSON.DS_MonsterLoot;
         MonsterLoot.Name         = _Name;
         MonsterLoot.SingleQty    = _SingleQty;
         MonsterLoot.RandQty      = _RandQty;
         MonsterLoot.MinQty       = _MinQty;
         MonsterLoot.MaxQty       = _MaxQty;
         MonsterLoot.ForceRoll    = _ForceRoll;
         MonsterLoot.ForceVal     = _ForceVal;
         MonsterLoot.Link         = _Link;
      }

      private bool ValidateData()
      {
         // Rules are checked in order and the first failure shows a message and returns false,
         // usually after resetting the offending field; the user then has to press Save again.
         if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
         {
            CS_DialogModule.DialogController.DisplayInformationBox("You have not picked a equipment item or random loot list.");
            return false;
         }
         if (SingleQtyEditor.GetDBValueInt() <= 0)
         {
            CS_DialogModule.DialogController.DisplayInformationBox("Single Quantity must be more than zero<br>(Setting to 1)");
            SingleQtyEditor.AssignValuesInt(1);
            return false;
         }
         // Min and max are only checked when random quantity is on; otherwise their values are
         // stored unchecked.
         if (RandomQty.isOn)
         {
            if (QtyMinEditor.GetDBValueInt() < 0)
            {
               CS_DialogModule.DialogController.DisplayInformationBox("Minimum Random Quantity must be zero or greater<br>(Setting to 1)");
               QtyMinEditor.AssignValuesInt(1);
               return false;
            }
            if (QtyMaxEditor.GetDBValueInt() <= 0)
            {
               CS_DialogModule.DialogController.DisplayInformationBox("Maximum Random Quantity must be more than zero<br>(Setting to 1)");
               QtyMaxEditor.AssignValuesInt(1);
               return false;
            }
            // A minimum above the maximum is rejected even when each bound passed its own check.
            if (QtyMinEditor.GetDBValueInt() > QtyMaxEditor.GetDBValueInt())
            {
               CS_DialogModule.DialogController.DisplayInformationBox("Minimum Random Quantity cannot be greater than the Maximum<br>(Setting Min to Max)");
               QtyMaxEditor.AssignValues(QtyMinEditor);
               return false;
            }
         }
         // Only the lower bound is checked here; the upper bound comes from the dice face count in
         // the forced roll dialog.
         if (ForceRoll.isOn && ForceValEditor.GetDBValueInt() <= 0)
         {
            CS_DialogModule.DialogController.DisplayInformationBox("Force Roll must be more than zero<br>(Setting to 1)");
            ForceValEditor.AssignValuesInt(1);
            return false;
         }
         return true;
      }

      private void Cancel()
      {
         // Passes false with a null wrapper, so the callback must not read the data on cancel.
         SaveAction?.Invoke(false, null);
      }

      private void SaveData()
      {
         if (!ValidateData())
            return;

         // Link is 0 after a single item pick or a new record, so both branches store the current
         // Link.
         if (Link != 0)
            SetData(NameEditor.GetDBValue(), SingleQtyEditor.GetDBValueInt(), RandomQty.isOn, QtyMinEditor.GetDBValueInt(), QtyMaxEditor.GetDBValueInt(), ForceRoll.isOn, ForceValEditor.GetDBValueInt(), Link);
         else
            SetData(NameEditor.GetDBValue(), SingleQtyEditor.GetDBValueInt(), RandomQty.isOn, QtyMinEditor.GetDBValueInt(), QtyMaxEditor.GetDBValueInt(), ForceRoll.isOn, ForceValEditor.GetDBValueInt(), 0);
         // The callback receives the wrapper made in NewLootData or passed to EditLootData, now
         // holding the saved values.
         SaveAction?.Invoke(true, ItemData);
      }
   }
}
