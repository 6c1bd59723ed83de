// The scene files' part: The network menu and the lobbies (rules: start/SceneParts.cs).
namespace SellaTroStart
{
    public static partial class SceneTable
    {
        static readonly (string Class, string Field, string Rule)[] LobbyParts =
        {
        };
    }
}
