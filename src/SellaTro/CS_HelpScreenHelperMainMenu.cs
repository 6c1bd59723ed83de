using UnityEngine;

namespace SellaTro
{
    /// <summary>
    /// This class handles the single instance from which other menus will use to then inherit to set up their context.
    /// </summary>
    public class CS_HelpScreenHelperMainMenu : CS_HelpScreenHelper
    {
        /// <summary>
        /// The first-time prompt only appears when this link is non-empty and the saved flag is
        /// still set.
        /// </summary>
        [Header("Main Menu Special Helper")]
        public string YouTubeLinkMainMenu = "";


        /// <summary>This function is virtual so the inherited class can do other special functions related to other help-based prefab.</summary>
        public override void Start()
        {
            // Firstly, call our base class so it can sort out the HelpScreen tie-in and help button prompt...
            base.Start();

            // Now show the popup for the special menu if the player hasn't seen it yet...
            if (CS_GlobalData.GlobalDataInstance.ManualData.ManualJSON.HelpDisplay.DisplayMainScreenHelp && YouTubeLinkMainMenu.Length > 0)
            {
                // The same AskQuestion call as the help screen, with Close, opt-out and watch
                // choices in that button order.
                ModalPanelDetails _Details = new ModalPanelDetails("", "<color=yellow><b>First Time Help</b></color><br>Would you like to watch the<br>UGM <b><u>Main Overview</u></b>?");
                _Details.Button1Details = new EventButtonDetails("Close", delegate {});
                // Only this button clears the flag; Close and Watch Help leave it set so the
                // prompt returns next time.
                _Details.Button2Details = new EventButtonDetails("Don't Show Again", delegate {AskToNotShowAgain();});
                _Details.Button3Details = new EventButtonDetails("Watch Help", delegate {Application.OpenURL(YouTubeLinkMainMenu);});
                CS_DialogModule.DialogController.AskQuestion(_Details, true);
            }
        }

        /// <summary>Handle when the big YES / NO modal popup comes back with the answer for this special NOT SHOW AGAIN condition.</summary>
        private void AskToNotShowAgain()
        {
            // Persisted at once so the choice survives a restart.
            CS_GlobalData.GlobalDataInstance.ManualData.ManualJSON.HelpDisplay.DisplayMainScreenHelp = false;
            CS_GlobalData.GlobalDataInstance.ManualData.SaveJSON();
        }



    }
}
