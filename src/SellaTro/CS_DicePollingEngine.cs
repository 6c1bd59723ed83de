/*
 * Shows a modal list of rollers for a dice check: each connected Player or TraditionalPlayer
 * client with an active character, plus any NPCs added from a chosen party. OpenDicePollingEngine
 * stores the dialog details and DC values, builds the row list through PopulateScrollSelect, wires
 * up to four footer buttons and then opens the box. The scroll view asks OnGetItemByIndex for
 * rows, and that method reads the shared TempList and CurrentlySelectedItem; clicking a row
 * changes the selection and redraws the affected rows. AddPartyRoller asks which party to add,
 * then AddParty and AddNPC run as coroutines that append to TempList and resize the view.
 * PlayerHasBeenSwitched rewrites a row in place when a client changes character.
 */
using System.Collections.Generic;
using System.Collections;
using SuperScrollView;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

using SellaTro.Data;
using SellaTro.Utilities.ImageUtils;


namespace SellaTro
{
    public class CS_DicePollingEngine : BC_DialogBox
    {
        /// <summary>
        /// Set by the first instance to wake, and cleared by whichever footer button closes the
        /// dialog.
        /// </summary>
        public static CS_DicePollingEngine DicePollingEngineInstance;

        /// <summary>
        /// One row of the list, used for a connected player or for an NPC.
        /// </summary>
        public class DicePollingData
        {
            /// <summary>
            /// Players copy their client NetworkID here, while NPC rows set it to 0, so -1 only
            /// remains if neither path fills it.
            /// </summary>
            public int NetworkID = -1;                     // -1 if not connected
            public string PlayerBroadcastName = "";
            public string PlayerUser = "";

            public Texture2D CharacterImage = null;
            public string CharacterID = "";
            public string CharacterName = "";

            public bool CharacterHasRolled = false;        // Has the character rolled for this scene
            /// <summary>
            /// Players get a fresh four-element array at population time; NPC rows leave it null.
            /// </summary>
            public int[] CharacterRoll = null;             // The DC roll
            public bool IsNPC = false;                     // True if this character is an NPC
            public CS_ConnectedPlayerData ConnectedPlayerData = null;
        }

        #region Function Unity Voids
        /// <summary>
        /// A second engine that wakes while another is registered destroys its own GameObject, so
        /// only one engine is ever reachable through the static field.
        /// </summary>
        private void Awake()
        {
            // Setup the bridge instance
            if (DicePollingEngineInstance == null)
                DicePollingEngineInstance = this;
            else if (DicePollingEngineInstance != this)
                Destroy(gameObject);
        }
        #endregion

        private ModalPanelDetails ThisDialog;

        /// <summary>
        /// Backing data for the scroll view; row indexes in the view are indexes into this list, so
        /// it must be resized in step with SetListItemCount.
        /// </summary>
        private List<DicePollingData> TempList;

        /// <summary>
        /// Compared by reference through IndexOf, so an item from an earlier list is not found
        /// (IndexOf gives -1) and then highlights no row.
        /// </summary>
        private DicePollingData CurrentlySelectedItem;

        [Header("Dialog Fields")]
        [SerializeField] private Button button1 = null;
        [SerializeField] private Button button2 = null;
        [SerializeField] private Button button3 = null;
        [SerializeField] private Button button4 = null;

        [SerializeField] private TextMeshProUGUI button1Text = null;
        [SerializeField] private TextMeshProUGUI button2Text = null;
        [SerializeField] private TextMeshProUGUI button3Text = null;
        [SerializeField] private TextMeshProUGUI button4Text = null;

        [Header("Dice Polling Specific Fields")]
        [SerializeField] private TextMeshProUGUI HeaderText = null;
        [Header("Dice Polling Specific Controls")]
        [SerializeField] private Button ChangeDCButton = null;
        [SerializeField] private Button AddPartyButton = null;
        [Header("Dice Polling Scroll List View Setup")]
        [SerializeField] private LoopListView2 ScrollListView = null;

        private DS_CampaignElementsJSON.DS_CampaignElementData CampaignElementData;

        private uint ElementID;

        /// <summary>
        /// Replaced by the caller's array on open; that same array reference is handed to every
        /// row.
        /// </summary>
        private int[] DCValues = new int[4];

