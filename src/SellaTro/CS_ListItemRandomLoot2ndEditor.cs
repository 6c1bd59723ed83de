/*
 * Shows one range of a random-loot table as a list row in the editor, labelled with its start and
 * end values and its name. Ranges carry no description here, so an assigned description label is
 * blanked. The row's callbacks, selection flag and index pass unchanged to the base list-item
 * editor.
 */
namespace SellaTro
{
	using UnityEngine;
	using UnityEngine.Events;
	using TMPro;

	using SellaTro.Data;

	public class CS_ListItemRandomLoot2ndEditor : BC_ListItemEditor<DS_RandomLootJSON.DS_RandomLootDataRangeData>
	{
		[SerializeField]
		private TextMeshProUGUI Name = null;

		[SerializeField]
		private TextMeshProUGUI Description = null;

		public override void Init()
		{
		}

		public override void SetItemData(DS_RandomLootJSON.DS_RandomLootDataRangeData _DrawRandomLootRangeData, UnityAction<DS_RandomLootJSON.DS_RandomLootDataRangeData> _ClickAction, UnityAction _ClickRemove, UnityAction _ClickChange, UnityAction _ClickUp, UnityAction _ClickDown, bool _Selected, int _Index)
		{
			// RangeFrom 1, RangeTo 20 and RangeName "Gold" give "(1 - 20) Gold".
			Name.text = string.Format("({0} - {1}) {2}", _DrawRandomLootRangeData.RangeFrom, _DrawRandomLootRangeData.RangeTo, _DrawRandomLootRangeData.RangeName);
			// The label is set to empty rather than left alone, so any text it held before is
			// cleared.
			if(Description != null)
				Description.text = "";

			base.SetItemData(_DrawRandomLootRangeData, _ClickAction, _ClickRemove, _ClickChange, _ClickUp, _ClickDown, _Selected, _Index);
		}
	}
}
