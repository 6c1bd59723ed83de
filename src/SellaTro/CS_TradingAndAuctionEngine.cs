using System;
using System.Collections.Generic;
using System.Linq;
using TNet;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SuperScrollView;
using TMPro;
using SellaTro.Data;

namespace SellaTro
{
    /// <summary>
    /// Dialog component derived from BC_DialogBox that holds one trading session at a time through
    /// the static TradingAndAuctionEngineInstance.
    /// </summary>
    public class CS_TradingAndAuctionEngine : BC_DialogBox
    {
        /// <summary>
        /// The live instance; claimed in Awake and set back to null by each close path
        /// (PressButton1Cancel, PressButton2SaveAndProcessTrades, PlayerOnlyCancel, PlayerOnlySave)
        /// before Close, so a later Awake can register a new one.
        /// </summary>
        public static CS_TradingAndAuctionEngine TradingAndAuctionEngineInstance;

        /// <summary>
        /// Static, so it outlives the dialog and must be set before OpenTradingAuctionEngine,
        /// because MainSetup reads it there to pick headers and button text. TradeType and
        /// TradeStatus are reset to None by the two dialog buttons, but not by PlayerOnlyCancel or
        /// PlayerOnlySave.
        /// </summary>
        public static CS_GlobalCollections.ENUM_TradeType TradeType;
        public static CS_GlobalCollections.ENUM_TradeStatus TradeStatus;

        #region Dialog Fields
        [Header("Dialog Fields")]
        [SerializeField] private Button button1 = null;
        [SerializeField] private Button button2 = null;
        [SerializeField] private Button button3 = null;
        [SerializeField] private Button button4 = null;
        [SerializeField] private TextMeshProUGUI button1Text = null;
        [SerializeField] private TextMeshProUGUI button2Text = null;
        [SerializeField] private TextMeshProUGUI button3Text = null;
        [SerializeField] private TextMeshProUGUI button4Text = null;
        /// <summary>
        /// Dialog detail given to OpenTradingAuctionEngine; its Header is prefixed with the trade
        /// type name in ShowHideSellingPanel and its button Actions run when the dialog is closed
        /// by button1 or button2.
        /// </summary>
        private ModalPanelDetails ThisDialog;
        private uint ElementID;

        [Header("UI Visibility")]
        [SerializeField] private RectTransform InventoryRT = null;
        [SerializeField] private RectTransform TradingRT = null;
        [SerializeField] private GameObject ButtonPanel = null;

        [Header("Main Header Fields")]
        [SerializeField] private TextMeshProUGUI HeaderText = null;

        [Header("Local Inventory")]
        [SerializeField] private TextMeshProUGUI InventoryHeader = null;
        /// <summary>
        /// Virtual list bound to InventoryData through OnGetInventoryItemsByIndex.
        /// </summary>
        [SerializeField] private LoopListView2 InventoryItemScrollList = null;
        /// <summary>
        /// Enabled only while an inventory row is selected, by the selection delegate in
        /// OnGetInventoryItemsByIndex.
        /// </summary>
        [SerializeField] private Button MoveItemFromInventoryToAvailable = null;
        /// <summary>
        /// Shown only in games master mode.
        /// </summary>
        [SerializeField] private GameObject GMModeText = null;

        [Header("Available Loot")]
        [SerializeField] private TextMeshProUGUI AvailableLootHeader = null;
        /// <summary>
        /// Resized in ShowHideSellingPanel to fill the whole column when the transactions list is
        /// hidden.
        /// </summary>
        [SerializeField] private RectTransform AvailableLootRT = null;
        [SerializeField] private LoopListView2 AvailableLootScrollList = null;
        /// <summary>
        /// Shown only in games master mode; opens the equipment picker through GMCreateLoot.
        /// </summary>
        [SerializeField] private Button GMCreateItemToAvailableLoot = null;

        [Header("Transactions")]
        [SerializeField] private TextMeshProUGUI TransactionsHeader = null;
        [SerializeField] private LoopListView2 TransactionsScrollList = null;
        /// <summary>
        /// AddTransaction is enabled while an available loot row is selected and PutBackTransaction
        /// while a transaction row is selected; both start disabled on open.
        /// </summary>
        [SerializeField] private Button AddTransaction = null;
        [SerializeField] private Button PutBackTransaction = null;
        #endregion

        #region Data Fields
        /// <summary>
        /// Rows of the current character's storages with a quantity above zero; stays empty for the
        /// games master. ItemQty holds the count at open and ItemQtyLeft drops as amounts are
        /// offered, and PerformUpdateAndSave removes the difference from the character.
        /// </summary>
        private List<InventoryItem> InventoryData = null;
        /// <summary>
        /// Selections are held by reference and turned into an index with IndexOf on every use, so
        /// a row stays highlighted only while that same object is in the list; IndexOf gives -1
        /// when nothing is selected.
        /// </summary>
        private InventoryItem SelectedInventoryItem = null;

        /// <summary>
        /// Shared pool keyed on OverrideName plus equipment Name; AddToLoot merges any amount with
        /// the same pair into the existing row.
        /// </summary>
        private List<AvailableLootItem> AvailableLootData = null;
        private AvailableLootItem SelectedAvailableLootItem = null;

        /// <summary>
        /// Net taken amounts keyed on OverrideName, equipment Name and originating character;
        /// AddToTransactions removes a row once its quantity comes back to exactly zero.
        /// </summary>
        private List<TransactionItem> TransactionData = null;
        private TransactionItem SelectedTransactionItem = null;

        /// <summary>
        /// Campaign loot record used by the games master: temporary entries are replayed on open by
        /// LoadExistingLootForGM and rewritten by PerformUpdateAndSave.
        /// </summary>
        private DS_CampaignLootJSON.DS_CampaignLootData CampaignLootData = null;
        private DS_CampaignElementsJSON.DS_CampaignElementData ElementData = null;

        public List<CS_ConnectedPlayerData> ConnectedPlayerList = null;

        /// <summary>
        /// Handed out by GetNextTransactionID; starts at 1 and is not reset when the same instance
        /// opens a new session.
        /// </summary>
        private int NextTransaction = 1; // For Client
        #endregion

        #region Mono Behaviour Functions
        /// <summary>
        /// Keeps the first registered instance; another component that wakes while one is
        /// registered destroys its own GameObject.
        /// </summary>
        private void Awake()
        {
            if (TradingAndAuctionEngineInstance == null)
                TradingAndAuctionEngineInstance = this;
            else if (TradingAndAuctionEngineInstance != this)
                Destroy(gameObject);
        }
        #endregion

        /// <summary>
        /// Opens a session: stores the data, configures the dialog and its two buttons, rebuilds
        /// the three lists, lays out the panels for TradeType through MainSetup, disables every
        /// action button and hooks their handlers, then opens the dialog. The lists are rebuilt
        /// before MainSetup because MainSetup initialises the scroll views from their current
        /// counts.
        /// </summary>
        public void OpenTradingAuctionEngine(ModalPanelDetails _DialogDetail, DS_CampaignElementsJSON.DS_CampaignElementData _ElementData, DS_CampaignLootJSON.DS_CampaignLootData _CampaignLootData, List<CS_ConnectedPlayerData> _ConnectedPlayerList)
        {
            // Sends the quick controls canvas behind this dialog; every close path brings it back
            // to the front.
            CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(false);

            ThisDialog = _DialogDetail;

            ElementData = _ElementData;
            CampaignLootData = _CampaignLootData;
            ConnectedPlayerList = _ConnectedPlayerList;

            // Temporary; ShowHideSellingPanel overwrites it during MainSetup with the trade type
            // name in front.
            HeaderText.text = ThisDialog.Header;
            DialogDescription.SetText(ThisDialog.Message);

            #region General Dialog Setup
            AutoCloseAfterSeconds = 0f;
            DisplayBeforeAllowClose = 0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;
            #endregion

            #region Button Setup
            // Every button starts hidden, so a dialog detail without Button2Details leaves no
            // finish button at all.
            button1.gameObject.SetActive(false);
            button2.gameObject.SetActive(false);
            button3.gameObject.SetActive(false);
            button4.gameObject.SetActive(false);

            if (ThisDialog.Button1Details != null)
            {
                // Listeners are removed before adding so reopening the same instance does not
                // stack handlers on the button.
                button1.onClick.RemoveAllListeners();
                button1.onClick.AddListener(PressButton1Cancel);
                button1Text.text = ThisDialog.Button1Details.ButtonTitle;
                button1.gameObject.SetActive(true);
            }
            if (ThisDialog.Button2Details != null)
            {
                button2.onClick.RemoveAllListeners();
                button2.onClick.AddListener(PressButton2SaveAndProcessTrades);
                button2Text.text = ThisDialog.Button2Details.ButtonTitle;
                button2.gameObject.SetActive(true);
            }
            #endregion

            // BuildInventoryData assigns a new list for players and the other two are emptied, so
            // previous session data never reaches the views MainSetup initialises next.
            BuildInventoryData();
            BuildAvailableLootData();
            ClearDownTransactions();

            MainSetup();

            // Disabled until a row is selected; the selection delegates in the list item builders
            // switch these on and off.
            MoveItemFromInventoryToAvailable.interactable = false;
            GMCreateItemToAvailableLoot.gameObject.SetActive(CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster);

            AddTransaction.interactable = false;
            PutBackTransaction.interactable = false;

            GMModeText.SetActive(CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster);

            // Handlers are replaced on each open for the same reason as the dialog buttons above.
            MoveItemFromInventoryToAvailable.onClick.RemoveAllListeners();
            MoveItemFromInventoryToAvailable.onClick.AddListener(AddFromInventory);
            GMCreateItemToAvailableLoot.onClick.RemoveAllListeners();
            GMCreateItemToAvailableLoot.onClick.AddListener(GMCreateLoot);

            AddTransaction.onClick.RemoveAllListeners();
            AddTransaction.onClick.AddListener(TakeLoot);
            PutBackTransaction.onClick.RemoveAllListeners();
            PutBackTransaction.onClick.AddListener(PutBackLoot);

            Open(false);
        }

