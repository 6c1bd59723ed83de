/*
 * Runs the main menu scene. On the first entry, Start loads the start-up data behind a fading
 * message panel; on later entries it skips the load. Either way it then waits for any data load to
 * finish and for asset bundles to unload. Next it shows the buttons allowed by the subscription
 * mode, wires them to handlers, resets the game mode and game states, and runs a chain of start-up
 * prompts. Each handler either opens a modal dialog or sets the global game mode and then loads
 * another scene through the scene loader. Update maps Escape to closing the help screen or
 * quitting.
 */
namespace SellaTro {

#region Using Modules Used
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
#endregion Using Modules Used

public class CS_MainMenuController: MonoBehaviour
{
    #region Local References
    /// <summary>
    /// Button and message references are assigned in the scene. The Subscribe and Games Master
    /// buttons are only activated and given listeners when the subscription mode allows them.
    /// </summary>
    [SerializeField] Button RebootButton = null;
    [SerializeField] Button QuitButton = null;
    [SerializeField] Button SystemOptionsButton = null;
    [SerializeField] Button PlayerMenuButton = null;
    [SerializeField] Button SpectatorMenuButton = null;
    [SerializeField] Button GamesMasterMenuButton = null;
    [SerializeField] Button SubscribeMenuButton = null;
    [SerializeField] Button ComingSoonAndUpgradeButton = null;
    [SerializeField] CS_TMPThemeable LoadingAndUpgradeMessage = null;
    [SerializeField] CanvasGroup LoadingAndUpgradeCanvas = null;
    [SerializeField] CS_TMPThemeable SecondaryUpgradeMessage = null;



    #endregion Local References

    #region Start()
    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine. Each yield hands control back to the frame
    /// loop, so the listeners and prompts further down are only set up after loading has finished.
    /// </summary>
    private IEnumerator Start() {
        CS_GlobalTimers.GlobalTimersInstance.SetGlobalTimerActive(false, true);
        // GlobalDataLoaded is false only before the start-up data has loaded. On later returns to
        // this scene the else branch just hides the panel.
        if (!CS_GlobalData.GlobalDataInstance.GlobalDataLoaded) {

            SellaTro.CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowBusyRotator("Developer Start-Up", false);

            LoadingAndUpgradeMessage.ClearText();
            SecondaryUpgradeMessage.ClearText();
            // Alpha is zeroed before the panel is activated, so the 2 second ease-in fade starts
            // from invisible instead of flashing the panel at full opacity.
            LoadingAndUpgradeCanvas.alpha = 0.0f;
            LoadingAndUpgradeMessage.gameObject.SetActive(true);
            LeanTween.alphaCanvas(LoadingAndUpgradeCanvas, 1.0f, 2.0f).setEaseInOutCubic();
            // Start resumes only when LoadStartUpData completes. The two message components are
            // handed over so the loader can write its progress text into them.
            yield return CS_GlobalData.GlobalDataInstance.LoadStartUpData(LoadingAndUpgradeMessage, SecondaryUpgradeMessage);

            // The fade-out is not awaited. Start carries on at once, and the panel is deactivated
            // and the busy rotator hidden only when the 0.5 second tween finishes.
            LeanTween.alphaCanvas(LoadingAndUpgradeCanvas, 0.0f, 0.5f).setOnComplete(() => {
                LoadingAndUpgradeMessage.gameObject.SetActive(false);
                SellaTro.CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideBusyRotator();
            });
        }
        else {
            LoadingAndUpgradeMessage.gameObject.SetActive(false);
        }

        // Polls once per frame while DataIsLoading is set. This also covers the branch that
        // skipped LoadStartUpData, in case a load begun elsewhere is still running.
        while (CS_GlobalData.GlobalDataInstance.DataIsLoading) { yield return null; }
        // Bundle unloading is awaited before any button becomes clickable.
        yield return CS_GlobalBundles.GlobalBundlesInstance.UnloadAllLoadedBundles();

        // Free mode shows Subscribe, and modes at or above the GM constant show Games Master. A
        // mode between the two shows neither, so those buttons keep whatever state the scene gave
        // them.
        if (CS_Globals.SubMode == CS_GlobalConst.___SUBMODE_FREE__) {
            SubscribeMenuButton.gameObject.SetActive(true);
            SubscribeMenuButton.onClick.AddListener(() => { WhySubscribeMenu(); });
        }
        else if (CS_Globals.SubMode >= CS_GlobalConst.___SUBMODE_GM__) {
            GamesMasterMenuButton.gameObject.SetActive(true);
            GamesMasterMenuButton.onClick.AddListener(() => { SelectGamesMasterMenu(); });
        }
        // Unlike the handlers below, this call passes an empty scene name and the FadeOut type.
        SellaTro.CS_SceneLoader.SceneLoaderInstance.LoadScene("", SellaTro.CS_SceneLoader.LoaderType.FadeOut,
            SellaTro.CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        CS_DiscordController.DiscordControllerInstance.UpdatePresence("Going on adventure", "Roleplaying", "ugm", "The UGM", "ugm", "The UGM");
        // Clears every game state, so nothing from a previous session in another mode is still set
        // when the user picks a new one.
        CS_GlobalData.GlobalDataInstance.GameStatesData.ResetGameStates(CS_GlobalCollections.ENUM_ResetGameStateMode.All);
        QuitButton.onClick.AddListener(() => { QuitTheApp(); });
        RebootButton.onClick.AddListener(() => { SelectReboot(); });
        SystemOptionsButton.onClick.AddListener(() => { SelectSystemOptionsMenu(); });
        PlayerMenuButton.onClick.AddListener(() => { SelectPlayerMenu(); });
        SpectatorMenuButton.onClick.AddListener(() => { SelectSpectatorMenu(); });
        ComingSoonAndUpgradeButton.onClick.AddListener(() => { ComingSoonAndUpgradeScreen(); });

        // Game mode goes back to None here. Each menu handler sets its own mode before loading the
        // network menu, in that same order.
        CS_GlobalControllers.GameMode = CS_GlobalCollections.ENUM_GameMode.None;
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle = null;

        // The prompts run last, once all listeners are attached.
        DisplayPromptChecks();
    }
    #endregion Start()

    #region Update()
    void Update() {
        // Escape quits at once, without the confirmation dialog that QuitTheApp shows, unless the
        // help screen is open. In that case Escape only closes help.
        if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen) Application.Quit();
        else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen) CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
    }
    #endregion Update()

