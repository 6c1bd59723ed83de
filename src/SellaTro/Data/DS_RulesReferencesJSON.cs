/*
 * Holds the game's rules reference tables as serializable lists of small nested row classes, one
 * list per table (skills, abilities, alignments, item types, spell levels, rolls, encumbrance,
 * travel, traps, monsters and more), plus string or int indexes built over five of them.
 * RebuildLookup must run after the lists are loaded. It empties or creates each index and maps a
 * key field of every row to that row's list position, so the indexes go stale if a list is later
 * reordered, added to or trimmed. Challenge ratings are kept as whole thousandths in the data and
 * turned into a float by Unity's serialization callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static SellaTro.CS_GlobalCollections;

/*************
 * Nonagon Prototype
 * Game Rules Reference Data Store
 * Ver 0.001   2023-12-06     Creation of File / Classes
 *************/

namespace SellaTro.Data
{
    //**** Rules Reference Data Store
    [Serializable]
    public class DS_RulesReferencesJSON : I_JSONable
    {
        /// <summary>
        /// Maps each skill row's Lookup string to its index in SkillStatData, ignoring case; filled
        /// by RebuildLookup.
        /// </summary>
        public Dictionary<string, int> LookUpSkills;
        /// <summary>
        /// Maps each ability row's Abbr, not its Lookup, to its index in AbilityStatData, ignoring
        /// case.
        /// </summary>
        public Dictionary<string, int> LookUpAbilities;
        /// <summary>
        /// Each alignment is entered twice, once under its Abbr and once under its Name, with both
        /// keys pointing to the same index, so a caller can resolve either form; e.g. the fourth
        /// row gives two keys that both return 3.
        /// </summary>
        public Dictionary<string, int> LookUpAlignments;
        /// <summary>
        /// Maps each item type's Abbr to its index in ItemTypes, ignoring case.
        /// </summary>
        public Dictionary<string, int> LookUpItemTypes;
        /// <summary>
        /// Maps the integer Lookup of each SpellLevelTable row to its index; the keys are plain
        /// ints, so no comparer is passed.
        /// </summary>
        public Dictionary<int, int> LookUpSpellLevels;
        /// <summary>
        /// Static, so the value belongs to the type and is shared by every loaded copy of the rules
        /// data rather than held per instance.
        /// </summary>
        public static ENUM_d100Type D100Behaviour = ENUM_d100Type.d10pc000Is100;

