
namespace SellaTro
{
    /// <summary>
    /// Script that handles the mood bundle row
    /// </summary>
    public class CS_BundleManagerMood : BC_BundleManagerType
    {
    }
}
