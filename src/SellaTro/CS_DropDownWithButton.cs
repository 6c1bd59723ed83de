using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Runs in edit mode, so Start and the layout code also run in the editor.
    /// </summary>
    [ExecuteInEditMode()]
    [System.Obsolete("Use the CS_DropDownWithButtonNew instead of this from now on.")]
    public class CS_DropDownWithButton : MonoBehaviour
    {
        [Header("- DEFAULTS -")]
        public string Title;
        public bool GroupDropDownValues = false;
        public bool ShowImages = false;
        public bool ShowRightButton = true;
        public bool OverrideHeight = false;
        public int PopupHeight = 150;
        [Header("- COMPONENTS -")]
        public TextMeshProUGUI TitleText;
        public TMP_Dropdown DropDownField;
        public TextMeshProUGUI DropDownText;
        public Image DropDownImage;
        public Button DropDownFieldButton;
        [Header("- RECT TRANSFORMS -")]
        public RectTransform ButtonRect = null;
        public RectTransform DropDownRect = null;
        public RectTransform TextFieldRect = null;
        public RectTransform DropDownImageRect = null;
        public RectTransform DropDownPopupRect = null;

        /// <summary>
        /// Layout is skipped when OverrideHeight is set so hand-placed sizes are kept.
        /// </summary>
        void Start()
        {
            if (!OverrideHeight)
                RefreshSizes();
        }

        public void RefreshSizes()
        {
            _SetUpControlSizes();
        }

        /// <summary>
        /// This call ensures all the control sizes are what they should be.
        /// Need this to be called at Start because these are UI control and their sizes are not known at Awake() function call.
        /// </summary>
        private void _SetUpControlSizes()
        {
            // If the rect transforms aren't added, set them.
            if (DropDownRect == null) DropDownRect = DropDownField.GetComponent<RectTransform>();
            // These lookups assume the component fields are assigned; a missing one throws here.
            if (DropDownImageRect == null) DropDownImageRect = DropDownImage.GetComponent<RectTransform>();
            if (TextFieldRect == null) TextFieldRect = DropDownText.GetComponent<RectTransform>();
            if (ButtonRect == null) ButtonRect = DropDownFieldButton.GetComponent<RectTransform>();
            // Set the Popup Height
            if (DropDownPopupRect != null) DropDownPopupRect.sizeDelta = new Vector2(0f, PopupHeight);
            // Now reposition the Text Field and Button
            if (ButtonRect != null)
            {
                ButtonRect.anchorMin = new Vector2(1f, 0f);
                ButtonRect.anchorMax = new Vector2(1f, 1f);
                // Button is pinned to the right edge, 55 wide, inset 5 from the right.
                ButtonRect.anchoredPosition = new Vector2(-5f, -11.5f);
                ButtonRect.sizeDelta = new Vector2(55f, -33f);
                // If we are showing the image then reposition
                if (ShowImages && DropDownField.captionImage != null)
                {
                    DropDownImage.gameObject.SetActive(true);
                    // Start setting up the control
                    TextFieldRect.anchorMin = new Vector2(0.5f, 0f);
                    TextFieldRect.anchorMax = new Vector2(0.5f, 1f);
                    TextFieldRect.anchoredPosition = new Vector2(2.5f, 0f);
                    // Text width is what remains after the image, the button when shown, and 15 of
                    // padding; e.g. 400 - 40 - 55 - 15 = 290.
                    TextFieldRect.sizeDelta = new Vector2(DropDownRect.rect.width - DropDownImageRect.rect.width - (ShowRightButton ? ButtonRect.rect.width : 0f) - 15f, -10f);
                    TextFieldRect.pivot = new Vector2(0.5f, 0.5f);
                }
                else
                {
                    DropDownImage.gameObject.SetActive(false);
                    // Start setting up the control
                    TextFieldRect.anchorMin = new Vector2(0f, 0f);
                    TextFieldRect.anchorMax = new Vector2(0f, 1f);
                    TextFieldRect.anchoredPosition = new Vector2(10f, -5f);
                    // Without an image the padding is 20; e.g. 400 - 55 - 20 = 325.
                    TextFieldRect.sizeDelta = new Vector2(DropDownRect.rect.width - (ShowRightButton ? ButtonRect.rect.width : 0f) - 20f, -10f);
                    TextFieldRect.pivot = new Vector2(0f, 1f);
                }
            }
            // If we are not showing the Right Button then hide it
            DropDownFieldButton.gameObject.SetActive(ShowRightButton);
        }

        /// <summary>
        /// Each call adds another onValueChanged listener and none are removed, so calling it
        /// repeatedly stacks handlers.
        /// </summary>
        internal void SetUpControl()
        {
            // Show the button only if requested.
            DropDownFieldButton.gameObject.SetActive(ShowRightButton);
            // Reset the value.
            DropDownField.value = -1;
            // This call sets the TitleText. This serves to be more of a tooltip than a title anymore.
            if (TitleText != null)
                TitleText.text = Title;
            // Now set up the Drop Down Items
            if (DropDownField.options.Count > 0)
            {
                // Decide how to group the drop down items, either add them separated by comma or as a list
                if (GroupDropDownValues)
                {
                    // In grouped mode the caption always lists every option, whichever one is
                    // picked.
                    DropDownField.onValueChanged.AddListener((_) =>
                    {
                        DropDownText.text = GetDropDownAsGrouptext();
                    });
                    DropDownText.text = GetDropDownAsGrouptext();
                }
                else
                {
                    DropDownField.onValueChanged.AddListener((_) =>
                    {
                        // Throws if value is out of range of options.
                        DropDownText.text = DropDownField.options[DropDownField.value].text;
                    });
                    DropDownText.text = DropDownField.options[0].text;
                }
                // Now set it to the first by default
                DropDownField.value = 0;
            }
        }

        /// <summary>
        /// For options A, B and C this returns "A, B, C"; with no options it returns an empty
        /// string.
        /// </summary>
        private string GetDropDownAsGrouptext()
        {
            // Join all option texts into one comma separated string.
            StringBuilder sbGroupTotals = new StringBuilder();
            for (int z = 0; z < DropDownField.options.Count; z++)
            {
                sbGroupTotals.Append(DropDownField.options[z].text);
                // We we have more options to go left then put a comma behind the text and add a space too.
                if (z + 1 < DropDownField.options.Count)
                    sbGroupTotals.Append(", ");
            }
            return sbGroupTotals.ToString();
        }
    }
}