        /// <summary>
        /// Created up front so the header is not null on a freshly constructed store, before any
        /// data is loaded.
        /// </summary>
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        //Component
        [Serializable]
        public class DS_RulesReferenceFields
        {
            public string Name;
            public string Abbr;
            /// <summary>
            /// The initialisers give a -10 to 30 range, which stays in place for any row whose
            /// loaded data does not overwrite the limits.
            /// </summary>
            public int LowerLimit = -10;
            public int UpperLimit = 30;
            public int Order;
            /// <summary>
            /// Widget and Zone are bytes, so each holds only 0 to 255; new rows start at 0 and 1.
            /// </summary>
            public byte Widget = 0;
            public byte Zone = 1;
            [TextArea(1, 10)]
            public string Description;
        }
        /// <summary>
        /// A name and description row that is the base of several row classes below; those
        /// subclasses add Abbr, Lookup, limits or order fields, so lists of the derived types still
        /// carry these two fields.
        /// </summary>
        [Serializable]
        public class DS_RulesReferenceBasicNameDescData
        {
            public string Name;
            [TextArea(1, 10)]
            public string Description;
        }
        /// <summary>
        /// Adds an abbreviation and a string Lookup key. LookUpSkills indexes Lookup through the
        /// skill subclass, while the alignment and item-type indexes use Abbr instead.
        /// </summary>
        [Serializable]
        public class DS_RulesReferenceBasicNameDescAbbrWithStrLookupData : DS_RulesReferenceBasicNameDescData
        {
            public string Abbr;
            public string Lookup;
        }
        /// <summary>
        /// Enabled starts true, so a source row stays enabled unless its data sets it false.
        /// </summary>
        [Serializable]
        public class DS_RulesReferenceSourceLookupData
        {
            public string Name;
            [TextArea(1, 10)]
            public string Description;
            public string Lookup;
            public string DisplayStyle;
            public bool Enabled = true;
        }
        [Serializable]
        public class DS_RulesReferenceIDDetailData
        {
            public string ID;
            public string Detail;
        }
        /// <summary>
        /// An integer ID with detail text, used by ItemAvailability and the three area-of-effect
        /// lists; the only constructor takes both values, so code that builds rows by hand must
        /// supply them.
        /// </summary>
        [Serializable]
        public class DS_RulesReferenceIDIntDetailData
        {
            public int ID;
            public string Detail;
            public DS_RulesReferenceIDIntDetailData(int _ID, string _Detail)
            {
                ID = _ID;
                Detail = _Detail;
            }
        }
        [Serializable]
        public class DS_RulesReferenceSpeedLookupData
        {
            public string Name;
            [TextArea(1, 10)]
            public string Description;
            public string Lookup;
            public string Unit;
        }
        /// <summary>
        /// Adds the same -10 to 30 default limits as DS_RulesReferenceFields; AbilityStatData uses
        /// this row type directly and SkillStatData uses it through its subclass.
        /// </summary>
        [Serializable]
        public class DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData : DS_RulesReferenceBasicNameDescAbbrWithStrLookupData
        {
            public int LowerLimit = -10;
            public int UpperLimit = 30;
        }
        /// <summary>
        /// Like the string-lookup row but with an int Lookup. SpellLevelTable uses this type, and
        /// that int becomes the key in LookUpSpellLevels, so two rows with the same level number
        /// make RebuildLookup throw.
        /// </summary>
        [Serializable]
        public class DS_RulesReferenceBasicNameDescAbbrWithIntLookupData : DS_RulesReferenceBasicNameDescData
        {
            public string Abbr;
            public int Lookup;
        }
        /// <summary>
        /// Index and SourceID identify a main roll; Value and ActionScript are kept as plain
        /// strings and are not parsed here.
        /// </summary>
        [Serializable]
        public class DS_RulesReferenceRollsMainSetup
        {
            public int Index;
            public string Name;
            public string SourceID;
            [TextArea(1, 10)]
            public string Description;
            public string Value;
            public string ActionScript;

            public List<string> SpecialRolls = new List<string>(); //Name, Description, Value
        }
        [Serializable]
        public class DS_RulesReferenceRollsSpecialSetup
        {
            public string Name;
            public string SourceID;
            [TextArea(1, 10)]
            public string Description;
            public string Value;
            public string ActionScript;

