/*
 * Shows a modal picker in which the user steps an hour and a minute value up or down, optionally
 * with a cycling label such as AM and PM, and hands the chosen time back as a string to a
 * caller-supplied action. GetQuickTime wires the dialog and stepper buttons, opens the dialog,
 * then parses a twelve-field colon-separated format that sets the hour and minute ranges and up to
 * five labels, and finally loads the starting time. Each stepper click goes through UpdateValueUp
 * or UpdateValueDown, whose true result means a wrap that moves the next unit: minute wraps replay
 * the hour one-step buttons, and hour wraps cycle the label. All these handlers share the Internal
 * hour, minute and label index fields. A confirming button formats them as three-digit hour and
 * minute plus an optional label, which GetDisplayFormat turns into display text.
 */
namespace SellaTro
{
    using System;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;
    using TMPro;

    public class CS_QuickRestDialogBox : CS_DialogBox
    {
        [Header("Quick Time Main")]
        [SerializeField] private TextMeshProUGUI SeparatorText = null;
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

        /// <summary>
        /// Kept so the PressButtonN handlers can reach the chosen button's action after
        /// GetQuickTime returns.
        /// </summary>
        private ModalPanelDetails<UnityAction<string>> ThisDialog;

        private string TimeFormat;
        private string TimeSeparator;

        /// <summary>
        /// Hour range read from format fields 1 and 2. The maximum is exclusive, so values are
        /// clamped and wrapped to max minus one at most; the default format gives hours 1 to 12.
        /// </summary>
        private int MinHourValue;
        private int MaxHourValue;

        /// <summary>
        /// Minute range from format fields 4 and 5, with an exclusive maximum as for hours; the
        /// default gives 0 to 59.
        /// </summary>
        private int MinMinutesValue;
        private int MaxMinutesValue;

        private int InternalHour;
        private int InternalMinute;
        /// <summary>
        /// Index into InternalPostfixes of the label now shown; the label steppers wrap it within 0
        /// to InternalNumberOfPostfixes minus one.
        /// </summary>
        private int InternalPostFix;
        private int InternalNumberOfPostfixes;

        private string InternalTimeFormat;
        private string InternalTimeDisplayFormat;
        /// <summary>
        /// Five label slots filled from format fields 6 to 10. A slot whose field is empty stays an
        /// empty string, so showing or formatting that index yields no label.
        /// </summary>
        private string[] InternalPostfixes = new string[] { "", "", "", "", "" };
        /// <summary>
        /// When set, the hour label flips on reaching max hour minus one rather than on wrapping,
        /// giving 11 AM, 12 PM, 1 PM on the default range.
        /// </summary>
        private bool InternalPostfixChangeOnMaxHour = false;

        public void AskQuestion(ModalPanelDetails _DialogDetail)
        {
        }

