// Stand-in for the Photon Cloud (the PUN lobby/game servers and the Photon Chat server), which cannot be had here: a
// TCP relay on 127.0.0.1. For PUN clients it keeps the lobby's room list, rooms (properties, players with their
// properties, master client, buffered instantiations and RPCs), forwards RPCs, instantiations, destroys and serialize
// streams, and answers FindFriends by nick name. For chat clients it keeps users, channels, friend lists and online
// status, and delivers channel and private messages. Wire format: stubs/Photon/Net/Wire.cs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using StubPhoton.Net;

namespace StubServers
{
    public sealed partial class PhotonRelay : IDisposable
    {
        // Photon's error codes for failed joins and creates.
        const short GameIdAlreadyExists = 32766, GameFull = 32765, GameClosed = 32764, GameDoesNotExist = 32758;

        readonly object gate = new object();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly List<Peer> peers = new List<Peer>();
        readonly Dictionary<string, RoomState> rooms = new Dictionary<string, RoomState>();
        TcpListener listener;
        volatile bool stopping;
        int anonymousUsers;

        public PhotonRelay() { }

        /// <summary>The port it listens on (after Start).</summary>
        public int Port { get; private set; }

        /// <summary>Listens on 127.0.0.1:port (0 = a free port).</summary>
        public void Start(int port = 0)
        {
            if (listener != null) throw new InvalidOperationException("the relay is already started");
            // Binding to the loopback address lets only clients on the same machine connect,
            // unlike the Photon Cloud, which clients reach over the internet.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "photon relay" }.Start();
        }

        public void Dispose()
        {
            stopping = true;
            try { listener?.Stop(); } catch (Exception) { }
            List<Peer> all;
            lock (gate) all = peers.ToList();
            foreach (var p in all) p.Close();
        }

        int Now => (int)clock.ElapsedMilliseconds;

        void AcceptLoop()
        {
            while (!stopping)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { if (stopping) return; continue; }
                client.NoDelay = true;
                var peer = new Peer(client);
                lock (gate) peers.Add(peer);
                new Thread(() => Serve(peer)) { IsBackground = true, Name = "photon relay peer" }.Start();
            }
        }

        void Serve(Peer p)
        {
            try
            {
                while (true)
                {
                    var m = Frames.Read(p.Stream);
                    if (m == null) break;
                    lock (gate)
                    {
                        try { Handle(p, m); }
                        catch (Exception ex) { p.Send(new JsonObject { ["op"] = "error", ["msg"] = "bad request " + m.ToJsonString() + ": " + ex.Message }); }
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                lock (gate) Drop(p);
                p.Close();
            }
        }

        void Handle(Peer p, JsonObject m)
        {
            string op = (string)m["op"];
            if (p.Kind == null)
            {
                if (op != "hello") throw new InvalidOperationException("the first message must be hello");
                string kind = (string)m["kind"];
                if (kind == "pun")
                {
                    p.Kind = kind;
                    p.Nick = (string)m["nick"] ?? "";
                    p.Version = (string)m["version"] ?? "";
                    p.Send(new JsonObject { ["op"] = "welcome", ["now"] = Now });
                }
                else if (kind == "chat")
                {
                    p.Kind = kind;
                    string user = (string)m["user"];
                    p.User = string.IsNullOrEmpty(user) ? "user" + (++anonymousUsers) : user;
                    p.Send(new JsonObject { ["op"] = "welcome", ["now"] = Now, ["user"] = p.User });
                    ChatConnected(p);
                }
                else throw new InvalidOperationException("unknown client kind " + kind);
                return;
            }
            if (op == "ping") { p.Send(new JsonObject { ["op"] = "pong", ["t"] = m["t"]?.DeepClone(), ["now"] = Now }); return; }
            if (p.Kind == "pun") HandlePun(p, op, m); else HandleChat(p, op, m);
        }

        void Drop(Peer p)
        {
            if (!peers.Remove(p)) return;
            if (p.Kind == "pun")
            {
                if (p.Room != null) Leave(p);
                p.InLobby = false;
            }
            else if (p.Kind == "chat") ChatDisconnected(p);
        }

        static void SendTo(IEnumerable<Peer> targets, JsonObject m)
        {
            byte[] frame = Frames.Encode(m);
            foreach (var t in targets) t.Send(frame);
        }

        // ------------------------------------------------------------------ peers, tables

        sealed class Peer
        {
            readonly TcpClient tcp;
            readonly object writeLock = new object();
            bool dead;
            public readonly NetworkStream Stream;
            public string Kind;
            // PUN
            public string Nick = "", Version = "";
            public bool InLobby;
            public string LastListing;
            public RoomState Room;
            public int Actor;
            public Table Props = new Table();
            // chat
            public string User;
            public readonly HashSet<string> Channels = new HashSet<string>();
            public readonly HashSet<string> Friends = new HashSet<string>();

            public Peer(TcpClient client) { tcp = client; Stream = client.GetStream(); }

            public void Send(JsonObject m) => Send(Frames.Encode(m));

            public void Send(byte[] frame)
            {
                lock (writeLock)
                {
                    if (dead) return;
                    try { Frames.Write(Stream, frame); }
                    catch (Exception) { dead = true; try { tcp.Close(); } catch (Exception) { } }
                }
            }

            public void Close()
            {
                lock (writeLock) dead = true;
                try { tcp.Close(); } catch (Exception) { }
            }
        }

        /// <summary>Properties as the relay keeps them: typed key and value nodes, in the order they were first set.</summary>
        sealed class Table
        {
            readonly List<string> order = new List<string>();
            readonly Dictionary<string, KeyValuePair<JsonNode, JsonNode>> map = new Dictionary<string, KeyValuePair<JsonNode, JsonNode>>();

            public Table() { }
            public Table(JsonNode typed) { Merge(typed); }

            /// <summary>Sets the given keys; a null value removes the key.</summary>
            public void Merge(JsonNode typed)
            {
                foreach (var kv in Typed.Entries(typed))
                {
                    string key = Typed.Text(kv.Key);
                    if (kv.Value == null) { if (map.Remove(key)) order.Remove(key); continue; }
                    if (!map.ContainsKey(key)) order.Add(key);
                    map[key] = new KeyValuePair<JsonNode, JsonNode>(kv.Key.DeepClone(), kv.Value.DeepClone());
                }
            }

            /// <summary>True when each expected key has that value here (a null value: the key is absent).</summary>
            public bool Matches(JsonNode expected)
            {
                foreach (var kv in Typed.Entries(expected))
                {
                    string key = Typed.Text(kv.Key);
                    string have = map.TryGetValue(key, out var cur) ? Typed.Text(cur.Value) : "null";
                    if (have != Typed.Text(kv.Value)) return false;
                }
                return true;
            }

            public JsonNode ToNode(Func<string, bool> stringKeyFilter = null) =>
                Typed.Table(order.Select(k => map[k]).Where(kv => stringKeyFilter == null || (Typed.StringKey(kv.Key) is string s && stringKeyFilter(s))));
        }
    }
}
