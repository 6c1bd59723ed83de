/*
 * Runs the bundle manager screen. Start calls SetGlobalTimerActive(false, true), requests a
 * FadeOut transition, updates the Discord presence, hides both panels, starts LoadSettingsAndUndo
 * and then wires the buttons. LoadSettingsAndUndo waits for global data to finish loading, unloads
 * all loaded bundles, fills the installed and available tables and then shows one panel. The
 * filter buttons go through ChangeFilter, which passes a fixed code string to one of the two
 * tables. Escape leaves for the system options scene, unless the help screen is open, in which
 * case it only closes help.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace SellaTro
{
	public class CS_BundleManagerController : MonoBehaviour
    {
        /// <summary>
        /// Wired to SelectBackToMainMenu, which Escape in Update also calls when the help screen is
        /// closed.
        /// </summary>
        [SerializeField] Button BackToMainMenuButton = null;

        [Header("Buttons & Panels")]
        [SerializeField] Button InstalledButton = null;
        [SerializeField] Button AvailableButton = null;
        [SerializeField] Button ReindexBundlesButton = null;

        /// <summary>
        /// After SwitchView(1) or SwitchView(2), exactly one of these two panels is active; any
        /// other view number hides both.
        /// </summary>
        [SerializeField] GameObject InstalledPanel = null;
        [SerializeField] GameObject AvailablePanel = null;

        [Header("Installed Bundles Controls")]
        [SerializeField] CS_BundleManagerInstalledBundleTable InstalledBundlesTable = null;

        [Header("Available Bundles Controls")]
        [SerializeField] CS_BundleManagerAvailableBundleTable AvailableBundlesTable = null;

        [Header("Installed Filter Controls")]
        [SerializeField] Button FilterInstalledAll = null;
        [SerializeField] Button FilterInstalledGameSets = null;
        [SerializeField] Button FilterInstalledThemes = null;
        [SerializeField] Button FilterInstalledMoods = null;
        [SerializeField] Button FilterInstalledCampaigns = null;
        [SerializeField] Button FilterInstalledLivingTableContent = null;
        [SerializeField] Button FilterInstalledSpectatorContent = null;
        [SerializeField] Button FilterInstalledTools = null;

        [Header("Available Filter Controls")]
        [SerializeField] Button FilterAvailableAll = null;
        [SerializeField] Button FilterAvailableGameSets = null;
        [SerializeField] Button FilterAvailableThemes = null;
        [SerializeField] Button FilterAvailableMoods = null;
        [SerializeField] Button FilterAvailableCampaigns = null;
        [SerializeField] Button FilterAvailableLivingTableContent = null;
        [SerializeField] Button FilterAvailableSpectatorContent = null;
        [SerializeField] Button FilterAvailableTools = null;

        private void Start()
        {
            CS_GlobalTimers.GlobalTimersInstance.SetGlobalTimerActive(false, true);
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);

            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Checking Bundle Content", "Feeling Inquisitive", "ugm", "The UGM", "ugm", "The UGM");

            // Both panels stay hidden until LoadSettingsAndUndo has filled the tables and picked
            // one, so a table is never shown before it is displayed.
            SwitchView(0);
            // StartCoroutine runs the coroutine up to its first yield inside this call, and it
            // finishes on later frames, so the buttons wired below already work while bundles are
            // still loading.
            StartCoroutine(LoadSettingsAndUndo());

            // Add methods to button
            BackToMainMenuButton.onClick.AddListener(delegate { SelectBackToMainMenu(); });

            InstalledButton.onClick.AddListener(delegate { SwitchView(1); });
            AvailableButton.onClick.AddListener(delegate { SwitchView(2); });
            // Each click starts a new ReindexBundles coroutine.
            ReindexBundlesButton.onClick.AddListener(delegate { StartCoroutine(ReindexBundles()); });

            FilterInstalledAll.onClick.AddListener(delegate { ChangeFilter(true, ""); });
            FilterInstalledGameSets.onClick.AddListener(delegate { ChangeFilter(true, "UGM_GS"); });
            FilterInstalledThemes.onClick.AddListener(delegate { ChangeFilter(true, "UGM_TP"); });
            FilterInstalledMoods.onClick.AddListener(delegate { ChangeFilter(true, "UGM_MP"); });
            FilterInstalledCampaigns.onClick.AddListener(delegate { ChangeFilter(true, "UGM_CP"); });
            FilterInstalledLivingTableContent.onClick.AddListener(delegate { ChangeFilter(true, "UGM_LT"); });
            FilterInstalledSpectatorContent.onClick.AddListener(delegate { ChangeFilter(true, "UGM_SC"); });
            FilterInstalledTools.onClick.AddListener(delegate { ChangeFilter(true, "UGM_TK"); });

            FilterAvailableAll.onClick.AddListener(delegate { ChangeFilter(false, ""); });
            FilterAvailableGameSets.onClick.AddListener(delegate { ChangeFilter(false, "UGM_GS"); });
            FilterAvailableThemes.onClick.AddListener(delegate { ChangeFilter(false, "UGM_TP"); });
            FilterAvailableMoods.onClick.AddListener(delegate { ChangeFilter(false, "UGM_MP"); });
            FilterAvailableCampaigns.onClick.AddListener(delegate { ChangeFilter(false, "UGM_CP"); });
            FilterAvailableLivingTableContent.onClick.AddListener(delegate { ChangeFilter(false, "UGM_LT"); });
            FilterAvailableSpectatorContent.onClick.AddListener(delegate { ChangeFilter(false, "UGM_SC"); });
            FilterAvailableTools.onClick.AddListener(delegate { ChangeFilter(false, "UGM_TK"); });

            // Unauthenticated users still get the full screen with every button wired; the dialog
            // only adds a Register button that loads the SC__Settings scene.
            if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated)
            {
                ModalPanelDetails _ModalPanelDetails = null;
                _ModalPanelDetails = new ModalPanelDetails("", "<b><color=yellow>Not Registered</color></b><br>You must be registered in order to access The UGM Bundle Server.");
                _ModalPanelDetails.Button1Details = new EventButtonDetails("Register", delegate { CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__Settings", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true); });
                CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails, true);
            }
        }

        private void Update()
        {
            // Esc To Return
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                SelectBackToMainMenu();
            }
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
            }
        }

        /// <summary>
        /// Leaves with a FadeIn transition to SC__SystemOptions; the back button and Escape both
        /// use it.
        /// </summary>
        public void SelectBackToMainMenu()
        {
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__SystemOptions", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        }

        /// <summary>
        /// Shows a progress box and waits for the shared reindex coroutine; the hide call runs only
        /// after that coroutine completes, so the box stays up for the whole reindex.
        /// </summary>
        IEnumerator ReindexBundles()
        {
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowProgressBox("Reindexing Bundles", "");
            yield return CS_UtilitiesModule.ReindexBundles();
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();
        }

        /// <summary>
        /// _InstalledTable chooses the target table; for example the installed Themes button calls
        /// ChangeFilter(true, "UGM_TP"), and only InstalledBundlesTable.ChangeFilter receives it.
        /// </summary>
        void ChangeFilter(bool _InstalledTable, string _Filter)
        {
            if (_InstalledTable)
            {
                InstalledBundlesTable.ChangeFilter(_Filter);
            }
            else
            {
                AvailableBundlesTable.ChangeFilter(_Filter);
            }
        }

        /// <summary>
        /// The tables are drawn only after global data has stopped loading and every loaded bundle
        /// has been unloaded.
        /// </summary>
        private IEnumerator LoadSettingsAndUndo()
        {
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideProgressBox();

            // Polls once per frame; if DataIsLoading never turns false, the tables are never
            // displayed and both panels stay hidden.
            while (CS_GlobalData.GlobalDataInstance.DataIsLoading)
                yield return null;

            yield return CS_GlobalBundles.GlobalBundlesInstance.UnloadAllLoadedBundles();

            InstalledBundlesTable.DisplayTable();
            AvailableBundlesTable.DisplayTable();

            // One bundle entry or fewer opens the Available panel, otherwise Installed opens: a
            // count of 1 gives SwitchView(2), and a count of 3 gives SwitchView(1).
            if (CS_GlobalData.GlobalDataInstance.BundlesData.BundlesJSON.BundleData.Count <= 1)
            {
                SwitchView(2);
            }
            else
            {
                SwitchView(1);
            }

            yield return null;
        }

        /// <summary>
        /// 1 shows Installed and 2 shows Available; the 0 passed from Start, or any other value,
        /// hides both panels.
        /// </summary>
        void SwitchView(int _View)
        {
            switch (_View)
            {
                case 1:
                    InstalledPanel.SetActive(true);
                    AvailablePanel.SetActive(false);
                    break;
                case 2:
                    InstalledPanel.SetActive(false);
                    AvailablePanel.SetActive(true);
                    break;
                default:
                    InstalledPanel.SetActive(false);
                    AvailablePanel.SetActive(false);
                    break;
            }
        }
    }
}
