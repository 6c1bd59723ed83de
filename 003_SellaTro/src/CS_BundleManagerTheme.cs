using UnityEngine;
using SellaTro.Data.DS_BundlesJSON;
using SellaTro.Data.DS_PackIndex;

namespace SellaTro
{
    /// <summary>
    /// Script that handles the theme bundle row
    /// </summary>
    public class CS_BundleManagerTheme : BC_BundleManagerType
    {
    }
}
