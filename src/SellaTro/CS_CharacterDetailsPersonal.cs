/*
 * Edits the personal details of the active character or NPC record held in CS_GlobalData.
 * SetUpControllers wires the panel's buttons to dialogs whose confirm callbacks write into this
 * panel's controls. PopulateAndResize fills those controls from ActiveCharacterNPCSingle.
 * SaveToDataTable copies the controls back into both ActiveCharacterNPCSingle and
 * ActiveCharacterNPCInList, so most edits exist only in the controls until a save; the two quick
 * rolls are written and saved to the character sheet list as soon as they are chosen.
 * OriginalClasses keeps the class order from the last load or save so each class's magic data can
 * follow it when classes are added, removed or reordered.
 */
using SellaTro.Data;
using static SellaTro.Data.DS_CharacterSingleJSON;
using static SellaTro.Data.DS_ClassesJSON;
using static SellaTro.Data.DS_DrawRollTypesJSON;
using static SellaTro.Data.DS_LanguagesJSON;
using static SellaTro.Data.DS_OrganisationsJSON;
using static SellaTro.Data.DS_ProficiencyJSON;
using static SellaTro.Data.DS_RacesJSON;
using static SellaTro.Data.DS_RulesReferencesJSON;
using static SellaTro.Data.DS_SubClassesJSON;
using static SellaTro.Data.DS_SubRacesJSON;
using SellaTro.Dice;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.FilePickingUtils;
using SellaTro.Utilities.ImageUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static SellaTro.CS_GlobalCollections;

namespace SellaTro
{
/// <summary>
/// Panel of the character creator. SetUpControllers is expected before PopulateAndResize, because
/// PopulateAndResize, the dialogs and SaveToDataTable all rely on the listeners and the
/// OriginalClasses snapshot set up there.
/// </summary>
public class CS_CharacterDetailsPersonal : BC_CharacterCreatorDetail
{
    [Header("Child Class")]
    [SerializeField] private Button CharacterImageButton = null;
    /// <summary>
    /// Shows the record's CharacterID. AssignNewName reads this text to skip the character's own
    /// entry when it checks whether a name is already taken.
    /// </summary>
    [SerializeField] private TextMeshProUGUI CharacterID = null;
    /// <summary>
    /// Holds the editable name; SaveToDataTable takes the stored name from its DB value.
    /// </summary>
    [SerializeField] private CS_EditWithButton CharacterName = null;

    /// <summary>
    /// Each quick-roll button opens ChangeQuickRoll for its own slot, QuickRoll1 or QuickRoll2.
    /// </summary>
    [SerializeField] private Button ChangeQuickRoll1 = null;
    [SerializeField] private Button ChangeQuickRoll2 = null;

    /// <summary>
    /// Only shown in NPC mode; shows the award with an "xp" suffix and keeps the integer as its DB
    /// value.
    /// </summary>
    [SerializeField] private CS_EditWithButton ExperienceAward = null;
    [SerializeField] private CS_EditWithButton Alignment = null;
    [SerializeField] private CS_EditWithButton Gender = null;

    /// <summary>
    /// A confirmed Race that differs from the one shown also clears SubRace.
    /// </summary>
    [SerializeField] private CS_EditWithButton Race = null;
    [SerializeField] private CS_EditWithButton SubRace = null;

    /// <summary>
    /// Each item's ID is the class name and its Data is a DS_ClassesData; SaveToDataTable rebuilds
    /// ClassStats from these Data objects in list order.
    /// </summary>
    [SerializeField] private CS_ListScroller ClassesScrollList = null;
    /// <summary>
    /// Replaced as a whole by each confirmed selection; only the item IDs are saved.
    /// </summary>
    [SerializeField] private CS_ListScroller SubClassesScrollList = null;
    [SerializeField] private CS_ListScroller SchoolsScrollList = null;
    /// <summary>
    /// Each item's Data is a DS_OrganisationsData that EditOrganisation changes in place.
    /// </summary>
    [SerializeField] private CS_ListScroller OrganisationsScrollList = null;

    [SerializeField] private CS_DropDownWithButton Languages = null;
    /// <summary>
    /// Language names currently shown in the dropdown. UpdateLanguages clears and refills this
    /// list, the language dialog gets it as the preselection, and SaveLanguages turns it into
    /// learnt-language records.
    /// </summary>
    private List<string> LanguageDBValue = null;

    [SerializeField] private CS_DropDownWithButton Proficiency = null;
    /// <summary>
    /// Proficiency names shown in the dropdown; SaveToDataTable stores a copy of this list in both
    /// records.
    /// </summary>
    private List<string> ProficiencyDBValue = null;

    [SerializeField] private CS_EditWithButton RoleplayNotes = null;

    /// <summary>
    /// CanBePlayerCharacter and IsPreRolledOnlyCharacter are NPC-only flags and are forced off in
    /// any other mode.
    /// </summary>
    [SerializeField] private Toggle CanBePlayerCharacter = null;
    [SerializeField] private Toggle IsPreRolledOnlyCharacter = null;
    [SerializeField] private Toggle ArchivedCharacter = null;

    [Header("Child Images")]
    [SerializeField] private Image CharacterImage = null;

    /// <summary>
    /// Set to true by _CharacterImagePicker once the file picker has been opened.
    /// </summary>
    public bool ImageHasBeenUpdated = false;
    /// <summary>
    /// Class names in the order they had at the last SetUpControllers or SaveToDataTable.
    /// SaveToDataTable compares the new class order against it to move each MagicData entry to its
    /// class's new index.
    /// </summary>
    public string[] OriginalClasses = null;

    /// <summary>
    /// Snapshots the current class order, then attaches one listener per control. The dialog
    /// callbacks write only into this panel's controls or list items, except for the quick rolls.
    /// </summary>
    internal override void SetUpControllers()
    {
        // Index _Count of OriginalClasses matches index _Count of ClassStats and of MagicData at
        // this moment, which is what the remapping in SaveToDataTable relies on.
        OriginalClasses = new string[CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count];
        for (int _Count = 0; _Count < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count; _Count++)
            OriginalClasses[_Count] = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_Count].Name;

        // The picker is started through a coroutine so that it can wait a physics tick before
        // opening.
        CharacterImageButton.onClick.AddListener(delegate { StartCoroutine(_CharacterImagePicker()); });

        // The current roll is read when the button is clicked, not when the listener is added. The
        // callback stores the new roll and saves the character sheet list at once, outside
        // SaveToDataTable.
        ChangeQuickRoll1.onClick.AddListener(delegate { ChangeQuickRoll(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll1, _Roll => { CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll1 = _Roll; CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON(); }); });
        ChangeQuickRoll2.onClick.AddListener(delegate { ChangeQuickRoll(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll2, _Roll => { CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll2 = _Roll; CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON(); }); });

        // NPC mode shows the player and pre-rolled toggles and the XP award; any other mode hides
        // them.
        if (CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.NPC)
        {
            CanBePlayerCharacter.gameObject.SetActive(true);
            IsPreRolledOnlyCharacter.gameObject.SetActive(true);
            ExperienceAward.gameObject.SetActive(true);
        }
        else
        {
            CanBePlayerCharacter.gameObject.SetActive(false);
            IsPreRolledOnlyCharacter.gameObject.SetActive(false);
            ExperienceAward.gameObject.SetActive(false);
            // The hidden controls are reset here so that nothing left over from an NPC can be
            // saved. PopulateAndResize forces the two toggles off again outside NPC mode.
            CanBePlayerCharacter.isOn = false;
            IsPreRolledOnlyCharacter.isOn = false;
            ExperienceAward.AssignValuesInt(0);
        }
        // The archive toggle is available in every mode.
        ArchivedCharacter.gameObject.SetActive(true);

