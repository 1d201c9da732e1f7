// The online match: quick-play matchmaking, the map vote, the countdown, the race (running, jumping, items, kills,
// finishing, ranks and rewards), leaving with the rewards saved, and the AFK kick. The player under test runs in the
// test; where the match needs a second player, that one is a second host process (Rival) driven through its standard
// input, against the test's servers (one PUN client a process: PhotonNetwork is static).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Host;
using Host.Scenes;
using Newtonsoft.Json.Linq;
using StubEngine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The other player: the built host started at Login as a child process with a device of its own and the
    /// test's servers; it makes its account, then takes the host's commands. Killed when disposed.</summary>
    public sealed class Rival : IDisposable
    {
        /// <summary>
        /// The child host process. Send writes to its standard input, and its standard output and
        /// error both feed the output list below.
        /// </summary>
        readonly Process process;
        /// <summary>
        /// Every line the rival printed on either stream, in arrival order. The data callbacks run
        /// on other threads, so every read and write of this list takes its lock. Mark, Said and
        /// Show index into it so that a caller looks only at lines printed after a given point.
        /// </summary>
        readonly List<string> output = new List<string>();
        /// <summary>
        /// A prefs file of the rival's own under the temp folder, made unique by a fresh GUID so
        /// two rivals or two runs never share saved state. Dispose deletes every file whose name
        /// starts with this one.
        /// </summary>
        readonly string prefs = Path.Combine(Path.GetTempPath(), "rival-" + Guid.NewGuid().ToString("N") + ".json");
        /// <summary>
        /// The account name the rival creates in CreateAccount; it also heads the output dump in
        /// Dispose.
        /// </summary>
        public readonly string Name;

        public Rival(GameRun run, string name, string device = "device-2")
        {
            Name = name;
            // Host.dll is looked for next to the test assembly and started through dotnet with
            // Login as its argument. The temp folder is its working directory, so any files it
            // writes by relative path land there.
            string dir = Path.GetDirectoryName(typeof(Rival).Assembly.Location);
            var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(dir, "Host.dll") + "\" Login")
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                UseShellExecute = false, WorkingDirectory = Path.GetTempPath(),
            };
            // The environment gives the child its own device id, so it logs in as a different
            // device. It also gets its own prefs file, and its web calls and Photon connection go
            // to the test's web server and relay on localhost.
            info.Environment["GAME_DEVICE_ID"] = device;
            info.Environment["GAME_PREFS"] = prefs;
            info.Environment["HTTP_PROXY"] = "http://127.0.0.1:" + run.Web.Port;
            info.Environment["PHOTON_RELAY"] = "127.0.0.1:" + run.Relay.Port;
            // The data handlers are attached before BeginOutputReadLine and BeginErrorReadLine
            // start the reading, so no early line is missed.
            process = Process.Start(info);
            // A null Data marks the end of the stream and is not stored; error lines go into the
            // same list so Said and Show see them too.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>Makes the rival's account on its login screen and waits for its lobby.</summary>
        public void CreateAccount(Action step)
        {
            // Waits up to 30 s for the create button, then types the name and clicks create in one
            // batch, then waits up to 20 s for the rival's scene to read LobbyAlt. The step action
            // keeps the test's own frames running during each wait.
            Assert.True(Sees(GameRun.Panel, "CreateBTN", step, 30), "the rival's login asks for a name");
            // Both commands go in one Send, so they reach the child together and in this order.
            Send("type " + GameRun.Panel + "/Username " + Name, "click " + GameRun.Panel + "/CreateBTN");
            Assert.True(Sees("-", "scene LobbyAlt", step, 20), "the rival reaches the lobby");
        }

        /// <summary>
        /// The lock is needed because the Hop timer sends from a thread-pool thread. It keeps the
        /// commands of one call next to each other in the child's input, and Flush makes the child
        /// see them at once.
        /// </summary>
        public void Send(params string[] commands)
        {
            lock (process)
            {
                foreach (var c in commands) process.StandardInput.WriteLine(c);
                process.StandardInput.Flush();
            }
        }

        /// <summary>
        /// The repeating timer behind Hop; it is null while the rival is not hopping.
        /// </summary>
        System.Threading.Timer hopper;
        /// <summary>Starts or stops the rival's run: a tap on jump every tenth of a second, so that it hops over the
        /// spike and up the step.</summary>
        public void Hop(bool on)
        {
            // Any running timer is disposed first, so calling Hop(true) twice never leaves two
            // timers clicking. The new timer fires at once and then every 100 ms. Its exceptions
            // are swallowed because a tick can land while the rival is shutting down and its input
            // is closing.
            hopper?.Dispose();
            hopper = on ? new System.Threading.Timer(_ => { try { Send("click Canvas/JumpBTN"); } catch (Exception) { } }, null, 0, 100) : null;
        }

        /// <summary>
        /// The number of lines seen so far. Taking it before sending a command and passing it to
        /// Said limits the search to the answer.
        /// </summary>
        public int Mark { get { lock (output) return output.Count; } }
        /// <summary>
        /// All output so far as one string, one line per entry; Dispose prints it when logging is
        /// on.
        /// </summary>
        public string Output { get { lock (output) return string.Join("\n", output); } }

        /// <summary>True once a line of its output (after mark) contains the text.</summary>
        public bool Said(string text, int mark = 0)
        {
            // Lines before the mark are skipped and the rest are matched by substring, so a text
            // found on any later line counts.
            lock (output) return output.Skip(mark).Any(l => l.Contains(text));
        }

        /// <summary>Asks "show PATH" and answers what it printed, stepping the test's frames meanwhile.</summary>
        public string Show(string path, Action step)
        {
            // The end marker. After "show PATH" the rival is told to click the path =end=, and the
            // code waits for the host's reply to that click. That reply line closes the show
            // listing.
            const string end = "nothing to click at =end=";
            int mark = Mark;
            Send("show " + path, "click =end=");
            // Waits up to 10 s of clock time for the marker, running step meanwhile. On a timeout
            // it still returns whatever part of the listing arrived.
            var sw = Stopwatch.StartNew();
            while (sw.Elapsed.TotalSeconds < 10 && !Said(end, mark)) step();
            // From the lines after the mark, this drops everything before the first line starting
            // with "scene ", which opens the listing, and stops at the marker. Example: after the
            // mark come "x", "scene QuickPlay", "Ground", and then the marker line; the result is
            // "scene QuickPlay\nGround". With no "scene " line the result is empty.
            lock (output) return string.Join("\n", output.Skip(mark).SkipWhile(l => !l.StartsWith("scene ")).TakeWhile(l => l != end));
        }

        /// <summary>Shows PATH until its listing contains the text; false after the timeout.</summary>
        public bool Sees(string path, string text, Action step, float seconds = 5f)
        {
            // Repeats Show until its listing contains the text. Each Show can itself wait up to 10
            // s, so a call can run past the given seconds before it returns false.
            var sw = Stopwatch.StartNew();
            while (sw.Elapsed.TotalSeconds < seconds) if (Show(path, step).Contains(text)) return true;
            return false;
        }

        public void Dispose()
        {
            // Hopping stops first, so no jump click gets written between the quit and the process
            // exit.
            Hop(false);
            // Setting GAME_TEST_LOG to 1 prints the rival's whole output, headed by its name, when
            // the rival is disposed.
            if (Environment.GetEnvironmentVariable("GAME_TEST_LOG") == "1") Console.WriteLine("---- " + Name + "\n" + Output);
            // Asks for a clean exit. Send throws if the process is already gone, and that is
            // ignored.
            try { Send("quit"); } catch (Exception) { }
            // Gives the rival 3 s to quit, then kills it together with its child processes.
            try { if (!process.WaitForExit(3000)) process.Kill(true); } catch (Exception) { }
            process.Dispose();
            // Removes the prefs file and any other temp file whose name starts with it.
            foreach (var f in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(prefs) + "*")) File.Delete(f);
        }
    }

    /// <summary>
    /// Each test builds its own GameRun, plus a Rival when it needs two players, with using
    /// declarations. The rival is disposed before the run, so the child quits while the test's
    /// servers are still up. realTime is static and is set by MatchAs, SoloRace or the test itself
    /// before any frames run.
    /// </summary>
    public class MatchTests
    {
        /// <summary>
        /// The room panel of the quick-play scene, holding the player slots, the two map buttons
        /// with their vote counts, and the countdown text.
        /// </summary>
        const string Ground = "Canvas/Ground";

        // ---------- driving the player under test ----------

        /// <summary>With a rival the frames run at the pace of the clock (both play in real time); alone they run as
        /// fast as they can, a thirtieth of a second of game time each.</summary>
        static bool realTime;

        /// <summary>
        /// Runs frames at the pace chosen by the static realTime, so the same test helpers work
        /// alone or against a rival.
        /// </summary>
        static bool Live(Func<bool> condition, float seconds = 20f, Action eachFrame = null) => Frames(condition, seconds, realTime, eachFrame);

        /// <summary>Runs frames until the condition holds; false after the timeout (seconds of game time). In real time
        /// each frame takes the clock's time (a player in another process plays along).</summary>
        internal static bool Frames(Func<bool> condition, float seconds, bool realTime, Action eachFrame = null)
        {
            // In real time a frame's step is the clock time since the last frame, clamped between
            // 0.001 and 0.1 s. For example, a 0.25 s stall counts as only 0.1 s played, so the
            // timeout can take longer than the clock says. In fixed time every frame is 1/30 s, so
            // a 20 s timeout is 600 frames. The condition is checked after the step and after
            // eachFrame. The sleep (15 ms in real time, 1 ms otherwise) leaves time to the other
            // process and threads.
            var sw = Stopwatch.StartNew();
            double last = 0;
            for (float played = 0; played < seconds;)
            {
                double now = sw.Elapsed.TotalSeconds;
                float dt = realTime ? (float)Math.Min(0.1, Math.Max(0.001, now - last)) : 1f / 30f;
                last = now;
                Engine.Step(dt);
                played += dt;
                eachFrame?.Invoke();
                if (condition()) return true;
                Thread.Sleep(realTime ? 15 : 1);
            }
            return false;
        }
        /// <summary>
        /// The condition never holds, so this always plays the full time. The tests pass
        /// LiveFor(0.1f) as the step action when they wait on the rival.
        /// </summary>
        static void LiveFor(float seconds) => Live(() => false, seconds);

        /// <summary>A click within the frames the test runs (GameRun.Do runs frames of its own).</summary>
        static void Click(string path) => Commands.Run("click " + path, TextWriter.Null);

        /// <summary>Both players in one quick-play room: the player under test opens it, the rival joins it.</summary>
        static Rival Match(GameRun run, params string[] rivalFirst) => MatchAs(run, null, rivalFirst);
        /// <summary>As Match; the player first takes the given character (owned) in the lobby's shop.</summary>
        static Rival MatchAs(GameRun run, string character, params string[] rivalFirst)
        {
            // A rival plays on its own clock in another process, so the player's frames must
            // follow the clock as well.
            realTime = true;
            // The rival's process starts before the player's account is made, so both boot in
            // parallel.
            var rival = new Rival(run, "Racer2");
            // If any step fails, the rival is disposed before the exception goes on, so its
            // process never outlives the test. On success the caller owns the rival.
            try
            {
                run.CreateAccount("Racer1");
                if (character != null)
                {
                    // The character is written straight into the player's items through the test
                    // web server. Logging in again reloads the items, so the shop lists the
                    // character with a use button.
                    run.Web.Execute("insert into playerItem (_username,_item,_type) values ('Racer1',@i,'Character')", ("@i", character));
                    run.LogIn();
                    run.Do("click Canvas/TopBarPanel/ShopBTN");
                    run.Do("click Canvas/ShopPanel/SkinPanel/ListContainer/Content/" + character + "/UseBTN");
                    Assert.Equal(character, PlayerPrefs.GetString("Racer1_Character"));
                    run.Do("click Canvas/TopBarPanel/HomeBTN");
                }
                // The rival's account is made while the test steps its own frames a tenth of a
                // second at a time.
                rival.CreateAccount(() => LiveFor(0.1f));
                run.Do("click Canvas/MainMenuPanel/MultiPlayerBTN");
                run.Do("click Canvas/MultiPlayerMenu/QuickPlayBTN");
                // The player must have a room before the rival goes to quick play, so that the
                // rival joins that room rather than opening one of its own. rivalFirst is appended
                // after the two quick-play clicks, so those commands run once the rival is in the
                // room.
                Assert.True(Live(() => PhotonNetwork.room != null), "the player opens a room");
                rival.Send(new[] { "click Canvas/MainMenuPanel/MultiPlayerBTN", "click Canvas/MultiPlayerMenu/QuickPlayBTN" }.Concat(rivalFirst).ToArray());
                Assert.True(Live(() => PhotonNetwork.room != null && PhotonNetwork.room.PlayerCount == 2), "the rival joins the room");
                return rival;
            }
            catch
            {
                rival.Dispose();
                throw;
            }
        }

        // the race

        static GameManager Manager => GameObject.Find("Manager")?.GetComponent<GameManager>();
        /// <summary>
        /// Null while there is no Manager or no spawned player. X reads it without a check, so X is
        /// used only during a race.
        /// </summary>
        static PlayerController Me => Manager?.player?.GetComponent<PlayerController>();
        /// <summary>
        /// The runner's horizontal position, which the course checks compare with the marks in
        /// Race.
        /// </summary>
        static float X => Me.transform.position.x;
        /// <summary>
        /// The item button's image: its sprite name names the item held, and "Blank" means none.
        /// The setter puts an item straight into the slot, which is how the tests choose an item.
        /// </summary>
        static Sprite TrollImage { get => Find<Image>("Canvas/TrollBTN/Image").sprite; set => Find<Image>("Canvas/TrollBTN/Image").sprite = value; }
        static T Find<T>(string path) where T : Component => Engine.FindPath(path, true).GetComponent<T>();

        /// <summary>Waits through the countdowns until the race is on.</summary>
        static void StartRace()
        {
            // The 30 s cover the room countdown, the map load and the race's own countdown.
            Assert.True(Live(() => Manager != null && Manager.isGameStarted, 30), "the race starts");
        }

        /// <summary>Jumps where the course asks for it: over the spike, and up the step (or off the wall when it stops the
        /// runner) unless the player is to wait at it.</summary>
        static void JumpWhereNeeded(bool step = true)
        {
            // Clicks are sent only while the runner is running, so no jump is pressed in the air,
            // while dying or while launching.
            var me = Me;
            if (me == null || !me.animState.Equals(PlayerController.AnimationState.isRunning)) return;
            float x = me.transform.position.x;
            // The spike window is 1.5 units wide and starts 5 units before SpikeX. If SpikeX were
            // 40, the jump would fire between x 35 and 36.5. The step window runs from 4 to 2.5
            // units before StepX, and a wall contact also triggers a jump. With step false only
            // the spike jump is made, so the runner stops at the step's wall.
            if ((x > Race.SpikeX - 5f && x < Race.SpikeX - 3.5f) || (step && (me.isTouchingWall || (x > Race.StepX - 4f && x < Race.StepX - 2.5f))))
                Click("Canvas/JumpBTN");
        }

        /// <summary>Runs the course, jumping where needed, until the condition holds.</summary>
        static bool RunUntil(Func<bool> condition, float seconds = 40f) => Live(condition, seconds, () => JumpWhereNeeded());
        /// <summary>Runs to the step and waits there (the wall stops the runner), jumping over the spike on the way.</summary>
        static bool WaitAtStepUntil(Func<bool> condition, float seconds = 30f) => Live(() => Me.isTouchingWall && condition(), seconds, () => JumpWhereNeeded(false));

        /// <summary>
        /// Takes the first item of the first array in the web server's answer for the device. Its
        /// _gold and _league fields are the saved totals the tests check.
        /// </summary>
        static JToken Saved(GameRun run) => JArray.Parse(run.Get("device-1/_/DeviceID"))[0][0];

        /// <summary>A race alone: a private room (play with friends) started by its only player. Runs at game speed.</summary>
        static void SoloRace(GameRun run)
        {
            // Alone there is no other clock to follow, so frames run at a fixed 1/30 s.
            realTime = false;
            run.CreateAccount("Racer1");
            run.Do("click Canvas/MainMenuPanel/MultiPlayerBTN");
            // The play-with-friends button becomes interactable only once the friend list has
            // loaded; clicking it earlier would do nothing.
            Assert.True(run.RunUntil(() => Find<Button>("Canvas/MultiPlayerMenu/PWFBTN").interactable), "the friends are loaded");
            run.Do("click Canvas/MultiPlayerMenu/PWFBTN");
            Assert.True(run.RunUntil(() => PhotonNetwork.room != null && run.Find("Canvas/PlayBTN") != null), "the private room opens");
            run.Do("click Canvas/PlayBTN");
            StartRace();
        }

        /// <summary>Takes an item box, then holds the given item (the box's draw is random; the test fixes it).</summary>
        static void Hold(string item)
        {
            // An empty slot means the player first runs until an item box gives something. The
            // drawn item must be one of the basic items; only then is it replaced with the item
            // the test needs.
            if (TrollImage.name == "Blank") Assert.True(RunUntil(() => TrollImage.name != "Blank", 10), "the player takes an item box");
            Assert.Contains(TrollImage.name, StaticInfo.basicTrollItemDict.Keys);
            TrollImage = StaticInfo.trollItemDict[item];
        }

        // ---------- quick play: matchmaking, the vote, the countdown ----------

        [Fact]
        public void QuickPlayPutsBothPlayersInOneRoom()
        {
            using var run = new GameRun();
            using var rival = Match(run);
            // The rival's name reaches the player's second slot through the room, so the test
            // waits for it.
            Assert.True(Live(() => run.TextAt(Ground + "/Player2/Username") == "Racer2"), "the rival's slot shows");
            Assert.Equal("Racer1", run.TextAt(Ground + "/Player1/Username"));
            Assert.Null(run.Find("Canvas/LoadingPanel"));
            var room = PhotonNetwork.room.CustomProperties;
            Assert.Equal("Waiting", room["Status"]);
            Assert.Equal("Open", room["Type"]);
            // The two maps offered differ, and the first button shows the name of the map whose
            // index is stored in Map1.
            Assert.NotEqual(room["Map1"], room["Map2"]);
            Assert.Equal(Assets.Maps[(int)room["Map1"]], run.TextAt(Ground + "/Map1BTN/Text"));
            // The rival's show listing prints the username fields in quotes, so both slots are
            // seen on the rival's screen too.
            Assert.True(rival.Sees(Ground, "Username \"Racer1\"", () => LiveFor(0.1f)), "the rival sees the player's slot");
            Assert.Contains("Username \"Racer2\"", rival.Show(Ground, () => LiveFor(0.1f)));
        }

        [Fact]
        public void VotesPickTheMap()
        {
            using var run = new GameRun();
            // The rival waits a second in the room and then votes for the second map.
            using var rival = Match(run, "wait 1", "click " + Ground + "/Map2BTN");
            Assert.True(Live(() => run.TextAt(Ground + "/Map2BTN/AmountBG/Text") == "1"), "the rival's vote shows");
            run.Do("click " + Ground + "/Map2BTN");
            // The player's vote adds to the rival's, giving 2 on the second map and 0 on the
            // first; the player's MapVoted holds 2.
            Assert.Equal("2", run.TextAt(Ground + "/Map2BTN/AmountBG/Text"));
            Assert.Equal("0", run.TextAt(Ground + "/Map1BTN/AmountBG/Text"));
            Assert.Equal(2, PhotonNetwork.player.CustomProperties["MapVoted"]);
            string map = run.TextAt(Ground + "/Map2BTN/Text");
            // Each map button's text is the scene name that gets loaded, so the test waits for
            // that scene on both sides.
            Assert.True(Live(() => run.Scene(map), 15), "the voted map loads");
            Assert.True(rival.Sees("-", "scene " + map, () => LiveFor(0.1f)), "the rival loads it too");
        }

        [Fact]
        public void SwitchingTheVoteTakesBackTheOldOne()
        {
            using var run = new GameRun();
            // The player is alone, so the room never fills and the countdown stays at waiting
            // while the votes are tried.
            realTime = false;
            run.CreateAccount("Racer1");
            run.Do("click Canvas/MainMenuPanel/MultiPlayerBTN");
            run.Do("click Canvas/MultiPlayerMenu/QuickPlayBTN");
            Assert.True(run.RunUntil(() => PhotonNetwork.room != null && run.Find(Ground) != null), "the room opens");
            Assert.Equal("WAITING FOR PLAYERS!", run.TextAt(Ground + "/CountDownText"));
            run.Do("click " + Ground + "/Map1BTN");
            // Voting for the first map gives 1 to 0. Switching moves that vote to 1 on the second,
            // and clicking the same map again adds nothing.
            Assert.Equal(("1", "0"), (run.TextAt(Ground + "/Map1BTN/AmountBG/Text"), run.TextAt(Ground + "/Map2BTN/AmountBG/Text")));
            run.Do("click " + Ground + "/Map2BTN");
            Assert.Equal(("0", "1"), (run.TextAt(Ground + "/Map1BTN/AmountBG/Text"), run.TextAt(Ground + "/Map2BTN/AmountBG/Text")));
            run.Do("click " + Ground + "/Map2BTN");
            Assert.Equal(("0", "1"), (run.TextAt(Ground + "/Map1BTN/AmountBG/Text"), run.TextAt(Ground + "/Map2BTN/AmountBG/Text")));
            Assert.Equal(2, PhotonNetwork.player.CustomProperties["MapVoted"]);
        }

        [Fact]
        public void ALeaversVoteIsTakenBackAndTheCountdownStops()
        {
            using var run = new GameRun();
            // Inside the room the rival votes after half a second and quits half a second after
            // that.
            using var rival = Match(run, "wait 0.5", "click " + Ground + "/Map2BTN", "wait 0.5", "click Canvas/QuitBTN");
            Assert.True(Live(() => run.TextAt(Ground + "/Map2BTN/AmountBG/Text") == "1", 5), "the rival votes");
            Assert.True(Live(() => PhotonNetwork.room.PlayerCount == 1, 5), "the rival leaves");
            // Once the rival has left, its vote is gone, the countdown goes back to waiting and
            // its slot is removed.
            Assert.Equal("0", run.TextAt(Ground + "/Map2BTN/AmountBG/Text"));
            Assert.Equal("WAITING FOR PLAYERS!", run.TextAt(Ground + "/CountDownText"));
            Assert.Null(run.Find(Ground + "/Player2"));
            Assert.True(rival.Sees("-", "scene LobbyAlt", () => LiveFor(0.1f)), "the rival is back in the lobby");
            // Five more seconds still leave the player in QuickPlay, so no countdown has
            // restarted.
            LiveFor(5);
            Assert.True(run.Scene("QuickPlay"), "no race starts");
        }

        [Fact]
        public void CountdownStartsTheRaceForBoth()
        {
            using var run = new GameRun();
            // The player races as the owned COW character, while the rival keeps the default one.
            using var rival = MatchAs(run, "COW");
            Assert.Equal("COW", PhotonNetwork.player.CustomProperties["Character"]);
            Assert.True(Live(() => run.TextAt(Ground + "/CountDownText") == "GAME START IN 5s"), "the countdown starts");
            Assert.True(Live(() => run.TextAt(Ground + "/CountDownText") == "GAME START IN 2s"));
            // At two seconds left, the map buttons and the quit button are already disabled.
            Assert.False(Find<Button>(Ground + "/Map1BTN").interactable);
            Assert.False(Find<Button>("Canvas/QuitBTN").interactable);
            string map = run.TextAt(Ground + "/Map1BTN/Text");
            // With no votes cast, the first map is the one that loads.
            Assert.True(Live(() => run.Scene(map), 5), "with no votes the first map loads");
            // The race's own countdown in the Guide text shows only after both players have loaded
            // the map.
            Assert.True(Live(() => run.TextAt("Canvas/Guide/Text") == "GAME START IN 5S", 15), "both have loaded: the race's countdown");
            Assert.Equal(2, GameObject.FindGameObjectsWithTag("Player").Length);
            Assert.Equal("Playing", PhotonNetwork.room.CustomProperties["Status"]);
            Assert.NotNull(GameObject.Find("CannonBase(Clone)"));
            Assert.Equal("Cow", Find<tk2dSpriteAnimator>("Racer1/_Normal").Library.name);
            Assert.Equal("Classic", Find<tk2dSpriteAnimator>("Racer2/_Normal").Library.name);
            StartRace();
            Assert.Equal("COW", Find<Image>("Canvas/MiniMap/Image/1/Image").sprite.name);
            Assert.Equal("MOUNTY", Find<Image>("Canvas/MiniMap/Image/2/Image").sprite.name);
            Assert.Null(run.Find("Canvas/MiniMap/Image/3"));
            // One second of real time moves the player more than 8 units. The rival's copy on the
            // player's screen moves more than 5, so its position is synced.
            float start = X;
            var other = GameObject.Find("Racer2");
            float otherStart = other.transform.position.x;
            LiveFor(1f);
            Assert.True(X > start + 8, "the player runs");
            Assert.True(other.transform.position.x > otherStart + 5, "the rival runs on the player's screen");
            Assert.Equal(PlayerController.AnimationState.isRunning, Me.animState);
        }

        [Fact]
        public void ARivalWhoLeavesDuringTheRacesCountdownStartsNoSecondOne()
        {
            using var run = new GameRun();
            using var rival = Match(run);
            // The rival quits during the race's countdown, at 4 s left.
            Assert.True(Live(() => run.TextAt("Canvas/Guide/Text") == "GAME START IN 4S", 30), "the race's countdown");
            rival.Send("quit");
            Assert.True(Live(() => PhotonNetwork.room.PlayerCount == 1, 5), "the rival leaves");
            // No second countdown shows within 6 s, and the race starts for the player who stayed.
            Assert.False(Live(() => run.TextAt("Canvas/Guide/Text") == "GAME START IN 5S", 6), "no second countdown");
            Assert.True(Manager.isGameStarted, "the race starts for the player who stayed");
        }

        [Fact]
        public void LosingTheServerShowsTheDisconnectPanelAndReloadStartsAgain()
        {
            using var run = new GameRun();
            realTime = false;
            run.CreateAccount("Racer1");
            run.Do("click Canvas/MainMenuPanel/MultiPlayerBTN");
            run.Do("click Canvas/MultiPlayerMenu/QuickPlayBTN");
            Assert.True(run.RunUntil(() => PhotonNetwork.room != null));
            // Disposing the relay cuts the Photon connection while the player is in the room.
            run.Relay.Dispose();
            Assert.True(run.RunUntil(() => run.Find("Canvas/NotificationPanel/DisconnectedPrefab") != null), "the panel shows");
            run.Do("click Canvas/NotificationPanel/DisconnectedPrefab/ReloadBTN");
            Assert.True(run.RunUntil(() => run.Scene("Login")));
        }

        // ---------- the race ----------

        [Fact]
        public void FinishingFirstEarnsTheWinnersRewardsAndLeavingSavesThem()
        {
            using var run = new GameRun();
            using var rival = Match(run);
            StartRace();
            // The rival is not hopping, so it stays at the step while the player runs the course.
            Assert.True(RunUntil(() => Me.isFinished), "the player reaches the flag (the rival stays at the step)");
            // Finishing stores the player's time as a float room property keyed by Player- and the
            // name.
            Assert.True(PhotonNetwork.room.CustomProperties["Player-Racer1"] is float);
            Assert.True(Live(() => run.Find("Canvas/ResultPanel") != null, 5), "the result shows");
            Assert.Equal(1, PhotonNetwork.player.CustomProperties["Rank"]);
            // First place pays 30 gold and 30 league points.
            Assert.Equal("+30", run.TextAt("Canvas/ResultPanel/SummaryGold/Text"));
            Assert.Equal("+30", run.TextAt("Canvas/ResultPanel/SummaryLeague/Text"));
            Assert.True(Live(() => Find<Text>("Canvas/RankingPanel/Name/Player1Name").text == "1. Racer1", 3), "the ranking lists the winner");
            Assert.True(Live(() => Vector3.Distance(Me.transform.position, GameObject.Find("Pedestal/1st").transform.position) < 2.5f, 3), "the winner stands on the podium");
            run.Do("click Canvas/ResultPanel/MainMenuBTN");
            // The main menu button leaves the room and saves the rewards, taking the gold from
            // 2000 to 2030.
            Assert.True(Live(() => run.Scene("LobbyAlt") && (int)Saved(run)["_gold"] == 2030, 10), "the rewards are saved");
            Assert.Equal(30, (int)Saved(run)["_league"]);
            Assert.Null(PhotonNetwork.room);
            // The second array of the device answer holds tasks; PLAY MATCHES counts this match.
            var played = JArray.Parse(run.Get("device-1/_/DeviceID"))[1].First(t => (string)t["_description"] == "PLAY MATCHES");
            Assert.Equal(1, (int)played["_progress"]);
        }

        [Fact]
        public void FinishingAfterTheRivalTakesSecondPlaceAndTheRankingFollowsTheTimes()
        {
            using var run = new GameRun();
            using var rival = Match(run);
            StartRace();
            // Hopping takes the rival over the spike and up the step, while the player waits at
            // the wall until the rival's finish time is in the room.
            rival.Hop(true);
            Assert.True(WaitAtStepUntil(() => PhotonNetwork.room.CustomProperties.ContainsKey("Player-Racer2")), "the rival finishes first while the player waits at the step");
            Assert.True(RunUntil(() => Me.isFinished), "the player reaches the flag");
            Assert.True(Live(() => run.Find("Canvas/ResultPanel") != null, 5));
            // Second place pays 20 gold and 15 league points.
            Assert.Equal("+20", run.TextAt("Canvas/ResultPanel/SummaryGold/Text"));
            Assert.Equal("+15", run.TextAt("Canvas/ResultPanel/SummaryLeague/Text"));
            Assert.True(Live(() => Manager.isGameEnded, 5), "everyone is in: the game ends");
            // The ranking is ordered by finish time, so the rival is first; the rival's rank bar
            // and the chat appear once the game ends.
            Assert.Equal("1. Racer2", run.TextAt("Canvas/RankingPanel/Name/Player1Name"));
            Assert.Equal("2. Racer1", run.TextAt("Canvas/RankingPanel/Name/Player2Name"));
            Assert.Equal(1, PhotonNetwork.playerList.First(p => p.NickName == "Racer2").CustomProperties["Rank"]);
            Assert.NotNull(run.Find("Racer2/RankBar/R1"));
            Assert.NotNull(run.Find("Canvas/ChatInput"));
            run.Do("click Canvas/ReplayBTN");
            // Replay saves the rewards (2000 plus 20) and starts a new quick-play search.
            Assert.True(Live(() => run.Scene("QuickPlay") && (int)Saved(run)["_gold"] == 2020, 10), "the rewards are saved and a new search starts");
            Assert.Equal(15, (int)Saved(run)["_league"]);
        }

        [Fact]
        public void ARaceAloneRunsTheCourseAndAPrivateRaceSavesNothing()
        {
            using var run = new GameRun();
            SoloRace(run);
            // Alone and at fixed frames, the test follows the whole course: item box, spike, step,
            // drop, cannon and flag.
            Assert.True(RunUntil(() => TrollImage.name != "Blank"), "an item box gives an item");
            Assert.Contains(TrollImage.name, StaticInfo.basicTrollItemDict.Keys);
            Assert.True(RunUntil(() => X > Race.SpikeX + 2));
            // The jump counts one avoided spike and no death.
            Assert.Equal(1, StaticInfo.tp_spike_avoided);
            Assert.Equal(0, StaticInfo.tp_death);
            Assert.True(RunUntil(() => X > Race.StepX + 1 && Me.animState.Equals(PlayerController.AnimationState.isRunning)), "up the step");
            Assert.True(Me.transform.position.y > Race.StepTop);
            Assert.True(RunUntil(() => Me.isFalling), "off the step: falling");
            Assert.InRange(X, Race.DropX, Race.DropX + 4);
            Assert.True(RunUntil(() => Me.animState.Equals(PlayerController.AnimationState.isLaunching)), "into the cannon");
            Assert.True(RunUntil(() => X > Race.CannonX + 15 && Me.transform.position.y > 3), "fired over the course");
            Assert.True(RunUntil(() => Me.isFinished), "at the flag");
            Assert.True(Live(() => Manager.isGameEnded, 5), "alone, the race ends with the player");
            Assert.Equal(1, PhotonNetwork.player.CustomProperties["Rank"]);
            // A private race pays nothing, so the gold summary is empty. The time field shows
            // raceTime to two decimals.
            Assert.Equal("", run.TextAt("Canvas/ResultPanel/SummaryGold/Text"));
            Assert.Equal(StaticInfo.raceTime.ToString("0.00"), run.TextAt("Canvas/ResultPanel/SummaryTime/Text"));
            run.Do("click Canvas/ResultPanel/MainMenuBTN");
            Assert.True(run.RunUntil(() => run.Scene("LobbyAlt")));
            // After 30 more frames the saved gold and league are still 2000 and 0.
            run.Frames(30);
            Assert.Equal(2000, (int)Saved(run)["_gold"]);
            Assert.Equal(0, (int)Saved(run)["_league"]);
        }

        [Fact]
        public void TheSpikeKillsARunnerWhoDoesNotJumpOverIt()
        {
            using var run = new GameRun();
            SoloRace(run);
            // No jump action is passed here, so the runner meets the spike and dies.
            Assert.True(Live(() => Me.animState.Equals(PlayerController.AnimationState.isDying), 10), "the spike kills");
            float died = Time.time;
            Assert.Equal(1, StaticInfo.tp_death);
            // Dying empties the item slot, and with no killer the Guide announces a death and
            // counts no kill.
            Assert.Equal("Blank", TrollImage.name);
            Assert.True(Live(() => run.TextAt("Canvas/Guide/Text") == "Racer1 JUST DIED", 2), "nobody's kill: announced as a death");
            Assert.Equal(0, StaticInfo.tp_kill);
            Assert.True(Live(() => Me.animState.Equals(PlayerController.AnimationState.isRunning), 4), "back on its feet");
            // The runner is back up about 3 s after dying, within a frame or so.
            Assert.InRange(Time.time - died, 2.95f, 3.1f);
            Assert.True(Me.isInvincible);
            Assert.True(Live(() => !Me.isInvincible, 3f), "flashing for 2 s (twenty tenths, a frame or so each longer)");
            Assert.True(X > Race.SpikeX + 1);
        }

        [Fact]
        public void ABubbleTakesTheSpikesHit()
        {
            using var run = new GameRun();
            SoloRace(run);
            // The bubble is used before the spike, and the runner does not jump, so the bubble
            // takes the hit.
            Hold("BUBBLE");
            Click("Canvas/TrollBTN");
            Assert.True(Me.isInvincible);
            Assert.True(Live(() => X > Race.SpikeX + 1, 5), "the player runs over the spike");
            Assert.Equal(0, StaticInfo.tp_death);
            // The spike pops the bubble, but the runner still flashes for 2 s.
            Assert.Null(run.Find("Racer1/BUBBLE(Clone)"));
            Assert.True(Me.isInvincible);
            Assert.True(Live(() => !Me.isInvincible, 3f), "the popped bubble leaves 2 s of flashing");
        }

        [Fact]
        public void ItemsWorkOnThePlayerAndShowOnTheRivalsScreen()
        {
            using var run = new GameRun();
            using var rival = Match(run);
            StartRace();
            rival.Hop(true);
            var other = GameObject.Find("Racer2");
            // The player waits at the wall until the rival is 10 units past the step; the teleport
            // then puts the player past the step.
            Assert.True(WaitAtStepUntil(() => other.transform.position.x > Race.StepX + 10), "the rival gets ahead while the player waits at the step");
            Hold("TELE");
            Click("Canvas/TrollBTN");
            Assert.True(X > Race.StepX + 5, "the teleport puts the player where the rival is");
            Assert.Equal(1, StaticInfo.tp_use_teleport);
            Assert.Equal("Blank", TrollImage.name);

            // Later items are put straight into the slot, and each use shows under the player's
            // marks on both screens.
            TrollImage = StaticInfo.trollItemDict["SPEED"];
            Click("Canvas/TrollBTN");
            Assert.Equal(1.5f, Me.speed);
            Assert.NotNull(run.Find("Racer1/SpeedMark/SPEED(Clone)"));
            Assert.True(rival.Sees("Racer1/SpeedMark", "SPEED(Clone)", () => LiveFor(0.1f)));

            TrollImage = StaticInfo.trollItemDict["BUBBLE"];
            Click("Canvas/TrollBTN");
            Assert.True(Me.isInvincible);
            Assert.NotNull(run.Find("Racer1/BUBBLE(Clone)"));
            Assert.True(rival.Sees("Racer1/BubbleMark", "BUBBLE(Clone)", () => LiveFor(0.1f)));

            TrollImage = StaticInfo.trollItemDict["MAGNET"];
            Click("Canvas/TrollBTN");
            Assert.NotNull(run.Find("Racer1/MagnetMark/MAGNET(Clone)"));
            Assert.Equal(1, StaticInfo.tp_use_magnet);
            // Four uses so far: teleport, speed, bubble and magnet.
            Assert.Equal(4, StaticInfo.tp_use_item);
            // Speed is 1.5 for 5 s and then back to 1, and its mark is removed.
            Assert.True(Live(() => Me.speed == 1f, 6), "the speed lasts 5 s");
            Assert.Null(run.Find("Racer1/SpeedMark/SPEED(Clone)"));
        }

        [Fact]
        public void AnItemWithoutATargetFailsAndIsKept()
        {
            using var run = new GameRun();
            SoloRace(run);
            Hold("TELE");
            // With no other runner, the targeted items fail: a ClickFail sound plays, the item
            // stays in the slot, and no use is counted.
            foreach (var item in new[] { "TELE", "SAW", "MAGNET", "LIGHTNING" })
            {
                TrollImage = StaticInfo.trollItemDict[item];
                Click("Canvas/TrollBTN");
                Assert.Equal("ClickFail", Me.aSource.lastPlayed.name);
                Assert.Equal(item, TrollImage.name);
            }
            Assert.Equal(0, StaticInfo.tp_use_item);
            TrollImage = StaticInfo.trollItemDict["BUBBLE"];
            // A first bubble works and empties the slot. A second one while the first is still on
            // fails in the same way.
            Click("Canvas/TrollBTN");
            Assert.Equal("Blank", TrollImage.name);
            TrollImage = StaticInfo.trollItemDict["BUBBLE"];
            Click("Canvas/TrollBTN");
            Assert.Equal("ClickFail", Me.aSource.lastPlayed.name);
            Assert.Equal("BUBBLE", TrollImage.name);
            Assert.Equal(1, StaticInfo.tp_use_item);
        }

        [Fact]
        public void SpikesAndGiftBoxesAreDroppedBehindTheRunner()
        {
            using var run = new GameRun();
            SoloRace(run);
            Hold("SPIKE");
            Click("Canvas/TrollBTN");
            var spike = GameObject.Find("SPIKE(Clone)");
            // Dropped items land 2 units behind the runner, compared to one decimal place.
            Assert.Equal(X - 2, spike.transform.position.x, 1);
            Assert.True(Live(() => spike.GetComponent<SpikeBehaviour>().ownerName == "Racer1", 1), "the spike knows its owner");
            TrollImage = StaticInfo.trollItemDict["GIFTBOX"];
            Click("Canvas/TrollBTN");
            Assert.Equal(X - 2, GameObject.Find("GIFTBOX(Clone)").transform.position.x, 1);
            Assert.Equal(1, StaticInfo.tp_use_spike);
            Assert.Equal(1, StaticInfo.tp_use_giftbox);
            // The spike falls until it is below 0.3 in height, on the ground.
            Assert.True(Live(() => spike.transform.position.y < 0.3f, 2), "the spike drops to the ground");
        }

        [Fact]
        public void ASawKillIsCreditedToItsOwner()
        {
            using var run = new GameRun();
            using var rival = Match(run);
            StartRace();
            rival.Hop(true);
            var other = GameObject.Find("Racer2");
            // The rival hops up the step and then stops hopping so it runs on without jumping,
            // ahead of the waiting player.
            Assert.True(WaitAtStepUntil(() => other.transform.position.x > Race.StepX + 2), "the rival gets up the step while the player waits at it");
            rival.Hop(false);
            Assert.True(Live(() => other.transform.position.x > Race.StepX + 8, 5), "the rival runs on");
            Hold("SAW");
            Click("Canvas/TrollBTN");
            Assert.Equal(1, StaticInfo.tp_use_saw);
            Assert.True(Live(() => StaticInfo.tp_kill == 1, 5), "the saw kills the rival, and the kill is the player's");
            // The saw's kill pays the owner 3 gold at once: StaticInfo.gold goes to 2003, the
            // summary shows one kill and +03, and both screens announce it.
            Assert.Equal(3, Me.goldEarned);
            Assert.Equal(2003, StaticInfo.gold); // the kill's gold is paid at once, in every mode
            Assert.Equal("01", Find<Text>("Canvas/ResultPanel/SummaryKill/Text").text);
            Assert.Equal("+03", Find<Text>("Canvas/ResultPanel/SummaryGold/Text").text);
            Assert.Equal("Racer1 JUST KILLED Racer2", run.TextAt("Canvas/Guide/Text"));
            Assert.True(rival.Sees("Canvas/Guide", "Racer1 JUST KILLED Racer2", () => LiveFor(0.1f)));
        }

        [Fact]
        public void AKillAfterTheKillerFinishedIsPaidOnce()
        {
            using var run = new GameRun();
            using var rival = Match(run);
            StartRace();
            // Past the drop the player leaves a spike in the rival's path; the rival is not
            // hopping, so it is still at the step.
            Assert.True(RunUntil(() => X > Race.DropX + 12 && Me.animState.Equals(PlayerController.AnimationState.isRunning)), "the player gets past the drop; the rival waits at the step");
            Hold("SPIKE");
            Click("Canvas/TrollBTN");
            Assert.True(RunUntil(() => Me.isFinished), "the player finishes");
            Assert.True(Live(() => run.TextAt("Canvas/ResultPanel/SummaryGold/Text") == "+30", 5));
            rival.Hop(true);
            var other = GameObject.Find("Racer2");
            Assert.True(Live(() => other.transform.position.x > Race.StepX + 2, 10), "the rival gets up the step");
            rival.Hop(false);
            // The rival then climbs the step and stops jumping, so it runs into the spike after
            // the player has finished.
            Assert.True(Live(() => StaticInfo.tp_kill == 1, 15), "the rival runs into the player's spike");
            // The kill adds 3 to the finish reward (30 to 33). The saved 2033 shows the kill's
            // gold counted once.
            Assert.Equal("+33", run.TextAt("Canvas/ResultPanel/SummaryGold/Text"));
            run.Do("click Canvas/ResultPanel/MainMenuBTN");
            Assert.True(Live(() => run.Scene("LobbyAlt"), 5));
            Assert.True(Live(() => (int)Saved(run)["_gold"] != 2000, 5), "the rewards are saved");
            Assert.Equal(2033, (int)Saved(run)["_gold"]);
        }

        [Fact]
        public void OnThePodiumThePlayersChatAndBefriend()
        {
            using var run = new GameRun();
            using var rival = Match(run);
            StartRace();
            rival.Hop(true);
            // The rival hops the whole way, so both players finish and the game ends.
            Assert.True(RunUntil(() => Me.isFinished), "the player finishes");
            Assert.True(Live(() => Manager.isGameEnded, 30), "the rival finishes: the race is over");
            rival.Hop(false);

            run.Do("type Canvas/ChatInput good-race");
            Click("Canvas/SendBTN");
            // A sent message is shown as the name, a colon and the text. The rival's toggle button
            // shows a new-message mark.
            Assert.Equal("Racer1 : good-race", run.TextAt("Canvas/ChatPanel/ScrollView/Content/ChatPrefab(Clone)"));
            Assert.True(rival.Sees("Canvas/ToggleBTN", "NewMessage", () => LiveFor(0.1f)), "the rival is told of a message");
            rival.Send("click Canvas/ToggleBTN", "type Canvas/ChatInput thanks", "click Canvas/SendBTN");
            // The closing quote after the text in the rival's listing shows the message arrived
            // whole.
            Assert.True(rival.Sees("Canvas/ChatPanel", "Racer1 : good-race\"", () => LiveFor(0.1f)), "the message reaches the rival whole");
            Assert.True(Live(() => Engine.AllGameObjects(false).Any(g => g.name == "ChatPrefab(Clone)" && g.GetComponent<Text>().text == "Racer2 : thanks"), 5), "the reply arrives");

            // The add-friend button shows on the rival's rank bar 3 s after the rival finishes;
            // clicking it removes the bar and shows a notice.
            Assert.True(Live(() => run.Find("Racer2/RankBar/AddFriendBTN") != null, 5), "the rival's rank bar comes up 3 s after its finish");
            Click("Racer2/RankBar/AddFriendBTN");
            Assert.NotNull(run.Find("Canvas/AddFriendNotification"));
            Assert.Null(run.Find("Racer2/RankBar"));
            Assert.True(rival.Sees("Canvas/FriendInvitePrefab(Clone)", "RequestName \"Racer1\"", () => LiveFor(0.1f)), "the rival gets the request");
            // The friendship row goes in with status NO, and the rival's accept turns it to YES.
            var friendship = JArray.Parse(run.Get("Racer1/NA/HOFInfo"))[3].Single();
            Assert.Equal(("Racer1", "Racer2", "NO"), ((string)friendship["_sender"], (string)friendship["_receiver"], (string)friendship["_status"]));
            rival.Send("click Canvas/FriendInvitePrefab(Clone)/AcceptBTN");
            Assert.True(Live(() => run.TextAt("Canvas/BecomeFriendPrefab(Clone)/RequestName") == "Racer2", 5), "the player hears the rival accepted");
            Assert.Equal("YES", (string)JArray.Parse(run.Get("Racer1/NA/HOFInfo"))[3].Single()["_status"]);
        }

        [Fact]
        public void ARunnerWhoDoesNothingFor30SecondsIsSentOff()
        {
            using var run = new GameRun();
            SoloRace(run);
            // The runner stops at the wall and gets no more input from the test.
            Assert.True(WaitAtStepUntil(() => true), "the runner stops at the step");
            // No kick comes within 25 s, but one comes within the next 6 s. The runner then leaves
            // the room and its NetworkSync is disabled.
            Assert.False(Live(() => run.Find("Canvas/DisconnectedPrefab") != null, 25), "not before 30 s");
            Assert.True(Live(() => run.Find("Canvas/DisconnectedPrefab") != null, 6), "sent off");
            Assert.True(Live(() => PhotonNetwork.room == null, 2), "out of the room");
            Assert.False(Me.GetComponent<NetworkSync>().enabled);
        }

        [Fact]
        public void TheSoundButtonMutesTheRaceAndTheWinnerCanShareIt()
        {
            using var run = new GameRun();
            SoloRace(run);
            // Muting sets the music and the player's volumes to 0, and a second click puts the
            // player's back to 1.
            run.Do("click Canvas/ToggleSoundBTN");
            Assert.NotNull(run.Find("Canvas/ToggleSoundBTN/Off"));
            Assert.Equal(0f, Camera.main.GetComponent<AudioSource>().volume);
            Assert.Equal(0f, Me.aSource.volume);
            run.Do("click Canvas/ToggleSoundBTN");
            Assert.NotNull(run.Find("Canvas/ToggleSoundBTN/On"));
            Assert.Equal(1f, Me.aSource.volume);
            // Finishing offers a share button, and clicking it writes a [share] line to the run's
            // log.
            Assert.True(RunUntil(() => run.Find("Canvas/ShareBTN") != null), "the finish offers to share");
            run.Do("click Canvas/ShareBTN");
            Assert.Contains("[share] ", run.Log.ToString());
        }
    }
}
