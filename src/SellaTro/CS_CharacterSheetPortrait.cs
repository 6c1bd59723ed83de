/*
 * Fills the character portrait header with name, class level, experience and image, and wires the
 * quick XP button to a dialog. It also shows a coloured status label from the character's dead,
 * stable or unconscious flags. The status logic is static, so other screens can apply it to their
 * own label and character data.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using SellaTro.Data;

namespace SellaTro
{
    public class CS_CharacterSheetPortrait : MonoBehaviour
    {
        [SerializeField] internal Button CharacterViewButton = null;
        [SerializeField] internal Button CharacterXPChangeButton = null;
        [SerializeField] private TextMeshProUGUI BottomTitle = null;
        [SerializeField] private TextMeshProUGUI TopTitle = null;
        [SerializeField] private TextMeshProUGUI CharacterExperience = null;
        [SerializeField] private TextMeshProUGUI CharacterStatus = null;
        [SerializeField] private Image CharacterImage = null;

        /// <summary>
        /// Assumes every serialized reference is assigned. The portrait can be populated many
        /// times, so existing XP listeners are cleared before one new listener is added.
        /// </summary>
        public void PopulateCharacterPortrait(string _Name,string _ClassLevel,string _Experience,Sprite _Image,UnityEngine.Events.UnityAction _CheckLevelChange)
        {
            BottomTitle.text = _Name;
            TopTitle.text = _ClassLevel;
            CharacterExperience.text = _Experience;
            CharacterImage.sprite = _Image;

            SetPortraitStatus();

            //Quick change xp button
            CharacterXPChangeButton.onClick.RemoveAllListeners();
            CharacterXPChangeButton.onClick.AddListener(delegate
            {
                // The dialog receives the experience text itself plus the level-change callback
                // passed in by the caller.
                CS_DialogGameModule.DialogController.ChangeXPDialog(CharacterExperience, _CheckLevelChange);
            });
        }

        /// <summary>
        /// Replaces the experience text with an orange "XP:" line; no dialog or callback is
        /// involved.
        /// </summary>
        public void UpdateXP(int _Experience)
        {
            CharacterExperience.text = string.Format("<color=#FF5A00FF>XP: {0}</color>", _Experience);
        }

        public void SetPortraitStatus()
        {
            // Always uses the globally active character, not data stored on this portrait.
            SetPortraitStatusStatic(CharacterStatus, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle);
        }

        /// <summary>
        /// Checks run in priority order: dead, then stable, then unconscious. Each shown label is
        /// an upper-cased MainCommonAttributes entry in its own colour; with none of the flags set,
        /// the label is hidden.
        /// </summary>
        public static void SetPortraitStatusStatic(TextMeshProUGUI _CharacterStatus,DS_CharacterSingleJSON.DS_CharacterData _CharacterData)
        {
            if (_CharacterData.IsDead == true)
            {
                _CharacterStatus.text = "<color=#8D0000FF>" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[23].ToUpper() + "</color>";
                _CharacterStatus.gameObject.SetActive(true);
            }
            else if(_CharacterData.IsStable == true)
            {
                _CharacterStatus.text = "<color=#00FF00FF>" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[21].ToUpper() + "</color>";
                _CharacterStatus.gameObject.SetActive(true);
            }
            else if(_CharacterData.IsUnconscious == true)
            {
                _CharacterStatus.text = "<color=#DB8400FF>" + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[22].ToUpper() + "</color>";
                _CharacterStatus.gameObject.SetActive(true);
            }
            else
            {
                _CharacterStatus.gameObject.SetActive(false);
            }
        }
    }
}
