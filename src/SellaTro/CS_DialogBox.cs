/*
 * Shows a general dialog in two forms. AskQuestion builds a question with an optional icon, an
 * optional close button and up to four optional buttons from a ModalPanelDetails.
 * DisplayInformationBox shows a message with a single OK button and an optional auto-close time.
 * Both methods start by hiding the icon, the close button and all four buttons, then show only
 * what the current call needs, so nothing from an earlier use of the same instance stays visible.
 * Every button they show gets Close as its first listener, with any caller action added after it,
 * and both methods end by calling Open.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_DialogBox : BC_DialogBox
    {
        [Header("Dialog Fields")]
        [SerializeField] protected Image iconImage;

        [SerializeField] protected Button CloseButton;
        [SerializeField] protected Button button1;
        [SerializeField] protected Button button2;
        [SerializeField] protected Button button3;
        [SerializeField] protected Button button4;
        
        [SerializeField] protected TextMeshProUGUI button1Text;
        [SerializeField] protected TextMeshProUGUI button2Text;
        [SerializeField] protected TextMeshProUGUI button3Text;
        [SerializeField] protected TextMeshProUGUI button4Text;

        /// <summary>
        /// _HideCloseButton keeps the close button hidden even when it is assigned. CloseButton is
        /// null-checked because it may be left unassigned, but the other buttons and texts are used
        /// without a check.
        /// </summary>
        public void AskQuestion(ModalPanelDetails _DialogDetail, bool _HideCloseButton)
        {
            DialogDescription.SetText(_DialogDetail.Message);

            AutoCloseAfterSeconds = 0.0f;
            DisplayBeforeAllowClose = 0.0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;


            iconImage.gameObject.SetActive(false);
            if (CloseButton != null) CloseButton.gameObject.SetActive(false);
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);

            // Unity's implicit object test is false for a null or destroyed sprite, which leaves
            // the icon hidden.
            if (_DialogDetail.IconImage)
            {
                iconImage.sprite = _DialogDetail.IconImage;
                iconImage.gameObject.SetActive(true);
            }    

            if (CloseButton != null && !_HideCloseButton)
            {
                CloseButton.onClick.RemoveAllListeners();
                // Close is registered before the caller's action, and old listeners were removed
                // first so earlier actions don't fire again.
                CloseButton.onClick.AddListener(Close);

                if(_DialogDetail.CloseDetails != null)
                    CloseButton.onClick.AddListener(_DialogDetail.CloseDetails.Action);

                CloseButton.gameObject.SetActive(true);
            }

            // A null Button1Details leaves button1 hidden, and the same holds for buttons 2 to 4
            // below.
            if (_DialogDetail.Button1Details != null)
            {
                button1.onClick.RemoveAllListeners();
                button1.onClick.AddListener(Close);

                if (_DialogDetail.Button1Details.Action != null)
                    button1.onClick.AddListener(_DialogDetail.Button1Details.Action);

                    // This line runs whether or not Action is null, because only the AddListener
                    // above is conditional.
                    button1Text.text = _DialogDetail.Button1Details.ButtonTitle;
                button1.gameObject.SetActive(true);
            }

            if (_DialogDetail.Button2Details != null)
            {
                button2.onClick.RemoveAllListeners();
                button2.onClick.AddListener(Close);

                if (_DialogDetail.Button2Details.Action != null)
                    button2.onClick.AddListener(_DialogDetail.Button2Details.Action);

                button2Text.text = _DialogDetail.Button2Details.ButtonTitle;
                button2.gameObject.SetActive(true);
            }

            if (_DialogDetail.Button3Details != null)
            {
                button3.onClick.RemoveAllListeners();
                button3.onClick.AddListener(Close);

                if (_DialogDetail.Button3Details.Action != null)
                    button3.onClick.AddListener(_DialogDetail.Button3Details.Action);

                button3Text.text = _DialogDetail.Button3Details.ButtonTitle;
                button3.gameObject.SetActive(true);
            }

            if (_DialogDetail.Button4Details != null)
            {
                button4.onClick.RemoveAllListeners();
                button4.onClick.AddListener(Close);

                if (_DialogDetail.Button4Details.Action != null)
                    button4.onClick.AddListener(_DialogDetail.Button4Details.Action);

                button4Text.text = _DialogDetail.Button4Details.ButtonTitle;
                button4.gameObject.SetActive(true);
            }

            Open();
        }

        public void DisplayInformationBox(string _Message, float _CloseAfterSecs, Sprite _IconImage = null)
        {
            DialogDescription.SetText(_Message);

            AutoCloseAfterSeconds = _CloseAfterSecs;
            // DisplayBeforeAllowClose is set to 1 only when an auto-close time is given. Example:
            // _CloseAfterSecs 3 gives AutoCloseAfterSeconds 3 and DisplayBeforeAllowClose 1, while
            // 0 gives 0 and 0.
            DisplayBeforeAllowClose = _CloseAfterSecs > 0.0f ? 1.0f : 0.0f;
            
            DialogAlpha = 0.9f;
            ClickToClose = false;

            iconImage.gameObject.SetActive(false);

            if (CloseButton != null)
                CloseButton.gameObject.SetActive(false);
            
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);

            if (_IconImage)
            {
                iconImage.sprite = _IconImage;
                iconImage.gameObject.SetActive(true);
            }

            // button1 is reused as the OK button. Clearing its listeners first drops any action
            // left by an earlier AskQuestion, so OK only closes.
            button1.onClick.RemoveAllListeners();
            button1.onClick.AddListener(Close);
            button1Text.text = "OK";
            button1.gameObject.SetActive(true);
            
            Open();
        }
    }
}
