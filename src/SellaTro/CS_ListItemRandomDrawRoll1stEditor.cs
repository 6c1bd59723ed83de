/*
 * Editor list row for a random roll table. The label shows the table's dice in brackets and, at a
 * fixed 75px offset, its name. The description line is optional. The data and callbacks are then
 * forwarded to the BC_ListItemEditor base.
 */
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    public class CS_ListItemRandomDrawRoll1stEditor : BC_ListItemEditor<DS_RandomRollTablesJSON.DS_RandomRollTableData>
    {
        public override void Init()
        {

        }

        /// <summary>
        /// The labels are filled before the base SetItemData runs. The &lt;pos=75px&gt; tag places
        /// every name at the same horizontal offset whatever the dice text's width.
        /// </summary>
        public override void SetItemData(DS_RandomRollTablesJSON.DS_RandomRollTableData _DrawRollTypeData, UnityAction<DS_RandomRollTablesJSON.DS_RandomRollTableData> _ClickAction, UnityAction _ClickRemove, UnityAction _ClickChange, UnityAction _ClickUp, UnityAction _ClickDown, bool _Selected, int _Index)
        {
            Name.text = string.Format("({0})<pos=75px>{1}", _DrawRollTypeData.Dice, _DrawRollTypeData.Name);

            if (Description != null) Description.text = _DrawRollTypeData.Description;

            base.SetItemData(_DrawRollTypeData, _ClickAction, _ClickRemove, _ClickChange, _ClickUp, _ClickDown, _Selected, _Index);
        }

        [SerializeField] private TextMeshProUGUI Name = null;
        [SerializeField] private TextMeshProUGUI Description = null;
    }
}
