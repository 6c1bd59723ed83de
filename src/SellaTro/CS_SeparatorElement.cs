/*
 * Draws a horizontal separator whose sprite is chosen by the element's options, at a fixed height.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_SeparatorElement : BC_CampaignPlayerElement
    {
        [SerializeField] Image SeparatorImage = null;

        /// <summary>
        /// Shows the edit, move and delete controls only in designer mode and does not call the
        /// base version.
        /// </summary>
        internal override void SetDesigner()
        {
            EditElement.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
            MoveElementUp.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
            DeleteElement.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
            MoveElementDown.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
            MoveElementToNewTrack.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
        }

        internal override void SetUpElementDisplay()
        {
            string _Option = "";
            string[] _Options;
            // Options are split on '|'; empty options become one empty entry, so the lookup below
            // then falls to the default.
            if(string.IsNullOrEmpty(ElementData.Options)) { _Options = new string[]{ "" }; } else if(ElementData.Options.Contains("|")) { _Options = ElementData.Options.Split('|'); } else { _Options = new string[]{ ElementData.Options }; }
            // The value found after SEPARATOR: is parsed as an index into SeparatorSprites; with
            // no such option the first sprite is used.
            if(CS_CampaignPlayerFunctions.GetOption(_Options, "SEPARATOR:", ref _Option))
                SeparatorImage.sprite = CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.SeparatorSprites[int.Parse(_Option)];
            else
                SeparatorImage.sprite = CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.SeparatorSprites[0];
        }

        internal override void SizeElement()
        {
            ElementRectTransform.sizeDelta = new Vector2(0, 50);
        }
    }
}
