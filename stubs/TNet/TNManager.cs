// Stand-in for TNet.TNManager (Tasharen Network client): a connection to a game server over loopback TCP (or the in-process link to this program's own server); what arrives is handled on the engine's frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using StandIns;

namespace TNet
{
    public enum Target { All, AllSaved, Others, OthersSaved, Host, Broadcast, Admin }

    public enum Packet { Empty = 0, Error_Unused132 = 132 }

    public class Player
    {
        public int id;
        public string name = "Guest";
        public Player() { }
        public Player(string name) { this.name = name; }
    }

    public class Channel
    {
        public int id;
        public Player host;
        /// <summary>The players in the channel, this one included.</summary>
        public readonly List<Player> players = new List<Player>();
        public readonly DataNode data = new DataNode("Channel");
    }

    public static class TNEvents
    {
        public delegate void OnError(string msg);
        public delegate void OnConnect(bool success, string message);
        public delegate void OnDisconnect();
        public delegate void OnJoinChannel(int channelID, bool success, string message);
        public delegate void OnLeaveChannel(int channelID);
        public delegate void OnPlayerJoin(int channelID, Player p);
        public delegate void OnPlayerLeave(int channelID, Player p);
        public delegate void OnRenamePlayer(Player p, string previous);
        public delegate void OnHostChanged(Channel ch);
        public delegate void OnChat(Player p, string message, bool isPrivate);
        public delegate void OnStillThere();
        public delegate void OnGetServerIP(Player p, string internalIP, string externalIP);
    }

    /// <summary>The connection to the server: raw packets go to it through BeginSend/EndSend.</summary>
    public class GameClient
    {
        MemoryStream buffer;
        BinaryWriter writer;
        Packet type;

        public BinaryWriter BeginSend(Packet type)
        {
            this.type = type;
            buffer = new MemoryStream();
            return writer = new BinaryWriter(buffer);
        }

        /// <summary>Hands the packet to the server (dropped when not connected).</summary>
        public void EndSend()
        {
            if (writer == null) return;
            writer.Flush();
            byte[] body = buffer.ToArray();
            writer = null;
            buffer = null;
            TNManager.Send(Op.Raw, w => { w.Write((byte)type); w.Write(body); });
        }

        /// <summary>Asks the server for its addresses; the answer comes as onGetServerIP.</summary>
        public void GetServerIP()
        {
            if (TNManager.Send(Op.GetServerIP)) TNManager.awaiting++;
        }
    }

    public static class TNManager
    {
        public static TNEvents.OnError onError;
        public static TNEvents.OnConnect onConnect;
        public static TNEvents.OnDisconnect onDisconnect;
        public static TNEvents.OnJoinChannel onJoinChannel;
        public static TNEvents.OnLeaveChannel onLeaveChannel;
        public static TNEvents.OnPlayerJoin onPlayerJoin;
        public static TNEvents.OnPlayerLeave onPlayerLeave;
        public static TNEvents.OnRenamePlayer onRenamePlayer;
        public static TNEvents.OnHostChanged onHostChanged;
        public static TNEvents.OnChat onChat;
        public static TNEvents.OnStillThere onStillThere;
        public static TNEvents.OnGetServerIP onGetServerIP;

        internal static Player player = new Player();
        public static readonly GameClient client = new GameClient();
        public static DataNode playerData { get; private set; } = new DataNode("Player");
        public static bool isConnected { get; private set; }
        /// <summary>Seconds of silence after which a server may drop this client (kept; a loopback connection is never silent).</summary>
        public static int timeout { get; private set; } = 10;
        public static int ping => isConnected ? 0 : -1;
        public static bool canUseUDP => false;
        public static int playerID => player.id;

        /// <summary>The link to the server, and the packets that came over it (a null packet: the link closed) for the frames to handle.</summary>
        static Link link;
        static readonly ConcurrentQueue<(Link from, byte[] packet)> inbox = new ConcurrentQueue<(Link, byte[])>();
        static readonly SemaphoreSlim arrived = new SemaphoreSlim(0);
        static readonly List<Channel> channels = new List<Channel>();
        static bool connecting;
        /// <summary>Answers the client waits for (connect, join, server address): a frame holds (up to a few seconds) until they come.</summary>
        internal static int awaiting;
        const int AnswerWaitMs = 5000;

