/*
 * Shows a campaign overview entry as a card. SetUpElementDisplay sets the description text and
 * picks one of two layouts. If the data gives an image file name or both bundle IDs, it loads that
 * image through a coroutine, shows it above the text and opens a titled preview when it is
 * clicked. Otherwise it hides the image and lays the text out alone. SizeElement reads the image's
 * activeSelf to tell which layout was chosen, so it must run after SetUpElementDisplay.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_OverviewElement : BC_CampaignPlayerElement
    {
        internal override void SizeElement()
        {
            // The card height follows the description's preferred height but is at least 115
            // without an image and 185 with one. For example, a 90-unit text gives 115 without an
            // image and 185 with one, while a 240-unit text gives 240 either way.
            if (!ImageDisplay.gameObject.activeSelf)
                ElementRectTransform.sizeDelta = new Vector2(0f, Mathf.Max(Description.preferredHeight, 115f));
            else
                ElementRectTransform.sizeDelta = new Vector2(0f, Mathf.Max(Description.preferredHeight == 0f ? 20f : Description.preferredHeight, 185f));
        }

        [Header("Overview Specific")]
        [SerializeField]
        private Image ImageDisplay = null;
        [SerializeField]
        private Button ImageButton = null;
        [SerializeField]
        private RectTransform ImageRT = null;
        [SerializeField]
        private RectTransform DescriptionRT = null;

        internal override void SetUpElementDisplay()
        {
            // When the element is set up again, the old preview listener is removed first, so one
            // click doesn't open the preview more than once.
            if (IsBeingUpdated)
                ImageButton.onClick.RemoveAllListeners();

            Description.SetText(ElementData.Text);

            // An image is shown if a file name is set, or if both bundle IDs are set; a lone
            // BundleID or BundleItemID is not enough.
            if (!string.IsNullOrEmpty(ElementData.Image) || (!string.IsNullOrEmpty(ElementData.BundleID) && !string.IsNullOrEmpty(ElementData.BundleItemID)))
            {
                // With a file name, the path is the campaign image folder formatted with the
                // current game set and campaign IDs, plus the file name. With bundle IDs only, an
                // empty path is passed and the bundle IDs and the game set's asset bundle are
                // used.
                _ = StartCoroutine(
                    CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(ImageDisplay,
                    string.IsNullOrEmpty(ElementData.Image) ? "" : string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID) + ElementData.Image,
                    ElementData.BundleID, ElementData.BundleItemID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon"));

                ImageDisplay.gameObject.SetActive(true);

                // This pins the image to the top centre of the card, 25 units down and 150 units
                // square, so its bottom edge sits 175 units below the top.
                ImageRT.anchorMin = new Vector2(0.5f, 1f);
                ImageRT.anchorMax = new Vector2(0.5f, 1f);
                ImageRT.pivot = new Vector2(0.5f, 1f);
                ImageRT.anchoredPosition = new Vector2(0f, -25f);
                ImageRT.sizeDelta = new Vector2(150f, 150f);

                // The description fills the whole card. Its text is placed by the margins (left,
                // top, right, bottom), and a top margin of 185 leaves a 10-unit gap below the
                // image's bottom edge at 175.
                DescriptionRT.anchorMin = new Vector2(0f, 0f);
                DescriptionRT.anchorMax = new Vector2(1f, 1f);
                DescriptionRT.anchoredPosition = new Vector2(0f, 0f);
                DescriptionRT.sizeDelta = new Vector2(0f, 0f);
                Description.margin = new Vector4(40f, 185f, 40f, 10f);

                ImageButton.onClick.AddListener(() =>
                {
                    // The lambda reads ElementData when it is clicked, not when it is added.
                    // CanElementBeActivated can cancel the click.
                    if (!CanElementBeActivated()) return;
                    CS_DialogModule.DialogController.OpenImagePreview(ElementData.Title, ImageDisplay);
                });
            }
            else
            {
                // Without an image, the top margin drops to 10 and the left margin grows to 50.
                ImageDisplay.gameObject.SetActive(false);

                DescriptionRT.anchorMin = new Vector2(0f, 0f);
                DescriptionRT.anchorMax = new Vector2(1f, 1f);
                DescriptionRT.anchoredPosition = new Vector2(0f, 0f);
                DescriptionRT.sizeDelta = new Vector2(0f, 0f);
                Description.margin = new Vector4(50f, 10f, 40f, 10f);
            }
        }
    }
}
