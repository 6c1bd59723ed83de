/*
 * Builds and maintains the spectator screen's grid of player character panels and its single
 * enlarged character view. It listens for network join and leave events; a leave flags the
 * player's entries in the shared ConnectedPlayersList and greys out their panels. ReloadTheLayout
 * replaces that list and the campaign module from two byte buffers, starts a game set load and
 * rebuilds the grid through SetUpTheLayout. SetUpTheLayout picks a panel prefab and grid shape
 * from the number of visible players. Later calls refresh or swap the character in matching panels
 * and route roll animations to the GM display, the enlarged view or a grid panel.
 */
using SellaTro.Spectator;
using System.Collections.Generic;
using System.IO;
using TNet;
using UnityEngine;
using UnityEngine.UI;
using static SellaTro.CS_GlobalCollections;

namespace SellaTro
{
    public class CS_SpectatorLayout : TNEventReceiver
    {
        /// <summary>
        /// Passed to CS_SpectatorCharacterPanel.PopulatePanel as the condition icon limits of its
        /// two panels; None shows no icons in that panel.
        /// </summary>
        private enum SpectatorText { None, CharacterBrief, BattleDialog }

        #region --- UNITY COMPONENTS ------------------------------------------------
        /// <summary>
        /// Parent of the grid panels. ReloadTheLayout destroys its children, and the update methods
        /// search its active children by character or network ID.
        /// </summary>
        [SerializeField] private GameObject CharacterPanelRoot = null;
        [SerializeField] private GridLayoutGroup CharacterGridLayout = null;
        /// <summary>
        /// Panel prefabs for up to three, exactly four, and five to eight players; each one's size
        /// becomes the grid cell size.
        /// </summary>
        [SerializeField] private GameObject LargeCharacterPanel = null;
        [SerializeField] private GameObject SmallCharacterPanel = null;
        [SerializeField] private GameObject WideCharacterPanel = null;
        /// <summary>
        /// Holds the one panel used for the enlarged character; its active state tells
        /// PlayAnimationForCharacter whether that view is open.
        /// </summary>
        [SerializeField] private GameObject InfoDisplay = null;
        /// <summary>
        /// Shows roll animations sent without a character ID.
        /// </summary>
        [SerializeField] private CS_SpectatorHitDisplay GMRollerDisplay = null;
        #endregion

        #region --- VARIABLES -------------------------------------------------------
        /// <summary>
        /// Every panel created by SetUpTheLayout is appended here; the shown methods find panels by
        /// searching the hierarchy rather than this list.
        /// </summary>
        internal List<CS_SpectatorCharacterPanel> SpectatorCharacterPanelList = new List<CS_SpectatorCharacterPanel>(); // Cached Component
        #endregion

        /// <summary>
        /// Builds the grid from whatever ConnectedPlayersList already holds when the component
        /// starts, then turns on the GM roll display.
        /// </summary>
        void Start()
        {
            SetUpTheLayout();
            GMRollerDisplay.gameObject.SetActive(true);

        }

        /// <summary>
        /// Only logs the join; panels don't change until the next layout rebuild.
        /// </summary>
        protected override void OnPlayerJoin(int channelID, Player p)
        {
            CS_DebugModule.Debug(string.Format("<color=green>{0} has CONNECTED to the game.</color>", p.name));
        }

        /// <summary>
        /// A leaving player keeps their panel; it is marked rather than removed.
        /// </summary>
        protected override void OnPlayerLeave(int channelID, Player p)
        {
            MarkPlayerAsDisconnected(p);
        }

