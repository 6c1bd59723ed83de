/*
 * Internal enum of character-sheet change kinds, numbered explicitly from XP at 0 to NoteUpdate at
 * 10 in listed order.
 */
namespace SellaTro {
    public static partial class CS_GlobalCollections {
        internal enum ENUM_CharacterSheetChangeMode {
            XP = 0, 
            Inspiration = 1,
            HP = 2, 
            SpellSlots = 3,
            Ammo = 4,
            EquipmentQty = 5,
            HPMax = 6,
            HitDice = 7,
            TraitFeatureUse = 8,
            QuestUpdate = 9,
            NoteUpdate = 10
        }
    }
}
