namespace SellaTro
{
    /// <summary>
    /// Scene names handed to the scene loader.
    /// </summary>
    public static class SceneNames
    {
        public const string SC__MainMenu = "SC__MainMenu";
    }
}
