// The scene files' part: The network menu and the lobbies (rules: start/SceneParts.cs).
namespace SellaTroStart
{
    public static partial class SceneTable
    {
        static readonly (string Class, string Field, string Rule)[] LobbyParts =
        {
            // the join panel holds the server list, the manual address and the pass phrase: shown by JOIN, hidden at start and by its cancel
            // (a new pass phrase rebuilds the list it shows, CS_NetworkController :361-363)
            ("CS_NetworkController", "AvailableServerButtonRoot", "in:AvailableServersPanel"),
            ("CS_NetworkController", "AvailableServerCancel", "in:AvailableServersPanel"),
            ("CS_NetworkController", "AvailableServerHelp", "in:AvailableServersPanel"),
            ("CS_NetworkController", "RefreshServersButton", "in:AvailableServersPanel"),
            ("CS_NetworkController", "ManualConnectInput", "in:AvailableServersPanel"),
            ("CS_NetworkController", "ManualConnectButton", "in:AvailableServersPanel"),
            ("CS_NetworkController", "ChangeJoinPassPhraseButton", "in:AvailableServersPanel"),
            ("CS_NetworkController", "PassPhraseDisplay", "in:AvailableServersPanel"),
            // a LAN or remote server's row, and the new game's channel dialog (GetServers :526, GetRemoteServerInfo :463)
            ("CS_NetworkController", "ServerPointPrefab", "prefab:CS_ServerPoint"),
            ("CS_NetworkController", "ChannelPopupPrefab", "prefab:CS_NewGameDialog"),
            // the GM lobby's player details panel shows the player's character info (OpenPlayerDetails :306-312, RefreshOpenPlayerDetailPanel :284-299)
            ("CS_GamesMasterLobby", "ViewCharacterInfo", "in:ViewPlayerDetailsPanel"),
        };
    }
}
