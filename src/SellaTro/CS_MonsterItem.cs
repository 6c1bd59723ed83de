/*
 * Shows one monster's name on a list entry and sends clicks on the entry's button to a callback
 * given by the caller.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SellaTro.Data;

namespace SellaTro
{
    public class CS_MonsterItem : MonoBehaviour
    {
        [SerializeField]
        TextMeshProUGUI MonsterName = null;
        [SerializeField]
        public Button Buttonclick = null;

        public void Init()
        {
        }

        /// <summary>
        /// Sets the label from the monster's Name and makes _ClickAction the button's only click
        /// handler, so calling this again moves the entry to another monster.
        /// </summary>
        public void SetItemData(DS_MonstersJSON.DS_MonsterData itemData, int itemIndex, UnityEngine.Events.UnityAction _ClickAction)
        {
            MonsterName.text = itemData.Name;

            Buttonclick.onClick.RemoveAllListeners(); //remove any old so know current _ClickAction is on it
            Buttonclick.onClick.AddListener(() => 
            { _ClickAction.Invoke(); });   //invoke the callback
        }
    }
}
