/*
 * Editor list row for one item of an encounter range, either a monster-style item or a named NPC.
 * NPC names are resolved through the global campaign NPC lookup, but only when the row's campaign
 * is the current campaign. The description shows the monster's size and type when ItemName matches
 * the monster list, and the owning campaign otherwise. The name colour follows FStatus. The data
 * and callbacks are then passed to the BC_ListItemEditor base.
 */
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    public class CS_ListItemRandomEncounter3rdEditor : BC_ListItemEditor<DS_RandomEncountersJSON.DS_RandomEncounterDataRangeItemData>
    {
        public override void Init()
        {

        }

        /// <summary>
        /// This overload also takes the campaign ID that owns the table. That ID is compared with
        /// the current campaign to decide whether global lookups apply.
        /// </summary>
        public override void SetItemData(string _CampaignID, DS_RandomEncountersJSON.DS_RandomEncounterDataRangeItemData _DrawRandomEncounterItemData, UnityAction<DS_RandomEncountersJSON.DS_RandomEncounterDataRangeItemData> _ClickAction, UnityAction _ClickRemove, UnityAction _ClickChange, UnityAction _ClickUp, UnityAction _ClickDown, bool _Selected, int _Index)
        {
            // Without an NPCName the row shows the quantity range, for example "Wolf (Qty: 1 -
            // 3)". NPC rows show only QtyMin.
            if (string.IsNullOrEmpty(_DrawRandomEncounterItemData.NPCName)) Name.text = string.Format("{0} (Qty: {1} - {2})", _DrawRandomEncounterItemData.ItemName, _DrawRandomEncounterItemData.QtyMin, _DrawRandomEncounterItemData.QtyMax);
            else
            {
                // For another campaign, the stored NPCName is shown as it is without a lookup. For
                // the current campaign, NPCName is used as a key into LookUpID, which gives the
                // index into NPCAllData for the display name. A missing key shows the "Invalid NPC
                // Name" text.
                if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID != _CampaignID) Name.text = string.Format("NPC: {0} (Qty: {1})", _DrawRandomEncounterItemData.NPCName, _DrawRandomEncounterItemData.QtyMin);
                else if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID == _CampaignID && CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.LookUpID.ContainsKey(_DrawRandomEncounterItemData.NPCName)) Name.text = string.Format("NPC: {0} (Qty: {1})", CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData[CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.LookUpID[_DrawRandomEncounterItemData.NPCName]].CharacterName, _DrawRandomEncounterItemData.QtyMin);
                else Name.text = string.Format("Invalid NPC Name (Qty: {0})", _DrawRandomEncounterItemData.QtyMin, _DrawRandomEncounterItemData.QtyMax);
            }

            // The monster lookup is tried first, regardless of campaign. The campaign note only
            // appears for non-monster items from another campaign, and otherwise the label is
            // cleared.
            if (Description != null && CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.LookUpMonsterName.ContainsKey(_DrawRandomEncounterItemData.ItemName)) Description.text = CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.LookUpMonsterName[_DrawRandomEncounterItemData.ItemName]].Size + " " + CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData[CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.LookUpMonsterName[_DrawRandomEncounterItemData.ItemName]].Type;
            else if (Description != null && CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID != _CampaignID) Description.text = string.Format("<i><size=16>(In Campaign: {0})</size></i>", _CampaignID);
            else if (Description != null) Description.text = "";

            // Any FStatus other than 1 or -1 resets the colour to white, so a reused row never
            // keeps a previous colour.
            if (_DrawRandomEncounterItemData.FStatus == 1) Name.color = Color.green;
            else if (_DrawRandomEncounterItemData.FStatus == -1) Name.color = Color.red;
            else Name.color = Color.white;

            base.SetItemData(_DrawRandomEncounterItemData, _ClickAction, _ClickRemove, _ClickChange, _ClickUp, _ClickDown, _Selected, _Index);
        }

        [SerializeField] private TextMeshProUGUI Name = null;
        [SerializeField] private TextMeshProUGUI Description = null;
    }
}
