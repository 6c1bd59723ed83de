/*
 * Runs the hub screen for editing a game set. Awake resets the global game states in campaign
 * mode. Start then turns off the global timer, plays a fast fade, updates the rich-presence status
 * and wires ten buttons. Three of them load editor scenes. Six build a two-button panel
 * description and pass it to a game dialog method. The back button and the Escape key return to
 * the games master menu, and Escape closes an open help screen instead when one is showing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SellaTro.Data;
using static SellaTro.Data.DS_ActionScriptsJSON;

namespace SellaTro
{
    public class CS_GameSetEditorController : MonoBehaviour
    {
        // ————— PUBLIC VARIABLES —————



        // ————— PRIVATE VARIABLES —————



        // ————— INSPECTOR VARIABLES —————

        [SerializeField] private Button BackToMainMenuButton = null;
        [SerializeField] private Button EditCompendiumDataButton = null;
        [SerializeField] private Button EditCompendiumRulesButton = null;
        [SerializeField] private Button ActionScriptsSelectorButton = null;
        [SerializeField] private Button ActionScriptsEditorButton = null;
        [SerializeField] private Button DiceAndCardsButton = null;
        [SerializeField] private Button RandomRollAndDrawButton = null;
        [SerializeField] private Button RandomLootButton = null;
        [SerializeField] private Button RandomEncountersButton = null;
        [SerializeField] private Button SpectatorDesignerButton = null;



        // ————— PUBLIC METHODS —————



        // ————— PRIVATE METHODS —————


        void Awake()
        {
            // This runs in Awake, so the reset is done before Start runs on any object loaded with
            // this scene.
            CS_GlobalData.GlobalDataInstance.GameStatesData.ResetGameStates(CS_GlobalCollections.ENUM_ResetGameStateMode.Campaign);
        }


        void Start()
        {
            // The global timer is switched off while this hub is open, the same as on the games
            // master menu.
            CS_GlobalTimers.GlobalTimersInstance.SetGlobalTimerActive(false, true);

            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Expanding their horizons", "Being GM", "ugm", "The UGM", "ugm", "The UGM");

            // ———— ADD BUTTON LISTENERS ————
            BackToMainMenuButton.onClick.AddListener(() => { SelectBackToMainMenu(); });
            EditCompendiumDataButton.onClick.AddListener(() => { CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CompendiumDataEditor", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast); });
            EditCompendiumRulesButton.onClick.AddListener(() => { CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CompendiumRulesEditor", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast); });
            ActionScriptsSelectorButton.onClick.AddListener(delegate 
            {
                // Each click builds a fresh panel description, so nothing carries over from one
                // opening of the dialog to the next. The generic panel type gives both buttons a
                // callback that receives a list of action script data from the multi-select
                // dialog, rather than a callback with no arguments.
                ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_ActionScriptsData>>> NewModalPanelDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_ActionScriptsData>>>("Action Script Compendium", "Action Script Compendium");
                NewModalPanelDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_ActionScriptsData>>>("Close", delegate (List<DS_ActionScriptsData> _Conditions)
                {

                });
                NewModalPanelDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_ActionScriptsData>>>("Edit Action Script", delegate (List<DS_ActionScriptsData> _Conditions)
                {

                });

                CS_DialogGameModule.DialogController.ActionScriptMultiSelectDialog(NewModalPanelDetails, false, null, null, false, CS_GlobalCollections.ENUM_ActionScriptType.None);
            });
            ActionScriptsEditorButton.onClick.AddListener(delegate {
                ModalPanelDetails NewModalPanelDetails = new ModalPanelDetails("ACTION SCRIPTS SETUP", "This is where you can setup your actions scripts for complete customisation.");

                NewModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate {  });
                NewModalPanelDetails.Button2Details = new EventButtonDetails("Save Changes", delegate {  });

                CS_DialogGameModule.DialogController.OpenDrawRollEditor(NewModalPanelDetails);
            });
            DiceAndCardsButton.onClick.AddListener(delegate {
                // The setup dialogs below share one pattern: Button1 is Cancel and Button2 is Save
                // Changes. Only the titles, the texts and the dialog method called at the end
                // differ.
                ModalPanelDetails NewModalPanelDetails = new ModalPanelDetails("DRAW AND ROLL TABLE SETUP", "This is where you can setup any draw or roll types for use in the campaign creator.");

                NewModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate {  });
                NewModalPanelDetails.Button2Details = new EventButtonDetails("Save Changes", delegate {  });

                CS_DialogGameModule.DialogController.OpenDrawRollEditor(NewModalPanelDetails);
            });
            // Random draw and roll lists open their own setup dialog, which is separate from the
            // draw and roll table editor wired just above.
            RandomRollAndDrawButton.onClick.AddListener(delegate
            {
                ModalPanelDetails NewModalPanelDetails = new ModalPanelDetails("RANDOM DRAW AND ROLL TABLE SETUP", "This is where you can setup any random draw or roll lists for use in the campaign creator.");

                NewModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate {  });
                NewModalPanelDetails.Button2Details = new EventButtonDetails("Save Changes", delegate {  });

                CS_DialogGameModule.DialogController.OpenRandomDrawRollsSetup(NewModalPanelDetails);
            });
            // Random loot lists get their own setup dialog method, built from the same two-button
            // panel shape.
            RandomLootButton.onClick.AddListener(delegate {
                ModalPanelDetails NewModalPanelDetails = new ModalPanelDetails("RANDOM LOOT TABLE SETUP", "This is where you can setup any random loot lists for use in the campaign creator.");

                NewModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate {  });
                NewModalPanelDetails.Button2Details = new EventButtonDetails("Save Changes", delegate {  });

                CS_DialogGameModule.DialogController.OpenRandomLootSetup(NewModalPanelDetails);
            });
            // Random encounter lists follow the same panel shape and open through their own setup
            // method.
            RandomEncountersButton.onClick.AddListener(delegate {
                ModalPanelDetails NewModalPanelDetails = new ModalPanelDetails("RANDOM ENCOUNTER TABLE SETUP", "This is where you can setup any random encounter lists for use in the campaign creator.");

                NewModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate {  });
                NewModalPanelDetails.Button2Details = new EventButtonDetails("Save Changes", delegate {  });

                CS_DialogGameModule.DialogController.OpenRandomEncounterSetup(NewModalPanelDetails);
            });
            // Unlike the table setups, the spectator designer opens as a full scene rather than a
            // dialog.
            SpectatorDesignerButton.onClick.AddListener(() => { CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_SpectatorDesigner", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast); });
        }


        void Update()
        {
            // The Escape handling matches the other menus: an open help screen is closed, and
            // otherwise the screen is left through SelectBackToMainMenu.
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                SelectBackToMainMenu();
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }


        /// <summary>
        /// Despite its name, this loads the games master menu scene, which is the screen whose
        /// compendium and rules button leads here.
        /// </summary>
        public void SelectBackToMainMenu()
        {
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_GamesMasterMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
        }

    }
}
