/*
 * Runs a tabletop encounter as a dialog: it builds an initiative order from connected players plus
 * the monsters and NPCs of a stored campaign encounter, steps turns and rounds through that order,
 * and lets the game master edit each entry's hit points, conditions, allegiance, name, quantity
 * and initiative. OpenEncounterEngine has to run first; it creates the CS_EncounterModule whose
 * FullEncounterList, InitiativeList, ReservesList and round counters the rest of the class reads
 * and writes, wires the buttons, and starts a coroutine chain that rolls player initiative,
 * settles ties and fills the two scroll lists. Most edits start from a right-click menu, wait on a
 * dialog by polling a local flag each frame, change the shared entry object and then redraw the
 * affected rows and info panels. Closing saves the encounter and characters and turns defeated
 * temporary monsters and NPCs into experience and loot campaign elements placed next to the
 * element the encounter was opened from.
 */
using SellaTro.Data;
using SellaTro.Logic;
using SellaTro.Utilities;
using SuperScrollView;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// A dialog built on BC_DialogBox: the inherited Open and Close, and the timing, alpha and
    /// click-to-close fields set in OpenEncounterEngine, come from that base class. Only one
    /// instance survives Awake, and it is reachable through EncounterEngineInstance while the
    /// dialog is open.
    /// </summary>
    public class CS_EncounterEngine : BC_DialogBox
    {
		#region System Fields
        //-----------------------------------------------
        public static CS_EncounterEngine EncounterEngineInstance;

        /// <summary>
        /// Created fresh by each OpenEncounterEngine call. It holds the encounter's
        /// FullEncounterList, InitiativeList and ReservesList plus the RoundNo, TurnNo and
        /// TurnInRoundNo counters, and nearly every method below reads it, so none of them may run
        /// before the dialog has been opened.
        /// </summary>
        public CS_EncounterModule EncounterModule = null;
		/// <summary>
		/// Its Header becomes the dialog title, and its Button1Details supplies both the close
		/// button's label and the Action that SaveAndClose invokes once everything has been saved.
		/// </summary>
		private ModalPanelDetails ThisDialog;  //Reference to the currently open dialog box
        /// <summary>
        /// The campaign element ID of this encounter. SaveElementLootAndXP matches it against
        /// ElementID to find the encounter element and against LinkID to find the experience and
        /// loot elements that belong to it, and AddMonsterFromOtherAreaToEncounter stores it so the
        /// encounter can be reopened after the scene reload.
        /// </summary>
        private uint ElementID;
        /// <summary>
        /// A field initializer, so the game mode is read once when the component is created rather
        /// than on each open. It decides which GM-only controls OpenEncounterEngine shows and is
        /// passed to every row of both lists.
        /// </summary>
        private bool IsGMMode = CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster;
        //-----------------------------------------------
        #endregion

        #region Dialog
        //-----------------------------------------------
        [Header("Dialog Fields")]
        //Fields that are exposed to the unity interface.
        //Buttons for the dialog box
        [SerializeField] private Button button1 = null;
		[SerializeField] private Button button2 = null;
		[SerializeField] private Button button3 = null;
		[SerializeField] private Button button4 = null;
		//Text for the Buttons
		[SerializeField] private TextMeshProUGUI button1Text = null;
		[SerializeField] private TextMeshProUGUI button2Text = null;
		[SerializeField] private TextMeshProUGUI button3Text = null;
		[SerializeField] private TextMeshProUGUI button4Text = null;
		//Text for the Header
		[SerializeField] private TextMeshProUGUI MainHeader = null;
        //Text for the Turn / Round
        [SerializeField] private TextMeshProUGUI TurnRoundText = null;
        //Additional Controls Button
        [SerializeField] private Button AdditionalControlsButton = null;
        //-----------------------------------------------
        #endregion

        #region Additional
        //-----------------------------------------------
        [Header("Additonal Controls")]
		[SerializeField] private GameObject AdditionalControls = null;
        /// <summary>
        /// Each button in this group gets its listener in OpenEncounterEngine. The add buttons lead
        /// to selection dialogs whose result joins the encounter at a round the GM picks; the
        /// settings button opens EncounterSettingsPrefab.
        /// </summary>
        [SerializeField] private Button CloseAdditionalButton = null;
        [SerializeField] private Button EncounterSettingsButton = null;
        [SerializeField] private Button AddNPCToEncounterButton = null;
        [SerializeField] private Button AddMonsterToEncounterButton = null;
        [SerializeField] private Button AddPartyToEncounterButton = null;
        [SerializeField] private Button AddRandomListButton = null;
        [SerializeField] private Button AddMonsterFromOtherAreaButton = null;
        //-----------------------------------------------
        #endregion

        #region Prefabs
        //-----------------------------------------------
        [Header("Prefabs")]
        [SerializeField] private GameObject EncounterSettingsPrefab = null;
        //-----------------------------------------------
        #endregion

        #region Info Panel
        //-----------------------------------------------
        [Header("Info Specific Fields")]
        //Buttons to open the info panel
        [SerializeField] private Button InfoPanelButton = null;
        /// <summary>
        /// Panels for the entry whose turn it is, filled by SetInfoPanel. Only one of the two is
        /// active at a time, chosen by whether the entry carries a character or NPC sheet or a
        /// monster sheet. ToggleBigView moves the active one into BigViewDisplayArea and later back
        /// under InfoPanelButton.
        /// </summary>
        [SerializeField] private CS_SpectatorCharacterPanel CharacterNPCInfoPanel = null;
        [SerializeField] private CS_MonsterDetailPanel MonsterInfoPanel = null;
        [Space]
        [SerializeField] private Button InfoPanelPopUpButton = null;
        /// <summary>
        /// The same pair for the entry last left-clicked in either list (PopupInfoEngineData),
        /// filled by SetInfoPopupPanel and kept under InfoPanelPopUpButton when not shown in the
        /// big view.
        /// </summary>
        [SerializeField] private CS_SpectatorCharacterPanel CharacterNPCInfoPopUpPanel = null;
        [SerializeField] private CS_MonsterDetailPanel MonsterInfoPopUpPanel = null;
        [Space]
        //The buttons at the bottom of the Info Panel
        [SerializeField] private Button InfoActionButton = null;
        [SerializeField] private Button InfoPopupActionButton = null;

        /// <summary>
        /// Hides the popup panel and its own button and disables the selected-entry big view
        /// button, since nothing selected is then on show to enlarge.
        /// </summary>
        [SerializeField] private Button InfoPanelPopUpCloseButton = null;

        //The Engine Data that was just clicked in the Info Panel
        private CS_EncounterModule.EncounterEngineData PopupInfoEngineData = null;
        //-----------------------------------------------
        #endregion

        #region Initative
        //-----------------------------------------------
        [Header("Initiative Specific Fields")]
        [SerializeField] private Button InitNextButton = null;
        /// <summary>
        /// Shown only to a GM; both call MoveCurrentPosition, which steps the turn and round
        /// counters.
        /// </summary>
        [SerializeField] private Button InitPreviousButton = null;

        [Header("Initiative Specific Controls")]
        [SerializeField] private LoopListView2 InitScrollListView = null; //Initiative Scroll List

        [Header("Reserve Specific Controls")]
        [SerializeField] private LoopListView2 ResScrollListView = null; //Initiative Scroll List

        /// <summary>
        /// Set only by SelectByIndex, so it follows the turn order. It picks which initiative row
        /// gets the selected prefab and what SetInfoPanel shows, and it is handed to the module
        /// when monsters, NPCs or random lists are added. Null until the first selection.
        /// </summary>
        public CS_EncounterModule.EncounterEngineData CurrentlySelectedInitiative = null; //Currently Selected Element in the Scroll List
        /// <summary>
        /// Toggled by clicking a reserve row: clicking the highlighted row again clears it. It only
        /// affects highlighting, and it is reset to null on every round change and when the
        /// reserves list comes up empty.
        /// </summary>
        private CS_EncounterModule.EncounterEngineData CurrentlySelectedReserve = null; //Currently Selected Element in the Scroll List
        /// <summary>
        /// The campaign element the encounter was opened from. Its parent's children are searched
        /// for existing XP and loot element objects, and newly created ones are inserted right
        /// after it.
        /// </summary>
        private BC_CampaignPlayerElement CampaignPlayerElement = null;  //Reference to the Original Gameobject that has called the Dialog

        /// <summary>
        /// Zero-based index into InitiativeList of the entry whose turn it is, while
        /// EncounterModule.TurnInRoundNo is the one-based turn within the round; TurnInRoundNo 3
        /// corresponds to index 2. SelectByIndex keeps it up to date.
        /// </summary>
        private int CurrentActiveIndex = 0; //The Character Index in the Initative that is currently up
        #endregion

        #region Big View
        [Header("Encounter Big View")]
        [SerializeField] private GameObject BigViewPopup = null;
        [SerializeField] private GameObject BigViewDisplayArea = null;
        [SerializeField] private Button OpenBigViewCurrentButton = null;
        [SerializeField] private Button OpenBigViewSelectedButton = null;
        [SerializeField] private Button BigViewCloseButton = null;

        //Enum to track the currently open view
        private enum ENUM_CurrentBigView
        {
            None,
            CurrentMonster,
            CurrentNPCPlayer,
            SelectedMonster,
            SelectedNPCPlayer
        }
        /// <summary>
        /// Records which of the four panels was moved into the big view, so the next ToggleBigView
        /// call can return it to its original parent. It is None whenever the big view is closed.
        /// </summary>
        private ENUM_CurrentBigView CurrentBigView = ENUM_CurrentBigView.None;
        #endregion

        #region Prefabs
        /// <summary>
        /// Instantiated by AddMonsterFromOtherAreaToEncounter; that instance destroys itself again
        /// from its own callback.
        /// </summary>
        [Header("Bring From Another Area")]
        [SerializeField] private GameObject BringFromAnotherAreaPrefab = null;
        #endregion

        #region Init
        /// <summary>
        /// Keeps a single engine: the first instance claims EncounterEngineInstance and any later
        /// one destroys its own GameObject. SaveAndClose sets the static back to null, so a dialog
        /// created after a close can claim it again.
        /// </summary>
        private void Awake()
        {
            if (EncounterEngineInstance == null)
                //if not, set instance to this
                EncounterEngineInstance = this;

            //If instance already exists and it's not this:
            else if (EncounterEngineInstance != this)

                //Then destroy this. This enforces our singleton pattern, meaning there can only ever be one instance of a ServerModule.
                Destroy(gameObject);
        }

        /// <summary>
        /// Entry point that must run before any other member is used. It builds a new
        /// CS_EncounterModule from the stored encounter data, sets the dialog look and the GM-only
        /// visibility, wires the buttons, pauses the campaign timers and starts
        /// PopulateInitiativeScrollSelect, which finishes the setup over later frames. With
        /// _ReCalcPlayerInitiative true the player initiatives stored in the encounter are not
        /// reused and each player rolls again; _CampaignPlayerElement is the element object the
        /// encounter was opened from.
        /// </summary>
        public void OpenEncounterEngine(ModalPanelDetails _DialogDetail, uint _ElementID, DS_CampaignEncountersJSON.DS_CampaignEncounterData _CampaignEncounterData, bool _ReCalcPlayerInitiative, BC_CampaignPlayerElement _CampaignPlayerElement)
        {
            // Takes the quick controls canvas out of the always-in-front order while the encounter
            // is open; SaveAndClose sets it back to true.
            CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(alwaysFront: false);

			// The module gets RefreshAllScrollLists as a callback, so it can redraw both scroll
			// lists itself after it changes their contents.
			EncounterModule = new CS_EncounterModule(_CampaignEncounterData, 
                                                        _ReCalcPlayerInitiative, 
                                                        new UnityEngine.Events.UnityAction(() => RefreshAllScrollLists()));

            ThisDialog = _DialogDetail;             //Dialog object is the details of the box.  
            CampaignPlayerElement = _CampaignPlayerElement;     //E.G. Contains "Header", "Content Text", Button options. The original object that was pressed.
            ElementID = _ElementID;

            MainHeader.text = ThisDialog.Header;
            AutoCloseAfterSeconds = 0;      //Auto close after 0 seconds... i.e. don't
            DisplayBeforeAllowClose = 0;    //Display this for 0 seconds before the window can be closed.  i.e. Freeze close functionality for this amount of time

            //Dialog Alpha.  This controls the Alpha (Transparency) of the dialog box (From 1 - 0)
            DialogAlpha = 0.9f;
            //Click to close is set to false (Then you need to press the close button)
            ClickToClose = false;

            //Hide Most buttons to start
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);

            //Hide GM only controls
            ResScrollListView.gameObject.SetActive(IsGMMode);
            // The reserves list, turn stepping and the add/settings panel are GM-only; a non-GM
            // sees the initiative order and the info panels but cannot move the turn.
            InitPreviousButton.gameObject.SetActive(IsGMMode);
            InitNextButton.gameObject.SetActive(IsGMMode);
            AdditionalControlsButton.gameObject.SetActive(IsGMMode);

            //Hide read only controls
            InfoPanelPopUpButton.gameObject.SetActive(false);
            // The popup panel and its close button stay hidden until a list row is left-clicked
            // and SetInfoPopupPanel fills them.
            InfoPanelPopUpCloseButton.gameObject.SetActive(false);

            // The big view starts closed, matching CurrentBigView being None on a fresh instance.
            BigViewPopup.SetActive(false);

            //Add Monsger / Add Player (Hidden by default)
            AdditionalControls.SetActive(false);

            //GM Only buttons
            OpenBigViewCurrentButton.gameObject.SetActive(IsGMMode);
            OpenBigViewSelectedButton.gameObject.SetActive(IsGMMode);
            // Stays disabled until SetInfoPopupPanel has filled a popup panel, so the
            // selected-entry big view is not opened onto an empty panel.
            OpenBigViewSelectedButton.interactable = false;

            //Populate the Initiative Scroll.
            StartCoroutine(PopulateInitiativeScrollSelect());


            //Do we have an action on the 1st button
            if (ThisDialog.Button1Details != null)
            {
                //Remove any existing listeners (Stop any stacking-ing of functionality)
                button1.onClick.RemoveAllListeners();
                //Add a listener:  This will be an empty function, but means that the close button will work.
                button1.onClick.AddListener(PressButton1CloseAndSave);

                //Set the text on the button
                button1Text.text = ThisDialog.Button1Details.ButtonTitle;
                //Make the 1st button visible only for GM
                button1.gameObject.SetActive(IsGMMode);
            }

            //If Previous Button in Initiative Order is pressed
            InitPreviousButton.onClick.AddListener(() => 
            {
                // Steps back one turn; MoveCurrentPosition ignores the request while TurnNo is 1.
                MoveCurrentPosition(_MoveNext: false);
            });

            //If Next Button in Initiative Order is pressed
            InitNextButton.onClick.AddListener(() =>
            {
                // Steps forward one turn, wrapping into a new round after the last entry of the
                // order.
                MoveCurrentPosition(_MoveNext: true);
            });

            //If the additional controls should be displayed
            AdditionalControlsButton.onClick.AddListener(() =>
            {
                AdditionalControls.gameObject.SetActive(true);
            });

            //If the close additional controls button has been pressed
            CloseAdditionalButton.onClick.AddListener(() =>
            {
                AdditionalControls.gameObject.SetActive(false);
            });

            AddNPCToEncounterButton.onClick.AddListener(() =>
            {
                AddNPCToEncounter();
            });
            AddPartyToEncounterButton.onClick.AddListener(() =>
            {
                AddPartyToEncounter();
            });
            AddMonsterToEncounterButton.onClick.AddListener(() =>
            {
                AddMonsterToEncounter();
            });
            AddMonsterFromOtherAreaButton.onClick.AddListener(() =>
            {
                AddMonsterFromOtherAreaToEncounter();
            });
            AddRandomListButton.onClick.AddListener(() =>
            {
                AddRandomEncounterList();
            });
            EncounterSettingsButton.onClick.AddListener(() =>
            {
                // The settings dialog is created under the dialog controller's transform; its
                // callback reports whether the GM saved.
                var _EncounterSettings = Instantiate(EncounterSettingsPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_EncounterEngineSettings>();
                _EncounterSettings.OpenEncounterSettings((_Saved) => 
                {
                    if (_Saved)
                    {
                        // Saved settings can change how rows render, so the visible rows of both
                        // lists are redrawn without rebuilding the lists themselves.
                        InitScrollListView.RefreshAllShownItem();
                        ResScrollListView.RefreshAllShownItem();
                    }
                    // Destroyed whether or not anything was saved, so each press of the settings
                    // button creates a fresh settings dialog.
                    Destroy(_EncounterSettings.gameObject);
                });
            });
            InfoPanelButton.onClick.AddListener(() =>
            {
                // Only writes a debug line; the current-turn panel itself is filled by
                // SetInfoPanel.
                CS_DebugModule.Debug("INFO CLICKED FOR: " + CurrentlySelectedInitiative.Name);
            });
            InfoPanelPopUpCloseButton.onClick.AddListener(() =>
            {
                // Hides the popup but leaves PopupInfoEngineData set; the next left click on a row
                // overwrites it.
                InfoPanelPopUpButton.gameObject.SetActive(false);
                InfoPanelPopUpCloseButton.gameObject.SetActive(false);
                OpenBigViewSelectedButton.interactable = false;
            });
            InfoPanelPopUpButton.onClick.AddListener(() =>
            {
                CS_DebugModule.Debug("POPUP INFO CLICKED FOR: " + CurrentlySelectedInitiative.Name);
            });
            
            OpenBigViewCurrentButton.onClick.AddListener(() =>
            {
                ToggleBigView(_OpenCurrentInitiative: true);
            });
            OpenBigViewSelectedButton.onClick.AddListener(() =>
            {
                ToggleBigView(_OpenCurrentInitiative: false);
            });
            BigViewCloseButton.onClick.AddListener(() =>
            {
                // Passing true here makes no difference when closing: ToggleBigView flips the
                // popup off and puts back whichever panel CurrentBigView names.
                ToggleBigView(_OpenCurrentInitiative: true);
            });
            //Pause the timer.  (Set time in campaign to 0)
            CS_GlobalTimers.GlobalTimersInstance.PauseTimeSplicedTimers(true);

			//Calls Allow Close in Xsecs (if > 0 set), calls the OnOpen event in Xseconds (If > 0) and starts the dialog animation (if Animate is set)
			Open();
        }

        /// <summary>
        /// Both button1 and the choices of the "Nothing Encountered" dialog close through here; the
        /// save runs as a coroutine because saving characters yields.
        /// </summary>
        private void PressButton1CloseAndSave()
        {
            StartCoroutine(SaveAndClose());
        }

        private void PressButton2Save()
        {


        }

		private void PressButton3Custom()
		{


        }

        private void PressButton4Custom()
        {


		}
		#endregion

		#region Functions / Buttons
        //--------------------------------------------------
        private IEnumerator SaveAndClose()
        {
            //Run through the list (Do not save temp enemies that have been killed - else they'll just be added & killed again later).
            SaveElementLootAndXP();

            //Save the encounter (calculates weather it's been generated or not etc.)
            EncounterModule.SaveCampaignEncounter();

            //Save PC/NPC Characters
            yield return EncounterModule.SaveCharactersAndNPCs();

            // Reached only after the loot and XP elements, the encounter and the characters have
            // been saved, the character save being awaited with yield return.
            ThisDialog.Button1Details.Action?.Invoke();
            // Undoes the PauseTimeSplicedTimers(true) made in OpenEncounterEngine.
            CS_GlobalTimers.GlobalTimersInstance.PauseTimeSplicedTimers(false);

            //Send turn change as cancel event
            CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance.SendEncounterTurnChangeByGM();

            // Releases the singleton before closing, so Awake on a later engine can register
            // itself.
            EncounterEngineInstance = null;
            CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(alwaysFront: true);
            Close();
        }

        /// <summary>
        /// Makes the entry at _EncounterIndex the current turn: it swaps the highlight between the
        /// old and new rows, scrolls to the row, stores the index and refreshes the current-turn
        /// panel with its scroll at the top. The index has to lie in 0 to InitiativeList.Count - 1;
        /// an empty list leaves everything unchanged.
        /// </summary>
        private void SelectByIndex(int _EncounterIndex)
        {
            if (EncounterModule.InitiativeList.Count > 0)
            {
                // Index of the previously highlighted row, taken before the selection changes; 0
                // when nothing was selected yet, and -1 if the old entry has since left
                // InitiativeList.
                int _LastCharacterIndex = CurrentlySelectedInitiative == null ? 0 : EncounterModule.InitiativeList.IndexOf(CurrentlySelectedInitiative);

                //Set currently selected to current character
                CurrentlySelectedInitiative = EncounterModule.InitiativeList[_EncounterIndex];
                //Refresh the items to stop double highlights
                InitScrollListView.RefreshItemByItemIndex(EncounterModule.InitiativeList.IndexOf(CurrentlySelectedInitiative));
                // The old row is redrawn as well, otherwise both rows would keep the selected
                // prefab.
                InitScrollListView.RefreshItemByItemIndex(_LastCharacterIndex);

                //Move the scroll panel to the current character
                //Hack in the tweenspeed, because otherwise the animation starts playing too late and you get the initative nav button over part of the quick initative
                InitScrollListView.MovePanelToItemIndex(_EncounterIndex, 0);

                //Set the current turn counter
                CurrentActiveIndex = _EncounterIndex;

                // _KeepPosition false resets the panel scroll to the top for the newly current
                // entry.
                StartCoroutine(SetInfoPanel(_KeepPosition: false));
            }
        }

        /// <summary>
        /// Advances or rewinds one turn, keeping three counters in step: RoundNo, TurnNo (turns
        /// since the encounter began) and TurnInRoundNo (one-based position in the round). Going
        /// back is refused once TurnNo is 1. Example with 4 entries: Next from index 3 at round 2,
        /// turn 8 gives round 3, turn 9, TurnInRoundNo 1, index 0; Previous from index 0 at round
        /// 3, turn 9 gives round 2, turn 8, TurnInRoundNo 4, index 3. The move ends by redrawing
        /// the counter text and saving the encounter.
        /// </summary>
        private void MoveCurrentPosition(bool _MoveNext)
        {
            if (_MoveNext || EncounterModule.TurnNo >1)
            {
                // Past the last entry: start a new round at the top of the order.
                if (_MoveNext && CurrentActiveIndex + 1 >= EncounterModule.InitiativeList.Count)
                {
                    EncounterModule.RoundNo += 1;
                    EncounterModule.TurnNo += 1;
                    EncounterModule.TurnInRoundNo = 1;
                    // Moves the global timers forward by a turn; ChangeRound below makes its own
                    // round-based timer updates.
                    CS_GlobalTimers.GlobalTimersInstance.UpdateRoundsTurns(_IncreaseTurn: true);
                    // ChangeRound runs before SelectByIndex(0) because it rebuilds the lists
                    // through RefreshAllLists; selecting afterwards makes index 0 the first entry
                    // of the new round's order, reinforcements that just arrived included.
                    ChangeRound(_IncRound: true);
                    SelectByIndex(0);

                    // Asked after the new round is already in place; "No" only closes the
                    // question.
                    ModalPanelDetails _RoundChangeQuestion = new ModalPanelDetails("", "Send new round to players?");
                    _RoundChangeQuestion.Button1Details = new EventButtonDetails("No", () => { });
                    _RoundChangeQuestion.Button2Details = new EventButtonDetails("Yes Send It", () =>
                    {
                        // Players are ordered by NetworkID, so connections sharing an ID sit next
                        // to each other and LastPlayerSent lets only the first of them get the
                        // message. Only Player clients with a character sheet and an empty
                        // ShapesRevertCharacterID are messaged; PlayerCampaign clients are
                        // skipped.
                        int LastPlayerSent = -1;
                        foreach (var Player in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList
                                                                    .Where(x => x.CharacterSheet != null && x.CharacterSheet.ShapesRevertCharacterID.Length == 0)
                                                                    .OrderBy(x => x.NetworkID))
                        {
                            if (Player.ClientType != CS_GlobalCollections.ENUM_ClientType.Player)
                                continue;

                            if (LastPlayerSent != Player.NetworkID)
                            {
                                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToPlayer(Player.NetworkID, _MessageString: $"New Round ({EncounterModule.RoundNo})");
                                LastPlayerSent = Player.NetworkID;
                            }
                        }

                    });

                    CS_DialogModule.DialogController.AskQuestion(_RoundChangeQuestion, true);


                }
                //If we're going backwards and it's < 0.  This is not allowed, so set it to the max length... i.e. the end of the initiative order
                else
                {
                    // Before the first entry: go back to the end of the previous round.
                    if (!_MoveNext && CurrentActiveIndex == 0)
                    {
                        EncounterModule.RoundNo -= 1;
                        EncounterModule.TurnNo -= 1;
                        CS_GlobalTimers.GlobalTimersInstance.UpdateRoundsTurns(_IncreaseTurn: false);
                        ChangeRound(_IncRound:false);
                        EncounterModule.TurnInRoundNo = EncounterModule.InitiativeList.Count;
                        // ChangeRound has rebuilt InitiativeList by now, so Count - 1 is the last
                        // entry of the rebuilt order and TurnInRoundNo equals Count to match it.
                        SelectByIndex(EncounterModule.InitiativeList.Count - 1); 
                    }
                    //If we're moving in either direction, just change currnet position by 1
                    else
                    {
                        if (_MoveNext)
                        {
                            // A plain step within the round: TurnInRoundNo and TurnNo move
                            // together, e.g. going from index 1 to index 2 takes TurnInRoundNo
                            // from 2 to 3.
                            EncounterModule.TurnInRoundNo += 1;
                            EncounterModule.TurnNo += 1;
                            CS_GlobalTimers.GlobalTimersInstance.UpdateRoundsTurns(_IncreaseTurn: true);
                            SelectByIndex(CurrentActiveIndex + 1);
                        }
                        else if (!_MoveNext)
                        {
                            // The backward step mirrors the forward one, lowering both counters by
                            // one and selecting the previous index.
                            EncounterModule.TurnInRoundNo -= 1;
                            EncounterModule.TurnNo -= 1;
                            CS_GlobalTimers.GlobalTimersInstance.UpdateRoundsTurns(_IncreaseTurn: false);
                            SelectByIndex(CurrentActiveIndex - 1);
                        }

                    }
                }

                //Auto skip Dead/Bad Guys
                if (CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterSkipDeadBadGuys)
                {
                    // When the skip setting is on, a monster entry that is an Enemy with 0 HP or
                    // less is passed over by repeating the move in the same direction; the repeat
                    // does its own display and save, so this call returns without them. Friendly
                    // or neutral monsters and character or NPC entries are stopped on even when
                    // they are down.
                    if (CurrentlySelectedInitiative.MonsterSheet != null && CurrentlySelectedInitiative.HP <= 0 && CurrentlySelectedInitiative.FriendlyStatus == CS_GlobalCollections.FriendlyStatus.Enemy)
                    {
                        MoveCurrentPosition(_MoveNext);
                        return;
                    }
                }

                // Redrawn from the module's counters after they changed.
                DisplayTurnAndRound();

                //Save the encounter (calculates weather it's been generated or not etc.) (Save turn / round etc.)
                EncounterModule.SaveCampaignEncounter();
            }
        }

        /// <summary>
        /// Shared by both round directions: it clears the reserve highlight, has the module rebuild
        /// its lists and bring in reinforcements, announces arrivals when moving forward, and then
        /// passes the direction on to the round-based timers and time splices.
        /// </summary>
        private void ChangeRound(bool _IncRound)
        {
            // The rebuilt reserves list no longer holds the same positions, so the old highlight
            // is dropped.
            CurrentlySelectedReserve = null;
            //Clear lists and bring in reinforcements
            EncounterModule.RefreshAllLists();

            // Arrivals are announced only when moving forward; rewinding a round shows nothing.
            if (_IncRound)
            {
                //Just show inits that just arrived (Others will be hidden).
                List<CS_EncounterModule.EncounterEngineData> _ArrivingMonsters = EncounterModule.FullEncounterList
                                                                                                .Where(x => x.ArrivalRound == EncounterModule.RoundNo)
                                                                                                .OrderByDescending(x => x.Initiative)
                                                                                                .ThenByDescending(x => x.InitTag)
                                                                                                .ToList();

                // The constructor argument is only the builder's starting capacity. Each arrival
                // adds a line such as "Goblin - (14)", name then initiative, in the order sorted
                // above: highest initiative first, then highest InitTag.
                StringBuilder _Reinforcements = new StringBuilder(_ArrivingMonsters.Count);
                foreach (CS_EncounterModule.EncounterEngineData _EncounterEngineData in _ArrivingMonsters)
                {
                    string _MonsterNameString = _EncounterEngineData.Name;
                    _Reinforcements.Append(_MonsterNameString);
                    _Reinforcements.Append(" - (");
                    _Reinforcements.Append(_EncounterEngineData.Initiative);
                    _Reinforcements.AppendLine(")");
                }

                // The scroller only opens when at least one entry has an ArrivalRound equal to the
                // new RoundNo.
                if (_ArrivingMonsters.Count > 0)
                    CS_DialogModule.DialogController.DisplayInformationScroller("Reinforcements Have Arrived", _Reinforcements.ToString());
            }

            //Time update for spells / magical effects
            CS_GlobalTimers.GlobalTimersInstance.UpdateRoundsTurns(_IncRound);
            CS_GlobalTimers.GlobalTimersInstance.UpdateTimeSplice(_IncRound);
        }

        /// <summary>
        /// Handed to CS_EncounterModule in OpenEncounterEngine so the module can redraw both lists
        /// after changing them; the item counts are set before the rows are refreshed, so each view
        /// matches its list's new length.
        /// </summary>
        private void RefreshAllScrollLists()
        {
            //Update the scroll Views (Changed this to set Count because of an overlay error that would show invalided ListItems)
            InitScrollListView.SetListItemCount(EncounterModule.InitiativeList.Count, false);
            ResScrollListView.SetListItemCount(EncounterModule.ReservesList.Count, false);
            InitScrollListView.RefreshAllShownItem();
            ResScrollListView.RefreshAllShownItem();
        }

        private void DisplayTurnAndRound()
        {
            // Example: RoundNo 2, TurnInRoundNo 3 and TurnNo 7 show "Round 2 : Turn 3 (7)", the
            // bracket being the running turn count for the whole encounter.
            TurnRoundText.text = $"Round {EncounterModule.RoundNo} : Turn {EncounterModule.TurnInRoundNo} ({EncounterModule.TurnNo})";
        }

        /// <summary>
        /// Fills the current-turn panel for CurrentlySelectedInitiative, which must not be null.
        /// The sheet decides the panel, checked in the order character, NPC, monster; an entry with
        /// none of them leaves both panels and the action button hidden. _KeepPosition true keeps
        /// the panel's vertical scroll, false sets it to 1, the top. Each shown branch also sends
        /// the turn change to spectators.
        /// </summary>
        private IEnumerator SetInfoPanel(bool _KeepPosition)
        {
            #region Hiding
            // Everything is hidden and the old listeners removed first, so repeated calls neither
            // stack click handlers nor leave the other panel showing.
            CharacterNPCInfoPanel.gameObject.SetActive(false);
            MonsterInfoPanel.gameObject.SetActive(false);
            InfoActionButton.gameObject.SetActive(false);
            InfoActionButton.onClick.RemoveAllListeners();
            #endregion

            #region Showing
            float _OldPostion = 0;
            if (CurrentlySelectedInitiative.CharacterSheet != null)
            {
                if (_KeepPosition)
                    _OldPostion = CharacterNPCInfoPanel.DialogScrollRect.verticalNormalizedPosition; //Hack it back to the same position
                else
                    _OldPostion = 1;    //Full View


                //Display anything from the initiative
                CharacterNPCInfoPanel.PopulatePanel(_NetworkID: CurrentlySelectedInitiative.NetworkID,
                                                    _CharacterDetailData: CurrentlySelectedInitiative.CharacterSheet,
                                                    _CharacterImage: CurrentlySelectedInitiative.CharacterImage);

                CharacterNPCInfoPanel.gameObject.SetActive(true);
                CharacterNPCInfoPanel.DialogScrollRect.verticalNormalizedPosition = _OldPostion;

                // A player entry linked to a connection sends its network ID, unique character ID
                // and character ID with the turn change; the NPC and monster branches send the
                // turn change without arguments.
                if (CurrentlySelectedInitiative.ConnectedPlayerData != null)
                {
                    CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
                    _ConnectedInstructionMessage.NetworkID = CurrentlySelectedInitiative.ConnectedPlayerData.NetworkID;
                    _ConnectedInstructionMessage.CharacterUniqueID = CurrentlySelectedInitiative.ConnectedPlayerData.CharacterUniqueID;
                    _ConnectedInstructionMessage.CharacterID = CurrentlySelectedInitiative.ConnectedPlayerData.CharacterSheet.CharacterID;

                    //Sending network data change
                    CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance.SendEncounterTurnChangeByGM(_ConnectedInstructionMessage);
                }


                InfoActionButton.gameObject.SetActive(true);
            }
            else if (CurrentlySelectedInitiative.NPCSheet != null)
            {
                // Waits for the NPC's data to load before reading the scroll position and filling
                // the panel; NPC entries have no connection, so -1 is passed as the network ID.
                yield return CS_GlobalData.GlobalDataInstance.LoadNPCData(CurrentlySelectedInitiative.NPCSheet.CharacterID, CurrentlySelectedInitiative.NPCSheet.CharacterName);
                if (_KeepPosition)
                    _OldPostion = CharacterNPCInfoPanel.DialogScrollRect.verticalNormalizedPosition; //Hack it back to the same position
                else
                    _OldPostion = 1;    //Full View


                //Display anything from the initiative
                CharacterNPCInfoPanel.PopulatePanel(_NetworkID: -1,
                                                    _CharacterDetailData: CurrentlySelectedInitiative.NPCSheet,
                                                    _CharacterImage: CurrentlySelectedInitiative.CharacterImage);

                CharacterNPCInfoPanel.gameObject.SetActive(true);
                CharacterNPCInfoPanel.DialogScrollRect.verticalNormalizedPosition = _OldPostion;
                CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance.SendEncounterTurnChangeByGM();
                InfoActionButton.gameObject.SetActive(true);
            }
            else if (CurrentlySelectedInitiative.MonsterSheet != null)
            {
                if (_KeepPosition)
                    _OldPostion = MonsterInfoPanel.DialogScrollRect.verticalNormalizedPosition; //Hack it back to the same position
                else
                    _OldPostion = 1;    //Full View

                //Display anything from the initiative
                MonsterInfoPanel.PopulatePanel(CurrentlySelectedInitiative.MonsterSheet, true, false, false, true,
                                                string.IsNullOrEmpty(CurrentlySelectedInitiative.OverrideName) ? CurrentlySelectedInitiative.Name : CurrentlySelectedInitiative.OverrideName, 
                                                CurrentlySelectedInitiative.HP,
                                                CurrentlySelectedInitiative.CampaignEncounterDataItemData.HP);

                MonsterInfoPanel.gameObject.SetActive(true);
                MonsterInfoPanel.DialogScrollRect.verticalNormalizedPosition = _OldPostion;

                CS_ServerSpectatorFunctions.ServerSpectatorFunctionsInstance.SendEncounterTurnChangeByGM();
                InfoActionButton.gameObject.SetActive(true);
            }
            #endregion

            #region Actions
            //Other functionality (Used to add temp HP.  We've moved this function to right click, but it may have a place somewhere in the future).

            if (InfoActionButton.gameObject.activeSelf)
            {
                // Added only when one of the branches showed the button, so an entry with no sheet
                // gets no action.
                InfoActionButton.onClick.AddListener(() =>
                {
                    StartCoroutine(RightClickOptions(CurrentlySelectedInitiative));
                });
            }

			#endregion

			yield return null;
        }

        /// <summary>
        /// Second half of opening, started as a coroutine: it adds each active Player or
        /// PlayerCampaign connection as a Friendly entry, generates the encounter if that has not
        /// been done, reloads it, and then either opens the encounter or, when only player entries
        /// exist, asks what to do about an empty encounter. Stored initiatives are reapplied here
        /// unless the module is set to recalculate them.
        /// </summary>
        private IEnumerator PopulateInitiativeScrollSelect()
        {
            //Add player Characters from the connection lists
            foreach (CS_ConnectedPlayerData _Player in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList )
            {
                // Spectators, other client types and players whose character is not active are
                // left out of the encounter.
                if ((_Player.ClientType == CS_GlobalCollections.ENUM_ClientType.Player || _Player.ClientType == CS_GlobalCollections.ENUM_ClientType.PlayerCampaign)  && _Player.CharacterIsActive)
                {
                    CS_EncounterModule.EncounterEngineData _NewInitiative = new CS_EncounterModule.EncounterEngineData();

                    //Network ID used to identify client 
                    _NewInitiative.NetworkID = _Player.NetworkID;
                    _NewInitiative.PlayerBroadcastName = _Player.PlayerBroadcastName;
                    _NewInitiative.PlayerUser = _Player.PlayerUser;

                    //Add some visual data
                    _NewInitiative.CharacterImage = _Player.CharacterImage;
                    _NewInitiative.Name = _Player.CharacterSheet.CharacterName;

                    //Add character sheet
                    _NewInitiative.CharacterSheet = _Player.CharacterSheet;

                    //Set some initial data for compatibility with other elements.
                    _NewInitiative.HP = _Player.CharacterSheet.HitStats.HitPointsLeft;
                    // Temporary hit points are not a sheet field but the value of the HitPoint
                    // stack in the character's StackData.
                    _NewInitiative.TempHP = CS_StackingModule.GetStackValue(_Player.CharacterSheet.StackData, CS_StackingModule.ENUM_StackType.HitPoint);

                    //This link the initiative to the connection net data - used for updating on character change etc.
                    _NewInitiative.ConnectedPlayerData = _Player;

                    //If we're not recalculating initiatives, apply the initiative to the distionary item now.
                    _NewInitiative.HasInitiative = false;

                    //Friendly status - NOTE THIS IS READ ONLY NOT SERIALIZED.  This will be determined by character type
                    _NewInitiative.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Friendly;

                    //If we're not recalculating the initiative, and we actually have a player initiative stored
                    if (!EncounterModule.ReCalcPlayerInitiative)
                    {
                        //Then add it in.  This function runs before "Roll for initiative") to allow for Initaitive to be rolled after scroll open if teh player does not exist.
                        //We're essentially doing a JSON link (not possible to serialize a JSON link in Unity).  Linking via Broadcast code &  BASE ID.  
                        for(int _PlayerCount = 0; _PlayerCount < EncounterModule.CampaignEncounterData.PlayerInitiatives.Count; _PlayerCount++)
                        {
                            //Force the code to exit out of the loop if we've found it (Many to few comparison).
                            if (EncounterModule.CampaignEncounterData.PlayerInitiatives[_PlayerCount].BroadcastID == _Player.PlayerBroadcastName
                            && EncounterModule.CampaignEncounterData.PlayerInitiatives[_PlayerCount].BaseCharacterID == (string.IsNullOrEmpty(_Player.CharacterSheet.ShapesRevertCharacterID) ? _Player.CharacterSheet.CharacterID : _Player.CharacterSheet.ShapesRevertCharacterID))
                            {
                                //Apply
                                _NewInitiative.Initiative = EncounterModule.CampaignEncounterData.PlayerInitiatives[_PlayerCount].Initiative;
                                // A stored initiative matches on broadcast name plus base
                                // character ID, where the base is ShapesRevertCharacterID when
                                // that is set and CharacterID otherwise. The stored InitTag comes
                                // back with it, and HasInitiative true keeps OpenEncounter from
                                // rolling for this player again.
                                _NewInitiative.InitTag = EncounterModule.CampaignEncounterData.PlayerInitiatives[_PlayerCount].InitTag;
                                _NewInitiative.HasInitiative = true;
                                break;
                            }
                        }

                    }

                    //Apply the data - This will automatically added to the full list 
                    EncounterModule.FullEncounterList.Add(_NewInitiative);
                }
            }

            //Generating random lists (Loot / Monsters) if not done.
            if (!EncounterModule.CampaignEncounterData.IsGenerated)
                yield return EncounterModule.RegenerateTheEncounter(); //New Monsters and new loot items / qty

            //Reload / recalculate the encounter
            yield return EncounterModule.ReloadTheEncounter();

            //We need to roll intiative, so open the initiative dialog before populating the scroll view
			if (EncounterModule.FullEncounterList.Count(x => x.ConnectedPlayerData == null || (x.ConnectedPlayerData.ClientType != CS_GlobalCollections.ENUM_ClientType.Player && x.ConnectedPlayerData.ClientType != CS_GlobalCollections.ENUM_ClientType.PlayerCampaign)) > 0)
				StartCoroutine(OpenEncounter(_AskSendInitiative: true));

			//Nothing was encountered:
			else
			{
				// Reached when, after generation and reload, FullEncounterList holds nothing but
				// Player or PlayerCampaign entries. The GM can close and save, message each player
				// and then close, or open the encounter anyway without the initiative question.
				ModalPanelDetails _ManagePartyDialog = new ModalPanelDetails("Nothing Encountered", "The party didn't encounter anything this time.  Send them a \"Nothing encountered\" message?");
                _ManagePartyDialog.Button1Details = new EventButtonDetails("Close", () => PressButton1CloseAndSave());
                _ManagePartyDialog.Button2Details = new EventButtonDetails("Send Message", () => 
                {
                    // Entries are ordered by NetworkID, so one message goes to each network ID
                    // even when several entries share it.
                    int LastPlayerSent = -1;
                    foreach (var Player in EncounterModule.FullEncounterList.Where(x => x.ConnectedPlayerData != null && (x.ConnectedPlayerData.ClientType == CS_GlobalCollections.ENUM_ClientType.Player || x.ConnectedPlayerData.ClientType == CS_GlobalCollections.ENUM_ClientType.PlayerCampaign)).OrderBy(x => x.NetworkID))
                    {
                        if (LastPlayerSent != Player.NetworkID)
                        {
                            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToPlayer(Player.NetworkID, _MessageString: $"<style=GMGold><b>CLOSE CALL THIS TIME<br><size=28>NOTHING ENCOUNTERED</size></b></style>");
                            LastPlayerSent = Player.NetworkID;
                        }
                    }

                    // Closing follows the message, through the same save path as the Close button.
                    PressButton1CloseAndSave();
                });
                // Opens without the "Roll for Initiative" question; player initiatives still
                // missing are rolled in OpenEncounter all the same.
                _ManagePartyDialog.Button3Details = new EventButtonDetails("Open Anyway", () => StartCoroutine(OpenEncounter(_AskSendInitiative: false)));
                CS_DialogModule.DialogController.AskQuestion(_ManagePartyDialog, true);

            }
                
        }

        /// <summary>
        /// Finishes setup: it optionally asks to send a roll-for-initiative message, rolls
        /// initiative for each player entry that has none, settles player ties, sorts the arrived
        /// entries into InitiativeList, restores the saved turn and fills the reserves list. Each
        /// dialog or roll is awaited by polling _Continue every frame, so only one prompt from here
        /// is open at a time.
        /// </summary>
        private IEnumerator OpenEncounter(bool _AskSendInitiative)
        {

			// Shared flag set by the dialog and roll callbacks; it is reset to false before each
			// wait.
			bool _Continue = false;

			// The question is skipped when the server plays alone, when stored initiatives are
			// being reused, or when the caller passed false, as "Open Anyway" does.
			if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone && EncounterModule.ReCalcPlayerInitiative && _AskSendInitiative)
			{
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Send \"Roll for Initiative Message\" to players?");
                _ModelDetails.Button1Details = new EventButtonDetails("No", () =>
                {
                    _Continue = true;
                });
                _ModelDetails.Button2Details = new EventButtonDetails("Yes Send It", () =>
                {
                    int LastPlayerSent = -1;
                    foreach (var Player in EncounterModule.FullEncounterList.Where(x => x.ConnectedPlayerData != null && (x.ConnectedPlayerData.ClientType == CS_GlobalCollections.ENUM_ClientType.Player || x.ConnectedPlayerData.ClientType == CS_GlobalCollections.ENUM_ClientType.PlayerCampaign)).OrderBy(x => x.NetworkID))
                    {
                        if(LastPlayerSent != Player.NetworkID)
                        {
                            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToPlayer(Player.NetworkID, _MessageString: $"<style=GMGold><b>ROLL FOR<br><size=42>INITIATIVE</size></b></style>");
                            LastPlayerSent = Player.NetworkID;
                        }
                    }
                    _Continue = true;
                });
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);

                //Wait for input.
                while (!_Continue)
                    yield return null;
            }
                
			//Roll Initiatives
			foreach (CS_EncounterModule.EncounterEngineData _Player in EncounterModule.FullEncounterList.Where(x => x.HasInitiative == false && x.ConnectedPlayerData != null && (x.ConnectedPlayerData.ClientType == CS_GlobalCollections.ENUM_ClientType.Player || x.ConnectedPlayerData.ClientType == CS_GlobalCollections.ENUM_ClientType.PlayerCampaign)))
			{
				// Rolled one player at a time: _Continue goes false here and the roll callback
				// sets it true, so the next roll only starts once this one has a result.
				_Continue = false;

				// The roll text is the first main roll entry's Value followed by the character's
				// initiative bonus, given a plus or minus sign by GetIntWithPlusMinusPrefix.
				CS_UtilitiesRolling.UtilitiesRollingInstance.DoRollWithManualInput($"Initiative Roll ({_Player.Name})",
                                                                                   CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[0].Value + CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_Player.CharacterSheet.CombatStats.Initiative),
																				   _SpecialSuccess: false, 
                                                                                   _ShowBooleanDialog: false,
																				   _DisplayResponse: true,
                                                                                   _IsPublic: false,
																				   _Callback: (int _Total, string _Reason, string _, string _) => 
                                                                                   {
                                                                                       _Player.Initiative = _Total;
                                                                                       // InitTag 0 marks the player as untagged, so the tie
                                                                                       // pass below considers it.
                                                                                       _Player.InitTag = 0;
                                                                                       _Player.HasInitiative = true;
                                                                                       _Continue = true;

                                                                                       //Sends results to player
                                                                                       if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone)
                                                                                           CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToPlayer(_Player.NetworkID, 
                                                                                                                                                                          _Player.ConnectedPlayerData.CharacterUniqueID,
																						                                                                                  _MessageString: $"<u><color=yellow>Your Initiative<br>{_Player.CharacterSheet.CharacterName}</color></u><br>You rolled a <color=green><b>{_Player.Initiative}</b></color>"); 
                                                                                   });

				while (!_Continue)
					yield return null;
			}

			//Roll Ties (till no ties)
			bool _DuplicateInitiatives = true;

            //Get from preference if we should always reroll
            bool _AlwaysRerollTies = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterAlwaysRerollTies;
			// Repeats until no two untagged players share both Initiative and InitTie. With the
			// setting off, the first pass settles ties by initiative bonus; since
			// _AlwaysRerollTies becomes true at the end of each pass, any tie left after that is
			// broken by rolling. Example: two players on 15 with bonuses +2 and +3 get InitTie 2
			// and 3 and the loop ends; two on 15 both with +2 tie again and roll.
			while (_DuplicateInitiatives)
			{
				// Only player entries with InitTag 0 take part, so monsters and players restored
				// with a nonzero tag are not touched here; grouping on the pair means a differing
				// InitTie separates players with equal Initiative.
				List<CS_EncounterModule.EncounterEngineData> _Duplicates = EncounterModule.FullEncounterList
							.Where(_Where => _Where.ConnectedPlayerData != null && _Where.InitTag == 0 && (_Where.ConnectedPlayerData.ClientType == CS_GlobalCollections.ENUM_ClientType.Player || _Where.ConnectedPlayerData.ClientType == CS_GlobalCollections.ENUM_ClientType.PlayerCampaign)) //Ignore Monsters
							.GroupBy(_Group => new { _Group.Initiative, _Group.InitTie }) // Group players by initiative
							.Where(_GroupCount => _GroupCount.Count() > 1) //check for double initiative
							.SelectMany(_Select => _Select).ToList();   //Take the selection of people with the same initiative, and put them into a list (override function for list)

                //There is a duplicate
				if (_Duplicates.Count > 0)
				{
					if (!_AlwaysRerollTies)
					{
						foreach (CS_EncounterModule.EncounterEngineData _Player in _Duplicates)
						{
							// The tie value becomes the character's initiative bonus, without
							// rolling.
							_Player.InitTie = _Player.CharacterSheet.CombatStats.Initiative;
                            _Player.HasInitiative = true;
						}
					}
					else
					{
						foreach (CS_EncounterModule.EncounterEngineData _Player in _Duplicates)
						{
							_Continue = false;

							// The tie roll uses the first main roll entry alone, without the
							// character's bonus, and its total goes into InitTie; Initiative
							// itself is unchanged.
							CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll(
                                                                                $"Initiative Tied: ({_Player.Name})", 
                                                                                CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[0].Value, 
                                                                                _SpecialSuccess: false,
                                                                                _AllowModifyRoll: false,
                                                                                _RetValIsReason: false, 
                                                                                _ShowBooleanDialog: false,
																				_DisplayResponse: true,
                                                                                _Callback: (int _Total, string _, string _, string _) => 
                                                                                {
                                                                                    _Player.InitTie = _Total;
                                                                                    _Player.HasInitiative = true;
                                                                                    //Sends results to player
                                                                                    if (!CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone)
                                                                                        CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.DirectMessageToPlayer(_Player.NetworkID, 
                                                                                                                                                                       _Player.ConnectedPlayerData.CharacterUniqueID,
                                                                                                                                                                       _MessageString: $"<u><color=yellow>Your Initiative<br>{_Player.CharacterSheet.CharacterName}</color></u><br>You rolled a <color=green><b>{_Player.Initiative}</b></color>");
                                                                                    _Continue = true;
                                                                                });
							while (!_Continue)
								yield return null;
						}
					}
				}
				else
					_DuplicateInitiatives = false;

				//Force retie checking from here onwards if preference set.
				_AlwaysRerollTies = true;
			}

			//Update the Tag to allow for sorting (Always use Initiative, unless there's a tie, then InitiativeTie).
			for (int i = 0; i < EncounterModule.FullEncounterList.Count; i++)
				if (EncounterModule.FullEncounterList[i].InitTag == 0)
				{
					// Untagged entries take their InitTie as InitTag, the secondary sort key;
					// entries that already had a nonzero tag keep it. InitiativeList then takes
					// each entry whose ArrivalRound has been reached, sorted by Initiative and
					// then InitTag, both descending: 15/3 comes before 15/2, which comes before
					// 12/5.
					EncounterModule.FullEncounterList[i].InitTag = EncounterModule.FullEncounterList[i].InitTie;
				}

            //Update the initiative List
            EncounterModule.InitiativeList = EncounterModule.FullEncounterList.Where(x => x.ArrivalRound <= EncounterModule.RoundNo)
                                                                               .OrderByDescending(x => x.Initiative)
                                                                               .ThenByDescending(x => x.InitTag).ToList();

            //Make this item visible
            InitScrollListView.enabled = true;
            //Ensure it's set to [0] (To do this, i have to move away from the get from file for the loop list view left / top pivots)
            InitScrollListView.InitListView(EncounterModule.InitiativeList != null ? EncounterModule.InitiativeList.Count : 0, OnGetInitiativeItemByIndex);

			//Select / highlight the current player from the last save - if the last save is outside the array length, then select [0].
            if (EncounterModule.TurnInRoundNo <= EncounterModule.InitiativeList.Count)
                EncounterModule.TurnInRoundNo = EncounterModule.CampaignEncounterData.CurrentTurnInRoundNo;
            else
                EncounterModule.TurnInRoundNo = 1;

            //Select / highlight the current player from the last save - if the last save is outside the array length, then select [0].
            SelectByIndex(EncounterModule.TurnInRoundNo - 1);
            // The selection made just above uses the saved CurrentTurnInRoundNo when the module's
            // TurnInRoundNo fits within the list and falls back to 1 otherwise; with 5 entries a
            // TurnInRoundNo of 7 restarts at index 0. The reserves list is filled afterwards from
            // the same FullEncounterList.
            DisplayTurnAndRound();

            //Initial populate the reserves list also
            PopulateReservesScrollSelect();
        }

		//Iinit Scroll, refreshes list.  Called when scrollview is initiated or refreshed
		LoopListViewItem2 OnGetInitiativeItemByIndex(LoopListView2 _ListView, int _Index)
		{
			// Row callback for the initiative view; an out-of-range index or a null entry produces
			// no row.
			if (_Index < 0 || _Index >= EncounterModule.InitiativeList.Count)
				return null;

			//launch the Encounter data - This is filled with the Join round & qty added in (Not Serialized)
			CS_EncounterModule.EncounterEngineData _EncounterEngineData = EncounterModule.InitiativeList[_Index];
            if (_EncounterEngineData == null)
                return null;

            //Hide party
            if (EncounterModule.InitiativeList[_Index].ConnectedPlayerData == null || 
                (EncounterModule.InitiativeList[_Index].ConnectedPlayerData.ClientType != CS_GlobalCollections.ENUM_ClientType.Player && EncounterModule.InitiativeList[_Index].ConnectedPlayerData.ClientType != CS_GlobalCollections.ENUM_ClientType.PlayerCampaign))
            {
                // With EncounterHideDeadBadGuys on, a non-player entry at 0 HP or less is drawn
                // with the empty prefab, so it keeps its place and index in the order but is not
                // visible. Player entries are shown whatever their HP.
                if (CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.EncounterHideDeadBadGuys && EncounterModule.InitiativeList[_Index].HP <= 0)
                    return _ListView.NewListViewItem("ListItemEmpty");
            }

            // The current turn's row uses its own prefab name, which is how the highlight is
            // drawn; SelectByIndex refreshes both old and new rows so each ends up with the right
            // prefab.
            LoopListViewItem2 item = null;

            //If item just is just for highlighting children - this is used to tell if the layout needs to be rebuilt.
            if (CurrentlySelectedInitiative != null && _Index == EncounterModule.InitiativeList.IndexOf(CurrentlySelectedInitiative))
                item = _ListView.NewListViewItem("ListItemEncounterEngineInitSelected");
            else
                item = _ListView.NewListViewItem("ListItemEncounterEngineInit");

			// Row objects can be handed back by the view again; Init runs only the first time a
			// row object is used, tracked by IsInitHandlerCalled, while SetItemData runs on every
			// call.
			CS_ListItemEncounterEngineInit itemScript = item.GetComponent<CS_ListItemEncounterEngineInit>();
            //If this item is being pulled in 1st time.
			if (item.IsInitHandlerCalled == false)
			{
				item.IsInitHandlerCalled = true;
				itemScript.Init();
			}

            //Right Click Opens Action Dialog
			UnityEngine.Events.UnityAction<CS_EncounterModule.EncounterEngineData> foreach_dialogAction = (x) =>
			{
				// Right click opens the stats menu for the row's entry without changing the
				// current turn.
				StartCoroutine(RightClickOptions(x));
			};

            //Left Click Populates Info Panel
			UnityEngine.Events.UnityAction<CS_EncounterModule.EncounterEngineData> foreach_infoAction = (x) =>
			{
                // Left click shows that entry in the popup panel and leaves the current-turn panel
                // alone.
                PopupInfoEngineData = x;
                StartCoroutine(SetInfoPopupPanel(_KeepPosition: false));
			};

			// The bool flags the row as the current turn; the index and IsGMMode are passed on for
			// the row to use.
			if (CurrentlySelectedInitiative != null && _Index == EncounterModule.InitiativeList.IndexOf(CurrentlySelectedInitiative))
				itemScript.SetItemData(_EncounterEngineData, foreach_dialogAction, foreach_infoAction, true, _Index, IsGMMode);
			else
				itemScript.SetItemData(_EncounterEngineData, foreach_dialogAction, foreach_infoAction, false, _Index, IsGMMode);

            return item;
		}


        //Reserves Control
        //--------------------------------------------------
        private void PopulateReservesScrollSelect()
        {
			//Update the initiative List (whenever turn change we need to clear the list down and re-bring in the NPCs)
			EncounterModule.ReservesList = EncounterModule.FullEncounterList.Where(x => x.ArrivalRound > EncounterModule.RoundNo).OrderByDescending(x => x.ArrivalRound).ThenByDescending(x => x.Initiative).ThenByDescending(x => x.InitTag).ToList();

			//Make this item visible
			ResScrollListView.enabled = true;
			//Ensure it's set to [0] (To do this, i have to move away from the get from file for the loop list view left / top pivots)
			ResScrollListView.InitListView(EncounterModule.ReservesList != null ? EncounterModule.ReservesList.Count : 0, OnGetReservesItemByIndex);

            //If there are items within the 
            if(EncounterModule.ReservesList != null && EncounterModule.ReservesList.Count > 0)
			    //Move scroll view to 1st monster
			    ResScrollListView.MovePanelToItemIndex(0, 0);
            else
                CurrentlySelectedReserve = null;
		}

		//Reeserves Scroll, refreshes list.  Called when scrollview is initiated or refreshed
		LoopListViewItem2 OnGetReservesItemByIndex(LoopListView2 _ListView, int _Index)
		{
			// The same pattern for ReservesList, which PopulateReservesScrollSelect builds from
			// entries arriving after the current round, sorted by ArrivalRound, then Initiative,
			// then InitTag, all descending, so the latest arrivals sit at the top.
			if (_Index < 0 || _Index >= EncounterModule.ReservesList.Count)
				return null;

			//launch the Encounter data - This is filled with the Join round & qty added in (Not Serialized)
			CS_EncounterModule.EncounterEngineData _EncounterEngineData = EncounterModule.ReservesList[_Index];
			if (_EncounterEngineData == null)
				return null;

			LoopListViewItem2 item = null;

			//If item just is just for highlighting children - this is used to tell if the layout needs to be rebuilt.
			if (CurrentlySelectedReserve != null && _Index == EncounterModule.ReservesList.IndexOf(CurrentlySelectedReserve))
				item = _ListView.NewListViewItem("ListItemEncounterEngineResSelected");
			else
				item = _ListView.NewListViewItem("ListItemEncounterEngineRes");

			CS_ListItemEncounterEngineRes itemScript = item.GetComponent<CS_ListItemEncounterEngineRes>();
			//If this item is being pulled in 1st time.
			if (item.IsInitHandlerCalled == false)
			{
				item.IsInitHandlerCalled = true;
				itemScript.Init();
			}

			//Right Click Opens Action Dialog
			UnityEngine.Events.UnityAction<CS_EncounterModule.EncounterEngineData> foreach_dialogAction = (x) =>
			{
				// Right click on a reserve first updates the highlight and then opens the same
				// stats menu as the initiative rows.
				CS_DebugModule.Debug("RES RIGHT CLICKED FOR: " + x.Name);

                //Toggle highlight logic
                int _LastCharacterIndex = EncounterModule.ReservesList.IndexOf(CurrentlySelectedReserve);
                // Clicking the highlighted reserve clears the highlight; clicking another one
                // moves it there. Both the new and the old row are refreshed so only one stays
                // highlighted.
                if (_LastCharacterIndex != EncounterModule.ReservesList.IndexOf(x))
                    CurrentlySelectedReserve = x;
                else
                    CurrentlySelectedReserve = null;

                //Refresh list item
                ResScrollListView.RefreshItemByItemIndex(EncounterModule.ReservesList.IndexOf(CurrentlySelectedReserve));
                //Refresh last character data (if it was highlighted, and stop a double highlight going on)
				ResScrollListView.RefreshItemByItemIndex(_LastCharacterIndex);
                //-----------------

				StartCoroutine(RightClickOptions(x));
			};

			//Left Click Populates Info Panel
			UnityEngine.Events.UnityAction<CS_EncounterModule.EncounterEngineData> foreach_infoAction = (x) =>
			{
                // Left click applies the same toggle and then shows the entry in the popup panel,
                // even when the click has just cleared the highlight.
                CS_DebugModule.Debug("RES LEFT CLICKED FOR: " + x.Name);
				//Toggle highlight logic
				int _LastCharacterIndex = EncounterModule.ReservesList.IndexOf(CurrentlySelectedReserve);
				if (_LastCharacterIndex != EncounterModule.ReservesList.IndexOf(x))
					CurrentlySelectedReserve = x;
				else
					CurrentlySelectedReserve = null;

				//Refresh list item
				ResScrollListView.RefreshItemByItemIndex(EncounterModule.ReservesList.IndexOf(CurrentlySelectedReserve));
				//Refresh last character data (if it was highlighted, and stop a double highlight going on)
				ResScrollListView.RefreshItemByItemIndex(_LastCharacterIndex);
				//-----------------

                PopupInfoEngineData = x;
                StartCoroutine(SetInfoPopupPanel(_KeepPosition: false));
			};

			if (CurrentlySelectedReserve != null && _Index == EncounterModule.ReservesList.IndexOf(CurrentlySelectedReserve))
				itemScript.SetItemData(_EncounterEngineData, foreach_dialogAction, foreach_infoAction, true, _Index, IsGMMode);
			else
				itemScript.SetItemData(_EncounterEngineData, foreach_dialogAction, foreach_infoAction, false, _Index, IsGMMode);

			return item;
		}

        #endregion


        //Right Click Functions
        //--------------------------------------------------
        private void GetNewHitPoints(ref int _NewHP, ref int _NewTempHP, int _NewValue, int _OriginalValue, bool _ChangingTemp)
        {
            // Sets the two by-ref values from a prompt result. Changing temporary HP simply
            // replaces it. Otherwise a drop in HP is taken from temporary HP first and only the
            // rest from HP; a rise, or any change with no temporary HP, sets HP to the entered
            // value. Example: HP 20, temp 5, entered 12 is a drop of 8: temp 5 is used up and HP
            // becomes 20 - 3 = 17. Entered 18 with temp 5: a drop of 2, temp 3, HP stays 20.
            if (_ChangingTemp)
            {
                _NewTempHP = _NewValue;
            }
            else
            {
                //Calculate the difference between the old value and the new value if we are removing hit points
                int _DifferenceBetween = _NewValue - _OriginalValue;
                // _DifferenceBetween below 0 means damage; healing leaves temporary HP as it is.
                if (_NewTempHP > 0 && _DifferenceBetween < 0)
                {
                    int _Difference = Mathf.Abs(_DifferenceBetween);
                    int _RemainderToRemove = _Difference;

                    if (_NewTempHP > _RemainderToRemove)
                        _NewTempHP = _NewTempHP - _RemainderToRemove;
                    else
                    {
                        // An equal drop also lands here: temp 5 and a drop of 5 leave a remainder
                        // of 0, so temp becomes 0 and HP is unchanged.
                        _RemainderToRemove -= _NewTempHP;
                        _NewTempHP = 0;
                        // _NewHP is the sheet's HitPointsLeft passed by ref from ChangeHP, so the
                        // reduction lands on the sheet directly.
                        _NewHP = _NewHP - _RemainderToRemove;
                    }
                }
                //Straight Update
                else
                {
                    // Healing replaces HP outright; ChangeHP clamps it to the maximum afterwards.
                    _NewHP = _NewValue;
                }

            }
        }

        /// <summary>
        /// Popup counterpart of SetInfoPanel, for PopupInfoEngineData instead of the current turn.
        /// It sends no network messages, shows the popup close and panel buttons, and enables the
        /// selected-entry big view button once a panel is filled. A null PopupInfoEngineData ends
        /// it at once.
        /// </summary>
        private IEnumerator SetInfoPopupPanel(bool _KeepPosition)
        {
            if (PopupInfoEngineData == null)
                yield break;

			#region Hiding
			// Hidden and cleared first, so listeners from an earlier entry do not stack on the
			// popup action button.
			CharacterNPCInfoPopUpPanel.gameObject.SetActive(false);
			MonsterInfoPopUpPanel.gameObject.SetActive(false);
			InfoPopupActionButton.gameObject.SetActive(false);
			InfoPopupActionButton.onClick.RemoveAllListeners();
			#endregion

			#region Showing
			float _OldPostion = 0;
			if (PopupInfoEngineData.CharacterSheet != null)
			{
				if (_KeepPosition)
					_OldPostion = CharacterNPCInfoPanel.DialogScrollRect.verticalNormalizedPosition; //Hack it back to the same position
				else
					_OldPostion = 1;    //Full View


				//Display anything from the initiative
				CharacterNPCInfoPopUpPanel.PopulatePanel(_NetworkID: PopupInfoEngineData.NetworkID,
													_CharacterDetailData: PopupInfoEngineData.CharacterSheet,
													_CharacterImage: PopupInfoEngineData.CharacterImage);

				CharacterNPCInfoPopUpPanel.gameObject.SetActive(true);
				CharacterNPCInfoPanel.DialogScrollRect.verticalNormalizedPosition = _OldPostion;

				InfoPanelPopUpCloseButton.gameObject.SetActive(true);
				InfoPanelPopUpButton.gameObject.SetActive(true);
                InfoPopupActionButton.gameObject.SetActive(true);

                // The selected-entry big view button becomes usable only once a popup panel holds
                // data.
                OpenBigViewSelectedButton.interactable = true;
			}
			else if (PopupInfoEngineData.NPCSheet != null)
			{
				// The NPC's data is loaded before the panel is filled, as in SetInfoPanel.
				yield return CS_GlobalData.GlobalDataInstance.LoadNPCData(PopupInfoEngineData.NPCSheet.CharacterID, PopupInfoEngineData.NPCSheet.CharacterName);

				if (_KeepPosition)
					_OldPostion = CharacterNPCInfoPanel.DialogScrollRect.verticalNormalizedPosition; //Hack it back to the same position
				else
					_OldPostion = 1;    //Full View

				//Display anything from the initiative
				CharacterNPCInfoPopUpPanel.PopulatePanel(_NetworkID: -1,
													_CharacterDetailData: PopupInfoEngineData.NPCSheet,
													_CharacterImage: PopupInfoEngineData.CharacterImage);

				CharacterNPCInfoPopUpPanel.gameObject.SetActive(true);
				CharacterNPCInfoPanel.DialogScrollRect.verticalNormalizedPosition = _OldPostion;

				InfoPanelPopUpCloseButton.gameObject.SetActive(true);
				InfoPanelPopUpButton.gameObject.SetActive(true);
				InfoPopupActionButton.gameObject.SetActive(true);

				OpenBigViewSelectedButton.interactable = true;
			}
			else if (PopupInfoEngineData.MonsterSheet != null)
			{
				if (_KeepPosition)
					_OldPostion = MonsterInfoPopUpPanel.DialogScrollRect.verticalNormalizedPosition; //Hack it back to the same position
				else
					_OldPostion = 1;    //Full View

				//Display anything from the initiative
				MonsterInfoPopUpPanel.PopulatePanel(PopupInfoEngineData.MonsterSheet, true, false, false, true,
												string.IsNullOrEmpty(PopupInfoEngineData.OverrideName) ? PopupInfoEngineData.Name : PopupInfoEngineData.OverrideName,
												PopupInfoEngineData.HP, PopupInfoEngineData.CampaignEncounterDataItemData.HP);

				MonsterInfoPopUpPanel.gameObject.SetActive(true);
				MonsterInfoPopUpPanel.DialogScrollRect.verticalNormalizedPosition = _OldPostion;

				InfoPanelPopUpCloseButton.gameObject.SetActive(true);
				InfoPanelPopUpButton.gameObject.SetActive(true);
				InfoPopupActionButton.gameObject.SetActive(true);

				OpenBigViewSelectedButton.interactable = true;
			}
			#endregion

			#region Actions
			//Other functionality (Used to add temp HP.  We've moved this function to right click, but it may have a place somewhere in the future).

			if (InfoPopupActionButton.gameObject.activeSelf)
			{
				// The action opens the stats menu for whatever PopupInfoEngineData holds when the
				// button is pressed.
				InfoPopupActionButton.onClick.AddListener(() =>
				{
					StartCoroutine(RightClickOptions(PopupInfoEngineData));
				});
			}

			#endregion

			yield return null;
        }

		/// <summary>
		/// Builds the stats menu for one entry. The slots depend on the sheet: characters get
		/// Conditions and a temporary HP button, NPCs get their NPC sheet and the same temporary HP
		/// button, grouped monsters get Change Qty; every entry gets the HP change button and
		/// "More". "More" offers Allegiance, for monsters also Rename and a maximum HP button, plus
		/// "Even More" with Initiative and Remove. Each choice starts its own coroutine or dialog;
		/// the menu itself does not wait for it.
		/// </summary>
		private IEnumerator RightClickOptions(CS_EncounterModule.EncounterEngineData _ClickedEngineData)
		{
            //Header (Name of character)
            string _EntryType = _ClickedEngineData.CharacterSheet != null ? "Character" : (_ClickedEngineData.NPCSheet != null ? "NPC" : "Monster");
            ModalPanelDetails _RightClickOptions = new ModalPanelDetails("", $"Change {_EntryType} encounter stats?");

            if (_ClickedEngineData.CharacterSheet != null)
            {
                _RightClickOptions.Button1Details = new EventButtonDetails("Conditions", () =>
                {
                    ChangeConditions(_ClickedEngineData);
                });

                // Labelled from MainCommonAttributes[11]; it opens ChangeHP with _ChangingTempHP
                // true.
                _RightClickOptions.Button2Details = new EventButtonDetails($"Add {CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[11]}", () =>
                {
                    ChangeHP(_ClickedEngineData, _ChangingTempHP: true);
                });

            }
            else if (_ClickedEngineData.NPCSheet != null)
            {
                // The NPC's data is loaded before the menu is shown, so the NPC sheet button opens
                // loaded data.
                yield return CS_GlobalData.GlobalDataInstance.LoadNPCData(_ClickedEngineData.NPCSheet.CharacterID, _ClickedEngineData.NPCSheet.CharacterName);

                _RightClickOptions.Button1Details = new EventButtonDetails("NPC Sheet", () =>
                {
                    // The encounter is saved before the NPC sheet opens, and the sheet gets this
                    // encounter's ElementID with _FromEncounter true.
                    EncounterModule.SaveCampaignEncounter();
                    StartCoroutine(CS_CampaignQuickControls.CampaignQuickControlsInstance.OpenNPCSheet(_ClickedEngineData.NPCSheet,
                                                                                          _FromEncounter: true,
                                                                                          EncounterModule.CampaignEncounterData.ElementID));
                });

                _RightClickOptions.Button2Details = new EventButtonDetails($"Add {CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[11]}", () =>
                {
                    ChangeHP(_ClickedEngineData, _ChangingTempHP: true);
                });

            }                           
            else if(_ClickedEngineData.MonsterSheet != null && _ClickedEngineData.CampaignEncounterDataItemData.GroupTogether)
            {
                _RightClickOptions.Button2Details = new EventButtonDetails("Change Qty", () =>
				{
                    StartCoroutine(ChangeQty(_ClickedEngineData));
                });
            }

            // The HP change shared by all sheet types; it opens ChangeHP with _ChangingTempHP
            // false.
            _RightClickOptions.Button3Details = new EventButtonDetails($"{CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9]}", () =>
            {
                ChangeHP(_ClickedEngineData, _ChangingTempHP: false);
            });

            _RightClickOptions.Button4Details = new EventButtonDetails("More", () =>
            {
                ModalPanelDetails _AdditionalOptions = new ModalPanelDetails("", "Additional Options");
                _AdditionalOptions.Button1Details = new EventButtonDetails("Allegiance", () =>
                {
                    StartCoroutine(ChangeAllegiance(_ClickedEngineData));
                });

                // Rename and the maximum HP button are offered only for monster entries.
                if (_ClickedEngineData.MonsterSheet != null)
                {
                    _AdditionalOptions.Button2Details = new EventButtonDetails("Rename", () =>
                    {
                        StartCoroutine(ChangeTheName(_ClickedEngineData));
                    });

                    _AdditionalOptions.Button3Details = new EventButtonDetails($"Max {CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9]}", () =>
                    {
                        StartCoroutine(ChangeTheMaxHP(_ClickedEngineData));
                    });
                }

                _AdditionalOptions.Button4Details = new EventButtonDetails("Even More", () =>
                {
                    ModalPanelDetails _ExtraOptions = new ModalPanelDetails("", "Even More Additional Options");
                    _ExtraOptions.Button1Details = new EventButtonDetails("Initiative", () =>
                    {
                        StartCoroutine(ChangeInitiative(_ClickedEngineData));
                    });

                    // Removal sits two menus deep and still asks for confirmation in
                    // RemoveEncounterLine.
                    _ExtraOptions.Button4Details = new EventButtonDetails("Remove", () =>
                    {
                        RemoveEncounterLine(_ClickedEngineData);
                    });
                    CS_DialogModule.DialogController.AskQuestion(_ExtraOptions, false);

                });

                CS_DialogModule.DialogController.AskQuestion(_AdditionalOptions, false);
            });

			CS_DialogModule.DialogController.AskQuestion(_RightClickOptions, false);
		}

        //UI Open
        //--------------------------------------------------
        private void ToggleBigView(bool _OpenCurrentInitiative)
        {
            // Flips the popup first, then acts on its new state: closed means restore a panel,
            // open means move one in. _OpenCurrentInitiative only matters when opening.
            BigViewPopup.SetActive(!BigViewPopup.activeSelf);
            if(!BigViewPopup.activeSelf)
            {
                //CLOSING BIG POPUP VIEW
                CS_DebugModule.Debug("Big View Deactivated");
                // Each case returns the moved panel under the button it belongs to, as that
                // button's first child; None means nothing was moved.
                switch (CurrentBigView)
                {
                    case ENUM_CurrentBigView.None:
                        break;
                    case ENUM_CurrentBigView.CurrentMonster:
                        MonsterInfoPanel.transform.SetParent(InfoPanelButton.transform, false);
                        MonsterInfoPanel.transform.SetAsFirstSibling();
                        break;
                    case ENUM_CurrentBigView.CurrentNPCPlayer:
                        CharacterNPCInfoPanel.transform.SetParent(InfoPanelButton.transform, false);
                        CharacterNPCInfoPanel.transform.SetAsFirstSibling();
                        break;
                    case ENUM_CurrentBigView.SelectedMonster:
                        MonsterInfoPopUpPanel.transform.SetParent(InfoPanelPopUpButton.transform, false);
                        MonsterInfoPopUpPanel.transform.SetAsFirstSibling();
                        break;
                    case ENUM_CurrentBigView.SelectedNPCPlayer:
                        CharacterNPCInfoPopUpPanel.transform.SetParent(InfoPanelPopUpButton.transform, false);
                        CharacterNPCInfoPopUpPanel.transform.SetAsFirstSibling();
                        break;
                }
                CurrentBigView = ENUM_CurrentBigView.None;
            }
            //OPENING BIG POPUP VIEW
            else
            {
                if (_OpenCurrentInitiative)
                {
                    CS_DebugModule.Debug("Current Selected: " + (CharacterNPCInfoPanel.gameObject.activeSelf ? "Character / NPC" : "Monster"));
                    // Whichever current-turn panel is active is moved; when the character/NPC
                    // panel is inactive the monster panel is taken, even if SetInfoPanel showed
                    // nothing.
                    if (CharacterNPCInfoPanel.gameObject.activeSelf)
                    {
                        CurrentBigView = ENUM_CurrentBigView.CurrentNPCPlayer;
                        // SetParent with false keeps the panel's local transform values instead of
                        // its world position.
                        CharacterNPCInfoPanel.transform.SetParent(BigViewDisplayArea.transform, false);
                    }
                    else
                    {
                        CurrentBigView = ENUM_CurrentBigView.CurrentMonster;
                        MonsterInfoPanel.transform.SetParent(BigViewDisplayArea.transform, false);
                    }
                }
                else
                {
                    CS_DebugModule.Debug("Selected Selected: " + (CharacterNPCInfoPopUpPanel.gameObject.activeSelf ? "Character / NPC" : "Monster"));
                    // The same choice for the popup panels of the clicked entry.
                    if (CharacterNPCInfoPopUpPanel.gameObject.activeSelf)
                    {
                        CurrentBigView = ENUM_CurrentBigView.SelectedNPCPlayer;
                        CharacterNPCInfoPopUpPanel.transform.SetParent(BigViewDisplayArea.transform, false);
                    }
                    else
                    {
                        CurrentBigView = ENUM_CurrentBigView.SelectedMonster;
                        MonsterInfoPopUpPanel.transform.SetParent(BigViewDisplayArea.transform, false);
                    }
                }
            }
        }

        /// <summary>
        /// Asks before removing. Removal drops the entry's item from the stored encounter and the
        /// entry from FullEncounterList, has the module rebuild its lists, redraws both panels in
        /// place and saves. Cancel does nothing.
        /// </summary>
        private void RemoveEncounterLine(CS_EncounterModule.EncounterEngineData _ClickedEngineData)
        {
            ModalPanelDetails _RemoveConfirm = new ModalPanelDetails("Remove Encounter Line", $"Do you want to remove {(string.IsNullOrEmpty(_ClickedEngineData.OverrideName) ? _ClickedEngineData.Name : _ClickedEngineData.OverrideName)}?");
            _RemoveConfirm.Button1Details = new EventButtonDetails("Remove", () =>
            {
                // Both the stored item and the engine entry are removed, so the saved encounter
                // and the shown lists agree after the save below.
                EncounterModule.CampaignEncounterData.EncounterItems.Remove(_ClickedEngineData.CampaignEncounterDataItemData);
                EncounterModule.FullEncounterList.Remove(_ClickedEngineData);
                EncounterModule.RefreshAllLists();
                StartCoroutine(SetInfoPanel(_KeepPosition: true));
                StartCoroutine(SetInfoPopupPanel(_KeepPosition: true));
                EncounterModule.SaveCampaignEncounter();
            });
            _RemoveConfirm.Button2Details = new EventButtonDetails("Cancel", () => { });

            CS_DialogModule.DialogController.AskQuestion(_RemoveConfirm, true);
        }

        /// <summary>
        /// Maximum HP editor for monster entries; other entries end at once. The prompt text uses
        /// {1} for the old and {0} for the new value, filled in by GetQuickIntAdv. "Set Max"
        /// changes only the maximum; the (+/-) button also moves current HP by the same amount.
        /// Example: max 30, current 20, entering 40 with (+/-) gives a change of 10, so current 30
        /// and max 40. Rows and panels are refreshed after any button, Cancel included.
        /// </summary>
        private IEnumerator ChangeTheMaxHP(CS_EncounterModule.EncounterEngineData _ClickedEngineData)
        {
            DS_MonstersJSON.DS_MonsterData _CurrentMonster;
            bool _Continue = false;
            if (_ClickedEngineData.MonsterSheet != null)
				_CurrentMonster = _ClickedEngineData.MonsterSheet;
			else
				yield break;

            ModalPanelDetails<UnityAction<int>> _ModelDetails = new ModalPanelDetails<UnityAction<int>>("Enter New Max " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9], "Change Max " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9] + " from <color=yellow>{1}</color> to <color=yellow>{0}</color>?");
            _ModelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int _) =>
            {
                _Continue = true;
            });

            // Revert is offered only when the encounter maximum differs from the monster sheet's
            // HP.
            if(_ClickedEngineData.CampaignEncounterDataItemData.HP != _CurrentMonster.HP)
            {
                _ModelDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Revert", (int _) =>
                {
                    // Reverting lowers current HP to the sheet value only when it would exceed it:
                    // sheet 25 with HPLeft 28 becomes 25, while HPLeft 20 stays 20.
                    if (_ClickedEngineData.CampaignEncounterDataItemData.HPLeft > _CurrentMonster.HP)
                    {
                        _ClickedEngineData.HP = _CurrentMonster.HP;
                        _ClickedEngineData.CampaignEncounterDataItemData.HPLeft = _CurrentMonster.HP;
                    }

                    _ClickedEngineData.CampaignEncounterDataItemData.HP = _CurrentMonster.HP;

                    _Continue = true;
                });
            }

            _ModelDetails.Button3Details = new EventButtonDetails<UnityAction<int>>("Set Max " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9], (int _NewMaxHP) =>
            {
                _ClickedEngineData.CampaignEncounterDataItemData.HP = _NewMaxHP;
                _Continue = true;
            });

            _ModelDetails.Button4Details = new EventButtonDetails<UnityAction<int>>("Set Max " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9] + " (+/-)", (int _NewMaxHP) =>
            {
                // Can be negative: lowering the maximum from 30 to 22 subtracts 8 from current HP
                // and from HPLeft.
                var _Change = _NewMaxHP - _ClickedEngineData.CampaignEncounterDataItemData.HP;

                //Increase 
                _ClickedEngineData.HP += _Change;
                _ClickedEngineData.CampaignEncounterDataItemData.HPLeft += _Change;
                _ClickedEngineData.CampaignEncounterDataItemData.HP = _NewMaxHP;

                _Continue = true;
            });

            // The prompt starts at the encounter maximum and allows 0 up to int.MaxValue.
            CS_DialogModule.DialogController.GetQuickIntAdv(_ModelDetails, _ClickedEngineData.CampaignEncounterDataItemData.HP, 0, int.MaxValue);

            //wait for input
            while (!_Continue)
                yield return null;

            // IndexOf gives -1 for a list that does not hold the entry; both lists are refreshed
            // since the entry may sit in either.
            InitScrollListView.RefreshItemByItemIndex(EncounterModule.InitiativeList.IndexOf(_ClickedEngineData));
            ResScrollListView.RefreshItemByItemIndex(EncounterModule.ReservesList.IndexOf(_ClickedEngineData));

            StartCoroutine(SetInfoPanel(_KeepPosition: true));
            StartCoroutine(SetInfoPopupPanel(_KeepPosition: true));
        }

        /// <summary>
        /// The menu offers Rename only for monsters, but the name source also covers character and
        /// NPC sheets; an entry without a sheet ends at once. The override is written to the engine
        /// entry and to the stored item so it is saved with the encounter; "Original Name" clears
        /// both to empty, after which the displays fall back to Name.
        /// </summary>
        private IEnumerator ChangeTheName(CS_EncounterModule.EncounterEngineData _ClickedEngineData)
        {
            bool _Continue = false;
            string _CurrentName;
            if (_ClickedEngineData.CharacterSheet != null)
                _CurrentName = _ClickedEngineData.CharacterSheet.CharacterName;
            else if (_ClickedEngineData.NPCSheet != null)
                _CurrentName = _ClickedEngineData.NPCSheet.CharacterName;
            else if (_ClickedEngineData.MonsterSheet != null)
                _CurrentName = _ClickedEngineData.Name;
            else
                yield break;

            ModalPanelDetails _ModelDetails = new ModalPanelDetails("Enter New Name", _CurrentName);
            _ModelDetails.Button1Details = new EventButtonDetails("Cancel", () =>
            {
                _Continue = true;
            });
            _ModelDetails.Button2Details = new EventButtonDetails("Original Name", () =>
            {
                _ClickedEngineData.OverrideName = string.Empty;
                _ClickedEngineData.CampaignEncounterDataItemData.OverrideName = string.Empty;
                _Continue = true;
            });
            // The text callback is the third argument and receives the typed name; the plain
            // action is left empty.
            _ModelDetails.Button3Details = new EventButtonDetails("Save New Name", () => { }, (string x) =>
            {
                _ClickedEngineData.OverrideName = x;
                _ClickedEngineData.CampaignEncounterDataItemData.OverrideName = x;
                _Continue = true;
            });

            // Single-line standard text input, with the current name as the prompt's content text.
            CS_DialogModule.DialogController.GetInput(_ModelDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);

            //wait for input
            while (!_Continue)
                yield return null;

            InitScrollListView.RefreshItemByItemIndex(EncounterModule.InitiativeList.IndexOf(_ClickedEngineData));
            ResScrollListView.RefreshItemByItemIndex(EncounterModule.ReservesList.IndexOf(_ClickedEngineData));

            StartCoroutine(SetInfoPanel(_KeepPosition: true));
            StartCoroutine(SetInfoPopupPanel(_KeepPosition: true));
        }

        /// <summary>
        /// Grouped monster quantity. The new value goes to Qty and the stored QtyLeft, and the name
        /// is rebuilt with the count, e.g. "Wolf" at 4 becomes "Wolf (Qty: 4)", the override name
        /// being used as the base when set. The range is 0 to int.MaxValue, starting at QtyLeft.
        /// Only the rows are refreshed afterwards, not the info panels.
        /// </summary>
        private IEnumerator ChangeQty(CS_EncounterModule.EncounterEngineData _ClickedEngineData)
        {
            bool _Continue = false;
            ModalPanelDetails<UnityAction<int>> _ModelDetails = new ModalPanelDetails<UnityAction<int>>("", "Change \"Grouped Quantity\" of " + (string.IsNullOrEmpty(_ClickedEngineData.OverrideName) ? _ClickedEngineData.Name : _ClickedEngineData.OverrideName) + "?<br>from <color=yellow>{1}</color> to <color=yellow>{0}</color>?");
            _ModelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int _Initiative) =>
            {
                _Continue = true;
            });
            _ModelDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Change Qty", (int _NewQty) =>
            {
                _ClickedEngineData.Qty = _NewQty;
                _ClickedEngineData.CampaignEncounterDataItemData.QtyLeft = _NewQty;
                _ClickedEngineData.Name = string.Format("{0} (Qty: {1})", string.IsNullOrEmpty(_ClickedEngineData.OverrideName) ? _ClickedEngineData.Name : _ClickedEngineData.OverrideName, _NewQty);

                _Continue = true;
            });
            CS_DialogModule.DialogController.GetQuickIntAdv(_ModelDetails, _ClickedEngineData.CampaignEncounterDataItemData.QtyLeft, 0, int.MaxValue);

            //wait for input
            while (!_Continue)
                yield return null;


            InitScrollListView.RefreshItemByItemIndex(EncounterModule.InitiativeList.IndexOf(_ClickedEngineData));
            ResScrollListView.RefreshItemByItemIndex(EncounterModule.ReservesList.IndexOf(_ClickedEngineData));
        }

        /// <summary>
        /// Friend, Neutral or Enemy; closing the dialog continues without a change. The status also
        /// goes to the stored item when the entry has one. Allegiance feeds the skip-dead rule in
        /// MoveCurrentPosition and the XP count in CalculateExperience.
        /// </summary>
        private IEnumerator ChangeAllegiance(CS_EncounterModule.EncounterEngineData _ClickedEngineData)
        {
            bool _Continue = false;
            ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Change Allegiance?");
            _ModelDetails.CloseDetails = new EventButtonDetails("", () =>
            {
                _Continue = true;
            });
            _ModelDetails.Button1Details = new EventButtonDetails("Friend", () =>
            {
                _ClickedEngineData.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Friendly;
                if (_ClickedEngineData.CampaignEncounterDataItemData != null)
                    _ClickedEngineData.CampaignEncounterDataItemData.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Friendly;
                _Continue = true;
            });
            _ModelDetails.Button2Details = new EventButtonDetails("Neutral", () =>
            {
                _ClickedEngineData.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Neutral;
                if (_ClickedEngineData.CampaignEncounterDataItemData != null)
                    _ClickedEngineData.CampaignEncounterDataItemData.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Neutral;
                _Continue = true;
            });
            _ModelDetails.Button3Details = new EventButtonDetails("Enemy", () =>
            {
                _ClickedEngineData.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Enemy;
                if (_ClickedEngineData.CampaignEncounterDataItemData != null)
                    _ClickedEngineData.CampaignEncounterDataItemData.FriendlyStatus = CS_GlobalCollections.FriendlyStatus.Enemy;
                _Continue = true;
            });

            CS_DialogModule.DialogController.AskQuestion(_ModelDetails, false);

            //wait for input
            while (!_Continue)
                yield return null;


            InitScrollListView.RefreshItemByItemIndex(EncounterModule.InitiativeList.IndexOf(_ClickedEngineData));
            ResScrollListView.RefreshItemByItemIndex(EncounterModule.ReservesList.IndexOf(_ClickedEngineData));

        }

        /// <summary>
        /// Sets a new initiative on the entry and on its stored item. Unless cancelled, the module
        /// rebuilds its lists, so the entry moves to its new place in the order, the encounter is
        /// saved, and SelectByIndex reselects by turn position: the turn stays at TurnInRoundNo
        /// while the entry on it may change.
        /// </summary>
        private IEnumerator ChangeInitiative(CS_EncounterModule.EncounterEngineData _ClickedEngineData)
        {
            bool _Continue = false;
            // _Cancel is needed because both buttons set _Continue.
            bool _Cancel = false;
            ModalPanelDetails<UnityAction<int>> _ModelDetails = new ModalPanelDetails<UnityAction<int>>(_ClickedEngineData.Name, "What do you want to change the initiative to?<br>from <color=yellow>{1}</color> to <color=yellow>{0}</color>?");
            _ModelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int _Initiative) =>
			{
				_Cancel = true;
				_Continue = true;
            });
            _ModelDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Change Initiative", (int _Initiative) =>
            {
                if (_ClickedEngineData.CampaignEncounterDataItemData != null)
                    _ClickedEngineData.CampaignEncounterDataItemData.Initiative = _Initiative;

                _ClickedEngineData.Initiative = _Initiative;

                _Continue = true;
            });
            
            // Bounded by int.MinValue and int.MaxValue, so negative initiatives are accepted.
            CS_DialogModule.DialogController.GetQuickIntAdv(_ModelDetails, _ClickedEngineData.Initiative, int.MinValue, int.MaxValue);

            //wait for input
            while (!_Continue)
                yield return null;

            //Not cancel
            if (!_Cancel)
            {
                //Refresh
                EncounterModule.RefreshAllLists();

                //Save
                EncounterModule.SaveCampaignEncounter();

                //Set data
                SelectByIndex(EncounterModule.TurnInRoundNo - 1);
            }
        }

        /// <summary>
        /// Condition editor for characters and NPCs; monsters and entries without a sheet return.
        /// Existing conditions are read from the Condition entries of the sheet's StackData, the
        /// first string of each. Saving adds each selected condition not already stacked and
        /// removes Condition entries no longer selected, then, on a server with connected players,
        /// sends the selection to the client, redraws both panels in place and refreshes the row.
        /// </summary>
        private void ChangeConditions(CS_EncounterModule.EncounterEngineData _ClickedEngineData)
		{
			SellaTro.Data.DS_CharacterSingleJSON.DS_CharacterDetailData _CharacterDetailData = null;
			if (_ClickedEngineData.CharacterSheet != null)
			{
				_CharacterDetailData = _ClickedEngineData.CharacterSheet;
			}
			else if (_ClickedEngineData.NPCSheet != null)
			{
				_CharacterDetailData = _ClickedEngineData.NPCSheet;
			}
            else if (_ClickedEngineData.MonsterSheet != null)
            {
                //monsters don't have conditions, so return
                return;
            }
            else
                return;

			string _JustCharacterName = _CharacterDetailData.CharacterName;

			List<string> _ExistingConditions = new List<string>();
			
			foreach (CS_StackingModule.DS_StackData _StackData in _CharacterDetailData.StackData)
				if (_StackData.StackID == CS_StackingModule.ENUM_StackType.Condition)
					_ExistingConditions.Add(_StackData.GetStringFromArray(0));

			ModalPanelDetails<UnityAction<List<DS_ConditionsJSON.DS_ConditionData>>> _ModelDetails = new ModalPanelDetails<UnityAction<List<DS_ConditionsJSON.DS_ConditionData>>>("Condition Compendium", "Condition Compendium");
			// Cancel leaves the sheet untouched.
			_ModelDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_ConditionsJSON.DS_ConditionData>>>("Cancel", (List<DS_ConditionsJSON.DS_ConditionData> _Conditions) =>
			{
			});
			_ModelDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_ConditionsJSON.DS_ConditionData>>>("Save Conditions", (List<DS_ConditionsJSON.DS_ConditionData> _Conditions) =>
			{
				//Add the selected Conditions
				foreach (DS_ConditionsJSON.DS_ConditionData _DS_ConditionData in _Conditions)
					if (!CS_StackingModule.StackExists(_CharacterDetailData.StackData, CS_StackingModule.ENUM_StackType.Condition, _DS_ConditionData.Name))
						CS_StackingModule.AddToStack(_CharacterDetailData.StackData, _JSONLists: null, CS_StackingModule.ENUM_StackType.Condition, _DS_ConditionData.Name, _StackMathType: CS_StackingModule.ENUM_StackMathType.On);

				//Remove the remaining items
				_CharacterDetailData.StackData.RemoveAll(x => x.StackID.Equals(CS_StackingModule.ENUM_StackType.Condition) && !_Conditions.Select(y => y.Name).Contains(x.GetStringFromArray(0)));

				//Send Condition Message to client if we're playing as a player
				if (CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
				{
					CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
					_ConnectedInstructionMessage.NetworkID = _ClickedEngineData.NetworkID;
					if (_CharacterDetailData != null)
					{
						_ConnectedInstructionMessage.CharacterID = _ClickedEngineData.CharacterSheet.CharacterID;
						_ConnectedInstructionMessage.CharacterUniqueID = _ClickedEngineData.ConnectedPlayerData.CharacterUniqueID;
					}

					//Send only conditions with Stacks (I've done this to give the functionality for items to just be "Tagged" with a condition, with no affect on the character)
					if (_Conditions.Count > 0)
					{
						// The arrays are sized by the selected conditions; a condition whose stack
						// entry is not found keeps a null name and 0 at its index. A HasValue
						// condition sends the stack's first int, others send 0.
						_ConnectedInstructionMessage.StringArray = new string[_Conditions.Count];
						_ConnectedInstructionMessage.IntArray = new int[_Conditions.Count];
						CS_StackingModule.DS_StackData _StackData = null;
						for (int i = 0; i < _Conditions.Count; i++)
						{
							_StackData = CS_StackingModule.GetStack(_ClickedEngineData.CharacterSheet.StackData, CS_StackingModule.ENUM_StackType.Condition, _Conditions[i].Name, true);
							if (_StackData != null)
							{
								_ConnectedInstructionMessage.StringArray[i] = _Conditions[i].Name;
								if (_Conditions[i].HasValue)
									_ConnectedInstructionMessage.IntArray[i] = _StackData.GetIntFromArray(0);
								else
									_ConnectedInstructionMessage.IntArray[i] = 0;
							}
						}
					}
					CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendConditionChangeByGM(_ConnectedInstructionMessage);
				}

				StartCoroutine(SetInfoPanel(_KeepPosition: true));
				StartCoroutine(SetInfoPopupPanel(_KeepPosition: true));
				InitScrollListView.RefreshItemByItemIndex(EncounterModule.InitiativeList.IndexOf(_ClickedEngineData));
			});
            //Items that have custom effects and conditions we don't want the encounter engine users to change
			CS_DialogGameModule.DialogController.ConditionMultiSelectDialog(_ModelDetails, false, null, _ExistingConditions, true);
		}

		/// <summary>
		/// HP prompt for any sheet type. The maximum is int.MaxValue for temporary HP on characters
		/// and NPCs, the sheet maximum otherwise, and the encounter item maximum for monsters. The
		/// prompt starts at 0 for temporary HP and at current HP otherwise, with minimum 0 or
		/// int.MinValue respectively, so values below zero can be entered. The prompt text differs
		/// for temporary HP and for sheets that already carry a HitPoint stack.
		/// </summary>
		private void ChangeHP(CS_EncounterModule.EncounterEngineData _ClickedEngineData, bool _ChangingTempHP)
		{
			//Label Dialog Title
			string _JustCharacterName;
			int _MaxValue;
			if (_ClickedEngineData.CharacterSheet != null)
			{
				_JustCharacterName = _ClickedEngineData.CharacterSheet.CharacterName;
                if(_ChangingTempHP)
					_MaxValue = int.MaxValue;
				else
					_MaxValue = _ClickedEngineData.CharacterSheet.HitStats.HitPointsMax;
			}
			else if (_ClickedEngineData.NPCSheet != null)
			{
				_JustCharacterName = _ClickedEngineData.NPCSheet.CharacterName;
				if (_ChangingTempHP)
					_MaxValue = int.MaxValue;
				else
					_MaxValue = _ClickedEngineData.NPCSheet.HitStats.HitPointsMax;
			}
			else if (_ClickedEngineData.MonsterSheet != null)
			{
				_JustCharacterName = _ClickedEngineData.Name;
				_MaxValue = _ClickedEngineData.CampaignEncounterDataItemData.HP;
			}
			else
				return;

			ModalPanelDetails<UnityAction<int>> _ModelDetails = null;
            // Single & evaluates both sides, but both are plain bool checks, so it gives the same
            // result as &&.
            if((_ClickedEngineData.CharacterSheet != null || _ClickedEngineData.NPCSheet != null) & _ChangingTempHP)
                _ModelDetails = new ModalPanelDetails<UnityAction<int>>("Add " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[12], "Update " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[12] + " for \"" + _JustCharacterName + "\".<br>Note:  This will replace any existing " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[12] + ".<br>Difference: <color={2}>{3}</color>");
            else if(_ClickedEngineData.CharacterSheet != null && CS_StackingModule.GetStackValue(_ClickedEngineData.CharacterSheet.StackData, CS_StackingModule.ENUM_StackType.HitPoint) > 0)
                _ModelDetails = new ModalPanelDetails<UnityAction<int>>("Change " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8], "Update " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8] + " (with " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[12] + ") for \"" + _JustCharacterName + "\" Difference: <color={2}>{3}</color>");
            else if(_ClickedEngineData.NPCSheet != null && CS_StackingModule.GetStackValue(_ClickedEngineData.NPCSheet.StackData, CS_StackingModule.ENUM_StackType.HitPoint) > 0)
                _ModelDetails = new ModalPanelDetails<UnityAction<int>>("Change " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8], "Update " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8] + " (with " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[12] + ") for \"" + _JustCharacterName + "\" Difference: <color={2}>{3}</color>");
            else
                _ModelDetails = new ModalPanelDetails<UnityAction<int>>("Change " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8], "Update " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8] + " for \"" + _JustCharacterName + "\" from:\n<color=yellow>{1}</color> to <color=yellow>{0}</color><br>(Difference: <color={2}>{3}</color>) Maximum: " + _MaxValue.ToString());

			_ModelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int x) =>
			{
			});
			// The entered value is applied by sheet type, then both panels and the row are
			// refreshed; an entry with no sheet returns before that.
			_ModelDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Save " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9], (int x) =>
			{
				//Set the new hit points
				if (_ClickedEngineData.CharacterSheet != null)
				{
					int _Original = 0;
					int _OriginalMax = 0;
					int _OriginalTemp = 0;
					_Original = _ClickedEngineData.CharacterSheet.HitStats.HitPointsLeft;
					_OriginalMax = _ClickedEngineData.CharacterSheet.HitStats.HitPointsMax;
					_OriginalTemp = CS_StackingModule.GetStackValue(_ClickedEngineData.CharacterSheet.StackData, CS_StackingModule.ENUM_StackType.HitPoint);

					// HitPointsLeft is passed by ref, so GetNewHitPoints writes the sheet's value
					// directly, while temporary HP goes into the local _OriginalTemp.
					GetNewHitPoints(ref _ClickedEngineData.CharacterSheet.HitStats.HitPointsLeft, ref _OriginalTemp, x, _Original, _ChangingTempHP);

					// The flags are taken from the unclamped value, before the clamp below. Dead
					// is at or below minus the maximum, unconscious is from 0 down to just above
					// that. Example with max 30: -30 is dead, -5 or 0 is unconscious, 1 is
					// conscious; afterwards HitPointsLeft is clamped to 0 to 30.
					bool _IsDead = _ClickedEngineData.CharacterSheet.HitStats.HitPointsLeft <= _ClickedEngineData.CharacterSheet.HitStats.HitPointsMax * -1;
					bool _IsUnconcious = !_IsDead && _ClickedEngineData.CharacterSheet.HitStats.HitPointsLeft <= 0;
					bool _IsStable = !_IsDead && !_IsUnconcious && _ClickedEngineData.CharacterSheet.HitStats.HitPointsLeft <= 0;

					//If we're not stable but the button has been toggled, stabalize the character
					if (!_ClickedEngineData.CharacterSheet.IsUnconscious && _IsUnconcious && !_IsDead)
					{
						// Death saves are reset both on going down and on coming back up, so each
						// spell of unconsciousness starts from zero.
						_ClickedEngineData.CharacterSheet.HitStats.DeathSaveFailure = 0;
						_ClickedEngineData.CharacterSheet.HitStats.DeathSaveSuccess = 0;
					}
					//else if its stabalized and it's just been toggled, make the character bleed out
					else if (_ClickedEngineData.CharacterSheet.IsUnconscious && !_IsUnconcious && !_IsDead)
					{
						//Reset the death saves back to nothing
						_ClickedEngineData.CharacterSheet.HitStats.DeathSaveFailure = 0;
						_ClickedEngineData.CharacterSheet.HitStats.DeathSaveSuccess = 0;
					}

					//Check the details of the character are properly set
					_ClickedEngineData.CharacterSheet.HitStats.HitPointsMax = _OriginalMax;
					_ClickedEngineData.CharacterSheet.IsDead = _IsDead;
					_ClickedEngineData.CharacterSheet.IsStable = _IsStable;
					_ClickedEngineData.CharacterSheet.IsUnconscious = _IsUnconcious;

					//Clamp the values between 0 and max
					_ClickedEngineData.CharacterSheet.HitStats.HitPointsLeft = Mathf.Clamp(_ClickedEngineData.CharacterSheet.HitStats.HitPointsLeft, 0, _ClickedEngineData.CharacterSheet.HitStats.HitPointsMax);
					// Temporary HP is kept at 0 or above; a positive value is stored as a
					// non-stacking HitPoint stack entry and zero removes that entry.
					_OriginalTemp = Mathf.Clamp(_OriginalTemp, 0, int.MaxValue);

					//Clear any temp hp
					if (_OriginalTemp > 0)
						CS_StackingModule.AddToStack(_ClickedEngineData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "", _StackValue: _OriginalTemp, _CanStack: false, "", -1, CS_StackingModule.ENUM_StackMathType.On);
					else
						CS_StackingModule.RemoveFromStack(_ClickedEngineData.CharacterSheet.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint);

					//Set data
					_ClickedEngineData.HP = _ClickedEngineData.CharacterSheet.HitStats.HitPointsLeft;
					_ClickedEngineData.TempHP = _OriginalTemp;

					//Send out player message if we have a server and connected players
					if (CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
					{
						// Sent only when the server character functions exist and at least one
						// player is connected.
						CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
						_ConnectedInstructionMessage.NetworkID = _ClickedEngineData.NetworkID;
						if (_ClickedEngineData.CharacterSheet != null)
						{
							_ConnectedInstructionMessage.CharacterID = _ClickedEngineData.CharacterSheet.CharacterID;
							_ConnectedInstructionMessage.CharacterUniqueID = _ClickedEngineData.ConnectedPlayerData.CharacterUniqueID;
						}
						// Clients get HitPointsLeft, HitPointsMax and temporary HP in that order
						// in IntArray, and the dead and stable flags in BoolArray.
						_ConnectedInstructionMessage.IntArray = new int[]
							{
								_ClickedEngineData.CharacterSheet.HitStats.HitPointsLeft,
								_ClickedEngineData.CharacterSheet.HitStats.HitPointsMax,
								_OriginalTemp
							};
						_ConnectedInstructionMessage.BoolArray = new bool[] { _IsDead, _IsStable };
						CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendHitPointChangeByGM(_ConnectedInstructionMessage);
					}
				}
				else if (_ClickedEngineData.NPCSheet != null)
				{
					int _Original = 0;
					int _OriginalMax = 0;
					int _OriginalTemp = 0;
					// The NPC branch follows the character one, but also copies HP into the stored
					// item's HPLeft and saves both character JSON lists instead of messaging a
					// client.
					_Original = _ClickedEngineData.NPCSheet.HitStats.HitPointsLeft;
					_OriginalMax = _ClickedEngineData.NPCSheet.HitStats.HitPointsMax;
					_OriginalTemp = CS_StackingModule.GetStackValue(_ClickedEngineData.NPCSheet.StackData, CS_StackingModule.ENUM_StackType.HitPoint);

					GetNewHitPoints(ref _ClickedEngineData.NPCSheet.HitStats.HitPointsLeft, ref _OriginalTemp, x, _Original, _ChangingTempHP);

					bool _IsDead = _ClickedEngineData.NPCSheet.HitStats.HitPointsLeft <= _ClickedEngineData.NPCSheet.HitStats.HitPointsMax * -1;
					bool _IsUnconcious = !_IsDead && _ClickedEngineData.NPCSheet.HitStats.HitPointsLeft <= 0;
					bool _IsStable = !_IsDead && !_IsUnconcious && _ClickedEngineData.NPCSheet.HitStats.HitPointsLeft <= 0;

					//If we're not stable but the button has been toggled, stabalize the NPC
					if (!_ClickedEngineData.NPCSheet.IsUnconscious && _IsUnconcious && !_IsDead)
					{
						_ClickedEngineData.NPCSheet.HitStats.DeathSaveFailure = 0;
						_ClickedEngineData.NPCSheet.HitStats.DeathSaveSuccess = 0;
					}
					//else if its stabalized and it's just been toggled, make the NPC bleed out
					else if (_ClickedEngineData.NPCSheet.IsUnconscious && !_IsUnconcious && !_IsDead)
					{
						//Reset the death saves back to nothing
						_ClickedEngineData.NPCSheet.HitStats.DeathSaveFailure = 0;
						_ClickedEngineData.NPCSheet.HitStats.DeathSaveSuccess = 0;
					}

					//Check the details of the NPC are properly set
					_ClickedEngineData.NPCSheet.HitStats.HitPointsMax = _OriginalMax;
					_ClickedEngineData.NPCSheet.IsDead = _IsDead;
					_ClickedEngineData.NPCSheet.IsStable = _IsStable;
					_ClickedEngineData.NPCSheet.IsUnconscious = _IsUnconcious;

					//Clamp the values between 0 and max
					_ClickedEngineData.NPCSheet.HitStats.HitPointsLeft = Mathf.Clamp(_ClickedEngineData.NPCSheet.HitStats.HitPointsLeft, 0, _ClickedEngineData.NPCSheet.HitStats.HitPointsMax);
					_OriginalTemp = Mathf.Clamp(_OriginalTemp, 0, int.MaxValue);

					//Clear any temp hp
					if (_OriginalTemp > 0)
						CS_StackingModule.AddToStack(_ClickedEngineData.NPCSheet.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "", _StackValue: _OriginalTemp, _CanStack: false, "", -1, CS_StackingModule.ENUM_StackMathType.On);
					else
						CS_StackingModule.RemoveFromStack(_ClickedEngineData.NPCSheet.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint);

					//Set data
					_ClickedEngineData.HP = _ClickedEngineData.NPCSheet.HitStats.HitPointsLeft;
					_ClickedEngineData.CampaignEncounterDataItemData.HPLeft = _ClickedEngineData.NPCSheet.HitStats.HitPointsLeft;
					_ClickedEngineData.TempHP = _OriginalTemp;

					CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON();
					CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
				}
				//Monster
				else if (_ClickedEngineData.MonsterSheet != null)
				{
					// Monster HP is the entered value floored at 0, with no temporary HP handling,
					// copied to the stored HPLeft.
					_ClickedEngineData.HP = Mathf.Max(x, 0);
					_ClickedEngineData.CampaignEncounterDataItemData.HPLeft = _ClickedEngineData.HP;
				}
				else
				{
					return;
				}

				StartCoroutine(SetInfoPanel(_KeepPosition: true));
				StartCoroutine(SetInfoPopupPanel(_KeepPosition: true));
				InitScrollListView.RefreshItemByItemIndex(EncounterModule.InitiativeList.IndexOf(_ClickedEngineData));
			});

			// Opens the prompt; the save callback above only runs when the GM presses Save.
			CS_DialogModule.DialogController.GetQuickIntAdv(_ModelDetails, _ChangingTempHP ? 0 : _ClickedEngineData.HP, _ChangingTempHP ? 0 : int.MinValue, _MaxValue);
		}

        //Callback Functions
        //--------------------------------------------------
        public void PlayerHasBeenSwitched(CS_ConnectedInstructionData _ConnectedInstructionMessage, string _OldUniqueCharacterID)
        {
            // Called when a player swaps characters: finds the connection that now carries the new
            // unique character ID, then rebinds the first entry still pointing at the old ID to
            // that connection's sheet, name, image and HP. Both lists redraw and both panels reset
            // to the top.
            CS_ConnectedPlayerData _ConnectedPlayer = null;
            foreach (CS_ConnectedPlayerData _Player in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                if (_Player != null && _Player.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    _ConnectedPlayer = _Player;
                    break;
                }

            foreach (CS_EncounterModule.EncounterEngineData _EncounterEngineData in EncounterModule.FullEncounterList)
            {
                if (_EncounterEngineData.ConnectedPlayerData != null && _EncounterEngineData.ConnectedPlayerData.CharacterUniqueID == _OldUniqueCharacterID && _EncounterEngineData.ConnectedPlayerData.CharacterSheet != null)
                {
                    _EncounterEngineData.CharacterImage = _ConnectedPlayer.CharacterImage;
                    _EncounterEngineData.Name = _ConnectedPlayer.CharacterSheet.CharacterName;
                    _EncounterEngineData.HP = _ConnectedPlayer.CharacterSheet.HitStats.HitPointsLeft;
                    _EncounterEngineData.TempHP = CS_StackingModule.GetStackValue(_EncounterEngineData.CharacterSheet.StackData, CS_StackingModule.ENUM_StackType.HitPoint);
                    _EncounterEngineData.CharacterSheet = _ConnectedPlayer.CharacterSheet;
                    _EncounterEngineData.ConnectedPlayerData = _ConnectedPlayer;

                    // Only the first matching entry is rebound.
                    break;
                }
            }

            InitScrollListView.RefreshAllShownItem();
            ResScrollListView.RefreshAllShownItem();

            StartCoroutine(SetInfoPanel(_KeepPosition: false));
            StartCoroutine(SetInfoPopupPanel(_KeepPosition: false));
        }

        public void PlayerCharacterSheetHasBeenChanged(string _CharacterUniqueID)
        {
            // The same rebinding when a player's sheet changes under the same unique ID; here the
            // panels keep their scroll position.
            CS_ConnectedPlayerData _ConnectedPlayer = null;

			for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; i++)
				if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterUniqueID == _CharacterUniqueID)
				{
					_ConnectedPlayer = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i];
					break;
				}

			foreach (CS_EncounterModule.EncounterEngineData _EncounterEngineData in EncounterModule.FullEncounterList)
			{
                if (_EncounterEngineData.ConnectedPlayerData != null && _EncounterEngineData.ConnectedPlayerData.CharacterUniqueID == _CharacterUniqueID && _EncounterEngineData.ConnectedPlayerData.CharacterSheet != null)
                {
                    _EncounterEngineData.CharacterImage = _ConnectedPlayer.CharacterImage;
                    _EncounterEngineData.Name = _ConnectedPlayer.CharacterSheet.CharacterName;
                    _EncounterEngineData.HP = _ConnectedPlayer.CharacterSheet.HitStats.HitPointsLeft;
                    _EncounterEngineData.TempHP = CS_StackingModule.GetStackValue(_EncounterEngineData.CharacterSheet.StackData, CS_StackingModule.ENUM_StackType.HitPoint);
                    _EncounterEngineData.CharacterSheet = _ConnectedPlayer.CharacterSheet;
                    _EncounterEngineData.ConnectedPlayerData = _ConnectedPlayer;

                    break;
                }
			}

			InitScrollListView.RefreshAllShownItem();
			ResScrollListView.RefreshAllShownItem();

			StartCoroutine(SetInfoPanel(_KeepPosition: true));
			StartCoroutine(SetInfoPopupPanel(_KeepPosition: true));
		}

        public void PlayerHasBeenChanged(string _CharacterUniqueID)
        {
            // Refreshes HP and temporary HP from the linked connection's sheet, looking in
            // FullEncounterList, InitiativeList and ReservesList and updating the first matching
            // entry in each.
            foreach (CS_EncounterModule.EncounterEngineData _EncounterEngineData in EncounterModule.FullEncounterList)
            {
                if (_EncounterEngineData.ConnectedPlayerData != null && _EncounterEngineData.ConnectedPlayerData.CharacterUniqueID == _CharacterUniqueID && _EncounterEngineData.ConnectedPlayerData.CharacterSheet != null)
                {
                    _EncounterEngineData.HP = _EncounterEngineData.ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft;
                    _EncounterEngineData.TempHP = CS_StackingModule.GetStackValue(_EncounterEngineData.ConnectedPlayerData.CharacterSheet.StackData, CS_StackingModule.ENUM_StackType.HitPoint);
                    break;
                }
            }
			foreach (CS_EncounterModule.EncounterEngineData _EncounterEngineData in EncounterModule.InitiativeList)
			{
				if (_EncounterEngineData.ConnectedPlayerData != null && _EncounterEngineData.ConnectedPlayerData.CharacterUniqueID == _CharacterUniqueID && _EncounterEngineData.ConnectedPlayerData.CharacterSheet != null)
				{
					_EncounterEngineData.HP = _EncounterEngineData.ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft;
					_EncounterEngineData.TempHP = CS_StackingModule.GetStackValue(_EncounterEngineData.ConnectedPlayerData.CharacterSheet.StackData, CS_StackingModule.ENUM_StackType.HitPoint);
					break;
				}
			}
			foreach (CS_EncounterModule.EncounterEngineData _EncounterEngineData in EncounterModule.ReservesList)
			{
				if (_EncounterEngineData.ConnectedPlayerData != null && _EncounterEngineData.ConnectedPlayerData.CharacterUniqueID == _CharacterUniqueID && _EncounterEngineData.ConnectedPlayerData.CharacterSheet != null)
				{
					_EncounterEngineData.HP = _EncounterEngineData.ConnectedPlayerData.CharacterSheet.HitStats.HitPointsLeft;
					_EncounterEngineData.TempHP = CS_StackingModule.GetStackValue(_EncounterEngineData.ConnectedPlayerData.CharacterSheet.StackData, CS_StackingModule.ENUM_StackType.HitPoint);
					break;
				}
			}

			InitScrollListView.RefreshAllShownItem();
			ResScrollListView.RefreshAllShownItem();

			StartCoroutine(SetInfoPanel(_KeepPosition: true));
			StartCoroutine(SetInfoPopupPanel(_KeepPosition: true));
		}

        #region Monsters

        /// <summary>
        /// Opens the NPC picker; only the first selected NPC is added, as Neutral, after asking
        /// which round it joins.
        /// </summary>
        private void AddNPCToEncounter()
        {
            ModalPanelDetails<UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>> _ModelDetails = new ModalPanelDetails<UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>>("NPC Compendium", "NPC Compendium");
            _ModelDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>>("Cancel", (List<DS_CharacterSingleJSON.DS_CharacterData> x) =>
            {
            });
            _ModelDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_CharacterSingleJSON.DS_CharacterData>>>("Add NPC", (List<DS_CharacterSingleJSON.DS_CharacterData> x) =>
            {
                if (x != null && x.Count > 0)
                {
                    StartCoroutine(AskRoundAndAddNPC(x[0], CS_GlobalCollections.FriendlyStatus.Neutral));
                }
            });

            CS_DialogGameModule.DialogController.NPCMultiSelectDialog(_ModelDetails, false, null, null, false, false);
        }

        private void AddPartyToEncounter()
        {
            // Four fixed party buttons; closing the dialog adds nobody.
            ModalPanelDetails _ManagePartyDialog = new ModalPanelDetails("Add Party Members", "Which party to you want to add to the encounter?");
            _ManagePartyDialog.CloseDetails = new EventButtonDetails("", () => { });
            _ManagePartyDialog.Button1Details = new EventButtonDetails("Party 1", () => StartCoroutine(AddParty(1)));
            _ManagePartyDialog.Button2Details = new EventButtonDetails("Party 2", () => StartCoroutine(AddParty(2)));
            _ManagePartyDialog.Button3Details = new EventButtonDetails("Party 3", () => StartCoroutine(AddParty(3)));
            _ManagePartyDialog.Button4Details = new EventButtonDetails("Party 4", () => StartCoroutine(AddParty(4)));
            CS_DialogModule.DialogController.AskQuestion(_ManagePartyDialog, false);
        }

        /// <summary>
        /// Adds the NPCs of the party whose PartyID matches, as Friendly, one after another: each
        /// waits on its round prompt before the next member is asked about. Party members are
        /// looked up by name.
        /// </summary>
        private IEnumerator AddParty(int _PartyID)
        {
            foreach (DS_CampaignPartyJSON.DS_CampaignPartyData _Party in CS_GlobalData.GlobalDataInstance.CampaignPartyData.CampaignPartyJSON.CampaignPartyData)
                if (_Party.PartyID == _PartyID)
                {
                    foreach (string _PartyMember in _Party.NPCs)
                    {
                        DS_CharacterSingleJSON.DS_CharacterData _NPCData = CS_GlobalData.GlobalDataInstance.CampaignNPCsData.GetNPCWithName(_PartyMember);
                        yield return AskRoundAndAddNPC(_NPCData, CS_GlobalCollections.FriendlyStatus.Friendly);
                    }
                }
        }

        /// <summary>
        /// Adds one NPC at a round the GM picks. If the stored encounter already has a temporary
        /// item whose NPCName equals this NPC's CharacterID, it stops without asking, so the same
        /// NPC is not added twice; Cancel also stops without adding. CurrentlySelectedInitiative is
        /// passed on to the module's AddNPC.
        /// </summary>
        private IEnumerator AskRoundAndAddNPC(DS_CharacterSingleJSON.DS_CharacterData _NPCData, int _FriendlyStatus)
        {
            bool _Continue = false;
            int _RoundValue = 0;
            bool _CancelAddNPC = false;

            //Check for duplicates
            foreach (DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _DS_CampaignEncounterItemData in EncounterModule.CampaignEncounterData.EncounterItems)
                    if (_DS_CampaignEncounterItemData.IsTemporary && _DS_CampaignEncounterItemData.NPCName == _NPCData.CharacterID)
                        yield break;


			ModalPanelDetails<UnityAction<int>> _ModelDetails = new ModalPanelDetails<UnityAction<int>>("", "What round should " + _NPCData.CharacterName + " join? Round 1 will join straight away.");

			_ModelDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int _Round) =>
			{
                _CancelAddNPC = true;
				_Continue = true;
			});
			_ModelDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Accept Round", (int _Round) =>
			{
				// The accepted round is passed to AddNPC; entries whose ArrivalRound is later than
				// RoundNo go to the reserves until their round.
				_RoundValue = _Round;
				_Continue = true;
			});
            

			CS_DialogModule.DialogController.GetQuickInt(_ModelDetails, EncounterModule.RoundNo, 500, EncounterModule.RoundNo);

			//wait for input
			while (!_Continue)
				yield return null;

            //Cancel
            if (_CancelAddNPC)
                yield break;

			_Continue = false;

			// Awaited, so AddParty does not ask about the next member until this one has been
			// added.
			yield return EncounterModule.AddNPC(_NPCData, _RoundValue, _FriendlyStatus, CurrentlySelectedInitiative);
		}

		/// <summary>
		/// Monster picker; the first selected monster goes on to the round and quantity prompts.
		/// </summary>
		private void AddMonsterToEncounter()
        {
            ModalPanelDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>> _ModelDetails = new ModalPanelDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>>("Monster Compendium", "Monster Compendium");
            _ModelDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>>("Cancel", (List<DS_MonstersJSON.DS_MonsterData> x) =>
            {
            });
            _ModelDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_MonstersJSON.DS_MonsterData>>>("Add Monster", (List<DS_MonstersJSON.DS_MonsterData> x) =>
            {
                if (x != null && x.Count > 0)
                    AddMonsterJoinRound(x[0]);
            });

            CS_DialogGameModule.DialogController.MonsterMultiSelectDialog(_ModelDetails, false, null, null, false, true);
        }

        private void AddRandomEncounterList()
        {
            ModalPanelDetails<UnityAction<List<DS_RandomEncountersJSON.DS_RandomEncounterData>>> _ModelDetails = new ModalPanelDetails<UnityAction<List<DS_RandomEncountersJSON.DS_RandomEncounterData>>>("Random Encounter Compendium", "Random Encounter Compendium");
            _ModelDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_RandomEncountersJSON.DS_RandomEncounterData>>>("Cancel", (List<DS_RandomEncountersJSON.DS_RandomEncounterData> x) =>
            {
            });
            _ModelDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_RandomEncountersJSON.DS_RandomEncounterData>>>("Add", (List<DS_RandomEncountersJSON.DS_RandomEncounterData> x) =>
            {
                if (x != null && x.Count > 0)
                    AddRandomEncounterJoinRound(x[0]);
            }); 

            CS_DialogGameModule.DialogController.RandomEncounterMultiSelectDialog(_ModelDetails, false, null, null, false);
        }

        /// <summary>
        /// Two nested prompts, the round first and then the quantity; cancelling either adds
        /// nothing. The accepted values go to the module's AddRandomListInitiative together with
        /// the current turn's entry.
        /// </summary>
        private void AddRandomEncounterJoinRound(DS_RandomEncountersJSON.DS_RandomEncounterData _RandomListData)
        {
            ModalPanelDetails<UnityAction<int>> _ModelRoundDetails = new ModalPanelDetails<UnityAction<int>>("", "What round should " + _RandomListData.TableName + " join? Round 1 will join straight away.");

            _ModelRoundDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int _Round) =>
            {
            });
            _ModelRoundDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Accept Round", (int _Round) =>
            {
                ModalPanelDetails<UnityAction<int>> _ModelQtyDetails = new ModalPanelDetails<UnityAction<int>>("", "How many " + _RandomListData.TableName + " do you want to join?");
                _ModelQtyDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int _Qty) =>
                {
                });
                _ModelQtyDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Accept Qty", (int _Qty) =>
                {
                    // Started rather than awaited, so the prompt closes at once and the module
                    // adds the entries over the following frames.
                    StartCoroutine(EncounterModule.AddRandomListInitiative(_RandomListData, _Round, _Qty, CurrentlySelectedInitiative));
                });
                CS_DialogModule.DialogController.GetQuickInt(_ModelQtyDetails, 1, 100, 1);
            });

            CS_DialogModule.DialogController.GetQuickInt(_ModelRoundDetails, EncounterModule.RoundNo, 500, EncounterModule.RoundNo);
        }

        /// <summary>
        /// On save this sets the static return flags with this ElementID and reloads the campaign
        /// player scene; the helper dialog is destroyed whether or not it saved.
        /// </summary>
        private void AddMonsterFromOtherAreaToEncounter()
        {
            var _EncounterBringInMonstrersFromArea = Instantiate(BringFromAnotherAreaPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_EncounterBringFromAnotherArea>();
            _EncounterBringInMonstrersFromArea.OpenBringFromAnotherArea((_Saved) =>
            {
                if (_Saved)
                {
                    CS_CampaignQuickControls.ReturnCharSheetToPreviousScreen = true;
                    CS_CampaignQuickControls.EncounterToReturnOpen = ElementID;
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignPlayer", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
                }

                Destroy(_EncounterBringInMonstrersFromArea.gameObject);
            });
        }

        /// <summary>
        /// The same two-step round and quantity prompts as for random lists; the module also gets
        /// the monster sheet's HP with the round and quantity.
        /// </summary>
        private void AddMonsterJoinRound(DS_MonstersJSON.DS_MonsterData _MonsterData)
        {
            ModalPanelDetails<UnityAction<int>> _ModelRoundDetails = new ModalPanelDetails<UnityAction<int>>("", "What round should " + _MonsterData.Name + " join? Round 1 will join straight away.");

            _ModelRoundDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int _Round) =>
            {
            });
            _ModelRoundDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Accept Round", (int _Round) =>
            {
                ModalPanelDetails<UnityAction<int>> _ModelQtyDetails = new ModalPanelDetails<UnityAction<int>>("", "How many " + _MonsterData.Name + " do you want to join?");
                _ModelQtyDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int _Qty) =>
                {
                });
                _ModelQtyDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Accept Qty", (int _Qty) =>
                {
                    StartCoroutine(EncounterModule.AddMonsterInitiative(_MonsterData, _Round, _Qty, _MonsterData.HP, -1, string.Empty, false, CurrentlySelectedInitiative));
                });

                CS_DialogModule.DialogController.GetQuickInt(_ModelQtyDetails, 1, 100, 1);
            });

            CS_DialogModule.DialogController.GetQuickInt(_ModelRoundDetails, EncounterModule.RoundNo, 500, EncounterModule.RoundNo);
        }
        #endregion

        #region Loot
        //------------------------
        private void SaveElementLootAndXP()
        {
            // Decides whether closing should produce XP and/or loot elements. Characters are
            // skipped; NPCs are skipped while alive, since && binds tighter than ||; monsters and
            // dead NPCs count only at 0 HP or less and when marked temporary. XP is due for such
            // an entry not yet XPed; loot for one not yet looted that has monster loot data or an
            // NPC whose first storage holds an item with quantity above 0.
            bool _HasLoot = false;
            bool _HasXP = false;

            //Check if there's any loot / XP to generate on the element
            foreach (CS_EncounterModule.EncounterEngineData _MonsterOrNPC in EncounterModule.FullEncounterList)
            {
                //Skip player characters and NPCs that are still alive
                if (_MonsterOrNPC.CharacterSheet != null || _MonsterOrNPC.NPCSheet != null && _MonsterOrNPC.NPCSheet.IsDead == false)
                    continue;


                //EXP 
                if (_MonsterOrNPC.HP <= 0 && _MonsterOrNPC.CampaignEncounterDataItemData.IsTemporary)
                {

                    //Looting & XP
                    if (!_MonsterOrNPC.CampaignEncounterDataItemData.IsXPed)
                        _HasXP = true;
                    // The loop stops early once both XP and loot are known to be due.
                    if (!_MonsterOrNPC.CampaignEncounterDataItemData.IsLooted)
                    {
                        if (_MonsterOrNPC.MonsterSheet != null && _MonsterOrNPC.MonsterSheet.LootData.Count > 0)
                            _HasLoot = true;
                        else if (_MonsterOrNPC.NPCSheet != null && _MonsterOrNPC.NPCSheet.Storage != null && _MonsterOrNPC.NPCSheet.Storage.Count > 0 && _MonsterOrNPC.NPCSheet.Storage[0].StorageItems.Where(x => x.Qty > 0).Count() > 0)
                            _HasLoot = true;
                    }

                    //We've found both, so stop looking now.
                    if (_HasXP && _HasLoot)
                        break;
                }
            }


            //Encounter Loot
            if(EncounterModule.CampaignEncounterData.EncounterLoot != null)
            {
                // Any encounter loot entry still marked IsAvail is enough to require a loot
                // element.
                foreach (DS_CampaignEncountersJSON.DS_CampaignEncounterLootData _DS_CampaignEncounterLootData in EncounterModule.CampaignEncounterData.EncounterLoot)
                    if (_DS_CampaignEncounterLootData.IsAvail == true)
                    {
                        _HasLoot = true;
                        break;
                    }
            }

			//All needs to be one function, because finding associated track is easier.
			if (_HasXP || _HasLoot)
            {
                //Find the first track to add it to (which is the monster encounter).  Also find the associated gameobjects
                DS_CampaignElementsJSON.DS_CampaignElementData _EncounterElementData = null;
                DS_CampaignElementsJSON.DS_CampaignElementData _ExperienceElementData = null;
                BC_CampaignPlayerElement _ExperienceElementGameObject = null;
                DS_CampaignElementsJSON.DS_CampaignElementData _LootElementData = null;
                BC_CampaignPlayerElement _LootElementGameObject = null;

                // One pass over all campaign elements finds the encounter element and any XP or
                // loot element linked to it by LinkID; for those, the matching object is searched
                // among the children of the opening element's parent. If several elements match,
                // the last one found is kept.
                foreach (DS_CampaignElementsJSON.DS_CampaignElementData _Element in CS_GlobalData.GlobalDataInstance.CampaignElementsData.CampaignElementsJSON.CampaignElementData)
                {
                    if (_Element.ElementID == this.ElementID)
                        _EncounterElementData = _Element;
                    

                    //EXP element gameobject is instantiated already as a duplicate (Loot isn't, so we'll have to find and create them later).
					if (_HasXP)
					{
						//If there is an xp element for the encounter, store the relavent gameobject for populating / destroying if required
						if (_Element.ElementType == CS_GlobalCollections.ENUM_ElementType.Experience && _Element.LinkID == this.ElementID)
						{
							_ExperienceElementData = _Element;
							foreach (BC_CampaignPlayerElement _PlayerElement in CampaignPlayerElement.transform.parent.GetComponentsInChildren<BC_CampaignPlayerElement>())
								if (_PlayerElement.ElementData == _ExperienceElementData)
								{
									_ExperienceElementGameObject = _PlayerElement;
									break;
								}
						}
					}

                    //Loot element gameobject is instantiated already as a duplicate (EXP isn't, so we'll have to find and create them later).
					if (_HasLoot)
					{
						//If there is a loot element for the encounter, store the relavent gameobject for populating / destroying if required
						if (_Element.ElementType == CS_GlobalCollections.ENUM_ElementType.Loot && _Element.LinkID == this.ElementID)
						{
							_LootElementData = _Element;
							foreach (BC_CampaignPlayerElement _PlayerElement in CampaignPlayerElement.transform.parent.GetComponentsInChildren<BC_CampaignPlayerElement>())
								if (_PlayerElement.ElementData == _LootElementData)
								{
									_LootElementGameObject = _PlayerElement;
									break;
								}
						}
					}
				}

				// Loot is created before XP; each helper either builds a new element or updates
				// the one found above.
				if (_HasLoot)
					CreateLootElement(_EncounterElementData, _LootElementData, _LootElementGameObject);
				if (_HasXP)
					CreateExperienceElement(_EncounterElementData, _ExperienceElementData, _ExperienceElementGameObject);
			}
        }

        /// <summary>
        /// Creates or updates the XP element linked to this encounter. A new one copies the
        /// encounter title with " (XP)", the current chapter, location and area, gets a fresh
        /// element ID and the encounter's track, and takes its XP totals from CalculateExperience;
        /// it is added to the campaign data and gets a display object placed straight after the
        /// encounter element before the elements are reordered. An existing one only has its totals
        /// recalculated and its display refreshed.
        /// </summary>
        private void CreateExperienceElement(DS_CampaignElementsJSON.DS_CampaignElementData _EncounterElementData, DS_CampaignElementsJSON.DS_CampaignElementData _ExperienceElementData, BC_CampaignPlayerElement _ExperienceElementGameObject)
        {
            if (_ExperienceElementData == null)
            {

                //Create a new EXP element - At the same track directly below (+1 order) then reorder
                _ExperienceElementData = new DS_CampaignElementsJSON.DS_CampaignElementData();
                _ExperienceElementData.Title = _EncounterElementData.Title + " (XP)";
                _ExperienceElementData.Text = string.Format("Experience auto-generated from encounter: {0}", _EncounterElementData.Title);
                _ExperienceElementData.ChapterID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID;
                _ExperienceElementData.LocationID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID;
                _ExperienceElementData.AreaID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaID;
                // GetNextElementID gives the new element its own ID, separate from the
                // encounter's.
                _ExperienceElementData.ElementID = CS_GlobalData.GlobalDataInstance.CampaignAreasData.GetNextElementID();
                _ExperienceElementData.ElementType = CS_GlobalCollections.ENUM_ElementType.Experience;
                _ExperienceElementData.LinkID = this.ElementID;
                _ExperienceElementData.Order = 1;
                _ExperienceElementData.Track = _EncounterElementData.Track;
                // A new element has empty Options, so CalculateExperience starts from 0 XP.
                _ExperienceElementData.Options = CalculateExperience(_ExperienceElementData);

                //Add to global data
                CS_GlobalData.GlobalDataInstance.CampaignElementsData.CampaignElementsJSON.CampaignElementData.Add(_ExperienceElementData);

                //Create a new gameobject
                BC_CampaignPlayerElement _NewExpElement = Instantiate(CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.GetElementPrefab(_ExperienceElementData.ElementType),
                                                                                    _ExperienceElementData.Track == 1 ? CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.Track1.transform : _ExperienceElementData.Track == 2 ? CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.Track2.transform : CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.Track3.transform).GetComponent<BC_CampaignPlayerElement>();

                //Position directly under the encounter
                _NewExpElement.transform.SetSiblingIndex(CampaignPlayerElement.transform.GetSiblingIndex() + 1);

                //Load the data from zou
                _NewExpElement.ElementData = _ExperienceElementData;

                //the Title we've left blank, so set it to "Click to add a title:"
                if (String.IsNullOrEmpty(_NewExpElement.ElementData.Title))
                    _NewExpElement.ElementData.Title = CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.GetElementDefaultTitle(_NewExpElement.ElementData.ElementType);
                // The object was created on Track1 or Track2 for track 1 or 2 and on Track3 for
                // any other value, then inserted right after the encounter's object.
                _NewExpElement.SetUpElementDisplay();

                CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.ReorderExistingElements();

                //Save
                BC_CampaignPlayerElement.IsDirty = true;
            }
            else
            {
                // IsBeingUpdated is set for the duration of the update and cleared at its end.
                if (_ExperienceElementGameObject != null)
                    _ExperienceElementGameObject.IsBeingUpdated = true;
                // Recalculating adds only entries not yet XPed to the stored totals, so repeated
                // closes do not count a defeat twice.
                _ExperienceElementData.Options = CalculateExperience(_ExperienceElementData);

                //Display
                if (_ExperienceElementGameObject != null)
                    _ExperienceElementGameObject.SetUpElementDisplay();

                //Save
                BC_CampaignPlayerElement.IsDirty = true;
                if (_ExperienceElementGameObject != null)
                    _ExperienceElementGameObject.IsBeingUpdated = false;
            }
        }

        /// <summary>
        /// Creates or updates the loot element linked to this encounter. A new one is built like
        /// the XP element and also gets a DS_CampaignLootData with the same ElementID, filled by
        /// UpdateLootItems and saved at once. For an existing element the loot data is found by
        /// ElementID, or created if missing, then updated and saved.
        /// </summary>
        private void CreateLootElement(DS_CampaignElementsJSON.DS_CampaignElementData _EncounterElementData, DS_CampaignElementsJSON.DS_CampaignElementData _LootElementData, BC_CampaignPlayerElement _LootElementGameObject)
        {
            if (_LootElementData == null)
            {
                //We've already generated the encounter, so no need to take into account the Generate Loot flag inside the encounter preferences.

                //Create a new EXP element - At the same track directly below (+1 order) then reorder
                _LootElementData = new DS_CampaignElementsJSON.DS_CampaignElementData();
                _LootElementData.Title = _EncounterElementData.Title + " (Loot)";
                _LootElementData.Text = string.Format("Loot auto-generated from encounter: {0}<br><br>", _EncounterElementData.Title);
                _LootElementData.ChapterID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID;
                _LootElementData.LocationID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID;
                _LootElementData.AreaID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaID;
                _LootElementData.ElementID = CS_GlobalData.GlobalDataInstance.CampaignAreasData.GetNextElementID();
                _LootElementData.ElementType = CS_GlobalCollections.ENUM_ElementType.Loot;
                _LootElementData.LinkID = this.ElementID;
                _LootElementData.Order = 1;
                _LootElementData.Track = _EncounterElementData.Track;

                //Create a new loot element
                DS_CampaignLootJSON.DS_CampaignLootData _NewLootInElement = new DS_CampaignLootJSON.DS_CampaignLootData();
                // The loot record is keyed by the loot element's ID, which is how the update
                // branch finds it again.
                _NewLootInElement.ElementID = _LootElementData.ElementID;
                _NewLootInElement.LootItems = new List<DS_CampaignLootJSON.DS_CampaignLootDataItemData>();

                UpdateLootItems(_NewLootInElement);
                CS_GlobalData.GlobalDataInstance.CampaignLootData.CampaignLootJSON.CampaignLootData.Add(_NewLootInElement);

                //Force immedaite save
                CS_GlobalData.GlobalDataInstance.CampaignLootData.SaveJSON();


                //Add to global data
                CS_GlobalData.GlobalDataInstance.CampaignElementsData.CampaignElementsJSON.CampaignElementData.Add(_LootElementData);

                //Create a new gameobject
                BC_CampaignPlayerElement _NewLootElement = Instantiate(CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.GetElementPrefab(_LootElementData.ElementType),
                                                                                    _LootElementData.Track == 1 ? CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.Track1.transform : _LootElementData.Track == 2 ? CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.Track2.transform : CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.Track3.transform).GetComponent<BC_CampaignPlayerElement>();

                //Position directly under the encounter
                _NewLootElement.transform.SetSiblingIndex(CampaignPlayerElement.transform.GetSiblingIndex() + 1);

                //Load the data from zou
                _NewLootElement.ElementData = _LootElementData;

                //the Title we've left blank, so set it to "Click to add a title:"
                if (String.IsNullOrEmpty(_NewLootElement.ElementData.Title))
                    _NewLootElement.ElementData.Title = CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.GetElementDefaultTitle(_NewLootElement.ElementData.ElementType);
                _NewLootElement.SetUpElementDisplay();

                CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.ReorderExistingElements();

                //Save
                BC_CampaignPlayerElement.IsDirty = true;
            }
            else
            {
                //Update
                if (_LootElementGameObject != null)
                    _LootElementGameObject.IsBeingUpdated = true;

                //Find the loot array in the campaign
                DS_CampaignLootJSON.DS_CampaignLootData _EncounterLootData = null;
                // First loot record with this element's ID is used.
                foreach(DS_CampaignLootJSON.DS_CampaignLootData _DS_CampaignLootData in CS_GlobalData.GlobalDataInstance.CampaignLootData.CampaignLootJSON.CampaignLootData)
                    if(_DS_CampaignLootData.ElementID == _LootElementData.ElementID)
                    {
                        _EncounterLootData = _DS_CampaignLootData;
                        break;
                    }
                

                if(_EncounterLootData != null)
                {
                    UpdateLootItems(_EncounterLootData);
                    CS_GlobalData.GlobalDataInstance.CampaignLootData.SaveJSON();
                }
                else
                {
                    //Create a new loot element
                    _EncounterLootData = new DS_CampaignLootJSON.DS_CampaignLootData();
                    _EncounterLootData.ElementID = _LootElementData.ElementID;
                    _EncounterLootData.LootItems = new List<DS_CampaignLootJSON.DS_CampaignLootDataItemData>();

                    //Update Loot Items
                    UpdateLootItems(_EncounterLootData);

                    //Add to Campaign Loot
                    CS_GlobalData.GlobalDataInstance.CampaignLootData.CampaignLootJSON.CampaignLootData.Add(_EncounterLootData);

                    //Force save now
                    CS_GlobalData.GlobalDataInstance.CampaignLootData.SaveJSON();
                }

                //Display
                if (_LootElementGameObject != null)
                    _LootElementGameObject.SetUpElementDisplay();

                //Save
                BC_CampaignPlayerElement.IsDirty = true;
                if (_LootElementGameObject != null)
                    _LootElementGameObject.IsBeingUpdated = false;
            }
        }

        /// <summary>
        /// Adds XP for defeated non-friendly entries to the totals already stored in the element's
        /// Options and returns the new Options string. Each counted entry is marked IsXPed, so
        /// later calls skip it, and awards are multiplied by Qty. Example: Options
        /// "XP:100|XPLEFT:40|XPDC:|" and a defeated group of 3 monsters worth 50 each give XP 250
        /// and XPLEFT 190. The element's Text is rewritten listing each defeated non-friendly name.
        /// </summary>
        private string CalculateExperience(DS_CampaignElementsJSON.DS_CampaignElementData _CampaignElementData)
        {
            int _TotalExperience = 0;
            int _ExperienceLeft = 0;

            GetExperienceFromString(_CampaignElementData.Options, (int _ReturnTotal, int _ReturnLeft) => 
            {
                _TotalExperience = _ReturnTotal;
                _ExperienceLeft = _ReturnLeft;
            });

            //Clear the elements test then recalc it 
            _CampaignElementData.Text = string.Format("Loot auto-generated from encounter: {0}<br><br>", _CampaignElementData.Title);

            //Created a formatted list of non-player results of the combat.


            foreach (CS_EncounterModule.EncounterEngineData _MonsterOrNPC in EncounterModule.FullEncounterList)
            {
                //Note the friendly status flag can be overridden in the encounter engine, used when you need to "capture" an enemy for a friendly.
                if (_MonsterOrNPC.HP <= 0 && _MonsterOrNPC.CampaignEncounterDataItemData != null && _MonsterOrNPC.FriendlyStatus != CS_GlobalCollections.FriendlyStatus.Friendly)
                {
                    // The name shown is the override name if set, else the stored item name for
                    // NPCs and the entry name for monsters.
                    _CampaignElementData.Text += (String.IsNullOrEmpty(_MonsterOrNPC.OverrideName) ? (_MonsterOrNPC.NPCSheet != null ? _MonsterOrNPC.CampaignEncounterDataItemData.ItemName : _MonsterOrNPC.Name) : _MonsterOrNPC.OverrideName) + ", ";

                    //Experience
                    if (!_MonsterOrNPC.CampaignEncounterDataItemData.IsXPed)
                    {
                        if (_MonsterOrNPC.NPCSheet != null)
                        {
                            // NPC XP is the sheet's ExperienceAward times the group quantity,
                            // added to both totals.
                            _TotalExperience += _MonsterOrNPC.NPCSheet.ExperienceAward * _MonsterOrNPC.Qty;
                            _ExperienceLeft += _MonsterOrNPC.NPCSheet.ExperienceAward * _MonsterOrNPC.Qty;
                            _MonsterOrNPC.CampaignEncounterDataItemData.IsXPed = true;
                        }
                        else if (_MonsterOrNPC.MonsterSheet != null)
                        {
                            // Monster XP comes from the monster list for the sheet, times the
                            // group quantity.
                            _TotalExperience += CS_GlobalData.GlobalDataInstance.MonsterListData.GetXP(_MonsterOrNPC.MonsterSheet) * _MonsterOrNPC.Qty;
                            _ExperienceLeft += CS_GlobalData.GlobalDataInstance.MonsterListData.GetXP(_MonsterOrNPC.MonsterSheet) * _MonsterOrNPC.Qty;
                            _MonsterOrNPC.CampaignEncounterDataItemData.IsXPed = true;

                        }
                    }
                }
            }

            return MakeExperienceString(_TotalExperience, _ExperienceLeft);
        }

		/// <summary>
		/// Parses "KEY:value" options separated by "|"; a missing or unreadable XP or XPLEFT gives
		/// 0. The results come back through the callback. An empty string is parsed as a single
		/// empty option.
		/// </summary>
		private void GetExperienceFromString(string _ExperienceString, UnityAction<int, int> _Return)
		{
            int _ReturnTotal = 0;
            int _ReturnLeft = 0;

            //Split things into an array
            string[] _ExpArray;
			if (string.IsNullOrEmpty(_ExperienceString))
				_ExpArray = new string[] { "" };
			else if (_ExperienceString.Contains("|"))
				_ExpArray = _ExperienceString.Split('|');
			else
				_ExpArray = new string[] { _ExperienceString };

            //Pull out the values
			if (!CS_CampaignPlayerFunctions.GetOption(_ExpArray, "XP:", ref _ReturnTotal))
				_ReturnTotal = 0;
			if (!CS_CampaignPlayerFunctions.GetOption(_ExpArray, "XPLEFT:", ref _ReturnLeft))
				_ReturnLeft = 0;

			_Return.Invoke(_ReturnTotal, _ReturnLeft);
		}

        /// <summary>
        /// Example: 250 and 190 give "XP:250|XPLEFT:190|XPDC:|"; XPDC is written with no value.
        /// </summary>
        private string MakeExperienceString(int _TotalExperience, int _ExperienceLeft)
        {
			//Recalule Experience options.
			StringBuilder _ExperienceString = new StringBuilder();

			_ExperienceString.Append(@"XP:");
			_ExperienceString.Append(_TotalExperience);
			_ExperienceString.Append(@"|");

			_ExperienceString.Append(@"XPLEFT:");
			_ExperienceString.Append(_ExperienceLeft);
            _ExperienceString.Append(@"|");

            _ExperienceString.Append(@"XPDC:");
            _ExperienceString.Append(@"|");

			//Apply
			return _ExperienceString.ToString();

		}

        /// <summary>
        /// Fills a loot record from the defeated entries not yet looted: a dead NPC gives each
        /// storage item at its stored quantity, a monster gives its LootData scaled by group
        /// quantity, and each is marked IsLooted so later closes skip it. Encounter-level loot
        /// still IsAvail is added once with quantity 1 and then marked unavailable.
        /// </summary>
        private void UpdateLootItems(DS_CampaignLootJSON.DS_CampaignLootData _EncounterLootData)
        {
            //Created a formatted list of non-player results of the combat.
            foreach (CS_EncounterModule.EncounterEngineData _MonsterOrNPC in EncounterModule.FullEncounterList)
            {
                //Note the friendly status flag can be overridden in the encounter engine, used when you need to "capture" an enemy for a friendly.
                if (_MonsterOrNPC.HP <= 0 && _MonsterOrNPC.CampaignEncounterDataItemData != null && !_MonsterOrNPC.CampaignEncounterDataItemData.IsLooted)
                {
                    // A defeated NPC not flagged IsDead is left unlooted, so it can still be
                    // looted on a later close.
                    if (_MonsterOrNPC.NPCSheet != null && _MonsterOrNPC.NPCSheet.IsDead)
                    {
                        //Add all loot in the storage of the character
                        foreach (DS_CharacterSingleJSON.DS_StorageData _DS_StorageData in _MonsterOrNPC.NPCSheet.Storage)
                            foreach (DS_CharacterSingleJSON.DS_StorageItemData _DS_StorageItemData in _DS_StorageData.StorageItems)
                                AddLootItem(_EncounterLootData, _DS_StorageItemData, _MonsterOrNPC.Qty );
                        _MonsterOrNPC.CampaignEncounterDataItemData.IsLooted = true;
                    }
                    else if (_MonsterOrNPC.MonsterSheet != null)
                    {
                        //Add Loot items of the monster
                        foreach (DS_MonstersJSON.DS_MonsterLoot _DS_MonsterLoot in _MonsterOrNPC.MonsterSheet.LootData)
                        {
                            AddLootItem(_EncounterLootData, _DS_MonsterLoot, _MonsterOrNPC.Qty);
                        }
                        _MonsterOrNPC.CampaignEncounterDataItemData.IsLooted = true;
                    }
                }
            }

            //Add in any existing loot items - if they've not been left untouched. Checking for "IsAvail" property - we set this to false if it's been added 
            if(EncounterModule.CampaignEncounterData.EncounterLoot != null)
                foreach (DS_CampaignEncountersJSON.DS_CampaignEncounterLootData _DS_CampaignEncounterLootData in EncounterModule.CampaignEncounterData.EncounterLoot)
                    if (_DS_CampaignEncounterLootData.IsAvail)
                    {
                        // The explicit cast turns the encounter loot entry into monster loot, so
                        // the same merging rules apply to it.
                        AddLootItem(_EncounterLootData, (DS_MonstersJSON.DS_MonsterLoot)_DS_CampaignEncounterLootData, 1);
                        _DS_CampaignEncounterLootData.IsAvail = false;
                    }
        }

        /// <summary>
        /// Merges one monster loot line into the loot record. Existing lines are matched by name
        /// for fixed items (Link 0, TableID 0) or by TableID for random tables, and split into the
        /// permanent line (the template) and the temporary line (the rolled result). A new
        /// permanent line is added when none exists or for any table link; otherwise quantities are
        /// added on. When the record IsGenerated, concrete quantities are also rolled into a
        /// temporary line.
        /// </summary>
        private void AddLootItem(DS_CampaignLootJSON.DS_CampaignLootData _EncounterLootData, DS_MonstersJSON.DS_MonsterLoot _MonsterLoot, int _Qty)
        {
            //See if it exists
            DS_CampaignLootJSON.DS_CampaignLootDataItemData _TempLootItem = null;
            DS_CampaignLootJSON.DS_CampaignLootDataItemData _PermLootItem = null;

            DS_RandomLootJSON.DS_RandomLootData _AlreadyCalcdRandList = null; // If the encounter has been regenerated, we'll need to find this if it's a rand list

            for (int i = 0; i < _EncounterLootData.LootItems.Count; i++)
            { 
                if (_MonsterLoot.Link == 0 && _EncounterLootData.LootItems[i].TableID == 0 && _EncounterLootData.LootItems[i].ItemName == _MonsterLoot.Name)
                {
                    if (_EncounterLootData.LootItems[i].IsTemporary)
                        _TempLootItem = _EncounterLootData.LootItems[i];
                    else
                        _PermLootItem = _EncounterLootData.LootItems[i];

                    //We've found both, so stop looking now.
                    if (_PermLootItem != null && _TempLootItem != null)
                        break;
                }
                else if (_MonsterLoot.Link > 0 && _MonsterLoot.Link == _EncounterLootData.LootItems[i].TableID)
                {
                    if (_EncounterLootData.LootItems[i].IsTemporary)
                        _TempLootItem = _EncounterLootData.LootItems[i];
                    else
                        _PermLootItem = _EncounterLootData.LootItems[i];

                    //We've found both, so stop looking now.
                    if (_PermLootItem != null && _TempLootItem != null)
                        break;
                }
            }

            //If it does not exist, or this is a random list
            if (_PermLootItem == null || _MonsterLoot.Link > 0)
            {
                // Quantities scale with the group: SingleQty 2 for a group of 3 gives Qty 6;
                // MinQty 1 and MaxQty 4 give a range of 3 to 12. ForceRange holds ForceVal only
                // when ForceRoll is set.
                _PermLootItem = new DS_CampaignLootJSON.DS_CampaignLootDataItemData();
                _PermLootItem.ItemName = _MonsterLoot.Name;
                _PermLootItem.OverrideName = _MonsterLoot.Name;
                _PermLootItem.Qty = _MonsterLoot.SingleQty * _Qty;
                _PermLootItem.QtyLeft = _PermLootItem.Qty;
                _PermLootItem.IsTemporary = false;
                _PermLootItem.IsRandQty = _MonsterLoot.RandQty;
                _PermLootItem.RandQtyMin = _MonsterLoot.MinQty * _Qty;
                _PermLootItem.RandQtyMax = _MonsterLoot.MaxQty * _Qty;
                _PermLootItem.IsRandItem = _MonsterLoot.Link > 0;
                _PermLootItem.TableID = _MonsterLoot.Link;
                _PermLootItem.ForceRange = _MonsterLoot.ForceRoll ? _MonsterLoot.ForceVal : 0;

                //Add
                _EncounterLootData.LootItems.Add(_PermLootItem);

                //Roll to generate the items if needed.
                if (_EncounterLootData.IsGenerated)
                {
                    // For a table link the random list is looked up; when none is found, the line
                    // is rolled like a fixed item below.
                    if (_MonsterLoot.Link > 0)
                        _AlreadyCalcdRandList = CS_GlobalData.GlobalDataInstance.RandomLootTableData.GetRandomLootList(_MonsterLoot.Link);

                    //Checks to see if there already is a calculated random list item that's been saved adter the encounter has been regenerated
                    if (_AlreadyCalcdRandList == null)
                    {
                        //Create a based on a lot of checks. (Base Item)
                        int _ItemQty = 0;

                        // Random.Range with ints excludes its upper bound, hence MaxQty + 1. One
                        // roll per group member, summed: three members rolling 1 to 4 each give 3
                        // to 12.
                        if (_MonsterLoot.RandQty)
                        {
                            for (int i = 0; i < _Qty; i++)
                                _ItemQty += UnityEngine.Random.Range(_MonsterLoot.MinQty, _MonsterLoot.MaxQty + 1);   //Max is exclusive for ints
                        }
                        else
                        {
                            _ItemQty = _MonsterLoot.SingleQty * _Qty;
                        }

                        //Add a temp item 
                        _PermLootItem = new DS_CampaignLootJSON.DS_CampaignLootDataItemData();
                        // The rolled result is a separate temporary line; _PermLootItem is only
                        // reused as the variable, while the permanent template stays in the list.
                        _PermLootItem.ItemName = _MonsterLoot.Name;
                        _PermLootItem.OverrideName = _MonsterLoot.Name;
                        _PermLootItem.Qty = _ItemQty;
                        _PermLootItem.QtyLeft = _ItemQty;
                        _PermLootItem.IsTemporary = true;
                        _PermLootItem.IsRandQty = _MonsterLoot.RandQty;
                        _PermLootItem.RandQtyMin = _MonsterLoot.MinQty * _Qty;
                        _PermLootItem.RandQtyMax = _MonsterLoot.MaxQty * _Qty;
                        _PermLootItem.IsRandItem = false;
                        _PermLootItem.TableID = 0;
                        _PermLootItem.ForceRange = 0;

                        //Add
                        _EncounterLootData.LootItems.Add(_PermLootItem);
                    }
                    //Roll from calcd list
                    else
                    {
                        // The category is ForceVal when forced, else a roll from 1 to the face
                        // count of the list's dice, e.g. 1 to 6 for six faces. The first range
                        // containing it supplies items, each added through this method again with
                        // the group quantity.
                        DS_DrawRollTypesJSON.DS_DrawRollTypeData _RollType = CS_GlobalData.GlobalDataInstance.DrawRollTypesData.GetDrawRoll(_AlreadyCalcdRandList.Dice);
                        int _RandItemCategory = _MonsterLoot.ForceRoll ? _MonsterLoot.ForceVal : UnityEngine.Random.Range(1, _RollType.FaceData.Count + 1);

                        for (int i = 0; i < _AlreadyCalcdRandList.LootRanges.Count; i++)
                            if (_RandItemCategory >= _AlreadyCalcdRandList.LootRanges[i].RangeFrom && _RandItemCategory <= _AlreadyCalcdRandList.LootRanges[i].RangeTo)
                            {
                                for (int j = 0; j < _AlreadyCalcdRandList.LootRanges[i].LootItems.Count; j++)
                                {
                                    // A recursive call with Link 0, so these items follow the
                                    // fixed-item path and merge by name; RandQty is set when
                                    // QtyMin is below QtyMax.
                                    AddLootItem(_EncounterLootData, new DS_MonstersJSON.DS_MonsterLoot()
                                    {
                                        Name = _AlreadyCalcdRandList.LootRanges[i].LootItems[j].ItemName,
                                        Link = 0,
                                        SingleQty = _AlreadyCalcdRandList.LootRanges[i].LootItems[j].QtyMin,
                                        RandQty = _AlreadyCalcdRandList.LootRanges[i].LootItems[j].QtyMin < _AlreadyCalcdRandList.LootRanges[i].LootItems[j].QtyMax,
                                        MinQty = _AlreadyCalcdRandList.LootRanges[i].LootItems[j].QtyMin,
                                        MaxQty = _AlreadyCalcdRandList.LootRanges[i].LootItems[j].QtyMax,
                                        ForceRoll = false,
                                        ForceVal = 0
                                    }, _Qty);
                                }
                                // Only the first matching range is used.
                                break;
                            }
                    }
                }

            }
            //Add on
            else
            {
                // The add-on path, for items without a positive link that already have a permanent
                // line: the template quantities grow by SingleQty times Qty, and the range too
                // when RandQty is set.
                _PermLootItem.Qty += _MonsterLoot.SingleQty * _Qty;
                _PermLootItem.QtyLeft += _MonsterLoot.SingleQty * _Qty;
                if (_MonsterLoot.RandQty)
                {
                    _PermLootItem.RandQtyMin += _MonsterLoot.MinQty * _Qty;
                    _PermLootItem.RandQtyMax += _MonsterLoot.MaxQty * _Qty;
                }

                //Roll to generate the items if needed - note the static items (Non random items only need adding by qty, not rerolling)
                if (_EncounterLootData.IsGenerated)
                {
                    //Only temp items should have a Link of zero - only generate if there is only a link zerp
                    if (_TempLootItem != null)
                    {
                        //Create a based on a lot of checks. (Perm Item)
                        int _ItemQty = 0;

                        // A temporary line grows by a fresh roll only when the record is generated
                        // and a temporary line exists; otherwise only the template changes.
                        if (_MonsterLoot.RandQty)
                        {
                            for (int i = 0; i < _Qty; i++)
                                _ItemQty += UnityEngine.Random.Range(_MonsterLoot.MinQty, _MonsterLoot.MaxQty + 1);
                        }
                        else
                        {
                            _ItemQty = _MonsterLoot.SingleQty * _Qty;
                        }

                        //Add to temp array
                        _TempLootItem.Qty += _ItemQty;
                        _TempLootItem.QtyLeft += _ItemQty;
                        if (_MonsterLoot.RandQty)
                        {
                            _TempLootItem.RandQtyMin += _MonsterLoot.MinQty * _Qty;
                            _TempLootItem.RandQtyMax += _MonsterLoot.MaxQty * _Qty;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Storage-item version: lines with TableID 0 are matched by LookupName, and only items
        /// with a quantity above 0 are used, copied at their stored quantity. A new permanent line
        /// is added, plus an identical temporary one when the record is generated; an existing line
        /// grows instead, and its temporary partner too when generated.
        /// </summary>
        private void AddLootItem(DS_CampaignLootJSON.DS_CampaignLootData _EncounterLootData, DS_CharacterSingleJSON.DS_StorageItemData _StorageItemData, int _Qty)
        {
            DS_CampaignLootJSON.DS_CampaignLootDataItemData _TempLootItem = null;
            DS_CampaignLootJSON.DS_CampaignLootDataItemData _PermLootItem = null;

            for (int i = 0; i < _EncounterLootData.LootItems.Count; i++)
            { 
                if (_EncounterLootData.LootItems[i].TableID == 0 && _EncounterLootData.LootItems[i].ItemName == _StorageItemData.LookupName)
                {
                    if (_EncounterLootData.LootItems[i].IsTemporary)
                        _TempLootItem = _EncounterLootData.LootItems[i];
                    else
                        _PermLootItem = _EncounterLootData.LootItems[i];

                    //We've found both, so stop looking now.
                    if (_PermLootItem != null && _TempLootItem != null)
                        break;
                }
            }

            //Create a new one
            if (_StorageItemData.Qty > 0)
            {
                //Not in group together will always be a loot item inside the character sheet storage
                if (_PermLootItem == null)
                {
                    _PermLootItem = new DS_CampaignLootJSON.DS_CampaignLootDataItemData();
                    _PermLootItem.ItemName = _StorageItemData.LookupName;
                    _PermLootItem.OverrideName = _StorageItemData.Name;
                    _PermLootItem.Qty = _StorageItemData.Qty;
                    _PermLootItem.QtyLeft = _StorageItemData.Qty;
                    _PermLootItem.IsTemporary = false;
                    _PermLootItem.IsRandQty = false;
                    _PermLootItem.RandQtyMin = 1;
                    _PermLootItem.RandQtyMax = 1;
                    _PermLootItem.IsRandItem = false;
                    _PermLootItem.TableID = 0;
                    // ForceRange is -1 on storage lines, where monster lines carry 0 or ForceVal.
                    _PermLootItem.ForceRange = -1;

                    //Add
                    _EncounterLootData.LootItems.Add(_PermLootItem);


                    //Copy 1:1
                    if (_EncounterLootData.IsGenerated)
                    {
                        _PermLootItem = new DS_CampaignLootJSON.DS_CampaignLootDataItemData();
                        _PermLootItem.ItemName = _StorageItemData.LookupName;
                        _PermLootItem.OverrideName = _StorageItemData.Name;
                        _PermLootItem.Qty = _StorageItemData.Qty;
                        _PermLootItem.QtyLeft = _StorageItemData.Qty;
                        _PermLootItem.IsTemporary = true;
                        _PermLootItem.IsRandQty = false;
                        _PermLootItem.RandQtyMin = 1;
                        _PermLootItem.RandQtyMax = 1;
                        _PermLootItem.IsRandItem = false;
                        _PermLootItem.TableID = 0;
                        _PermLootItem.ForceRange = -1;

                        //Add
                        _EncounterLootData.LootItems.Add(_PermLootItem);
                    }
                }
                //Add to perm  & temp items.
                else
                {
                    // The permanent line always grows here; the temporary line only when the
                    // record is generated and one was found.
                    _PermLootItem.Qty += _StorageItemData.Qty;
                    _PermLootItem.QtyLeft += _StorageItemData.Qty;

                    if (_EncounterLootData.IsGenerated && _TempLootItem != null)
                    {
                        _TempLootItem.Qty += _StorageItemData.Qty;
                        _TempLootItem.QtyLeft += _StorageItemData.Qty;
                    }
                }
            }



        }
        #endregion
    }

}