        /// <summary>
        /// Cancels the session on the server, clears the static trade state, runs the caller's
        /// button action, then releases the singleton and restores canvas order. Nothing is saved
        /// locally. Button1Details is set whenever this runs, because the listener is only attached
        /// when it exists.
        /// </summary>
        public void PressButton1Cancel() // Close Button
        {
            CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendCancelTradingSession();
            TradeType = CS_GlobalCollections.ENUM_TradeType.None;
            TradeStatus = CS_GlobalCollections.ENUM_TradeStatus.None;

            // Call the Action from the Button Press
            ThisDialog.Button1Details.Action();

            TradingAndAuctionEngineInstance = null;

            CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(true);

            Close();
        }

        /// <summary>
        /// Saves first and stays open if PerformUpdateAndSave returns false. After saving it ends
        /// the session on the server, where button1 cancels it, then follows the same teardown
        /// order as the cancel button.
        /// </summary>
        public void PressButton2SaveAndProcessTrades()
        {
            if (!PerformUpdateAndSave())
                return;

            CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendEndTradingSession();
            TradeType = CS_GlobalCollections.ENUM_TradeType.None;
            TradeStatus = CS_GlobalCollections.ENUM_TradeStatus.None;

            // Call the Action from the Button Press
            ThisDialog.Button2Details.Action();

            TradingAndAuctionEngineInstance = null;

            CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(true);

            Close();
        }

        /// <summary>
        /// Closes locally only: no server message, no reset of TradeType or TradeStatus and no
        /// button action.
        /// </summary>
        public void PlayerOnlyCancel()
        {
            TradingAndAuctionEngineInstance = null;

            CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(true);

            Close();
        }

        /// <summary>
        /// Same save and teardown as PressButton2SaveAndProcessTrades but without the end-session
        /// message, the static reset or the button action.
        /// </summary>
        public void PlayerOnlySave()
        {
            if (!PerformUpdateAndSave())
                return;

            TradingAndAuctionEngineInstance = null;

            CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(true);

            Close();
        }

        // Main setup for each client
        private void MainSetup()
        {
            // The three scroll views are initialised before any header text is chosen; the views
            // take the counts of the lists built by the caller.
            PopulateInventoryPanel();
            PopulateLootPanel();
            PopulateTransactionsPanel();

            // Both branches map each TradeType to a main header, available loot header,
            // transactions header and finish button text; an unlisted type shows "Invalid Trade
            // Type", passes a null transactions header, which hides the transactions list, and
            // hides the finish button.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
            {
                // Sends a Setup transaction for each temporary campaign loot entry; the lists fill
                // when those transactions are applied through ActionTransaction.
                LoadExistingLootForGM();
                InventoryHeader.text = "GM/NPC Inventory";

                switch (TradeType)
                {
                    case CS_GlobalCollections.ENUM_TradeType.Open:
                        {
                            ShowHideSellingPanel("Open Trade", "Items Available In Trade", "Transactions", "Finish Trade");
                            break;
                        }
                    case CS_GlobalCollections.ENUM_TradeType.Trading:
                        {
                            ShowHideSellingPanel("Trading", "Items Available In Trade", "Transactions", "Finish Trade");
                            break;
                        }
                    case CS_GlobalCollections.ENUM_TradeType.Auction:
                        {
                            ShowHideSellingPanel("Auction", "Items In Auction", "Item Bids", "Finish Auction");
                            break;
                        }
                    case CS_GlobalCollections.ENUM_TradeType.BlindAuction:
                        {
                            ShowHideSellingPanel("Blind Auction", "Items In Auction", "Item Bids", "Finish Auction");
                            break;
                        }
                    case CS_GlobalCollections.ENUM_TradeType.Looting:
                        {
                            ShowHideSellingPanel("Looting", "Campaign Loot", "Transactions", "Finish Looting");
                            break;
                        }
                    case CS_GlobalCollections.ENUM_TradeType.Giving:
                        {
                            ShowHideSellingPanel("Giving", "Items For Giving", "Transactions", "Finish Giving");
                            break;
                        }
                    case CS_GlobalCollections.ENUM_TradeType.Stealing:
                        {
                            ShowHideSellingPanel("Stealing", "Items Available For Stealing", "Stolen items", "Finish Steal");
                            break;
                        }
                    default:
                        {
                            ShowHideSellingPanel("Invalid Trade Type", "N/A", null, "N/A");
                            // Hidden after ShowHideSellingPanel has set its text to N/A, so an
                            // invalid session can only be cancelled.
                            button2.gameObject.SetActive(false);
                            break;
                        }
                }
            }
            else
            {
                // Player wording describes the transactions list as the player's own taken items,
                // since ActionTransaction records on a player client only transactions of this
                // client's own characters.
                InventoryHeader.text = "Character Inventories";

                switch (TradeType)
                {
                    case CS_GlobalCollections.ENUM_TradeType.Open:
                        {
                            ShowHideSellingPanel("Open Trade", "Items Available For Trade", "Taken Items", "I'm Done");
                            break;
                        }
                    case CS_GlobalCollections.ENUM_TradeType.Trading:
                        {
                            ShowHideSellingPanel("Trading", "Items Available For Trade", "Taken Items", "I'm Done");
                            break;
                        }
                    case CS_GlobalCollections.ENUM_TradeType.Auction:
                        {
                            ShowHideSellingPanel("Auction", "Items In Auction", "Your Bidding Items", "I'm Done");
                            break;
                        }
                    case CS_GlobalCollections.ENUM_TradeType.BlindAuction:
                        {
                            ShowHideSellingPanel("Blind Auction", "Items In Auction", "Your Bidding Items", "I'm Done");
                            break;
                        }
                    case CS_GlobalCollections.ENUM_TradeType.Looting:
                        {
                            ShowHideSellingPanel("Looting", "Campaign Loot", "Taken Loot", "I'm Done");
                            break;
                        }
                    case CS_GlobalCollections.ENUM_TradeType.Giving:
                        {
                            ShowHideSellingPanel("Giving", "Items For Giving", "Taken Items", "I'm Done");
                            break;
                        }
                    case CS_GlobalCollections.ENUM_TradeType.Stealing:
                        {
                            ShowHideSellingPanel("Stealing", "Items Available For Stealing", "Stealing Items", "I'm Done");
                            break;
                        }
                    default:
                        {
                            ShowHideSellingPanel("Invalid Trade Type", "N/A", null, "N/A");
                            button2.gameObject.SetActive(false);
                            break;
                        }
                }
            }
        }

        // Display the relevent Headers and Buttons
        private void ShowHideSellingPanel(string _MainHeader, string _AvailableLootHeader, string _TransactionsHeader, string _AcceptAndCloseButtonText)
        {
            // For example, with a dialog header of "Market" and TradeType Auction the header reads
            // "Auction: Market"; a null or empty dialog header leaves just "Auction".
            if (String.IsNullOrEmpty(ThisDialog.Header))
                HeaderText.text = _MainHeader;
            else
                HeaderText.text = _MainHeader + ": " + ThisDialog.Header;

            AvailableLootHeader.text = _AvailableLootHeader;
            button2Text.text = _AcceptAndCloseButtonText;

            // A null or empty transactions header hides the transactions list and stretches the
            // available loot panel to the bottom of its parent (anchorMin y 0); otherwise the
            // panel's bottom anchor sits at 0.447 of the parent's height and the transactions list
            // is shown.
            if (string.IsNullOrEmpty(_TransactionsHeader)) // Auto Sell Setup
            {
                TransactionsHeader.text = ""; // Hide this component
                AvailableLootRT.localPosition = new Vector3(-192.3f, -14.38f, 0f);
                AvailableLootRT.anchorMin = new Vector2(0f, 0f);
                AvailableLootRT.anchoredPosition = new Vector2(0f, -14.38f);
                AvailableLootRT.sizeDelta = new Vector2(0f, -27.35f);

                TransactionsScrollList.gameObject.SetActive(false);
            }
            else
            {
                TransactionsHeader.text = _TransactionsHeader;
                AvailableLootRT.localPosition = new Vector3(-192.3f, 84.24702f, 0f);
                AvailableLootRT.anchorMin = new Vector2(0f, 0.447f);
                AvailableLootRT.anchoredPosition = new Vector2(0f, -5.6f);
                AvailableLootRT.sizeDelta = new Vector2(0f, -45f);

                TransactionsScrollList.gameObject.SetActive(true);
            }

            // The games master layout uses a sizeDelta height of -84, shorter than the player
            // layout's roughly -46.5, and shows ButtonPanel; the player layout hides ButtonPanel.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
            {
                #region Position - GM
                InventoryRT.anchoredPosition = new Vector2(12.40002f, 8.099976f);
                InventoryRT.sizeDelta = new Vector2(-37.8f, -84f);

                TradingRT.anchoredPosition = new Vector2(-14.44995f, 8.099976f);
                TradingRT.sizeDelta = new Vector2(-51.4f, -84f);

                ButtonPanel.SetActive(true);
                #endregion
            }
            else
            {
                ButtonPanel.SetActive(false);

                #region Position - Players
                InventoryRT.anchoredPosition = new Vector2(12.40002f, -10.65f);
                InventoryRT.sizeDelta = new Vector2(-37.79999f, -46.48566f);

                TradingRT.anchoredPosition = new Vector2(-14.44995f, -10.654f);
                TradingRT.sizeDelta = new Vector2(-51.39999f, -46.49286f);
                #endregion
            }
        }

