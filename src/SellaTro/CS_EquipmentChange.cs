/*
 * Shows a quantity-change dialog for one stored item of the active character. DisplayDialog stores
 * the item lookups, the storage list, the panel showing the item and an optional weight label. It
 * then sets the header and the description template and calls the base display with no label. The
 * overrides supply the starting value, the description text and the save step. The save step
 * writes the clamped quantity to the item and its panel, may drop the item from storage, refreshes
 * the load text, saves the sheet list, repoints the networking player entries to the active
 * character and finally calls Result.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using SellaTro.Data;
namespace SellaTro
{
  public class CS_EquipmentChange : BC_SimpleQtyChange
  {
    BC_CharacterSheetPanel EquipmentPanel;
    UnityEngine.Events.UnityAction Result = null;
    TextMeshProUGUI WeightLabel;
    DS_EquipmentJSON.DS_EquipmentItemData EquipmentLookup = null;
    DS_CharacterSingleJSON.DS_StorageItemData CharacterItemLookup = null;
    List<DS_CharacterSingleJSON.DS_StorageItemData> StorageItemDataList = null;
    public void DisplayDialog(UnityEngine.Events.UnityAction _Result, DS_EquipmentJSON.DS_EquipmentItemData _EquipmentLookup, DS_CharacterSingleJSON.DS_StorageItemData _CharacterItemLookup, List<DS_CharacterSingleJSON.DS_StorageItemData> _StorageItemDataList, BC_CharacterSheetPanel _EquipmentPanel, TextMeshProUGUI _Label = null)
    {
      Result = _Result;
      EquipmentLookup = _EquipmentLookup;
      CharacterItemLookup = _CharacterItemLookup;
      StorageItemDataList = _StorageItemDataList;
      EquipmentPanel = _EquipmentPanel;
      WeightLabel = _Label;
      // The panel is taken to be either an equipment panel or an attack text panel. The first case
      // uses its visible text for the header, the second its display name.
      if (EquipmentPanel is CS_EquipmentPanel)
        DialogHeader.text = (EquipmentPanel as CS_EquipmentPanel).EquipmentText.text + " Quantity";
      else
        DialogHeader.text = (EquipmentPanel as CS_AttackTextPanel).DisplayName + " Quantity";
      // The placeholders are {0} old quantity, {1} new quantity, {2} a colour name for the sign of
      // the change, {3} the signed difference and {4} the item description. RefreshDetails fills
      // them.
      DescriptionFormat = "You are changing the Equipment quantity from <color=yellow>{0}</color> to <color=yellow>{1}</color> (<color={2}>{3}</color>)<br><br>{4}";
      // No label is passed; the item's own panel text is written directly in DoSpecificSaves
      // instead.
      base.DisplayDialog(null);
    }
    protected override void SetStartingValues()
    {
      OriginalValue = CharacterItemLookup.Qty;
      NewValue = (DefaultNewValueToZero ? 0 : OriginalValue);
    }
    protected override void DoSpecificSaves()
    {
      if (EquipmentPanel != null && (EquipmentPanel is CS_EquipmentPanel || EquipmentPanel is CS_AttackTextPanel))
      {
        if (EquipmentPanel is CS_EquipmentPanel)
        {
          CS_EquipmentPanel DisplayPanel = (CS_EquipmentPanel)EquipmentPanel;
          // Negative entries become 0. For example, -3 is saved as 0 and shown as red "None".
          NewValue = Mathf.Clamp(NewValue, 0, int.MaxValue);
          DisplayPanel.EquipmentQty = NewValue;
          CharacterItemLookup.Qty = NewValue;
          DisplayPanel.EquipmentQtyText.text = (NewValue < 1 ? "<color=red>None</color>" : NewValue.ToString());
          // Removal matches by reference, so the list must hold the same CharacterItemLookup
          // instance for Remove to take effect.
          if (CharacterItemLookup.Qty <= 0 && EquipmentLookup.RemoveWhenQtyNone)
            StorageItemDataList.Remove(CharacterItemLookup);
        }
        else
        {
          CS_AttackTextPanel SpecialPanel = (CS_AttackTextPanel)EquipmentPanel;
          NewValue = Mathf.Clamp(NewValue, 0, int.MaxValue);
          SpecialPanel.DisplayAmount = NewValue;
          CharacterItemLookup.Qty = NewValue;
          SpecialPanel.DisplayText.text = string.Format("<align=left><pos=20%><b>{0}:<pos=70%>{1}</b></align>", SpecialPanel.DisplayName, SpecialPanel.DisplayAmount);
          if (CharacterItemLookup.Qty <= 0 && EquipmentLookup.RemoveWhenQtyNone)
            StorageItemDataList.Remove(CharacterItemLookup);
        }
        // Recomputes the load for the current storage index. The flag is true for every storage
        // except index 0, and the max load comes from that same storage entry.
        if (WeightLabel != null)
          WeightLabel.text = CS_CharacterSheetModule.DisplayLoad(CS_CharacterSheetModule.GetStorageWeight(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentStorage), (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentStorage != 0), CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentStorage].MaxLoad_Int);
        CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
        // First finds the local player whose sheet has the active character's ID and repoints it,
        // taking its unique ID. Then the connected entry with that unique ID is repointed. Each
        // loop stops at its first match.
        if (CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count > 0)
        {
          string MyPlayerUniqueCharacterID = null;
          foreach (CS_ConnectedPlayerData c in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
            if (c.CharacterSheet != null && c.CharacterSheet.CharacterID == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID)
            {
              c.CharacterSheet = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle;
              MyPlayerUniqueCharacterID = c.CharacterUniqueID;
              break;
            }
          if (MyPlayerUniqueCharacterID != null)
          {
            foreach (CS_ConnectedPlayerData c in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
              if (c.CharacterSheet != null && c.CharacterUniqueID == MyPlayerUniqueCharacterID)
              {
                c.CharacterSheet = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle;
                break;
              }
          }
        }
      }
      // Runs in every case, including when the panel matched neither type.
      Result.Invoke();
    }
    protected override void RefreshDetails()
    {
      DialogDescription.SetText(string.Format(DescriptionFormat, OriginalValue, NewValue, (NewValue - OriginalValue) < 0 ? "red" : "green", NewValue - OriginalValue, EquipmentLookup.Description));
    }
  }
}
