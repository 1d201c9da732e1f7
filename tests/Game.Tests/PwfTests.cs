// Play with friends (scene PWF): the private lobby (made, and found again after a race), inviting a friend, the host's
// choice of map, the lobby's chat and the start of the private match. Where a friend must share the room, the friend is
// a second host process (Rival) that plays from its own lobby.
using System;
using System.IO;
using System.Linq;
using Host;
using Host.Scenes;
using StubEngine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Game.Tests
{
    /// <summary>
    /// Private lobby tests. Where two players are needed, a second host process plays the friend,
    /// and its state is read through the Rival calls.
    /// </summary>
    public class PwfTests
    {
        /// <summary>
        /// Path prefixes for the friend list rows, named by username, and for the chat rows.
        /// </summary>
        const string Friends = "Canvas/FriendPanel/ListContainer/Content/";
        const string Chat = "Canvas/ChatPanel/ScrollView/Content";

        /// <summary>Runs frames at the pace of the clock (the friend plays in real time) until the condition holds.</summary>
        static bool Live(Func<bool> condition, float seconds = 20f) => MatchTests.Frames(condition, seconds, true);
        /// <summary>
        /// The condition never holds, so this simply runs live frames for the full time; Live's
        /// result is ignored.
        /// </summary>
        static void LiveFor(float seconds) => Live(() => false, seconds);
        /// <summary>
        /// A fresh callback that runs 0.1 s of live frames, handed to every Rival call that waits
        /// on the friend.
        /// </summary>
        static Action Step => () => LiveFor(0.1f);

        /// <summary>
        /// Only active "(Clone)" children are chat rows, so the inactive template is skipped. Rows
        /// come back in child order.
        /// </summary>
        static string[] ChatRows(GameRun run) => run.Find(Chat).transform.Cast<Transform>()
            .Where(t => t.gameObject.activeSelf && t.name.EndsWith("(Clone)")).Select(t => t.GetComponent<Text>().text).ToArray();
        static T At<T>(string path) where T : Component => Engine.FindPath(path, true).GetComponent<T>();

        /// <summary>Racer1 (this test's player) and its friend Racer2 (the rival, waiting in its lobby); Racer1 opens its
        /// private lobby, where the friend is listed as available.</summary>
        static Rival Friends2(GameRun run)
        {
            // The rival is created before the try so the catch can dispose of it. On success, the
            // caller owns it and must dispose of it.
            var rival = new Rival(run, "Racer2");
            try
            {
                run.CreateAccount("Racer1");
                rival.CreateAccount(Step);
                // The friendship row is written straight to the database as already accepted,
                // before Racer1 logs in.
                run.Post("insert into playerFriend (_sender,_receiver,_status) values('Racer1','Racer2','YES');");
                run.LogIn();
                run.Do("click Canvas/MainMenuPanel/MultiPlayerBTN");
                // The private lobby button only becomes interactable once the friends have loaded.
                Assert.True(run.RunUntil(() => At<Button>("Canvas/MultiPlayerMenu/PWFBTN").interactable), "the friends are loaded");
                run.Do("click Canvas/MultiPlayerMenu/PWFBTN");
                // Live rather than RunUntil, because the friend's AVAILABLE status depends on the
                // other process running in real time.
                Assert.True(Live(() => PhotonNetwork.room != null && run.TextAt(Friends + "Racer2/StatusText") == "AVAILABLE"), "the private lobby lists the friend as available");
                return rival;
            }
            catch
            {
                // A failed setup disposes of the second process before the exception goes on.
                rival.Dispose();
                throw;
            }
        }

        /// <summary>As Friends2, then the friend is invited and joins.</summary>
        static Rival Together(GameRun run)
        {
            // Ownership of the rival passes from Friends2 to this method, and to the caller on
            // success. The catch disposes of it if the invite fails.
            var rival = Friends2(run);
            try
            {
                run.Do("click " + Friends + "Racer2/InviteBTN");
                // The invite appears on the friend's side as a ROOM-REQUEST-Racer1 entry, which
                // the friend then accepts.
                Assert.True(rival.Sees("Canvas/NotificationPanel", "ROOM-REQUEST-Racer1", Step, 10), "the friend gets the invite");
                rival.Send("click Canvas/NotificationPanel/ROOM-REQUEST-Racer1/AcceptBTN");
                Assert.True(Live(() => PhotonNetwork.room.PlayerCount == 2 && run.TextAt("Canvas/Ground/Player2/Username") == "Racer2"), "the friend joins");
                return rival;
            }
            catch
            {
                rival.Dispose();
                throw;
            }
        }

        // ---------- J16 the private lobby ----------

        static GameManager Manager => GameObject.Find("Manager")?.GetComponent<GameManager>();

        /// <summary>Jumps where the course asks for it: over the spike and up the step.</summary>
        static void Drive()
        {
            // Both the manager and its player may be missing while the map loads, so the lookups
            // are null-safe and the method returns early.
            var me = Manager?.player?.GetComponent<PlayerController>();
            if (me == null || !me.animState.Equals(PlayerController.AnimationState.isRunning)) return;
            float x = me.transform.position.x;
            // The same jump windows as the offline Drive, clicked through the host's commands.
            if ((x > Race.SpikeX - 5f && x < Race.SpikeX - 3.5f) || me.isTouchingWall || (x > Race.StepX - 4f && x < Race.StepX - 2.5f))
                Commands.Run("click Canvas/JumpBTN", TextWriter.Null);
        }

        /// <summary>
        /// The private room's shape, the host's controls, and a race and replay that lead back to
        /// the same room with its results cleared.
        /// </summary>
        [Fact]
        public void APrivateLobbyIsMadeForThePlayerAndFoundAgainAfterTheRace()
        {
            using var run = new GameRun();
            run.CreateAccount("Racer1");
            // Buddy1 exists only as a database row and a friendship and never logs in, so the list
            // shows it as OFFLINE.
            run.Post("insert into playerInfo (_username,_gold,_gem,_deviceID) values('Buddy1',0,0,'dev-Buddy1');" +
                "insert into playerFriend (_sender,_receiver,_status) values('Buddy1','Racer1','YES');");
            run.LogIn();
            run.Do("click Canvas/MainMenuPanel/MultiPlayerBTN");
            Assert.True(run.RunUntil(() => At<Button>("Canvas/MultiPlayerMenu/PWFBTN").interactable), "the friends are loaded");
            run.Do("click Canvas/MultiPlayerMenu/PWFBTN");
            Assert.True(run.RunUntil(() => PhotonNetwork.room != null && run.Find("Canvas/Ground") != null), "the private lobby opens");
            var room = PhotonNetwork.room;
            string name = room.Name;
            Assert.StartsWith("Private:Racer1", name);
            // The room is hidden from matchmaking, holds four players, and is marked as a waiting
            // private room.
            Assert.False(room.IsVisible, "nobody finds it by matchmaking");
            Assert.Equal(4, room.MaxPlayers);
            Assert.Equal(("Waiting", "Private"), ((string)room.CustomProperties["Status"], (string)room.CustomProperties["Type"]));
            Assert.False(run.Find("Canvas/LoadingPanel") != null);
            Assert.Equal("Racer1", run.TextAt("Canvas/Ground/Player1/Username"));
            // All four host controls are present for the room's creator.
            foreach (var b in new[] { "PlayBTN", "NextMapBTN", "PrevMapBTN", "ChatOrFriendBTN" }) Assert.True(run.Find("Canvas/" + b) != null, "the host has " + b);
            Assert.True(run.RunUntil(() => run.TextAt(Friends + "Buddy1/StatusText") == "OFFLINE"), "the friend is listed");
            Assert.Equal("Waiting", PhotonNetwork.player.CustomProperties["Status"]);

            run.Do("click Canvas/PlayBTN");
            Assert.True(run.RunUntil(() => Manager != null && Manager.isGameStarted, 30), "the race starts");
            Assert.True(run.RunUntil(() => { Drive(); return run.Find("Canvas/ReplayBTN") != null; }, 30), "the player reaches the flag");
            // The room records a Player-Racer1 entry during the race.
            Assert.True(PhotonNetwork.room.CustomProperties.ContainsKey("Player-Racer1"));
            run.Do("click Canvas/ReplayBTN");
            // Replay leads back to the private lobby scene, in the same room name.
            Assert.True(run.RunUntil(() => run.Scene("PWF") && run.Find("Canvas/Ground") != null), "back in the private lobby");
            Assert.Equal(name, PhotonNetwork.room.Name);
            var props = PhotonNetwork.room.CustomProperties;
            // The player's entry disappears or is set to null. Status returns to Waiting, the
            // finish count to 0, and the first rank to the empty string.
            Assert.True(run.RunUntil(() => !props.ContainsKey("Player-Racer1") || props["Player-Racer1"] == null), "the race's times are cleared");
            Assert.Equal(("Waiting", 0, ""), ((string)props["Status"], (int)props["Finished"], (string)props["Rank1"]));
            Assert.Equal("Racer1", run.TextAt("Canvas/Ground/Player1/Username"));
            Assert.True(run.Find("Canvas/PlayBTN") != null, "the host may start again");
            // The flag for returning to the private lobby is cleared again once the player is
            // back.
            Assert.False(StaticInfo.isBackToPWFLobby);

            run.Do("click Canvas/QuitBTN");
            Assert.True(run.RunUntil(() => run.Scene("LobbyAlt")), "quit to the lobby");
            // Quitting leaves the room as well as the scene.
            Assert.Null(PhotonNetwork.room);
        }

        // ---------- J17 inviting a friend ----------

        [Fact]
        public void AnInvitedFriendJoinsThePrivateLobby()
        {
            using var run = new GameRun();
            using var rival = Friends2(run);
            // After a click the invite button shows a countdown starting at "5" and refuses
            // further clicks until it is back to INVITE.
            const string invite = Friends + "Racer2/InviteBTN";
            run.Do("click " + invite);
            float sent = Time.time;
            Assert.Equal("5", run.TextAt(invite + "/Text"));
            Assert.Contains("is not interactable", run.Do("click " + invite));
            // The invite the friend receives names this room.
            Assert.True(rival.Sees("Canvas/NotificationPanel", "RoomName \"" + PhotonNetwork.room.Name + "\"", Step, 10), "the friend is invited to this room");
            rival.Send("click Canvas/NotificationPanel/ROOM-REQUEST-Racer1/AcceptBTN");
            Assert.True(Live(() => PhotonNetwork.room.PlayerCount == 2 && run.TextAt("Canvas/Ground/Player2/Username") == "Racer2"), "the friend joins");
            string seen = rival.Show("Canvas/Ground", Step);
            Assert.Contains("Username \"Racer1\"", seen);
            Assert.Contains("Username \"Racer2\"", seen);
            // The friend's screen has no PlayBTN, because only the host starts the match.
            Assert.DoesNotContain("PlayBTN", rival.Show("Canvas/PlayBTN", Step));
            Assert.True(Live(() => At<Text>(invite + "/Text").text == "INVITE" && At<Button>(invite).interactable), "the invite button comes back");
            // The button comes back 5.5 to 8 s after the invite was sent.
            Assert.InRange(Time.time - sent, 5.5f, 8f);
        }

        // ---------- J18 / J19 the map and the chat ----------

        [Fact]
        public void TheHostsMapAndTheLobbyChatReachTheFriend()
        {
            using var run = new GameRun();
            using var rival = Together(run);
            // Going back from Map1 leaves Map1 selected.
            run.Do("click Canvas/PrevMapBTN");
            Assert.Equal("Map1", run.TextAt("Canvas/MapName"));
            run.Do("click Canvas/NextMapBTN");
            Assert.Equal("Map2", run.TextAt("Canvas/MapName"));
            // The host's map choice shows up on the friend's screen.
            Assert.True(rival.Sees("Canvas/MapName", "\"Map2\"", Step), "the friend sees the chosen map");
            for (int i = 0; i < 3; i++) { run.Do("click Canvas/NextMapBTN"); LiveFor(0.5f); } // each choice comes back through the server
            Assert.Equal("Map4", run.TextAt("Canvas/MapName"));
            // The map background sprite follows the chosen map's name.
            Assert.Equal("Map4", At<Image>("Canvas/MapBG").sprite.name);

            run.Do("click Canvas/ChatOrFriendBTN");
            Assert.True(run.Find("Canvas/ChatPanel") != null && run.Find("Canvas/FriendPanel") == null, "the host opens the chat");
            run.Do("click Canvas/ChatPanel/ChatInput");
            // Typing a message adds one row, "name : text", and the friend sees the same row.
            run.Do("type keyboard hello friend");
            Assert.Equal(new[] { "Racer1 : hello friend" }, ChatRows(run));
            Assert.True(rival.Sees(Chat, "\"Racer1 : hello friend\"", Step), "the friend reads it");
            run.Do("click Canvas/ChatPanel/ChatInput");
            // Sending an empty message adds no row on either side.
            run.Do("type keyboard");
            Assert.Single(ChatRows(run));

            // Switching back to the friends panel, so the friend's reply arrives while the chat is
            // hidden.
            run.Do("click Canvas/ChatOrFriendBTN");
            rival.Send("click Canvas/ChatPanel/ChatInput", "type keyboard hi host");
            // The NewMessage marker appears on the toggle, and opening the chat removes it.
            Assert.True(Live(() => run.Find("Canvas/ChatOrFriendBTN/NewMessage") != null), "a new message is flagged while the friends are shown");
            run.Do("click Canvas/ChatOrFriendBTN");
            Assert.Null(run.Find("Canvas/ChatOrFriendBTN/NewMessage"));
            Assert.Equal(new[] { "Racer1 : hello friend", "Racer2 : hi host" }, ChatRows(run));
            // The empty message never reached the friend as a "Racer1 : " row.
            Assert.DoesNotContain("ChatPrefab(Clone) \"Racer1 : \"", rival.Show(Chat, Step));
        }

        // ---------- J20 starting the private match ----------

        [Fact]
        public void StartingThePrivateMatchWaitsForAFriendStillRacingThenTakesBothToTheMap()
        {
            using var run = new GameRun();
            using var rival = Together(run);
            // Exactly one other player is in the room: the friend.
            var friend = PhotonNetwork.otherPlayers.Single();
            Assert.True(Live(() => "Waiting".Equals(friend.CustomProperties["Status"]), 5), "the friend joins as waiting");
            // The friend is still in the last race (as when the host comes back first): its status says so.
            friend.SetCustomProperties(new Hashtable { { "Status", "Playing" } });
            run.Do("click Canvas/PlayBTN");
            // Play is refused: a not-ready notice names the friend, and the scene stays PWF.
            Assert.Equal("Racer2", run.TextAt("Canvas/NotificationPanel/FriendNotReadyPrefab/Name"));
            LiveFor(1f);
            Assert.True(run.Scene("PWF"), "no race starts");
            run.Do("click Canvas/NotificationPanel/FriendNotReadyPrefab/CloseBTN");

            // Once the friend is Waiting again and a map is chosen, Play takes both players to
            // that map.
            friend.SetCustomProperties(new Hashtable { { "Status", "Waiting" } });
            run.Do("click Canvas/NextMapBTN");
            Assert.True(rival.Sees("Canvas/MapName", "\"Map2\"", Step), "the friend has the map");
            run.Do("click Canvas/PlayBTN");
            Assert.True(Live(() => run.Scene("Map2")), "the host loads the map");
            // The friend's process reports that it has loaded Map2 as well.
            Assert.True(rival.Sees("-", "scene Map2", Step, 15), "the friend loads it too");
        }
    }
}