        CharacterName.InputFieldButton.onClick.AddListener(delegate
        {
            //      We get the CharacterName from the header for this function because that's what will process the ID for the file name. As such it is truer and more correct.
            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Change Character Name", CharacterName.GetDisplayText());
            _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
            // The old name comes from the creator's header rather than this control. AssignNewName
            // then gets that header text and the typed value.
            _ModalPanelDetails.Button2Details = new EventButtonDetails("Update Name", delegate { }, x => AssignNewName(CharacterCreatorController.CharacterNameHeader.text, x));
            // Single-line, standard-content text entry; the dialog starts with the name currently
            // shown.
            CS_DialogModule.DialogController.GetInput(_ModalPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
        });

        // The alignment dialog is opened with the current display text. Choosing an entry shows
        // its Name and keeps its Abbr as the stored value.
        Alignment.InputFieldButton.onClick.AddListener(delegate
        {
            //  Aligmnments   DS_RulesReferenceJSON.DS_RulesReferenceBasicNameDescAbbrWithStrLookupData
            ModalPanelDetails<UnityAction<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData>>("Alignment Selection", "Alignments");
            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData>>("Close", x => { });
            // A null selection leaves the alignment unchanged.
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData>>("Choose Alignment", x => { if (x != null) Alignment.AssignValues(x.Name, x.Abbr); });
            CS_DialogGameModule.DialogController.AlignmentBuilderDialog(_ModalPanelDetails, false, Alignment.GetDisplayText());
        });

        // Same pattern as alignment: the gender Name is displayed and the Abbr is stored, which
        // PopulateAndResize later matches against GenderData.
        Gender.InputFieldButton.onClick.AddListener(delegate
        {
            //  Genders   DS_RulesReferenceJSON.DS_RulesReferenceBasicNameDescAbbrWithStrLookupData
            ModalPanelDetails<UnityAction<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData>>("Gender Selection", "Genders");
            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData>>("Close", x => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<DS_RulesReferenceBasicNameDescAbbrWithStrLookupData>>("Choose Gender", x => { if (x != null) Gender.AssignValues(x.Name, x.Abbr); });
            CS_DialogGameModule.DialogController.GenderBuilderDialog(_ModalPanelDetails, false, Gender.GetDisplayText());
        });

        // The race dialog returns a DS_RaceData. Only its Name is passed to the Race control.
        Race.InputFieldButton.onClick.AddListener(delegate
        {
            //  Races   DS_RacesJSON.DS_RaceData
            ModalPanelDetails<UnityAction<DS_RaceData>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<DS_RaceData>>("Race Selection", "Races");
            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<DS_RaceData>>("Close", x => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<DS_RaceData>>("Choose Race", x =>
            {
                // A null result leaves both Race and SubRace as they are.
                if (x == null) return;
                // The compare is an exact, case-sensitive match against the shown race. Picking
                // the same race keeps the sub-race; picking a different one empties it.
                if (x.Name != Race.GetDisplayText()) SubRace.AssignValues("");
                Race.AssignValues(x.Name);
            });
            CS_DialogGameModule.DialogController.RaceBuilderDialog(_ModalPanelDetails, false, Race.GetDisplayText());
        });

        SubRace.InputFieldButton.onClick.AddListener(delegate
        {
            //  Sub Races   DS_SubRacesJSON.DS_SubRaceData
            ModalPanelDetails<UnityAction<DS_SubRaceData>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<DS_SubRaceData>>("Sub-Race Selection", "Sub-Races");
            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<DS_SubRaceData>>("Close", x => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<DS_SubRaceData>>("Choose Sub-Race", x => { if (x != null) SubRace.AssignValues(x.Name); });
            // The current race is passed to the sub-race dialog next to the current sub-race.
            CS_DialogGameModule.DialogController.SubRaceBuilderDialog(_ModalPanelDetails, false, SubRace.GetDisplayText(), Race.GetDisplayText());
        });

        // Adds classes to the list without removing any. Classes already present keep their level
        // and hit-dice data; classes unticked in the dialog stay in the list.
        ClassesScrollList.AddButton.onClick.AddListener(delegate
        {
            //  Classes   DS_ClassesJSON.DS_ClassData
            List<string> _SelectedClasses = ClassesScrollList.GetIDs();
            // The IDs already in the list, collected just above, are handed to the dialog as its
            // preselection.
            ModalPanelDetails<UnityAction<List<DS_ClassData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<DS_ClassData>>>("Class Compendium", "Class Compendium");
            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_ClassData>>>("Close", x => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_ClassData>>>("Save Classes", _ClassList =>
            {
                // ClassFound is reset after each selected class, so each selection is checked on
                // its own against the whole list.
                bool ClassFound = false;
                foreach (DS_ClassData _SelectedClass in _ClassList)
                {
                    foreach (CS_ListScrollerItem _ListItem in ClassesScrollList.ListItemData)
                    {
                        // Matching is by exact name against item IDs. For example, with Wizard at
                        // level 5 in the list and Wizard plus Cleric returned, Wizard is skipped
                        // and only Cleric is added.
                        if (_ListItem.ItemData.ID == _SelectedClass.Name) { ClassFound = true; break; }
                    }
                    if (!ClassFound)
                    {
                        // A newly added class starts at level 1 with one hit die, max and left,
                        // and the catalogue's HitDice type.
                        DS_ClassesData _ClassesData = new DS_ClassesData() { Name = _SelectedClass.Name, Level = 1, HitDice = _SelectedClass.HitDice, HitDiceMax = 1, HitDiceLeft = 1 };
                        ClassesScrollList.AddItem(new GenericMultiSelect() { ID = _SelectedClass.Name, Title = _SelectedClass.Name, Description = _SelectedClass.Description, Data = _ClassesData });
                        // <pos=50%> is a TextMeshPro tag that starts the level text halfway across
                        // the line, giving two columns.
                        ClassesScrollList.EditItemDisplayText(_SelectedClass.Name, string.Format("{0}<pos=50%>(Level: {1})", _SelectedClass.Name, _ClassesData.Level));
                    }
                    ClassFound = false;
                }
            });
            CS_DialogGameModule.DialogController.ClassMultiSelectDialog(_ModalPanelDetails, false, null, _SelectedClasses, true);
        });

        // Opens a multi-select over every sub-class whose parent class is in the classes list as
        // currently edited, even if unsaved.
        SubClassesScrollList.AddButton.onClick.AddListener(delegate
        {
            //  Sub-Classes   DS_SubClassesJSON.DS_SubClassData
            List<string> _SelectedSubClasses = SubClassesScrollList.GetIDs();
            // The ID is SubClassName, which is also the value saved. Data carries the full
            // DS_SubClassData so the filter and the display text can read its ClassName.
            List<GenericMultiSelect> _SubClassesLookup = CS_GlobalData.GlobalDataInstance.SubClassListData.SubClassesJSON.SubClassData.Select(_SelectList => new GenericMultiSelect() { ID = _SelectList.SubClassName, Title = _SelectList.ClassName + " | " + _SelectList.SubClassType + "<br>" + _SelectList.SubClassName, Description = _SelectList.Description, Data = _SelectList }).ToList();

            //  Filter for any subclasses that the player doesn't have the original class assigned to
            _SubClassesLookup.RemoveAll(x => !ClassesScrollList.GetIDs().Select(_Class => _Class).Contains((x.Data as DS_SubClassData).ClassName));

            ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("Sub-Class Compendium", "Sub-Class Compendium");
            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", x => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Save Sub-Classes", _SubClassList =>
            {
                // The list is cleared and rebuilt from the selection, so unticking a sub-class
                // removes it.
                SubClassesScrollList.Clear();
                // The second column shows the parent class, or "No Class" when the sub-class has
                // none.
                foreach (GenericMultiSelect _ListItem in _SubClassList) { SubClassesScrollList.AddItem(_ListItem); SubClassesScrollList.EditItemDisplayText(_ListItem.ID, string.Format("{0}<pos=50%>({1})", _ListItem.ID, string.IsNullOrEmpty((_ListItem.Data as DS_SubClassData).ClassName) ? "No Class" : (_ListItem.Data as DS_SubClassData).ClassName)); };
            });
            CS_DialogGameModule.DialogController.GenericMultiSelectDialog(_ModalPanelDetails, _SubClassesLookup, false, null, _SelectedSubClasses, true);
        });

        // Schools use the same clear-and-replace pattern as sub-classes, with no class filter and
        // the name as the only display text.
        SchoolsScrollList.AddButton.onClick.AddListener(delegate
        {
            //  Schools   DS_SchoolsJSON.DS_SchoolsData
            List<string> _SelectedSchools = SchoolsScrollList.GetIDs();
            List<GenericMultiSelect> _SchoolsLookup = CS_GlobalData.GlobalDataInstance.SchoolListData.SchoolsJSON.SchoolsData.Select(_SelectList => new GenericMultiSelect() { ID = _SelectList.Name, Title = _SelectList.Name, Description = _SelectList.Description, Data = _SelectList }).ToList();
            ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("School Compendium", "School Compendium");
            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", x => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Save School", _SchoolList =>
            {
                SchoolsScrollList.Clear();
                foreach (GenericMultiSelect _ListItem in _SchoolList) { SchoolsScrollList.AddItem(_ListItem); SchoolsScrollList.EditItemDisplayText(_ListItem.ID, _ListItem.ID); };
            });
            CS_DialogGameModule.DialogController.GenericMultiSelectDialog(_ModalPanelDetails, _SchoolsLookup, false, null, _SelectedSchools, true);
        });

        // Organisations merge like classes: existing entries and their rank, allegiance, title and
        // notes are kept, and only new names are added.
        OrganisationsScrollList.AddButton.onClick.AddListener(delegate
        {
            //  Organisations   DS_OrganisationsJSON.DS_OrganisationData
            List<string> _SelectedOrganisations = OrganisationsScrollList.GetIDs();
            // Every lookup entry gets a fresh DS_OrganisationsData that carries only the name and
            // Friend allegiance. This becomes the item Data when the organisation is added.
            List<GenericMultiSelect> _OrganisationsLookup = CS_GlobalData.GlobalDataInstance.OrganisationData.OrganisationsJSON.OrganisationData.Select(_SelectList => new GenericMultiSelect() { ID = _SelectList.Name, Title = _SelectList.Name, Description = _SelectList.Description, Data = new DS_OrganisationsData() { Name = _SelectList.Name, Allegiance = ENUM_Allegiance.Friend } }).ToList();
            ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("Organisation Compendium", "Organisation Compendium");
            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", x => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Save Organisation", _OrganisationList =>
            {
                bool OrganisationFound = false;
                foreach (GenericMultiSelect _SelectedOrganisation in _OrganisationList)
                {
                    foreach (CS_ListScrollerItem _ListItem in OrganisationsScrollList.ListItemData)
                    {
                        if (_ListItem.ItemData.ID == _SelectedOrganisation.ID) { OrganisationFound = true; break; }
                    }
                    // A new organisation has no rank yet, so it is shown in grey with "No Rank".
                    // After an allegiance or rank edit, EditOrganisation redraws it with the
                    // allegiance colour.
                    if (!OrganisationFound)
                    {
                        OrganisationsScrollList.AddItem(_SelectedOrganisation);
                        OrganisationsScrollList.EditItemDisplayText(_SelectedOrganisation.ID, string.Format("<color=grey>{0}<pos=50%>({1})</color>", _SelectedOrganisation.ID, "No Rank"));
                    }
                    OrganisationFound = false;
                }
            });
            CS_DialogGameModule.DialogController.GenericMultiSelectDialog(_ModalPanelDetails, _OrganisationsLookup, false, null, _SelectedOrganisations, true);
        });

        // The dialog gets LanguageDBValue as its preselection. Confirming rebuilds the dropdown
        // from the chosen languages only.
        Languages.DropDownFieldButton.onClick.AddListener(delegate
        {
            //  Languages   DS_LanguagesJSON.DS_LanguageData
            ModalPanelDetails<UnityAction<List<DS_LanguageData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<DS_LanguageData>>>("Language Selection", "Languages");
            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_LanguageData>>>("Close", x => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_LanguageData>>>("Choose Languages", x =>
            {
                // Writes each chosen language to the debug log before the dropdown is rebuilt.
                foreach (DS_LanguageData _LanguageData in x) { CS_DebugModule.Debug($"LANGUAGES:  {_LanguageData.Name} - {_LanguageData.Description}"); }
                UpdateLanguages(x);
            });
            CS_DialogGameModule.DialogController.LanguageMultiSelectDialog(_ModalPanelDetails, false, null, LanguageDBValue, true);
        });

        // Same flow as languages, with ProficiencyDBValue as the preselection.
        Proficiency.DropDownFieldButton.onClick.AddListener(delegate
        {
            //  Proficiencies   DS_ProficiencyJSON.DS_ProficiencyData
            ModalPanelDetails<UnityAction<List<DS_ProficiencyData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<DS_ProficiencyData>>>("Proficiency Selection", "Proficiencies");
            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_ProficiencyData>>>("Close", x => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_ProficiencyData>>>("Choose Proficiencies", x =>
            {
                foreach (DS_ProficiencyData _LootData in x) { CS_DebugModule.Debug($"LOOT:  {_LootData.Name} - {_LootData.Description}"); }
                UpdateProficiency(x);
            });
            CS_DialogGameModule.DialogController.ProficiencyMultiSelectDialog(_ModalPanelDetails, false, null, ProficiencyDBValue, true);
        });

        // Multi-line text input; confirming replaces the notes shown, and SaveToDataTable stores
        // them.
        RoleplayNotes.InputFieldButton.onClick.AddListener(delegate
        {
            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Change Roleplay Notes", RoleplayNotes.GetDisplayText());
            _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails("Update Notes", delegate { }, x => { RoleplayNotes.AssignValues(x); });
            CS_DialogModule.DialogController.GetInput(_ModalPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
        });

        // Ticking pre-rolled also ticks CanBePlayerCharacter and locks it. Unticking unlocks it
        // but leaves its current value.
        IsPreRolledOnlyCharacter.onValueChanged.AddListener(delegate
        {
            if (IsPreRolledOnlyCharacter.isOn) CanBePlayerCharacter.isOn = true;
            CanBePlayerCharacter.interactable = !IsPreRolledOnlyCharacter.isOn;
        });

        // Asks for a new XP award as a whole number from 0 to int.MaxValue, starting from the
        // current DB value.
        ExperienceAward.InputFieldButton.onClick.AddListener(delegate
        {
            {
                // The {0} and {1} placeholders in this message are left for GetQuickIntAdv to
                // fill.
                ModalPanelDetails<UnityAction<int>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<int>>("", "Change the XP Award from {1} to {0}?");
                _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", x => { });
                // The display text gets an "xp" suffix, for example 250 becomes "250xp", and the
                // plain integer is kept as the DB value.
                _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Change XP Award", _XPAward => { ExperienceAward.AssignValues(_XPAward.ToString() + "xp", _XPAward); });
                CS_DialogModule.DialogController.GetQuickIntAdv(_ModalPanelDetails, ExperienceAward.GetDBValueInt(), 0, int.MaxValue);
            }
        });
    }

    /// <summary>
    /// Left empty: this panel does nothing extra each time it opens.
    /// </summary>
    internal override void AlwaysOnOpen()
    {}

    /// <summary>
    /// Creates a list of all Languages the user selects and places into a List<string>
    /// </summary>
    /// <param name="_UpdatedList">List of selected languages</param>
    /// <param name="_SingleList">List of learnt languages from database</param>
    private void UpdateLanguages(List<DS_LanguagesJSON.DS_LanguageData> _UpdatedList, List<DS_CharacterSingleJSON.DS_LanguagesLearnt> _SingleList = null)
    {
        // Rebuilds the language dropdown. _SingleList is read only when _UpdatedList is null, so a
        // caller must supply one of the two.
        Languages.DropDownText.text = "";
        // The list is created once and cleared afterwards, so the same instance keeps being used
        // as the dialog preselection.
        if (LanguageDBValue == null) LanguageDBValue = new List<string>();
        else LanguageDBValue.Clear();

        if (_UpdatedList != null)
        {
            for (int count = 0; count < _UpdatedList.Count; count++)
            {
                LanguageDBValue.Add(_UpdatedList[count].Name);
            }
        }
        else
        {
            // Loading from the record uses only each learnt language's Name; its skill values are
            // not kept in this list.
            for (int count = 0; count < _SingleList.Count; count++)
            {
                LanguageDBValue.Add(_SingleList[count].Name);
            }
        }

        // The dropdown options are replaced with the new names before the control is set up again.
        Languages.DropDownField.ClearOptions();
        Languages.DropDownField.AddOptions(LanguageDBValue);
        Languages.SetUpControl();
    }

    /// <summary>
    /// Creates a list of all Proficiency the user selects and places into a List<string>
    /// </summary>
    /// <param name="_UpdatedList">List of selected proficiencies</param>
    /// <param name="_SingleList">List of string values from database</param>
    private void UpdateProficiency(List<DS_ProficiencyJSON.DS_ProficiencyData> _UpdatedList, List<string> _SingleList = null)
    {
        // Mirrors UpdateLanguages, except that the stored proficiencies are already plain strings.
        Proficiency.DropDownText.text = "";
        if (ProficiencyDBValue == null) ProficiencyDBValue = new List<string>();
        else ProficiencyDBValue.Clear();

        // _SingleList is read only when _UpdatedList is null.
        if (_UpdatedList != null)
        {
            for (int count = 0; count < _UpdatedList.Count; count++)
            {
                ProficiencyDBValue.Add(_UpdatedList[count].Name);
            }
        }
        else
        {
            for (int count = 0; count < _SingleList.Count; count++)
            {
                ProficiencyDBValue.Add(_SingleList[count]);
            }
        }

        // Replaces the dropdown options and sets up the control again.
        Proficiency.DropDownField.ClearOptions();
        Proficiency.DropDownField.AddOptions(ProficiencyDBValue);
        Proficiency.SetUpControl();
    }

    /// <summary>
    /// Copies ActiveCharacterNPCSingle into the controls. The portrait loads asynchronously and may
    /// appear after the rest of the panel is filled.
    /// </summary>
    internal override void PopulateAndResize()
    {
        StartCoroutine(GetCharacterPortrait());

        // The creator header is filled too, since AssignNewName reads the old name from there.
        CharacterCreatorController.CharacterNameHeader.SetText(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName);
        CharacterID.text = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;
        CharacterName.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName);

        // If the stored alignment is not in the lookup, the displayed name is left empty.
        Alignment.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.LookUpAlignments.TryGetValue(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Alignment, out int _Value1) ? CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.Alignments[_Value1].Name : "", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Alignment);

        // Finds the gender whose Abbr equals the stored value and shows its Name. If nothing
        // matches, Gender is not assigned here and keeps whatever it held before.
        for (int _Count = 0; _Count < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.GenderData.Count; _Count++)
            if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.GenderData[_Count].Abbr == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Gender) {
                Gender.AssignValues(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.GenderData[_Count].Name, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Gender);
                break;
            }

        // Race and sub-race are stored and shown as plain names with no lookup.
        Race.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Race);
        SubRace.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubRace);

