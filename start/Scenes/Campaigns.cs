// The scene files' part: Campaign selection, NPCs, chapters, locations, areas and the campaign player (rules: start/SceneParts.cs).
namespace SellaTroStart
{
    public static partial class SceneTable
    {
        static readonly (string Class, string Field, string Rule)[] CampaignParts =
        {
        };
    }
}
