using UnityEngine;
using Crosstales.Common.Util;
using Crosstales.DJ.Util;

namespace Crosstales.Common.Util
{
    /// <summary>Controls which objects are disabled if the game loses focus.</summary>
    [DisallowMultipleComponent]
    public class BackgroundController : MonoBehaviour
    {
        #region Variables

        /// <summary>Selected objects to disable in the background for the controller.</summary>
        [Tooltip("Selected objects to disable in the background for the controller.")]
        public GameObject[] Objects;
        bool isFocused;

        #endregion
    }
}
