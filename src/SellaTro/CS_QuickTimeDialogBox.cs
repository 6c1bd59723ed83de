using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

// constants

namespace SellaTro
{
    /// <summary>
    /// Derived <c>CS_DialogBox</c> allowing for a stepped selection of a time
    /// </summary>
    /// <remarks>
    /// This dialog class is used to pick an hour, a minute and an optional postfix
    /// and hands the chosen time back to the button actions
    /// </remarks>
    public class CS_QuickTimeDialogBox : CS_DialogBox
    {
        /// <summary>
        /// Display elements used for extra controls
        /// </summary>
        /// <remarks>
        /// These are serialized so they can be attached to in the inspector
        /// </remarks>
        #region QuickTime_Elements
        [Header("Quick Time Main")]
        [SerializeField] private TextMeshProUGUI SeparatorText = null;
        /// <summary>
        /// Shows the current entry from InternalPostfixes, for example AM or PM. It stays blank
        /// when the time format defines no postfixes.
        /// </summary>
        [SerializeField] private TextMeshProUGUI PostFixText = null;
        [Header("Quick Time (Hour) Dialog Fields")]
        [SerializeField] private Button HourPlus1Button = null;
        [SerializeField] private Button HourPlus5Button = null;
        [SerializeField] private TextMeshProUGUI HourValueText = null;
        [SerializeField] private Button HourMinus5Button = null;
        [SerializeField] private Button HourMinus1Button = null;
        [Header("Quick Time (Minutes) Dialog Fields")]
        [SerializeField] private Button MinsPlus1Button = null;
        [SerializeField] private Button MinsPlus5Button = null;
        [SerializeField] private TextMeshProUGUI MinsValueText = null;
        [SerializeField] private Button MinsMinus5Button = null;
        [SerializeField] private Button MinsMinus1Button = null;
        #endregion

        /// <summary>
        /// Private internal variables for the class
        /// </summary>
        /// <remarks>
        /// These are global variables used within the class that hold
        /// data and the dialog dfinitions
        /// </remarks>
        #region QuickTime_InternalVariablessss
        private ModalPanelDetails<UnityAction<string>> ThisDialog;
        private string TimeFormat;
        private string TimeSeparator;
        private int MinHourValue;
        private int MaxHourValue;
        private int MinMinutesValue;
        private int MaxMinutesValue;
        private int InternalHour;
        private int InternalMinute;
        private int InternalPostFix;
        private int InternalNumberOfPostfixes;
        private string InternalTimeFormat;
        private string[] InternalPostfixes = new string[5] { "", "", "", "", "" };
        private bool InternalPostfixChangeOnMaxHour = false;
        #endregion

        #region Public_Methods
        /// <summary>
        /// Question entry point, not handled by this dialog
        /// </summary>
        /// <param name="_DialogDetail">The <c>ModalPanelDetails</c>containing the dialog details</param>
        public void AskQuestion(ModalPanelDetails _DialogDetail)
        {
        }

        /// <summary>
        /// Main entry point into the quick time dialog box
        /// </summary>
        /// <param name="_DialogDetail">The <c>ModalPanelDetails</c>containing the dialog details</param>
        /// <param name="_DefaultTime">The time to show when the dialog opens</param>
        /// <param name="_TimeFormat">The format to use for the time. Pass as an empty/null value for default handling</param>
        /// <param name="_TimeSeparator">The separator character between the hours and minutes</param>
        public void GetQuickTime(ModalPanelDetails<UnityAction<string>> _DialogDetail, string _DefaultTime, string _TimeFormat, string _TimeSeparator)
        {
            // RemoveAllListeners is called on every button further down, so reusing this instance
            // for another GetQuickTime call does not stack handlers.
            ThisDialog = _DialogDetail;
            DialogDescription.SetText(ThisDialog.Message);
            TimeFormat = _TimeFormat;
            TimeSeparator = _TimeSeparator;
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;
            iconImage.gameObject.SetActive(true);
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);

            if (ThisDialog.IconImage)
            {
                iconImage.sprite = ThisDialog.IconImage;
                iconImage.gameObject.SetActive(true);
            }

