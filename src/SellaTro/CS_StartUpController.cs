using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Welcome screen flow: Start kicks off the loading coroutine, which flips bIsReadyToContinue
    /// once data has loaded and the minimum wait has passed; Update then blinks the prompt and
    /// waits for any key.
    /// </summary>
    public class CS_StartUpController : MonoBehaviour
    {
        /// <summary>
        /// This module provides the startup/welcome/languages scene functionality.  If the user launches into a game they get it without the startup and this scene
        /// does nothing.
        /// </summary>
        #region Variable Declarations
        [SerializeField] private CanvasGroup OverallCanvas = null;

        [SerializeField] private CS_TMPThemeable LoadingAndUpgradeMessage = null;
        [SerializeField] private CanvasGroup LoadingAndUpgradeCanvas = null;
        [SerializeField] private CS_TMPThemeable SecondaryUpgradeMessage = null;

        [SerializeField] private CS_TMPThemeable PressAKey = null;

        [SerializeField] private CS_TMPThemeable VersionMessage = null;

        [SerializeField] private GameObject GlobalControllersPrefab = null;
        [SerializeField] private GameObject GlobalCanvasPrefab = null;

        [SerializeField] private Button ForceBackupButton = null;

        [SerializeField] private CS_ThemeMusicModule AboutMusic = null;
        
        // Hardcoded (non editable Variables)
        private float WaitTime = 8f;
        /// <summary>
        /// Gates the any-key branch in Update; it is only set true at the end of DisplayPressAKey
        /// and is cleared again as soon as a key starts a scene change, so a second key press
        /// cannot start another transition.
        /// </summary>
        private bool bIsReadyToContinue = false;
        private float BlinkSpeed = 0.5f;
        private float BlinkTimer;
        /// <summary>
        /// Counts down from WaitTime every frame; the coroutine will not show the prompt until it
        /// reaches zero, so the splash stays up at least 8 seconds even when data loads instantly.
        /// </summary>
        private float WaitTimeLeft;
        #endregion

        #region System Starting
        void Awake()
        {
            // Add the Global Controllers.  They will add the Global Canvas as required.
            if (FindObjectOfType<CS_GlobalCanvas>() == null) Instantiate(GlobalCanvasPrefab);
            // Both singletons survive scene loads, so they are only instantiated when not already
            // present; otherwise returning to this scene would create duplicates.
            if (FindObjectOfType<CS_GlobalControllers>() == null) Instantiate(GlobalControllersPrefab);
        }

        void Start()
        {
            // Turn off the Global timers (user will not be online here, they only go online after logging in successfully as a user)
            CS_GlobalTimers.GlobalTimersInstance.SetGlobalTimerActive(false);

            // Make sure the loading panel is inactive.  Watch out you canvase layers!!!
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);

            // Version Message for Under the UGM Logo
            VersionMessage.SetText("The \"Black Pudding\" Edition");

            // Setup the Splash Screen and Blinking PressAKey
            bIsReadyToContinue = false;
            // Starting the blink timer at BlinkSpeed means the first toggle of the prompt happens
            // half a second after it first appears.
            BlinkTimer = BlinkSpeed;
            WaitTimeLeft = WaitTime;

            // Setup the Music so that it continues Thru to the System Pages - FreeGM If they have no DB to backup they get this kept for backgroud MainMenu!
            AboutMusic.enabled = true;
            // False here lets the music be destroyed with the scene by default; each exit path
            // sets it true just before leaving so the theme carries on into the next scene.
            AboutMusic.IgnoreDestroy = false;

            // Discord status update
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("UGM Epic Music Theme", "Listening", "ugm");

            // Force Backup
            ForceBackupButton.onClick.AddListener(() => { _GoStraightToBackup(); });
            // The backup button is only offered while loading; the coroutine hides it once the
            // prompt appears, though the U key still reaches the same path afterwards.
            ForceBackupButton.gameObject.SetActive(true);

            // Setup the Press a Key
            PressAKey.SetText("...PRESS A KEY TO START...");

            // Start the Press a Key
            StartCoroutine(DisplayPressAKey());
        }
        #endregion

        #region Mechanics
        /// <summary>
        /// The U key is checked first and works even before loading finishes; any other key only
        /// counts once bIsReadyToContinue is true.
        /// </summary>
        void Update()
        {
            // Wait time (Allows the user to see the welcome screens for a while)
            if (WaitTimeLeft > 0f) WaitTimeLeft -= Time.deltaTime;

            //+ Keyboard Actions
            if (Input.GetKeyDown(KeyCode.U))
            {
                _GoStraightToBackup();
            }
            //. Any Key is for continue and start UGM
            else if (bIsReadyToContinue && Input.anyKeyDown)
            {
                // UGM App is starting now, let the music continue
                AboutMusic.IgnoreDestroy = true;

                // Hiding the prompt and clearing the flag first stops the blink branch from
                // turning the prompt back on and stops repeat key presses during the two second
                // fade.
                PressAKey.gameObject.SetActive(false);
                CS_GlobalCanvas.GlobalCanvasInstance.CopyrightModule.DisplayCopyright(false);
                bIsReadyToContinue = false;

                // Free users get the Register/Login or Free Forever message, subscribers go straight thru
                if (CS_Globals.SubMode <= CS_GlobalConst.___SUBMODE_FREE__)
                {
                    ModalPanelDetails ModalInfo = null;
                    // Users not signed into the cloud are sent to settings to register or log in;
                    // signed in free users go on to the main menu.
                    if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated)
                    {
                        ModalInfo = new ModalPanelDetails("Free Version",
                            "<size=20>If you love The Ultimate Games Master please consider subscribing to our service.  We have priced it very affordable and every cent/penny goes towards future UGM development and loads of new content!  Don't miss out and become a subscriber today.<br><br>If you are already an awesome subscriber please log into your account.<br><br><b><u>The Ultimate Games Master Development Team</u></b><br><br><b><color=yellow>Please register to become a \"Free\" user.</color></b></size>");
                        ModalInfo.Button1Details = new EventButtonDetails("Register/Login",
                            delegate
                            {
                                // The canvas fades over 2 seconds and the next scene is only
                                // requested when the fade completes, while the audio fade of 5
                                // seconds starts at once and overlaps it.
                                LeanTween.alphaCanvas(OverallCanvas, 0f, 2f).setEase(LeanTweenType.easeInOutCubic)
                                    .setOnComplete(
                                                () =>
                                                {
                                                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__Settings", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Normal);
                                                }
                                    );

                                CS_GlobalAudio.GlobalAudioInstance.StopAudioWithFadeout(5, true);
                            }
                        );
                    }
                    else
                    {
                        // Show Free Forever Subscription Message
                        ModalInfo = new ModalPanelDetails("Free Forever Version (Registered)",
                            "<size=20>Thank you for registering, but you currently do not have an active subscription.  If you have only just subscribed it might still be being processed, if this is incorrect please contact support.\n\nIf you love The Ultimate Games Master please consider subscribing to our service.  We have priced it very affordable and every cent/penny goes towards future UGM development and loads of new content!  Don't miss out and become a subscriber today.\n\n<b><u>The Ultimate Games Master Development Team</u></b></size>");
                        ModalInfo.Button1Details = new EventButtonDetails("Free Forever Version",
                            delegate
                            {
                                LeanTween.alphaCanvas(OverallCanvas, 0f, 2f).setEase(LeanTweenType.easeInOutCubic)
                                    .setOnComplete(
                                                () =>
                                                {
                                                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__MainMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Normal);
                                                }
                                    );

                                CS_GlobalAudio.GlobalAudioInstance.StopAudioWithFadeout(5, true);
                            }
                        );
                    }

                    // Both branches assign ModalInfo, so it is never null here.
                    CS_DialogModule.DialogController.AskQuestionScroller(ModalInfo, true);
                }
                else
                {
                    LeanTween.alphaCanvas(OverallCanvas, 0f, 2f).setEase(LeanTweenType.easeInOutCubic)
                        .setOnComplete(
                                    () =>
                                    {
                                        CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__MainMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Normal);
                                    }
                        );

                    CS_GlobalAudio.GlobalAudioInstance.StopAudioWithFadeout(5, true);
                }
            }
            // Display the PressAKey Blink
            else if (bIsReadyToContinue)
            {
                BlinkTimer -= Time.deltaTime;
                // Toggles the prompt's active state every BlinkSpeed seconds, giving a one second
                // on/off cycle at 0.5.
                if (BlinkTimer <= 0f)
                {
                    PressAKey.gameObject.SetActive(!PressAKey.gameObject.activeSelf);
                    BlinkTimer = BlinkSpeed;
                }
            }
        }

        /// <summary>
        /// Shared by the U key and the backup button, and usable before data has finished loading.
        /// </summary>
        private void _GoStraightToBackup()
        {
            // Music should continue, we are going to either Help With a Backup or Confirm nothing to backup
            AboutMusic.IgnoreDestroy = true;

            PressAKey.gameObject.SetActive(false);
            CS_GlobalCanvas.GlobalCanvasInstance.CopyrightModule.DisplayCopyright(false);
            bIsReadyToContinue = false;

            LeanTween.alphaCanvas(OverallCanvas, 0f, 2f).setEase(LeanTweenType.easeInOutCubic)
                .setOnComplete(
                            () =>
                            {
                                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__BackupRestore", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
                            }
                );

            // Tells the backup scene to open on its restore/reset screen; it is set at once,
            // before the fade completes and the scene loads.
            CS_GlobalData.GlobalDataInstance.ForceRestoreResetScreen = true;
            CS_GlobalAudio.GlobalAudioInstance.StopAudioWithFadeout(5, true);
        }
        #endregion

        #region Loading and Other Data
        /// <summary>
        /// Runs once from Start, and the order of its steps matters: show the loading canvas, load
        /// data if needed, wait out any load still running, then wait out the minimum time before
        /// enabling the prompt.
        /// </summary>
        private IEnumerator DisplayPressAKey()
        {
            // Clear the upgrade messages
            LoadingAndUpgradeMessage.ClearText();
            SecondaryUpgradeMessage.ClearText();

            // Setup the Loading Canvas and Message
            LoadingAndUpgradeCanvas.alpha = 0f;
            LoadingAndUpgradeMessage.gameObject.SetActive(true);
            // The loading canvas fades in after a 1 second delay, so it never shows at all on
            // quick loads.
            LeanTween.alphaCanvas(LoadingAndUpgradeCanvas, 1f, 2f).setDelay(1f).setEaseInOutCubic();
            CS_GlobalCanvas.GlobalCanvasInstance.CopyrightModule.DisplayCopyright(true, 5f);

            // Load the GlobalData if not loaded ***
            if (!CS_GlobalData.GlobalDataInstance.GlobalDataLoaded)
            {
                // Loading is only started when the data is not already loaded, as happens when
                // returning to this scene from elsewhere.
                yield return CS_GlobalData.GlobalDataInstance.LoadStartUpData(LoadingAndUpgradeMessage, SecondaryUpgradeMessage);
            }

            // Random Start Up Message under the Version
            StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetRandomStartUpMessage(
                adjString =>
                {
                    // Appends a random line under the version text only when one comes back; an
                    // empty or null result leaves the version text unchanged.
                    if (!String.IsNullOrEmpty(adjString)) VersionMessage.SetText(VersionMessage.text + "<size=14><br>" + adjString + "</size>");
                }
            ));

            // If the Global Data is still loading update, otherwise go ahead to the PressAKey
            while (CS_GlobalData.GlobalDataInstance.DataIsLoading) yield return null;

            // Turn off the loading canvas
            LeanTween.alphaCanvas(LoadingAndUpgradeCanvas, 0f, 0.5f).setOnComplete(() => { LoadingAndUpgradeMessage.gameObject.SetActive(false); });

            // Wait for the full wait time if not already expired
            while (WaitTimeLeft > 0f) yield return null;

            // Progress to the PressAKey and be ready to continue
            PressAKey.gameObject.SetActive(true);
            ForceBackupButton.gameObject.SetActive(false);
            // From this point Update accepts any key to continue.
            bIsReadyToContinue = true;
        }
        #endregion
    }
}
