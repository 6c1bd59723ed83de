

/*
 * Game-set bundle row that refuses removal while anything still depends on the game set. Campaigns
 * are checked first, then characters, and the first failure shows its message and stops.
 */
using SellaTro.Utilities.FileIO;

namespace SellaTro
{
    public class CS_BundleManagerGameSet : BC_BundleManagerType
    {
        /// <summary>
        /// Both checks query the DLC module using the ID label's text. Only when neither campaigns
        /// nor characters are attached does it return true.
        /// </summary>
        protected override bool CanRemove()
        {
            if (CS_GlobalBundles.GlobalBundlesInstance.DLCModule.GameSetHasCampaigns(ID.text))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("This gameset has campaigns.  You must remove all attached campaigns before you can remove the gameSet.");

                return false;
            }
            if (CS_GlobalBundles.GlobalBundlesInstance.DLCModule.GameSetHasCharacters(ID.text))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("This gameset has characters.  You must remove all attached characters before you can remove the gameSet.");

                return false;
            }
            return true;
        }
    }
}
