/*
 * Fills one row of a campaign loot list from a loot item and binds its buttons to callbacks from
 * the list that owns it. SetItemData writes the quantity, name and attribute labels, picks a
 * background tint from the item's temporary and selected state, then rebinds the click, up,
 * delete, down and change buttons. GetAttribText builds the attribute label. Each call redraws the
 * row completely from its arguments.
 */
using SellaTro.Data;

using System.Text;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using static SellaTro.Data.DS_CampaignLootJSON;

namespace SellaTro
{
    /* ****************************************************************************************
	Loot List item class to control common items between element lists
	**************************************************************************************** */

    public class CS_ListItemLootElement : MonoBehaviour
    {
        #region "Unity Calls"

        public void Init()
        {
        }

        #endregion

        #region "Loot Element List Item UI Data"

        public void SetItemData(DS_CampaignLootDataItemData _CampaignLootDataItemData, UnityAction<DS_CampaignLootDataItemData> _ClickAction, UnityAction _ClickUp, UnityAction _ClickDelete, UnityAction _ClickDown, UnityAction _ClickChangeLine, bool _Selected, int _Index)
        {
            // A random quantity shows its range, so min 1 and max 4 give "1 - 4"; otherwise the
            // fixed Qty is shown. Loot rows have no NPC case.
            QuantityDisplay.text = (_CampaignLootDataItemData.IsRandQty)
                ? $"{_CampaignLootDataItemData.RandQtyMin} - {_CampaignLootDataItemData.RandQtyMax}"
                : _CampaignLootDataItemData.Qty.ToString();
            // The name is shown as stored, with no override or grouping marks, and this method
            // never sets its colour.
            DescDisplay.text = _CampaignLootDataItemData.ItemName;
            AttribDisplay.text = GetAttribText(_CampaignLootDataItemData);

            OverrideImage.gameObject.SetActive(false);

            // Temporary outranks selected: red for both, pale red for temporary only, light blue
            // for selected only, and white otherwise, all at alpha 100/255.
            if (_CampaignLootDataItemData.IsTemporary && _Selected)
                BackgroundImage.color = new Color(255.0f / 255.0f, 000.0f / 255.0f, 000.0f / 255.0f, 100.0f / 255.0f);
            else if (_CampaignLootDataItemData.IsTemporary)
                BackgroundImage.color = new Color(255.0f / 255.0f, 150.0f / 255.0f, 150.0f / 255.0f, 100.0f / 255.0f);
            else if (_Selected)
                BackgroundImage.color = new Color(129.0f / 255.0f, 206.0f / 255.0f, 255.0f / 255.0f, 100.0f / 255.0f);
            else
                BackgroundImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 100.0f / 255.0f);

            // Runtime listeners are cleared before rebinding; otherwise reused rows would fire one
            // callback per past redraw.
            ButtonClick.onClick.RemoveAllListeners();
            // The captured item is this call's argument, so the click reports what the row now
            // shows.
            ButtonClick.onClick.AddListener(delegate {
                _ClickAction(_CampaignLootDataItemData);
            });

            // These optional buttons are skipped when unassigned; ButtonClick and the labels are
            // not checked.
            if (ButtonUp != null)
            {
                ButtonUp.onClick.RemoveAllListeners();
                ButtonUp.onClick.AddListener(delegate {
                    _ClickUp();
                });
            }

            if (ButtonDelete != null)
            {
                ButtonDelete.onClick.RemoveAllListeners();
                ButtonDelete.onClick.AddListener(delegate {
                    _ClickDelete();
                });
            }

            if (ButtonDown != null)
            {
                ButtonDown.onClick.RemoveAllListeners();
                ButtonDown.onClick.AddListener(delegate {
                    _ClickDown();
                });
            }

            if (ButtonChangeQty != null)
            {
                ButtonChangeQty.onClick.RemoveAllListeners();
                ButtonChangeQty.onClick.AddListener(delegate {
                    _ClickChangeLine();
                });
            }
        }

        #endregion

        #region "External"

        /// <summary>
        /// Adds group, qty and force lines in that order, each newline-terminated. A positive
        /// ForceRange adds force, and no flags return an empty string.
        /// </summary>
        private string GetAttribText(DS_CampaignLootDataItemData _CampaignLootDataItemData)
        {
            StringBuilder _StringBuilder = new StringBuilder();

            if (_CampaignLootDataItemData.IsRandItem)
                _StringBuilder.AppendLine("group");

            if (_CampaignLootDataItemData.IsRandQty)
                _StringBuilder.AppendLine("qty");

            if (_CampaignLootDataItemData.ForceRange > 0)
                _StringBuilder.AppendLine("force");

            return _StringBuilder.ToString();
        }

        #endregion

        #region "Unity Editor"

        [SerializeField] private TextMeshProUGUI QuantityDisplay = null;
        [SerializeField] private Image BackgroundImage = null;
        [SerializeField] private TextMeshProUGUI DescDisplay = null;
        [SerializeField] private TextMeshProUGUI AttribDisplay = null;
        [SerializeField] private Button ButtonClick = null;
        [SerializeField] private Image OverrideImage = null;
        [SerializeField] private Button ButtonUp = null;
        [SerializeField] private Button ButtonDelete = null;
        [SerializeField] private Button ButtonDown = null;
        [SerializeField] private Button ButtonChangeQty = null;

        #endregion
    }
}
