// The scene files' part: Settings, help and the cloud test screen (rules: start/SceneParts.cs).
namespace SellaTroStart
{
    public static partial class SceneTable
    {
        /// <summary>The cloud test screen (002 Cloud/CS_PlayFabTests): no code loads it; the start's --cloud-tests option does, after start-up.</summary>
        public const string CloudTestsScene = "SC__PlayFabTests";

        static readonly (string Class, string Field, string Rule)[] SettingsParts =
        {
            // each general control sits in its own row; the network rows start hidden and are shown from the player tier (Start :183-196)
            ("CS_SettingsController", "BroadcastNameInput", "in:BroadcastNameRow"),
            ("CS_SettingsController", "BroadcastNameRow", "hidden"),
            ("CS_SettingsController", "AllowNetworkPlay", "in:AllowNetworkPlayRow"),
            ("CS_SettingsController", "EnableDebugMode", "in:AllowNetworkPlayRow"),
            ("CS_SettingsController", "AllowNetworkPlayRow", "hidden"),
            ("CS_SettingsController", "ConnectionMethodDropdown", "in:ConnectionMethodRow"),
            ("CS_SettingsController", "ConnectionMethodRow", "hidden"),
            ("CS_SettingsController", "ReceiveNetworkSoundCues", "hidden"),
            // stored as indices: 0 is off (no network play, no connection method), above 0 on (CS_NetworkController :128-129)
            ("CS_SettingsController", "AllowNetworkPlay", "options:Disabled|Enabled"),
            ("CS_SettingsController", "ConnectionMethodDropdown", "options:Disabled|Enabled"),
            ("CS_SettingsController", "SoundQualityDropdown", "options:Low|Medium|High"),
            // the help page each helper hands to the help screen, which makes its one copy in the help canvas (CS_HelpScreen.AssignHelpPrefab)
            ("CS_HelpScreenHelper", "HelpScreenPrefab", "prefab:"),
        };
    }
}