        /// <summary>
        /// Shows the dialog for one campaign element; later clicks reach the caller only through
        /// the Action delegates in _DialogDetail.
        /// </summary>
        public void OpenDicePollingEngine(
            ModalPanelDetails _DialogDetail, 
            uint _ElementID, 
            string[] _DCHeaders, 
            int[] _DCValues,
            DS_CampaignElementsJSON.DS_CampaignElementData _CampaignElementData)
        {
            // This hides the two lowest menu items if they belong to us and not another canvas

            CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(false);

            ThisDialog = _DialogDetail;
            CampaignElementData = _CampaignElementData;
            ElementID = _ElementID;

            // Stores the reference rather than a copy, so changes the caller makes to its array
            // show up the next time rows are drawn.
            DCValues = _DCValues;

            HeaderText.text = ThisDialog.Header;

            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            // Close all buttons
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);

            PopulateScrollSelect();

            // now enable the buttons we use...
            if (ThisDialog.Button1Details != null)
            {
                // Listeners are cleared before adding because the same component is reused, and
                // AddListener would otherwise stack handlers so one click ran several actions.
                button1.onClick.RemoveAllListeners();
                button1.onClick.AddListener(PressButton1Cancel);
                button1Text.text = ThisDialog.Button1Details.ButtonTitle;
                button1.gameObject.SetActive(true);
            }

            if (ThisDialog.Button2Details != null)
            {
                button2.onClick.RemoveAllListeners();
                button2.onClick.AddListener(PressButton2Save);
                button2Text.text = ThisDialog.Button2Details.ButtonTitle;
                button2.gameObject.SetActive(true);
            }

            if (ThisDialog.Button3Details != null)
            {
                button3.onClick.RemoveAllListeners();
                button3.onClick.AddListener(PressButton3Custom);
                button3Text.text = ThisDialog.Button3Details.ButtonTitle;
                button3.gameObject.SetActive(true);
            }

            if (ThisDialog.Button4Details != null)
            {
                button4.onClick.RemoveAllListeners();
                button4.onClick.AddListener(PressButton4Custom);
                button4Text.text = ThisDialog.Button4Details.ButtonTitle;
                button4.gameObject.SetActive(true);
            }

            ChangeDCButton.onClick.RemoveAllListeners();
            ChangeDCButton.onClick.AddListener(() =>
            {
            });

            AddPartyButton.onClick.RemoveAllListeners();
            AddPartyButton.onClick.AddListener(() =>
            {
                AddPartyRoller();
            });

            // show the modal box
            Open(false);
        }

        /// <summary>
        /// Runs the caller's action first, then clears the static reference and puts the
        /// quick-controls canvas back in front before closing. The other three button handlers
        /// follow the same order with their own action.
        /// </summary>
        private void PressButton1Cancel()
        {
            // Invoke
            ThisDialog.Button1Details.Action();

            DicePollingEngineInstance = null;

            CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(true);
            Close();
        }

        private void PressButton2Save()
        {
            ThisDialog.Button2Details.Action();

            DicePollingEngineInstance = null;

            CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(true);
            Close();
        }

        private void PressButton3Custom()
        {
            ThisDialog.Button3Details.Action();

            DicePollingEngineInstance = null;

            CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(true);
            Close();
        }

        private void PressButton4Custom()
        {
            ThisDialog.Button4Details.Action();

            DicePollingEngineInstance = null;

            CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(true);
            Close();
        }

        /// <summary>
        /// Rebuilds the rows from scratch each time the dialog opens, so NPCs added during an
        /// earlier opening are dropped.
        /// </summary>
        private void PopulateScrollSelect()
        {
            TempList = new List<DicePollingData>();

            // Build the connected player list
            foreach (CS_ConnectedPlayerData _Element in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                // Only player-type clients whose character is active get a row; other client types
                // are skipped.
                if ((_Element.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Player || _Element.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.TraditionalPlayer) &&
                    _Element.CharacterIsActive == true)
                {
                    DicePollingData _NewData = new DicePollingData();

                    _NewData.NetworkID = _Element.NetworkID;
                    _NewData.PlayerBroadcastName = _Element.PlayerBroadcastName;
                    _NewData.PlayerUser = _Element.PlayerUser;

                    _NewData.CharacterImage = _Element.CharacterImage;
                    _NewData.CharacterID = _Element.CharacterSheet.CharacterID;
                    _NewData.CharacterName = _Element.CharacterSheet.CharacterName;

                    _NewData.CharacterHasRolled = false;
                    // Each player starts unrolled with a zeroed four-slot roll, one slot per DC
                    // value.
                    _NewData.CharacterRoll = new int[4];
                    _NewData.IsNPC = false;
                    _NewData.ConnectedPlayerData = _Element;

                    TempList.Add(_NewData);
                }
            }

            int Index = 0;

            ScrollListView.enabled = true;
            // TempList was just created, so the null checks always pass; the count can still be
            // zero when no client qualifies.
            ScrollListView.InitListView(TempList != null ? TempList.Count : 0, OnGetItemByIndex);
            // With rows present the view scrolls to the first row and any previous selection
            // object is kept. With none, the selection is cleared.
            if (TempList != null && TempList.Count > 0)
                ScrollListView.MovePanelToItemIndex(Index, 0);
            else
                CurrentlySelectedItem = null;
        }

