/*
 * Shows one equipment entry in a list. SetItemData writes the item's name to the label and makes
 * the button run the action the caller supplies.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using SellaTro.Data;

namespace SellaTro
{
    public class CS_EquipmentItem : MonoBehaviour
    {
        // ————— PUBLIC VARIABLES —————



        // ————— PRIVATE VARIABLES —————



        // ————— INSPECTOR VARIABLES —————

        [SerializeField] private TextMeshProUGUI EquipmentName = null;
        [SerializeField] public Button Buttonclick = null;

        // ————— PUBLIC METHODS —————


        public void Init()
        {
            
        }

        public void SetItemData(DS_EquipmentJSON.DS_EquipmentItemData itemData, int itemIndex, UnityAction _ClickAction)
        {
            EquipmentName.text = itemData.Name;

            // Clearing earlier listeners first means a reused entry fires only its newest action,
            // not every action it was ever given.
            Buttonclick.onClick.RemoveAllListeners();
            Buttonclick.onClick.AddListener(() => { _ClickAction(); });
        }

        // ————— PRIVATE METHODS —————
    }
}
