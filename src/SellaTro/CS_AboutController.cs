/*
 * Runs the credits screen: on start it fades the scene in, sets the presence text, wires the back
 * button and starts the screen's music. Escape or the back button leads to a single exit sequence.
 * That sequence fades both canvas groups and the global audio over two seconds, then reloads the
 * main menu scene when the canvas fade ends. A network disconnect sends the player to the main
 * menu through the global disconnect handler instead.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_AboutController : BC_UGMInGameNetworkReceiver
    {
        [SerializeField]
        private CanvasGroup AboutCanvas = null;
        [SerializeField]
        private CanvasGroup ScrollCanvas = null;
        [SerializeField]
        private Button BackToMainMenuButton = null;
        [SerializeField]
        private CS_ThemeMusicModule AboutMusic = null;

        /// <summary>
        /// Set by the first exit request, so repeated Escape presses or clicks cannot start a
        /// second pair of tweens or a second scene load.
        /// </summary>
        private bool isLeaving = false;

        private void Awake()
        {
            // Clips the scrolling credits to the scroll canvas rect from the first frame.
            ScrollCanvas.GetComponent<RectMask2D>().enabled = true;
        }

        void Start()
        {
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Normal, true);
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Watching the Credits", "Feeling Excited", "ugm", "The UGM", "ugm", "The UGM");
            BackToMainMenuButton.onClick.AddListener(() => { SelectBackToMainMenu(); });
            AboutMusic.enabled = true;
            AboutMusic.IgnoreDestroy = false;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape)) SelectBackToMainMenu();
        }

        protected override void OnDisconnect()
        {
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__MainMenu", null, true);
        }

        /// <summary>
        /// Only the first call starts the fade and scene change; later calls while it runs do
        /// nothing.
        /// </summary>
        public void SelectBackToMainMenu()
        {
            if (isLeaving) return;
            isLeaving = true;
            AboutMusic.IgnoreDestroy = true;
            // Stops further clicks on either group while the fade runs.
            AboutCanvas.interactable = false;
            ScrollCanvas.interactable = false;
            // Both tweens run from 1 to 0 over 2 seconds with the same ease, so the two groups
            // fade in step; halfway through, easeInOutCubic gives alpha 0.5.
            LeanTween.value(gameObject, 1, 0, 2f).setEase(LeanTweenType.easeInOutCubic).setOnUpdate((float _thisNewvalue) => { _OnUpdateProgressScroller(_thisNewvalue); });
            // Only this tween has the completion callback, so the main menu reload is requested
            // once, at the end of the fade.
            LeanTween.value(gameObject, 1, 0, 2f).setEase(LeanTweenType.easeInOutCubic).setOnUpdate((float _thisNewvalue) => { _OnUpdateProgressCanvas(_thisNewvalue); }).setOnComplete(() => { _OnComplete(); });
            CS_GlobalAudio.GlobalAudioInstance.StopAudioWithFadeout(2.0f, true, true);
        }

        private void _OnUpdateProgressScroller(float _thisNewvalue)
        {
            ScrollCanvas.alpha = _thisNewvalue;
        }

        private void _OnUpdateProgressCanvas(float _thisNewvalue)
        {
            AboutCanvas.alpha = _thisNewvalue;
        }

        private void _OnComplete()
        {
            CS_SceneLoader.SceneLoaderInstance.ReloadPreviousLevel("SC__MainMenu");
        }
    }
}
