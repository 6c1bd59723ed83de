// The scene files' part: The bundle manager (rules: start/SceneParts.cs).
namespace SellaTroStart
{
    public static partial class SceneTable
    {
        static readonly (string Class, string Field, string Rule)[] BundleParts =
        {
        };
    }
}
