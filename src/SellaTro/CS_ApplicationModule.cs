/*
 * Tears down the game's persistent objects and goes back to the startup scene, so the game
 * restarts from a fresh state.
 */
using UnityEngine;

namespace SellaTro
{
    public class CS_ApplicationModule : MonoBehaviour
    {
        internal static void Reboot()
        {
            CS_GlobalControllers.GameMode = CS_GlobalCollections.ENUM_GameMode.None;

            LeanTween TheLeanTween = GameObject.FindObjectOfType<LeanTween>();
            CodeStage.AntiCheat.Detectors.ObscuredCheatingDetector TheObscuredCheatingDetector = GameObject.FindObjectOfType<CodeStage.AntiCheat.Detectors.ObscuredCheatingDetector>();

            if (TheLeanTween != null)
                LeanTween.cancelAll();

            if (TheObscuredCheatingDetector != null)
                Destroy(TheObscuredCheatingDetector.gameObject);

            Reporter.Reporter.Created = false;

            // CS_SceneLoader marks itself DontDestroyOnLoad, so it has to be destroyed here. Once
            // destroyed it compares equal to null, which lets the startup scene's new loader claim
            // the instance in Awake.
            Destroy(CS_SceneLoader.SceneLoaderInstance.gameObject);
            Destroy(CS_GlobalControllers.GlobalControllersInstance.gameObject);
            Destroy(CS_GlobalCanvas.GlobalCanvasInstance.gameObject);

            UnityEngine.SceneManagement.SceneManager.LoadScene("SC___StartUp"); 
        }
    }
}
