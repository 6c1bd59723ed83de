/*
 * Shows a registration dialog that checks the form locally and registers the account through
 * CS_PlayFabModule. If a referral code was entered, it then looks the code up and submits the
 * referrer's ID. Control runs RegisterForAccount, then RegisterThePlayer, then CheckReferral, then
 * SubmitReferral, and each step passes its result back through a UnityAction<bool>. The callback
 * given to OpenRegistration hears (true, text) only after registration succeeds. A failed
 * registration shows the server message, never invokes that callback and leaves the dialog open.
 * This class calls Close only from CancelAndClose, which reports (false, "Registration
 * Cancelled").
 */
using System;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using SellaTro.Cloud;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_CloudRegistration : BC_DialogBox
    {
        [Header("Dialog Fields")] 
        [SerializeField] private TextMeshProUGUI Title = null;
        [SerializeField] private TextMeshProUGUI Description = null;
        [SerializeField] private TextMeshProUGUI EmailTitle = null;
        [Space]
        [SerializeField] private Toggle AgreeTerms = null;

        [Space]
        [SerializeField] protected Button RegisterButton;
        [SerializeField] protected Button CancelButton;
        [SerializeField] protected TMP_InputField EmailAddress;
        [SerializeField] protected TMP_InputField Username;
        [SerializeField] protected TMP_InputField ReferralCode;

        [SerializeField] protected TMP_InputField Password;
        [SerializeField] protected TMP_InputField PasswordConfirm;
        
        /// <summary>
        /// _FreeForeverReg only picks the title and description texts, and the rest of the flow is
        /// the same for both.
        /// </summary>
        public void OpenRegistration(UnityAction<bool, string> _Action, bool _FreeForeverReg)
        {
            // Email characters are lowercased as they are typed, while the username field is left
            // as typed.
            EmailAddress.onValidateInput = OnValidateInput;
            
            AutoCloseAfterSeconds = 0.0f;
            DisplayBeforeAllowClose = 0.0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            if (_FreeForeverReg)
            {
                Title.text = "Free Player Registration";
                Description.text =
                    "Thank you for registering for the Free Player Version of<br><b>The Ultimate Games Master</b><br><br>";
                EmailTitle.text = "Your Email";
            }
            else
            {
                Title.text = "Subscription Registration";
                EmailTitle.text = "Email";
                Description.text =
                    "Thank you for being awesome and subscribing to<br><b>The Ultimate Games Master</b><br><br>Please register using your email address that you used to subscribe with so we can link your account";
                EmailTitle.text = "Your Email";
            }

            // The terms box is unticked on every open, so it must be ticked again each time before
            // validation passes.
            AgreeTerms.isOn = false;
            
            RegisterButton.gameObject.SetActive(false);
            CancelButton.gameObject.SetActive(false);
            
            // Clearing listeners first keeps callbacks from earlier opens from firing on this
            // dialog's buttons.
            RegisterButton.onClick.RemoveAllListeners();
            RegisterButton.onClick.AddListener(() =>
            {
                StartCoroutine(RegisterForAccount(_Action));
            });
            RegisterButton.gameObject.SetActive(true);
            
            CancelButton.onClick.RemoveAllListeners();
            CancelButton.onClick.AddListener(() =>
            {
                CancelAndClose(_Action);
            });
            CancelButton.gameObject.SetActive(true);

            Open();
        }

        char OnValidateInput(string text, int charIndex, char addedChar) {
            return Char.ToLower(addedChar);
        }
        /// <summary>
        /// Registration success decides the first callback argument, and the referral outcome only
        /// changes the text. Example: for username "player01", a code that is found and submitted
        /// gives (true, "player01 (Referral Successful)"). If either referral step fails, the
        /// callback gets (true, "player01 (Referral NOT Successful)").
        /// </summary>
        IEnumerator RegisterForAccount(UnityAction<bool, string> _MainCallback)
        {
            if (!ValidateInputFields())
                yield break;
            
            // On false nothing further happens here, because RegisterThePlayer has already shown
            // the error message.
            RegisterThePlayer((_RegSuccessful)=>
            {
                if (_RegSuccessful)
                {
                    if (string.IsNullOrEmpty(ReferralCode.text))
                        _MainCallback.Invoke(true, Username.text);
                    else
                        StartCoroutine(CheckReferral((_ReferralSuccessful) =>
                        {
                            if (_ReferralSuccessful)
                                _MainCallback.Invoke(true, Username.text + " (Referral Successful)");
                            else
                                _MainCallback.Invoke(true, Username.text + " (Referral NOT Successful)");
                        }));
                }
            });
        }

        /// <summary>
        /// On success the credentials are saved to ObscuredPrefs and to the settings data before
        /// true is reported, so they are stored before any referral step starts.
        /// </summary>
        void RegisterThePlayer(UnityAction<bool> _Successful)
        {
            CS_PlayFabModule.PlayFabModuleInstance.RegisterUser(Username.text, EmailAddress.text, Password.text, (_Success, _ReturnMessage) =>
            {
                if (_Success)
                {
                    // The username is stored as typed, not lowercased.
                    ObscuredPrefs.SetString(CS_GlobalConst.__USERNAMEPREFSKEY__, Username.text);
                    ObscuredPrefs.SetString(CS_GlobalConst.__USERPASSPREFSKEY__, Password.text);
                    CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName = Username.text;
                    CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginPassword = Password.text;
                    
                    _Successful.Invoke(true);
                }
                else
                {
                    CS_DialogModule.DialogController.DisplayInformationBox(_ReturnMessage);
                    _Successful.Invoke(false);
                }
            });
        }

        /// <summary>
        /// Looks up the entered code. On success the server returns the referrer's ID, which goes
        /// to SubmitReferral, and the final result comes from that step.
        /// </summary>
        IEnumerator CheckReferral(UnityAction<bool> _Successful)
        {
            yield return new CS_PlayFabModule.WaitForCheckReferral(ReferralCode.text, (_Success, _ReturnMessage, _ReferrersID) =>
            {
                if (_Success)
                {
                    // Started as a separate coroutine from inside the callback, so _Successful
                    // fires only when the submit request reports back.
                    StartCoroutine(SubmitReferral(_ReferrersID, _ReferralSuccessful =>
                    {
                        _Successful.Invoke(_ReferralSuccessful);
                    }));
                }
                else
                {
                    // A failed lookup shows the message and skips submission, so the referral
                    // counts as not successful.
                    CS_DialogModule.DialogController.DisplayInformationBox(_ReturnMessage);
                    _Successful.Invoke(false);
                }
            });
        }

        /// <summary>
        /// Submits the referrer's ID that CheckReferral obtained and reports whether the request
        /// succeeded, showing the message on failure.
        /// </summary>
        IEnumerator SubmitReferral(string _ReferrersID, UnityAction<bool> _Successful)
        {
            yield return new CS_PlayFabModule.WaitForSubmitReferral(_ReferrersID, (_Success, _ReturnMessage) =>
            {
                if (_Success)
                    _Successful.Invoke(true);
                else
                {
                    CS_DialogModule.DialogController.DisplayInformationBox(_ReturnMessage);
                    _Successful.Invoke(false);
                }
            });
        }
        
        void CancelAndClose(UnityAction<bool, string> _Action)
        {
            _Action.Invoke(false ,"Registration Cancelled");
            Close();
        }
        
        /// <summary>
        /// Checks run in this order and stop at the first failure, showing one message. The order
        /// is: terms ticked, email and password not blank, username format, email format, password
        /// length, and confirmation match.
        /// </summary>
        bool ValidateInputFields()
        {
            if (!AgreeTerms.isOn)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("You must tick the terms of use agreement box to register please.");
                return false;
            }
            
            if (string.IsNullOrEmpty(EmailAddress.text) || string.IsNullOrEmpty(Password.text))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Email Address and Password Cannot be Blank.");
                return false;
            }
            
            // The pattern isn't anchored, so it passes if six or more letters or digits appear in
            // a row anywhere. An empty username fails here, and "x_abcdef" passes.
            if (!System.Text.RegularExpressions.Regex.Match(Username.text, @"[a-zA-Z0-9]{6,}").Success)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Username doesn't appear to be in the correct format.  Use AlphaNumeric (Upper and Lowercase).");
                return false;
            }

            // Only requires that both characters appear somewhere in the text.
            if (!EmailAddress.text.Contains("@") || !EmailAddress.text.Contains("."))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Email address doesn't appear to be in the correct format.");
                return false;
            }
            
            if (Password.text.Length < 6)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Password cannot be less than 6 characters.");
                return false;
            }
            
            // String inequality is ordinal, so case counts: "Secret1" and "secret1" don't match.
            if(Password.text != PasswordConfirm.text)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Password and confirmation password do not match.");
                return false;
            }
            
            return true;
        }
    }
}
