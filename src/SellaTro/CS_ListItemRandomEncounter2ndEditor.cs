/*
 * Editor list row for one roll range of a random encounter table. It shows the range bounds and
 * the range name, then forwards the data and callbacks to the BC_ListItemEditor base.
 */
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    public class CS_ListItemRandomEncounter2ndEditor : BC_ListItemEditor<DS_RandomEncountersJSON.DS_RandomEncounterDataRangeData>
    {
        public override void Init()
        {

        }

        /// <summary>
        /// With RangeFrom 5 and RangeTo 10 the label reads "(5 - 10) name".
        /// </summary>
        public override void SetItemData(DS_RandomEncountersJSON.DS_RandomEncounterDataRangeData _DrawRandomEncounterRangeData, UnityAction<DS_RandomEncountersJSON.DS_RandomEncounterDataRangeData> _ClickAction, UnityAction _ClickRemove, UnityAction _ClickChange, UnityAction _ClickUp, UnityAction _ClickDown, bool _Selected, int _Index)
        {
            Name.text = string.Format("({0} - {1}) {2}", _DrawRandomEncounterRangeData.RangeFrom, _DrawRandomEncounterRangeData.RangeTo, _DrawRandomEncounterRangeData.RangeName);

            // This row has no second line, so any text the optional description label already held
            // is cleared.
            if (Description != null) Description.text = "";

            base.SetItemData(_DrawRandomEncounterRangeData, _ClickAction, _ClickRemove, _ClickChange, _ClickUp, _ClickDown, _Selected, _Index);
        }

        [SerializeField] private TextMeshProUGUI Name = null;
        [SerializeField] private TextMeshProUGUI Description = null;
    }
}
