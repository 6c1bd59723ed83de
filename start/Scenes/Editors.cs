// The scene files' part: The game-set editors and the spectator designer (rules: start/SceneParts.cs).
namespace SellaTroStart
{
    public static partial class SceneTable
    {
        static readonly (string Class, string Field, string Rule)[] EditorParts =
        {
        };
    }
}
