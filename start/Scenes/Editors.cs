// The scene files' part: The game-set editors and the spectator designer (rules: start/SceneParts.cs).
using System.Linq;

namespace SellaTroStart
{
    public static partial class SceneTable
    {
        static readonly (string Class, string Field, string Rule)[] EditorParts = new (string Class, string Field, string Rule)[]
        {
            // compendium data editor: the monster panel's six ability panels, the condition editor's icon sprites (one option each)
            ("CS_MonsterDetailPanel", "AbilityStats", "rows:6"),
            ("CS_ConditionsEditor", "Conditions", "rows:16"),
            // spectator designer: the load/save dialog's window holds its three menus, each menu its own controls
            ("CS_SpectatorLoadSave", "MainMenuPanel", "in:MainPanel"),
            ("CS_SpectatorLoadSave", "LoadMenuPanel", "in:MainPanel"),
            ("CS_SpectatorLoadSave", "SaveMenuPanel", "in:MainPanel"),
            ("CS_SpectatorLoadSave", "BackButton", "in:MainPanel"),
            ("CS_SpectatorLoadSave", "CloseButton", "in:MainPanel"),
            ("CS_SpectatorLoadSave", "LoadButton", "in:MainMenuPanel"),
            ("CS_SpectatorLoadSave", "SaveButton", "in:MainMenuPanel"),
            ("CS_SpectatorLoadSave", "ClearButton", "in:MainMenuPanel"),
            ("CS_SpectatorLoadSave", "TemplateToLoadDropDown", "in:LoadMenuPanel"),
            ("CS_SpectatorLoadSave", "DescriptionText", "in:LoadMenuPanel"),
            ("CS_SpectatorLoadSave", "NameTextBox", "in:SaveMenuPanel"),
            ("CS_SpectatorLoadSave", "DescriptionTextBox", "in:SaveMenuPanel"),
        }
        // the table editors show one level at a time: each level's panel holds its list and its controls
        .Concat(In("CS_DrawRollEditor", "HeaderPanel", "HeaderScrollListView", "HeaderChangeDetailsButton", "HeaderCancelDetailsButton", "HeaderAddItemButton",
            "HeaderNameText", "HeaderAbbrText", "HeaderDescriptionText", "HeaderPhysicalDiceDropDown"))
        .Concat(In("CS_DrawRollEditor", "FacePanel", "FaceScrollListView", "FaceGoBackButton", "FaceChangeDetailsButton", "FaceCancelDetailsButton",
            "FaceAddItemButton", "FaceNameText", "FaceValueText", "FaceDescriptionText"))
        .Concat(new[] { "CS_RandomDrawRollSetup", "CS_RandomLootSetup", "CS_RandomEncounterSetup" }.SelectMany(c => In(c, "HeaderPanel", "HeaderScrollListView",
            "HeaderChangeDetailsButton", "HeaderCancelDetailsButton", "HeaderAddItemButton", "HeaderNameText", "HeaderDiceText", "HeaderDescriptionText")
            .Concat(In(c, "ItemPanel", "ItemScrollListView", "ItemGoBackButton", "ItemChangeDetailsButton", "ItemCancelDetailsButton", "ItemAddItemButton"))))
        .Concat(In("CS_RandomDrawRollSetup", "ItemPanel", "ItemMinText", "ItemMaxText", "ItemDescriptionText", "ItemEffectText"))
        .Concat(new[] { "CS_RandomLootSetup", "CS_RandomEncounterSetup" }.SelectMany(c => In(c, "RangePanel", "RangeScrollListView", "RangeGoBackButton",
            "RangeChangeDetailsButton", "RangeCancelDetailsButton", "RangeAddItemButton", "RangeFromText", "RangeToText", "RangeNameText")
            .Concat(In(c, "ItemPanel", "ItemName", "ItemQtyMin", "ItemQtyMax"))))
        .Concat(In("CS_RandomEncounterSetup", "ItemPanel", "ItemHPMin", "ItemHPMax", "ItemNPC", "ItemGroupQtys", "FriendlyStatusDropdown"))
        .ToArray();

        /// <summary>Rows putting each field's object in the panel's object.</summary>
        static (string Class, string Field, string Rule)[] In(string cls, string panel, params string[] fields) =>
            fields.Select(f => (cls, f, "in:" + panel)).ToArray();
    }
}
