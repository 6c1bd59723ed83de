/*
 * Edits one shape-change record through a form of text fields, dropdowns and two pick lists, and
 * writes the result back to the shared shape-change JSON store. SetData keeps the record in
 * OriginalData and wires up every control. PopulateDisplay copies the record into the controls,
 * and ClearDisplay resets them. SaveData runs ValidateData, copies the controls into a record
 * through PopulateDataForSaving, saves the JSON and reloads it. SetData has to run before
 * PopulateDisplay, because PopulateDisplay reads OriginalData without a null check and looks up
 * dropdown indexes among the options that SetData installs.
 */
using static SellaTro.Data.DS_RulesReferencesJSON;
using static SellaTro.Data.DS_ShapeChangeJSON;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    public class CS_ShapeChangeEditor : BC_CompendiumDataEditor
    {
        /// <summary>
        /// Record being edited or used as the template for a copy. In Edit mode SaveData writes the
        /// form values into this same object, so the change is made in place rather than on a new
        /// record.
        /// </summary>
        private DS_ShapeChangeData OriginalData = null;

        [Header("Shape Change Specific Fields")]
        [SerializeField] private CS_EditWithButton NameEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;

        /// <summary>
        /// The dropdown chooses how abilities carry across to the shape. The scroll list holds the
        /// specific abilities and is only enabled when the dropdown is above index 0.
        /// </summary>
        [SerializeField] private CS_DropDownWithButtonNew AbilitiesEditor = null;
        [SerializeField] private CS_ListScroller AbilitiesScrollList = null;

        /// <summary>
        /// Same pairing as abilities, applied to skills.
        /// </summary>
        [SerializeField] private CS_DropDownWithButtonNew SkillsEditor = null;
        [SerializeField] private CS_ListScroller SkillsScrollList = null;

        /// <summary>
        /// Each of these dropdowns stores a single int setting on the record. That int is read back
        /// in PopulateDisplay and written in PopulateDataForSaving.
        /// </summary>
        [SerializeField] private CS_DropDownWithButtonNew XPEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew MainFormHPEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew ShapeHPEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew EquipmentEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew RaceEnhancementEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew SubRaceEnhancementEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew ClassEnhancementEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew SubClassEnhancementEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew FeatEnhancementEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew MagicEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew QuestsEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew NotesEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew AlignmentEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew PersonalityEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew ReferenceChangeDetailsEditor = null;



        /// <summary>
        /// Stores the record and attaches all control listeners. AddListener appends rather than
        /// replaces, so every call to this method adds one more handler to each button and
        /// dropdown.
        /// </summary>
        public void SetData(DS_ShapeChangeData _TableData)
        {
            OriginalData = _TableData;


            // Opens a single-line input dialog seeded with the current name. Cancel does nothing.
            // Update Name passes the typed text to NameEditor.AssignValues, and nothing is saved
            // until SaveData runs.
            NameEditor.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Shape Change Name", NameEditor.GetDisplayText());
                _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                // The second lambda receives the dialog's entered text. The first, empty delegate
                // is the plain click action.
                _Details.Button2Details = new EventButtonDetails("Update Name", delegate { }
                , _Name => NameEditor.AssignValues(_Name));

                CS_DialogModule.DialogController.GetInput(_Details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
            });






            // Works the same way as the name dialog, but with a multi-line field so the
            // description can contain newlines.
            DescriptionEditor.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Shape Change Description", DescriptionEditor.GetDisplayText());
                _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                _Details.Button2Details = new EventButtonDetails("Update Description", delegate { }
                , _Description => DescriptionEditor.AssignValues(_Description));

                CS_DialogModule.DialogController.GetInput(_Details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // Opens the source picker. The selected source's display text and lookup key go into
            // the inherited SourceText and SourceID, which PopulateDataForSaving later stores.
            SourceButton.onClick.AddListener(delegate
            {
                ModalPanelDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>> _Details = new ModalPanelDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
                _Details.Button1Details = new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Close", delegate { });
                _Details.Button2Details = new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Save Source", delegate (List<DS_RulesReferenceSourceLookupData> _Source)
                {
                    // An empty selection leaves the previous source in place. With several
                    // selections only the first is kept, for example choosing two sources keeps
                    // just _Source[0].
                    if (_Source.Count > 0)
                    {
                        SourceText.text = _Source[0].DisplayStyle;
                        SourceID = _Source[0].Lookup;
                    }
                });

                // The false second argument is passed along with the dialog details. The save
                // handler above only uses the first entry it receives.
                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(_Details, false, null, null, false);
            });

            #region Can Keep Abilities
            // The labels and their ints line up in order 0 to 3, so "Keep Highest Ability Value"
            // sits at index 2 with value 2.
            AbilitiesEditor.SetUpDropdown(new List<string>() { "Do Not Keep Abilities", "Keep Abilities", "Keep Highest Ability Value", "Keep Lowest Ability Value" }, null, null, new List<int>() { 0, 1, 2, 3 });
            // Choosing "Do Not Keep Abilities" (index 0) empties and disables the list, so
            // abilities already picked are discarded. Any other choice re-enables the list and
            // leaves its contents alone.
            AbilitiesEditor.DropDownField.onValueChanged.AddListener(delegate (int _Index)
            {
                if (_Index > 0)
                {
                    AbilitiesScrollList.SetEnabled(true);
                }
                else
                {
                    // Clear comes before SetEnabled(false), so no hidden entries are left behind
                    // to be saved by GetIDs.
                    AbilitiesScrollList.Clear();
                    AbilitiesScrollList.SetEnabled(false);
                }
            });

            // Each click rebuilds the full choice list from the current ability rules data and
            // passes in the IDs already in the list so the dialog can show them as chosen.
            AbilitiesScrollList.AddButton.onClick.AddListener(delegate
            {
                List<string> _ChosenIDs = AbilitiesScrollList.GetIDs();
                // ID is taken from each ability's Lookup, so GetIDs later returns Lookup values
                // for items picked here.
                List<GenericMultiSelect> _AllAbilities = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Select(_AbilityList => new GenericMultiSelect()
                {
                    ID = _AbilityList.Lookup,
                    Title = _AbilityList.Name,
                    Description = _AbilityList.Description,
                }).ToList();

                ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> _Details = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("Ability Selection", "Abilities");
                _Details.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", delegate (List<GenericMultiSelect> _) { });
                // The chosen set replaces the list entirely. Deselecting an ability in the dialog
                // removes it, and an empty choice leaves the list empty.
                _Details.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Choose Abilities", delegate (List<GenericMultiSelect> _Abilities)
                {
                    AbilitiesScrollList.Clear();
                    foreach (GenericMultiSelect _GenericMultiSelect in _Abilities)
                    {
                        AbilitiesScrollList.AddItem(_GenericMultiSelect);
                    }
                });

                // The full list and the current IDs are passed together so the dialog opens with
                // the existing choices marked.
                CS_DialogGameModule.DialogController.GenericMultiSelectDialog(_Details, _AllAbilities, false, null, _ChosenIDs, true);
            });
            #endregion

            #region Can Keep Skills
            // Mirrors the ability dropdown, with the same 0 to 3 label and value order.
            SkillsEditor.SetUpDropdown(new List<string>() { "Do Not Keep Skills", "Keep Skills", "Keep Highest Skill Value", "Keep Lowest Skill Value" }, null, null, new List<int>() { 0, 1, 2, 3 });
            SkillsEditor.DropDownField.onValueChanged.AddListener(delegate (int _Index)
            {
                if (_Index > 0)
                {
                    SkillsScrollList.SetEnabled(true);
                }
                else
                {
                    SkillsScrollList.Clear();
                    SkillsScrollList.SetEnabled(false);
                }
            });

            // Works like the ability add button, but reads from SkillStatData and fills the skills
            // list.
            SkillsScrollList.AddButton.onClick.AddListener(delegate
            {
                List<string> _ChosenIDs = SkillsScrollList.GetIDs();
                List<GenericMultiSelect> _AllSkills = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData.Select(_SkillList => new GenericMultiSelect()
                {
                    ID = _SkillList.Lookup,
                    Title = _SkillList.Name,
                    Description = _SkillList.Description,
                }).ToList();

                ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> _Details = new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>("Skill Selection", "Skills");
                _Details.Button1Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Close", delegate (List<GenericMultiSelect> _) { });
                _Details.Button2Details = new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>("Choose Skills", delegate (List<GenericMultiSelect> _Skills)
                {
                    SkillsScrollList.Clear();
                    foreach (GenericMultiSelect _GenericMultiSelect in _Skills)
                    {
                        SkillsScrollList.AddItem(_GenericMultiSelect);
                    }
                });

                CS_DialogGameModule.DialogController.GenericMultiSelectDialog(_Details, _AllSkills, false, null, _ChosenIDs, true);
            });
            #endregion

            #region Share XP
            // The remaining dropdowns are two-state, 0 for the "do not" option and 1 for the keep
            // or reset option. ClearDisplay resets each one to index 0.
            XPEditor.SetUpDropdown(new List<string>() { "Do Not Share XP", "Share XP" }, null, null, new List<int>() { 0, 1 });
            #endregion

            #region Reset HP On Change
            // Two separate settings decide whether HP resets to maximum on a change, one for the
            // main form and one for the shape.
            MainFormHPEditor.SetUpDropdown(new List<string>() { "Do Not Update", "Reset To Max On Change" }, null, null, new List<int>() { 0, 1 });
            ShapeHPEditor.SetUpDropdown(new List<string>() { "Do Not Update", "Reset To Max On Change" }, null, null, new List<int>() { 0, 1 });
            #endregion

            #region Share Equipment
            EquipmentEditor.SetUpDropdown(new List<string>() { "Do Not Carry Across", "Keep Equipment" }, null, null, new List<int>() { 0, 1 });
            #endregion

            #region Share Enhancement
            // One toggle per enhancement source, so each can carry across to the shape on its own.
            RaceEnhancementEditor.SetUpDropdown(new List<string>() { "Do Not Carry Across", "Keep Race Enhancements" }, null, null, new List<int>() { 0, 1 });
            SubRaceEnhancementEditor.SetUpDropdown(new List<string>() { "Do Not Carry Across", "Keep Sub-Race Enhancements" }, null, null, new List<int>() { 0, 1 });
            ClassEnhancementEditor.SetUpDropdown(new List<string>() { "Do Not Carry Across", "Keep Class Enhancements" }, null, null, new List<int>() { 0, 1 });
            SubClassEnhancementEditor.SetUpDropdown(new List<string>() { "Do Not Carry Across", "Keep Sub-Class Enhancements" }, null, null, new List<int>() { 0, 1 });
            FeatEnhancementEditor.SetUpDropdown(new List<string>() { "Do Not Carry Across", "Keep Feats" }, null, null, new List<int>() { 0, 1 });
            MagicEditor.SetUpDropdown(new List<string>() { "Do Not Carry Across", "Keep Magic" }, null, null, new List<int>() { 0, 1 });
            QuestsEditor.SetUpDropdown(new List<string>() { "Do Not Carry Across", "Keep Quests" }, null, null, new List<int>() { 0, 1 });
            NotesEditor.SetUpDropdown(new List<string>() { "Do Not Carry Across", "Keep Notes" }, null, null, new List<int>() { 0, 1 });
            #endregion

            AlignmentEditor.SetUpDropdown(new List<string>() { "Do Not Carry Across", "Keep Alignment" }, null, null, new List<int>() { 0, 1 });
            PersonalityEditor.SetUpDropdown(new List<string>() { "Do Not Carry Across", "Keep Personality" }, null, null, new List<int>() { 0, 1 });

            // Value 1 stores the choice to copy the shape details into the roleplay notes. Value 0
            // stores no reference.
            ReferenceChangeDetailsEditor.SetUpDropdown(new List<string>() { "No Not Reference", "Copy Shape Details To Roleplay Notes" }, null, null, new List<int>() { 0, 1 });
        }


        /// <summary>
        /// Fills the form from OriginalData. The record's stored ints become dropdown indexes
        /// through GetIndex, which is the reverse of GetIntValueByIndex in PopulateDataForSaving.
        /// </summary>
        protected override void PopulateDisplay()
        {
            // Both the display text and the key are set, so saving without reopening the source
            // dialog keeps the record's original source.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;

            // A duplicate starts as "Name (Copy)", for example "Wolf (Copy)". ValidateData still
            // rejects it if a shape change with that name already exists.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                NameEditor.AssignValues(OriginalData.Name + " (Copy)");
            }
            else
            {
                NameEditor.AssignValues(OriginalData.Name);
            }

            DescriptionEditor.AssignValues(OriginalData.Description);

            // The dropdown is set before the list is built, and the enable check below reads this
            // value.
            AbilitiesEditor.DropDownField.value = AbilitiesEditor.GetIndex(OriginalData.KeepAbilities);
            // The stored ability entries are matched to AbilityStatData by Abbr to get a name and
            // description. An entry with no matching Abbr is left out of the list, and the list
            // follows the stored order.
            AbilitiesScrollList.GenerateListView(OriginalData.KeepAbilityList.Join(
                CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData,
                _AbilityAdvantagesList => _AbilityAdvantagesList,
                _AbilityAdvantagesLookup => _AbilityAdvantagesLookup.Abbr,
                (_AbilityAdvantagesList, _AbilityAdvantagesLookup) => new GenericMultiSelect()
                {
                    ID = _AbilityAdvantagesList,
                    Title = _AbilityAdvantagesLookup.Name,
                    Description = _AbilityAdvantagesLookup.Description
                })
                .ToList());
            // This check runs after GenerateListView, so when the mode is index 0 the list just
            // loaded is cleared again and is not shown.
            if (AbilitiesEditor.DropDownField.value > 0)
            {
                AbilitiesScrollList.SetEnabled(true);
            }
            else
            {
                AbilitiesScrollList.Clear();
                AbilitiesScrollList.SetEnabled(false);
            }

            // Same load, match-by-Abbr and enable sequence as for abilities, using the skills
            // data.
            SkillsEditor.DropDownField.value = SkillsEditor.GetIndex(OriginalData.KeepSkills);
            SkillsScrollList.GenerateListView(OriginalData.KeepSkillList.Join(
                CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData,
                _SkillAdvantagesList => _SkillAdvantagesList,
                _SkillAdvantagesLookup => _SkillAdvantagesLookup.Abbr,
                (_SkillAdvantagesList, _SkillAdvantagesLookup) => new GenericMultiSelect()
                {
                    ID = _SkillAdvantagesList,
                    Title = _SkillAdvantagesLookup.Name,
                    Description = _SkillAdvantagesLookup.Description
                })
                .ToList());
            if (SkillsEditor.DropDownField.value > 0)
            {
                SkillsScrollList.SetEnabled(true);
            }
            else
            {
                SkillsScrollList.Clear();
                SkillsScrollList.SetEnabled(false);
            }

            // Each dropdown is positioned from its stored int. A value set up as 1 in SetData
            // shows the keep or reset label.
            XPEditor.DropDownField.value = XPEditor.GetIndex(OriginalData.ShareXP);
            MainFormHPEditor.DropDownField.value = MainFormHPEditor.GetIndex(OriginalData.ResetHPMainFormOnChange);
            ShapeHPEditor.DropDownField.value = ShapeHPEditor.GetIndex(OriginalData.ResetHPShapeOnChange);
            EquipmentEditor.DropDownField.value = EquipmentEditor.GetIndex(OriginalData.ShareEquipment);
            RaceEnhancementEditor.DropDownField.value = RaceEnhancementEditor.GetIndex(OriginalData.ShareEnhancementsRace);
            SubRaceEnhancementEditor.DropDownField.value = SubRaceEnhancementEditor.GetIndex(OriginalData.ShareEnhancementsSubRace);
            ClassEnhancementEditor.DropDownField.value = ClassEnhancementEditor.GetIndex(OriginalData.ShareEnhancementsClass);
            SubClassEnhancementEditor.DropDownField.value = SubClassEnhancementEditor.GetIndex(OriginalData.ShareEnhancementsSubClass);
            FeatEnhancementEditor.DropDownField.value = FeatEnhancementEditor.GetIndex(OriginalData.ShareEnhancementsFeats);
            MagicEditor.DropDownField.value = MagicEditor.GetIndex(OriginalData.ShareMagic);
            QuestsEditor.DropDownField.value = QuestsEditor.GetIndex(OriginalData.ShareQuests);
            NotesEditor.DropDownField.value = NotesEditor.GetIndex(OriginalData.ShareNotes);
            AlignmentEditor.DropDownField.value = AlignmentEditor.GetIndex(OriginalData.ShareAlignment);
            PersonalityEditor.DropDownField.value = PersonalityEditor.GetIndex(OriginalData.SharePersonality);

            ReferenceChangeDetailsEditor.DropDownField.value = ReferenceChangeDetailsEditor.GetIndex(OriginalData.ReferenceShape);
        }

        /// <summary>
        /// Returns the form to its blank state: empty name and description, no source, and every
        /// dropdown on index 0.
        /// </summary>
        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            // GetSourceDisplay is given null so the source label shows the text it produces for no
            // source, and SourceID is emptied to match.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            DescriptionEditor.Clear();

            // Both pick lists are emptied along with their dropdowns returning to index 0.
            AbilitiesEditor.DropDownField.value = 0;
            AbilitiesScrollList.Clear();

            SkillsEditor.DropDownField.value = 0;
            SkillsScrollList.Clear();

            XPEditor.DropDownField.value = 0;
            MainFormHPEditor.DropDownField.value = 0;
            ShapeHPEditor.DropDownField.value = 0;
            EquipmentEditor.DropDownField.value = 0;
            RaceEnhancementEditor.DropDownField.value = 0;
            SubRaceEnhancementEditor.DropDownField.value = 0;
            ClassEnhancementEditor.DropDownField.value = 0;
            SubClassEnhancementEditor.DropDownField.value = 0;
            FeatEnhancementEditor.DropDownField.value = 0;
            MagicEditor.DropDownField.value = 0;
            QuestsEditor.DropDownField.value = 0;
            NotesEditor.DropDownField.value = 0;
            AlignmentEditor.DropDownField.value = 0;
            PersonalityEditor.DropDownField.value = 0;
            ReferenceChangeDetailsEditor.DropDownField.value = 0;
        }

        /// <summary>
        /// No control is hidden or limited per game set in this editor.
        /// </summary>
        protected override void SetWhatIsAvailableForThisGameSet()
        {

        }

        /// <summary>
        /// Blocks a save when the name is blank or would duplicate another shape change's name.
        /// Each failure shows a message and returns false.
        /// </summary>
        protected override bool ValidateData()
        {
            // GetDBValue is used instead of the display text, so the check applies to the value
            // that will be stored.
            if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid ShapeC hange", "Shape Change Name cannot be blank.", 0);
                return false;
            }

            // When adding or duplicating, any existing shape change found under the new name
            // blocks the save.
            if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) &&
                CS_GlobalData.GlobalDataInstance.ShapeChangeData.GetShapeChange(NameEditor.GetDBValue()) != null)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Shape Change",
                    "Shape Change name already exists.  Either create a new shape change or change the existing one.", 0);
                return false;
            }

            // When editing, a name that is found is allowed if it matches the record's own name
            // ignoring case. For example "Wolf" renamed to "wolf" passes, while renaming "Wolf" to
            // an existing "Bear" fails.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit &&
                CS_GlobalData.GlobalDataInstance.ShapeChangeData.GetShapeChange(NameEditor.GetDBValue()) != null &&
                OriginalData != null &&
                !OriginalData.Name.Equals(NameEditor.GetDBValue(), System.StringComparison.OrdinalIgnoreCase))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Shape Change",
                    "Shape Change name already exists.  Either create a new shape change or change the existing one.", 0);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Writes the form to the store. Edit mode changes OriginalData in place, while Add and
        /// Duplicate append a new record. The store is then saved and reloaded, and Finished is
        /// invoked with success and the saved name.
        /// </summary>
        protected override void SaveData()
        {
            // ValidateData has already shown a message on failure, so this returns silently.
            if (!ValidateData())
                return;

            DS_ShapeChangeData _UpdateData = null;

            // Saving is skipped when there is no original record to update.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                _UpdateData = OriginalData;
                if (_UpdateData != null)
                {
                    PopulateDataForSaving(_UpdateData);
                    CS_GlobalData.GlobalDataInstance.ShapeChangeData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                // A fresh record is used, so a duplicate never changes the record it was copied
                // from.
                _UpdateData = new DS_ShapeChangeData();
                PopulateDataForSaving(_UpdateData);
                CS_GlobalData.GlobalDataInstance.ShapeChangeData.ShapeChangeJSON.ShapeChangeData.Add(_UpdateData);
                CS_GlobalData.GlobalDataInstance.ShapeChangeData.SaveJSON();
            }
            
            // The store is reloaded from the saved JSON after either branch.
            CS_GlobalData.GlobalDataInstance.ShapeChangeData.LoadJSON();

            // The saved record's name is passed to the listener, for example "Wolf (Copy)" after a
            // duplicate.
            Finished?.Invoke(true, _UpdateData.Name);
        }

        /// <summary>
        /// Copies every control value onto the given record, the reverse of PopulateDisplay.
        /// Dropdown positions are turned into stored ints through GetIntValueByIndex.
        /// </summary>
        protected void PopulateDataForSaving(DS_ShapeChangeData _UpdateData)
        {
            _UpdateData.Name = NameEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            _UpdateData.Description = DescriptionEditor.GetDBValue();

            // The mode and the pick list are stored separately. The list is whatever GetIDs
            // returns at save time, and it was cleared if the mode was set back to index 0.
            _UpdateData.KeepAbilities = AbilitiesEditor.GetIntValueByIndex(AbilitiesEditor.DropDownField.value);
            // IDs picked in the selection dialog are Lookup values, while PopulateDisplay matches
            // stored entries by Abbr.
            _UpdateData.KeepAbilityList = AbilitiesScrollList.GetIDs();

            _UpdateData.KeepSkills = SkillsEditor.GetIntValueByIndex(SkillsEditor.DropDownField.value);
            _UpdateData.KeepSkillList = SkillsScrollList.GetIDs();

            _UpdateData.ShareXP = XPEditor.GetIntValueByIndex(XPEditor.DropDownField.value);
            _UpdateData.ResetHPMainFormOnChange = MainFormHPEditor.GetIntValueByIndex(MainFormHPEditor.DropDownField.value);
            _UpdateData.ResetHPShapeOnChange = ShapeHPEditor.GetIntValueByIndex(ShapeHPEditor.DropDownField.value);
            _UpdateData.ShareEquipment = EquipmentEditor.GetIntValueByIndex(EquipmentEditor.DropDownField.value);
            _UpdateData.ShareEnhancementsRace = RaceEnhancementEditor.GetIntValueByIndex(RaceEnhancementEditor.DropDownField.value);
            _UpdateData.ShareEnhancementsSubRace = SubRaceEnhancementEditor.GetIntValueByIndex(SubRaceEnhancementEditor.DropDownField.value);
            _UpdateData.ShareEnhancementsClass = ClassEnhancementEditor.GetIntValueByIndex(ClassEnhancementEditor.DropDownField.value);
            _UpdateData.ShareEnhancementsSubClass = SubClassEnhancementEditor.GetIntValueByIndex(SubClassEnhancementEditor.DropDownField.value);
            _UpdateData.ShareEnhancementsFeats = FeatEnhancementEditor.GetIntValueByIndex(FeatEnhancementEditor.DropDownField.value);
            _UpdateData.ShareMagic = MagicEditor.GetIntValueByIndex(MagicEditor.DropDownField.value);
            _UpdateData.ShareQuests = QuestsEditor.GetIntValueByIndex(QuestsEditor.DropDownField.value);
            _UpdateData.ShareNotes = NotesEditor.GetIntValueByIndex(NotesEditor.DropDownField.value);
            _UpdateData.ShareAlignment = AlignmentEditor.GetIntValueByIndex(AlignmentEditor.DropDownField.value);
            _UpdateData.SharePersonality = PersonalityEditor.GetIntValueByIndex(PersonalityEditor.DropDownField.value);

            // The choice about copying shape details to roleplay notes is stored like the other
            // two-state settings.
            _UpdateData.ReferenceShape = ReferenceChangeDetailsEditor.GetIntValueByIndex(ReferenceChangeDetailsEditor.DropDownField.value);
        }
    }
}