            if (_DialogDetail.Button1Details != null)
            {
                button1.onClick.RemoveAllListeners();
                // The press handlers read ThisDialog when they run, so they always act on the
                // details passed to the most recent call.
                button1.onClick.AddListener(() => PressButton1());
                button1Text.text = ThisDialog.Button1Details.ButtonTitle;
                button1.gameObject.SetActive(true);
            }
            if (ThisDialog.Button2Details != null)
            {
                button2.onClick.RemoveAllListeners();
                button2.onClick.AddListener(() => PressButton2());
                button2Text.text = ThisDialog.Button2Details.ButtonTitle;
                button2.gameObject.SetActive(true);
            }
            if (ThisDialog.Button3Details != null)
            {
                button3.onClick.RemoveAllListeners();
                button3.onClick.AddListener(() => PressButton3());
                button3Text.text = ThisDialog.Button3Details.ButtonTitle;
                button3.gameObject.SetActive(true);
            }
            if (ThisDialog.Button4Details != null)
            {
                button4.onClick.RemoveAllListeners();
                button4.onClick.AddListener(() => PressButton4());
                button4Text.text = ThisDialog.Button4Details.ButtonTitle;
                button4.gameObject.SetActive(true);
            }

            HourPlus1Button.onClick.RemoveAllListeners();
            HourPlus1Button.onClick.AddListener(() =>
            {
                // UpdateValueUp returns true when the hour wraps round or reaches the postfix
                // change point. In that case the postfix moves forward one step.
                if(UpdateValueUp(true, ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 1))
                    UpdatePostfixUp();
            });

            HourPlus5Button.onClick.RemoveAllListeners();
            HourPlus5Button.onClick.AddListener(() =>
            {
                if (UpdateValueUp(true, ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 5))
                    UpdatePostfixUp();
            });

            HourMinus5Button.onClick.RemoveAllListeners();
            HourMinus5Button.onClick.AddListener(() =>
            {
                if (UpdateValueDown(true, ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 5))
                    UpdatePostfixDown();
            });

            HourMinus1Button.onClick.RemoveAllListeners();
            HourMinus1Button.onClick.AddListener(() =>
            {
                if (UpdateValueDown(true, ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 1))
                    UpdatePostfixDown();
            });

            MinsPlus1Button.onClick.RemoveAllListeners();
            MinsPlus1Button.onClick.AddListener(() =>
            {
                // When the minutes wrap past their maximum, the hour +1 handler is invoked. The
                // carry therefore goes through the same hour and postfix logic as a real button
                // press.
                if (UpdateValueUp(false, ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 1))
                    HourPlus1Button.onClick.Invoke();
            });

            MinsPlus5Button.onClick.RemoveAllListeners();
            MinsPlus5Button.onClick.AddListener(() =>
            {
                if (UpdateValueUp(false, ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 5))
                    HourPlus1Button.onClick.Invoke();
            });

            MinsMinus5Button.onClick.RemoveAllListeners();
            MinsMinus5Button.onClick.AddListener(() =>
            {
                // When the minutes wrap below their minimum, one hour is borrowed through the hour
                // -1 handler. That handler can also step the postfix back.
                if (UpdateValueDown(false, ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 5))
                    HourMinus1Button.onClick.Invoke();
            });

            MinsMinus1Button.onClick.RemoveAllListeners();
            MinsMinus1Button.onClick.AddListener(() =>
            {
                if (UpdateValueDown(false, ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 1))
                    HourMinus1Button.onClick.Invoke();
            });

            // The dialog is opened before the format and time are parsed, so the Close calls below
            // act on an open dialog.
            Open(false);

            if (!ParseCampaignTimeFormat())
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Bad Time Format", "The time format is not in the correct format.", 0f);
                Close();
            }

