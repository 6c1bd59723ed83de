/*
 * Lets the user adjust a whole number with fixed step buttons, from 1 up to 100000 in each
 * direction, while a description shows the new value against the starting one. GetQuickInt stores
 * the bounds and the start value, wires the close button, up to four action buttons and every step
 * button present, fills the description and opens the dialog. Each step, from a click or once per
 * Update call during a long hold, goes through ChangeValue, which adds the step, clamps to the
 * bounds and refreshes the description. An action button passes the current value to its action
 * and closes the dialog.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    public class CS_QuickIntAdvDialogBox : CS_DialogBox
    {
        /// <summary>
        /// Set by GetQuickInt; the press and close handlers read their actions from it.
        /// </summary>
        private ModalPanelDetails<UnityAction<int>> _ThisDialog;
        [Header("Quick Quantity Dialog Fields")]
        [SerializeField] private TMPro.TextMeshProUGUI HeaderText = null;
        /// <summary>
        /// Any of the step buttons may be left unassigned; every use below checks for null first.
        /// </summary>
        [Header("Increment Buttons")]
        [SerializeField] private UI.CS_Button Plus1Button = null;
        [SerializeField] private UI.CS_Button Plus5Button = null;
        [SerializeField] private UI.CS_Button Plus10Button = null;
        [SerializeField] private UI.CS_Button Plus20Button = null;
        [SerializeField] private UI.CS_Button Plus50Button = null;
        [SerializeField] private UI.CS_Button Plus100Button = null;
        [SerializeField] private UI.CS_Button Plus1000Button = null;
        [SerializeField] private UI.CS_Button Plus10000Button = null;
        [SerializeField] private UI.CS_Button Plus100000Button = null;
        [Header("Decrement Buttons")]
        [SerializeField] private UI.CS_Button Sub1Button = null;
        [SerializeField] private UI.CS_Button Sub5Button = null;
        [SerializeField] private UI.CS_Button Sub10Button = null;
        [SerializeField] private UI.CS_Button Sub20Button = null;
        [SerializeField] private UI.CS_Button Sub50Button = null;
        [SerializeField] private UI.CS_Button Sub100Button = null;
        [SerializeField] private UI.CS_Button Sub1000Button = null;
        [SerializeField] private UI.CS_Button Sub10000Button = null;
        [SerializeField] private UI.CS_Button Sub100000Button = null;
        /// <summary>
        /// _OriginalValue stays at the default for the whole session so the description can show
        /// the change; _ReturnValue is the value being edited.
        /// </summary>
        private int _MinValue, _MaxValue, _OriginalValue, _ReturnValue;
        /// <summary>
        /// Composite format string taken from the dialog message; RefreshDetails fills its
        /// placeholders.
        /// </summary>
        private string DescriptionFormat = "";
        public void AskQuestion(ModalPanelDetails _DialogDetail)
        {

        }
        /// <summary>
        /// During a long hold the matching step is applied once per Update call. Increments are
        /// checked before decrements, smallest first, so with several held only the first match
        /// changes the value this frame.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (Plus1Button != null && Plus1Button.IsLongHolding)
                ChangeValue(1);
            else if (Plus5Button != null && Plus5Button.IsLongHolding)
                ChangeValue(5);
            else if (Plus10Button != null && Plus10Button.IsLongHolding)
                ChangeValue(10);
            else if (Plus20Button != null && Plus20Button.IsLongHolding)
                ChangeValue(20);
            else if (Plus50Button != null && Plus50Button.IsLongHolding)
                ChangeValue(50);
            else if (Plus100Button != null && Plus100Button.IsLongHolding)
                ChangeValue(100);
            else if (Plus1000Button != null && Plus1000Button.IsLongHolding)
                ChangeValue(1000);
            else if (Plus10000Button != null && Plus10000Button.IsLongHolding)
                ChangeValue(10000);
            else if (Plus100000Button != null && Plus100000Button.IsLongHolding)
                ChangeValue(100000);

            else if (Sub1Button != null && Sub1Button.IsLongHolding)
                ChangeValue(-1);
            else if (Sub5Button != null && Sub5Button.IsLongHolding)
                ChangeValue(-5);
            else if (Sub10Button != null && Sub10Button.IsLongHolding)
                ChangeValue(-10);
            else if (Sub20Button != null && Sub20Button.IsLongHolding)
                ChangeValue(-20);
            else if (Sub50Button != null && Sub50Button.IsLongHolding)
                ChangeValue(-50);
            else if (Sub100Button != null && Sub100Button.IsLongHolding)
                ChangeValue(-100);
            else if (Sub1000Button != null && Sub1000Button.IsLongHolding)
                ChangeValue(-1000);
            else if (Sub10000Button != null && Sub10000Button.IsLongHolding)
                ChangeValue(-10000);
            else if (Sub100000Button != null && Sub100000Button.IsLongHolding)
                ChangeValue(-100000);
        }
        /// <summary>
        /// Without explicit bounds the range is the whole int range. The default value is not
        /// clamped here, so it is shown as given until the first step.
        /// </summary>
        public void GetQuickInt(ModalPanelDetails<UnityAction<int>> _DialogDetail, int _DefaultValue, int _MinValue = int.MinValue, int _MaxValue = int.MaxValue)
        {
            _ThisDialog = _DialogDetail;
            this._MinValue = _MinValue;
            this._MaxValue = _MaxValue;
            _ReturnValue = _DefaultValue;
            _OriginalValue = _DefaultValue;
            HeaderText.text = _ThisDialog.Header;
            DescriptionFormat = _ThisDialog.Message;
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;
            // The icon and close button start hidden and are shown only when the details supply
            // them.
            iconImage.gameObject.SetActive(false);
            if (CloseButton != null) CloseButton.gameObject.SetActive(false);
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);
            if (_ThisDialog.IconImage)
            {
                iconImage.sprite = _DialogDetail.IconImage;
                iconImage.gameObject.SetActive(true);
            }
            // The close button is wired only when close details with an action exist. Close is
            // added before CloseDialog, so the dialog is closed first and then the close action is
            // given 0.
            if (CloseButton != null && _DialogDetail.CloseDetails != null && _DialogDetail.CloseDetails.Action != null)
            {
                CloseButton.onClick.RemoveAllListeners();
                CloseButton.onClick.AddListener(Close);
                if (_DialogDetail.CloseDetails != null)
                    CloseButton.onClick.AddListener(CloseDialog);
                CloseButton.gameObject.SetActive(true);
            }
            if (_DialogDetail.Button1Details != null)
            {
                button1.onClick.RemoveAllListeners();
                button1.onClick.AddListener(PressButton1);
                button1Text.text = _ThisDialog.Button1Details.ButtonTitle;
                button1.gameObject.SetActive(true);
            }
            if (_ThisDialog.Button2Details != null)
            {
                button2.onClick.RemoveAllListeners();
                button2.onClick.AddListener(PressButton2);
                button2Text.text = _ThisDialog.Button2Details.ButtonTitle;
                button2.gameObject.SetActive(true);
            }
            if (_ThisDialog.Button3Details != null)
            {
                button3.onClick.RemoveAllListeners();
                button3.onClick.AddListener(PressButton3);
                button3Text.text = _ThisDialog.Button3Details.ButtonTitle;
                button3.gameObject.SetActive(true);
            }
            if (_ThisDialog.Button4Details != null)
            {
                button4.onClick.RemoveAllListeners();
                button4.onClick.AddListener(PressButton4);
                button4Text.text = _ThisDialog.Button4Details.ButtonTitle;
                button4.gameObject.SetActive(true);
            }
            // Listeners go in before RefreshDetails writes the first description and before Open
            // shows it.
            SetUpListeners();
            RefreshDetails();
            Open();
        }
        /// <summary>
        /// The close action always gets 0, never the edited value.
        /// </summary>
        private void CloseDialog()
        {
            _ThisDialog.CloseDetails.Action.Invoke(0);
        }
        /// <summary>
        /// Each step button gets one listener with its own signed step; the order of these calls
        /// has no effect on the result.
        /// </summary>
        private void SetUpListeners()
        {
            _SetListener(Plus100000Button, 100000);
            _SetListener(Plus10000Button, 10000);
            _SetListener(Plus1000Button, 1000);
            _SetListener(Plus100Button, 100);
            _SetListener(Plus50Button, 50);
            _SetListener(Plus20Button, 20);
            _SetListener(Plus10Button, 10);
            _SetListener(Plus5Button, 5);
            _SetListener(Plus1Button, 1);

            _SetListener(Sub100000Button, -100000);
            _SetListener(Sub10000Button, -10000);
            _SetListener(Sub1000Button, -1000);
            _SetListener(Sub100Button, -100);
            _SetListener(Sub50Button, -50);
            _SetListener(Sub20Button, -20);
            _SetListener(Sub10Button, -10);
            _SetListener(Sub5Button, -5);
            _SetListener(Sub1Button, -1);
        }
        /// <summary>
        /// Clears old listeners so reopening the dialog does not stack steps; the lambda captures
        /// _Value, so each button keeps its own step. Unassigned buttons are skipped.
        /// </summary>
        private void _SetListener(UI.CS_Button _Button, int _Value)
        {
            if (_Button != null)
            {
                _Button.onClick.RemoveAllListeners();
                _Button.onClick.AddListener(() => {
                    ChangeValue(_Value);
                });
            }
        }
        /// <summary>
        /// Adds the step and then clamps: with bounds 0 and 100, 95 plus 10 gives 100 and 3 minus 5
        /// gives 0. A value outside the bounds is pulled back in by any step, in either direction,
        /// e.g. 150 minus 1 gives 100.
        /// </summary>
        private void ChangeValue(int _ValueChange)
        {
            _ReturnValue = _ReturnValue + _ValueChange;
            if (_ReturnValue >= _MaxValue)
                _ReturnValue = _MaxValue;
            else if (_ReturnValue < _MinValue)
                _ReturnValue = _MinValue;
            RefreshDetails();
        }
        /// <summary>
        /// Placeholders are {0} current value, {1} start value, {2} "red" when the value fell below
        /// the start and "green" otherwise, {3} the signed change. From 50 down to 30 gives 30, 50,
        /// "red", -20; no change gives "green" and 0. A message with an index above 3 or unmatched
        /// braces makes string.Format throw.
        /// </summary>
        private void RefreshDetails()
        {
            DialogDescription.SetText(string.Format(DescriptionFormat, _ReturnValue, _OriginalValue, _ReturnValue - _OriginalValue < 0 ? "red" : "green", _ReturnValue - _OriginalValue));
        }
        /// <summary>
        /// Passes the edited value, then closes; PressButton2 to PressButton4 work the same with
        /// their own details.
        /// </summary>
        private void PressButton1()
        {
            _ThisDialog.Button1Details.Action.Invoke(_ReturnValue);
            Close();
        }
        private void PressButton2()
        {
            _ThisDialog.Button2Details.Action.Invoke(_ReturnValue);
            Close();
        }
        private void PressButton3()
        {
            _ThisDialog.Button3Details.Action.Invoke(_ReturnValue);
            Close();
        }
        private void PressButton4()
        {
            _ThisDialog.Button4Details.Action.Invoke(_ReturnValue);
            Close();
        }
    }
}
