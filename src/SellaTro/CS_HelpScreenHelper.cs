using UnityEngine.UI;
using UnityEngine;

namespace SellaTro
{
    /// <summary>
    /// This class handles the data for each help instance.
    /// Each CS_HelpScreenHelper (HelpButton) will tie into the CS_HelpScreen as per the programmer/developer.
    /// Inherited instances have been set up to do specific extra functions related to the page being displayed.
    /// </summary>
    public class CS_HelpScreenHelper : MonoBehaviour
    {
        /// <summary>
        /// Inspector fields; HelpButton must be assigned or Start throws when adding the listener.
        /// </summary>
        [Header("Main Helper")]
        public Button HelpButton = null;
        public GameObject HelpScreenPrefab = null;

        /// <summary>
        /// Left empty, the help button opens the text popup without offering a video.
        /// </summary>
        public string YouTubeLink = "";

        /// <summary>This function is inherited to also do extra functions related to the help screen prefab.</summary>
        public virtual void Start()
        {
            // Then tell the HelpScreen to prepare ready for this instance...
            CS_HelpScreen.HelpScreenInstance.AssignHelpPrefab(this, HelpScreenPrefab);

            // Every help button routes to the single shared popup, which shows whatever helper
            // assigned last.
            HelpButton.onClick.AddListener(() => {CS_HelpScreen.HelpScreenInstance.OpenHelpScreen();});
        }
    }
}
