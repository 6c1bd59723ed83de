/*
 * Drives the scene where a character or NPC sheet is edited. Start loads the sheet's data files,
 * shows the first of fourteen detail panels and wires each button, and every path out of the scene
 * runs SaveCharacterOrNPC first. That save only writes once every panel has validated, and it
 * reports the result through the shared SaveSucceeded flag, which SelectBackToMainMenu reads after
 * the nested coroutine finishes. A side panel builds a rich-text summary of abilities, skills,
 * classes and race from the active sheet and the rules reference data. A shape section adds
 * monster-based copies of the character as separate character files and deletes them again.
 */
using SellaTro.Data;
using SellaTro.Utilities;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.ImageUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TNet;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Runs in the scene as a network receiver, so a lost connection reaches OnDisconnect. The
    /// active character or NPC is read from and written to
    /// CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, and CharacterSheetMode decides
    /// which set of files is used.
    /// </summary>
    public class CS_CharacterCreatorController : BC_UGMInGameNetworkReceiver
    {
        // INSPECTOR CONTROLS ****
        #region INSPECTOR VARIABLES

        // Inspector - Main Buttons & Panels - [MAIN1]        
        [Header("Main Buttons & Panels")]
        [SerializeField]
        private Button BackToMainMenuButton = null;
        /// <summary>
        /// Start sets this to a fixed width, and only the horizontal size changes.
        /// </summary>
        [SerializeField]
        private RectTransform ButtonListRectTransform = null;        
        [SerializeField]
        internal CS_TMPThemeable CharacterNameHeader = null;    
        [SerializeField]
        private Button SaveButton = null;
        [SerializeField]
        private Button UndoChangesButton = null;
        [SerializeField]
        private Button RollDiceButton = null;
        [SerializeField]
        private Button ShapeManagementButton = null;
        //----

        // Inspector - Detail Panel - [DETAILS1]
        [SerializeField]
        private RectTransform DetailRectTransform = null;
        [Header("Detail Panel Controls")]
        [SerializeField]
        private BC_CharacterCreatorDetail CreatorPersonal = null;
        [SerializeField]
        private BC_CharacterCreatorDetail CreatorPersonality = null;
        [SerializeField]
        private BC_CharacterCreatorDetail CreatorAppearance = null;
        [SerializeField]
        private BC_CharacterCreatorDetail CreatorAbilities = null;
        [SerializeField]
        private BC_CharacterCreatorDetail CreatorHitStat = null;
        [SerializeField]
        private BC_CharacterCreatorDetail CreatorStacks = null;
        [SerializeField]
        private BC_CharacterCreatorDetail CreatorCombatStat = null;
        [SerializeField]
        private BC_CharacterCreatorDetail CreatorTrackers = null;
        [SerializeField]
        private BC_CharacterCreatorDetail CreatorSkills = null;
        [SerializeField]
        private BC_CharacterCreatorDetail CreatorMagic = null;
        [SerializeField]
        private BC_CharacterCreatorDetail CreatorStorage = null;
        [SerializeField]
        private BC_CharacterCreatorDetail CreatorTraitsAndFeats = null;
        [SerializeField]
        private BC_CharacterCreatorDetail CreatorQuests = null;
        [SerializeField]
        private BC_CharacterCreatorDetail CreatorNotes = null;
        //----

        // Inspector - Quick Lookup - [LOOKUP1]
        [Header("Ability Look Up")]
        [SerializeField]
        private Button OpenAbilityLookUpButton = null;
        [SerializeField]
        private Button CloseAbilityLookUpButton = null;
        /// <summary>
        /// Only usable while the skills panel (view 9) is showing. Pressing it rewrites every skill
        /// value from its base ability.
        /// </summary>
        [SerializeField]
        private Button PopulateAbilityLookUpButton = null;
        [SerializeField]
        private GameObject AbilityLookUpPanel = null;
        /// <summary>
        /// UpdateLookupDisplay fills this with the lookup summary text.
        /// </summary>
        [SerializeField]
        private CS_TMPLinkable QuickLookupText = null;
        //----
        #endregion

        // Result of the last SaveCharacterOrNPC run
        private bool SaveSucceeded = false;

        // UNITY FUNCTIONS ****
        #region UNITY FUNCTIONS

        private void Start()
        {
            // The empty scene name together with the fade-out loader type clears the transition
            // overlay on the scene that has just loaded.
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);

            // Only the presence label changes between modes. Both use the active sheet's
            // CharacterName.
            if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
                CS_DiscordController.DiscordControllerInstance.UpdatePresence("Changing a Character", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName, "ugm", "The UGM", "ugm", "The UGM");
            else
                CS_DiscordController.DiscordControllerInstance.UpdatePresence("Changing an NPC", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName, "ugm", "The UGM", "ugm", "The UGM");

            // Runs before any panel is shown, so the button strip has its final width when the
            // first view appears.
            PopulateButtonsAndResize();

            // Load the Character or NPC
            LoadCharacterOrNPC();
            // The data files have to be loaded before the first view is shown, so that the
            // Personal panel opens on current data.
            SwitchView(1);

            // Add Listeners
            // Main1
            BackToMainMenuButton.onClick.AddListener(() => StartCoroutine(SelectBackToMainMenu()));

            // Each lambda captures its own constant view number, so a button always opens the same
            // panel whatever the current view.
            CreatorPersonal.CreatorButton.onClick.AddListener(() => SwitchView(1));
            CreatorPersonality.CreatorButton.onClick.AddListener(() => SwitchView(2));
            CreatorAppearance.CreatorButton.onClick.AddListener(() => SwitchView(3));
            CreatorAbilities.CreatorButton.onClick.AddListener(() => SwitchView(4));
            CreatorHitStat.CreatorButton.onClick.AddListener(() => SwitchView(5));
            CreatorStacks.CreatorButton.onClick.AddListener(() => SwitchView(6));
            CreatorCombatStat.CreatorButton.onClick.AddListener(() => SwitchView(7));
            CreatorTrackers.CreatorButton.onClick.AddListener(() => SwitchView(8));
            CreatorSkills.CreatorButton.onClick.AddListener(() => SwitchView(9));
            CreatorMagic.CreatorButton.onClick.AddListener(() => SwitchView(10));
            CreatorStorage.CreatorButton.onClick.AddListener(() => SwitchView(11));
            CreatorTraitsAndFeats.CreatorButton.onClick.AddListener(() => SwitchView(12));
            CreatorQuests.CreatorButton.onClick.AddListener(() => SwitchView(13));
            CreatorNotes.CreatorButton.onClick.AddListener(() => SwitchView(14));

            // Open and close share one toggle. Whichever button is pressed flips the panel, and
            // only opening it triggers a save and a rebuild.
            OpenAbilityLookUpButton.onClick.AddListener(() => StartCoroutine(ToggleAbilityLookUp()));
            CloseAbilityLookUpButton.onClick.AddListener(() => StartCoroutine(ToggleAbilityLookUp()));

            PopulateAbilityLookUpButton.onClick.AddListener(() => PopulateSkillsFromAbilities());
            // Save goes through the same coroutine as Back, so a successful save also leaves the
            // scene.
            SaveButton.onClick.AddListener(() => StartCoroutine(SelectBackToMainMenu()));
            // Undo reloads the scene without saving, so every edit since the last save is
            // discarded.
            UndoChangesButton.onClick.AddListener(() => UndoAllChanges());
            RollDiceButton.onClick.AddListener(() =>
            {
                CS_UtilitiesRolling.UtilitiesRollingInstance.OpenDiceRollingDialog("Player Creator Roll", true, false, true);
            });

            ShapeManagementButton.onClick.AddListener(() => ShapeManagement());

            // Setup
            AbilityLookUpPanel.SetActive(false);
            // SwitchView(1) has already disabled this button, and setting it again here keeps the
            // start state explicit.
            PopulateAbilityLookUpButton.interactable = false;
        }

        /// <summary>
        /// While help is open, Escape only closes help. Otherwise Escape behaves like Back, saving
        /// and then leaving if validation passes.
        /// </summary>
        private void Update()
        {
            // ESCAPE
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                StartCoroutine(SelectBackToMainMenu());
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }

        protected override void OnDisconnect()
        {
            // Hands the main menu scene name to the shared disconnect handler as the scene to
            // return to.
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__MainMenu");
        }
        #endregion

        // INITIATING ****
        #region INITIATING

        private void PopulateButtonsAndResize()
        {
            // A fixed width is applied to the button list whatever the number of buttons.
            float _Width = 2085f;

            ButtonListRectTransform.sizeDelta = new Vector2(_Width, ButtonListRectTransform.sizeDelta.y);
        }
        #endregion

        // CORE ****
        #region CORE FUNCTIONS

        public void UndoAllChanges()
        {
            // Reloading the scene runs Start again, so the data files are read back from disk and
            // every unsaved change in the panels is lost.
            CS_SceneLoader.SceneLoaderInstance.ReloadCurrentLevel();
        }

        /// <summary>
        /// A caller must start this with StartCoroutine. Yielding the nested save means
        /// SaveSucceeded is read only after the whole save has run.
        /// </summary>
        public IEnumerator SelectBackToMainMenu()
        {
            // Have to save first
            yield return SaveCharacterOrNPC();

            // If any panel fails validation, the scene stays open so the user can correct the
            // data.
            if (!SaveSucceeded)
                yield break;

            // Returns to the character sheet scene when that flag is set. Otherwise it goes back
            // to the previous level, with the main menu as the fallback scene name.
            if (CS_CampaignQuickControls.ReturnCharSheetToPreviousScreen)
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CharacterSheet", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, false);
            else
                CS_SceneLoader.SceneLoaderInstance.ReloadPreviousLevel("SC__MainMenu");
        }

        /// <summary>
        /// Each resource file is checked for a local copy and then loaded. Character mode and NPC
        /// mode use separate file lists, and SaveCharacterOrNPC writes back to the matching list.
        /// </summary>
        private void LoadCharacterOrNPC()
        {           
            if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
            {
                foreach (BC_JSONLists _DataFile in CS_GlobalData.GlobalDataInstance.ResourceCharacterFiles)
                    _DataFile.CheckLocalFileCreatedAndLoad();
            }
            else
            {
                foreach (BC_JSONLists _DataFile in CS_GlobalData.GlobalDataInstance.ResourceNPCFiles)
                    _DataFile.CheckLocalFileCreatedAndLoad();
            }
        }

        /// <summary>
        /// Every panel must pass validation before any panel writes its data. A single failure ends
        /// the save with nothing written, and SaveSucceeded tells callers whether it saved.
        /// </summary>
        private IEnumerator SaveCharacterOrNPC()
        {
            // This final populate will put it back in the exact format that we need it for saving.
            // The data is copied straight out of the panels...
            if (!CreatorPersonal.ValidateDataTable() ||
                !CreatorPersonality.ValidateDataTable() ||
                !CreatorAppearance.ValidateDataTable() ||
                !CreatorAbilities.ValidateDataTable() ||
                !CreatorHitStat.ValidateDataTable() ||
                !CreatorStacks.ValidateDataTable() ||
                !CreatorCombatStat.ValidateDataTable() ||
                !CreatorTrackers.ValidateDataTable() ||
                !CreatorSkills.ValidateDataTable() ||
                !CreatorMagic.ValidateDataTable() ||
                !CreatorStorage.ValidateDataTable() ||
                !CreatorTraitsAndFeats.ValidateDataTable() ||
                !CreatorQuests.ValidateDataTable() ||
                !CreatorNotes.ValidateDataTable()
               )
            {
                // The || chain short-circuits, so panels after the first failing one are not
                // validated. The flag is cleared so callers stop.
                SaveSucceeded = false;
                yield break;
            }

            // All fourteen panels copy their edited values into the shared data before any file is
            // written, so every JSON file below is written from complete data.
            SaveSucceeded = true;
            CreatorPersonal.SaveToDataTable();
            CreatorPersonality.SaveToDataTable();
            CreatorAppearance.SaveToDataTable();
            CreatorAbilities.SaveToDataTable();
            CreatorHitStat.SaveToDataTable();
            CreatorStacks.SaveToDataTable();
            CreatorCombatStat.SaveToDataTable();
            CreatorTrackers.SaveToDataTable();
            CreatorSkills.SaveToDataTable();
            CreatorMagic.SaveToDataTable();
            CreatorStorage.SaveToDataTable();
            CreatorTraitsAndFeats.SaveToDataTable();
            CreatorQuests.SaveToDataTable();
            CreatorNotes.SaveToDataTable();

            // Save to...
            if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
            {
                // Character mode writes every character resource file and then the list of all
                // characters.
                foreach (BC_JSONLists _DataFile in CS_GlobalData.GlobalDataInstance.ResourceCharacterFiles)
                    _DataFile.SaveJSON();

                CS_GlobalData.GlobalDataInstance.CharactersData.SaveJSON();
            }
            else
            {
                // NPC mode writes every NPC resource file and then the campaign NPC list.
                foreach (BC_JSONLists _DataFile in CS_GlobalData.GlobalDataInstance.ResourceNPCFiles)
                    _DataFile.SaveJSON();

                CS_GlobalData.GlobalDataInstance.CampaignNPCsData.SaveJSON();
            }

            // Only runs in a networked session. A solo session skips the player copy and the
            // broadcast.
            if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone)
            {
                // Update the player copy of this character
                foreach (CS_ConnectedPlayerData _Player in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                    if (_Player.CharacterUniqueID == CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID)
                    {
                        // Points the player record at the active sheet object itself, so later
                        // edits to that sheet are seen through the player record as well.
                        _Player.CharacterSheet = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle;

                        break;
                    }

                // We need to update the local ones, if it's a players character, because you can't auth them change...
                // Update the "client" players details in case that you must obey.
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendForceCharacterUpdateFromPlayer((CreatorPersonal as CS_CharacterDetailsPersonal).ImageHasBeenUpdated);
            }

            // Waits one frame before the caller carries on after the yield.
            yield return null;
        }

        /// <summary>
        /// Only sets the height. View 0 uses the Personal panel's height like view 1, and any
        /// number outside 0 to 14 leaves the height unchanged.
        /// </summary>
        public void RefreshHeight(int _View)
        {
            switch (_View)
            {
                case 0:
                case 1:
                    DetailRectTransform.sizeDelta = new Vector2(DetailRectTransform.sizeDelta.x, CreatorPersonal.PageHeight);
                    break;
                case 2:
                    DetailRectTransform.sizeDelta = new Vector2(DetailRectTransform.sizeDelta.x, CreatorPersonality.PageHeight);
                    break;
                case 3:
                    DetailRectTransform.sizeDelta = new Vector2(DetailRectTransform.sizeDelta.x, CreatorAppearance.PageHeight);
                    break;
                case 4:
                    DetailRectTransform.sizeDelta = new Vector2(DetailRectTransform.sizeDelta.x, CreatorAbilities.PageHeight);
                    break;
                case 5:
                    DetailRectTransform.sizeDelta = new Vector2(DetailRectTransform.sizeDelta.x, CreatorHitStat.PageHeight);
                    break;
                case 6:
                    DetailRectTransform.sizeDelta = new Vector2(DetailRectTransform.sizeDelta.x, CreatorStacks.PageHeight);
                    break;
                case 7:
                    DetailRectTransform.sizeDelta = new Vector2(DetailRectTransform.sizeDelta.x, CreatorCombatStat.PageHeight);
                    break;
                case 8:
                    DetailRectTransform.sizeDelta = new Vector2(DetailRectTransform.sizeDelta.x, CreatorTrackers.PageHeight);
                    break;
                case 9:
                    DetailRectTransform.sizeDelta = new Vector2(DetailRectTransform.sizeDelta.x, CreatorSkills.PageHeight);
                    break;
                case 10:
                    DetailRectTransform.sizeDelta = new Vector2(DetailRectTransform.sizeDelta.x, CreatorMagic.PageHeight);
                    break;
                case 11:
                    DetailRectTransform.sizeDelta = new Vector2(DetailRectTransform.sizeDelta.x, CreatorStorage.PageHeight);
                    break;
                case 12:
                    DetailRectTransform.sizeDelta = new Vector2(DetailRectTransform.sizeDelta.x, CreatorTraitsAndFeats.PageHeight);
                    break;
                case 13:
                    DetailRectTransform.sizeDelta = new Vector2(DetailRectTransform.sizeDelta.x, CreatorQuests.PageHeight);
                    break;
                case 14:
                    DetailRectTransform.sizeDelta = new Vector2(DetailRectTransform.sizeDelta.x, CreatorNotes.PageHeight);
                    break;
            }
        }

        private void SwitchView(int _View)
        {
            // Anchors stretch across the full width at the top edge and the position resets to
            // zero, so each panel starts scrolled to the top.
            DetailRectTransform.anchorMin = new Vector2(0f, 1f);
            DetailRectTransform.anchorMax = new Vector2(1f, 1f);
            DetailRectTransform.anchoredPosition = new Vector2(0f, 0f);

            // Every panel is shown or hidden on each call, so exactly one is visible for views 0
            // to 14 and none for any other number.
            CreatorPersonal.ShowHidePanel(_View == 1 || _View == 0);
            CreatorPersonality.ShowHidePanel(_View == 2);
            CreatorAppearance.ShowHidePanel(_View == 3);
            CreatorAbilities.ShowHidePanel(_View == 4);
            CreatorHitStat.ShowHidePanel(_View == 5);
            CreatorStacks.ShowHidePanel(_View == 6);
            CreatorCombatStat.ShowHidePanel(_View == 7);
            CreatorTrackers.ShowHidePanel(_View == 8);
            CreatorSkills.ShowHidePanel(_View == 9);
            CreatorMagic.ShowHidePanel(_View == 10);
            CreatorStorage.ShowHidePanel(_View == 11);
            CreatorTraitsAndFeats.ShowHidePanel(_View == 12);
            CreatorQuests.ShowHidePanel(_View == 13);
            CreatorNotes.ShowHidePanel(_View == 14);

            // For example, SwitchView(9) shows Skills and enables the populate button, while
            // SwitchView(4) hides Skills and disables it.
            PopulateAbilityLookUpButton.interactable = _View == 9;

            // The height is set after the panels change visibility, so the container matches the
            // PageHeight of the panel now showing.
            RefreshHeight(_View);
        }

        /// <summary>
        /// Must be started as a coroutine. The panel's new state is read right after the flip, so
        /// opening goes through validation, saving and a rebuild, and closing just hides the panel.
        /// </summary>
        private IEnumerator ToggleAbilityLookUp()
        {
            AbilityLookUpPanel.SetActive(!AbilityLookUpPanel.activeSelf);

            if (AbilityLookUpPanel.activeSelf)
            {
                // Have to save first
                if (!CreatorAbilities.ValidateDataTable() ||
                     !CreatorHitStat.ValidateDataTable() ||
                     !CreatorCombatStat.ValidateDataTable()
                    )
                {
                    AbilityLookUpPanel.SetActive(false);

                    yield break;
                }

                // Saves every panel so the summary reflects the current edits. The files are then
                // reloaded before the text is built from the shared data.
                yield return SaveCharacterOrNPC();

                LoadCharacterOrNPC();
                UpdateLookupDisplay();
            }
        }

        /// <summary>
        /// Builds one rich-text string in four sections (abilities, skills, classes, race) and sets
        /// it on QuickLookupText in a single call at the end.
        /// </summary>
        private void UpdateLookupDisplay()
        {
            StringBuilder _LookupText = new StringBuilder();

            _LookupText.AppendLine("<style=GMBold><align=center><u>Ability Stats Lookup</u></align></style>");
            _LookupText.Append("<style=GMGold><u>");
            // The pos tags place the Value, Modifier and Save columns at 50%, 70% and 90% of the
            // line width, and each data row below uses the same stops.
            _LookupText.Append("Ability" + "<pos=50%>" + "Value" + "<pos=70%>" + "Modifier" + "<pos=90%>" + "Save");
            _LookupText.AppendLine("</u></style>");

            foreach (DS_CharacterSingleJSON.DS_AbilitiesData _Ability in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData)
            {
                DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData _AbilityData = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(_Ability.Abbr);

                // Any ability abbreviation that has no entry in the rules reference is left out of
                // the summary.
                if (_AbilityData == null)
                    continue;

                // Proficient abilities are drawn in green, and their save also receives the
                // proficiency bonus through the proficient flag.
                if (_Ability.IsProficient)
                    _LookupText.AppendFormat("<color=green>{0} ({1})</color>", _AbilityData.Name, _Ability.Abbr);
                else
                    _LookupText.AppendFormat("{0} ({1})", _AbilityData.Name, _Ability.Abbr);

                _LookupText.Append("<pos=50%>" + _Ability.Value.ToString());
                _LookupText.Append("<pos=70%>" + CS_CoreRulesModule.GetAbilityModifierDisplay(_Ability.Value));
                _LookupText.AppendLine("<pos=90%>" + CS_CoreRulesModule.GetAbilitySaveDisplay(_Ability.Value, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus, _Ability.IsProficient));
            }

            _LookupText.AppendLine();
            _LookupText.AppendLine("<style=GMBold><align=center><u>Skill Stats Lookup</u></align></style>");
            _LookupText.Append("<style=GMGold><u>");
            _LookupText.Append("Skill" + "<pos=70%>" + "Value");
            _LookupText.AppendLine("</u></style>");

            foreach (DS_CharacterSingleJSON.DS_SkillsData _Skill in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData)
            {
                DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData _SkillData = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill(_Skill.Name);

                // Any skill name missing from the rules reference is skipped.
                if (_SkillData == null)
                    continue;

                if (_Skill.IsProficient)
                    _LookupText.AppendFormat("<color=green>{0} ({1})</color>", _SkillData.Name, _SkillData.BaseAbility);
                else
                    _LookupText.AppendFormat("{0} ({1})", _SkillData.Name, _SkillData.BaseAbility);

                // The shown value adds the proficiency bonus only for proficient skills. For
                // example, a stored 3 with a bonus of 2 shows 5 when proficient and 3 when not.
                _LookupText.AppendLine("<pos=70%>" + (_Skill.IsProficient ? _Skill.Value + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus : _Skill.Value));
            }

            _LookupText.AppendLine();
            _LookupText.AppendLine("<style=GMBold><align=center><u>Class Stats Lookup</u></align></style>");            

            foreach (DS_CharacterSingleJSON.DS_ClassesData _Class in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats)
            {
                // Any class name that GetClass cannot find is skipped, so its header and details
                // do not appear.
                DS_ClassesJSON.DS_ClassData _ClassData = CS_GlobalData.GlobalDataInstance.ClassListData.GetClass(_Class.Name);

                if (_ClassData == null)
                    continue;

                _LookupText.Append("<style=GMGold><u>");
                // Example header: level 3 with 2 of 3 hit dice left and a d8 hit die reads
                // "Fighter (L3 2/3hd d8)".
                _LookupText.AppendFormat("{0} (L{1} {2}/{3}hd {4})", _ClassData.Name, _Class.Level, _Class.HitDiceLeft, _Class.HitDiceMax, _Class.HitDice );
                _LookupText.AppendLine("</u></style>");         
                _LookupText.AppendFormat("<b>Hit Dice 1st Level:</b> {0}<br>", _ClassData.HitDice1stLevel);         
                _LookupText.AppendFormat("<b>Hit Dice Higher Levels:</b> {0}<br>", _ClassData.HitDiceHigherLevels);         
                _LookupText.AppendFormat("<b>Advancement Table:</b> {0}<br>", _ClassData.AdvancementTable);         
                _LookupText.AppendFormat("<b>Proficient Armour:</b> {0}<br>", _ClassData.ProfArmour);         
                _LookupText.AppendFormat("<b>Proficient Weapons:</b> {0}<br>", _ClassData.ProfWeapons);         
                _LookupText.AppendFormat("<b>Proficient Tools:</b> {0}<br>", _ClassData.ProfTools);         
                _LookupText.AppendFormat("<b>Proficient Saves:</b> {0}<br>", _ClassData.ProfSaves);         
                _LookupText.AppendFormat("<b>Proficient Skills:</b> {0}<br>", _ClassData.ProfSkills);         

                // The first pass only counts the sheet's subclasses that belong to this class.
                // This decides whether a Sub Classes line is written at all.
                int _Count = 0;

                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubClasses.Count; i++)
                {
                    DS_SubClassesJSON.DS_SubClassData _SubClassData = CS_GlobalData.GlobalDataInstance.SubClassListData.GetSubClass(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubClasses[i]);

                    // Subclasses that cannot be found, or that belong to another class, are not
                    // counted. Class names are compared without regard to case.
                    if (_SubClassData != null && _Class.Name.Equals(_SubClassData.ClassName, StringComparison.CurrentCultureIgnoreCase))
                        _Count++;
                }

                // The count is reset and reused to decide where commas go. For example, subclasses
                // A (Fighter), B (Wizard) and C (Fighter) produce "A, C" under Fighter.
                if (_Count > 0)
                {
                    _Count = 0;
                    _LookupText.Append("<b>Sub Classes:</b> ");

                    for (int i = 0; i < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubClasses.Count; i++)
                    {
                        DS_SubClassesJSON.DS_SubClassData _SubClassData = CS_GlobalData.GlobalDataInstance.SubClassListData.GetSubClass(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubClasses[i]);

                        if (_SubClassData == null || !_Class.Name.Equals(_SubClassData.ClassName, StringComparison.CurrentCultureIgnoreCase))
                            continue;

                        if (_Count > 0)
                            _LookupText.Append(", ");

                        if (_SubClassData != null && _SubClassData.ClassName.Equals(_ClassData.Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            _LookupText.Append(_SubClassData.SubClassName);
                            _Count++;
                        }
                    }

                    // Two line breaks end the subclass line and leave a gap before the next class.
                    // A class without subclasses gets one line break.
                    _LookupText.AppendLine();
                    _LookupText.AppendLine();
                }
                else
                    _LookupText.AppendLine();
            }

            _LookupText.AppendLine("<style=GMBold><align=center><u>Race Stats Lookup</u></align></style>");

           // Race and sub race are looked up on their own, so either can be missing. A missing
           // race prints "No Race" in the header, and its detail lines are left out.
           DS_RacesJSON.DS_RaceData _RaceData = CS_GlobalData.GlobalDataInstance.RaceListData.GetRace(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Race);
           DS_SubRacesJSON.DS_SubRaceData _SubRaceData = CS_GlobalData.GlobalDataInstance.SubRaceListData.GetSubRace(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubRace);

            _LookupText.Append("<style=GMGold><u>");
            _LookupText.AppendFormat("{0} ({1})", _RaceData != null ? _RaceData.Name : "No Race", _SubRaceData != null ? _SubRaceData.Name : "No Sub Race" );
            _LookupText.AppendLine("</u></style>");

            if (_RaceData != null)
            {
                _LookupText.AppendFormat("<b>Ability Score Increase:</b> {0}<br>", _RaceData.AbilityScoreIncrease);
                _LookupText.AppendFormat("<b>Age:</b> {0}<br>", _RaceData.Age);
                _LookupText.AppendFormat("<b>Alignment:</b> {0}<br>", _RaceData.Alignment);
                _LookupText.AppendFormat("<b>Size:</b> {0}<br>", _RaceData.Size);
                _LookupText.AppendFormat("<b>Speed:</b> {0}<br>", _RaceData.Speed);
                _LookupText.AppendFormat("<b>Languages:</b> {0}<br>", _RaceData.Languages);             
            }

            // A sub race adds only its ability score increase, after a blank line.
            if (_SubRaceData != null)
            {
                _LookupText.AppendLine();
                _LookupText.AppendFormat("<b>Sub Race Ability Score Increase:</b> {0}<br>", _SubRaceData.AbilityScoreIncrease);             
            }

            QuickLookupText.SetText(_LookupText.ToString());
        }

        /// <summary>
        /// Overwrites every skill's stored value in the shared data, then redraws both the lookup
        /// text and the skills panel from that data.
        /// </summary>
        private void PopulateSkillsFromAbilities()
        {
            // Process ability modifiers
            foreach (DS_CharacterSingleJSON.DS_SkillsData _Skill in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData)
            {
                // Zero Out
                _Skill.Value = 0;

                // A skill missing from the rules reference keeps the 0 set above.
                DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData _SkillData = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill(_Skill.Name);

                if (_SkillData == null)
                    continue;

                // The base ability also has to exist in the rules reference. If it does not, the
                // skill stays at 0.
                DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData _AbilityData = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(_SkillData.BaseAbility);

                if (_AbilityData == null)
                    continue;

                foreach (DS_CharacterSingleJSON.DS_AbilitiesData _Ability in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData)
                {
                    // The first ability whose abbreviation matches the skill's base ability,
                    // ignoring case, supplies the modifier. With no match the skill stays at 0.
                    if (_Ability.Abbr.Equals(_SkillData.BaseAbility, StringComparison.CurrentCultureIgnoreCase))
                    {
                        _Skill.Value = CS_CoreRulesModule.GetAbilityModifier(_Ability.Value);

                        break;
                    }
                }
            }

            // The lookup text is rebuilt here, because the skill values it shows have just
            // changed.
            UpdateLookupDisplay();

            // Update the skills panel from the data table
            CreatorSkills.PopulateAndResize();
        }
        #endregion

        #region SHAPE CHANGING
        /// <summary>
        /// Opens a three-button dialog whose buttons lead to adding or removing shapes. It is
        /// refused while the active sheet has a revert ID, which marks a sheet that is currently in
        /// another shape.
        /// </summary>
        private void ShapeManagement()
        {
            if (!String.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("You cannot add or remove shapes from a shape changed or polymorphed character.  Revert back first.");

                return;
            }

            // Cancel does nothing, so closing the dialog leaves every shape unchanged.
            ModalPanelDetails _Details = new ModalPanelDetails("Shape Management", "This is where you can create all your different shapes.  Add all the shapes that you can currently change into.<br><br><u>Note:</u> This is NOT for polymorphs!  For polymorphing use the polymorph function from your character sheet.");
            _Details.Button1Details = new EventButtonDetails("Cancel", () =>
            {

            });
            // Add Shape opens the monster multi-select dialog.
            _Details.Button2Details = new EventButtonDetails("Add Shape", () =>
            {
                // Start the monster Dialog - It's the same as doing a summon with 1 character allowed at it's height level
                ModalPanelDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>> MonsterCompendiumDetails = new ModalPanelDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>>("Monster Compendium", "Monster Compendium");
                MonsterCompendiumDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>>("Cancel", x =>
                {

                });
                MonsterCompendiumDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>>("OK", x =>
                {
                    // Only the first selected monster becomes a shape, and an empty selection does
                    // nothing.
                    if (x.Count > 0)
                        StartCoroutine(_MakeTheNewShape(x[0]));
                });

                CS_DialogGameModule.DialogController.MonsterMultiSelectDialog(MonsterCompendiumDetails);
            });
            _Details.Button3Details = new EventButtonDetails("Remove Shape", () =>
            {
                // Networked sessions pick from local characters, and a solo session picks from all
                // characters in the current game set.
                if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone)
                {
                    // With one or no local players, no removal dialog opens.
                    if (CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count > 1)
                    {
                        ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _ModalCharacterSelectionDetails = new ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Choose Shapes to remove", "Shapes to remove");
                        _ModalCharacterSelectionDetails.Button1Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Cancel", _CharacterList => { });
                        _ModalCharacterSelectionDetails.Button2Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Remove", (List<CS_ConnectedPlayerData> _CharacterList) =>
                        {
                            StartCoroutine(_DoRemoval(_CharacterList));
                        });
                        // Filters by the base character's ID: the revert ID when one is set,
                        // otherwise the sheet's own CharacterID.
                        CS_DialogGameModule.DialogController.CharacterLocalMultiSelectDialog(_ModalCharacterSelectionDetails, false, null, null, false, string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID) ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID : CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID, false);
                    }
                }
                else
                {
                    ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _ModalCharacterSelectionDetails = new ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Choose Shapes to remove", "Shapes to remove");
                    _ModalCharacterSelectionDetails.Button1Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Cancel", _CharacterList => { });
                    _ModalCharacterSelectionDetails.Button2Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("OK", (List<CS_ConnectedPlayerData> _CharacterList) =>
                    {
                        StartCoroutine(_DoRemoval(_CharacterList));
                    });
                    CS_DialogGameModule.DialogController.CharacterAllMultiSelectDialog(_ModalCharacterSelectionDetails, false, null, null, false, string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID) ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID : CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID, false, null, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
                }
            });
            CS_DialogModule.DialogController.AskQuestionScroller(_Details, true);
        }

        /// <summary>
        /// Deletes the chosen characters one after another, waiting for each deletion to finish.
        /// Entries without a character sheet are skipped.
        /// </summary>
        private IEnumerator _DoRemoval(List<CS_ConnectedPlayerData> _CharacterList)
        {
            foreach (CS_ConnectedPlayerData _Character in _CharacterList)
                if (_Character.CharacterSheet != null)
                    yield return RemoveCharacter(_Character.CharacterSheet.CharacterID);

            yield break;
        }

        /// <summary>
        /// Static, so it depends only on the shared global data and the file system. In a networked
        /// session the player records for the ID go first, then the character list entry, which is
        /// saved at once.
        /// </summary>
        public static IEnumerator RemoveCharacter(string _CharacterID)
        {
            if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone)
                CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.RemoveAll(x => x.CharacterSheet.CharacterID == _CharacterID);

            CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData.RemoveAll(x => x.CharacterID == _CharacterID);
            CS_GlobalData.GlobalDataInstance.CharactersData.SaveJSON();

            // Every file for the ID sits in the current game set's character folder. For example,
            // "char_abc" maps to "char_abc.json", "img_abc.png", "imgtn_abc.png", "img_abc.meta"
            // and "imgtn_abc.meta".
            string _Folder = string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
            string _FileName = $"{_Folder}{_CharacterID}{".json"}";

            // Each file is deleted only if it exists, so a character with no image or thumbnail is
            // still removed without error.
            if (CS_UtilitiesFileIO.FileExists(_FileName))
                CS_UtilitiesFileIO.FileDelete(_FileName);

            _FileName = $"{_Folder}{_CharacterID.ReplaceIgnoreCase("char_", "img_")}{".png"}";

            if (CS_UtilitiesFileIO.FileExists(_FileName))
                CS_UtilitiesFileIO.FileDelete(_FileName);

            _FileName = $"{_Folder}{_CharacterID.ReplaceIgnoreCase("char_", "imgtn_")}{".png"}";

            if (CS_UtilitiesFileIO.FileExists(_FileName))
                CS_UtilitiesFileIO.FileDelete(_FileName);

            _FileName = $"{_Folder}{_CharacterID.ReplaceIgnoreCase("char_", "img_")}{".meta"}";

            if (CS_UtilitiesFileIO.FileExists(_FileName))
                CS_UtilitiesFileIO.FileDelete(_FileName);

            _FileName = $"{_Folder}{_CharacterID.ReplaceIgnoreCase("char_", "imgtn_")}{".meta"}";

            if (CS_UtilitiesFileIO.FileExists(_FileName))
                CS_UtilitiesFileIO.FileDelete(_FileName);

            yield return null;
        }
        
        /// <summary>
        /// Creates a new character file for one monster shape, registers it in the character list
        /// and, when networked, adds it to the local players as an inactive, non-main character.
        /// Duplicates are refused first, both on disk and in the list.
        /// </summary>
        private IEnumerator _MakeTheNewShape(DS_MonstersJSON.DS_MonsterData _MonsterData)
        {
            // Drops the first five characters, the length of "char_", from the current ID. For
            // example, "char_abc" with the monster "Wolf" gives the ID "abc_(SHAPE)_Wolf", the
            // file "char_abc_(SHAPE)_Wolf.json" and the name "<CharacterName> (Wolf)".
            string _ApproxUniqueID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID.Remove(0, "char_".Length) + "_(SHAPE)_" + _MonsterData.Name;
            string _ApproxNewName = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName + " (" + _MonsterData.Name + ")";
            string _Folder = string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
            string _FileName = $"{_Folder}{"char_"}{_ApproxUniqueID}{".json"}";

            // An existing file for this shape ID stops the process before anything is written.
            if (CS_UtilitiesFileIO.FileExists(_FileName))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("This Shape already exists for your character on this device");
                yield break;
            }
            // The character list is also checked, ignoring case, because an entry can exist
            // without its file on this device.
            foreach (DS_CharacterSingleJSON.DS_CharacterData _Character in CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData)
            {
                if (_Character.CharacterID.Equals("char_" + _ApproxUniqueID, StringComparison.CurrentCultureIgnoreCase))
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("There is already a Shape with this ID for your character");
                    yield break;
                }
            }

            // Writes the new character template into the folder under the shape's file name. That
            // file is then read back and filled in.
            yield return CS_UtilitiesModule.GetNewTextTemplate(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcharacterjson", _Folder, "char_" + _ApproxUniqueID, ".json", true);

            // Next remap the polymorph character sheet to the astral one.
            DS_CharacterSingleJSON _AstralCharacter = JsonUtility.FromJson<DS_CharacterSingleJSON>(CS_UtilitiesFileIO.FileReadAllText($"{_Folder}{"char_"}{_ApproxUniqueID}{".json"}"));

            // The template's ID and name are replaced before the monster stats are applied, so the
            // shape is saved under its own ID.
            _AstralCharacter.CharacterSingleData.CharacterID = "char_" + _ApproxUniqueID;
            _AstralCharacter.CharacterSingleData.CharacterName = _ApproxNewName;

            // Populate the stats from the polymorph data
            CS_CharacterSheetFunctions.SetShapePolymorphDetails(_AstralCharacter.CharacterSingleData, _MonsterData, true);

            DS_CharacterSingleJSON.DS_CharacterData _NewCharacter = _AstralCharacter.CharacterSingleData;

            // The new shape gets a fixed DisplayOrder of 9999 and is added to the shared list.
            _NewCharacter.DisplayOrder = 9999;
            CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData.Add(_NewCharacter);

            // The file is rewritten with the filled-in sheet, overwriting the template copy
            // written above.
            CS_UtilitiesFileIO.FileWriteAllText($"{_Folder}{"char_"}{_ApproxUniqueID}{".json"}", JsonUtility.ToJson(_AstralCharacter, true));

            CS_GlobalData.GlobalDataInstance.CharactersData.SaveJSON();
            // The lookup is rebuilt after the list has been saved, so lookups by ID can find the
            // new shape.
            CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.RebuildLookup();

            if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone)
            {
                // New Player Type Client
                CS_ConnectedPlayerData _ConnectedPlayerData;

                // The thumbnail path comes from the shape's JSON path. For example,
                // ".../char_abc_(SHAPE)_Wolf.json" becomes ".../imgtn_abc_(SHAPE)_Wolf.png".
                string _TempImageFile = CS_GeneralExtensions.ReplaceIgnoreCase(_FileName.ReplaceIgnoreCase("char_", "imgtn_"), ".json", ".png");

                _ConnectedPlayerData = new CS_ConnectedPlayerData();
                _ConnectedPlayerData.NetworkID = TNManager.playerID;
                _ConnectedPlayerData.ClientType = CS_GlobalCollections.ENUM_ClientType.Player;
                
                _ConnectedPlayerData.PlayerUser = (string)CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName;
                _ConnectedPlayerData.PlayerBroadcastName = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName;
                _ConnectedPlayerData.CharacterBaseGameSet = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID;
                _ConnectedPlayerData.CharacterGameSet = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID;
                _ConnectedPlayerData.CharacterImage = CS_UtilitiesImages.LoadImageFromFile(_TempImageFile);
                _ConnectedPlayerData.CharacterSheet = _AstralCharacter.CharacterSingleData;
                _ConnectedPlayerData.CharacterFolder = _FileName;
                // The shape joins this player's character list as an extra entry that is neither
                // the main character nor active.
                _ConnectedPlayerData.MainCharacter = false;
                _ConnectedPlayerData.CharacterIsActive = false;
                // The unique ID is built from the new sheet and the current game set, the same
                // pair that SaveCharacterOrNPC matches against.
                _ConnectedPlayerData.CharacterUniqueID = CS_ConnectedPlayerData.GetUniqueCharacterID(_ConnectedPlayerData.CharacterSheet, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);

                CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Add(_ConnectedPlayerData);

                // Update the "client" players details in case that you must obey.
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendForceCharacterUpdateFromPlayer(true);
            }
        }        
        #endregion
    }
}
