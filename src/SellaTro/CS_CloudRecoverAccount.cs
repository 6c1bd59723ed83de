/*
 * Shows one email-entry dialog that serves two flows, account recovery and password change, chosen
 * by the flag given to OpenRegistration. OpenRegistration sets the texts for the chosen flow,
 * stores the flag in RecoveryMode, and wires Send to the RecoverAccount coroutine and Cancel to
 * CancelAndClose. RecoverAccount checks the address locally, then hands RecoveryMode and the
 * address to CS_PlayFabModule. Only on success does the dialog close and the caller receive (true,
 * email). A failure shows the returned message and leaves the dialog open. Cancel reports (false,
 * "") and closes.
 */
using System;
using System.Collections;
using SellaTro.Cloud;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_CloudRecoverAccount : BC_DialogBox
    {
        [Header("Dialog Fields")] 
        [SerializeField] protected Button SendRequestButton;
        [SerializeField] protected Button CancelButton;
        [SerializeField] protected TMP_InputField EmailAddress;
        
        [SerializeField] protected TextMeshProUGUI HeaderText = null;
        [SerializeField] protected TextMeshProUGUI DescriptionText = null;
        [SerializeField] protected TextMeshProUGUI EmailAddressText = null;
        
        /// <summary>
        /// Set by OpenRegistration and read when the request is sent, so Send always uses the mode
        /// of the latest open.
        /// </summary>
        private bool RecoveryMode = false;
        
        public void OpenRegistration(bool _RecoveryMode, UnityAction<bool, string> _Action)
        {
            if (_RecoveryMode)
            {
                HeaderText.text = "Recover UGM Account";
                DescriptionText.text = "<b>Use this form to recover your account</b><br><i>If the email address exists you will receive an email with a link to reset your UGM Account password.</i>";
                EmailAddress.text = "";
            }
            else
            {
                HeaderText.text = "Change UGM Password";
                DescriptionText.text = "<b>Use this form to change your password</b><br><i>You will shortly receive an email with a link to change your UGM Account password.</i>";
                EmailAddress.text = "";
            }
            EmailAddressText.text = "Your Email Address (Used to register UGM):";
            
            RecoveryMode = _RecoveryMode;
           
            AutoCloseAfterSeconds = 0.0f;
            DisplayBeforeAllowClose = 0.0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            SendRequestButton.gameObject.SetActive(false);
            CancelButton.gameObject.SetActive(false);
            
            // Listeners are cleared first so a reopened dialog doesn't also invoke the _Action
            // from an earlier open.
            SendRequestButton.onClick.RemoveAllListeners();
            SendRequestButton.onClick.AddListener(() =>
            {
                StartCoroutine(RecoverAccount(_Action));
            });
            SendRequestButton.gameObject.SetActive(true);
            
            CancelButton.onClick.RemoveAllListeners();
            CancelButton.onClick.AddListener(() =>
            {
                // CancelAndClose returns void, so it is called directly rather than started as a
                // coroutine.
                CancelAndClose(_Action);
            });
            CancelButton.gameObject.SetActive(true);

            Open();
        }
        
        /// <summary>
        /// There is no yield after validation, so the request is sent on the coroutine's first
        /// step. The result arrives later through the callback, not by waiting here.
        /// </summary>
        IEnumerator RecoverAccount(UnityAction<bool, string> _ReturnAction)
        {
            if (!ValidateInputFields())
                yield break;

            CS_PlayFabModule.PlayFabModuleInstance.SendAccountRecoveryEmail(RecoveryMode, EmailAddress.text, (_Success, _ReturnMessage) =>
            {
                // The message is logged whatever the outcome.
                CS_DebugModule.Info(_ReturnMessage);
                
                if (_Success)
                {
                    // Reports the address as typed, then closes.
                    _ReturnAction.Invoke(true, EmailAddress.text);
                    Close();
                }
                else
                {
                    CS_DialogModule.DialogController.DisplayInformationBox(_ReturnMessage);
                }
            });
        }

        void CancelAndClose(UnityAction<bool, string> _Action)
        {
            _Action.Invoke(false, "");
            Close();
        }
        
        bool ValidateInputFields()
        {
            if (string.IsNullOrEmpty(EmailAddress.text))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Email Address and Password Cannot be Blank.");
                return false;
            }
            
            if (!EmailAddress.text.Contains("@") || !EmailAddress.text.Contains("."))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Email address doesn't appear to be in the correct format.");
                return false;
            }
            
            return true;
        }

    }
}