            public bool ShowInCustomRolls = false; //If true then visible in Custom Roll List
        }
        [Serializable]
        public class DS_RulesReferenceBasicNameDescAbbrWithIntLookupDataWithInt : DS_RulesReferenceBasicNameDescData
        {
            public string Abbr;
            public int Lookup;
            public int Integer;
            public int Integer2;
        }
        [Serializable]
        public class DS_RulesReferenceBasicNameDescAbbrWithStrLookupDataWithInt : DS_RulesReferenceBasicNameDescData
        {
            public string Lookup;
            public int Integer;
            public int Integer2;
        }
        /// <summary>
        /// Adds Order to the string-lookup row. ItemTypes and RarityData both use this type, but
        /// RebuildLookup indexes ItemTypes by Abbr and builds no index for RarityData.
        /// </summary>
        [Serializable]
        public class DS_RulesReferenceBasicNameDescAbbrWithStrAndOrderLookupData : DS_RulesReferenceBasicNameDescAbbrWithStrLookupData
        {
            public int Order;
        }
        /// <summary>
        /// Sub-type rows add Order and a ParentItem string; nothing here links ParentItem to
        /// ItemTypes, so matching a row to its parent is left to the code that reads it.
        /// </summary>
        [Serializable]
        public class DS_RulesReferenceBasicNameDescAbbrWithStrAndOrderSubLookupData : DS_RulesReferenceBasicNameDescAbbrWithStrLookupData
        {
            public int Order;
            public string ParentItem;
        }
        /// <summary>
        /// A skill row carries the ability limit and lookup fields plus BaseAbility; its Lookup
        /// field, not Abbr, is the key in LookUpSkills.
        /// </summary>
        [Serializable]
        public class DS_RulesReferenceSkillStatsData : DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData
        {
            public string BaseAbility;
        }
        [Serializable]
        public class DS_RulesReferenceXPLevelUpData
        {
            public int Level;
            public int Experience;
            public int Bonus;
        }
        /// <summary>
        /// One row per band of ability scores, from LowerLevel to UpperLevel, with the Modifier for
        /// that band; how a score is matched to a band is left to the code that reads the table.
        /// </summary>
        [Serializable]
        public class DS_RulesReferenceAbilityScoreModData
        {
            public int LowerLevel;
            public int UpperLevel;
            public int Modifier;
        }
        /// <summary>
        /// Colour starts as "white". AbilityDisadvantage has no initialiser, so it is null unless
        /// the loaded data supplies a list.
        /// </summary>
        [Serializable]
        public class DS_RulesReferenceEncumbranceData
        {
            public string Name;
            public string Colour = "white";
            public bool CantMove;
            public int Multiplier;
            public string BaseAbility;
            public int MovementPenalty;
            public List<string> AbilityDisadvantage;
        }
        [Serializable]
        public class DS_RulesReferenceStartingWealthData
        {
            public int Qty = 1;
            public string Roll = "";
            public int Multiplier = 1;
            public string Coinage = "";
        }
        [Serializable]
        public class DS_RulesReferenceTravelPaceData
        {
            public string Name;
            public string DistPerMin;
            public string DistPerHour;
            public string DistPerDay;
            public string Effect;
        }
        [Serializable]
        public class DS_RulesReferenceTravelUnitSizeData
        {
            public string Name;
            public string Unit;
            public string Size;
            public string FastSpeed;
            public string NormalSpeed;
            public string SlowSpeed;
        }
        /// <summary>
        /// Each currency type carries its own list of exchange costs; the cost strings are stored
        /// as written and are not parsed here.
        /// </summary>
        [Serializable]
        public class DS_RulesReferenceExchangeTypeData
        {
            public string Name;
            public string Abbr;
            public List<DS_RulesReferenceExchangeTypeCostData> Exchanges;
        }
        [Serializable]
        public class DS_RulesReferenceExchangeTypeCostData
        {
            public string Cost;
            public string Abbr;
        }
        [Serializable]
        public class DS_RulesReferenceTrapSaveAndBonusData
        {
            public string Name;
            public int LowerSaveDC;
            public int UpperSaveDC;
            public int AttackLowerBonus;
            public int AttackUpperBonus;
            public List<DS_RulesReferenceTrapDamageData> Damage;
        }
        [Serializable]
        public class DS_RulesReferenceTrapDamageData
        {
            public int LowerCharLevel;
            public int UpperCharLevel;
            public string DamageDice;
        }
        [Serializable]
        public class DS_RulesReferenceHDBySizeData
        {
            public string MonsterSize;
            public string HitDice;
            public int AvgHPPerDie;
        }
        /// <summary>
        /// Keeps the challenge rating in the data as an int of thousandths and exposes it as a
        /// float through Unity's serialization callbacks, so fractional ratings can be written as
        /// whole numbers.
        /// </summary>
        [Serializable]
        public class DS_RulesReferenceCRData : ISerializationCallbackReceiver
        {
            [SerializeField]
            private int ChallengeRating;
            /// <summary>
            /// Not serialized. The value is valid only after OnAfterDeserialize has run, and it
            /// must be set before serializing, because OnBeforeSerialize overwrites ChallengeRating
            /// from it.
            /// </summary>
            [NonSerialized]
            public float ChallengeRating_Int;
            public int XP;
            public int ProfBonus;

            // Called after deserialized
            public void OnAfterDeserialize()
            {
                // Dividing by 1000f makes this a floating-point division: a stored 250 becomes
                // 0.25, whereas integer division would give 0.
                ChallengeRating_Int = ChallengeRating / 1000f;
            }
            // Called before serialized
            public void OnBeforeSerialize()
            {
                // Scales back up and rounds to the nearest int, so 0.25 becomes 250, and a float
                // error such as 0.12499 times 1000 (124.99) still lands on 125.
                ChallengeRating = Convert.ToInt32(ChallengeRating_Int * 1000f);
            }
        }
        /// <summary>
        /// Area-of-effect settings, embedded in each spell row. Size starts as a zero Vector3Int
        /// and the int fields start at 0 unless the data sets them.
        /// </summary>
        [Serializable]
        public class DS_AreaOfEffect
        {
            public int Targets;
            public int Range;
            public int Type = 0;
            public Vector3Int Size = new Vector3Int();
            public int Ray = 0;
            public int Effect = 0;


        }
        /// <summary>
        /// The transfer flags all default to true, and the two name lists start empty rather than
        /// null.
        /// </summary>
        [Serializable]
        public class DS_ShapeChangeTransfer
        {
            public bool XP = true;
            public bool ResetHP = true;
            public bool HD = true;
            public List<string> Abilities = new List<string>();
            public List<string> Skills = new List<string>();
        }


