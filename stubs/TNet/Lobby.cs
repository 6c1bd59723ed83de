// Stand-in for TNet's UDP lobby (LobbyClient, TNUdpLobbyClient and the lobby server a TNServerInstance starts): game servers of this machine, asked for over loopback UDP.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TNet
{
    /// <summary>The lobby server started with a game server: it answers each list request (a datagram to 127.0.0.1 at the lobby port)
    /// with the game servers it knows, here the one it was started with.</summary>
    internal sealed class LobbyServer
    {
        internal static readonly byte[] Request = Encoding.ASCII.GetBytes("TNet lobby: servers?");
        readonly UdpClient udp;
        readonly GameServer game;
        readonly string name;
        volatile bool stopped;

        LobbyServer(UdpClient u, GameServer g) { udp = u; game = g; name = TNServerInstance.serverName; }

        internal static LobbyServer Start(int port, GameServer game)
        {
            UdpClient u;
            try { u = new UdpClient(new IPEndPoint(IPAddress.Loopback, port)); }
            catch (SocketException) { return null; }
            var s = new LobbyServer(u, game);
            new Thread(s.Loop) { IsBackground = true, Name = "TNet lobby " + port }.Start();
            return s;
        }

        void Loop()
        {
            while (!stopped)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] got;
                try { got = udp.Receive(ref from); }
                catch (SocketException) { continue; }
                catch (ObjectDisposedException) { break; }
                if (got.Length != Request.Length || Encoding.ASCII.GetString(got) != Encoding.ASCII.GetString(Request)) continue;
                var ms = new MemoryStream();
                using (var w = new BinaryWriter(ms))
                {
                    w.Write(1);
                    w.Write(name);
                    w.Write(game.tcpPort);
                    w.Write(game.PlayerCount);
                }
                byte[] answer = ms.ToArray();
                try { udp.Send(answer, answer.Length, from); } catch (SocketException) { } catch (ObjectDisposedException) { break; }
            }
        }

        internal void Stop()
        {
            stopped = true;
            udp.Close();
        }
    }

    /// <summary>Finds game servers: the list that the lobby client keeps up to date.</summary>
    public class LobbyClient : UnityEngine.MonoBehaviour
    {
        public static readonly ServerList knownServers = new ServerList();
        public int remotePort = 5129;
    }

    /// <summary>Asks the lobby at 127.0.0.1:remotePort for its servers every quarter second (real time) while enabled; the list is
    /// replaced by each answer and emptied after three requests go unanswered.</summary>
    public class TNUdpLobbyClient : LobbyClient
    {
        const long AskEveryMs = 250;
        Socket socket;
        readonly Stopwatch clock = new Stopwatch();
        long askedAt = -AskEveryMs;
        int unanswered;

        void OnEnable()
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { Blocking = false };
            socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            clock.Restart();
            askedAt = -AskEveryMs;
            unanswered = 0;
        }

        void OnDisable()
        {
            socket?.Close();
            socket = null;
            knownServers.list.Clear();
        }

        void Update()
        {
            if (socket == null) return;
            var buffer = new byte[512];
            for (;;)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int n;
                try { if (socket.Available == 0) break; n = socket.ReceiveFrom(buffer, ref from); }
                catch (SocketException) { break; }
                Read(buffer, n);
            }
            if (clock.ElapsedMilliseconds - askedAt < AskEveryMs) return;
            askedAt = clock.ElapsedMilliseconds;
            if (++unanswered > 3) knownServers.list.Clear();
            try { socket.SendTo(LobbyServer.Request, new IPEndPoint(IPAddress.Loopback, remotePort)); } catch (SocketException) { }
        }

        void Read(byte[] buffer, int n)
        {
            var list = new List<ServerList.Entry>();
            try
            {
                using (var r = new BinaryReader(new MemoryStream(buffer, 0, n)))
                    for (int count = r.ReadInt32(); count > 0; count--)
                    {
                        var entry = new ServerList.Entry { name = r.ReadString() };
                        var at = new IPEndPoint(IPAddress.Loopback, r.ReadInt32());
                        entry.playerCount = r.ReadInt32();
                        entry.internalAddress = entry.externalAddress = at;
                        list.Add(entry);
                    }
            }
            catch (EndOfStreamException) { return; }
            unanswered = 0;
            knownServers.list.Clear();
            knownServers.list.AddRange(list);
        }
    }
}
