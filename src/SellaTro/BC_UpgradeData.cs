/*
 * Runs one data-version upgrade step as a coroutine, either before data loads or after it, with
 * subclasses overriding the two empty hooks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    public class BC_UpgradeData : ScriptableObject
    {
        /// <summary>
        /// Only the post-load path stores _Version as the new DataVersion and saves it, so a
        /// pre-load step leaves the stored version unchanged; _FinishedForceReboot goes to the hook
        /// as given.
        /// </summary>
        internal IEnumerator UpgradeDataVersion(bool _PreDataLoadUpgrade, int _Version, UnityAction _FinishedForceReboot)
        {
            if (_PreDataLoadUpgrade)
            {
                CS_DebugModule.Heading($"<color=green>UPGRADING PRE-LOAD DATA</color> TO VERSION {_Version}");
                yield return DoPreDataLoad_FileSystemUpdate(_FinishedForceReboot);
                CS_DebugModule.HeadingEnd($"<color=green>UPGRADING PRE-LOAD DATA</color> TO VERSION {_Version}");
                yield return null;
            }
            else
            {
                CS_DebugModule.Heading($"<color=green>UPGRADING TO DATA</color> VERSION {_Version}");
                yield return DoPostDataLoad_DataUpgrade(_FinishedForceReboot);
                CS_GlobalData.GlobalDataInstance.VersionsData.VersionsJSON.DataVersion = _Version;
                CS_GlobalData.GlobalDataInstance.VersionsData.SaveJSON();
                CS_DebugModule.HeadingEnd($"<color=green>UPGRADING TO DATA</color> VERSION {_Version}");
            }
            yield return null;
        }

        /// <summary>
        /// Both default hooks wait one frame and do nothing else.
        /// </summary>
        protected virtual IEnumerator DoPreDataLoad_FileSystemUpdate(UnityAction _FinishedForceReboot)
        {
            yield return null;
        }

        protected virtual IEnumerator DoPostDataLoad_DataUpgrade(UnityAction _FinishedForceReboot)
        {
            yield return null;
        }
    }
}
