// The chat jobs: friends' status in the play-with-friends room, logging out, and room invites routed to the lobby.
// The other player is a chat client of the test's own (Peer).
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using StubEngine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Another player's chat client, serviced by the test's frame loop: it keeps what reaches it.</summary>
    sealed class Peer : IChatClientListener
    {
        /// <summary>
        /// The peer's own chat client. Join adds its Service to the engine's frame hooks, so
        /// callbacks reach this listener only while the test runs frames.
        /// </summary>
        public readonly ChatClient Client;
        /// <summary>
        /// The peer's user name. OnPrivateMessage compares each sender against it.
        /// </summary>
        readonly string name;
        /// <summary>
        /// Private messages the peer received, as "sender: message". Messages whose sender is the
        /// peer itself are left out.
        /// </summary>
        public readonly List<string> Private = new List<string>();
        /// <summary>
        /// One entry per sender of each channel batch, as "channel sender: message", for example
        /// "TEAM Racer1: hello clan". The tests look for exact strings like this.
        /// </summary>
        public readonly List<string> Channel = new List<string>();
        /// <summary>
        /// Holds the latest status per user. A later update for the same user overwrites the
        /// earlier one.
        /// </summary>
        public readonly Dictionary<string, int> Status = new Dictionary<string, int>();
        public bool Connected, Subscribed;
        public Peer(string name)
        {
            this.name = name;
            Client = new ChatClient(this);
            // Connect only starts the connection. OnConnected fires later, once Service is pumped
            // by the frame loop that Join sets up.
            Client.Connect("YOUR_PHOTON_CHAT_APP_ID", "v1.0.1", new AuthenticationValues(name));
        }
        public void DebugReturn(DebugLevel level, string message) { }
        public void OnDisconnected() { Connected = false; }
        public void OnConnected() { Connected = true; }
        public void OnChatStateChange(ChatState state) { }
        public void OnGetMessages(string channelName, string[] senders, object[] messages)
        {
            // senders and messages are parallel arrays: message i was sent by sender i.
            for (int i = 0; i < senders.Length; i++) Channel.Add(channelName + " " + senders[i] + ": " + messages[i]);
        }
        public void OnPrivateMessage(string sender, object message, string channelName) { if (sender != name) Private.Add(sender + ": " + message); }
        public void OnSubscribed(string[] channels, bool[] results) { Subscribed = true; }
        public void OnUnsubscribed(string[] channels) { }
        public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { Status[user] = status; }

        /// <summary>Another player on the chat (after the test's last log-in: a new session forgets the frame hooks).</summary>
        public static Peer Join(GameRun run, string name, string channel = null)
        {
            var peer = new Peer(name);
            // The hook must be added before the wait below. Without it Service never runs and
            // Connected stays false.
            Engine.AddFrameHook(peer.Client.Service);
            Assert.True(run.RunUntil(() => peer.Connected), name + "'s chat connects");
            // With a channel, the peer also subscribes and waits for OnSubscribed. A message
            // published to a clan channel then reaches its Channel list.
            if (channel != null)
            {
                peer.Client.Subscribe(new[] { channel });
                Assert.True(run.RunUntil(() => peer.Subscribed), name + " joins the channel " + channel);
            }
            return peer;
        }
    }

    public class ChatTests
    {
        [Fact]
        public void FriendsStatusReachesThePrivateRoom()
        {
            using var run = new GameRun();
            run.CreateAccount("Racer1");
            // The friend list is set before the private room loads, so the room builds a row for
            // Buddy1. It shows OFFLINE until Buddy1's chat connects.
            StaticInfo.friendList = new List<string> { "Buddy1" };
            run.Load("PWF");
            const string row = "Canvas/FriendPanel/ListContainer/Content/Buddy1";
            Assert.True(run.RunUntil(() => run.TextAt(row + "/StatusText") == "OFFLINE"), "the friend list shows the friend");
            var buddy = Peer.Join(run, "Buddy1");
            // Online shows as AVAILABLE with an invite button. Playing shows as BUSY and the
            // button is removed.
            buddy.Client.SetOnlineStatus(ChatUserStatus.Online);
            Assert.True(run.RunUntil(() => run.TextAt(row + "/StatusText") == "AVAILABLE"));
            Assert.NotNull(run.Find(row + "/InviteBTN"));
            buddy.Client.SetOnlineStatus(ChatUserStatus.Playing);
            Assert.True(run.RunUntil(() => run.TextAt(row + "/StatusText") == "BUSY"));
            Assert.Null(run.Find(row + "/InviteBTN"));
        }

        [Fact]
        public void QuittingSetsThePlayerOffline()
        {
            using var run = new GameRun();
            run.CreateAccount("Racer1");
            var buddy = Peer.Join(run, "Buddy1");
            // Buddy1 adds Racer1 as a friend, so Racer1's status changes reach Buddy1's
            // OnStatusUpdate.
            buddy.Client.AddFriends(new[] { "Racer1" });
            StaticInfo.friendList = new List<string> { "Buddy1" };
            run.Load("PWF");
            Assert.True(run.RunUntil(() => buddy.Status.TryGetValue("Racer1", out int s) && s == ChatUserStatus.Playing), "the friend sees the player playing");
            // The chat manager is looked up while the scene still runs, so its client state can be
            // read after Engine.Quit.
            var chat = GameObject.Find("PhotonChat").GetComponent<PhotonChatManager>();
            Engine.Quit();
            // The indexer is safe here because the wait above already put Racer1 into Status.
            Assert.True(run.RunUntil(() => buddy.Status["Racer1"] == ChatUserStatus.Offline), "the friend sees the player offline");
            Assert.False(PhotonNetwork.connected);
            Assert.Equal(ChatState.Disconnected, chat.cc.State);
        }

        [Fact]
        public void RoomInvitesReachOnlyAnAvailablePlayer()
        {
            using var run = new GameRun();
            run.CreateAccount("Racer1");
            // The wait ensures the lobby has loaded before Other1 joins the chat.
            Assert.True(run.RunUntil(() => StaticInfo.friendList != null), "the lobby loads the friends");
            var other = Peer.Join(run, "Other1");
            run.Load("PWF");
            Assert.True(run.RunUntil(() => PhotonNetwork.room != null), "the private room opens");
            // Sent while Racer1 is in the private room. After the return to the lobby, no
            // notification for it appears.
            other.Client.SendPrivateMessage("Racer1", "#RoomInvite-Racer1-Busy:Room");
            run.Frames(20);
            run.Do("click Canvas/QuitBTN");
            Assert.True(run.RunUntil(() => run.Scene("LobbyAlt")), "back in the lobby");
            run.Frames(5);
            Assert.Null(run.Find("Canvas/NotificationPanel/ROOM-REQUEST-Other1"));
            // The same invite sent in the lobby shows up. Its RoomName is the text after the
            // second dash, "Open:Room".
            other.Client.SendPrivateMessage("Racer1", "#RoomInvite-Racer1-Open:Room");
            Assert.True(run.RunUntil(() => run.TextAt("Canvas/NotificationPanel/ROOM-REQUEST-Other1/RoomName") == "Open:Room"), "the invite shows in the lobby");
        }
    }
}
