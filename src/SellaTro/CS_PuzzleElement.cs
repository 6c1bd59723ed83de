/*
 * Shows a puzzle entry as a card with the description text and, when an image file name or both
 * bundle IDs are given, an image loaded through a coroutine above the text that opens a titled
 * preview on click. SetUpElementDisplay chooses the layout by showing or hiding the image.
 * SizeElement reads that active state to set the card height. On re-setup, SetUpElementDisplay
 * resizes the card itself.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_PuzzleElement : BC_CampaignPlayerElement
    {
        internal override void SizeElement()
        {
            // The minimum height is 115 without an image and 185 with one; longer text sets the
            // height instead. For example, a 150-unit text gives 150 without an image but 185 with
            // one.
            if (!ElementImage.gameObject.activeSelf)
                ElementRectTransform.sizeDelta = new Vector2(0f, Mathf.Max(Description.preferredHeight, 115f));
            else
                ElementRectTransform.sizeDelta = new Vector2(0f, Mathf.Max(Description.preferredHeight == 0f ? 20f : Description.preferredHeight, 185f));
        }
        
        [Header("Puzzle Specific")]
        [SerializeField]
        private Image ElementImage = null;
        [SerializeField]
        private Button ElementImageButton = null;
        [SerializeField]
        private RectTransform ElementImageButtonRT = null;
        [SerializeField]
        private RectTransform DescriptionRT = null;

        internal override void SetUpElementDisplay()
        {
            // The old preview listener is removed when updating, so a click doesn't trigger the
            // preview more than once.
            if (IsBeingUpdated)
                ElementImageButton.onClick.RemoveAllListeners();

            Description.SetText(ElementData.Text);

            // An image needs either a file name or both bundle IDs.
            if (!string.IsNullOrEmpty(ElementData.Image) || (!string.IsNullOrEmpty(ElementData.BundleID) && !string.IsNullOrEmpty(ElementData.BundleItemID)))
            {
                _ = StartCoroutine(
                    CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(ElementImage,
                    string.IsNullOrEmpty(ElementData.Image) ? "" : string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID) + ElementData.Image,
                    ElementData.BundleID, ElementData.BundleItemID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon"));

                ElementImage.gameObject.SetActive(true);

                // The image is pinned 25 units below the top centre and is 150 units square,
                // ending 175 below the top.
                ElementImageButtonRT.anchorMin = new Vector2(0.5f, 1f);
                ElementImageButtonRT.anchorMax = new Vector2(0.5f, 1f);
                ElementImageButtonRT.pivot = new Vector2(0.5f, 1f);
                ElementImageButtonRT.anchoredPosition = new Vector2(0f, -25f);
                ElementImageButtonRT.sizeDelta = new Vector2(150f, 150f);

                DescriptionRT.anchorMin = new Vector2(0f, 0f);
                DescriptionRT.anchorMax = new Vector2(1f, 1f);
                DescriptionRT.anchoredPosition = new Vector2(0f, 0f);
                DescriptionRT.sizeDelta = new Vector2(0f, 0f);
                // The description fills the card. A top margin of 185 starts the text 10 units
                // below the image, with 40-unit side margins.
                Description.margin = new Vector4(40f, 185f, 40f, 10f);

                ElementImageButton.onClick.AddListener(() =>
                {
                    // The lambda reads the title when clicked. CanElementBeActivated can block the
                    // preview.
                    if (!CanElementBeActivated()) return;
                    CS_DialogModule.DialogController.OpenImagePreview(ElementData.Title, ElementImage);
                });
            }
            else
            {
                ElementImage.gameObject.SetActive(false);

                DescriptionRT.anchorMin = new Vector2(0f, 0f);
                DescriptionRT.anchorMax = new Vector2(1f, 1f);
                DescriptionRT.anchoredPosition = new Vector2(0f, 0f);
                DescriptionRT.sizeDelta = new Vector2(0f, 0f);
                // Without an image, the text starts 10 units from the top, with a 50-unit left
                // margin.
                Description.margin = new Vector4(50f, 10f, 40f, 10f);
            }

            // The height is recomputed here only on updates, after the layout and text have
            // changed.
            if (IsBeingUpdated)
                SizeElement();
        }
    }
}