        #region Local Inventory
        /// <summary>
        /// Empties InventoryData, leaves it empty for the games master, and for players flattens
        /// the current character's storages into one row per stored item.
        /// </summary>
        private void BuildInventoryData()
        {
            if (InventoryData == null)
                InventoryData = new List<InventoryItem>();
            else
                InventoryData.Clear();

            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
                return;

            // Keeps only the active entry of MyPlayers whose CharacterUniqueID matches
            // CurrentCharacter and that has a sheet, walks every storage and its items with Qty
            // above zero, and inner-joins on the equipment list by LookupName and on the rules
            // item types by ItemType, so items missing from either table are dropped. Rows sort by
            // item type Order, then equipment Order, then item Name. ItemQty and ItemQtyLeft both
            // start at the stored Qty, and the result replaces the list cleared above.
            InventoryData = CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers
                .Where(_MyPlayer => _MyPlayer.CharacterSheet != null && _MyPlayer.CharacterIsActive == true && _MyPlayer.CharacterUniqueID == CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID)
                .SelectMany(_MyPlayer => _MyPlayer.CharacterSheet.Storage, (_MyPlayer, _Storages) => new { _MyPlayer, _Storages })
                .SelectMany(a => a._Storages.StorageItems, (a, _Items) => new { a, _Items })
                .Where(a => a._Items.Qty > 0)
                .Join(CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData, a => a._Items.LookupName, _Equipment => _Equipment.Name, (a, _Equipment) => new { a, _Equipment })
                .Join(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.ItemTypes, a => a._Equipment.ItemType, _Categories => _Categories.Lookup, (a, _Categories) => new { a, _Categories })
                .OrderBy(a => a._Categories.Order)
                .ThenBy(a => a.a._Equipment.Order)
                .ThenBy(a => a.a.a._Items.Name)
                .Select(a => new InventoryItem { ConnectedPlayerData = a.a.a.a._MyPlayer, Character = a.a.a.a._MyPlayer.CharacterSheet, Storage = a.a.a.a._Storages, Item = a.a.a._Items, ItemQty = a.a.a._Items.Qty, ItemQtyLeft = a.a.a._Items.Qty })
                .ToList();
        }

        /// <summary>
        /// Reinitialises the list view with the current row count and jumps to the first row; with
        /// no rows the selection is cleared, otherwise the previous selection reference is kept.
        /// </summary>
        private void PopulateInventoryPanel()
        {
            int _StartPosition = 0;

            InventoryItemScrollList.enabled = true; // Enable the loop list view(fix the bug "Em Engine do not call OnEnable when its component enabled is set to true from false.")
            // InitListView registers OnGetInventoryItemsByIndex as the callback the list view uses
            // to build each row it shows.
            InventoryItemScrollList.InitListView((InventoryData != null ? InventoryData.Count : 0), OnGetInventoryItemsByIndex);
            if (InventoryData != null && InventoryData.Count > 0)
                InventoryItemScrollList.MovePanelToItemIndex(_StartPosition, 0);
            else
                SelectedInventoryItem = null;
        }

        // this method is called when creating the list item.
        private LoopListViewItem2 OnGetInventoryItemsByIndex(LoopListView2 _LoopListView, int _Index)
        {
            // Out-of-range and null rows return null instead of an item.
            if (_Index < 0 || _Index >= InventoryData.Count)
                return null;

            if (InventoryData[_Index] == null)
                return null;

            InventoryItem _ItemData = InventoryData[_Index];

            LoopListViewItem2 _Item;

            // The selected row is built from a separate prefab name, so changing the selection
            // needs a refresh of both the old and new index to swap prefabs.
            if (SelectedInventoryItem != null && _Index == InventoryData.IndexOf(SelectedInventoryItem))
                _Item = _LoopListView.NewListViewItem("ListItemTradingInventorySelected");
            else
                _Item = _LoopListView.NewListViewItem("ListItemTradingInventory");

            CS_ListItemTradingInventory Script = _Item.GetComponent<CS_ListItemTradingInventory>();

            // Pooled items keep IsInitHandlerCalled, so Init runs once per created item and not on
            // every rebind.
            if (_Item.IsInitHandlerCalled == false)
            {
                _Item.IsInitHandlerCalled = true;
                Script.Init();
            }

            // Clicking toggles: clicking the selected row clears the selection and clicking
            // another row moves it there. For example, with row 2 selected, clicking row 5
            // refreshes 5 and then 2; clicking row 5 again clears it, refreshing index -1 and then
            // 5.
            UnityAction<InventoryItem> _Selected = delegate (InventoryItem x) {
                int _Previous = InventoryData.IndexOf(SelectedInventoryItem);

                if (_Previous != InventoryData.IndexOf(x))
                    SelectedInventoryItem = x;
                else
                    SelectedInventoryItem = null;

                MoveItemFromInventoryToAvailable.interactable = SelectedInventoryItem != null;

                InventoryItemScrollList.RefreshItemByItemIndex(InventoryData.IndexOf(SelectedInventoryItem)); //Highlight the Selected
                InventoryItemScrollList.RefreshItemByItemIndex(_Previous); //Remove the Previous Highlight
            };
            UnityAction _DoubleClicked = delegate () {
            };

            // The selected flag passed to the row script follows the same test that chose the
            // prefab above.
            if (SelectedInventoryItem != null && _Index == InventoryData.IndexOf(SelectedInventoryItem))
                Script.SetItemData(_ItemData, _Selected, _DoubleClicked, true, _Index);
            else
                Script.SetItemData(_ItemData, _Selected, _DoubleClicked, false, _Index);

            return _Item;
        }

        #endregion

        #region Available Loot
        /// <summary>
        /// Starts each session empty; rows arrive only through ActionTransaction calling AddToLoot.
        /// </summary>
        private void BuildAvailableLootData()
        {
            if (AvailableLootData == null)
                AvailableLootData = new List<AvailableLootItem>();
            else
                AvailableLootData.Clear();
        }

        /// <summary>
        /// Same initialisation as PopulateInventoryPanel for the available loot list.
        /// </summary>
        private void PopulateLootPanel()
        {
            int _StartPosition = 0;

            AvailableLootScrollList.enabled = true; // Enable the loop list view(fix the bug "Em Engine do not call OnEnable when its component enabled is set to true from false.")
            AvailableLootScrollList.InitListView((AvailableLootData != null ? AvailableLootData.Count : 0), OnGetAvailableLootByIndex);
            if (AvailableLootData != null && AvailableLootData.Count > 0)
                AvailableLootScrollList.MovePanelToItemIndex(_StartPosition, 0);
            else
                SelectedAvailableLootItem = null;
        }

        // Load existing loot for GM
        private void LoadExistingLootForGM()
        {
            // Nothing to replay when there is no campaign loot or it has no items.
            if (CampaignLootData == null || CampaignLootData.LootItems == null || CampaignLootData.LootItems.Count <= 0)
                return;

            // Only temporary entries are replayed, each as a Setup transaction from "GM". Qty
            // carries QtyLeft and OriginalQty carries Qty, so an entry of 5 with 3 left is sent as
            // Qty 3 with OriginalQty 5.
            foreach (DS_CampaignLootJSON.DS_CampaignLootDataItemData _LootItem in CampaignLootData.LootItems)
            {
                if (_LootItem.IsTemporary == false)
                    continue;

                CS_ConnectedTradingAuctionData _ConnectedTradingAuctionData = new CS_ConnectedTradingAuctionData();
                _ConnectedTradingAuctionData.NetworkID = TNManager.playerID;
                _ConnectedTradingAuctionData.CharacterID = "GM";
                _ConnectedTradingAuctionData.CharacterUniqueID = "GM";
                _ConnectedTradingAuctionData.TransactionID = -1;
                _ConnectedTradingAuctionData.TransType = CS_GlobalCollections.ENUM_TradeTransType.Setup;
                _ConnectedTradingAuctionData.LookupName = _LootItem.ItemName;
                // When OverrideName equals ItemName the display name comes from GetEquipmentName
                // with a null item; otherwise the stored override is used. This value is half of
                // the key AddToLoot merges on.
                if (_LootItem.ItemName == _LootItem.OverrideName)
                    _ConnectedTradingAuctionData.OverrideName = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentName(null, _LootItem.ItemName);
                else
                    _ConnectedTradingAuctionData.OverrideName = _LootItem.OverrideName;
                _ConnectedTradingAuctionData.OriginalQty = _LootItem.Qty;
                _ConnectedTradingAuctionData.Qty = _LootItem.QtyLeft;

                // ValidateTransaction returns at once for Setup; it is still called here as on
                // every games master send path.
                ValidateTransaction(_ConnectedTradingAuctionData);

                CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendTradingTransactionFromGM(_ConnectedTradingAuctionData);
            }
        }

