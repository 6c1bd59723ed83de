using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro {

public class CS_QuickGlobalSearchDialogBox : CS_DialogBox
{
  // Dialog box attributes

    private ModalPanelDetails<UnityAction<string>>     ThisDialog = null;

    private string              TimeFormat  = "";
    private string              TimeSeparator = "";
    private int                 MinHourValue = 0;
    private int                 MaxHourValue = 0;
    private int                 MinMinutesValue = 0;
    private int                 MaxMinutesValue = 0;
    private int                 InternalHour = 0;
    private int                 InternalMinute = 0;
    private int                 InternalPostFix = 0;
    private int                 InternalNumberOfPostfixes = 0;   // actual number with > 0 length

    private string[]            InternalPostfixes = {"", "", "", "", ""};
    private bool                InternalPostfixChangeOnMaxHour = false;
    private string              InternalTimeFormat;
    private string              InternalTimeDisplayFormat;

  // Dialog box controls

    [Header("Quick Time Main")]
    [SerializeField]
    private TextMeshProUGUI     SeparatorText = null;
    [SerializeField]
    private TextMeshProUGUI     PostFixText = null;

    [Header("Quick Time (Hour) Dialog Fields")]
    [SerializeField]
    private Button              HourPlus1Button = null;
    [SerializeField]
    private Button              HourPlus5Button = null;
    [SerializeField]
    private TextMeshProUGUI     HourValueText = null;
    [SerializeField]
    private Button              HourMinus5Button = null;
    [SerializeField]
    private Button              HourMinus1Button = null;

    [Header("Quick Time (Minutes) Dialog Fields")]
    [SerializeField]
    private Button              MinsPlus1Button = null;
    [SerializeField]
    private Button              MinsPlus5Button = null;
    [SerializeField]
    private TextMeshProUGUI     MinsValueText = null;
    [SerializeField]
    private Button              MinsMinus5Button = null;
    [SerializeField]
    private Button              MinsMinus1Button = null;

    // RequestInformation as a question
    public void AskQuestion (ModalPanelDetails _DialogDetail)
    {

    }

    // Displays an open dialog box
    public void GetQuickTime(ModalPanelDetails<UnityAction<string>>  _DialogDetail, 
                             string _DefaultTime, 
                             string _TimeFormat, 
                             string _TimeSeparator)
    {
        ThisDialog = _DialogDetail;

        DialogDescription.SetText(ThisDialog.Message);

        // Set up the instance variables
        TimeFormat = _TimeFormat;
        TimeSeparator = _TimeSeparator;

        AutoCloseAfterSeconds = 0f;
        DisplayBeforeAllowClose = 0f;
        DialogAlpha = 0.90f;
        ClickToClose = false;

        // Now fill in the dialog box selections

        // Icon
        iconImage.gameObject.SetActive(true);

        // Buttons
        button1.gameObject.SetActive(false);
        button2.gameObject.SetActive(false);
        button3.gameObject.SetActive(false);
        button4.gameObject.SetActive(false);

        if (ThisDialog.IconImage)
        { 
            // We have an icon defined
            iconImage.sprite = ThisDialog.IconImage;
            iconImage.gameObject.SetActive(true);
        }

        if (_DialogDetail.Button1Details != null)
        {
            // Listeners are cleared before adding, so reusing the dialog does not stack handlers
            // that would fire more than once per click.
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

        // Hour arrow Buttons
        HourPlus1Button.onClick.RemoveAllListeners();
        HourPlus1Button.onClick.AddListener(delegate {if (UpdateValueUp (true,          ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 1)) UpdatePostfixUp();});
        HourPlus5Button.onClick.RemoveAllListeners();
        HourPlus5Button.onClick.AddListener(delegate {if (UpdateValueUp (true,          ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 5)) UpdatePostfixUp();});
        HourMinus5Button.onClick.RemoveAllListeners();
        HourMinus5Button.onClick.AddListener  (delegate {if (UpdateValueDown (true,   ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 5)) UpdatePostfixDown();});
        HourMinus1Button.onClick.RemoveAllListeners();
        HourMinus1Button.onClick.AddListener(delegate {if (UpdateValueDown (true,       ref InternalHour, HourValueText, MinHourValue, MaxHourValue, 1)) UpdatePostfixDown();});

        // Minute arrow buttons
        MinsPlus1Button.onClick.RemoveAllListeners();
        // A minute wrap past the top raises the hour by pressing the +1 hour button in code. That
        // press runs the hour listener, including any postfix change.
        MinsPlus1Button.onClick.AddListener(delegate {if (UpdateValueUp (false,         ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 1)) HourPlus1Button.onClick.Invoke();});
        MinsPlus5Button.onClick.RemoveAllListeners();
        MinsPlus5Button.onClick.AddListener(delegate {if (UpdateValueUp (false,         ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 5)) HourPlus1Button.onClick.Invoke();});
        MinsMinus5Button.onClick.RemoveAllListeners();
        // A minute wrap below the bottom lowers the hour through the -1 hour button's listener in
        // the same way.
        MinsMinus5Button.onClick.AddListener(delegate {if (UpdateValueDown (false,      ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 5)) HourMinus1Button.onClick.Invoke();});
        MinsMinus1Button.onClick.RemoveAllListeners();
        MinsMinus1Button.onClick.AddListener(delegate {if (UpdateValueDown (false,      ref InternalMinute, MinsValueText, MinMinutesValue, MaxMinutesValue, 1)) HourMinus1Button.onClick.Invoke();});

        // Now show it
        Open(false);

        // Check that the time format is valid
        if (!ParseCampaignTimeFormat())
        {
            // The failure path does not return, so GenerateAndPopulateTimeString still runs after
            // a bad format and can open a second information box.
            CS_DialogModule.DialogController.DisplayInformationBox("Bad Time Format", "The time format is not in the correct format.", 0);
            Close();
        }

        // Generate the date time string.
        if (!GenerateAndPopulateTimeString(_DefaultTime))
        {
            CS_DialogModule.DialogController.DisplayInformationBox("Bad Time", "The time passed is not in the correct format.", 0);
            Close();
        }
    }

    // Parses the time format and populates the instance variables
    private bool ParseCampaignTimeFormat()
    {
        // The default format has 12 colon-separated fields: hour format, hour min, hour max,
        // minute format, minute min, minute max, five postfix slots, and the change-on-max-hour
        // flag. Hours run 1..12 and minutes 0..59, because the max values are exclusive.
        if (string.IsNullOrEmpty(TimeFormat))    TimeFormat = "0:01:13:00:00:60:AM:PM::::Y";

        string[] _ItemArray = TimeFormat.Split(':');

        // If the length of this is not 12 then it is an error.
        if (_ItemArray.Length != 12)            { return false; }

        // O.K parse all the components
        if (!int.TryParse(_ItemArray[0], out _)) { return false; }

        if (!int.TryParse(_ItemArray[1], out MinHourValue)) { return false; }
        if (!int.TryParse(_ItemArray[2], out MaxHourValue)) { return false; }

        if (!int.TryParse(_ItemArray[3], out _)) { return false; }

        if (!int.TryParse(_ItemArray[4], out MinMinutesValue)) { return false; }
        if (!int.TryParse(_ItemArray[5], out MaxMinutesValue)) { return false; }

        // Work out the postfixes
        InternalNumberOfPostfixes = 0;
        if (!string.IsNullOrEmpty(_ItemArray[6])) 
        { 
            // Postfix slots are counted, not compacted. A blank slot between filled ones leaves a
            // gap, and the cycling code uses only the first InternalNumberOfPostfixes entries.
            // Filled slots should therefore be contiguous from slot 6.
            InternalPostfixes[0] = _ItemArray[6];  InternalNumberOfPostfixes++;
        } 
        if (!string.IsNullOrEmpty(_ItemArray[7])) 
        { 
            InternalPostfixes[1] = _ItemArray[7];  InternalNumberOfPostfixes++;
        }
        if (!string.IsNullOrEmpty(_ItemArray[8]))
        { 
            InternalPostfixes[2] = _ItemArray[8];  InternalNumberOfPostfixes++;
        }
        if (!string.IsNullOrEmpty(_ItemArray[9]))
        { 
            InternalPostfixes[3] = _ItemArray[9];  InternalNumberOfPostfixes++;
        } 
        if (!string.IsNullOrEmpty(_ItemArray[10]))
        { 
            InternalPostfixes[4] = _ItemArray[10]; InternalNumberOfPostfixes++;
        }

        // A blank flag field leaves the earlier value unchanged, so a setting from a previous call
        // can carry over.
        if (!string.IsNullOrEmpty(_ItemArray[11])) InternalPostfixChangeOnMaxHour = (_ItemArray[11] == "Y");

        // Now set up the item formats
        InternalTimeFormat        = "{0:000}" + ":" + "{1:000}" + (InternalNumberOfPostfixes > 0 ? (":" + "{2}") : "");

        return true;  // everything checked out :)
    }

    // Parse the input format and also generate the date time string
    private bool GenerateAndPopulateTimeString(string _TimeIn)
    {
        // An empty default time starts at 0:0, which the bounds check below then clamps into
        // range.
        if (string.IsNullOrEmpty(_TimeIn))           _TimeIn = "0:0";

        string[] _ItemArray = _TimeIn.Split(':');

        if (_ItemArray.Length < 2)                  { return false; }
        if (!int.TryParse(_ItemArray[0], out InternalHour)) { return false; }
        if (!int.TryParse(_ItemArray[1], out InternalMinute)) { return false; }

        // Work out the postfix if we have one
        if (_ItemArray.Length == 3)
        {
            // An unmatched postfix falls back to slot 0. When the time has no postfix field,
            // InternalPostFix keeps its value from any earlier call.
            InternalPostFix = -1;
            for (int _i = 0; _i < InternalPostfixes.Length; _i++)
            {
                if (InternalPostfixes[_i].Equals(_ItemArray[2], System.StringComparison.OrdinalIgnoreCase))
                {
                    InternalPostFix = _i;
                    break;
                }
            }

            if (InternalPostFix == -1) InternalPostFix = 0;
        }

        // Bounds checking
        if (InternalHour >= MaxHourValue)           InternalHour = MaxHourValue - 1;
        else if (InternalHour < MinHourValue)       InternalHour = MinHourValue; // Lower bound setting

        if (InternalMinute >= MaxMinutesValue)      InternalMinute = MaxMinutesValue - 1;
        else if(InternalMinute <  MinMinutesValue)  InternalMinute = MinMinutesValue; // Lower bound setting

        // All looks good, so fill in the texts
        HourValueText.text    = InternalHour.ToString();
        SeparatorText.text    = TimeSeparator;
        MinsValueText.text    = InternalMinute.ToString();
    	PostFixText.text      = InternalPostfixes[InternalPostFix];

        return true;
    }

    // returns whether or not to update the postfix
    private bool UpdateValueUp(bool _Hour, ref int _UpdateValue, TextMeshProUGUI _UpdateText, int _Min, int _Max, int _Increment)
    {
        // When the step passes _Max, the value wraps to _Min plus the overshoot.
        // Example: min 1, max 13, hour 10 plus 5 gives 15, overshoot 2, so the new hour is 3.
        // Stepping exactly onto _Max gives an overshoot of 0, which becomes _Min.
        int _Delta = _UpdateValue + _Increment >= _Max ? ((_UpdateValue + _Increment) - _Max) : 0;
        bool _UpdatePostfix = false;

        if (_UpdateValue + _Increment >= _Max)
        {
            _UpdateValue = _Min + _Delta;
            if (_Hour)
            { // It is the hour we are updating
                // When change-on-max-hour is set, the postfix flips on reaching the last valid
                // hour, not on the wrap. So a wrap that starts from the last valid hour must not
                // flip it a second time.
                if (_Delta == _Increment - 1 && InternalPostfixChangeOnMaxHour) _UpdatePostfix = false;
                else _UpdatePostfix = true;
            } else
            {
                _UpdatePostfix = true;
            }
        }
        else
        {
            _UpdateValue = _UpdateValue + _Increment;
            // With the default 1..13 range, _Max - 1 is 12, so stepping from 11 to 12 flips AM/PM.
            // This branch fires only when the step lands exactly on 12.
            if (_Hour && _UpdateValue == _Max - 1 && InternalPostfixChangeOnMaxHour) _UpdatePostfix = true;
        }

        _UpdateText.text = _UpdateValue.ToString();
        return _UpdatePostfix;
    }

    // If there are postfixes update them here
    private void UpdatePostfixUp()
    {
        if (InternalNumberOfPostfixes == 0) return;
 
        // Postfixes cycle through only the defined count, e.g. AM -> PM -> AM when two are set.
        if (InternalPostFix + 1 > (InternalNumberOfPostfixes - 1)) InternalPostFix = 0;
        else InternalPostFix++;

        PostFixText.text      = InternalPostfixes[InternalPostFix];
    }

    // returns whether or not to update the postfix
    private bool UpdateValueDown(bool _Hour, ref int _UpdateValue, TextMeshProUGUI _UpdateText, int _Min, int _Max, int _Increment)
    {
        // The wrap target is _Max minus the absolute value of (new value - _Min). Example: min 0,
        // max 60, minute 2 minus 5 gives -3, so the result is 60 - 3 = 57. With a non-zero _Min
        // the result stays within _Min to _Max - 1.
        int _Delta = (_UpdateValue - _Increment) < _Min ? ((_UpdateValue - _Increment) - _Min) : 0;
        bool _UpdatePostfix = false;

        if ((_UpdateValue - _Increment) < _Min)
        {
            // A downward wrap reports a postfix change for minutes, and for hours unless
            // change-on-max-hour is set and the wrap lands on the last valid hour.
            _UpdateValue = _Max - Mathf.Abs (_Delta);
            _UpdatePostfix = !(_Hour && InternalPostfixChangeOnMaxHour && _UpdateValue == _Max - 1);
        }
        else
        {
            if (_Hour && _UpdateValue == _Max - 1 && InternalPostfixChangeOnMaxHour) _UpdatePostfix = true;
            _UpdateValue = _UpdateValue - _Increment;
        }

        _UpdateText.text = _UpdateValue.ToString();
        return _UpdatePostfix;
    }

    // If there are postfixes update them here
    private void UpdatePostfixDown()
    {
        if (InternalNumberOfPostfixes == 0) return;

        // Stepping back from the first postfix wraps to the last defined one.
        if (InternalPostFix - 1 < 0) InternalPostFix = InternalNumberOfPostfixes - 1;
        else InternalPostFix--;

        PostFixText.text      = InternalPostfixes[InternalPostFix];
    }

    private string GetReturnFormat()
    {
        return string.Format (InternalTimeFormat, InternalHour, InternalMinute, InternalPostfixes[InternalPostFix]);
    }

    private void PressButton1()
    {
        ThisDialog.Button1Details.Action.Invoke ( GetReturnFormat());
        Close();
    }

    private void PressButton2()
    {
        ThisDialog.Button2Details.Action.Invoke ( GetReturnFormat());
        Close();
    }

    private void PressButton3()
    {
        ThisDialog.Button3Details.Action.Invoke ( GetReturnFormat());
        Close();
    }

    private void PressButton4()
    {
        ThisDialog.Button4Details.Action.Invoke ( GetReturnFormat());
        Close();
    }

    public static string GetDisplayFormat (string _Time, string _TimeFormat, string _TimeSeparator)
    {
        if (string.IsNullOrEmpty(_Time))            _Time          = "0:0";
        if (string.IsNullOrEmpty(_TimeFormat))      _TimeFormat    = "0:01:13:00:00:60:AM:PM::::Y";

        string[] _TimeSplit = _Time.Split(':');
        string[] _FormatSplit = _TimeFormat.Split(':');

        // The calculated variables
        if (_TimeSplit.Length < 2)                  return "";
        if (!int.TryParse(_TimeSplit[0], out int _Hours))    return "";
        if (!int.TryParse(_TimeSplit[1], out int _Minutes))  return "";
        string _PostFix = "";
        if (_TimeSplit.Length == 3)                 _PostFix  = _TimeSplit[2];

        return string.Format ("{0:" + _FormatSplit[0 ] + "}" + _TimeSeparator +   // Hours
                              "{1:" + _FormatSplit[3 ] + "}" +                    // Minutes
                              (!string.IsNullOrEmpty(_PostFix) ? "{2}" : ""), _Hours, _Minutes, _PostFix);    // Postfix
    }
}

}
