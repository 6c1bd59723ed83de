/*
 * Fills one row of an encounter list showing items from another area, with each item's remaining
 * quantity and a working count, and binds the row's buttons to the owner's callbacks. SetItemData
 * writes the labels and colours, then rebinds the click, add and remove buttons; GetAttribText
 * builds the attribute label. The add and remove buttons and the working count are visible only
 * for temporary items.
 */
using SellaTro.Data;

using System.Text;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using static SellaTro.Data.DS_CampaignEncountersJSON;

namespace SellaTro
{
    /* ****************************************************************************************
	Campaign Encounter List item class to control campaign encounter element item UI
	**************************************************************************************** */

    public class CS_ListItemEncounterOtherArea : MonoBehaviour
    {
        #region "Unity Calls"
        public void Init()
        {
        }

        #endregion

        #region "Encounter Element List Item UI Data"

        public void SetItemData(DS_CampaignEncounterItemData _CampaignEncounterDataItemData, int _WorkingEncounterQty, UnityAction<DS_CampaignEncounterItemData> _ClickAction, UnityAction _Add, UnityAction _Remove, bool _Selected, int _Index)
        {
            // Any non-empty NPCName marks an NPC, which overrides the quantity fields.
            bool _IsNPC = !string.IsNullOrEmpty(_CampaignEncounterDataItemData.NPCName);

            // NPC rows show "NPC" and random ones their "min - max" range. A fixed quantity here
            // shows QtyLeft rather than Qty.
            QuantityDisplay.text = _IsNPC ? "NPC" : (_CampaignEncounterDataItemData.IsRandQty)
                ? $"{_CampaignEncounterDataItemData.RandQtyMin} - {_CampaignEncounterDataItemData.RandQtyMax}"
                : _CampaignEncounterDataItemData.QtyLeft.ToString();
            DescDisplay.text = ((string.IsNullOrEmpty(_CampaignEncounterDataItemData.OverrideName)) ? _CampaignEncounterDataItemData.ItemName : "* " + _CampaignEncounterDataItemData.OverrideName) + ((_CampaignEncounterDataItemData.GroupTogether) ? " (Grouped)" : "");
            AttribDisplay.text = GetAttribText(_CampaignEncounterDataItemData);
            OverrideImage.gameObject.SetActive(false);
            // The working quantity comes from the caller and is shown as given; it is not read
            // from the item.
            AddQuantityDisplay.text = _WorkingEncounterQty.ToString();

            // Temporary items get a pale green tint and all others white, both at alpha 100/255.
            // Selection does not change the colour in this list.
            if (_CampaignEncounterDataItemData.IsTemporary)
                BackgroundImage.color = new Color(150.0f / 255.0f, 255.0f / 255.0f, 150.0f / 255.0f, 100.0f / 255.0f);
            else
                BackgroundImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 100.0f / 255.0f);

            // Green for FriendlyStatus 1 and red for -1, but random-group items and any other
            // status stay white.
            if (_CampaignEncounterDataItemData.FriendlyStatus == 1 && !_CampaignEncounterDataItemData.IsRandItem)
                DescDisplay.color = Color.green;
            else if (_CampaignEncounterDataItemData.FriendlyStatus == -1 && !_CampaignEncounterDataItemData.IsRandItem)
                DescDisplay.color = Color.red;
            else
                DescDisplay.color = Color.white;

            // Runtime listeners are cleared before rebinding so redrawing a reused row does not
            // stack handlers.
            ButtonClick.onClick.RemoveAllListeners();
            ButtonClick.onClick.AddListener(delegate {
                _ClickAction(_CampaignEncounterDataItemData);
            });

            if (ButtonAdd != null)
            {
                // Add is visible only for temporary items, but its listener is still replaced so a
                // hidden button never keeps a handler from earlier data.
                ButtonAdd.gameObject.SetActive(_CampaignEncounterDataItemData.IsTemporary);
                ButtonAdd.onClick.RemoveAllListeners();
                ButtonAdd.onClick.AddListener(delegate {
                    _Add();
                });
            }

            if (ButtonRemove != null)
            {
                ButtonRemove.gameObject.SetActive(_CampaignEncounterDataItemData.IsTemporary);
                ButtonRemove.onClick.RemoveAllListeners();
                ButtonRemove.onClick.AddListener(delegate {
                    _Remove();
                });
            }

            // Unlike the buttons, this label has no null check and must be assigned.
            AddQuantityDisplay.gameObject.SetActive(_CampaignEncounterDataItemData.IsTemporary);
        }

        #endregion

        #region "External"

        /// <summary>
        /// Adds group, qty and force lines in that order, each ending in a newline. IsRandQty alone
        /// gives "qty" plus a newline, and no flags give an empty string.
        /// </summary>
        private string GetAttribText(DS_CampaignEncounterItemData _CampaignEncounterDataItemData)
        {
            StringBuilder _StringBuilder = new StringBuilder();

            if (_CampaignEncounterDataItemData.IsRandItem)
                _StringBuilder.AppendLine("group");

            if (_CampaignEncounterDataItemData.IsRandQty)
                _StringBuilder.AppendLine("qty");

            if (_CampaignEncounterDataItemData.ForceRange > 0)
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
        [SerializeField] private Button ButtonAdd = null;
        [SerializeField] private Button ButtonRemove = null;
        [SerializeField] private TextMeshProUGUI AddQuantityDisplay = null;

        #endregion
    }
}
