using UnityEngine.UI;
using UnityEngine;

namespace SellaTro
{
    /// <summary>
    /// This class handles single instance of the globally used help popup.
    /// </summary>
    public class CS_HelpScreen : MonoBehaviour
    {
        /// <summary>
        /// Reports open from the canvas object's active state, so it stays true through the
        /// fade-out until the tween completes and deactivates it.
        /// </summary>
        public bool IsHelpOpen { get { return HelpScreenCanvas.gameObject.activeSelf; } }
        [SerializeField] private Button BackgroundCloseButton = null;
        [SerializeField] private CanvasGroup HelpScreenCanvas = null;

        private GameObject CurrentHelpScreen = null;
        private CS_HelpScreenHelper CurrentHelpScreenHelper = null;

        public static CS_HelpScreen HelpScreenInstance;

        // Ensure that only the first (HelpScreenInstance) is ever the current one...
        private void Awake()
        {
            // The first instance to wake becomes the shared one; any later copy destroys its own
            // whole GameObject, not just this component.
            if (HelpScreenInstance == null)
                HelpScreenInstance = this;
            else if (HelpScreenInstance != this)
                Destroy(gameObject);
        }

        // Use this for initialization
        private void Start()
        {
            // Starts hidden and fully transparent so the first fade-in always runs from zero.
            HelpScreenCanvas.alpha = 0;
            HelpScreenCanvas.gameObject.SetActive(false);

            // Set the interactable as false so we wont fail if Unity decides to randomly not run the Awake.
            BackgroundCloseButton.interactable = false;

            // Clicking the background anywhere closes the popup; the button only accepts clicks
            // once a fade-in has finished.
            BackgroundCloseButton.onClick.AddListener(() => { CloseHelpScreen();} );
        }

        /// <summary>Control the actual copy for the HELP text popup. Trigger with Prompt (OpenHelpScreen)</summary>
        public void OpenHelpScreen()
        {
            // Does nothing while the popup is already showing or before any helper has assigned a
            // prefab.
            if (!HelpScreenCanvas.gameObject.activeSelf && CurrentHelpScreen != null && CurrentHelpScreenHelper != null)
            {
                // With a video link the user chooses between video and text; without one the text
                // popup opens directly.
                if (CurrentHelpScreenHelper.YouTubeLink.Length > 0 )
                {
                    // Display a question asking if the user wants to watch the in-depth YouTube video or simple popup help!
                    ModalPanelDetails _Details = new ModalPanelDetails("", "Show help popup or more detailed video help?");
                    _Details.Button1Details = new EventButtonDetails("Cancel", delegate {});
                    // Reads the link when the button is pressed, so it follows whichever helper is
                    // current at that moment.
                    _Details.Button2Details = new EventButtonDetails("Video", delegate {Application.OpenURL(CurrentHelpScreenHelper.YouTubeLink);});
                    _Details.Button3Details = new EventButtonDetails("Text", delegate {ShowHelpDetail();});
                    CS_DialogModule.DialogController.AskQuestion(_Details, true);
                }
                else
                    ShowHelpDetail();
            }
        }

        /// <summary>Close the HELP text popup.</summary>
        public void CloseHelpScreen()
        {
            if (HelpScreenCanvas.gameObject.activeSelf)
            {
                // Blocks further clicks during the one-second fade-out so the close cannot be
                // triggered twice.
                BackgroundCloseButton.interactable = false;
                // Alpha is forced to exactly zero on completion before deactivating, so a reopen
                // starts from a known state.
                LeanTween.alphaCanvas(HelpScreenCanvas, 0f, 1f).setEase(LeanTweenType.easeInOutCubic).setOnComplete(() => { HelpScreenCanvas.alpha = 0; HelpScreenCanvas.gameObject.SetActive(false); } );
            }
        }


        private void ShowHelpDetail()
        {
            // Reset to zero first so a reopen during an unfinished fade-out still fades in from
            // transparent.
            HelpScreenCanvas.alpha = 0;
            HelpScreenCanvas.gameObject.SetActive(true);
            // The background close button becomes clickable only after the fade-in completes.
            LeanTween.alphaCanvas(HelpScreenCanvas, 1f, 1f).setEase(LeanTweenType.easeInOutCubic).setOnComplete(() => { HelpScreenCanvas.alpha = 1; BackgroundCloseButton.interactable = true; });
        }



        /// <summary>
        /// Every helper calls this in its Start, so the last helper to start owns the popup
        /// contents.
        /// </summary>
        public void AssignHelpPrefab(CS_HelpScreenHelper _HelpScreenHelper, GameObject _HelpPrefab)
        {
            // Clear out the previously created, if need be. Only to be the last one in...
            foreach (Transform _Child in HelpScreenCanvas.transform)
                Destroy(_Child.gameObject);

            // If there isn't a helper or a prefab at all then just leave!
            if (_HelpScreenHelper == null || _HelpPrefab == null) 
                return;

            // Create the single instance of the Help prefab that will appear in this and ONLY this HelpScreenCanvas
            CurrentHelpScreen = Instantiate(_HelpPrefab, HelpScreenCanvas.transform);
            // When either argument is null the old children are still destroyed but the previous
            // references are kept.
            CurrentHelpScreenHelper = _HelpScreenHelper;
        }
    }
}
