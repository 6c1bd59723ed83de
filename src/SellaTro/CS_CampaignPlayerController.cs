/*
 * Drives the campaign area player scene, where a user either runs an area or edits it in designer
 * mode. Start waits for global data to finish loading, wires every button and slider, loads the
 * tracks through CS_CampaignPlayerFunctions and then fades the scene in. The static DesignerMode
 * flag and the static BC_CampaignPlayerElement.IsDirty flag are shared with other scripts and
 * outlive scene loads, so every exit path resets them before changing scene. Edits stay in memory
 * until Save writes every resource list, while Undo and "No Thanks" reload the area's element,
 * loot and encounter lists from their files.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using SellaTro.Data;
using SellaTro;

namespace SellaTro
{
    public class CS_CampaignPlayerController : BC_UGMInGameNetworkReceiver
    {
        #region "MainController"
        /// <summary>
        /// Static, so it keeps its value across scene reloads; each path here that leaves or
        /// reloads the scene sets it back to false first.
        /// </summary>
        public static bool DesignerMode = false;
        #region "Start and Update"
        /// <summary>
        /// Runs as a coroutine so it can wait frames for data loading and for LoadTracks, before
        /// anything reads the tracks or the area data.
        /// </summary>
        private IEnumerator Start()
        {
            while (CS_GlobalData.GlobalDataInstance.DataIsLoading == true)
                yield return null;

            // A stored track 3 width of zero or less falls back to the track 2 width and is saved
            // at once, so the sizer never starts with an empty third track.
            if (CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track3Percentage <= 0)
            {
                CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track3Percentage = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track2Percentage;
                CS_GlobalData.GlobalDataInstance.SettingsData.SaveJSON();
            }

            if (DesignerMode == true)
                CS_DiscordController.DiscordControllerInstance.UpdatePresence("Crafting an Area", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaName);
            else
                CS_DiscordController.DiscordControllerInstance.UpdatePresence("Running an Area", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaName);

            RefreshAreaTitle();

            // Listeners are added before LoadTracks runs, so the controls are live as soon as the
            // scene becomes visible.
            BackToMainMenuButton.onClick.AddListener(delegate { SelectBackToMainMenu(); });
            SaveButton.onClick.AddListener(delegate { SaveChangesClick(); });
            UndoButton.onClick.AddListener(delegate { UndoChangesClick(); });
            ToggleDesignerButton.onClick.AddListener(delegate { ToggleDesigner(); });
            ToggleCustomiserButton.onClick.AddListener(delegate { ToggleCustomiser(); });
            CustomiserCloseButton.onClick.AddListener(delegate { ToggleCustomiser(); });

            // Shows or hides the third track, then retitles the shared right-hand header to match
            // whichever of track 2 or track 3 is now on screen.
            ToggleTrack3Button.onClick.AddListener(delegate
            {
                CampaignDesignerSizer.Track3Root.gameObject.SetActive(!CampaignDesignerSizer.Track3Root.gameObject.activeSelf);
                Track2_3Title.SetText(CampaignDesignerSizer.Track3Root.gameObject.activeSelf == true ? CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.Track3Name : CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.Track2Name);
            });
            ConnectTracksButton.onClick.AddListener(delegate { CampaignDesignerSizer.SwitchConnectedMode(ConnectTracksButton.gameObject); });
            // The viewer callback copies the area's name into CurrentCampaignAreaName and redraws
            // the title, so a rename made in the viewer shows up immediately.
            AreaTitleButton.onClick.AddListener(delegate { CampaignAreaViewer.OpenViewer(!DesignerMode, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaData, delegate 
            {
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaName = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaData.Name;
                RefreshAreaTitle();
            }); });

            // Opens a three-button chooser listing all three track names, and each button opens a
            // text input prefilled with that track's current name.
            CustomiserTrackTitleChangeButton.onClick.AddListener(delegate 
            {
                ModalPanelDetails _Modal = new ModalPanelDetails("Change Track Titles", $"Choose the track to change the title:<br><br><style=GMBold>Track 1:</style> {CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.Track1Name}<br><style=GMBold>Track 2:</style> {CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.Track2Name}<br><style=GMBold>Track 3:</style> {CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.Track3Name}");
                _Modal.Button1Details = new EventButtonDetails("Track One", delegate
                {
                    ModalPanelDetails _Updater = new ModalPanelDetails("Change Track One Name", CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.Track1Name);
                    _Updater.Button1Details = new EventButtonDetails("Cancel", delegate { });
                    // The empty first delegate is the plain click action; the string delegate
                    // takes the typed name, shows it on the track 1 header and saves the campaign
                    // file.
                    _Updater.Button2Details = new EventButtonDetails("Update Name", delegate { }, delegate (string _Name)
                    {
                        Track1Title.SetText(_Name);
                        CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.Track1Name = _Name;
                        CS_GlobalData.GlobalDataInstance.CampaignSingleData.SaveJSON();
                    });
                    CS_DialogModule.DialogController.GetInput(_Updater);
                });
                _Modal.Button2Details = new EventButtonDetails("Track Two", delegate
                {
                    ModalPanelDetails _Updater = new ModalPanelDetails("Change Track Two Name", CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.Track2Name);
                    _Updater.Button1Details = new EventButtonDetails("Cancel", delegate { });
                    _Updater.Button2Details = new EventButtonDetails("Update Name", delegate { }, delegate (string _Name) {
                        // Track 2 shares its header with track 3, so the header text changes only
                        // while track 3 is hidden; the name is stored and saved either way.
                        if (CampaignDesignerSizer.Track3Root.gameObject.activeSelf == false)
                            Track2_3Title.SetText(_Name);
                        CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.Track2Name = _Name;
                        CS_GlobalData.GlobalDataInstance.CampaignSingleData.SaveJSON();
                    } );
                    CS_DialogModule.DialogController.GetInput(_Updater);
                });
                _Modal.Button3Details = new EventButtonDetails("Track Three", delegate
                {
                    ModalPanelDetails _Updater = new ModalPanelDetails("Change Track Three Name", CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.Track3Name);
                    _Updater.Button1Details = new EventButtonDetails("Cancel", delegate { });
                    _Updater.Button2Details = new EventButtonDetails("Update Name", delegate { }, delegate (string _Name) {
                        // The mirror case: the shared header shows track 3's name only while track
                        // 3 is visible.
                        if (CampaignDesignerSizer.Track3Root.gameObject.activeSelf == true)
                            Track2_3Title.SetText(_Name);
                        CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.Track3Name = _Name;
                        CS_GlobalData.GlobalDataInstance.CampaignSingleData.SaveJSON();
                    });
                    CS_DialogModule.DialogController.GetInput(_Updater);
                });
                CS_DialogModule.DialogController.AskQuestionScroller(_Modal);
            });


            // Tracks 1 and 2 split one percentage between them, so a slider value of 70 stores 70
            // for track 1 and 30 for track 2. Convert.ToInt32 rounds a float to the nearest
            // integer, sending halves to the even one, so 70.5 gives 70 and 71.5 gives 72.
            Track1_2Sizer.onValueChanged.AddListener(delegate (float _Value)
            {
                CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track1Percentage = System.Convert.ToInt32(_Value);
                CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track2Percentage = 100 - System.Convert.ToInt32(_Value);
                Track1_2SizerText.SetText($"Track 1 & 2 Size ({CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track1Percentage}% / {CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track2Percentage}%):");
                CampaignDesignerSizer.ResizeCampaignDesignerTrackWidths();
            });
            // The slider is inverted: a value of 40 stores a track 3 width of 60. ToggleDesigner
            // applies the same inversion when it sets the slider, so the stored value survives the
            // round trip.
            Track3Sizer.onValueChanged.AddListener(delegate (float _Value)
            {
                CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track3Percentage = 100 - System.Convert.ToInt32(_Value);
                Track3Sizertext.SetText($"Track 3 Size ({CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track3Percentage}%):");
                CampaignDesignerSizer.ResizeCampaignDesignerTrackWidths();
            });

            // Blocks the rest of Start until every track has been built, because the mode display,
            // the connected mode and the encounter search below all need the built tracks.
            Coroutine _LoadTracks = StartCoroutine(CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.LoadTracks()); yield return _LoadTracks;

            CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.SetCampaignModeDisplay();
            // Connected mode is forced on for every fresh load, whatever the state was before the
            // scene changed.
            CampaignDesignerSizer.OverrideConnectedMode(true);

            Track1Title.SetText(CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.Track1Name);
            // Same rule as the track 3 toggle: the shared header names track 3 when its root is
            // active and track 2 otherwise.
            Track2_3Title.SetText(CampaignDesignerSizer.Track3Root.gameObject.activeSelf == true ? CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.Track3Name : CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.Track2Name);

            // Called with an empty scene name and FadeOut, which fades this scene in rather than
            // loading another one.
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            CS_GlobalTimers.GlobalTimersInstance.SetGlobalTimerActive(true);
            CS_GlobalTimers.GlobalTimersInstance.AssignTimerDisplay(TimerDisplay);

            // A positive EncounterToReturnOpen holds the ElementID of an encounter to reopen on
            // arrival; only the first element with that ID is started, and the return flags are
            // cleared even when no element matches.
            if (CS_CampaignQuickControls.EncounterToReturnOpen > 0)
            {
                foreach (CS_EncounterElement _Element in CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.TrackRoot.GetComponentsInChildren<CS_EncounterElement>())
                    if (_Element.ElementData.ElementID == CS_CampaignQuickControls.EncounterToReturnOpen)
                    {
                        _Element.StartEncounterEngine(true);
                        break;
                    }
                CS_CampaignQuickControls.CampaignQuickControlsInstance.ClearReturnFlags();
            }
            
            // Clears the global NPC selection so nothing selected before this scene loaded carries
            // over.
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle = null;
        }

        private void Update()
        {
            // Escape closes the help screen when it is open and only leaves the scene when it is
            // closed, so one key press never does both.
            if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen == false)
                SelectBackToMainMenu();
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen == true)
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }

        #endregion
        #region "On Disconnect"
        /// <summary>
        /// On a network disconnect the shared handler is told to go to the main menu scene.
        /// </summary>
        protected override void OnDisconnect()
        {
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__MainMenu");
        }
        #endregion
        #endregion
        #region "Buttons"
        /// <summary>
        /// With unsaved edits this asks first; both "No Thanks" and "Yes Please" clear IsDirty and
        /// then call this method again, so the second pass takes the else branch and changes scene.
        /// "Cancel" leaves the scene open with the edits kept.
        /// </summary>
        private void SelectBackToMainMenu()
        { 
            if (BC_CampaignPlayerElement.IsDirty == true)
            {
                ModalPanelDetails _Details = new ModalPanelDetails("", "You have made some changes. Do you want to save them?");
                _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                _Details.Button2Details = new EventButtonDetails("No Thanks", delegate {
                    // Discarding means rereading the three area lists from disk, which throws away
                    // the in-memory edits before the scene is left.
                    CS_GlobalData.GlobalDataInstance.CampaignElementsData.LoadJSON();
                    CS_GlobalData.GlobalDataInstance.CampaignLootData.LoadJSON();
                    CS_GlobalData.GlobalDataInstance.CampaignEncountersData.LoadJSON();
                    BC_CampaignPlayerElement.IsDirty = false;
                    SelectBackToMainMenu();
                });
                _Details.Button3Details = new EventButtonDetails("Yes Please", delegate {
                    // Only the area's element, loot and encounter lists are written here, unlike
                    // the full save behind the Save button.
                    CS_GlobalData.GlobalDataInstance.CampaignElementsData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.CampaignLootData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.CampaignEncountersData.SaveJSON();
                    BC_CampaignPlayerElement.IsDirty = false;
                    SelectBackToMainMenu();
                });
                CS_DialogModule.DialogController.AskQuestion(_Details);
            }
            else
            {
                DesignerMode = false;
                // Returns to whichever area picker the user came from, the map view or the list
                // view, as recorded in the game state.
                if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaMapMode == true)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignAreaMapSelect", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
                else
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignAreaSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            }
        }
        /// <summary>
        /// Draws the area name with a smaller second line for its map label; mission or quest cards
        /// also get the campaign's quest or mission title in brackets.
        /// </summary>
        private void RefreshAreaTitle()
        {
            if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaData.CardType == CS_GlobalCollections.ENUM_CampaignCardTypes.MissionOrQuest)
                AreaTitle.SetText($"{CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaData.Name}<br><size=14>{CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaData.MapLabel} ({CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.QuestMissionTitle})</size>");
            else
                AreaTitle.SetText($"{CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaData.Name}<br><size=14>{CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaData.MapLabel}</size>");
        }


        [SerializeField] private CS_TMPThemeable AreaTitle = null;
        [SerializeField] private Button AreaTitleButton = null;

        [Header("Main Buttons")]
        [SerializeField] private Button BackToMainMenuButton = null;
        [SerializeField] private Button SaveButton = null;
        [SerializeField] private Button UndoButton = null;
        [SerializeField] private Button ToggleDesignerButton = null;
        [SerializeField] private Button ToggleTrack3Button = null;
        [SerializeField] private Button ConnectTracksButton = null;
        [SerializeField] private CS_TMPThemeable Track1Title = null;
        /// <summary>
        /// Internal so other scripts can retitle the one header that both track 2 and track 3
        /// share.
        /// </summary>
        [SerializeField] internal CS_TMPThemeable Track2_3Title = null;

        [Header("Customiser")]
        [SerializeField] private Button ToggleCustomiserButton = null;
        [SerializeField] private GameObject CustomiserPanel = null;
        [SerializeField] private Slider Track1_2Sizer = null;
        [SerializeField] private TextMeshProUGUI Track1_2SizerText = null;
        [SerializeField] private Slider Track3Sizer = null;
        [SerializeField] private TextMeshProUGUI Track3Sizertext = null;
        [SerializeField] private Button CustomiserCloseButton = null;
        [SerializeField] private Button CustomiserTrackTitleChangeButton = null;

        [Header("Timers Display")]
        [SerializeField] private TextMeshProUGUI TimerDisplay = null;

        [Header("Cached Components")]
        [SerializeField] internal CS_CampaignPlayerSizer CampaignDesignerSizer = null;
        [SerializeField] private CS_CampaignAreaViewer CampaignAreaViewer = null;
        /// <summary>
        /// Gets its camera and sort order changed when designer mode is switched.
        /// </summary>
        [SerializeField] private Canvas MainCanvas = null;
        #endregion
        #region "Designer Mode"
        /// <summary>
        /// The "Undo" button clears designer mode and IsDirty, reloads the three area lists from
        /// their files and reloads this scene.
        /// </summary>
        private void UndoChangesClick()
        {
            ModalPanelDetails _Details = new ModalPanelDetails("", "Undo Campaign Area Changes?");
            // Undo discards edits: the area's lists are read again from their files and this scene
            // reloads, which rebuilds every track from the stored data.
            _Details.Button1Details = new EventButtonDetails("Undo", delegate { DesignerMode = false; CS_GlobalData.GlobalDataInstance.CampaignElementsData.LoadJSON(); CS_GlobalData.GlobalDataInstance.CampaignLootData.LoadJSON(); CS_GlobalData.GlobalDataInstance.CampaignEncountersData.LoadJSON(); BC_CampaignPlayerElement.IsDirty = false; CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignPlayer", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true); });
            _Details.Button2Details = new EventButtonDetails("Save", delegate { });
            CS_DialogModule.DialogController.AskQuestion(_Details);
        }
        /// <summary>
        /// Saving is confirmed first; only the "Save" button calls _DoSaveJSON, which writes far
        /// more than the area's own lists.
        /// </summary>
        private void SaveChangesClick()
        {
            ModalPanelDetails _Details = new ModalPanelDetails("", "Save Campaign Area Changes?");
            _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
            _Details.Button2Details = new EventButtonDetails("Save", delegate { _DoSaveJSON(); });
            CS_DialogModule.DialogController.AskQuestion(_Details);
        }

        /// <summary>
        /// Each call flips the mode. Entering designer mode opens the detail panel, sets the
        /// sliders from the stored widths and changes the main canvas; leaving it saves the
        /// settings and restores the canvas.
        /// </summary>
        internal void ToggleDesigner()
        {
            DesignerMode = !DesignerMode;

            if (DesignerMode == true)
            {
                CS_CampaignQuickControls.CampaignQuickControlsInstance.ToggleDetailPanel(1f, true);
                CS_DiscordController.DiscordControllerInstance.UpdatePresence("Crafting an Area", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaName);
                // Setting a Unity slider's value fires onValueChanged when the value differs, so
                // these lines also rerun the listeners, which rewrite the same percentages,
                // refresh the labels and resize the tracks.
                Track1_2Sizer.value = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track1Percentage;
                Track3Sizer.value = 100 - CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track3Percentage;
                // Clears the canvas camera and lowers its sort order to -1 while designing;
                // leaving designer mode restores Camera.main and order 0.
                MainCanvas.worldCamera = null;
                MainCanvas.sortingOrder = -1;
            }
            else
            {
                CS_DiscordController.DiscordControllerInstance.UpdatePresence("Running an Area", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaName);
                // Slider changes only update the settings in memory, so the file is written when
                // designer mode ends.
                CS_GlobalData.GlobalDataInstance.SettingsData.SaveJSON();
                MainCanvas.worldCamera = Camera.main;
                MainCanvas.sortingOrder = 0;
            }
            // The customiser button is only available in designer mode, and the track display and
            // connected mode are refreshed for the new mode.
            ToggleCustomiserButton.gameObject.SetActive(DesignerMode);
            CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.SetCampaignModeDisplay();
            CampaignDesignerSizer.RefreshConnectedMode(true);
        }

        /// <summary>
        /// Opening the panel refreshes both size labels from the stored percentages, because they
        /// are otherwise updated only when a slider moves.
        /// </summary>
        private void ToggleCustomiser()
        {
            CustomiserPanel.gameObject.SetActive(!CustomiserPanel.gameObject.activeSelf);
            if (CustomiserPanel.gameObject.activeSelf == true)
            {
                Track1_2SizerText.SetText($"Track 1 & 2 Size ({CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track1Percentage}% / {CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track2Percentage}%):");
                Track3Sizertext.SetText($"Track 3 Size ({CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track3Percentage}%):");
            }
        }

        /// <summary>
        /// Saves the versions file first, then every root, game-set and campaign resource list, then the area's element lists.
        /// </summary>
        private void _DoSaveJSON()
        {
            // Each list is saved in turn with no check between steps, so the footer message
            // appears once all the calls have returned.
            CS_GlobalData.GlobalDataInstance.VersionsData.SaveJSON();
            foreach (BC_JSONLists _List in CS_GlobalData.GlobalDataInstance.ResourceRootFiles)
                _List.SaveJSON();
            foreach (BC_JSONLists _List in CS_GlobalData.GlobalDataInstance.ResourceGameSetFiles)
                _List.SaveJSON();
            foreach (BC_JSONLists _List in CS_GlobalData.GlobalDataInstance.ResourceCampaignFiles)
                _List.SaveJSON();
            foreach (BC_JSONLists _List in CS_GlobalData.GlobalDataInstance.ResourceCampaignAreaElementFiles)
                _List.SaveJSON();
            CS_DialogModule.DialogController.DisplayFooterMessage("Changes have been imortalized");
        }
        #endregion
    }
}
