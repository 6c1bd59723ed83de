using static SellaTro.Data.DS_CharacterSingleJSON;
using static SellaTro.Data.DS_ConditionsJSON;
using static SellaTro.Data.DS_EquipmentJSON;
using static SellaTro.Data.DS_LanguagesJSON;
using static SellaTro.Data.DS_LocationsJSON;
using static SellaTro.Data.DS_MonstersJSON;
using static SellaTro.Data.DS_SpellsJSON;
using static SellaTro.Data.DS_RulesReferencesJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static SellaTro.CS_GlobalCollections;

namespace SellaTro
{
	public class CS_MonsterEditor : BC_CompendiumDataEditor
	{
		#region Private Data

		private DS_MonsterData OriginalData = null;

		[Header("Tab Buttons")]
		[SerializeField] private Button MainDetailsButton = null;
		[SerializeField] private Button OtherDetailsButton = null;
		[SerializeField] private Button ItemModsButton = null;
		[SerializeField] private Button ActionsButton = null;

		[Header("Tabs")]
		[SerializeField] private ScrollRect MainScrollRect = null;
		[SerializeField] private GameObject MainDetailsTab = null;
		[SerializeField] private GameObject OtherDetailsTab = null;
		[SerializeField] private GameObject ItemModsTab = null;
		[SerializeField] private GameObject ActionsTab = null;

		#endregion

		#region Monster Specific Fields			(Main Details)

		[Header("Monster Specific Fields (Main Details)")]
		[SerializeField] private CS_EditWithButton NameEditor = null;
		[SerializeField] private CS_EditWithButton DescriptionEditor = null;
		[SerializeField] private CS_EditWithButton HitPointsEditor = null;
		[SerializeField] private CS_EditWithButton HitPointsRollEditor = null;
		[SerializeField] private CS_DropDownWithButtonNew SizeEditor = null;
		[SerializeField] private CS_DropDownWithButtonNew TypeEditor = null;
		[SerializeField] private CS_DropDownWithButtonNew CategoryEditor = null;
		[SerializeField] private CS_DropDownWithButtonNew AlignmentEditor = null;
		[SerializeField] private CS_EditWithButton ArmourClassEditor = null;
		[SerializeField] private CS_EditWithButton ArmourDescriptionEditor = null;
		[SerializeField] private CS_DropDownWithButtonNew CRRatingEditor = null;
		[SerializeField] private CS_EditWithButton OverrideXPEditor = null;
		[SerializeField] private CS_ListScroller SpeedScrollList = null;
		[SerializeField] private CS_EditWithButton ActionScriptEditor = null;

		#endregion

		#region Monster Specific Fields			(Stats & Resistances)

		[Header("Monster Specific Fields (Stats & Resistances)")]
		[SerializeField] private CS_ListScroller AbilitiesScrollList = null;
		[SerializeField] private CS_ListScroller SavesScrollList = null;
		[SerializeField] private CS_ListScroller SkillsScrollList = null;
		[SerializeField] private CS_ListScroller ImmunitiesScrollList = null;
		[SerializeField] private CS_ListScroller ResistancesScrollList = null;
		[SerializeField] private CS_ListScroller VulnerabilitiesScrollList = null;
		[SerializeField] private CS_ListScroller ConditionImmunitiesScrollList = null;

		#endregion

		#region Monster Specific Fields			(Additional)

		[Header("Monster Specific Fields (Additional)")]
		[SerializeField] private GameObject MonsterLinkPopupPrefab = null;
		[SerializeField] private CS_ListScroller SensesScrollList = null;
		[SerializeField] private CS_ListScroller LanguagesScrollList = null;
		[SerializeField] private CS_ListScroller TraitsScrollList = null;
		[SerializeField] private CS_ListScroller ActionsScrollList = null;
		[SerializeField] private CS_ListScroller SpellsScrollList = null;
		[SerializeField] private CS_ListScroller ReactionsScrollList = null;
		[SerializeField] private CS_ListScroller EnvironmentsScrollList = null;

		#endregion

		#region Monster Specific Fields			(Special)

		[Header("Monster Specific Fields (Special)")]
		[SerializeField] private CS_ListScroller LegendaryActionsScrollList = null;
		[SerializeField] private CS_ListScroller LairActionsScrollList = null;
		[SerializeField] private CS_ListScroller SubSystemsScrollList = null;
		[SerializeField] private GameObject MonsterLootPopupPrefab = null;
		[SerializeField] private CS_ListScroller LootScrollList = null;

		#endregion

		#region Unity Methods

		public void Start()
		{
		}

		#endregion

		#region Base Methods

		/// <summary>
		/// Sets up the data to be edited
		/// </summary>
		public void SetData(DS_MonsterData _TableData)
		{
			OriginalData = _TableData;

			MainDetailsButton.onClick.AddListener(() => SetActiveTab(MainDetailsTab));
			OtherDetailsButton.onClick.AddListener(() => SetActiveTab(OtherDetailsTab));
			ItemModsButton.onClick.AddListener(() => SetActiveTab(ItemModsTab));
			ActionsButton.onClick.AddListener(() => SetActiveTab(ActionsTab));

			// Only the first chosen source is used. An empty selection leaves the current source
			// unchanged.
			SourceButton.onClick.AddListener(() => CS_DialogGameModule.DialogController.SourceMultiSelectDialog(Finished: new ModalPanelDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>(_Title: "Source Compendium", _Text: "Source Compendium", _Button1Details: new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>(_Label: "Close", _ButtonPressed: delegate (List<DS_RulesReferenceSourceLookupData> x) { }),
				_Button2Details: new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>(_Label: "Save Source", _ButtonPressed: delegate (List<DS_RulesReferenceSourceLookupData> _Source) {
					if (_Source.Count > 0)
					{
						SourceText.text = _Source[0].DisplayStyle;
						SourceID = _Source[0].Lookup;
					}
				}))));

			NameEditor.InputFieldButton.onClick.AddListener(() => { CS_DialogModule.DialogController.GetInput(new ModalPanelDetails(_Title: "Change Monster Name", _StartingValue: NameEditor.GetDisplayText(), _Button1Details: new EventButtonDetails(_Label: "Cancel", _ButtonPressed: delegate () { }), _Button2Details: new EventButtonDetails(_Label: "Update Name", _ButtonPressed: delegate () { }, _FieldValueHandler: delegate (string x) { NameEditor.AssignValues(x); })), _AutoSelectAll: true, _ContentType: TMP_InputField.ContentType.Standard, _LineType: TMP_InputField.LineType.SingleLine); });

			DescriptionEditor.InputFieldButton.onClick.AddListener(() => { CS_DialogModule.DialogController.GetInput(new ModalPanelDetails(_Title: "Change Monster Notes / Description", _StartingValue: DescriptionEditor.GetDisplayText(), _Button1Details: new EventButtonDetails(_Label: "Cancel", _ButtonPressed: delegate () { }), _Button2Details: new EventButtonDetails(_Label: "Update", _ButtonPressed: delegate () { }, _FieldValueHandler: delegate (string x) { DescriptionEditor.AssignValues(x); })), _AutoSelectAll: true, _ContentType: TMP_InputField.ContentType.Standard, _LineType: TMP_InputField.LineType.MultiLineNewline); });

			HitPointsEditor.SetTitleText(_Title: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8] + ":");
			HitPointsEditor.InputFieldButton.onClick.AddListener(() => { CS_DialogModule.DialogController.GetQuickIntAdv(Finished: new ModalPanelDetails<UnityAction<int>>(
				_Title: "",
				_Text: "Select the default hit points for this monster?  Set to {0}.",
				_Button1Details: new EventButtonDetails<UnityAction<int>>(_Label: "OK", _ButtonPressed: delegate (int _ValueToAssign) { HitPointsEditor.AssignValues(_ValueToAssign.ToString()); })
				),
				_CurrentValue: HitPointsEditor.GetDBValueInt(),
				_MinInt: 0); });


			HitPointsRollEditor.SetTitleText(_Title: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9] + " Roll:");
			HitPointsRollEditor.InputFieldButton.onClick.AddListener(() => { CS_DialogModule.DialogController.GetInput(new ModalPanelDetails(_Title: "Change Monster HP Roll", _StartingValue: HitPointsRollEditor.GetDisplayText(), _Button1Details: new EventButtonDetails(_Label: "Cancel", _ButtonPressed: delegate () { }), _Button2Details: new EventButtonDetails(_Label: "Update", _ButtonPressed: delegate () { }, _FieldValueHandler: delegate (string x) { HitPointsRollEditor.AssignValues(x); })), _AutoSelectAll: true, _ContentType: TMP_InputField.ContentType.Standard, _LineType: TMP_InputField.LineType.SingleLine); });


			SizeEditor.SetUpDropdown(_DropDownText: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CreatureSize.Select(_Sizes => _Sizes.Name).ToList(), _StringCollection: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CreatureSize.Select(_Sizes => _Sizes.Name).ToList());

			// Index 0 shows "None" but maps to an empty string. A monster with no type is stored
			// as "", and ClearDisplay's value 0 selects that entry. The display list and the value
			// list must keep the same order.
			TypeEditor.SetUpDropdown(_DropDownText: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MonsterTypeData.Select(_Types => _Types.Name).Prepend("None").ToList(), _StringCollection: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MonsterTypeData.Select(_Types => _Types.Name).Prepend("").ToList());

			// The same "None" to "" entry as the type dropdown is placed first. Index 0 therefore
			// means no category, both when clearing and when saving.
			CategoryEditor.SetUpDropdown(_DropDownText: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MonsterCategoryData.Select(_Categories => _Categories.Name).Prepend("None").ToList(), _StringCollection: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MonsterCategoryData.Select(_Categories => _Categories.Name).Prepend("").ToList());

			// The user sees the alignment name, but the stored value is the Lookup. GetIndex in
			// PopulateDisplay must therefore be given the Lookup.
			AlignmentEditor.SetUpDropdown(_DropDownText: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.Alignments.Select(_Alignments => _Alignments.Name).ToList(), _StringCollection: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.Alignments.Select(_Alignments => _Alignments.Lookup).ToList());


