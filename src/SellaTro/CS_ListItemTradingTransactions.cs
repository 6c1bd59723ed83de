/*
 * Fills one row of the trading transactions list with the item's display name, its owner, and the
 * quantity. Games Master mode, or a character that has already learned the item, reveals the real
 * item name. Games Master mode always shows the owning character, or "GM" when no player data is
 * linked. One button reports the transaction, and an optional second button fires a parameterless
 * callback.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_ListItemTradingTransactions : MonoBehaviour
    {
        public void Init()
        {

        }

        /// <summary>
        /// _Selected and _Index do not affect the row.
        /// </summary>
        public void SetItemData(CS_TradingAndAuctionEngine.TransactionItem _TransactionItem, UnityAction<CS_TradingAndAuctionEngine.TransactionItem> _ClickAction, UnityAction _SecondaryClickAction, bool _Selected, int _Index)
        {
            // Three cases are checked in order. First, a differing override that the viewer may
            // see through shows the override, the real name and the owner. Second, Games Master
            // mode otherwise shows the override and the owner, which in practice means the names
            // match. Third, everyone else sees only the override. A null ConnectedPlayerData
            // displays as "GM".
            if (_TransactionItem.OverrideName != _TransactionItem.Item.Name && (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster || CS_GlobalData.GlobalDataInstance.CharacterSingleData.EquipmentAlreadyLearned(_TransactionItem.Item.Name)))
                ItemName.text = string.Format("<color=yellow>{0}</color><br>{1} ({2})", _TransactionItem.OverrideName, _TransactionItem.Item.Name, _TransactionItem.ConnectedPlayerData?.CharacterSheet.CharacterName ?? "GM");
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
                ItemName.text = string.Format("<color=yellow>{0}</color><br>({1})", _TransactionItem.OverrideName, _TransactionItem.ConnectedPlayerData?.CharacterSheet.CharacterName ?? "GM");
            else
                ItemName.text = _TransactionItem.OverrideName;

            // Unlike the inventory and loot rows, the quantity here is always shown as a single
            // number.
            ItemQty.text = _TransactionItem.Quantity.ToString();

            // Listeners are reset before adding so repeated calls replace the callbacks;
            // ButtonSecondaryClick may be left unassigned.
            ButtonClick.onClick.RemoveAllListeners();
            ButtonClick.onClick.AddListener(() => { _ClickAction.Invoke(_TransactionItem); });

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