        public void GetQuickTime(ModalPanelDetails<UnityAction<string>> _DialogDetail, string _DefaultTime, string _TimeFormat, string _TimeSeparator)
        {
            ThisDialog = _DialogDetail;
            DialogDescription.SetText(ThisDialog.Message);

            TimeFormat = _TimeFormat;
            TimeSeparator = _TimeSeparator;

            // General Setup
            AutoCloseAfterSeconds = 0f;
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

            // Buttons
            if (_DialogDetail.Button1Details != null)
            {
                // Clearing first keeps repeated calls to GetQuickTime on this instance from
                // stacking handlers on the same button.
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

            // Buttons
            HourPlus1Button.onClick.RemoveAllListeners();
            // Hour steppers pass true so the flip-on-max rule applies; a true result moves the
            // label one step in the same direction.
            HourPlus1Button.onClick.AddListener(() => { if (UpdateValueUp(true, ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 1)) UpdatePostfixUp(); });

            HourPlus5Button.onClick.RemoveAllListeners();
            HourPlus5Button.onClick.AddListener(() => { if (UpdateValueUp(true, ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 5)) UpdatePostfixUp(); });

            HourMinus5Button.onClick.RemoveAllListeners();
            HourMinus5Button.onClick.AddListener(() => { if (UpdateValueDown(true, ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 5)) UpdatePostfixDown(); });

            HourMinus1Button.onClick.RemoveAllListeners();
            HourMinus1Button.onClick.AddListener(() => { if (UpdateValueDown(true, ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 1)) UpdatePostfixDown(); });

            // Buttons
            MinsPlus1Button.onClick.RemoveAllListeners();
            // A minute wrap replays the hour +1 button's click, so the hour steps by one and may
            // in turn cycle the label. Example: minute 58 plus 5 with range 0 to 60 wraps to 3 and
            // advances the hour.
            MinsPlus1Button.onClick.AddListener(() => { if (UpdateValueUp(false, ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 1)) HourPlus1Button.onClick.Invoke(); });

            MinsPlus5Button.onClick.RemoveAllListeners();
            MinsPlus5Button.onClick.AddListener(() => { if (UpdateValueUp(false, ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 5)) HourPlus1Button.onClick.Invoke(); });

            MinsMinus5Button.onClick.RemoveAllListeners();
            // Downward wraps replay the hour -1 button likewise: minute 2 minus 5 becomes 57 and
            // the hour drops by one.
            MinsMinus5Button.onClick.AddListener(() => { if (UpdateValueDown(false, ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 5)) HourMinus1Button.onClick.Invoke(); });

            MinsMinus1Button.onClick.RemoveAllListeners();
            MinsMinus1Button.onClick.AddListener(() => { if (UpdateValueDown(false, ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 1)) HourMinus1Button.onClick.Invoke(); });

            // The dialog is opened before the format and starting time are read; either failing
            // shows an information box and closes it.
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

        /// <summary>
        /// Reads the twelve colon-separated fields of TimeFormat into the ranges, labels and flag,
        /// and builds InternalTimeFormat. Fields 0 and 3 must parse as integers, but only
        /// GetDisplayFormat uses them, as numeric format patterns. Returns false on a wrong field
        /// count or a non-integer numeric field.
        /// </summary>
        private bool ParseCampaignTimeFormat()
        {
            if (string.IsNullOrEmpty(TimeFormat))
                TimeFormat = "0:01:13:00:00:60:AM:PM::::Y";

            string[] split = TimeFormat.Split(':');
            if (split.Length != 12)
                return false;

            if (!int.TryParse(split[0], out int _))
                return false;

            if (!int.TryParse(split[1], out MinHourValue))
                return false;

            if (!int.TryParse(split[2], out MaxHourValue))
                return false;

            if (!int.TryParse(split[3], out int _))
                return false;

            if (!int.TryParse(split[4], out MinMinutesValue))
                return false;

            if (!int.TryParse(split[5], out MaxMinutesValue))
                return false;

            // Counts the non-empty label fields, but each keeps its own slot. Since label stepping
            // walks indices 0 to count minus one, labels are reached as expected only when given
            // without gaps from field 6.
            InternalNumberOfPostfixes = 0;

            if (!string.IsNullOrEmpty(split[6]))
            {
                InternalPostfixes[0] = split[6];
                InternalNumberOfPostfixes++;
            }

            if (!string.IsNullOrEmpty(split[7]))
            {
                InternalPostfixes[1] = split[7];
                InternalNumberOfPostfixes++;
            }

            if (!string.IsNullOrEmpty(split[8]))
            {
                InternalPostfixes[2] = split[8];
                InternalNumberOfPostfixes++;
            }

            if (!string.IsNullOrEmpty(split[9]))
            {
                InternalPostfixes[3] = split[9];
                InternalNumberOfPostfixes++;
            }

            if (!string.IsNullOrEmpty(split[10]))
            {
                InternalPostfixes[4] = split[10];
                InternalNumberOfPostfixes++;
            }

            if (!string.IsNullOrEmpty(split[11]))
            {
                // A non-empty field other than "Y" turns the flag off; an empty one leaves it as
                // it was.
                InternalPostfixChangeOnMaxHour = split[11] == "Y";
            }

            // Pads hour and minute to three digits and joins with ':' whatever the display
            // separator, so the result splits back in GenerateAndPopulateTimeString. Example: 9,
            // 5, PM gives "009:005:PM".
            InternalTimeFormat = "{0:000}:{1:000}" + (InternalNumberOfPostfixes > 0 ? ":{2}" : "");

            return true;
        }

        /// <summary>
        /// Loads a caller time of the form hour:minute or hour:minute:label into the internal
        /// fields, clamps it to the parsed ranges and updates the shown texts. Returns false only
        /// when fewer than two fields are present or hour or minute is not an integer.
        /// </summary>
        private bool GenerateAndPopulateTimeString(string _TimeIn)
        {
            if (string.IsNullOrEmpty(_TimeIn))
                _TimeIn = "0:0";

            string[] split = _TimeIn.Split(':');
            if (split.Length < 2)
                return false;

            if (!int.TryParse(split[0], out InternalHour))
                return false;

            if (!int.TryParse(split[1], out InternalMinute))
                return false;

            // A label is read only when exactly three fields are given; otherwise InternalPostFix
            // keeps its current value. The match ignores case, and an unknown label falls back to
            // slot 0.
            if (split.Length == 3)
            {
                InternalPostFix = -1;

                for (int i = 0; i < InternalPostfixes.Length; ++i)
                {
                    if (InternalPostfixes[i].Equals(split[2], StringComparison.OrdinalIgnoreCase))
                    {
                        InternalPostFix = i;
                        break;
                    }
                }

                if (InternalPostFix == -1)
                    InternalPostFix = 0;
            }

            // Out-of-range values are clamped, not wrapped: with the default format hour 13
            // becomes 12, hour 0 becomes 1 and minute 75 becomes 59.
            if (InternalHour >= MaxHourValue)
                InternalHour = MaxHourValue - 1;
            else if (InternalHour < MinHourValue)
                InternalHour = MinHourValue;

            if (InternalMinute >= MaxMinutesValue)
                InternalMinute = MaxMinutesValue - 1;
            else if (InternalMinute < MinMinutesValue)
                InternalMinute = MinMinutesValue;


            // Update Dialog.
            HourValueText.text = InternalHour.ToString();
            SeparatorText.text = TimeSeparator;
            MinsValueText.text = InternalMinute.ToString();

            PostFixText.text = InternalPostfixes[InternalPostFix];

            return true;
        }

        /// <summary>
        /// Adds the increment, wrapping past the exclusive max back from min, writes the value to
        /// its text, and returns whether the next unit (hour or label) should step up.
        /// </summary>
        private bool UpdateValueUp(bool _Hour, ref int _UpdateValue, TextMeshProUGUI _UpdateText, int _Min, int _Max, int _Increment)
        {
            // The overshoot, counted from min, becomes the new value. For example, hour 10 plus 5
            // with min 1 and max 13 gives 3.
            int Carry = (_UpdateValue + _Increment) >= _Max ? (_UpdateValue + _Increment) - _Max + _Min : 0;
            bool CarriedOver = false;

            if (_UpdateValue + _Increment >= _Max)
            {
                _UpdateValue = Mathf.Max(Carry, _Min);

                // Example on the default range with the flag: 10 plus 5 wraps to 3 and flips the
                // label, while 12 plus 5 wraps to 5, equal to min plus increment minus one, and
                // does not.
                if (_Hour)
                {
                    // With the flip-on-max flag set, a wrap that starts from max minus one does not
                    // change the label, because it already flipped on reaching max minus one.
                    if (_UpdateValue == _Min + _Increment - 1 && InternalPostfixChangeOnMaxHour)
                        CarriedOver = false;
                    else
                        CarriedOver = true;
                }
                else
                    CarriedOver = true;
            }
            else
            {
                _UpdateValue = _UpdateValue + _Increment;

                // Reaching max minus one by a plain step flips the label when the flag is set, as
                // 11 plus 1 giving 12 on the default range.
                if (_Hour && _UpdateValue == _Max - 1 && InternalPostfixChangeOnMaxHour)
                    CarriedOver = true;
            }

            _UpdateText.text = _UpdateValue.ToString();
            return CarriedOver;
        }

        /// <summary>
        /// Cycles the label forward, returning to slot 0 after the last counted label; with no
        /// labels nothing changes.
        /// </summary>
        private void UpdatePostfixUp()
        {
            if (InternalNumberOfPostfixes == 0)
                return;

            if (InternalPostFix + 1 > InternalNumberOfPostfixes - 1)
                InternalPostFix = 0;
            else
                InternalPostFix++;

            PostFixText.text = InternalPostfixes[InternalPostFix];
        }

        /// <summary>
        /// Mirror of UpdateValueUp: subtracts, wraps below min to count down from max, and returns
        /// whether the next unit should step down.
        /// </summary>
        private bool UpdateValueDown(bool _Hour, ref int _UpdateValue, TextMeshProUGUI _UpdateText, int _Min, int _Max, int _Increment)
        {
            // The value less min is the negative difference. For example, minute 2 minus 5 with
            // min 0 gives minus 3.
            int Carry = ((_UpdateValue - _Increment) < _Min) ? (_UpdateValue - _Increment) - _Min : 0;
            bool CarriedOver = false;

            if ((_UpdateValue - _Increment) < _Min)
            {
                // Example on the default hour range: 1 minus 1 gives carry minus 1 and hour 12.
                // With the flag this landing on max minus one reports no carry, since the label
                // flips when leaving 12; 3 minus 5 lands on 10 and does flip.
                _UpdateValue = _Max - Mathf.Abs(Carry);
                CarriedOver = !(_Hour && InternalPostfixChangeOnMaxHour) || _UpdateValue < _Max - 1;
            }
            else
            {
                // Tested on the old value, so it must run before the subtraction: 12 minus 1 gives
                // 11 and flips the label.
                CarriedOver = _Hour && InternalPostfixChangeOnMaxHour && _UpdateValue == _Max - 1;
                _UpdateValue = _UpdateValue - _Increment;
            }

            _UpdateText.text = _UpdateValue.ToString();
            return CarriedOver;
        }

        /// <summary>
        /// Cycles the label backward, from slot 0 to the last counted label; with no labels nothing
        /// changes.
        /// </summary>
        private void UpdatePostfixDown()
        {
            if (InternalNumberOfPostfixes == 0)
                return;

            if ((InternalPostFix - 1) < 0)
                InternalPostFix = InternalNumberOfPostfixes - 1;
            else
                InternalPostFix--;

            PostFixText.text = InternalPostfixes[InternalPostFix];
        }

        /// <summary>
        /// When no labels exist the pattern has no {2}, so the label argument is ignored.
        /// </summary>
        private string GetReturnFormat()
        {
            return string.Format(InternalTimeFormat, InternalHour, InternalMinute, InternalPostfixes[InternalPostFix]);
        }

        /// <summary>
        /// Hands the formatted time to the caller's button action, then closes; the other three
        /// press handlers do the same for their buttons.
        /// </summary>
        private void PressButton1()
        {
            ThisDialog.Button1Details.Action(GetReturnFormat());
            Close();
        }

        private void PressButton2()
        {
            ThisDialog.Button2Details.Action(GetReturnFormat());
            Close();
        }

        private void PressButton3()
        {
            ThisDialog.Button3Details.Action(GetReturnFormat());
            Close();
        }

        private void PressButton4()
        {
            ThisDialog.Button4Details.Action(GetReturnFormat());
            Close();
        }

        /// <summary>
        /// Turns a stored time string into display text without any dialog state. Format fields 0
        /// and 3 are the numeric patterns for hour and minute, the separator goes between them, and
        /// a label given as a third field is appended with no space. Returns an empty string when
        /// the time has fewer than two fields or a non-integer hour or minute. Example with
        /// defaults and separator ":": "009:005:PM" gives "9:05PM".
        /// </summary>
        public static string GetDisplayFormat(string _Time, string _TimeFormat, string _TimeSeparator)
        {
            if (string.IsNullOrEmpty(_Time))
                _Time = "0:0";

            if (string.IsNullOrEmpty(_TimeFormat))
                _TimeFormat = "0:01:13:00:00:60:AM:PM::::Y";

            string[] split = _Time.Split(':');
            string[] splitFormat = _TimeFormat.Split(':');

            if (split.Length < 2)
                return "";

            if (!int.TryParse(split[0], out int _Hour))
                return "";

            if (!int.TryParse(split[1], out int _Minutes))
                return "";

            string _Postfix = "";

            if (split.Length == 3)
            {
                _Postfix = split[2];
            }

            return string.Format("{0:" + splitFormat[0] + "}" + _TimeSeparator + "{1:" + splitFormat[3] + "}" + (!string.IsNullOrEmpty(_Postfix) ? "{2}" : ""), _Hour, _Minutes, _Postfix);
        }
    }
}
