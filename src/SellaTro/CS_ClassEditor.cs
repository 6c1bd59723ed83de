/*
 * Backs a Unity editor panel for one class record. SetData keeps the record and wires the buttons
 * and level dropdowns to modal dialogs and list rebuilds. PopulateDisplay or ClearDisplay then
 * fills the widgets, and SaveData validates and writes back to the shared global data. Scalar
 * fields stay in their editor widgets until PopulateDataForSaving copies them onto a class record.
 * Enhancements and spells live in two caches of level and name pairs: GenerateCache loads them,
 * and the level dropdowns show them one level at a time. On save, SaveCache swaps the global
 * entries stored under the current name for the cached ones, grouped by level.
 */
using System.Collections.Generic;
using System.Linq;
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// SourceButton, SourceText, SourceID, EditMode and Finished are inherited members. The
    /// overrides below fill in the populate, clear, validate and save steps of
    /// BC_CompendiumDataEditor.
    /// </summary>
    public class CS_ClassEditor : BC_CompendiumDataEditor
    {
        /// <summary>
        /// The record being edited or copied. PopulateDisplay reads it and GenerateCache matches
        /// stored entries by its Name. In Edit mode, SaveData writes onto this same object instead
        /// of creating a new one.
        /// </summary>
        private DS_ClassesJSON.DS_ClassData OriginalData = null;

        [Header("Tab Buttons")]
        [SerializeField] private Button MainDetailsButton = null;
        [SerializeField] private Button EnhancementsButton = null;
        [SerializeField] private Button SpellsButton = null;

        [Header("Tabs")]
        [SerializeField] private ScrollRect MainScrollRect = null;
        [SerializeField] private GameObject MainDetailsTab = null;
        [SerializeField] private GameObject EnhancementsTab = null;
        [SerializeField] private GameObject SpellsTab = null;

        [Header("Class Specific Fields")]
        [SerializeField] private CS_EditWithButton NameEditor = null;
        [SerializeField] private CS_EditWithButton HitDiceEditor = null;
        [SerializeField] private CS_EditWithButton HitDice1stLevelEditor = null;
        [SerializeField] private CS_EditWithButton HitDiceHigherLevelEditor = null;
        [SerializeField] private CS_EditWithButton ArmourEditor = null;
        [SerializeField] private CS_EditWithButton WeaponsEditor = null;
        [SerializeField] private CS_EditWithButton ToolsEditor = null;
        [SerializeField] private CS_EditWithButton SavesEditor = null;
        [SerializeField] private CS_EditWithButton SkillsEditor = null;
        [SerializeField] private CS_EditWithButton StartingEquipmentEditor = null;
        [SerializeField] private CS_EditWithButton AdvancementTableEditor = null;
        [SerializeField] private CS_EditWithButton WealthRollQtyEditor = null;
        [SerializeField] private CS_EditWithButton WealthRollEditor = null;
        [SerializeField] private CS_EditWithButton WealthMultiplierEditor = null;
        /// <summary>
        /// Filled from the currency exchange table in SetData. Its selected index is turned back
        /// into a stored coinage value in PopulateDataForSaving.
        /// </summary>
        [SerializeField] private CS_DropDownWithButtonNew WealthCoinageDropDown = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_EditWithButton ActionScriptEditor = null;

        [Header("Class Enhancements")]
        [SerializeField] private CS_DropDownWithButtonNew EnhancementLevelDropDown = null;
        [SerializeField] private CS_ListScroller EnhancementsScrollList = null;

        [Header("Class Spells")]
        [SerializeField] private CS_DropDownWithButtonNew SpellLevelDropDown = null;
        [SerializeField] private CS_ListScroller SpellsScrollList = null;



        /// <summary>
        /// Working copy of the class's enhancements, one entry per name and level. The list view
        /// shows only the entries at the dropdown's level, while SaveCache writes the whole cache.
        /// </summary>
        private List<EnhancementSpellCache> EnhancementCache = new List<EnhancementSpellCache>();
        /// <summary>
        /// Working copy of the class's spells, kept the same way as the enhancement cache but keyed
        /// by spell level.
        /// </summary>
        private List<EnhancementSpellCache> SpellCache = new List<EnhancementSpellCache>();
        /// <summary>
        /// Pairs a name with a level. Each list row stores its cache object as Data, so changes
        /// made through a row reach the cached object itself.
        /// </summary>
        private class EnhancementSpellCache
        {
            public int Level;
            public string Name;
            /// <summary>
            /// Every path shown sets this to 0, and SaveCache does not read it.
            /// </summary>
            public int Value;
        }

        /// <summary>
        /// Stores the record and attaches the listeners. It has to run before PopulateDisplay,
        /// which dereferences OriginalData, and before the level dropdowns are read, because their
        /// options are filled here.
        /// </summary>
        public void SetData(DS_ClassesJSON.DS_ClassData _TableData)
        {
            OriginalData = _TableData;

            // Each tab button shows its own tab and hides the other two through SetActiveTab.
            MainDetailsButton.onClick.AddListener(delegate { SetActiveTab(MainDetailsTab); });
            EnhancementsButton.onClick.AddListener(delegate { SetActiveTab(EnhancementsTab); });
            SpellsButton.onClick.AddListener(delegate { SetActiveTab(SpellsTab); });

            // Save Source takes only the first returned entry: its DisplayStyle becomes the label
            // and its Lookup becomes SourceID. An empty result leaves the current source
            // unchanged.
            SourceButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> dialogDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
                dialogDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close", delegate { });
                dialogDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source", delegate (List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> _Source) { if (_Source.Count > 0) { SourceText.text = _Source[0].DisplayStyle; SourceID = _Source[0].Lookup; } });
                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(dialogDetails, false);
            });

            // The third EventButtonDetails argument receives the typed text and assigns it to the
            // editor. The name prompt uses a single-line field, while every other free-text prompt
            // here uses MultiLineNewline.
            NameEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dialogDetails = new ModalPanelDetails("Change Class Name", NameEditor.GetDisplayText());
                dialogDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dialogDetails.Button2Details = new EventButtonDetails("Update Name", delegate { }, delegate (string x) { NameEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(dialogDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
            });

            // Opens the draw/roll compendium and passes the editor's current DB value into the
            // dialog. Only the first returned entry is used, and its Name and Abbr both go to
            // AssignValues. A null or empty result changes nothing.
            HitDiceEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>> dialogDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Choose " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15], "Draw/Roll Compendium");
                dialogDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Close", delegate { });
                dialogDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Choose " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[18], delegate (List<DS_DrawRollTypesJSON.DS_DrawRollTypeData> x) { if (x != null && x.Count > 0) HitDiceEditor.AssignValues(x[0].Name, x[0].Abbr); });
                CS_DialogGameModule.DialogController.DrawRollMultiSelectDialog(dialogDetails, false, HitDiceEditor.GetDBValue());
            });

            // As with the other text prompts, Cancel does nothing and Update replaces the whole
            // value with the text as entered.
            HitDice1stLevelEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dialogDetails = new ModalPanelDetails("Change 1st Level Hit Dice", HitDice1stLevelEditor.GetDisplayText());
                dialogDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dialogDetails.Button2Details = new EventButtonDetails("Update", delegate { }, delegate (string x) { HitDice1stLevelEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(dialogDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            HitDiceHigherLevelEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dialogDetails = new ModalPanelDetails("Change Higher Level Hit Dice", HitDiceHigherLevelEditor.GetDisplayText());
                dialogDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dialogDetails.Button2Details = new EventButtonDetails("Update", delegate { }, delegate (string x) { HitDiceHigherLevelEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(dialogDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            ArmourEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dialogDetails = new ModalPanelDetails("Change Armour", ArmourEditor.GetDisplayText());
                dialogDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dialogDetails.Button2Details = new EventButtonDetails("Update Armour", delegate { }, delegate (string x) { ArmourEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(dialogDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            WeaponsEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dialogDetails = new ModalPanelDetails("Change Weapons", WeaponsEditor.GetDisplayText());
                dialogDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dialogDetails.Button2Details = new EventButtonDetails("Update Weapons", delegate { }, delegate (string x) { WeaponsEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(dialogDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            ToolsEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dialogDetails = new ModalPanelDetails("Change Tools", ToolsEditor.GetDisplayText());
                dialogDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dialogDetails.Button2Details = new EventButtonDetails("Update Tools", delegate { }, delegate (string x) { ToolsEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(dialogDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            SavesEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dialogDetails = new ModalPanelDetails("Change Saves", SavesEditor.GetDisplayText());
                dialogDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dialogDetails.Button2Details = new EventButtonDetails("Update Saves", delegate { }, delegate (string x) { SavesEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(dialogDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            SkillsEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dialogDetails = new ModalPanelDetails("Change Skills", SkillsEditor.GetDisplayText());
                dialogDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dialogDetails.Button2Details = new EventButtonDetails("Update Skills", delegate { }, delegate (string x) { SkillsEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(dialogDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            StartingEquipmentEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dialogDetails = new ModalPanelDetails("Change Class Starting Equipment", StartingEquipmentEditor.GetDisplayText());
                dialogDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dialogDetails.Button2Details = new EventButtonDetails("Update", delegate { }, delegate (string x) { StartingEquipmentEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(dialogDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            AdvancementTableEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dialogDetails = new ModalPanelDetails("Change Class Advancement Table", AdvancementTableEditor.GetDisplayText());
                dialogDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dialogDetails.Button2Details = new EventButtonDetails("Update", delegate { }, delegate (string x) { AdvancementTableEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(dialogDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // The current stored count is passed to GetQuickIntAdv together with 0 and 500. OK
            // stores the chosen int as text, which PopulateDataForSaving reads back with
            // GetDBValueInt.
            WealthRollQtyEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityEngine.Events.UnityAction<int>> dialogDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "How wealth dice do you want to roll for this class?<br>New Wealth Dice Qty: {0}");
                dialogDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("OK", delegate (int _ValueToAssign) { WealthRollQtyEditor.AssignValues(_ValueToAssign.ToString()); });
                CS_DialogModule.DialogController.GetQuickIntAdv(dialogDetails, WealthRollQtyEditor.GetDBValueInt(), 0, 500);
            });

            // Same pattern as the hit dice picker: only the first chosen entry is assigned, by
            // Name and Abbr.
            WealthRollEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>> dialogDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Choose Wealth Dice", "Draw/Roll Compendium");
                dialogDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Close", delegate { });
                dialogDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Choose Dice", delegate (List<DS_DrawRollTypesJSON.DS_DrawRollTypeData> x) { if (x != null && x.Count > 0) WealthRollEditor.AssignValues(x[0].Name, x[0].Abbr); });
                CS_DialogGameModule.DialogController.DrawRollMultiSelectDialog(dialogDetails, false, WealthRollEditor.GetDBValue());
            });

            // Same pattern as the quantity prompt. The chosen multiplier is stored as text and
            // read back as an int when saving.
            WealthMultiplierEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityEngine.Events.UnityAction<int>> dialogDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "What do you want to multiply the wealth dice by?<br>New Wealth Multiplier: {0}");
                dialogDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("OK", delegate (int _ValueToAssign) { WealthMultiplierEditor.AssignValues(_ValueToAssign.ToString()); });
                CS_DialogModule.DialogController.GetQuickIntAdv(dialogDetails, WealthMultiplierEditor.GetDBValueInt(), 0, 500);
            });

            // Display names and abbreviations are both projected from CurrencyExchangeTable in the
            // same order, so index i names the same currency in both lists. PopulateDisplay maps
            // the stored coinage to an index with GetIndex, and saving maps the index back with
            // GetStringValueByIndex.
            WealthCoinageDropDown.SetUpDropdown(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CurrencyExchangeTable.Select(_CoinageTypes => _CoinageTypes.Name).ToList(), null, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CurrencyExchangeTable.Select(_CoinageTypes => _CoinageTypes.Abbr).ToList());

            DescriptionEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dialogDetails = new ModalPanelDetails("Change Class Description", DescriptionEditor.GetDisplayText());
                dialogDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dialogDetails.Button2Details = new EventButtonDetails("Update Description", delegate { }, delegate (string x) { DescriptionEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(dialogDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            ActionScriptEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dialogDetails = new ModalPanelDetails("Change Class Action Script", ActionScriptEditor.GetDisplayText());
                dialogDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dialogDetails.Button2Details = new EventButtonDetails("Update Action Script", delegate { }, delegate (string x) { ActionScriptEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(dialogDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // Each XPLevelData row becomes a "Level N" option, and the raw levels are passed as
            // the int list that GetIntValueByIndex reads. With levels 1, 2 and 3, index 1 shows
            // "Level 2" and yields 2.
            EnhancementLevelDropDown.SetUpDropdown(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData.Select(_LevelDescs => "Level " + _LevelDescs.Level).ToList(), null, null, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData.Select(_Levels => _Levels.Level).ToList());

            // On each level change the view is rebuilt. Cache entries at the selected level are
            // inner-joined by exact name to the enhancement compendium, so a cached name with no
            // compendium entry stays in the cache but is not shown. Clicking a row reopens it
            // through AddEditEnhancement. Deleting a row removes every cache entry with that name
            // at the current level.
            EnhancementLevelDropDown.DropDownField.onValueChanged.AddListener(delegate (int a) { EnhancementsScrollList.GenerateListView(EnhancementCache.Where(_EnhancementList => _EnhancementList.Level == EnhancementLevelDropDown.GetIntValueByIndex(EnhancementLevelDropDown.DropDownField.value)).Join(CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData, _EnhancementList => _EnhancementList.Name, _EnhancementLookup => _EnhancementLookup.Name, (_EnhancementList, _EnhancementLookup) => new GenericMultiSelect() { ID = _EnhancementLookup.Name, Title = _EnhancementLookup.Name, Description = _EnhancementLookup.Description, Data = _EnhancementList }).ToList(), delegate (string x, CS_ListScrollerItem y) { AddEditEnhancement(y.ItemData, EnhancementsScrollList, "Enhancement", "Enhancements"); }, delegate (string _Delete) { EnhancementCache.RemoveAll(x => x.Name == _Delete && x.Level == EnhancementLevelDropDown.GetIntValueByIndex(EnhancementLevelDropDown.DropDownField.value)); }); });

            // The add button passes null, which sends AddEditEnhancement down its selection-dialog
            // path.
            EnhancementsScrollList.AddButton.onClick.AddListener(delegate { AddEditEnhancement(null, EnhancementsScrollList, "Enhancement", "Enhancements"); });

            // Spell levels come from SpellLevelTable. Name is shown, and Lookup is what
            // GetIntValueByIndex returns and what is stored as a spell's level.
            SpellLevelDropDown.SetUpDropdown(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpellLevelTable.Select(_LevelDescs => _LevelDescs.Name).ToList(), null, null, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpellLevelTable.Select(_Levels => _Levels.Lookup).ToList());

            // Mirrors the enhancement handler against the spell compendium and uses the spell's
            // Details as the row description. Names with no match stay cached but hidden.
            SpellLevelDropDown.DropDownField.onValueChanged.AddListener(delegate (int a) { SpellsScrollList.GenerateListView(SpellCache.Where(_SpellList => _SpellList.Level == SpellLevelDropDown.GetIntValueByIndex(SpellLevelDropDown.DropDownField.value)).Join(CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData, _SpellList => _SpellList.Name, _SpellLookup => _SpellLookup.Name, (_SpellList, _SpellLookup) => new GenericMultiSelect() { ID = _SpellLookup.Name, Title = _SpellLookup.Name, Description = _SpellLookup.Details, Data = _SpellList }).ToList(), delegate (string x, CS_ListScrollerItem y) { AddEditSpells(y.ItemData, SpellsScrollList, "Spell", "Spells"); }, delegate (string _Delete) { SpellCache.RemoveAll(x => x.Name == _Delete && x.Level == SpellLevelDropDown.GetIntValueByIndex(SpellLevelDropDown.DropDownField.value)); }); });

            // Passing null opens the spell selection dialog rather than editing a row.
            SpellsScrollList.AddButton.onClick.AddListener(delegate { AddEditSpells(null, SpellsScrollList, "Spell", "Spells"); });
        }

        /// <summary>
        /// Shows only the passed tab and hides the others. A GameObject that is none of the three
        /// tabs would hide all of them.
        /// </summary>
        private void SetActiveTab(GameObject _TabToOpen)
        {
            MainDetailsTab.SetActive(_TabToOpen == MainDetailsTab);
            EnhancementsTab.SetActive(_TabToOpen == EnhancementsTab);
            SpellsTab.SetActive(_TabToOpen == SpellsTab);

            // In Unity's normalized scroll position 1 is the top, so each tab opens scrolled to
            // its start.
            MainScrollRect.verticalNormalizedPosition = 1f;
            // Copies the opened tab's size onto its parent's RectTransform, so the scrolled
            // content matches the visible tab rather than whichever tab was shown before.
            _TabToOpen.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(_TabToOpen.GetComponent<RectTransform>().sizeDelta.x, _TabToOpen.GetComponent<RectTransform>().sizeDelta.y);
        }

        /// <summary>
        /// Fills every widget from OriginalData, then loads the caches and builds both list views
        /// for the levels the dropdowns currently hold. It ends on the main tab.
        /// </summary>
        protected override void PopulateDisplay()
        {
            // The label is resolved through GetSourceDisplay, and the raw ID is kept separately
            // for saving.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;

            //--If this a whole new game set, we are duplicating an existing row, meaning the name will still be the same as the original, but we need a new name to differentiate the two
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) NameEditor.AssignValues(OriginalData.Name + " (Copy)");
            else NameEditor.AssignValues(OriginalData.Name);

            HitDiceEditor.AssignValues(OriginalData.HitDice);
            HitDice1stLevelEditor.AssignValues(OriginalData.HitDice1stLevel);
            HitDiceHigherLevelEditor.AssignValues(OriginalData.HitDiceHigherLevels);
            ArmourEditor.AssignValues(OriginalData.ProfArmour);
            WeaponsEditor.AssignValues(OriginalData.ProfWeapons);
            ToolsEditor.AssignValues(OriginalData.ProfTools);
            SavesEditor.AssignValues(OriginalData.ProfSaves);
            SkillsEditor.AssignValues(OriginalData.ProfSkills);
            StartingEquipmentEditor.AssignValues(OriginalData.StartingEquipment);
            AdvancementTableEditor.AssignValues(OriginalData.AdvancementTable);
            // Integer fields are held in the editors as text, and PopulateDataForSaving converts
            // them back with GetDBValueInt.
            WealthRollQtyEditor.AssignValues(OriginalData.StartingWealth.Qty.ToString());
            WealthRollEditor.AssignValues(OriginalData.StartingWealth.Roll);
            WealthMultiplierEditor.AssignValues(OriginalData.StartingWealth.Multiplier.ToString());
            // Converts the stored coinage value into the matching dropdown index.
            WealthCoinageDropDown.DropDownField.value = WealthCoinageDropDown.GetIndex(OriginalData.StartingWealth.Coinage);
            DescriptionEditor.AssignValues(OriginalData.Description);
            ActionScriptEditor.AssignValues(OriginalData.ActionScript);

            // GenerateCache looks up stored entries by the original record's name, so a
            // duplicate starts with the original's enhancements and spells.
            GenerateCache();

            // Uses the same filter and join as the level-change handler in SetData to build the
            // first view for the current enhancement level.
            EnhancementsScrollList.GenerateListView(EnhancementCache.Where(_EnhancementList => _EnhancementList.Level == EnhancementLevelDropDown.GetIntValueByIndex(EnhancementLevelDropDown.DropDownField.value)).Join(CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData, _EnhancementList => _EnhancementList.Name, _EnhancementLookup => _EnhancementLookup.Name, (_EnhancementList, _EnhancementLookup) => new GenericMultiSelect() { ID = _EnhancementLookup.Name, Title = _EnhancementLookup.Name, Description = _EnhancementLookup.Description, Data = _EnhancementList }).ToList(), delegate (string x, CS_ListScrollerItem y) { AddEditEnhancement(y.ItemData, EnhancementsScrollList, "Enhancement", "Enhancements"); }, delegate (string _Delete) { EnhancementCache.RemoveAll(x => x.Name == _Delete && x.Level == EnhancementLevelDropDown.GetIntValueByIndex(EnhancementLevelDropDown.DropDownField.value)); });

            // Builds the first spell view the same way, joined against the spell compendium.
            SpellsScrollList.GenerateListView(SpellCache.Where(_SpellList => _SpellList.Level == SpellLevelDropDown.GetIntValueByIndex(SpellLevelDropDown.DropDownField.value)).Join(CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData, _SpellList => _SpellList.Name, _SpellLookup => _SpellLookup.Name, (_SpellList, _SpellLookup) => new GenericMultiSelect() { ID = _SpellLookup.Name, Title = _SpellLookup.Name, Description = _SpellLookup.Details, Data = _SpellList }).ToList(), delegate (string x, CS_ListScrollerItem y) { AddEditSpells(y.ItemData, SpellsScrollList, "Spell", "Spells"); }, delegate (string _Delete) { SpellCache.RemoveAll(x => x.Name == _Delete && x.Level == SpellLevelDropDown.GetIntValueByIndex(SpellLevelDropDown.DropDownField.value)); });

            SetActiveTab(MainDetailsTab);
        }

        /// <summary>
        /// Rebuilds both caches from the global class-enhancement and class-spell lists. Each cache
        /// is cleared first, so a second call replaces the entries instead of appending to them.
        /// </summary>
        private void GenerateCache()
        {
            EnhancementCache.Clear();
            foreach (DS_ClassEnhancementsJSON.DS_ClassEnhancementsData _Class in CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.ClassEnhancementsJSON.ClassEnhancementsData)
            {
                // Cache entries are matched by the original record's name, so a duplicate loads
                // the entries stored under the class it was copied from.
                if (_Class.Name == OriginalData.Name)
                {
                    // Names compare with C# ==, which is ordinal and case-sensitive. If several
                    // records share the name, all of their level groups are merged into one cache.
                    foreach (DS_ClassEnhancementsJSON.DS_ClassEnhancementsByLevel _EnhancementsAtLevels in _Class.ClassEnhancements)
                    {
                        // Each enhancement becomes one entry carrying its group's Level. Only Name
                        // is kept, so HasUses is lost here, and SaveCache writes it back as false.
                        foreach (DS_ClassEnhancementsJSON.DS_ClassEnhancementsByLevelDetails _Enhancements in _EnhancementsAtLevels.EnhancementDetails)
                        {
                            EnhancementSpellCache NewEnhancementSpell = new EnhancementSpellCache();
                            NewEnhancementSpell.Name = _Enhancements.Name;
                            NewEnhancementSpell.Level = _EnhancementsAtLevels.Level;
                            NewEnhancementSpell.Value = 0;
                            EnhancementCache.Add(NewEnhancementSpell);
                        }
                    }
                }
            }

            SpellCache.Clear();
            foreach (DS_ClassSpellsJSON.DS_ClassSpellData _Class in CS_GlobalData.GlobalDataInstance.ClassSpellListData.ClassSpellsJSON.ClassSpellData)
            {
                if (_Class.Name == OriginalData.Name)
                {
                    foreach (DS_ClassSpellsJSON.DS_ClassSpellsByLevel _SpellAtLevel in _Class.ClassSpells)
                    {
                        // Spell names are plain strings, so each one becomes a single entry at its
                        // group's level.
                        foreach (string _Spell in _SpellAtLevel.SpellName)
                        {
                            EnhancementSpellCache NewEnhancementSpell = new EnhancementSpellCache();
                            NewEnhancementSpell.Name = _Spell;
                            NewEnhancementSpell.Level = _SpellAtLevel.Level;
                            NewEnhancementSpell.Value = 0;
                            SpellCache.Add(NewEnhancementSpell);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A non-null item refreshes that row. Null opens a multi-select of class-feature
        /// enhancements and adds or refreshes each chosen one. _Type and _Types only supply dialog
        /// and message text.
        /// </summary>
        private void AddEditEnhancement(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller, string _Type, string _Types)
        {
            if (_ItemData != null)
            {
                // Looks up the enhancement by the cached name. Rows built in this file always have
                // an ID equal to that name.
                DS_EnhancementsJSON.DS_EnhancementsData _Enhancement = CS_GlobalData.GlobalDataInstance.EnhancementListData.GetEnhancementByName((_ItemData.Data as EnhancementSpellCache).Name);

                if (_Enhancement != null)
                {
                    _ItemData.Title = _Enhancement.Name;
                    // Resets the row and its cache entry together, because the row's Data points
                    // at the cached object.
                    _ItemData.Value = 0;
                    (_ItemData.Data as EnhancementSpellCache).Value = 0;
                    _ListScroller.EditItemDisplayText(_ItemData.ID, _ItemData.Title);
                }
                else CS_DialogModule.DialogController.DisplayInformationBox("Cannot find " + _Type + ": " + (_ItemData.Data as EnhancementSpellCache).Name);
            }
            else if (_ItemData == null)
            {
                // The IDs already shown in the view are passed to the dialog as its last list
                // argument.
                List<string> currentItems = _ListScroller.GetIDs();
                // Only enhancements whose type is ClassFeature are offered.
                List<GenericMultiSelect> enhancements = CS_GlobalData.GlobalDataInstance.EnhancementListData.EnhancementsJSON.EnhancementsData.Where(_SelectList => _SelectList.EnhancementType == CS_GlobalCollections.ENUM_EnhancementType.ClassFeature).Select(_SelectList => new GenericMultiSelect() { ID = _SelectList.Name, Title = _SelectList.Name, Description = _SelectList.Description }).ToList();

                ModalPanelDetails<UnityEngine.Events.UnityAction<List<GenericMultiSelect>>> _Modal = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<GenericMultiSelect>>>(_Type + " Selection", _Types);
                _Modal.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<GenericMultiSelect>>>("Close", delegate { });
                // The dialog can return several items. Each one is either matched to an existing
                // row or added as a new one.
                _Modal.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<GenericMultiSelect>>>("Choose " + _Type, delegate (List<GenericMultiSelect> _Results)
                {
                    foreach (GenericMultiSelect _SelectedItem in _Results)
                    {
                        GenericMultiSelect _AlreadySelectedItem = null;
                        // Only the rows currently shown are searched, and those belong to the
                        // selected level. An enhancement cached at another level is not found here
                        // and gets a second entry at this level.
                        foreach (CS_ListScrollerItem _Enhancement in _ListScroller.ListItemData)
                        {
                            if (_Enhancement.ItemData.ID == _SelectedItem.ID)
                            {
                                _AlreadySelectedItem = _Enhancement.ItemData;
                                break;
                            }
                        }

                        // A match is refreshed in place, with no new cache entry.
                        if (_AlreadySelectedItem != null)
                        {
                            _AlreadySelectedItem.Title = CS_GlobalData.GlobalDataInstance.EnhancementListData.GetEnhancementByName(_AlreadySelectedItem.ID).Name;
                            _AlreadySelectedItem.Value = 0;
                            (_AlreadySelectedItem.Data as EnhancementSpellCache).Value = 0;
                            _ListScroller.EditItemDisplayText(_AlreadySelectedItem.ID, _AlreadySelectedItem.Title);
                        }
                        else
                        {
                            // A new entry takes the dropdown's level at the moment Choose is
                            // pressed.
                            EnhancementSpellCache _NewEnhancement = new EnhancementSpellCache();
                            _NewEnhancement.Name = _SelectedItem.ID;
                            _NewEnhancement.Level = EnhancementLevelDropDown.GetIntValueByIndex(EnhancementLevelDropDown.DropDownField.value);
                            _NewEnhancement.Value = 0;
                            EnhancementCache.Add(_NewEnhancement);

                            // The captured _ItemData parameter is reused as a scratch variable. A
                            // fresh object is created for each selection, so rows never share one.
                            _ItemData = new GenericMultiSelect();
                            _ItemData.ID = _SelectedItem.ID;
                            _ItemData.Title = CS_GlobalData.GlobalDataInstance.EnhancementListData.GetEnhancementByName(_SelectedItem.ID).Name;
                            // Description is set to the title, not to the compendium description
                            // used when the view is rebuilt from the cache.
                            _ItemData.Description = _ItemData.Title;
                            _ItemData.Value = 0;
                            _ItemData.Data = _NewEnhancement;
                            // The new row and its cache entry were created together, so later
                            // edits or deletes through the row stay in step with the cache.
                            _ListScroller.AddItem(_ItemData);
                        }
                    }
                });

                CS_DialogGameModule.DialogController.GenericMultiSelectDialog(_Modal, enhancements, false, null, currentItems, false);
            }
        }

        /// <summary>
        /// Same flow as AddEditEnhancement, but against the spell compendium. It uses GetSpell for
        /// lookups and puts no type filter on the choices.
        /// </summary>
        private void AddEditSpells(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller, string _Type, string _Types)
        {
            if (_ItemData != null)
            {
                DS_SpellsJSON.DS_SpellData _Spell = CS_GlobalData.GlobalDataInstance.SpellListData.GetSpell((_ItemData.Data as EnhancementSpellCache).Name);

                if (_Spell != null)
                {
                    _ItemData.Title = _Spell.Name;
                    _ItemData.Value = 0;
                    (_ItemData.Data as EnhancementSpellCache).Value = 0;
                    _ListScroller.EditItemDisplayText(_ItemData.ID, _ItemData.Title);
                }
                else CS_DialogModule.DialogController.DisplayInformationBox("Cannot find " + _Type + ": " + (_ItemData.Data as EnhancementSpellCache).Name);
            }
            else if (_ItemData == null)
            {
                List<string> currentItems = _ListScroller.GetIDs();
                // Despite its name, this list holds every spell in SpellData as a candidate, each
                // described by its Details.
                List<GenericMultiSelect> enhancements = CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData.Select(_SelectList => new GenericMultiSelect() { ID = _SelectList.Name, Title = _SelectList.Name, Description = _SelectList.Details }).ToList();

                ModalPanelDetails<UnityEngine.Events.UnityAction<List<GenericMultiSelect>>> _Modal = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<GenericMultiSelect>>>(_Type + " Selection", _Types);
                _Modal.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<GenericMultiSelect>>>("Close", delegate { });
                _Modal.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<GenericMultiSelect>>>("Choose " + _Type, delegate (List<GenericMultiSelect> _Results)
                {
                    foreach (GenericMultiSelect _SelectedItem in _Results)
                    {
                        GenericMultiSelect _AlreadySelectedItem = null;
                        // As with enhancements, only the rows of the current spell level are
                        // searched.
                        foreach (CS_ListScrollerItem _Spell in _ListScroller.ListItemData)
                        {
                            if (_Spell.ItemData.ID == _SelectedItem.ID)
                            {
                                _AlreadySelectedItem = _Spell.ItemData;
                                break;
                            }
                        }

                        if (_AlreadySelectedItem != null)
                        {
                            _AlreadySelectedItem.Title = CS_GlobalData.GlobalDataInstance.SpellListData.GetSpell(_AlreadySelectedItem.ID).Name;
                            _AlreadySelectedItem.Value = 0;
                            (_AlreadySelectedItem.Data as EnhancementSpellCache).Value = 0;
                            _ListScroller.EditItemDisplayText(_AlreadySelectedItem.ID, _AlreadySelectedItem.Title);
                        }
                        else
                        {
                            EnhancementSpellCache _NewSpell = new EnhancementSpellCache();
                            _NewSpell.Name = _SelectedItem.ID;
                            // New spells take the spell level selected when Choose is pressed.
                            _NewSpell.Level = SpellLevelDropDown.GetIntValueByIndex(SpellLevelDropDown.DropDownField.value);
                            _NewSpell.Value = 0;
                            SpellCache.Add(_NewSpell);

                            _ItemData = new GenericMultiSelect();
                            _ItemData.ID = _SelectedItem.ID;
                            _ItemData.Title = CS_GlobalData.GlobalDataInstance.SpellListData.GetSpell(_SelectedItem.ID).Name;
                            _ItemData.Description = _ItemData.Title;
                            _ItemData.Value = 0;
                            _ItemData.Data = _NewSpell;
                            _ListScroller.AddItem(_ItemData);
                        }
                    }
                });

                CS_DialogGameModule.DialogController.GenericMultiSelectDialog(_Modal, enhancements, false, null, currentItems, false);
            }
        }

        /// <summary>
        /// Resets everything for a new record. Text editors and both caches and views are emptied,
        /// every dropdown goes to index 0, and the main tab is shown.
        /// </summary>
        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            // GetSourceDisplay is called with null to get the label for no source, and SourceID
            // becomes an empty string.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            HitDiceEditor.Clear();
            HitDice1stLevelEditor.Clear();
            HitDiceHigherLevelEditor.Clear();
            ArmourEditor.Clear();
            WeaponsEditor.Clear();
            ToolsEditor.Clear();
            SavesEditor.Clear();
            SkillsEditor.Clear();
            StartingEquipmentEditor.Clear();
            AdvancementTableEditor.Clear();
            // Quantity and multiplier start at 1 rather than empty.
            WealthRollQtyEditor.AssignValues("1");
            WealthRollEditor.Clear();
            WealthMultiplierEditor.AssignValues("1");
            WealthCoinageDropDown.DropDownField.value = 0;
            DescriptionEditor.Clear();
            ActionScriptEditor.Clear();
            // Clearing the caches as well as the views stops a later SaveCache from writing
            // entries left over from a record shown earlier.
            EnhancementCache.Clear();
            EnhancementLevelDropDown.DropDownField.value = 0;
            EnhancementsScrollList.Clear();
            SpellCache.Clear();
            SpellLevelDropDown.DropDownField.value = 0;
            SpellsScrollList.Clear();

            SetActiveTab(MainDetailsTab);
        }

        protected override void SetWhatIsAvailableForThisGameSet()
        {

        }

        /// <summary>
        /// Shows a message box and returns false on the first failing check, otherwise returns
        /// true. Only the name is checked.
        /// </summary>
        protected override bool ValidateData()
        {
            //--Check name exists
            if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Class", "Class Name cannot be blank.", 0f);
                return false;
            }
            //--Check if we are adding a new table/duplicating and if so, that the table doesn't already exist to prevent clashes
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                // Add and Duplicate refuse any name that GetClass finds. Duplicating "Fighter"
                // gets "Fighter (Copy)" from PopulateDisplay, which passes unless that name also
                // exists.
                if (CS_GlobalData.GlobalDataInstance.ClassListData.GetClass(NameEditor.GetDBValue()) != null)
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("Invalid Class", "Class name already exists.  Either create a new class or change the existing one.", 0f);
                    return false;
                }
            }
            //--Check if we change the name of a table and if so, that the new table name doesn't already exist to prevent clashes
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                // In Edit mode a found name is refused only if it differs from the original name,
                // ignoring case. Keeping "Fighter" or changing it to "fighter" passes, while
                // renaming to an existing "Wizard" fails.
                if (CS_GlobalData.GlobalDataInstance.ClassListData.GetClass(NameEditor.GetDBValue()) != null && OriginalData != null && OriginalData.Name.Equals(NameEditor.GetDBValue(), System.StringComparison.OrdinalIgnoreCase) == false)
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("Invalid Class", "Class name already exists.  Either create a new class or change the existing one.", 0f);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// If validation fails, this returns after the message box and nothing is saved.
        /// </summary>
        protected override void SaveData()
        {
            if (ValidateData())
            {
                //--Check for an existing table and update the appropriate data
                DS_ClassesJSON.DS_ClassData _UpdateData = null;
                // Edit writes onto OriginalData itself rather than creating a new record.
                if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
                {
                    _UpdateData = OriginalData;

                    if (_UpdateData != null)
                    {
                        PopulateDataForSaving(_UpdateData);
                        // SaveCache has already rewritten both the enhancement and spell lists in
                        // memory during PopulateDataForSaving, so these saves persist that change.
                        CS_GlobalData.GlobalDataInstance.ClassListData.SaveJSON();

                        CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.SaveJSON();
                        CS_GlobalData.GlobalDataInstance.ClassSpellListData.SaveJSON();
                    }
                }
                //--Otherwise create a new one and add it to the database
                else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
                {
                    // Add and Duplicate build a fresh record, fill it, and append it to the class
                    // list before saving.
                    _UpdateData = new DS_ClassesJSON.DS_ClassData();
                    PopulateDataForSaving(_UpdateData);
                    CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData.Add(_UpdateData);
                    CS_GlobalData.GlobalDataInstance.ClassListData.SaveJSON();

                    CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.ClassSpellListData.SaveJSON();
                }

                // Reloads the class list from its JSON after saving, then reports success with the
                // saved name through Finished.
                CS_GlobalData.GlobalDataInstance.ClassListData.LoadJSON();
                Finished?.Invoke(true, _UpdateData.Name);
            }
        }

        /// <summary>
        /// Copies every widget value onto the given record, then rewrites the enhancement and spell
        /// lists. The name written here is the key SaveCache uses.
        /// </summary>
        protected void PopulateDataForSaving(DS_ClassesJSON.DS_ClassData _UpdateData)
        {
            _UpdateData.Name = NameEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            _UpdateData.HitDice = HitDiceEditor.GetDBValue();
            _UpdateData.HitDice1stLevel = HitDice1stLevelEditor.GetDBValue();
            _UpdateData.HitDiceHigherLevels = HitDiceHigherLevelEditor.GetDBValue();
            _UpdateData.ProfArmour = ArmourEditor.GetDBValue();
            _UpdateData.ProfWeapons = WeaponsEditor.GetDBValue();
            _UpdateData.ProfTools = ToolsEditor.GetDBValue();
            _UpdateData.ProfSaves = SavesEditor.GetDBValue();
            _UpdateData.ProfSkills = SkillsEditor.GetDBValue();
            _UpdateData.StartingEquipment = StartingEquipmentEditor.GetDBValue();
            _UpdateData.AdvancementTable = AdvancementTableEditor.GetDBValue();
            _UpdateData.StartingWealth.Qty = WealthRollQtyEditor.GetDBValueInt();
            _UpdateData.StartingWealth.Roll = WealthRollEditor.GetDBValue();
            _UpdateData.StartingWealth.Multiplier = WealthMultiplierEditor.GetDBValueInt();
            // Turns the selected index back into the stored coinage value.
            _UpdateData.StartingWealth.Coinage = WealthCoinageDropDown.GetStringValueByIndex(WealthCoinageDropDown.DropDownField.value);
            _UpdateData.Description = DescriptionEditor.GetDBValue();
            _UpdateData.ActionScript = ActionScriptEditor.GetDBValue();

            // Called last, so the cache records are keyed by the name just written to the record.
            SaveCache();
        }

        /// <summary>
        /// Replaces the global class-enhancement and class-spell records stored under the current
        /// name with new ones built from the caches and grouped by level. Records stored under any
        /// other name are left as they are.
        /// </summary>
        private void SaveCache()
        {
            //--Work out how we need to group the cache data to sort into DataDescriptions
            int _LastLevel = -1;

            //--Save Enhancement List

            //--Remove old instances of this class
            CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.ClassEnhancementsJSON.ClassEnhancementsData.RemoveAll(x => x.Name == NameEditor.GetDBValue());

            //--Create a new one
            DS_ClassEnhancementsJSON.DS_ClassEnhancementsData _EnhancementToSave = new DS_ClassEnhancementsJSON.DS_ClassEnhancementsData();
            // The group currently being filled. It stays null until the first entry opens a group.
            DS_ClassEnhancementsJSON.DS_ClassEnhancementsByLevel _EnhancementByLevelToSave = null;
            _EnhancementToSave.Name = NameEditor.GetDBValue();
            _EnhancementToSave.ClassEnhancements = new List<DS_ClassEnhancementsJSON.DS_ClassEnhancementsByLevel>();
            // The record is added before it is filled. The list holds the reference, so groups
            // added below still appear in it.
            CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.ClassEnhancementsJSON.ClassEnhancementsData.Add(_EnhancementToSave);

            //--Add the cache to this new class.  Note we need to cache first, and last second and not vice-versa as we rely on last to detect a change and to add a new data descriptor by level to the class
            foreach (EnhancementSpellCache _Enhancement in EnhancementCache.OrderBy(x => x.Level).ThenBy(x => x.Name))
            {
                // Sorting keeps equal levels together, so each level change opens a new group. For
                // cache entries (2,B), (1,C), (1,A), the sorted order is (1,A), (1,C), (2,B),
                // giving a level 1 group [A, C] and a level 2 group [B]. An empty cache still
                // writes a record with no groups, and duplicate pairs are written as they are.
                if (_LastLevel != _Enhancement.Level)
                {
                    _EnhancementByLevelToSave = new DS_ClassEnhancementsJSON.DS_ClassEnhancementsByLevel();
                    _EnhancementByLevelToSave.Level = _Enhancement.Level;
                    _EnhancementByLevelToSave.EnhancementDetails = new List<DS_ClassEnhancementsJSON.DS_ClassEnhancementsByLevelDetails>();
                    _EnhancementToSave.ClassEnhancements.Add(_EnhancementByLevelToSave);
                    _LastLevel = _Enhancement.Level;
                }

                DS_ClassEnhancementsJSON.DS_ClassEnhancementsByLevelDetails _EnhancementDetails = new DS_ClassEnhancementsJSON.DS_ClassEnhancementsByLevelDetails();
                _EnhancementDetails.Name = _Enhancement.Name;
                // HasUses is always written as false.
                _EnhancementDetails.HasUses = false;
                _EnhancementByLevelToSave.EnhancementDetails.Add(_EnhancementDetails);
            }

            //--Work out how we need to group the cache data to sort into DataDescriptions
            _LastLevel = -1;

            //--Save Spells List

            //--Remove old instances of this class
            CS_GlobalData.GlobalDataInstance.ClassSpellListData.ClassSpellsJSON.ClassSpellData.RemoveAll(x => x.Name == NameEditor.GetDBValue());

            //--Create a new one
            DS_ClassSpellsJSON.DS_ClassSpellData _SpellToSave = new DS_ClassSpellsJSON.DS_ClassSpellData();
            // Plays the same role for spells as the enhancement group reference above.
            DS_ClassSpellsJSON.DS_ClassSpellsByLevel _SpellByLevelToSave = null;
            _SpellToSave.Name = NameEditor.GetDBValue();
            _SpellToSave.ClassSpells = new List<DS_ClassSpellsJSON.DS_ClassSpellsByLevel>();
            CS_GlobalData.GlobalDataInstance.ClassSpellListData.ClassSpellsJSON.ClassSpellData.Add(_SpellToSave);

            //--Add the cache to this new class.  Note we need to cache first, and last second and not vice-versa as we rely on last to detect a change and to add a new data descriptor by level to the class
            foreach (EnhancementSpellCache _Spell in SpellCache.OrderBy(x => x.Level).ThenBy(x => x.Name))
            {
                // Uses the same grouping as above. Spells at levels 0, 0 and 1 give a level 0
                // group and a level 1 group, because the -1 start differs from 0.
                if (_LastLevel != _Spell.Level)
                {
                    _SpellByLevelToSave = new DS_ClassSpellsJSON.DS_ClassSpellsByLevel();
                    _SpellByLevelToSave.Level = _Spell.Level;
                    _SpellByLevelToSave.SpellName = new List<string>();
                    _SpellToSave.ClassSpells.Add(_SpellByLevelToSave);
                    _LastLevel = _Spell.Level;
                }

                // Each spell name is appended to the group for its level, in name order.
                _SpellByLevelToSave.SpellName.Add(_Spell.Name);
            }
        }
    }
}
