/*
 * Fills one row of an experience-award list with portrait, name, the current XP or level, and the
 * amount or level-up being awarded. _MilestoneLevelUp switches the row between plain XP mode
 * (below 0) and milestone mode (0 or above). In milestone mode, the current level is taken as the
 * sum of the linked character's class levels. One button reports the row's data and an optional
 * second button fires a parameterless change-XP callback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_ListItemExperienceAward : MonoBehaviour
    {
        public void Init()
        {

        }

        /// <summary>
        /// Rebuilds the row from scratch on every call; _Selected and _Index are not used.
        /// </summary>
        public void SetItemData(CS_ExperienceAwardEngine.XPDistributionData _CampaignLootDataItemData, UnityAction<CS_ExperienceAwardEngine.XPDistributionData> _ClickAction, UnityAction _ClickChangeXP, bool _Selected, int _Index, int _MilestoneLevelUp)
        {
            // Stays 0 unless milestone mode is on and a character sheet is linked. For example,
            // class levels 3 and 2 give 5.
            int iLevelUp = 0;

            //Calculate
            if (_MilestoneLevelUp > -1 && _CampaignLootDataItemData.ConnectedPlayerData != null && _CampaignLootDataItemData.ConnectedPlayerData.CharacterSheet != null)
            {
                for (int o = 0; o < _CampaignLootDataItemData.ConnectedPlayerData.CharacterSheet.PersonalDetails.ClassStats.Count; o++) iLevelUp += _CampaignLootDataItemData.ConnectedPlayerData.CharacterSheet.PersonalDetails.ClassStats[o].Level;
            }

            if (CharacterImage != null)
            {
                if (_CampaignLootDataItemData.CharacterImage != null)
                {
                    CharacterImage.sprite = _CampaignLootDataItemData.CharacterImage.ConvertToSprite();
                    CharacterImage.gameObject.SetActive(true);
                }
                else CharacterImage.gameObject.SetActive(false);
            }

            CharacterName.text = _CampaignLootDataItemData.CharacterName;

            if(CharacterXP != null)
            {
                // A CharacterXP of -1 or lower shows "N/A". In milestone mode with a linked sheet,
                // the summed level is shown instead of XP.
                if (_CampaignLootDataItemData.CharacterXP > -1)
                {
                    if (_MilestoneLevelUp > -1 && _CampaignLootDataItemData.ConnectedPlayerData != null && _CampaignLootDataItemData.ConnectedPlayerData.CharacterSheet != null) CharacterXP.text = string.Format("( Current Level: {0} )", iLevelUp);
                    else CharacterXP.text = string.Format("( Current XP: {0:n0} )", _CampaignLootDataItemData.CharacterXP);
                }
                else
                    CharacterXP.text = "( Current XP: N/A )";
            }

            // When _MilestoneLevelUp is 0, the target is the next level: with summed level 5 it
            // shows 6, or 1 when no sheet is linked. A positive value is shown as given. Any
            // non-zero XPAwarded shows "AWARDED". The (object) cast lets the conditional mix an
            // int and a string.
            if (_MilestoneLevelUp == 0) DistributedXP.text = string.Format("Level Up<br>{0}", (_CampaignLootDataItemData.XPAwarded == 0) ? (object)(_MilestoneLevelUp + iLevelUp + 1) : "AWARDED");
            else if (_MilestoneLevelUp > 0) DistributedXP.text = string.Format("Level Up<br>{0}", (_CampaignLootDataItemData.XPAwarded == 0) ? (object)_MilestoneLevelUp : "AWARDED");
            else DistributedXP.text = string.Format("{0:n0}xp", _CampaignLootDataItemData.XPAwarded);

            // Listeners are cleared before adding so repeated calls do not stack callbacks.
            ButtonClick.onClick.RemoveAllListeners();
            ButtonClick.onClick.AddListener(() => { _ClickAction.Invoke(_CampaignLootDataItemData); });

            // The change-XP button is optional on the prefab; ButtonClick is not checked and must
            // be assigned.
            if(ButtonChangeXP != null)
            {
                ButtonChangeXP.onClick.RemoveAllListeners();
                ButtonChangeXP.onClick.AddListener(() => { _ClickChangeXP.Invoke(); });
            }
        }

        [SerializeField] private Image CharacterImage = null;
        [SerializeField] private TextMeshProUGUI CharacterName = null;
        [SerializeField] private TextMeshProUGUI CharacterXP = null;
        [SerializeField] private TextMeshProUGUI DistributedXP = null;
        [SerializeField] private Button ButtonClick = null;
        [SerializeField] private Button ButtonChangeXP = null;
    }
}
