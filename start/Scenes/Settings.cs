// The scene files' part: Settings, help and the cloud test screen (rules: start/SceneParts.cs).
namespace SellaTroStart
{
    public static partial class SceneTable
    {
        static readonly (string Class, string Field, string Rule)[] SettingsParts =
        {
        };
    }
}
