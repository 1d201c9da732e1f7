// Stand-in for the Photon Cloud's PUN servers (part of the relay stand-in): lobby, rooms, players, properties,
// master client, event forwarding and the event buffer, FindFriends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using StubPhoton.Net;

namespace StubServers
{
    public sealed partial class PhotonRelay
    {
        sealed class RoomState
        {
            public string Key, Name, Version;
            public int MaxPlayers;
            public bool Open = true, Visible = true, CleanupCacheOnLeave = true;
            public string[] LobbyKeys = new string[0];
            public Table Props = new Table();
            public readonly SortedDictionary<int, Peer> Actors = new SortedDictionary<int, Peer>();
            public int NextActor = 1;
            public int Master;
            public readonly List<Cached> Cache = new List<Cached>();
        }

        /// <summary>A buffered event: an instantiation or an RPC sent with a buffered target.</summary>
        sealed class Cached
        {
            public int From, Ts;
            /// <summary>Belongs to the room (InstantiateSceneObject): stays when its sender leaves.</summary>
            public bool RoomOwned;
            public JsonObject Ev;
        }

        static string RoomKey(string version, string name) => version + "\n" + name;

        void HandlePun(Peer p, string op, JsonObject m)
        {
            switch (op)
            {
                case "joinLobby":
                    p.InLobby = true;
                    var listing = Listing(p.Version);
                    p.LastListing = listing.ToJsonString();
                    p.Send(new JsonObject { ["op"] = "lobby", ["rooms"] = listing });
                    break;
                case "nick":
                    p.Nick = (string)m["nick"] ?? "";
                    if (p.Room != null)
                        SendTo(Others(p), new JsonObject { ["op"] = "nick", ["actor"] = p.Actor, ["nick"] = p.Nick });
                    break;
                case "create":
                    CreateRoom(p, m);
                    break;
                case "join":
                    JoinRoom(p, m);
                    break;
                case "leave":
                    if (p.Room != null) Leave(p);
                    p.Send(new JsonObject { ["op"] = "left" });
                    break;
                case "roomProps":
                    SetRoomProperties(p, m);
                    break;
                case "roomState":
                    if (p.Room == null) throw new InvalidOperationException("not in a room");
                    p.Room.Open = (bool)m["open"];
                    p.Room.Visible = (bool)m["visible"];
                    SendTo(Others(p), new JsonObject { ["op"] = "roomState", ["open"] = p.Room.Open, ["visible"] = p.Room.Visible });
                    LobbyChanged();
                    break;
                case "playerProps":
                    SetPlayerProperties(p, m);
                    break;
                case "ev":
                    Forward(p, m);
                    break;
                case "findFriends":
                    var list = new JsonArray();
                    foreach (var name in m["names"].AsArray().Select(n => (string)n))
                    {
                        var found = peers.Where(x => x.Kind == "pun" && x.Nick == name).OrderBy(x => x.Room == null ? 1 : 0).FirstOrDefault();
                        list.Add(new JsonObject { ["name"] = name, ["online"] = found != null, ["room"] = found?.Room?.Name ?? "" });
                    }
                    p.Send(new JsonObject { ["op"] = "friends", ["list"] = list });
                    break;
                default:
                    throw new InvalidOperationException("unknown operation " + op);
            }
        }

        void JoinFailed(Peer p, bool create, short code, string msg) =>
            p.Send(new JsonObject { ["op"] = "joinFailed", ["create"] = create, ["code"] = code, ["msg"] = msg });

        void CreateRoom(Peer p, JsonObject m)
        {
            if (p.Room != null) { JoinFailed(p, true, GameIdAlreadyExists, "Already in room " + p.Room.Name); return; }
            string name = (string)m["name"];
            if (string.IsNullOrEmpty(name)) name = Guid.NewGuid().ToString();
            string key = RoomKey(p.Version, name);
            if (rooms.ContainsKey(key)) { JoinFailed(p, true, GameIdAlreadyExists, "A room named '" + name + "' exists already."); return; }
            var r = new RoomState
            {
                Key = key, Name = name, Version = p.Version, MaxPlayers = (int)m["max"], Open = (bool)m["open"], Visible = (bool)m["visible"],
                CleanupCacheOnLeave = (bool)m["cleanup"], LobbyKeys = m["lobbyKeys"].AsArray().Select(k => (string)k).ToArray(),
                Props = new Table(m["props"]),
            };
            rooms[key] = r;
            Enter(p, r, m, true);
        }

