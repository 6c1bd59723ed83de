/*
 * Fills one row of the trading inventory list with the item name, the storage it sits in, and the
 * quantity. Items in storage named "Self" get no storage prefix. One button reports the inventory
 * item, and an optional second button fires a parameterless callback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_ListItemTradingInventory : MonoBehaviour
    {
        public void Init()
        {

        }

        /// <summary>
        /// _Selected and _Index are not used.
        /// </summary>
        public void SetItemData(CS_TradingAndAuctionEngine.InventoryItem _InventoryItem, UnityAction<CS_TradingAndAuctionEngine.InventoryItem> _ClickAction, UnityAction _SecondaryClickAction, bool _Selected, int _Index)
        {
            // The storage name is compared exactly with "Self". Any other value is shown in small
            // text above the bold item name.
            if (_InventoryItem.Storage.StorageName != "Self")
                ItemName.text = string.Format("<size=12>({0})</size><br><size=16><b>{1}</b></size>", _InventoryItem.Storage.StorageName, _InventoryItem.Item.Name);
            else
                ItemName.text = string.Format("<size=16><b>{0}</b></size>", _InventoryItem.Item.Name);
            // The quantity reads "left / total" once ItemQtyLeft differs from ItemQty, for example
            // "2 / 4", and otherwise shows only the total.
            if (_InventoryItem.ItemQty != _InventoryItem.ItemQtyLeft)
                ItemQty.text = string.Format("{0} / {1}", _InventoryItem.ItemQtyLeft, _InventoryItem.ItemQty);
            else
                ItemQty.text = _InventoryItem.ItemQty.ToString();

            // Clearing before adding keeps repeated calls from stacking listeners; the secondary
            // button is optional.
            ButtonClick.onClick.RemoveAllListeners();
            ButtonClick.onClick.AddListener(() => { _ClickAction.Invoke(_InventoryItem); });

            if (ButtonSecondaryClick != null)
            {
                ButtonSecondaryClick.onClick.RemoveAllListeners();
                ButtonSecondaryClick.onClick.AddListener(() => { _SecondaryClickAction.Invoke(); });
            }
        }

        [SerializeField] private Image ItemImage = null;
        [SerializeField] private TextMeshProUGUI ItemName = null;
        [SerializeField] private TextMeshProUGUI ItemQty = null;
        [SerializeField] private Button ButtonClick = null;
        [SerializeField] private Button ButtonSecondaryClick = null;
    }
}
