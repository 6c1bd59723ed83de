// The scene files' part: Game-set selection, character selection, creator, sheet and dice (rules: start/SceneParts.cs).
namespace SellaTroStart
{
    public static partial class SceneTable
    {
        static readonly (string Class, string Field, string Rule)[] CharacterParts =
        {
        };
    }
}