        void JoinRoom(Peer p, JsonObject m)
        {
            if (p.Room != null) { JoinFailed(p, false, GameClosed, "Already in room " + p.Room.Name); return; }
            string name = (string)m["name"];
            if (!rooms.TryGetValue(RoomKey(p.Version, name ?? ""), out var r)) { JoinFailed(p, false, GameDoesNotExist, "No room named '" + name + "'."); return; }
            if (!r.Open) { JoinFailed(p, false, GameClosed, "The room is closed."); return; }
            if (r.MaxPlayers > 0 && r.Actors.Count >= r.MaxPlayers) { JoinFailed(p, false, GameFull, "The room is full."); return; }
            Enter(p, r, m, false);
        }

        void Enter(Peer p, RoomState r, JsonObject m, bool created)
        {
            p.InLobby = false;
            p.Room = r;
            p.Actor = r.NextActor++;
            p.Nick = (string)m["nick"] ?? p.Nick;
            p.Props = new Table(m["playerProps"]);
            r.Actors[p.Actor] = p;
            if (r.Master == 0 || !r.Actors.ContainsKey(r.Master)) r.Master = r.Actors.Keys.First();
            var actorList = new JsonArray();
            foreach (var a in r.Actors.Values) actorList.Add(ActorNode(a));
            p.Send(new JsonObject
            {
                ["op"] = "joined", ["created"] = created, ["me"] = p.Actor, ["master"] = r.Master, ["actors"] = actorList,
                ["room"] = new JsonObject
                {
                    ["name"] = r.Name, ["max"] = r.MaxPlayers, ["open"] = r.Open, ["visible"] = r.Visible, ["cleanup"] = r.CleanupCacheOnLeave,
                    ["lobbyKeys"] = new JsonArray(r.LobbyKeys.Select(k => (JsonNode)k).ToArray()), ["props"] = r.Props.ToNode(),
                },
            });
            foreach (var c in r.Cache)
                p.Send(new JsonObject { ["op"] = "ev", ["from"] = c.From, ["ts"] = c.Ts, ["ev"] = c.Ev.DeepClone() });
            SendTo(Others(p), new JsonObject { ["op"] = "playerJoined", ["actor"] = ActorNode(p) });
            LobbyChanged();
        }

        static JsonObject ActorNode(Peer a) => new JsonObject { ["id"] = a.Actor, ["nick"] = a.Nick, ["props"] = a.Props.ToNode() };

        void Leave(Peer p)
        {
            var r = p.Room;
            r.Actors.Remove(p.Actor);
            p.Room = null;
            if (r.CleanupCacheOnLeave) r.Cache.RemoveAll(c => c.From == p.Actor && !c.RoomOwned);
            if (r.Actors.Count == 0) rooms.Remove(r.Key);
            else
            {
                if (!r.Actors.ContainsKey(r.Master)) r.Master = r.Actors.Keys.First();
                SendTo(r.Actors.Values, new JsonObject { ["op"] = "playerLeft", ["actor"] = p.Actor, ["master"] = r.Master });
            }
            LobbyChanged();
        }

        IEnumerable<Peer> Others(Peer p) => p.Room.Actors.Values.Where(a => a != p);

        void SetRoomProperties(Peer p, JsonObject m)
        {
            var r = p.Room ?? throw new InvalidOperationException("not in a room");
            var props = m["props"];
            bool checkFirst = m["expected"] != null;
            if (checkFirst && !r.Props.Matches(m["expected"]))
            {
                p.Send(new JsonObject { ["op"] = "error", ["msg"] = "room properties not set: the expected values do not match" });
                return;
            }
            r.Props.Merge(props);
            SendTo(checkFirst ? r.Actors.Values : Others(p), new JsonObject { ["op"] = "roomProps", ["props"] = props.DeepClone() });
            if (Typed.Entries(props).Any(kv => Typed.StringKey(kv.Key) is string k && r.LobbyKeys.Contains(k))) LobbyChanged();
        }

