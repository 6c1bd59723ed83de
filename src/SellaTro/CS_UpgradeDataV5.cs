using System.Collections;

using UnityEngine.Events;

namespace SellaTro
{
    /// <summary>
    /// THIS IS THE UPGRADE HISTORY
    /// THIS IS A SINGLE INSTANCE OF THAT HISTORY
    /// </summary>
    public class CS_UpgradeDataV5 : BC_UpgradeData
    {
        /// <summary>
        /// Unlike the V2_4 step, this one never calls the reboot callback, so no restart is asked
        /// for.
        /// </summary>
        protected override IEnumerator DoPreDataLoad_FileSystemUpdate(UnityAction _FinishedForceReboot)
        {
            //Needed this function to remove this cache file. It had to do with JSON changes that I caused, and I can't for the life of me
            //... figure out how to prevent it from getting broken. So since this file isn't needed anymore it got removed

            CS_UtilitiesModule.RemoveSpecificCache("ugm_cp_0001");

            // Yields one frame after the removal, then collects garbage before the coroutine ends.
            yield return null;
            System.GC.Collect();
        }
    }
}
