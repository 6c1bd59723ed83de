using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Element that plays a hardware preset; editing it needs the Total Immersion tier.
    /// </summary>
    public class CS_HardwarePresetElement : BC_CampaignPlayerElement
    {
        [HeaderAttribute("Hardware Preset Element Specific Components")]
        public Button PlayHardwarePreset;
        
        // Start is called before the first frame update
        void Start()
        {

        }

        /// <summary>
        /// Size the element with this.
        /// </summary>
        internal override void SizeElement()
        {
            // Fixed height, since the element only shows its centred title.
            ElementRectTransform.sizeDelta = new Vector2(0, 150);
        }
        
        /// <summary>
        /// Sets up the display.
        /// </summary>
        internal override void SetUpElementDisplay()
        {
            Description.SetText(string.Format("<align=\"center\"><b><u>{0}</u></b></align>", ElementData.Title));
        }
        
        /// <summary>
        /// Manages the Edit Element on Click.
        /// </summary>
        internal override void EditElementClick()
        {
            // Tiers below Total Immersion get an upgrade message instead of the editor.
            if (CS_Globals.SubMode < CS_GlobalConst.___SUBMODE_TOTALIMMERSION__)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("<color=yellow><b><u>Upgrade for Total Immersion</u></b></color><br>Mood, Music and SFX are only available for the Total Immersion Tier.");
            }
            else base.EditElementClick();
        }
    }
}