        // this method is called when creating the list item.
        private LoopListViewItem2 OnGetAvailableLootByIndex(LoopListView2 _LoopListView, int _Index)
        {
            if (_Index < 0 || _Index >= AvailableLootData.Count)
                return null;

            if (AvailableLootData[_Index] == null)
                return null;

            AvailableLootItem _ItemData = AvailableLootData[_Index];

            LoopListViewItem2 _Item;

            if (SelectedAvailableLootItem != null && _Index == AvailableLootData.IndexOf(SelectedAvailableLootItem))
                _Item = _LoopListView.NewListViewItem("ListItemTradingAvailableLootSelected");
            else
                _Item = _LoopListView.NewListViewItem("ListItemTradingAvailableLoot");

            CS_ListItemTradingAvailableLoot Script = _Item.GetComponent<CS_ListItemTradingAvailableLoot>();

            if (_Item.IsInitHandlerCalled == false)
            {
                _Item.IsInitHandlerCalled = true;
                Script.Init();
            }

            // Same toggle pattern as the inventory list, switching AddTransaction on only while a
            // loot row is selected.
            UnityAction<AvailableLootItem> _Selected = delegate (AvailableLootItem x) {
                int _Previous = AvailableLootData.IndexOf(SelectedAvailableLootItem);

                if (_Previous != AvailableLootData.IndexOf(x))
                    SelectedAvailableLootItem = x;
                else
                    SelectedAvailableLootItem = null;

                AddTransaction.interactable = SelectedAvailableLootItem != null;

                AvailableLootScrollList.RefreshItemByItemIndex(AvailableLootData.IndexOf(SelectedAvailableLootItem)); //Highlight the Selected
                AvailableLootScrollList.RefreshItemByItemIndex(_Previous); //Remove the Previous Highlight
            };
            UnityAction _DoubleClicked = delegate () {
            };

            if (SelectedAvailableLootItem != null && _Index == AvailableLootData.IndexOf(SelectedAvailableLootItem))
                Script.SetItemData(_ItemData, _Selected, _DoubleClicked, true, _Index);
            else
                Script.SetItemData(_ItemData, _Selected, _DoubleClicked, false, _Index);

            return _Item;
        }
        #endregion

        #region Transactions
        /// <summary>
        /// Empties the transaction list for a new session, creating it on first use.
        /// </summary>
        private void ClearDownTransactions()
        {
            if (TransactionData == null)
                TransactionData = new List<TransactionItem>();
            else
                TransactionData.Clear();
        }

        private void PopulateTransactionsPanel()
        {
            int _StartPosition = 0;

            // Same initialisation as PopulateInventoryPanel for the transactions list.
            TransactionsScrollList.enabled = true; // Enable the loop list view(fix the bug "Em Engine do not call OnEnable when its component enabled is set to true from false.")
            TransactionsScrollList.InitListView((TransactionData != null ? TransactionData.Count : 0), OnGetTransactionsByIndex);
            if (TransactionData != null && TransactionData.Count > 0)
                TransactionsScrollList.MovePanelToItemIndex(_StartPosition, 0);
            else
                SelectedTransactionItem = null;
        }

        // this method is called when creating the list item.
        private LoopListViewItem2 OnGetTransactionsByIndex(LoopListView2 _LoopListView, int _Index)
        {
            if (_Index < 0 || _Index >= TransactionData.Count)
                return null;

            if (TransactionData[_Index] == null)
                return null;

            TransactionItem _ItemData = TransactionData[_Index];

            LoopListViewItem2 _Item;

            if (SelectedTransactionItem != null && _Index == TransactionData.IndexOf(SelectedTransactionItem))
                _Item = _LoopListView.NewListViewItem("ListItemTradingTransactionsSelected");
            else
                _Item = _LoopListView.NewListViewItem("ListItemTradingTransactions");

            CS_ListItemTradingTransactions Script = _Item.GetComponent<CS_ListItemTradingTransactions>();

            if (_Item.IsInitHandlerCalled == false)
            {
                _Item.IsInitHandlerCalled = true;
                Script.Init();
            }

            // Same toggle pattern, switching PutBackTransaction on only while a transaction row is
            // selected.
            UnityAction<TransactionItem> _Selected = delegate (TransactionItem x) {
                int _Previous = TransactionData.IndexOf(SelectedTransactionItem);

                if (_Previous != TransactionData.IndexOf(x))
                    SelectedTransactionItem = x;
                else
                    SelectedTransactionItem = null;

                PutBackTransaction.interactable = SelectedTransactionItem != null;

                TransactionsScrollList.RefreshItemByItemIndex(TransactionData.IndexOf(SelectedTransactionItem)); //Highlight the Selected
                TransactionsScrollList.RefreshItemByItemIndex(_Previous); //Remove the Previous Highlight
            };
            UnityAction _DoubleClicked = delegate () {
            };

            if (SelectedTransactionItem != null && _Index == TransactionData.IndexOf(SelectedTransactionItem))
                Script.SetItemData(_ItemData, _Selected, _DoubleClicked, true, _Index);
            else
                Script.SetItemData(_ItemData, _Selected, _DoubleClicked, false, _Index);

            return _Item;
        }
        #endregion

        /// <summary>
        /// Returns the current value and then increments it, so the first call yields 1 and the
        /// next 2.
        /// </summary>
        public int GetNextTransactionID()
        {
            return NextTransaction++;
        }

