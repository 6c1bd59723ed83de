/*
 * Runs a three-panel settings screen (graphics, sound and network) with the same start sequence as
 * the bundle manager: timer off, FadeOut transition, Discord presence, all panels hidden, then
 * LoadSettingsAndUndo. That coroutine loads the settings file through SettingsData, copies each
 * SettingsJSON value into its control and then opens the graphics panel. SaveSettings goes the
 * other way: it copies every control back into SettingsJSON, saves it and calls SetAudioSettings.
 * The only button wired to SaveSettings is TestSoundButton. Escape and the back button leave
 * through ReloadPreviousLevel unless help is open.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
	public class CS_ImportExportController : MonoBehaviour
    {
        /// <summary>
        /// Wired to SelectBackToMainMenu, which Escape also calls when help is closed.
        /// </summary>
        [SerializeField] Button BackToMainMenuButton = null;

        [Header("Settings Section Buttons & Panels")]
        [SerializeField] Button GraphicsButton = null;
        [SerializeField] Button SoundButton = null;
        [SerializeField] Button NetworkButton = null;

        /// <summary>
        /// SwitchView keeps at most one of these active: 1 is Graphics, 2 is Sound and 3 is
        /// Network.
        /// </summary>
        [SerializeField] GameObject GraphicsPanel = null;
        [SerializeField] GameObject SoundPanel = null;
        [SerializeField] GameObject NetworkPanel = null;

        [Header("Graphics Controls")]
        [SerializeField] TMP_Dropdown GraphicsQualityDropdown = null;
        [SerializeField] TMP_Dropdown UGMSkinDropdown = null;

        [Header("Sound Controls")]
        [SerializeField] TMP_Dropdown SoundQualityDropdown = null;
        [SerializeField] Slider OverallVolumeSlider = null;
        [SerializeField] Slider MusicVolumeSlider = null;
        [SerializeField] Slider SFXVolumeSlider = null;
        [SerializeField] Slider MaxSFXChannelsSlider = null;
        [SerializeField] Slider MusicReverbSlider = null;
        [SerializeField] Slider SFXReverbSlider = null;

        [Header("Network Controls")]
        [SerializeField] TMP_InputField BroadcastNameInput = null;
        [SerializeField] TMP_Dropdown AllowedConnectionsDropdown = null;
        [SerializeField] TMP_Dropdown ConnectionMethodDropdown = null;
        [SerializeField] Toggle ReceiveNetworkSoundCues = null;

        [Header("Tests")]
        [SerializeField] Button TestSoundButton = null;

        private void Start()
        {
            CS_GlobalTimers.GlobalTimersInstance.SetGlobalTimerActive(false, true);
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);

            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Importing/Exporting", "Sharing", "ugm", "The UGM", "ugm", "The UGM");

            // All panels stay hidden until the settings file has loaded and the controls have been
            // filled.
            SwitchView(0);
            // Runs synchronously up to its first yield, the file load, and completes on later
            // frames.
            StartCoroutine(LoadSettingsAndUndo());

            // Add methods to button
            BackToMainMenuButton.onClick.AddListener(delegate { SelectBackToMainMenu(); });

            GraphicsButton.onClick.AddListener(delegate { SwitchView(1); });
            SoundButton.onClick.AddListener(delegate { SwitchView(2); });
            NetworkButton.onClick.AddListener(delegate { SwitchView(3); });

            TestSoundButton.onClick.AddListener(delegate { StartCoroutine(SaveSettings()); });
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
        /// Unlike the bundle manager, this screen leaves through ReloadPreviousLevel and passes
        /// SC__MainMenu.
        /// </summary>
        public void SelectBackToMainMenu()
        {
            CS_SceneLoader.SceneLoaderInstance.ReloadPreviousLevel("SC__MainMenu");
        }

        /// <summary>
        /// The file load is yielded first, so the controls below are filled from the loaded
        /// settings.
        /// </summary>
        private IEnumerator LoadSettingsAndUndo()
        {
            // Load Settings
            yield return CS_GlobalData.GlobalDataInstance.SettingsData.CheckLocalFileCreatedAndLoad();

            // Setting value or isOn on these Unity UI controls raises their onValueChanged events;
            // this class subscribes to none of them.
            GraphicsQualityDropdown.value = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.GraphicsQuality;
            SoundQualityDropdown.value = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SoundQuality;
            OverallVolumeSlider.value = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.OverallVolume_Int;
            MusicVolumeSlider.value = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MusicVolume_Int;
            SFXVolumeSlider.value = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SFXVolume_Int;
            MaxSFXChannelsSlider.value = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSFXChannels_Int;
            MusicReverbSlider.value = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MusicReverb_Int;
            SFXReverbSlider.value = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SFXReverb_Int;

            BroadcastNameInput.text = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName;

            AllowedConnectionsDropdown.value = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.AllowedConnections;
            ConnectionMethodDropdown.value = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ConnectionMethod;

            ReceiveNetworkSoundCues.isOn = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ReceiveNetworkSoundCues;

            // Graphics is the first panel shown once every value is in place.
            SwitchView(1);

            yield return null;
        }

        /// <summary>
        /// Writes each field in place on the shared SettingsJSON, then calls SaveJSON and
        /// afterwards SetAudioSettings; the final yield only delays completion by one frame.
        /// </summary>
        private IEnumerator SaveSettings()
        {
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.GraphicsQuality = GraphicsQualityDropdown.value;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SoundQuality = SoundQualityDropdown.value;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.OverallVolume_Int = OverallVolumeSlider.value;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MusicVolume_Int = MusicVolumeSlider.value;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SFXVolume_Int = SFXVolumeSlider.value;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSFXChannels_Int = MaxSFXChannelsSlider.value;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MusicReverb_Int = MusicReverbSlider.value;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.SFXReverb_Int = SFXReverbSlider.value;

            // Upper-casing happens only here; for example, typing table one stores TABLE ONE.
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName = BroadcastNameInput.text.ToUpper();

            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.AllowedConnections = AllowedConnectionsDropdown.value;
            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ConnectionMethod = ConnectionMethodDropdown.value;

            CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.ReceiveNetworkSoundCues = ReceiveNetworkSoundCues.isOn;

            CS_GlobalData.GlobalDataInstance.SettingsData.SaveJSON();
            CS_GlobalAudio.GlobalAudioInstance.SetAudioSettings();

            yield return null;
        }

        /// <summary>
        /// 1 shows Graphics, 2 shows Sound and 3 shows Network; the 0 passed from Start, or any
        /// other value, hides all three panels.
        /// </summary>
        void SwitchView(int _View)
        {
            switch (_View)
            {
                case 1:
                    GraphicsPanel.SetActive(true);
                    SoundPanel.SetActive(false);
                    NetworkPanel.SetActive(false);
                    break;
                case 2:
                    GraphicsPanel.SetActive(false);
                    SoundPanel.SetActive(true);
                    NetworkPanel.SetActive(false);
                    break;
                case 3:
                    GraphicsPanel.SetActive(false);
                    SoundPanel.SetActive(false);
                    NetworkPanel.SetActive(true);
                    break;
                default:
                    GraphicsPanel.SetActive(false);
                    SoundPanel.SetActive(false);
                    NetworkPanel.SetActive(false);
                    break;
            }
        }
    }
}
