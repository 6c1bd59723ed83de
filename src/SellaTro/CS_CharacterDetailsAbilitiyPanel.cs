using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Row for one custom tracker on the character details trackers page: its prompt, value,
    /// proficiency toggle and the buttons to change or delete it.
    /// </summary>
    public class CS_CharacterDetailsAbilitiyPanel : MonoBehaviour
    {
        #region VARIABLE DEFINITION
        public TextMeshProUGUI AbilityText = null;
        public TextMeshProUGUI AbilityScore = null;
        public Toggle ProficientToggle = null;
        public Button ChangeAbilityStatButton = null;
        public Button DeleteButton = null;
        [HideInInspector] public string Abbr;
        #endregion

        /// <summary>
        /// Shows or hides the delete button.
        /// </summary>
        public bool AllowDeletion
        {
            get { return DeleteButton.gameObject.activeSelf; }
            set { DeleteButton.gameObject.SetActive(value); }
        }

        /// <summary>
        /// Hands the tracker's abbreviation and name to _RemoveAction; the name comes from the
        /// active character's tracker with this abbreviation, or is the abbreviation when none has it.
        /// </summary>
        public void Remove(UnityAction<string, string> _RemoveAction)
        {
            DS_CharacterSingleJSON.DS_CustomTrackers _Tracker = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData.Find(x => x.Abbr == Abbr);
            _RemoveAction?.Invoke(Abbr, _Tracker != null ? _Tracker.Name : Abbr);
        }
    }
}
