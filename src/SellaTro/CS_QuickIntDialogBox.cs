/*
 * Lets the user step a whole number up or down by one between a minimum and a maximum. GetQuickInt
 * stores the bounds and start value, shows them, wires the close button, up to four action buttons
 * and the two step buttons, then opens the dialog. Steps come from clicks or, during a long hold,
 * once per Update call; an action button passes the value to its action and closes the dialog.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
namespace SellaTro
{
    public class CS_QuickIntDialogBox : CS_DialogBox
    {
        private ModalPanelDetails<UnityAction<int>> _ThisDialog;
        [Header("Quick Quantity Dialog Fields")]
        [SerializeField] private UI.CS_Button buttonUp = null;
        [SerializeField] private UI.CS_Button buttondown = null;
        [SerializeField] private TMPro.TextMeshProUGUI ValueText = null;
        /// <summary>
        /// _ReturnValue is the value being edited; the bounds are applied only as it is stepped,
        /// not when it is first set.
        /// </summary>
        private int _MinValue, _MaxValue, _ReturnValue;
        public void AskQuestion(ModalPanelDetails _DialogDetail)
        {

        }
        /// <summary>
        /// The up button is checked first, so if both report a long hold only the rise happens this
        /// frame.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (buttonUp.IsLongHolding)
                UpdateValueUp();
            else if (buttondown.IsLongHolding)
                UpdateValueDown();
        }
        public void GetQuickInt(ModalPanelDetails<UnityAction<int>> _DialogDetail, int _MinValue, int _MaxValue, int _DefaultValue)
        {
            _ThisDialog = _DialogDetail;
            this._MinValue = _MinValue;
            this._MaxValue = _MaxValue;
            _ReturnValue = _DefaultValue;
            DialogDescription.SetText(_ThisDialog.Message);
            ValueText.text = _ReturnValue.ToString();
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;
            iconImage.gameObject.SetActive(true);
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
            // Wired only when close details with an action exist; Close is added before
            // CloseDialog, so the close action is called after Close and gets 0.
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
            // Clearing first keeps a single listener per step button when the dialog is reused, so
            // one click moves the value by exactly one.
            buttonUp.onClick.RemoveAllListeners();
            buttonUp.onClick.AddListener(UpdateValueUp);
            buttondown.onClick.RemoveAllListeners();
            buttondown.onClick.AddListener(UpdateValueDown);
            Open();
        }
        /// <summary>
        /// The close action always receives 0, not the edited value.
        /// </summary>
        private void CloseDialog()
        {
            _ThisDialog.CloseDetails.Action.Invoke(0);
        }
        /// <summary>
        /// Rises by one inside the bounds. A value at or above the maximum is pinned to it, and one
        /// below the minimum jumps to the minimum: with bounds 1 to 10 and a default of 0, the
        /// first press gives 1.
        /// </summary>
        private void UpdateValueUp()
        {
            if (_ReturnValue >= _MaxValue)
                _ReturnValue = _MaxValue;
            else if (_ReturnValue < _MinValue)
                _ReturnValue = _MinValue;
            else
                _ReturnValue++;
            ValueText.text = _ReturnValue.ToString();
        }
        /// <summary>
        /// Falls by one inside the bounds. A value at or below the minimum is pinned to it, and one
        /// above the maximum drops straight to the maximum: with bounds 1 to 10 and a default of
        /// 15, the first press gives 10.
        /// </summary>
        private void UpdateValueDown()
        {
            if (_ReturnValue <= _MinValue)
                _ReturnValue = _MinValue;
            else if (_ReturnValue > _MaxValue)
                _ReturnValue = _MaxValue;
            else
                _ReturnValue--;
            ValueText.text = _ReturnValue.ToString();
        }
        /// <summary>
        /// The current value goes to the button's action before Close; PressButton2 to PressButton4
        /// do the same with their own details.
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
