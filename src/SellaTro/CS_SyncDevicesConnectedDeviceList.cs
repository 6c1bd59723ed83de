/*
 * Shows the global connected player list, sorted by broadcast name, in a recycling scroll view,
 * and on the host keeps that list in step with TNet join and leave events. DisplayTable scrolls to
 * the top and initializes the view; ChangeFilter, reached through RefreshFilter, rebuilds the
 * sorted copy and updates the row count. OnGetItemByIndex builds each visible row from the
 * PF_SyncType prefab using that sorted copy. On the host, joins add a record when no existing one
 * has the same network ID, leaves remove the first match, and both redraw the list and send it on
 * through SendCurrentListToSlaveDevices.
 */
using System.Collections.Generic;
using System.Linq;
using SuperScrollView;
using TNet;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_SyncDevicesConnectedDeviceList : TNEventReceiver
    {
        [Header("Scroll List View Setup")]
        [SerializeField] private LoopListView2 ScrollListView = null;

        /// <summary>
        /// Sorted snapshot of the global list; row indexes in OnGetItemByIndex refer to this copy,
        /// not to the global list.
        /// </summary>
        internal List<CS_ConnectedPlayerData> ConnectedPlayers;
        private string CurrentFilter = "";

        /// <summary>
        /// Called via the OnEnable to display the prefab.
        /// </summary>
        public void DisplayTable()
        {
            ConnectedPlayers = new List<CS_ConnectedPlayerData>();
            // Scrolls to the top before the rows are built.
            GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1f;
            PopulateScrollSelect();
        }

        /// <summary>
        /// Initializes the scroll select's lists.
        /// </summary>
        private void PopulateScrollSelect()
        {
            var SortedList = from s in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList orderby s.PlayerBroadcastName select s;

            // Snapshot is taken before InitListView so the row count and callback see the same
            // list.
            ConnectedPlayers = SortedList.ToList();
            int IndexToKeepInView = 0;

            ScrollListView.enabled = true;
            ScrollListView.InitListView(ConnectedPlayers.Count, OnGetItemByIndex);
            if (ConnectedPlayers != null && ConnectedPlayers.Count > 0)
            {
                // IndexToKeepInView is 0, so the view is moved to show the first player.
                ScrollListView.MovePanelToItemIndex(IndexToKeepInView, 0);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// Called via event trigger in the inspector.
        /// </summary>
        public void RefreshFilter()
        {
            ChangeFilter(CurrentFilter);
        }

        /// <summary>
        /// Called via method call by toggles under scroll select.
        /// </summary>
        /// <param name="_Filter"></param>
        private void ChangeFilter(string _Filter)
        {
            var SortedList = from s in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList orderby s.PlayerBroadcastName select s;

            CurrentFilter = _Filter;

            // The snapshot is rebuilt from the current global list, so players added or removed by
            // the join and leave handlers appear here.
            ConnectedPlayers = SortedList.ToList();

            // Sets the new row count without resetting the view, then redraws the visible rows
            // against the new snapshot.
            ScrollListView.SetListItemCount(ConnectedPlayers.Count, false);
            ScrollListView.RefreshAllShownItem();
        }

        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            // Out-of-range indexes and null entries produce no row.
            if (index < 0 || index >= ConnectedPlayers.Count)
            {
                return null;
            }
            CS_ConnectedPlayerData dataSource = ConnectedPlayers[index];
            if (dataSource == null)
            {
                return null;
            }

            LoopListViewItem2 item = null;
            item = listView.NewListViewItem("PF_SyncType");
            CS_SyncDevicesItemType ItemScript = item.GetComponent<CS_SyncDevicesItemType>();
            // IsInitHandlerCalled keeps Init to one call per item instance, even when the same
            // item is handed out again.
            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
                ItemScript.Init();
            }
            // The row receives its player record and index; the callback passed in does nothing.
            ItemScript.SetItemData(dataSource, index, (X) =>
            {
            });
            return item;
        }

        private void ClearDisplay()
        {

        }

        // Client Associated Events. Copy and use in client related interfaces.
        protected override void OnPlayerJoin(int channelID, Player p)
        {
            // Only the host maintains the list and broadcasts it; other devices ignore join events
            // here.
            if (CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection == CS_GlobalCollections.ENUM_NetworkType.Host)
            {
                // Matching on NetworkID keeps a repeated join from adding a second row; a new
                // record holds only the ID and the TNet name.
                bool FoundPlayer = false;
                foreach (CS_ConnectedPlayerData PlayerInfo in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                {
                    if (PlayerInfo.NetworkID == p.id)
                    {
                        FoundPlayer = true;
                        break;
                    }
                }

                if (!FoundPlayer)
                {
                    CS_ConnectedPlayerData NewConnectedPlayer = new CS_ConnectedPlayerData();
                    NewConnectedPlayer.NetworkID = p.id;
                    NewConnectedPlayer.PlayerBroadcastName = p.name;
                    CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Add(NewConnectedPlayer);
                }

                RefreshFilter();
                CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SendCurrentListToSlaveDevices();
            }
        }

        protected override void OnPlayerLeave(int channelID, Player p)
        {
            // The first record with the leaving player's ID is removed; with no match the list is
            // unchanged but is still redrawn and sent.
            if (CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection == CS_GlobalCollections.ENUM_NetworkType.Host)
            {
                CS_ConnectedPlayerData FoundPlayerInfo = null;
                foreach (CS_ConnectedPlayerData PlayerInfo in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
                {
                    if (PlayerInfo.NetworkID == p.id)
                    {
                        FoundPlayerInfo = PlayerInfo;
                        break;
                    }
                }

                if (FoundPlayerInfo != null)
                    CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Remove(FoundPlayerInfo);

                RefreshFilter();
                CS_ServerSyncFunctions.ServerSyncFunctionsInstance.SendCurrentListToSlaveDevices();
            }
        }
    }
}