        /// <summary>
        /// Every list entry whose NetworkID matches is flagged, not just the first, and every
        /// active grid panel with that ID shows the grey status text. The enlarged view in
        /// InfoDisplay is left unchanged.
        /// </summary>
        private void MarkPlayerAsDisconnected(Player p)
        {
            CS_DebugModule.Debug(string.Format("<color=red>{0} has DISCONNECTED from the game.</color>", p.name));
            
            // Find the module and set them to disconected for the next stream
            foreach (CS_ConnectedPlayerData connectedPlayerModule in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                if (connectedPlayerModule.NetworkID == p.id) connectedPlayerModule.HasDisconnected = true;

            // Update the screen panels
            CS_SpectatorCharacterPanel[] spectatorCharacterPanelArray = CharacterPanelRoot.GetComponentsInChildren<CS_SpectatorCharacterPanel>();
            foreach (CS_SpectatorCharacterPanel spectatorPanel in spectatorCharacterPanelArray)
            {
                if (spectatorPanel.NetworkID == p.id)
                {
                    spectatorPanel.Status.text = "<color=#616161>PLAYER DISCONNECTED</color>";
                    spectatorPanel.Status.gameObject.SetActive(true);
                }
            }
        }

        #region --- CUSTOM ----------------------------------------------------------
        /// <summary>
        /// Reload all the character panels after the stream
        /// </summary>
        /// <param name="_PlayerListData"></param>
        /// <param name="_CampaignData"></param>
        public void ReloadTheLayout(byte[] _PlayerListData, byte[] _CampaignData)
        {
            // Destroy the character panels
            foreach (Transform child in CharacterPanelRoot.transform) Destroy(child.gameObject);

            // 1. Load in the player list
            CS_DebugModule.Debug("START CAMPAIGN CALLED (SPECTATOR)");
            // The player buffer is an Int32 count followed by that many records, each an Int32
            // byte length and then that many bytes for CS_ConnectedPlayerData.GetData, read
            // little-endian by BinaryReader. For example, count 2, then length 120 and 120 bytes,
            // then length 98 and 98 bytes gives two entries. The old panels above are only queued,
            // since Unity's Destroy takes effect at the end of the frame.
            using (MemoryStream memStream = new MemoryStream(_PlayerListData))
            {
                using (BinaryReader reader = new BinaryReader(memStream))
                {
                    // Reset before repopulating
                    if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0) CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Clear();

                    // Load Data
                    int AmountOfPlayers = reader.ReadInt32();
                    int bytelength = 0;
                    for (int i = 0; i < AmountOfPlayers; i++)
                    {
                        // Each length prefix sets how many bytes the next ReadBytes takes, so a
                        // wrong length shifts every later record.
                        bytelength = reader.ReadInt32();

                        CS_ConnectedPlayerData connectedPlayerData = new CS_ConnectedPlayerData();
                        connectedPlayerData.GetData(reader.ReadBytes(bytelength));
                        if (connectedPlayerData != null) CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Add(connectedPlayerData);
                    }
                    reader.Close();
                }
            }

            // 2. Load in campaign module
            CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GetData(_CampaignData);

            // Load in the GameSet to make sure the local client matches the GM's client (scenes and anything else that the client has that campaign) (if the GM has less scenes for example than the client they will be removed from the client so as not to confuse the players)
            StartCoroutine(CS_GlobalData.GlobalDataInstance.LoadGameSetData(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedCampaignModule.GameSetID));

            // The campaign module's GameSetID picks the game set, and that load is a coroutine
            // that is only started. The grid is rebuilt at once from the new player list without
            // waiting for it.
            SetUpTheLayout();

            // close and clear the character panel incase it was open
            CloseInfoPanel();
        }

