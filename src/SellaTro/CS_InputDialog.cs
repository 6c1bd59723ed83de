/*
 * Shows a modal text prompt with a header, one input box and up to four configured buttons, and
 * hands the entered text to the chosen button's callbacks. GetInput fills the controls from
 * ModalPanelDetails and wires each button to close the dialog and then call its handler. It also
 * links the input box's submit event to any button flagged as the default. The box is focused
 * around opening the panel so typing can begin straight away.
 */
using System;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_InputDialog : BC_DialogBox
    {
        /// <summary>
        /// Stored by GetInput so that the PressButton handlers can reach the callbacks once a
        /// button is clicked.
        /// </summary>
        private ModalPanelDetails _ThisDialog;

        //Use void values in matched pairs - the 1st handles the text initialisation, the 2nd the save/return handling
        #region SCROLLING DIALOG FIELDS
        [Header("Scrolling Dialog Fields")]
        //Dialog Header
        [SerializeField] protected TextMeshProUGUI DialogHeader;

        //Dialog Buttons
        [SerializeField] protected Button button1;
        [SerializeField] protected Button button2;
        [SerializeField] protected Button button3;
        [SerializeField] protected Button button4;

        //Dialog Button Text
        [SerializeField] protected TextMeshProUGUI button1Text;
        [SerializeField] protected TextMeshProUGUI button2Text;
        [SerializeField] protected TextMeshProUGUI button3Text;
        [SerializeField] protected TextMeshProUGUI button4Text;

        //Dialog Body
        [SerializeField] protected TMP_InputField InputBox;

        #endregion

        #region SCROLLING INTERFACE

        /// <summary>
        /// The box starts with _DialogDetail.Message as its text. Content type, select-all on focus
        /// and line type are applied on every call, so each prompt can use different settings.
        /// </summary>
        public void GetInput(ModalPanelDetails _DialogDetail, bool _AutoSelectAll = true, TMP_InputField.ContentType _ContentType = TMP_InputField.ContentType.Standard, TMP_InputField.LineType _LineType = TMP_InputField.LineType.MultiLineNewline)
        {
            _ThisDialog = _DialogDetail;

            DialogHeader.text = _DialogDetail.Header;
            InputBox.text = _DialogDetail.Message;
            AutoCloseAfterSeconds = 0.0f;
            DisplayBeforeAllowClose = 0.0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            //Reset the buttons and submit box on the confirm box
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);
            // Submit listeners are rebuilt on every call. Without this clearing, default-button
            // hooks from earlier prompts would still fire on Enter.
            InputBox.onSubmit.RemoveAllListeners();

            // Clearing the listeners first stops them from piling up across calls. Close is added
            // before PressButton1, so a click starts closing the dialog and then runs the
            // callbacks.
            if (_DialogDetail.Button1Details != null)
            {
                button1.onClick.RemoveAllListeners();
                button1.onClick.AddListener(Close);
                button1.onClick.AddListener(PressButton1);
                button1Text.text = _DialogDetail.Button1Details.ButtonTitle;
                button1.gameObject.SetActive(true);

                //Hook up the enter key for the first button (in the absence of any other default click)
                if (_DialogDetail.Button1Details.DefaultSelection)
                    InputBox.onSubmit.AddListener((x) => { button1.onClick?.Invoke(); });
            }

            if (_DialogDetail.Button2Details != null)
            {
                button2.onClick.RemoveAllListeners();
                button2.onClick.AddListener(Close);
                button2.onClick.AddListener(PressButton2);
                button2Text.text = _DialogDetail.Button2Details.ButtonTitle;
                button2.gameObject.SetActive(true);

                // If more than one button is flagged as default, a single submit invokes each
                // flagged button's click in the order the buttons were wired.
                if (_DialogDetail.Button2Details.DefaultSelection)
                    InputBox.onSubmit.AddListener((x) => { button2.onClick?.Invoke(); });
            }

            if (_DialogDetail.Button3Details != null)
            {
                button3.onClick.RemoveAllListeners();
                button3.onClick.AddListener(Close);
                button3.onClick.AddListener(PressButton3);
                button3Text.text = _DialogDetail.Button3Details.ButtonTitle;
                button3.gameObject.SetActive(true);

                if (_DialogDetail.Button3Details.DefaultSelection)
                    InputBox.onSubmit.AddListener((x) => { button3.onClick?.Invoke(); });
            }

            if (_DialogDetail.Button4Details != null)
            {
                button4.onClick.RemoveAllListeners();
                button4.onClick.AddListener(Close);
                button4.onClick.AddListener(PressButton4);
                button4Text.text = _DialogDetail.Button4Details.ButtonTitle;
                button4.gameObject.SetActive(true);

                if (_DialogDetail.Button4Details.DefaultSelection)
                    InputBox.onSubmit.AddListener((x) => { button4.onClick?.Invoke(); });
            }

            // These settings are applied after the buttons are wired and before the box is
            // selected, so the prompt opens with them already in effect.
            InputBox.contentType = _ContentType;
            InputBox.onFocusSelectAll = _AutoSelectAll;
            InputBox.lineType = _LineType;

            // The box is selected before opening and activated after, so it has focus once the
            // panel is showing.
            InputBox.Select();

            Open(false);

            InputBox.ActivateInputField();
        }

        /// <summary>
        /// Calls the plain Action first, then ActionWithString with the box's current text if it is
        /// set. The other three handlers do the same for their own buttons.
        /// </summary>
        private void PressButton1()
        {
            _ThisDialog.Button1Details.Action.Invoke();
            _ThisDialog.Button1Details.ActionWithString?.Invoke(InputBox.text);
        }

        private void PressButton2()
        {
            _ThisDialog.Button2Details.Action.Invoke();
            _ThisDialog.Button2Details.ActionWithString?.Invoke(InputBox.text);
        }

        private void PressButton3()
        {
            _ThisDialog.Button3Details.Action.Invoke();
            _ThisDialog.Button3Details.ActionWithString?.Invoke(InputBox.text);
        }

        private void PressButton4()
        {
            _ThisDialog.Button4Details.Action.Invoke();
            _ThisDialog.Button4Details.ActionWithString?.Invoke(InputBox.text);
        }

        #endregion
    }
}