    #region Button Listener Functions.
    private void QuitTheApp() {
        // The "No Thanks" action is empty, so choosing it just dismisses the dialog.
        ModalPanelDetails details = new ModalPanelDetails("", "Close The Ultimate Games Master?");
        details.Button1Details = new EventButtonDetails("Yes Please", () => { Application.Quit(); });
        details.Button2Details = new EventButtonDetails("No Thanks", () => { });
        CS_DialogModule.DialogController.AskQuestion(details, true);
    }

    private void SelectReboot() {
        ModalPanelDetails details = new ModalPanelDetails("", "Restart The Ultimate Games Master?");
        // Restart goes through CS_ApplicationModule.Reboot only after the user confirms.
        details.Button1Details = new EventButtonDetails("Yes Please", () => { CS_ApplicationModule.Reboot(); });
        details.Button2Details = new EventButtonDetails("No Thanks", () => { });
        CS_DialogModule.DialogController.AskQuestion(details, true);
    }

    private void SelectSystemOptionsMenu() {
        SellaTro.CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__SystemOptions", SellaTro.CS_SceneLoader.LoaderType.FadeIn, SellaTro.CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
    }

    private void SelectPlayerMenu() {
        // The mode is set before the load starts.
        CS_GlobalControllers.GameMode = CS_GlobalCollections.ENUM_GameMode.Player;
        SellaTro.CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__NetworkMenu", SellaTro.CS_SceneLoader.LoaderType.FadeIn, SellaTro.CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
    }

    private void WhySubscribeMenu() {
        // The Subscribe button passes true to this shared dialog, while the coming-soon button
        // below passes false.
        CS_DialogModule.DialogController.SubscribeUpgradeComingSoonDialog(true);
    }

    private void ComingSoonAndUpgradeScreen() {
        CS_DialogModule.DialogController.SubscribeUpgradeComingSoonDialog(false);
    }

