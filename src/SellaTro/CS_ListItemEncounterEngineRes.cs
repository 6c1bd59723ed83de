/*
 * Fills one row of an encounter list from an EncounterEngineData entry: portrait, initiative and
 * name, arrival round, and two click buttons. The name colour and an optional status suffix are
 * picked from the entry's hit points, its character or NPC sheet, and its friendly status. Each
 * path builds an opening colour tag plus a suffix, and one shared format string wraps them around
 * the name. The row keeps no state of its own beyond its serialized UI references; the owning list
 * supplies the data and callbacks on each call to SetItemData.
 */
using SellaTro.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_ListItemEncounterEngineRes : MonoBehaviour
    {
        public void Init()
        {

        }

        /// <summary>
        /// Rebuilds the whole row from the passed entry, so it can be called again on a recycled
        /// row. _Selected, _Index and IsGMMode do not affect the output.
        /// </summary>
        public void SetItemData(CS_EncounterModule.EncounterEngineData _CampaignEncounterDataItemData, UnityAction<CS_EncounterModule.EncounterEngineData> _ClickRightAction, UnityAction<CS_EncounterModule.EncounterEngineData> _ClickLeftAction, bool _Selected, int _Index, bool IsGMMode)
        {
            // The portrait image is optional on the prefab; when assigned, it is hidden for
            // entries without a character image rather than left showing an earlier sprite.
            if (CharacterImage != null)
            {
                if (_CampaignEncounterDataItemData.CharacterImage != null)
                {
                    CharacterImage.sprite = _CampaignEncounterDataItemData.CharacterImage.ConvertToSprite();
                    CharacterImage.gameObject.SetActive(true);
                }
                else CharacterImage.gameObject.SetActive(false);
            }

            // ColourCode always holds an opening colour tag that the final format string closes
            // with its trailing </color>. adjustment is empty unless the entry is down.
            string ColourCode;
            string adjustment = "";

            // An entry counts as down only when both HP and TempHP are zero or below. For example,
            // HP 0 with TempHP 5 skips every down branch and is coloured by FriendlyStatus.
            // CharacterSheet is tested before NPCSheet, so an entry carrying both reports the
            // character's state.
            if (_CampaignEncounterDataItemData.HP <= 0 && _CampaignEncounterDataItemData.TempHP <= 0 && _CampaignEncounterDataItemData.CharacterSheet != null)
            {
                if (_CampaignEncounterDataItemData.CharacterSheet.IsDead)
                {
                    ColourCode = "<color=#00000033>";
                    // The suffix takes the entry at index 23 of MainCommonAttributes, uppercased,
                    // in red on a new line. It ends by reopening the shared colour tag, so the
                    // trailing </color> in the name format still has an open tag to close.
                    adjustment = "<br><pos=50px><size=14> <color=red>(" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[23].ToUpper() + ")</color><color=#00000033></size>";
                }
                else if (_CampaignEncounterDataItemData.CharacterSheet.IsUnconscious)
                {
                    ColourCode = "<color=#00000033>";
                    // Same layout as the dead suffix, using index 22 in yellow.
                    adjustment = "<br><pos=50px><size=14> <color=yellow>(" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[22].ToUpper() + ")</color><color=#00000033></size>";
                }
                else
                {
                    ColourCode = "<color=#00000033>";
                    // Reached when the character is down but neither dead nor unconscious. It uses
                    // index 21 in green.
                    adjustment = "<br><pos=50px><size=14> <color=green>(" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[21].ToUpper() + ")</color><color=#00000033></size>";
                }
            }
            else if (_CampaignEncounterDataItemData.HP <= 0 && _CampaignEncounterDataItemData.TempHP <= 0 && _CampaignEncounterDataItemData.NPCSheet != null)
            {
                // Mirrors the character-sheet branch for NPC sheets, with the same indices and
                // colours.
                if (_CampaignEncounterDataItemData.NPCSheet.IsDead)
                {
                    ColourCode = "<color=#00000033>";
                    adjustment = "<br><pos=50px><size=14> <color=red>(" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[23].ToUpper() + ")</color><color=#00000033></size>";
                }
                else if (_CampaignEncounterDataItemData.NPCSheet.IsUnconscious)
                {
                    ColourCode = "<color=#00000033>";
                    adjustment = "<br><pos=50px><size=14> <color=yellow>(" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[22].ToUpper() + ")</color><color=#00000033></size>";
                }
                else
                {
                    ColourCode = "<color=#00000033>";
                    adjustment = "<br><pos=50px><size=14> <color=green>(" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[21].ToUpper() + ")</color><color=#00000033></size>";
                }
            }
            else if (_CampaignEncounterDataItemData.HP <= 0 && _CampaignEncounterDataItemData.TempHP <= 0)
            {
                ColourCode = "<color=#00000033>";
                adjustment = "<size=14> (INACTIVE)</size>";
            }
            else
            {
                // A living entry gets no suffix. FriendlyStatus -1 is red, 1 is green, and any
                // other value, including 0, is yellow.
                if (_CampaignEncounterDataItemData.FriendlyStatus == -1) ColourCode = "<color=red>";
                else if (_CampaignEncounterDataItemData.FriendlyStatus == 1) ColourCode = "<color=green>";
                else ColourCode = "<color=yellow>";
            }

            // The initiative is printed first in small text, then the coloured name and suffix.
            // OverrideName wins whenever it is non-empty.
            if (_CampaignEncounterDataItemData.CharacterSheet != null)
            {
                if (!string.IsNullOrEmpty(_CampaignEncounterDataItemData.OverrideName)) CharacterNameText.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, ColourCode, _CampaignEncounterDataItemData.OverrideName, adjustment);
                else CharacterNameText.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, ColourCode, _CampaignEncounterDataItemData.CharacterSheet.CharacterName, adjustment);
            }
            else if (_CampaignEncounterDataItemData.NPCSheet != null)
            {
                if (!string.IsNullOrEmpty(_CampaignEncounterDataItemData.OverrideName)) CharacterNameText.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, ColourCode, _CampaignEncounterDataItemData.OverrideName, adjustment);
                else CharacterNameText.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, ColourCode, _CampaignEncounterDataItemData.NPCSheet.CharacterName, adjustment);
            }
            else if (_CampaignEncounterDataItemData.MonsterSheet != null)
            {
                // For monsters the override replaces only the monster's base name inside Name,
                // keeping the rest. For example, Name "Goblin 2", MonsterSheet.Name "Goblin" and
                // OverrideName "Scout" give "Scout 2".
                if (!string.IsNullOrEmpty(_CampaignEncounterDataItemData.OverrideName)) CharacterNameText.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, ColourCode, _CampaignEncounterDataItemData.Name.Replace(_CampaignEncounterDataItemData.MonsterSheet.Name,_CampaignEncounterDataItemData.OverrideName), adjustment);
                else CharacterNameText.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, ColourCode, _CampaignEncounterDataItemData.Name, adjustment);
            }
            else
            {
                if (!string.IsNullOrEmpty(_CampaignEncounterDataItemData.OverrideName)) CharacterNameText.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, ColourCode, _CampaignEncounterDataItemData.OverrideName, adjustment);
                else CharacterNameText.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, ColourCode, _CampaignEncounterDataItemData.Name, adjustment);
            }

            ArrivalRoundText.text = "<size=10>Arrival Round</size>\n" + _CampaignEncounterDataItemData.ArrivalRound.ToString();

            // Existing listeners are removed first so that repeated SetItemData calls replace the
            // callbacks instead of stacking them. Both buttons pass the same entry to their own
            // action.
            ButtonLeftClick.onClick.RemoveAllListeners();
            ButtonLeftClick.onClick.AddListener(() => { _ClickLeftAction.Invoke(_CampaignEncounterDataItemData); });
            ButtonRightClick.onClick.RemoveAllListeners();
            ButtonRightClick.onClick.AddListener(() => { _ClickRightAction.Invoke(_CampaignEncounterDataItemData); });
        }

        /// <summary>
        /// Inspector-assigned references. CharacterImage is null-checked, but the texts and both
        /// buttons are used without checks and must be assigned.
        /// </summary>
        [SerializeField] private Image CharacterImage = null;
        [SerializeField] private TextMeshProUGUI CharacterNameText = null;
        [SerializeField] private TextMeshProUGUI ArrivalRoundText = null;
        [SerializeField] private Button ButtonRightClick = null;
        [SerializeField] private Button ButtonLeftClick = null;
    }
}
