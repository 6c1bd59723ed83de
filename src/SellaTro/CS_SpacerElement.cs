/*
 * Leaves a blank gap of set height between campaign elements and shows a label for it only in
 * designer mode. SetUpElementDisplay reads the height from the options into SpacerHeight, and
 * SizeElement later applies it. So the display must be set up before sizing.
 */
using TMPro;
using UnityEngine;

namespace SellaTro
{
    public class CS_SpacerElement : BC_CampaignPlayerElement
    {
        [Header("Spacer Specific Element")]
        [SerializeField] TextMeshProUGUI SpacerDesignerModeText = null;

        private int SpacerHeight = 0;

        internal override void SetDesigner()
        {
            EditElement.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
            MoveElementUp.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
            DeleteElement.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
            MoveElementDown.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
            MoveElementToNewTrack.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);

            // The spacer's label is shown only while designing, so players see empty space.
            SpacerDesignerModeText.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
        }

        internal override void SetUpElementDisplay()
        {
            string _Option = "";
            string[] _Options;
            if(string.IsNullOrEmpty(ElementData.Options)) { _Options = new string[]{ "" }; } else if(ElementData.Options.Contains("|")) { _Options = ElementData.Options.Split('|'); } else { _Options = new string[]{ ElementData.Options }; }
            // The value found after SPACER: becomes the height; without that option the spacer is
            // 50 high.
            if(CS_CampaignPlayerFunctions.GetOption(_Options, "SPACER:", ref _Option))
                SpacerHeight = int.Parse(_Option);
            else
                SpacerHeight = 50;
        }

        internal override void SizeElement()
        {
            ElementRectTransform.sizeDelta = new Vector2(0, SpacerHeight);
        }
    }
}