    private void SelectSpectatorMenu() {
        // All three choices load the same network menu scene. They differ only in the GameMode set
        // first: Spectator, LivingTable or Streaming.
        ModalPanelDetails details = new ModalPanelDetails("", "<style=gmbold>Spectator Mode</style><br>Please chose a spectator mode.");
        details.Button1Details = new EventButtonDetails("Spectator", () => { 
            CS_GlobalControllers.GameMode = CS_GlobalCollections.ENUM_GameMode.Spectator;
            SellaTro.CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__NetworkMenu", SellaTro.CS_SceneLoader.LoaderType.FadeIn, SellaTro.CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        });
        details.Button2Details = new EventButtonDetails("Living Table", () => { 
            CS_GlobalControllers.GameMode = CS_GlobalCollections.ENUM_GameMode.LivingTable;
            SellaTro.CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__NetworkMenu", SellaTro.CS_SceneLoader.LoaderType.FadeIn, SellaTro.CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        });
        details.Button3Details = new EventButtonDetails("Streaming", () => { 
            CS_GlobalControllers.GameMode = CS_GlobalCollections.ENUM_GameMode.Streaming;
            SellaTro.CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__NetworkMenu", SellaTro.CS_SceneLoader.LoaderType.FadeIn, SellaTro.CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        });
        // This dialog is asked with false as the second argument, while the other dialogs in this
        // class pass true.
        CS_DialogModule.DialogController.AskQuestion(details,false);
    }

    private void SelectGamesMasterMenu() {
            // Reached only through the Games Master button, which is wired only when SubMode is at
            // least the GM constant.
            CS_GlobalControllers.GameMode = CS_GlobalCollections.ENUM_GameMode.GamesMaster;
            SellaTro.CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__NetworkMenu", SellaTro.CS_SceneLoader.LoaderType.FadeIn, SellaTro.CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        }
    #endregion Button Listener Functions.

    #region Game Helper Functions
    /// <summary>
    /// The first three checks form an else-if chain, so one call shows at most one of them, in this
    /// priority: invalid settings, network play prompt, no game sets. The bundle update check is a
    /// separate if, so it can run in the same call.
    /// </summary>
    private void DisplayPromptChecks() {
        if (!CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SettingsAreValid) {
            // The only button leads to the settings scene, so the user cannot decline this prompt.
            ModalPanelDetails details = new ModalPanelDetails("", "First time login detected.<br>Loading the settings and options manager.");
            details.Button1Details = new EventButtonDetails("That's Great", () => {
                SellaTro.CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__Settings",SellaTro.CS_SceneLoader.LoaderType.FadeIn, SellaTro.CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            });
            CS_DialogModule.DialogController.AskQuestion(details, true);
        }
        else if ((CS_Globals.SubMode >= CS_GlobalConst.___SUBMODE_PLAYER__) &&
                (CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.DisplayNetworkPlayPrompt)) {
            ModalPanelDetails details = new ModalPanelDetails("", "Your Network Play is not enabled.<br>Do you want to enable it?");
            details.Button1Details = new EventButtonDetails("NETWORK PLAY", () => {
                // Accepting sets both AllowedConnections and ConnectionMethod to 1 and turns the
                // prompt flag off.
                CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.AllowedConnections = 1;
                CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ConnectionMethod = 1;
                CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.DisplayNetworkPlayPrompt = false;
                // Saving stores the cleared flag, so this prompt does not come back on the next
                // start.
                CS_GlobalData.GlobalDataInstance.SettingsData.SaveJSON();
                // The recursive call moves down the chain. With DisplayNetworkPlayPrompt now
                // false, it goes on to the game sets check.
                DisplayPromptChecks();
            });
            details.Button2Details = new EventButtonDetails("NO THANKS", () => {
                CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.DisplayNetworkPlayPrompt = false;
                CS_GlobalData.GlobalDataInstance.SettingsData.SaveJSON();
                DisplayPromptChecks();
            });
            CS_DialogModule.DialogController.AskQuestion(details, true);
        }
        //See if any dlc files in any DLC subfolder, if not then ask user if they want to run the Bundle Manager.
        else if (!CS_GlobalBundles.GlobalBundlesInstance.DLCModule.HasGameSets()) {
            ModalPanelDetails details = new ModalPanelDetails("", "No GameSets Detected.<br>Do you want to load the Bundle Manager?");
            details.Button1Details = new EventButtonDetails("Yes Please", () => {
                // Connectivity is tested when the user clicks, not when the prompt is built.
                if (CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet &&
                    CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer) {
                    SellaTro.CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__BundleManager", SellaTro.CS_SceneLoader.LoaderType.FadeIn, SellaTro.CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
                }
                else {
                    CS_DialogModule.DialogController.DisplayInformationBox("The bundle manager requires access to the UGM Server to function.\nPlease try again later with an active internet connection.",0);
                }
                
            });
            details.Button2Details = new EventButtonDetails("No Thanks", () => { });
            CS_DialogModule.DialogController.AskQuestion(details, true);
        }

        // Checked bundles for updates.
        if (CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.DisplayBundleUpdatesAvailablePrompt) {
            // The bundle update count is looked up each time this check runs.
            int NumberOfBundleUpdatesAvailable = CS_GlobalBundles.GlobalBundlesInstance.DLCModule.GetNumberOfUpdatesAvailable();
            if (NumberOfBundleUpdatesAvailable > 0) {
                // For example, 3 available updates shows "There are 3 Bundle updates available."
                // with the 3 in large green text.
                ModalPanelDetails details = new ModalPanelDetails("", $"There are <size=32><color=green>{NumberOfBundleUpdatesAvailable}</color></size> Bundle updates available.<br>Do you want to load the Bundle Manager?");
                details.Button1Details = new EventButtonDetails("Yes Please", () => {
                    // The flag is cleared on both answers, so a later call of DisplayPromptChecks
                    // skips this check. Neither handler calls SaveJSON.
                    CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.DisplayBundleUpdatesAvailablePrompt = false;

                    if (CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet &&
                        CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer) {
                        SellaTro.CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__BundleManager", SellaTro.CS_SceneLoader.LoaderType.FadeIn, SellaTro.CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
                    }
                    else {
                        CS_DialogModule.DialogController.DisplayInformationBox("The bundle manager requires access to the UGM Server to function.\nPlease try again later with an active internet connection.",0);
                    }

                });
                details.Button2Details = new EventButtonDetails("No Thanks", () => {
                    CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.DisplayBundleUpdatesAvailablePrompt = false;
                    });
                CS_DialogModule.DialogController.AskQuestion(details, true);
            }
        }
    }
    #endregion Game Helper Functions
}

}
