/*
 * Keeps one persistent controller: the first instance's Awake sets frame rate, rendering interval
 * and background running, and a quit handler raises a static flag other code can read.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace SellaTro
{
    public class CS_GlobalControllers : MonoBehaviour
    {
        public static CS_GlobalControllers GlobalControllersInstance;

        private void Awake()
        {
            // Settings are applied only by the first instance; later duplicates are destroyed.
            if (GlobalControllersInstance == null)
            {
                //SET FPS TO 60
                Application.targetFrameRate = 60;
                OnDemandRendering.renderFrameInterval = 1;

                //CONTINUE RUNNING IN BACKGROUND
                Application.runInBackground = true;

                GlobalControllersInstance = this;
            }
            else if (GlobalControllersInstance != this)
            {
                Destroy(gameObject);
            }

            //DON'T DESTROY ON LOAD
            DontDestroyOnLoad(gameObject);
        }

        protected void OnEnable()
        {
            CS_DebugModule.Debug("ON QUIT REGISTERED", false, false);

            // Application.quitting fires when the player exits, before shutdown.
            Application.quitting += AppIsQuitting;
        }

        internal static CS_GlobalCollections.ENUM_GameMode GameMode;
        internal static CS_GlobalCollections.ENUM_CharacterSheetMode CharacterSheetMode;
        /// <summary>
        /// Stays false until AppIsQuitting runs.
        /// </summary>
        public static bool AppQuitting = false;

        private void AppIsQuitting()
        {
            AppQuitting = true;

            CS_DebugModule.Debug("ON QUIT IS BEING FIRED - APP IS CLOSING DOWN", false, false);
        }
    }
}