        /// <summary>
        /// Adjusts a transaction before it is sent: inventory offers, created items and Setup pass
        /// unchanged, and a Taken request is capped at the QuantityLeft of the available row with
        /// the same OverrideName and equipment Name. For example, taking 5 when 3 are left lowers
        /// Qty to 3 while OriginalQty stays 5, a difference ActionTransaction later reports to the
        /// requesting client. Requests with no matching row leave Qty as it is.
        /// </summary>
        public void ValidateTransaction(CS_ConnectedTradingAuctionData _ConnectedTradingAuctionData)
        {
            // We check the transactions here
            if (_ConnectedTradingAuctionData.TransType == CS_GlobalCollections.ENUM_TradeTransType.NPCFromInventory ||
                _ConnectedTradingAuctionData.TransType == CS_GlobalCollections.ENUM_TradeTransType.PlayerFromInventory ||
                _ConnectedTradingAuctionData.TransType == CS_GlobalCollections.ENUM_TradeTransType.GMCreated)
                return; // we don't need to do validate because they are added in the locations. Storage

            if (_ConnectedTradingAuctionData.TransType == CS_GlobalCollections.ENUM_TradeTransType.Setup)
                return; // we don't need to do validate because they are added in the locations. Storage

            for (int i = 0; i < AvailableLootData.Count; i++)
            {
                if (_ConnectedTradingAuctionData.OverrideName != AvailableLootData[i].OverrideName)
                    continue;

                if (_ConnectedTradingAuctionData.LookupName != AvailableLootData[i].Item.Name)
                    continue;

                if (_ConnectedTradingAuctionData.TransType == CS_GlobalCollections.ENUM_TradeTransType.Taken)
                {
                    // Only lowers Qty; a request within the quantity left is sent unchanged.
                    if (AvailableLootData[i].QuantityLeft < _ConnectedTradingAuctionData.Qty)
                    {
                        _ConnectedTradingAuctionData.Qty = AvailableLootData[i].QuantityLeft;
                        break;
                    }
                }
                else if (_ConnectedTradingAuctionData.TransType == CS_GlobalCollections.ENUM_TradeTransType.PutBack)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Applies one transaction to the local lists. Inventory offers, created items and Setup
        /// add stock to available loot, raising StartingQuantity as well as QuantityLeft; Taken
        /// subtracts Qty from available loot and PutBack adds it back, and both record the opposite
        /// amount against the originating character in the transactions list. Transactions whose
        /// LookupName has no equipment entry are ignored before any list is changed.
        /// </summary>
        public void ActionTransaction(CS_ConnectedTradingAuctionData _ConnectedTradingAuctionData)
        {
            DS_EquipmentJSON.DS_EquipmentItemData _Equipment = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentItem(_ConnectedTradingAuctionData.LookupName);

            if (_Equipment == null)
                return;

            // True for NPCFromInventory, PlayerFromInventory, GMCreated and Setup, the same types
            // ValidateTransaction lets through unchanged.
            bool _AddingNew = (_ConnectedTradingAuctionData.TransType == CS_GlobalCollections.ENUM_TradeTransType.NPCFromInventory ||
                _ConnectedTradingAuctionData.TransType == CS_GlobalCollections.ENUM_TradeTransType.PlayerFromInventory ||
                _ConnectedTradingAuctionData.TransType == CS_GlobalCollections.ENUM_TradeTransType.GMCreated)
                ? true : _ConnectedTradingAuctionData.TransType == CS_GlobalCollections.ENUM_TradeTransType.Setup;

            #region Remove Amounts
            // Only the client whose playerID sent the transaction reports a reduced allocation and
            // lowers its own inventory row.
            if (TNManager.playerID == _ConnectedTradingAuctionData.NetworkID)
            {
                // Need the player to know that they only got some of what they want
                if(_ConnectedTradingAuctionData.Qty != _ConnectedTradingAuctionData.OriginalQty && !_AddingNew)
                    CS_DialogModule.DialogController.DisplayInformationBox("Some of the requested item quantities have already been taken.<br>Requested: " + _ConnectedTradingAuctionData.OriginalQty + " Allocated: " + _ConnectedTradingAuctionData.Qty, 0f);

                // Offers from inventory lower ItemQtyLeft on the sending client, and
                // AddFromInventory caps later offers at that value; for example 4 in a backpack
                // with 3 offered leaves 1.
                if (_ConnectedTradingAuctionData.TransType == CS_GlobalCollections.ENUM_TradeTransType.NPCFromInventory || _ConnectedTradingAuctionData.TransType == CS_GlobalCollections.ENUM_TradeTransType.PlayerFromInventory)
                {
                    for (int i = 0; i < InventoryData.Count; i++)
                    {
                        // The inventory row is matched on the offered name plus storage type and name,
                        // because the same item can sit in several storage locations. Only the
                        // first match is reduced.
                        if ((InventoryData[i].Item.IsKnown ? InventoryData[i].Item.Name : CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentName(null, InventoryData[i].Item.LookupName)) == _ConnectedTradingAuctionData.OverrideName && InventoryData[i].Storage.StorageType == _ConnectedTradingAuctionData.StorageType && InventoryData[i].Storage.StorageName == _ConnectedTradingAuctionData.StorageName)
                        {
                            // PerformUpdateAndSave later removes ItemQty minus ItemQtyLeft from
                            // the character's storage.
                            InventoryData[i].ItemQtyLeft -= _ConnectedTradingAuctionData.Qty;
                            InventoryItemScrollList.RefreshItemByItemIndex(i);
                            break;
                        }
                    }
                }
            }
            #endregion

            #region ConnectedPlayer
            CS_ConnectedPlayerData _ConnectedPlayerData = null;

            // Looks up the originating character in ConnectedPlayersList; when no connected player
            // has that CharacterUniqueID it stays null, and AddToTransactions then groups the row
            // under a null player.
            foreach (CS_ConnectedPlayerData _ConnectedPlayerSearchData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerSearchData.CharacterUniqueID == _ConnectedTradingAuctionData.CharacterUniqueID)
                {
                    _ConnectedPlayerData = _ConnectedPlayerSearchData;
                    break;
                }
            }
            #endregion

            // Added stock and put backs are positive, takes negative. For example a Taken of 2
            // gives -2: QuantityLeft drops by 2 and the transaction row gains 2; a PutBack of 2
            // does the reverse.
            int _Amount = ((_AddingNew || _ConnectedTradingAuctionData.TransType == CS_GlobalCollections.ENUM_TradeTransType.PutBack) ? _ConnectedTradingAuctionData.Qty : _ConnectedTradingAuctionData.Qty * -1);

            AddToLoot(_Equipment, _ConnectedTradingAuctionData.OverrideName, _Amount, _AddingNew);

            // The games master records every take and put back; a player client records only those
            // whose originating character is connected and has this client's playerID as
            // NetworkID. Transactions that add stock never create transaction rows.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster && _AddingNew == false)
                AddToTransactions(_ConnectedPlayerData, _Equipment, _ConnectedTradingAuctionData.OverrideName, _Amount * -1);
            else if (CS_GlobalControllers.GameMode != CS_GlobalCollections.ENUM_GameMode.GamesMaster && _AddingNew == false && _ConnectedPlayerData != null && _ConnectedPlayerData.NetworkID == TNManager.playerID)
                AddToTransactions(_ConnectedPlayerData, _Equipment, _ConnectedTradingAuctionData.OverrideName, _Amount * -1);
        }

        /// <summary>
        /// Merges the amount into the row with the same OverrideName and equipment Name or appends
        /// a new row whose StartingQuantity and QuantityLeft both equal the amount. An existing row
        /// always changes QuantityLeft but changes StartingQuantity only when _AddingNew. Rows
        /// created here have no ItemLootData, which PerformUpdateAndSave turns into new temporary
        /// campaign entries.
        /// </summary>
        private void AddToLoot(DS_EquipmentJSON.DS_EquipmentItemData _Equipment, string _OverrideName, int _Quantity, bool _AddingNew)
        {
            int _Index = -1;

            for (int i = 0; i < AvailableLootData.Count; i++)
            {
                if (AvailableLootData[i].OverrideName == _OverrideName && AvailableLootData[i].Item.Name == _Equipment.Name)
                {
                    _Index = i;
                    break;
                }
            }

            if (_Index < 0)
            {
                AvailableLootItem _NewItem = new AvailableLootItem();
                _NewItem.Item = _Equipment;
                _NewItem.ItemLootData = null;
                _NewItem.OverrideName = _OverrideName;
                _NewItem.StartingQuantity = _Quantity;
                _NewItem.QuantityLeft = _Quantity;

                AvailableLootData.Add(_NewItem);
            }
            else
            {
                if (_AddingNew)
                    AvailableLootData[_Index].StartingQuantity += _Quantity;

                AvailableLootData[_Index].QuantityLeft += _Quantity;
            }

            // The list view count is updated before visible rows are refreshed so an appended row
            // can be built.
            AvailableLootScrollList.SetListItemCount(AvailableLootData.Count, false);
            AvailableLootScrollList.RefreshAllShownItem();

            // Scrolls to the first row carrying this OverrideName.
            for (int i = 0; i < AvailableLootData.Count; i++)
            {
                if (AvailableLootData[i].OverrideName == _OverrideName)
                {
                    AvailableLootScrollList.MovePanelToItemIndex(i, 0);
                    return;
                }
            }
        }

        /// <summary>
        /// Keys rows on OverrideName, equipment Name and originating character, where a null player
        /// matches only another null player. A new key appends a row with the given quantity; an
        /// existing row is adjusted and is removed if it would reach exactly zero. For example a
        /// row holding 3 receiving -3 from a put back is removed, while -1 leaves 2.
        /// </summary>
        private void AddToTransactions(CS_ConnectedPlayerData _OriginatingPlayer, DS_EquipmentJSON.DS_EquipmentItemData _Equipment, string _OverrideName, int _Quantity)
        {
            int _Index = -1;

            for (int i = 0; i < TransactionData.Count; i++)
            {
                if (TransactionData[i].OverrideName == _OverrideName && TransactionData[i].Item.Name == _Equipment.Name)
                {
                    if (TransactionData[i].ConnectedPlayerData != null && _OriginatingPlayer != null && TransactionData[i].ConnectedPlayerData.CharacterUniqueID == _OriginatingPlayer.CharacterUniqueID)
                    {
                        _Index = i;
                        break;
                    }
                    else if (TransactionData[i].ConnectedPlayerData == null && _OriginatingPlayer == null)
                    {
                        _Index = i;
                        break;
                    }
                }
            }

            if (_Index < 0)
            {
                TransactionItem _NewItem = new TransactionItem();
                _NewItem.ConnectedPlayerData = _OriginatingPlayer;
                _NewItem.OverrideName = _OverrideName;
                _NewItem.Item = _Equipment;
                _NewItem.Quantity = _Quantity;

                TransactionData.Add(_NewItem);
            }
            else
            {
                if(TransactionData[_Index].Quantity + _Quantity == 0)
                {
                    TransactionData.RemoveAt(_Index);
                    // The removed row may have been the selected one, so put back is disabled
                    // until a row is selected again.
                    PutBackTransaction.interactable = false;
                }
                else
                    TransactionData[_Index].Quantity += _Quantity;
            }

            // Same count update and redraw as AddToLoot, for the transactions list.
            TransactionsScrollList.SetListItemCount(TransactionData.Count, false);
            TransactionsScrollList.RefreshAllShownItem();

            for (int i = 0; i < TransactionData.Count; i++)
            {
                if (TransactionData[i].OverrideName == _Equipment.Name)
                {
                    TransactionsScrollList.MovePanelToItemIndex(i, 0);
                    return;
                }
            }
        }

        /// <summary>
        /// Redraws the inventory rows currently shown after a character switch; InventoryData
        /// itself is not rebuilt here.
        /// </summary>
        public void PlayerHasBeenSwitched(CS_ConnectedInstructionData _ConnectedInstructionMessage, string _OldUniqueCharacterID)
        {
            #region Connected Player
            CS_ConnectedPlayerData _ConnectedPlayerData = null;

            foreach (CS_ConnectedPlayerData _ConnectedPlayerSearchData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                if (_ConnectedPlayerSearchData != null && _ConnectedPlayerSearchData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
                {
                    _ConnectedPlayerData = _ConnectedPlayerSearchData;
                    break;
                }
            }
            #endregion

            InventoryItemScrollList.RefreshAllShownItem();
        }

        // Reset the campaign loot list
        public static void ResetCurrentLootDistributionStatic(DS_CampaignLootJSON.DS_CampaignLootData CampaignLootDistributionData)
        {
            // Static so it can run without an open dialog. Walks backwards so RemoveAt does not
            // skip entries: temporary items are dropped, permanent items get QtyLeft reset to Qty,
            // IsGenerated is cleared and the global campaign loot is saved.
            for (int i = CampaignLootDistributionData.LootItems.Count - 1; i >= 0; i--)
            {
                if (CampaignLootDistributionData.LootItems[i].IsTemporary)
                    CampaignLootDistributionData.LootItems.RemoveAt(i);
                else
                    CampaignLootDistributionData.LootItems[i].QtyLeft = CampaignLootDistributionData.LootItems[i].Qty;
            }

            CampaignLootDistributionData.IsGenerated = false;

            CS_GlobalData.GlobalDataInstance.CampaignLootData.SaveJSON();
        }

        /// <summary>
        /// Commits the session. For the games master it rewrites the campaign loot and saves it;
        /// for players it removes offered inventory amounts from the character, adds taken
        /// transaction amounts, sets the resulting quantity on matching items in other connected
        /// characters' storage, removes empty items flagged RemoveWhenQtyNone and refreshes the
        /// equipment view. It ends by returning true.
        /// </summary>
        private bool PerformUpdateAndSave()
        {
            #region GM/NPC Inventory
            // Games master only, and only when the session was opened with campaign loot data.
            if (CampaignLootData != null && CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
            {
                // Remove Temporary items only
                for (int i = CampaignLootData.LootItems.Count - 1; i >= 0; i--)
                {
                    // The backwards loop keeps RemoveAt from skipping entries; non-temporary
                    // entries stay as stored unless an available row links to them through
                    // ItemLootData.
                    if (CampaignLootData.LootItems[i].IsTemporary)
                        CampaignLootData.LootItems.RemoveAt(i);
                }

                foreach (AvailableLootItem _AvailableLootItem in AvailableLootData)
                {
                    // A linked entry only has its QtyLeft updated; its Qty and other settings stay
                    // as they were.
                    if (_AvailableLootItem.ItemLootData != null)
                        _AvailableLootItem.ItemLootData.QtyLeft = _AvailableLootItem.QuantityLeft;
                    else
                    {
                        // An unlinked row becomes a temporary entry with a fixed quantity:
                        // RandQtyMin and RandQtyMax both equal StartingQuantity, random flags off,
                        // TableID 0 and ForceRange -1. LoadExistingLootForGM replays exactly these
                        // temporary entries on the next open.
                        DS_CampaignLootJSON.DS_CampaignLootDataItemData _CampaignLootDataItemData = new DS_CampaignLootJSON.DS_CampaignLootDataItemData();
                        _CampaignLootDataItemData.ItemName = _AvailableLootItem.Item.Name;
                        _CampaignLootDataItemData.OverrideName = _AvailableLootItem.OverrideName;
                        _CampaignLootDataItemData.Qty = _AvailableLootItem.StartingQuantity;
                        _CampaignLootDataItemData.QtyLeft = _AvailableLootItem.QuantityLeft;
                        _CampaignLootDataItemData.IsTemporary = true;
                        _CampaignLootDataItemData.IsRandQty = false;
                        _CampaignLootDataItemData.RandQtyMin = _AvailableLootItem.StartingQuantity;
                        _CampaignLootDataItemData.RandQtyMax = _AvailableLootItem.StartingQuantity;
                        _CampaignLootDataItemData.IsRandItem = false;
                        _CampaignLootDataItemData.TableID = 0;
                        _CampaignLootDataItemData.ForceRange = -1;

                        CampaignLootData.LootItems.Add(_CampaignLootDataItemData);
                    }
                }

                CS_GlobalData.GlobalDataInstance.CampaignLootData.SaveJSON();
            }
            #endregion

            #region Character Inventory
            // Players only: applies each inventory row whose ItemQtyLeft differs from ItemQty and
            // that has a connected player.
            if (CS_GlobalControllers.GameMode != CS_GlobalCollections.ENUM_GameMode.GamesMaster)
            {
                // Change the relavent inventory items here
                foreach (InventoryItem _InventoryItem in InventoryData.Where(x => x.ConnectedPlayerData != null && x.ItemQty != x.ItemQtyLeft).ToList())
                {
                    #region Connected Player(Inventory)
                    // Storage index on ActiveCharacterNPCSingle with the same StorageType and
                    // StorageName; stays -1 when none matches and is passed to AddEquipment as it
                    // is.
                    int _Index = -1;

                    for (int i = 0; i < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage.Count; i++)
                    {
                        if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[i].StorageType == _InventoryItem.Storage.StorageType && CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[i].StorageName == _InventoryItem.Storage.StorageName)
                        {
                            _Index = i;
                            break;
                        }
                    }

                    // The offered amount goes in as a negative quantity, so ItemQty 4 and
                    // ItemQtyLeft 1 pass -3. The item counts as known when it already was or the
                    // character has learned it; _NewQty is the value AddEquipment returns.
                    int _NewQty = CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.AddEquipment(_Index, CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentItem(_InventoryItem.Item.LookupName), (_InventoryItem.ItemQty - _InventoryItem.ItemQtyLeft) * -1, (_InventoryItem.Item.IsKnown == true || CS_GlobalData.GlobalDataInstance.CharacterSingleData.EquipmentAlreadyLearned(_InventoryItem.Item.LookupName)), _InventoryItem.Item.IsCostKnown, _InventoryItem.Item.Name, true);
                    #endregion

                    #region Transactions(Active Locations)
                    // Collects same-named items in storages of the same StorageType belonging to
                    // connected characters other than the item's owner, limited to players and
                    // party NPCs that are not among MyPlayers.
                    List<DS_CharacterSingleJSON.DS_StorageItemData> _Items = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList
                        .Where(_Player => _Player.ClientType == CS_GlobalCollections.ENUM_ClientType.Player || (_Player.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.NPCInParty && !CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Any(_MyPlayer => _Player.CharacterUniqueID == _MyPlayer.CharacterUniqueID)))
                        .SelectMany(_Players => _Players.CharacterSheet.Storage
                            .Where(_StorageLocation => _Players.CharacterUniqueID != _InventoryItem.ConnectedPlayerData.CharacterUniqueID && _StorageLocation.StorageType == _InventoryItem.Storage.StorageType)
                            .SelectMany(_Storage => _Storage.StorageItems
                                .Where(_SearchItem => _SearchItem.Name == _InventoryItem.Item.Name)))
                        .ToList();

                    // Each collected item is set to _NewQty rather than adjusted by the offered
                    // amount.
                    foreach (DS_CharacterSingleJSON.DS_StorageItemData _Item in _Items)
                    {
                        _Item.Qty = _NewQty;
                    }
                    #endregion
                }
            }
            #endregion

            #region Player Inventory
            // Players only: each transaction row with a player and a non-zero Quantity is added to
            // storage index 0 under its OverrideName; for example a row of 2 adds two of that
            // item.
            if (CS_GlobalControllers.GameMode != CS_GlobalCollections.ENUM_GameMode.GamesMaster)
            {
                // Change the relavent inventory items here
                foreach (TransactionItem _TransactionItem in TransactionData.Where(x => x.ConnectedPlayerData != null && x.Quantity != 0).ToList())
                {
                    #region Connected Player(Inventory)
                    int _NewQty = CS_GlobalCache.GlobalCacheInstance.CharacterSheetFunctions.AddEquipment(0, _TransactionItem.Item, _TransactionItem.Quantity, (CS_GlobalData.GlobalDataInstance.CharacterSingleData.EquipmentAlreadyLearned(_TransactionItem.Item.Name)), false, _TransactionItem.OverrideName, true);
                    #endregion

                    #region Transactions(Active Locations)
                    // Same mirroring as above but restricted to Self storages and matched on
                    // OverrideName.
                    List<DS_CharacterSingleJSON.DS_StorageItemData> _Items = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList
                        .Where(_Player => _Player.ClientType == CS_GlobalCollections.ENUM_ClientType.Player || (_Player.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.NPCInParty && !CS_GlobalNetworking.GlobalNetworkingInstance.MyPlayers.Any(_MyPlayer => _Player.CharacterUniqueID == _MyPlayer.CharacterUniqueID)))
                        .SelectMany(_Players => _Players.CharacterSheet.Storage
                            .Where(_StorageLocation => _Players.CharacterUniqueID != _TransactionItem.ConnectedPlayerData.CharacterUniqueID && _StorageLocation.StorageType == CS_GlobalCollections.ENUM_StorageType.Self)
                            .SelectMany(_Storage => _Storage.StorageItems
                                .Where(_SearchItem => _SearchItem.Name == _TransactionItem.OverrideName)))
                        .ToList();

                    foreach (DS_CharacterSingleJSON.DS_StorageItemData _Item in _Items)
                    {
                        _Item.Qty = _NewQty;
                    }
                    #endregion
                }

                #region All Locations
                // Final pass over every storage of the active character, walking backwards so
                // RemoveAt does not skip items: an item at or below zero is removed only when its
                // equipment entry exists and has RemoveWhenQtyNone set.
                DS_EquipmentJSON.DS_EquipmentItemData _Equipment = null;

                foreach (DS_CharacterSingleJSON.DS_StorageData _Storage in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage)
                {
                    for (int i = _Storage.StorageItems.Count - 1; i >= 0; i--)
                    {
                        _Equipment = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentItem(_Storage.StorageItems[i].LookupName);
                        if(_Storage.StorageItems[i].Qty <= 0 && _Equipment != null && _Equipment.RemoveWhenQtyNone == true)
                            _Storage.StorageItems.RemoveAt(i);
                    }
                }
                #endregion

                // Runs the equipment view refresh as a coroutine on this component.
                StartCoroutine(CS_GlobalCache.GlobalCacheInstance.CharacterSheetController.ChangeEquipmentView(false));
            }
            #endregion

            #region Completed
            return true;
            #endregion
        }

        #region Inventory Manipulation
        /// <summary>
        /// Offers the selected inventory row; rows with nothing left are ignored. A single
        /// remaining item is offered at once, otherwise a quantity prompt whose text shows
        /// ItemQtyLeft as the maximum asks first.
        /// </summary>
        private void AddFromInventory()
        {
            if (SelectedInventoryItem == null || SelectedInventoryItem.ItemQtyLeft <= 0)
                return;

            if (SelectedInventoryItem.ItemQtyLeft == 1)
                AddItem(1);
            else
            {
                ModalPanelDetails<UnityAction<int>> _DialogDetail = null;
                // Items in Self storage use the plain wording; other storages are named in the
                // prompt.
                if (SelectedInventoryItem.Storage.StorageType == CS_GlobalCollections.ENUM_StorageType.Self)
                    _DialogDetail = new ModalPanelDetails<UnityAction<int>>("Add Item To Trade Items?", "Are you sure you want to add " + SelectedInventoryItem.Item.Name + " to the trade list?<br>Quantity to trade: <color=yellow>{0}</color> (Max: " + SelectedInventoryItem.ItemQtyLeft + ").");
                else
                    _DialogDetail = new ModalPanelDetails<UnityAction<int>>("Add Item To Trade Items?", "Are you sure you want to add " + SelectedInventoryItem.Item.Name + " to the trade list from your \"" + SelectedInventoryItem.Storage.StorageName + "\"?<br>Quantity to trade: <color=yellow>{0}</color> (Max: " + SelectedInventoryItem.ItemQtyLeft + ").");

                _DialogDetail.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", delegate (int _) { });
                _DialogDetail.Button2Details = new EventButtonDetails<UnityAction<int>>("Trade Selected", delegate (int _Quantity)
                {
                    AddItem(_Quantity);
                });

                CS_DialogModule.DialogController.GetQuickIntAdv(_DialogDetail, 0, 0, SelectedInventoryItem.ItemQtyLeft);
            }
        }

        /// <summary>
        /// Builds a PlayerFromInventory transaction for the selected row and sends it; a quantity
        /// of zero sends nothing. The games master identifies as "GM", players as the current
        /// character.
        /// </summary>
        private void AddItem(int _Quantity)
        {
            if (_Quantity == 0)
                return;

            CS_ConnectedTradingAuctionData _ConnectedTradingAuctionData = new CS_ConnectedTradingAuctionData();
            // NetworkID lets ActionTransaction recognise this client's own transaction and reduce
            // its inventory row.
            _ConnectedTradingAuctionData.NetworkID = TNManager.playerID;
            if(CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
            {
                _ConnectedTradingAuctionData.CharacterID = "GM";
                _ConnectedTradingAuctionData.CharacterUniqueID = "GM";
            }
            else
            {
                _ConnectedTradingAuctionData.CharacterID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet.CharacterID;
                _ConnectedTradingAuctionData.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
            }
            _ConnectedTradingAuctionData.TransactionID = -1;
            _ConnectedTradingAuctionData.LookupName = SelectedInventoryItem.Item.LookupName;
            // A known item is offered under its own Name, an unknown one under the name from
            // GetEquipmentName; ActionTransaction matches the inventory row back with the same
            // rule.
            if (SelectedInventoryItem.Item.IsKnown)
                _ConnectedTradingAuctionData.OverrideName = SelectedInventoryItem.Item.Name;
            else
                _ConnectedTradingAuctionData.OverrideName = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentName(null, SelectedInventoryItem.Item.LookupName);
            _ConnectedTradingAuctionData.OriginalQty = _Quantity;
            _ConnectedTradingAuctionData.Qty = _Quantity;
            _ConnectedTradingAuctionData.TransType = CS_GlobalCollections.ENUM_TradeTransType.PlayerFromInventory;
            // StorageType and StorageName tell ActionTransaction which storage row to reduce when
            // the same item sits in several.
            _ConnectedTradingAuctionData.StorageType = SelectedInventoryItem.Storage.StorageType;
            _ConnectedTradingAuctionData.StorageName = SelectedInventoryItem.Storage.StorageName;

            // The games master runs ValidateTransaction before sending; players send through the
            // player path without it.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
            {
                ValidateTransaction(_ConnectedTradingAuctionData);
                CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendTradingTransactionFromGM(_ConnectedTradingAuctionData);
            }
            else
                CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendTradingTransactionFromPlayer(_ConnectedTradingAuctionData);
        }
        #endregion

        #region Loot Manipulation
        /// <summary>
        /// Opens the equipment multi-select for creating new trade stock. One chosen item leads to
        /// a quantity prompt, while several chosen items are each sent with quantity 1 and no
        /// prompt.
        /// </summary>
        private void GMCreateLoot()
        {
            ModalPanelDetails<UnityAction<List<DS_EquipmentJSON.DS_EquipmentItemData>>> _DialogDetail = new ModalPanelDetails<UnityAction<List<DS_EquipmentJSON.DS_EquipmentItemData>>>("Create Items For Trade?", "Equipment Compendium");
            _DialogDetail.Button1Details = new EventButtonDetails<UnityAction<List<DS_EquipmentJSON.DS_EquipmentItemData>>>("Close", delegate (List<DS_EquipmentJSON.DS_EquipmentItemData> _) { });
            _DialogDetail.Button2Details = new EventButtonDetails<UnityAction<List<DS_EquipmentJSON.DS_EquipmentItemData>>>("Add Selected", delegate (List<DS_EquipmentJSON.DS_EquipmentItemData> _Items)
            {
                // An empty or null selection sends nothing.
                if (_Items != null && _Items.Count > 0)
                {
                    // One transaction object is filled here and its names and quantities are
                    // overwritten for each send below.
                    CS_ConnectedTradingAuctionData _ConnectedTradingAuctionData = new CS_ConnectedTradingAuctionData();
                    _ConnectedTradingAuctionData.NetworkID = TNManager.playerID;
                    if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
                    {
                        _ConnectedTradingAuctionData.CharacterID = "GM";
                        _ConnectedTradingAuctionData.CharacterUniqueID = "GM";
                    }
                    else
                    {
                        _ConnectedTradingAuctionData.CharacterID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet.CharacterID;
                        _ConnectedTradingAuctionData.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                    }
                    _ConnectedTradingAuctionData.TransactionID = -1;
                    _ConnectedTradingAuctionData.TransType = CS_GlobalCollections.ENUM_TradeTransType.GMCreated;

                    if (_Items.Count == 1)
                    {
                        ModalPanelDetails<UnityAction<int>> _DialogDetailSingle = new ModalPanelDetails<UnityAction<int>>("Create And Add To Trade Items?", "Are you sure you want to add " + _Items[0].Name + " to the trade list?<br>Quantity to trade: <color=yellow>{0}</color>.");
                        _DialogDetailSingle.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", delegate (int _) { });
                        _DialogDetailSingle.Button2Details = new EventButtonDetails<UnityAction<int>>("Trade Selected", delegate (int _Quantity)
                        {
                            // A quantity of zero from the prompt sends nothing.
                            if (_Quantity == 0)
                                return;

                            _ConnectedTradingAuctionData.LookupName = _Items[0].Name;
                            // OverrideName comes from GetEquipmentName with the chosen item, and
                            // LookupName is the equipment Name, the pair AddToLoot merges on.
                            _ConnectedTradingAuctionData.OverrideName = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentName(_Items[0], _Items[0].Name);
                            _ConnectedTradingAuctionData.OriginalQty = _Quantity;
                            _ConnectedTradingAuctionData.Qty = _Quantity;

                            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
                            {
                                ValidateTransaction(_ConnectedTradingAuctionData);
                                CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendTradingTransactionFromGM(_ConnectedTradingAuctionData);
                            }
                            else
                            {
                                CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendTradingTransactionFromPlayer(_ConnectedTradingAuctionData);
                            }
                        });
                        CS_DialogModule.DialogController.GetQuickIntAdv(_DialogDetailSingle, 1, 0, int.MaxValue);
                    }
                    else
                    {
                        // Each selected item is sent separately with quantity 1, reusing the same
                        // transaction object.
                        foreach (DS_EquipmentJSON.DS_EquipmentItemData _Item in _Items)
                        {
                            _ConnectedTradingAuctionData.LookupName = _Item.Name;
                            _ConnectedTradingAuctionData.OverrideName = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentName(_Item, _Item.Name);
                            _ConnectedTradingAuctionData.OriginalQty = 1;
                            _ConnectedTradingAuctionData.Qty = 1;

                            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
                            {
                                ValidateTransaction(_ConnectedTradingAuctionData);
                                CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendTradingTransactionFromGM(_ConnectedTradingAuctionData);
                            }
                            else
                            {
                                CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendTradingTransactionFromPlayer(_ConnectedTradingAuctionData);
                            }
                        }
                    }
                }
            });

            CS_DialogGameModule.DialogController.EquipmentMultiSelectDialog(_DialogDetail, false, null, null, true);
        }

        /// <summary>
        /// Same shape as AddFromInventory for the selected available loot row, with QuantityLeft as
        /// the maximum shown in the prompt.
        /// </summary>
        private void TakeLoot()
        {
            if (SelectedAvailableLootItem == null || SelectedAvailableLootItem.QuantityLeft <= 0)
                return;

            if (SelectedAvailableLootItem.QuantityLeft == 1)
                DoTakeLoot(1);
            else
            {
                ModalPanelDetails<UnityAction<int>> _DialogDetail = new ModalPanelDetails<UnityAction<int>>("Take Item From Trade Items?", "Are you sure you want to take " + SelectedAvailableLootItem.OverrideName + " from the trade list?<br>Quantity to take: <color=yellow>{0}</color> (Max: " + SelectedAvailableLootItem.QuantityLeft + ").");
                _DialogDetail.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", delegate (int _) { });
                _DialogDetail.Button2Details = new EventButtonDetails<UnityAction<int>>("Take Selected", delegate (int _Quantity)
                {
                    DoTakeLoot(_Quantity);
                });

                CS_DialogModule.DialogController.GetQuickIntAdv(_DialogDetail, 0, 0, SelectedAvailableLootItem.QuantityLeft);
            }
        }

        /// <summary>
        /// Sends a Taken transaction keyed on the row's equipment Name and OverrideName; zero sends
        /// nothing. On the games master's side ValidateTransaction first caps Qty, so asking 5 of 3
        /// left sends Qty 3 with OriginalQty 5.
        /// </summary>
        private void DoTakeLoot(int _Quantity)
        {
            if (_Quantity == 0)
                return;

            CS_ConnectedTradingAuctionData _ConnectedTradingAuctionData = new CS_ConnectedTradingAuctionData();
            _ConnectedTradingAuctionData.NetworkID = TNManager.playerID;
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
            {
                _ConnectedTradingAuctionData.CharacterID = "GM";
                _ConnectedTradingAuctionData.CharacterUniqueID = "GM";
            }
            else
            {
                _ConnectedTradingAuctionData.CharacterID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet.CharacterID;
                _ConnectedTradingAuctionData.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
            }
            _ConnectedTradingAuctionData.TransactionID = -1;
            _ConnectedTradingAuctionData.LookupName = SelectedAvailableLootItem.Item.Name;
            _ConnectedTradingAuctionData.OverrideName = SelectedAvailableLootItem.OverrideName;
            _ConnectedTradingAuctionData.OriginalQty = _Quantity;
            _ConnectedTradingAuctionData.Qty = _Quantity;
            _ConnectedTradingAuctionData.TransType = CS_GlobalCollections.ENUM_TradeTransType.Taken;

            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
            {
                ValidateTransaction(_ConnectedTradingAuctionData);
                CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendTradingTransactionFromGM(_ConnectedTradingAuctionData);
            }
            else
                CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendTradingTransactionFromPlayer(_ConnectedTradingAuctionData);
        }

        /// <summary>
        /// Same shape again for the selected transaction row, bounded by its Quantity; the prompt's
        /// confirm button calls DoPutBackLoot directly with the chosen quantity.
        /// </summary>
        private void PutBackLoot()
        {
            if (SelectedTransactionItem == null || SelectedTransactionItem.Quantity <= 0)
                return;

            if (SelectedTransactionItem.Quantity == 1)
                DoPutBackLoot(1);
            else
            {
                ModalPanelDetails<UnityAction<int>> _DialogDetail = new ModalPanelDetails<UnityAction<int>>("Put Item Back Into Trade Items?", "Are you sure you want to put " + SelectedTransactionItem.OverrideName + " back into the trade list?<br>Quantity to put back: <color=yellow>{0}</color> (Max: " + SelectedTransactionItem.Quantity + ").");
                _DialogDetail.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", delegate (int _) { });
                _DialogDetail.Button2Details = new EventButtonDetails<UnityAction<int>>("Put Back Selected", DoPutBackLoot);

                CS_DialogModule.DialogController.GetQuickIntAdv(_DialogDetail, 0, 0, SelectedTransactionItem.Quantity);
            }
        }

        /// <summary>
        /// Sends a PutBack transaction for the selected row; zero sends nothing. When applied,
        /// ActionTransaction adds the amount back to available loot and subtracts it from the row
        /// of the character named here.
        /// </summary>
        private void DoPutBackLoot(int _Quantity)
        {
            if (_Quantity == 0)
                return;

            CS_ConnectedTradingAuctionData _ConnectedTradingAuctionData = new CS_ConnectedTradingAuctionData();
            _ConnectedTradingAuctionData.NetworkID = TNManager.playerID;
            // A games master putting back a player's row sends as that player so the right
            // transaction row is reduced; a games master row with no player sends as "GM", and a
            // player sends as the current character.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster && SelectedTransactionItem.ConnectedPlayerData != null)
            {
                _ConnectedTradingAuctionData.CharacterID = SelectedTransactionItem.ConnectedPlayerData.CharacterSheet.CharacterID;
                _ConnectedTradingAuctionData.CharacterUniqueID = SelectedTransactionItem.ConnectedPlayerData.CharacterUniqueID;
            }
            else if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
            {
                _ConnectedTradingAuctionData.CharacterID = "GM";
                _ConnectedTradingAuctionData.CharacterUniqueID = "GM";
            }
            else
            {
                _ConnectedTradingAuctionData.CharacterID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterSheet.CharacterID;
                _ConnectedTradingAuctionData.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
            }
            _ConnectedTradingAuctionData.TransactionID = -1;
            _ConnectedTradingAuctionData.LookupName = SelectedTransactionItem.Item.Name;
            _ConnectedTradingAuctionData.OverrideName = SelectedTransactionItem.OverrideName;
            _ConnectedTradingAuctionData.OriginalQty = _Quantity;
            _ConnectedTradingAuctionData.Qty = _Quantity;
            _ConnectedTradingAuctionData.TransType = CS_GlobalCollections.ENUM_TradeTransType.PutBack;
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
            {
                ValidateTransaction(_ConnectedTradingAuctionData);
                CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendTradingTransactionFromGM(_ConnectedTradingAuctionData);
            }
            else
                CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendTradingTransactionFromPlayer(_ConnectedTradingAuctionData);
        }
        #endregion

        #region Objects Controlled
        /// <summary>
        /// One storage row of the current character. ItemQty is the count when the dialog opened
        /// and ItemQtyLeft drops as amounts are offered; the difference is removed from the
        /// character on save.
        /// </summary>
        public class InventoryItem
        {
            public CS_ConnectedPlayerData ConnectedPlayerData;
            public DS_CharacterSingleJSON.DS_CharacterDetailData Character;
            public DS_CharacterSingleJSON.DS_StorageData Storage;
            public DS_CharacterSingleJSON.DS_StorageItemData Item;
            public int ItemQty;
            public int ItemQtyLeft;
        }

        /// <summary>
        /// StartingQuantity grows only with added stock, while QuantityLeft also moves with takes
        /// and put backs. ItemLootData links a row to a campaign entry; when null, saving writes
        /// the row as a new temporary entry.
        /// </summary>
        public class AvailableLootItem
        {
            public DS_EquipmentJSON.DS_EquipmentItemData Item;
            public DS_CampaignLootJSON.DS_CampaignLootDataItemData ItemLootData;
            public string OverrideName = "";
            public int StartingQuantity = 0;
            public int QuantityLeft = 0;
        }

        /// <summary>
        /// Quantity is the net amount taken by ConnectedPlayerData, positive after takes and
        /// reduced by put backs; ConnectedPlayerData is null for rows whose sender was not found
        /// among connected players.
        /// </summary>
        public class TransactionItem
        {
            public DS_EquipmentJSON.DS_EquipmentItemData Item;
            public int TransactionID = 1;
            public CS_ConnectedPlayerData ConnectedPlayerData = null;
            public string OverrideName = "";
            public int Quantity = 0;
        }
        #endregion
    }
}
