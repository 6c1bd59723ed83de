/*
 * Fills one row of an encounter element list from a campaign encounter item and binds the row's
 * buttons to callbacks supplied by the list that owns it. SetItemData is the only entry point. It
 * writes the quantity, name and attribute labels, chooses background and name colours from the
 * item's temporary, selected and friendly state, then rebinds each button. GetAttribText builds
 * the attribute label. The row keeps no item data between calls, so each call redraws it
 * completely from its arguments.
 */
using SellaTro.Data;

using System.Text;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    /* ****************************************************************************************
	Encounter Element List item class to control common items between element lists
	**************************************************************************************** */

    public class CS_ListItemEncounterElement : MonoBehaviour
    {
        #region "Unity Calls"

        public void Init()
        {
        }

        #endregion

        #region "Encounter Element List Item UI Data"

        public void SetItemData(DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _CampaignEncounterDataItemData, UnityAction<DS_CampaignEncountersJSON.DS_CampaignEncounterItemData> _ClickAction, UnityAction _ClickUp, UnityAction _ClickDelete, UnityAction _ClickDown, UnityAction _ClickChangeLine, bool _Selected, int _Index)
        {
            // Any non-empty NPCName marks the item as an NPC, and that takes precedence over the
            // quantity fields below.
            bool _IsNPC = !string.IsNullOrEmpty(_CampaignEncounterDataItemData.NPCName);

            // NPC rows show "NPC". A random quantity shows its range, so RandQtyMin 2 and
            // RandQtyMax 5 give "2 - 5". A fixed quantity shows Qty.
            QuantityDisplay.text = _IsNPC ? "NPC" : (_CampaignEncounterDataItemData.IsRandQty)
                ? $"{_CampaignEncounterDataItemData.RandQtyMin} - {_CampaignEncounterDataItemData.RandQtyMax}"
                : _CampaignEncounterDataItemData.Qty.ToString();
            // A non-empty OverrideName replaces ItemName and gets a leading "* ", and grouped
            // items get a suffix, so override "Guard" with GroupTogether gives "* Guard
            // (Grouped)".
            DescDisplay.text = ((string.IsNullOrEmpty(_CampaignEncounterDataItemData.OverrideName)) ? _CampaignEncounterDataItemData.ItemName : "* " + _CampaignEncounterDataItemData.OverrideName) + ((_CampaignEncounterDataItemData.GroupTogether) ? " (Grouped)" : "");
            AttribDisplay.text = GetAttribText(_CampaignEncounterDataItemData);

            OverrideImage.gameObject.SetActive(false);

            // Temporary wins over selected: red when both, pale red when only temporary, light
            // blue when only selected, and white otherwise. Every case uses alpha 100/255, about
            // 0.39, because Color takes 0–1 components.
            if (_CampaignEncounterDataItemData.IsTemporary && _Selected)
                BackgroundImage.color = new Color(255.0f / 255.0f, 000.0f / 255.0f, 000.0f / 255.0f, 100.0f / 255.0f);
            else if (_CampaignEncounterDataItemData.IsTemporary)
                BackgroundImage.color = new Color(255.0f / 255.0f, 150.0f / 255.0f, 150.0f / 255.0f, 100.0f / 255.0f);
            else if (_Selected)
                BackgroundImage.color = new Color(129.0f / 255.0f, 206.0f / 255.0f, 255.0f / 255.0f, 100.0f / 255.0f);
            else
                BackgroundImage.color = new Color(255.0f / 255.0f, 255.0f / 255.0f, 255.0f / 255.0f, 100.0f / 255.0f);

            // FriendlyStatus 1 turns the name green and -1 turns it red. Items in a random group
            // stay white whatever their status, as do all other status values.
            if (_CampaignEncounterDataItemData.FriendlyStatus == 1 && !_CampaignEncounterDataItemData.IsRandItem)
                DescDisplay.color = Color.green;
            else if (_CampaignEncounterDataItemData.FriendlyStatus == -1 && !_CampaignEncounterDataItemData.IsRandItem)
                DescDisplay.color = Color.red;
            else
                DescDisplay.color = Color.white;

            // Rows can be redrawn with new data, so runtime listeners are cleared first. Without
            // this, each redraw would add another handler and one click would fire several
            // callbacks.
            ButtonClick.onClick.RemoveAllListeners();
            // The closure captures this call's item, so the click reports the item the row
            // currently shows.
            ButtonClick.onClick.AddListener(delegate {
                _ClickAction(_CampaignEncounterDataItemData);
            });

            // The up, delete, down and change buttons are optional and skipped when not assigned.
            // ButtonClick, BackgroundImage, OverrideImage and the labels are used without checks
            // and must be set.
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
        /// Adds one line per flag in the fixed order group, qty, force, each ending in a newline.
        /// IsRandItem with ForceRange 3 gives "group" and "force" on separate lines, and no flags
        /// give an empty string.
        /// </summary>
        private string GetAttribText(DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _CampaignEncounterDataItemData)
        {
            StringBuilder _StringBuilder = new StringBuilder();

            if (_CampaignEncounterDataItemData.IsRandItem)
                _StringBuilder.AppendLine("group");

            if (_CampaignEncounterDataItemData.IsRandQty)
                _StringBuilder.AppendLine("qty");

            // Only a positive ForceRange counts; zero or negative adds nothing.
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
        [SerializeField] private Button ButtonUp = null;
        [SerializeField] private Button ButtonDelete = null;
        [SerializeField] private Button ButtonDown = null;
        [SerializeField] private Button ButtonChangeQty = null;

        #endregion
    }
}
