// Stand-in for the Photon Chat client (ExitGames.Client.Photon.Chat): connects to the relay stand-in
// (stubs/Servers/Relay) at the setting PHOTON_RELAY ("host:port", default 127.0.0.1:5055) as the user id of the
// AuthenticationValues; channels, private messages, friends and online status. Events reach the listener only inside
// Service(), on the thread that calls it. Like a real client that stops being serviced, a client whose Service() has
// not been called for 10 seconds loses its connection (the relay then reports the user offline).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using StubPhoton.Net;

namespace ExitGames.Client.Photon.Chat
{
    /// <summary>
    /// Photon Chat's ChatState has more values (name server, authentication and disconnecting
    /// steps); this stub only ever enters these four.
    /// </summary>
    public enum ChatState { Uninitialized, ConnectingToFrontEnd, ConnectedToFrontEnd, Disconnected }

    /// <summary>
    /// Photon Chat also defines Away (3), DND (4) and LFG (5), which this stub leaves out;
    /// SetOnlineStatus still passes any int on to the relay.
    /// </summary>
    public static class ChatUserStatus
    {
        public const int Offline = 0;
        /// <summary>Online, but friends see Offline.</summary>
        public const int Invisible = 1;
        public const int Online = 2;
        public const int Playing = 6;
    }

    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
    }

    /// <summary>
    /// Photon's AuthenticationValues also carries an auth type and auth parameters; this stub keeps
    /// only the user id.
    /// </summary>
    public class AuthenticationValues
    {
        public string UserId { get; set; }
        public AuthenticationValues(string userId) { UserId = userId; }
    }

    public class ChatClient
    {
        const double ServiceTimeoutSeconds = 10;

        // Connected clients, watched for Service() calls; held here so that a client the game dropped without
        // disconnecting still times out.
        static readonly List<ChatClient> watched = new List<ChatClient>();
        static readonly Timer watchdog = new Timer(_ => Watch(), null, 1000, 1000);

        readonly IChatClientListener listener;
        readonly Queue<Action> localEvents = new Queue<Action>();
        Link link;
        volatile Link watchedLink;
        long lastServiceTicks = Environment.TickCount64;

        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            // The protocol argument is ignored here, whereas in Photon Chat it chooses the
            // transport the client connects with.
            this.listener = listener;
        }

        public ChatState State { get; private set; } = ChatState.Uninitialized;
        internal string UserId { get; private set; }

        /// <summary>Starts connecting: OnChatStateChange(ConnectingToFrontEnd), then OnChatStateChange(ConnectedToFrontEnd)
        /// and OnConnected, or on failure OnChatStateChange(Disconnected) and OnDisconnected.</summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (link != null) { Post(() => listener.DebugReturn(DebugLevel.WARNING, "Connect: already connected or connecting.")); return false; }
            UserId = authValues?.UserId;
            link = new Link(new JsonObject { ["op"] = "hello", ["kind"] = "chat", ["user"] = UserId, ["appId"] = appId, ["appVersion"] = appVersion });
            Interlocked.Exchange(ref lastServiceTicks, Environment.TickCount64);
            watchedLink = link;
            lock (watched) if (!watched.Contains(this)) watched.Add(this);
            ChangeState(ChatState.ConnectingToFrontEnd);
            return true;
        }

        static void Watch()
        {
            lock (watched)
            {
                foreach (var c in watched.ToList())
                {
                    var l = c.watchedLink;
                    if (l == null) { watched.Remove(c); continue; }
                    if (Environment.TickCount64 - Interlocked.Read(ref c.lastServiceTicks) <= ServiceTimeoutSeconds * 1000) continue;
                    l.Fail("no Service() call for " + ServiceTimeoutSeconds + " seconds; the connection timed out");
                    watched.Remove(c);
                }
            }
        }

        void StopWatching()
        {
            watchedLink = null;
            lock (watched) watched.Remove(this);
        }

        /// <summary>Delivers what arrived since the last call to the listener.</summary>
        public void Service()
        {
            Interlocked.Exchange(ref lastServiceTicks, Environment.TickCount64);
            int pending = localEvents.Count;
            for (int i = 0; i < pending && localEvents.Count > 0; i++) localEvents.Dequeue()();
            while (link != null && link.TryReceive(out var m)) Handle(m);
        }

        public void Disconnect()
        {
            if (link == null) return;
            link.Close();
            Dropped();
        }

        void Dropped()
        {
            link = null;
            StopWatching();
            ChangeState(ChatState.Disconnected);
            Post(() => listener.OnDisconnected());
        }

        void ChangeState(ChatState s)
        {
            State = s;
            Post(() => listener.OnChatStateChange(s));
        }

        void Post(Action a) => localEvents.Enqueue(a);

        void Handle(JsonObject m)
        {
            switch ((string)m["op"])
            {
                case "welcome":
                    UserId = (string)m["user"];
                    State = ChatState.ConnectedToFrontEnd;
                    listener.OnChatStateChange(State);
                    listener.OnConnected();
                    break;
                case "_failed":
                case "_closed":
                    listener.DebugReturn(DebugLevel.ERROR, "Photon Chat: " + (string)m["error"]);
                    link = null;
                    StopWatching();
                    State = ChatState.Disconnected;
                    listener.OnChatStateChange(State);
                    listener.OnDisconnected();
                    break;
                case "subscribed":
                    listener.OnSubscribed(Strings(m["channels"]), m["results"].AsArray().Select(r => (bool)r).ToArray());
                    break;
                case "unsubscribed":
                    listener.OnUnsubscribed(Strings(m["channels"]));
                    break;
                case "messages":
                    listener.OnGetMessages((string)m["channel"], Strings(m["senders"]), m["messages"].AsArray().Select(Typed.Decode).ToArray());
                    break;
                case "private":
                    string sender = (string)m["sender"], target = (string)m["target"];
                    listener.OnPrivateMessage(sender, Typed.Decode(m["msg"]), UserId + ":" + (sender == UserId ? target : sender));
                    break;
                case "statusUpdate":
                    listener.OnStatusUpdate((string)m["user"], (int)m["status"], (bool)m["gotMessage"], Typed.Decode(m["msg"]));
                    break;
                case "error":
                    listener.DebugReturn(DebugLevel.ERROR, "Photon Chat: " + (string)m["msg"]);
                    break;
            }
        }

        static string[] Strings(JsonNode a) => a.AsArray().Select(x => (string)x).ToArray();

        static JsonArray Names(string[] items)
        {
            var a = new JsonArray();
            foreach (var s in items) a.Add(s);
            return a;
        }

        bool Send(string what, JsonObject m)
        {
            if (State != ChatState.ConnectedToFrontEnd || link == null)
            {
                string text = what + " called while not connected (state " + State + ").";
                Post(() => listener.DebugReturn(DebugLevel.ERROR, text));
                return false;
            }
            link.Send(m);
            return true;
        }

        bool CheckList(string what, string[] items)
        {
            if (items != null && items.Length > 0 && items.All(s => !string.IsNullOrEmpty(s))) return true;
            Post(() => listener.DebugReturn(DebugLevel.ERROR, what + ": the list is empty or has an empty name."));
            return false;
        }

        /// <summary>OnSubscribed(channels, results).</summary>
        public bool Subscribe(string[] channels) =>
            CheckList("Subscribe", channels) && Send("Subscribe", new JsonObject { ["op"] = "subscribe", ["channels"] = Names(channels) });

        /// <summary>OnUnsubscribed(channels).</summary>
        public bool Unsubscribe(string[] channels) =>
            CheckList("Unsubscribe", channels) && Send("Unsubscribe", new JsonObject { ["op"] = "unsubscribe", ["channels"] = Names(channels) });

        /// <summary>Every subscriber of the channel, this client included, gets OnGetMessages(channel, senders, messages).</summary>
        public bool PublishMessage(string channelName, object message, bool forwardAsWebhook = false)
        {
            // forwardAsWebhook is ignored in this stub, whereas Photon Chat asks the server to
            // forward the message to the app's webhook when it is true.
            if (string.IsNullOrEmpty(channelName) || message == null) { Post(() => listener.DebugReturn(DebugLevel.ERROR, "PublishMessage: channel and message are required.")); return false; }
            return Encoded("PublishMessage", message, msg => new JsonObject { ["op"] = "publish", ["channel"] = channelName, ["msg"] = msg });
        }

        /// <summary>The target user gets OnPrivateMessage(sender, message, channelName), and so does this client.</summary>
        public bool SendPrivateMessage(string target, object message, bool encrypt = false)
        {
            // encrypt is ignored in this stub, so the message always goes as plain JSON, whereas
            // Photon Chat encrypts a private message when it is true.
            if (string.IsNullOrEmpty(target) || message == null) { Post(() => listener.DebugReturn(DebugLevel.ERROR, "SendPrivateMessage: target and message are required.")); return false; }
            return Encoded("SendPrivateMessage", message, msg => new JsonObject { ["op"] = "private", ["target"] = target, ["msg"] = msg });
        }

        /// <summary>Those who have this user as a friend get OnStatusUpdate (Invisible looks like Offline to them).</summary>
        public bool SetOnlineStatus(int status) =>
            Send("SetOnlineStatus", new JsonObject { ["op"] = "status", ["status"] = status, ["hasMsg"] = false });

        /// <summary>Status updates of these users come from now on; those online answer with OnStatusUpdate at once.</summary>
        public bool AddFriends(string[] friends) =>
            CheckList("AddFriends", friends) && Send("AddFriends", new JsonObject { ["op"] = "addFriends", ["users"] = Names(friends) });

        public bool RemoveFriends(string[] friends) =>
            CheckList("RemoveFriends", friends) && Send("RemoveFriends", new JsonObject { ["op"] = "removeFriends", ["users"] = Names(friends) });

        bool Encoded(string what, object message, Func<JsonNode, JsonObject> make)
        {
            JsonNode msg;
            try { msg = Typed.Encode(message); }
            catch (ArgumentException ex) { Post(() => listener.DebugReturn(DebugLevel.ERROR, what + ": " + ex.Message)); return false; }
            return Send(what, make(msg));
        }
    }
}
