using Crosstales.Common.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Util;
using UnityEngine;
using UnityEngine.Events;

namespace Crosstales.DJ.Tool
{
    /// <summary>Unity event for a reached loop position.</summary>
    [System.Serializable]
    public class LoopPositionReachedEvent : UnityEvent { }
}
