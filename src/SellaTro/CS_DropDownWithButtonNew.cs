using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Newer dropdown that also keeps a parallel int, uint, string or object value for each entry,
    /// matched to options by index.
    /// </summary>
    [ExecuteInEditMode()]
    public class CS_DropDownWithButtonNew : MonoBehaviour
    {
        [Header("- DEFAULTS -")]
        [SerializeField] bool IsEnabled = true;
        public string Title;
        public float FontSize = 24f;
        public bool GroupDropDownValues = false;
        public bool ShowImages = false;
        public bool ShowRightButton = true;
        public bool OverrideHeight = false;
        public int PopupHeight = 150;
        [Header("- COMPONENTS -")]
        [SerializeField] TextMeshProUGUI TitleText = null;
        public TMP_Dropdown DropDownField = null;
        [SerializeField] TextMeshProUGUI DropDownText = null;
        [SerializeField] Image DropDownImage = null;
        public Button DropDownFieldButton = null;
        [Header("- RECT TRANSFORMS -")]
        [SerializeField] RectTransform ButtonRect = null;
        [SerializeField] RectTransform DropDownRect = null;
        [SerializeField] RectTransform TextFieldRect = null;
        [SerializeField] RectTransform ItemTextFieldRect = null;
        [SerializeField] RectTransform DropDownImageRect = null;
        [SerializeField] RectTransform DropDownPopupRect = null;

        /// <summary>
        /// Only the lists passed to the last SetUpDropdown call are kept; the others are set to
        /// null.
        /// </summary>
        List<int>               IntList = null;
        uint[]                  UIntList = null;
        List<string>            StringList = null;
        object[]                ObjectList = null;

        /// <summary>
        /// Throws if DropDownField is not assigned.
        /// </summary>
        [HideInInspector] public int Count { get { return DropDownField.options.Count; } }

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
            // Reapplies the serialized enabled state at every layout pass.
            if (DropDownField != null) DropDownField.interactable = IsEnabled;
            if (DropDownFieldButton != null) DropDownFieldButton.interactable = IsEnabled;
            // If the rect transforms aren't added, set them.
            if (DropDownRect == null) DropDownRect = DropDownField.GetComponent<RectTransform>();
            if (DropDownImageRect == null) DropDownImageRect = DropDownImage.GetComponent<RectTransform>();
            if (DropDownText != null) DropDownText.fontSize = FontSize;
            if (TextFieldRect == null) TextFieldRect = DropDownText.GetComponent<RectTransform>();
            if (ButtonRect == null) ButtonRect = DropDownFieldButton.GetComponent<RectTransform>();
            // Set the Popup Height
            if (DropDownPopupRect != null) DropDownPopupRect.sizeDelta = new Vector2(0f, PopupHeight);
            // Now reposition the Text Field and Button
            if (ButtonRect != null)
            {
                ButtonRect.anchorMin = new Vector2(1f, 0f);
                ButtonRect.anchorMax = new Vector2(1f, 1f);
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
                    TextFieldRect.sizeDelta = new Vector2(DropDownRect.rect.width - (ShowRightButton ? ButtonRect.rect.width : 0f) - 20f, -10f);
                    TextFieldRect.pivot = new Vector2(0f, 1f);
                }
            }
            // set the image rect if we are showing images.
            if (ShowImages)
            {
                // Item text is moved 28 right and narrowed by 56 to leave room for the item image.
                ItemTextFieldRect.anchorMin = new Vector2(0f, 0f);
                ItemTextFieldRect.anchorMax = new Vector2(1f, 1f);
                ItemTextFieldRect.anchoredPosition = new Vector2(28f, 0.0f);
                ItemTextFieldRect.sizeDelta = new Vector2(-56.0f, 0f);
                ItemTextFieldRect.pivot = new Vector2(0.5f, 0.5f);
                // Assumes ItemTextFieldRect and itemImage are assigned in both branches.
                DropDownField.itemImage.gameObject.SetActive(true);
            }
            // or reposition the text item field if there is no image.
            else
            {
                DropDownField.itemImage.gameObject.SetActive(false);
                ItemTextFieldRect.anchorMin = new Vector2(0f, 0f);
                ItemTextFieldRect.anchorMax = new Vector2(1f, 1f);
                ItemTextFieldRect.anchoredPosition = new Vector2(5f, 0f);
                ItemTextFieldRect.sizeDelta = new Vector2(-10f, 0f);
                ItemTextFieldRect.pivot = new Vector2(0.5f, 0.5f);
            }
            // If we are not showing the Right Button then hide it
            DropDownFieldButton.gameObject.SetActive(ShowRightButton);
        }

        public void SetEnabled(bool _IsEnabled, bool _ShowText = true)
        {
            IsEnabled = _IsEnabled;
            if (DropDownField != null) DropDownField.interactable = IsEnabled;
            if (DropDownFieldButton != null) DropDownFieldButton.interactable = IsEnabled;
            // The text stays visible while disabled unless _ShowText is false.
            if (DropDownText != null) DropDownText.gameObject.SetActive(_IsEnabled | _ShowText);
        }

        public void SetUpDropdown(List<string> _OptionText, Sprite[] _SpriteList = null, List<string> _StringList = null, List<int> _DropDownValues = null)
        {
            SetUpDropdown(_OptionText, _SpriteList, _StringList, _DropDownValues, null, null);
        }

        public void SetUpDropdown(List<string> _Text, Sprite[] _SpriteList = null, uint[] _IDs = null)
        {
            SetUpDropdown(_Text, _SpriteList, null, null, _IDs, null);
        }

        /// <summary>
        /// Text-only options, each with its string value.
        /// </summary>
        public void SetUpDropdown(List<string> _DropDownText, List<string> _StringCollection)
        {
            SetUpDropdown(_DropDownText, null, _StringCollection, null, null, null);
        }

        public void SetUpDropdownObject(List<string> _DisplayList, Sprite[] _SpriteList, object[] _ObjectList, List<string> _StringList = null)
        {
            SetUpDropdown(_DisplayList, _SpriteList, _StringList, null, null, _ObjectList);
        }

        /// <summary>
        /// The extra-value lists are stored by reference, not copied, so later changes by the
        /// caller show up here.
        /// </summary>
        private void SetUpDropdown(List<string> _DisplayList, Sprite[] _SpriteList, List<string> _StringList, List<int> _IntList, uint[] _UIntList, object[] _ObjectList)
        {
            // Setup local vars
            StringList = _StringList;
            IntList = _IntList;
            UIntList = _UIntList;
            ObjectList = _ObjectList;
            // Clear the dropdown lists
            DropDownText.text = "";
            DropDownField.ClearOptions();
            // Create a list of option data from the display list
            List<TMP_Dropdown.OptionData> optionData = new List<TMP_Dropdown.OptionData>();
            for (int i = 0; i < _DisplayList.Count; i++)
            {
                TMP_Dropdown.OptionData itemOptionData;
                // Sprites are used only when there is exactly one per display entry; otherwise
                // every entry is text only.
                if (_SpriteList != null && _SpriteList.Length == _DisplayList.Count)
                    itemOptionData = new TMP_Dropdown.OptionData(_DisplayList[i], _SpriteList[i]);
                else
                    itemOptionData = new TMP_Dropdown.OptionData(_DisplayList[i]);

                optionData.Add(itemOptionData);
            }
            DropDownField.AddOptions(optionData);
            // Set up the UI control with the new options
            SetUpControl();
            DropDownField.value = 0;
            // Sizes are refreshed after the options change, even when OverrideHeight is set.
            RefreshSizes();
        }

        /// <summary>
        /// Each call adds another onValueChanged listener and none are removed, so repeated
        /// SetUpDropdown calls stack handlers.
        /// </summary>
        private void SetUpControl()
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
                        DropDownText.text = DropDownField.options[DropDownField.value].text;
                    });
                    DropDownText.text = DropDownField.options[0].text;
                }
                // Now set it to the first by default
                DropDownField.value = 0;
            }
        }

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

        /// <summary>
        /// Grabs the int value of the item at the specified index if it has one.
        /// </summary>
        /// <param name="_Index"></param>
        /// <returns></returns>
        public int GetIntValueByIndex(int _Index)
        {
            // Negative indexes are not checked and throw.
            if (IntList == null || _Index >= IntList.Count)
                return -1;

            return IntList[_Index];
        }

        /// <summary>
        /// Grabs the uint value of the item at the specified index if it has one.
        /// </summary>
        /// <param name="_Index"></param>
        /// <returns></returns>
        public uint? GetUIntValueByIndex(int _Index)
        {
            // Returns null when no uint list was given or the index is past its end.
            if (UIntList == null || _Index >= UIntList.Length)
                return null;

            return UIntList[_Index];
        }

        /// <summary>
        /// Grabs the object value of the item at the specified index if it has one.
        /// </summary>
        /// <param name="_Index"></param>
        /// <returns></returns>
        public object GetObjectValueByIndex(int _Index)
        {
            if (ObjectList == null || _Index >= ObjectList.Length)
                return null;

            return ObjectList[_Index];
        }

        /// <summary>
        /// Grabs the int value (converted to float) of the item at the specified index if it has one.
        /// </summary>
        /// <param name="_Index"></param>
        /// <returns></returns>
        public float GetFloatValueByIndex(int _Index)
        {
            // -1 is both the "missing" result and a real stored value of -1000.
            if (IntList == null || _Index >= IntList.Count)
                return -1f;

            // Int values hold thousandths; 2500 is returned as 2.5.
            return (float)IntList[_Index] / CS_GlobalConst.__FLOATMULTIPLIER__;
        }

        /// <summary>
        /// Grabs the string value of the item at the specified index if it has one.
        /// </summary>
        /// <param name="_Index"></param>
        /// <returns></returns>
        public string GetStringValueByIndex(int _Index)
        {
            if (StringList == null || _Index >= StringList.Count)
                return "";

            return StringList[_Index];
        }

        /// <summary>
        /// Grabs the display name of the item at the specified index if it has one.
        /// </summary>
        /// <param name="_Index"></param>
        /// <returns></returns>
        public string GetDisplayNameByIndex(int _Index)
        {
            // Negative indexes throw here as well.
            if (DropDownField.options == null || _Index >= DropDownField.options.Count)
                return "";

            return DropDownField.options[_Index].text;
        }

        /// <summary>
        /// Grabs the display sprite image of the item at the specified index if it has one.
        /// </summary>
        /// <param name="_Index"></param>
        /// <returns></returns>
        public Sprite GetDisplaySpriteByIndex(int _Index)
        {
            if (DropDownField.options == null || _Index >= DropDownField.options.Count)
                return null;

            return DropDownField.options[_Index].image;
        }

        /// <summary>
        /// Grab the index of the element where the string equals the value passed in.
        /// </summary>
        /// <param name="_StringValue"></param>
        /// <returns></returns>
        public int GetIndex(string _StringValue)
        {
            // Case is ignored, and the first match wins when values repeat. Throws if no string
            // list was set or _StringValue is null.
            for (int z = 0; z < StringList.Count; z++)
                if (_StringValue.Equals(StringList[z], StringComparison.OrdinalIgnoreCase))
                    return z;
            return -1;
        }

        /// <summary>
        /// Returns the entire string list if used to find dictionary values from db keys
        /// </summary>
        /// <returns></returns>
        public List<string> GetStringList()
        {
            // The list itself is returned, so changes made by the caller affect later lookups.
            return StringList;
        }

        /// <summary>
        /// Returns the entire int list if used to find dictionary values from db keys
        /// </summary>
        /// <returns></returns>
        public List<int> GetIntList()
        {
            return IntList;
        }

        /// <summary>
        /// Returns the entire uint[] list if used to find dictionary values from db keys
        /// </summary>
        public uint[] GetUIntList()
        {
            return UIntList;
        }

        /// <summary>
        /// Returns the entire object[] list if used to find dictionary values from db keys
        /// </summary>
        public object[] GetObjectList()
        {
            return ObjectList;
        }

        /// <summary>
        /// Grab the index of the element where the int value equals the value passed in.
        /// </summary>
        /// <param name="_IntValue"></param>
        /// <returns></returns>
        public int GetIndex(int _IntValue)
        {
            // Throws if no int list was set.
            for (int z = 0; z < IntList.Count; z++)
                if (_IntValue.Equals(IntList[z]))
                    return z;
            return -1;
        }

        /// <summary>
        /// Grab the index of the element where the uint value equals the value passed in.
        /// </summary>
        /// <param name="_UIntValue"></param>
        /// <returns></returns>
        public int GetIndex(uint _UIntValue)
        {
            // Throws if no uint list was set.
            for (int z = 0; z < UIntList.Length; z++)
                if (_UIntValue.Equals(UIntList[z]))
                    return z;
            return -1;
        }

        /// <summary>
        /// Grab the index of the element where the object value equals the value passed in.
        /// </summary>
        /// <param name="_ObjectValue"></param>
        /// <returns></returns>
        public int GetIndex(object _ObjectValue)
        {
            // Uses the argument's Equals, so a null argument throws.
            for (int z = 0; z < ObjectList.Length; z++)
                if (_ObjectValue.Equals(ObjectList[z]))
                    return z;
            return -1;
        }

        /// <summary>
        /// Grab the index of the element where the float value equals the value passed in.
        /// </summary>
        /// <param name="_FloatValue"></param>
        /// <returns></returns>
        public int GetIndex(float _FloatValue)
        {
            // The float is scaled to thousandths and rounded; 2.5 is looked up as 2500.
            for (int z = 0; z < IntList.Count; z++)
                if (Convert.ToInt32(_FloatValue * CS_GlobalConst.__FLOATMULTIPLIER__).Equals(IntList[z]))
                    return z;
            return -1;
        }

        public void SetTitle(string _Title)
        {
            if (TitleText != null)
                TitleText.text = _Title;
        }
    }
}
