// Stand-in for the Photon Chat server (part of the relay stand-in): users by user id, channels with their
// subscribers, channel and private messages, friend lists and online status.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace StubServers
{
    public sealed partial class PhotonRelay
    {
        // Photon Chat's user status values.
        const int StatusOffline = 0, StatusInvisible = 1, StatusOnline = 2;

        sealed class ChatUser
        {
            public readonly List<Peer> Connections = new List<Peer>();
            public int Status = StatusOnline;
            public bool HasMessage;
            public JsonNode Message;
            /// <summary>What friends see: Invisible looks like Offline.</summary>
            public int Shown => Status == StatusInvisible ? StatusOffline : Status;
        }

        readonly Dictionary<string, ChatUser> chatUsers = new Dictionary<string, ChatUser>();
        readonly Dictionary<string, HashSet<Peer>> channels = new Dictionary<string, HashSet<Peer>>();

        void ChatConnected(Peer p)
        {
            if (!chatUsers.TryGetValue(p.User, out var u))
            {
                chatUsers[p.User] = u = new ChatUser();
                u.Connections.Add(p);
                TellFriendsOf(p.User, u, false);
            }
            else u.Connections.Add(p);
        }

        void ChatDisconnected(Peer p)
        {
            foreach (var ch in p.Channels)
                if (channels.TryGetValue(ch, out var subs)) { subs.Remove(p); if (subs.Count == 0) channels.Remove(ch); }
            p.Channels.Clear();
            if (p.User == null || !chatUsers.TryGetValue(p.User, out var u)) return;
            u.Connections.Remove(p);
            if (u.Connections.Count > 0) return;
            chatUsers.Remove(p.User);
            int shownBefore = u.Shown;
            u.Status = StatusOffline;
            u.HasMessage = false;
            u.Message = null;
            if (shownBefore != StatusOffline) TellFriendsOf(p.User, u, false);
        }

        /// <summary>Sends the user's shown status to every chat client that has the user as a friend.</summary>
        void TellFriendsOf(string user, ChatUser u, bool withMessage)
        {
            var update = StatusUpdate(user, u, withMessage);
            SendTo(peers.Where(x => x.Kind == "chat" && x.Friends.Contains(user)).ToList(), update);
        }

        static JsonObject StatusUpdate(string user, ChatUser u, bool withMessage) => new JsonObject
        {
            ["op"] = "statusUpdate", ["user"] = user, ["status"] = u.Shown, ["gotMessage"] = withMessage,
            ["msg"] = withMessage ? u.Message?.DeepClone() : null,
        };

        static JsonArray OneItem(JsonNode item)
        {
            var a = new JsonArray();
            a.Add(item?.DeepClone());
            return a;
        }

        static string[] Names(JsonNode a) => a.AsArray().Select(x => (string)x).ToArray();

        static JsonArray NameArray(IEnumerable<string> names)
        {
            var a = new JsonArray();
            foreach (var n in names) a.Add(n);
            return a;
        }

        void HandleChat(Peer p, string op, JsonObject m)
        {
            switch (op)
            {
                // Subscribing always reports success for every channel and sends no earlier
                // channel messages. Photon Chat can return a channel's recent messages on
                // subscribe when the client asks for them.
                case "subscribe":
                {
                    var names = Names(m["channels"]);
                    foreach (var ch in names)
                    {
                        if (!channels.TryGetValue(ch, out var subs)) channels[ch] = subs = new HashSet<Peer>();
                        subs.Add(p);
                        p.Channels.Add(ch);
                    }
                    p.Send(new JsonObject { ["op"] = "subscribed", ["channels"] = NameArray(names), ["results"] = new JsonArray(names.Select(_ => (JsonNode)true).ToArray()) });
                    break;
                }
                case "unsubscribe":
                {
                    var names = Names(m["channels"]);
                    foreach (var ch in names)
                    {
                        p.Channels.Remove(ch);
                        if (channels.TryGetValue(ch, out var subs)) { subs.Remove(p); if (subs.Count == 0) channels.Remove(ch); }
                    }
                    p.Send(new JsonObject { ["op"] = "unsubscribed", ["channels"] = NameArray(names) });
                    break;
                }
                case "publish":
                {
                    string ch = (string)m["channel"];
                    if (!p.Channels.Contains(ch) || !channels.TryGetValue(ch, out var subs))
                    {
                        p.Send(new JsonObject { ["op"] = "error", ["msg"] = "PublishMessage: not subscribed to channel '" + ch + "'" });
                        break;
                    }
                    SendTo(subs.ToList(), new JsonObject
                    {
                        ["op"] = "messages", ["channel"] = ch, ["senders"] = NameArray(new[] { p.User }), ["messages"] = OneItem(m["msg"]),
                    });
                    break;
                }
                case "private":
                {
                    string target = (string)m["target"];
                    var to = new HashSet<Peer>();
                    if (chatUsers.TryGetValue(target, out var t)) to.UnionWith(t.Connections);
                    if (chatUsers.TryGetValue(p.User, out var me)) to.UnionWith(me.Connections);
                    to.Add(p);
                    SendTo(to.ToList(), new JsonObject { ["op"] = "private", ["sender"] = p.User, ["target"] = target, ["msg"] = m["msg"]?.DeepClone() });
                    break;
                }
                case "status":
                {
                    var u = chatUsers[p.User];
                    int shownBefore = u.Shown;
                    u.Status = (int)m["status"];
                    bool withMessage = (bool)m["hasMsg"];
                    if (withMessage) { u.HasMessage = true; u.Message = m["msg"]?.DeepClone(); }
                    if (!(shownBefore == StatusOffline && u.Shown == StatusOffline)) TellFriendsOf(p.User, u, withMessage);
                    break;
                }
                case "addFriends":
                {
                    foreach (var f in Names(m["users"]))
                    {
                        p.Friends.Add(f);
                        if (chatUsers.TryGetValue(f, out var u) && u.Shown != StatusOffline) p.Send(StatusUpdate(f, u, u.HasMessage));
                    }
                    break;
                }
                case "removeFriends":
                    foreach (var f in Names(m["users"])) p.Friends.Remove(f);
                    break;
                default:
                    throw new InvalidOperationException("unknown operation " + op);
            }
        }
    }
}
