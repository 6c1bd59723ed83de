/*
 * Shared types nested in the static partial class CS_GlobalCollections. They cover audio,
 * networking, trading, lore, quests, notes and lookups, plus a two-string search struct and
 * int-constant classes that name values held in plain int fields. Most enums take implicit numbers
 * from 0 in declaration order, so inserting a member shifts every later one. Several use byte as
 * their base, keeping values within 0 to 255. ENUM_NetworkSendType is the only flags enum here;
 * the System namespace supplies its Flags attribute.
 */
using System;

namespace SellaTro {
    public static partial class CS_GlobalCollections {
        /// <summary>
        /// A value type holding two strings. A default instance, such as a fresh array element, has
        /// both fields null, and assigning it copies both references.
        /// </summary>
        public struct Search_DoubleString {
            public string String1;
            public string String2;
        }
        /// <summary>
        /// Explicit numbers 0 to 2 with None at 0, so a default value means no script type.
        /// </summary>
        public enum ENUM_ActionScriptType : byte {
            None = 0,
            Generic = 1,
            CoreRules = 2
        }
        public enum ENUM_AudioSource : byte {
            Bundle,
            LocalFile,
            RemoteFile
        }
        public enum ENUM_AudioType : byte {
            SFX,
            Music
        }
        public enum ENUM_Allegiance : byte {
            None,
            Friend,
            Neutral,
            Enemy,
            Member
        }
        public enum ENUM_AudioChangeMode : byte {
            None,
            FadeOutIn,
            CrossFade
        }
        public enum ENUM_CachedLinkType : byte {
            Dice,
            Table,
            Equipment,
            Spell,
            Popup
        }
        public enum ENUM_CompendiumType {
            All,
            GMOnly,
        }
        /// <summary>
        /// Implicit values run from 0 to 7. ENUM_ClientType below takes its int constants from
        /// these members, so reordering them here also changes those constants.
        /// </summary>
        public enum ENUM_ConnectedClientType {
            None,
            Player,
            Spectator,
            LivingTable,
            GMController,
            TraditionalPlayer,
            NPCInParty,
            Streaming
        }
        public enum ENUM_ControlSource : byte {
            Internal,
            Bundle,
            LocalFile,
            RemoteFile
        }
        public enum ENUM_ControlType : byte {
            Scene,
            Animation
        }
        public enum ENUM_EditMode {
            None,
            Add,
            Duplicate,
            Edit
        }

        /// <summary>
        /// Twenty-six members in alphabetical order, numbered 0 to 25. Inserting a new type at its
        /// alphabetical place shifts the number of every member after it, e.g. Trap moves from 25
        /// to 26.
        /// </summary>
        public enum ENUM_GlobalLookupType : byte {
            Background,
            Campaign,
            Character,
            Class,
            Compendium,
            Condition,
            Disease,
            Enhancement,
            Equipment,
            Expense,
            Illness,
            Language,
            Location,
            Lore,
            Monster,
            Organisation,
            Poison,
            Proficiency,
            Psionic,
            Race,
            School,
            Service,
            Spell,
            SubClass,
            SubRace,
            Trap
        }
        public enum ENUM_GeneratorType {
            FirstName,
            Surname,
            PlaceName,
            PlaceDescription,
            Quest,
            Hooks
        }
        public enum ENUM_IPType {
            IPv4,
            IPv6
        }
        public enum ENUM_LoadWeightType {
            None,
            RealLife,
            AddedWeightNoEffect,
            NotPlayerCarried
        }
        public enum ENUM_LoreItemSubType : byte {
            TimeLinePoint,
            MapCoordinate,
            Link
        }
        /// <summary>
        /// The blank lines do not affect numbering: Article 0, ImageOnline 1, ImageOffline 2, Map
        /// 3, Timeline 4, Secret 5.
        /// </summary>
        public enum ENUM_LoreItemType : byte {
            Article,
            ImageOnline,
            ImageOffline,

            Map,
            Timeline,

