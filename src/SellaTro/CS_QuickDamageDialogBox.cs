using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Deals displaying a dialog for selecting the time for score items that have quick times. 
    /// </summary>
    public class CS_QuickDamageDialogBox : CS_DialogBox
    {
        #region Quick Damage Dialog Box Inspector Fields
        [Header("Quick Time Main")]
        [SerializeField]
        private TextMeshProUGUI SeparatorText = null;
        [SerializeField]
        private TextMeshProUGUI PostFixText = null;

        [Header("Quick Time (Hour) Dialog Fields")]
        [SerializeField]
        private Button HourPlus1Button = null;
        [SerializeField]
        private Button HourPlus5Button = null;
        [SerializeField]
        private TextMeshProUGUI HourValueText = null;
        [SerializeField]
        private Button HourMinus5Button = null;
        [SerializeField]
        private Button HourMinus1Button = null;

        [Header("Quick Time (Minutes) Dialog Fields")]
        [SerializeField]
        private Button MinsPlus1Button = null;
        [SerializeField]
        private Button MinsPlus5Button = null;
        [SerializeField]
        private TextMeshProUGUI MinsValueText = null;
        [SerializeField]
        private Button MinsMinus5Button = null;
        [SerializeField]
        private Button MinsMinus1Button = null;
        #endregion

        #region Private Class Fields
        private ModalPanelDetails<UnityEngine.Events.UnityAction<string>> ThisDialog;

        private string TimeFormat;
        private string TimeSeparator;

        private int MinHourValue;
        private int MaxHourValue;
        private int MinMinutesValue;
        private int MaxMinutesValue;

        private string[] InternalPostfixes = new string[] { "", "", "", "", "" };
        private bool InternalPostfixChangeOnMaxHour = false;
        #endregion

        #region Private Internal Fields
        private int InternalHour;
        private int InternalMinute;
        private int InternalPostFix;
        private int InternalNumberOfPostfixes;

        private string InternalTimeFormat;
        private string InternalTimeDisplayFormat;
        #endregion

        #region Public methods
        /// <summary>
        /// Specified so the inherited can be called as intended in the CS_DialogBox class. 
        /// </summary>
        /// <param name="_DialogDetail">The details of the dialog.</param>
        public void AskQuestion(ModalPanelDetails _DialogDetail)
        {
        }

        /// <summary>
        /// Gets the quick time via the dialog window. 
        /// </summary>
        /// <param name="_DialogDetail">The details of the dialog.</param>
        /// <param name="_DefaultTime">The time to use when the dialog opens. </param>
        /// <param name="_TimeFormat">How do we split the time string out, the number settings and the postfixes.</param>
        /// <param name="_TimeSeparator">How do we break the time string into sections for display purposes?</param>
        public void GetQuickTime(ModalPanelDetails<UnityEngine.Events.UnityAction<string>> _DialogDetail, string _DefaultTime, string _TimeFormat, string _TimeSeparator)
        {
            ThisDialog = _DialogDetail;
            // Update the text with the question.
            DialogDescription.SetText(ThisDialog.Message);
            // Store the time format. 
            TimeFormat = _TimeFormat;
            TimeSeparator = _TimeSeparator;

            // A value of zero here disables the automatic close and the display delay.
            AutoCloseAfterSeconds = 0f;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            // Out with the old...
            iconImage.gameObject.SetActive(true);
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);

            // And in with the new. If any of these are here then populate it.
            if (ThisDialog.IconImage)
            {
                iconImage.sprite = ThisDialog.IconImage;
                iconImage.gameObject.SetActive(true);
            }

            if (_DialogDetail.Button1Details != null)
            {
                // Do the fields exist? If they don't exist then there is nothing to populate. 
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

            ///*** HOUR CYCLE ***///
            // Up one hour
            HourPlus1Button.onClick.RemoveAllListeners();
            HourPlus1Button.onClick.AddListener(() => {
                if ((UpdateValueUp(true, ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 1))) UpdatePostfixUp();
            } );
            // Up five hour
            HourPlus5Button.onClick.RemoveAllListeners();
            HourPlus5Button.onClick.AddListener(() => {
                if ((UpdateValueUp(true, ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 5))) UpdatePostfixUp();
            });
            // Down five hour
            HourMinus5Button.onClick.RemoveAllListeners();
            HourMinus5Button.onClick.AddListener(() => {
                if ((UpdateValueDown(true, ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 5))) UpdatePostfixDown();
            });
            // Down one hour
            HourMinus1Button.onClick.RemoveAllListeners();
            HourMinus1Button.onClick.AddListener(() => {
                if ((UpdateValueDown(true, ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 1))) UpdatePostfixDown();
            });
            ///*** MINUTES CYCLE ***///
            // Up one
            MinsPlus1Button.onClick.RemoveAllListeners();
            MinsPlus1Button.onClick.AddListener(() =>
            { if (UpdateValueUp(false, ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 1)) HourPlus1Button.onClick.Invoke(); }
            );
            // Up five
            MinsPlus5Button.onClick.RemoveAllListeners();
            MinsPlus5Button.onClick.AddListener(() =>{
                if (UpdateValueUp(false, ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 5)) HourPlus1Button.onClick.Invoke();
            } );
            // Down five
            MinsMinus5Button.onClick.RemoveAllListeners();
            MinsMinus5Button.onClick.AddListener( () =>{
                // A minute wrap below the bottom borrows one hour through the hour -1 handler.
                if (UpdateValueDown(false, ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 5)) HourMinus1Button.onClick.Invoke();
            } );
            // Down one
            MinsMinus1Button.onClick.RemoveAllListeners();
            MinsMinus1Button.onClick.AddListener(() =>
            { if (UpdateValueDown(false, ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 1)) HourMinus1Button.onClick.Invoke(); }
            );

            // The dialog is opened before parsing so that the Close calls on bad input act on an
            // open dialog.
            Open(false);

            // Parse the time format
            if (!ParseCampaignTimeFormat())
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Bad Time Format", "The time format is not in the correct format.", 0f);
                // Execution continues after Close, so the time is still parsed and may show a
                // second information box.
                Close();
            }

            // Generate the correct time and display it.
            if (!GenerateAndPopulateTimeString(_DefaultTime))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Bad Time", "The time passed is not in the correct format.", 0f);
                Close();
            }
        }
        /// <summary>
        /// Parses the time format into the ranges and postfixes used by the dialog.
        /// </summary>
        /// <returns>FALSE if the format couldn't be parsed.</returns>
        private bool ParseCampaignTimeFormat()
        {
            if (string.IsNullOrEmpty(TimeFormat))
            {
                // Default when no format is given: twelve colon-separated fields, being hour
                // number format, hour min, hour max, minute number format, minute min, minute max,
                // five postfix slots (AM, PM, three empty) and the change-on-max-hour flag.
                TimeFormat = "0:01:13:00:00:60:AM:PM::::Y";
            }
            string[] TimeStringSplit = TimeFormat.Split(':');

            // Can't split the string if there is less than 12 sections.
            if (TimeStringSplit.Length != 12) return false;
            // Check the time format is valid. 
            if (!int.TryParse(TimeStringSplit[0], out _)) return false;
            // The minimum number for the hours. 
            if (!int.TryParse(TimeStringSplit[1], out MinHourValue)) return false;
            // The maximum number for the hours. The group will not exceed this value.
            if (!int.TryParse(TimeStringSplit[2], out MaxHourValue)) return false;
            // Check the minutes format is valid. 
            if (!int.TryParse(TimeStringSplit[3], out _)) return false;
            // The minimum number for the minutes. 
            if (!int.TryParse(TimeStringSplit[4], out MinMinutesValue)) return false;
            // The maximum number for the minutes. The group will not exceed this value.
            if (!int.TryParse(TimeStringSplit[5], out MaxMinutesValue)) return false;
            // Store the post fixes if provided. 
            InternalNumberOfPostfixes = 0;
            if (!string.IsNullOrEmpty(TimeStringSplit[6]))
            {
                InternalPostfixes[0] = TimeStringSplit[6];
                InternalNumberOfPostfixes++;
            }
            if (!string.IsNullOrEmpty(TimeStringSplit[7]))
            {
                InternalPostfixes[1] = TimeStringSplit[7];
                InternalNumberOfPostfixes++;
            }
            if (!string.IsNullOrEmpty(TimeStringSplit[8]))
            {
                InternalPostfixes[2] = TimeStringSplit[8];
                InternalNumberOfPostfixes++;
            }
            if (!string.IsNullOrEmpty(TimeStringSplit[9]))
            {
                InternalPostfixes[3] = TimeStringSplit[9];
                InternalNumberOfPostfixes++;
            }
            if (!string.IsNullOrEmpty(TimeStringSplit[10]))
            {
                InternalPostfixes[4] = TimeStringSplit[10];
                InternalNumberOfPostfixes++;
            }
            if (!string.IsNullOrEmpty(TimeStringSplit[11]))
            {
                // Only an exact "Y" turns the flag on; an empty field leaves the previous value,
                // since the field persists between calls.
                InternalPostfixChangeOnMaxHour = TimeStringSplit[11] == "Y";
            }
            // Generate the time string.
            InternalTimeFormat = "{0:000}:{1:000}" + (InternalNumberOfPostfixes > 0 ? ":{2}" : "");
            return true;
        }
        /// <summary>
        /// Parses the time in string into the quick time boxes. 
        /// </summary>
        /// <param name="_TimeIn">The time to parse.</param>
        /// <returns>FALSE if it couldn't be parsed.</returns>
        private bool GenerateAndPopulateTimeString(string _TimeIn)
        {
            // An empty default time opens the dialog at the minimum hour and minute after
            // clamping.
            if (string.IsNullOrEmpty(_TimeIn)){_TimeIn= "0:0";}
            string[] TimeStringSplit = _TimeIn.Split(':');

            // The time format is not in the correct format so fail.
            if (TimeStringSplit.Length < 2) return false;

            // Try and calculate the hour number value. 
            if (!int.TryParse(TimeStringSplit[0], out InternalHour)) return false;

            // Try and calculate the minute number value. 
            if (!int.TryParse(TimeStringSplit[1], out InternalMinute)) return false;
 
            // InternalPostFix is only set when a postfix is present; otherwise it keeps the value
            // from the previous use of this dialog.
            if (TimeStringSplit.Length == 3)
            {
                // Locate the correct postfix.
                InternalPostFix = -1;
                for (int i = 0; i < InternalPostfixes.Length; i++) { if (InternalPostfixes[i].Equals(TimeStringSplit[2], System.StringComparison.OrdinalIgnoreCase)) { InternalPostFix = i; break; } }
                // An unrecognised postfix falls back to the first slot rather than failing.
                if (InternalPostFix == -1) { InternalPostFix = 0; }
            }
            // Check bounds input time is within the range, if it's not set it to the maximum/minium range.
            if (InternalHour >= MaxHourValue) InternalHour = MaxHourValue - 1;
            else if (InternalHour < MinHourValue) InternalHour = MinHourValue;
            if (InternalMinute >= MaxMinutesValue) InternalMinute = MaxMinutesValue - 1;
            else if (InternalMinute < MinMinutesValue) InternalMinute = MinMinutesValue;

            // Update the displayed times.
            HourValueText.text = InternalHour.ToString();
            SeparatorText.text = TimeSeparator;
            MinsValueText.text = InternalMinute.ToString();
            PostFixText.text = InternalPostfixes[InternalPostFix];

            return true;
        }
        /// <summary>
        /// Updates a value up and returns if the post fix needs to be updated.
        /// </summary>
        /// <param name="_Hour">Are we updating the hour value.</param>
        /// <param name="_UpdateValue">The value to update. MUST be an internal value for the time. </param>
        /// <param name="_UpdateText">The text to update.</param>
        /// <param name="_Min">The minimum range</param>
        /// <param name="_Max">The maximum range.</param>
        /// <param name="_Increment">The value to increment by. </param>
        /// <returns>TRUE if the postfix needs to be updated. </returns>
        private bool UpdateValueUp(bool _Hour, ref int _UpdateValue, TextMeshProUGUI _UpdateText, int _Min, int _Max, int _Increment)
        {
            // When the step passes the top, the overshoot past _Max is carried from _Min, e.g.
            // hours 1..13 at 11 plus 5 gives 16-13+1 = 4; Mathf.Max keeps it at or above _Min.
            int _PostIncrement = _UpdateValue + _Increment >= _Max ? _UpdateValue + _Increment - _Max + _Min : 0;
            bool PostfixNeedsUpdate = false;
            // Increment beyond the range?  
            if (_UpdateValue + _Increment >= _Max)
            {
                bool _PassesMaxHour = _UpdateValue < _Max - 1;
                _UpdateValue = Mathf.Max(_PostIncrement, _Min);
                if (_Hour)
                {
                    // With change-on-max-hour set, the postfix flips on reaching _Max - 1, so a
                    // wrap only flips it when the step passes _Max - 1 on the way.
                    if (InternalPostfixChangeOnMaxHour) PostfixNeedsUpdate = _PassesMaxHour;
                    else PostfixNeedsUpdate = true;
                }
                else PostfixNeedsUpdate = true;
            }
            else
            {
                _UpdateValue += _Increment;
                // With change-on-max-hour set, the postfix flips when the hour reaches _Max - 1
                // (12 in the default 1..13 range), not when it wraps.
                if (_Hour && _UpdateValue == _Max - 1 && InternalPostfixChangeOnMaxHour) PostfixNeedsUpdate = true;
            }
            // Update the displayed value.
            _UpdateText.text = _UpdateValue.ToString();
            return PostfixNeedsUpdate;
        }
        private void UpdatePostfixUp()
        {
            // With no postfixes the index stays at slot 0, which holds an empty string.
            if (InternalNumberOfPostfixes == 0) return;
            // Update the post fix.
            if (InternalPostFix + 1 > InternalNumberOfPostfixes - 1) InternalPostFix = 0;
            else InternalPostFix++;
            PostFixText.text = InternalPostfixes[InternalPostFix];
        }
        /// <summary>
        /// Updates a value down and returns if the post fix needs to be updated.
        /// </summary>
        /// <param name="_Hour">Are we updating the hour value.</param>
        /// <param name="_UpdateValue">The value to update. MUST be an internal value for the time. </param>
        /// <param name="_UpdateText">The text to update.</param>
        /// <param name="_Min">The minimum range</param>
        /// <param name="_Max">The maximum range.</param>
        /// <param name="_Increment">The value to increment by. </param>
        /// <returns>TRUE if the postfix needs to be updated. </returns>
        private bool UpdateValueDown(bool _Hour, ref int _UpdateValue, TextMeshProUGUI _UpdateText, int _Min, int _Max, int _Increment)
        {
            // When the step goes below _Min, the value is counted back from _Max, e.g. hours 1..13
            // at 2 minus 5 gives 13 - |2-5-1| = 9.
            int _PostIncrement = _UpdateValue - _Increment < _Min ? _UpdateValue - _Increment - _Min : 0;
            bool PostfixNeedsUpdate = false;
            // Increment beyond the range?  
            if (_UpdateValue - _Increment < _Min)
            {
                // With change-on-max-hour set, going down flips the postfix when leaving _Max - 1,
                // mirroring stepping up.
                _UpdateValue = _Max - Mathf.Abs(_PostIncrement);
                PostfixNeedsUpdate = !(_Hour && InternalPostfixChangeOnMaxHour) || _UpdateValue < _Max - 1;
            }
            else
            { 
                if (_Hour && _UpdateValue == _Max - 1 && InternalPostfixChangeOnMaxHour) PostfixNeedsUpdate = true;
                _UpdateValue -= _Increment;
            }
            // Update the displayed value.
            _UpdateText.text = _UpdateValue.ToString();
            return PostfixNeedsUpdate;
        }
        private void UpdatePostfixDown()
        {
            if (InternalNumberOfPostfixes == 0) return;
            // Update the post fix.
            if (InternalPostFix -1 < 0) InternalPostFix = InternalNumberOfPostfixes - 1;
            else InternalPostFix--;
            PostFixText.text = InternalPostfixes[InternalPostFix];
        }
        /// <summary>
        /// Get the format of the return time.
        /// </summary>
        /// <returns>The format of the time.</returns>
        private string GetReturnFormat()
        {
            return string.Format(InternalTimeFormat,InternalHour,InternalMinute,InternalPostfixes[InternalPostFix]);
        }
        /// <summary>
        /// Button 1 Callback
        /// </summary>
        private void PressButton1()
        {
            // The chosen time goes to the button's action before the dialog closes.
            ThisDialog.Button1Details.Action(GetReturnFormat());
            Close();
        }
        /// <summary>
        /// Button 2 Callback
        /// </summary>
        private void PressButton2()
        {
            ThisDialog.Button2Details.Action(GetReturnFormat());
            Close();
        }
        /// <summary>
        /// Button 3 Callback
        /// </summary>
        private void PressButton3()
        {
            ThisDialog.Button3Details.Action(GetReturnFormat());
            Close();
        }
        /// <summary>
        /// Button 4 Callback
        /// </summary>
        private void PressButton4()
        {
            ThisDialog.Button4Details.Action(GetReturnFormat());
            Close();
        }
        /// <summary>
        /// Formats a stored time for display, using format fields 0 and 3 as the hour and minute
        /// number formats, e.g. "7:5:PM" with the default format gives "01" style digits only if
        /// those fields say so; the default "0" and "00" give "7:05PM".
        /// </summary>
        public static string GetDisplayFormat(string _Time, string _TimeFormat, string _TimeSeparator)
        {
            if (string.IsNullOrEmpty(_Time)) { _Time = "0:0"; }
            if (string.IsNullOrEmpty(_TimeFormat)) _TimeFormat = "0:01:13:00:00:60:AM:PM::::Y";
            string[] _TimeStringSplit = _Time.Split(':');
            string[] _TimeFormatStringSplit = _TimeFormat.Split(':');

            // The time format is not in the correct format so fail.
            if (_TimeStringSplit.Length < 2) return "";

            // Try and calculate the hour number value. 
            if (!int.TryParse(_TimeStringSplit[0], out int InternalHour)) return "";

            // Try and calculate the minute number value. 
            if (!int.TryParse(_TimeStringSplit[1], out int InternalMinute)) return "";

            string PostString = "";
            if (_TimeStringSplit.Length == 3) PostString = _TimeStringSplit[2];
            // The postfix is appended directly after the minutes with no separator; the format
            // fields come from the same colon split as the dialog's own format, so the first and
            // fourth entries must be valid numeric format strings.
            return string.Format("{0:" + _TimeFormatStringSplit[0] + "}"+_TimeSeparator+"{1:" + _TimeFormatStringSplit[3] + "}" + 
                (!string.IsNullOrEmpty(PostString)? "{2}" : ""), 
                InternalHour, InternalMinute, PostString);
        }

        #endregion
    }
}
