/*
 * Enums nested in CS_GlobalCollections for release stages, sheet zones, widget kinds, game modes,
 * file kinds, file-picker sources, reset scopes, data removal, spectator views and campaign
 * element types. Most are internal to the assembly; FilePickerType and ElementType are public.
 * ZoneType and WidgetType use byte storage.
 */
namespace SellaTro {
    public static partial class CS_GlobalCollections {
        /// <summary>
        /// Stages take 0 to 4 in listed order, so comparing two values with &lt; puts Alpha before
        /// Beta and FullRelease before Patch.
        /// </summary>
        internal enum ENUM_ReleaseType {
            Alpha = 0,
            Beta = 1,
            ReleaseCandidate = 2,
            FullRelease = 3,
            Patch = 4,
        }
        internal enum ENUM_ZoneType : byte {
            CharacterDetailZone = 0,
            AbilityZone = 1,
            SkillZone = 2,
            CombatStatZone = 3,
            MagicStatZone = 4,
            StorageZone = 5
        }
        internal enum ENUM_WidgetType : byte {
            Basic,
            Pip,
            Meter,
            Pie
        }
        internal enum ENUM_GameMode {
            None,
            Player,
            Spectator,
            GamesMaster,
            DeviceSync,
            LivingTable,
            Streaming
        }
        internal enum ENUM_FileType {
            /// <summary>
            /// No member is 0, so a default ENUM_FileType is 0, not Unassigned at -1.
            /// CampaignElementFile at 51 sits beside CampaignFile at 50, while the other kinds step
            /// by 10.
            /// </summary>
            Unassigned = -1,
            RootFile = 10,
            ThemeFile = 20,
            GameSetFile = 30,
            CharacterFile = 40,
            CampaignFile = 50,
            CampaignElementFile = 51,
            NPC = 60,
            MoodFile = 70,
            CustomFullPathFile = 999
        }
        public enum ENUM_FilePickerType {
            All = 0,
            Images = 1,
            Audio = 2,
            Camera = 3
        }
        internal enum ENUM_ResetGameStateMode {
            All,
            GameSet,
            Character,
            Campaign,
            CampaignChapter,
            CampaignLocation,
            CampaignArea,
            NPC
        }
        internal enum ENUM_DataRemovalType {
            RemoveAllData,
            PreRestoreClear,
            JustBundlesClear
        }
        internal enum ENUM_SpectatorViewMode {
            None,
            FullOverview,
            OneScreenOverview
        }
        public enum ENUM_ElementType {
            /// <summary>
            /// None is first and unnumbered, so it is 0. The rest step by 10 from Overview at 10 to
            /// SceneAnimation at 320, so dividing a value by 10 gives its place in the list; Map is
            /// 150, which gives 15.
            /// </summary>
            None,
            Overview = 10,
            StoryText = 20,
            POI = 30,
            Mood = 40,
            Encounter = 50,
            Trap = 60,
            Loot = 70,
            Image = 80,
            GMNote = 90,
            PreparedMessage = 100,
            WrapUpPoint = 110,
            SFX = 120,
            Music = 130,
            Puzzle = 140,
            Map = 150,
            NPCMonsterContainer = 160,
            Experience = 170,
            JumpTo = 180,
            Syrinscape = 190,
            Separator = 200,
            AbilityCheck = 210,
            Clue = 220,
            HardwarePreset = 230,
            SpecialTool = 240,
            Spotify = 250,
            Timer = 260,
            ILMA = 270,
            PreparedQuestion = 280,
            RestURL = 290,
            Spacer = 300,
            Quest = 310,
            SceneAnimation = 320
        }
    }
}
