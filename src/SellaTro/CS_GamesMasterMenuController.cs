/*
 * Runs the games master menu. Awake resets the global game states in campaign mode. Start turns
 * off the global timer, plays a fast fade, updates the rich-presence status and wires the buttons.
 * Before opening campaign selection, running a campaign checks that the current game set has at
 * least one character, and offers the character creator when it has none. Back and Escape lead to
 * game set selection, and Escape closes an open help screen instead when one is showing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace SellaTro
{
    public class CS_GamesMasterMenuController : MonoBehaviour
    {
        // ————— PUBLIC VARIABLES —————



        // ————— PRIVATE VARIABLES —————



        // ————— INSPECTOR VARIABLES —————

        [SerializeField] private Button BackToMainMenuButton = null;
        [SerializeField] private Button RunCampaignButton = null;
        [SerializeField] private Button CompendiumAndRulesEditorButton = null;
        [SerializeField] private Button MoodEditorButton = null;

        // ————— PUBLIC METHODS —————



        // ————— PRIVATE METHODS —————


        void Awake()
        {
            CS_GlobalData.GlobalDataInstance.GameStatesData.ResetGameStates(CS_GlobalCollections.ENUM_ResetGameStateMode.Campaign);
        }


        void Start()
        {
            // The global timer is switched off on entering this menu.
            CS_GlobalTimers.GlobalTimersInstance.SetGlobalTimerActive(false, true);

            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Deciding what to do", "Being GM", "ugm", "The UGM", "ugm", "The UGM");

            // ———— ADD BUTTON LISTENERS ————

            BackToMainMenuButton.onClick.AddListener(() => { SelectBackToMainMenu(); });
            CompendiumAndRulesEditorButton.onClick.AddListener(() => { SelectCompendiumAndRulesEditor(); });
            RunCampaignButton.onClick.AddListener(() => { SelectRunCampaign(); });

            if (CS_Globals.SubMode >= CS_GlobalConst.___SUBMODE_TOTALIMMERSION__)
            {
                MoodEditorButton.gameObject.SetActive(false);
                MoodEditorButton.onClick.AddListener(() => { SelectMoodEditor(); });
            }
        }


        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                SelectBackToMainMenu();
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }


        public void SelectBackToMainMenu()
        {
            // Going back loads game set selection rather than a main menu scene.
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_GameSetSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
        }

        public void SelectCompendiumAndRulesEditor()
        {
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_GameSetEditors", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
        }

        public void SelectMoodEditor()
        {
            CS_DialogModule.DialogController.DisplayInformationBox("FEATURE NOT YET AVAILABLE\nCome on.\nWhat do you think \"Coming Soon\" means?", 0f);
        }
        public void SelectRunCampaign()
        {
            // Counts the characters from all game sets whose base game set equals the current one.
            // For example, with three characters of which only one belongs to the current base
            // set, the count is 1 and campaign selection opens. With none, the dialog below is
            // shown instead.
            int TestPlayerCount = CS_CharacterAllMultiSelect.GenerateListFromAllGameSets().Count(x => x.CharacterBaseGameSet == CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID);

            if (TestPlayerCount <= 0)
            {
                ModalPanelDetails NewModalPanelDetails = new ModalPanelDetails("No Characters Available", "You must have at least one character in your game set to create and manage campaigns.");

                NewModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate {  });
                NewModalPanelDetails.Button2Details = new EventButtonDetails("Character Creator", delegate
                {
                    // The game mode is set to Player before the character selection scene loads,
                    // so that scene starts out of games master mode.
                    CS_GlobalControllers.GameMode = CS_GlobalCollections.ENUM_GameMode.Player;
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CharacterSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
                });

                CS_DialogModule.DialogController.AskQuestion(NewModalPanelDetails);
            }
            else
            {
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            }
        }
    }
}