        /// <summary>
        /// Counts players whose ClientType is Player or Traditional, who are not hidden and whose
        /// character is active, then picks one of three layouts. Each loop below applies the same
        /// test to every list entry, so the panels made match that count.
        /// </summary>
        private void SetUpTheLayout()
        {
            // FIND OUT HOW MANY PLAYERS (ONLY) ARE CONNECTED
            int FoundNumberOfPlayers = 0;
            foreach (CS_ConnectedPlayerData connectedPlayerModule in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                if ((connectedPlayerModule.ClientType == ENUM_ClientType.Player || connectedPlayerModule.ClientType == ENUM_ClientType.Traditional) && connectedPlayerModule.IsHidden == false && connectedPlayerModule.CharacterIsActive) FoundNumberOfPlayers++;

            // Zero to three players get large panels in three fixed columns, so three players fill
            // one row. With zero, only the cell size and constraint change and no panel is made.
            if (FoundNumberOfPlayers < 4)
            {
                // sizeDelta is negative when a stretched rect is smaller than its anchors, so its
                // absolute value is used as the cell size.
                CharacterGridLayout.cellSize = new Vector2(Mathf.Abs(LargeCharacterPanel.GetComponent<RectTransform>().sizeDelta.x), Mathf.Abs(LargeCharacterPanel.GetComponent<RectTransform>().sizeDelta.y));

                CharacterGridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                CharacterGridLayout.constraintCount = 3;
                for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; i++)
                {
                    if ((CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].ClientType == ENUM_ClientType.Player || CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].ClientType == ENUM_ClientType.Traditional) && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].IsHidden == false && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterIsActive)
                    {
                        // Each panel is instantiated under CharacterPanelRoot so the
                        // GridLayoutGroup places it. A copy without a CS_SpectatorCharacterPanel
                        // stays in the hierarchy but is not populated, activated or listed.
                        RectTransform add = Instantiate(LargeCharacterPanel, CharacterPanelRoot.transform).GetComponent<RectTransform>();
                        CS_SpectatorCharacterPanel SpectatorCharacterDisplay = add.GetComponent<CS_SpectatorCharacterPanel>();
                        if (SpectatorCharacterDisplay != null)
                        {
                            if (SpectatorCharacterDisplay.FullPanelButton != null)
                            {
                                // The ID is copied into a local because the lambda would otherwise
                                // capture the shared loop variable i and read the list with its
                                // final value when clicked. Listeners copied from the prefab are
                                // cleared first, so a click only maximises this character.
                                string CachedUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterUniqueID;
                                SpectatorCharacterDisplay.FullPanelButton.onClick.RemoveAllListeners();
                                SpectatorCharacterDisplay.FullPanelButton.onClick.AddListener(() => { MaximiseCharacter(CachedUniqueID); });
                            }

                            // Large panels pass CharacterBrief (1) and BattleDialog (2) as the two
                            // limits.
                            SpectatorCharacterDisplay.PopulatePanel(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].NetworkID, CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterSheet, CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterImage, (int)SpectatorText.CharacterBrief, (int)SpectatorText.BattleDialog, CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterUniqueID, false);
                            add.gameObject.SetActive(true);

                            SpectatorCharacterPanelList.Add(SpectatorCharacterDisplay);
                        }
                    }
                }
            }
            else if (FoundNumberOfPlayers < 5) 
            { 
                // Exactly four players get wide panels in two fixed rows, giving a two-by-two
                // grid.
                CharacterGridLayout.cellSize = new Vector2(Mathf.Abs(WideCharacterPanel.GetComponent<RectTransform>().sizeDelta.x), Mathf.Abs(WideCharacterPanel.GetComponent<RectTransform>().sizeDelta.y));

                CharacterGridLayout.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                CharacterGridLayout.constraintCount = 2;

                for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; i++)
                {
                    if ((CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].ClientType == ENUM_ClientType.Player || CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].ClientType == ENUM_ClientType.Traditional) && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].IsHidden == false && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterIsActive)
                    {
                        RectTransform add = Instantiate(WideCharacterPanel, CharacterPanelRoot.transform).GetComponent<RectTransform>();
                        CS_SpectatorCharacterPanel SpectatorCharacterDisplay = add.GetComponent<CS_SpectatorCharacterPanel>();
                        if (SpectatorCharacterDisplay != null)
                        {
                            if (SpectatorCharacterDisplay.FullPanelButton != null)
                            {
                                string CachedUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterUniqueID;
                                SpectatorCharacterDisplay.FullPanelButton.onClick.RemoveAllListeners();
                                SpectatorCharacterDisplay.FullPanelButton.onClick.AddListener(() => { MaximiseCharacter(CachedUniqueID); });
                            }

                            // Unlike the other two layouts, the second limit here is None.
                            SpectatorCharacterDisplay.PopulatePanel(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].NetworkID, CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterSheet, CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterImage, (int)SpectatorText.CharacterBrief, (int)SpectatorText.None, CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterUniqueID, false);
                            add.gameObject.SetActive(true);

                            SpectatorCharacterPanelList.Add(SpectatorCharacterDisplay);
                        }
                    }
                }            
            }
            else if (FoundNumberOfPlayers < 9)
            {
                // Five to eight players get small panels in four fixed columns; for example, six
                // players give a row of four and a row of two. Nine or more match no branch, so
                // the grid is left with no panels.
                CharacterGridLayout.cellSize = new Vector2(Mathf.Abs(SmallCharacterPanel.GetComponent<RectTransform>().sizeDelta.x), Mathf.Abs(SmallCharacterPanel.GetComponent<RectTransform>().sizeDelta.y));

                CharacterGridLayout.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                CharacterGridLayout.constraintCount = 4;

                for (int i = 0; i < CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count; i++)
                {
                    if ((CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].ClientType == ENUM_ClientType.Player || CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].ClientType == ENUM_ClientType.Traditional) && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].IsHidden == false && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterIsActive)
                    {
                        RectTransform add = Instantiate(SmallCharacterPanel, CharacterPanelRoot.transform).GetComponent<RectTransform>();
                        CS_SpectatorCharacterPanel SpectatorCharacterDisplay = add.GetComponent<CS_SpectatorCharacterPanel>();
                        if (SpectatorCharacterDisplay != null)
                        {
                            if (SpectatorCharacterDisplay.FullPanelButton != null)
                            {
                                string CachedUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterUniqueID;
                                SpectatorCharacterDisplay.FullPanelButton.onClick.RemoveAllListeners();
                                SpectatorCharacterDisplay.FullPanelButton.onClick.AddListener(() => { MaximiseCharacter(CachedUniqueID); });
                            }

                            SpectatorCharacterDisplay.PopulatePanel(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].NetworkID, CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterSheet, CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterImage, (int)SpectatorText.CharacterBrief, (int)SpectatorText.BattleDialog, CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList[i].CharacterUniqueID, false);
                            add.gameObject.SetActive(true);

                            SpectatorCharacterPanelList.Add(SpectatorCharacterDisplay);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the character detail Panel
        /// </summary>
        /// <param name="_CharacterUniqueID"></param>
        internal void MaximiseCharacter(string _CharacterUniqueID)
        {
            // cache the panels components
            foreach (CS_ConnectedPlayerData connectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
            {
                // Only the first entry with this unique ID is used. The loop stops there even if
                // that entry has no character sheet, in which case the enlarged view stays as it
                // was.
                if (connectedPlayerData.CharacterUniqueID == _CharacterUniqueID)
                {
                    if (connectedPlayerData.CharacterSheet != null)
                    {
                        // The enlarged view reuses the single panel inside InfoDisplay rather than
                        // instantiating one.
                        CS_SpectatorCharacterPanel SpectatorCharacterDisplay = InfoDisplay.GetComponentInChildren<CS_SpectatorCharacterPanel>();
                        if (SpectatorCharacterDisplay != null)
                        {
                            if (SpectatorCharacterDisplay.FullPanelButton != null)
                            {
                                // In the enlarged view, the same panel button closes the view
                                // instead of maximising.
                                SpectatorCharacterDisplay.FullPanelButton.onClick.RemoveAllListeners();
                                SpectatorCharacterDisplay.FullPanelButton.onClick.AddListener(() => { CloseInfoPanel(); });
                            }

                            SpectatorCharacterDisplay.PopulatePanel(connectedPlayerData.NetworkID, connectedPlayerData.CharacterSheet, connectedPlayerData.CharacterImage, (int)SpectatorText.CharacterBrief, (int)SpectatorText.BattleDialog, connectedPlayerData.CharacterUniqueID, false);
                            InfoDisplay.SetActive(true);
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Update panels
        /// </summary>
        /// <param name="_NetworkID">Connected Network ID</param>
        /// <param name="_UniqueCharacterID">Character ID</param>
        internal void ForceSpectatorUpdate(int _NetworkID, string _UniqueCharacterID, CS_ConnectedPlayerData _ConnectedPlayerModule)
        {
            // One scroll value serves both loops. Each matching panel's position is read just
            // before PopulatePanel and written back after, so a refresh doesn't move the dialog
            // being read.
            float ScrollPosition = 0;

            // Update the Character Panel
            CS_SpectatorCharacterPanel[] SpectatorCharacterArray = CharacterPanelRoot.GetComponentsInChildren<CS_SpectatorCharacterPanel>();
            // Every active grid panel showing this character is refreshed, not only the first.
            foreach (CS_SpectatorCharacterPanel SpectatorCharacterDisplay in SpectatorCharacterArray)
            {
                if (SpectatorCharacterDisplay.UniqueCharacterID == _UniqueCharacterID)
                {
                    if (SpectatorCharacterDisplay.DialogScrollRect != null) ScrollPosition = SpectatorCharacterDisplay.DialogScrollRect.verticalNormalizedPosition;

                    SpectatorCharacterDisplay.PopulatePanel(_NetworkID, _ConnectedPlayerModule.CharacterSheet, _ConnectedPlayerModule.CharacterImage, -1, -1, _UniqueCharacterID, false);

                    if (SpectatorCharacterDisplay.DialogScrollRect != null) SpectatorCharacterDisplay.DialogScrollRect.verticalNormalizedPosition = ScrollPosition;
                }
            }

            // The panel in InfoDisplay is checked too, so an enlarged view of the same character
            // is refreshed as well.
            CS_SpectatorCharacterPanel[] SpectatorCharacterArray2 = InfoDisplay.GetComponentsInChildren<CS_SpectatorCharacterPanel>();
            foreach (CS_SpectatorCharacterPanel SpectatorCharacterDisplay in SpectatorCharacterArray2)
            {
                if (SpectatorCharacterDisplay.UniqueCharacterID == _UniqueCharacterID)
                {
                    if (SpectatorCharacterDisplay.DialogScrollRect != null) ScrollPosition = SpectatorCharacterDisplay.DialogScrollRect.verticalNormalizedPosition;

                    SpectatorCharacterDisplay.PopulatePanel(_NetworkID, _ConnectedPlayerModule.CharacterSheet, _ConnectedPlayerModule.CharacterImage, -1, -1, _UniqueCharacterID, false);

                    if (SpectatorCharacterDisplay.DialogScrollRect != null) SpectatorCharacterDisplay.DialogScrollRect.verticalNormalizedPosition = ScrollPosition;
                }
            }
        }

        /// <summary>
        /// Moves panels showing the old character over to the new one. Grid panels get a maximise
        /// listener for the new ID, and panels in both places are refilled and scrolled to the top,
        /// since a verticalNormalizedPosition of 1 is the top of a ScrollRect.
        /// </summary>
        internal void ForceSpectatorCharacterSwitch(int _NetworkID, string _UniqueCharacterID, CS_ConnectedPlayerData _ConnectedPlayerModule, string _OldUniqueCharacterID)
        {
            // Update the Character Panel
            CS_SpectatorCharacterPanel[] SpectatorCharacterArray = CharacterPanelRoot.GetComponentsInChildren<CS_SpectatorCharacterPanel>();
            foreach (CS_SpectatorCharacterPanel SpectatorCharacterDisplay in SpectatorCharacterArray)
            {
                if (SpectatorCharacterDisplay.UniqueCharacterID == _OldUniqueCharacterID)
                {
                    string CachedUniqueID = _UniqueCharacterID;
                    SpectatorCharacterDisplay.FullPanelButton.onClick.RemoveAllListeners();
                    SpectatorCharacterDisplay.FullPanelButton.onClick.AddListener(() => { MaximiseCharacter(CachedUniqueID); });

                    SpectatorCharacterDisplay.PopulatePanel(_NetworkID, _ConnectedPlayerModule.CharacterSheet, _ConnectedPlayerModule.CharacterImage, -1, -1, _UniqueCharacterID, false);

                    if (SpectatorCharacterDisplay.DialogScrollRect != null) SpectatorCharacterDisplay.DialogScrollRect.verticalNormalizedPosition = 1;
                }
            }

            CS_SpectatorCharacterPanel[] SpectatorCharacterArray2 = InfoDisplay.GetComponentsInChildren<CS_SpectatorCharacterPanel>();
            foreach (CS_SpectatorCharacterPanel SpectatorCharacterDisplay in SpectatorCharacterArray2)
            {
                if (SpectatorCharacterDisplay.UniqueCharacterID == _OldUniqueCharacterID)
                {
                    // The enlarged panel keeps its close listener from MaximiseCharacter; only its
                    // content and ID change.
                    SpectatorCharacterDisplay.PopulatePanel(_NetworkID, _ConnectedPlayerModule.CharacterSheet, _ConnectedPlayerModule.CharacterImage, -1, -1, _UniqueCharacterID, false);

                    if (SpectatorCharacterDisplay.DialogScrollRect != null) SpectatorCharacterDisplay.DialogScrollRect.verticalNormalizedPosition = 1;

                }
            }
        }

        /// <summary>
        /// Play the animation listening to the GM's roll on the spectator screen 
        /// </summary>
        /// <param name="_CharacterUniqueID"></param>
        /// <param name="_DisplayType"></param>
        /// <param name="_DisplayValue"></param>
        /// <param name="_DisplayMessage"></param>
        internal void PlayAnimationForCharacter(string _CharacterUniqueID, ENUM_HitDisplayType _DisplayType, int _DisplayValue, string _DisplayMessage)
        {
            // No character ID, this is the message to play the animation for the GM
            if (string.IsNullOrEmpty(_CharacterUniqueID))
            {
                GMRollerDisplay.DoHitDisplayType(_DisplayType, _DisplayValue, _DisplayMessage);
            }
            else
            {
                // Set a check to see if the animation already played in the open character panel 
                bool Played = false;

                // 1. Check the characters focus panel (if its open)
                if (InfoDisplay.activeSelf)
                {
                    // The enlarged view is tried first when it is open. The first list entry with
                    // this ID that has a sheet plays the animation there if the enlarged panel
                    // holds the same character.
                    foreach (CS_ConnectedPlayerData connectedPlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                    {
                        if (connectedPlayerData.CharacterUniqueID == _CharacterUniqueID)
                        {
                            if (connectedPlayerData.CharacterSheet != null)
                            {
                                CS_SpectatorCharacterPanel SpectatorCharacterDisplay = InfoDisplay.GetComponentInChildren<CS_SpectatorCharacterPanel>();
                                if (SpectatorCharacterDisplay.UniqueCharacterID == _CharacterUniqueID) SpectatorCharacterDisplay.HitDisplay.DoHitDisplayType(_DisplayType, _DisplayValue, _DisplayMessage);
                                Played = true;
                            }
                            break;
                        }
                    }
                }

                // Otherwise a grid panel is used; with no active panel for this ID, nothing plays.
                if (!Played)
                {
                    // 2. Play the character panel event
                    CS_SpectatorCharacterPanel[] SpectatorCharacterArray = CharacterPanelRoot.GetComponentsInChildren<CS_SpectatorCharacterPanel>();
                    foreach (CS_SpectatorCharacterPanel SpectatorCharacterDisplay in SpectatorCharacterArray)
                    {
                        if (SpectatorCharacterDisplay.UniqueCharacterID == _CharacterUniqueID)
                        {
                            // Only the first matching grid panel animates, unlike the update
                            // methods, which refresh every match.
                            SpectatorCharacterDisplay.HitDisplay.DoHitDisplayType(_DisplayType, _DisplayValue, _DisplayMessage);
                            break;
                        }
                    }
                }
            }
        }

        internal void CloseInfoPanel()
        {
            // Only hides the view; its panel keeps its data and close listener until
            // MaximiseCharacter fills it again.
            InfoDisplay.SetActive(false);
        }

        public void SetGMMode()
        {
            // Switching to GM mode here is just a reload of the current level through the scene
            // loader.
            CS_SceneLoader.SceneLoaderInstance.ReloadCurrentLevel();
        }

        #endregion
    }
}
