// Stand-in for TNet.TNServerInstance (Tasharen Network game and lobby server inside the program): listens on 127.0.0.1 only; the "go alone" server opens no socket.
using System.Net;

namespace TNet
{
    public static class TNServerInstance
    {
        public enum Type { Lan, Udp, Tcp }

        internal static GameServer server;
        static LobbyServer lobby;

        static TNServerInstance() { StandIns.NextFrame.EngineReset += Stop; }

        public static string serverName = "Game Server";
        public static bool isActive => server != null;
        /// <summary>True for the "go alone" server, which takes no connections from other programs.</summary>
        public static bool isLocal => server != null && server.local;

        public static bool Start(int tcpPort, int udpPort, string fileName, bool openPort = false) => Start(tcpPort, udpPort, 0, fileName, Type.Udp, openPort);

        /// <summary>Starts the game server on 127.0.0.1 at the TCP port; with a lobby port (UDP lobby) it also answers the lobby clients of this
        /// machine with itself. False when a server runs already or a port is taken. (Nothing is opened beyond loopback, so openPort is kept only.)</summary>
        public static bool Start(int tcpPort, int udpPort, int lobbyPort, string fileName, Type type, bool openPort = false)
        {
            StandIns.NextFrame.Sync();
            if (server != null || tcpPort <= 0) return false;
            GameServer s = GameServer.Listen(tcpPort);
            if (s == null) return false;
            if (lobbyPort > 0 && type == Type.Udp && (lobby = LobbyServer.Start(lobbyPort, s)) == null) { s.Stop(); return false; }
            server = s;
            return true;
        }

        /// <summary>Starts the local-only server ("go alone").</summary>
        public static bool Start(string fileName)
        {
            StandIns.NextFrame.Sync();
            if (server != null) return false;
            server = GameServer.Local();
            return true;
        }

        /// <summary>Stops the server: its lobby entry goes, and every client still connected (this program's own too) sees the connection drop.</summary>
        public static void Stop()
        {
            lobby?.Stop();
            lobby = null;
            server?.Stop();
            server = null;
        }
    }

    public class ServerList
    {
        public class Entry
        {
            public string name;
            public int playerCount;
            public IPEndPoint internalAddress, externalAddress;
        }

        public readonly System.Collections.Generic.List<Entry> list = new System.Collections.Generic.List<Entry>();
    }

    public static class TcpProtocol
    {
        /// <summary>The interface a listening server would bind to; the stand-in's servers listen on 127.0.0.1 only, so it is only kept.</summary>
        public static IPAddress defaultListenerInterface = IPAddress.Any;
    }

    public static class Tools
    {
        /// <summary>Only this machine is reachable, so both addresses are loopback.</summary>
        public static IPAddress localAddress = IPAddress.Loopback;
        public static IPAddress externalAddress = IPAddress.Loopback;

        public static void ResolveIPs(System.Action callback = null)
        {
            localAddress = externalAddress = IPAddress.Loopback;
            callback?.Invoke();
        }
    }
}
