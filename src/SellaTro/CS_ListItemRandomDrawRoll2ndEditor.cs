/*
 * Editor list row for one entry inside a random roll table. It shows the entry's roll range and
 * description in the main label and its effect in the optional description label. It then forwards
 * to the BC_ListItemEditor base.
 */
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{

    public class CS_ListItemRandomDrawRoll2ndEditor : BC_ListItemEditor<DS_RandomRollTablesJSON.DS_RandomRollTableItemData>
    {
        public override void Init()
        {

        }

        /// <summary>
        /// Produces labels such as "(1 - 4) text" from MinRoll 1 and MaxRoll 4. The Effect text
        /// goes to the second label only when that label is assigned.
        /// </summary>
        public override void SetItemData(DS_RandomRollTablesJSON.DS_RandomRollTableItemData _DrawRollTypeFaceData, UnityAction<DS_RandomRollTablesJSON.DS_RandomRollTableItemData> _ClickAction, UnityAction _ClickRemove, UnityAction _ClickChange, UnityAction _ClickUp, UnityAction _ClickDown, bool _Selected, int _Index)
        {
            Name.text = string.Format("({0} - {1}) {2}", _DrawRollTypeFaceData.MinRoll, _DrawRollTypeFaceData.MaxRoll, _DrawRollTypeFaceData.Description);

            if (Description != null) Description.text = _DrawRollTypeFaceData.Effect;

            base.SetItemData(_DrawRollTypeFaceData, _ClickAction, _ClickRemove, _ClickChange, _ClickUp, _ClickDown, _Selected, _Index);
        }

        [SerializeField] private TextMeshProUGUI Name = null;
        [SerializeField] private TextMeshProUGUI Description = null;
    }
}