        // An inner join of ClassStats with the class catalogue by name. A stored class with no
        // catalogue entry of that name gets no list item. Data is the record's own DS_ClassesData,
        // so GetClassLevel edits that object directly.
        ClassesScrollList.GenerateListView(
               CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Join(CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData, _ClassList => _ClassList.Name, _ClassLookup => _ClassLookup.Name, (_ClassList, _ClassLookup) =>
                                       new GenericMultiSelect() { ID = _ClassLookup.Name, Title = string.Format("{0}<pos=50%>(Level: {1})", _ClassLookup.Name, _ClassList.Level), Description = _ClassLookup.Description, Data = _ClassList }).ToList(),
               (_ID, _Class) => GetClassLevel(_Class));

        // Joins the stored sub-class names with the catalogue by SubClassName. Data here is the
        // stored name string, while items added through the dialog carry DS_SubClassData; saving
        // reads only the IDs, so both work.
        SubClassesScrollList.GenerateListView(
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubClasses.Join(CS_GlobalData.GlobalDataInstance.SubClassListData.SubClassesJSON.SubClassData, _SubClassList => _SubClassList, _SubClassLookup => _SubClassLookup.SubClassName, (_SubClassList, _SubClassLookup) =>
                                        new GenericMultiSelect() { ID = _SubClassLookup.SubClassName, Title = string.Format("{0}<pos=50%>({1})", _SubClassLookup.SubClassName, string.IsNullOrEmpty(_SubClassLookup.ClassName) ? "No Class" : _SubClassLookup.ClassName), Description = _SubClassLookup.Description, Data = _SubClassList }).ToList());