        void SetPlayerProperties(Peer p, JsonObject m)
        {
            var r = p.Room ?? throw new InvalidOperationException("not in a room");
            int actor = (int)m["actor"];
            if (!r.Actors.TryGetValue(actor, out var target)) return;
            var props = m["props"];
            bool checkFirst = m["expected"] != null;
            if (checkFirst && !target.Props.Matches(m["expected"]))
            {
                p.Send(new JsonObject { ["op"] = "error", ["msg"] = "player properties not set: the expected values do not match" });
                return;
            }
            target.Props.Merge(props);
            SendTo(checkFirst ? r.Actors.Values : Others(p), new JsonObject { ["op"] = "playerProps", ["actor"] = actor, ["props"] = props.DeepClone() });
        }

        /// <summary>Passes an event on to its targets (others, all, the master client, or one actor); buffered events are
        /// kept for those who join later; a destroy removes the object's instantiation and its buffered RPCs.</summary>
        void Forward(Peer p, JsonObject m)
        {
            var r = p.Room;
            if (r == null) return; // events sent just before leaving
            var ev = m["ev"].AsObject();
            string kind = (string)ev["k"];
            // The relay reads the destroy event itself and drops two kinds of cached events: the
            // cached instantiation whose first id is the instantiation id, and the buffered RPCs
            // of the destroyed views. Photon's server does not look inside events; PUN removes
            // cached events by sending separate cache-removal requests.
            if (kind == "destroy")
            {
                int inst = (int)ev["inst"];
                var ids = new HashSet<int>(ev["ids"].AsArray().Select(x => (int)x));
                r.Cache.RemoveAll(c => ((string)c.Ev["k"] == "inst" && (int)c.Ev["ids"][0] == inst)
                                    || ((string)c.Ev["k"] == "rpc" && ids.Contains((int)c.Ev["view"])));
            }
            int ts = Now;
            if ((bool)m["buffer"]) r.Cache.Add(new Cached { From = p.Actor, Ts = ts, RoomOwned = (bool)m["global"], Ev = (JsonObject)ev.DeepClone() });
            IEnumerable<Peer> targets;
            switch ((string)m["to"])
            {
                case "all": targets = r.Actors.Values; break;
                case "master": targets = r.Actors.TryGetValue(r.Master, out var master) ? new[] { master } : new Peer[0]; break;
                case "actor": targets = r.Actors.TryGetValue((int)m["actor"], out var one) ? new[] { one } : new Peer[0]; break;
                default: targets = Others(p); break;
            }
            SendTo(targets.ToList(), new JsonObject { ["op"] = "ev", ["from"] = p.Actor, ["ts"] = ts, ["ev"] = ev.DeepClone() });
        }

        /// <summary>The lobby's room list for one game version: visible rooms with players, and only the properties each
        /// room lists for the lobby.</summary>
        JsonArray Listing(string version)
        {
            var list = new JsonArray();
            foreach (var r in rooms.Values.Where(r => r.Version == version && r.Visible && r.Actors.Count > 0).OrderBy(r => r.Name, StringComparer.Ordinal))
                list.Add(new JsonObject
                {
                    ["name"] = r.Name, ["count"] = r.Actors.Count, ["max"] = r.MaxPlayers, ["open"] = r.Open,
                    ["props"] = r.Props.ToNode(k => r.LobbyKeys.Contains(k)),
                });
            return list;
        }

        /// <summary>Sends the room list to each lobby member whose list changed.</summary>
        void LobbyChanged()
        {
            foreach (var p in peers.Where(x => x.Kind == "pun" && x.InLobby))
            {
                var listing = Listing(p.Version);
                string text = listing.ToJsonString();
                if (text == p.LastListing) continue;
                p.LastListing = text;
                // Each roomList message carries the whole list for the version. Photon's lobby
                // sends the full list once and after that only the rooms that changed.
                p.Send(new JsonObject { ["op"] = "roomList", ["rooms"] = listing });
            }
        }
    }
}
