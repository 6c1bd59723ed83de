



/*
 * Campaign-style bundle row that refuses installation until its base game set is installed.
 */
using SellaTro.Utilities.FileIO;

namespace SellaTro
{
    public class CS_BundleManagerCampaign : BC_BundleManagerType
    {
        protected override bool CanInstall()
        {
            // Checks for the directory named by formatting __JSON_GAMESET__ with BaseGameSetID. If
            // it is absent, an information dialog is shown and false is returned.
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET__, BaseGameSetID)))
            {
                CS_DialogModule.DialogController.DisplayInformationBox(string.Format("This campaign requires the gameset: {0}.  You must install {0} gameset before installing this campaign.", BaseGameSetID));

                return false;
            }
            return true;
        }
    }
}
