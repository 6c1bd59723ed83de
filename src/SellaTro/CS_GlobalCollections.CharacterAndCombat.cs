/*
 * Public enums for character sheets and combat, nested in CS_GlobalCollections. They cover item
 * display kinds, condition polarity, enhancement kinds, hit and damage display kinds, item
 * availability, d100 styles, playing-character forms, action display modes and stat kinds. Every
 * member carries an explicit number.
 */
namespace SellaTro {
    public static partial class CS_GlobalCollections {
        public enum ENUM_CombatItemDisplayType {
            /// <summary>
            /// No member takes 3, so casting an int 3 to this type gives an unnamed value and
            /// Enum.IsDefined returns false for it.
            /// </summary>
            Normal = 0,
            HasAmmo = 1,
            SpellLU = 2,
            Potion = 4,
            Thrown = 5,
            SpellIndividual = 6,
            Magical = 7
        }
        public enum ENUM_ConditionType : byte {
            NegativeCondition = 0,
            PositiveCondition = 1
        }
        public enum ENUM_EnhancementType {
            None = 0,
            ClassFeature = 1,
            Trait = 2,
            Feat = 3
        }
        public enum ENUM_HitDisplayType {
            /// <summary>
            /// Values are grouped by hundreds: 0 to 2 are Chance, 100 to 102 PerDam, 200 to 211
            /// GenDam and 300 to 304 Mess. Integer division by 100 therefore gives the group, e.g.
            /// GenDam_Acid is 206, and 206 / 100 = 2.
            /// </summary>
            Chance_DiceRoll = 0,
            Chance_CardDraw = 1,
            Chance_CoinFlip = 2,
            PerDam_SlashingBlood = 100,
            PerDam_PiercingBlood = 101,
            PerDam_BludgeoningBlood = 102,
            GenDam_Fire = 200,
            GenDam_Cold = 201,
            GenDam_Earth = 202,
            GenDam_Lightening = 203,
            GenDam_Explosion = 204,
            GenDam_Poison = 205,
            GenDam_Acid = 206,
            GenDam_Psychic = 207,
            GenDam_Necrotic = 208,
            GenDam_Radiant = 209,
            GenDam_Thunder = 210,
            GenDam_Force = 211,
            Mess_DamageDisplay = 300,
            Mess_HealDisplay = 301,
            Mess_RepairDisplay = 302, 
            Mess_XPChange = 303,
            Mess_GeneralMessage = 304
        }

        public enum ENUM_ItemAvailabilityType {
            AlwaysAvailable = 0,
            NotLearnedOnly = 1,
            LearnedOnly = 2,
            AttunedOnly = 3,
            LearnedNotLearned = 4,
            LearnedAttuned = 5
        }
        public enum ENUM_d100Type : byte {
            /// <summary>
            /// Byte-backed with values 0 to 2; d100 at 0 is what an unset field holds.
            /// </summary>
            d100 = 0,
            d10pc000Is100 = 1,
            d10pc000Is10 = 2
        }
        public enum ENUM_PlayingCharacterType {
            Character = 0,
            KnownShape = 1,
            Polymorph = 2,
            AnimalShape = 3
        }
        public enum ENUM_ShowActionMode {
            HideAction = 0,
            ShowHeaderAsAction = 1,
            ShowHeaderAndSeparateAction = 2
        }
        public enum ENUM_StatType {
            General = 0,
            Inspiration = 1,
            Tracker = 2,
            SpellCastingAbility = 3,
            CurrentLoad = 4,
            ArmourClass = 5,
            Speed = 6,
            Initiative = 7,
            SpellAttack = 8
        }
    }
}
