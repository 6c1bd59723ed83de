namespace SellaTro
{
    /// <summary>
    /// THIS IS THE UPGRADE HISTORY
    /// THIS IS A SINGLE INSTANCE OF THAT HISTORY
    /// This step changes no files or data; BC_UpgradeData records its version.
    /// </summary>
    public class CS_UpgradeDataV7_9 : BC_UpgradeData
    {
    }
}
