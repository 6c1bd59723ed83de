/*
 * Shows a connected player's character name on a list row and routes the row's button click to an
 * action the caller supplies.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_CharacterItem : MonoBehaviour
    {
        #region Variable Declarations
        [SerializeField] private TextMeshProUGUI CharacterName = null;
        [SerializeField] public Button Buttonclick = null;
        #endregion

        public void Init()
        {
        }
        public void SetItemData(CS_ConnectedPlayerData itemData, int itemIndex, UnityAction _ClickAction)
        {
            CharacterName.text = itemData.CharacterSheet.CharacterName;

            // Clearing first means a reused row runs only the latest action, not earlier ones as
            // well.
            Buttonclick.onClick.RemoveAllListeners();
            Buttonclick.onClick.AddListener(() => { _ClickAction.Invoke(); });
        }
    }
}
