/*
 * Drives the system options screen, a hub of buttons that each either load another scene through
 * the shared scene loader or show an information box. Start turns off the global timers, fades out
 * any loading overlay, resets the game mode to None and then wires every button once. Update
 * watches Escape: it closes the help screen when that is open and otherwise returns to the main
 * menu. Two buttons check a condition before loading: the bundle manager needs internet and server
 * access, and device sync needs networking enabled in settings.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_SystemOptionsController : MonoBehaviour
    {
        #region Variable Declarations
        [SerializeField] private Button BackToMainMenuButton = null;

        [SerializeField] private Button MainSettingsButton = null;
        [SerializeField] private Button BundleManagerButton = null;
        [SerializeField] private Button DeviceSyncButton = null;
        [SerializeField] private Button BackupRestoreButton = null;
        [SerializeField] private Button ImportExportButton = null;
        [SerializeField] private Button ThemeManagerButton = null;
        #endregion

        #region System Starting
        void Start()
        {
            // Turn OFF the Global timers
            CS_GlobalTimers.GlobalTimersInstance.SetGlobalTimerActive(false);

            // Make sure the loading panel is inactive.  Watch out you canvase layers!!!
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);

            // Discord status update
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Changing crucial stuff", "In System");

            // Reset the Game Mode to None - That way if we return to here it will be with the same Scroller from the right DS Game Mode
            CS_GlobalControllers.GameMode = CS_GlobalCollections.ENUM_GameMode.None;

            // Setup the Click Events
            BackToMainMenuButton.onClick.AddListener(() => { SelectBackToMainMenu(); });
            MainSettingsButton.onClick.AddListener(() => { CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__Settings", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast); });
            BundleManagerButton.onClick.AddListener(() => {
                // Both the internet check and the server check must pass; if either fails an
                // information box is shown and no scene is loaded.
                if (!CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet || !CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer)
                    CS_DialogModule.DialogController.DisplayInformationBox("NO INTERNET<br>You must have an internet connection to use the Bundle Manager.");
                else CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__BundleManager", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            });
            DeviceSyncButton.onClick.AddListener(() => {
                // The game mode is set to DeviceSync before the check, so it stays set even when
                // the networking message is shown instead of the scene loading.
                CS_GlobalControllers.GameMode = CS_GlobalCollections.ENUM_GameMode.DeviceSync;
                // A value of zero or below in either setting counts as networking disabled, so
                // AllowedConnections 2 with ConnectionMethod 0 still shows the message.
                if (CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.AllowedConnections <= 0 || CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ConnectionMethod <= 0)
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("NETWORKING NOT ENABLED\nIn order to use the syncing functions you must enable networking in your UGM Settings.");
                }
                else CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__NetworkMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            });
            BackupRestoreButton.onClick.AddListener(() => { CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__BackupRestore", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast); } );
            // This button and the theme manager button only show a message and load nothing.
            ImportExportButton.onClick.AddListener(() => {
                CS_DialogModule.DialogController.DisplayInformationBox("FEATURE NOT YET AVAILABLE\nComming soon to a UGM App near you.");
            });
            ThemeManagerButton.onClick.AddListener(() => {
                CS_DialogModule.DialogController.DisplayInformationBox("FEATURE NOT YET AVAILABLE\nComming soon to a UGM App near you.");
            });
        }
        #endregion

        #region Button Actions
        void Update()
        {
            // Escape Key
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                SelectBackToMainMenu();
            }
            // Close the Help if open
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
            }
        }

        /// <summary>
        /// Public, so code outside this class can also send the user back to the main menu.
        /// </summary>
        public void SelectBackToMainMenu()
        {
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__MainMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
        }
        #endregion
    }
}
