/*
 * Fills one spell list entry with the spell's name and binds its button so that a click runs the
 * action passed in.
 */
using SellaTro.Data;
using SellaTro.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_SpellItem : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI SpellName = null;

        [SerializeField]
        public Button Buttonclick = null;

        public void Init()
        {
        }

        public void SetItemData(DS_SpellsJSON.DS_SpellData itemData, int itemIndex, UnityEngine.Events.UnityAction _ClickAction)
        {
            SpellName.text = itemData.Name;
            // Clearing first keeps a reused item from also invoking actions from earlier
            // SetItemData calls.
            Buttonclick.onClick.RemoveAllListeners();

            Buttonclick.onClick.AddListener(() => {
                _ClickAction.Invoke();
            });
        }
    }
}
