using UnityEngine;
using SellaTro.Data.DS_BundlesJSON;

namespace SellaTro
{
    /// <summary>
    /// Script that handles the mood bundle row
    /// </summary>
    public class CS_BundleManagerMood : BC_BundleManagerType
    {
    }
}
