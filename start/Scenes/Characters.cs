// The scene files' part: Game-set selection, character selection, creator, sheet and dice (rules: start/SceneParts.cs).
namespace SellaTroStart
{
    public static partial class SceneTable
    {
        static readonly (string Class, string Field, string Rule)[] CharacterParts =
        {
            // every portrait prefab (game set, character, campaign, chapter, location, area, NPC): designer buttons start hidden
            ("BC_Portrait", "MoveLeftButton", "hidden"),
            ("BC_Portrait", "DeleteButton", "hidden"),
            ("BC_Portrait", "ChangeButton", "hidden"),
            ("BC_Portrait", "DuplicateButton", "hidden"),
            ("BC_Portrait", "MoveRightButton", "hidden"),
            ("BC_Portrait", "RotateImageButton", "hidden"),
            // every viewer starts closed: its panel (the canvas group) holds its controls
            ("BC_Viewer", "ViewerCanvasGroup", "hidden"),
            ("BC_Viewer", "CloseButton", "in:ViewerCanvasGroup"),
            ("BC_Viewer", "ViewerScrollRect", "in:ViewerCanvasGroup"),

            // SC_GameSetSelection
            ("CS_GameSetSelectionController", "DesignerModeButton", "hidden"),
            ("CS_GameSetSelectionController", "ShowHiddenGameSetsToggle", "hidden"),
            ("CS_GameSetSelectionController", "GameSetPrefab", "prefab:CS_GameSetPortrait"),
            ("CS_GameSetSelectionController", "AddNewDialogPrefab", "prefab:CS_AddNewWithID"),
            ("CS_GameSetPortrait", "Title", "in:SelectButton"),
            ("CS_GameSetPortrait", "BottomTitle", "in:ViewLicenceButton"),
            ("CS_GameSetViewer", "ID", "in:ViewerCanvasGroup"),
            ("CS_GameSetViewer", "BaseID", "in:ViewerCanvasGroup"),
            ("CS_GameSetViewer", "NameLabel", "in:ViewerCanvasGroup"),
            ("CS_GameSetViewer", "IconImageButton", "in:ViewerCanvasGroup"),
            ("CS_GameSetViewer", "IconImage", "in:ViewerCanvasGroup"),
            ("CS_GameSetViewer", "IsVisible", "in:ViewerCanvasGroup"),
            ("CS_GameSetViewer", "SubTitle", "in:ViewerCanvasGroup"),
            ("CS_GameSetViewer", "Description", "in:ViewerCanvasGroup"),
            ("CS_GameSetViewer", "Stats", "in:ViewerCanvasGroup"),
            ("CS_GameSetViewer", "SpectatorIDDropDown", "in:ViewerCanvasGroup"),

            // SC_CharacterSelection
            ("CS_CharacterSelectionController", "DesignerModeButton", "hidden"),
            ("CS_CharacterSelectionController", "ShowArchivedCharactersToggle", "hidden"),
            ("CS_CharacterSelectionController", "CharacterPrefab", "prefab:CS_CharacterPortrait"),
            ("CS_CharacterSelectionController", "AddNewDialogPrefab", "prefab:CS_AddNewWithID"),
            ("CS_CharacterPortrait", "BottomTitle", "in:SelectButton"),
            ("CS_CharacterViewer", "ID", "in:ViewerCanvasGroup"),
            ("CS_CharacterViewer", "BaseID", "in:ViewerCanvasGroup"),
            ("CS_CharacterViewer", "CharacterID", "in:ViewerCanvasGroup"),
            ("CS_CharacterViewer", "NameLabel", "in:ViewerCanvasGroup"),
            ("CS_CharacterViewer", "IconImageButton", "in:ViewerCanvasGroup"),
            ("CS_CharacterViewer", "IconImage", "in:ViewerCanvasGroup"),
            ("CS_CharacterViewer", "RoleplayDetails", "in:ViewerCanvasGroup"),

            // SC_CharacterCreator: one page per tab (each tab button sits in the tab strip, outside its page, which the creator hides)
            ("CS_CharacterCreatorController", "CreatorPersonal", "holds:CS_CharacterDetailsPersonal"),
            ("CS_CharacterCreatorController", "CreatorPersonality", "holds:CS_CharacterDetailsPersonality"),
            ("CS_CharacterCreatorController", "CreatorAppearance", "holds:CS_CharacterDetailsAppearance"),
            ("CS_CharacterCreatorController", "CreatorAbilities", "holds:CS_CharacterDetailsAbilities"),
            ("CS_CharacterCreatorController", "CreatorHitStat", "holds:CS_CharacterDetailsHitStats"),
            ("CS_CharacterCreatorController", "CreatorStacks", "holds:CS_CharacterDetailsStacks"),
            ("CS_CharacterCreatorController", "CreatorCombatStat", "holds:CS_CharacterDetailsCombatStats"),
            ("CS_CharacterCreatorController", "CreatorTrackers", "holds:CS_CharacterDetailsTrackers"),
            ("CS_CharacterCreatorController", "CreatorSkills", "holds:CS_CharacterDetailsSkills"),
            ("CS_CharacterCreatorController", "CreatorMagic", "holds:CS_CharacterDetailsMagicAndSpells"),
            ("CS_CharacterCreatorController", "CreatorStorage", "holds:CS_CharacterDetailsStorage"),
            ("CS_CharacterCreatorController", "CreatorTraitsAndFeats", "holds:CS_CharacterDetailsTraitsAndFeats"),
            ("CS_CharacterCreatorController", "CreatorQuests", "holds:CS_CharacterDetailsQuests"),
            ("CS_CharacterCreatorController", "CreatorNotes", "holds:CS_CharacterDetailsNotes"),
            ("CS_CharacterCreatorController", "CloseAbilityLookUpButton", "in:AbilityLookUpPanel"),
            ("CS_CharacterCreatorController", "QuickLookupText", "in:AbilityLookUpPanel"),
            ("BC_CharacterCreatorDetail", "CreatorButton", "in:CharacterCreatorController"),
            ("CS_CharacterDetailsAbilities", "AbilityPrefab", "prefab:CS_CharacterDetailsAbilitiyPanel"),
            ("CS_CharacterDetailsHitStats", "ClassButtons", "rows:8"),
            ("CS_CharacterDetailsHitStats", "ClassButtonsText", "rows:8"),
            ("CS_CharacterDetailsCombatStats", "SpeedData", "rows:8"),
            ("CS_CharacterDetailsTrackers", "TrackerPrefab", "prefab:CS_CharacterDetailsAbilitiyPanel"),
            ("CS_CharacterDetailsSkills", "SkillsPrefab", "prefab:CS_CharacterDetailsSkillPanel"),
            ("CS_CharacterDetailsMagicAndSpells", "SpellLevelPrefab", "prefab:CS_CharacterDetailsSpellLevelPanel"),
            ("CS_CharacterDetailsMagicAndSpells", "SpellsPrefab", "prefab:CS_CharacterDetailsSpellPanel"),
            ("CS_CharacterDetailsStorage", "StorageHeaderPrefab", "prefab:CS_CharacterDetailsStoragePanel"),
            ("CS_CharacterDetailsStacks", "StackPrefab", "prefab:CS_CharacterDetailsStackPanel"),
            ("CS_CharacterDetailsTraitsAndFeats", "TraitsAndFeatsItemPrefab", "prefab:CS_CharacterDetailsEnhancementsPanel"),
            ("CS_CharacterDetailsQuests", "QuestsHeaderPrefab", "prefab:CS_CharacterDetailsQuestsPanel"),
            ("CS_CharacterDetailsQuests", "QuestsItemPrefab", "prefab:CS_CharacterDetailsQuestsItemPanel"),
            ("CS_CharacterDetailsNotes", "NotesHeaderPrefab", "prefab:CS_CharacterDetailsNotesPanel"),
            ("CS_CharacterDetailsNotes", "NotesItemPrefab", "prefab:CS_CharacterDetailsNotesItemPanel"),

            // the global canvas's busy overlay (loading a game set or a character): its spinner and message sit in its canvas group
            ("CS_OverlayAnimationsModule", "BusyCanvas", "hidden"),
            ("CS_OverlayAnimationsModule", "BusyRotator", "in:BusyCanvas"),
            ("CS_OverlayAnimationsModule", "BusyMessage", "in:BusyCanvas"),
        };
    }
}
