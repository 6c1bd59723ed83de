/*
 * Scene controller for the rules editor: it hosts one data-panel editor at a time under
 * DetailRoot, swaps between them through seven tab buttons, and routes the shared search field,
 * filter button and select-all button to whichever editor is current. Start fades the scene, sets
 * the Discord presence, opens the game-set settings editor and wires the tab buttons. SwitchView
 * destroys the previous editor, instantiates the prefab for the requested type, hands it this
 * controller and the screen title and description, then rebuilds the list through
 * SetupScrollSelect. The private forwarding methods are what get registered as listeners, so every
 * event reaches the editor that is current when it fires. Leaving rebuilds the compendium lookup
 * and resets the shared list-view flag.
 */
using SellaTro.UI;
using UnityEngine;
using SellaTro.Data;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// This controls the Compendium Rules / Abilities Editor
    /// </summary>
    public class CS_CompendiumRulesEditorController : BC_CompendiumEditorController
    {
        #region To assign
        [Header("Button Setup")]
        [SerializeField]
        Button GameSetSettingsButton = null;
        [SerializeField]
        Button AbilitiesButton = null;
        [SerializeField]
        Button SkillsButton = null;
        [SerializeField]
        Button DefaultRollsButton = null;
        [SerializeField]
        Button SpecialRollsButton = null;
        [SerializeField]
        Button AvailableSourcesButton = null;
        [SerializeField]
        Button ThemeButton = null;

        [Header("Detail Controls")]
        [SerializeField]
        GameObject DetailRoot = null;
        [SerializeField]
        GameObject GameSetSettingsControllerPrefab = null;
        [SerializeField]
        GameObject AbilitiesControllerPrefab = null;
        [SerializeField]
        GameObject SkillsControllerPrefab = null;
        [SerializeField]
        GameObject DefaultRollsControllerPrefab = null;
        [SerializeField]
        GameObject SpecialRollsControllerPrefab = null;
        [SerializeField]
        GameObject AvailableSourcesControllerPrefab = null;
        [SerializeField]
        GameObject ThemesControllerPrefab = null;

        /// <summary>
        /// Starts at None so the first SwitchView call is not skipped by the same-type check.
        /// </summary>
        EditorType CurrentEditorType = EditorType.None;

        /// <summary>
        /// Replaced on every SwitchView, and the previous instance's GameObject is destroyed.
        /// </summary>
        BC_CompendiumDataPanel CurrentEditor = null;
        #endregion

        /// <summary>
        /// None has no prefab or button and serves only as the starting value.
        /// </summary>
        public enum EditorType
        {
            None,
            GameSetSettings,
            Abilities,
            Skills,
            DefaultRolls,
            SpecialRolls,
            AvailableSources,
            Themes
        }

        private void Start()
        {
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);

            string _CurrentGameSetName = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetName;

            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Creating the rules", _CurrentGameSetName, "ugm", "The UGM", "ugm", "The UGM");

            // SwitchView already runs SetupScrollSelect, so this call populates the same editor's
            // list a second time.
            SwitchView(EditorType.GameSetSettings);
            SetupScrollSelect(null);

            BackToMainMenuButton.onClick.AddListener(() => SelectBackToMainMenu());

            GameSetSettingsButton.onClick.AddListener(() =>
            {
                SwitchView(EditorType.GameSetSettings);
            });
            AbilitiesButton.onClick.AddListener(() =>
            {
                SwitchView(EditorType.Abilities);
            });
            SkillsButton.onClick.AddListener(() =>
            {
                SwitchView(EditorType.Skills);
            });
            DefaultRollsButton.onClick.AddListener(() =>
            {
                SwitchView(EditorType.DefaultRolls);
            });
            SpecialRollsButton.onClick.AddListener(() =>
            {
                SwitchView(EditorType.SpecialRolls);
            });
            AvailableSourcesButton.onClick.AddListener(() =>
            {
                SwitchView(EditorType.AvailableSources);
            });
            ThemeButton.onClick.AddListener(() =>
            {
                SwitchView(EditorType.Themes);
            });
        }

        /// <summary>
        /// Called after every editor switch, so each call adds another set of listeners to
        /// SearchInput alongside the earlier ones; the button listeners are replaced.
        /// </summary>
        private void SetupScrollSelect(string _CurrentlySelected)
        {
            // Editors start with the item prefab that has no checkbox.
            ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;

            SearchInput.onValueChanged.AddListener(IncrementSearch);

            SearchInput.onEndEdit.AddListener(CheckForCR);
            PopulateScrollSelect();

            if (!string.IsNullOrEmpty(_CurrentlySelected)) PeformSearch(_CurrentlySelected);

            // Removing the method-group listener before adding it leaves exactly one ChangeFilter
            // listener, however many switches happen; the same holds for SelectAllInView.
            ChangeFilterButton.onClick.RemoveListener(ChangeFilter);
            ChangeFilterButton.onClick.AddListener(ChangeFilter);

            SearchPlaceholderText.text = "Filter by name...";
            SelectAllInView.onClick.RemoveListener(SelectAllItemsInView);
            SelectAllInView.onClick.AddListener(SelectAllItemsInView);
        }

        // Update is called once per frame
        void Update()
        {
            // Escape closes the help screen when it is open and otherwise leaves the editor.
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen) SelectBackToMainMenu();
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen) CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }

        private void SelectBackToMainMenu()
        {
            // Rebuilds the compendium lookup from the edited data, then clears the static flag so
            // the next panel calls InitListView instead of reusing the callback from this scene.
            CS_GlobalData.GlobalDataInstance.CompendiumData.RebuildLookupCompendium();
            BC_CompendiumDataPanel.ListViewAssigned = false;

            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_GameSetEditors", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        }

        public void SwitchView(EditorType _EditorType)
        {
            // Clicking the tab that is already open keeps the current editor and its search state.
            if (CurrentEditorType == _EditorType)
                return;

            CurrentEditorType = _EditorType;

            // Unity destroys objects at the end of the frame, so the old editor still exists while
            // the new one is created.
            if (CurrentEditor != null) Destroy(CurrentEditor.gameObject);

            switch (_EditorType)
            {
                case EditorType.GameSetSettings:
                    {
                        // Each case looks up the concrete editor component and stores it as the
                        // base type, which the forwarding methods call into.
                        CurrentEditor = Instantiate(GameSetSettingsControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumRulesEditorGameSetSettings>();
                        CurrentEditor.EditorButton = GameSetSettingsButton;

                        break;
                    }
                case EditorType.Abilities:
                    {
                        CurrentEditor = Instantiate(AbilitiesControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumRulesEditorAbilities>();
                        CurrentEditor.EditorButton = AbilitiesButton;

                        break;
                    }
                case EditorType.Skills:
                    {
                        CurrentEditor = Instantiate(SkillsControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumRulesEditorSkills>();
                        CurrentEditor.EditorButton = SkillsButton;

                        break;
                    }
                case EditorType.SpecialRolls:
                    {
                        CurrentEditor = Instantiate(SpecialRollsControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumRulesEditorSpecialRolls>();
                        CurrentEditor.EditorButton = SpecialRollsButton;

                        break;
                    }
                case EditorType.DefaultRolls:
                    {
                        CurrentEditor = Instantiate(DefaultRollsControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumRulesEditorDefaultRolls>();
                        CurrentEditor.EditorButton = DefaultRollsButton;

                        break;
                    }
                case EditorType.AvailableSources:
                    {
                        CurrentEditor = Instantiate(AvailableSourcesControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumRulesEditorAvailableSources>();
                        CurrentEditor.EditorButton = AvailableSourcesButton;

                        break;
                    }
                case EditorType.Themes:
                    {
                        CurrentEditor = Instantiate(ThemesControllerPrefab, DetailRoot.transform).GetComponent<CS_CompendiumRulesEditorThemes>();
                        CurrentEditor.EditorButton = ThemeButton;

                        break;
                    }
                default:
                    {
                        CurrentEditor = null;
                        break;
                    }

            }

            // The new editor is set up with this controller and the header texts before
            // SetupScrollSelect fills its list.
            CurrentEditor.SetUpControllers(this, ScreenTitle, ScreenDescription);

            SetupScrollSelect(null);

            // Each switch starts with an empty search and puts focus in the field so typing
            // filters straight away.
            SearchInput.text = "";
            CS_UtilitiesUI.AutoSelectInput(SearchInput);
        }

        /// <summary>
        /// Looks up CurrentEditor when the event fires, not when the listener was added, so it
        /// follows later switches.
        /// </summary>
        private void CheckForCR(string _InputSearch)
        {
            CurrentEditor.CheckForCR(_InputSearch);
        }

        private void PeformSearch(string _SearchString)
        {
            CurrentEditor.PeformSearch(_SearchString);
        }

        private void PopulateScrollSelect()
        {
            CurrentEditor.PopulateScrollSelect();
        }

        public void IncrementSearch(string _InputSearch)
        {
            CurrentEditor.IncrementSearch(_InputSearch);
        }

        private void SelectAllItemsInView()
        {
            CurrentEditor.SelectAllItemsInView();
        }

        private void ChangeFilter()
        {
            CurrentEditor.ChangeFilter();
        }
    }
}
