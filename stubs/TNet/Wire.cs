// Stand-in for TNet's packets and serialization (TNet.Buffer, Serialization, TcpProtocol): length-prefixed packets over loopback TCP or an in-process link.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace TNet
{
    /// <summary>What a packet asks or tells. Client to server: Hello, Join, SetChannelData, Rename, Forward, SetPlayerSave, GetServerIP, Raw.
    /// Server to client: Welcome, Joined, JoinFailed, Left, PlayerJoined, PlayerLeft, HostChanged, ChannelData, Renamed, Rfc, PlayerSave, ServerIP.</summary>
    internal enum Op : byte
    {
        Hello = 1, Welcome, Join, Joined, JoinFailed, Left, PlayerJoined, PlayerLeft, HostChanged,
        SetChannelData, ChannelData, Rename, Renamed, Forward, Rfc, SetPlayerSave, PlayerSave, GetServerIP, ServerIP, Raw
    }

    /// <summary>Where a forwarded RFC goes (the sender runs its own share of All and its own Host/player calls itself).</summary>
    internal enum Route : byte { Others, Host, Player }

    /// <summary>One end of a two-way packet link. Packets that arrive go to Received (on the link's own thread); Closed is raised once when
    /// the other end closes or the connection fails, never for a Close of this end.</summary>
    internal abstract class Link
    {
        internal Action<byte[]> Received;
        internal Action Closed;
        internal abstract void Send(byte[] packet);
        internal abstract void Close();
    }

    /// <summary>A TCP connection: each packet is its length (4 bytes) and its bytes; a reader thread hands them on.</summary>
    internal sealed class TcpLink : Link
    {
        readonly Socket socket;
        readonly NetworkStream stream;
        readonly object sendLock = new object();
        volatile bool closing;

        internal TcpLink(Socket s)
        {
            socket = s;
            socket.NoDelay = true;
            stream = new NetworkStream(s, true);
        }

        internal void Start() => new Thread(ReadLoop) { IsBackground = true, Name = "TNet link" }.Start();

        void ReadLoop()
        {
            var len = new byte[4];
            try
            {
                for (;;)
                {
                    if (!Fill(len)) break;
                    int n = BitConverter.ToInt32(len, 0);
                    if (n < 0 || n > 256 << 20) break;
                    var packet = new byte[n];
                    if (!Fill(packet)) break;
                    Received?.Invoke(packet);
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            if (!closing) { closing = true; try { socket.Close(); } catch (Exception) { } Closed?.Invoke(); }
        }

        bool Fill(byte[] b)
        {
            for (int at = 0; at < b.Length;)
            {
                int got = stream.Read(b, at, b.Length - at);
                if (got <= 0) return false;
                at += got;
            }
            return true;
        }

        internal override void Send(byte[] packet)
        {
            if (closing) return;
            try
            {
                lock (sendLock)
                {
                    stream.Write(BitConverter.GetBytes(packet.Length), 0, 4);
                    stream.Write(packet, 0, packet.Length);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException) { }
        }

        internal override void Close()
        {
            if (closing) return;
            closing = true;
            try { socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
            try { socket.Close(); } catch (Exception) { }
        }
    }

    /// <summary>The in-process link of a server and a client of the same program (the "go alone" server, or the host's own client).</summary>
    internal sealed class LocalLink : Link
    {
        LocalLink other;
        bool closed;

        internal static (LocalLink, LocalLink) Pair()
        {
            var a = new LocalLink();
            var b = new LocalLink { other = a };
            a.other = b;
            return (a, b);
        }

        internal override void Send(byte[] packet) { if (!closed && !other.closed) other.Received?.Invoke(packet); }

        internal override void Close()
        {
            if (closed) return;
            closed = true;
            if (!other.closed) { other.closed = true; other.Closed?.Invoke(); }
        }
    }

    /// <summary>Packet writing and reading: RFC arguments by type (the plain types as themselves, serializable classes as the engine's JSON).</summary>
    internal static class Wire
    {
        internal static byte[] Packet(Op op, Action<BinaryWriter> body = null)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms))
            {
                w.Write((byte)op);
                body?.Invoke(w);
            }
            return ms.ToArray();
        }

        /// <summary>A serializable class as sent: its JSON, made into the RFC's parameter type on arrival.</summary>
        internal sealed class Json { internal string[] items; internal bool list; }

        internal static void WriteArg(BinaryWriter w, object o)
        {
            switch (o)
            {
                case null: w.Write((byte)0); break;
                case bool b: w.Write((byte)1); w.Write(b); break;
                case byte b: w.Write((byte)2); w.Write(b); break;
                case int i: w.Write((byte)3); w.Write(i); break;
                case uint u: w.Write((byte)4); w.Write(u); break;
                case float f: w.Write((byte)5); w.Write(f); break;
                case long l: w.Write((byte)6); w.Write(l); break;
                case double d: w.Write((byte)7); w.Write(d); break;
                case string s: w.Write((byte)8); w.Write(s); break;
                case byte[] bytes: w.Write((byte)9); w.Write(bytes.Length); w.Write(bytes); break;
                case string[] strings: w.Write((byte)10); w.Write(strings.Length); foreach (string s in strings) WriteArg(w, s); break;
                case IList list:
                    w.Write((byte)12); w.Write(list.Count);
                    foreach (object item in list) w.Write(UnityEngine.JsonUtility.ToJson(item));
                    break;
                default:
                    if (o.GetType().IsEnum) { w.Write((byte)3); w.Write(Convert.ToInt32(o)); break; }
                    w.Write((byte)11); w.Write(UnityEngine.JsonUtility.ToJson(o)); break;
            }
        }

        internal static object ReadArg(BinaryReader r)
        {
            switch (r.ReadByte())
            {
                case 1: return r.ReadBoolean();
                case 2: return r.ReadByte();
                case 3: return r.ReadInt32();
                case 4: return r.ReadUInt32();
                case 5: return r.ReadSingle();
                case 6: return r.ReadInt64();
                case 7: return r.ReadDouble();
                case 8: return r.ReadString();
                case 9: return r.ReadBytes(r.ReadInt32());
                case 10:
                    var strings = new string[r.ReadInt32()];
                    for (int i = 0; i < strings.Length; i++) strings[i] = (string)ReadArg(r);
                    return strings;
                case 11: return new Json { items = new[] { r.ReadString() } };
                case 12:
                    var items = new string[r.ReadInt32()];
                    for (int i = 0; i < items.Length; i++) items[i] = r.ReadString();
                    return new Json { items = items, list = true };
                default: return null;
            }
        }

        /// <summary>An argument as the receiving parameter takes it.</summary>
        internal static object As(object arg, Type type)
        {
            if (arg is Json j)
            {
                if (!j.list) return UnityEngine.JsonUtility.FromJson(j.items[0], type);
                Type item = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(item));
                foreach (string s in j.items) list.Add(UnityEngine.JsonUtility.FromJson(s, item));
                if (!type.IsArray) return list;
                Array a = Array.CreateInstance(item, list.Count);
                list.CopyTo(a, 0);
                return a;
            }
            if (arg != null && type.IsEnum && arg is int n) return Enum.ToObject(type, n);
            return arg;
        }

        internal static void WriteArgs(BinaryWriter w, object[] args)
        {
            w.Write(args?.Length ?? 0);
            foreach (object o in args ?? new object[0]) WriteArg(w, o);
        }

        internal static object[] ReadArgs(BinaryReader r)
        {
            var args = new object[r.ReadInt32()];
            for (int i = 0; i < args.Length; i++) args[i] = ReadArg(r);
            return args;
        }

        internal static void WriteNode(BinaryWriter w, DataNode n)
        {
            w.Write(n.name ?? "");
            WriteArg(w, n.value);
            w.Write(n.children.Count);
            foreach (DataNode c in n.children) WriteNode(w, c);
        }

        internal static DataNode ReadNode(BinaryReader r)
        {
            var n = new DataNode(r.ReadString(), ReadArg(r));
            for (int i = r.ReadInt32(); i > 0; i--) n.children.Add(ReadNode(r));
            return n;
        }

        /// <summary>Every leaf of a channel's data as its '/' path and value.</summary>
        internal static IEnumerable<KeyValuePair<string, object>> Leaves(DataNode n, string path = null)
        {
            foreach (DataNode c in n.children)
            {
                string p = path == null ? c.name : path + "/" + c.name;
                if (c.children.Count == 0) yield return new KeyValuePair<string, object>(p, c.value);
                else foreach (var leaf in Leaves(c, p)) yield return leaf;
            }
        }
    }
}
