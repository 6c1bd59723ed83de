namespace SellaTro
{
    /// <summary>
    /// Character sheet states shared with the panels that show a character outside the sheet.
    /// </summary>
    public static class CS_CharacterSheet
    {
        public enum ENUM_SubMenuStates
        {
            CharacterStats,
        }
    }
}
