/*
 * Lets the user pick a number with up to three decimal places by stepping an integer part and
 * three single decimal digits with up and down buttons. GetQuickFloat splits the default value
 * into those four fields, fills their texts, wires the step buttons and up to four action buttons,
 * then opens the dialog. Each step button changes one field by one within its range, either per
 * click or once per Update call while held. When an action button is pressed, GetReturnFormat sums
 * the fields back into a float, passes it to that button's action and closes the dialog.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    public class CS_QuickFloatDialogBox : CS_DialogBox
    {
        /// <summary>
        /// Set by GetQuickFloat before any other member reads it; the PressButton methods take
        /// their actions from it.
        /// </summary>
        private ModalPanelDetails<UnityAction<float>> ThisDialog;
        [Header("Quick Float Dialog Fields")]
        [SerializeField] private UI.CS_Button buttonUp = null;
        [SerializeField] private UI.CS_Button buttonDown = null;
        [SerializeField] private TMPro.TextMeshProUGUI ValueText = null;
        /// <summary>
        /// Bounds for the integer part only; each decimal digit is held to 0 through 9 by the
        /// literals passed to the step methods.
        /// </summary>
        private float MinIntValue = 0f, MaxIntValue = 9999f;
        [SerializeField] private UI.CS_Button buttonUpDec1 = null;
        [SerializeField] private UI.CS_Button buttonDownDec1 = null;
        [SerializeField] private TMPro.TextMeshProUGUI ValueTextDec1 = null;
        private float MinDecValue = 0f, MaxDecValue = 9999f;
        /// <summary>
        /// Integer part of the value; with a negative default it holds the floor, e.g. -2 for
        /// -1.25, and the digits add the rest on top.
        /// </summary>
        private int ReturnValue = 0;
        [SerializeField] private UI.CS_Button buttonUpDec2 = null;
        [SerializeField] private UI.CS_Button buttonDownDec2 = null;
        [SerializeField] private TMPro.TextMeshProUGUI ValueTextDec2 = null;
        /// <summary>
        /// Tenths digit, 0 to 9; ReturnValueDec2 and ReturnValueDec3 hold hundredths and
        /// thousandths the same way.
        /// </summary>
        private int ReturnValueDec1 = 0;
        [SerializeField] private UI.CS_Button buttonUpDec3 = null;
        [SerializeField] private UI.CS_Button buttonDownDec3 = null;
        [SerializeField] private TMPro.TextMeshProUGUI ValueTextDec3 = null;
        private int ReturnValueDec2 = 0;
        private int ReturnValueDec3 = 0;
        public void AskQuestion(ModalPanelDetails _DialogDetail)
        {

        }
        protected override void Update()
        {
            base.Update();
            // While a step button reports a long hold, its field moves by one on every Update
            // call. The checks run in a fixed order, so if several are held only the first match
            // in the chain changes this frame.
            if (buttonUp.IsLongHolding)
                UpdateValueUp(ref ReturnValue, ref ValueText, MinIntValue, MaxIntValue);
            else if (buttonDown.IsLongHolding)
                UpdateValueDown(ref ReturnValue, ref ValueText, MinIntValue, MaxIntValue);
            else if (buttonUpDec1.IsLongHolding)
                UpdateValueUp(ref ReturnValueDec1, ref ValueTextDec1, 0f, 9f);
            else if (buttonDownDec1.IsLongHolding)
                UpdateValueDown(ref ReturnValueDec1, ref ValueTextDec1, 0f, 9f);
            else if (buttonUpDec2.IsLongHolding)
                UpdateValueUp(ref ReturnValueDec2, ref ValueTextDec2, 0f, 9f);
            else if (buttonDownDec2.IsLongHolding)
                UpdateValueDown(ref ReturnValueDec2, ref ValueTextDec2, 0f, 9f);
            else if (buttonUpDec3.IsLongHolding)
                UpdateValueUp(ref ReturnValueDec3, ref ValueTextDec3, 0f, 9f);
            else if (buttonDownDec3.IsLongHolding)
                UpdateValueDown(ref ReturnValueDec3, ref ValueTextDec3, 0f, 9f);
        }
        /// <summary>
        /// Sets the start value from _DefaultValue, then shows the dialog. All three digit fields
        /// are written on every call, with missing decimals set to 0 and extra ones dropped.
        /// </summary>
        public void GetQuickFloat(ModalPanelDetails<UnityAction<float>> _DialogDetail, float _MinIntValue, float _MaxIntValue, float _MinDecValue, float _MaxDecValue, float _DefaultValue, int _NoOfDecimals = 3)
        {
            ThisDialog = _DialogDetail;
            MinIntValue = _MinIntValue;
            MaxIntValue = _MaxIntValue;
            MinDecValue = _MinDecValue;
            MaxDecValue = _MaxDecValue;
            // FloorToInt rounds toward negative infinity, so 2.5 gives 2 and -1.25 gives -2; the
            // decimals below are measured up from this floor.
            ReturnValue = Mathf.FloorToInt(_DefaultValue);
            // Invariant culture keeps '.' as the separator the Split relies on; a whole number
            // gives an empty string here.
            string _decValue = _DefaultValue - ReturnValue == 0 ? "" : _DefaultValue.ToString(CultureInfo.InvariantCulture).Split('.')[1];
            int _noDec = _DefaultValue - ReturnValue == 0 ? 0 : _DefaultValue.ToString(CultureInfo.InvariantCulture).Split('.')[1].Length;
            // Padding then cutting fixes the length at three characters: 3.14 gives "14" then
            // "140", and 5 gives "000".
            _decValue = (_decValue + "000").Substring(0, 3);
            // The text of a negative number holds the distance from the integer toward zero, but
            // the digits are added to the floor, so they must hold 1000 minus that. For -1.25:
            // floor -2, text "250", complement 750, and -2 + 0.75 gives back -1.25.
            if (_DefaultValue < 0 && _DefaultValue - ReturnValue != 0)
            {
                int _complement = 1000 - int.Parse(_decValue);
                // If the kept digits were all zero, the complement is 1000, which does not fit
                // three digits, so it carries into the integer part: -1.0001 has floor -2, text
                // "000", and ends as -1 with digits 000.
                if (_complement == 1000) { ReturnValue += 1; _complement = 0; }
                // The "000" format keeps leading zeros, so a complement of 50 becomes "050" and
                // each digit lands in its right place.
                _decValue = _complement.ToString("000", CultureInfo.InvariantCulture);
            }
            if (_decValue.Length > 0) ReturnValueDec1 = int.Parse(_decValue.Substring(0, 1));
            if (_decValue.Length > 1) ReturnValueDec2 = int.Parse(_decValue.Substring(1, 1));
            // The third digit takes a single character, so 1.2345 sets it to 4.
            if (_decValue.Length > 2) ReturnValueDec3 = int.Parse(_decValue.Substring(2, 1));
            DialogDescription.SetText(ThisDialog.Message);
            ValueText.text = ReturnValue.ToString();
            ValueTextDec1.text = ReturnValueDec1.ToString();
            ValueTextDec2.text = ReturnValueDec2.ToString();
            ValueTextDec3.text = ReturnValueDec3.ToString();
            // Base dialog settings are set again on each call so nothing carries over from an
            // earlier use of this instance.
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;
            iconImage.gameObject.SetActive(true);
            // All four action buttons start hidden; each is shown below only if its details are
            // given.
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);
            if (ThisDialog.IconImage)
            {
                iconImage.sprite = _DialogDetail.IconImage;
                iconImage.gameObject.SetActive(true);
            }
            if (_DialogDetail.Button1Details != null)
            {
                // Clearing before adding keeps one listener per button when the same dialog is
                // opened again; otherwise a press would invoke the action more than once.
                button1.onClick.RemoveAllListeners();
                button1.onClick.AddListener(PressButton1);
                button1Text.text = ThisDialog.Button1Details.ButtonTitle;
                button1.gameObject.SetActive(true);
            }
            if (ThisDialog.Button2Details != null)
            {
                button2.onClick.RemoveAllListeners();
                button2.onClick.AddListener(PressButton2);
                button2Text.text = ThisDialog.Button2Details.ButtonTitle;
                button2.gameObject.SetActive(true);
            }
            if (ThisDialog.Button3Details != null)
            {
                button3.onClick.RemoveAllListeners();
                button3.onClick.AddListener(PressButton3);
                button3Text.text = ThisDialog.Button3Details.ButtonTitle;
                button3.gameObject.SetActive(true);
            }
            if (ThisDialog.Button4Details != null)
            {
                button4.onClick.RemoveAllListeners();
                button4.onClick.AddListener(PressButton4);
                button4Text.text = ThisDialog.Button4Details.ButtonTitle;
                button4.gameObject.SetActive(true);
            }
            buttonUp.onClick.RemoveAllListeners();
            // The lambdas pass the fields by ref so the step methods write the field itself; the
            // integer part uses the caller's bounds, each digit 0 to 9.
            buttonUp.onClick.AddListener(() => UpdateValueUp(ref ReturnValue, ref ValueText, MinIntValue, MaxIntValue));
            buttonDown.onClick.RemoveAllListeners();
            buttonDown.onClick.AddListener(() => UpdateValueDown(ref ReturnValue, ref ValueText, MinIntValue, MaxIntValue));
            buttonUpDec1.onClick.RemoveAllListeners();
            buttonUpDec1.onClick.AddListener(() => UpdateValueUp(ref ReturnValueDec1, ref ValueTextDec1, 0f, 9f));
            buttonDownDec1.onClick.RemoveAllListeners();
            buttonDownDec1.onClick.AddListener(() => UpdateValueDown(ref ReturnValueDec1, ref ValueTextDec1, 0f, 9f));
            buttonUpDec2.onClick.RemoveAllListeners();
            buttonUpDec2.onClick.AddListener(() => UpdateValueUp(ref ReturnValueDec2, ref ValueTextDec2, 0f, 9f));
            buttonDownDec2.onClick.RemoveAllListeners();
            buttonDownDec2.onClick.AddListener(() => UpdateValueDown(ref ReturnValueDec2, ref ValueTextDec2, 0f, 9f));
            buttonUpDec3.onClick.RemoveAllListeners();
            buttonUpDec3.onClick.AddListener(() => UpdateValueUp(ref ReturnValueDec3, ref ValueTextDec3, 0f, 9f));
            buttonDownDec3.onClick.RemoveAllListeners();
            buttonDownDec3.onClick.AddListener(() => UpdateValueDown(ref ReturnValueDec3, ref ValueTextDec3, 0f, 9f));
            // Open comes last, after every value and listener is in place.
            Open();
        }
        /// <summary>
        /// Steps a value up by one and rewrites its text. A value at or above _Max is set to the
        /// floor of _Max, so a digit at 9 stays 9 and does not carry into the next place; a value
        /// below _Min jumps to the floor of _Min instead of rising by one.
        /// </summary>
        private void UpdateValueUp(ref int _UpdateValue, ref TMPro.TextMeshProUGUI _UpdateText, float _Min, float _Max)
        {
            if (_UpdateValue >= _Max)
                _UpdateValue = Mathf.FloorToInt(_Max);
            else if (_UpdateValue < _Min)
                _UpdateValue = Mathf.FloorToInt(_Min);
            else
                _UpdateValue = _UpdateValue + 1;
            _UpdateText.text = _UpdateValue.ToString();
        }
        /// <summary>
        /// Mirror of UpdateValueUp: a value at or below _Min is pinned to the floor of _Min, so a
        /// digit at 0 does not borrow from the place above; one above _Max drops straight to the
        /// floor of _Max.
        /// </summary>
        private void UpdateValueDown(ref int _UpdateValue, ref TMPro.TextMeshProUGUI _UpdateText, float _Min, float _Max)
        {
            if (_UpdateValue <= _Min)
                _UpdateValue = Mathf.FloorToInt(_Min);
            else if (_UpdateValue > _Max)
                _UpdateValue = Mathf.FloorToInt(_Max);
            else
                _UpdateValue = _UpdateValue - 1;
            _UpdateText.text = _UpdateValue.ToString();
        }

        /// <summary>
        /// Rebuilds the value by adding each digit at its place value: integer 3 with digits 1, 4,
        /// 0 gives 3 + 0.1 + 0.04 + 0 = 3.14, and -2 with 7, 5, 0 gives -1.25. The result is a
        /// float sum, so it may not equal the decimal exactly.
        /// </summary>
        private float GetReturnFormat()
        {
            return (float)ReturnValue + ((float)ReturnValueDec1 / 10) + ((float)ReturnValueDec2 / 100) + ((float)ReturnValueDec3 / 1000);
        }
        /// <summary>
        /// The value is built and passed to the button's action before Close; PressButton2 to
        /// PressButton4 do the same with their own details.
        /// </summary>
        private void PressButton1()
        {
            ThisDialog.Button1Details.Action.Invoke(GetReturnFormat());
            Close();
        }
        private void PressButton2()
        {
            ThisDialog.Button2Details.Action.Invoke(GetReturnFormat());
            Close();
        }
        private void PressButton3()
        {
            ThisDialog.Button3Details.Action.Invoke(GetReturnFormat());
            Close();
        }
        private void PressButton4()
        {
            ThisDialog.Button4Details.Action.Invoke(GetReturnFormat());
            Close();
        }
    }
}