            if (!GenerateAndPopulateTimeString(_DefaultTime))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Bad Time", "The time passed is not in the correct format.", 0f);
                Close();
            }

        }
        #endregion

        #region Private_Helper_Methods

        /// <summary>
        /// Checks the incoming <c>timeformat</c> for validity
        /// </summary>
        /// <returns>Returns <c>true</c> if the format lines up.
        /// Returns <c>false</c> if the format is not correct</returns>
        private bool ParseCampaignTimeFormat()
        {
            if (string.IsNullOrEmpty(TimeFormat))
                TimeFormat = "0:01:13:00:00:60:AM:PM::::Y";
            string[] s = TimeFormat.Split(new char[] { ':' });
            int v;
            // Exactly 12 fields are required, so a postfix that contains ':' makes the whole
            // format fail.
            if (s.Length != 12)
            { return false; }
            // Field 0 is only checked to be an integer, and its value is discarded.
            if (!int.TryParse(s[0], out v))
            { return false; }
            else
            {
                if (!int.TryParse(s[1], out MinHourValue))
                { return false; }
            }
            if (!int.TryParse(s[2], out MaxHourValue))
            { return false; }
            // Field 3 is only checked to be an integer, like field 0.
            if (!int.TryParse(s[3], out v))
            { return false; }
            if (!int.TryParse(s[4], out MinMinutesValue))
            { return false; }
            if (!int.TryParse(s[5], out MaxMinutesValue))
            { return false; }
            // The count is reset on every parse. Each postfix is stored at the slot matching its
            // own field, and the count is what UpdatePostfixUp and UpdatePostfixDown wrap on.
            InternalNumberOfPostfixes = 0;
            if (!string.IsNullOrEmpty(s[6]))
            {
                InternalPostfixes[0] = s[6];
                ++InternalNumberOfPostfixes;
            }
            if (!string.IsNullOrEmpty(s[7]))
            {
                InternalPostfixes[1] = s[7];
                ++InternalNumberOfPostfixes;
            }
            if (!string.IsNullOrEmpty(s[8]))
            {
                InternalPostfixes[2] = s[8];
                ++InternalNumberOfPostfixes;
            }
            if (!string.IsNullOrEmpty(s[9]))
            {
                InternalPostfixes[3] = s[9];
                ++InternalNumberOfPostfixes;
            }
            if (!string.IsNullOrEmpty(s[10]))
            {
                InternalPostfixes[4] = s[10];
                ++InternalNumberOfPostfixes;
            }
            // An empty field 11 leaves the flag as it already was.
            if(!string.IsNullOrEmpty(s[11]))
                InternalPostfixChangeOnMaxHour = (s[11] == "Y");

            // Numbers are padded to three digits and joined with ':' whatever the display
            // separator is. For example, hour 7, minute 5 and PM return "007:005:PM".
            InternalTimeFormat = "{0:000}:{1:000}" + (InternalNumberOfPostfixes > 0  ? ":{2}" : "");

            return true;
        }

        /// <summary>
        /// Builds the displayable format of the time
        /// </summary>
        /// <param name="_TimeIn">The time to format into the dialog box</param>
        /// <returns>Returns <c>true</c> if the format lines up.
        /// Returns <c>false</c> if the format is not correct</returns>
        private bool GenerateAndPopulateTimeString(string _TimeIn)
        {
            // A null or empty time becomes "0:0". The clamping below then raises hour 0 to
            // MinHourValue, which is 1 under the default format.
            if (string.IsNullOrEmpty(_TimeIn)) _TimeIn = "0:0";
            string[] s = _TimeIn.Split(new char[] { ':' });
            if(s.Length <2)
            { return false; }
            if (!int.TryParse(s[0], out InternalHour))
            { return false; }
            if (!int.TryParse(s[1], out InternalMinute))
            { return false; }
            // The postfix is only set when a third part is present. Otherwise InternalPostFix
            // keeps the value it already held.
            if(s.Length == 3)
            {
                InternalPostFix = -1;
                for (int i = 0; i < InternalPostfixes.Length; ++i)
                {
                    // Postfixes are matched case-insensitively, so "pm" selects "PM". Text that
                    // matches nothing falls back to index 0.
                    if(InternalPostfixes[i].Equals(s[2], StringComparison.OrdinalIgnoreCase))
                    {
                        InternalPostFix = i;
                        break;
                    }
                }
                if(InternalPostFix == -1)
                    InternalPostFix = 0;
            }
            // The maximum values are exclusive. Hour 13 is clamped to 12, and minute 75 is clamped
            // to 59.
            if(InternalHour >= MaxHourValue) InternalHour = MaxHourValue - 1;
            else if (InternalHour < MinHourValue) InternalHour = MinHourValue;
            if (InternalMinute >= MaxMinutesValue) InternalMinute = MaxMinutesValue - 1;
            else if (InternalMinute < MinMinutesValue) InternalMinute = MinMinutesValue;
            HourValueText.text = InternalHour.ToString();
            SeparatorText.text = TimeSeparator;
            MinsValueText.text = InternalMinute.ToString();
            PostFixText.text = InternalPostfixes[InternalPostFix];
            return true;
        }

        /// <summary>
        /// Updates the internal value and text box when pressing the up button
        /// </summary>
        /// <param name="_Hour">If <c>true</c> then this is for the hour. <c>false</c> is minute</param>
        /// <param name="_UpdateValue">The reference to the value to update</param>
        /// <param name="_UpdateText">The reference to the text box so it can be updated</param>
        /// <param name="_Min">The minimum value that the value can be</param>
        /// <param name="_Max">The maximum value the time can be</param>
        /// <param name="_Increment">Increment by this amount</param>
        /// <returns>Returns <c>true</c> if the postfix needs updating. <c>false</c> if its not</returns>
        private bool UpdateValueUp(bool _Hour, ref int _UpdateValue, TextMeshProUGUI _UpdateText, int _Min, int _Max, int _Increment)
        {
            int _CalculatedVal;
            int _OldValue = _UpdateValue;
            // When the value goes past the top, hours wrap with an offset of +1 and minutes wrap
            // from 0. With the default format, 11 + 5 = 16 becomes 16 - 13 + 1 = 4, and minute 58
            // + 5 = 63 becomes 3.
            if (_Hour)
                _CalculatedVal = (_UpdateValue + _Increment >= _Max ? (_UpdateValue + _Increment) - _Max + 1: 0);
            else
                _CalculatedVal = (_UpdateValue + _Increment >= _Max ? (_UpdateValue + _Increment) - _Max : 0);
            bool _NeedsPostfixUpdate = false;

            // Mathf.Max with _Min keeps the wrapped value from falling below the minimum. For
            // example, hour 12 + 1 wraps to 0 and is raised to 1.
            if(_UpdateValue+_Increment < _Max)
                _UpdateValue = _UpdateValue + _Increment;
            else
                _UpdateValue = Mathf.Max(_CalculatedVal, _Min);

            // The order of these checks matters. Arriving on the top hour (12) with the flag set
            // changes the postfix, so 11 to 12 goes from AM to PM. Leaving 12 does not change it
            // again. Any other wrap, where the new value is lower than the old one, asks for a
            // change. For minutes this is what triggers the hour carry.
            if (_Hour && _UpdateValue == _Max - 1 && InternalPostfixChangeOnMaxHour) _NeedsPostfixUpdate = true;
            else if (_Hour && _OldValue == _Max - 1 && InternalPostfixChangeOnMaxHour) _NeedsPostfixUpdate = false;
            else if (_UpdateValue - _OldValue < 0) _NeedsPostfixUpdate = true;

            _UpdateText.text = _UpdateValue.ToString();
            return _NeedsPostfixUpdate;
        }

        /// <summary>
        /// Internal method that handles updating the postfix when there is an update rolling over the amount
        /// </summary>
        private void UpdatePostfixUp()
        {
            // The postfix cycles only through the first InternalNumberOfPostfixes slots, and wraps
            // back to slot 0.
            if (InternalNumberOfPostfixes == 0)
                return;
            if (InternalPostFix + 1 > InternalNumberOfPostfixes - 1)
                InternalPostFix = 0;
            else
                InternalPostFix++;
            PostFixText.text = InternalPostfixes[InternalPostFix];
        }

        /// <summary>
        /// Updates the internal value and text box when pressing the down button
        /// </summary>
        /// <param name="_Hour">If <c>true</c> then this is for the hour. <c>false</c> is minute</param>
        /// <param name="_UpdateValue">The reference to the value to update</param>
        /// <param name="_UpdateText">The reference to the text box so it can be updated</param>
        /// <param name="_Min">The minimum value that the value can be</param>
        /// <param name="_Max">The maximum value the time can be</param>
        /// <param name="_Increment">Decrement by this amount</param>
        /// <returns>Returns <c>true</c> if the postfix needs updating. <c>false</c> if its not</returns>
        private bool UpdateValueDown(bool _Hour, ref int _UpdateValue, TextMeshProUGUI _UpdateText, int _Min, int _Max, int _Increment)
        {
            int _CalculatedVal;
            int _OldValue = _UpdateValue;
            // Below the minimum, hours wrap into the top of the range. With the default format, 1
            // - 1 gives 13 - (0 + 1) = 12, and 3 - 5 gives 13 - (2 + 1) = 10. For minutes, 2 - 5 =
            // -3 gives 60 - 3 = 57.
            if (_Hour)
                _CalculatedVal = (_UpdateValue - _Increment < _Min ? Mathf.Abs(_UpdateValue - _Increment) + _Min: 0);
            else
                _CalculatedVal = (_UpdateValue - _Increment < _Min ? _UpdateValue - _Increment + _Min: 0);
            bool _NeedsPostfixUpdate = false;

            if (_UpdateValue - _Increment < _Min)
                _UpdateValue = _Max - Mathf.Abs(_CalculatedVal);
            else
                _UpdateValue = _UpdateValue - _Increment;

            // These checks mirror UpdateValueUp. Falling from 12 to 11 changes the postfix back.
            // Wrapping onto 12 does not change it. Leaving 12 by a larger step changes it, and so
            // does any upward jump caused by a wrap.
            if (_Hour && _UpdateValue == _Max - 2 && InternalPostfixChangeOnMaxHour) _NeedsPostfixUpdate = true;
            else if (_Hour && _UpdateValue == _Max - 1 && InternalPostfixChangeOnMaxHour) _NeedsPostfixUpdate = false;
            else if (_Hour && _OldValue == _Max - 1 && InternalPostfixChangeOnMaxHour) _NeedsPostfixUpdate = true;
            else if (_OldValue - _UpdateValue < 0) _NeedsPostfixUpdate = true;

            _UpdateText.text = _UpdateValue.ToString();
            return _NeedsPostfixUpdate;
        }

        /// <summary>
        /// Internal method that handles updating the postfix when there is an update rolling over the amount
        /// </summary>
        private void UpdatePostfixDown()
        {
            if (InternalNumberOfPostfixes == 0)
                return;
            // Stepping back from slot 0 wraps to the last counted postfix.
            if (InternalPostFix - 1 < 0)
                InternalPostFix = InternalNumberOfPostfixes - 1;
            else
                InternalPostFix --;
            PostFixText.text = InternalPostfixes[InternalPostFix];
        }

        /// <summary>
        /// Generates the return value for the output when pressing any button
        /// </summary>
        /// <returns>The well formated time description</returns>
        private string GetReturnFormat()
        {
            // When there are no postfixes, InternalTimeFormat has no {2}, so the third argument is
            // ignored.
            return string.Format(InternalTimeFormat, InternalHour, InternalMinute, InternalPostfixes[InternalPostFix]);
        }
        #endregion
        #region Private_Button_Methods
        /// <summary>
        /// Private helper method to handle button1 details <see cref="GetQuickTime"/> for details
        /// </summary>
        private void PressButton1()
        {
            // The chosen time is passed to the caller's action before the dialog closes.
            ThisDialog.Button1Details.Action(GetReturnFormat());
            Close();
        }

        /// <summary>
        /// Private helper method to handle button2 <see cref="GetQuickTime"/> for details
        /// </summary>
        private void PressButton2()
        {
            ThisDialog.Button2Details.Action(GetReturnFormat());
            Close();
        }

        /// <summary>
        /// Private helper method to handle button3 details <see cref="GetQuickTime"/> for details
        /// </summary>
        private void PressButton3()
        {
            ThisDialog.Button3Details.Action(GetReturnFormat());
            Close();
        }
        /// <summary>
        /// Private helper method to handle button4 details <see cref="GetQuickTime"/> for details
        /// </summary>
        private void PressButton4()
        {
            ThisDialog.Button4Details.Action(GetReturnFormat());
            Close();
        }
        #endregion

        /// <summary>
        /// Static helper method to build the display string
        /// </summary>
        /// <remarks>
        /// This is used by a few of the class that use the quick time format
        /// </remarks>
        /// <param name="_Time">The time to format</param>
        /// <param name="_TimeFormat">The time format</param>
        /// <param name="_TimeSeparator">The time seperator</param>
        /// <returns>The display string, or an empty string if the time is not valid</returns>
        public static string GetDisplayFormat(string _Time, string _TimeFormat, string _TimeSeparator)
        {
            // This applies the same defaults as the dialog. It does not clamp the hour or minute
            // to the format's ranges.
            if (string.IsNullOrEmpty(_Time)) _Time = "0:0";
            if (string.IsNullOrEmpty(_TimeFormat))
                _TimeFormat = "0:01:13:00:00:60:AM:PM::::Y";
            string[] _TimeSplit = _Time.Split(new char[] { ':' });
            string[] _FormatSplit = _TimeFormat.Split(new char[] { ':' });
            int _InternalHour;
            int _InternalMinute;
            string _InternalPostFix = "";
            if (_TimeSplit.Length < 2)
            { return ""; }
            if (!int.TryParse(_TimeSplit[0], out _InternalHour))
            { return ""; }
            if (!int.TryParse(_TimeSplit[1], out _InternalMinute))
            { return ""; }
            // The postfix is taken verbatim from the time string and is not checked against the
            // format's postfixes.
            if (_TimeSplit.Length == 3)
                _InternalPostFix = _TimeSplit[2];
            // Fields 0 and 3 act as numeric format strings. With the default format and separator
            // ":", the time "9:5:PM" displays as "9:05PM". The postfix is appended with no space,
            // and it is omitted when empty.
            return string.Format("{0:"+ _FormatSplit[0]+ "}" + _TimeSeparator + "{1:" + _FormatSplit[3] + "}" + (!string.IsNullOrEmpty(_InternalPostFix) ? "{2}" : ""), _InternalHour, _InternalMinute, _InternalPostFix);
        }
    }
}