        static TNManager()
        {
            NextFrame.EngineReset += Reset;
            UnityEngine.Engine.FrameUpdate += Pump;
        }

        static void Reset()
        {
            Link old = link;
            link = null;
            old?.Close();
            while (inbox.TryDequeue(out _)) { }
            pendingTcp?.Close();
            pendingTcp = null;
            isConnected = connecting = false;
            awaiting = 0;
            channels.Clear();
            player = new Player();
            playerData = new DataNode("Player");
        }

        public static string playerName
        {
            get => player.name;
            set
            {
                if (player.name == value) return;
                string previous = player.name;
                player.name = value;
                if (!isConnected) return;
                Send(Op.Rename, w => w.Write(value));
                NextFrame.Run(() => onRenamePlayer?.Invoke(player, previous));
            }
        }

        public static void SetTimeout(int seconds) { timeout = seconds; }

        /// <summary>Connects to the server that this program runs.</summary>
        public static void Connect()
        {
            NextFrame.Sync();
            if (isConnected || connecting) return;
            GameServer s = TNServerInstance.server;
            if (s == null) { Begin(); Fail("Unable to connect to the local server"); return; }
            Begin();
            Open(s.ConnectLocal());
        }

        /// <summary>Connects over TCP to the address and port given. Only this machine is reached: an address that is not loopback fails.</summary>
        public static void Connect(string address, int port)
        {
            NextFrame.Sync();
            if (isConnected || connecting) return;
            Begin();
            IPAddress ip = null;
            bool loopback = address == "localhost" || (IPAddress.TryParse(address, out ip) && IPAddress.IsLoopback(ip));
            if (!loopback || port <= 0 || port > 65535) { Fail("Unable to connect to " + address + ":" + port); return; }
            var at = new IPEndPoint(ip ?? IPAddress.Loopback, port);
            Task.Run(() =>
            {
                var socket = new Socket(at.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                try { socket.Connect(at); }
                catch (SocketException e)
                {
                    socket.Close();
                    inbox.Enqueue((null, Wire.Packet(Op.Welcome, w => { w.Write(-1); w.Write("Unable to connect to " + address + ":" + port + " (" + e.SocketErrorCode + ")"); })));
                    arrived.Release();
                    return;
                }
                pendingTcp = new TcpLink(socket);
                inbox.Enqueue((null, Wire.Packet(Op.Hello)));     // the socket is open: the frame takes it from here
                arrived.Release();
            });
        }

        static volatile TcpLink pendingTcp;

        static void Begin()
        {
            connecting = true;
            awaiting++;
            channels.Clear();
        }

        static void Fail(string message)
        {
            inbox.Enqueue((null, Wire.Packet(Op.Welcome, w => { w.Write(-1); w.Write(message); })));
            arrived.Release();
        }

        /// <summary>Takes the link, says hello (the server answers with this player's id).</summary>
        static void Open(Link l)
        {
            link = l;
            l.Received = p => { inbox.Enqueue((l, p)); arrived.Release(); };
            l.Closed = () => { inbox.Enqueue((l, null)); arrived.Release(); };
            if (l is TcpLink tcp) tcp.Start();
            l.Send(Wire.Packet(Op.Hello, w => w.Write(player.name)));
        }

        /// <summary>Leaves the server. The client itself left, so no drop is reported: onDisconnect is for a connection the server or the network closed.</summary>
        public static void Disconnect()
        {
            if (!isConnected && !connecting) return;
            Link old = link;
            link = null;
            isConnected = connecting = false;
            awaiting = 0;
            channels.Clear();
            old?.Close();
        }

        internal static bool Send(Op op, Action<BinaryWriter> body = null)
        {
            if (!isConnected || link == null) return false;
            link.Send(Wire.Packet(op, body));
            return true;
        }

        /// <summary>Joins (creating it if need be) a channel of the server; the creator sets its password, limit and persistence.</summary>
        public static void JoinChannel(int channelID, string levelName = null, bool persistent = false, int playerLimit = 65535, string password = null)
        {
            NextFrame.Sync();
            if (!Send(Op.Join, w => { w.Write(channelID); w.Write(password ?? ""); w.Write(persistent); w.Write(playerLimit); }))
            {
                NextFrame.Run(() => onJoinChannel?.Invoke(channelID, false, "Not connected"));
                return;
            }
            awaiting++;
        }

        public static bool IsInChannel(int channelID) => InChannel(channelID) != null;

        public static bool IsHosting(int channelID) => InChannel(channelID)?.host?.id == player.id;

        /// <summary>This player hosts a channel it is in.</summary>
        internal static bool HostsAChannel => isConnected && channels.Any(c => c.host?.id == player.id);

        internal static Channel InChannel(int channelID) => isConnected ? channels.FirstOrDefault(c => c.id == channelID) : null;

        public static Player GetPlayer(int id) =>
            id == player.id ? player : isConnected ? channels.SelectMany(c => c.players).FirstOrDefault(p => p.id == id) : null;

        /// <summary>The players in the channel (this one included).</summary>
        public static List<Player> GetPlayers(int channelID) => InChannel(channelID)?.players.ToList() ?? new List<Player>();

        public static void SetChannelData(int channelID, string path, object val)
        {
            Channel ch = InChannel(channelID);
            if (ch == null) return;
            ch.data.SetHierarchy(path, val);
            Send(Op.SetChannelData, w => { w.Write(channelID); w.Write(path); Wire.WriteArg(w, val); });
        }

        public static T GetChannelData<T>(int channelID, string path, T defaultValue = default)
        {
            Channel ch = InChannel(channelID);
            return ch == null ? defaultValue : ch.data.GetHierarchy(path, defaultValue);
        }

        /// <summary>The server keeps this player's data under that name: an earlier save comes back as playerData, else this data is kept.</summary>
        public static void SetPlayerSave(string fileName, DataNode.SaveType type = DataNode.SaveType.Binary)
        {
            if (string.IsNullOrEmpty(fileName)) return;
            if (Send(Op.SetPlayerSave, w => { w.Write(fileName); Wire.WriteNode(w, playerData); })) awaiting++;
        }

        /// <summary>Runs an RFC call through the server: to the others in this player's channels, to the channel's host or to one player.</summary>
        internal static void Forward(Route route, int playerId, uint objectId, string rfcName, object[] args) =>
            Send(Op.Forward, w => { w.Write((byte)route); w.Write(playerId); w.Write(objectId); w.Write(rfcName); Wire.WriteArgs(w, args); });

        /// <summary>Handles what arrived (on the engine's frame); while an answer is awaited the frame holds until something comes.</summary>
        internal static void Pump()
        {
            if (awaiting > 0 && inbox.IsEmpty && !arrived.Wait(AnswerWaitMs)) awaiting = 0;     // no answer came: the frames go on without waiting
            while (inbox.TryDequeue(out var item))
            {
                if (item.from != null && item.from != link) continue;    // from a link this client has left
                try { Handle(item.packet); }
                catch (Exception ex) when (ex is EndOfStreamException || ex is IOException) { onError?.Invoke("Bad packet: " + ex.Message); }
            }
            while (arrived.CurrentCount > 0) arrived.Wait(0);
        }

        static void Handle(byte[] packet)
        {
            if (packet == null) { Dropped(); return; }
            var r = new BinaryReader(new MemoryStream(packet));
            switch ((Op)r.ReadByte())
            {
                case Op.Hello:      // (from this client's own connect) the TCP socket opened
                {
                    TcpLink t = pendingTcp;
                    pendingTcp = null;
                    if (t != null && connecting) Open(t); else t?.Close();
                    break;
                }
                case Op.Welcome:
                {
                    int id = r.ReadInt32();
                    awaiting = Math.Max(0, awaiting - 1);
                    if (!connecting) break;
                    connecting = false;
                    if (id < 0) { link?.Close(); link = null; onConnect?.Invoke(false, r.ReadString()); break; }
                    player.id = id;
                    isConnected = true;
                    onConnect?.Invoke(true, null);
                    break;
                }
                case Op.Joined:
                {
                    awaiting = Math.Max(0, awaiting - 1);
                    var ch = new Channel { id = r.ReadInt32() };
                    int hostId = r.ReadInt32();
                    for (int n = r.ReadInt32(); n > 0; n--)
                    {
                        int id = r.ReadInt32();
                        string name = r.ReadString();
                        ch.players.Add(id == player.id ? player : new Player(name) { id = id });
                    }
                    for (int n = r.ReadInt32(); n > 0; n--) ch.data.SetHierarchy(r.ReadString(), Wire.ReadArg(r));
                    ch.host = ch.players.FirstOrDefault(p => p.id == hostId);
                    channels.RemoveAll(c => c.id == ch.id);
                    channels.Add(ch);
                    onJoinChannel?.Invoke(ch.id, true, null);
                    break;
                }
                case Op.JoinFailed:
                    awaiting = Math.Max(0, awaiting - 1);
                    onJoinChannel?.Invoke(r.ReadInt32(), false, r.ReadString());
                    break;
                case Op.Left:
                {
                    int id = r.ReadInt32();
                    channels.RemoveAll(c => c.id == id);
                    onLeaveChannel?.Invoke(id);
                    break;
                }
                case Op.PlayerJoined:
                {
                    Channel ch = InChannel(r.ReadInt32());
                    var p = new Player { id = r.ReadInt32(), name = r.ReadString() };
                    if (ch == null) break;
                    ch.players.Add(p);
                    onPlayerJoin?.Invoke(ch.id, p);
                    break;
                }
                case Op.PlayerLeft:
                {
                    Channel ch = InChannel(r.ReadInt32());
                    int id = r.ReadInt32();
                    Player p = ch?.players.FirstOrDefault(x => x.id == id);
                    if (p == null) break;
                    ch.players.Remove(p);
                    onPlayerLeave?.Invoke(ch.id, p);
                    break;
                }
                case Op.HostChanged:
                {
                    Channel ch = InChannel(r.ReadInt32());
                    int id = r.ReadInt32();
                    if (ch == null) break;
                    ch.host = ch.players.FirstOrDefault(p => p.id == id);
                    onHostChanged?.Invoke(ch);
                    break;
                }
                case Op.ChannelData:
                {
                    Channel ch = InChannel(r.ReadInt32());
                    string path = r.ReadString();
                    object value = Wire.ReadArg(r);
                    ch?.data.SetHierarchy(path, value);
                    break;
                }
                case Op.Renamed:
                {
                    int id = r.ReadInt32();
                    string name = r.ReadString(), previous = r.ReadString();
                    foreach (Player p in channels.SelectMany(c => c.players).Where(p => p.id == id).Distinct().ToList())
                    {
                        p.name = name;
                        onRenamePlayer?.Invoke(p, previous);
                    }
                    break;
                }
                case Op.Rfc:
                {
                    r.ReadInt32();      // the sender
                    uint objectId = r.ReadUInt32();
                    string rfcName = r.ReadString();
                    TNObject.Receive(objectId, rfcName, Wire.ReadArgs(r));
                    break;
                }
                case Op.PlayerSave:
                    awaiting = Math.Max(0, awaiting - 1);
                    playerData = Wire.ReadNode(r);
                    break;
                case Op.ServerIP:
                    awaiting = Math.Max(0, awaiting - 1);
                    onGetServerIP?.Invoke(player, r.ReadString(), r.ReadString());
                    break;
            }
        }

        /// <summary>The server or the network closed the connection: the client leaves its channels and hears it as a drop.</summary>
        static void Dropped()
        {
            if (link == null) return;
            link = null;
            bool was = isConnected;
            isConnected = connecting = false;
            awaiting = 0;
            int[] left = channels.Select(c => c.id).ToArray();
            channels.Clear();
            if (!was) { onConnect?.Invoke(false, "The connection was closed"); return; }
            foreach (int ch in left) onLeaveChannel?.Invoke(ch);
            onDisconnect?.Invoke();
        }

    }
}
