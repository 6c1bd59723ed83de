/*
 * Runs the spectator screen designer scene. Start finishes the scene load with a fast fade, sets
 * the Discord presence and wires the back, designer and reload buttons. It then hides the
 * load/save and add-element panels, forces SpectatorID to 0 and opens the load/save dialog. Update
 * maps Escape to closing the help screen when it is open and otherwise to leaving for the game set
 * editors scene. ToggleDesigner switches every spectator panel under the root between edit and
 * view.
 */
using SellaTro.Spectator;
using SellaTro.UI;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_SpectatorDesigner : MonoBehaviour
    {
        #region --- UNITY COMPONENTS ------------------------------------------------
        [SerializeField] private Button BackToMainMenuButton = null;
        [SerializeField] private CS_Button DesignerToggleButton = null;
        [SerializeField] private CS_Button ReloadButton = null;
        [SerializeField] private RectTransform RootRT = null;
        [SerializeField] private Canvas MainCanvas = null;

        [Header("Cached Components")]
        [SerializeField] private CS_SpectatorLoadSave SpectatorLoadSave = null;
        [SerializeField] private CS_SpectatorAddElement SpectatorAddElement = null;
        #endregion

        #region --- SETUP ------------------------------------------------------------
        void Start()
        {
            // Load the scene
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);

            // Discord Presence
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Designing Spectator Screen", "Designing Templates", "ugm", "The UGM", "ugm", "The UGM");

            // Setup Buttons
            BackToMainMenuButton.onClick.AddListener(() => SelectBackToMainMenu());
            DesignerToggleButton.onClick.AddListener(() => ToggleDesigner());
            // A short press reopens the load/save dialog for the current SpectatorID; a long press
            // loads the SC_SpectatorEngine scene instead.
            ReloadButton.onClick.AddListener(() => 
            { 
                SpectatorLoadSave.gameObject.SetActive(true);
                SpectatorLoadSave.OpenLoadSaveDialog(RootRT, MainCanvas, true, CS_SpectatorStreamingEngine.SpectatorID);
            });
            ReloadButton.onLongPress.AddListener(() =>
            {
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_SpectatorEngine", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            });

            // Setup Panels
            SpectatorLoadSave.gameObject.SetActive(false);
            SpectatorAddElement.gameObject.SetActive(false);

            // Silly Rules (Our using mPanels (BC_SpectatorPanel) to build the editor in the configure editable can't clear the SpectatorID so must set it manually)
            CS_SpectatorStreamingEngine.SpectatorID = 0;

            // Load!
            SpectatorLoadSave.gameObject.SetActive(true);
            SpectatorLoadSave.OpenLoadSaveDialog(RootRT, MainCanvas, true, CS_SpectatorStreamingEngine.SpectatorID);
        }
        #endregion

        #region --- CUSTOM -----------------------------------------------------------
        private void Update()
        {
            // Only one branch runs per Escape press: with help open it closes help, otherwise it
            // leaves the scene.
            if(Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen == false) SelectBackToMainMenu();
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen == true) CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }

        /// <summary>
        /// Used by both the back button and Escape; fades into SC_GameSetEditors.
        /// </summary>
        public void SelectBackToMainMenu()
        {
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_GameSetEditors", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        }

        private void ToggleDesigner()
        {
            // Inactive panels are included so that hidden template images can be found and
            // switched back on.
            BC_SpectatorPanel[] spectatorPanels = RootRT.GetComponentsInChildren<BC_SpectatorPanel>(true);
            foreach (BC_SpectatorPanel sPanel in spectatorPanels)
            {
                sPanel.RuntimeEditor.ToggleEditMode();
                // After the toggle, template image panels are shown only while their editor is in
                // edit mode, so they disappear in the finished view.
                if (sPanel.SpectatorPanelType == BC_SpectatorPanel.ENUM_SpectatorPanelType.TemplateImage) sPanel.gameObject.SetActive(sPanel.RuntimeEditor.InEditMode);
            }
        }
        #endregion
    }
}
