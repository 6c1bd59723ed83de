/*
 * Shows a centred, bold, underlined title and sizes the element to its text, never below 115 high.
 */
using UnityEngine;

namespace SellaTro
{
    public class CS_SpecialToolElement : BC_CampaignPlayerElement
    {
        internal override void SizeElement()
        {
            ElementRectTransform.sizeDelta = new Vector2(0, Mathf.Max(Description.preferredHeight, 115));
        }

        internal override void SetUpElementDisplay()
        {
            Description.SetText($"<align=\"center\"><b><u>{ElementData.Title}</u></b></align>");
        }
    }
}
