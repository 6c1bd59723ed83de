/*
 * Keeps one scene-wide instance of a component that turns inspector-assigned prefabs into live
 * dialogs, pickers, campaign engines, spectator views, random setups and an editor. Every public
 * method follows the same path: it clones the matching prefab as a child of the singleton's
 * transform, takes the expected component from the clone's root, and passes the caller's arguments
 * and callbacks to that component's opening method. The methods are void and store nothing, so
 * results reach callers only through the UnityAction or ModalPanelDetails they pass in. The shared
 * state is the static DialogController set in Awake, so an instance must have run Awake before any
 * method is called, and that instance's prefab fields are the ones used.
 */
using SellaTro.Data;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    /// <summary>
    /// Each method reads prefabs and the parent transform through the static DialogController
    /// instead of through this. A method called on a duplicate that has not been destroyed yet
    /// still builds its dialog from the singleton's prefabs, under the singleton's transform.
    /// </summary>
    public class CS_DialogGameModule : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance whose Awake runs. Every method below dereferences it, so
        /// calling one before any Awake has run throws NullReferenceException. The null test in
        /// Awake goes through UnityEngine.Object's overloaded equality, so once the stored instance
        /// has been destroyed the field compares equal to null, and the next instance to awake
        /// takes the slot.
        /// </summary>
        public static CS_DialogGameModule DialogController;

        /// <summary>
        /// These fields are null until they are set in the inspector of the singleton's object.
        /// Each one must hold a prefab whose root carries the component type that its method
        /// fetches. If a field is unset, Instantiate fails; if the root has the wrong component,
        /// the call after GetComponent fails.
        /// </summary>
        [Header("Specific Dialogs")]
        [SerializeField] private GameObject XPChange = null;
        /// <summary>
        /// Cloned by ChangeHPDialog; its root must carry CS_HPChange.
        /// </summary>
        [SerializeField] private GameObject HPChange = null;
        /// <summary>
        /// Cloned by ChangeHitDiceDialog; its root must carry CS_HDChange, which is a different
        /// type from the CS_HitDiceDialog used by HitDiceSelectDialog.
        /// </summary>
        [SerializeField] private GameObject HitDiceChange = null;
        /// <summary>
        /// Cloned by DeathSavesDialog; its root must carry CS_DeathSaveChange.
        /// </summary>
        [SerializeField] private GameObject DeathSavesChange = null;
        /// <summary>
        /// Cloned by EquipmentChangeQtyDialog; its root must carry CS_EquipmentChange.
        /// </summary>
        [SerializeField] private GameObject EquipmentQtyChange = null;

        /// <summary>
        /// Each builder prefab is cloned by the method with the matching name. All of them are
        /// opened through OpenBuilder with a fixed placeholder string, except HitDiceSelectDialog,
        /// which is opened through OpenSelection.
        /// </summary>
        [Header("Builder Dialogs")]
        [SerializeField] private GameObject GameSetDialog = null;
        /// <summary>
        /// Cloned by CampaignBuilderDialog; its root must carry CS_CampaignDialog.
        /// </summary>
        [SerializeField] private GameObject CampaignDialog = null;
        /// <summary>
        /// Cloned by AlignmentBuilderDialog; its root must carry CS_AlignmentDialog.
        /// </summary>
        [SerializeField] private GameObject AlignmentDialog = null;
        [SerializeField] private GameObject CreatureSizeDialog = null;
        [SerializeField] private GameObject BackgroundDialog = null;
        /// <summary>
        /// Cloned by GenderBuilderDialog. It shares its result type with AlignmentDialog but has
        /// its own prefab and its own CS_GenderDialog component.
        /// </summary>
        [SerializeField] private GameObject GenderDialog = null;
        /// <summary>
        /// Cloned by HitDiceSelectionDialog; its root must carry CS_HitDiceDialog.
        /// </summary>
        [SerializeField] private GameObject HitDiceSelectDialog = null;
        [SerializeField] private GameObject DifficultyClassDialog = null;
        [SerializeField] private GameObject RaceDialog = null;
        /// <summary>
        /// Cloned by SubRaceBuilderDialog, whose OpenBuilder call takes an extra base race
        /// argument.
        /// </summary>
        [SerializeField] private GameObject SubRaceDialog = null;
        /// <summary>
        /// Cloned by SchoolBuilderDialog, whose OpenBuilder call takes an extra class filter
        /// argument.
        /// </summary>
        [SerializeField] private GameObject SchoolDialog = null;
        [SerializeField] private GameObject AbilityDialog = null;
        /// <summary>
        /// Cloned by SpellLevelBuilderDialog; its root must carry CS_SpellLevelDialog.
        /// </summary>
        [SerializeField] private GameObject SpellLevelsDialog = null;

        /// <summary>
        /// Most pickers in this group are opened with the same OpenBuilder argument order: details,
        /// placeholder text, editing flag, current selection, current list, multi-select flag, and
        /// then any extra filters. The generic picker inserts a caller-supplied list after the
        /// placeholder. The compendium picker takes only the details, the placeholder and a
        /// show-all flag.
        /// </summary>
        [Header("Multi-Select Dialogs")]
        [SerializeField] private GameObject GenericMultiSelect = null;
        [SerializeField] private GameObject ActionScriptMultiSelect = null;
        /// <summary>
        /// The plain, All and Local character prefabs each carry their own component type. They
        /// share the List&lt;CS_ConnectedPlayerData&gt; result type with PlayerMultiSelect.
        /// </summary>
        [SerializeField] private GameObject CharacterMultiSelect = null;
        [SerializeField] private GameObject CharacterAllMultiSelect = null;
        [SerializeField] private GameObject CharacterLocalMultiSelect = null;
        [SerializeField] private GameObject ClassMultiSelect = null;
        [SerializeField] private GameObject ConditionMultiSelect = null;
        /// <summary>
        /// Cloned by CompendiumSelectDialog; its root must carry CS_CompendiumSelect.
        /// </summary>
        [SerializeField] private GameObject CompendiumSelect = null;
        [SerializeField] private GameObject DrawRollMultiSelect = null;
        [SerializeField] private GameObject EnhancementMultiSelect = null;
        [SerializeField] private GameObject EquipmentMultiSelect = null;
        [SerializeField] private GameObject LanguageMultiSelect = null;
        [SerializeField] private GameObject MonsterMultiSelect = null;
        [SerializeField] private GameObject NPCMultiSelect = null;
        [SerializeField] private GameObject PlayerMultiSelect = null;
        [SerializeField] private GameObject ProficiencyMultiSelect = null;
        /// <summary>
        /// Cloned by RandomDrawRollMultiSelectDialog; note that the component fetched from it is
        /// CS_RandomDrawRollsMultiSelect, in plural form.
        /// </summary>
        [SerializeField] private GameObject RandomDrawRollMultiSelect = null;
        [SerializeField] private GameObject RandomEncounterMultiSelect = null;
        [SerializeField] private GameObject RandomLootMultiSelect = null;
        [SerializeField] private GameObject SourceMultiSelect = null;
        /// <summary>
        /// Cloned by SpellsMultiSelectDialog; its root must carry CS_SpellMultiSelect, in singular
        /// form.
        /// </summary>
        [SerializeField] private GameObject SpellsMultiSelect = null;

        [Header("Game Helper Dialogs")]
        [SerializeField] private GameObject CostDialogBox = null;

        /// <summary>
        /// Each engine prefab is opened by its method, and the campaign quick controls are then
        /// moved to the end of their parent's child list.
        /// </summary>
        [Header("Special Engines")]
        [SerializeField] private GameObject ExperienceAwardEngine = null;
        [SerializeField] private GameObject TradingAuctionEngine = null;
        [SerializeField] private GameObject EncounterEngine = null;
        [SerializeField] private GameObject DicePollingEngine = null;

        [Header("Spectator Modules")]
        [SerializeField] private GameObject SpectatorExperienceAwardModule = null;
        [SerializeField] private GameObject SpectatorTradingAuctionEngineModule = null;
        [SerializeField] private GameObject SpectatorEncounterModule = null;
        [SerializeField] private GameObject SpectatorDicePollingModule = null;

        [Header("Special Random Setups")]
        [SerializeField] private GameObject RandomEncounterSetup = null;
        [SerializeField] private GameObject RandomLootSetup = null;
        [SerializeField] private GameObject RandomDrawRollSetup = null;

        [Header("GameSet Editors")]
        [SerializeField] private GameObject DrawRollEditor = null;

        /// <summary>
        /// Runs once for each instance as it loads. The first instance claims the static slot. Any
        /// later instance destroys its whole GameObject, not just this component, so other
        /// components on that object go with it. Destroy takes effect at the end of the current
        /// frame, so until then the duplicate still exists; calls made on it in that time still
        /// route to the singleton.
        /// </summary>
        private void Awake()
        {
            if (DialogController == null)
                DialogController = this;
            else if (DialogController != this)
                Destroy(gameObject);
        }

        /// <summary>
        /// The label and the level-change callback go straight to CS_XPChange.DisplayDialog. What
        /// the dialog writes to the label, and when it invokes the callback, is decided there.
        /// </summary>
        public void ChangeXPDialog(TextMeshProUGUI _Label, UnityAction _CheckLevelChange)
        {
            //Creates a level up prompt dialog box
            GameObject PT_LevelUpDialog = Instantiate(DialogController.XPChange, DialogController.gameObject.transform);
            // GetComponent searches only the clone's root object. If the prefab holds CS_XPChange
            // on a child object instead, this returns null and the DisplayDialog call throws. The
            // same holds for every GetComponent call below.
            CS_XPChange DS_Module = PT_LevelUpDialog.GetComponent<CS_XPChange>();
            DS_Module.DisplayDialog(_Label, _CheckLevelChange);
        }

        /// <summary>
        /// Forwards the label, the stat panel and the finished callback to
        /// CS_HPChange.DisplayDialog, in that order.
        /// </summary>
        public void ChangeHPDialog(TextMeshProUGUI _Label, CS_MainStatPanel _MainStatPanel, UnityAction _Finished)
        {
            //Creates a hit point change dialog box
            GameObject PT_HPChangeDialog = Instantiate(DialogController.HPChange, DialogController.gameObject.transform);
            CS_HPChange DS_Module = PT_HPChangeDialog.GetComponent<CS_HPChange>();
            DS_Module.DisplayDialog(_Label, _MainStatPanel, _Finished);
        }

        /// <summary>
        /// Like the HP dialog, but it also passes the character's class data, so CS_HDChange
        /// receives the same label, panel and callback plus the classes record.
        /// </summary>
        public void ChangeHitDiceDialog(TextMeshProUGUI _Label, CS_MainStatPanel _MainStatPanel, UnityAction _Finished, DS_CharacterSingleJSON.DS_ClassesData _ClassesData)
        {
            //Creates a hit dice change dialog box
            GameObject PT_HitDiceChangeDialog = Instantiate(DialogController.HitDiceChange, DialogController.gameObject.transform);
            CS_HDChange DS_Module = PT_HitDiceChangeDialog.GetComponent<CS_HDChange>();
            DS_Module.DisplayDialog(_Label, _MainStatPanel, _Finished, _ClassesData);
        }

        /// <summary>
        /// The action inside _DialogDetail is typed to take two ints, which matches the two counts
        /// passed in. _Deaths is passed before _Success, and DisplayDialog receives them in that
        /// order.
        /// </summary>
        public void DeathSavesDialog(ModalPanelDetails<UnityAction<int, int>> _DialogDetail, int _Deaths, int _Success)
        {
            //Creates a death saves change dialog box
            GameObject PT_DeathSavesChangeDialog = Instantiate(DialogController.DeathSavesChange, DialogController.gameObject.transform);
            CS_DeathSaveChange DS_Module = PT_DeathSavesChangeDialog.GetComponent<CS_DeathSaveChange>();
            DS_Module.DisplayDialog(_DialogDetail, _Deaths, _Success);
        }

        /// <summary>
        /// The equipment lookup, the character's stored item, the whole storage list and the panel
        /// are all forwarded together. _Label is optional, and null is passed on unchanged.
        /// </summary>
        public void EquipmentChangeQtyDialog(UnityAction _Result, DS_EquipmentJSON.DS_EquipmentItemData _EquipmentLookup, DS_CharacterSingleJSON.DS_StorageItemData _CharacterItemLookup, List<DS_CharacterSingleJSON.DS_StorageItemData> _StorageItemDataList, BC_CharacterSheetPanel _EquipmentPanel, TextMeshProUGUI _Label = null)
        {
            //Creates a dialog box to change qty
            GameObject PT_EquipmentQtyChangeDialog = Instantiate(DialogController.EquipmentQtyChange, DialogController.gameObject.transform);
            CS_EquipmentChange DS_Module = PT_EquipmentQtyChangeDialog.GetComponent<CS_EquipmentChange>();
            DS_Module.DisplayDialog(_Result, _EquipmentLookup, _CharacterItemLookup, _StorageItemDataList, _EquipmentPanel, _Label);
        }

        /// <summary>
        /// The placeholder text is fixed here. _AllowEditing and _CurrentValue are forwarded
        /// untouched, and the action inside _DialogDetail is typed to receive a DS_GameSetData.
        /// </summary>
        public void GameSetBuilderDialog(ModalPanelDetails<UnityAction<DS_GameSetsJSON.DS_GameSetData>> _DialogDetail, bool _AllowEditing, string _CurrentValue)
        {
            //Creates a gameset select dialog box
            GameObject PT_GameSetBuilderDialog = Instantiate(DialogController.GameSetDialog, DialogController.gameObject.transform);
            CS_GameSetDialog CS_Module = PT_GameSetBuilderDialog.GetComponent<CS_GameSetDialog>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter gamesets...", _AllowEditing, _CurrentValue);
        }

        /// <summary>
        /// Same pattern as the game set picker, with a campaign placeholder and an action typed for
        /// DS_CampaignData.
        /// </summary>
        public void CampaignBuilderDialog(ModalPanelDetails<UnityAction<DS_CampaignsJSON.DS_CampaignData>> _DialogDetail, bool _AllowEditing, string _CurrentValue)
        {
            //Creates a campaign select dialog box
            GameObject PT_CampaignBuilderDialog = Instantiate(DialogController.CampaignDialog, DialogController.gameObject.transform);
            CS_CampaignDialog CS_Module = PT_CampaignBuilderDialog.GetComponent<CS_CampaignDialog>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter campaigns...", _AllowEditing, _CurrentValue);
        }

        /// <summary>
        /// The action is typed for the rules-reference record with a string lookup, the same type
        /// used by the gender picker.
        /// </summary>
        public void AlignmentBuilderDialog(ModalPanelDetails<UnityAction<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrWithStrLookupData>> _DialogDetail, bool _AllowEditing, string _CurrentValue)
        {
            //Creates an alignment select dialog box
            GameObject PT_AlignmentDialog = Instantiate(DialogController.AlignmentDialog, DialogController.gameObject.transform);
            CS_AlignmentDialog CS_Module = PT_AlignmentDialog.GetComponent<CS_AlignmentDialog>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter alignments...", _AllowEditing, _CurrentValue);
        }

        /// <summary>
        /// Creature sizes use the plain name-and-description rules-reference type, with no
        /// abbreviation field, unlike alignment and gender.
        /// </summary>
        public void CreatureSizeBuilderDialog(ModalPanelDetails<UnityAction<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescData>> _DialogDetail, bool _AllowEditing, string _CurrentValue)
        {
            //Creates a creature size select dialog box
            GameObject PT_CreatureSizeDialog = Instantiate(DialogController.CreatureSizeDialog, DialogController.gameObject.transform);
            CS_CreatureSizeDialog CS_Module = PT_CreatureSizeDialog.GetComponent<CS_CreatureSizeDialog>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter creature sizes...", _AllowEditing, _CurrentValue);
        }

        /// <summary>
        /// Same pattern as the other builders, with a background placeholder and an action typed
        /// for DS_BackgroundData.
        /// </summary>
        public void BackgroundBuilderDialog(ModalPanelDetails<UnityAction<DS_BackgroundsJSON.DS_BackgroundData>> _DialogDetail, bool _AllowEditing, string _CurrentValue)
        {
            //Creates a background select dialog box
            GameObject PT_BackgroundDialog = Instantiate(DialogController.BackgroundDialog, DialogController.gameObject.transform);
            CS_BackgroundDialog CS_Module = PT_BackgroundDialog.GetComponent<CS_BackgroundDialog>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter backgrounds...", _AllowEditing, _CurrentValue);
        }

        /// <summary>
        /// Although the result type matches AlignmentBuilderDialog, this method uses its own prefab
        /// and the CS_GenderDialog component, so the two pickers can be changed independently.
        /// </summary>
        public void GenderBuilderDialog(ModalPanelDetails<UnityAction<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrWithStrLookupData>> _DialogDetail, bool _AllowEditing, string _CurrentValue)
        {
            //Creates a gender select dialog box
            GameObject PT_GenderDialog = Instantiate(DialogController.GenderDialog, DialogController.gameObject.transform);
            CS_GenderDialog CS_Module = PT_GenderDialog.GetComponent<CS_GenderDialog>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter genders...", _AllowEditing, _CurrentValue);
        }

        /// <summary>
        /// This method has no editing flag or current value. It calls OpenSelection instead of
        /// OpenBuilder and passes an empty string as the second argument, in the position where the
        /// builder calls pass their filter text.
        /// </summary>
        public void HitDiceSelectionDialog(ModalPanelDetails<UnityAction<DS_CharacterSingleJSON.DS_ClassesData>> _DialogDetail)
        {
            //Creates a hit dice select dialog box
            GameObject PT_HitDiceSelectDialog = Instantiate(DialogController.HitDiceSelectDialog, DialogController.gameObject.transform);
            CS_HitDiceDialog CS_Module = PT_HitDiceSelectDialog.GetComponent<CS_HitDiceDialog>();
            CS_Module.OpenSelection(_DialogDetail, "");
        }

        /// <summary>
        /// The result type here ends in WithIntLookupDataWithInt. That is a different type from the
        /// ...WithIntLookupData used by SpellLevelBuilderDialog, so callers must build the matching
        /// ModalPanelDetails.
        /// </summary>
        public void DifficultyClassBuilderDialog(ModalPanelDetails<UnityAction<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrWithIntLookupDataWithInt>> _DialogDetail, bool _AllowEditing, string _CurrentValue)
        {
            //Creates a difficulty class prompt dialog box
            GameObject PT_DifficultyClassDialog = Instantiate(DialogController.DifficultyClassDialog, DialogController.gameObject.transform);
            CS_DifficultyClassDialog CS_Module = PT_DifficultyClassDialog.GetComponent<CS_DifficultyClassDialog>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter difficulty classes...", _AllowEditing, _CurrentValue);
        }

        /// <summary>
        /// Same pattern as the other builders, with a race placeholder and an action typed for
        /// DS_RaceData.
        /// </summary>
        public void RaceBuilderDialog(ModalPanelDetails<UnityAction<DS_RacesJSON.DS_RaceData>> _DialogDetail, bool _AllowEditing, string _CurrentValue)
        {
            //Creates a race select dialog box
            GameObject PT_RaceDialog = Instantiate(DialogController.RaceDialog, DialogController.gameObject.transform);
            CS_RaceDialog CS_Module = PT_RaceDialog.GetComponent<CS_RaceDialog>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter races...", _AllowEditing, _CurrentValue);
        }

        /// <summary>
        /// _BaseRace is forwarded as the last OpenBuilder argument, after the current value. It is
        /// the only builder extra besides the school picker's class filter.
        /// </summary>
        public void SubRaceBuilderDialog(ModalPanelDetails<UnityAction<DS_SubRacesJSON.DS_SubRaceData>> _DialogDetail, bool _AllowEditing, string _CurrentValue, string _BaseRace)
        {
            //Creates a sub race select dialog box
            GameObject PT_SubRaceDialog = Instantiate(DialogController.SubRaceDialog, DialogController.gameObject.transform);
            CS_SubRaceDialog CS_Module = PT_SubRaceDialog.GetComponent<CS_SubRaceDialog>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter sub races...", _AllowEditing, _CurrentValue, _BaseRace);
        }

        /// <summary>
        /// _ClassFilter is forwarded as the last argument, after the current value, and is not
        /// checked here.
        /// </summary>
        public void SchoolBuilderDialog(ModalPanelDetails<UnityAction<DS_SchoolsJSON.DS_SchoolsData>> _DialogDetail, bool _AllowEditing, string _CurrentValue, string _ClassFilter)
        {
            //Creates a school select dialog box
            GameObject PT_SchoolDialog = Instantiate(DialogController.SchoolDialog, DialogController.gameObject.transform);
            CS_SchoolDialog CS_Module = PT_SchoolDialog.GetComponent<CS_SchoolDialog>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter schools...", _AllowEditing, _CurrentValue, _ClassFilter);
        }

        /// <summary>
        /// The action is typed for the rules-reference record that also carries limits, the only
        /// builder here that uses that type.
        /// </summary>
        public void AbilityBuilderDialog(ModalPanelDetails<UnityAction<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData>> _DialogDetail, bool _AllowEditing, string _CurrentValue)
        {
            //Creates a ability select dialog box
            GameObject PT_AbilityDialog = Instantiate(DialogController.AbilityDialog, DialogController.gameObject.transform);
            CS_AbilityDialog CS_Module = PT_AbilityDialog.GetComponent<CS_AbilityDialog>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter abilities...", _AllowEditing, _CurrentValue);
        }

        /// <summary>
        /// This method reads the SpellLevelsDialog field, in plural form, and fetches
        /// CS_SpellLevelDialog, in singular form.
        /// </summary>
        public void SpellLevelBuilderDialog(ModalPanelDetails<UnityAction<DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrWithIntLookupData>> _DialogDetail, bool _AllowEditing, string _CurrentValue)
        {
            //Creates a spell level select dialog box
            GameObject PT_SpellLevelDialog = Instantiate(DialogController.SpellLevelsDialog, DialogController.gameObject.transform);
            CS_SpellLevelDialog CS_Module = PT_SpellLevelDialog.GetComponent<CS_SpellLevelDialog>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter spell levels...", _AllowEditing, _CurrentValue);
        }

        /// <summary>
        /// Unlike the typed pickers, the caller supplies the whole candidate list in _FullList, and
        /// it goes to OpenBuilder right after the placeholder. Every other parameter has a default,
        /// so a call with just the details and the list opens a single-select picker with editing
        /// off and no current selection or list.
        /// </summary>
        public void GenericMultiSelectDialog(ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> _DialogDetail, List<GenericMultiSelect> _FullList, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false)
        {
            //Creates a generic multi select dialog box
            GameObject PT_GenericMultiSelect = Instantiate(DialogController.GenericMultiSelect, DialogController.gameObject.transform);
            CS_GenericMultiSelect CS_Module = PT_GenericMultiSelect.GetComponent<CS_GenericMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter...", _FullList, _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect);
        }

        /// <summary>
        /// Picker form that leaves out the items whose ID is in _ItemsToExclude, for example the entries a list already holds.
        /// </summary>
        public void GenericMultiSelectDialog(ModalPanelDetails<UnityAction<List<GenericMultiSelect>>> Finished, List<GenericMultiSelect> _Items, bool _MultiSelect, List<string> _ItemsToExclude)
        {
            // FindAll builds a new list and leaves _Items unchanged. A null exclusion list keeps
            // every item; otherwise an item is dropped when its ID matches an entry exactly.
            // Example: items with IDs a, b and c with exclusions [b] give a and c. Editing is
            // forced off and no current selection or list is passed, so only _MultiSelect comes
            // from the caller. A null _Items throws before any dialog is created.
            GenericMultiSelectDialog(Finished, _Items.FindAll(x => _ItemsToExclude == null || !_ItemsToExclude.Contains(x.ID)), false, null, null, _MultiSelect);
        }

        /// <summary>
        /// All parameters are required here. The action script type filter is forwarded last, after
        /// the usual picker arguments.
        /// </summary>
        public void ActionScriptMultiSelectDialog(ModalPanelDetails<UnityAction<List<DS_ActionScriptsJSON.DS_ActionScriptsData>>> _DialogDetail, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect, CS_GlobalCollections.ENUM_ActionScriptType _ActionScriptFilter)
        {
            //Creates action script aware multi select dialog box
            GameObject PT_ActionScriptMultiSelect = Instantiate(DialogController.ActionScriptMultiSelect, DialogController.gameObject.transform);
            CS_ActionScriptMultiSelect CS_Module = PT_ActionScriptMultiSelect.GetComponent<CS_ActionScriptMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter action scripts...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect, _ActionScriptFilter);
        }

        /// <summary>
        /// _ShapePrefixFilter defaults to an empty string, not null. Unlike the All and Local
        /// variants, this method always uses the same placeholder and forwards the prefix and
        /// _ShapeShowOriginalForm without deriving anything from them.
        /// </summary>
        public void CharacterMultiSelectDialog(ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false, string _ShapePrefixFilter = "", bool _ShapeShowOriginalForm = false)
        {
            //Creates a character multi select dialog box
            GameObject PT_CharacterMultiSelect = Instantiate(DialogController.CharacterMultiSelect, DialogController.gameObject.transform);
            CS_CharacterMultiSelect CS_Module = PT_CharacterMultiSelect.GetComponent<CS_CharacterMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter characters...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect, _ShapePrefixFilter, _ShapeShowOriginalForm);
        }

        public void CharacterAllMultiSelectDialog(ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false, string _ShapePrefixFilter = "", bool _ShapeShowOriginalForm = false, string _BaseGameSetID = null, string _GameSetID = null)
        {
            //Creates a character multi select dialog box
            GameObject PT_CharacterAllMultiSelect = Instantiate(DialogController.CharacterAllMultiSelect, DialogController.gameObject.transform);
            CS_CharacterAllMultiSelect CS_Module = PT_CharacterAllMultiSelect.GetComponent<CS_CharacterAllMultiSelect>();
            // The shape prefix sets two things. The placeholder reads "Filter your shapes..." when
            // the prefix has any text, and "Filter your characters..." when it is null or empty.
            // The final argument is true in exactly the first case. Example: a one-letter prefix
            // gives the shapes text and true; the default empty string gives the characters text
            // and false. Both game set IDs are forwarded just before that flag.
            CS_Module.OpenBuilder(_DialogDetail, string.IsNullOrEmpty(_ShapePrefixFilter) ? "Filter your characters..." : "Filter your shapes...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect, _ShapePrefixFilter, _ShapeShowOriginalForm, _BaseGameSetID, _GameSetID, !string.IsNullOrEmpty(_ShapePrefixFilter));
        }

        public void CharacterLocalMultiSelectDialog(ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false, string _ShapePrefixFilter = "", bool _ShapeShowOriginalForm = false)
        {
            //Creates a local character multi select dialog box
            GameObject PT_CharacterLocalMultiSelect = Instantiate(DialogController.CharacterLocalMultiSelect, DialogController.gameObject.transform);
            CS_CharacterLocalMultiSelect CS_Module = PT_CharacterLocalMultiSelect.GetComponent<CS_CharacterLocalMultiSelect>();
            // Same placeholder rule and trailing flag as the All variant, but this method has no
            // game set IDs. The flag therefore follows _ShapeShowOriginalForm directly.
            CS_Module.OpenBuilder(_DialogDetail, string.IsNullOrEmpty(_ShapePrefixFilter) ? "Filter your characters..." : "Filter your shapes...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect, _ShapePrefixFilter, _ShapeShowOriginalForm, !string.IsNullOrEmpty(_ShapePrefixFilter));
        }

        /// <summary>
        /// Uses the standard picker argument order with a class placeholder, and all options
        /// default to off or null.
        /// </summary>
        public void ClassMultiSelectDialog(ModalPanelDetails<UnityAction<List<DS_ClassesJSON.DS_ClassData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false)
        {
            //Creates a class multi select dialog box
            GameObject PT_ClassMultiSelect = Instantiate(DialogController.ClassMultiSelect, DialogController.gameObject.transform);
            CS_ClassMultiSelect CS_Module = PT_ClassMultiSelect.GetComponent<CS_ClassMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter classes...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect);
        }

        /// <summary>
        /// This method takes no editing flag, selection, current list or multi-select option. Only
        /// _ShowAllDetails is forwarded, together with the placeholder.
        /// </summary>
        public void CompendiumSelectDialog(ModalPanelDetails<UnityAction<List<DS_CompendiumJSON.BC_CompendiumFlattened>>> _DialogDetail, bool _ShowAllDetails)
        {
            //Creates a compendium select dialog box
            GameObject PT_CompendiumSelect = Instantiate(DialogController.CompendiumSelect, DialogController.gameObject.transform);
            CS_CompendiumSelect CS_Module = PT_CompendiumSelect.GetComponent<CS_CompendiumSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter compendium...", _ShowAllDetails);
        }

        /// <summary>
        /// Uses the standard picker argument order with a condition placeholder, and all options
        /// default to off or null.
        /// </summary>
        public void ConditionMultiSelectDialog(ModalPanelDetails<UnityAction<List<DS_ConditionsJSON.DS_ConditionData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false)
        {
            //Creates a condition multi select dialog box
            GameObject PT_ConditionMultiSelect = Instantiate(DialogController.ConditionMultiSelect, DialogController.gameObject.transform);
            CS_ConditionMultiSelect CS_Module = PT_ConditionMultiSelect.GetComponent<CS_ConditionMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter conditions...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect);
        }

        /// <summary>
        /// Uses the standard picker argument order with a draw/roll placeholder, and all options
        /// default to off or null.
        /// </summary>
        public void DrawRollMultiSelectDialog(ModalPanelDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false)
        {
            //Creates a draw/roll multi select dialog box
            GameObject PT_DrawRollMultiSelect = Instantiate(DialogController.DrawRollMultiSelect, DialogController.gameObject.transform);
            CS_DrawRollMultiSelect CS_Module = PT_DrawRollMultiSelect.GetComponent<CS_DrawRollMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter draw/rolls...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect);
        }

        /// <summary>
        /// All ten parameters are required. After the usual picker arguments, the class, level,
        /// race and sub race filters and the enhancement type are forwarded in that order.
        /// </summary>
        public void EnhancementMultiSelectDialog(ModalPanelDetails<UnityAction<List<DS_EnhancementsJSON.DS_EnhancementsData>>> _DialogDetail, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect, string _FilterClass, int _FilterLevel, string _FilterRace, string _FilterSubRace, CS_GlobalCollections.ENUM_EnhancementType _FilterType)
        {
            //Creates an enhancement multi select dialog box
            GameObject PT_EnhancementMultiSelect = Instantiate(DialogController.EnhancementMultiSelect, DialogController.gameObject.transform);
            CS_EnhancementMultiSelect CS_Module = PT_EnhancementMultiSelect.GetComponent<CS_EnhancementMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter enhancements...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect, _FilterClass, _FilterLevel, _FilterRace, _FilterSubRace, _FilterType);
        }

        /// <summary>
        /// Uses the standard picker argument order with an equipment placeholder, and all options
        /// default to off or null.
        /// </summary>
        public void EquipmentMultiSelectDialog(ModalPanelDetails<UnityAction<List<DS_EquipmentJSON.DS_EquipmentItemData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false)
        {
            //Creates an equipment multi select dialog box
            GameObject PT_EquipmentMultiSelect = Instantiate(DialogController.EquipmentMultiSelect, DialogController.gameObject.transform);
            CS_EquipmentMultiSelect CS_Module = PT_EquipmentMultiSelect.GetComponent<CS_EquipmentMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter equipment...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect);
        }

        /// <summary>
        /// Uses the standard picker argument order with a language placeholder, and all options
        /// default to off or null.
        /// </summary>
        public void LanguageMultiSelectDialog(ModalPanelDetails<UnityAction<List<DS_LanguagesJSON.DS_LanguageData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false)
        {
            //Creates a language multi select dialog box
            GameObject PT_LanguageMultiSelect = Instantiate(DialogController.LanguageMultiSelect, DialogController.gameObject.transform);
            CS_LanguageMultiSelect CS_Module = PT_LanguageMultiSelect.GetComponent<CS_LanguageMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter languages...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect);
        }

        /// <summary>
        /// _ShowAllDetails defaults to false and is forwarded as the last argument.
        /// </summary>
        public void MonsterMultiSelectDialog(ModalPanelDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false, bool _ShowAllDetails = false)
        {
            //Creates a monster multi select dialog box
            GameObject PT_MonsterMultiSelect = Instantiate(DialogController.MonsterMultiSelect, DialogController.gameObject.transform);
            CS_MonsterMultiSelect CS_Module = PT_MonsterMultiSelect.GetComponent<CS_MonsterMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter monsters...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect, _ShowAllDetails);
        }

        public void NPCMultiSelectDialog(ModalPanelDetails<UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false, bool _ShowPlayableOnly = false)
        {
            //Creates an NPC multi select dialog box
            GameObject PT_NPCMultiSelect = Instantiate(DialogController.NPCMultiSelect, DialogController.gameObject.transform);
            CS_NPCMultiSelect CS_Module = PT_NPCMultiSelect.GetComponent<CS_NPCMultiSelect>();
            // _ShowPlayableOnly chooses the placeholder, giving "Filter Playable NPCs..." when
            // true, and is also forwarded as the last argument. This keeps the text and the flag
            // given to the picker consistent.
            CS_Module.OpenBuilder(_DialogDetail, _ShowPlayableOnly ? "Filter Playable NPCs..." : "Filter NPCs...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect, _ShowPlayableOnly);
        }

        /// <summary>
        /// _ConnectedPlayerOverride defaults to null and is forwarded as the last argument; this
        /// method does not inspect it.
        /// </summary>
        public void PlayerMultiSelectDialog(ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false, List<CS_ConnectedPlayerData> _ConnectedPlayerOverride = null)
        {
            //Creates a player multi select dialog box
            GameObject PT_PlayerMultiSelect = Instantiate(DialogController.PlayerMultiSelect, DialogController.gameObject.transform);
            CS_PlayerMultiSelect CS_Module = PT_PlayerMultiSelect.GetComponent<CS_PlayerMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter players...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect, _ConnectedPlayerOverride);
        }

        /// <summary>
        /// Uses the standard picker argument order with a proficiency placeholder, and all options
        /// default to off or null.
        /// </summary>
        public void ProficiencyMultiSelectDialog(ModalPanelDetails<UnityAction<List<DS_ProficiencyJSON.DS_ProficiencyData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false)
        {
            //Creates a proficiency multi select dialog box
            GameObject PT_ProficiencyMultiSelect = Instantiate(DialogController.ProficiencyMultiSelect, DialogController.gameObject.transform);
            CS_ProficiencyMultiSelect CS_Module = PT_ProficiencyMultiSelect.GetComponent<CS_ProficiencyMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter proficiencies...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect);
        }

        /// <summary>
        /// Uses the standard picker argument order. The component fetched is
        /// CS_RandomDrawRollsMultiSelect, and the action is typed for random roll table data.
        /// </summary>
        public void RandomDrawRollMultiSelectDialog(ModalPanelDetails<UnityAction<List<DS_RandomRollTablesJSON.DS_RandomRollTableData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false)
        {
            //Creates a random draw/roll multi select dialog box
            GameObject PT_RandomDrawRollMultiSelect = Instantiate(DialogController.RandomDrawRollMultiSelect, DialogController.gameObject.transform);
            CS_RandomDrawRollsMultiSelect CS_Module = PT_RandomDrawRollMultiSelect.GetComponent<CS_RandomDrawRollsMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter random draw/rolls...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect);
        }

        /// <summary>
        /// Uses the standard picker argument order with a random encounter placeholder and an
        /// action typed for DS_RandomEncounterData.
        /// </summary>
        public void RandomEncounterMultiSelectDialog(ModalPanelDetails<UnityAction<List<DS_RandomEncountersJSON.DS_RandomEncounterData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false)
        {
            //Creates a random encounter multi select dialog box
            GameObject PT_RandomEncounterMultiSelect = Instantiate(DialogController.RandomEncounterMultiSelect, DialogController.gameObject.transform);
            CS_RandomEncounterMultiSelect CS_Module = PT_RandomEncounterMultiSelect.GetComponent<CS_RandomEncounterMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter random encounters...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect);
        }

        /// <summary>
        /// Uses the standard picker argument order with a random loot placeholder and an action
        /// typed for DS_RandomLootData.
        /// </summary>
        public void RandomLootMultiSelectDialog(ModalPanelDetails<UnityAction<List<DS_RandomLootJSON.DS_RandomLootData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false)
        {
            //Creates a random loot multi select dialog box
            GameObject PT_RandomLootMultiSelect = Instantiate(DialogController.RandomLootMultiSelect, DialogController.gameObject.transform);
            CS_RandomLootMultiSelect CS_Module = PT_RandomLootMultiSelect.GetComponent<CS_RandomLootMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter random loot...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect);
        }

        /// <summary>
        /// The parameter named Finished takes the place that _DialogDetail has in the other pickers
        /// and is forwarded as the first argument.
        /// </summary>
        public void SourceMultiSelectDialog(ModalPanelDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> Finished, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false)
        {
            //Creates a source multi select dialog box
            GameObject PT_SourceMultiSelect = Instantiate(DialogController.SourceMultiSelect, DialogController.gameObject.transform);
            CS_SourceMultiSelect CS_Module = PT_SourceMultiSelect.GetComponent<CS_SourceMultiSelect>();
            CS_Module.OpenBuilder(Finished, "Filter sources...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect);
        }

        /// <summary>
        /// _ClassFilter defaults to null and _FilterLevel defaults to -1. Both are forwarded
        /// unchanged after the multi-select flag, without any interpretation here.
        /// </summary>
        public void SpellsMultiSelectDialog(ModalPanelDetails<UnityAction<List<DS_SpellsJSON.DS_SpellData>>> _DialogDetail, bool _AllowEditing = false, string _CurrentlySelected = null, List<string> _CurrentList = null, bool _MultiSelect = false, string _ClassFilter = null, int _FilterLevel = -1)
        {
            //Creates a spells multi select dialog box
            GameObject PT_SpellsMultiSelect = Instantiate(DialogController.SpellsMultiSelect, DialogController.gameObject.transform);
            CS_SpellMultiSelect CS_Module = PT_SpellsMultiSelect.GetComponent<CS_SpellMultiSelect>();
            CS_Module.OpenBuilder(_DialogDetail, "Filter spells...", _AllowEditing, _CurrentlySelected, _CurrentList, _MultiSelect, _ClassFilter, _FilterLevel);
        }

        /// <summary>
        /// This overload seeds the cost dialog with an existing CS_Cost object.
        /// </summary>
        public void CostEntryDialog(ModalPanelDetails<UnityAction<CS_Cost>> _DialogDetail, CS_Cost _CostInput)
        {
            //Creates a cost entry dialog box
            GameObject PT_QuickCostDialog = Instantiate(DialogController.CostDialogBox, DialogController.gameObject.transform);
            CS_QuickCostDialogBox DS_Module = PT_QuickCostDialog.GetComponent<CS_QuickCostDialogBox>();
            DS_Module.GetQuickCost(_DialogDetail, _CostInput);
        }

        /// <summary>
        /// This overload seeds the cost dialog from a string, which is passed straight to the
        /// string overload of GetQuickCost.
        /// </summary>
        public void CostEntryDialog(ModalPanelDetails<UnityAction<CS_Cost>> _DialogDetail, string _CostInput)
        {
            //Creates a cost entry dialog box
            GameObject PT_QuickCostDialog = Instantiate(DialogController.CostDialogBox, DialogController.gameObject.transform);
            CS_QuickCostDialogBox DS_Module = PT_QuickCostDialog.GetComponent<CS_QuickCostDialogBox>();
            DS_Module.GetQuickCost(_DialogDetail, _CostInput);
        }

        /// <summary>
        /// This overload seeds the cost dialog from separate parts. _CostDecimal defaults to 0 and
        /// _CostPer defaults to 1. Example: CostEntryDialog(details, type, 5) forwards type, 5, 0
        /// and 1.
        /// </summary>
        public void CostEntryDialog(ModalPanelDetails<UnityAction<CS_Cost>> _DialogDetail, string _CostType, int _CostAmount, int _CostDecimal = 0, int _CostPer = 1)
        {
            //Creates a cost entry dialog box
            GameObject PT_QuickCostDialog = Instantiate(DialogController.CostDialogBox, DialogController.gameObject.transform);
            CS_QuickCostDialogBox DS_Module = PT_QuickCostDialog.GetComponent<CS_QuickCostDialogBox>();
            DS_Module.GetQuickCost(_DialogDetail, _CostType, _CostAmount, _CostDecimal, _CostPer);
        }

        /// <summary>
        /// Like all the engines, spectator modules, setups and the editor, this method takes a
        /// plain ModalPanelDetails with no typed result action. The XP values, milestone string and
        /// campaign element are forwarded in the order given.
        /// </summary>
        public void OpenXPAwardEngine(ModalPanelDetails _DialogDetail, uint _ElementID, int _XPValue, int _XPValueLeft, string _MilestoneLevelUp, DS_CampaignElementsJSON.DS_CampaignElementData _CampaignElementData)
        {
            // The engine clone becomes the last child of the singleton's transform, which places
            // it after every dialog opened earlier under that parent.
            GameObject PT_ExperienceAwardEngine = Instantiate(DialogController.ExperienceAwardEngine, DialogController.gameObject.transform);
            CS_ExperienceAwardEngine CS_Module = PT_ExperienceAwardEngine.GetComponent<CS_ExperienceAwardEngine>();
            CS_Module.OpenXPAwardEngine(_DialogDetail, _ElementID, _XPValue, _XPValueLeft, _MilestoneLevelUp, _CampaignElementData);

            // When the quick controls exist, they are moved to the end of their own parent's child
            // list, which in UGUI draws them after their siblings. This step follows Instantiate
            // so that, if the quick controls share this transform as their parent, the new engine
            // does not end up after them.
            if (CS_CampaignQuickControls.CampaignQuickControlsInstance != null)
                CS_CampaignQuickControls.CampaignQuickControlsInstance.transform.SetAsLastSibling();
        }

        /// <summary>
        /// This method uses the TradingAuctionEngine prefab and OpenTradingAuctionEngine, and
        /// passes the element, its loot data and the connected player list.
        /// </summary>
        public void OpenLootDistributionEngine(ModalPanelDetails _DialogDetail, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData, DS_CampaignLootJSON.DS_CampaignLootData _CampaignLootData, List<CS_ConnectedPlayerData> _ConnectedPlayerList)
        {
            // Appended last under the singleton's transform, before the quick controls are moved
            // to the end.
            GameObject PT_TradingAuctionEngine = Instantiate(DialogController.TradingAuctionEngine, DialogController.gameObject.transform);
            CS_TradingAndAuctionEngine CS_Module = PT_TradingAuctionEngine.GetComponent<CS_TradingAndAuctionEngine>();
            CS_Module.OpenTradingAuctionEngine(_DialogDetail, _ElementData, _CampaignLootData, _ConnectedPlayerList);

            // Same reordering as after the XP engine, so the quick controls end up after the new
            // trading clone when they share its parent.
            if (CS_CampaignQuickControls.CampaignQuickControlsInstance != null)
                CS_CampaignQuickControls.CampaignQuickControlsInstance.transform.SetAsLastSibling();
        }

        /// <summary>
        /// The initiative recalculation flag and the player element are forwarded after the
        /// encounter data. This method does not act on either value.
        /// </summary>
        public void OpenEncounterEngine(ModalPanelDetails _DialogDetail, uint _ElementID, DS_CampaignEncountersJSON.DS_CampaignEncounterData _CampaignEncounterData, bool _ReCalcPlayerInitiative, BC_CampaignPlayerElement _CampaignPlayerElement)
        {
            GameObject PT_EncounterEngine = Instantiate(DialogController.EncounterEngine, DialogController.gameObject.transform);
            CS_EncounterEngine CS_Module = PT_EncounterEngine.GetComponent<CS_EncounterEngine>();
            // All of the encounter inputs go to OpenEncounterEngine in one call, before the quick
            // controls are reordered.
            CS_Module.OpenEncounterEngine(_DialogDetail, _ElementID, _CampaignEncounterData, _ReCalcPlayerInitiative, _CampaignPlayerElement);

            // Same reordering as after the other engines, so the quick controls end up after the
            // new encounter clone when they share its parent.
            if (CS_CampaignQuickControls.CampaignQuickControlsInstance != null)
                CS_CampaignQuickControls.CampaignQuickControlsInstance.transform.SetAsLastSibling();
        }

        /// <summary>
        /// _DCHeaders and _DCValues arrive as separate arrays. This method does not check that
        /// their lengths match before forwarding them.
        /// </summary>
        public void OpenDicePollingEngine(ModalPanelDetails _DialogDetail, uint _ElementID, string[] _DCHeaders, int[] _DCValues, DS_CampaignElementsJSON.DS_CampaignElementData _CampaignElementData)
        {
            GameObject PT_DicePollingEngine = Instantiate(DialogController.DicePollingEngine, DialogController.gameObject.transform);
            CS_DicePollingEngine CS_Module = PT_DicePollingEngine.GetComponent<CS_DicePollingEngine>();
            CS_Module.OpenDicePollingEngine(_DialogDetail, _ElementID, _DCHeaders, _DCValues, _CampaignElementData);

            // Same reordering as after the other engines, so the quick controls end up after the
            // new dice polling clone when they share its parent.
            if (CS_CampaignQuickControls.CampaignQuickControlsInstance != null)
                CS_CampaignQuickControls.CampaignQuickControlsInstance.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Makes the same call as OpenXPAwardEngine but on the spectator prefab, using the same
        /// CS_ExperienceAwardEngine component. The quick controls are not moved afterwards.
        /// </summary>
        public void OpenSpectatorXPAwardModule(ModalPanelDetails _DialogDetail, uint _ElementID, int _XPValue, int _XPValueLeft, string _MilestoneLevelUp, DS_CampaignElementsJSON.DS_CampaignElementData _CampaignElementData)
        {
            GameObject PT_ExperienceAwardEngine = Instantiate(DialogController.SpectatorExperienceAwardModule, DialogController.gameObject.transform);
            CS_ExperienceAwardEngine CS_Module = PT_ExperienceAwardEngine.GetComponent<CS_ExperienceAwardEngine>();
            CS_Module.OpenXPAwardEngine(_DialogDetail, _ElementID, _XPValue, _XPValueLeft, _MilestoneLevelUp, _CampaignElementData);
        }

        /// <summary>
        /// Spectator counterpart of OpenLootDistributionEngine. It uses the same component and
        /// arguments with the spectator prefab and does not reorder the quick controls.
        /// </summary>
        public void OpenSpectatorLootDistributionModule(ModalPanelDetails _DialogDetail, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData, DS_CampaignLootJSON.DS_CampaignLootData _CampaignLootData, List<CS_ConnectedPlayerData> _ConnectedPlayerList)
        {
            GameObject PT_TradingAuctionEngine = Instantiate(DialogController.SpectatorTradingAuctionEngineModule, DialogController.gameObject.transform);
            CS_TradingAndAuctionEngine CS_Module = PT_TradingAuctionEngine.GetComponent<CS_TradingAndAuctionEngine>();
            CS_Module.OpenTradingAuctionEngine(_DialogDetail, _ElementData, _CampaignLootData, _ConnectedPlayerList);
        }

        /// <summary>
        /// Spectator counterpart of OpenEncounterEngine. It forwards the same five arguments and
        /// does not reorder the quick controls.
        /// </summary>
        public void OpenSpectatorEncounterModule(ModalPanelDetails _DialogDetail, uint _ElementID, DS_CampaignEncountersJSON.DS_CampaignEncounterData _CampaignEncounterData, bool _ReCalcPlayerInitiative, BC_CampaignPlayerElement _CampaignPlayerElement)
        {
            GameObject PT_EncounterEngine = Instantiate(DialogController.SpectatorEncounterModule, DialogController.gameObject.transform);
            CS_EncounterEngine CS_Module = PT_EncounterEngine.GetComponent<CS_EncounterEngine>();
            CS_Module.OpenEncounterEngine(_DialogDetail, _ElementID, _CampaignEncounterData, _ReCalcPlayerInitiative, _CampaignPlayerElement);
        }

        /// <summary>
        /// Spectator counterpart of OpenDicePollingEngine. The two DC arrays are again forwarded
        /// unchecked, and the quick controls are not reordered.
        /// </summary>
        public void OpenSpectatorDicePollingModule(ModalPanelDetails _DialogDetail, uint _ElementID, string[] _DCHeaders, int[] _DCValues, DS_CampaignElementsJSON.DS_CampaignElementData _CampaignElementData)
        {
            GameObject PT_DicePollingEngine = Instantiate(DialogController.SpectatorDicePollingModule, DialogController.gameObject.transform);
            CS_DicePollingEngine CS_Module = PT_DicePollingEngine.GetComponent<CS_DicePollingEngine>();
            CS_Module.OpenDicePollingEngine(_DialogDetail, _ElementID, _DCHeaders, _DCValues, _CampaignElementData);
        }

        /// <summary>
        /// Takes only the details and calls OpenRandomEncounterSetup on the clone's
        /// CS_RandomEncounterSetup.
        /// </summary>
        public void OpenRandomEncounterSetup(ModalPanelDetails _DialogDetail)
        {
            //Opens random encounter setup
            GameObject PT_RandomEncounterSetup = Instantiate(DialogController.RandomEncounterSetup, DialogController.gameObject.transform);
            CS_RandomEncounterSetup CS_Module = PT_RandomEncounterSetup.GetComponent<CS_RandomEncounterSetup>();
            CS_Module.OpenRandomEncounterSetup(_DialogDetail);
        }

        /// <summary>
        /// Takes only the details and calls OpenRandomLootSetup on the clone's CS_RandomLootSetup.
        /// </summary>
        public void OpenRandomLootSetup(ModalPanelDetails _DialogDetail)
        {
            //Opens random loot setup
            GameObject PT_RandomLootSetup = Instantiate(DialogController.RandomLootSetup, DialogController.gameObject.transform);
            CS_RandomLootSetup CS_Module = PT_RandomLootSetup.GetComponent<CS_RandomLootSetup>();
            CS_Module.OpenRandomLootSetup(_DialogDetail);
        }

        /// <summary>
        /// Takes only the details. The component is CS_RandomDrawRollSetup, and its method is
        /// OpenRandomDrawRollsSetup, in plural form.
        /// </summary>
        public void OpenRandomDrawRollsSetup(ModalPanelDetails _DialogDetail)
        {
            //Opens random draw/rolls setup
            GameObject PT_RandomDrawRollSetup = Instantiate(DialogController.RandomDrawRollSetup, DialogController.gameObject.transform);
            CS_RandomDrawRollSetup CS_Module = PT_RandomDrawRollSetup.GetComponent<CS_RandomDrawRollSetup>();
            CS_Module.OpenRandomDrawRollsSetup(_DialogDetail);
        }

        /// <summary>
        /// Takes only the details and calls OpenDrawRollEditor on the clone's CS_DrawRollEditor.
        /// Like every method here, it returns nothing.
        /// </summary>
        public void OpenDrawRollEditor(ModalPanelDetails _DialogDetail)
        {
            //Opens draw/roll editor
            GameObject PT_DrawRollEditor = Instantiate(DialogController.DrawRollEditor, DialogController.gameObject.transform);
            CS_DrawRollEditor CS_Module = PT_DrawRollEditor.GetComponent<CS_DrawRollEditor>();
            CS_Module.OpenDrawRollEditor(_DialogDetail);
        }
    }
}
