/*
 * Shows one item inside a loot range as a list row in the editor: the item name and its quantity
 * span. The description comes from the global equipment data, looked up by the item's name, and is
 * blanked when the name is unknown. Callbacks, the selection flag and the index go unchanged to
 * the base list-item editor.
 */
namespace SellaTro
{
	using UnityEngine;
	using UnityEngine.Events;
	using TMPro;

	using SellaTro.Data;

	public class CS_ListItemRandomLoot3rdEditor : BC_ListItemEditor<DS_RandomLootJSON.DS_RandomLootDataRangeItemData>
	{
		[SerializeField]
		private TextMeshProUGUI Name = null;

		[SerializeField]
		private TextMeshProUGUI Description = null;

		public override void Init()
		{
		}

		public override void SetItemData(DS_RandomLootJSON.DS_RandomLootDataRangeItemData _DrawRandomLootItemData, UnityAction<DS_RandomLootJSON.DS_RandomLootDataRangeItemData> _ClickAction, UnityAction _ClickRemove, UnityAction _ClickChange, UnityAction _ClickUp, UnityAction _ClickDown, bool _Selected, int _Index)
		{
			// ItemName "Rope", QtyMin 1 and QtyMax 3 give "Rope (Qty: 1 - 3)".
			Name.text = string.Format("{0} (Qty: {1} - {2})", _DrawRandomLootItemData.ItemName, _DrawRandomLootItemData.QtyMin, _DrawRandomLootItemData.QtyMax);

			// The ContainsKey check comes first, so the name lookup below is indexed only with a
			// name it holds.
			if(Description != null 
				&& CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.LookUpEquipmentName.ContainsKey(_DrawRandomLootItemData.ItemName))
			{
				// LookUpEquipmentName turns the item name into an index into EquipmentData, and
				// that entry's Description is shown.
				Description.text = CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[ CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.LookUpEquipmentName[_DrawRandomLootItemData.ItemName] ].Description;
			}
			else
			if(Description != null)
				Description.text = "";

			base.SetItemData(_DrawRandomLootItemData, _ClickAction, _ClickRemove, _ClickChange, _ClickUp, _ClickDown, _Selected, _Index);
		}
	}
}
