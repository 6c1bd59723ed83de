/*
 * Public enum of sheet modes, numbered implicitly from None at 0 to CampaignPlayerMonster at 6.
 */
namespace SellaTro {
    public static partial class CS_GlobalCollections{
        public enum ENUM_CharacterSheetMode {
            None,
            Character,
            NPC,
            Monster,
            CampaignPlayerNPC,
            CampaignPlayerCharacter,
            CampaignPlayerMonster
        }
    }
}
