
namespace SellaTro
{
    /// <summary>
    /// Script that handles the theme bundle row
    /// </summary>
    public class CS_BundleManagerTheme : BC_BundleManagerType
    {
    }
}
