using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Runs in edit mode, so the layout in Start also runs in the editor.
    /// </summary>
    [ExecuteInEditMode()]
    public class CS_EditWithButton : MonoBehaviour
    {
        [Header("- DEFAULTS -")]
        public bool IsEnabled = true;
        public bool ShowImage = false;
        public bool ShowAdditionalButton = false;
        public float FontSize = 24f;
        [Header("- COMPONENTS -")]
        [SerializeField] TextMeshProUGUI TitleText = null;
        [SerializeField] TextMeshProUGUI TextField = null;
        public Button InputFieldButton;
        public Image InputFieldImage;
        public Button AdditionalButton;
        [Header("- RECT TRANSFORMS -")]
        [SerializeField] RectTransform ImageRect = null;
        [SerializeField] RectTransform TextFieldRect = null;
        [SerializeField] RectTransform ButtonRect = null;
        [SerializeField] RectTransform AdditionalButtonRect = null;

        [SerializeField] string Title;
        /// <summary>
        /// Stored value kept apart from the displayed text, e.g. an id shown as a name.
        /// </summary>
        string DBValue;

        /// <summary>
        /// Changed only by SetTitleText when a non-null id is passed.
        /// </summary>
        public string FieldID { get; private set; }

        void Start()
        {
            _SetUpControlSizes();
        }

        /// <summary>
        /// This call ensures all the control sizes are what they should be.
        /// Need this to be called at Start because these are UI control and their sizes are not known at Awake() function call.
        /// </summary>
        private void _SetUpControlSizes()
        {
            // Reapplies the enabled state each time the layout runs.
            if (InputFieldButton != null) InputFieldButton.interactable = IsEnabled;
            if (AdditionalButton != null) AdditionalButton.interactable = IsEnabled;
            // If the rect transforms aren't added, set them.
            if (ImageRect == null) ImageRect = InputFieldImage.GetComponent<RectTransform>();
            if (TextFieldRect == null) TextFieldRect = TextField.GetComponent<RectTransform>();
            if (ButtonRect == null) ButtonRect = InputFieldButton.GetComponent<RectTransform>();
            // Set the values of the Control Title and explanation of field.
            if (TitleText != null) TitleText.text = Title;
            // Set the Font size of the values fields.
            if (TextField != null) TextField.fontSize = FontSize;
            // Now reposition the Text Field and Button
            if (ButtonRect != null)
            {
                // Resize and show the additional button if were showing it out rect and set the secondary width var.
                float AdditionalButtonWidth = 0f;
                // AdditionalButtonWidth stays 0 when there is no rect, so the text keeps its full
                // width.
                if (AdditionalButtonRect != null)
                {
                    AdditionalButtonRect.anchorMin = new Vector2(1f, 0f);
                    AdditionalButtonRect.anchorMax = new Vector2(1f, 1f);
                    AdditionalButtonRect.anchoredPosition = new Vector2(-5f, -11.5f);
                    AdditionalButtonRect.sizeDelta = new Vector2(55f, -33f);
                    // The rect is sized even when hidden, but its width is only subtracted while
                    // ShowAdditionalButton is true.
                    AdditionalButton.gameObject.SetActive(ShowAdditionalButton);
                    AdditionalButtonWidth = AdditionalButtonRect.rect.width;
                }
                // If we are showing the image then reposition
                if (ShowImage && InputFieldImage != null)
                {
                    InputFieldImage.gameObject.SetActive(true);
                    // Start setting up the control
                    TextFieldRect.anchorMin = new Vector2(0.5f, 0f);
                    TextFieldRect.anchorMax = new Vector2(0.5f, 1f);
                    TextFieldRect.anchoredPosition = new Vector2(2.5f, 0f);
                    // Width is based on the main button, which spans the field; e.g. 400 - 40 - 55
                    // - 15 = 290.
                    TextFieldRect.sizeDelta = new Vector2(ButtonRect.rect.width - ImageRect.rect.width - (ShowAdditionalButton ? AdditionalButtonWidth : 0f) - 15f, -10f);
                    TextFieldRect.pivot = new Vector2(0.5f, 0.5f);
                }
                else
                {
                    if (InputFieldImage != null) InputFieldImage.gameObject.SetActive(false);
                    // Start setting up the control
                    TextFieldRect.anchorMin = new Vector2(0f, 0f);
                    TextFieldRect.anchorMax = new Vector2(0f, 1f);
                    TextFieldRect.anchoredPosition = new Vector2(10f, -5f);
                    // Without an image: 400 - 55 - 20 = 325.
                    TextFieldRect.sizeDelta = new Vector2(ButtonRect.rect.width - (ShowAdditionalButton ? AdditionalButtonWidth : 0f) - 20f, -10f);
                    TextFieldRect.pivot = new Vector2(0f, 1f);
                }
            }
        }

        public void SetEnabled(bool _IsEnabled, bool _ShowText = true)
        {
            IsEnabled = _IsEnabled;
            if (InputFieldButton != null) InputFieldButton.interactable = IsEnabled;
            if (AdditionalButton != null) AdditionalButton.interactable = IsEnabled;
            // The text stays visible while disabled unless _ShowText is false.
            if (TextField != null) TextField.gameObject.SetActive(_IsEnabled | _ShowText);
        }

        /// <summary>
        /// Used if you want to change the title of the control.
        /// </summary>
        /// <param name="_Title"></param>
        /// <param name="_FieldID"></param>
        public void SetTitleText(string _Title, string _FieldID = null)
        {
            Title = _Title;
            // Unlike Start, this assumes TitleText is assigned.
            TitleText.text = _Title;
            // A null id keeps the current FieldID, so this call cannot clear it.
            if (_FieldID != null)
                FieldID = _FieldID;
        }

        public void SetTextAndImage(string _NewText, Image _NewImage)
        {
            TextField.text = _NewText;
            // Only the field is replaced; layout does not rerun and the old image object is left
            // as it is.
            InputFieldImage = _NewImage;
        }

        /// <summary>
        /// The Db string value and Display string value are the same
        /// </summary>
        /// <param name="_DisplayValue"></param>
        public void AssignValues(string _DisplayValue)
        {
            // Display text and stored value are set to the same string.
            AssignValues(_DisplayValue, _DisplayValue);
        }

        public void AssignValuesInt(int _DisplayValue)
        {
            // Calls the int overload, which stores the number as text.
            AssignValues(_DisplayValue.ToString(), _DisplayValue);
        }

        /// <summary>
        /// The Db string value and Display string value are different (Example: displaying display name but db uses a uid)
        /// </summary>
        /// <param name="_DisplayValue"></param>
        /// <param name="_DBValue"></param>
        public void AssignValues(string _DisplayValue, string _DBValue)
        {
            TextField.text = _DisplayValue;
            DBValue = _DBValue;
        }

        public void AssignValues(string _DisplayValue, int _DBValue)
        {
            TextField.text = _DisplayValue;
            // Stored as text and parsed back by GetDBValueInt.
            DBValue = _DBValue.ToString();
        }

        /// <summary>
        /// Copies both the text shown and the stored value from the other control.
        /// </summary>
        public void AssignValues(CS_EditWithButton _ButtonToCopy)
        {
            TextField.text = _ButtonToCopy.GetDisplayText();
            DBValue = _ButtonToCopy.GetDBValue();
        }

        public string GetDBValue()
        {
            // Null until a value has been assigned.
            return DBValue;
        }

        public int GetDBValueInt()
        {
            // Parsing rules come from the GetIntValue extension.
            return DBValue.GetIntValue();
        }

        public float GetDBValueFloat()
        {
            return DBValue.GetFloatValue();
        }

        public string GetDisplayText()
        {
            return TextField.text;
        }

        public void Clear()
        {
            TextField.text = "";
            // Clears the stored value to an empty string as well, not to null.
            DBValue = "";
        }
    }
}
