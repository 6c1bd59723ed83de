/*
 * Shows the games master lobby's list of connected clients in a recycling scroll view. The rows
 * come from the global networking player list, sorted by client type and then by character ID.
 * DisplayTable builds the view once and binds rows through OnGetItemByIndex. ChangeFilter and
 * RefreshFilter then rebuild the sorted copy in place and redraw the rows shown. Network join and
 * leave events reapply the last filter, and a click on a row is routed to the main lobby's player
 * detail panel.
 */
using SuperScrollView;
using System.Collections.Generic;
using System.Linq;
using TNet;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_GamesMasterLobbyConnectedPlayerList : BC_UGMInGameNetworkReceiver
    {
        /// <summary>
        /// Set in Awake by the first instance, so other lobby scripts can reach the list without a
        /// scene reference.
        /// </summary>
        public static CS_GamesMasterLobbyConnectedPlayerList GamesMasterLobbyConnectedPlayerListInstance;

        [Header("Scroll List View Setup")]
        [SerializeField]
        public LoopListView2 ScrollListView = null;

        [SerializeField]
        private CS_GamesMasterLobby MainLobby = null;

        /// <summary>
        /// Sorted, optionally filtered copy of the global player list; row indexes handed to the
        /// scroll view refer to positions in this list.
        /// </summary>
        internal List<CS_ConnectedPlayerData> ConnectedPlayers;

        /// <summary>
        /// Last filter passed to ChangeFilter, kept so join and leave events can reapply it; 1
        /// means character-only, any other value shows everyone.
        /// </summary>
        private int CurrentFilter = 0;

        private void Awake()
        {
            // The first instance registers itself, and any later copy destroys its own GameObject,
            // so only one list handles network events.
            if (GamesMasterLobbyConnectedPlayerListInstance == null)
            {
                GamesMasterLobbyConnectedPlayerListInstance = this;
            }
            else if (GamesMasterLobbyConnectedPlayerListInstance != this)
            {
                Destroy(gameObject);
            }
        }

        public void DisplayTable()
        {
            ConnectedPlayers = new List<CS_ConnectedPlayerData>();
            // A vertical normalized position of 1 is the top of a ScrollRect, so each fresh
            // display starts at the first row.
            GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1;
            PopulateScrollSelect();
        }

        private void PopulateScrollSelect()
        {
            // Sorting by client type groups clients of the same kind together, and ordering by
            // character ID inside each group keeps rows steady between refreshes.
            IOrderedEnumerable<CS_ConnectedPlayerData> _SortList = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.OrderBy(s => s.ClientType).ThenBy(s => s.CharacterUniqueID);

            ConnectedPlayers = _SortList.ToList();

            int SelectedIndex = 0;

            ScrollListView.enabled = true;
            // The scroll view calls OnGetItemByIndex for each row it needs to show, so
            // ConnectedPlayers must be filled before this call.
            ScrollListView.InitListView(ConnectedPlayers.Count, OnGetItemByIndex);

            if (ConnectedPlayers != null && ConnectedPlayers.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(SelectedIndex, 0);
            }
            else
            {
                ClearDisplay();
            }
        }

        public void RefreshFilter()
        {
            ChangeFilter(CurrentFilter);
        }

        public void ChangeFilter(int _Filter)
        {
            IOrderedEnumerable<CS_ConnectedPlayerData> _SortList;

            if (_Filter == 1)
            {
                //Only Character Select Menu
                _SortList = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Where(x => (x.CharacterSheet != null && x.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.Character) || x.CharacterSheet == null).OrderBy(s => s.ClientType).ThenBy(s => s.CharacterUniqueID);
            }
            else
            {
                _SortList = CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.OrderBy(s => s.ClientType).ThenBy(s => s.CharacterUniqueID);
            }

            CurrentFilter = _Filter;
            ConnectedPlayers = _SortList.ToList();
            // Updates the item count on the view built by PopulateScrollSelect instead of building
            // it again; RefreshAllShownItem then rebinds the visible rows against the new list.
            ScrollListView.SetListItemCount(ConnectedPlayers.Count, false);
            ScrollListView.RefreshAllShownItem();
            // The detail panel may show a player whose row has moved or been filtered out, so it
            // is refreshed after the list changes.
            MainLobby.RefreshOpenPlayerDetailPanel();
        }

        /// <summary>
        /// Row factory for the scroll view; out-of-range indexes and null entries give null, so no
        /// row is created for them.
        /// </summary>
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            if (index < 0 || index >= ConnectedPlayers.Count)
            {
                return null;
            }

            CS_ConnectedPlayerData itemData = ConnectedPlayers[index];

            if (itemData == null)
            {
                return null;
            }

            LoopListViewItem2 item2 = null;

            if(itemData.ClientType == CS_GlobalCollections.ENUM_ClientType.Player)
            {
                //Player Item
                item2 = listView.NewListViewItem("PF_LobbyPlayerType");
                CS_GamesMasterLobbyItemType itemType = item2.GetComponent<CS_GamesMasterLobbyItemType>();
                // The view reuses row objects, so this flag makes Init run once per pooled object
                // rather than on each rebind.
                if (item2.IsInitHandlerCalled == false)
                {
                    item2.IsInitHandlerCalled = true;
                    itemType.Init();
                }

                // The index is captured when the row is bound, so the detail panel receives the
                // position the row had in ConnectedPlayers at that time.
                itemType.SetItemData(itemData, index, (_ConnectedPlayer) =>
                {
                    // Only player rows whose sheet is a full character open details; a missing
                    // sheet or a shape or polymorph sheet shows an information box instead.
                    if (_ConnectedPlayer.CharacterSheet != null && _ConnectedPlayer.CharacterSheet.PlayingCharacterType == CS_GlobalCollections.ENUM_PlayingCharacterType.Character)
                        MainLobby.OpenPlayerDetails(_ConnectedPlayer, index);
                    else CS_DialogModule.DialogController.DisplayInformationBox("Lobby menu is not available for Shapes & Polymorphs.", 0);
                });
            }
            else if(itemData.ClientType == CS_GlobalCollections.ENUM_ClientType.Spectator)
            {
                //Spectator Item
                item2 = listView.NewListViewItem("PF_LobbyPlayerType");
                CS_GamesMasterLobbyItemType itemType = item2.GetComponent<CS_GamesMasterLobbyItemType>();
                if (item2.IsInitHandlerCalled == false)
                {
                    item2.IsInitHandlerCalled = true;
                    itemType.Init();
                }

                itemType.SetItemData(itemData, index, (_ConnectedPlayer) =>
                {
                    MainLobby.OpenPlayerDetails(_ConnectedPlayer, index);
                });
            }
            else if(itemData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.GMController)
            {
                //GM Controller
                item2 = listView.NewListViewItem("PF_LobbyPlayerType");
                CS_GamesMasterLobbyItemType itemType = item2.GetComponent<CS_GamesMasterLobbyItemType>();
                if (item2.IsInitHandlerCalled == false)
                {
                    item2.IsInitHandlerCalled = true;
                    itemType.Init();
                }

                itemType.SetItemData(itemData, index, (_ConnectedPlayer) =>
                {
                    MainLobby.OpenPlayerDetails(_ConnectedPlayer, index);
                });
            }
            else if(itemData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.LivingTable)
            {
                //ILTA Display Only
                item2 = listView.NewListViewItem("PF_LobbyPlayerType");
                CS_GamesMasterLobbyItemType itemType = item2.GetComponent<CS_GamesMasterLobbyItemType>();
                if (item2.IsInitHandlerCalled == false)
                {
                    item2.IsInitHandlerCalled = true;
                    itemType.Init();
                }

                itemType.SetItemData(itemData, index, (_ConnectedPlayer) =>
                {
                    MainLobby.OpenPlayerDetails(_ConnectedPlayer, index);
                });
            }
            else if (itemData.ClientType == (int)CS_GlobalCollections.ENUM_ConnectedClientType.Streaming)
            {
                //Streaming Platform Display Only
                item2 = listView.NewListViewItem("PF_LobbyPlayerType");
                CS_GamesMasterLobbyItemType itemType = item2.GetComponent<CS_GamesMasterLobbyItemType>();
                if (item2.IsInitHandlerCalled == false)
                {
                    item2.IsInitHandlerCalled = true;
                    itemType.Init();
                }

                itemType.SetItemData(itemData, index, (_ConnectedPlayer) =>
                {
                    MainLobby.OpenPlayerDetails(_ConnectedPlayer, index);
                });
            }
            else
            {
                //Other
                item2 = listView.NewListViewItem("PF_LobbyPlayerType");
                CS_GamesMasterLobbyItemType itemType = item2.GetComponent<CS_GamesMasterLobbyItemType>();
                if (item2.IsInitHandlerCalled == false)
                {
                    item2.IsInitHandlerCalled = true;
                    itemType.Init();
                }

                itemType.SetItemData(itemData, index, (_ConnectedPlayer) =>
                {
                    MainLobby.OpenPlayerDetails(_ConnectedPlayer, index);
                });
            }


            return item2;
        }

        private void ClearDisplay()
        {

        }

        protected override void OnDisconnect()
        {
            // The null-conditional guards against a disconnect before DisplayTable has created the
            // list.
            ConnectedPlayers?.Clear();
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__MainMenu", null);
        }

        protected override void OnPlayerJoin(int channelID, Player p)
        {
            base.OnPlayerJoin(channelID, p);
            // When the campaign can already be started, it is sent to the newcomer by their
            // network ID, since they missed the earlier send.
            if (MainLobby.StartCampaignButton.interactable) StartCoroutine(MainLobby.SendCampaignToPlayers(p.id));
            // Called after the base handler so the rebuilt list works from the player list as that
            // handler leaves it.
            RefreshFilter();
        }

        protected override void OnPlayerLeave(int channelID, Player p)
        {
            base.OnPlayerLeave(channelID, p);
            RefreshFilter();
        }
    }
}
