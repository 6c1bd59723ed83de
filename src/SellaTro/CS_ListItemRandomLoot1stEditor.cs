/*
 * Shows one random-loot table entry as a list row in the editor. The name label gets the dice
 * value and the table name, and the optional description label gets the table's description. The
 * click, remove, change and move callbacks, the selection flag and the index go on unchanged to
 * the base list-item editor.
 */
namespace SellaTro
{
	using UnityEngine;
	using UnityEngine.Events;
	using TMPro;

	using SellaTro.Data;

	public class CS_ListItemRandomLoot1stEditor : BC_ListItemEditor<DS_RandomLootJSON.DS_RandomLootData>
	{
		[SerializeField]
		private TextMeshProUGUI Name = null;

		[SerializeField]
		private TextMeshProUGUI Description = null;

		public override void Init()
		{
		}

		public override void SetItemData(DS_RandomLootJSON.DS_RandomLootData _RandomLootData, UnityAction<DS_RandomLootJSON.DS_RandomLootData> _ClickAction, UnityAction _ClickRemove, UnityAction _ClickChange, UnityAction _ClickUp, UnityAction _ClickDown, bool _Selected, int _Index)
		{
			// The TextMeshPro <pos=75px> tag starts the table name at a fixed horizontal offset,
			// so names line up whatever the dice text's width; Dice "1d6" with TableName "Coins"
			// shows "(1d6)" then "Coins" at 75px.
			Name.text = string.Format("({0})<pos=75px>{1}", _RandomLootData.Dice, _RandomLootData.TableName);

			// Description is optional in the prefab, so a null label is skipped instead of
			// throwing.
			if(Description != null)
				Description.text = _RandomLootData.Description;

			base.SetItemData(_RandomLootData, _ClickAction, _ClickRemove, _ClickChange, _ClickUp, _ClickDown, _Selected, _Index);
		}
	}
}