        //AVAILABLE SOURCES
        public List<DS_RulesReferenceSourceLookupData> AvailableSources;
        //TITLES AND HEADERS USED
        public List<string> TitlesAndHeaders;
        //COMMON BUTTONS USED
        public List<string> MainCommonButtons;
        public List<string> MainCommonAttributes;
        //COMMON ROLLS USED
        public List<DS_RulesReferenceRollsMainSetup> RollsMain;
        public List<DS_RulesReferenceRollsSpecialSetup> RollsSpecial;
        //FIELDS
        public List<DS_RulesReferenceFields> Fields;
        //HEALTH STATS
        public List<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData> HealthStatData;
        //ABILITY STATS
        public List<DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData> AbilityStatData;
        //SKILL STATS
        public List<DS_RulesReferenceSkillStatsData> SkillStatData;
        //GENDER SELECTION
        public List<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData> GenderData;
        //COMBAT STATS
        public List<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData> CombatStatData;
        //MAGIC STATS
        public List<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData> MagicStatData;
        //XP LEVEL-UP DATA
        public List<DS_RulesReferenceXPLevelUpData> XPLevelData;
        //ENCUMBRANCE DATA
        public List<DS_RulesReferenceEncumbranceData> EncumbranceData;
        //LOAD DATA
        public List<DS_RulesReferenceBasicNameDescData> LoadData;
        //SPEED DATA
        public List<DS_RulesReferenceSpeedLookupData> SpeedData;
        //CHARACTER STATUS
        public List<DS_RulesReferenceBasicNameDescAbbrWithStrLookupDataWithInt> CharacterStatus;
        //SAVING THROW DATA
        public List<DS_RulesReferenceBasicNameDescData> SavingThrowData;
        //ABILITY SCORE MODIFIER
        public List<DS_RulesReferenceAbilityScoreModData> AbilityScoreModifierTable;
        //Resting
        public List<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData> Resting;
        //Reset Triggers
        public List<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData> ResetTriggers;
        //COMBAT ACTIONS
        public List<DS_RulesReferenceBasicNameDescData> CombatActions;
        //ORDER OF COMBAT
        public List<DS_RulesReferenceBasicNameDescData> OrderOfCombat;
        //ALIGNMENT
        public List<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData> Alignments;
        //DAMAGE TYPES
        public List<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData> DamageTypes;
        //ITEM AVAILABILITY
        public List<DS_RulesReferenceIDIntDetailData> ItemAvailability;
        //CREATURE SIZE
        public List<DS_RulesReferenceBasicNameDescData> CreatureSize;
        //COVER
        public List<DS_RulesReferenceBasicNameDescData> Cover;
        //ITEM TYPE
        public List<DS_RulesReferenceBasicNameDescAbbrWithStrAndOrderLookupData> ItemTypes;
        //ITEM SUBTYPE
        public List<DS_RulesReferenceBasicNameDescAbbrWithStrAndOrderSubLookupData> ItemSubTypes;
        //ITEM ATTRIBUTES
        public List<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData> ItemAttribs;
        //ITEM RARITY
        public List<DS_RulesReferenceBasicNameDescAbbrWithStrAndOrderLookupData> RarityData;
        //EQUIPMENT PROPERTIES
        public List<DS_RulesReferenceBasicNameDescData> EquipmentPropertiesData;
        //AREA OF EFFECT TYPE
        public List<DS_RulesReferenceIDIntDetailData> AOETypes;
        //AREA OF EFFECT RAYS
        public List<DS_RulesReferenceIDIntDetailData> AOERays;
        //AREA OF EFFECT EFFECTS
        public List<DS_RulesReferenceIDIntDetailData> AOEEffects;
        //CURRENCY EXCHANGE
        public List<DS_RulesReferenceExchangeTypeData> CurrencyExchangeTable;
        //SPELL LEVEL TABLE
        public List<DS_RulesReferenceBasicNameDescAbbrWithIntLookupData> SpellLevelTable;
        //DIFFICULTY CLASS TABLE
        public List<DS_RulesReferenceBasicNameDescAbbrWithIntLookupDataWithInt> DifficultyClassTable;
        //TRAVEL PACE
        public List<DS_RulesReferenceTravelPaceData> TravelPaceData;
        //TRAVEL TIME UNITS
        public List<DS_RulesReferenceTravelUnitSizeData> TravelUnitsData;

