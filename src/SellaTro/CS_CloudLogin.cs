/*
 * Shows a login dialog that collects a username and password, checks them locally, authenticates
 * through CS_PlayFabModule and reports the result through the UnityAction passed to OpenLogin.
 * OpenLogin must run first: it records whether the user was already cloud-authenticated and wires
 * the two buttons to coroutines that close the dialog when they finish. That recorded
 * AuthorisedOnEntry flag is read by both paths: a successful login reports it inverted as the
 * second callback argument, and cancel uses it to decide whether the saved credentials are
 * blanked. On a failed login the dialog stays open and shows the returned message.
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
    public class CS_CloudLogin : BC_DialogBox
    {
        [Header("Dialog Fields")] 
        [SerializeField] protected Button LoginButton;
        [SerializeField] protected Button CancelButton;
        [SerializeField] protected TMP_InputField UserName;
        [SerializeField] protected TMP_InputField Password;

        /// <summary>
        /// Snapshot of the authentication state taken in OpenLogin, so later code can tell whether
        /// this dialog changed it.
        /// </summary>
        private bool AuthorisedOnEntry = false;
        
        /// <summary>
        /// _Action receives (succeeded, became authorised in this dialog, username), and cancel
        /// reports (false, false, "").
        /// </summary>
        public void OpenLogin(UnityAction<bool, bool, string> _Action)
        {
            AuthorisedOnEntry = CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated;

            UserName.onValidateInput = OnValidateInput;
            
            AutoCloseAfterSeconds = 0.0f;
            DisplayBeforeAllowClose = 0.0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            LoginButton.gameObject.SetActive(false);
            CancelButton.gameObject.SetActive(false);
            
            // Listeners are cleared before adding so reopening the same dialog doesn't leave an
            // older _Action attached; without this one click would start a coroutine for every
            // earlier open.
            LoginButton.onClick.RemoveAllListeners();
            LoginButton.onClick.AddListener(() =>
            {
                StartCoroutine(LoginAndClose(_Action));
            });
            LoginButton.gameObject.SetActive(true);
            
            CancelButton.onClick.RemoveAllListeners();
            CancelButton.onClick.AddListener(() =>
            {
                StartCoroutine(CancelAndClose(_Action));
            });
            CancelButton.gameObject.SetActive(true);

            Open();
        }

        /// <summary>
        /// Lowercases each character as it is typed, so typing "AbC" leaves "abc" in the field.
        /// </summary>
        char OnValidateInput(string text, int charIndex, char addedChar) {
            return Char.ToLower(addedChar);
        }
        IEnumerator LoginAndClose(UnityAction<bool, bool, string> _Action)
        {
            if (!ValidateInputFields())
                yield break;

            // The coroutine waits on this yield instruction until the authentication request
            // reports back through the callback with a success flag and a message.
            yield return new CS_PlayFabModule.WaitForAuthentication(UserName.text, Password.text, (_Success, _ReturnMessage) =>
            {
                if (_Success)
                {
                    CS_DebugModule.Info(_ReturnMessage);
                    
                    // The prefs copy is stored lowercased, while the two settings copies below
                    // keep the field text as it is.
                    ObscuredPrefs.SetString(CS_GlobalConst.__USERNAMEPREFSKEY__, UserName.text.ToLower());
                    ObscuredPrefs.SetString(CS_GlobalConst.__USERPASSPREFSKEY__, Password.text);
                    CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName = UserName.text;
                    CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginPassword = Password.text;

                    // The second argument is true only when the user wasn't cloud-authenticated at
                    // the moment OpenLogin ran.
                    _Action.Invoke(true, !AuthorisedOnEntry, UserName.text);
                    Close();

                }
                else
                {
                    // Close isn't called here, so the user can correct the fields and press Login
                    // again.
                    CS_DebugModule.Warning(_ReturnMessage);
                    CS_DialogModule.DialogController.DisplayInformationBox(_ReturnMessage);
                }
            });
        }

        IEnumerator CancelAndClose(UnityAction<bool, bool, string> _Action)
        {
            if (!AuthorisedOnEntry)
            {
                // Blank these values if not authorised as sometimes this can cause a login loop issue if someone cancels creating a character.
                CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName = "";
                CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginPassword = "";
            }

            // When AuthorisedOnEntry was false the username was just blanked, so this branch runs
            // only for a user who was authenticated on entry, is still authenticated and has a
            // saved username.
            if (CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated && 
                !string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName))
            {
                CS_PlayFabModule.PlayFabModuleInstance.ResetService();
                
                // The wait ends when the cloud server becomes accessible or 2 seconds of real time
                // pass, whichever comes first. realtimeSinceStartup ignores Time.timeScale.
                // Example: starting at 10.0, the wait ends at 12.0 at the latest.
                float waitTime = Time.realtimeSinceStartup + 2.0f;
                yield return new WaitWhile(() => !CS_GlobalNetworking.GlobalNetworkingInstance.IsCloudServerAccessible && Time.realtimeSinceStartup < waitTime);
                
                CS_PlayFabModule.PlayFabModuleInstance.TemporarilyLogout();
            }
            else
                yield return null;

            _Action.Invoke(false, false, "");
            Close();
        }
        
        bool ValidateInputFields()
        {
            if (string.IsNullOrEmpty(UserName.text) || string.IsNullOrEmpty(Password.text))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Username and Password Cannot be Blank.");
                return false;
            }
            
            // The pattern isn't anchored, so it passes if six or more letters or digits appear in
            // a row anywhere. "ab-cdefgh" passes on "cdefgh", while "abc12" fails.
            if (!System.Text.RegularExpressions.Regex.Match(UserName.text, @"[a-zA-Z0-9]{6,}").Success)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Username doesn't appear to be in the correct format.  Use AlphaNumeric (Upper and Lowercase).");
                return false;
            }

            // Only the length is checked here, with no rule on which characters are used.
            if (Password.text.Length < 6)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Password cannot be less than 6 characters.");
                return false;
            }
            
            return true;
        }
    }
}
