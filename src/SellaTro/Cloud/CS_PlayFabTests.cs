/*
 * Wires a set of UI buttons to the account and content calls of CS_PlayFabModule and reports each
 * outcome through CS_DialogModule dialogs. Start attaches one listener per button. Register and
 * account recovery call methods on the module's shared instance directly. The other five run as
 * coroutines that yield a wait object built with a result callback. Every callback gets a success
 * flag and a message, and the server and bundle callbacks also receive lists they ignore.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Collections;

namespace SellaTro.Cloud
{
    public class CS_PlayFabTests : MonoBehaviour
    {
        [SerializeField] private Button TestRegisterButton                  = null;
        [SerializeField] private Button TestAuthenticateButton              = null;
        [SerializeField] private Button TestAccountRecoveryButton           = null;
        [SerializeField] private Button TestGetGMDetailsButton              = null;
        [SerializeField] private Button TestGetLevelButton                  = null;
        [SerializeField] private Button TestGetRemoteServersButton          = null;
        [SerializeField] private Button TestGetBundlesButton                = null;        

        /// <summary>
        /// Every button field must be assigned in the Inspector, because a null field makes its
        /// AddListener call throw and stops the remaining listeners from being attached.
        /// </summary>
        void Start()
        {
            // Register and recovery are plain method calls, while the rest are wrapped in
            // StartCoroutine because they yield wait objects.
            TestRegisterButton.onClick.AddListener(() => TestRegister());
            TestAuthenticateButton.onClick.AddListener(() => StartCoroutine(TestAuthenticate()));
            TestAccountRecoveryButton.onClick.AddListener(() => TestAccountRecovery());
            TestGetLevelButton.onClick.AddListener(() => StartCoroutine(TestGetLevel()));            
            TestGetGMDetailsButton.onClick.AddListener(() => StartCoroutine(TestGetGMDetails()));
            TestGetRemoteServersButton.onClick.AddListener(() => StartCoroutine(TestGetRemoteServers()));
            TestGetBundlesButton.onClick.AddListener(() => StartCoroutine(TestGetBundles()));

            // Shows a ready box once listeners are attached, passing 0.00f as the second argument.
            CS_DialogModule.DialogController.DisplayInformationBox( "READY TO GO", 0.00f );           
        }

        /// <summary>
        /// Registers a fixed user name, email and password, then shows the returned message in a
        /// Success or Failure scroller.
        /// </summary>
        void TestRegister()
        {
            CS_PlayFabModule.PlayFabModuleInstance.RegisterUser("TestUser", "test.user@mail.example",  "YOUR_TEST_PASSWORD", 

                (bool _Success, string _Message) =>
                {
                    if ( _Success == true ) CS_DialogModule.DialogController.DisplayInformationScroller( "Success", _Message );
                    else CS_DialogModule.DialogController.DisplayInformationScroller( "Failure", _Message );
                }
            );
        }

        /// <summary>
        /// Unity suspends this coroutine on the yielded wait object, and the callback is what
        /// reports the login outcome with the fixed credentials.
        /// </summary>
        IEnumerator TestAuthenticate()
        {
            yield return new CS_PlayFabModule.WaitForAuthentication("TestUser", "YOUR_TEST_PASSWORD",

                (bool _Success, string _Message) =>
                {
                    if ( _Success == true ) CS_DialogModule.DialogController.DisplayInformationScroller( "Success", _Message );
                    else CS_DialogModule.DialogController.DisplayInformationScroller( "Failure", _Message );
                }
            );            
        }

        /// <summary>
        /// On success the message is shown in an information box after "Sent to" and a line break
        /// tag, not in a scroller like the other results.
        /// </summary>
        void TestAccountRecovery()
        {
            CS_PlayFabModule.PlayFabModuleInstance.SendAccountRecoveryEmail(true, "recovery.user@mail.example",     

                (bool _Success, string _Message) =>
                {
                    if ( _Success == true ) CS_DialogModule.DialogController.DisplayInformationBox( "Sent to<br>" + _Message );
                    else CS_DialogModule.DialogController.DisplayInformationScroller( "Failure", _Message );                    
                }
            );
        }

        /// <summary>
        /// Fetches the level through the module's wait object, and only the message text is shown.
        /// </summary>
        IEnumerator TestGetLevel()
        {
            yield return new CS_PlayFabModule.WaitForGetLevel( 

                (bool _Success, string _Message) =>
                {
                    if ( _Success == true ) CS_DialogModule.DialogController.DisplayInformationScroller( "Success", _Message );
                    else CS_DialogModule.DialogController.DisplayInformationScroller( "Failure", _Message );   
                }
            );
        }

        /// <summary>
        /// Same pattern as TestGetLevel, but the wait object fetches the GM details.
        /// </summary>
        IEnumerator TestGetGMDetails()
        {
            yield return new CS_PlayFabModule.WaitForGetGMDetails( 

                (bool _Success, string _Message) =>
                {
                    if ( _Success == true ) CS_DialogModule.DialogController.DisplayInformationScroller( "Success", _Message );
                    else CS_DialogModule.DialogController.DisplayInformationScroller( "Failure", _Message );                    
                }                
            );
        }

        /// <summary>
        /// The flag passed first is forwarded unchanged, and the server list in the callback is not
        /// displayed.
        /// </summary>
        IEnumerator TestGetRemoteServers()
        {
            yield return new CS_PlayFabModule.WaitForGetRemoteServers( true, 

                (bool _Success, string _Message, List<CS_PlayFabModule.RemoteServerItem> _Servers) =>
                {
                    if ( _Success == true ) CS_DialogModule.DialogController.DisplayInformationScroller( "Success", _Message );
                    else CS_DialogModule.DialogController.DisplayInformationScroller( "Failure", _Message );      
                }
            );
        }

        /// <summary>
        /// The bundle list delivered to the callback is not used, and only the success flag and
        /// message reach the dialog.
        /// </summary>
        IEnumerator TestGetBundles()
        {
            yield return new CS_PlayFabModule.WaitForGetBundles( 

                (bool _Success, string _Message, List<CS_PlayFabModule.BundleItem> _Bundles) =>
                {
                    if ( _Success == true ) CS_DialogModule.DialogController.DisplayInformationScroller( "Success", _Message );
                    else CS_DialogModule.DialogController.DisplayInformationScroller( "Failure", _Message );      
                }
            );
        }        
    }
}
