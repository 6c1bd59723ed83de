/*
 * Hosts the compendium data editor screen: a column of category buttons, a shared search box and
 * scroll list, and one detail panel at a time built from a prefab under DetailRoot. Start wires
 * every category button to SwitchView. SwitchView destroys the current panel, builds the one for
 * the chosen category, hands it this controller with the screen title and description, then
 * refills the list and clears the search box. The search, filter, select-all and end-edit hooks
 * hold no logic of their own and forward to whichever panel CurrentEditor holds when they fire, so
 * a panel must exist before any of them run. Escape or the back button rebuilds the lookup
 * compendium, clears the panels' shared list flag and loads the editors selection scene.
 */
using SellaTro.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Keeps one category panel at a time in CurrentEditor and routes the inherited search and list
    /// controls to it.
    /// </summary>
    public class CS_CompendiumDataEditorController : BC_CompendiumEditorController
    {
        #region main menu buttons
        /// <summary>
        /// SwitchView matches each category button here to one prefab in the detail group below,
        /// and both must be assigned in the inspector. Start adds a listener to every button, and
        /// SwitchView instantiates the prefab directly.
        /// </summary>
        [Header("Button Setup")]
        [SerializeField] private Button BackgroundsButton = null;
        [SerializeField] private Button ClassButton = null;
        [SerializeField] private Button EnhancementButton = null;
        [SerializeField] private Button SpellButton = null;
        [SerializeField] private Button EquipmentButton = null;
        [SerializeField] private Button MonstersButton = null;
        [SerializeField] private Button RacesButton = null;
        [SerializeField] private Button SubRacesButton = null;
        [SerializeField] private Button ConditionsButton = null;
        [SerializeField] private Button ServicesButton = null;
        [SerializeField] private Button IllnessButton = null;
        [SerializeField] private Button GeneratorsButton = null;
        [SerializeField] private Button LanguagesButton = null;
        [SerializeField] private Button LocationsButton = null;
        [SerializeField] private Button LoreButton = null;
        [SerializeField] private Button OrganisationsButton = null;
        [SerializeField] private Button PoisonsButton = null;
        [SerializeField] private Button ProficiencyButton = null;
        [SerializeField] private Button SchoolsButton = null;
        [SerializeField] private Button SubClassesButton = null;
        [SerializeField] private Button TrapsButton = null;
        [SerializeField] private Button ShapeChangeButton = null;

        [Header("Detail Controls")]
        [SerializeField] private GameObject DetailRoot = null;
        /// <summary>
        /// Each prefab must carry the panel subclass that SwitchView requests with GetComponent;
        /// for example, this one needs a CS_CompendiumDataEditorBackgrounds. Otherwise
        /// CurrentEditor comes back null and the SetUpControllers call after the switch fails.
        /// </summary>
        [SerializeField] private GameObject BackgroundControllerPrefab = null;
        [SerializeField] private GameObject ClassControllerPrefab = null;
        [SerializeField] private GameObject EnhancementControllerPrefab = null;
        [SerializeField] private GameObject SpellControllerPrefab = null;
        [SerializeField] private GameObject EquipmentControllerPrefab = null;
        [SerializeField] private GameObject MonsterControllerPrefab = null;
        [SerializeField] private GameObject RaceControllerPrefab = null;
        [SerializeField] private GameObject SubRaceControllerPrefab = null;
        [SerializeField] private GameObject ConditionsControllerPrefab = null;
        [SerializeField] private GameObject ServicesControllerPrefab = null;
        [SerializeField] private GameObject IllnessControllerPrefab = null;
        [SerializeField] private GameObject GeneratorsControllerPrefab = null;
        [SerializeField] private GameObject LanguagesControllerPrefab = null;
        [SerializeField] private GameObject LocationsControllerPrefab = null;
        [SerializeField] private GameObject LoreControllerPrefab = null;
        [SerializeField] private GameObject OrganisationsControllerPrefab = null;
        [SerializeField] private GameObject PoisonsControllerPrefab = null;
        [SerializeField] private GameObject ProficiencyControllerPrefab = null;
        [SerializeField] private GameObject SchoolsControllerPrefab = null;
        [SerializeField] private GameObject SubClassesControllerPrefab = null;
        [SerializeField] private GameObject TrapsControllerPrefab = null;
        [SerializeField] private GameObject ShapeChangeControllerPrefab = null;

        /// <summary>
        /// None is only the starting value of CurrentEditorType. Because it differs from every
        /// category, the first SwitchView call from Start passes the equality check and builds a
        /// panel.
        /// </summary>
        public enum EditorType { None, Background, Class, Enhancement, Spell, Equipment, Monster, Race, SubRace, Condition, Services, Illness, Generator, Language, Location, Lore, Organisation, Poison, Proficiency, School, SubClasses, Trap, ShapeChange }
        /// <summary>
        /// Tracks which category is shown, so a repeat click on the active button returns early
        /// instead of destroying and rebuilding the same panel.
        /// </summary>
        private EditorType CurrentEditorType = EditorType.None;
        /// <summary>
        /// Typed as the shared base panel so the forwarding methods can call the same members on
        /// any category's subclass.
        /// </summary>
        private BC_CompendiumDataPanel CurrentEditor = null;
        #endregion
        /// <summary>
        /// The order matters here: SwitchView must run before SetupScrollSelect, because
        /// SetupScrollSelect populates through CurrentEditor, which stays null until the first
        /// panel is built.
        /// </summary>
        private void Start()
        {
            // Clear the background image
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);

            // Set the discord presence
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Creating the world", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetName, "ugm", "The UGM", "ugm", "The UGM");

            // Update the screen details
            SwitchView(EditorType.Background);

            // Setup scroll view
            SetupScrollSelect(null);


            #region Button control setup
            // The back button takes the same path as Escape in Update, so both exits rebuild the
            // compendium before the scene changes.
            BackToMainMenuButton.onClick.AddListener(() => SelectBackToMainMenu());

            // Each lambda captures a fixed category. Clicking the button of the panel already
            // shown does nothing, because SwitchView returns at its equality check.
            BackgroundsButton.onClick.AddListener(() => SwitchView(EditorType.Background));
            ClassButton.onClick.AddListener(() => SwitchView(EditorType.Class));
            EnhancementButton.onClick.AddListener(() => SwitchView(EditorType.Enhancement));
            SpellButton.onClick.AddListener(() => SwitchView(EditorType.Spell));
            EquipmentButton.onClick.AddListener(() => SwitchView(EditorType.Equipment));
            MonstersButton.onClick.AddListener(() => SwitchView(EditorType.Monster));
            RacesButton.onClick.AddListener(() => SwitchView(EditorType.Race));
            SubRacesButton.onClick.AddListener(() => SwitchView(EditorType.SubRace));
            ConditionsButton.onClick.AddListener(() => SwitchView(EditorType.Condition));
            ServicesButton.onClick.AddListener(() => SwitchView(EditorType.Services));
            IllnessButton.onClick.AddListener(() => SwitchView(EditorType.Illness));
            GeneratorsButton.onClick.AddListener(() => SwitchView(EditorType.Generator));
            LanguagesButton.onClick.AddListener(() => SwitchView(EditorType.Language));
            LocationsButton.onClick.AddListener(() => SwitchView(EditorType.Location));
            OrganisationsButton.onClick.AddListener(() => SwitchView(EditorType.Organisation));
            PoisonsButton.onClick.AddListener(() => SwitchView(EditorType.Poison));
            ProficiencyButton.onClick.AddListener(() => SwitchView(EditorType.Proficiency));
            SchoolsButton.onClick.AddListener(() => SwitchView(EditorType.School));
            SubClassesButton.onClick.AddListener(() => SwitchView(EditorType.SubClasses));
            TrapsButton.onClick.AddListener(() => SwitchView(EditorType.Trap));
            LoreButton.onClick.AddListener(() => SwitchView(EditorType.Lore));
            ShapeChangeButton.onClick.AddListener(() => SwitchView(EditorType.ShapeChange));
            #endregion
        }

        /// <summary>
        /// Prepares the shared search box and list for the current panel: it picks the list item
        /// prefab, hooks the search box, fills the list, optionally searches for a name, and
        /// rebinds the filter and select-all buttons. Start and SwitchView both call it, so it runs
        /// again after every panel swap.
        /// </summary>
        private void SetupScrollSelect(string _CurrentlySelected)
        {
            // Chooses the item prefab variant before PopulateScrollSelect runs, so it is in place
            // when the panel fills the list.
            ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;

            // Update the search
            SearchInput.onValueChanged.AddListener(IncrementSearch);
            // These listeners are method groups on this controller, not on the panel. They keep
            // working after a swap and reach the new panel through CurrentEditor.
            SearchInput.onEndEdit.AddListener(CheckForCR);

            // Runs after SwitchView has given the panel its controller references, so the panel
            // can fill this controller's list.
            PopulateScrollSelect();

            // Both null and empty skip the search. Start and SwitchView pass null, so from those
            // callers only the population runs.
            if (!String.IsNullOrEmpty(_CurrentlySelected))
                PeformSearch(_CurrentlySelected);

            // Removing the listener before adding it keeps exactly one ChangeFilter listener on
            // the button, however many times this method runs. Without the removal, each panel
            // swap would add another, and one click would call ChangeFilter several times.
            ChangeFilterButton.onClick.RemoveListener(ChangeFilter);
            ChangeFilterButton.onClick.AddListener(ChangeFilter);

            // Set the placeholder
            SearchPlaceholderText.text = "Filter by name...";

            // Uses the same remove-then-add pattern as the filter button, so one click calls
            // SelectAllItemsInView once.
            SelectAllInView.onClick.RemoveListener(SelectAllItemsInView);
            SelectAllInView.onClick.AddListener(SelectAllItemsInView);
        }

        /// <summary>
        /// Escape is checked every frame, and the help screen's open state decides what it does.
        /// With help open, Escape only closes help; the editor is left only when help is already
        /// closed.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                SelectBackToMainMenu();
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }

        /// <summary>
        /// The order is rebuild, then reset, then load. The lookup compendium is rebuilt with true
        /// as its argument, and the static ListViewAssigned flag is cleared so panels refill their
        /// lists the next time they open. Only after both steps is the selection scene loaded.
        /// </summary>
        private void SelectBackToMainMenu()
        {
            // Rebuild the compendium data
            CS_GlobalData.GlobalDataInstance.CompendiumData.RebuildLookupCompendium(true);

            // Force to repopulate individual windows
            BC_CompendiumDataPanel.ListViewAssigned = false;
            // Changed the scene loading back to the editors selection screen
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_GameSetEditors", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        }

        #region editor swapping and population
        /// <summary>
        /// Replaces the detail panel with the one for _EditorType. The old panel's GameObject is
        /// destroyed, and the new prefab is instantiated under DetailRoot and given its button. It
        /// then receives this controller with the screen title and description before the list is
        /// refilled. Example: from Background, clicking Spell destroys the backgrounds panel,
        /// builds a CS_CompendiumDataEditorSpells, refills the list for spells and empties the
        /// search box.
        /// </summary>
        public void SwitchView(EditorType _EditorType)
        {
            // Break out of original change
            if (CurrentEditorType == _EditorType)
                return;

            CurrentEditorType = _EditorType;

            // Destroy the already current editor if we need to switch between them
            if (CurrentEditor != null)
                Destroy(CurrentEditor.gameObject);

            // Every case has the same shape: instantiate the category's prefab as a child of
            // DetailRoot, fetch that category's panel component, and store on it the button that
            // opens it.
            switch (_EditorType)
            {
                case EditorType.Background:
                    CurrentEditor = Instantiate(BackgroundControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorBackgrounds>();
                    CurrentEditor.EditorButton = BackgroundsButton;
                    break;
                case EditorType.Class:
                    CurrentEditor = Instantiate(ClassControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorClasses>();
                    CurrentEditor.EditorButton = ClassButton;
                    break;
                case EditorType.Enhancement:
                    CurrentEditor = Instantiate(EnhancementControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorEnhancements>();
                    CurrentEditor.EditorButton = EnhancementButton;
                    break;
                case EditorType.Spell:
                    CurrentEditor = Instantiate(SpellControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorSpells>();
                    CurrentEditor.EditorButton = SpellButton;
                    break;
                case EditorType.Equipment:
                    CurrentEditor = Instantiate(EquipmentControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorEquipment>();
                    CurrentEditor.EditorButton = EquipmentButton;
                    break;
                case EditorType.Monster:
                    CurrentEditor = Instantiate(MonsterControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorMonsters>();
                    CurrentEditor.EditorButton = MonstersButton;
                    break;
                case EditorType.Race:
                    CurrentEditor = Instantiate(RaceControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorRaces>();
                    CurrentEditor.EditorButton = RacesButton;
                    break;
                case EditorType.SubRace:
                    CurrentEditor = Instantiate(SubRaceControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorSubRaces>();
                    CurrentEditor.EditorButton = SubRacesButton;
                    break;
                case EditorType.Condition:
                    CurrentEditor = Instantiate(ConditionsControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorConditions>();
                    CurrentEditor.EditorButton = ConditionsButton;
                    break;
                case EditorType.Services:
                    CurrentEditor = Instantiate(ServicesControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorServices>();
                    CurrentEditor.EditorButton = ServicesButton;
                    break;
                case EditorType.Illness:
                    CurrentEditor = Instantiate(IllnessControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorIllness>();
                    CurrentEditor.EditorButton = IllnessButton;
                    break;
                case EditorType.Generator:
                    CurrentEditor = Instantiate(GeneratorsControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorGenerators>();
                    CurrentEditor.EditorButton = GeneratorsButton;
                    break;
                case EditorType.Language:
                    CurrentEditor = Instantiate(LanguagesControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorLanguages>();
                    CurrentEditor.EditorButton = LanguagesButton;
                    break;
                case EditorType.Location:
                    CurrentEditor = Instantiate(LocationsControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorLocations>();
                    CurrentEditor.EditorButton = LocationsButton;
                    break;
                case EditorType.Lore:
                    CurrentEditor = Instantiate(LoreControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorLore>();
                    CurrentEditor.EditorButton = LoreButton;
                    break;
                case EditorType.Organisation:
                    CurrentEditor = Instantiate(OrganisationsControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorOrganisations>();
                    CurrentEditor.EditorButton = OrganisationsButton;
                    break;
                case EditorType.Poison:
                    CurrentEditor = Instantiate(PoisonsControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorPoisons>();
                    CurrentEditor.EditorButton = PoisonsButton;
                    break;
                case EditorType.Proficiency:
                    CurrentEditor = Instantiate(ProficiencyControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorProficiencies>();
                    CurrentEditor.EditorButton = ProficiencyButton;
                    break;
                case EditorType.School:
                    CurrentEditor = Instantiate(SchoolsControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorSchools>();
                    CurrentEditor.EditorButton = SchoolsButton;
                    break;
                case EditorType.SubClasses:
                    CurrentEditor = Instantiate(SubClassesControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorSubClasses>();
                    CurrentEditor.EditorButton = SubClassesButton;
                    break;
                case EditorType.Trap:
                    CurrentEditor = Instantiate(TrapsControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorTraps>();
                    CurrentEditor.EditorButton = TrapsButton;
                    break;
                case EditorType.ShapeChange:
                    CurrentEditor = Instantiate(ShapeChangeControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumDataEditorShapeChange>();
                    CurrentEditor.EditorButton = ShapeChangeButton;
                    break;
                default:
                    CurrentEditor = null;
                    break;
            }

            // Set the controller of Data Panel to this
            CurrentEditor.SetUpControllers(this, ScreenTitle, ScreenDescription);

            // Turn on required features
            SetupScrollSelect(null);

            // Recall the auto select to revert the SearchInput to empty
            SearchInput.text = "";
            // The text is cleared only after SetupScrollSelect has filled the list for the new
            // panel, so the search box does not carry a term from the previous category into this
            // one.
            CS_UtilitiesUI.AutoSelectInput(SearchInput);
        }

        #region Import methods
        /// <summary>
        /// Wired to the search box's end-edit event in SetupScrollSelect. It passes the final text
        /// to the current panel, which decides what to do with it.
        /// </summary>
        private void CheckForCR(string _InputSearch)
        {
            CurrentEditor.CheckForCR(_InputSearch);
        }
        #endregion

        #region Hooks to custom methods for data population
        /// <summary>
        /// Called by SetupScrollSelect when a name is supplied; the current panel carries out the
        /// search.
        /// </summary>
        private void PeformSearch(string _SearchString)
        {
            CurrentEditor.PeformSearch(_SearchString);
        }

        /// <summary>
        /// Fills the scroll list with the current panel's entries. SetupScrollSelect calls it only
        /// after SwitchView has assigned CurrentEditor.
        /// </summary>
        private void PopulateScrollSelect()
        {
            CurrentEditor.PopulateScrollSelect();
        }

        /// <summary>
        /// Public and wired to the search box's value-changed event, so each edit of the text
        /// reaches the current panel as it is typed.
        /// </summary>
        public void IncrementSearch(string _InputSearch)
        {
            CurrentEditor.IncrementSearch(_InputSearch);
        }
        #endregion
        #endregion

        #region view control
        /// <summary>
        /// Handler for the select-all button; the current panel decides which items count as in
        /// view and selects them.
        /// </summary>
        private void SelectAllItemsInView()
        {
            CurrentEditor.SelectAllItemsInView();
        }

        /// <summary>
        /// Handler for the change-filter button. This controller keeps no filter state, so any
        /// filter setting is held by the panel that receives the call.
        /// </summary>
        private void ChangeFilter()
        {
            CurrentEditor.ChangeFilter();
        }
        #endregion
    }
}
