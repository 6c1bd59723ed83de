namespace SellaTro
{
    /// <summary>
    /// Named positions in the game set's common lists (DS_RulesReferencesJSON).
    /// </summary>
    public static class DS_CommonReferences
    {
        /// <summary>
        /// Index into RulesReferencesJSON.MainCommonAttributes. Position 8 holds the short hit
        /// points label that the character sheet shows above the HP figures.
        /// </summary>
        public enum ENUM_Main_CommonReferences
        {
            ColTitle_HP = 8
        }
    }
}
