/*
 * Builds and refreshes the character sheet screen for the character or NPC held in
 * CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, and applies a few edits to that data.
 * Awake publishes the component in the global cache so other parts can call it. Most loaders are
 * coroutines: they read the active character and the rules reference data, instantiate prefab
 * panels under a scroll parent, and yield between steps. Loaders with a _DestroyExisting flag
 * clear their parent first, so rerunning them refreshes a tab. LoadAttacksAndEquipment, LoadSpells
 * and LoadEnhancements record the chosen storage, magic list or enhancement list in GameStatesJSON
 * or in CurrentMagicData, and AddSpell and AddEnhancement later read that state. The Add methods
 * change the character, save both character lists as JSON, and in some cases restart a controller
 * view so the sheet redraws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.ImageUtils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro {
    using static CS_GlobalCollections;

    #region ==================== CLASS ==========================================================

    public class CS_CharacterSheetFunctions : MonoBehaviour {

        #region ==================== VARIABLES ==================================================

        //  SERIALIZED
        //      CUSTOMISATION
        [Header("Customisation")]
        public TextMeshProUGUI AbilityStatsOtherStatsHeader = null;
        /// <summary>
        /// LoadAbilityStats indexes this list from 0 to 11, so it must hold at least twelve panels.
        /// Slot i shows AbilityData[i] of the active character, or is hidden when that entry is
        /// missing or unknown to the rules.
        /// </summary>
        public List<CS_AbilityPanel> AbilityStats = null;

        [Space]
        public TextMeshProUGUI SkillsHeader = null;

        [Space]
        public TextMeshProUGUI CombatStatsTrackerStatsHeader = null;
        public TextMeshProUGUI AttacksHeader = null;
        /// <summary>
        /// LoadCombatStats writes labels into indices 0 to 5 from CombatStatData entries 1 to 6, so
        /// this list needs at least six panels in that fixed order.
        /// </summary>
        public List<CS_GeneralStatPanel> CombatStats = null;

        /// <summary>
        /// The tracker list below also needs six panels. LoadCombatStats fills one per custom
        /// tracker, in the tracker list's order, and deactivates the panels it does not use.
        /// </summary>
        [Space]
        public List<CS_GeneralStatPanel> TrackerStats = null;

        //      PREFABS
        [Space]
        [SerializeField] private GameObject PanelSpacerPrefab = null;
        /// <summary>
        /// Its root must carry a TextMeshProUGUI, because _LoadEnhancementSection writes the
        /// section title through GetComponent on the new instance. The spacer prefab above is
        /// placed between equipment type groups, before each spell level after cantrips, and after
        /// every feature or trait panel.
        /// </summary>
        [SerializeField] private GameObject GenericSubHeaderPrefab = null;

        //      MAIN DETAIL PANELS
        [Header("Main Details")]
        [SerializeField] public CS_CharacterSheetPortrait CharacterSheetPortrait = null;

        //      HIT POINT & CONDITION PANELS
        [Header("Hit Point & Condition Panels")]
        [SerializeField] public CS_MainStatPanel MainStatPanel = null;

        //  CHARACTER SHEET DROPDOWN
        //      SKILL PANELS
        [Header("Skill Panels")]
        [SerializeField] private GameObject SkillPrefab          = null;
        /// <summary>
        /// Every child of this parent is destroyed when LoadSkills runs with _DestroyExisting, so
        /// only skill panels should live under it.
        /// </summary>
        [SerializeField] private GameObject SkillScrollParent    = null;

        //      COMBAT PANELS
        [Header("Combat Panels")]
        [SerializeField] private CS_GeneralStatPanel ArmourClassPanel = null;
        /// <summary>
        /// LoadCombatStats sets value and help text on these combat panels.
        /// RefreshStackFromNetworkUpdate also rewrites the armour class and inspiration values when
        /// a matching stack change arrives.
        /// </summary>
        [SerializeField] private CS_GeneralStatPanel InitativePanel = null;
        [SerializeField] private CS_GeneralStatPanel SpeedPanel = null;
        [SerializeField] private CS_GeneralStatPanel PassivePerceptionPanel = null;
        [SerializeField] private CS_GeneralStatPanel ProficiencyBonusPanel = null;
        [SerializeField] private CS_GeneralStatPanel InspirationPanel = null;

        //      ATTACK PANELS
        [Header("Attack Panels")]
        [SerializeField] private GameObject AttackPrefab          = null;
        /// <summary>
        /// AttackPrefab is the one header row per item. AttackSecondaryPrefab is one row per
        /// displayed action. AttackAmmoPrefab is a text row reused for cursed notices, global
        /// charges, ammunition stacks and potion or thrown quantities.
        /// </summary>
        [SerializeField] private GameObject AttackSecondaryPrefab = null;
        [SerializeField] private GameObject AttackAmmoPrefab      = null;
        [SerializeField] private GameObject AttackScrollParent    = null;

        //      CHARCTER DETAILS PANELS
        [Header("Character Details Panels")]
        [SerializeField] private GameObject CharacterDetailsPrefab       = null;
        /// <summary>
        /// The details prefab needs a CS_CharacterDetailsPanel and a VerticalLayoutGroup on its
        /// root; _CreateCharacterDetailEntry fetches both with GetComponent.
        /// </summary>
        [SerializeField] private GameObject CharacterDetailsScrollParent = null;

        //      MAGIC STAT PANELS
        [Header("Magic Stat Panels")]
        [SerializeField] private CS_GeneralStatPanel MagicAbility          = null;
        [SerializeField] private CS_GeneralStatPanel MagicSaveDC           = null;
        /// <summary>
        /// Besides its text, LoadSpells stores the raw attack bonus integer in this panel's
        /// SpecialValue.
        /// </summary>
        [SerializeField] private CS_GeneralStatPanel MagicAttackBonus = null;

        //      SPELL PANELS
        [Header("Spell Panels")]
        [SerializeField] private GameObject SpellHeaderPrefab       = null;
        [SerializeField] private GameObject SpellItemPrefab         = null;
        /// <summary>
        /// All spell headers, spacers and spell rows for the open magic list are created as
        /// siblings under this parent, in level order.
        /// </summary>
        [SerializeField] private GameObject SpellItemScrollParent   = null;

        //      CARRYING STAT PANELS
        [Header("Carrying Stat Panels")]
        [SerializeField] private CS_GeneralStatPanel CurrentLoad         = null;
        /// <summary>
        /// CurrentLoad's StatValue text object is handed to every equipment panel.
        /// LoadAttacksAndEquipment writes the final load total into it, and MaximumLoad shows the
        /// storage's limit.
        /// </summary>
        [SerializeField] private CS_GeneralStatPanel MaximumLoad         = null;

        //      EQUIPMENT PANELS
        [Header("Equipment Panels")]
        [SerializeField] private GameObject EquipmentHeaderPrefab     = null;
        [SerializeField] private GameObject EquipmentItemPrefab       = null;
        /// <summary>
        /// Group headers, spacers and item rows share this parent. ShowHideEquipmentTab searches
        /// it, including inactive children, to fold one item type.
        /// </summary>
        [SerializeField] private GameObject EquipmentItemScrollParent = null;

        //      FEATURE AND TRAIT PANELS
        [Header("Feature and Trait Panels")]
        [SerializeField] private GameObject ClassFeaturePrefab        = null;
        [SerializeField] private GameObject RaceTraitPrefab           = null;
        [SerializeField] private GameObject SubRaceTraitPrefab        = null;
        /// <summary>
        /// Each trait prefab must carry the matching panel component: CS_RaceTraitPanel,
        /// CS_SubRaceTraitPanel or CS_ClassFeaturePanel. _LoadEnhancementSection picks the
        /// component by section type 0, 1 or 2.
        /// </summary>
        [SerializeField] private GameObject TraitFeatureScrollParent  = null;

        //      QUEST PANELS
        [Header("Quest Panels")]
        [SerializeField] private GameObject QuestPrefab       = null;
        [SerializeField] private GameObject QuestScrollParent = null;

        //      NOTE PANELS
        [Header("Note Panels")]
        [SerializeField] private GameObject NotePrefab       = null;
        [SerializeField] private GameObject NoteScrollParent = null;

        //      SPECTATOR GFX
        [Header("Hit Display")]
        public CS_SpectatorHitDisplay HitDisplay = null;

        //      VIEWERS
        [Header("Viewers")]
        public GameObject NoteViewer  = null;
        public GameObject QuestViewer = null;

        //  PRIVATE
        //      EQUIPMENT
        private float CurrentTotalLoad = 0.0f;
        /// <summary>
        /// The game-set entry for the storage item being laid out. LoadAttacksAndEquipment
        /// overwrites it for each item and reads it throughout that item's action rows.
        /// </summary>
        private SellaTro.Data.DS_EquipmentJSON.DS_EquipmentItemData CurrentEquipmentLookup = null;
        /// <summary>
        /// Reset to null before each action. It holds the game-set entry of a storage item while
        /// that item is checked as ammunition for a weapon action.
        /// </summary>
        private SellaTro.Data.DS_EquipmentJSON.DS_EquipmentItemData CurrentAmmoLookup = null;

        //      MAGIC AND SPELL
        private SellaTro.Data.DS_CharacterSingleJSON.DS_MagicData CurrentMagicData = null;
        #endregion ==============================================================================

        #region ==================== AWAKE AND DESTROY===========================================

        /// <summary>
        /// Publishes this instance in the global cache, where
        /// CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions is read from elsewhere.
        /// </summary>
        private void Awake() {
            CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions = this;
        }

        /// <summary>
        /// Clears the cache slot on teardown, so nothing goes on reaching a destroyed component
        /// through it.
        /// </summary>
        private void OnDestroy() {
            CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions = null;
        }

        #endregion ==============================================================================

        #region ==================== LOADER HELPERS =============================================

        /// <summary>
        /// Resolves a portrait sprite in a fixed order. It tries a PNG on disk, then a sprite with
        /// the same base name in the asset bundle for the sheet mode, then a default
        /// "newcharactericon" from the game set bundle or the templates folder. It then fills the
        /// portrait header and runs the level check.
        /// </summary>
        internal IEnumerator LoadPortrait() {
            CS_DebugModule.Debug("Load Character Portrait", false, false);

            Sprite _PortraitSprite = null;

            //  LOAD THE INITIAL IMAGE
            string _ImageFileName = "";
            // Character mode reads from the game set bundle and loads it first if its entry has no
            // bundle yet. Every other mode loads the campaign bundle instead, which is why the
            // monster branch below loads the game set bundle itself.
            if(CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.Character) {
                if(!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) &&
                   CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle)) {
                    if(CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle == null) {
                        yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle);
                    }
                }

                // The format constant plus CharacterID plus ".png" gives the path, and
                // string.Format fills in the game set ID. Then "char_" becomes "img_" ignoring
                // case. For example, CharacterID "char_Bob" ends in "img_Bob.png".
                _ImageFileName = CS_GlobalConst.__JSON_GAMESET_CHARACTERS__ + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID + ".png";
                _ImageFileName = string.Format(_ImageFileName, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
                _ImageFileName = _ImageFileName.ReplaceIgnoreCase("char_", "img_");
            }
            else {
                if(!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) &&
                   CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle)) {
                    if(CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle == null) {
                        yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle);
                    }
                }

                // NPC portraits sit under the campaign path, which takes both the game set ID and
                // the campaign ID as format arguments. The "npc_" prefix is swapped to "img_" in
                // the same way.
                _ImageFileName = CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__ + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID + ".png";
                _ImageFileName = string.Format(_ImageFileName, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
                _ImageFileName = _ImageFileName.ReplaceIgnoreCase("npc_", "img_");
            }

            AssetBundleRequest _BundleRequest = null;

            // A file on disk always takes priority over any bundle asset, so a user-supplied image
            // overrides the packaged one.
            if(CS_UtilitiesFileIO.FileExists(_ImageFileName)) {
                _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(_ImageFileName).ConvertToSprite();
            }
            //  OTHERWISE TRY TO LOAD THE IMAGE FROM THE GAME SET OR CAMPAIGN ASSET BUNDLE
            else if((CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.Character || CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.CampaignPlayerCharacter) && !string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle)) {
                // The asset name is the file name without its extension, so a path ending
                // "img_Bob.png" asks the bundle for "img_Bob".
                _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_ImageFileName));
                yield return _BundleRequest;

                // Only a Sprite result is kept. If the asset is missing or of another type, the
                // sprite stays null and the default image block below takes over.
                if(_BundleRequest != null && _BundleRequest.asset is Sprite) _PortraitSprite = _BundleRequest.asset as Sprite;
            }
            else if((CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.Monster || CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.CampaignPlayerMonster) && !string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle)) {
                // Monster modes reach here without the game set bundle having been loaded earlier,
                // so it is loaded on demand when its dictionary entry exists but holds no bundle.
                if(CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle == null)
                    yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle);
                _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_ImageFileName));
                yield return _BundleRequest;

                if(_BundleRequest != null && _BundleRequest.asset is Sprite) _PortraitSprite = _BundleRequest.asset as Sprite;
            }
            else if((CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.NPC || CS_GlobalControllers.CharacterSheetMode == ENUM_CharacterSheetMode.CampaignPlayerNPC) && !string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle)) {
                // NPC modes read the campaign bundle, which the opening block already loaded for
                // non-Character modes. This branch also requires the bundle key to exist before
                // indexing it.
                _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_ImageFileName));
                yield return _BundleRequest;

                if(_BundleRequest != null && _BundleRequest.asset is Sprite) _PortraitSprite = _BundleRequest.asset as Sprite;
            }


            //  DEFAULT IMAGE IF NOTHING WAS FOUND
            if(_PortraitSprite == null) {
                // The default icon comes from the game set bundle when that bundle is registered.
                // Otherwise it is read from the game set's templates folder on disk.
                if(!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle)) {
                    // In Character mode the game set bundle was already loaded at the top. Other
                    // modes may not have loaded it, so it is loaded here before LoadAssetAsync.
                    if(CS_GlobalControllers.CharacterSheetMode != ENUM_CharacterSheetMode.Character) {
                        if(!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) &&
                           CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle)) {
                            if(CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle == null) {
                                yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle);
                            }
                        }
                    }

                    _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>("newcharactericon");
                    yield return _BundleRequest;

                    if(_BundleRequest != null && _BundleRequest.asset is Sprite) _PortraitSprite = _BundleRequest.asset as Sprite;
                }
                else {
                    // If the template PNG is not on disk yet, CopyFromBundleToTemplates runs to
                    // completion first, so the file exists before LoadImageFromFile reads it.
                    if(CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcharactericon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)) == false) {
                        yield return CS_GlobalData.GlobalDataInstance.GameSetsData.CopyFromBundleToTemplates(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID, "newcharactericon", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, ".png");
                        _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcharactericon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
                    }
                    else {
                        _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcharactericon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
                    }
                }
            }

            //  SET CHARACTER PORTRAIT DETAILS
            void _CheckLevelChange() {
                // Callback handed to the portrait panel. It reads ActiveCharacterNPCSingle when
                // invoked, not when created, so it checks whichever character is active at that
                // moment.
                CalculateLevelChange(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle);
            }

            //      SET PORTRAIT
            if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PlayingCharacterType != ENUM_PlayingCharacterType.Character) {
                // Transformed sheets show a transformation subtitle instead of race and class. For
                // example, Polymorph gives "Polymorph Transformation". Any other non-Character
                // type leaves the subtitle empty.
                string _ShapePolyText = "";

                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PlayingCharacterType == ENUM_PlayingCharacterType.Polymorph) _ShapePolyText = "Polymorph Transformation";
                else if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PlayingCharacterType == ENUM_PlayingCharacterType.KnownShape) _ShapePolyText = "Shape Transformation";
                else if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PlayingCharacterType == ENUM_PlayingCharacterType.AnimalShape) _ShapePolyText = "Animal Transformation";

                CharacterSheetPortrait.PopulateCharacterPortrait(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName, _ShapePolyText, "<color=#FF5A00FF>XP: " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience + "</color>", _PortraitSprite, _CheckLevelChange);
            }
            else if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count > 1) {
                // With two or more classes, the subtitle becomes the sub-race followed by "
                // Multi-Class" rather than listing each class.
                CharacterSheetPortrait.PopulateCharacterPortrait(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubRace + " Multi-Class", "<color=#FF5A00FF>XP: " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience + "</color>", _PortraitSprite, _CheckLevelChange);
            }
            else {
                // Single-class subtitle is sub-race, class name and level. For example, "Hill
                // Dwarf", "Cleric" and level 3 give "Hill Dwarf Cleric L3". This branch reads
                // ClassStats[0], so a Character sheet is expected to hold at least one class.
                CharacterSheetPortrait.PopulateCharacterPortrait(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubRace + " " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[0].Name + " L" + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[0].Level, "<color=#FF5A00FF>XP: " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience + "</color>", _PortraitSprite, _CheckLevelChange);
            }

            // Runs the level check once straight away, so the level button matches the current XP
            // without waiting for the portrait callback.
            CalculateLevelChange(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle);

            yield return null;
        }


        /// <summary>
        /// Refreshes hit points, death saves, portrait status and condition panels from the active
        /// character. RefreshStackFromNetworkUpdate also starts it for hit point and hit dice
        /// changes.
        /// </summary>
        internal IEnumerator LoadHitConditionPanel() {
            MainStatPanel.HitPointsAndMax.text = CS_CharacterSheetModule.GetHDDisplayFormat(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, true);
            MainStatPanel.DisplayDeathSaves();

            // The portrait reference on the main stat panel is optional; without it the status
            // step is skipped.
            if(MainStatPanel.CharacterSheetPortrait != null) MainStatPanel.CharacterSheetPortrait.SetPortraitStatus();

            MainStatPanel.UpdateConditionDisplayPanels();

            yield return null;
        }


        /// <summary>
        /// Fills the twelve fixed ability slots from the active character's AbilityData, adding any
        /// stacked adjustment to each score. It yields once per slot, so the panel fills over
        /// several frames.
        /// </summary>
        internal IEnumerator LoadAbilityStats() {
            // The header text comes from TitlesAndHeaders[0] of the rules reference.
            AbilityStatsOtherStatsHeader.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[0];

            int _AdditionalValue = 0;

            // The loop is fixed at twelve. Slots beyond the character's ability count are hidden,
            // and abilities after the twelfth are not shown.
            for(int _Index = 0; _Index < 12; _Index++) {
                if(_Index < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData.Count) {
                    // Abilities are matched to the rules by abbreviation. An abbreviation the
                    // rules do not know hides its slot rather than showing raw data.
                    DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData _AbilityStatsData = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData[_Index].Abbr);
                    if(_AbilityStatsData != null) {
                        // Stack adjustment of type Ability for this ability's lookup key, with 0
                        // passed as the final argument. It is added to the stored score everywhere
                        // below.
                        _AdditionalValue = CS_StackingModule.GetStackValue(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.Ability, _AbilityStatsData.Lookup, 0);

                        AbilityStats[_Index].AbilityStatsData = _AbilityStatsData;
                        AbilityStats[_Index].CharacterData = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle;
                        AbilityStats[_Index].AbilityText.text = _AbilityStatsData.Name;

                        // The colour shows the sign of the adjustment. For example, a base 14 with
                        // +2 shows green 16, with -1 shows red 13, and with 0 shows plain 14.
                        if(_AdditionalValue > 0) AbilityStats[_Index].AbilityValue.text = "<color=green>" + (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData[_Index].Value + _AdditionalValue) + "</color>";
                        else if(_AdditionalValue < 0) AbilityStats[_Index].AbilityValue.text = "<color=red>" + (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData[_Index].Value + _AdditionalValue) + "</color>";
                        else AbilityStats[_Index].AbilityValue.text = (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData[_Index].Value + _AdditionalValue).ToString();

                        AbilityStats[_Index].AbilityHelp = _AbilityStatsData.Description;
                        // The modifier and save are both computed from the adjusted score, so
                        // buffs and penalties flow into them as well as into the displayed value.
                        AbilityStats[_Index].AbilityModifier.text = "<size=8>Mod</size>\n" + CS_CoreRulesModule.GetAbilityModifierDisplay((CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData[_Index].Value + _AdditionalValue));
                        AbilityStats[_Index].IsProficient = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData[_Index].IsProficient;
                        // The slot index equals the index into AbilityData, because slots and
                        // abilities are paired one to one.
                        AbilityStats[_Index].AbilityIndex = _Index;
                        AbilityStats[_Index].AbilitySave.text = "<size=8>Save</size>\n" + CS_CoreRulesModule.GetAbilitySaveDisplay((CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData[_Index].Value + _AdditionalValue), CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus, AbilityStats[_Index].IsProficient);

                        AbilityStats[_Index].gameObject.SetActive(true);
                    }
                    else AbilityStats[_Index].gameObject.SetActive(false);
                }
                else {
                    AbilityStats[_Index].gameObject.SetActive(false);
                }

                // Yielding after each slot spreads panel updates across frames instead of doing
                // all twelve at once.
                yield return null;
            }

            yield return null;
        }


        /// <summary>
        /// Fills the combat labels, up to six custom trackers, and the armour class, initiative,
        /// speed, passive perception, proficiency and inspiration values. Labels and help text are
        /// read by fixed index from CombatStatData.
        /// </summary>
        internal IEnumerator LoadCombatStats() {
            CombatStatsTrackerStatsHeader.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[3];
            AttacksHeader.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[5];

            //  POPULATE STATS
            CombatStats[0].StatText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CombatStatData[1].Name;
            // The six labels use CombatStatData entries 1 to 6 in order. The help texts below
            // reuse the same indices: 1 for armour class, 2 for initiative, 4 for passive
            // perception, 5 for proficiency and 6 for inspiration.
            CombatStats[1].StatText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CombatStatData[2].Name;
            CombatStats[2].StatText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CombatStatData[3].Name;
            CombatStats[3].StatText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CombatStatData[4].Name;
            CombatStats[4].StatText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CombatStatData[5].Name;
            CombatStats[5].StatText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CombatStatData[6].Name;

            //      CUSTOM TRACKERS
            for(int _Index = 0; _Index < 6; _Index++) {
                // Only the first six trackers are shown. Missing entries deactivate their panel,
                // so a character with two trackers shows two panels.
                if(_Index < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData.Count) {
                    TrackerStats[_Index].StatText.text = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData[_Index].Name;
                    // StatIndex records the tracker's position in CustomTrackerData, because
                    // panels and trackers share one index.
                    TrackerStats[_Index].StatIndex = _Index;
                    TrackerStats[_Index].StatValue.text = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData[_Index].Value.ToString();
                    TrackerStats[_Index].StatHelp = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData[_Index].Description;

                    TrackerStats[_Index].gameObject.SetActive(true);
                }
                else TrackerStats[_Index].gameObject.SetActive(false);

                // One frame per tracker slot, the same pacing as the ability loader.
                yield return null;
            }

            // The armour class turns green whenever any ACChange stack exists, whatever its sign.
            // For example, AC 15 with a stack value of -1 shows green 14. Without a stack it shows
            // plain white.
            if(CS_StackingModule.StackExists(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.ACChange, "") == true) ArmourClassPanel.StatValue.text = "<color=green>" + (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ArmourClass + CS_StackingModule.GetStackValue(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.ACChange, "", 0)) + "</color>";
            else ArmourClassPanel.StatValue.text = "<color=white>" + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ArmourClass + "</color>";
            ArmourClassPanel.StatHelp = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CombatStatData[1].Description;

            // Initiative colour follows the sign of the stack value: above zero is green, zero or
            // below is red. The shown number is the base initiative plus that value, formatted
            // with a sign prefix.
            if(CS_StackingModule.StackExists(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.Initiative, "") == true) {
                int _InitiativeBuff = CS_StackingModule.GetStackValue(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.Initiative, "", 0);
                InitativePanel.StatValue.text = "<color=" + ((_InitiativeBuff > 0) ? "green" : "red") + ">" + CS_CoreRulesModule.GetIntWithPlusMinusPrefix(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.Initiative + _InitiativeBuff) + "</color>";
            }
            else InitativePanel.StatValue.text = "<color=white>" + CS_CoreRulesModule.GetIntWithPlusMinusPrefix(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.Initiative) + "</color>";
            InitativePanel.StatHelp = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CombatStatData[2].Description;

            //      SPEED
            bool _SpeedFound = false;
            // The first rules speed, in rules-list order, that the character has with a Speed
            // above 0 is shown. Rules order therefore decides priority when several apply. The
            // unit always comes from SpeedData[0].
            foreach(DS_RulesReferencesJSON.DS_RulesReferenceSpeedLookupData _RulesRefSpeed in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpeedData) {
                foreach(DS_CharacterSingleJSON.DS_SpeedData _CharSpeed in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.SpeedData) {
                    if(_RulesRefSpeed.Lookup == _CharSpeed.Lookup && _CharSpeed.Speed > 0) {
                        SpeedPanel.StatText.text = _RulesRefSpeed.Name + " Speed";
                        SpeedPanel.StatValue.text = _CharSpeed.Speed + " "+ CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpeedData[0].Unit;
                        SpeedPanel.StatHelp = "";
                        _SpeedFound = true;
                    }
                    // Both loops stop after the first match, so only one speed kind is ever
                    // displayed.
                    if(_SpeedFound) break;
                }
                if(_SpeedFound) break;
            }
            // With no positive speed, fixed "No Speed" texts are shown and StatType is switched to
            // General. The found path leaves StatType as it was.
            if(_SpeedFound == false) {
                SpeedPanel.StatText.text = "Speed";
                SpeedPanel.StatType = ENUM_StatType.General;
                SpeedPanel.StatValue.text = "No Speed";
                SpeedPanel.StatHelp = "No Speed";
            }
            //      PASSIVE PERCEPTION
            PassivePerceptionPanel.StatValue.text = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.PassivePerception.ToString();
            PassivePerceptionPanel.StatHelp = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CombatStatData[4].Description;
            //      PROFICIENCY BONUS
            ProficiencyBonusPanel.StatValue.text = CS_CoreRulesModule.GetIntWithPlusMinusPrefix(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus);
            ProficiencyBonusPanel.StatHelp = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CombatStatData[5].Description;
            //      INSPIRATION
            InspirationPanel.StatValue.text = (CS_StackingModule.StackExists(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.Inspiration, "") == true) ? "<color=green>Yes</color>" : "<color=white>No</color>";
            InspirationPanel.StatHelp = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.CombatStatData[6].Description;

            yield return null;
        }


        /// <summary>
        /// Folds one equipment group. Every equipment panel, active or not, whose item type matches
        /// the header's type (ignoring case) is set active or inactive to match the header's
        /// isTabOpen.
        /// </summary>
        internal IEnumerator ShowHideEquipmentTab(CS_EquipmentHeaderPanel _TempEquipmentHeaderPanel) {
            foreach(CS_EquipmentPanel _Equipment in EquipmentItemScrollParent.GetComponentsInChildren<CS_EquipmentPanel>(true)) {
                if(_Equipment.EquipmentLookup.ItemType.Equals(_TempEquipmentHeaderPanel.ItemType, StringComparison.OrdinalIgnoreCase)) _Equipment.gameObject.SetActive(_TempEquipmentHeaderPanel.isTabOpen);
            }

            yield return null;
        }


        //      EQUIPMENT & ATTACK TAB
        internal IEnumerator LoadAttacksAndEquipment(bool _ShowCombatActionsMaximized, int _StorageToShowInEquipment, bool _DestroyExisting) {
            // Loads the attack and equipment tabs for one storage container. The storage index is
            // recorded in GameStatesJSON.CurrentStorage, and the load total is rebuilt from
            // scratch.
            DS_CharacterSingleJSON.DS_StorageData _CurrentStorage = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[_StorageToShowInEquipment];
            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentStorage = _StorageToShowInEquipment;

            // Unity's Destroy takes effect at the end of the frame, so old rows still exist while
            // the new ones are created in this call.
            if(_DestroyExisting) {
                foreach(Transform _Child in AttackScrollParent.transform) Destroy(_Child.gameObject);
                foreach(Transform _Child in EquipmentItemScrollParent.transform) Destroy(_Child.gameObject);
            }

            // The load is summed afresh per call, because the field keeps the last total between
            // loads.
            CurrentTotalLoad = 0.0f;

            // MaxLoad_Int is formatted with "n0", which rounds to whole units with group
            // separators. For example, 133.6 shows as "134" and 1500 as "1,500" under an English
            // culture. The unit is MainCommonAttributes[2].
            MaximumLoad.StatValue.text = _CurrentStorage.MaxLoad_Int.ToString("n0") + " " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[2];
            MaximumLoad.StatHelp = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.LoadData[1].Description;

            // Item rows, attacks and the missing-item section are created only when the storage
            // holds items. The load summary at the end is always written.
            if(_CurrentStorage != null && _CurrentStorage.StorageItems.Count > 0) {
                GameObject _TempEquipmentHeaderGameObject = null;
                CS_EquipmentHeaderPanel _TempEquipmentHeaderPanel = null;
                GameObject _TempEquipmentGameObject = null;
                CS_EquipmentPanel _TempEquipmentPanel = null;
                string _CurrentEquipmentType = "";
                int _EquipmentTypeNo = 0;

                GameObject _TempAttackGameObject = null;
                CS_AttackPanel _HeaderAttackPanel = null;
                CS_AttackPanel _AttackPanel = null;
                GameObject _TempTextPanelGameObject = null;
                CS_AttackTextPanel _TempTextPanel = null;
                int _ActionCounter = 0;
                string _Name = "";

                //    ORDERS THE LIST BY CATEGORIES AND THE ORDER FILED, THEN ORDERS EQUIPMENT BY CATEGORIES AND ORDER FIELD
                IEnumerable<DS_CharacterSingleJSON.DS_StorageItemData> _Query = _CurrentStorage.StorageItems.Join(CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData, _Item => _Item.LookupName, _Equipment => _Equipment.Name, (_Item, _Equipment) => new { _Item, _Equipment })
                                                                                    .Join(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ItemTypes, _ab => _ab._Equipment.ItemType, _Categories => _Categories.Lookup, (_ab, _Categories) => new { _ab, _Categories })
                                                                                               .OrderBy(_Categories => _Categories._Categories.Order)
                                                                                               .ThenBy(_ab => _ab._ab._Equipment.Order)
                                                                                               .ThenBy(_ab => _ab._ab._Item.Name)
                                                                                               .Select(_ab => _ab._ab._Item);

                // The query inner-joins items to game-set equipment by name and to ItemTypes by
                // item type, then sorts by category Order, equipment Order and item Name. Items
                // with no equipment match, or whose type has no ItemTypes entry, produce no row. A
                // name matched twice produces two rows.
                foreach(DS_CharacterSingleJSON.DS_StorageItemData _CurrentItemLookup in _Query) {
                    // The entry is looked up again through GetEquipmentItem. A null result skips
                    // the item without creating any row.
                    CurrentEquipmentLookup = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentItem(_CurrentItemLookup.LookupName);
                    if(CurrentEquipmentLookup == null) {
                        CurrentEquipmentLookup = null;
                        continue;
                    }
                    // The display name comes from both the game-set entry and the stored item, so
                    // unidentified or renamed items show their stored name.
                    _Name = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentName(CurrentEquipmentLookup, _CurrentItemLookup);

                    //  DISPLAY THE EQUIPMENT TYPE EITHER IF THE EQUIPMENT TYPE IS DIFFERENT TO THE LAST ITEM OR IF THIS IS THE FIRST EQUIPMENT LOADED
                    if(_CurrentEquipmentType != CurrentEquipmentLookup.ItemType) {
                        if(_EquipmentTypeNo > 0) Instantiate(PanelSpacerPrefab, EquipmentItemScrollParent.transform);
                        _TempEquipmentHeaderGameObject = Instantiate(EquipmentHeaderPrefab, EquipmentItemScrollParent.transform);
                        _TempEquipmentHeaderPanel = _TempEquipmentHeaderGameObject.GetComponent<CS_EquipmentHeaderPanel>();
                        _TempEquipmentHeaderPanel.PopulatePanel(CurrentEquipmentLookup.ItemType);

                        _EquipmentTypeNo++;
                        _CurrentEquipmentType = CurrentEquipmentLookup.ItemType;
                    }

                    _TempEquipmentGameObject = Instantiate(EquipmentItemPrefab, EquipmentItemScrollParent.transform);
                    _TempEquipmentPanel = _TempEquipmentGameObject.GetComponent<CS_EquipmentPanel>();
                    // The panel receives the whole storage list and the CurrentLoad text, so it
                    // can edit quantities and refresh the load display.
                    _TempEquipmentPanel.PopulatePanel(_Name, _CurrentStorage.StorageItems, CurrentEquipmentLookup, _CurrentItemLookup, CurrentLoad.StatValue);
                    // Items flagged HideFromEquList still get a panel and still count toward the
                    // load below; the panel just starts inactive.
                    _TempEquipmentGameObject.SetActive(!CurrentEquipmentLookup.HideFromEquList);

                    // Load grows by weight times quantity per row. For example, three arrows
                    // weighing 0.05 each add 0.15.
                    CurrentTotalLoad += _TempEquipmentPanel.EquipmentWeight * _TempEquipmentPanel.EquipmentQty;

                    #region   -------------------------------------------- CHECKS IF ITEM HAS ACTIONS SET IN GAMESET, IF NOT HIT FAILSAFE AND RE-SET IT ------------
                    // Per-item ActionData is matched to the game set's ActionStackData by index.
                    // When the counts differ, the list is rebuilt with fresh default entries,
                    // discarding stored charges and show modes for that item.
                    if(_CurrentItemLookup.ActionData == null) _CurrentItemLookup.ActionData = new List<DS_CharacterSingleJSON.DS_StorageItemActionData>();

                    //      CHECKS IF ACTIONS IN GAMESET MATCH COUNT IN CS
                    if(_CurrentItemLookup.ActionData.Count != CurrentEquipmentLookup.ActionStackData.Count) {
                        _CurrentItemLookup.ActionData.Clear();
                        for(_ActionCounter = 0; _ActionCounter < CurrentEquipmentLookup.ActionStackData.Count; _ActionCounter++) _CurrentItemLookup.ActionData.Add(new DS_CharacterSingleJSON.DS_StorageItemActionData());
                    }
                    #endregion ----------------------------------------------------------------------------------------------------------------------------------------------

                    // The header row for an item is created at most once. These two are reset per
                    // item so the next item gets its own header.
                    bool _ActionHeaderShown = false;
                    _HeaderAttackPanel = null;

                    //  ----------------------------------------------------------------    CONTROLS THE DISPLAY OF ACTIONS (LOGIC IS REVERSED AND COMPLEX)
                    for(_ActionCounter = 0; _ActionCounter < CurrentEquipmentLookup.ActionStackData.Count; _ActionCounter++) {
                        //  CHECK IF CURRENT SETTINGS MODE CAN SHOW THIS ACTION/MOD
                        if(!CS_EquipmentStacksModule.CanThisActionOrModBeDisplayed((ENUM_ItemAvailabilityType) CurrentEquipmentLookup.ActionStackData[_ActionCounter].GetIntFromArray(3), _CurrentItemLookup, CurrentEquipmentLookup)) continue;

                        // Ammo lookup is cleared per action, so a stale match from an earlier
                        // action cannot leak into this one.
                        CurrentAmmoLookup = null;
                        // The loop flag is set when this pass creates the header, and is cleared
                        // once the action row exists. By the loop test it is false, so each
                        // displayable action makes one pass of the loop body.
                        bool _ActionHeaderShownThisTime = false;

                        // Actions the user chose to hide produce no rows at all, and do not claim
                        // the header.
                        if(_CurrentItemLookup.ActionData[_ActionCounter].ShowActionMode == ENUM_ShowActionMode.HideAction) continue;
                        // When minimised, only the first displayable action of an item is shown.
                        // For example, a sword with three visible actions shows its header and one
                        // action row.
                        if(_ActionHeaderShown == true && _ShowCombatActionsMaximized == false) continue;

                        do {
                            if(_ActionHeaderShown == false) {
                                //      CALCULATE BUFFS TO STATS
                                int _RangeMinBuff = CS_StackingModule.GetStackValue(_CurrentItemLookup.EquipStackData, CS_StackingModule.ENUM_StackType.EquipRangeMin, "", 0);
                                int _RangeMaxBuff = CS_StackingModule.GetStackValue(_CurrentItemLookup.EquipStackData, CS_StackingModule.ENUM_StackType.EquipRangeMax, "", 0);

                                //      DISPLAY MAIN ATTACK ICON
                                _TempAttackGameObject = Instantiate(AttackPrefab, AttackScrollParent.transform);
                                _AttackPanel = _TempAttackGameObject.GetComponent<CS_AttackPanel>();

                                // The header panel is linked to the action that triggered it and
                                // to the item's equipment panel.
                                _AttackPanel.EquipmentLookup         = CurrentEquipmentLookup;
                                _AttackPanel.EquipmentItemAction     = CurrentEquipmentLookup.ActionStackData[_ActionCounter];
                                _AttackPanel.StorageItemActionLookup = _CurrentItemLookup.ActionData[_ActionCounter];
                                _AttackPanel.EquipmentPanel          = _TempEquipmentPanel;

                                //      DISPLAY RED IF THE ITEM NEEDS ATTUNING, GREEN IF THERE ARE BUFFS TO RANGE
                                if(_CurrentItemLookup.IsKnown == true) {
                                    // Header colour priority: an unknown item is grey italic; a
                                    // known item needing attunement but not attuned is red italic;
                                    // a known item with any range buff is green; otherwise the
                                    // name is plain.
                                    if(CurrentEquipmentLookup.NeedsAttunement == true && _CurrentItemLookup.IsAttuned == false) _AttackPanel.AttackText.text = "<i><color=red>" + _Name + "</color></i>";
                                    else {
                                        //      DISPLAY GREEN IF BUFFS TO RANGE
                                        if(_RangeMinBuff != 0 || _RangeMaxBuff != 0) _AttackPanel.AttackText.text = "<color=green>" + _Name + "</color>";
                                        else _AttackPanel.AttackText.text = _Name;
                                    }
                                }
                                //      DISPLAY UNKNOWN ATTACK NAME IN GREY
                                else _AttackPanel.AttackText.text = "<i><color=#747474FF>" + _Name + "</color></i>";

                                // _HeaderAttackPanel is set only for the first header of the item.
                                // Later ammo, charge and cursed rows point back to it as their
                                // primary panel.
                                _ActionHeaderShown = true;
                                _ActionHeaderShownThisTime = true;
                                if(_HeaderAttackPanel == null) _HeaderAttackPanel = _AttackPanel;

                                // A cursed item always gets a red warning row under its header,
                                // whether the item is known or the view is maximised.
                                if(CurrentEquipmentLookup.Cursed) {
                                    //      DISPLAY HIDDEN CURSED NOTICE IN CHAR SHEET
                                    _TempTextPanelGameObject = Instantiate(AttackAmmoPrefab, AttackScrollParent.transform);
                                    _TempTextPanel = _TempTextPanelGameObject.GetComponent<CS_AttackTextPanel>();
                                    _TempTextPanel.DisplayAmount = 0;
                                    _TempTextPanel.DisplayName = "";
                                    _TempTextPanel.PrimaryDisplayPanel = _HeaderAttackPanel;
                                    _TempTextPanel.DisplayText.text = "<align=center><color=red><b>THIS ITEM IS CURSED! ASK GM FOR DETAILS</b></color></align>";
                                }

                                //  ONLY DISPLAY GLOBAL CHARGES IF MAXIMISED
                                if(_ShowCombatActionsMaximized == true) {
                                    // A global charges row appears only when maximised,
                                    // GlobalChargesMax is above 0, and at least one displayable
                                    // action is a magical or spell global-charge action. The inner
                                    // loop checks all actions, because that cannot be known from
                                    // the current one.
                                    if(CurrentEquipmentLookup.GlobalChargesMax > 0) {
                                        bool _DisplayChargeHeader = false;

                                        //  THIS NEEDED BECAUSE SOME ACTION HAVE GLOBAL CHARGES AND OTHERS DON'T AND IT CAN'T BE KNOWN UNTIL THEY'VE ALL BEEN LOOPED THROUGH
                                        for(int _GlobalChargeCounter = 0; _GlobalChargeCounter < CurrentEquipmentLookup.ActionStackData.Count; _GlobalChargeCounter++) {
                                            //  CHECK IF CURRENT SETTINGS MODE CAN SHOW THIS ACTION/MOD
                                            if(!CS_EquipmentStacksModule.CanThisActionOrModBeDisplayed((ENUM_ItemAvailabilityType) CurrentEquipmentLookup.ActionStackData[_GlobalChargeCounter].GetIntFromArray(3), _CurrentItemLookup, CurrentEquipmentLookup)) continue;

                                            if(CurrentEquipmentLookup.ActionStackData[_GlobalChargeCounter].StackID == CS_StackingModule.ENUM_StackType.Action_MagicalGlobalCharges || CurrentEquipmentLookup.ActionStackData[_GlobalChargeCounter].StackID == CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges) {
                                                _DisplayChargeHeader = true;
                                                break;
                                            }
                                        }

                                        if(_DisplayChargeHeader) {
                                            _TempTextPanelGameObject = Instantiate(AttackAmmoPrefab, AttackScrollParent.transform);
                                            _TempTextPanel = _TempTextPanelGameObject.GetComponent<CS_AttackTextPanel>();
                                            // The row shows remaining over maximum. For example, 3
                                            // charges left of 7 reads "3 / 7". Its name comes from
                                            // StringValues[3] of the action being processed, not
                                            // of the charge action found above.
                                            _TempTextPanel.DisplayAmount = _CurrentItemLookup.GlobalChargesLeft;
                                            _TempTextPanel.DisplayName = CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[3];
                                            _TempTextPanel.PrimaryDisplayPanel = _HeaderAttackPanel;
                                            _TempTextPanel.DisplayText.text = "<align=left><pos=20%><b>Global Charges:<pos=70%>" + _TempTextPanel.DisplayAmount + " / " + CurrentEquipmentLookup.GlobalChargesMax + "</b></align>";
                                        }
                                    }
                                }
                            }

                            //  ----------------------------------------------------------------    SET THE NAME IN THE ATTACK TAB
                            _TempAttackGameObject = Instantiate(AttackSecondaryPrefab, AttackScrollParent.transform);
                            // Every action that survives the checks above gets one secondary row,
                            // whether or not a header was just created.
                            _AttackPanel = _TempAttackGameObject.GetComponent<CS_AttackPanel>();

                            _AttackPanel.EquipmentLookup         = CurrentEquipmentLookup;
                            _AttackPanel.EquipmentItemAction     = CurrentEquipmentLookup.ActionStackData[_ActionCounter];
                            _AttackPanel.StorageItemActionLookup = _CurrentItemLookup.ActionData[_ActionCounter];

                            // StringValues[0] is the action label, and an empty label becomes
                            // "Basic Action". Grey marks an unknown item and red an unattuned one,
                            // the same rules as the header but without italics.
                            _AttackPanel.AttackText.text = (string.IsNullOrEmpty(CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[0]) == true) ? "Basic Action" : CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[0];
                            if(_CurrentItemLookup.IsKnown == false) _AttackPanel.AttackText.text = "<color=#747474FF>" + _AttackPanel.AttackText.text + "</color>";
                            else if(CurrentEquipmentLookup.NeedsAttunement == true && _CurrentItemLookup.IsAttuned == false) _AttackPanel.AttackText.text = "<color=red>" + _AttackPanel.AttackText.text + "</color>";

                            _ActionHeaderShownThisTime = false;

                            //  ----------------------------------------------------------------    CUSTOM
                            _AttackPanel.EquipmentPanel = _TempEquipmentPanel;
                            // The texts are cleared first, so action types that set no bonus or
                            // damage show blanks instead of prefab text.
                            _AttackPanel.AttackBonus.text = "";
                            _AttackPanel.AttackDamage.text = "";
                            _AttackPanel.SpellName = "";

                            //      ACTION_NORMAL
                            if(CurrentEquipmentLookup.ActionStackData[_ActionCounter].StackID == CS_StackingModule.ENUM_StackType.Action_Normal) {
                                // Normal actions show the attack bonus modifier text, and damage
                                // built from StringValues[1] and [2] plus the damage modifier text
                                // from the item and character.
                                _AttackPanel.AttackBonus.text = CS_EquipmentStacksModule.GetModifierText(0, CS_StackingModule.ENUM_StackType.Mod_AttackBonus, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, _CurrentItemLookup, CurrentEquipmentLookup, true, out _);
                                _AttackPanel.AttackDamage.text = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetAttackDisplayText(
                                    CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[1],
                                    CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[2],
                                    CS_EquipmentStacksModule.GetModifierText(0, CS_StackingModule.ENUM_StackType.Mod_AttackDamage, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, _CurrentItemLookup, CurrentEquipmentLookup, false, out _), false
                                );
                            }
                            //      ACTION_HASAMMO
                            else if(CurrentEquipmentLookup.ActionStackData[_ActionCounter].StackID == CS_StackingModule.ENUM_StackType.Action_HasAmmo) {
                                // Ammo weapons show the same bonus and damage as normal actions.
                                // When maximised they also list matching ammunition stacks below.
                                _AttackPanel.AttackBonus.text = CS_EquipmentStacksModule.GetModifierText(0, CS_StackingModule.ENUM_StackType.Mod_AttackBonus, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, _CurrentItemLookup, CurrentEquipmentLookup, true, out _);
                                _AttackPanel.AttackDamage.text = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetAttackDisplayText(
                                    CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[1],
                                    CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[2],
                                    CS_EquipmentStacksModule.GetModifierText(0, CS_StackingModule.ENUM_StackType.Mod_AttackDamage, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, _CurrentItemLookup, CurrentEquipmentLookup, false, out _), false
                                );
                                //  ----------------------------------------------------------------    ADD AMMO DISPLAY TEXT TO WEAPON DISPLAY IN A SEPARATE LINE
                                if(_ShowCombatActionsMaximized == true) {
                                    //      IF SHOWN MAXIMISED IF AMMO_TYPE IS ON THE ACTION STACK ADD A LINE BEHIND WITH THE REMAINING AMOUNT
                                    if(!string.IsNullOrEmpty(CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[3]) && CurrentEquipmentLookup.ActionStackData[_ActionCounter].StackID == CS_StackingModule.ENUM_StackType.Action_HasAmmo) {
                                        // Every item in the same storage is checked. An item
                                        // counts as ammo when its game-set BaseName equals the
                                        // action's StringValues[3]. For example, a bow needing
                                        // "Arrow" with plain and +1 arrow stacks gets two rows,
                                        // each with its own quantity.
                                        for(int _ItemAmmoIndex = 0; _ItemAmmoIndex < _CurrentStorage.StorageItems.Count; _ItemAmmoIndex++) {
                                            // Items with an empty or unknown LookupName are
                                            // skipped. Known ones are resolved through the
                                            // LookUpEquipmentName index into EquipmentData.
                                            if(!string.IsNullOrEmpty(_CurrentStorage.StorageItems[_ItemAmmoIndex].LookupName) && CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.LookUpEquipmentName.ContainsKey(_CurrentStorage.StorageItems[_ItemAmmoIndex].LookupName)) {
                                                 int _EquipmentLookup = CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.LookUpEquipmentName[_CurrentStorage.StorageItems[_ItemAmmoIndex].LookupName];
                                                CurrentAmmoLookup = CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData[_EquipmentLookup];
                                            }
                                            else {
                                                CurrentAmmoLookup = null;
                                                continue;
                                            }

                                            if(CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[3] == CurrentAmmoLookup.BaseName) {
                                                _TempTextPanelGameObject = Instantiate(AttackAmmoPrefab, AttackScrollParent.transform);
                                                _TempTextPanel = _TempTextPanelGameObject.GetComponent<CS_AttackTextPanel>();
                                                string _AmmoName = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentName(CurrentAmmoLookup, _CurrentStorage.StorageItems[_ItemAmmoIndex]);
                                                _TempTextPanel.DisplayAmount = _CurrentStorage.StorageItems[_ItemAmmoIndex].Qty;
                                                _TempTextPanel.DisplayName = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentTextDisplay(_AmmoName, CurrentAmmoLookup, _CurrentStorage.StorageItems[_ItemAmmoIndex]);
                                                // An ammo row points to the item's header panel, and
                                                // its override lookups name the ammunition item
                                                // rather than the weapon. Edits made through the row
                                                // therefore act on the ammo stack.
                                                _TempTextPanel.PrimaryDisplayPanel = _HeaderAttackPanel;
                                                _TempTextPanel.EquipmentOverrideLookup = CurrentAmmoLookup;
                                                _TempTextPanel.StorageItemOverrideData = _CurrentStorage.StorageItems[_ItemAmmoIndex];
                                                _TempTextPanel.DisplayText.text = "<align=left><pos=20%><b>" + _TempTextPanel.DisplayName + ":<pos=70%>" + _TempTextPanel.DisplayAmount + "</b></align>";
                                            }
                                        }
                                    }
                                }
                            }
                            //      ACTION_SPELLGLOBALCHARGES & ACTION_SPELLSOLOCHARGES
                            else if(CurrentEquipmentLookup.ActionStackData[_ActionCounter].StackID == CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges || CurrentEquipmentLookup.ActionStackData[_ActionCounter].StackID == CS_StackingModule.ENUM_StackType.Action_SpellSoloCharges) {
                                // The charge text appears only for ShowHeaderAsAction or
                                // ShowHeaderAndSeparateAction. Global-charge actions show
                                // Values[1] followed by " charges". Solo-charge actions also show
                                // charges left over Values[2], for example "2/5".
                                if(_CurrentItemLookup.ActionData[_ActionCounter].ShowActionMode == ENUM_ShowActionMode.ShowHeaderAsAction || (_CurrentItemLookup.ActionData[_ActionCounter].ShowActionMode == ENUM_ShowActionMode.ShowHeaderAndSeparateAction && _ActionHeaderShownThisTime == false)) {
                                    if(CurrentEquipmentLookup.ActionStackData[_ActionCounter].StackID == CS_StackingModule.ENUM_StackType.Action_SpellGlobalCharges) {
                                        _AttackPanel.AttackBonus.text = CurrentEquipmentLookup.ActionStackData[_ActionCounter].Values[1] + " charges";
                                        _AttackPanel.AttackDamage.text = "";
                                    }
                                    else if(CurrentEquipmentLookup.ActionStackData[_ActionCounter].StackID == CS_StackingModule.ENUM_StackType.Action_SpellSoloCharges) {
                                        _AttackPanel.AttackBonus.text = CurrentEquipmentLookup.ActionStackData[_ActionCounter].Values[1] + " charges";
                                        _AttackPanel.AttackDamage.text = _CurrentItemLookup.ActionData[_ActionCounter].ChargesLeft + "/" + CurrentEquipmentLookup.ActionStackData[_ActionCounter].Values[2];
                                    }
                                }
                                // SpellName is set from StringValues[0] even when the charge text
                                // above is left blank.
                                _AttackPanel.SpellName = CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[0];
                            }
                            //      ACTION_MAGICALGLOBALCHARGES & ACTION_MAGICALSOLOCHARGES
                            else if(CurrentEquipmentLookup.ActionStackData[_ActionCounter].StackID == CS_StackingModule.ENUM_StackType.Action_MagicalGlobalCharges || CurrentEquipmentLookup.ActionStackData[_ActionCounter].StackID == CS_StackingModule.ENUM_StackType.Action_MagicalSoloCharges) {
                                if(_CurrentItemLookup.ActionData[_ActionCounter].ShowActionMode == ENUM_ShowActionMode.ShowHeaderAsAction || (_CurrentItemLookup.ActionData[_ActionCounter].ShowActionMode == ENUM_ShowActionMode.ShowHeaderAndSeparateAction && _ActionHeaderShownThisTime == false)) {
                                    if(CurrentEquipmentLookup.ActionStackData[_ActionCounter].StackID == CS_StackingModule.ENUM_StackType.Action_MagicalGlobalCharges) {
                                        _AttackPanel.AttackBonus.text = CurrentEquipmentLookup.ActionStackData[_ActionCounter].Values[1] + " charges";
                                        _AttackPanel.AttackDamage.text = "";
                                    }
                                    else if(CurrentEquipmentLookup.ActionStackData[_ActionCounter].StackID == CS_StackingModule.ENUM_StackType.Action_MagicalSoloCharges) {
                                        _AttackPanel.AttackBonus.text = CurrentEquipmentLookup.ActionStackData[_ActionCounter].Values[1] + " charges";
                                        _AttackPanel.AttackDamage.text = _CurrentItemLookup.ActionData[_ActionCounter].ChargesLeft + "/" + CurrentEquipmentLookup.ActionStackData[_ActionCounter].Values[2];
                                    }
                                }
                                // Magical charge actions get the literal "_S_" as their SpellName
                                // instead of a spell label.
                                _AttackPanel.SpellName = "_S_";
                            }
                            //      ACTION_POTION
                            else if(CurrentEquipmentLookup.ActionStackData[_ActionCounter].StackID == CS_StackingModule.ENUM_StackType.Action_Potion) {
                                // Potions show damage or effect text from StringValues[1] and [2].
                                // The quantity row, when maximised and allowed by the show mode,
                                // points to the action row rather than the item header.
                                _AttackPanel.AttackDamage.text = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetAttackDisplayText(
                                    CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[1],
                                    CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[2],
                                    CS_EquipmentStacksModule.GetModifierText(0, CS_StackingModule.ENUM_StackType.Mod_AttackDamage, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, _CurrentItemLookup, CurrentEquipmentLookup, false, out _), false
                                );

                                if(_CurrentItemLookup.ActionData[_ActionCounter].ShowActionMode == ENUM_ShowActionMode.ShowHeaderAsAction || (_CurrentItemLookup.ActionData[_ActionCounter].ShowActionMode == ENUM_ShowActionMode.ShowHeaderAndSeparateAction && _ActionHeaderShownThisTime == false)) {
                                    if(_ShowCombatActionsMaximized == true) {
                                        _TempTextPanelGameObject = Instantiate(AttackAmmoPrefab, AttackScrollParent.transform);
                                        _TempTextPanel = _TempTextPanelGameObject.GetComponent<CS_AttackTextPanel>();
                                        _TempTextPanel.DisplayAmount = _CurrentItemLookup.Qty;
                                        _TempTextPanel.DisplayName = CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[3];
                                        _TempTextPanel.PrimaryDisplayPanel = _AttackPanel;
                                        _TempTextPanel.EquipmentOverrideLookup = CurrentEquipmentLookup;
                                        _TempTextPanel.StorageItemOverrideData = _CurrentItemLookup;
                                        _TempTextPanel.DisplayText.text = "<align=left><pos=20%><b>" + _CurrentItemLookup.Name + "<pos=70%>" + "Qty: " + _TempTextPanel.DisplayAmount + "</b></align>";
                                    }
                                }
                            }
                            //      ACTION_THROWN
                            else if(CurrentEquipmentLookup.ActionStackData[_ActionCounter].StackID == CS_StackingModule.ENUM_StackType.Action_Thrown) {
                                // Thrown weapons show damage text and, when maximised, always add
                                // a quantity row regardless of show mode.
                                _AttackPanel.AttackDamage.text = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetAttackDisplayText(
                                    CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[1],
                                    CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[2],
                                    CS_EquipmentStacksModule.GetModifierText(0, CS_StackingModule.ENUM_StackType.Mod_AttackDamage, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, _CurrentItemLookup, CurrentEquipmentLookup, false, out _), false
                                );

                                if(_ShowCombatActionsMaximized == true) {
                                    _TempTextPanelGameObject = Instantiate(AttackAmmoPrefab, AttackScrollParent.transform);
                                    _TempTextPanel = _TempTextPanelGameObject.GetComponent<CS_AttackTextPanel>();
                                    _TempTextPanel.DisplayAmount = _CurrentItemLookup.Qty;
                                    _TempTextPanel.DisplayName = CurrentEquipmentLookup.ActionStackData[_ActionCounter].StringValues[3];
                                    _TempTextPanel.PrimaryDisplayPanel = _AttackPanel;
                                    _TempTextPanel.EquipmentOverrideLookup = CurrentEquipmentLookup;
                                    _TempTextPanel.StorageItemOverrideData = _CurrentItemLookup;
                                    _TempTextPanel.DisplayText.text = "<align=left><pos=20%><b>" + _CurrentItemLookup.Name + "<pos=70%>" + "Qty: " + _TempTextPanel.DisplayAmount + "</b></align>";
                                }
                            }
                            //  DISABLE _ActionHeaderShownThisTime IF NOT MAXIMISED OR _CurrentItemLookup.ActionData[_ActionCounter].ShowActionMode IS ENUM_ShowActionMode.ShowHeaderAsAction
                            //      EXCEPT IF THE CHARACTER ISN'T KNOWN, IN WHICH CASE ALWAYS TURN OFF LOOPING
                            if((_ShowCombatActionsMaximized == false || _CurrentItemLookup.ActionData[_ActionCounter].ShowActionMode == ENUM_ShowActionMode.ShowHeaderAsAction) || _CurrentItemLookup.IsKnown == false) _ActionHeaderShownThisTime = false;
                        } while(_ActionHeaderShownThisTime == true);
                    }
                }

                //    MISSING ITEMS FROM GAMESET
                IOrderedEnumerable<DS_CharacterSingleJSON.DS_StorageItemData> _NotInQuery = _CurrentStorage.StorageItems.Where(_Item => CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData.Any(_Equipment => _Equipment.Name == _Item.LookupName) == false).OrderBy(x => x.LookupName);
                // Items whose LookupName matches no game-set equipment name are listed last under
                // a "missing" header, sorted by LookupName, and always visible. Count() and the
                // foreach each enumerate the query separately.
                if(_NotInQuery.Count() > 0) {
                    Instantiate(PanelSpacerPrefab, EquipmentItemScrollParent.transform);
                    _TempEquipmentHeaderGameObject = Instantiate(EquipmentHeaderPrefab, EquipmentItemScrollParent.transform);
                    _TempEquipmentHeaderPanel = _TempEquipmentHeaderGameObject.GetComponent<CS_EquipmentHeaderPanel>();
                    _TempEquipmentHeaderPanel.PopulatePanelMissingItem();

                    foreach(DS_CharacterSingleJSON.DS_StorageItemData _CurrentItemLookup in _NotInQuery) {
                        _TempEquipmentGameObject = Instantiate(EquipmentItemPrefab, EquipmentItemScrollParent.transform);
                        _TempEquipmentPanel = _TempEquipmentGameObject.GetComponent<CS_EquipmentPanel>();
                        // Missing items receive the load text object but add nothing to
                        // CurrentTotalLoad here, since no weight is summed for them in this loop.
                        _TempEquipmentPanel.PopulatePanelMissingFromGameSet(_CurrentStorage.StorageItems, _CurrentItemLookup, CurrentLoad.StatValue);
                        _TempEquipmentGameObject.SetActive(true);
                    }
                }
            }

            // The load text combines the summed total, whether the controller's EquipmentToShow is
            // non-zero, and the storage maximum. SpecialValue keeps that EquipmentToShow value on
            // the panel.
            CurrentLoad.StatValue.text = CS_CharacterSheetModule.DisplayLoad(CurrentTotalLoad, CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.EquipmentToShow != 0, _CurrentStorage.MaxLoad_Int);
            CurrentLoad.StatHelp = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.LoadData[0].Description;
            CurrentLoad.SpecialValue = CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.EquipmentToShow;
            yield return null;
        }

        public void MoveItemFromOneStorageToAnother(int _CurrentStorageID, DS_CharacterSingleJSON.DS_StorageItemData _CharacterItemLookup, DS_EquipmentJSON.DS_EquipmentItemData _CurrentEquipmentLookup) {

        }


        /// <summary>
        /// Creates one skill panel per SkillData entry that the rules know, in SkillData order.
        /// Unknown skills are skipped without a panel, and the loader yields once per entry.
        /// </summary>
        internal IEnumerator LoadSkills(bool _DestroyExisting) {
            if(_DestroyExisting) {
                foreach(Transform _Child in SkillScrollParent.gameObject.transform) Destroy(_Child.gameObject);
            }
            SkillsHeader.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[2];

            GameObject _TempSkillGameObject = null;
            CS_SkillPanel _TempSkillPanel = null;
            int _AdditionalValue = 0;

            for(int _Index = 0; _Index < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData.Count; _Index++) {
                DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData _SkillStatsData = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData[_Index].Name);
                if(_SkillStatsData != null) {
                    _TempSkillGameObject = Instantiate(SkillPrefab, SkillScrollParent.gameObject.transform);
                    _TempSkillPanel = _TempSkillGameObject.GetComponent<CS_SkillPanel>();

                    // Stack adjustment of type Skill for this skill's lookup key. It is added to
                    // the stored value before the modifier is computed.
                    _AdditionalValue = CS_StackingModule.GetStackValue(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.Skill, _SkillStatsData.Lookup, 0);

                    _TempSkillPanel.SkillStatsData = _SkillStatsData;
                    _TempSkillPanel.SkillText.text = _SkillStatsData.Name;
                    _TempSkillPanel.SkillHelp = _SkillStatsData.Description;
                    // The modifier uses the adjusted value, the proficiency bonus and the
                    // proficiency flag. Its colour then reflects only the sign of the adjustment,
                    // as on ability panels.
                    _TempSkillPanel.SkillModifier.text = CS_CoreRulesModule.GetAbilitySkillModifierDisplay((CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData[_Index].Value + _AdditionalValue), CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData[_Index].IsProficient).ToString();
                    if(_AdditionalValue > 0) _TempSkillPanel.SkillModifier.text = "<color=green>" + _TempSkillPanel.SkillModifier.text + "</color>";
                    else if(_AdditionalValue < 0) _TempSkillPanel.SkillModifier.text = "<color=red>" + _TempSkillPanel.SkillModifier.text + "</color>";
                    // SkillName holds the name of the skill's base ability, or "None" when that
                    // ability is unknown to the rules.
                    _TempSkillPanel.SkillName = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(_SkillStatsData.BaseAbility)?.Name ?? "None";
                    // SkillIndex is the position in SkillData, even when earlier entries were
                    // skipped, so it still addresses the right skill.
                    _TempSkillPanel.SkillIndex = _Index;
                    _TempSkillPanel.SkillProficiency.text = "";
                    if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData[_Index].IsProficient) _TempSkillPanel.SkillProficiency.text += "<color=green>Proficient</color> ";
                    // Disadvantage wins when both flags are set. For example, a proficient skill
                    // with advantage reads "Proficient (ADV)" in colour.
                    if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData[_Index].IsDisadvantage) _TempSkillPanel.SkillProficiency.text += "<color=red>(DIS)</color>";
                    else if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData[_Index].IsAdvantage) _TempSkillPanel.SkillProficiency.text += "<color=green>(ADV)</color>";
                }

                yield return null;
            }

            yield return null;
        }


        /// <summary>
        /// Builds the details tab as a column of cards in a fixed order. Appearance, race, class,
        /// school, background, organisation, language and proficiency cards appear only for
        /// Character sheets; transformed sheets get a single transformation card instead.
        /// </summary>
        internal IEnumerator LoadCharacterDetails(bool _DestroyExisting) {
            if(_DestroyExisting) {
                foreach(Transform _Child in CharacterDetailsScrollParent.transform) Destroy(_Child.gameObject);
            }

            GameObject _TempCharacterDetailsGameObject = null;
            CS_CharacterDetailsPanel _TempCharacterDetailsPanel = null;
            VerticalLayoutGroup _TempVerticalLayoutGroup = null;
            // One builder is reused and cleared before each multi-line card. The ref temporaries
            // are scratch slots shared with the card helper.
            StringBuilder _StringBuilder = new StringBuilder();

            //      ROLEPLAY NOTES
            if(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.RoleplayNotes) == false) _CreateCharacterDetailEntry("Roleplay Notes", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.RoleplayNotes, "", false, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, true);

            //      EXPERIENCE AWARD (ONLY SHOWN FOR MONSTER, POLYMORPH, etc)
            if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ExperienceAward > 0) _CreateCharacterDetailEntry("Experience Award", "<align=center><b><color=#FDB72C>" + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ExperienceAward + "xp</color></b></align>", "", false, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, true);

            //      APPEARANCE
            if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PlayingCharacterType == ENUM_PlayingCharacterType.Character) {
                // Appearance lays out two columns with pos tags at 0% and 50%. Height 5 and 11
                // shows as 5' 11". Weight is followed directly by MainCommonAttributes[2] with no
                // space between.
                _StringBuilder.Clear();
                _StringBuilder.Append("<pos=0%><b><color=#FDB72C>Age:</color></b> " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Appearance.Age.ToString());
                _StringBuilder.AppendLine("<pos=50%><b><color=#FDB72C>Size:</color></b> " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Appearance.Size);
                //  HEIGHT & WEIGHT
                _StringBuilder.Append("<pos=0%><b><color=#FDB72C>Height:</color></b> " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Appearance.HeightFeet.ToString());
                _StringBuilder.Append("' " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Appearance.HeightInches.ToString());
                _StringBuilder.Append("\"");
                _StringBuilder.Append("<pos=50%><b><color=#FDB72C>Weight:</color></b> " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Appearance.Weight_Int.ToString());
                _StringBuilder.AppendLine(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[2]);
                //  EYES SKIN & HAIR
                _StringBuilder.Append("<pos=0%><b><color=#FDB72C>Eyes:</color></b> " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Appearance.Eyes);
                _StringBuilder.AppendLine("<pos=50%><b><color=#FDB72C>Skin:</color></b> " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Appearance.Skin);
                _StringBuilder.AppendLine("<pos=0%><b><color=#FDB72C>Hair:</color></b> " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Appearance.Hair);
                _CreateCharacterDetailEntry(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName + "'s Appearance", _StringBuilder.ToString(), "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, true);
            }
            else if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PlayingCharacterType == ENUM_PlayingCharacterType.Polymorph) _CreateCharacterDetailEntry("Polymorph Transformation", "Your character has been transformed via polymorph.  Your stats have been changed accordingly.", "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, true);
            else if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PlayingCharacterType == ENUM_PlayingCharacterType.KnownShape) _CreateCharacterDetailEntry("Shape Transformation", "Your character has been transformed into a known shape.  Your stats have been changed accordingly.", "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, true);
            else if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PlayingCharacterType == ENUM_PlayingCharacterType.AnimalShape) _CreateCharacterDetailEntry("Animal Transformation", "Your character has been transformed into an animal shape.  Your stats have been changed accordingly.", "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, true);

            //      CHARACTER STATUS
            string _TempBuild = "";
            // Conditions come from every StackData entry of type Condition, using its first string
            // and joined with commas. For example, two conditions read "Poisoned, Prone". No card
            // is made when there are none.
            for(int _ConditionCount = 0; _ConditionCount < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData.Count; _ConditionCount++) if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData[_ConditionCount].StackID == CS_StackingModule.ENUM_StackType.Condition) _TempBuild += string.Format((string.IsNullOrEmpty(_TempBuild)) ? "{0}" : ", {0}", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData[_ConditionCount].GetStringFromArray(0));
            if(string.IsNullOrEmpty(_TempBuild) == false) _CreateCharacterDetailEntry("Current Conditions", _TempBuild, "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, true);

            //      ALIGNMENT
            _CreateCharacterDetailEntry("Alignment", CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAlignment(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Alignment)?.Description ?? "None", "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, false);

            //      POLYMORPH OR CHARACTER
            if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PlayingCharacterType == ENUM_PlayingCharacterType.Character) {
                //      RACE
                DS_RacesJSON.DS_RaceData _Race = CS_GlobalData.GlobalDataInstance.RaceListData.GetRace(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Race);
                // The race card's title is the stored race name. Its body is the game-set note, or
                // "Race not in Game Set" when the race is unknown. Unlike roleplay and personality
                // cards, it is not editable.
                _CreateCharacterDetailEntry(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Race, (_Race == null) ? "Race not in Game Set" : _Race.Note, "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, false);
                //      SHOW SUB RACE IF DIFFERENT
                if(CS_GlobalData.GlobalDataInstance.SubRaceListData.SubRacesJSON.LookUpSubRace.ContainsKey(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubRace) && CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubRace != CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Race) {
                    // The sub-race card is added only when the sub-race is in the lookup
                    // dictionary and its name differs from the race, so a race without a distinct
                    // sub-race shows one card.
                    DS_SubRacesJSON.DS_SubRaceData _SubRace = CS_GlobalData.GlobalDataInstance.SubRaceListData.GetSubRace(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubRace);
                    _CreateCharacterDetailEntry(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubRace, (_SubRace == null) ? "Sub Race not in Game Set" : _SubRace.Note, "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, false);
                }

                //      CLASSES
                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count > 1) _CreateCharacterDetailEntry("--- Multiclassed ---", "", "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, false);

                // One card per class, titled name plus level, for example "Wizard L5". A class
                // missing from the game set gets a placeholder body.
                for(int _ClassCounter = 0; _ClassCounter < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count; _ClassCounter++) {
                    DS_ClassesJSON.DS_ClassData _Class = CS_GlobalData.GlobalDataInstance.ClassListData.GetClass(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_ClassCounter].Name);
                    if(_Class != null) {
                        _StringBuilder.Clear();
                        // The three hit dice lines use MainCommonAttributes[16] as their label.
                        _StringBuilder.AppendFormat("<b><color=#FDB72C>{0}:</color></b> {1}<br>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16], _Class.HitDice);
                        _StringBuilder.AppendFormat("<b><color=#FDB72C>{0} 1st Level:</color></b> {1}<br>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16], _Class.HitDice1stLevel);
                        _StringBuilder.AppendFormat("<b><color=#FDB72C>{0} Higher Levels:</color></b> {1}<br>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16], _Class.HitDiceHigherLevels);
                        _StringBuilder.AppendLine("<b><color=#FDB72C>Advancement Table:</color></b> " + _Class.AdvancementTable);
                        //   SUB-CLASSES
                        if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubClasses.Count > 0) {
                            // Every stored sub-class is checked for each class, and only those
                            // whose ClassName equals this class are listed. When none match, "
                            // None." is appended. Unknown sub-classes give a null ClassName and
                            // never match.
                            int _SubClassCount = 0;
                            DS_SubClassesJSON.DS_SubClassData _SubClassLookup = null;
                            _StringBuilder.Append("<br><b><color=#FDB72C>Sub-Classes:</color></b>");
                            foreach(string _SubClass in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubClasses) {
                                _SubClassLookup = CS_GlobalData.GlobalDataInstance.SubClassListData.GetSubClass(_SubClass);
                                if(_SubClassLookup?.ClassName == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_ClassCounter].Name) {
                                    _StringBuilder.AppendFormat("<br><b><u>{0}:</u></b> {1}<br>", _SubClass, _SubClassLookup.Description);
                                    _SubClassCount++;
                                }
                            }
                            if(_SubClassCount == 0) _StringBuilder.AppendFormat(" None.<br>");
                            _SubClassLookup = null;
                        }

                        // Each proficiency, equipment and spellcasting section is appended only
                        // when its text is non-empty, so sparse classes produce short cards.
                        if(string.IsNullOrEmpty(_Class.ProfArmour) == false) _StringBuilder.AppendLine("<br><b><color=#FDB72C>Armour Proficiencies:</color></b> " + _Class.ProfArmour);
                        if(string.IsNullOrEmpty(_Class.ProfWeapons) == false) _StringBuilder.AppendLine("<br><b><color=#FDB72C>Weapon Proficiencies:</color></b> " + _Class.ProfWeapons);
                        if(string.IsNullOrEmpty(_Class.ProfTools) == false) _StringBuilder.AppendLine("<br><b><color=#FDB72C>Tool Proficiencies:</color></b> " + _Class.ProfTools);
                        if(string.IsNullOrEmpty(_Class.ProfSaves) == false) _StringBuilder.AppendLine("<br><b><color=#FDB72C>Save Proficiencies:</color></b> " + _Class.ProfSaves);
                        if(string.IsNullOrEmpty(_Class.ProfSkills) == false) _StringBuilder.AppendLine("<br><b><color=#FDB72C>Skill Proficiencies:</color></b> " + _Class.ProfSkills);
                        if(string.IsNullOrEmpty(_Class.StartingEquipment) == false) _StringBuilder.AppendLine("<br><b><color=#FDB72C>Starting Equipment:</color></b><br>" + _Class.StartingEquipment);
                        // The spellcasting section's label is MainCommonAttributes[14].
                        if(string.IsNullOrEmpty(_Class.SpellCastingAbilityHelp) == false) _StringBuilder.AppendFormat("<br><b><color=#FDB72C>{0}:</color></b><br>{1}<br>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[14], _Class.SpellCastingAbilityHelp);
                        _CreateCharacterDetailEntry(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_ClassCounter].Name + " L" + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_ClassCounter].Level, _StringBuilder.ToString(), "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, false);
                    }
                    else {
                        _CreateCharacterDetailEntry(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_ClassCounter].Name + " L" + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_ClassCounter].Level, "Class not in Game Set", "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, false);
                    }
                }

                //      SCHOOLS & DOMAINS
                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Schools.Count > 0) {
                    // Schools and domains share one card, each school as an underlined name
                    // followed by its description. An unknown school yields an empty description
                    // line.
                    _StringBuilder.Clear();
                    foreach(string _School in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Schools) _StringBuilder.AppendFormat("<br><u>{0}</u><br>{1}<br>", _School, CS_GlobalData.GlobalDataInstance.SchoolListData.GetSchool(_School)?.Description);
                    _CreateCharacterDetailEntry("School/Domains", _StringBuilder.ToString(), "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, false);
                }

                //      BACKGROUND
                if(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.BackgroundData.Name) == false && CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.BackgroundData.Name.Equals("No Background", StringComparison.OrdinalIgnoreCase) == false) _CreateCharacterDetailEntry("Your Background: " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.BackgroundData.Name, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.BackgroundData.Description, "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, false);
            }

            //      PERSONALITY TRAITS
            if(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.PersonalityTraits) == false) _CreateCharacterDetailEntry("Personality Traits", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.PersonalityTraits, "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, true);

            //      IDEALS
            if(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Ideals) == false) _CreateCharacterDetailEntry("Ideals", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Ideals, "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, true);

            //      BONDS
            if(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Bonds) == false) _CreateCharacterDetailEntry("Bonds", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Bonds, "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, true);

            //      FLAWS
            if(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Flaws) == false) _CreateCharacterDetailEntry("Flaws", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Flaws, "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, true);

            //      POLYMORPH OR CHARACTER
            if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PlayingCharacterType == ENUM_PlayingCharacterType.Character) {
                //      ORGANISATIONS
                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Organisations.Count > 0) {
                    // Each organisation gets a block ending in two newlines. The final pair is
                    // removed afterwards, so the card does not end with blank space.
                    _TempBuild = "";
                    for(int _AlliesCounter = 0; _AlliesCounter < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Organisations.Count; _AlliesCounter++) {
                        _TempBuild += "<size=14><u>" + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Organisations[_AlliesCounter].Name + "</u></size>";
                        // The status line is whatever GetAllegiance returns for that organisation
                        // entry.
                        _TempBuild += string.Format("<br>Status: {0}", CS_GlobalData.GlobalDataInstance.OrganisationData.GetAllegiance(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Organisations[_AlliesCounter]));

                        // A rank and title line appears when either is set, and the missing one is
                        // filled with a placeholder. For example, rank "Captain" with no title
                        // gives "Rank: Captain (Title: No Title)".
                        if(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Organisations[_AlliesCounter].Rank) == false || string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Organisations[_AlliesCounter].Title) == false) _TempBuild += string.Format("<br>Rank: {0} (Title: {1})", ((string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Organisations[_AlliesCounter].Rank)) ? "No Rank" : CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Organisations[_AlliesCounter].Rank), ((string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Organisations[_AlliesCounter].Title)) ? "No Title" : CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Organisations[_AlliesCounter].Title));
                        if(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Organisations[_AlliesCounter].Notes) == false) _TempBuild += string.Format("<br>{0}\n\n", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Organisations[_AlliesCounter].Notes);
                        else _TempBuild += "\n\n";
                    }
                    // LastIndexOf finds the pair appended after the last organisation, because
                    // every block ends with one.
                    _TempBuild = _TempBuild.Remove(_TempBuild.LastIndexOf("\n\n"), 2);
                    _CreateCharacterDetailEntry("Allies & Organisations", _TempBuild, "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, false);
                }

                //      LANGUAGES
                _TempBuild = "";
                // Languages are joined with commas. The card is created even when the list is
                // empty, leaving an empty body.
                foreach(DS_CharacterSingleJSON.DS_LanguagesLearnt _Language in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.LanguagesLearntData) {
                    if(string.IsNullOrEmpty(_TempBuild) == false) _TempBuild += ", " + _Language.Name;
                    else _TempBuild += _Language.Name;
                }
                _CreateCharacterDetailEntry("Known Languages", _TempBuild, "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, false);

                //      ADDITIONAL PROFICIENCIES
                _TempBuild = string.Join(", ", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ProficiencyData.ToArray());
                // Additional proficiencies are joined the same way and always produce a card.
                _CreateCharacterDetailEntry("Proficiencies", _TempBuild, "", true, ref _TempCharacterDetailsGameObject, ref _TempCharacterDetailsPanel, ref _TempVerticalLayoutGroup, false);
            }

            yield return null;
        }


        /// <summary>
        /// Instantiates one detail card and fills its header, body and notes. The ref parameters
        /// hand the new objects back through the caller's scratch variables.
        /// </summary>
        private void _CreateCharacterDetailEntry(string _Title, string _Details, string _Notes, bool _AddGapAbove, ref GameObject _TempCharacterDetailsGameObject, ref CS_CharacterDetailsPanel _TempCharacterDetailsPanel, ref VerticalLayoutGroup _TempVerticalLayoutGroup, bool _AllowEditing) {
            _TempCharacterDetailsGameObject = Instantiate(CharacterDetailsPrefab, CharacterDetailsScrollParent.transform);
            _TempCharacterDetailsPanel = _TempCharacterDetailsGameObject.GetComponent<CS_CharacterDetailsPanel>();
            if(_AddGapAbove) {
                _TempVerticalLayoutGroup = _TempCharacterDetailsGameObject.GetComponent<VerticalLayoutGroup>();
                // Top padding is forced to 20 only when a gap is requested. Otherwise the prefab's
                // own padding is kept.
                _TempVerticalLayoutGroup.padding.top = 20;
            }

            _TempCharacterDetailsPanel.CharacterDetailHeader.text = _Title;
            _TempCharacterDetailsPanel.CharacterDetailDetails.SetText(_Details);
            // Notes show only when longer than three characters. Every caller in this class passes
            // an empty string, so the notes field is cleared.
            _TempCharacterDetailsPanel.CharacterDetailDMNotes.text = (_Notes.Length > 3) ? string.Format("<color=#8E8E00FF>{0}</color>", _Notes) : "";
            // Callers allow editing on free-text cards such as roleplay notes and personality, and
            // not on derived cards such as alignment, race or classes.
            _TempCharacterDetailsPanel.AllowEdit = _AllowEditing;
        }


        //      SPELLS TAB
        internal IEnumerator LoadSpells(bool _ShowAllSpells, int _CurrentMagicDataIndex, bool _ViewingCustomMagic, bool _DestroyExisting) {
            // Loads one magic list into the spells tab. Class magic is indexed in MagicData and
            // custom magic in MagicAdditionalData. The chosen list is kept in CurrentMagicData,
            // which AddSpell reuses.
            if(_DestroyExisting) {
                foreach(Transform _Child in SpellItemScrollParent.transform) Destroy(_Child.gameObject);
            }

            // For class magic the index is stored as CurrentSpellClass, and it also indexes
            // ClassStats for the help text, so MagicData and ClassStats must line up. Custom magic
            // stores -1.
            if(_ViewingCustomMagic == false) {
                CurrentMagicData = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[_CurrentMagicDataIndex];
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentSpellClass = _CurrentMagicDataIndex;
            }
            else {
                CurrentMagicData = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[_CurrentMagicDataIndex];
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentSpellClass = -1;
            }

            if(CurrentMagicData != null) {
                // The spellcasting ability shows its rules name, or "None" when the stored ability
                // is unknown.
                MagicAbility.StatValue.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(CurrentMagicData.Ability)?.Name ?? "None";
                if(_ViewingCustomMagic == false) {
                    DS_ClassesJSON.DS_ClassData _Class = CS_GlobalData.GlobalDataInstance.ClassListData.GetClass(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_CurrentMagicDataIndex].Name);
                    MagicAbility.StatHelp = (_Class != null) ? _Class.SpellCastingAbilityHelp : "Spellcasting Ability not in Game Set";
                }
                else {
                    // Custom magic help text quotes the raw stored Ability string rather than a
                    // looked-up name.
                    MagicAbility.StatHelp = "Non-Classed magic using " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[_CurrentMagicDataIndex].Ability + " as the Spellcasting Ability.";
                }
                MagicSaveDC.StatValue.text = CurrentMagicData.SaveDC.ToString();
                MagicSaveDC.StatHelp = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MagicStatData[1].Description;
                MagicAttackBonus.StatValue.text = CS_CoreRulesModule.GetIntWithPlusMinusPrefix(CurrentMagicData.AttackBonus);

                // SpecialValue keeps the raw attack bonus, while the text shows it with a sign
                // prefix.
                MagicAttackBonus.SpecialValue = CurrentMagicData.AttackBonus;
                // After this, levels are sorted ascending into a new list, leaving the stored
                // order untouched. Each level section is awaited in turn, so headers always appear
                // in level order.
                MagicAttackBonus.StatHelp = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MagicStatData[2].Description;

                //  ORDER THE SPELLS BY LEVEL
                List<DS_CharacterSingleJSON.DS_MagicSlotData> _NewList = CurrentMagicData.SpellsForLevel.OrderBy(s => s.SpellLevel).ToList();

                //      DISPLAY SPELLS IN A LOOP
                for(int i = 0; i < _NewList.Count; i++) yield return _LoadSpellListForLevel(_NewList[i].SpellLevel, _NewList[i], _ShowAllSpells, _ViewingCustomMagic);
            }

            yield return null;
        }


        /// <summary>
        /// Adds a header and the spell rows for one spell level. Level 0 gets no spacer and no slot
        /// or prepared text. Empty or null spell lists add nothing.
        /// </summary>
        private IEnumerator _LoadSpellListForLevel(int _SpellLevel, DS_CharacterSingleJSON.DS_MagicSlotData _SpellList, bool _ShowAllSpells, bool _ViewingCustomMagic) {
            if(_SpellList.SpellData != null && _SpellList.SpellData.Count > 0) {
                bool _HasSpellsPrepared = false;

                GameObject _TempSpellHeaderGameObject;
                CS_SpellHeaderPanel _TempSpellHeaderPanel;

                if(_SpellLevel == 0) {
                    _TempSpellHeaderGameObject = Instantiate(SpellHeaderPrefab, SpellItemScrollParent.transform);
                    _TempSpellHeaderPanel = _TempSpellHeaderGameObject.GetComponent<CS_SpellHeaderPanel>();
                    // SpellLevelTable is indexed by the level number, so it needs an entry for
                    // every level present.
                    _TempSpellHeaderPanel.SpellLevelTitle.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpellLevelTable[0].Name;
                    _TempSpellHeaderPanel.SpellSlotTitleAndNumber.text = "";
                    _TempSpellHeaderPanel.SpellPreparedTitle.text = "";
                }
                else {
                    Instantiate(PanelSpacerPrefab, SpellItemScrollParent.transform);
                    _TempSpellHeaderGameObject = Instantiate(SpellHeaderPrefab, SpellItemScrollParent.transform);
                    _TempSpellHeaderPanel = _TempSpellHeaderGameObject.GetComponent<CS_SpellHeaderPanel>();
                    _TempSpellHeaderPanel.SpellLevelTitle.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpellLevelTable[_SpellLevel].Name + " Spells";
                    // Slots show current over maximum. For example, 2 of 4 slots read "Slot: 2/4".
                    _TempSpellHeaderPanel.SpellSlotTitleAndNumber.text = "Slot: " + _SpellList.SpellSlots + "/" + _SpellList.SpellSlotsMax;
                    _TempSpellHeaderPanel.SpellPreparedTitle.text = "Prepared";
                }
                _TempSpellHeaderPanel.CurrentMagicData = CurrentMagicData;
                _TempSpellHeaderPanel.CurrentMagicSlotData = _SpellList;
                _TempSpellHeaderPanel.SpellLevel = _SpellLevel;

                GameObject _TempSpellGameObject;
                CS_SpellPanel _TempSpellPanel;

                // Rows are only created when the new header reports its tab as open. A closed tab
                // falls through to the placeholder row below.
                if(_TempSpellHeaderPanel.isTabOpen) {
                    for(int _Index = 0; _Index < _SpellList.SpellData.Count; _Index++) {
                        // A spell is listed when all spells are requested, the level is 0, the
                        // spell is prepared or always prepared, or it is a cantrip. An unprepared
                        // level-2 spell is hidden unless all spells are shown.
                        if(_ShowAllSpells || ((_SpellLevel != 0 && _SpellList.SpellData[_Index].IsPrepared == false && _SpellList.SpellData[_Index].IsAlwaysPrepared == false) == false || _SpellList.SpellData[_Index].IsCantrip)) {
                            _HasSpellsPrepared = true;
                            _TempSpellGameObject = Instantiate(SpellItemPrefab, SpellItemScrollParent.transform);
                            _TempSpellPanel = _TempSpellGameObject.GetComponent<CS_SpellPanel>();

                            // The magic index passed on is the controller's CurrentMagicDataIndex,
                            // not the index LoadSpells received.
                            _TempSpellPanel.PopulatePanel(_SpellLevel, CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.CurrentMagicDataIndex, _ViewingCustomMagic, _SpellList, _SpellList.SpellData[_Index], CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, _TempSpellHeaderPanel);
                        }
                    }
                }

                // Any level with no listed rows, including a closed one, gets a grey "No Spells
                // Prepared" row.
                if(_HasSpellsPrepared == false) {
                    _TempSpellGameObject = Instantiate(SpellItemPrefab, SpellItemScrollParent.transform);
                    _TempSpellPanel = _TempSpellGameObject.GetComponent<CS_SpellPanel>();

                    _TempSpellPanel.PopulatePanel("<i><color=#747474FF>No Spells Prepared at this Level</color></i>");
                }
            }

            yield return null;
        }


        /// <summary>
        /// Loads one list of features or traits. Index -3 is race traits, -2 sub-race traits, -1
        /// additional feats and traits, and 0 or above a class by position. The index is stored as
        /// CurrentEnhancementIndex, which AddEnhancement reads.
        /// </summary>
        internal IEnumerator LoadEnhancements(bool _ShowAllFeaturesAndTraits, int _EnhancementIndex, bool _DestroyExisting) {
            if(_DestroyExisting) {
                foreach(Transform _Child in TraitFeatureScrollParent.transform) Destroy(_Child.gameObject);
            }
            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex = _EnhancementIndex;

            // Each section is drawn only when its list is non-empty; an empty list leaves the tab
            // blank.
            if(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex == -3) {
                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.RaceTraitData.Count > 0) {
                    yield return _LoadEnhancementSection(0, RaceTraitPrefab, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Race + " " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[10], CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.RaceTraitData, _ShowAllFeaturesAndTraits);
                }
            }
            else if(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex == -2) {
                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SubRaceTraitData.Count > 0) {
                    yield return _LoadEnhancementSection(1, SubRaceTraitPrefab, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubRace + " " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[10], CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SubRaceTraitData, _ShowAllFeaturesAndTraits);
                }
            }
            else if(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex == -1) {
                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AdditionalFeatsAndTraitData.Count > 0) {
                    yield return _LoadEnhancementSection(2, ClassFeaturePrefab, "Additional " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[11], CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AdditionalFeatsAndTraitData, _ShowAllFeaturesAndTraits);
                }
            }
            else if(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures.Count) {
                // A null feature list for that class is replaced with an empty one before it is
                // counted. A class index at or beyond ClassFeatures.Count shows nothing.
                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex].ClassFeatureData == null) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex].ClassFeatureData = new List<DS_CharacterSingleJSON.DS_EnhancementData>();

                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex].ClassFeatureData.Count > 0) {
                    // The header takes the class name from ClassStats at the same index, so
                    // ClassFeatures and ClassStats must stay parallel.
                    yield return _LoadEnhancementSection(2, ClassFeaturePrefab, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex].Name + " " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[12], CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex].ClassFeatureData, _ShowAllFeaturesAndTraits);
                }
            }

            yield return null;
        }


        /// <summary>
        /// Draws a titled section of trait or feature panels. Type 0 uses race trait panels, 1
        /// sub-race panels and 2 class feature panels. Unless all are shown, passive entries are
        /// skipped, and the section appears only if at least one entry is not passive.
        /// </summary>
        private IEnumerator _LoadEnhancementSection(int _Type, GameObject _Prefab, string _Header, List<DS_CharacterSingleJSON.DS_EnhancementData> _RaceTraitFeatureList, bool _ShowAllFeaturesAndTraits) {
            if(_RaceTraitFeatureList != null) {
                bool _ShowShowSection = false;
                if(_ShowAllFeaturesAndTraits == false) {
                    for(int _Index = 0; _Index < _RaceTraitFeatureList.Count; _Index++) {
                        if(_RaceTraitFeatureList[_Index].IsPassive == false) {
                            _ShowShowSection = true;
                            break;
                        }
                    }
                }
                else {
                    _ShowShowSection = true;
                }
                if(_ShowShowSection) {
                    GameObject _TempHeaderGameObject = Instantiate(GenericSubHeaderPrefab, TraitFeatureScrollParent.transform);
                    // The sub-header prefab must have a TextMeshProUGUI on its root to take the
                    // section title.
                    _TempHeaderGameObject.GetComponent<TextMeshProUGUI>().text = _Header;

                    GameObject _TempTrailFeatureGameObject = null;

                    if(_Type == 0) {
                        for(int _Index = 0; _Index < _RaceTraitFeatureList.Count; _Index++) {
                            if(_ShowAllFeaturesAndTraits == false && _RaceTraitFeatureList[_Index].IsPassive) continue;

                            _TempTrailFeatureGameObject = Instantiate(_Prefab, TraitFeatureScrollParent.transform);
                            CS_RaceTraitPanel _TempRaceTraitPanel = _TempTrailFeatureGameObject.GetComponent<CS_RaceTraitPanel>();

                            _TempRaceTraitPanel.PopulatePanel(_RaceTraitFeatureList[_Index]);
                            // A spacer follows every panel, including the last, in all three
                            // section types.
                            Instantiate(PanelSpacerPrefab, TraitFeatureScrollParent.transform);
                        }
                    }
                    else if(_Type == 1) {
                        for(int _Index = 0; _Index < _RaceTraitFeatureList.Count; _Index++) {
                            if(_ShowAllFeaturesAndTraits == false && _RaceTraitFeatureList[_Index].IsPassive) continue;

                            _TempTrailFeatureGameObject = Instantiate(_Prefab, TraitFeatureScrollParent.transform);
                            CS_SubRaceTraitPanel _TempSubRaceTraitPanel = _TempTrailFeatureGameObject.GetComponent<CS_SubRaceTraitPanel>();

                            _TempSubRaceTraitPanel.PopulatePanel(_RaceTraitFeatureList[_Index]);
                            Instantiate(PanelSpacerPrefab, TraitFeatureScrollParent.transform);
                        }
                    }
                    else if(_Type == 2) {
                        for(int _Index = 0; _Index < _RaceTraitFeatureList.Count; _Index++) {
                            if(_ShowAllFeaturesAndTraits == false && _RaceTraitFeatureList[_Index].IsPassive) continue;

                            _TempTrailFeatureGameObject = Instantiate(_Prefab, TraitFeatureScrollParent.transform);
                            CS_ClassFeaturePanel _TempClassFeaturePanel = _TempTrailFeatureGameObject.GetComponent<CS_ClassFeaturePanel>();

                            _TempClassFeaturePanel.PopulatePanel(_RaceTraitFeatureList[_Index]);
                            Instantiate(PanelSpacerPrefab, TraitFeatureScrollParent.transform);
                        }
                    }
                }
            }

            yield return null;
        }


        /// <summary>
        /// Creates one panel per quest in QuestData order, skipping archived quests unless they are
        /// requested.
        /// </summary>
        internal IEnumerator LoadQuests(bool _ShowArchivedQuests, bool _DestroyExisting) {
            if(_DestroyExisting) {
                foreach(Transform _Child in QuestScrollParent.transform) Destroy(_Child.gameObject);
            }

            for(int _Index = 0; _Index < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData.Count; _Index++) {
                if(_ShowArchivedQuests == false && CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].IsArchived) continue;

                GameObject _TempQuestGameObject = Instantiate(QuestPrefab, QuestScrollParent.transform);
                CS_QuestPanel _TempQuestPanel = _TempQuestGameObject.GetComponent<CS_QuestPanel>();

                //      QUEST DETAILS

                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].IsArchived == false) {
                    // In every case DM notes take priority over user notes as the quest details.
                    // Completed quests are fully greyed; failed, on-hold and in-progress quests
                    // colour only the status word.
                    switch(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].Status) {
                        case ENUM_QuestStatusType.Completed:
                            _TempQuestPanel.QuestHeader.text = "<color=#747474FF>" + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].Name + "</color>";
                            _TempQuestPanel.QuestStatus.text = "<color=#747474FF>Completed</color>";
                            _TempQuestPanel.QuestDetails.text = "<color=#747474FF>" + ((string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].DMNotes) ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].UserNotes : CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].DMNotes)) + "</color>";
                            break;
                        case ENUM_QuestStatusType.Failed:
                            _TempQuestPanel.QuestHeader.text = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].Name;
                            _TempQuestPanel.QuestStatus.text = "<color=red>Failed</color>";
                            _TempQuestPanel.QuestDetails.text = (string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].DMNotes) ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].UserNotes : CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].DMNotes);
                            break;
                        case ENUM_QuestStatusType.OnHold:
                            _TempQuestPanel.QuestHeader.text = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].Name;
                            _TempQuestPanel.QuestStatus.text = "<color=blue>On Hold</color>";
                            _TempQuestPanel.QuestDetails.text = (string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].DMNotes) ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].UserNotes : CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].DMNotes);
                            break;
                        case ENUM_QuestStatusType.None:
                        // Any status without its own case, including None, is shown as "In
                        // Progress".
                        default:
                            _TempQuestPanel.QuestHeader.text = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].Name;
                            _TempQuestPanel.QuestStatus.text = "<color=green>In Progress</color>";
                            _TempQuestPanel.QuestDetails.text = (string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].DMNotes) ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].UserNotes : CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].DMNotes);
                            break;
                    }
                }
                else {
                    // Archived quests are greyed and labelled "Archived", whatever their stored
                    // status.
                    _TempQuestPanel.QuestHeader.text = "<color=#747474FF>"+ CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].Name + "</color>";
                    _TempQuestPanel.QuestStatus.text = "<color=#747474FF>Archived</color>";
                    _TempQuestPanel.QuestDetails.text = "<color=#747474FF>"+ (string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].DMNotes)? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].UserNotes: CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].DMNotes) + "</color>";
                }

                //      STYLE
                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].FromGM != ENUM_QuestType.None && CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index].FromGM != ENUM_QuestType.UserCreated) _TempQuestPanel.QuestHeader.fontStyle |= FontStyles.Underline;
                else _TempQuestPanel.QuestHeader.fontStyle &= ~FontStyles.Underline;

                //      SET VALUES FOR POINTER VIEWERS
                _TempQuestPanel.QuestData = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuestData[_Index];
                // The panel keeps references to the quest and the character, not copies of their
                // text, so its viewers read live data.
                _TempQuestPanel.CharacterDetailData = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle;
            }

            yield return null;
        }


        /// <summary>
        /// Creates note panels in NoteData order. Archived notes are skipped unless requested, and
        /// QuickPhoto notes are always skipped. Details and GM text are set only when non-empty, so
        /// otherwise the prefab's texts remain.
        /// </summary>
        internal IEnumerator LoadNotes(bool _ShowArchivedNotes, bool _DestroyExisting) {
            if(_DestroyExisting) {
                foreach(Transform _Child in NoteScrollParent.transform) Destroy(_Child.gameObject);
            }

            for(int _Index = 0; _Index < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData.Count; _Index++) {
                if(_ShowArchivedNotes == false && CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index].IsArchived) continue;
                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index].NoteType == ENUM_NoteType.QuickPhoto) continue;

                GameObject _TempNoteGameObject = Instantiate(NotePrefab, NoteScrollParent.transform);
                CS_NotesPanel _TempNotePanel = _TempNoteGameObject.GetComponent<CS_NotesPanel>();

                //      NOTE DETAILS

                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index].IsArchived) {
                    _TempNotePanel.NoteHeader.text = "<color=#747474FF>" + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index].Name + "</color>";
                    if(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index].UserNotes) == false) _TempNotePanel.NoteDetails.text = "<color=#747474FF>" + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index].UserNotes + "</color>";
                    if(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index].DMNotes) == false) _TempNotePanel.NoteGM.text = "<color=#747474FF><size=12>From GM:<br></size><indent=20px>" + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index].DMNotes + "</color>";
                }
                else {
                    _TempNotePanel.NoteHeader.text = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index].Name;
                    if(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index].UserNotes) == false) _TempNotePanel.NoteDetails.text = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index].UserNotes;
                    if(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index].DMNotes) == false) _TempNotePanel.NoteGM.text = "<size=12>From GM:<br></size><indent=20px>" + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index].DMNotes;
                }

                //      STYLE
                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index].NoteType != ENUM_NoteType.None && CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index].NoteType != ENUM_NoteType.UserCreated) _TempNotePanel.NoteHeader.fontStyle |= FontStyles.Underline;
                else _TempNotePanel.NoteHeader.fontStyle &= ~FontStyles.Underline;

                //      SET VALUES FOR POINTER VIEWERS
                _TempNotePanel.NoteData = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData[_Index];
                // Notes are underlined when their type is neither None nor UserCreated. The flag
                // is cleared in every other case, so the header style depends only on the note.
                _TempNotePanel.CharacterDetailData = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle;
            }

            yield return null;
        }


        //      UPDATES
        internal int AddEquipment(int _StorageID, DS_EquipmentJSON.DS_EquipmentItemData _EquipmentToAdd, int _Quantity, bool _IsKnown, bool _IsCostKnown, string _OverrideName, bool _UpdateLocalNetworkData) {
            // Adds a quantity of equipment to one storage. It merges into a matching stack or
            // appends a new entry, optionally syncs the network copies of this character, restarts
            // the equipment view and saves both character lists.
            int _FinalQty = 0;

            if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage == null) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage = new List<DS_CharacterSingleJSON.DS_StorageData>();
            // A character with no storage gets a default "Self" storage with a maximum load of
            // 133. A first storage with an empty name is renamed "Self".
            if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage.Count <= 0) {
                var _LoadData = new DS_CharacterSingleJSON.DS_StorageData();
                _LoadData.StorageType = ENUM_StorageType.Self;
                _LoadData.StorageName = "Self";
                _LoadData.MaxLoad_Int = 133f;
                _LoadData.Description = "The maximum you can carry.";
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage.Add(_LoadData);
            }
            else if(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[0].StorageName)) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[0].StorageName = "Self";

            // _StorageID must be a valid index; right after the default storage is created, only
            // index 0 exists.
            if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[_StorageID].StorageItems == null) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[_StorageID].StorageItems = new List<DS_CharacterSingleJSON.DS_StorageItemData>();
            bool _ItemInInventory = false;
            foreach(DS_CharacterSingleJSON.DS_StorageItemData _StorageList in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[_StorageID].StorageItems) {
                // A stack matches when its LookupName equals the equipment name, and either its
                // Name equals the equipment name or override name, or both the override and the
                // stored name equal UnknownName. For example, adding 5 to a matched stack of 3
                // gives 8.
                if(_StorageList.LookupName == _EquipmentToAdd.Name && ((_StorageList.Name == _EquipmentToAdd.Name || _StorageList.Name == _OverrideName) || (_OverrideName == _EquipmentToAdd.UnknownName && _StorageList.Name == _EquipmentToAdd.UnknownName))) {
                    _StorageList.Qty += _Quantity;
                    _FinalQty = _StorageList.Qty;
                    _ItemInInventory = true;
                    break;
                }
            }

            if(_ItemInInventory == false) {
                var _LoadData = new DS_CharacterSingleJSON.DS_StorageItemData();
                _LoadData.LookupName = _EquipmentToAdd.Name;
                // A known item takes the override name unless the override equals UnknownName, in
                // which case it takes the real name. An unknown item always takes the override.
                // For example, known with override "Ring of X" stores "Ring of X".
                _LoadData.Name = _IsKnown ? _EquipmentToAdd.UnknownName != _OverrideName? _OverrideName : _EquipmentToAdd.Name : _OverrideName;
                _LoadData.Qty = _Quantity;
                // An item whose real name equals its unknown name counts as known even when added
                // as unknown.
                _LoadData.IsKnown = (_IsKnown || _EquipmentToAdd.Name == _EquipmentToAdd.UnknownName);
                _LoadData.IsCostKnown = _IsCostKnown;
                _FinalQty = _LoadData.Qty;
                // ActionData starts empty. The next equipment load resizes it to the game set's
                // action count.
                _LoadData.ActionData = new List<DS_CharacterSingleJSON.DS_StorageItemActionData>();
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[_StorageID].StorageItems.Add(_LoadData);
            }

            // When requested, any local player entry whose sheet has this CharacterID is pointed
            // at the active character. The connected-player entry with the same unique ID is then
            // pointed at it too.
            if(_UpdateLocalNetworkData == true && CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count > 0) {
                string _MyPlayerID = null;
                foreach(CS_ConnectedPlayerData _ConnectedPlayerDataMe in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers) if(_ConnectedPlayerDataMe.CharacterSheet != null && _ConnectedPlayerDataMe.CharacterSheet.CharacterID == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID) {
                        _ConnectedPlayerDataMe.CharacterSheet = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle;
                        _MyPlayerID = _ConnectedPlayerDataMe.CharacterUniqueID;
                        break;
                    }

                if(_MyPlayerID != null) foreach(CS_ConnectedPlayerData _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList) if(_ConnectedPlayerData.CharacterSheet != null && _ConnectedPlayerData.CharacterUniqueID == _MyPlayerID) {
                            _ConnectedPlayerData.CharacterSheet = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle;
                            break;
                        }
            }

            // StartCoroutine runs the view change up to its first yield before the saves below
            // execute.
            StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.ChangeEquipmentView(false));
            CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON();

            return 0;
        }

        /// <summary>
        /// Adds a spell to CurrentMagicData, the list loaded by the last LoadSpells call. A spell
        /// whose name is already anywhere in that list is rejected with a message.
        /// </summary>
        internal void AddSpell(DS_SpellsJSON.DS_SpellData _SpellToAdd, int _ForceLevel) {
            //      CHECK IF SPELL IS ALREADY IN SPELL BOOK
            bool _SpellInSpellBook = false;

            if(CurrentMagicData == null) CurrentMagicData = new DS_CharacterSingleJSON.DS_MagicData();
            if(CurrentMagicData.SpellsForLevel == null) CurrentMagicData.SpellsForLevel = new List<DS_CharacterSingleJSON.DS_MagicSlotData>();

            // The duplicate check covers every level, so one spell name can sit at only one level
            // of the list.
            foreach(DS_CharacterSingleJSON.DS_MagicSlotData _LevelList in CurrentMagicData.SpellsForLevel) {
                foreach(DS_CharacterSingleJSON.DS_MagicSlotSpellData _SpellSlot in _LevelList.SpellData) {
                    if(_SpellSlot.Name == _SpellToAdd.Name) {
                        _SpellInSpellBook = true;
                        break;
                    }
                }
                if(_SpellInSpellBook == true) break;
            }
            if(_SpellInSpellBook == true) {
                CS_DialogModule.DialogController.DisplayInformationBox(_SpellToAdd.Name + " IS ALREADY IN YOUR SPELL BOOK", 0.0f);
            }
            else {
                // For custom magic, the spell goes at _ForceLevel. That level's entry is created
                // if missing, and the spell is flagged as a cantrip when the level is 0.
                if(CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.ViewingCustomMagic) {
                    bool _SpellInSpellLevel = false;
                    DS_CharacterSingleJSON.DS_MagicSlotSpellData _MagicSlotSpellData = new DS_CharacterSingleJSON.DS_MagicSlotSpellData();
                    foreach(DS_CharacterSingleJSON.DS_MagicSlotData _SpellLevelsForLevel in CurrentMagicData.SpellsForLevel) {
                        if(_SpellLevelsForLevel.SpellLevel == _ForceLevel) {
                            if(_SpellLevelsForLevel.SpellData == null) _SpellLevelsForLevel.SpellData = new List<DS_CharacterSingleJSON.DS_MagicSlotSpellData>();
                            _MagicSlotSpellData.Name = _SpellToAdd.Name;
                            _MagicSlotSpellData.IsCantrip = _ForceLevel == 0;
                            _SpellLevelsForLevel.SpellData.Add(_MagicSlotSpellData);
                            _SpellInSpellLevel = true;
                            break;
                        }
                    }
                    // A new level is appended at the end of the list and then found by the search.
                    // Order does not matter, because LoadSpells sorts levels for display.
                    if(_SpellInSpellLevel == false) {
                        DS_CharacterSingleJSON.DS_MagicSlotData _NewLevel = new DS_CharacterSingleJSON.DS_MagicSlotData();
                        _NewLevel.SpellLevel = _ForceLevel;
                        CurrentMagicData.SpellsForLevel.Add(_NewLevel);
                        foreach(DS_CharacterSingleJSON.DS_MagicSlotData _SpellLevelsForLevel in CurrentMagicData.SpellsForLevel) {
                            if(_SpellLevelsForLevel.SpellLevel == _ForceLevel) {
                                if(_SpellLevelsForLevel.SpellData == null) _SpellLevelsForLevel.SpellData = new List<DS_CharacterSingleJSON.DS_MagicSlotSpellData>();
                                _MagicSlotSpellData.Name = _SpellToAdd.Name;
                                _MagicSlotSpellData.IsCantrip = _ForceLevel == 0;
                                _SpellLevelsForLevel.SpellData.Add(_MagicSlotSpellData);
                                break;
                            }
                        }
                    }
                    CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON();
                }
                else {
                    // For class magic, _ForceLevel is ignored. The level comes from the first
                    // class spell list, of a class the character has, that names the spell. If no
                    // list names it, nothing is added, shown or saved.
                    foreach(DS_ClassSpellsJSON.DS_ClassSpellData _ClassSpellData in CS_GlobalData.GlobalDataInstance.ClassSpellListData.ClassSpellsJSON.ClassSpellData) {
                        foreach(DS_CharacterSingleJSON.DS_ClassesData _ClassStats in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats) {
                            if(_ClassSpellData.Name == _ClassStats.Name) {
                                foreach(DS_ClassSpellsJSON.DS_ClassSpellsByLevel _ClassSpellLevel in _ClassSpellData.ClassSpells) {
                                    foreach(string _SpellCanCast in _ClassSpellLevel.SpellName) {
                                        if(_SpellCanCast == _SpellToAdd.Name) {
                                            bool _SpellInSpellLevel = false;
                                            DS_CharacterSingleJSON.DS_MagicSlotSpellData _MagicSlotSpellData = new DS_CharacterSingleJSON.DS_MagicSlotSpellData();
                                            foreach(DS_CharacterSingleJSON.DS_MagicSlotData _SpellLevelsForLevel in CurrentMagicData.SpellsForLevel) {
                                                if(_SpellLevelsForLevel.SpellLevel == _ClassSpellLevel.Level) {
                                                    if(_SpellLevelsForLevel.SpellData == null) _SpellLevelsForLevel.SpellData = new List<DS_CharacterSingleJSON.DS_MagicSlotSpellData>();
                                                    _MagicSlotSpellData.Name = _SpellToAdd.Name;
                                                    _MagicSlotSpellData.IsCantrip = _ClassSpellLevel.Level == 0;
                                                    _SpellLevelsForLevel.SpellData.Add(_MagicSlotSpellData);
                                                    _SpellInSpellLevel = true;
                                                    break;
                                                }
                                            }
                                            if(_SpellInSpellLevel == false) {
                                                DS_CharacterSingleJSON.DS_MagicSlotData _NewLevel = new DS_CharacterSingleJSON.DS_MagicSlotData();
                                                _NewLevel.SpellLevel = _ClassSpellLevel.Level;
                                                CurrentMagicData.SpellsForLevel.Add(_NewLevel);
                                                foreach(DS_CharacterSingleJSON.DS_MagicSlotData _SpellLevelsForLevel in CurrentMagicData.SpellsForLevel) {
                                                    if(_SpellLevelsForLevel.SpellLevel == _ClassSpellLevel.Level) {
                                                        if(_SpellLevelsForLevel.SpellData == null) _SpellLevelsForLevel.SpellData = new List<DS_CharacterSingleJSON.DS_MagicSlotSpellData>();
                                                        _MagicSlotSpellData.Name = _SpellToAdd.Name;
                                                        _MagicSlotSpellData.IsCantrip = _ClassSpellLevel.Level == 0;
                                                        _SpellLevelsForLevel.SpellData.Add(_MagicSlotSpellData);
                                                        break;
                                                    }
                                                }
                                            }
                                            CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                                            CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON();
                                            // Returning here stops after the first match, so a
                                            // spell in several class lists is added once.
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Adds an enhancement to the list chosen by CurrentEnhancementIndex: -3 race traits, -2
        /// sub-race traits, -1 additional feats and traits, 0 or above the class at that index.
        /// Duplicates by name are refused with a message.
        /// </summary>
        internal void AddEnhancement(DS_EnhancementsJSON.DS_EnhancementsData _EnhancementToAdd) {
            //      CHECK IF ENHANCEMENT IS ALREADY ADDED
            bool _EnhancementAlreadyAdded = false;

            //      RACIAL TRAIT LIST
            if(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex == -3) {
                // Each target list is created when null, so the duplicate scan and the later Add
                // never see a null list.
                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.RaceTraitData == null) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.RaceTraitData = new List<DS_CharacterSingleJSON.DS_EnhancementData>();
                foreach(DS_CharacterSingleJSON.DS_EnhancementData _RaceTraitData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.RaceTraitData) {
                    if(_RaceTraitData.Name == _EnhancementToAdd.Name) {
                        _EnhancementAlreadyAdded = true;
                        break;
                    }
                    if(_EnhancementAlreadyAdded) break;
                }
            }
            //      SUB-RACIAL TRAIT LIST
            if(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex == -2) {
                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SubRaceTraitData == null) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SubRaceTraitData = new List<DS_CharacterSingleJSON.DS_EnhancementData>();
                foreach(DS_CharacterSingleJSON.DS_EnhancementData _SubRaceTraitData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SubRaceTraitData) {
                    if(_SubRaceTraitData.Name == _EnhancementToAdd.Name) {
                        _EnhancementAlreadyAdded = true;
                        break;
                    }
                    if(_EnhancementAlreadyAdded) break;
                }
            }

            //      ADDITIONAL FEATS AND TRAITS
            if(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex == -1) {
                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AdditionalFeatsAndTraitData == null) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AdditionalFeatsAndTraitData = new List<DS_CharacterSingleJSON.DS_EnhancementData>();
                foreach(DS_CharacterSingleJSON.DS_EnhancementData _AdditionalFeatsAndTraitData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AdditionalFeatsAndTraitData) {
                    if(_AdditionalFeatsAndTraitData.Name == _EnhancementToAdd.Name) {
                        _EnhancementAlreadyAdded = true;
                        break;
                    }
                    if(_EnhancementAlreadyAdded) break;
                }
            }

            //      CLASS FEATURES & TRAITS
            if(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex >= 0) {
                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures == null) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures = new List<DS_CharacterSingleJSON.DS_ClassEnhancementData>();
                // ClassFeatures is padded with empty entries up to the number of classes. For
                // example, two classes and one feature entry gives one added entry, so the index
                // below is valid.
                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count > CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures.Count) {
                    int _LoopCount = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count - CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures.Count;
                    while(_LoopCount > 0) {
                        DS_CharacterSingleJSON.DS_ClassEnhancementData _NewClassEnhancementData = new DS_CharacterSingleJSON.DS_ClassEnhancementData();
                        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures.Add(_NewClassEnhancementData);
                        _LoopCount--;
                    }
                }

                if(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex].ClassFeatureData == null) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex].ClassFeatureData = new List<DS_CharacterSingleJSON.DS_EnhancementData>();
                foreach(DS_CharacterSingleJSON.DS_EnhancementData _ClassEnhancementData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex].ClassFeatureData) {
                    if(_ClassEnhancementData.Name == _EnhancementToAdd.Name) {
                        _EnhancementAlreadyAdded = true;
                        break;
                    }
                    if(_EnhancementAlreadyAdded) break;
                }
            }

            // The enhancement must appear in a game-set group named after one of the character's
            // classes, named "All", or with an empty name. This holds even when the target is a
            // race or sub-race list.
            if(_EnhancementAlreadyAdded == false) {
                foreach(DS_ClassEnhancementsJSON.DS_ClassEnhancementsData _ClassEnhancementData in CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.ClassEnhancementsJSON.ClassEnhancementsData) {
                    foreach(DS_CharacterSingleJSON.DS_ClassesData _ClassStats in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats) {
                        if(_ClassEnhancementData.Name == _ClassStats.Name || _ClassEnhancementData.Name == "All" || string.IsNullOrEmpty(_ClassEnhancementData.Name)) {
                            foreach(DS_ClassEnhancementsJSON.DS_ClassEnhancementsByLevel _EnhancementsByLevelList in _ClassEnhancementData.ClassEnhancements) {
                                foreach(DS_ClassEnhancementsJSON.DS_ClassEnhancementsByLevelDetails _EnhancementsDetails in _EnhancementsByLevelList.EnhancementDetails) {
                                    if(_EnhancementsDetails.Name == _EnhancementToAdd.Name) {
                                        DS_CharacterSingleJSON.DS_EnhancementData _NewClassEnhancementData = new DS_CharacterSingleJSON.DS_EnhancementData();
                                        _NewClassEnhancementData.Name = _EnhancementToAdd.Name;
                                        _NewClassEnhancementData.IsPassive = _EnhancementToAdd.IsPassive;
                                        // Uses left starts equal to the starting maximum, so a new
                                        // feature begins fully charged.
                                        _NewClassEnhancementData.UsesMax = _EnhancementToAdd.StartingUsesMax;
                                        _NewClassEnhancementData.UsesLeft = _EnhancementToAdd.StartingUsesMax;
                                        _NewClassEnhancementData.UsesReset = _EnhancementToAdd.UsesReset;

                                        // The switch sends the new entry to the same list whose
                                        // duplicate check ran above.
                                        switch(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex) {
                                            case -3:
                                                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.RaceTraitData.Add(_NewClassEnhancementData);
                                                break;
                                            case -2:
                                                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SubRaceTraitData.Add(_NewClassEnhancementData);
                                                break;
                                            case -1:
                                                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AdditionalFeatsAndTraitData.Add(_NewClassEnhancementData);
                                                break;
                                            default:
                                                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentEnhancementIndex].ClassFeatureData.Add(_NewClassEnhancementData);
                                                break;
                                        }

                                        // After saving, the enhancement view is restarted and the
                                        // method returns, so only the first matching game-set
                                        // entry is used.
                                        CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                                        CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON();
                                        StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.ChangeEnhancementClassView(false));
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else CS_DialogModule.DialogController.DisplayInformationBox(_EnhancementToAdd.Name + " IS ALREADY ONE OF YOUR ENHANCEMENTS", 0.0f);
        }



        //      SET COLOURS & PORTRAIT
        public void CalculateLevelChange(DS_CharacterSingleJSON.DS_CharacterDetailData _CharacterDetailData) {
            // Sums all class levels and compares the total and the XP against XPLevelData to
            // decide whether a level up or level down is pending. It then shows a dialog and
            // toggles the controller's level button.
            int _Level = 0;
            bool _LevelUp = false;
            bool _LevelDown = false;

            foreach(DS_CharacterSingleJSON.DS_ClassesData _CharacterClassData in _CharacterDetailData.PersonalDetails.ClassStats) _Level += _CharacterClassData.Level;

            //      CHECK IF THE CHAR IS AT THE LEVEL CAP AND AT OR ABOVE EXP FOR LEVEL CAP
            if(_Level == CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData[CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData.Count - 1].Level && _CharacterDetailData.PersonalDetails.Experience >= CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData[CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData.Count - 1].Experience) {
                _LevelUp = false;
                _LevelDown = false;
            }
            else {
                for(int _Index = 0; _Index < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData.Count - 1; _Index++) {
                    // Each row whose Level equals the total is checked. XP below that row's
                    // threshold means level down, and XP at or above the next row's threshold
                    // means level up. With rows (2, 300) and (3, 900): level 2 with 250 XP goes
                    // down, with 950 goes up, and with 500 shows nothing.
                    if(_Level == CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData[_Index].Level && _CharacterDetailData.PersonalDetails.Experience < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData[_Index].Experience) {
                        _LevelUp = false;
                        _LevelDown = true;
                        break;
                    }
                    if(_Level == CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData[_Index].Level && _CharacterDetailData.PersonalDetails.Experience >= CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData[_Index + 1].Experience) {
                        _LevelUp = true;
                        _LevelDown = false;
                        break;
                    }
                }
            }

            // The dialog appears only when the button was hidden, the sheet is a plain Character,
            // and a change is pending. Repeated reloads therefore show it once per change, while
            // the button is updated for every sheet type.
            if(CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.LevelUpButton.gameObject.activeSelf == false && _CharacterDetailData.PlayingCharacterType == ENUM_PlayingCharacterType.Character && (_LevelUp || _LevelDown)) {
                if(_LevelUp) CS_DialogModule.DialogController.DisplayInformationBox("<color=green><b>LEVEL UP TO L" + (_Level + 1) + "</b></color><br>Go into the Character Creator to Level Up " + _CharacterDetailData.CharacterName, 0);
                else if(_LevelDown) CS_DialogModule.DialogController.DisplayInformationBox("<color=red><b>LEVEL DOWN TO L" + (_Level - 1) + "</b></color><br>Go into the Character Creator to Level Down " + _CharacterDetailData.CharacterName, 0);
            }
            CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.LevelUpButton.gameObject.SetActive(_LevelUp || _LevelDown);
        }


        /// <summary>
        /// Plays the hit display only when the unique ID belongs to one of this client's own
        /// players, and at most once per call.
        /// </summary>
        internal void PlayAnimationForCharacter(string _CharacterUniqueID, CS_GlobalCollections.ENUM_HitDisplayType _DisplayType, int _DisplayValue, string _DisplayMessage) {
            foreach(CS_ConnectedPlayerData _ConnectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers) if(_ConnectedPlayerData.CharacterUniqueID == _CharacterUniqueID) {
                    HitDisplay.DoHitDisplayType(_DisplayType, _DisplayValue, _DisplayMessage);
                    break;
                }
        }


        /// <summary>
        /// Redraws only what a networked stack change touches. Ability changes do nothing here, and
        /// types without a case are ignored.
        /// </summary>
        internal void RefreshStackFromNetworkUpdate(CS_StackingModule.ENUM_StackType _StackType) {

            switch(_StackType) {
                case CS_StackingModule.ENUM_StackType.Condition:
                    MainStatPanel.UpdateConditionDisplayPanels();
                    break;
                case CS_StackingModule.ENUM_StackType.Ability:
                    break;
                case CS_StackingModule.ENUM_StackType.HitPoint:
                    // All four hit point and hit dice types rerun the full hit and condition
                    // loader.
                    StartCoroutine(LoadHitConditionPanel());
                    break;
                case CS_StackingModule.ENUM_StackType.HitPointMax:
                    StartCoroutine(LoadHitConditionPanel());
                    break;
                case CS_StackingModule.ENUM_StackType.HitDice:
                    StartCoroutine(LoadHitConditionPanel());
                    break;
                case CS_StackingModule.ENUM_StackType.HitDiceMax:
                    StartCoroutine(LoadHitConditionPanel());
                    break;
                case CS_StackingModule.ENUM_StackType.ACChange:
                    // Armour class is written as the plain number, base plus stack value. For
                    // example, 15 plus 2 reads "17".
                    ArmourClassPanel.StatValue.text = (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ArmourClass + CS_StackingModule.GetStackValue(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.ACChange, "", 0)).ToString();
                    break;
                case CS_StackingModule.ENUM_StackType.Inspiration:
                    InspirationPanel.StatValue.text = (CS_StackingModule.StackExists(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.Inspiration, "") == true) ? "<color=green>Yes</color>" : "<color=white>No</color>";
                    break;
            }
        }


        /// <summary>
        /// Turns _CurrentCharacterSingle into a shape or polymorph of the active character, using
        /// the monster's armour class, speed, hit points and abilities. The character's
        /// proficiency, alignment, XP, abilities and skills are captured first, with ability and
        /// skill entries cloned, so they can be carried over afterwards.
        /// </summary>
        internal static void SetShapePolymorphDetails(DS_CharacterSingleJSON.DS_CharacterDetailData _CurrentCharacterSingle, DS_MonstersJSON.DS_MonsterData _MonsterData, bool _IsShape) {
            int _ProficiencyBonus = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus;
            string _Alignment = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Alignment;
            int _XP = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience;
            List<DS_CharacterSingleJSON.DS_AbilitiesData> _AbilityData = new List<DS_CharacterSingleJSON.DS_AbilitiesData>();
            List<DS_CharacterSingleJSON.DS_SkillsData> _SkillData = new List<DS_CharacterSingleJSON.DS_SkillsData>();
            foreach(DS_CharacterSingleJSON.DS_AbilitiesData _Ability in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData) _AbilityData.Add((DS_CharacterSingleJSON.DS_AbilitiesData) _Ability.Clone());
            foreach(DS_CharacterSingleJSON.DS_SkillsData _Skill in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData) _SkillData.Add((DS_CharacterSingleJSON.DS_SkillsData) _Skill.Clone());

            // The revert ID always points at the untransformed character. If A becomes B, B's
            // revert ID is A; if B then becomes C, C's revert ID is still A.
            if(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID)) _CurrentCharacterSingle.ShapesRevertCharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;
            else _CurrentCharacterSingle.ShapesRevertCharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID;

            _CurrentCharacterSingle.CurrentShapeCharacterID = "";

            // _IsShape picks KnownShape, otherwise Polymorph; the carry-over rules below depend on
            // this type.
            _CurrentCharacterSingle.PlayingCharacterType = _IsShape ? ENUM_PlayingCharacterType.KnownShape : ENUM_PlayingCharacterType.Polymorph;
            _CurrentCharacterSingle.CombatStats.ArmourClass = _MonsterData.AC;
            _CurrentCharacterSingle.CombatStats.SpeedData = _MonsterData.SpeedData;

            _CurrentCharacterSingle.HitStats.HitPointsMax = _MonsterData.HP;
            _CurrentCharacterSingle.HitStats.HitPointsLeft = _MonsterData.HP;
            _CurrentCharacterSingle.AbilityData = _MonsterData.AbilityData;

            //  BUILD THE ROLEPLAY NOTES FROM THE MONSTER STATS
            StringBuilder _StringBuilder = new StringBuilder();
            // The roleplay notes are rebuilt from the monster's stat blocks, section by section in
            // this fixed order, replacing any earlier notes.
            CS_MonsterDetailPanel.BreakdownStats(_StringBuilder, "SAVES", _MonsterData.SaveData, true);
            CS_MonsterDetailPanel.BreakdownStats(_StringBuilder, "SKILLS", _MonsterData.SkillData, false);
            CS_MonsterDetailPanel.BreakdownStats(_StringBuilder, "IMMUNITIES", _MonsterData.ImmuneData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Immunity);
            CS_MonsterDetailPanel.BreakdownStats(_StringBuilder, "RESISTANCES", _MonsterData.ResistData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Resistance);
            CS_MonsterDetailPanel.BreakdownStats(_StringBuilder, "VULNERABILITIES", _MonsterData.VulnerableData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Vulnerabilities);
            CS_MonsterDetailPanel.BreakdownStats(_StringBuilder, "COND. IMMUNITIES", _MonsterData.CondImmData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.CondImmunity);
            CS_MonsterDetailPanel.BreakdownStats(_StringBuilder, "SENSES", _MonsterData.SenseData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Senses);
            CS_MonsterDetailPanel.BreakdownStats(_StringBuilder, "LANGUAGES", _MonsterData.LanguageData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Language);
            CS_MonsterDetailPanel.BreakdownStats(_StringBuilder, "TRAITS", _MonsterData.TraitData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Trait);
            CS_MonsterDetailPanel.BreakdownStats(_StringBuilder, "ACTIONS", _MonsterData.ActionData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Action);
            CS_MonsterDetailPanel.BreakdownStats(_StringBuilder, "SPELLS", _MonsterData.SpellData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Spell);
            CS_MonsterDetailPanel.BreakdownStats(_StringBuilder, "REACTIONS", _MonsterData.ReactData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.Reaction);
            CS_MonsterDetailPanel.BreakdownStats(_StringBuilder, "LEGENDARY ACTIONS", _MonsterData.LegendaryData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.LegendaryAction);
            CS_MonsterDetailPanel.BreakdownStats(_StringBuilder, "LAIR ACTIONS", _MonsterData.LairData, CS_MonsterLinkEditor.ENUM_MonsterLinkSubType.LairAction);

            _CurrentCharacterSingle.PersonalDetails.RoleplayNotes = _StringBuilder.ToString();
            _CurrentCharacterSingle.HitStats.HitPointsLeft = _CurrentCharacterSingle.HitStats.HitPointsMax;

            if(_CurrentCharacterSingle.PlayingCharacterType == ENUM_PlayingCharacterType.KnownShape || _CurrentCharacterSingle.PlayingCharacterType == ENUM_PlayingCharacterType.AnimalShape) {
                // Shapes keep the character's proficiency bonus, while a polymorph keeps whatever
                // bonus the new sheet already has.
                _CurrentCharacterSingle.CombatStats.ProficiencyBonus = _ProficiencyBonus;
                //  GIVE HD IF SET VIA CONFIG
                if(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ShapeDataTransfer.HD) {
                    foreach(DS_CharacterSingleJSON.DS_ClassesData _ClassesData in _CurrentCharacterSingle.PersonalDetails.ClassStats) {
                        _ClassesData.HitDiceLeft = _ClassesData.HitDiceMax;
                    }
                }
                //  GIVE ABILITIES IF THEY EXIST IN THE SAME NAME
                foreach(string _Ability in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ShapeDataTransfer.Abilities) {
                    for(int _Index = 0; _Index < _CurrentCharacterSingle.AbilityData.Count; _Index++) if(_CurrentCharacterSingle.AbilityData[_Index].Abbr == _Ability) {
                        foreach(DS_CharacterSingleJSON.DS_AbilitiesData _OldCharAbility in _AbilityData) if(_CurrentCharacterSingle.AbilityData[_Index].Abbr == _OldCharAbility.Abbr) {
                            _CurrentCharacterSingle.AbilityData[_Index] = _OldCharAbility;
                            if(_CurrentCharacterSingle.PlayingCharacterType == ENUM_PlayingCharacterType.AnimalShape) _CurrentCharacterSingle.AbilityData[_Index].IsProficient = false;
                        }
                    }
                }
                if(_CurrentCharacterSingle.PlayingCharacterType == ENUM_PlayingCharacterType.KnownShape) {
                    //  GIVE SKILLS IF THEY EXIST IN THE SAME NAME
                    foreach(string _Skill in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ShapeDataTransfer.Skills) {
                        for(int _Index = 0; _Index < _CurrentCharacterSingle.SkillData.Count; _Index++) if(_CurrentCharacterSingle.SkillData[_Index].Name == _Skill) {
                            foreach(DS_CharacterSingleJSON.DS_SkillsData _OldCharSkill in _SkillData) if(_CurrentCharacterSingle.SkillData[_Index].Name == _OldCharSkill.Name) _CurrentCharacterSingle.SkillData[_Index] = _OldCharSkill;
                        }
                    }
                }
            }

            // Alignment always carries over. XP carries over only when the rules enable it.
            _CurrentCharacterSingle.PersonalDetails.Alignment = _Alignment;
            //  GIVE XP IF SET VIA CONFIG

            if(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ShapeDataTransfer.XP) {
                _CurrentCharacterSingle.PersonalDetails.Experience = _XP;
            }
        }
        #endregion ==============================================================================
    }
    #endregion ====================================================================================
}