        // Schools are joined by name, so only stored schools found in the catalogue appear.
        SchoolsScrollList.GenerateListView(
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Schools.Join(CS_GlobalData.GlobalDataInstance.SchoolListData.SchoolsJSON.SchoolsData, _SchoolList => _SchoolList, _SchoolLookup => _SchoolLookup.Name, (_SchoolList, _SchoolLookup) =>
                                        new GenericMultiSelect() { ID = _SchoolLookup.Name, Title = _SchoolLookup.Name, Description = _SchoolLookup.Description, Data = _SchoolList }).ToList());

        // Title format: name, then rank and rank importance in brackets, coloured by
        // GetAllegianceColor. With no rank the importance shown is 0. A rank that GetRank cannot
        // find yields null, which string.Format prints as empty.
        OrganisationsScrollList.GenerateListView(
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Organisations.Join(CS_GlobalData.GlobalDataInstance.OrganisationData.OrganisationsJSON.OrganisationData, _OrganisationList => _OrganisationList.Name, _OrganisationLookup => _OrganisationLookup.Name, (_OrganisationList, _OrganisationLookup) =>
                                        new GenericMultiSelect() { ID = _OrganisationLookup.Name, Title = string.Format(CS_GlobalData.GlobalDataInstance.OrganisationData.GetAllegianceColor(_OrganisationList, "{0}<pos=50%>({1}: {2})"), _OrganisationLookup.Name, string.IsNullOrEmpty(_OrganisationList.Rank) ? "No Rank" : _OrganisationList.Rank, string.IsNullOrEmpty(_OrganisationList.Rank) ? 0 : CS_GlobalData.GlobalDataInstance.OrganisationData.GetRank(_OrganisationLookup.Name, _OrganisationList.Rank)?.ImportanceOrder), Description = _OrganisationLookup.Description, Data = _OrganisationList }).ToList(),
                                        (_ID, _Organisation) => EditOrganisation(_ID, _Organisation));

