/*
 * Fills one row of the encounter list with an optional portrait, an initiative-prefixed name
 * tinted by state, an HP line, and left and right click callbacks that receive the row's data. A
 * row with both HP and TempHP at or below zero is faded. It gets a status line taken from the
 * attached character or NPC sheet, or a fixed label when neither sheet is present. Any other row
 * has its name tinted by FriendlyStatus. The name and HP sources then depend on which sheet the
 * row carries, checked in order: character, NPC, monster, then none.
 */
using System.Collections.Generic;
using SellaTro.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_ListItemEncounterEngineInit : MonoBehaviour
    {
        [SerializeField] private Image CharacterImage = null;
        [SerializeField] private TextMeshProUGUI CharacterName = null;
        [SerializeField] private TextMeshProUGUI CharacterHP = null;

        [SerializeField] private Button ButtonRightClick = null;
        [SerializeField] private Button ButtonLeftClick = null;    

        public void Init()
        { }

        /// <summary>
        /// Sheets are checked in order, so a row carrying both a character and an NPC sheet is
        /// handled as a character in both the status and name blocks.
        /// </summary>
        public void SetItemData(CS_EncounterModule.EncounterEngineData _CampaignEncounterDataItemData, UnityAction<CS_EncounterModule.EncounterEngineData> _ClickRightAction, UnityAction<CS_EncounterModule.EncounterEngineData> _ClickLeftAction, bool _Selected, int _Index, bool IsGMMode)
        {
            if (CharacterImage != null)
            {
                if (_CampaignEncounterDataItemData.CharacterImage != null)
                {
                    CharacterImage.sprite = _CampaignEncounterDataItemData.CharacterImage.ConvertToSprite();
                    CharacterImage.gameObject.SetActive(true);                
                }
                else { CharacterImage.gameObject.SetActive(false); }
            }

            // TempNameColor is an opening color tag that the trailing </color> in the name format
            // closes. For living rows, FriendlyStatus -1 gives red, 1 gives green and any other
            // value gives yellow. StatusText stays empty unless the row is down.
            string TempNameColor;
            string StatusText = "";

            // Down rows use #00000033, which is black at about 20 percent opacity, so the name
            // reads as greyed out.
            if (_CampaignEncounterDataItemData.HP <= 0 && _CampaignEncounterDataItemData.TempHP <= 0 && _CampaignEncounterDataItemData.CharacterSheet != null)
            {
                // Status priority for each sheet: IsDead picks entry 23 in red, otherwise
                // IsUnconscious picks entry 22 in yellow, otherwise entry 21 is shown in green,
                // each upper-cased.
                if (_CampaignEncounterDataItemData.CharacterSheet.IsDead)
                {
                    TempNameColor = "<color=#00000033>";
                    // The status closes its own colored span and reopens the faded tag, so the
                    // text after it stays faded. The br and pos tags put it on its own indented
                    // line at size 14.
                    StatusText = "<br><pos=50px><size=14> <color=red>(" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[23].ToUpper() + ")</color><color=#00000033></size>";                
                }
                else if (_CampaignEncounterDataItemData.CharacterSheet.IsUnconscious)
                {
                    TempNameColor = "<color=#00000033>";
                    StatusText = "<br><pos=50px><size=14> <color=yellow>(" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[22].ToUpper() + ")</color><color=#00000033></size>";                
                }
                else
                {
                    TempNameColor = "<color=#00000033>";
                    StatusText = "<br><pos=50px><size=14> <color=green>(" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[21].ToUpper() + ")</color><color=#00000033></size>";
                }     
            }
            else if (_CampaignEncounterDataItemData.HP <= 0 && _CampaignEncounterDataItemData.TempHP <= 0 && _CampaignEncounterDataItemData.NPCSheet != null)
            {
                if (_CampaignEncounterDataItemData.NPCSheet.IsDead)
                {
                    TempNameColor = "<color=#00000033>";
                    StatusText = "<br><pos=50px><size=14> <color=red>(" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[23].ToUpper() + ")</color><color=#00000033></size>";
                }
                else if (_CampaignEncounterDataItemData.NPCSheet.IsUnconscious)
                {
                    TempNameColor = "<color=#00000033>";
                    StatusText = "<br><pos=50px><size=14> <color=yellow>(" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[22].ToUpper() + ")</color><color=#00000033></size>";
                }
                else
                {
                    TempNameColor = "<color=#00000033>";
                    StatusText = "<br><pos=50px><size=14> <color=green>(" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[21].ToUpper() + ")</color><color=#00000033></size>";
                }
            }
            else if (_CampaignEncounterDataItemData.HP <= 0 && _CampaignEncounterDataItemData.TempHP <= 0)
            {
                // With no sheet to consult, a down row shows entry 23 uncolored.
                TempNameColor = "<color=#00000033>";
                StatusText = "<br><pos=50px><size=14> (" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[23].ToUpper() + ")</size>";
            }
            else if (_CampaignEncounterDataItemData.FriendlyStatus == -1)
            { TempNameColor = "<color=red>"; }
            else if (_CampaignEncounterDataItemData.FriendlyStatus == 1)
            { TempNameColor = "<color=green>"; }
            else
            { TempNameColor = "<color=yellow>"; }

            // A non-empty OverrideName replaces the sheet's name. For example, a character at
            // initiative 15 with FriendlyStatus 1 and no override shows as <size=12>15</size>
            // <color=green>Name</color>.
            if(_CampaignEncounterDataItemData.CharacterSheet != null)
            {
                if (!string.IsNullOrEmpty(_CampaignEncounterDataItemData.OverrideName))
                { CharacterName.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, TempNameColor, _CampaignEncounterDataItemData.OverrideName, StatusText); }
                else
                { CharacterName.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, TempNameColor, _CampaignEncounterDataItemData.CharacterSheet.CharacterName, StatusText); }

                // For characters and NPCs, the HP text is built from the sheet itself.
                CharacterHP.text = CS_CharacterSheetModule.GetHPDisplayFormat(_CampaignEncounterDataItemData.CharacterSheet, false, true, "white");
            }
            else if(_CampaignEncounterDataItemData.NPCSheet != null)
            {
                if (!string.IsNullOrEmpty(_CampaignEncounterDataItemData.OverrideName))
                { CharacterName.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, TempNameColor, _CampaignEncounterDataItemData.OverrideName, StatusText); }
                else
                { CharacterName.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, TempNameColor, _CampaignEncounterDataItemData.NPCSheet.CharacterName, StatusText); }

                CharacterHP.text = CS_CharacterSheetModule.GetHPDisplayFormat(_CampaignEncounterDataItemData.NPCSheet, false, true, "white");
            }
            else if(_CampaignEncounterDataItemData.MonsterSheet != null)
            {
                // For monsters, the override replaces only the monster's base name inside Name.
                // Name Goblin 2 with base name Goblin and override Scout shows Scout 2; if Name
                // does not contain the base name, it shows unchanged.
                if (!string.IsNullOrEmpty(_CampaignEncounterDataItemData.OverrideName))
                { CharacterName.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, TempNameColor, _CampaignEncounterDataItemData.Name.Replace(_CampaignEncounterDataItemData.MonsterSheet.Name, _CampaignEncounterDataItemData.OverrideName), StatusText); }
                else
                { CharacterName.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, TempNameColor, _CampaignEncounterDataItemData.Name, StatusText); }

                // Monsters and sheetless rows build their HP text from numbers: no stack list, the
                // nested CampaignEncounterDataItemData HP, then this entry's own HP.
                CharacterHP.text = CS_CharacterSheetModule.GetHPDisplayFormat((List<CS_StackingModule.DS_StackData>)null, _CampaignEncounterDataItemData.CampaignEncounterDataItemData.HP, _CampaignEncounterDataItemData.HP, false, true, "white");
            }
            else
            {
                if (!string.IsNullOrEmpty(_CampaignEncounterDataItemData.OverrideName))
                { CharacterName.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, TempNameColor, _CampaignEncounterDataItemData.OverrideName, StatusText); }
                else
                { CharacterName.text = string.Format("<size=12>{0}</size> {1}{2}{3}</color>", _CampaignEncounterDataItemData.Initiative, TempNameColor, _CampaignEncounterDataItemData.Name, StatusText); }

                CharacterHP.text = CS_CharacterSheetModule.GetHPDisplayFormat((List<CS_StackingModule.DS_StackData>)null, _CampaignEncounterDataItemData.CampaignEncounterDataItemData.HP, _CampaignEncounterDataItemData.HP, false, true, "white");
            }

            // Listeners are cleared before rebinding, so refilling a row does not stack up
            // handlers from earlier data.
            ButtonLeftClick.onClick.RemoveAllListeners();
            ButtonLeftClick.onClick.AddListener(() =>
            {
                _ClickLeftAction.Invoke(_CampaignEncounterDataItemData);
            });

            ButtonRightClick.onClick.RemoveAllListeners();
            ButtonRightClick.onClick.AddListener(() =>
            {
                _ClickRightAction.Invoke(_CampaignEncounterDataItemData);
            });
        }
    }
}
