/*
 * Drives the in-game character sheet for the active character, NPC or shape. Start waits for
 * global data, wires every button, then fills the panels by starting loader coroutines on the
 * shared CharacterSheetFunctions object in CS_GlobalCache. The Select methods show one content
 * panel at a time, and the toggle coroutines change view state (storage index, spell source index,
 * enhancement tab) and reload through the same loaders. Shape change and polymorph both go through
 * SwitchCharacters, which snapshots the outgoing sheet, loads another character, copies configured
 * values across, saves and ends in LoadCurrentShape. Rest is a coroutine of sequential dialogs,
 * each paused on a shared flag, and hit point, hit dice, slot and condition changes are sent to
 * the server in Character mode when others are connected.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SellaTro.Data;
using SellaTro.Dice;
using SellaTro.UI;
using SellaTro.Utilities;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.ImageUtils;
using static SellaTro.Data.DS_CharacterSingleJSON;
using static SellaTro.Data.DS_ClassEnhancementsJSON;
using static SellaTro.Data.DS_ClassSpellsJSON;
using static SellaTro.Data.DS_DrawRollTypesJSON;
using static SellaTro.Data.DS_EnhancementsJSON;
using static SellaTro.Data.DS_EquipmentJSON;
using static SellaTro.Data.DS_MonstersJSON;
using static SellaTro.Data.DS_SpellsJSON;
using System.Linq;

namespace SellaTro
{
    /// <summary>
    /// Derives from BC_UGMInGameNetworkReceiver and overrides its OnDisconnect hook. While alive
    /// the instance is registered in CS_GlobalCache, which is how other code reaches
    /// ChangeSpellView and the public members such as LevelUpButton and CharacterDetailsPanel.
    /// </summary>
    public class CS_CharacterSheetController : BC_UGMInGameNetworkReceiver
    {

        #region Variables

        /// <summary>
        /// Combat, Equipment, Magic and FeaturesTraits are the only buttons ChangeButtonToggle
        /// tints. Start overwrites their labels from MainCommonButtons entries 0 to 3 when that
        /// list holds more than three items; otherwise the scene text stays.
        /// </summary>
        [Header("Main Buttons")]
        [SerializeField] private Button BackToMainMenuButton = null;
        [SerializeField] private Button ChangeDetailsButton = null;
        [SerializeField] private Button CharacterDetailsButton = null;
        /// <summary>
        /// Public so other components can reach it. Start hides it and SwitchCharacters hides it
        /// again after every switch, and nothing in this class makes it visible.
        /// </summary>
        [SerializeField] public Button LevelUpButton = null;
        [SerializeField] private Button CombatButton = null;
        [SerializeField] private Button MagicButton = null;
        [SerializeField] private Button EquipmentButton = null;
        [SerializeField] private Button FeaturesTraitsButton = null;
        /// <summary>
        /// Rich-text label under the FeaturesTraits button: a heading from MainCommonButtons[3]
        /// over a smaller second line reading "all" or "active only", taken from
        /// ShowAllFeaturesAndTraits. Start and ToggleEnhancementsView rebuild it with the same
        /// format string.
        /// </summary>
        [SerializeField] private TextMeshProUGUI FeaturesTraitsButtonText = null;
        /// <summary>
        /// Clicking it flips FeatureButtonPanel between shown and hidden; Start leaves that panel
        /// hidden.
        /// </summary>
        [SerializeField] private Button PopupButtonPanel = null;

        [Header("Popup Buttons")]
        [SerializeField] private Button RollDiceButton = null;
        [SerializeField] private Button ChangeCharacterButton = null;
        [SerializeField] private Button ChangeCharacterShapeButton = null;
        [SerializeField] private Button RestButton = null;
        [SerializeField] private Button ViewQuickNoteButton = null;
        [SerializeField] private Button QuestsButton = null;
        [SerializeField] private Button NotesButton = null;
        [SerializeField] private Button MagicCompendiumButton = null;
        [SerializeField] private Button MessageButton = null;
        [SerializeField] private Button TradeButton = null;
        /// <summary>
        /// CS_Button adds onLongPress to the usual onClick. A click rolls the stored quick roll, or
        /// offers to assign one when the slot is empty; a long press offers to replace it.
        /// </summary>
        [SerializeField] private CS_Button QuickRoll1Button = null;
        [SerializeField] private CS_Button QuickRoll2Button = null;
        [SerializeField] private Button CompendiumViewerButton = null;
        [SerializeField] private Button SpectatorButton = null;

        /// <summary>
        /// Each toggle button runs a coroutine that sets it non-interactable while the matching
        /// loader runs, so a second click cannot start an overlapping reload. The TextMeshProUGUI
        /// on the button's own GameObject carries the current view label.
        /// </summary>
        [Header("Toggle Buttons")]
        [SerializeField] private Button CombatToggleButton = null;
        [SerializeField] private Button AbilityStatsToggleButton = null;
        [SerializeField] private Button CombatStatsToggleButton = null;
        /// <summary>
        /// Header over the equipment list. It is reset to TitlesAndHeaders[6] whenever the storage
        /// view is rebuilt.
        /// </summary>
        [SerializeField] private TextMeshProUGUI StorageText = null;
        [SerializeField] private Button EquipmentToggleButton = null;
        [SerializeField] private Button SpellsToggleButton = null;
        [SerializeField] private Button SpellClassToggleButton = null;
        [SerializeField] private Button FeaturesAndTraitsToggleButton = null;
        [SerializeField] private Button QuestsToggleButton = null;
        [SerializeField] private Button NotesToggleButton = null;

        /// <summary>
        /// Each Show flag activates its normal top and bottom pair and deactivates the Alt pair, or
        /// the reverse. After a toggle, exactly one pair per group is visible.
        /// </summary>
        [Header("Toggle Panels")]
        [SerializeField] private GameObject AbilityStatsTop = null;
        [SerializeField] private GameObject AbilityStatsBottom = null;
        [SerializeField] private GameObject AbilityStatsAltTop = null;
        [SerializeField] private GameObject AbilityStatsAltBottom = null;
        [SerializeField] private GameObject CombatStatsTop = null;
        [SerializeField] private GameObject CombatStatsBottom = null;
        [SerializeField] private GameObject CombatStatsAltTop = null;
        [SerializeField] private GameObject CombatStatsAltBottom = null;
        [SerializeField] private GameObject FeatureButtonPanel = null;

        /// <summary>
        /// Seven mutually exclusive content panels. Every Select method activates one and
        /// deactivates the other six. SelectMagic, SelectEquipment and SelectFeaturesTraits read
        /// activeSelf first to tell a repeated press from a first one.
        /// </summary>
        [Header("Panel Prefabs")]
        [SerializeField] private GameObject CombatPanel = null;
        [SerializeField] private GameObject MagicPanel = null;
        [SerializeField] private GameObject EquipmentPanel = null;
        [SerializeField] private GameObject FeaturesTraitsPanel = null;
        [SerializeField] private GameObject QuestsPanel = null;
        [SerializeField] private GameObject NotesPanel = null;
        /// <summary>
        /// Public member. PerformRest reads its active state to decide whether to reload character
        /// details after conditions are removed.
        /// </summary>
        [SerializeField] public GameObject CharacterDetailsPanel = null;

        /// <summary>
        /// Each opens a search or viewer for its panel. The spell and enhancement searches depend
        /// on the current spell source index and enhancement tab; quests and notes open a blank
        /// viewer.
        /// </summary>
        [Header("Add Buttons")]
        [SerializeField] private Button AddMagicButton = null;
        [SerializeField] private Button AddEquipmentButton = null;
        [SerializeField] private Button AddFeatureOrTraitButton = null;
        [SerializeField] private Button AddQuestButton = null;
        [SerializeField] private Button AddNoteButton = null;

        /// <summary>
        /// Up to six quick-switch slots, filled in order by SetupCharacterButtons, which takes at
        /// most six characters to match these array sizes. Only the image objects are activated,
        /// and slots beyond the character count get no listener.
        /// </summary>
        [SerializeField] private Button[] CharacterButtons = new Button[6];
        [SerializeField] private Image[] CharacterImages = new Image[6];

        /// <summary>
        /// View state read by the loaders. Combat actions start maximised, spells show the filtered
        /// list, ability and combat stats show their main pair, enhancements show all entries, and
        /// archived quests and notes are hidden.
        /// </summary>
        internal bool ShowCombatActionsMaximized = true;
        private bool ShowAllSpells = false;
        private bool ShowAbilityStats = true;
        private bool ShowCombatStats = true;
        private bool ShowAllFeaturesAndTraits = true;
        internal bool ShowArchivedQuests = false;
        internal bool ShowArchivedNotes = false;

        /// <summary>
        /// Index into ActiveCharacterNPCSingle.Storage for the equipment list. ChangeEquipmentView
        /// wraps it to 0 at Count, and SelectCombat resets it to 0.
        /// </summary>
        internal int EquipmentToShow = 0;
        /// <summary>
        /// Index of the spell source being viewed. It points into MagicAdditionalData when
        /// ViewingCustomMagic is true and into MagicData otherwise. In the MagicData case the same
        /// index also picks the ClassStats entry used for the label and the class spell lookup.
        /// </summary>
        internal int CurrentMagicDataIndex = 0;
        internal bool ViewingCustomMagic = false;
        /// <summary>
        /// Set by PopulateCharacterAndNPCSheet when at least one entry in MagicAdditionalData or
        /// MagicData has UsesMagic. ChangeSpellClassView uses the pair to decide which list, or
        /// both, to cycle through.
        /// </summary>
        private bool HasCustomMagic = false;
        private bool HasClassMagic = false;
        /// <summary>
        /// Enhancement tab: -3 is race traits, -2 sub race traits, -1 feats, and 0 or above a
        /// ClassStats index for class features. It starts on the race tab and is cycled by
        /// ChangeEnhancementClassView.
        /// </summary>
        private int EnhancementIndex = -3;

        #endregion

        /// <summary>
        /// Registers this instance in the global cache. Unity calls Awake before any Start in the
        /// loaded scene, so other components can reach the controller during their own setup.
        /// </summary>
        private void Awake()
        {
            CS_GlobalCache.GlobalCacheInstance.CharacterSheetController = this;
        }

        /// <summary>
        /// Clears the cache reference when the object is destroyed, so nothing keeps calling into a
        /// destroyed controller.
        /// </summary>
        private void OnDestroy()
        {
            CS_GlobalCache.GlobalCacheInstance.CharacterSheetController = null;
        }

        /// <summary>
        /// Runs as a coroutine so it can wait for global data. The order is: wait for the load, set
        /// presence and quick controls, set labels, add listeners, run LoadCurrentShape, and only
        /// then fade out the loader, so the sheet is filled before it is revealed.
        /// </summary>
        private IEnumerator Start()
        {
            //We know we have load the Campaign Window if we are on the screen, so this is automatic
            if (CS_CampaignQuickControls.CampaignQuickControlsInstance != null)
                CS_CampaignQuickControls.CampaignQuickControlsInstance.ToggleDetailPanel(1f, true);

            // Polls once per frame until the global data load finishes. Everything after this
            // reads ActiveCharacterNPCSingle and the rules reference data.
            while (CS_GlobalData.GlobalDataInstance.DataIsLoading)
                yield return null;

            // In Character mode the campaign quick controls are hidden after the detail panel was
            // toggled above; every other sheet mode shows them. The presence text also differs
            // between the two cases.
            if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
            {
                CS_DiscordController.DiscordControllerInstance.UpdatePresence("On an Adventure with", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName,
                    "ugm", "The UGM", "ugm", "The UGM");

                CS_CampaignQuickControls.CampaignQuickControlsInstance.gameObject.SetActive(false);
            }
            else
            {
                CS_DiscordController.DiscordControllerInstance.UpdatePresence("GM Controlling an NPC", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName,
                    "ugm", "The UGM", "ugm", "The UGM");

                CS_CampaignQuickControls.CampaignQuickControlsInstance.gameObject.SetActive(true);
            }

            //Set Cached References
            if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons.Count > 3)
            {
                CombatButton.GetComponentInChildren<TextMeshProUGUI>().text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[0];
                EquipmentButton.GetComponentInChildren<TextMeshProUGUI>().text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[1];
                MagicButton.GetComponentInChildren<TextMeshProUGUI>().text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[2];
                // Two-line rich text: the heading at a tight line height, a line break, then a
                // size 12 line. ShowAllFeaturesAndTraits starts true, so this first build reads
                // "all".
                FeaturesTraitsButtonText.text = string.Format("<line-height=25%>{0}<br><size=12>{1}</size>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[3], 
                    ShowAllFeaturesAndTraits ? "all" : "active only");
            }

            #region Add Liseners

            // Listeners are added only here, and Start runs once per component, so each button
            // gets one handler per scene load.
            BackToMainMenuButton.onClick.AddListener(() => { SelectBackToMainMenu(); });
            ChangeDetailsButton.onClick.AddListener(() => { SelectChangeDetails(); });
            LevelUpButton.onClick.AddListener(() => { SelectLevelUp(); });
            RestButton.onClick.AddListener(() => { SelectRest(); });

            CombatButton.onClick.AddListener(() => { SelectCombat(); });
            MagicButton.onClick.AddListener(() => { SelectMagic(); });
            EquipmentButton.onClick.AddListener(() => { SelectEquipment(); });
            FeaturesTraitsButton.onClick.AddListener(() => { SelectFeaturesTraits(); });
            QuestsButton.onClick.AddListener(() => { SelectQuests(); });
            NotesButton.onClick.AddListener(() => { SelectNotes(); });
            // SelectCharacterDetails is an iterator. Calling it without StartCoroutine would only
            // build the enumerator and run none of its body.
            CharacterDetailsButton.onClick.AddListener(() => { StartCoroutine(SelectCharacterDetails()); });

            MagicCompendiumButton.onClick.AddListener(() => { OpenMagicCompendium(); });

            MessageButton.onClick.AddListener(() => { SendNewMessage(); });
            PopupButtonPanel.onClick.AddListener(() => { FeatureButtonPanel.SetActive(!FeatureButtonPanel.activeSelf); });
            TradeButton.onClick.AddListener(() => { OpenTrade(); });
            ViewQuickNoteButton.onClick.AddListener(() => { ViewQuickNote(); });

            // When QuickRoll1 is empty the user is asked first. The confirm button routes through
            // QuickRoll, which opens ReassignQuickRoll for an empty string; the chosen roll is
            // stored on the active sheet and the sheet list is saved. A filled slot rolls at once.
            QuickRoll1Button.onClick.AddListener(() =>
            {
                ModalPanelDetails _ModalPanelDetails = null;

                if (string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll1))
                {
                    _ModalPanelDetails = new ModalPanelDetails("", "Assign New Quick Roll 1?");
                    _ModalPanelDetails.Button1Details = new EventButtonDetails("No Thanks", () => { });
                    // In this branch the slot is already known to be empty, so the label
                    // expression yields "Assign New".
                    _ModalPanelDetails.Button2Details = new EventButtonDetails(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll1) ? "Assign New" : "Quick Roll", () =>
                    { QuickRoll(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll1, (_Roll) => { CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll1 = _Roll; CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON(); }); });
                    CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails);
                }
                else
                    QuickRoll(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll1, (_Roll) =>
                    {
                        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll1 = _Roll;
                        CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                    });
            });

            // A long press always offers replacement, naming the current value when there is one.
            // The new value replaces QuickRoll1 and the sheet list is saved.
            QuickRoll1Button.onLongPress.AddListener(() =>
            {
                ModalPanelDetails _ModalPanelDetails = null;
                if (string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll1))
                    _ModalPanelDetails = new ModalPanelDetails("", "Assign New Quick Roll 1?");
                else
                    _ModalPanelDetails = new ModalPanelDetails("", "Replace Quick Roll 1: " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll1 + "?");
                _ModalPanelDetails.Button1Details = new EventButtonDetails("No Thanks", () => { });
                _ModalPanelDetails.Button2Details = new EventButtonDetails("Replace", () =>
                { ReassignQuickRoll(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll1, (_Roll) => { CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll1 = _Roll; CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON(); }); });
                CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails);
            });

            // Same flow as QuickRoll1, reading and writing QuickRoll2.
            QuickRoll2Button.onClick.AddListener(() =>
            {
                ModalPanelDetails _ModalPanelDetails = null;

                if (string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll2))
                {
                    _ModalPanelDetails = new ModalPanelDetails("", "Assign New Quick Roll 2?");
                    _ModalPanelDetails.Button1Details = new EventButtonDetails("No Thanks", () => { });
                    _ModalPanelDetails.Button2Details = new EventButtonDetails(string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll2) ? "Assign New" : "Quick Roll", () =>
                    { QuickRoll(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll2, (_Roll) => { CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll2 = _Roll; CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON(); }); });
                    CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails);
                }
                else
                    QuickRoll(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll2, (_Roll) =>
                    {
                        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll2 = _Roll;
                        CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                    });
            });

            // Same replace flow as the QuickRoll1 long press, for QuickRoll2.
            QuickRoll2Button.onLongPress.AddListener(() =>
            {
                ModalPanelDetails _ModalPanelDetails = null;
                if (string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll2))
                    _ModalPanelDetails = new ModalPanelDetails("", "Assign New Quick Roll 2?");
                else
                    _ModalPanelDetails = new ModalPanelDetails("", "Replace Quick Roll 2: " + CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll2 + "?");
                _ModalPanelDetails.Button1Details = new EventButtonDetails("No Thanks", () => { });
                _ModalPanelDetails.Button2Details = new EventButtonDetails("Replace", () =>
                { ReassignQuickRoll(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll2, (_Roll) => { CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.QuickRoll2 = _Roll; CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON(); }); });
                CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails);
            });

            // Opens the rules compendium for viewing only; the Close callback ignores the list.
            // The final argument is true only in GamesMaster game mode.
            CompendiumViewerButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityAction<List<SellaTro.Data.DS_CompendiumJSON.BC_CompendiumFlattened>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<SellaTro.Data.DS_CompendiumJSON.BC_CompendiumFlattened>>>("Rules Compendium", "Rules Compendium");

                _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<SellaTro.Data.DS_CompendiumJSON.BC_CompendiumFlattened>>>("Close", (_) => { });

                CS_DialogGameModule.DialogController.CompendiumSelectDialog(_ModalPanelDetails, CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster);
            });

            // Loads the spectator scene with loader type None and no fade.
            SpectatorButton.onClick.AddListener(() => { CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_SpectatorEngine", CS_SceneLoader.LoaderType.None, CS_OverlayAnimationsModule.ENUM_FadeSpeed.None); });

            // Toggle handlers pass true, so each press advances or flips the view state before
            // reloading.
            CombatToggleButton.onClick.AddListener(() => { StartCoroutine(ChangeCombatView(true)); });
            AbilityStatsToggleButton.onClick.AddListener(() => { StartCoroutine(ToggleAbilityStatsView()); });
            CombatStatsToggleButton.onClick.AddListener(() => { StartCoroutine(ToggleCombatStatsView()); });
            EquipmentToggleButton.onClick.AddListener(() => { StartCoroutine(ChangeEquipmentView(true)); });
            SpellsToggleButton.onClick.AddListener(() => { StartCoroutine(ChangeSpellView(true)); });
            SpellClassToggleButton.onClick.AddListener(() => { StartCoroutine(ChangeSpellClassView(true)); });
            FeaturesAndTraitsToggleButton.onClick.AddListener(() => { StartCoroutine(ChangeEnhancementClassView(true)); });
            QuestsToggleButton.onClick.AddListener(() => { StartCoroutine(ToggleQuestsView()); });
            NotesToggleButton.onClick.AddListener(() => { StartCoroutine(ToggleNotesView()); });

            // SearchSpells, SearchEquipment and SearchEnhancements read CurrentMagicDataIndex,
            // ViewingCustomMagic and EnhancementIndex at click time. They therefore follow
            // whatever tab the toggles last selected.
            AddMagicButton.onClick.AddListener(() => { SearchSpells(); });
            AddEquipmentButton.onClick.AddListener(() => { SearchEquipment(); });
            AddFeatureOrTraitButton.onClick.AddListener(() => { SearchEnhancements(); });
            AddQuestButton.onClick.AddListener(() => { AddNewQuest(); });
            AddNoteButton.onClick.AddListener(() => { AddNewNote(); });

            // Opens the free dice dialog titled for the character sheet; the three flags are
            // passed through to the rolling utility.
            RollDiceButton.onClick.AddListener(() => { CS_UtilitiesRolling.UtilitiesRollingInstance.OpenDiceRollingDialog("Character Sheet Roll", true, false, true); });

            // Quick-switch slots are set up only when connected to others and in Character mode.
            // Going alone, or any other sheet mode, leaves them unset.
            if ((!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone) && (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character))
            {
                SetupCharacterButtons();
            }

            // Shape change and character change are offered only in Character mode.
            ChangeCharacterShapeButton.onClick.AddListener(() => { ShapeChangeMenu(); });
            ChangeCharacterShapeButton.gameObject.SetActive(CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character);

            ChangeCharacterButton.onClick.AddListener(() => { ChooseCharacter(); });
            ChangeCharacterButton.gameObject.SetActive(CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character);

            // Messaging and spectating need other players, so both are hidden when going alone.
            MessageButton.gameObject.SetActive(!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone);
            SpectatorButton.gameObject.SetActive(!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone);

            LevelUpButton.gameObject.SetActive(false);
            FeatureButtonPanel.SetActive(false);
            // Trade appears only when the local player list holds at least one entry.
            TradeButton.gameObject.SetActive(CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Count > 0);

            #endregion

            // Waits for the sheet to be populated, including any switch into a stored shape,
            // before the fade below removes the loading overlay.
            yield return LoadCurrentShape(true);

            //Remove Loading Scene
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
        }

        /// <summary>
        /// Counts the player-owned entries in MyPlayers that have a sheet of type Character. With
        /// one or none, the slots stay hidden. Otherwise the first six each get a button that
        /// switches to them without a shape change, and the slot image shows their portrait when
        /// one exists.
        /// </summary>
        private void SetupCharacterButtons()
        {
            if (CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where((s) => ((s.CharacterSheet != null) && (s.ClientType == CS_GlobalCollections.ENUM_ClientType.Player) && (s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.Character))).Count() <= 1)
                return;

            int _ButtonID = 0;
            foreach (CS_ConnectedPlayerData _Character in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Where((s) => ((s.CharacterSheet != null) && (s.ClientType == CS_GlobalCollections.ENUM_ClientType.Player) && (s.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.Character))).Take(6))
            {
                // In C# 5 and later the foreach variable is fresh on each iteration, so each
                // lambda keeps its own character rather than the last one.
                CharacterButtons[_ButtonID].onClick.AddListener(() =>
                {
                    StartCoroutine(SwitchCharacters(_Character, false, false, true));
                });

                if (_Character.CharacterImage != null)
                    CharacterImages[_ButtonID].sprite = _Character.CharacterImage.ConvertToSprite();

                // The image object is shown even when no portrait was found, leaving the scene's
                // own sprite in place.
                CharacterImages[_ButtonID].gameObject.SetActive(true);
                _ButtonID++;
            }
        }

        /// <summary>
        /// Chooses how to fill the sheet. If asked to honour the stored shape, and the active sheet
        /// names a CurrentShapeCharacterID whose file exists, it switches into that shape with a
        /// quick load. Otherwise it populates the sheet for the active character directly.
        /// SwitchCharacters calls back here at its end, so a loaded shape's own
        /// CurrentShapeCharacterID decides whether another switch follows.
        /// </summary>
        private IEnumerator LoadCurrentShape(bool _ChangeToCurrentShape)
        {
            if (_ChangeToCurrentShape && (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CurrentShapeCharacterID)) && (CS_UtilitiesFileIO.FileExists(CS_GlobalData.GlobalDataInstance.CharacterSingleData.GetCurentPathAndFileName(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CurrentShapeCharacterID))))
            {
                // Connected play takes the matching record from MyPlayers. Going alone builds a
                // minimal record from the current game set and the shape ID, which is what
                // SwitchCharacters reads to load the file.
                CS_ConnectedPlayerData _ConnectedPlayerData = new CS_ConnectedPlayerData();

                if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone)
                {
                    foreach (CS_ConnectedPlayerData _Character in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                        if (_Character.CharacterSheet.CharacterID == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CurrentShapeCharacterID)
                        {
                            _ConnectedPlayerData = _Character;
                            break;
                        }
                }
                else
                {
                    _ConnectedPlayerData.CharacterGameSet = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID;
                    _ConnectedPlayerData.CharacterSheet = new DS_CharacterDetailData();
                    _ConnectedPlayerData.CharacterSheet.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CurrentShapeCharacterID;
                }

                // Shape change and quick load are both true: the shape pointer is kept, and no
                // stats are transferred from the current form.
                yield return SwitchCharacters(_ConnectedPlayerData, true, true, true);
            }
            else
                yield return PopulateCharacterAndNPCSheet();

            yield return null;
        }

        /// <summary>
        /// Opens the combat panel, then starts the six core loaders at once and waits for each in
        /// turn. They overlap, but all finish before the labels and magic state below are set.
        /// Enhancements, quests and notes are started without waiting.
        /// </summary>
        private IEnumerator PopulateCharacterAndNPCSheet()
        {
            // SelectCombat resets EquipmentToShow to 0 and reloads equipment if another storage
            // was showing.
            SelectCombat();

            Coroutine _LoadPortrait = StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadPortrait());
            Coroutine _LoadHitConditionPanel = StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadHitConditionPanel());
            Coroutine _LoadAbilityStats = StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadAbilityStats());
            Coroutine _LoadCombatStats = StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadCombatStats());
            // Loads maximised combat actions for storage index 0, matching the reset done by
            // SelectCombat.
            Coroutine _LoadAttacksAndEquipment = StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadAttacksAndEquipment(true, 0, true));
            Coroutine _LoadSkills = StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadSkills(true));

            yield return _LoadPortrait;
            yield return _LoadHitConditionPanel;
            yield return _LoadAbilityStats;
            yield return _LoadCombatStats;
            yield return _LoadAttacksAndEquipment;
            yield return _LoadSkills;

            StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadEnhancements(true, -3, true)); //load race traits
            // Quests and notes are loaded in their non-archived view here, whatever
            // ShowArchivedQuests and ShowArchivedNotes currently hold.
            StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadQuests(false, true));
            StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadNotes(false, true));

            #region Change StorageText

            StorageText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[6];

            // TitlesAndHeaders[7] is a format string whose {0} receives the storage name. A null
            // entry, or a storage named "Self" in any letter case, shows MainCommonAttributes[13]
            // instead. Example: StorageName "Backpack" fills {0} with "Backpack", while "SELF"
            // fills it with attribute 13.
            EquipmentToggleButton.gameObject.GetComponent<TextMeshProUGUI>().text = string.Format(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[7],
                (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[EquipmentToShow] != null) && (!CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[EquipmentToShow].StorageName.Equals("Self", System.StringComparison.OrdinalIgnoreCase)) ?
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[EquipmentToShow].StorageName : CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[13]);

            // Custom magic is checked first and turns ViewingCustomMagic on; the class check that
            // follows turns it off. So when both sources use magic, the sheet opens on class
            // magic. When neither does, ViewingCustomMagic keeps its earlier value but no spell
            // list is loaded.
            HasCustomMagic = false;
            if ((CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData != null) && (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count > 0))
            {
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count; i++)
                {
                    if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[i].UsesMagic)
                    {
                        HasCustomMagic = true;
                        ViewingCustomMagic = true;
                        break;
                    }
                }
            }

            HasClassMagic = false;
            if ((CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData != null) && (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count > 0))
            {
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count; i++)
                {
                    if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[i].UsesMagic)
                    {
                        HasClassMagic = true;
                        ViewingCustomMagic = false;
                        break;
                    }
                }
            }

            // The label and the load start from index 0 of the chosen list, whether or not that
            // entry itself uses magic.
            CurrentMagicDataIndex = 0;
            if (HasCustomMagic || HasClassMagic)
            {
                // Class magic shows "<magic heading> (<class name>)" using ClassStats at the same
                // index, or "None" if that entry is null. Custom magic shows the heading,
                // "Non-Classed" and the entry's Ability value.
                if (!ViewingCustomMagic)
                    SpellClassToggleButton.gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("{0} ({1})", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[2],
                        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[CurrentMagicDataIndex] != null ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[CurrentMagicDataIndex].Name : "None");
                else
                    SpellClassToggleButton.gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("{0} Non-Classed ({1})", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[2],
                        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[CurrentMagicDataIndex].Ability);

                // Loads the filtered spell list for index 0 without waiting; ShowAllSpells is not
                // used for this first load.
                StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadSpells(false, 0, ViewingCustomMagic, true));
                MagicButton.gameObject.SetActive(true);
                MagicCompendiumButton.gameObject.SetActive(true);
            }
            else
            {
                MagicButton.gameObject.SetActive(false);
                MagicCompendiumButton.gameObject.SetActive(false);
            }
            // Resets the enhancement label to the race tab text with " (All)".
            // ToggleEnhancementsView later strips exactly " (All)" or " (Act)", so any suffix
            // written here must be one of those two.
            FeaturesAndTraitsToggleButton.gameObject.GetComponent<TextMeshProUGUI>().text = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Race + " " +
                CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[10] + " (All)";
            #endregion
        }

        /// <summary>
        /// GetKeyDown is true only on the frame Escape goes down, so one press does one thing: it
        /// closes the help screen if it is open, otherwise it starts the back-to-menu flow.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                SelectBackToMainMenu();
            }
            else
            {
                if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                {
                    CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
                }
            }
        }

        /// <summary>
        /// Base class hook for a lost connection; sends the user to the main menu scene with no
        /// extra data.
        /// </summary>
        protected override void OnDisconnect()
        {
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__MainMenu", null);
        }

        /// <summary>
        /// Three exits, in order of priority. A connected player who is not going alone must
        /// confirm a disconnect. Otherwise a sheet opened from another screen returns there.
        /// Otherwise the scene depends on the sheet mode: Monster goes to the main menu and the
        /// three campaign player modes go to the campaign player scene.
        /// </summary>
        private void SelectBackToMainMenu()
        {
            if ((CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.Player) && (CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer) && (!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone))
            {
                ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", "Closing the character screen will disconnect you from the server.");
                _ModalPanelDetails.Button1Details = new EventButtonDetails("Disconnect", () =>
                {
                    // The disconnect path clears the return flags, the network player data and the
                    // local player list before disconnecting, then loads the main menu with a fade
                    // in.
                    CS_CampaignQuickControls.CampaignQuickControlsInstance.ClearReturnFlags(true);

                    if (TNet.TNManager.playerData != null)
                        TNet.TNManager.playerData.Clear();

                    CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Clear();
                    CS_GlobalNetworking.GlobalNetworkingInstance.DisconnectFromServer();
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__MainMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
                });
                _ModalPanelDetails.Button2Details = new EventButtonDetails("Cancel", () => { });
                CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails);
            }
            else if (CS_CampaignQuickControls.ReturnCharSheetToPreviousScreen) //Did we come from a campaign?
            {
                //Clear the flag now that we have done it, we don't need it anymore ever
                CS_CampaignQuickControls.CampaignQuickControlsInstance.ClearReturnFlags(false);

                //Return to the previous screen we came from, usually this would be Campaigns or Multiplayer Setup so we need that level to be the top level
                //We don't ever use CharacterReplacement, because that means we cancelled out of CREATE CHARACTER
                CS_SceneLoader.SceneLoaderInstance.ReloadPreviousLevel("SC__MainMenu");
            }
            else
            {
                // A sheet mode not named below loads no scene once the flags are cleared.
                CS_CampaignQuickControls.CampaignQuickControlsInstance.ClearReturnFlags(true);

                if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CharacterSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
                else if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.NPC)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_NPCSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
                else if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Monster)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__MainMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
                else if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerNPC)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignPlayer", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
                else if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignPlayer", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
                else if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerMonster)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignPlayer", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            }
        }

        #region Panel Displays
        /// <summary>
        /// Confirms before loading the character creator. The extra argument is the inverse of
        /// ReturnCharSheetToPreviousScreen; SelectLevelUp does not pass it.
        /// </summary>
        private void SelectChangeDetails()
        {
            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", "Do you want to change your character sheet?");

            _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails("Enter Edit Mode", () =>
            {
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CharacterCreator", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, !CS_CampaignQuickControls.ReturnCharSheetToPreviousScreen);
            });

            CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails);
        }

        /// <summary>
        /// Loads the same creator scene as SelectChangeDetails, without the extra scene loader
        /// argument.
        /// </summary>
        private void SelectLevelUp()
        {
            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", "Do you want to Change your Level?");

            _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails("Level Change", () =>
            {
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CharacterCreator", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            });

            CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails);
        }

        /// <summary>
        /// Resting is refused while ShapesRevertCharacterID is set on the active sheet, meaning it
        /// is a shape of another character. Otherwise the chosen rest type starts PerformRest.
        /// </summary>
        private void SelectRest()
        {
            if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("You need to revert back to your main form before you can rest.");
            }
            else
            {
                ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", "Attempt to rest?");

                _ModalPanelDetails.Button1Details = new EventButtonDetails("Short Rest", () => { StartCoroutine(PerformRest(false)); });
                _ModalPanelDetails.Button2Details = new EventButtonDetails("Long Rest", () => { StartCoroutine(PerformRest(true)); });
                _ModalPanelDetails.Button3Details = new EventButtonDetails("Cancel", () => { });
                CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails);
            }
        }
        #endregion

        #region Load External Information Panel

        /// <summary>
        /// Every selected item goes into the game state's CurrentStorage, not the storage shown by
        /// EquipmentToShow. Each is added with quantity 1, the already-learned flag for its name,
        /// and the display name from the equipment list.
        /// </summary>
        private void SearchEquipment()
        {
            ModalPanelDetails<UnityAction<List<DS_EquipmentItemData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<DS_EquipmentItemData>>>("Equipment Selection", "Equipment");

            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_EquipmentItemData>>>("Close", (_EquipmentList) => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_EquipmentItemData>>>("Add Equipment", (_EquipmentList) =>
            {
                foreach (DS_EquipmentItemData _Equipment in _EquipmentList)
                    CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.AddEquipment(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentStorage, _Equipment, 
                        1, CS_GlobalData.GlobalDataInstance.CharacterSingleData.EquipmentAlreadyLearned(_Equipment.Name), false, CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentName(_Equipment, _Equipment.Name), true);
            });

            CS_DialogGameModule.DialogController.EquipmentMultiSelectDialog(_ModalPanelDetails, false, null, null, true);
        }

        /// <summary>
        /// Custom magic asks for a level and searches by the entry's Ability with no class filter.
        /// Class magic needs a ClassStats entry at CurrentMagicDataIndex and a ClassSpellData entry
        /// of the same name with a spell list. It then asks for a level and searches only if that
        /// level lists at least one spell name.
        /// </summary>
        private void SearchSpells()
        {
            if (ViewingCustomMagic)
            {
                ModalPanelDetails<UnityAction<int>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<int>>("", "What Level Spell do you want to add?");

                _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (_SpellLevel) => { });
                _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Accept Level", (_SpellLevel) =>
                {
                    SearchSpellsByClassLevel(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[CurrentMagicDataIndex].Ability, null, _SpellLevel);
                });

                // The level input is bounded by the spell level table: with ten entries, the range
                // is 0 to 9.
                CS_DialogModule.DialogController.GetQuickInt(_ModalPanelDetails, 0, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpellLevelTable.Count - 1);
            }
            else
            {
                DS_ClassSpellData _ClassFilter = null;

                // A null class entry ends the method with no dialog.
                if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[CurrentMagicDataIndex] == null)
                    return;

                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.ClassSpellListData.ClassSpellsJSON.ClassSpellData.Count; i++)
                {
                    if (CS_GlobalData.GlobalDataInstance.ClassSpellListData.ClassSpellsJSON.ClassSpellData[i].Name == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[CurrentMagicDataIndex].Name)
                    {
                        _ClassFilter = CS_GlobalData.GlobalDataInstance.ClassSpellListData.ClassSpellsJSON.ClassSpellData[i];
                        break;
                    }
                }

                if ((_ClassFilter != null) && (_ClassFilter.ClassSpells != null))
                {
                    ModalPanelDetails<UnityAction<int>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<int>>("", "What Level Spell do you want to add?");

                    _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (_SpellLevel) => { });
                    _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Show Spells", (_SpellLevel) =>
                    {
                        bool _NothingToLearn = true;

                        // The loop only confirms that the level has spell names. The first
                        // matching level opens one search and stops; with no match, the
                        // information box names the class and level.
                        foreach (DS_ClassSpellsByLevel _ClassSpellsDetails in _ClassFilter.ClassSpells)
                        {
                            if ((_ClassSpellsDetails.Level == _SpellLevel) && (_ClassSpellsDetails.SpellName != null) && (_ClassSpellsDetails.SpellName.Count > 0))
                            {
                                _NothingToLearn = false;
                                SearchSpellsByClassLevel(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[CurrentMagicDataIndex].Name, _ClassFilter.Name, _SpellLevel);
                                break;
                            }
                        }

                        if (_NothingToLearn)
                            CS_DialogModule.DialogController.DisplayInformationBox(string.Format("The {0} class has no level {1} spells to learn.", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[CurrentMagicDataIndex].Name, _SpellLevel));
                    });

                    CS_DialogModule.DialogController.GetQuickInt(_ModalPanelDetails, 0, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpellLevelTable.Count - 1);
                }
                else
                    CS_DialogModule.DialogController.DisplayInformationBox(string.Format("The {0} class has no spells to learn.", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[CurrentMagicDataIndex].Name));
            }
        }

        /// <summary>
        /// Builds a title, then opens the spell multi-select. A null class filter means non-classed
        /// magic: the ability key is matched case-insensitively to an AbilityStatData Lookup to
        /// show its Name, falling back to the raw key. With a filter, the title uses a level name
        /// when some table entry's Lookup equals the level, reading the entry at position _Level;
        /// otherwise it reads "Level N".
        /// </summary>
        private void SearchSpellsByClassLevel(string _Class, string _ClassFilter, int _Level)
        {
            string _Title = "";

            if (_ClassFilter == null)
            {
                bool _FoundValue = false;

                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Count; i++)
                {
                    if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData[i].Lookup.Equals(_Class, System.StringComparison.OrdinalIgnoreCase))
                    {
                        _Title = string.Format("Spell Selection for Non-Classed ({0})", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData[i].Name);
                        _FoundValue = true;
                        break;
                    }
                }

                if (!_FoundValue)
                    _Title = string.Format("Spell Selection for Non-Classed ({0})", _Class);
            }
            else
            {
                bool _FoundValue = false;

                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpellLevelTable.Count; i++)
                {
                    if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpellLevelTable[i].Lookup == _Level)
                    {
                        _Title = string.Format("Spell Selection for {0} ({1})", _Class, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpellLevelTable[_Level].Name);
                        _FoundValue = true;
                        break;
                    }
                }

                if (!_FoundValue)
                    _Title = string.Format("Spell Selection for {0} (Level {1})", _Class, _Level);
            }

            ModalPanelDetails<UnityAction<List<DS_SpellData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<DS_SpellData>>>(_Title, "Spells");

            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_SpellData>>>("Close", (_SpellList) => { });
            // Each chosen spell is added at the requested level, then the spell list reloads
            // without flipping ShowAllSpells.
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_SpellData>>>("Add Spell", (_SpellList) =>
            {
                foreach (DS_SpellData _Spell in _SpellList)
                    CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.AddSpell(_Spell, _Level);

                StartCoroutine(ChangeSpellView(false));
            });

            // The class filter and level are passed to the dialog; for non-classed magic the
            // filter is null.
            CS_DialogGameModule.DialogController.SpellsMultiSelectDialog(_ModalPanelDetails, false, null, null, true, _ClassFilter, _Level);
        }

        /// <summary>
        /// Tabs below zero open the general search with filter "All" at level 0. A class tab needs
        /// a ClassEnhancementsData entry named like the class; it then asks for any level from 0
        /// up, or reports that the class has nothing to learn.
        /// </summary>
        private void SearchEnhancements()
        {
            string _ClassFilter = "";

            // For indices above zero, a null ClassStats entry ends the method silently.
            if ((EnhancementIndex > 0) && (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[EnhancementIndex] == null))
                return;

            if(EnhancementIndex < 0)
            {
                _ClassFilter = "All";

                SearchEnhancementsByClassLevel("", _ClassFilter, 0);
            }
            else
            {
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.ClassEnhancementsJSON.ClassEnhancementsData.Count; i++)
                {
                    if (CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.ClassEnhancementsJSON.ClassEnhancementsData[i].Name == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[EnhancementIndex].Name)
                    {
                        _ClassFilter = CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.ClassEnhancementsJSON.ClassEnhancementsData[i].Name;
                        break;
                    }
                }

                if (!string.IsNullOrEmpty(_ClassFilter))
                {
                    ModalPanelDetails<UnityAction<int>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<int>>("", "What Level do you want to check for enhancements?");

                    _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (_EnhancementLevel) => { });
                    _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Show Enhancements", (_EnhancementLevel) =>
                    {
                        SearchEnhancementsByClassLevel(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[EnhancementIndex].Name, _ClassFilter, _EnhancementLevel);
                    });

                    // Upper bound int.MaxValue, so any non-negative level can be entered.
                    // SearchEnhancementsByClassLevel reports when nothing exists at that level.
                    CS_DialogModule.DialogController.GetQuickInt(_ModalPanelDetails, 0, int.MaxValue);
                }
                else
                    CS_DialogModule.DialogController.DisplayInformationBox(string.Format("The {0} class has no enhancements to learn.", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[EnhancementIndex].Name));
            }
        }

        /// <summary>
        /// Maps EnhancementIndex to an enhancement type and a label, then checks that the
        /// ClassEnhancementsData entry named _ClassFilter has at least one detail at _Level. Only
        /// the first entry with that name is examined. For the general tabs, an entry named "All"
        /// must carry level 0 details, or the user is told there is nothing to learn.
        /// </summary>
        private void SearchEnhancementsByClassLevel(string _Class, string _ClassFilter, int _Level)
        {
            string _Type;
            CS_GlobalCollections.ENUM_EnhancementType _TraitType = CS_GlobalCollections.ENUM_EnhancementType.None;

            if(EnhancementIndex == -3)
            { 
                _TraitType = CS_GlobalCollections.ENUM_EnhancementType.Trait;
                _Type = "Race " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[10];
            }
            else if (EnhancementIndex == -2)
            {
                _TraitType = CS_GlobalCollections.ENUM_EnhancementType.Trait;
                _Type = "Sub Race " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[10];
            }
            else if (EnhancementIndex == -1)
            {
                _TraitType = CS_GlobalCollections.ENUM_EnhancementType.Feat;
                _Type = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[11];
            }
            else
            {
                _TraitType = CS_GlobalCollections.ENUM_EnhancementType.ClassFeature;
                _Type = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[EnhancementIndex].Name + " Class " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[12];
            }

            bool _FoundEnhancements = false;

            foreach (DS_ClassEnhancementsData _ClassInfo in CS_GlobalData.GlobalDataInstance.ClassEnhancementListData.ClassEnhancementsJSON.ClassEnhancementsData)
                if (_ClassInfo.Name == _ClassFilter)
                {
                    foreach (DS_ClassEnhancementsByLevel _ClassEnhancementsDetails in _ClassInfo.ClassEnhancements)
                    {
                        if ((_ClassEnhancementsDetails.Level == _Level) && (_ClassEnhancementsDetails.EnhancementDetails != null) && (_ClassEnhancementsDetails.EnhancementDetails.Count > 0))
                        {
                            _FoundEnhancements = true;
                            break;
                        }
                    }

                    break;
                }

            if (!_FoundEnhancements)
            {
                // Level 0 gets the "general" wording; other levels name the level, for example
                // "You have no <type> to learn at level 3."
                CS_DialogModule.DialogController.DisplayInformationBox(_Level == 0 ? string.Format("You have no general {0} to learn.", _Type) : string.Format("You have no {0} to learn at level {1}.", _Type, _Level));
                return;
            }

            string _Title = (_Level == 0 ? string.Format("General {0} Selection", _Type) : string.Format("{0} Selection for {1} (Level {2})", _Type, _Class, _Level));

            ModalPanelDetails<UnityAction<List<DS_EnhancementsData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<DS_EnhancementsData>>>("Enhancement Compendium", "Enhancement Compendium");

            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_EnhancementsData>>>("Cancel", (_EnhancementList) => { });
            // Every accepted enhancement is added through the shared sheet functions; no reload is
            // started here.
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_EnhancementsData>>>("Accept", (_EnhancementList) =>
            {
                foreach (DS_EnhancementsData _Enhancement in _EnhancementList)
                    CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.AddEnhancement(_Enhancement);
            });

            // Race is passed for the race and sub race tabs, and an empty string otherwise. Sub
            // race is passed only on the sub race tab, and null otherwise. The trait type chosen
            // above narrows the list further.
            CS_DialogGameModule.DialogController.EnhancementMultiSelectDialog(_ModalPanelDetails, false, null, null, true, 
                _ClassFilter, _Level, (EnhancementIndex == -3 || EnhancementIndex == -2) ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Race : "", EnhancementIndex == -2 ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubRace : null, _TraitType);
        }
        #endregion

        // <summary>
        // Common button features
        // </summary>
        #region Toggle Buttons & Panels
        private void SelectCombat()
        {
            // Combat is one of the four tinted buttons; Quests and Notes do not retint.
            ChangeButtonToggle(CombatButton);

            // Combat shows storage 0, so any other storage view is reset and reloaded first.
            if (EquipmentToShow != 0)
            {
                EquipmentToShow = 0;
                StartCoroutine(ChangeEquipmentView(false));
            }

            // Exactly one content panel stays active.
            CombatPanel.SetActive(true);
            MagicPanel.SetActive(false);
            EquipmentPanel.SetActive(false);
            FeaturesTraitsPanel.SetActive(false);
            QuestsPanel.SetActive(false);
            NotesPanel.SetActive(false);
            CharacterDetailsPanel.SetActive(false);
        }

        /// <summary>
        /// Refreshes the spell list label. If the magic panel was already showing, a repeated press
        /// advances to the next spell source; a first press only shows the panel with its current
        /// source.
        /// </summary>
        private void SelectMagic()
        {
            ChangeButtonToggle(MagicButton);

            SpellsToggleButton.gameObject.GetComponent<TextMeshProUGUI>().text = 
                ShowAllSpells ? CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[9] : CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[8];

            if (MagicPanel.activeSelf)
                StartCoroutine(ChangeSpellClassView(true)); //Show the first class

            CombatPanel.SetActive(false);
            MagicPanel.SetActive(true);
            EquipmentPanel.SetActive(false);
            FeaturesTraitsPanel.SetActive(false);
            QuestsPanel.SetActive(false);
            NotesPanel.SetActive(false);
            CharacterDetailsPanel.SetActive(false);
        }

        /// <summary>
        /// A repeated press while the equipment panel is showing advances to the next storage; a
        /// first press only shows the panel.
        /// </summary>
        private void SelectEquipment()
        {
            ChangeButtonToggle(EquipmentButton);

            if (EquipmentPanel.activeSelf)
                StartCoroutine(ChangeEquipmentView(true));

            CombatPanel.SetActive(false);
            MagicPanel.SetActive(false);
            EquipmentPanel.SetActive(true);
            FeaturesTraitsPanel.SetActive(false);
            QuestsPanel.SetActive(false);
            NotesPanel.SetActive(false);
            CharacterDetailsPanel.SetActive(false);
        }

        /// <summary>
        /// A repeated press while this panel is showing flips between all and active enhancements;
        /// a first press only shows it.
        /// </summary>
        private void SelectFeaturesTraits()
        {
            ChangeButtonToggle(FeaturesTraitsButton);

            if (FeaturesTraitsPanel.activeSelf)
                StartCoroutine(ToggleEnhancementsView(true));

            CombatPanel.SetActive(false);
            MagicPanel.SetActive(false);
            EquipmentPanel.SetActive(false);
            FeaturesTraitsPanel.SetActive(true);
            QuestsPanel.SetActive(false);
            NotesPanel.SetActive(false);
            CharacterDetailsPanel.SetActive(false);
        }

        /// <summary>
        /// Shows the quests panel without retinting the main buttons, so the last tinted button
        /// keeps its colour.
        /// </summary>
        private void SelectQuests()
        {
            CombatPanel.SetActive(false);
            MagicPanel.SetActive(false);
            EquipmentPanel.SetActive(false);
            FeaturesTraitsPanel.SetActive(false);
            QuestsPanel.SetActive(true);
            NotesPanel.SetActive(false);
            CharacterDetailsPanel.SetActive(false);
        }

        /// <summary>
        /// Same as SelectQuests, for the notes panel.
        /// </summary>
        private void SelectNotes()
        {
            CombatPanel.SetActive(false);
            MagicPanel.SetActive(false);
            EquipmentPanel.SetActive(false);
            FeaturesTraitsPanel.SetActive(false);
            QuestsPanel.SetActive(false);
            NotesPanel.SetActive(true);
            CharacterDetailsPanel.SetActive(false);
        }

        /// <summary>
        /// Public coroutine. It waits for the details to load before switching panels, so the panel
        /// never appears with old content.
        /// </summary>
        public IEnumerator SelectCharacterDetails()
        {
            yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadCharacterDetails(true);

            CombatPanel.SetActive(false);
            MagicPanel.SetActive(false);
            EquipmentPanel.SetActive(false);
            FeaturesTraitsPanel.SetActive(false);
            QuestsPanel.SetActive(false);
            NotesPanel.SetActive(false);
            CharacterDetailsPanel.SetActive(true);
        }

        /// <summary>
        /// The alternate view exists only for rule sets with more than six ability stats; with six
        /// or fewer, the main view is forced. Example: seven stats flip between headers 0 and 1 on
        /// each press, while six stats always show header 0.
        /// </summary>
        private IEnumerator ToggleAbilityStatsView()
        {
            AbilityStatsToggleButton.interactable = false;

            if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Count > 6)
                ShowAbilityStats = !ShowAbilityStats;
            else
                ShowAbilityStats = true;

            AbilityStatsToggleButton.gameObject.GetComponent<TextMeshProUGUI>().text = ShowAbilityStats? CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[0] : CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[1];

            AbilityStatsTop.SetActive(ShowAbilityStats);
            AbilityStatsBottom.SetActive(ShowAbilityStats);
            AbilityStatsAltTop.SetActive(!ShowAbilityStats);
            AbilityStatsAltBottom.SetActive(!ShowAbilityStats);

            AbilityStatsToggleButton.interactable = true;
            yield return null;
        }

        /// <summary>
        /// The alternate combat view is reachable only when the active sheet has custom trackers;
        /// with none, the main view is forced. Header 3 labels the main view and header 4 the
        /// alternate.
        /// </summary>
        private IEnumerator ToggleCombatStatsView()
        {
            CombatStatsToggleButton.interactable = false;

            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData.Count > 0)
                ShowCombatStats = !ShowCombatStats;
            else
                ShowCombatStats = true;

            CombatStatsToggleButton.gameObject.GetComponent<TextMeshProUGUI>().text = ShowCombatStats? CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[3] : CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[4];

            CombatStatsTop.SetActive(ShowCombatStats);
            CombatStatsBottom.SetActive(ShowCombatStats);
            CombatStatsAltTop.SetActive(!ShowCombatStats);
            CombatStatsAltBottom.SetActive(!ShowCombatStats);

            CombatStatsToggleButton.interactable = true;
            yield return null;
        }

        /// <summary>
        /// Passing true flips between all spells and the filtered list. Passing false reloads the
        /// current source and filter, as done after adding spells or replenishing slots. Header 9
        /// labels the full list and header 8 the filtered one.
        /// </summary>
        internal IEnumerator ChangeSpellView(bool _ToggleView)
        {
            SpellsToggleButton.interactable = false;

            if(_ToggleView)
                ShowAllSpells = !ShowAllSpells;

            SpellsToggleButton.gameObject.GetComponent<TextMeshProUGUI>().text = 
                ShowAllSpells ? CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[9] : CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[8];

            yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadSpells(ShowAllSpells, CurrentMagicDataIndex, ViewingCustomMagic, true);

            SpellsToggleButton.interactable = true;
            yield return null;
        }

        /// <summary>
        /// The label is stripped of either suffix before one is appended, so repeated toggles never
        /// stack suffixes. The main button's second line is rebuilt to match, and the current tab
        /// reloads.
        /// </summary>
        private IEnumerator ToggleEnhancementsView(bool _ToggleView)
        {
            FeaturesAndTraitsToggleButton.interactable = false;

            if (_ToggleView)
                ShowAllFeaturesAndTraits = !ShowAllFeaturesAndTraits;

            TextMeshProUGUI _Title = FeaturesAndTraitsToggleButton.gameObject.GetComponent<TextMeshProUGUI>();
            _Title.text = _Title.text.Replace(" (All)", "").Replace(" (Act)", "");
            _Title.text += ShowAllFeaturesAndTraits ? " (All)" : " (Act)";

            FeaturesTraitsButtonText.text = string.Format("<line-height=25%>{0}<br><size=12>{1}</size>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[3],
                ShowAllFeaturesAndTraits ? "all" : "active only");

            yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadEnhancements(ShowAllFeaturesAndTraits, EnhancementIndex, true);

            FeaturesAndTraitsToggleButton.interactable = true;
            yield return null;
        }

        /// <summary>
        /// Flips the archived-quest filter and reloads; the label reads "All Quests" or "Campaign
        /// Quests".
        /// </summary>
        private IEnumerator ToggleQuestsView()
        {
            QuestsToggleButton.interactable = false;
            ShowArchivedQuests = !ShowArchivedQuests;

            QuestsToggleButton.gameObject.GetComponent<TextMeshProUGUI>().text = ShowArchivedQuests ? "All Quests" : "Campaign Quests";

            yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadQuests(ShowArchivedQuests, true);

            QuestsToggleButton.interactable = true;
            yield return null;
        }

        /// <summary>
        /// Flips the archived-note filter and reloads; the label reads "All Notes" or "Note Pad".
        /// </summary>
        private IEnumerator ToggleNotesView()
        {
            NotesToggleButton.interactable = false;
            ShowArchivedNotes = !ShowArchivedNotes;

            NotesToggleButton.gameObject.GetComponent<TextMeshProUGUI>().text = ShowArchivedNotes ? "All Notes" : "Note Pad";

            yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadNotes(ShowArchivedNotes, true);

            NotesToggleButton.interactable = true;
            yield return null;
        }


        /// <summary>
        /// Passing true flips between maximised and compact combat actions. The label stays fixed,
        /// and the reload uses the current storage index.
        /// </summary>
        internal IEnumerator ChangeCombatView(bool _ToggleView)
        {
            CombatToggleButton.interactable = false;

            if (_ToggleView)
                ShowCombatActionsMaximized = !ShowCombatActionsMaximized;

            CombatToggleButton.gameObject.GetComponent<TextMeshProUGUI>().text = "Combat Actions";

            yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadAttacksAndEquipment(ShowCombatActionsMaximized, EquipmentToShow, true);

            CombatToggleButton.interactable = true;
            yield return null;
        }
        /// <summary>
        /// With at least one storage, a toggle advances the index and wraps it at Count. Example:
        /// with three storages at index 2, a press gives 3, which wraps to 0. The wrap also runs
        /// without a toggle, pulling a stale index back into range after a switch to a sheet with
        /// fewer storages. With no storage, only a non-toggle call reloads, and the index resets to
        /// 0.
        /// </summary>
        internal IEnumerator ChangeEquipmentView(bool _ToggleView)
        {
            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage.Count >= 1)
            {
                EquipmentToggleButton.interactable = false;

                if (_ToggleView)
                    EquipmentToShow++;

                if (EquipmentToShow >= CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage.Count)
                    EquipmentToShow = 0;

                StorageText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[6];

                EquipmentToggleButton.gameObject.GetComponent<TextMeshProUGUI>().text = string.Format(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[7],
                    (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[EquipmentToShow] != null) && (!CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[EquipmentToShow].StorageName.Equals("Self", System.StringComparison.OrdinalIgnoreCase)) ?
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[EquipmentToShow].StorageName : CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[13]);

                yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadAttacksAndEquipment(ShowCombatActionsMaximized, EquipmentToShow, true);

                EquipmentToggleButton.interactable = true;
            }
            else
            {
                if (!_ToggleView)
                    yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadAttacksAndEquipment(ShowCombatActionsMaximized, EquipmentToShow, true);

                EquipmentToShow = 0;
            }
            yield return null;
        }

        /// <summary>
        /// Finds the next spell source that uses magic. With only class magic, or neither, it
        /// cycles MagicData; with only custom magic it cycles MagicAdditionalData. With both, it
        /// walks one list to its end, then restarts at index 0 of the other. Each step reads
        /// UsesMagic of the entry reached, stopping at the first true one or after 100 steps.
        /// Passing false skips the search and only relabels and reloads.
        /// </summary>
        internal IEnumerator ChangeSpellClassView(bool _ToggleView)
        {
            // An empty list replaces a null one so the Count reads below are valid.
            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData == null)
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData = new List<DS_MagicData>();

            SpellClassToggleButton.interactable = false;
            bool _HasMagic = false;

            int _FailSafe = 0;
            if (_ToggleView)
            {
                do
                {
                    if (!HasCustomMagic)
                    {
                        if (CurrentMagicDataIndex == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count - 1)
                            CurrentMagicDataIndex = 0;
                        else
                            CurrentMagicDataIndex++;

                        _HasMagic = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[CurrentMagicDataIndex].UsesMagic;
                        ViewingCustomMagic = false;
                    }
                    else if (!HasClassMagic)
                    {
                        if (CurrentMagicDataIndex == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count - 1)
                            CurrentMagicDataIndex = 0;
                        else
                            CurrentMagicDataIndex++;

                        _HasMagic = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[CurrentMagicDataIndex].UsesMagic;
                        ViewingCustomMagic = true;
                    }
                    else
                    {
                        // Both sources. Example: two MagicData entries and one MagicAdditionalData
                        // entry, all using magic. Viewing class index 1, the last, moves to custom
                        // index 0. On the next press, custom index 0 is also the last of its list,
                        // so it moves to class index 0.
                        if (ViewingCustomMagic)
                        {
                            if (CurrentMagicDataIndex == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count - 1)
                            {
                                CurrentMagicDataIndex = 0;
                                _HasMagic = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[CurrentMagicDataIndex].UsesMagic;
                                ViewingCustomMagic = false;
                            }
                            else
                            {
                                CurrentMagicDataIndex++;
                                _HasMagic = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[CurrentMagicDataIndex].UsesMagic;
                            }
                        }
                        else
                        {
                            if (CurrentMagicDataIndex == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count - 1)
                            {
                                CurrentMagicDataIndex = 0;
                                _HasMagic = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[CurrentMagicDataIndex].UsesMagic;
                                ViewingCustomMagic = true;
                            }
                            else
                            {
                                CurrentMagicDataIndex++;
                                _HasMagic = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[CurrentMagicDataIndex].UsesMagic;
                            }
                        }
                    }

                    // The cap of 100 steps bounds the loop when no reachable entry has UsesMagic
                    // set; the index then stays where the last step left it.
                    _FailSafe++;
                }
                while ((!_HasMagic) && (_FailSafe < 100));
            }

            if (!ViewingCustomMagic)
                SpellClassToggleButton.gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("{0} ({1})", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[2], 
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[CurrentMagicDataIndex] != null ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[CurrentMagicDataIndex].Name : "None");
            else
                SpellClassToggleButton.gameObject.GetComponent<TextMeshProUGUI>().text = string.Format("{0} Non-Classed ({1})", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonButtons[2],
                        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[CurrentMagicDataIndex].Ability);

            // Reloads with the current ShowAllSpells filter for the source now selected.
            yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadSpells(ShowAllSpells, CurrentMagicDataIndex, ViewingCustomMagic, true);

            SpellClassToggleButton.interactable = true;
            yield return null;
        }

        /// <summary>
        /// The tab count is the class count plus three for race, sub race and feats, so indices run
        /// from -3 to ClassStats.Count - 1. Example: two classes give tabs -3, -2, -1, 0 and 1; the
        /// press after 1 reaches 2, which wraps to -3. A toggle skips -2 when SubRace is empty.
        /// </summary>
        internal IEnumerator ChangeEnhancementClassView(bool _ToggleView)
        {
            int TotalEnhancementTabs = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count + 3;
            CS_DebugModule.Info(string.Format("CLICKED - You have {0} enhancement tab options.", TotalEnhancementTabs));

            if (TotalEnhancementTabs >= 1)
            {
                FeaturesAndTraitsToggleButton.interactable = false;

                //Skip the Race / SubRace if empty
                if (_ToggleView)
                {
                    EnhancementIndex++;

                    if ((EnhancementIndex == -2) && (string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubRace)))
                        EnhancementIndex++;
                }

                // This wrap also runs without a toggle, so an index beyond the current class count
                // returns to the race tab.
                if (EnhancementIndex >= (TotalEnhancementTabs - 3))
                    EnhancementIndex = -3;

                string _Type;

                if (EnhancementIndex == -3)
                    _Type = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Race + " " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[10];
                else if (EnhancementIndex == -2)
                    _Type = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.SubRace + " " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[10];
                else if (EnhancementIndex == -1)
                    _Type = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[11];
                else
                    _Type = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[EnhancementIndex].Name + " " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.TitlesAndHeaders[12];

                // The label is rebuilt from the tab type and the all/active suffix, using the same
                // suffixes ToggleEnhancementsView strips.
                FeaturesAndTraitsToggleButton.gameObject.GetComponent<TextMeshProUGUI>().text = _Type + (ShowAllFeaturesAndTraits ? " (All)" : " (Act)");

                yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadEnhancements(ShowAllFeaturesAndTraits, EnhancementIndex, true);

                FeaturesAndTraitsToggleButton.interactable = true;
            }
            else
            {
                if (!_ToggleView)
                    yield return CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadEnhancements(ShowAllFeaturesAndTraits, EnhancementIndex, true);

                EnhancementIndex = 0;
            }

            yield return null;
        }
        #endregion

        /// <summary>
        /// Entry point for other components: reloads the current storage without advancing it.
        /// </summary>
        internal void RefreshEquipment()
        {
            StartCoroutine(ChangeEquipmentView(false));
        }

        #region Character Shape & Change

        /// <summary>
        /// Builds a scrolling choice of three or four buttons; Revert appears only when the sheet
        /// is a shape. Each option calls ChooseCharacterShape with its own revert and polymorph
        /// flags.
        /// </summary>
        private void ShapeChangeMenu()
        {
            ModalPanelDetails _ModalPanelDetails;

            if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID))
                _ModalPanelDetails = new ModalPanelDetails("Choose Transformation Type", "<size=24>Please choose if you want to transform into one of your known shapes, to polymorph into something else as a result of a spell, potion, etc or to revert back to your original form.<br><style=GMBold>----------</style><br><style=GMBold>Shape:</style>  " +
                "Shape Change into one of your known shapes.<br><style=GMBold>Polymorph:</style>  Temporary change because of a spell or effect.<br><style=GMBold>Revert:</style>  Change back to your original form.</size>");
            else
                _ModalPanelDetails = new ModalPanelDetails("Choose Transformation Type", "<size=24>Please choose if you want to transform into one of your known shapes or to polymorph into something else as a result of a spell, potion, etc.<br><style=GMBold>----------</style><br><style=GMBold>Shape:</style>  " +
                    "Shape Change into one of your known shapes.<br><style=GMBold>Polymorph:</style>  Temporary change because of a spell or effect.</size>");

            _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
            {
            });
            _ModalPanelDetails.Button2Details = new EventButtonDetails("Shape", () =>
            {
                ChooseCharacterShape(false, false);
            });
            _ModalPanelDetails.Button3Details = new EventButtonDetails("Polymorph", () =>
            {
                ChooseCharacterShape(false, true);
            });
            if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID))
            {
                _ModalPanelDetails.Button4Details = new EventButtonDetails("Revert", () =>
                {
                    ChooseCharacterShape(true, false);
                });
            }
            CS_DialogModule.DialogController.AskQuestionScroller(_ModalPanelDetails);
        }

        /// <summary>
        /// Revert looks up the main form by ShapesRevertCharacterID, in MyPlayers when connected or
        /// in the list built from all game sets when going alone. It starts the switch back and
        /// deletes that form's polymorph file. Polymorph takes the first chosen monster. Shape
        /// opens a character selector keyed on the main form's ID and switches to the first choice.
        /// </summary>
        private void ChooseCharacterShape(bool _Revert, bool _Polymorph)
        {
            if (_Revert)
            {

                if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone)
                {
                    foreach (CS_ConnectedPlayerData _CharacterData in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                    {
                        if ((_CharacterData.CharacterSheet != null) && (_CharacterData.CharacterSheet.CharacterID == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID))
                        {
                            StartCoroutine(SwitchCharacters(_CharacterData, true, false, true));
                            // StartCoroutine runs the switch only up to its first yield, so the
                            // polymorph removal can start before the switch has finished loading.
                            RemovePolymorph(_CharacterData);
                            break;
                        }
                    }
                }
                else
                {
                    List<CS_ConnectedPlayerData> _AvailableCharacterList = CS_CharacterAllMultiSelect.GenerateListFromAllGameSets();

                    foreach (CS_ConnectedPlayerData _CharacterData in _AvailableCharacterList)
                    {
                        if ((_CharacterData.CharacterSheet != null) && (_CharacterData.CharacterSheet.CharacterID == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID))
                        {
                            StartCoroutine(SwitchCharacters(_CharacterData, true, false, true));
                            RemovePolymorph(_CharacterData);
                            break;
                        }
                    }
                }
            }
            else if (_Polymorph)
            {
                ModalPanelDetails<UnityAction<List<DS_MonsterData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<DS_MonsterData>>>("Polymorph into Monster", "Polymorph Into...");

                _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_MonsterData>>>("Cancel", (_) => { });
                // Only the first selected monster is used; an empty selection does nothing.
                _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_MonsterData>>>("OK", (_MonsterList) => { if (_MonsterList.Count > 0) StartCoroutine(MorphCharacter(_MonsterList[0])); });

                CS_DialogGameModule.DialogController.MonsterMultiSelectDialog(_ModalPanelDetails, false, null, null, false, false);
            }
            else
            {
                if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone)
                {
                    ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Your Character Shapes", "Your Character Shapes");

                    _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Cancel", (_) => { });
                    _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("OK", (_CharacterList) => { if (_CharacterList.Count > 0) StartCoroutine(SwitchCharacters(_CharacterList[0], true, false, true)); });

                    // The selector receives the main form's ID: ShapesRevertCharacterID when the
                    // sheet is already a shape, otherwise the sheet's own ID.
                    CS_DialogGameModule.DialogController.CharacterLocalMultiSelectDialog(_ModalPanelDetails, false, null, null, false,
                        string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID) ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID : CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID, false);
                }
                else
                {
                    ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Your Character Shapes", "Your Character Shapes");

                    _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Cancel", (_CharacterList) => { });
                    _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("OK", (_CharacterList) => { if (_CharacterList.Count > 0) StartCoroutine(SwitchCharacters(_CharacterList[0], true, false, true)); });

                    CS_DialogGameModule.DialogController.CharacterAllMultiSelectDialog(_ModalPanelDetails, false, null, null, false,
                        string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID) ? CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID : CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID, false,
                        null, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
                }
            }
        }

        /// <summary>
        /// Switches to another of the player's characters with no shape change. It uses the local
        /// selector when connected and the all-game-sets selector for the current game set when
        /// going alone; only the first choice is used.
        /// </summary>
        private void ChooseCharacter()
        {
            if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone)
            {
                ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Your Campaign Characters", "Your Campaign Characters");

                _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Cancel", (_CharacterList) => { });
                _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("OK", (_CharacterList) => { if (_CharacterList.Count > 0) StartCoroutine(SwitchCharacters(_CharacterList[0], false, false, true)); });

                CS_DialogGameModule.DialogController.CharacterLocalMultiSelectDialog(_ModalPanelDetails, false, null, null, false, "", true);
            }
            else
            {
                ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Your Campaign Characters", "Your Campaign Characters");

                _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Cancel", (_CharacterList) => { });
                _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("OK", (_CharacterList) => { if (_CharacterList.Count > 0) StartCoroutine(SwitchCharacters(_CharacterList[0], false, false, true)); });

                CS_DialogGameModule.DialogController.CharacterAllMultiSelectDialog(_ModalPanelDetails, false, null, null, false, "", true, null, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
            }
        }

        /// <summary>
        /// Derives the polymorph ID by dropping the first five characters (the length of "char_"),
        /// appending "_(POLYMORPH)" and adding the prefix back. Example: "char_abc" gives
        /// "char_abc_(POLYMORPH)". The prefix itself is not checked, and an ID shorter than five
        /// characters makes Remove throw. The result must match the ID MorphCharacter builds, or a
        /// different file would be removed.
        /// </summary>
        private void RemovePolymorph(CS_ConnectedPlayerData _ConnectedPlayerData)
        {
            if ((_ConnectedPlayerData == null) || (_ConnectedPlayerData.CharacterSheet == null))
                return;

            string UniqueIdOnly = _ConnectedPlayerData.CharacterSheet.CharacterID.Remove(0, "char_".Length) + "_(POLYMORPH)"; //Must Be Unique

            StartCoroutine(CS_CharacterCreatorController.RemoveCharacter("char_" + UniqueIdOnly));
        }

        /// <summary>
        /// Moves the sheet to another character, doing nothing if that character is already current
        /// in the current game set. It snapshots proficiency bonus, alignment, XP and deep copies
        /// of abilities and skills, and records the shape pointer when _ShapeChange is set. It then
        /// loads the target's game set and character as needed, repoints the list and network
        /// records, applies the shape transfer rules unless _DoingQuickLoad is set, and reloads the
        /// sheet through LoadCurrentShape.
        /// </summary>
        public IEnumerator SwitchCharacters(CS_ConnectedPlayerData _ConnectedPlayerData, bool _ShapeChange, bool _DoingQuickLoad, bool _ChangeToCurrentShape)
        {
            // Both comparisons ignore case.
            if ((CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID.Equals(_ConnectedPlayerData.CharacterGameSet, System.StringComparison.OrdinalIgnoreCase)) &&
                (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCharacterID.Equals(_ConnectedPlayerData.CharacterSheet.CharacterID, System.StringComparison.OrdinalIgnoreCase)))
                yield break;

            //Save any working value we want to compare before we go and make the switch
            int _ProficiencyBonus = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus;
            string _CurrentAlignment = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Alignment;
            int _CurrentXP = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience;

            // The snapshots must be taken before any load below replaces ActiveCharacterNPCSingle.
            List<DS_AbilitiesData> _CurrentAbilitiesData = new List<DS_AbilitiesData>();
            List<DS_SkillsData> _CurrentSkillsData = new List<DS_SkillsData>();

            foreach (DS_AbilitiesData _Ability in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData)
                _CurrentAbilitiesData.Add((DS_AbilitiesData)_Ability.Clone()); //Clone for Deep Copy, normal = has reference

            foreach (DS_SkillsData _Skill in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData)
                _CurrentSkillsData.Add((DS_SkillsData)_Skill.Clone()); //Clone for Deep Copy, normal = has reference

            if (_ShapeChange)
            {
                // The outgoing network record is marked inactive. In Character mode, with a server
                // connection and other players, the server is told of the change, with the
                // previous unique ID in the first string slot.
                if (CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter != null)
                {
                    CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterIsActive = false;

                    if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
                        if ((CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null) && (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0))
                        {
                            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
                            _ConnectedInstructionMessage.NetworkID = TNet.TNManager.playerID;
                            _ConnectedInstructionMessage.CharacterUniqueID = _ConnectedPlayerData.CharacterUniqueID;
                            _ConnectedInstructionMessage.CharacterID = _ConnectedPlayerData.CharacterSheet.CharacterID;
                            _ConnectedInstructionMessage.StringArray = new string[] { CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID, "" };

                            CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendShapeChangeByPlayer(_ConnectedInstructionMessage, CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter);
                        }
                }

                //Set the proper mainform if we are currently in the reverted version, we need the load character to always point to the Original Form
                if(!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID))
                {
                    // If the current sheet is a shape, the main form is loaded first so the
                    // pointer set below lands on it. Whether to load is decided by comparing the
                    // target's game set and ID with the current state; the file loaded is
                    // ShapesRevertCharacterID.
                    if (!CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID.Equals(_ConnectedPlayerData.CharacterGameSet, System.StringComparison.OrdinalIgnoreCase))
                    {
                        yield return CS_GlobalData.GlobalDataInstance.LoadGameSetData(_ConnectedPlayerData.CharacterGameSet);
                        yield return CS_GlobalData.GlobalDataInstance.LoadCharacterData(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID, "");
                    }
                    else if (!CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCharacterID.Equals(_ConnectedPlayerData.CharacterSheet.CharacterID, System.StringComparison.OrdinalIgnoreCase))
                        yield return CS_GlobalData.GlobalDataInstance.LoadCharacterData(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID, "");

                    //Load the Original Connection Data, for the transferring easier
                    foreach (CS_ConnectedPlayerData _Player in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                    {
                        // Once the main form is loaded, CurrentCharacter is repointed to its
                        // MyPlayers record; with no match, it keeps the previous value.
                        if ((_Player.CharacterSheet != null) && (_Player.CharacterSheet.CharacterID == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID))
                        {
                            CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter = _Player;
                            break;
                        }
                    }
                }

                // Switching to the main form itself clears the shape pointer; any other target
                // becomes the stored shape. The single sheet, its list record and, when one
                // exists, the network sheet are all updated, and both lists are saved before the
                // target loads.
                if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID == _ConnectedPlayerData.CharacterSheet.CharacterID)
                {
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CurrentShapeCharacterID = "";
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.CurrentShapeCharacterID = "";

                    if (CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter != null)
                    {
                        CS_DebugModule.Debug("<color=green>CURRENT CHARACTER ID = </color>" + CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet.CharacterID);
                        CS_DebugModule.Debug("<color=green>SETTING CURRENT SHAPE = NOTHING</color>");
                        CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet.CurrentShapeCharacterID = "";
                    }
                }
                else
                {
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CurrentShapeCharacterID = _ConnectedPlayerData.CharacterSheet.CharacterID;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.CurrentShapeCharacterID = _ConnectedPlayerData.CharacterSheet.CharacterID;

                    if (CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter != null)
                    {
                        CS_DebugModule.Debug("<color=green>CURRENT CHARACTER ID = </color>" + CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet.CharacterID);
                        CS_DebugModule.Debug("<color=green>SETTING CURRENT SHAPE = </color>" + _ConnectedPlayerData.CharacterSheet.CharacterID);
                        CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet.CurrentShapeCharacterID = _ConnectedPlayerData.CharacterSheet.CharacterID;
                    }
                }

                CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON();
            }

            // Loads the target. A different game set loads that set and then the character; within
            // the same set, only the character is loaded, and only when the ID differs.
            if (!CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID.Equals(_ConnectedPlayerData.CharacterGameSet, System.StringComparison.OrdinalIgnoreCase))
            {
                yield return CS_GlobalData.GlobalDataInstance.LoadGameSetData(_ConnectedPlayerData.CharacterGameSet);
                yield return CS_GlobalData.GlobalDataInstance.LoadCharacterData(_ConnectedPlayerData.CharacterSheet.CharacterID, _ConnectedPlayerData.CharacterSheet.CharacterName);
            }
            else if (!CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCharacterID.Equals(_ConnectedPlayerData.CharacterSheet.CharacterID, System.StringComparison.OrdinalIgnoreCase))
                yield return CS_GlobalData.GlobalDataInstance.LoadCharacterData(_ConnectedPlayerData.CharacterSheet.CharacterID, _ConnectedPlayerData.CharacterSheet.CharacterName);

            // Repoints ActiveCharacterNPCInList to the list record with the target's ID; with no
            // match, the previous record stays.
            for (int i = 0; i < CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData.Count; i++)
            {
                if (CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData[i].CharacterID == _ConnectedPlayerData.CharacterSheet.CharacterID)
                {
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList = CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData[i];
                    break;
                }
            }

            // CurrentCharacter is replaced only if it was already set, so when it is null it stays
            // null.
            if (CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter != null)
                CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter = _ConnectedPlayerData;

            if (_ShapeChange)
            {
                //Copy in the XP
                if (CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter != null)
                {
                    // Also marks the new network record active, and this happens even on a quick
                    // load.
                    CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet.PersonalDetails.Experience = _CurrentXP;
                    CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterIsActive = true;
                }

                // The transfer rules run only on a full shape change; quick loads from
                // LoadCurrentShape and MorphCharacter keep the loaded sheet as saved. Hit points
                // refill to maximum when the ResetHP rule is on and the loaded sheet is itself a
                // shape.
                if (!_DoingQuickLoad)
                {
                    //HP Original to New Character
                    if ((CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ShapeDataTransfer.ResetHP) && (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID)))
                        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsLeft = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsMax; //Full Refresh

                    // Known and animal shapes keep the outgoing proficiency bonus, and the HD rule
                    // refills every class's hit dice. Each ability named by abbreviation in the
                    // Abilities rule list is replaced by the snapshot clone with the same
                    // abbreviation; animal shapes then lose proficiency on it. Only known shapes
                    // also take the listed skills, matched by name.
                    if ((CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.KnownShape) ||
                        (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.AnimalShape))
                    {
                        //Prof Bonus: Always takes the original value
                        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus = _ProficiencyBonus;

                        //Hit Dice
                        if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ShapeDataTransfer.HD)
                        {
                            foreach (DS_ClassesData _Classes in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats)
                                _Classes.HitDiceLeft = _Classes.HitDiceMax;
                        }

                        //Abilities
                        foreach (string _TransferAbility in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ShapeDataTransfer.Abilities)
                        {
                            for (int i = 0; i < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData.Count; i++)
                                if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData[i].Abbr == _TransferAbility)
                                {
                                    foreach (DS_AbilitiesData _MasterAbility in _CurrentAbilitiesData)
                                        if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData[i].Abbr == _MasterAbility.Abbr)
                                        {
                                            // The snapshot clone itself goes into the list, so the
                                            // later IsProficient change edits that clone, not the
                                            // outgoing sheet.
                                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData[i] = _MasterAbility;

                                            //Animal Never Carries Proficiency
                                            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.AnimalShape)
                                                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData[i].IsProficient = false;
                                        }
                                }
                        }
                        if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.KnownShape)
                        {
                            //Skills
                            foreach (string _TransferSkill in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ShapeDataTransfer.Skills)
                            {
                                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData.Count; i++)
                                    if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData[i].Name == _TransferSkill)
                                    {
                                        foreach (DS_SkillsData _MasterSkill in _CurrentSkillsData)
                                            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData[i].Name == _MasterSkill.Name)
                                                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SkillData[i] = _MasterSkill;
                                    }
                            }
                        }
                    }

                    // Alignment carries over on every full shape change, unlike XP below, and is
                    // written to both records.
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Alignment = _CurrentAlignment;
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.Alignment = _CurrentAlignment;

                    //XP: copied back over only when the rules say so
                    if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ShapeDataTransfer.XP)
                    {
                        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience = _CurrentXP;
                        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.PersonalDetails.Experience = _CurrentXP;
                    }

                    // Saves both lists after the transfer.
                    CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON();
                }
            }

            // Presence now shows the name of the sheet that is active.
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("On an Adventure with", CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName,
                "ugm", "The UGM", "ugm", "The UGM");

            LevelUpButton.gameObject.SetActive(false);
            // The caller's flag decides whether the loaded sheet's own stored shape is followed.
            yield return LoadCurrentShape(_ChangeToCurrentShape);
        }

        /// <summary>
        /// Polymorphs into a monster. A sheet already in a shape is first switched back to its main
        /// form by quick load, so the polymorph is built from the main form. A new character file
        /// is then made with the polymorph ID and the name "&lt;name&gt; (&lt;monster name&gt;)".
        /// The sheet switches into it by quick load, which skips the shape transfer rules.
        /// </summary>
        public IEnumerator MorphCharacter(DS_MonsterData _MonsterData)
        {
            if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID))
            {
                // Connected play finds the main form in MyPlayers. Going alone builds a minimal
                // record named "Polymorphing Character" with the main form's ID and the current
                // game set.
                CS_ConnectedPlayerData _CharacterData = new CS_ConnectedPlayerData();

                if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone)
                {
                    foreach (CS_ConnectedPlayerData _Character in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                    {
                        if (_Character.CharacterSheet.CharacterID == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID)
                        {
                            _CharacterData = _Character;
                            break;
                        }
                    }
                }
                else
                {
                    _CharacterData.CharacterGameSet = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID;
                    _CharacterData.CharacterSheet = new DS_CharacterDetailData();
                    _CharacterData.CharacterSheet.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ShapesRevertCharacterID;
                    _CharacterData.CharacterSheet.CharacterName = "Polymorphing Character";
                }
                //Swapping back does not delete the old polymorph
                yield return SwitchCharacters(_CharacterData, true, true, true);
            }

            // Uses the same ID scheme as RemovePolymorph, taken from the main form after the
            // switch back. Each character therefore has one polymorph ID, and a new polymorph
            // replaces the old file.
            string UniqueIdOnly = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID.Remove(0, "char_".Length) + "_(POLYMORPH)"; //Must Be Unique
            string _NewCharacterName = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterName + " (" + _MonsterData.Name + ")";

            yield return _MakeTheNewPolymorph(UniqueIdOnly, _NewCharacterName, _MonsterData, true);

            // In connected play, the record added to MyPlayers by _MakeTheNewPolymorph is found
            // here; going alone builds one from the new ID and name.
            CS_ConnectedPlayerData _PolymorphingCharacterData = new CS_ConnectedPlayerData();

            if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone)
            {
                foreach (CS_ConnectedPlayerData _Character in CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers)
                {
                    if (_Character.CharacterSheet.CharacterID == "char_" + UniqueIdOnly)
                    {
                        _PolymorphingCharacterData = _Character;
                        break;
                    }
                }
            }
            else
            {
                _PolymorphingCharacterData.CharacterGameSet = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID;
                _PolymorphingCharacterData.CharacterSheet = new DS_CharacterDetailData();
                _PolymorphingCharacterData.CharacterSheet.CharacterID = "char_" + UniqueIdOnly;
                _PolymorphingCharacterData.CharacterSheet.CharacterName = _NewCharacterName;
            }
            yield return SwitchCharacters(_PolymorphingCharacterData, true, true, true);
        }

        /// <summary>
        /// Creates a polymorph character on disk and in the character list. It removes any previous
        /// file with the ID, writes a fresh template file from the game set's asset bundle, reads
        /// it back, sets ID and name, and applies the monster's details. It then adds the record to
        /// the all-characters list, writes the file, and saves and reindexes the list. In connected
        /// play it also adds a MyPlayers record and can push it to the server at once.
        /// </summary>
        private IEnumerator _MakeTheNewPolymorph(string _DestinationID, string _NewName, DS_MonsterData _MonsterData, bool _ImmediateNetworkSend)
        {
            // Example: for the ID "abc_(POLYMORPH)", the file is the folder followed by
            // "char_abc_(POLYMORPH).json".
            string _DestinationFolder = string.Format(CS_GlobalConst.__JSON_GAMESET_CHARACTERS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);

            //Do the full path so the control get's updated
            string _FileDestination = string.Format("{0}{1}{2}{3}", _DestinationFolder, "char_", _DestinationID, ".json");

            //Clean Up Any Original POLYMORPH FIRST
            yield return CS_CharacterCreatorController.RemoveCharacter("char_" + _DestinationID);

            //Create the object in memory
            yield return CS_UtilitiesModule.GetNewTextTemplate(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcharacterjson",
                _DestinationFolder, "char_" + _DestinationID, ".json", true, false);

            _DestinationID = "char_" + _DestinationID;

            // JsonUtility builds a new object from the template text on disk, so the edits below
            // touch only this copy until it is written back.
            DS_CharacterSingleJSON _CurrentCharacterSingle = JsonUtility.FromJson<DS_CharacterSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format("{0}{1}{2}", _DestinationFolder, _DestinationID, ".json")));

            //Set the new character ID or we overrite our character always with the FIRST CharID Type chosen, _DestinationID is created from CharacterList, which if we use the character already chosen will point to that
            _CurrentCharacterSingle.CharacterSingleData.CharacterID = _DestinationID;
            _CurrentCharacterSingle.CharacterSingleData.CharacterName = _NewName;

            CS_CharacterSheetFunctions.SetShapePolymorphDetails(_CurrentCharacterSingle.CharacterSingleData, _MonsterData, false); //Select Default Form

            DS_CharacterData _CurrentCharacterRecord = _CurrentCharacterSingle.CharacterSingleData;
            _CurrentCharacterRecord.DisplayOrder = 9999;

            // The record added to the list is the same object serialised below, so the list and
            // the file hold the same values at write time.
            CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData.Add(_CurrentCharacterRecord);

            CS_UtilitiesFileIO.FileWriteAllText(string.Format("{0}{1}{2}", _DestinationFolder, _DestinationID, ".json"), JsonUtility.ToJson(_CurrentCharacterSingle, true));
            CS_GlobalData.GlobalDataInstance.CharactersData.SaveJSON();
            // The lookup is rebuilt after the add, so searches by ID find the new polymorph.
            CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.RebuildLookup();

            if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone)
            {
                CS_ConnectedPlayerData _AvailableCharacter = new CS_ConnectedPlayerData();
                // The thumbnail path is the file path with "char_" replaced by "imgtn_" and
                // ".json" by ".png", ignoring case. For example, "char_abc_(POLYMORPH).json"
                // becomes "imgtn_abc_(POLYMORPH).png".
                string _NewImageFileName = _FileDestination.ReplaceIgnoreCase("char_", "imgtn_").ReplaceIgnoreCase(".json", ".png");
                
                _AvailableCharacter.NetworkID = TNet.TNManager.playerID;
                _AvailableCharacter.ClientType = CS_GlobalCollections.ENUM_ClientType.Player;
                _AvailableCharacter.PlayerUser = (string)CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName;
                _AvailableCharacter.PlayerBroadcastName = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.BroadcastName;
                _AvailableCharacter.CharacterBaseGameSet = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID;
                _AvailableCharacter.CharacterGameSet = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID;
                _AvailableCharacter.CharacterImage = CS_UtilitiesImages.LoadImageFromFile(_NewImageFileName);
                _AvailableCharacter.CharacterSheet = _CurrentCharacterSingle.CharacterSingleData;
                _AvailableCharacter.CharacterFolder = _FileDestination;
                // The new record is neither the main character nor active; SwitchCharacters marks
                // it active when it becomes current.
                _AvailableCharacter.MainCharacter = false;
                _AvailableCharacter.CharacterIsActive = false;
                // The unique ID is computed from the sheet and the current game set.
                _AvailableCharacter.CharacterUniqueID = CS_ConnectedPlayerData.GetUniqueCharacterID(_AvailableCharacter.CharacterSheet, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);

                CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Add(_AvailableCharacter);

                // MorphCharacter passes true, so the server receives the updated character list
                // right away.
                if (_ImmediateNetworkSend)
                    CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendForceCharacterUpdateFromPlayer(true);
            }
        }
        #endregion

        #region INQ Messaging System
        /// <summary>
        /// Read-only spell compendium: OK discards the selection, with no class filter and level
        /// -1.
        /// </summary>
        private void OpenMagicCompendium()
        {
            ModalPanelDetails<UnityAction<List<DS_SpellData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<DS_SpellData>>>("Spells Compendium", "Spells Compendium");

            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_SpellData>>>("OK", (x) => { });

            CS_DialogGameModule.DialogController.SpellsMultiSelectDialog(_ModalPanelDetails, false, null, null, false, null, -1);
        }

        /// <summary>
        /// Message input with three send choices, each ignoring an empty message. Send To All
        /// reaches the GM and every connected player whose sheet is not a shape. Select Receivers
        /// opens a selector that sends to the chosen players only, or to them plus the GM. The
        /// current character's name signs each player message.
        /// </summary>
        private void SendNewMessage()
        {
            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Enter Message", "");

            _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails("Send To All", () => { }, (_Message) =>
            {
                if (!string.IsNullOrEmpty(_Message))
                {
                    CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToGM(_Message, true, true, false);

                    foreach (CS_ConnectedPlayerData _Player in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                        if ((_Player.CharacterSheet!=null)&&(string.IsNullOrEmpty(_Player.CharacterSheet.ShapesRevertCharacterID)))
                            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToPlayer(_Player.NetworkID, _Player.CharacterUniqueID, _Message, true, CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet.CharacterName);
                }
            });
            _ModalPanelDetails.Button3Details = new EventButtonDetails("Send To GM", () => { }, (_Message) =>
            {
                if (!string.IsNullOrEmpty(_Message))
                    CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToGM(_Message, true, true, false);
            });
            _ModalPanelDetails.Button4Details = new EventButtonDetails("Select Receivers", () => { }, (_Message) =>
            {
                if (!string.IsNullOrEmpty(_Message))
                {
                    //Open a Character MultiSelector
                    ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _ReceiverPanelDetails = new ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Who do you want to send the message to?", "Connected Player Compendium");

                    _ReceiverPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Cancel", (x) => { });
                    _ReceiverPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Selected Only", (_ChosenCharacters) =>
                    {
                        foreach (CS_ConnectedPlayerData _Character in _ChosenCharacters)
                        {
                            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToPlayer(_Character.NetworkID, _Character.CharacterUniqueID, _Message, true, CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet.CharacterName);
                        }
                    });
                    _ReceiverPanelDetails.Button3Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Include GM", (_ChosenCharacters) =>
                    {
                        CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToGM(_Message, true, true, false);

                        foreach (CS_ConnectedPlayerData _Character in _ChosenCharacters)
                        {
                            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToPlayer(_Character.NetworkID, _Character.CharacterUniqueID, _Message, true, CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet.CharacterName);
                        }
                    });

                    CS_DialogGameModule.DialogController.CharacterMultiSelectDialog(_ReceiverPanelDetails, false, null, null, true);
                }
            });

            CS_DialogModule.DialogController.GetInput(_ModalPanelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
        }

        /// <summary>
        /// Opens the first note of type QuickPhoto in a viewer parented to the dialog controller,
        /// and saves the sheet list when it closes. With no such note, an information box is shown.
        /// </summary>
        private void ViewQuickNote()
        {
            bool FoundQuickNote = false;

            foreach (DS_NoteData _Note in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.NoteData)
            {
                if (_Note.NoteType == CS_GlobalCollections.ENUM_NoteType.QuickPhoto)
                {
                    GameObject _NoteViewer = Instantiate(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.NoteViewer, CS_DialogModule.DialogController.transform);
                    _NoteViewer.GetComponent<CS_NoteViewer>().OpenViewer(true, _Note, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, null, () => { CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON(); });
                    FoundQuickNote = true;
                    break;
                }
            }

            if(!FoundQuickNote)
                CS_DialogModule.DialogController.DisplayInformationBox("You do not have a GM quick note available.");
        }

        /// <summary>
        /// Collects trade partners. A non-empty selection gets the current character appended and
        /// is sent as an Open trading request. With nothing selected the list stays null, the
        /// null-conditional add is skipped, and no request is sent.
        /// </summary>
        private void OpenTrade()
        {
            CS_GlobalCollections.ENUM_TradeStatus _TradeType = CS_GlobalCollections.ENUM_TradeStatus.None;
            List<CS_ConnectedPlayerData> _ChosenCharacters = null;

            //Open a Character MultiSelector
            ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>>("What characters do you want to Trade with?", "Connected Player Compendium");

            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Cancel", (_) => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Open Trade", (_ChosenCharacterList) =>
            {
                if (_ChosenCharacterList.Count > 0)
                    _ChosenCharacters = _ChosenCharacterList;

                _TradeType = CS_GlobalCollections.ENUM_TradeStatus.Open;
                _ChosenCharacters?.Add(CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter);

                if ((_ChosenCharacters != null) && (_ChosenCharacters.Count > 0))
                    CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.PlayerRequestTradingSession(CS_GlobalCollections.ENUM_TradeType.Trading, _TradeType, _ChosenCharacters);
            });

            CS_DialogGameModule.DialogController.CharacterMultiSelectDialog(_ModalPanelDetails, false, null, null, true);
        }
        #endregion

        /// <summary>
        /// Runs the rest as a fixed series of dialogs. Each button callback clears _PauseRoutine,
        /// the coroutine polls it once per frame, and the flag is set true again before the next
        /// dialog. Order: hit dice (refilled on a long rest, spent on a short one), hit points on a
        /// long rest, temporary hit point removal, spell slots, conditions, trait and feat uses,
        /// then a footer message.
        /// </summary>
        private IEnumerator PerformRest(bool _IsLongRest)
        {
            bool _PauseRoutine = true;

            // <summary>
            // Long Rest section
            // </summary>
            if (_IsLongRest)
            {
                bool _OnlyHalfHDRoundedDown = false;

                //Increase HD
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Increase " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16] + "? ");
                // Half adds the floor of HitDiceMax / 2 to what is left, clamped to HitDiceMax.
                // Example: Max 5 and Left 1 give 1 + 2 = 3; Left 4 gives 6, clamped to 5.
                _ModelDetails.Button1Details = new EventButtonDetails("By Half (Down)", () => { _OnlyHalfHDRoundedDown = true; _PauseRoutine = false; });
                _ModelDetails.Button2Details = new EventButtonDetails("Full " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[18], () => { _OnlyHalfHDRoundedDown = false; _PauseRoutine = false; });
                _ModelDetails.Button3Details = new EventButtonDetails("No Thanks", () => { _PauseRoutine = false; });
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
                while (_PauseRoutine)
                    yield return null;

                // Each class goes through UpdateHD, which sends and saves once per class.
                foreach (DS_ClassesData _ClassStats in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats)
                {
                    int _NewHitDiceValue;

                    if (_OnlyHalfHDRoundedDown)
                        _NewHitDiceValue = Mathf.Clamp(_ClassStats.HitDiceLeft + Mathf.FloorToInt(_ClassStats.HitDiceMax / 2), 0, _ClassStats.HitDiceMax); //Half
                    else
                        _NewHitDiceValue = _ClassStats.HitDiceMax; //Full

                    UpdateHD(_NewHitDiceValue, _ClassStats);
                }
                _PauseRoutine = true;
            }
            // <summary>
            // Short Rest section
            // </summary>
            else
            {
                // Hit dice can be spent only when hit points are below maximum. _HDLeft totals the
                // remaining dice over all classes. The loop repeats while _WaitForRollAnother
                // holds; Close, No Thanks, OK and running out of dice all clear it.
                if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsLeft < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsMax)
                {
                    bool _WaitForRollAnother = true;
                    int _HDUsed = 0;
                    int _HDLeft = 0;
                    DS_ClassesData _ClassesData = null;

                    foreach (DS_ClassesData _ClassStats in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats)
                        _HDLeft += _ClassStats.HitDiceLeft;

                    //Use HD
                    do
                    {
                        _ClassesData = null;
                        _PauseRoutine = true;

                        ModalPanelDetails _HitDiceDialog;

                        // The wording depends on state: no dice left, the first offer, or a repeat
                        // offer that counts the dice already used.
                        if (_HDLeft == 0)
                            _HitDiceDialog = new ModalPanelDetails("", "No " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16] + " Left.");
                        else if (_HDUsed == 0)
                            _HitDiceDialog = new ModalPanelDetails("", "Replenish " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8] + " with a " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15] + "? ");
                        else
                            _HitDiceDialog = new ModalPanelDetails("", "Use another " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15] + "? Already used: " + _HDUsed);

                        if (_HDLeft > 0)
                            _HitDiceDialog.Button1Details = new EventButtonDetails("Yes Please", () =>
                            {
                                ModalPanelDetails<UnityAction<DS_ClassesData>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<DS_ClassesData>>(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15] + " Selection", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16]);

                                _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<DS_ClassesData>>("Close", (x) => { _ClassesData = null; _PauseRoutine = false; _WaitForRollAnother = false; });
                                _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<DS_ClassesData>>("Choose " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15], (_SelectedHD) =>
                                { _ClassesData = _SelectedHD; _PauseRoutine = false; });

                                CS_DialogGameModule.DialogController.HitDiceSelectionDialog(_ModalPanelDetails);
                            });

                        _HitDiceDialog.Button2Details = new EventButtonDetails(_HDLeft == 0 ? "OK" : "No Thanks", () => { _PauseRoutine = false; _WaitForRollAnother = false; });

                        CS_DialogModule.DialogController.AskQuestion(_HitDiceDialog);
                        while (_PauseRoutine)
                            yield return null;

                        // A chosen class opens the hit point dialog. Its completion callback
                        // counts the die as used and spends one from that class.
                        if (_ClassesData != null)
                        {
                            _PauseRoutine = true;

                            //We use them only setting the current, then the local display updates
                            CS_DialogGameModule.DialogController.ChangeHPDialog(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.MainStatPanel.HitPointsAndMax, CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.MainStatPanel,
                                () =>
                                {
                                    _HDUsed++;
                                    _HDLeft--;
                                    // The prefix decrement lowers HitDiceLeft before UpdateHD
                                    // writes the same value back. Example: Left 3 becomes 2.
                                    UpdateHD(--_ClassesData.HitDiceLeft, _ClassesData);
                                    _PauseRoutine = false;
                                });
                            while (_PauseRoutine)
                                yield return null;

                            // When the total reaches zero the user is told, and the loop ends.
                            if (_HDLeft == 0)
                            {
                                _PauseRoutine = true;
                                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "You have no remaining " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[16] + ".");
                                _ModelDetails.Button1Details = new EventButtonDetails("OK", () => { _PauseRoutine = false; _WaitForRollAnother = false; });
                                CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
                                while (_PauseRoutine)
                                    yield return null;
                            }
                        }
                    }
                    while (_WaitForRollAnother);
                    _PauseRoutine = true;
                }
            }

            // <summary>
            // Long Rest section
            // </summary>
            if (_IsLongRest)
            {
                // A long rest sets hit points to maximum and passes the current temporary hit
                // point stack value back in, so an existing temporary amount is kept.
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Replenish " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8] + "?");
                _ModelDetails.Button1Details = new EventButtonDetails("Yes Please", () => { UpdateHP(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsMax, CS_StackingModule.GetStackValue(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.HitPoint, "")); _PauseRoutine = false; });
                _ModelDetails.Button2Details = new EventButtonDetails("No Thanks", () => { _PauseRoutine = false; });
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
                while (_PauseRoutine)
                    yield return null;
                _PauseRoutine = true;
            }

            // Any temporary hit point stack can be removed: calling UpdateHP with the current hit
            // points and 0 drops the stack.
            if (CS_StackingModule.StackExists(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.HitPoint, ""))
            {
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Remove " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[12] + "?");
                _ModelDetails.Button1Details = new EventButtonDetails("Yes Remove", () => { UpdateHP(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsLeft, 0); _PauseRoutine = false; });
                _ModelDetails.Button2Details = new EventButtonDetails("No Thanks", () => { _PauseRoutine = false; });
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
                while (_PauseRoutine)
                    yield return null;
                _PauseRoutine = true;
            }

            // <summary>
            // Magic
            // </summary>
            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData == null)
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData = new List<DS_MagicData>();

            // Replenishing sets each level's SpellSlots to SpellSlotsMax in both class and custom
            // magic. It then reloads the spell view through the cached controller, notifies the
            // server in Character mode when others are connected, and saves.
            if ((CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count > 0) || (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count > 0))
            {
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Replenish Slots?");
                _ModelDetails.Button1Details = new EventButtonDetails("Replenish", () =>
                {
                    for (int i = 0; i < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData.Count; i++)
                    {
                        for (int j = 0; j < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[i].SpellsForLevel.Count; j++)
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[i].SpellsForLevel[j].SpellSlots = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData[i].SpellsForLevel[j].SpellSlotsMax;
                    }

                    for (int i = 0; i < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData.Count; i++)
                    {
                        for (int j = 0; j < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[i].SpellsForLevel.Count; j++)
                            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[i].SpellsForLevel[j].SpellSlots = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData[i].SpellsForLevel[j].SpellSlotsMax;
                    }

                    if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions != null)
                        StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.ChangeSpellView(false));

                    if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
                        if ((CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null) && (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0))
                        {
                            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
                            _ConnectedInstructionMessage.NetworkID = TNet.TNManager.playerID;
                            _ConnectedInstructionMessage.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                            _ConnectedInstructionMessage.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;

                            CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendSpellSlotReplenishByPlayer(_ConnectedInstructionMessage, CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter);
                        }

                    CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                    _PauseRoutine = false;
                });
                _ModelDetails.Button2Details = new EventButtonDetails("No Thanks", () => { _PauseRoutine = false; });
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
                while (_PauseRoutine)
                    yield return null;
                _PauseRoutine = true;
            }

            // <summary>
            // Stacking
            // </summary>
            if (CS_StackingModule.StackExists(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.Condition, ""))
            {
                // Remove All clears every condition, notifies the server as above, saves,
                // refreshes the condition panels, and reloads character details if that panel is
                // showing. Selective hands off to the condition editor, whose callback resumes the
                // rest.
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Remove Conditions?");
                _ModelDetails.Button1Details = new EventButtonDetails("Remove All", () =>
                {
                    CS_StackingModule.RemoveFromStack(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, null, CS_StackingModule.ENUM_StackType.Condition, "");

                    if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
                        if ((CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null) && (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0))
                        {
                            CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
                            _ConnectedInstructionMessage.NetworkID = TNet.TNManager.playerID;
                            _ConnectedInstructionMessage.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                            _ConnectedInstructionMessage.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;

                            CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendConditionChangeByPlayer(_ConnectedInstructionMessage, CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter);
                        }

                    CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
                    CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.MainStatPanel.UpdateConditionDisplayPanels();

                    if (CharacterDetailsPanel.gameObject.activeSelf)
                        StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadCharacterDetails(true));

                    _PauseRoutine = false;
                });
                _ModelDetails.Button2Details = new EventButtonDetails("Selective", () =>
                {
                    CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.MainStatPanel.ChangeConditions(() =>
                    {
                        _PauseRoutine = false;
                    });
                });
                _ModelDetails.Button3Details = new EventButtonDetails("No Thanks", () => { _PauseRoutine = false; });
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
                while (_PauseRoutine)
                    yield return null;
                _PauseRoutine = true;
            }

            // <summary>
            // Player Enhancements
            // </summary>
            {
                // This dialog always appears. A long rest refills every race, sub race, additional
                // and class feature entry; a short rest refills only entries whose UsesReset is
                // "SR". Example: an "SR" entry with UsesMax 3 and UsesLeft 0 returns to 3 on
                // either rest, while any other entry refills only on a long rest.
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Replenish Traits & Feats?");
                _ModelDetails.Button1Details = new EventButtonDetails("Oh Yes", () =>
                {
                    foreach (DS_EnhancementData _TraitData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.RaceTraitData)
                        if (((_TraitData.UsesReset == "SR") && (!_IsLongRest)) || (_IsLongRest))
                            _TraitData.UsesLeft = _TraitData.UsesMax;

                    foreach (DS_EnhancementData _TraitData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.SubRaceTraitData)
                        if (((_TraitData.UsesReset == "SR") && (!_IsLongRest)) || (_IsLongRest))
                            _TraitData.UsesLeft = _TraitData.UsesMax;

                    foreach (DS_EnhancementData _TraitData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AdditionalFeatsAndTraitData)
                        if (((_TraitData.UsesReset == "SR") && (!_IsLongRest)) || (_IsLongRest))
                            _TraitData.UsesLeft = _TraitData.UsesMax;

                    foreach (DS_ClassEnhancementData _TraitData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.ClassFeatures)
                    {
                        foreach (DS_EnhancementData _EnhancementData in _TraitData.ClassFeatureData)
                        {
                            if (((_EnhancementData.UsesReset == "SR") && (!_IsLongRest)) || (_IsLongRest))
                                _EnhancementData.UsesLeft = _EnhancementData.UsesMax;
                        }
                    }

                    CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();

                    StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.LoadEnhancements(ShowAllFeaturesAndTraits, EnhancementIndex, true));

                    _PauseRoutine = false;
                });
                _ModelDetails.Button2Details = new EventButtonDetails("No Thanks", () => { _PauseRoutine = false; });
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
            }
            // The footer below shows after the last dialog, whatever was accepted or declined.
            while (_PauseRoutine)
                yield return null;
            _PauseRoutine = true;

            // <summary>
            // Done
            // </summary>
            CS_DialogModule.DialogController.DisplayFooterMessage("<color=green>You Rested successfully and feel refreshed.</color>");
        }

        #region Updating Character Sheet

        /// <summary>
        /// Writes the new hit dice count for one class and refreshes the hit point text and
        /// portrait status. In Character mode with others connected, it sends the class name with
        /// left and max to the server. It saves the sheet list unless the sheet is a campaign
        /// player character.
        /// </summary>
        private void UpdateHD(int _NewHDValue, DS_ClassesData _ClassesData)
        {
            DS_HitStatData _CharacterHitStats = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats;

            _ClassesData.HitDiceLeft = _NewHDValue;
            CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.MainStatPanel.HitPointsAndMax.text = CS_CharacterSheetModule.GetHDDisplayFormat(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, true);

            if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.MainStatPanel.CharacterSheetPortrait != null)
                CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.MainStatPanel.CharacterSheetPortrait.SetPortraitStatus();

            if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
                if ((CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null) && (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0))
                {
                    CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
                    _ConnectedInstructionMessage.NetworkID = TNet.TNManager.playerID;
                    _ConnectedInstructionMessage.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                    _ConnectedInstructionMessage.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;
                    _ConnectedInstructionMessage.StringArray = new string[] { _ClassesData.Name };
                    _ConnectedInstructionMessage.IntArray = new int[] { _ClassesData.HitDiceLeft, _ClassesData.HitDiceMax };

                    CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendHitDiceChangeByPlayer(_ConnectedInstructionMessage, CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter);
                }

            //If using campaigns, we don't save locally, we let the server do this saving only
            if (CS_GlobalControllers.CharacterSheetMode != CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter)
                CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
        }

        /// <summary>
        /// Sets hit points after clearing death saves and the dead, unconscious and stable flags on
        /// both the single and list records. A positive temporary value is set on the HitPoint
        /// stack with the MathSet math type; zero or less removes the stack. The text, server
        /// message, saves and status panels are then refreshed.
        /// </summary>
        private void UpdateHP(int _NewHPValue, int _TempHPValue)
        {
            DS_HitStatData _CharacterHitStats = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats;

            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveFailure = 0;
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveSuccess = 0;
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsDead = false;
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsDead = false;
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsUnconscious = false;
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsUnconscious = false;
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsStable = false;
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsStable = false;

            _CharacterHitStats.HitPointsLeft = _NewHPValue;

            if (_TempHPValue > 0)
                CS_StackingModule.AddToStack(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, (BC_JSONLists)null, CS_StackingModule.ENUM_StackType.HitPoint, "", _TempHPValue, false, "", -1, CS_StackingModule.ENUM_StackMathType.MathSet);
            else
                CS_StackingModule.RemoveFromStack(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "");

            CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.MainStatPanel.HitPointsAndMax.text = CS_CharacterSheetModule.GetHDDisplayFormat(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, true);

            if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
                if ((CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null) && (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0))
                {
                    CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
                    _ConnectedInstructionMessage.NetworkID = TNet.TNManager.playerID;
                    _ConnectedInstructionMessage.CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;
                    _ConnectedInstructionMessage.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                    // Payload: hit points left, maximum and temporary value, then the dead and
                    // stable flags, both false after the reset above.
                    _ConnectedInstructionMessage.IntArray = new int[] { _CharacterHitStats.HitPointsLeft, _CharacterHitStats.HitPointsMax, _TempHPValue };
                    _ConnectedInstructionMessage.BoolArray = new bool[] { CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsDead, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsStable };

                    CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendHitPointChangeByPlayer(_ConnectedInstructionMessage, CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter);
                }

            //If using campaigns, we don't save locally, we let the server do this saving only
            if (CS_GlobalControllers.CharacterSheetMode != CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter)
            {
                CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON();
                CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
            }

            // Death saves, portrait status and condition panels are redrawn to show the cleared
            // flags.
            if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.MainStatPanel != null)
            {
                CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.MainStatPanel.DisplayDeathSaves();

                if (CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.MainStatPanel.CharacterSheetPortrait != null)
                    CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.MainStatPanel.CharacterSheetPortrait.SetPortraitStatus();

                CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.MainStatPanel.UpdateConditionDisplayPanels();
            }
        }

        /// <summary>
        /// Opens an empty note viewer over the dialogs for the active sheet; the sheet list is
        /// saved when the viewer calls back.
        /// </summary>
        private void AddNewNote()
        {
            GameObject _NoteViewer = Instantiate(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.NoteViewer, CS_DialogModule.DialogController.transform);
            _NoteViewer.GetComponent<CS_NoteViewer>().OpenViewer(false, null, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, null, () => { CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON(); });
        }

        /// <summary>
        /// Same pattern as AddNewNote, using the quest viewer.
        /// </summary>
        private void AddNewQuest()
        {
            GameObject _QuestViewer = Instantiate(CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.QuestViewer, CS_DialogModule.DialogController.transform);
            _QuestViewer.GetComponent<CS_QuestViewer>().OpenViewer(false, null, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, null, () => { CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON(); });
        }

        #region Quick Roll System
        /// <summary>
        /// Lets the user pick a new quick roll in one of two ways and hands the result to
        /// _AssignNewValues. Dice String validates a typed phrase that starts from the current
        /// roll, passing on a non-null result. Select takes the first chosen die type and asks for
        /// a count of at least 1, defaulting to 1.
        /// </summary>
        private void ReassignQuickRoll(string _CurrentQuickRoll, UnityAction<string> _AssignNewValues)
        {
            ModalPanelDetails<UnityAction<List<DS_DrawRollTypeData>>> _ModalPanelDetails = new ModalPanelDetails<UnityAction<List<DS_DrawRollTypeData>>>("Choose Dice to Assign", "Draw/Roll Compendium");

            _ModalPanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_DrawRollTypeData>>>("Close", (_Dice) => { });
            _ModalPanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_DrawRollTypeData>>>("Dice String", (_Dice) =>
            {
                CS_DiceParser.PhraseValidator ValidateYourPhrase = new CS_DiceParser.PhraseValidator();

                ValidateYourPhrase.GetDiceString(_CurrentQuickRoll, "Assign", (x) =>
                {
                    if (x != null)
                    {
                        _AssignNewValues?.Invoke(x);
                    }
                });
            });
            _ModalPanelDetails.Button3Details = new EventButtonDetails<UnityAction<List<DS_DrawRollTypeData>>>("Select", (_Dice) =>
            {
                if ((_Dice != null) && (_Dice.Count > 0))
                {
                    ModalPanelDetails<UnityAction<int>> _NumberPanelDetails = new ModalPanelDetails<UnityAction<int>>("", "How many " + _Dice[0].Abbr + "'s do you want to assign?");

                    _NumberPanelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (_NumberOfDice) => { });
                    _NumberPanelDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Assign", (_NumberOfDice) =>
                    {
                        // An int plus a string concatenates: a count of 3 with abbreviation "d8"
                        // gives "3d8".
                        _AssignNewValues?.Invoke(_NumberOfDice + _Dice[0].Abbr);
                    });

                    CS_DialogModule.DialogController.GetQuickInt(_NumberPanelDetails, 1, int.MaxValue, 1);
                }
            });

            CS_DialogGameModule.DialogController.DrawRollMultiSelectDialog(_ModalPanelDetails, false, null, null, false);
        }

        /// <summary>
        /// An empty roll starts assignment from scratch; otherwise the stored phrase is rolled
        /// under the "Quick Roll" title.
        /// </summary>
        private void QuickRoll(string _QuickRoll, UnityAction<string> _AssignNewValues)
        {
            if (string.IsNullOrEmpty(_QuickRoll))
                ReassignQuickRoll("", _AssignNewValues);
            else
            {
                CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll("Quick Roll", _QuickRoll, true);
            }
        }
        #endregion

        /// <summary>
        /// The active button among the four main ones gets the tint colour and the other three go
        /// white. Passing any other button leaves all four white.
        /// </summary>
        private void ChangeButtonToggle(Button _ActiveButton)
        {
            CombatButton.targetGraphic.color = _ActiveButton == CombatButton ? new Color(1, 1, 0.69411764705882352941176470588235f) : Color.white;
            EquipmentButton.targetGraphic.color = _ActiveButton == EquipmentButton ? new Color(1, 1, 0.69411764705882352941176470588235f) : Color.white;
            MagicButton.targetGraphic.color = _ActiveButton == MagicButton ? new Color(1, 1, 0.69411764705882352941176470588235f) : Color.white;
            FeaturesTraitsButton.targetGraphic.color = _ActiveButton == FeaturesTraitsButton ? new Color(1, 1, 0.69411764705882352941176470588235f) : Color.white;
        }

        #endregion
    }
}
