/*
 * Loads scenes by name through a persistent singleton, optionally behind a fade overlay from the
 * global canvas, and remembers the previous scene. LoadScene stores the target and then either
 * loads at once or leaves the load to the fade's completion callback. Reloads go through
 * LoadScene, and ReloadCurrentLevel does not update the previous scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SellaTro
{
    public class CS_SceneLoader : MonoBehaviour
    {
        #region *** PROPERTIES **************************************************
        /// <summary>
        /// Holds the active scene's name from just before the last load that recorded it.
        /// ReloadPreviousLevel uses its default instead when this is empty or is the startup scene.
        /// </summary>
        public string PreviousScene = "";
        /// <summary>
        /// _LoadSpecifiedScene reads this when it runs, which can be after a fade ends, so a second
        /// LoadScene call made before then replaces the target.
        /// </summary>
        private string SceneToLoad = "";

        public string CurrentScene { get { return SceneManager.GetActiveScene().name; } }
        #endregion
        #region *** STATIC OBJECTS **************************************************
        public static CS_SceneLoader SceneLoaderInstance;
        #endregion
        #region *** MAIN METHODS **************************************************
        public enum LoaderType { None, FadeOut, FadeIn };

        /// <summary>
        /// A duplicate destroys itself, yet DontDestroyOnLoad runs in both cases; the kept loader
        /// outlives scene changes until it is destroyed explicitly.
        /// </summary>
        private void Awake()
        {
            if (SceneLoaderInstance == null)
                SceneLoaderInstance = this;
            else if (SceneLoaderInstance != this)
                Destroy(this.gameObject);

            DontDestroyOnLoad(this.gameObject);
        }

        public void ReloadCurrentLevel()
        {
            // The reload does not record the current scene as previous, so ReloadPreviousLevel
            // still goes back past it.
            if(string.IsNullOrEmpty(SceneManager.GetActiveScene().name))
                LoadScene("SC__MainMenu", LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, false);
            else
                LoadScene(SceneManager.GetActiveScene().name, LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, false);
        }

        public void ReloadPreviousLevel(string _Default = "SC__MainMenu")
        {
            if (string.IsNullOrEmpty(PreviousScene) || PreviousScene == "SC___StartUp")
                LoadScene(_Default, LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            else
                LoadScene(PreviousScene, LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
        }

        public void LoadScene(string _SceneToLoad, LoaderType _LoadType = LoaderType.None, CS_OverlayAnimationsModule.ENUM_FadeSpeed _FadeSpeed = CS_OverlayAnimationsModule.ENUM_FadeSpeed.None, bool _SetPrevious = true)
        {
            SceneToLoad = _SceneToLoad;

            switch (_LoadType)
            {
                case LoaderType.FadeOut:
                    {
                        // FadeOut fades the overlay back and hides the busy rotator before
                        // loading; FadeIn fades to full black first. In both cases the load
                        // happens only in the completion callback.
                        CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.FadeBackToGame(_FadeSpeed, delegate ()
                        {
                            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideBusyRotator();
                            _LoadSpecifiedScene(_SetPrevious);
                        });

                        break;
                    }

                case LoaderType.FadeIn:
                    {
                        CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.FadeToBlack(_FadeSpeed, CS_OverlayAnimationsModule.ENUM_FadeAmount.Full, CS_OverlayAnimationsModule.ENUM_BlackoutType.Full, true, delegate ()
                        {
                            _LoadSpecifiedScene(_SetPrevious);
                        }, Color.black);

                        break;
                    }
                case LoaderType.None:
                default:
                    {
                        _LoadSpecifiedScene(_SetPrevious);

                        break;
                    }


            }
        }

        private void _LoadSpecifiedScene(bool _SetPrevious = true)
        {
            // An empty target does nothing. The previous scene is captured before the async
            // single-mode load replaces the active scene.
            if (!string.IsNullOrEmpty(SceneToLoad))
            {
                if(_SetPrevious)
                    PreviousScene = SceneManager.GetActiveScene().name;

                SceneManager.LoadSceneAsync(SceneToLoad, LoadSceneMode.Single);
            }
        }

        #endregion
    }
}