        // Both lists come from the record here; the dialogs call these methods with _UpdatedList
        // instead.
        UpdateLanguages(null, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.LanguagesLearntData);
        UpdateProficiency(null, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ProficiencyData);

        RoleplayNotes.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.RoleplayNotes);

        // The player and pre-rolled toggles show stored values only in NPC mode and are forced off
        // otherwise.
        CanBePlayerCharacter.isOn = CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.NPC ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsCanBePlayableCharacter : false;
        IsPreRolledOnlyCharacter.isOn = CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.NPC ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsPreRolledOnlyCharacter : false;
        ArchivedCharacter.isOn = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Archived;
        // The XP award is loaded in every mode, even though the control is only visible for NPCs.
        ExperienceAward.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ExperienceAward.ToString() + "xp", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ExperienceAward);
    }

    #region Dialog Box Calls

    /// <summary>
    /// Opens a four-button menu for one organisation: rank, allegiance, title and notes. Each one
    /// edits the item's DS_OrganisationsData in place, and SaveToDataTable later copies those
    /// objects into both records.
    /// </summary>
    private void EditOrganisation(string _ID, CS_ListScrollerItem _ListScrollerItem)
    {
        DS_OrganisationsData _OrganisationsData = ((DS_OrganisationsData)_ListScrollerItem.ItemData.Data);
        // Captured by the lambdas below. Saving a new rank replaces it, so later allegiance or
        // title redraws in the same menu show the new importance.
        DS_OrganisationRankData _RankData = CS_GlobalData.GlobalDataInstance.OrganisationData.GetRank(_OrganisationsData.Name, _OrganisationsData.Rank);

        ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", "Change your details for " + _ID);
        _ModalPanelDetails.Button1Details = new EventButtonDetails("Edit Rank", () =>
        {
            // The organisation's ranks are ordered by importance, then by name. The ID is the rank
            // name and Data is its importance.
            List<GenericMultiSelect> _OriginalRanks = CS_GlobalData.GlobalDataInstance.OrganisationData.GetOrganisation(_ID).Ranks.OrderBy(_SelectList => _SelectList.ImportanceOrder).ThenBy(_SelectList => _SelectList.Rank).ThenBy(_SelectList => _SelectList.Rank).Select(_SelectList => new GenericMultiSelect() { ID = _SelectList.Rank, Title = string.Format("{0} ({1})", _SelectList.Rank, _SelectList.ImportanceOrder), Description = _SelectList.Rank, Data = _SelectList.ImportanceOrder }).ToList();
            ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> _ModalPanelDetailsRanks = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>(_ID + " Ranks", "Available " + _ID + " Ranks");
            _ModalPanelDetailsRanks.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Cancel", _Rank => { });
            // Only the first selected rank is used; an empty selection changes nothing.
            _ModalPanelDetailsRanks.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Save Rank", _Rank =>
            {
                if (_Rank.Count > 0)
                {
                    _OrganisationsData.Rank = _Rank[0].ID;
                    // The rank record is looked up again so the importance shown matches the new
                    // rank.
                    _RankData = CS_GlobalData.GlobalDataInstance.OrganisationData.GetRank(_OrganisationsData.Name, _OrganisationsData.Rank);
                    OrganisationsScrollList.EditItemDisplayText(_ID, string.Format(CS_GlobalData.GlobalDataInstance.OrganisationData.GetAllegianceColor(_OrganisationsData, "{0}<pos=50%>({1}: {2})"), _OrganisationsData.Name, string.IsNullOrEmpty(_OrganisationsData.Rank) ? "No Rank" : _OrganisationsData.Rank, _RankData?.ImportanceOrder));
                }
            });
            // Opened with no preselection, and with the final flag false where the add dialogs
            // above pass true.
            CS_DialogGameModule.DialogController.GenericMultiSelectDialog(_ModalPanelDetailsRanks, _OriginalRanks, false, null, null, false);
        });

        // Offers the five allegiances and preselects the current one by matching its enum name to
        // the item IDs.
        _ModalPanelDetails.Button2Details = new EventButtonDetails("Allegiance", () =>
        {
            List<GenericMultiSelect> _OriginalAllegiances = new List<GenericMultiSelect>();
            // Value is cast straight to ENUM_Allegiance on save, so each Value must equal the
            // underlying number of the enum member named in its ID.
            _OriginalAllegiances.Add(new GenericMultiSelect() { ID = ENUM_Allegiance.Friend.ToString(), Title = "Friend", Description = "Your allegience is friendly towards " + _ID, Value = 1 });
            _OriginalAllegiances.Add(new GenericMultiSelect() { ID = ENUM_Allegiance.Member.ToString(), Title = "Member", Description = "You are a member of " + _ID, Value = 4 });
            _OriginalAllegiances.Add(new GenericMultiSelect() { ID = ENUM_Allegiance.Neutral.ToString(), Title = "Neutral", Description = "Your allegience is neutral with " + _ID, Value = 2 });
            _OriginalAllegiances.Add(new GenericMultiSelect() { ID = ENUM_Allegiance.Enemy.ToString(), Title = "Enemy", Description = "You are an enemy of " + _ID, Value = 3 });
            _OriginalAllegiances.Add(new GenericMultiSelect() { ID = ENUM_Allegiance.None.ToString(), Title = "None", Description = _ID + " organisation is only known to you, but you do not know them nor do they know you.", Value = 0 });

            ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> _ModalPanelDetailsAllegiances = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>(_ID + " Allegiance", "Available " + _ID + " Allegiances");
            _ModalPanelDetailsAllegiances.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Cancel", _Allegiance => { });
            _ModalPanelDetailsAllegiances.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Save Allegiance", _Allegiance =>
            {
                if (_Allegiance.Count > 0)
                {
                    // The chosen Value goes through byte into the enum. For example, the Neutral
                    // entry carries Value 2 and is stored as (ENUM_Allegiance)2.
                    _OrganisationsData.Allegiance = (ENUM_Allegiance)(byte)_Allegiance[0].Value;
                    OrganisationsScrollList.EditItemDisplayText(_ID, string.Format(CS_GlobalData.GlobalDataInstance.OrganisationData.GetAllegianceColor(_OrganisationsData, "{0}<pos=50%>({1}: {2})"), _OrganisationsData.Name, string.IsNullOrEmpty(_OrganisationsData.Rank) ? "No Rank" : _OrganisationsData.Rank, _RankData?.ImportanceOrder));
                }
            });
            // The current allegiance's name is passed as the preselected ID.
            CS_DialogGameModule.DialogController.GenericMultiSelectDialog(_ModalPanelDetailsAllegiances, _OriginalAllegiances, false, _OrganisationsData.Allegiance.ToString(), null, false);
        });

        // The title is stored on the data object. The display line is redrawn, though the title
        // itself is not part of it.
        _ModalPanelDetails.Button3Details = new EventButtonDetails("Title", () =>
        {
            ModalPanelDetails _ModalPanelDetailsInput = new ModalPanelDetails("Change Organisation Title", _OrganisationsData.Title);
            _ModalPanelDetailsInput.Button1Details = new EventButtonDetails("Cancel", delegate { });
            _ModalPanelDetailsInput.Button2Details = new EventButtonDetails("Update Title", delegate { }, x =>
            {
                _OrganisationsData.Title = x;
                OrganisationsScrollList.EditItemDisplayText(_ID, string.Format(CS_GlobalData.GlobalDataInstance.OrganisationData.GetAllegianceColor(_OrganisationsData, "{0}<pos=50%>({1}: {2})"), _OrganisationsData.Name, string.IsNullOrEmpty(_OrganisationsData.Rank) ? "No Rank" : _OrganisationsData.Rank, _RankData?.ImportanceOrder));
            });
            CS_DialogModule.DialogController.GetInput(_ModalPanelDetailsInput, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
        });

        // Notes are stored on the data object only; nothing on the list changes.
        _ModalPanelDetails.Button4Details = new EventButtonDetails("Notes", () =>
        {
            ModalPanelDetails _ModalPanelDetailsInput = new ModalPanelDetails("Change Organisation Notes", _OrganisationsData.Notes);
            _ModalPanelDetailsInput.Button1Details = new EventButtonDetails("Cancel", delegate { });
            _ModalPanelDetailsInput.Button2Details = new EventButtonDetails("Update Notes", delegate { }, x => { _OrganisationsData.Notes = x; });
            CS_DialogModule.DialogController.GetInput(_ModalPanelDetailsInput, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
        });

        // The menu is shown only after all four buttons are configured.
        CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails, false);
    }

    /// <summary>
    /// Asks for a new level between 0 and 100, starting at the class's current level. Confirming
    /// changes the DS_ClassesData held by the item and redraws its title.
    /// </summary>
    private void GetClassLevel(CS_ListScrollerItem _Class)
    {
        ModalPanelDetails<UnityAction<int>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<int>>("", "What level do you want to change for " + _Class.ItemData.ID + "?");
        _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", _ => { });
        _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Change Level", _NewLevel =>
        {
            (_Class.ItemData.Data as DS_ClassesData).Level = _NewLevel;
            // Only the display text changes here; ClassStats takes this object when
            // SaveToDataTable rebuilds it.
            _Class.ChangeTitleText(string.Format("{0}<pos=50%>(Level: {1})", _Class.ItemData.ID, _NewLevel));
        });
        CS_DialogModule.DialogController.GetQuickInt(_ModalPanelDetails, 0, 100, (_Class.ItemData.Data as DS_ClassesData).Level);
    }
    #endregion

    /// <summary>
    /// No checks are made; this panel always reports valid data.
    /// </summary>
    internal override bool ValidateDataTable()
    {
        return true;
    }

    /// <summary>
    /// Writes the controls into both ActiveCharacterNPCSingle and ActiveCharacterNPCInList, remaps
    /// MagicData to the new class order, and finally rebuilds the learnt languages.
    /// </summary>
    internal override void SaveToDataTable()
    {
        // Returns without writing when the panel has not been populated, so empty controls never
        // overwrite the record.
        if (!Populated) return;

        // With no classes left, both records get a single "Unclassed/Special" level-1 class with a
        // d6 hit die, so ClassStats is never saved empty.
        if (ClassesScrollList.ListItemData.Count == 0)
        {
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Clear();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Add(new DS_ClassesData() { Name = "Unclassed/Special", Level = 1, HitDice = "d6" });

            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.ClassStats.Clear();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.ClassStats.Add(new DS_ClassesData() { Name = "Unclassed/Special", Level = 1, HitDice = "d6" });
        }
        else
        {
            // The same DS_ClassesData objects from the list items are added to both records, so
            // the two lists share their entries.
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Clear();
            foreach (CS_ListScrollerItem _ListScrollerItem in ClassesScrollList.ListItemData) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Add(_ListScrollerItem.ItemData.Data as DS_ClassesData);

            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.ClassStats.Clear();
            foreach (CS_ListScrollerItem _ListScrollerItem in ClassesScrollList.ListItemData) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.ClassStats.Add(_ListScrollerItem.ItemData.Data as DS_ClassesData);
        }

        //  The following section is assigning MagicData gathered from the MagicData panel to the proper class
        string[] _OriginalClasses;
        // When there are now more classes than before, the old names are copied into a longer
        // array. The spare slots stay null, and string.Equals with a null value returns false, so
        // indexing by i below stays in range.
        if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count > OriginalClasses.Length)
        {
            _OriginalClasses = new string[CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count];
            for (int _Count = 0; _Count < OriginalClasses.Length; _Count++)
                _OriginalClasses[_Count] = OriginalClasses[_Count];
        }
        else
        {
            _OriginalClasses = OriginalClasses;
        }

        // Builds MagicData in the new class order. For example, with old [Wizard, Fighter] and new
        // [Fighter, Wizard, Rogue], the result is [MagicData[1], MagicData[0], a new
        // DS_MagicData].
        List<DS_MagicData> _FinalMagicData = new List<DS_MagicData>();
        for (int i = 0; i < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count; i++)
        {
            // Names are compared case-insensitively. A class still at its old index keeps the
            // entry at that index, or a new one if MagicData is shorter.
            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[i].Name.Equals(_OriginalClasses[i], StringComparison.OrdinalIgnoreCase))
            {
                if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count > i) _FinalMagicData.Add(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[i]);
                else _FinalMagicData.Add(new DS_MagicData());
            }
            else
            {
                bool _ValueFound = false;
                // Otherwise the old names are searched, and the class takes the magic data from
                // the index where it used to be.
                for (int j = 0; j < _OriginalClasses.Length; j++)
                {
                    if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[i].Name.Equals(_OriginalClasses[j], StringComparison.OrdinalIgnoreCase))
                    {
                        if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count > j) _FinalMagicData.Add(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[j]);
                        else _FinalMagicData.Add(new DS_MagicData());
                        _ValueFound = true;
                    }
                }
                // A class with no old position, for example one added since the last save, gets an
                // empty DS_MagicData.
                if (_ValueFound == false) _FinalMagicData.Add(new DS_MagicData());
            }
        }

        // The snapshot is refreshed so the next save compares against the order just written.
        OriginalClasses = new string[CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count];
        for (int _Count = 0; _Count < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count; _Count++)
            OriginalClasses[_Count] = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_Count].Name;

        // MagicData is replaced only on the single record.
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData = _FinalMagicData;

        // Scalar fields take the controls' DB values, for example Alignment stores the Abbr and
        // not the display name.
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName = CharacterName.GetDBValue();
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Alignment = Alignment.GetDBValue();
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Gender = Gender.GetDBValue();
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Race = Race.GetDBValue();
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubRace = SubRace.GetDBValue();

        // Sub-classes and schools are stored as their item IDs, which are names.
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubClasses = SubClassesScrollList.GetIDs();
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Schools = SchoolsScrollList.GetIDs();
        // Organisations are rebuilt from the item Data objects, which EditOrganisation may have
        // changed.
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Organisations.Clear();
        if (OrganisationsScrollList.ListItemData.Count > 0) { foreach (CS_ListScrollerItem _ListItem in OrganisationsScrollList.ListItemData) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Organisations.Add((DS_OrganisationsData)_ListItem.ItemData.Data); }

        // A copy of the list is assigned, so the single record and the list entry do not share
        // the List<string> instance of this panel.
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ProficiencyData = new List<string>(ProficiencyDBValue);
        // The flags and XP award are copied directly; outside NPC mode the toggles hold false.
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.RoleplayNotes = RoleplayNotes.GetDBValue();
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsCanBePlayableCharacter = CanBePlayerCharacter.isOn;
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsPreRolledOnlyCharacter = IsPreRolledOnlyCharacter.isOn;
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Archived = ArchivedCharacter.isOn;
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ExperienceAward = ExperienceAward.GetDBValueInt();

        // The list entry gets the same values, so both copies agree after a save.
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.CharacterName = CharacterName.GetDBValue();
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.Alignment = Alignment.GetDBValue();
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.Gender = Gender.GetDBValue();
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.Race = Race.GetDBValue();
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.SubRace = SubRace.GetDBValue();

        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.SubClasses = SubClassesScrollList.GetIDs();
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.Schools = SchoolsScrollList.GetIDs();
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.Organisations.Clear();
        if (OrganisationsScrollList.ListItemData.Count > 0) { foreach (CS_ListScrollerItem _ListItem in OrganisationsScrollList.ListItemData) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.Organisations.Add((DS_OrganisationsData)_ListItem.ItemData.Data); }

        // A separate copy of ProficiencyDBValue for the list entry as well.
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.ProficiencyData = new List<string>(ProficiencyDBValue);
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.RoleplayNotes = RoleplayNotes.GetDBValue();
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsCanBePlayableCharacter = CanBePlayerCharacter.isOn;
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsPreRolledOnlyCharacter = IsPreRolledOnlyCharacter.isOn;
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.Archived = ArchivedCharacter.isOn;
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.ExperienceAward = ExperienceAward.GetDBValueInt();

        // Languages are written last, from LanguageDBValue.
        SaveLanguages();
    }

    /// <summary>
    /// Rebuilds the learnt languages of both records from LanguageDBValue. Each one gets 100 for
    /// reading, writing, speaking, listening and sign, whatever values it had before.
    /// </summary>
    private void SaveLanguages()
    {
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.LanguagesLearntData.Clear();
        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.LanguagesLearntData.Clear();

        foreach (string _Language in LanguageDBValue)
        {
            // One object per language is added to both lists, so an entry changed later through
            // either record shows the change in the other.
            DS_LanguagesLearnt _LanguageData = new DS_LanguagesLearnt();
            _LanguageData.Name = _Language;
            _LanguageData.Reading_Int = 100;
            _LanguageData.Writing_Int = 100;
            _LanguageData.Speaking_Int = 100;
            _LanguageData.Listening_Int = 100;
            _LanguageData.Sign_Int = 100;
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.LanguagesLearntData.Add(_LanguageData);
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.LanguagesLearntData.Add(_LanguageData);
        }
    }

    /// <summary>
    /// The simple act of changing a name through the Intenal DB won't change the table for either the single Json, or the list at top, thus we need to make the change manually and reloess the controls
    /// </summary>
    private void AssignNewName(string _OldName, string _NewName)
    {
        // An empty name is refused with a message and nothing changes.
        if (string.IsNullOrEmpty(_NewName)) { CS_DialogModule.DialogController.DisplayInformationBox("You cannot have a blank name"); return; }
        // The compare ignores case, so "bob" to "Bob" is treated as no change and the name shown
        // is not updated.
        if (!_OldName.Equals(_NewName, StringComparison.OrdinalIgnoreCase))
        {
            // In Character mode names must be unique among the game set's characters; in every
            // other mode they are checked against the campaign's NPCs.
            if (CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.Character)
            {
                foreach (DS_CharacterData _CharacterData in CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData)
                {
                    // The record with the same CharacterID is skipped, so a character is never
                    // blocked by its own name.
                    if (_CharacterData.CharacterID.Equals(CharacterID.text, StringComparison.OrdinalIgnoreCase)) continue;
                    if (_CharacterData.CharacterName.Equals(_NewName, StringComparison.OrdinalIgnoreCase)) { CS_DialogModule.DialogController.DisplayInformationBox("There is already a character with this name in this game set"); return; }
                }
            }
            else
            {
                foreach (DS_CharacterData _CharacterData in CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData)
                {
                    if (_CharacterData.CharacterID.Equals(CharacterID.text, StringComparison.OrdinalIgnoreCase)) continue;
                    if (_CharacterData.CharacterName.Equals(_NewName, StringComparison.OrdinalIgnoreCase)) { CS_DialogModule.DialogController.DisplayInformationBox("There is already an NPC with this name in this campaign"); return; }
                }
            }

            // Only the header and the name control change here; the records take the new name at
            // SaveToDataTable.
            CharacterCreatorController.CharacterNameHeader.SetText(_NewName);                                                                   //  Change Name on the CS name on UI Panel in Character Creator
            CharacterName.AssignValues(_NewName);
        }
    }

    /// <summary>
    /// Finds a portrait sprite by trying a saved image file, then the asset bundle for the current
    /// mode, then a default "newcharactericon" from the game set bundle or the templates folder.
    /// The result is then placed in CharacterImage.
    /// </summary>
    private IEnumerator GetCharacterPortrait()
    {
        Sprite _PortraitSprite = null;

        string _ImageFileName;
        // Before reading from a bundle, an entry that is registered but not yet loaded is loaded
        // first.
        if (CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.Character)
        {
            if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle == null)
                yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle);

            // The file path is the characters path formatted with the game set ID, with "char_"
            // replaced by "img_". AssignNewImage writes its large image to the same path.
            _ImageFileName = (string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__ + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ReplaceIgnoreCase("char_", "img_");
        }
        else
        {
            // Every mode other than Character uses the campaign bundle and the campaign NPC path.
            if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle == null)
                yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle);

            // Formatted with the game set and campaign IDs, with "npc_" replaced by "img_".
            _ImageFileName = (string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__ + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID)).ReplaceIgnoreCase("npc_", "img_");
        }

        {
            // A file on disk takes priority over any bundle asset.
            if (CS_UtilitiesFileIO.FileExists(_ImageFileName)) { _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(_ImageFileName).ConvertToSprite(); }
            else if ((CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.Character || CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.CampaignPlayerCharacter) && !string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle))
            {
                // The bundle asset is looked up by the file name without its extension.
                AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(_ImageFileName.FileGetFileNameWithoutExtension());
                yield return _BundleRequest;
                // A missing asset leaves the sprite null, which falls through to the default icon
                // below.
                if (_BundleRequest != null) _PortraitSprite = _BundleRequest.asset as Sprite;
            }
            else if ((CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.NPC || CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.CampaignPlayerNPC) && !string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle))
            {
                AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(_ImageFileName.FileGetFileNameWithoutExtension());
                yield return _BundleRequest;
                if (_BundleRequest != null) _PortraitSprite = _BundleRequest.asset as Sprite;
            }
            else if ((CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.Monster || CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.CampaignPlayerMonster) && !string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle))
            {
                // Monster modes load from the game set bundle, loading it first when it is
                // registered but not yet loaded.
                if (CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle == null)
                    yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle);
                AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(_ImageFileName.FileGetFileNameWithoutExtension());
                yield return _BundleRequest;
                if (_BundleRequest != null) _PortraitSprite = _BundleRequest.asset as Sprite;
            }

            // Used when nothing above found a portrait.
            if (_PortraitSprite == null)
            {
                if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle))
                {
                    // Only the Character branch loaded the game set bundle earlier, so other modes
                    // make sure it is loaded before using it.
                    if (!(CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.Character))
                        if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle == null)
                            yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle);

                    AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>("newcharactericon");
                    yield return _BundleRequest;
                    if (_BundleRequest != null) _PortraitSprite = _BundleRequest.asset as Sprite;
                }
                else
                {
                    // Without a game set bundle, the default icon is read from the templates
                    // folder and copied there from the base game set bundle first if it is
                    // missing.
                    if (!CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcharactericon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)))
                    {
                        yield return CS_GlobalData.GlobalDataInstance.GameSetsData.CopyFromBundleToTemplates(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID, "newcharactericon", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, ".png");
                        _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcharactericon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
                    }
                    else
                    {
                        _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcharactericon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
                    }
                }
            }
        }

        // Assigned even when every source failed, in which case the image is set to null.
        CharacterImage.sprite = _PortraitSprite;

        yield return null;
    }

    /// <summary>
    /// Opens the file picker after one physics tick. AssignNewImage receives the path the picker
    /// returns.
    /// </summary>
    private IEnumerator _CharacterImagePicker()
    {
        //  We wait for update here just to make sure the upate tick for the panel is called once (this is information needed for dialog boxes still to come and we want to guarantee those are ready too)
        yield return new WaitForFixedUpdate();

        CS_UtilitiesFilePicking.FilePicker("Pick New Portrait", _ImagePath => AssignNewImage(_ImagePath), "", ENUM_FilePickerType.Images);
        // Set right after the picker call, and the empty-path check in AssignNewImage does not
        // clear it.
        ImageHasBeenUpdated = true;
    }

    /// <summary>
    /// Saves the chosen image as a large copy and a thumbnail under the character's ID, then
    /// reloads the portrait from disk.
    /// </summary>
    private void AssignNewImage(string _NewImage)
    {
        // An empty path, for example when the picker returns nothing, leaves the files untouched.
        if (string.IsNullOrEmpty(_NewImage)) return;

        string _ImagePathLarge;
        // Same path rule as GetCharacterPortrait, so the next load finds this file first.
        if (CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.Character) _ImagePathLarge = (string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__ + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ReplaceIgnoreCase("char_", "img_");
        else _ImagePathLarge = (string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__ + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID)).ReplaceIgnoreCase("npc_", "img_");

        string _ImagePathThumb;
        // The thumbnail path uses the "imgtn_" prefix in place of "char_" or "npc_".
        if (CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.Character) _ImagePathThumb = (string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__ + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ReplaceIgnoreCase("char_", "imgtn_");
        else _ImagePathThumb = (string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__ + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID)).ReplaceIgnoreCase("npc_", "imgtn_");

        // The large image is capped at the smaller of the card size setting and
        // CS_GlobalConst.__IMAGE_MAX_SIZE__.
        CS_UtilitiesImages.SaveAndResizeImageToFile(_NewImage, _ImagePathLarge, Mathf.Min(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeCard_Int, CS_GlobalConst.__IMAGE_MAX_SIZE__));
        // The thumbnail is capped at the smaller of the thumbnail size setting and 512.
        CS_UtilitiesImages.SaveAndResizeImageToFile(_NewImage, _ImagePathThumb, Mathf.Min(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeThumb_Int, 512f));

        // Reloading picks up the new large file through the file-exists branch.
        StartCoroutine(GetCharacterPortrait());
    }

    /// <summary>
    /// Asks whether to replace a quick roll, then lets the user either type a dice phrase or pick a
    /// dice type and count. _AssignNewValues receives the resulting string.
    /// </summary>
    private void ChangeQuickRoll(string _CurrentQuickRoll, UnityAction<string> _AssignNewValues)
    {
        string _QuestionText = null;
        // The question mentions the current roll only when one is set.
        if (string.IsNullOrEmpty(_CurrentQuickRoll)) _QuestionText = "Assign new quick roll?";
        else _QuestionText = string.Format("Do you want to reassign this quick roll: ({0})?", _CurrentQuickRoll);

        ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Reassign this Quick Roll?", _QuestionText);
        _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
        _ModalPanelDetails.Button2Details = new EventButtonDetails("Reassign", () =>
        {
            // The dice dialog has two confirm buttons with different results.
            ModalPanelDetails<UnityAction<List<DS_DrawRollTypeData>>> _ModalPanelDetailsDice = new ModalPanelDetails<UnityAction<List<DS_DrawRollTypeData>>>("Choose Dice to Assign", "Draw/Roll Compendium");
            _ModalPanelDetailsDice.Button1Details = new EventButtonDetails<UnityAction<List<DS_DrawRollTypeData>>>("Close", _Dice => { });
            // Button 2 opens the phrase parser starting from the current roll. Only a non-null
            // parsed string is passed on.
            _ModalPanelDetailsDice.Button2Details = new EventButtonDetails<UnityAction<List<DS_DrawRollTypeData>>>("Select", _Dice =>
            {
                var _Parser = new CS_DiceParser.PhraseValidator();
                _Parser.GetDiceString(_CurrentQuickRoll, "Assign", x => { if (x != null) {_AssignNewValues?.Invoke(x); } });
            });
            // Button 3 takes only the first dice type chosen and asks how many to use.
            _ModalPanelDetailsDice.Button3Details = new EventButtonDetails<UnityAction<List<DS_DrawRollTypeData>>>("Select", _Dice =>
            {
                if (_Dice != null && _Dice.Count > 0)
                {
                    // A null or empty selection opens nothing.
                    ModalPanelDetails<UnityAction<int>> _ModalPanelDetailsDiceCount = new ModalPanelDetails<UnityAction<int>>("", "How many " + _Dice[0].Abbr + "'s do you want to assign?");
                    _ModalPanelDetailsDiceCount.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", _NumberOfDice => { });
                    // The count is put before the abbreviation; for example, 3 with an Abbr of
                    // "d6" gives "3d6".
                    _ModalPanelDetailsDiceCount.Button2Details = new EventButtonDetails<UnityAction<int>>("Assign", _NumberOfDice => { _AssignNewValues?.Invoke(_NumberOfDice.ToString() + _Dice[0].Abbr); });
                    // The count runs from 1 to int.MaxValue and starts at 1.
                    CS_DialogModule.DialogController.GetQuickInt(_ModalPanelDetailsDiceCount, 1, int.MaxValue, 1);
                }
            });
            CS_DialogGameModule.DialogController.DrawRollMultiSelectDialog(_ModalPanelDetailsDice, false, null, null, false);
        });
        // The confirmation question is shown first; the dice dialog opens only after Reassign is
        // chosen.
        CS_DialogModule.DialogController.AskQuestionScroller(_ModalPanelDetails, true);
    }
}
}
