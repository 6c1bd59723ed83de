/*
 * Fills one row of the trading screen's available-loot list with the item's display name and
 * remaining quantity. The real item name is revealed beneath the override name only in Games
 * Master mode or when the single character has already learned that equipment. One button returns
 * the row's item to the owner; an optional second button fires a parameterless callback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_ListItemTradingAvailableLoot : MonoBehaviour
    {
        public void Init()
        {

        }

        /// <summary>
        /// Rebuilds the row on each call; _Selected and _Index do not change the output.
        /// </summary>
        public void SetItemData(CS_TradingAndAuctionEngine.AvailableLootItem _AvailableLootItem, UnityAction<CS_TradingAndAuctionEngine.AvailableLootItem> _ClickAction, UnityAction _SecondaryClickAction, bool _Selected, int _Index)
        {
            // The second line appears only when OverrideName differs from Item.Name. Otherwise, or
            // when the viewer may not see the real name, only the override is shown.
            if (_AvailableLootItem.OverrideName != _AvailableLootItem.Item.Name && (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster || CS_GlobalData.GlobalDataInstance.CharacterSingleData.EquipmentAlreadyLearned(_AvailableLootItem.Item.Name)))
                ItemName.text = string.Format("<color=yellow>{0}</color><br>{1}", _AvailableLootItem.OverrideName, _AvailableLootItem.Item.Name);
            else
                ItemName.text = _AvailableLootItem.OverrideName;

            // Once some stock is gone the row shows remaining over starting, for example "3 / 5";
            // untouched stock shows just "5".
            if (_AvailableLootItem.StartingQuantity != _AvailableLootItem.QuantityLeft)
                ItemQty.text = string.Format("{0} / {1}", _AvailableLootItem.QuantityLeft, _AvailableLootItem.StartingQuantity);
            else
                ItemQty.text = _AvailableLootItem.StartingQuantity.ToString();

            // Listeners are cleared before adding so a recycled row fires only the latest
            // callbacks. ButtonClick is required, while ButtonSecondaryClick is optional.
            ButtonClick.onClick.RemoveAllListeners();
            ButtonClick.onClick.AddListener(() => { _ClickAction.Invoke(_AvailableLootItem); });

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
