// The scene files' part: The bundle manager (rules: start/SceneParts.cs).
namespace SellaTroStart
{
    public static partial class SceneTable
    {
        static readonly (string Class, string Field, string Rule)[] BundleParts =
        {
            // each panel holds its table (with the table's toggle) and its filter buttons, so switching the view hides the other's
            ("CS_BundleManagerController", "InstalledBundlesTable", "in:InstalledPanel"),
            ("CS_BundleManagerController", "FilterInstalledAll", "in:InstalledPanel"),
            ("CS_BundleManagerController", "FilterInstalledGameSets", "in:InstalledPanel"),
            ("CS_BundleManagerController", "FilterInstalledThemes", "in:InstalledPanel"),
            ("CS_BundleManagerController", "FilterInstalledMoods", "in:InstalledPanel"),
            ("CS_BundleManagerController", "FilterInstalledCampaigns", "in:InstalledPanel"),
            ("CS_BundleManagerController", "FilterInstalledLivingTableContent", "in:InstalledPanel"),
            ("CS_BundleManagerController", "FilterInstalledSpectatorContent", "in:InstalledPanel"),
            ("CS_BundleManagerController", "FilterInstalledTools", "in:InstalledPanel"),
            ("CS_BundleManagerController", "AvailableBundlesTable", "in:AvailablePanel"),
            ("CS_BundleManagerController", "FilterAvailableAll", "in:AvailablePanel"),
            ("CS_BundleManagerController", "FilterAvailableGameSets", "in:AvailablePanel"),
            ("CS_BundleManagerController", "FilterAvailableThemes", "in:AvailablePanel"),
            ("CS_BundleManagerController", "FilterAvailableMoods", "in:AvailablePanel"),
            ("CS_BundleManagerController", "FilterAvailableCampaigns", "in:AvailablePanel"),
            ("CS_BundleManagerController", "FilterAvailableLivingTableContent", "in:AvailablePanel"),
            ("CS_BundleManagerController", "FilterAvailableSpectatorContent", "in:AvailablePanel"),
            ("CS_BundleManagerController", "FilterAvailableTools", "in:AvailablePanel"),
            // each table's preview panel opens when asked (OpenBundlePreview)
            ("CS_BundleManagerInstalledBundleTable", "BundlePreview", "hidden"),
            ("CS_BundleManagerAvailableBundleTable", "BundlePreview", "hidden"),
            // the global canvas's progress box and busy box (shown while a pack installs, updates, is removed or reindexed) hold their texts
            ("CS_OverlayAnimationsModule", "ProgressBoxGameObject", "hidden"),
            ("CS_OverlayAnimationsModule", "ProgressBoxTitle", "in:ProgressBoxGameObject"),
            ("CS_OverlayAnimationsModule", "ProgressBoxDetail", "in:ProgressBoxGameObject"),
            ("CS_OverlayAnimationsModule", "BusyRotator", "in:BusyCanvas"),
            ("CS_OverlayAnimationsModule", "BusyMessage", "in:BusyCanvas"),
        };
    }
}
