/*
 * Editor list row for a random encounter table. The label shows the dice in brackets and the table
 * name at a fixed 75px offset, and the description line is optional. The data and callbacks are
 * then handed to the BC_ListItemEditor base.
 */
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    public class CS_ListItemRandomEncounter1stEditor : BC_ListItemEditor<DS_RandomEncountersJSON.DS_RandomEncounterData>
    {
        public override void Init()
        {

        }

        /// <summary>
        /// TableName, not a Name field, supplies the label. The base SetItemData runs after the
        /// labels are set.
        /// </summary>
        public override void SetItemData(DS_RandomEncountersJSON.DS_RandomEncounterData _RandomEncounterData, UnityAction<DS_RandomEncountersJSON.DS_RandomEncounterData> _ClickAction, UnityAction _ClickRemove, UnityAction _ClickChange, UnityAction _ClickUp, UnityAction _ClickDown, bool _Selected, int _Index)
        {
            Name.text = string.Format("({0})<pos=75px>{1}", _RandomEncounterData.Dice, _RandomEncounterData.TableName);

            if (Description != null) Description.text = _RandomEncounterData.Description;

            base.SetItemData(_RandomEncounterData, _ClickAction, _ClickRemove, _ClickChange, _ClickUp, _ClickDown, _Selected, _Index);
        }

        [SerializeField] private TextMeshProUGUI Name = null;
        [SerializeField] private TextMeshProUGUI Description = null;
    }
}