			ArmourClassEditor.InputFieldButton.onClick.AddListener(() => { CS_DialogModule.DialogController.GetQuickIntAdv(Finished: new ModalPanelDetails<UnityAction<int>>(
				_Title: "",
				_Text: "Select the default armour class for this monster?  Set to {0}.",
				_Button1Details: new EventButtonDetails<UnityAction<int>>(_Label: "OK", _ButtonPressed: delegate (int _ValueToAssign) { ArmourClassEditor.AssignValues(_ValueToAssign.ToString()); })
				),
				_CurrentValue: ArmourClassEditor.GetDBValueInt(),
				_MinInt: 0); });


			ArmourDescriptionEditor.InputFieldButton.onClick.AddListener(() => { CS_DialogModule.DialogController.GetInput(new ModalPanelDetails(_Title: "Change Monster Armour Description", _StartingValue: ArmourDescriptionEditor.GetDisplayText(), _Button1Details: new EventButtonDetails(_Label: "Cancel", _ButtonPressed: delegate () { }), _Button2Details: new EventButtonDetails(_Label: "Update", _ButtonPressed: delegate () { }, _FieldValueHandler: delegate (string x) { ArmourDescriptionEditor.AssignValues(x); })), _AutoSelectAll: true, _ContentType: TMP_InputField.ContentType.Standard, _LineType: TMP_InputField.LineType.SingleLine); });


			// Challenge ratings can be fractions, so each one is stored in the dropdown as a whole
			// number scaled by 1000. For example, 0.125 becomes 125 and 2 becomes 2000.
			// PopulateDisplay and PopulateDataForSaving must use the same factor, or the index
			// lookup and the saved value will not agree.
			CRRatingEditor.SetUpDropdown(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MonsterCRData.Select(_CRRating => string.Format("{0} ({1}xp)", _CRRating.ChallengeRating_Int, _CRRating.XP)).ToList(), null, null, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MonsterCRData.Select(_CRRating => Convert.ToInt32(_CRRating.ChallengeRating_Int * 1000)).ToList());
			OverrideXPEditor.InputFieldButton.onClick.AddListener(() => { CS_DialogModule.DialogController.GetQuickIntAdv(Finished: new ModalPanelDetails<UnityAction<int>>(
				_Title: "",
				_Text: "If you want to override the XP for this monster set it to a value other than zero?<br>Set override XP to {0}.",
				_Button1Details: new EventButtonDetails<UnityAction<int>>(_Label: "OK", _ButtonPressed: delegate (int _ValueToAssign) { OverrideXPEditor.AssignValues(_ValueToAssign.ToString()); })
				),
				_CurrentValue: OverrideXPEditor.GetDBValueInt(),
				_MinInt: 0); });

			SavesScrollList.AddButton.onClick.AddListener(() => AddEditAbility(_ItemData: null, _ListScroller: SavesScrollList, _Type: "Save", _Types: "Saves", _GetValue: true));

			SkillsScrollList.AddButton.onClick.AddListener(() => AddEditSkill(_ItemData: null, _ListScroller: SkillsScrollList, _Type: "Skill", _Types: "Skills", _GetValue: true));

			ImmunitiesScrollList.AddButton.onClick.AddListener(() => AddEditDamage(_ItemData: null, _ListScroller: ImmunitiesScrollList, _Type: "Immunity", _Types: "Immunities", _GetValue: false));

			ResistancesScrollList.AddButton.onClick.AddListener(() => AddEditDamage(_ItemData: null, _ListScroller: ResistancesScrollList, _Type: "Resistance", _Types: "Resistances", _GetValue: false));

			VulnerabilitiesScrollList.AddButton.onClick.AddListener(() => AddEditDamage(_ItemData: null, _ListScroller: VulnerabilitiesScrollList, _Type: "Vulnerability", _Types: "Vulnerabilities", _GetValue: false));

			ConditionImmunitiesScrollList.AddButton.onClick.AddListener(() => AddEditCondition(_ItemData: null, _ListScroller: ConditionImmunitiesScrollList, _Type: "Cond. Immunity", _Types: "Cond. Immunities", _GetValue: false));

			SensesScrollList.AddButton.onClick.AddListener(() => AddEditLink(_ItemData: null, _ListScroller: SensesScrollList, _Type: "Sense", _Types: "Senses", _GetValue: true, _UsePicker: true, _MonsterLinkSubType: CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Senses));

			LanguagesScrollList.AddButton.onClick.AddListener(() => AddEditLink(_ItemData: null, _ListScroller: LanguagesScrollList, _Type: "Language", _Types: "Languages", _GetValue: true, _UsePicker: true, _MonsterLinkSubType: CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Language));

			TraitsScrollList.AddButton.onClick.AddListener(() => AddEditLink(_ItemData: null, _ListScroller: TraitsScrollList, _Type: "Trait", _Types: "Traits", _GetValue: true, _UsePicker: false, _MonsterLinkSubType: CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Trait));

			ActionsScrollList.AddButton.onClick.AddListener(() => AddEditLink(_ItemData: null, _ListScroller: ActionsScrollList, _Type: "Action", _Types: "Actions", _GetValue: true, _UsePicker: true, _MonsterLinkSubType: CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Action));

			SpellsScrollList.AddButton.onClick.AddListener(() => AddEditLink(_ItemData: null, _ListScroller: SpellsScrollList, _Type: "Spell", _Types: "Spells", _GetValue: true, _UsePicker: true, _MonsterLinkSubType: CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Spell));

			ReactionsScrollList.AddButton.onClick.AddListener(() => AddEditLink(_ItemData: null, _ListScroller: ReactionsScrollList, _Type: "Reaction", _Types: "Reactions", _GetValue: true, _UsePicker: false, _MonsterLinkSubType: CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Reaction));

			EnvironmentsScrollList.AddButton.onClick.AddListener(() => AddEditLink(_ItemData: null, _ListScroller: EnvironmentsScrollList, _Type: "Environment", _Types: "Environments", _GetValue: true, _UsePicker: true, _MonsterLinkSubType: CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Environment));

			LegendaryActionsScrollList.AddButton.onClick.AddListener(() => AddEditLink(_ItemData: null, _ListScroller: LegendaryActionsScrollList, _Type: "Legendary Action", _Types: "Legendary Actions", _GetValue: true, _UsePicker: false, _MonsterLinkSubType: CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.LegendaryAction));

			LairActionsScrollList.AddButton.onClick.AddListener(() => AddEditLink(_ItemData: null, _ListScroller: LairActionsScrollList, _Type: "Lair Action", _Types: "Lair Actions", _GetValue: true, _UsePicker: false, _MonsterLinkSubType: CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.LairAction));

