// The scene files' part: device sync (SC__SyncDevices) and the server functions' scene links (rules: start/SceneParts.cs).
namespace SellaTroStart
{
    public static partial class SceneTable
    {
        static readonly (string Class, string Field, string Rule)[] SyncParts =
        {
            // the scene's server functions refer to its sync controller (the RFCs of CS_ServerSyncFunctions hand on to it)
            ("CS_SyncDevicesController", "", "into:CS_ServerSyncFunctions.SyncDevicesController"),
            // the sync options sit in the right panel, shown on the master and on a slave when the master toggles slave-sync
            ("CS_SyncDevicesController", "SyncSettingsButton", "in:RightSyncControlPanel"),
            ("CS_SyncDevicesController", "SyncGameSetButton", "in:RightSyncControlPanel"),
            ("CS_SyncDevicesController", "SyncBackupFileButton", "in:RightSyncControlPanel"),
            ("CS_SyncDevicesController", "RestoresAvailable", "in:RightSyncControlPanel"),
            // the server functions (in the global prefab) hold no spectator layout until the spectator engine's scene gives them its own:
            // its layout of character panels (one per player, and the enlarged one of InfoDisplay)
            ("CS_ServerGeneralFunctions", "SpectatorLayout", "empty"),
            ("CS_ServerCharacterFunctions", "SpectatorLayout", "empty"),
            ("CS_ServerSpectatorFunctions", "SpectatorLayout", "empty"),
            ("CS_SpectatorStreamingEngine", "", "holds:CS_SpectatorLayout"),
            ("CS_SpectatorLayout", "", "into:CS_ServerGeneralFunctions.SpectatorLayout"),
            ("CS_SpectatorLayout", "", "into:CS_ServerCharacterFunctions.SpectatorLayout"),
            ("CS_SpectatorLayout", "", "into:CS_ServerSpectatorFunctions.SpectatorLayout"),
            ("CS_SpectatorLayout", "LargeCharacterPanel", "prefab:CS_SpectatorCharacterPanel"),
            ("CS_SpectatorLayout", "SmallCharacterPanel", "prefab:CS_SpectatorCharacterPanel"),
            ("CS_SpectatorLayout", "WideCharacterPanel", "prefab:CS_SpectatorCharacterPanel"),
            ("CS_SpectatorLayout", "InfoDisplay", "holds:CS_SpectatorCharacterPanel"),
            ("CS_SpectatorLayout", "InfoDisplay", "hidden"),
        };
    }
}