        /// <summary>
        /// Asks which of four parties to add. Each choice starts AddParty on this component, and
        /// closing the question does nothing.
        /// </summary>
        private void AddPartyRoller()
        {
            ModalPanelDetails _EventModalPanel;

            _EventModalPanel = new ModalPanelDetails(
                "Add Party Members",
                "Which party to you want to add to the xp award?");
            _EventModalPanel.CloseDetails = new EventButtonDetails("", () => { });

            _EventModalPanel.Button1Details = new EventButtonDetails("Party 1", () => StartCoroutine(AddParty(1)));
            _EventModalPanel.Button2Details = new EventButtonDetails("Party 2", () => StartCoroutine(AddParty(2)));
            _EventModalPanel.Button3Details = new EventButtonDetails("Party 3", () => StartCoroutine(AddParty(3)));
            _EventModalPanel.Button4Details = new EventButtonDetails("Party 4", () => StartCoroutine(AddParty(4)));

            CS_DialogModule.DialogController.AskQuestion(_EventModalPanel, false);
        }

        /// <summary>
        /// Every party whose PartyID matches is processed. Each member is looked up by name and
        /// added one after another, because AddNPC is awaited before the next member starts. That
        /// order lets AddNPC's duplicate check see members that were just added.
        /// </summary>
        private IEnumerator AddParty(int _PartyID)
        {
            foreach (DS_CampaignPartyJSON.DS_CampaignPartyData _Party in CS_GlobalData.GlobalDataInstance.CampaignPartyData.CampaignPartyJSON.CampaignPartyData)
            {
                if (_Party.PartyID == _PartyID)
                {
                    foreach (string _PartyMember in _Party.NPCs)
                    {
                        DS_CharacterSingleJSON.DS_CharacterData _NPCData = CS_GlobalData.GlobalDataInstance.CampaignNPCsData.GetNPCWithName(_PartyMember);

                        yield return AddNPC(_NPCData);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one NPC row unless an NPC row with the same CharacterName is already present.
        /// Player rows are not checked, so an NPC can share a name with a player.
        /// </summary>
        private IEnumerator AddNPC(DS_CharacterSingleJSON.DS_CharacterData _NPCData)
        {
            // Check if we already have an entry for this person
            foreach (DicePollingData _XPItem in TempList)
            {
                if (_XPItem.IsNPC && _XPItem.CharacterName == _NPCData.CharacterName)
                {
                    // bail
                    yield break;
                }
            }

            // Load the character data
            yield return CS_GlobalData.GlobalDataInstance.LoadNPCData(_NPCData.CharacterID, _NPCData.CharacterName);

            DicePollingData _NewXPDistribution = new DicePollingData();

            _NewXPDistribution.NetworkID = 0;
            _NewXPDistribution.PlayerBroadcastName = "";
            _NewXPDistribution.PlayerUser = "";

            // Image for the NPC
            string _ImageFileName = (
                string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__ + _NPCData.CharacterID + ".png",
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID)).
                ReplaceIgnoreCase("npc_", "img_");

            _NewXPDistribution.CharacterImage = CS_UtilitiesImages.LoadImageFromFile(_ImageFileName);
            _NewXPDistribution.CharacterID = _NPCData.CharacterID;
            _NewXPDistribution.CharacterName = _NPCData.CharacterName;
            _NewXPDistribution.IsNPC = true;
            _NewXPDistribution.ConnectedPlayerData = null;

            TempList.Add(_NewXPDistribution);

            // Update the scroll view
            ScrollListView.SetListItemCount(TempList.Count, true);
            ScrollListView.RefreshAllShownItem();
        }

        /// <summary>
        /// The scroll view calls this for each visible index; it returns null for an index outside
        /// TempList or a null entry.
        /// </summary>
        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            if (index < 0 || index >= TempList.Count)
                return null;

            DicePollingData _LineItem = TempList[index];
            if (_LineItem == null)
            {
                return null;
            }

            LoopListViewItem2 item;

            // The selected row uses a separate prefab name, so refreshing a row after the
            // selection changes swaps its look between the two templates.
            if (CurrentlySelectedItem != null && index == TempList.IndexOf(CurrentlySelectedItem))
                item = listView.NewListViewItem("ListItemDicePollingSelected");
            else
                item = listView.NewListViewItem("ListItemDicePolling");

            CS_ListItemDicePolling LineItemComponent = item.GetComponent<CS_ListItemDicePolling>();

            // Pooled items are reused, so Init runs only the first time a given item instance is
            // handed out.
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                LineItemComponent.Init();
            }

            // All four callbacks toggle the selection in the same way. For example, with row 2
            // selected, clicking row 5 selects row 5 and then refreshes rows 5 and 2. Clicking row
            // 5 again clears the selection, and IndexOf(null) gives -1, so the refreshes go to -1
            // and 5.
            UnityAction<DicePollingData>[] _ButtonTriggers = new UnityAction<DicePollingData>[4]
            {
                (x) =>
                {
                    int _SelectedIndex = TempList.IndexOf(CurrentlySelectedItem);

                    if (_SelectedIndex != TempList.IndexOf(x))
                        CurrentlySelectedItem = x;
                    else
                        CurrentlySelectedItem = null;

                    ScrollListView.RefreshItemByItemIndex(TempList.IndexOf(CurrentlySelectedItem));
                    ScrollListView.RefreshItemByItemIndex(_SelectedIndex);
                },
                (x) =>
                {
                    int _SelectedIndex = TempList.IndexOf(CurrentlySelectedItem);

                    if (_SelectedIndex != TempList.IndexOf(x))
                        CurrentlySelectedItem = x;
                    else
                        CurrentlySelectedItem = null;

                    ScrollListView.RefreshItemByItemIndex(TempList.IndexOf(CurrentlySelectedItem));
                    ScrollListView.RefreshItemByItemIndex(_SelectedIndex);
                },
                (x) =>
                {
                    int _SelectedIndex = TempList.IndexOf(CurrentlySelectedItem);

                    if (_SelectedIndex != TempList.IndexOf(x))
                        CurrentlySelectedItem = x;
                    else
                        CurrentlySelectedItem = null;

                    ScrollListView.RefreshItemByItemIndex(TempList.IndexOf(CurrentlySelectedItem));
                    ScrollListView.RefreshItemByItemIndex(_SelectedIndex);
                },
                (x) =>
                {
                    int _SelectedIndex = TempList.IndexOf(CurrentlySelectedItem);

                    if (_SelectedIndex != TempList.IndexOf(x))
                        CurrentlySelectedItem = x;
                    else
                        CurrentlySelectedItem = null;

                    ScrollListView.RefreshItemByItemIndex(TempList.IndexOf(CurrentlySelectedItem));
                    ScrollListView.RefreshItemByItemIndex(_SelectedIndex);
                }
            };

            // The row receives the shared DC values, the callbacks, its selection state and its
            // index.
            if (CurrentlySelectedItem != null && index == TempList.IndexOf(CurrentlySelectedItem))
                LineItemComponent.SetItemData(_LineItem, DCValues, _ButtonTriggers, true, index);
            else
                LineItemComponent.SetItemData(_LineItem, DCValues, _ButtonTriggers, false, index);

            return item;
        }

        /// <summary>
        /// Called when a connected client changes character. _OldUniqueCharacterID finds the row,
        /// and the instruction's CharacterUniqueID finds the new player data.
        /// </summary>
        public void PlayerHasBeenSwitched(
            CS_ConnectedInstructionData _ConnectedInstructionMessage, 
            string _OldUniqueCharacterID)
        {
            // Update the characters in the data list
            CS_ConnectedPlayerData _PlayerToUpdate = null;
            // Takes the first non-null connected player whose unique ID matches the new character.
            foreach (CS_ConnectedPlayerData _Player in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_Player != null)
                {
                    if (_Player.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                    {
                        _PlayerToUpdate = _Player;
                        break;
                    }
                }
            }

            // Only the first player row linked to the old ID is updated. The row's image, name and
            // player link are replaced, while its roll state and list position are kept.
            foreach (DicePollingData _Player in TempList)
            {
                if (_Player.ConnectedPlayerData != null)
                {
                    if (_Player.ConnectedPlayerData.CharacterUniqueID == _OldUniqueCharacterID)
                    {
                        _Player.CharacterImage = _PlayerToUpdate.CharacterImage;
                        _Player.CharacterName = _PlayerToUpdate.CharacterSheet.CharacterName;
                        _Player.ConnectedPlayerData = _PlayerToUpdate;

                        break;
                    }
                }
            }

            // Refresh the scroll view
            ScrollListView.RefreshAllShownItem();
        }
    }
}