			LootScrollList.AddButton.onClick.AddListener(() => AddEditLoot(_ItemData: null, _ListScroller: LootScrollList, _Type: "Loot Item", _Types: "Loot Items"));
		}

		/// <summary>
		/// Set the details in the UI fields
		/// </summary>
		protected override void PopulateDisplay()
		{
			SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
			SourceID = OriginalData.SourceID;

			// In Duplicate mode the name gets " (Copy)" added. Without it, the copy would fail
			// ValidateData's name check straight away.
			if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
				NameEditor.AssignValues(OriginalData.Name + " (Copy)");
			else
				NameEditor.AssignValues(OriginalData.Name);

			DescriptionEditor.AssignValues(OriginalData.Notes);
			HitPointsEditor.AssignValues(OriginalData.HP.ToString());
			HitPointsRollEditor.AssignValues(OriginalData.HPRoll);
			SizeEditor.DropDownField.value = SizeEditor.GetIndex(OriginalData.Size);
			TypeEditor.DropDownField.value = TypeEditor.GetIndex(OriginalData.Type);
			CategoryEditor.DropDownField.value = CategoryEditor.GetIndex(OriginalData.Category);
			AlignmentEditor.DropDownField.value = AlignmentEditor.GetIndex(OriginalData.Alignment);
			ArmourClassEditor.AssignValues(OriginalData.AC.ToString());
			ArmourDescriptionEditor.AssignValues(OriginalData.Armour);
			// The rating is scaled by the same factor of 1000 used when the dropdown was built.
			// Convert.ToInt32 rounds to the nearest whole number, so a stored 0.125 finds the 125
			// entry.
			CRRatingEditor.DropDownField.value = CRRatingEditor.GetIndex(Convert.ToInt32(OriginalData.CR_Int * 1000));
			OverrideXPEditor.AssignValues(OriginalData.ORXP.ToString());
			SpeedScrollList.GenerateListView(GetSpeedList(), delegate (string x, CS_ListScrollerItem y) { EditSpeed(y.ItemData); });
			AbilitiesScrollList.GenerateListView(GetAbilityList(), delegate (string x, CS_ListScrollerItem y) { EditAbility(y.ItemData); });
			// Each row below carries a copy of the monster's entry in Data, so an edit changes the
			// monster only when it is saved.
			// This is an inner Join, so a save whose Abbr has no entry in AbilityStatData is left
			// out of the list. Because PopulateDataForSaving rebuilds SaveData from the list, it
			// would be dropped on the next save.
			SavesScrollList.GenerateListView(OriginalData.SaveData.Join(
				CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData, _SavesList => _SavesList.Abbr, _SavesLookup => _SavesLookup.Abbr,
				(_SavesList, _SavesLookup) => new GenericMultiSelect()
				{
					ID = _SavesLookup.Abbr,
					Title = string.Format("{0}<pos=75%>{1}", _SavesLookup.Name, CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_SavesList.Value)),
					Description = _SavesLookup.Description,
					Data = JsonUtility.FromJson<DS_MonsterAbilitiesAndSkills>(JsonUtility.ToJson(_SavesList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditAbility(y.ItemData, SavesScrollList, "Save", "Saves", true); });
			SkillsScrollList.GenerateListView(OriginalData.SkillData.Join(
				CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData, _SkillList => _SkillList.Abbr, _SkillLookup => _SkillLookup.Abbr,
				(_SkillList, _SkillLookup) => new GenericMultiSelect()
				{
					ID = _SkillLookup.Abbr,
					Title = string.Format("{0}<pos=75%>{1}", _SkillLookup.Name, CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_SkillList.Value)),
					Description = _SkillLookup.Description,
					Data = JsonUtility.FromJson<DS_MonsterAbilitiesAndSkills>(JsonUtility.ToJson(_SkillList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditSkill(y.ItemData, SkillsScrollList, "Skill", "Skills", true); });
			// This is an inner Join on Link against damage-type Lookup. A link with no matching
			// damage type does not appear, and is not written back on save.
			ImmunitiesScrollList.GenerateListView(OriginalData.ImmuneData.Join(
				CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DamageTypes, _ImmunitiesList => _ImmunitiesList.Link, _ImmunityLookup => _ImmunityLookup.Lookup,
				(_ImmunitiesList, _ImmunityLookup) => new GenericMultiSelect()
				{
					ID = _ImmunityLookup.Lookup,
					Title = _ImmunityLookup.Name,
					Description = _ImmunityLookup.Description,
					Data = JsonUtility.FromJson<DS_MonsterLinks>(JsonUtility.ToJson(_ImmunitiesList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditDamage(y.ItemData, ImmunitiesScrollList, "Immunity", "Immunities", false); });
			ResistancesScrollList.GenerateListView(OriginalData.ResistData.Join(
				CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DamageTypes, _ResistancesList => _ResistancesList.Link, _ResistanceLookup => _ResistanceLookup.Lookup,
				(_ResistancesList, _ResistanceLookup) => new GenericMultiSelect()
				{
					ID = _ResistanceLookup.Lookup,
					Title = _ResistanceLookup.Name,
					Description = _ResistanceLookup.Description,
					Data = JsonUtility.FromJson<DS_MonsterLinks>(JsonUtility.ToJson(_ResistancesList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditDamage(y.ItemData, ResistancesScrollList, "Resistance", "Resistances", false); });
			VulnerabilitiesScrollList.GenerateListView(OriginalData.VulnerableData.Join(
				CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DamageTypes, _VulnerabilitiesList => _VulnerabilitiesList.Link, _VulnerabilityLookup => _VulnerabilityLookup.Lookup,
				(_VulnerabilitiesList, _VulnerabilityLookup) => new GenericMultiSelect()
				{
					ID = _VulnerabilityLookup.Lookup,
					Title = _VulnerabilityLookup.Name,
					Description = _VulnerabilityLookup.Description,
					Data = JsonUtility.FromJson<DS_MonsterLinks>(JsonUtility.ToJson(_VulnerabilitiesList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditDamage(y.ItemData, VulnerabilitiesScrollList, "Vulnerability", "Vulnerabilities", false); });
			// Condition immunities are matched on the condition Name, not an abbreviation. The
			// picker in AddEditCondition also uses Name as the ID, so the two keys agree.
			ConditionImmunitiesScrollList.GenerateListView(OriginalData.CondImmData.Join(
				CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData, _CondImmunitiesList => _CondImmunitiesList.Link, _CondImmunityLookup => _CondImmunityLookup.Name,
				(_CondImmunitiesList, _CondImmunityLookup) => new GenericMultiSelect()
				{
					ID = _CondImmunityLookup.Name,
					Title = _CondImmunityLookup.Name,
					Description = _CondImmunityLookup.Description,
					Data = JsonUtility.FromJson<DS_MonsterLinks>(JsonUtility.ToJson(_CondImmunitiesList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditCondition(y.ItemData, ConditionImmunitiesScrollList, "Cond. Immunity", "Cond. Immunities", false); });

			// GroupJoin with DefaultIfEmpty works as a left join. A sense whose Link has no match
			// in the rules list still appears, using a placeholder built from the link's own Name
			// and Desc. A plain Join would silently drop it from the list, and the next save would
			// then delete it.
			SensesScrollList.GenerateListView(OriginalData.SenseData.GroupJoin(
				CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MonsterSensesData, _SensesList => _SensesList.Link, _SenseLookup => _SenseLookup.Name,
				(_SensesList, _NewGroup) => new
				{
					_SensesList,
					_NewGroup
				}).SelectMany(a => a._NewGroup.DefaultIfEmpty(new DS_RulesReferenceBasicNameDescData() { Name = a._SensesList.Name, Description = a._SensesList.Desc }),
				(a, _FullList) => new GenericMultiSelect()
				{
					ID = _FullList.Name,
					Title = a._SensesList.Value == 0 ? _FullList.Name : string.Format("{0}<pos=75%>{1}", _FullList.Name, a._SensesList.Value),
					Description = _FullList.Description,
					Data = JsonUtility.FromJson<DS_MonsterLinks>(JsonUtility.ToJson(a._SensesList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditLink(y.ItemData, SensesScrollList, "Sense", "Senses", true, true, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Senses); });
			// This is a left join, as with senses. A language missing from the language table
			// still shows, built from the link's own Name and Desc, so it is not lost on save.
			LanguagesScrollList.GenerateListView(OriginalData.LanguageData.GroupJoin(
				CS_GlobalData.GlobalDataInstance.LanguagesData.LanguagesJSON.LanguageData, _LangaugeList => _LangaugeList.Link, _LanguageLookup => _LanguageLookup.Name,
				(_LangaugeList, _NewGroup) => new
				{
					_LangaugeList,
					_NewGroup
				}).SelectMany(a => a._NewGroup.DefaultIfEmpty(new DS_LanguageData() { Name = a._LangaugeList.Name, Description = a._LangaugeList.Desc }),
				(a, _FullList) => new GenericMultiSelect()
				{
					ID = _FullList.Name,
					Title = a._LangaugeList.Value == 0 ? _FullList.Name : string.Format("{0}<pos=75%>{1}", _FullList.Name, a._LangaugeList.Value),
					Description = _FullList.Description,
					Data = JsonUtility.FromJson<DS_MonsterLinks>(JsonUtility.ToJson(a._LangaugeList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditLink(y.ItemData, LanguagesScrollList, "Language", "Languages", true, true, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Language); });
			TraitsScrollList.GenerateListView(OriginalData.TraitData.Select(
				_TraitList => new GenericMultiSelect()
				{
					ID = _TraitList.Name,
					Title = _TraitList.Value == 0 ? _TraitList.Name : string.Format("{0}<pos=75%>{1}", _TraitList.Name, _TraitList.Value),
					Description = _TraitList.Desc,
					Data = JsonUtility.FromJson<DS_MonsterLinks>(JsonUtility.ToJson(_TraitList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditLink(y.ItemData, TraitsScrollList, "Trait", "Traits", true, false, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Trait); });
			// Actions are matched by name against equipment. An action with no equipment match
			// falls back to its own Name and Desc instead of being dropped.
			ActionsScrollList.GenerateListView(OriginalData.ActionData.GroupJoin(
				CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData, _ActionList => _ActionList.Link, _EquipmentLookup => _EquipmentLookup.Name,
				(_ActionList, _NewGroup) => new
				{
					_ActionList,
					_NewGroup
				}).SelectMany(a => a._NewGroup.DefaultIfEmpty(new DS_EquipmentItemData() { Name = a._ActionList.Name, Description = a._ActionList.Desc }),
				(a, _FullList) => new GenericMultiSelect()
				{
					ID = _FullList.Name,
					Title = a._ActionList.Value == 0 ? _FullList.Name : string.Format("{0}<pos=75%>{1}", _FullList.Name, a._ActionList.Value),
					Description = _FullList.Description,
					Data = JsonUtility.FromJson<DS_MonsterLinks>(JsonUtility.ToJson(a._ActionList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditLink(y.ItemData, ActionsScrollList, "Action", "Actions", true, true, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Action); });
			// This is a left join against the spell list. The placeholder fills Details rather
			// than Description, because the row's description is read from Details.
			SpellsScrollList.GenerateListView(OriginalData.SpellData.GroupJoin(
				CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData, _SpellList => _SpellList.Link, _SpellLookup => _SpellLookup.Name,
				(_SpellList, _NewGroup) => new
				{
					_SpellList,
					_NewGroup
				}).SelectMany(a => a._NewGroup.DefaultIfEmpty(new DS_SpellData() { Name = a._SpellList.Name, Details = a._SpellList.Desc }),
				(a, _FullList) => new GenericMultiSelect()
				{
					ID = _FullList.Name,
					Title = a._SpellList.Value == 0 ? _FullList.Name : string.Format("{0}<pos=75%>{1}", _FullList.Name, a._SpellList.Value),
					Description = _FullList.Details,
					Data = JsonUtility.FromJson<DS_MonsterLinks>(JsonUtility.ToJson(a._SpellList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditLink(y.ItemData, SpellsScrollList, "Spell", "Spells", true, true, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Spell); });
			ReactionsScrollList.GenerateListView(OriginalData.ReactData.Select(
				_ReactionList => new GenericMultiSelect()
				{
					ID = _ReactionList.Name,
					Title = _ReactionList.Value == 0 ? _ReactionList.Name : string.Format("{0}<pos=75%>{1}", _ReactionList.Name, _ReactionList.Value),
					Description = _ReactionList.Desc,
					Data = JsonUtility.FromJson<DS_MonsterLinks>(JsonUtility.ToJson(_ReactionList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditLink(y.ItemData, ReactionsScrollList, "Reaction", "Reactions", true, false, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Reaction); });
			// This is a left join against locations. An unmatched environment keeps its own Name
			// and Desc, so it survives a load and save round trip.
			EnvironmentsScrollList.GenerateListView(OriginalData.EnvironData.GroupJoin(
				CS_GlobalData.GlobalDataInstance.LocationListData.LocationJSON.LocationData, _EnvirmonmentList => _EnvirmonmentList.Link, _EnvironmentLookup => _EnvironmentLookup.Name,
				(_EnvirmonmentList, _NewGroup) => new
				{
					_EnvirmonmentList,
					_NewGroup
				}).SelectMany(a => a._NewGroup.DefaultIfEmpty(new DS_LocationData() { Name = a._EnvirmonmentList.Name, Description = a._EnvirmonmentList.Desc, SourceID = "HBW" }),
				(a, _FullList) => new GenericMultiSelect()
				{
					ID = _FullList.Name,
					Title = a._EnvirmonmentList.Value == 0 ? _FullList.Name : string.Format("{0}<pos=75%>{1}", _FullList.Name, a._EnvirmonmentList.Value),
					Description = _FullList.Description,
					Data = JsonUtility.FromJson<DS_MonsterLinks>(JsonUtility.ToJson(a._EnvirmonmentList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditLink(y.ItemData, EnvironmentsScrollList, "Environment", "Environments", true, true, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Environment); });
			LegendaryActionsScrollList.GenerateListView(OriginalData.LegendaryData.Select(
				_LegendActionList => new GenericMultiSelect()
				{
					ID = _LegendActionList.Name,
					Title = _LegendActionList.Value == 0 ? _LegendActionList.Name : string.Format("{0}<pos=75%>{1}", _LegendActionList.Name, _LegendActionList.Value),
					Description = _LegendActionList.Desc,
					Data = JsonUtility.FromJson<DS_MonsterLinks>(JsonUtility.ToJson(_LegendActionList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditLink(y.ItemData, LegendaryActionsScrollList, "Legendary Action", "Legendary Actions", true, false, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.LegendaryAction); });
			LairActionsScrollList.GenerateListView(OriginalData.LairData.Select(
				_LairActionList => new GenericMultiSelect()
				{
					ID = _LairActionList.Name,
					Title = _LairActionList.Value == 0 ? _LairActionList.Name : string.Format("{0}<pos=75%>{1}", _LairActionList.Name, _LairActionList.Value),
					Description = _LairActionList.Desc,
					Data = JsonUtility.FromJson<DS_MonsterLinks>(JsonUtility.ToJson(_LairActionList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditLink(y.ItemData, LairActionsScrollList, "Lair Action", "Lair Actions", true, false, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.LairAction); });
			LootScrollList.GenerateListView(OriginalData.LootData.Select(
				_LootList => new GenericMultiSelect()
				{
					ID = _LootList.Name,
					Title = string.Format(_LootList.SingleQty == 0 ? "{0}" : _LootList.RandQty ? "{0}<pos=75%>{1}-{2}" : "{0}<pos=75%>{1}", _LootList.Name, _LootList.RandQty ? _LootList.MinQty : _LootList.SingleQty, _LootList.MaxQty),
					Description = _LootList.Name,
					Data = JsonUtility.FromJson<DS_MonsterLoot>(JsonUtility.ToJson(_LootList))
				}).ToList(),
				delegate (string x, CS_ListScrollerItem y) { AddEditLoot(y.ItemData, LootScrollList, "Loot Item", "Loot Items"); });

			SetActiveTab(MainDetailsTab);
		}

		/// <summary>
		/// This builds one row for every speed type in the rules reference, whether or not the
		/// monster has it. Missing speeds stay at the default, 0. On save, speeds of 0 are filtered
		/// out again, so only non-zero speeds are stored.
		/// </summary>
		private List<GenericMultiSelect> GetSpeedList()
		{
			List<GenericMultiSelect> _ReturnList = new List<GenericMultiSelect>();

			foreach (var _RuleRefItem in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpeedData)
			{
				DS_SpeedData _SpeedData = new DS_SpeedData();

				_SpeedData.Lookup = _RuleRefItem.Lookup;

				// OriginalData is null when ClearDisplay runs for a new monster. Every row then
				// keeps the default speed.
				if (OriginalData != null)
				{
					for (int i = 0; i < OriginalData.SpeedData.Count; i++)
					{
						if (OriginalData.SpeedData[i].Lookup == _SpeedData.Lookup)
						{
							_SpeedData.Speed = OriginalData.SpeedData[i].Speed;
							// Only the first stored entry with a matching Lookup is used. Any
							// later duplicates are ignored.
							break;
						}
					}
				}

				_ReturnList.Add(new GenericMultiSelect(_ID: _RuleRefItem.Lookup, _Title: string.Format("{0}<pos=75%>{1}", _RuleRefItem.Name, _SpeedData.Speed), _Data: _SpeedData));
			}

			return _ReturnList;
		}

		/// <summary>
		/// This builds one row for every ability in the rules reference, with values from the
		/// monster where present. Unlike speeds, every row is saved, including zeros.
		/// </summary>
		private List<GenericMultiSelect> GetAbilityList()
		{
			List<GenericMultiSelect> _ReturnList = new List<GenericMultiSelect>();

			foreach (var _RuleRefItem in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData)
			{
				DS_AbilitiesData _AbilityData = new DS_AbilitiesData();

				_AbilityData.Abbr = _RuleRefItem.Lookup;

				if (OriginalData != null)
				{
					for (int i = 0; i < OriginalData.AbilityData.Count; i++)
					{
						if (OriginalData.AbilityData[i].Abbr == _AbilityData.Abbr)
						{
							_AbilityData.Value = OriginalData.AbilityData[i].Value;
							break;
						}
					}
				}

				_ReturnList.Add(new GenericMultiSelect(_ID: _RuleRefItem.Lookup, _Title: string.Format("{0}<pos=75%>{1}", _RuleRefItem.Name, _AbilityData.Value), _Data: _AbilityData));
			}

			return _ReturnList;
		}

		/// <summary>
		/// This edits a speed row in place. The title, the underlying DS_SpeedData and the list's
		/// display text are all updated together. If any one were left out, the screen and the
		/// saved data would differ.
		/// </summary>
		private void EditSpeed(GenericMultiSelect _ItemData)
		{
			DS_RulesReferenceSpeedLookupData _SpeedData = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSpeed((_ItemData.Data as DS_SpeedData).Lookup);

			if (_SpeedData != null)
			{
				// _MinInt 0 keeps speeds from going negative.
				CS_DialogModule.DialogController.GetQuickIntAdv(Finished: new ModalPanelDetails<UnityAction<int>>(
					_Title: "",
					_Text: "What is the " + _SpeedData.Name + " speed?<br>New Speed: {0}",
					_Button1Details: new EventButtonDetails<UnityAction<int>>(_Label: "OK", _ButtonPressed: delegate (int _ValueToAssign)
					{
						_ItemData.Title = string.Format("{0}<pos=75%>{1}", _SpeedData.Name, _ValueToAssign);
						(_ItemData.Data as DS_SpeedData).Speed = _ValueToAssign;
						SpeedScrollList.EditItemDisplayText(_ID: _ItemData.ID, _DisplayText: _ItemData.Title);
					})),
					_CurrentValue: (_ItemData.Data as DS_SpeedData).Speed,
					_MinInt: 0);
			}
			else CS_DialogModule.DialogController.DisplayInformationBox("Cannot find Rules Reference Speed: " + (_ItemData.Data as DS_SpeedData).Lookup);
		}

		private void EditAbility(GenericMultiSelect _ItemData)
		{
			DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData _AbilityData = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility((_ItemData.Data as DS_AbilitiesData).Abbr);

			if (_AbilityData != null)
			{
				// Ability scores are limited to 0 or more here. Saves and skills accept any int.
				CS_DialogModule.DialogController.GetQuickIntAdv(Finished: new ModalPanelDetails<UnityAction<int>>(
					_Title: "",
					_Text: "What is the " + _AbilityData.Name + " value?<br>New Ability Value: {0}",
					_Button1Details: new EventButtonDetails<UnityAction<int>>(_Label: "OK", _ButtonPressed: delegate (int _ValueToAssign)
					{
						_ItemData.Title = string.Format("{0}<pos=75%>{1}", _AbilityData.Name, _ValueToAssign);
						(_ItemData.Data as DS_AbilitiesData).Value = _ValueToAssign;
						AbilitiesScrollList.EditItemDisplayText(_ID: _ItemData.ID, _DisplayText: _ItemData.Title);
					})),
					_CurrentValue: (_ItemData.Data as DS_AbilitiesData).Value,
					_MinInt: 0);
			}
			else CS_DialogModule.DialogController.DisplayInformationBox("Cannot find Rules Reference Ability: " + (_ItemData.Data as DS_AbilitiesData).Abbr);
		}

		/// <summary>
		/// A null _ItemData means the Add button was pressed, which opens a picker. A non-null
		/// value edits that existing row. Saves and skills share DS_MonsterAbilitiesAndSkills,
		/// keyed by Abbr.
		/// </summary>
		private void AddEditAbility(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller, string _Type, string _Types, bool _GetValue)
		{
			if (_ItemData != null)
			{
				DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData _AbilityData = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility((_ItemData.Data as DS_MonsterAbilitiesAndSkills).Abbr);

				if (_AbilityData != null)
				{
					if (_GetValue)
					{
						CS_DialogModule.DialogController.GetQuickIntAdv(Finished: new ModalPanelDetails<UnityAction<int>>(
							_Title: "",
							_Text: "What is the " + _AbilityData.Name + " " + _Type + " value?<br>New Ability Value: {0}",
							_Button1Details: new EventButtonDetails<UnityAction<int>>(_Label: "OK", _ButtonPressed: delegate (int _ValueToAssign)
							{
								_ItemData.Title = string.Format("{0}<pos=75%>{1}", _AbilityData.Name, CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_ValueToAssign));
								_ItemData.Value = _ValueToAssign;
								(_ItemData.Data as DS_MonsterAbilitiesAndSkills).Value = _ValueToAssign;
								_ListScroller.EditItemDisplayText(_ID: _ItemData.ID, _DisplayText: _ItemData.Title);
							})),
							_CurrentValue: (_ItemData.Data as DS_MonsterAbilitiesAndSkills).Value,
							_MinInt: int.MinValue,
							_MaxInt: int.MaxValue);
					}
					else
					{
						_ItemData.Title = _AbilityData.Name;
						_ItemData.Value = 0;
						(_ItemData.Data as DS_MonsterAbilitiesAndSkills).Value = 0;
						_ListScroller.EditItemDisplayText(_ID: _ItemData.ID, _DisplayText: _ItemData.Title);
					}
				}
				else CS_DialogModule.DialogController.DisplayInformationBox("Cannot find Rules Reference Ability: " + (_ItemData.Data as DS_MonsterAbilitiesAndSkills).Abbr);
			}
			else if (_ItemData == null)
			{
				// IDs already in the list are passed as _ItemsToExclude, so the picker does not
				// offer an ability that is already present.
				List<string> _CurrentList = _ListScroller.GetIDs();

				List<GenericMultiSelect> _Selectable = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Select(_SelectList => new GenericMultiSelect() { ID = _SelectList.Lookup, Title = _SelectList.Name, Description = _SelectList.Description }).ToList();

				// _MultiSelect is false, so _Results normally holds one entry. The loop still
				// handles any number of results.
				CS_DialogGameModule.DialogController.GenericMultiSelectDialog(Finished: new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>(_Title: _Type + " Selection", _Text: _Types, _Button1Details: new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>(
					_Label: "Close", _ButtonPressed: delegate (List<GenericMultiSelect> _) { }),
					_Button2Details: new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>(_Label: "Choose " + _Type, _ButtonPressed: delegate (List<GenericMultiSelect> _Results)
					{
						foreach (GenericMultiSelect _Result in _Results)
						{
							GenericMultiSelect _Found = null;
							DS_MonsterAbilitiesAndSkills _OriginalData = null;

							// This looks for an existing row with the same ID. If one is found it
							// is updated rather than added twice.
							foreach (var _Item in _ListScroller.ListItemData)
							{
								if (_Item.ItemData.ID == _Result.ID)
								{
									_Found = _Item.ItemData;
									_OriginalData = _Item.ItemData.Data as DS_MonsterAbilitiesAndSkills;
									break;
								}
							}

							if (_GetValue)
							{
								CS_DialogModule.DialogController.GetQuickIntAdv(Finished: new ModalPanelDetails<UnityAction<int>>(
									_Title: "",
									_Text: "What is the " + _Result.Title + " " + _Type + " value?<br>New Ability Value: {0}",
									_Button1Details: new EventButtonDetails<UnityAction<int>>(_Label: "OK", _ButtonPressed: delegate (int _ValueToAssign)
									{
										if (_Found != null)
										{
											_Found.Title = string.Format("{0}<pos=75%>{1}", CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(_Found.ID).Name, CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_ValueToAssign));
											_Found.Value = _ValueToAssign;
											(_Found.Data as DS_MonsterAbilitiesAndSkills).Value = _ValueToAssign;
											_ListScroller.EditItemDisplayText(_ID: _Found.ID, _DisplayText: _Found.Title);
										}
										else
										{
											DS_MonsterAbilitiesAndSkills _DataItem = new DS_MonsterAbilitiesAndSkills();
											_DataItem.Abbr = _Result.ID;
											_DataItem.Value = _ValueToAssign;
											_ItemData = new GenericMultiSelect();
											_ItemData.ID = _Result.ID;											
											_ItemData.Title = string.Format("{0}<pos=75%>{1}", CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(_Result.ID).Name, CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_ValueToAssign));
											_ItemData.Description = _ItemData.Title;
											_ItemData.Value = 0;
											_ItemData.Data = _DataItem;
											_ListScroller.AddItem(_ItemData);
										}
									})),
									_CurrentValue: _OriginalData != null ? _OriginalData.Value : 0,
									_MinInt: int.MinValue,
									_MaxInt: int.MaxValue);
							}
							else
							{
								DS_MonsterAbilitiesAndSkills _DataItem = new DS_MonsterAbilitiesAndSkills();
								_DataItem.Abbr = _Result.ID;
								_DataItem.Value = 0;
								_ItemData = new GenericMultiSelect();
								_ItemData.ID = _Result.ID;
								_ItemData.Title = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(_Result.ID).Name;
								_ItemData.Description = _ItemData.Title;
								_ItemData.Value = 0;
								_ItemData.Data = _DataItem;
								_ListScroller.AddItem(_ItemData);
							}
						}
					}))
				, _Items: _Selectable, _MultiSelect: false, _ItemsToExclude: _CurrentList);
			}
		}

		private void AddEditSkill(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller, string _Type, string _Types, bool _GetValue)
		{
			if (_ItemData != null)
			{
				DS_RulesReferenceSkillStatsData _SkillData = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill((_ItemData.Data as DS_MonsterAbilitiesAndSkills).Abbr);

				if (_SkillData != null)
				{
					if (_GetValue)
					{
						CS_DialogModule.DialogController.GetQuickIntAdv(Finished: new ModalPanelDetails<UnityAction<int>>(
						_Title: "",
						_Text: "What is the " + _SkillData.Name + " " + _Type + " value?<br>New Skill Value: {0}",
						_Button1Details: new EventButtonDetails<UnityAction<int>>(_Label: "OK", _ButtonPressed: delegate (int _ValueToAssign)
						{
							_ItemData.Title = string.Format("{0}<pos=75%>{1}", _SkillData.Name, CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_ValueToAssign));
							_ItemData.Value = _ValueToAssign;
							(_ItemData.Data as DS_MonsterAbilitiesAndSkills).Value = _ValueToAssign;
							_ListScroller.EditItemDisplayText(_ItemData.ID, _ItemData.Title);
						})),
						_CurrentValue: (_ItemData.Data as DS_MonsterAbilitiesAndSkills).Value,
						_MinInt: int.MinValue,
						_MaxInt: int.MaxValue);
					}
					else
					{
						_ItemData.Title = _SkillData.Name;
						_ItemData.Value = 0;
						(_ItemData.Data as DS_MonsterAbilitiesAndSkills).Value = 0;
						_ListScroller.EditItemDisplayText(_ItemData.ID, _ItemData.Title);
					}
				}
				else CS_DialogModule.DialogController.DisplayInformationBox("Cannot find Rules Reference Skill: " + (_ItemData.Data as DS_MonsterAbilitiesAndSkills).Abbr);
			}
			else if (_ItemData == null)
			{
				// Current skill IDs are excluded from the picker so that a skill is not offered
				// twice.
				List<string> _CurrentList = _ListScroller.GetIDs();

				List<GenericMultiSelect> _SelectableSkills = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData
				.Select(_Skill => new GenericMultiSelect() { ID = _Skill.Lookup, Title = _Skill.Name, Description = _Skill.Description }).ToList();

				CS_DialogGameModule.DialogController.GenericMultiSelectDialog(Finished: new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>(_Title: _Type + " Selection", _Text: _Types, _Button1Details: new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>(
							_Label: "Close", _ButtonPressed: delegate (List<GenericMultiSelect> _) { }),
							_Button2Details: new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>(_Label: "Choose " + _Type, _ButtonPressed: delegate (List<GenericMultiSelect> _Results)
							{
								foreach (GenericMultiSelect _Result in _Results)
								{
									GenericMultiSelect _Found = null;
									DS_MonsterAbilitiesAndSkills _OriginalData = null;

									foreach (var _Item in _ListScroller.ListItemData)
									{
										if (_Item.ItemData.ID == _Result.ID)
										{
											_Found = _Item.ItemData;
											_OriginalData = _Item.ItemData.Data as DS_MonsterAbilitiesAndSkills;
											break;
										}
									}

									if(_GetValue)
									{
										CS_DialogModule.DialogController.GetQuickIntAdv(Finished: new ModalPanelDetails<UnityAction<int>>(
									_Title: "",
									_Text: "What is the " + _Result.Title + " " + _Type + " value?<br>New Skill Value: {0}",
									_Button1Details: new EventButtonDetails<UnityAction<int>>(_Label: "OK", _ButtonPressed: delegate (int _ValueToAssign)
									{
										if (_Found != null)
										{
											_Found.Title = string.Format("{0}<pos=75%>{1}", CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill(_Found.ID).Name, CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_ValueToAssign));
											_Found.Value = _ValueToAssign;
											(_Found.Data as DS_MonsterAbilitiesAndSkills).Value = _ValueToAssign;
											_ListScroller.EditItemDisplayText(_Found.ID, _Found.Title);
										}
										else
										{
											DS_MonsterAbilitiesAndSkills _DataItem = new DS_MonsterAbilitiesAndSkills();
											_DataItem.Abbr = _Result.ID;
											_DataItem.Value = _ValueToAssign;
											_ItemData = new GenericMultiSelect();
											_ItemData.ID = _Result.ID;
											_ItemData.Title = string.Format("{0}<pos=75%>{1}", CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill(_Result.ID).Name, CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_ValueToAssign));
											_ItemData.Description = _ItemData.Title;
											_ItemData.Value = 0;
											_ItemData.Data = _DataItem;
											_ListScroller.AddItem(_ItemData);
										}
									})),
								_CurrentValue: _OriginalData != null ? _OriginalData.Value : 0,
								_MinInt: int.MinValue,
								_MaxInt: int.MaxValue);
									}
									else
									{
										DS_MonsterAbilitiesAndSkills _DataItem = new DS_MonsterAbilitiesAndSkills();
										_DataItem.Abbr = _Result.ID;
										_DataItem.Value = 0;
										_ItemData = new GenericMultiSelect();
										_ItemData.ID = _Result.ID;
										_ItemData.Title = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill(_Result.ID).Name;
										_ItemData.Description = _ItemData.Title;
										_ItemData.Value = 0;										
										_ItemData.Data = _DataItem;
										_ListScroller.AddItem(_ItemData);
									}
								}
							}))
							, _Items: _SelectableSkills, _MultiSelect: false, _ItemsToExclude: _CurrentList);
			}
		}

		/// <summary>
		/// This edits damage immunity, resistance and vulnerability rows, which are DS_MonsterLinks
		/// keyed by Link. The callers pass _GetValue false, so these rows carry no number.
		/// </summary>
		private void AddEditDamage(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller, string _Type, string _Types, bool _GetValue)
		{
			if (_ItemData != null)
			{
				DS_RulesReferenceBasicNameDescAbbrWithStrLookupData _DamageData = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupDamageType((_ItemData.Data as DS_MonsterLinks).Link);

				if (_DamageData != null)
				{
					if (_GetValue)
					{
						CS_DialogModule.DialogController.GetQuickIntAdv(Finished: new ModalPanelDetails<UnityAction<int>>(
						_Title: "",
						_Text: "What is the " + _DamageData.Name + " " + _Type + " value?<br>New Damage Value: {0}",
						_Button1Details: new EventButtonDetails<UnityAction<int>>(_Label: "OK", _ButtonPressed: delegate (int _ValueToAssign)
						{
							_ItemData.Title = string.Format("{0}<pos=75%>{1}", _DamageData.Name, CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_ValueToAssign));
							_ItemData.Value = _ValueToAssign;
							(_ItemData.Data as DS_MonsterLinks).Value = _ValueToAssign;
							_ListScroller.EditItemDisplayText(_ID: _ItemData.ID, _DisplayText: _ItemData.Title);
						})),
						_CurrentValue: (_ItemData.Data as DS_MonsterLinks).Value,
						_MinInt: int.MinValue,
						_MaxInt: int.MaxValue);
					}
					else
					{
						_ItemData.Title = _DamageData.Name;
						_ItemData.Value = 0;
						(_ItemData.Data as DS_MonsterLinks).Value = 0;
						_ListScroller.EditItemDisplayText(_ID: _ItemData.ID, _DisplayText: _ItemData.Title);
					}
				}
				else CS_DialogModule.DialogController.DisplayInformationBox("Cannot find Rules Reference Damage: " + (_ItemData.Data as DS_MonsterLinks).Link);
			}
			else if (_ItemData == null)
			{
				List<string> _CurrentList = _ListScroller.GetIDs();

				List<GenericMultiSelect> _SelectableDamageTypes = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.DamageTypes.Select(_SelectList => new GenericMultiSelect() { ID = _SelectList.Lookup, Title = _SelectList.Name, Description = _SelectList.Description }).ToList();

				CS_DialogGameModule.DialogController.GenericMultiSelectDialog(Finished: new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>(_Title: _Type + " Selection", _Text: _Types, _Button1Details: new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>(
							_Label: "Close", _ButtonPressed: delegate (List<GenericMultiSelect> _) { }),
							_Button2Details: new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>(_Label: "Choose " + _Type, _ButtonPressed: delegate (List<GenericMultiSelect> _Results)
							{
								foreach (GenericMultiSelect _Result in _Results)
								{
									GenericMultiSelect _Found = null;
									DS_MonsterLinks _OriginalData = null;

									foreach (var _Item in _ListScroller.ListItemData)
									{
										if (_Item.ItemData.ID == _Result.ID)
										{
											_Found = _Item.ItemData;
											_OriginalData = _Item.ItemData.Data as DS_MonsterLinks;
											break;
										}
									}

									if (_GetValue)
									{
										CS_DialogModule.DialogController.GetQuickIntAdv(Finished: new ModalPanelDetails<UnityAction<int>>(
										_Title: "",
										_Text: "What is the " + _Result.Title + " " + _Type + " value?<br>New Damage Value: {0}",
										_Button1Details: new EventButtonDetails<UnityAction<int>>(_Label: "OK", _ButtonPressed: delegate (int _ValueToAssign)
										{
											if (_Found != null)
											{
												_Found.Title = string.Format("{0}<pos=75%>{1}", CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupDamageType(_Found.ID).Name, CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_ValueToAssign));
												_Found.Value = _ValueToAssign;
												(_Found.Data as DS_MonsterLinks).Value = _ValueToAssign;
												_ListScroller.EditItemDisplayText(_Found.ID, _Found.Title);
											}
											else
											{
												DS_MonsterLinks _DataItem = new DS_MonsterLinks();
												_DataItem.Link = _Result.ID;
												_DataItem.Value = _ValueToAssign;
												_ItemData = new GenericMultiSelect();
												_ItemData.ID = _Result.ID;
												_ItemData.Title = string.Format("{0}<pos=75%>{1}", CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupDamageType(_Result.ID).Name, CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_ValueToAssign));
												_ItemData.Description = _ItemData.Title;
												_ItemData.Value = 0;
												_ItemData.Data = _DataItem;
												_ListScroller.AddItem(_ItemData);
											}
										})),
										_CurrentValue: _OriginalData != null ? _OriginalData.Value : 0,
										_MinInt: int.MinValue,
										_MaxInt: int.MaxValue);
									}
									else
									{
										// If a damage type is chosen that is already listed, its
										// value is reset to 0 and the display text is refreshed.
										// No second row is added.
										if (_Found != null)
										{
											_Found.Title = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupDamageType(_Found.ID).Name;
											_Found.Value = 0;
											(_Found.Data as DS_MonsterLinks).Value = 0;
											_ListScroller.EditItemDisplayText(_Found.ID, _Found.Title);
										}
										else
										{
											DS_MonsterLinks _DataItem = new DS_MonsterLinks();
											_DataItem.Link = _Result.ID;
											_DataItem.Value = 0;
											_ItemData = new GenericMultiSelect();
											_ItemData.ID = _Result.ID;
											_ItemData.Title = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupDamageType(_Result.ID).Name;
											_ItemData.Description = _ItemData.Title;
											_ItemData.Value = 0;
											_ItemData.Data = _DataItem;
											_ListScroller.AddItem(_ItemData);
										}
									}
								}
							}))
							, _Items: _SelectableDamageTypes, _MultiSelect: false, _ItemsToExclude: _CurrentList);
			}
		}

		/// <summary>
		/// Conditions are keyed by Name, which is used as both ID and Link. This must match the
		/// Name key used when the list is populated.
		/// </summary>
		private void AddEditCondition(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller, string _Type, string _Types, bool _GetValue)
		{
			if (_ItemData != null)
			{
				DS_ConditionData _ConditionData = CS_GlobalData.GlobalDataInstance.ConditionsData.LookupCondition((_ItemData.Data as DS_MonsterLinks).Link);

				if (_ConditionData != null)
				{
					if (_GetValue)
					{
						CS_DialogModule.DialogController.GetQuickIntAdv(Finished: new ModalPanelDetails<UnityAction<int>>(
						_Title: "",
						_Text: "What is the " + _ConditionData.Name + " " + _Type + " value?<br>New Condition Value: {0}",
						_Button1Details: new EventButtonDetails<UnityAction<int>>(_Label: "OK", _ButtonPressed: delegate (int _ValueToAssign)
						{
							_ItemData.Title = string.Format("{0}<pos=75%>{1}", _ConditionData.Name, CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_ValueToAssign));
							_ItemData.Value = _ValueToAssign;
							(_ItemData.Data as DS_MonsterLinks).Value = _ValueToAssign;
							_ListScroller.EditItemDisplayText(_ID: _ItemData.ID, _DisplayText: _ItemData.Title);
						})),
						_CurrentValue: (_ItemData.Data as DS_MonsterLinks).Value,
						_MinInt: int.MinValue,
						_MaxInt: int.MaxValue);
					}
					else
					{
						_ItemData.Title = _ConditionData.Name;
						_ItemData.Value = 0;
						(_ItemData.Data as DS_MonsterLinks).Value = 0;
						_ListScroller.EditItemDisplayText(_ID: _ItemData.ID, _DisplayText: _ItemData.Title);
					}
				}
				else CS_DialogModule.DialogController.DisplayInformationBox("Cannot find Condition: " + (_ItemData.Data as DS_MonsterLinks).Link);
			}
			else if (_ItemData == null)
			{
				List<string> _CurrentList = _ListScroller.GetIDs();

				// The ID is the condition Name, so that LookupCondition(_Found.ID) and the
				// populate join both work on the same key.
				List<GenericMultiSelect> _SelectableConditions = CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData.Select(_SelectList => new GenericMultiSelect() { ID = _SelectList.Name, Title = _SelectList.Name, Description = _SelectList.Description }).ToList();

				CS_DialogGameModule.DialogController.GenericMultiSelectDialog(Finished: new ModalPanelDetails<UnityAction<List<GenericMultiSelect>>>(_Title: _Type + " Selection", _Text: _Types, _Button1Details: new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>(
							_Label: "Close", _ButtonPressed: delegate (List<GenericMultiSelect> _) { }),
							_Button2Details: new EventButtonDetails<UnityAction<List<GenericMultiSelect>>>(_Label: "Choose " + _Type, _ButtonPressed: delegate (List<GenericMultiSelect> _Results)
							{
								foreach (GenericMultiSelect _Result in _Results)
								{
									GenericMultiSelect _Found = null;
									DS_MonsterLinks _OriginalData = null;

									foreach (var _Item in _ListScroller.ListItemData)
									{
										if (_Item.ItemData.ID == _Result.ID)
										{
											_Found = _Item.ItemData;
											_OriginalData = _Item.ItemData.Data as DS_MonsterLinks;
											break;
										}
									}

									if (_GetValue)
									{
										CS_DialogModule.DialogController.GetQuickIntAdv(Finished: new ModalPanelDetails<UnityAction<int>>(
										_Title: "",
										_Text: "What is the " + _Result.Title + " " + _Type + " value?<br>New Condition Value: {0}",
										_Button1Details: new EventButtonDetails<UnityAction<int>>(_Label: "OK", _ButtonPressed: delegate (int _ValueToAssign)
										{
											if (_Found != null)
											{
												_Found.Title = string.Format("{0}<pos=75%>{1}", CS_GlobalData.GlobalDataInstance.ConditionsData.LookupCondition(_Found.ID).Name, CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_ValueToAssign));
												_Found.Value = _ValueToAssign;
												(_Found.Data as DS_MonsterLinks).Value = _ValueToAssign;
												_ListScroller.EditItemDisplayText(_Found.ID, _Found.Title);
											}
											else
											{
												DS_MonsterLinks _DataItem = new DS_MonsterLinks();
												_DataItem.Link = _Result.ID;
												_DataItem.Value = _ValueToAssign;
												_ItemData = new GenericMultiSelect();
												_ItemData.ID = _Result.ID;
												_ItemData.Title = string.Format("{0}<pos=75%>{1}", CS_GlobalData.GlobalDataInstance.ConditionsData.LookupCondition(_Result.ID).Name, CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_ValueToAssign));
												_ItemData.Description = _ItemData.Title;
												_ItemData.Value = 0;
												_ItemData.Data = _DataItem;
												_ListScroller.AddItem(_ItemData);
											}
										})),
										_CurrentValue: _OriginalData != null ? _OriginalData.Value : 0,
										_MinInt: int.MinValue,
										_MaxInt: int.MaxValue);
									}
									else
									{
										if (_Found != null)
										{
											_Found.Title = CS_GlobalData.GlobalDataInstance.ConditionsData.LookupCondition(_Found.ID).Name;
											_Found.Value = 0;
											(_Found.Data as DS_MonsterLinks).Value = 0;
											_ListScroller.EditItemDisplayText(_Found.ID, _Found.Title);
										}
										else
										{
											DS_MonsterLinks _DataItem = new DS_MonsterLinks();
											_DataItem.Link = _Result.ID;
											_DataItem.Value = 0;
											_ItemData = new GenericMultiSelect();
											_ItemData.ID = _Result.ID;
											_ItemData.Title = CS_GlobalData.GlobalDataInstance.ConditionsData.LookupCondition(_Result.ID).Name;
											_ItemData.Description = _ItemData.Title;
											_ItemData.Value = 0;
											_ItemData.Data = _DataItem;
											_ListScroller.AddItem(_ItemData);
										}
									}
								}
							}))
							, _Items: _SelectableConditions, _MultiSelect: false, _ItemsToExclude: _CurrentList);
			}
		}

		/// <summary>
		/// A popup is created for every call and is destroyed inside its callback, both on success
		/// and on cancel. A callback that skipped the Destroy would leave the popup in the scene.
		/// </summary>
		private void AddEditLink(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller, string _Type, string _Types, bool _GetValue, bool _UsePicker, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType _MonsterLinkSubType)
		{
			CS_MonsterLinkEditor _MonsterLinkEditor = Instantiate(MonsterLinkPopupPrefab, transform).GetComponent<CS_MonsterLinkEditor>();

			if (_ItemData != null)
			{
				_MonsterLinkEditor.EditLinkData(_ItemData, "", _Type, _Types, _GetValue, _UsePicker, _MonsterLinkSubType, delegate (bool _Success, GenericMultiSelect _)
				{
					if (_Success)
					{
						DS_MonsterLinks _OriginalData = _ItemData.Data as DS_MonsterLinks;
						// When the link has no Name, the Link is shown instead. A value of 0 shows
						// the name alone, matching the format PopulateDisplay uses.
						_ItemData.Title = string.Format(_OriginalData.Value == 0 ? "{0}" : "{0}<pos=75%>{1}", string.IsNullOrEmpty(_OriginalData.Name) ? _OriginalData.Link : _OriginalData.Name, _OriginalData.Value);
						_ItemData.Value = _OriginalData.Value;
						_ListScroller.EditItemDisplayText(_ItemData.ID, _ItemData.Title);
						
					}

					// Unity's overloaded null check makes this false once the object has been
					// destroyed, so a second callback does not try to destroy it again.
					if (_MonsterLinkEditor != null) Destroy(_MonsterLinkEditor.gameObject);
				});
			}
			else
			{
				_MonsterLinkEditor.NewLinkData("", _Type, _Types, _GetValue, _UsePicker, _MonsterLinkSubType, delegate (bool _Success, GenericMultiSelect _Return)
				{
					if (_Success)
					{
						// There are two duplicate checks. A new link with a Link is compared with
						// the row IDs. A free-text entry without a Link is compared by Name
						// against the row titles. A free-text row that has a value in its title
						// will therefore not match.
						bool Duplicate = false;

						foreach (var _Items in _ListScroller.ListItemData)
						{
							if(!string.IsNullOrEmpty((_Return.Data as DS_MonsterLinks).Link))//compare id to link
							{
								if (_Items.ItemData.ID == (_Return.Data as DS_MonsterLinks).Link)
								{
									Duplicate = true;
									break;
								}
							}
							else//compare friendly name to display text
							{
								if (_Items.ItemData.Title == (_Return.Data as DS_MonsterLinks).Name)
								{
									Duplicate = true;
									break;
								}
							}
						}

						if (!Duplicate)
						{
							_ItemData = _Return;
							DS_MonsterLinks _OriginalData = _ItemData.Data as DS_MonsterLinks;
							// The row ID is taken from Link. For free-text entries this is empty,
							// which is why the duplicate check falls back to the name.
							_ItemData.ID = (_Return.Data as DS_MonsterLinks).Link;
							_ItemData.Title = string.Format(_OriginalData.Value == 0 ? "{0}" : "{0}<pos=75%>{1}", string.IsNullOrEmpty(_OriginalData.Name) ? _OriginalData.Link : _OriginalData.Name, _OriginalData.Value);//set the display text
							_ItemData.Value = _OriginalData.Value;
							_ListScroller.AddItem(_ItemData);
						}
						else
						{
							CS_DialogModule.DialogController.DisplayInformationBox("This is already on the list.");
						}
					}

					if (_MonsterLinkEditor != null) Destroy(_MonsterLinkEditor.gameObject);
				});
			}
		}

		/// <summary>
		/// This works like AddEditLink, but for DS_MonsterLoot. The popup is created per call and
		/// destroyed in its callback.
		/// </summary>
		private void AddEditLoot(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller, string _Type, string _Types)
		{
			CS_MonsterLootEditor _MonsterLootEditor = Instantiate(MonsterLootPopupPrefab, transform).GetComponent<CS_MonsterLootEditor>();

			if (_ItemData != null)
			{
				_MonsterLootEditor.EditLootData(_ItemData, "", _Type, _Types, delegate (bool _Success, GenericMultiSelect _)
				{
					if (_Success)
					{
						DS_MonsterLoot _OriginalData = _ItemData.Data as DS_MonsterLoot;
						_ItemData.Title = string.Format(_OriginalData.SingleQty == 0 ? "{0}" : _OriginalData.RandQty ? "{0}<pos=75%>{1}-{2}" : "{0}<pos=75%>{1}", _OriginalData.Name, _OriginalData.RandQty ? _OriginalData.MinQty : _OriginalData.SingleQty, _OriginalData.MaxQty);
						// The row's Value records SingleQty even when a random range is shown.
						_ItemData.Value = _OriginalData.SingleQty;
						_ListScroller.EditItemDisplayText(_ItemData.ID, _ItemData.Title);
					}

					if (_MonsterLootEditor != null) Destroy(_MonsterLootEditor.gameObject);
				});
			}
			else
			{
				_MonsterLootEditor.NewLootData("", _Type, _Types, delegate (bool _Success, GenericMultiSelect _Return)
				{
					if (_Success)
					{
						bool Duplicate = false;

						foreach (var _Items in _ListScroller.ListItemData)
						{
							// A Link above 0 means the loot points to a catalogue item, and a
							// listed entry with that link is a duplicate. The Name is compared
							// with the row IDs in any case.
							if (_Return.Data as DS_MonsterLoot != null && (_Return.Data as DS_MonsterLoot).Link > 0)
							{
								if (_Items.ItemData.Data is DS_MonsterLoot _ListedLoot && _ListedLoot.Link == (_Return.Data as DS_MonsterLoot).Link)
								{
									Duplicate = true;
									break;
								}
							}
							if (_Items.ItemData.ID == (_Return.Data as DS_MonsterLoot).Name)
							{
								Duplicate = true;
								break;
							}
						}

						if (!Duplicate)
						{
							_ItemData = _Return;
							DS_MonsterLoot _OriginalData = _ItemData.Data as DS_MonsterLoot;
							// The ID is the Name, matching the IDs built when the loot list is
							// filled.
							_ItemData.ID = (_Return.Data as DS_MonsterLoot).Name;
							_ItemData.Title = string.Format(_OriginalData.SingleQty == 0 ? "{0}" : _OriginalData.RandQty ? "{0}<pos=75%>{1}-{2}" : "{0}<pos=75%>{1}", _OriginalData.Name, _OriginalData.RandQty ? _OriginalData.MinQty : _OriginalData.SingleQty, _OriginalData.MaxQty);//set the display text
							_ItemData.Value = _OriginalData.SingleQty;
							_ListScroller.AddItem(_ItemData);
						}
						else
						{
							CS_DialogModule.DialogController.DisplayInformationBox("This is already on the list.");
						}
					}

					if (_MonsterLootEditor != null) Destroy(_MonsterLootEditor.gameObject);
				});
			}
		}

		/// <summary>
		/// This shows only the requested tab. It scrolls back to the top, where a normalized
		/// position of 1 is the top in ScrollRect. It then sizes the shared parent to the open
		/// tab's size, so the scroll area fits the visible tab and not a larger hidden one.
		/// </summary>
		private void SetActiveTab(GameObject _TabToOpen)
		{
			MainDetailsTab.SetActive(_TabToOpen == MainDetailsTab);			
			OtherDetailsTab.SetActive(_TabToOpen == OtherDetailsTab);
			ItemModsTab.SetActive(_TabToOpen == ItemModsTab);
			ActionsTab.SetActive(_TabToOpen == ActionsTab);

			MainScrollRect.verticalNormalizedPosition = 1;
			// The parent's sizeDelta is copied from the tab being opened. A parent sized to a
			// previous tab would leave empty scroll space, or would clip the tab.
			_TabToOpen.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(_TabToOpen.GetComponent<RectTransform>().sizeDelta.x, _TabToOpen.GetComponent<RectTransform>().sizeDelta.y);
		}

		/// <summary>
		/// Clear the details from the UI fields
		/// </summary>
		protected override void ClearDisplay()
		{
			NameEditor.Clear();
			// A null source ID asks for the default source display, and SourceID is reset to
			// match.
			SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
			SourceID = "";

			DescriptionEditor.Clear();
			HitPointsEditor.AssignValues("0");
			HitPointsRollEditor.Clear();
			SizeEditor.DropDownField.value = 0;
			TypeEditor.DropDownField.value = 0;
			CategoryEditor.DropDownField.value = 0;
			AlignmentEditor.DropDownField.value = 0;
			ArmourClassEditor.AssignValues("0");
			ArmourDescriptionEditor.Clear();
			CRRatingEditor.DropDownField.value = 0;
			OverrideXPEditor.AssignValues("0");
			SpeedScrollList.Clear();
			// The speed and ability lists are rebuilt after clearing, so a blank monster still
			// shows one row for every rules entry. The other lists are left empty.
			SpeedScrollList.GenerateListView(GetSpeedList(), delegate (string x, CS_ListScrollerItem y) { EditSpeed(y.ItemData); });
			ActionScriptEditor.Clear();
			AbilitiesScrollList.Clear();
			AbilitiesScrollList.GenerateListView(GetAbilityList(), delegate (string x, CS_ListScrollerItem y) { EditAbility(y.ItemData); });
			SavesScrollList.Clear();
			SkillsScrollList.Clear();
			ImmunitiesScrollList.Clear();
			ResistancesScrollList.Clear();
			VulnerabilitiesScrollList.Clear();
			ConditionImmunitiesScrollList.Clear();
			SensesScrollList.Clear();
			LanguagesScrollList.Clear();
			TraitsScrollList.Clear();
			ActionsScrollList.Clear();
			SpellsScrollList.Clear();
			ReactionsScrollList.Clear();
			EnvironmentsScrollList.Clear();
			LegendaryActionsScrollList.Clear();
			LairActionsScrollList.Clear();
			LootScrollList.Clear();

			SetActiveTab(MainDetailsTab);
		}

		/// <summary>
		/// Sets the what things work for this data type
		/// </summary>
		protected override void SetWhatIsAvailableForThisGameSet()
		{
		}

		/// <summary>
		/// Is the data valid to be saved back to the database
		/// </summary>
		protected override bool ValidateData()
		{
			if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
			{
				CS_DialogModule.DialogController.DisplayInformationBox(_Title: "Invalid Monster", _Text: "Monster Name cannot be blank.");
				return false;
			}
			else if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) && CS_GlobalData.GlobalDataInstance.MonsterListData.GetMonsterByName(NameEditor.GetDBValue()) != null)
			{
				CS_DialogModule.DialogController.DisplayInformationBox(_Title: "Invalid Monster", _Text: "Monster name already exists.  Either create a new monster or change the existing one.");
				return false;
			}
			else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && CS_GlobalData.GlobalDataInstance.MonsterListData.GetMonsterByName(NameEditor.GetDBValue()) != null && OriginalData != null && !OriginalData.Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
			{
				CS_DialogModule.DialogController.DisplayInformationBox(_Title: "Invalid Monster", _Text: "Monster name already exists.  Either create a new monster or change the existing one.");
				return false;
			}
			else
				return true;
		}

		/// <summary>
		/// Saves the data back to the database
		/// </summary>
		protected override void SaveData()
		{
			// Validation runs again here, so SaveData refuses invalid data even when called
			// directly.
			if (!ValidateData())
				return;

			DS_MonsterData _SaveData = null;

			if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
			{
				// In Edit mode the loaded object is changed in place. It already belongs to the
				// monster list, so saving the JSON is enough.
				_SaveData = OriginalData;

				if (_SaveData != null)
				{
					PopulateDataForSaving(_UpdateData: _SaveData);

					CS_GlobalData.GlobalDataInstance.MonsterListData.SaveJSON();
				}
			}
			else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
			{
				_SaveData = new DS_MonsterData();

				PopulateDataForSaving(_UpdateData: _SaveData);

				// New and duplicated monsters are added to the list before saving, so SaveJSON
				// writes them out.
				CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData.Add(_SaveData);

				CS_GlobalData.GlobalDataInstance.MonsterListData.SaveJSON();
			}

			// The list is reloaded from the saved JSON, so the in-memory monster list matches what
			// was written.
			CS_GlobalData.GlobalDataInstance.MonsterListData.LoadJSON();

			Finished?.Invoke(true, _SaveData.Name);
		}

		protected void PopulateDataForSaving(DS_MonsterData _UpdateData)
		{
			_UpdateData.Name = NameEditor.GetDBValue();
			_UpdateData.SourceID = SourceID;
			_UpdateData.Notes = DescriptionEditor.GetDBValue();
			_UpdateData.HP = HitPointsEditor.GetDBValueInt();
			_UpdateData.HPRoll = HitPointsRollEditor.GetDBValue();
			_UpdateData.Size = SizeEditor.GetStringValueByIndex(SizeEditor.DropDownField.value);
			_UpdateData.Type = TypeEditor.GetStringValueByIndex(TypeEditor.DropDownField.value);
			_UpdateData.Category = CategoryEditor.GetStringValueByIndex(CategoryEditor.DropDownField.value);
			_UpdateData.Alignment = AlignmentEditor.GetStringValueByIndex(AlignmentEditor.DropDownField.value);
			_UpdateData.AC = ArmourClassEditor.GetDBValueInt();
			_UpdateData.Armour = ArmourDescriptionEditor.GetDBValue();
			// This undoes the ×1000 scaling from the dropdown. Dividing by 1000f keeps the
			// fraction, so 125 is saved as 0.125. Integer division would save 0.
			_UpdateData.CR_Int = CRRatingEditor.GetIntValueByIndex(CRRatingEditor.DropDownField.value) / 1000f;
			_UpdateData.ORXP = OverrideXPEditor.GetDBValueInt();
			// Each collection is cleared and then rebuilt from its list rows. Anything not shown
			// in a list, for example entries dropped by an inner join, is not kept.
			_UpdateData.SpeedData.Clear();
			foreach (var _Item in SpeedScrollList.ListItemData)
				if ((_Item.ItemData.Data as DS_SpeedData).Speed != 0) _UpdateData.SpeedData.Add((DS_SpeedData)_Item.ItemData.Data);
			_UpdateData.AbilityData.Clear();
			// Every ability row is stored, including values of 0.
			foreach (var _Item in AbilitiesScrollList.ListItemData) _UpdateData.AbilityData.Add((DS_AbilitiesData)_Item.ItemData.Data);
			_UpdateData.SaveData.Clear();
			// Saves with a value of 0 are dropped from the saved data.
			foreach (var _Item in SavesScrollList.ListItemData) if ((_Item.ItemData.Data as DS_MonsterAbilitiesAndSkills).Value != 0) _UpdateData.SaveData.Add((DS_MonsterAbilitiesAndSkills)_Item.ItemData.Data);
			_UpdateData.SkillData.Clear();
			// Skills with a value of 0 are dropped from the saved data.
			foreach (var _Item in SkillsScrollList.ListItemData) if ((_Item.ItemData.Data as DS_MonsterAbilitiesAndSkills).Value != 0) _UpdateData.SkillData.Add((DS_MonsterAbilitiesAndSkills)_Item.ItemData.Data);
			_UpdateData.ImmuneData.Clear();
			foreach (var _Item in ImmunitiesScrollList.ListItemData) _UpdateData.ImmuneData.Add((DS_MonsterLinks)_Item.ItemData.Data);
			_UpdateData.ResistData.Clear();
			foreach (var _Item in ResistancesScrollList.ListItemData) _UpdateData.ResistData.Add((DS_MonsterLinks)_Item.ItemData.Data);
			_UpdateData.VulnerableData.Clear();
			foreach (var _Item in VulnerabilitiesScrollList.ListItemData) _UpdateData.VulnerableData.Add((DS_MonsterLinks)_Item.ItemData.Data);
			_UpdateData.CondImmData.Clear();
			foreach (var _Item in ConditionImmunitiesScrollList.ListItemData) _UpdateData.CondImmData.Add((DS_MonsterLinks)_Item.ItemData.Data);
			_UpdateData.SenseData.Clear();
			foreach (var _Item in SensesScrollList.ListItemData) _UpdateData.SenseData.Add((DS_MonsterLinks)_Item.ItemData.Data);
			_UpdateData.LanguageData.Clear();
			foreach (var _Item in LanguagesScrollList.ListItemData) _UpdateData.LanguageData.Add((DS_MonsterLinks)_Item.ItemData.Data);
			_UpdateData.TraitData.Clear();
			foreach (var _Item in TraitsScrollList.ListItemData) _UpdateData.TraitData.Add((DS_MonsterLinks)_Item.ItemData.Data);
			_UpdateData.ActionData.Clear();
			foreach (var _Item in ActionsScrollList.ListItemData) _UpdateData.ActionData.Add((DS_MonsterLinks)_Item.ItemData.Data);
			_UpdateData.SpellData.Clear();
			foreach (var _Item in SpellsScrollList.ListItemData) _UpdateData.SpellData.Add((DS_MonsterLinks)_Item.ItemData.Data);
			_UpdateData.ReactData.Clear();
			foreach (var _Item in ReactionsScrollList.ListItemData) _UpdateData.ReactData.Add((DS_MonsterLinks)_Item.ItemData.Data);
			_UpdateData.EnvironData.Clear();
			foreach (var _Item in EnvironmentsScrollList.ListItemData) _UpdateData.EnvironData.Add((DS_MonsterLinks)_Item.ItemData.Data);
			_UpdateData.LegendaryData.Clear();
			foreach (var _Item in LegendaryActionsScrollList.ListItemData) _UpdateData.LegendaryData.Add((DS_MonsterLinks)_Item.ItemData.Data);
			_UpdateData.LairData.Clear();
			foreach (var _Item in LairActionsScrollList.ListItemData) _UpdateData.LairData.Add((DS_MonsterLinks)_Item.ItemData.Data);
			_UpdateData.LootData.Clear();
			foreach (var _Item in LootScrollList.ListItemData) _UpdateData.LootData.Add((DS_MonsterLoot)_Item.ItemData.Data);
		}

		#endregion
	}
}