        //Trap Save and Damage Table
        public List<DS_RulesReferenceTrapSaveAndBonusData> TrapSaveDamageData;

        // Monster Hit Points by Size
        public List<DS_RulesReferenceHDBySizeData> MonsterHDBySizeData;

        //Monster Challenge
        public List<DS_RulesReferenceCRData> MonsterCRData;

        //Monster Types
        public List<DS_RulesReferenceBasicNameDescData> MonsterTypeData;

        //Monster Categories
        public List<DS_RulesReferenceBasicNameDescData> MonsterCategoryData;

        //Monster Senses
        public List<DS_RulesReferenceBasicNameDescData> MonsterSensesData;

        //Monster Traits
        public List<DS_RulesReferenceBasicNameDescData> MonsterTraitsData;

        //Monster Actions
        public List<DS_RulesReferenceBasicNameDescData> MonsterActionsData;

        //Monster Reactions
        public List<DS_RulesReferenceBasicNameDescData> MonsterReactionsData;

        //Monster Limited Use Abilities
        public List<DS_RulesReferenceBasicNameDescData> MonsterLimitedUseData;

        //Monster Legendary Actions
        public List<DS_RulesReferenceBasicNameDescData> MonsterLegendaryData;

        /// <summary>
        /// A single transfer settings object with no initialiser, so it is null unless the loaded
        /// data provides it.
        /// </summary>
        public DS_ShapeChangeTransfer ShapeDataTransfer;

        /// <summary>
        /// Rebuilds the five indexes from the current lists. Each string index is cleared if it
        /// exists or created with a case-insensitive comparer, so a key matches whatever letter
        /// case a caller uses. Every list read here must be non-null. A null or repeated key makes
        /// Dictionary.Add throw, which stops the rebuild and leaves the later indexes unbuilt for
        /// that call.
        /// </summary>
        public void RebuildLookup()
        {
            //Skills
            if (LookUpSkills == null)
                LookUpSkills = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            else
                LookUpSkills.Clear();

            // The value stored is the row's position at build time; e.g. the third skill row maps
            // to 2 and is found under its Lookup in any letter case.
            for (int i = 0; i < SkillStatData.Count; i++)
                LookUpSkills.Add(SkillStatData[i].Lookup, i);

            //Abilities
            if (LookUpAbilities == null)
                LookUpAbilities = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            else
                LookUpAbilities.Clear();

            for (int i = 0; i < AbilityStatData.Count; i++)
                LookUpAbilities.Add(AbilityStatData[i].Abbr, i);

            //Alignments
            if (LookUpAlignments == null)
                LookUpAlignments = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            else
                LookUpAlignments.Clear();

            // There are two Adds per row, so an Abbr that equals any Name, ignoring case, in this
            // row or another, throws on the second insert.
            for (int i = 0; i < Alignments.Count; i++)
            {
                LookUpAlignments.Add(Alignments[i].Abbr, i);
                LookUpAlignments.Add(Alignments[i].Name, i);
            }

            //Item Types                
            if (LookUpItemTypes == null)
                LookUpItemTypes = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            else
                LookUpItemTypes.Clear();

            for (int i = 0; i < ItemTypes.Count; i++)
                LookUpItemTypes.Add(ItemTypes[i].Abbr, i);

            //Spell Levels                
            if (LookUpSpellLevels == null)
                LookUpSpellLevels = new Dictionary<int, int>();
            else
                LookUpSpellLevels.Clear();

            for (int i = 0; i < SpellLevelTable.Count; i++)
                LookUpSpellLevels.Add(SpellLevelTable[i].Lookup, i);
        }

        /// <summary>
        /// Created up front, like DataHeader, so the item block is not null before data is loaded.
        /// </summary>
        public BC_DataItemJSON DataItem = new BC_DataItemJSON();
    }
}