            Secret
        }
        public enum ENUM_LoreType : byte {
            Building,
            Document,
            Ethnicity,
            Formation,
            Article,
            Geography,
            Law,
            Material,
            Confict,
            MythLegend,
            Country,
            Profession,
            Prose,
            Settlement,
            Species,
            WorldQuest,
            Technology,
            Tradition
        }
        /// <summary>
        /// Each named target is its own bit, so targets combine with |; GM | Players is 2 | 8 = 10.
        /// A single target is tested with &amp; or HasFlag. None is 0, so HasFlag(None) is true for
        /// any value.
        /// </summary>
        [Flags]
        public enum ENUM_NetworkSendType {
            None = 0,
            NetworkID = 1,
            GM = 2,
            GMControllers = 4,
            Players = 8,
            Spectators = 16,
            ILMAControllers = 32
        }
        public enum ENUM_NetworkType {
            None,
            GoAlone,
            Player,
            Host
        }
        public enum ENUM_NoteType {
            None,
            UserCreated,
            GMMessage,
            Clue,
            WrapUp,
            Image,
            POI,
            Map,
            QuickPhoto,
            GMQuestion
        }
        public enum ENUM_QuestStatusType {
            None,
            InProgress,
            Failed,
            OnHold,
            Completed,
        }
        public enum ENUM_QuestType {
            None,
            UserCreated,
            GMCreated,
        }
        public enum ENUM_RollingType : byte {
            NonAnimated,
            AnimatedAll,
            AnimatedSingle
        }
        public enum ENUM_StorageType : byte {
            Self,
            Henchman,
            Place,
            Holding,
            MagicPlace
        }
        /// <summary>
        /// Open through Private take 1 to 3, and GMLocked jumps to 99. GMLocked has the same number
        /// as GMLocked in ENUM_TradeType, so a cast between the two types keeps that member.
        /// </summary>
        public enum ENUM_TradeStatus : byte {
            None,
            Open,
            AskToJoin,
            Private,
            GMLocked = 99
        }
        public enum ENUM_TradeTransType : byte {
            None,
            Setup,
            Taken,
            PutBack,
            GMCreated,
            PlayerFromInventory,
            NPCFromInventory
        }
        public enum ENUM_TradeType : byte {
            None,
            Open,
            Trading,
            Auction,
            BlindAuction,
            Looting,
            Giving,
            Stealing,
            GMLocked = 99
        }
        /// <summary>
        /// Names for CS_ConnectedPlayerData.ClientType, which holds the ENUM_ConnectedClientType
        /// number as an int; kept as int constants so they compare with that field directly.
        /// </summary>
        public static class ENUM_ClientType {
            /// <summary>
            /// Character equals Player, SpectatorDevice equals Spectator, and PlayerCampaign and
            /// Traditional both equal TraditionalPlayer, giving values 1, 2 and 5. Because of this,
            /// both names of a pair cannot be case labels in one switch.
            /// </summary>
            public const int Player = (int)ENUM_ConnectedClientType.Player;
            public const int Character = (int)ENUM_ConnectedClientType.Player;
            public const int Spectator = (int)ENUM_ConnectedClientType.Spectator;
            public const int SpectatorDevice = (int)ENUM_ConnectedClientType.Spectator;
            public const int PlayerCampaign = (int)ENUM_ConnectedClientType.TraditionalPlayer;
            public const int Traditional = (int)ENUM_ConnectedClientType.TraditionalPlayer;
        }
        /// <summary>
        /// Values of the int FriendlyStatus of encounter entries: -1 enemy (red), 0 neutral, 1
        /// friendly (green).
        /// </summary>
        public static class FriendlyStatus {
            /// <summary>
            /// Neutral is 0, so an int field that was never assigned reads as neutral.
            /// </summary>
            public const int Enemy = -1;
            public const int Neutral = 0;
            public const int Friendly = 1;
        }
        /// <summary>
        /// How an item combines the abilities it lists; stored as the equipment AbilityType int, in
        /// the order of the equipment editor's dropdown.
        /// </summary>
        public enum ENUM_AbilityType {
            /// <summary>
            /// An AbilityType int left at 0 reads as Highest.
            /// </summary>
            Highest = 0,
            Lowest = 1,
            Add = 2,
            Remove = 3
        }
        /// <summary>
        /// Channel data keys (by name) that the hosting GM sets for the lobbies.
        /// </summary>
        public enum DataKeys {
            GMName,
            ChName,
            ChDesc
        }
        /// <summary>
        /// Each of these three enums has a single member at 0, which is also its default value.
        /// </summary>
        public enum ENUM_FormType {
            Normal
        }
        public enum ENUM_InfoType {
            Player
        }
        public enum ENUM_PeeredMode {
            LocalPreparation
        }
        /// <summary>
        /// Progress states sent to a device receiving synced files; the numbers are those that
        /// CS_SyncDevicesController.FilesAreBeingReceived shows (3 is "Processing Files").
        /// </summary>
        public enum ENUM_SyncType : byte {
            /// <summary>
            /// No member is 0, so a default ENUM_SyncType names no member.
            /// </summary>
            CharacterProcessing = 3
        }
        public enum ENUM_DiceParserTokenType {
            /// <summary>
            /// EOF is 0, so a default token kind is EOF; the rest follow in listed order, from Add
            /// at 1 to Number at 9.
            /// </summary>
            EOF, Add, Subtract, Multiply, Divide, OpenParens, CloseParens, Comma, Identifier, Number
        }

    }
}
