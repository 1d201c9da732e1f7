// The offline play: the race against three bots (from the lobby's bot panel to the flag and back) and the tutorial
// (from the lobby's tutorial button to the flag and back), then the rules they rest on: the best place per map, the
// bots' items, the player's items against the bots, and the tutorial's checks and sound settings. All run at game
// speed (a thirtieth of a second a frame), the player's input through the host's commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using Host.Scenes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class OfflineTests
    {
        // ---------- the race against bots ----------

        static AIManager Aim => GameObject.Find("AIManager")?.GetComponent<AIManager>();
        /// <summary>
        /// The player's controller, reached through the AI manager's player object. Aim is null
        /// until the race scene has its AIManager, and Me dereferences it without a check, so call
        /// it only after ToBotRace or BotRace.
        /// </summary>
        static PlayerAIController Me => Aim.player.GetComponent<PlayerAIController>();
        /// <summary>
        /// Builds the object name by appending the number to "BOT0", so only 1 to 9 make sense. The
        /// tests use 1 to 3, the bots listed after the player in playerInRoom.
        /// </summary>
        static PlayerAIController Bot(int i) => GameObject.Find("BOT0" + i).GetComponent<PlayerAIController>();
        /// <summary>
        /// The sprite on the item button's image. Setting it is how the tests hand the player an
        /// item before clicking Canvas/TrollBTN. Both the getter and the setter look the path up
        /// again on every access.
        /// </summary>
        static Sprite TrollImage { get => Find<Image>("Canvas/TrollBTN/Image").sprite; set => Find<Image>("Canvas/TrollBTN/Image").sprite = value; }
        /// <summary>
        /// Resolves a slash-separated object path through the stub engine and returns the component
        /// of type T on that object.
        /// </summary>
        static T Find<T>(string path) where T : Component => StubEngine.Engine.FindPath(path, true).GetComponent<T>();
        /// <summary>
        /// Runs the click command straight through the host's commands and sends its output to
        /// TextWriter.Null, so nothing the command prints is kept or checked.
        /// </summary>
        static void Click(string path) => Commands.Run("click " + path, TextWriter.Null);

        /// <summary>From a new account's lobby to the bot race on MAP (the bot panel, a map tapped twice).</summary>
        static void ToBotRace(GameRun run, string map)
        {
            // A fresh account each time, so the stored best places and the item state start empty
            // for the test.
            run.CreateAccount("Racer1");
            run.Do("click Canvas/MainMenuPanel/SinglePlayerBTN");
            run.Do("click Canvas/SinglePlayerMenu/PlayWithBotBTN");
            run.Do("click Canvas/BotPanel/MapList/" + map);
            // The first tap only arms the map: its label changes to the prompt and no scene loads
            // yet.
            Assert.Equal("TAP AGAIN TO PLAY", run.TextAt("Canvas/BotPanel/MapList/" + map + "/Text"));
            run.Do("click Canvas/BotPanel/MapList/" + map);
            // RunUntil steps game frames until the condition holds or time runs out, and returns
            // whether it held.
            Assert.True(run.RunUntil(() => run.Scene(map)), "the second tap loads the map");
        }
        /// <summary>As ToBotRace, until the countdown has released the racers.</summary>
        static void BotRace(GameRun run, string map) { ToBotRace(run, map); Started(run); }
        /// <summary>
        /// Aim is checked for null first because the manager object does not exist while the map is
        /// still loading. The &amp;&amp; stops isGameStarted from being read on null.
        /// </summary>
        static void Started(GameRun run) => Assert.True(run.RunUntil(() => Aim != null && Aim.isGameStarted), "the race starts");

        /// <summary>The player jumps where the course asks for it: over the spike and up the step.</summary>
        static void Drive()
        {
            // Each window is 1.5 units wide, starting 5 units before the spike and 4 before the
            // step. For example, x = SpikeX - 4 falls inside (SpikeX - 5, SpikeX - 3.5) and fires
            // a jump. A click is only sent while running, so nothing is pressed mid-air, and
            // touching a wall also triggers a jump.
            var me = Me;
            float x = me.transform.position.x;
            if (me.animState.Equals(PlayerAIController.AnimationState.isRunning) && ((x > Race.SpikeX - 5f && x < Race.SpikeX - 3.5f) || me.isTouchingWall || (x > Race.StepX - 4f && x < Race.StepX - 2.5f)))
                Click("Canvas/JumpBTN");
        }
        /// <summary>
        /// Calls Drive on every frame before testing the condition, so the player keeps clearing
        /// the course for as long as the test waits. The default limit is 20 s.
        /// </summary>
        static bool RaceUntil(GameRun run, Func<bool> condition, float seconds = 20f) => run.RunUntil(() => { Drive(); return condition(); }, seconds);

        /// <summary>The names of the item objects the bots' items leave in the scene.</summary>
        static IEnumerable<string> ItemsInUse() => StubEngine.Engine.AllGameObjects(false)
            .Where(g => g.name.EndsWith("(Clone)") && g.name != "CannonBase(Clone)" && g.name != "Bam(Clone)" || g.name == "Bubble").Select(g => g.name);

        /// <summary>
        /// The full bot race on Map2: countdown, start places, the player's finish and best place,
        /// the bots' finish, then the return to the lobby.
        /// </summary>
        [Fact]
        public void PlayingWithBotsRacesThreeBotsToTheFlagAndBackToTheLobby()
        {
            // Disposing the run at the end of the test tears down the game host it started.
            using var run = new GameRun();
            ToBotRace(run, "Map2");
            // The bots' draws (their jumps and items) repeat from run to run.
            UnityEngine.Random.InitState(7);
            // An offline race runs under the AI manager, with no networked "Manager" object in the
            // scene.
            Assert.Equal("AI", StaticInfo.gameMode);
            Assert.Null(GameObject.Find("Manager"));
            // The player is always first in playerInRoom, followed by the three bots in order.
            Assert.Equal(new[] { "Racer1", "BOT01", "BOT02", "BOT03" }, Aim.playerInRoom.Select(p => p.name));
            Assert.True(Bot(1).isAI && !Me.isAI);
            // The countdown starts at 5 s and is followed down to 1 s. The racers still stand on
            // their start marks then: the player at x = 2, BOT03 at x = -1.
            Assert.Equal("GAME START IN 5S", run.TextAt("Canvas/Guide/Text"));
            Assert.True(run.RunUntil(() => run.TextAt("Canvas/Guide/Text") == "GAME START IN 1S"));
            Assert.Equal(2f, Me.transform.position.x);
            Assert.Equal(-1f, Bot(3).transform.position.x);
            Started(run);
            Assert.Equal("START", run.TextAt("Canvas/Guide/Text"));

            // Items and jumps only last a few frames, so what was seen is gathered into these sets
            // on every frame of the two waits below.
            var used = new HashSet<string>();
            var jumped = new HashSet<string>();
            // Records a bot as jumping when it is in the jumping state within 2 units of SpikeX -
            // 2, that is, between SpikeX - 4 and SpikeX.
            void Watch()
            {
                used.UnionWith(ItemsInUse());
                foreach (var b in Enumerable.Range(1, 3).Select(Bot))
                    if (b.animState.Equals(PlayerAIController.AnimationState.isJumping) && Math.Abs(b.transform.position.x - (Race.SpikeX - 2)) < 2) jumped.Add(b.name);
            }
            Assert.True(RaceUntil(run, () => { Watch(); return Me.isFinished; }, 40), "the player reaches the flag");
            int place = Me.rank;
            // The stored value for a map is 4 minus the place for places 1 to 3, and 0 otherwise.
            // Place 1 stores 3, place 3 stores 1, place 4 stores 0.
            Assert.Equal(place < 4 ? 4 - place : 0, PlayerPrefs.GetInt("Map2"));
            // The ranking panel's row is chosen by the place, and its text starts with that place
            // number.
            Assert.Equal(place + ". Racer1", Find<Text>("Canvas/RankingPanel/Name/Player" + place + "Name").text);
            Assert.NotNull(run.Find("Canvas/ResultPanel"));
            Assert.NotNull(run.Find("Canvas/ReplayBTN"));
            // The wait goes on after the player's finish until the manager reports the whole race
            // ended.
            Assert.True(run.RunUntil(() => { Watch(); return Aim.isGameEnded; }, 40), "the bots finish too");
            // Each of the three bots jumped at the spike at least once during the race.
            Assert.Equal(new[] { "BOT01", "BOT02", "BOT03" }, jumped.OrderBy(n => n));
            Assert.NotEmpty(used);
            // The four ranks form exactly the set 1 to 4, with no ties and no gaps.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Aim.playerInRoom.Select(p => p.GetComponent<PlayerAIController>().rank).OrderBy(r => r));
            // Every ranking row carries its own number as the prefix, for example "3. " on
            // Player3Name.
            Assert.Equal(4, Enumerable.Range(1, 4).Count(i => run.TextAt("Canvas/RankingPanel/Name/Player" + i + "Name")?.StartsWith(i + ". ") == true));

            // The result panel's main menu button leads back to the lobby scene.
            run.Do("click Canvas/ResultPanel/MainMenuBTN");
            Assert.True(run.RunUntil(() => run.Scene("LobbyAlt")), "back in the lobby");
            // The lobby reopens on the bot panel rather than the main menu, and the shortcut is
            // then cleared to the empty string.
            Assert.True(run.Find("Canvas/BotPanel") != null && run.Find("Canvas/MainMenuPanel") == null, "the lobby opens on the bot panel");
            Assert.Equal("", StaticInfo.shortCut);
        }

        /// <summary>
        /// The stored best place on Map1 is raised by a better finish and kept through a worse one,
        /// and replay reloads the same map.
        /// </summary>
        [Fact]
        public void TheBestPlaceOnAMapIsOnlyEverRaisedAndReplayRunsTheRaceAgain()
        {
            using var run = new GameRun();
            BotRace(run, "Map1");
            // A stored value of 1 (a fourth... no: a third place) is set up front so the first
            // race has something to raise.
            PlayerPrefs.SetInt("Map1", 1);
            // The player is not driven here, so nothing jumps for it; the test waits up to 10 s
            // for a death.
            Assert.True(run.RunUntil(() => Me.animState.Equals(PlayerAIController.AnimationState.isDying), 10), "a death in the first race");
            // Whoever is at the flag first, the test fixes how many racers finished before the player.
            Assert.True(RaceUntil(run, () => { if (Me.transform.position.x > Race.FlagX - 2) Aim.rank = 1; return Me.isFinished; }, 40));
            // Just before the flag the manager's count is forced to 1, so the player takes place
            // 2, and the stored value becomes 4 - 2 = 2, raised from 1.
            Assert.Equal(2, Me.rank);
            Assert.Equal(2, PlayerPrefs.GetInt("Map1"));

            // Replay reloads Map1 with the manager's count back at 0 and the player not finished.
            run.Do("click Canvas/ReplayBTN");
            Assert.True(run.RunUntil(() => Aim != null && Aim.rank == 0 && !Me.isFinished), "the map loads again");
            Assert.True(run.Scene("Map1"));
            Started(run);
            Assert.Equal(0, StaticInfo.tp_death); // the summary's count starts again with the race
            // This time the count is forced to 2, so the player takes place 3. That is worth 1,
            // lower than the stored 2.
            Assert.True(RaceUntil(run, () => { if (Me.transform.position.x > Race.FlagX - 2) Aim.rank = 2; return Me.isFinished; }, 40));
            Assert.Equal(3, Me.rank);
            // The stored 2 stands because a worse result never lowers it.
            Assert.Equal(2, PlayerPrefs.GetInt("Map1"));
        }

        /// <summary>
        /// Calls the bot item handler directly with each item index for BOT01 and checks what each
        /// one does to the bot or its rivals.
        /// </summary>
        [Fact]
        public void BotsUseEveryItemOnTheirRivals()
        {
            using var run = new GameRun();
            BotRace(run, "Map1");
            // A few frames after the start so every racer is in place before items are fired.
            run.Frames(10);
            var bot = Bot(1);
            // The rivals are every racer except BOT01, the player included.
            var others = Aim.playerInRoom.Where(p => p != bot.gameObject).Select(p => p.GetComponent<PlayerAIController>()).ToList();

            // Item 0 (lightning) kills exactly one rival and announces it. The player's kill count
            // stays at 0 because the kill is the bot's.
            Aim.AIUseItem(0, bot.gameObject);
            var struck = others.Single(o => o.animState.Equals(PlayerAIController.AnimationState.isDying));
            Assert.Equal("BOT01 JUST KILLED " + struck.name, run.TextAt("Canvas/Guide/Text"));
            Assert.NotNull(GameObject.Find("LIGHTNING(Clone)"));
            Assert.Equal(0, StaticInfo.tp_kill);

            // Item 1 puts the bot one unit above one of its rivals.
            Aim.AIUseItem(1, bot.gameObject);
            Assert.Contains(others, o => o.transform.position + Vector3.up == bot.transform.position);

            // Item 2 places a saw owned by BOT01 six units behind and three units above a rival.
            Aim.AIUseItem(2, bot.gameObject);
            var saw = GameObject.Find("SAW(Clone)");
            Assert.Equal("BOT01", saw.GetComponent<SawBehaviour>().ownerName);
            Assert.Contains(others, o => o.transform.position - new Vector3(6, -3, 0) == saw.transform.position);

            // Item 3 drops a gift box owned by BOT01 two units behind and one unit above the bot
            // itself.
            Aim.AIUseItem(3, bot.gameObject);
            var box = GameObject.Find("GIFTBOX(Clone)");
            Assert.Equal(bot.transform.position - new Vector3(2, -1, 0), box.transform.position);
            Assert.Equal("BOT01", box.GetComponent<GiftboxBehaviour>().ownerName);

            // Item 4 sets the bot's speed to 1.5 and adds the speed mark under the bot's
            // SpeedMark.
            Aim.AIUseItem(4, bot.gameObject);
            Assert.Equal(1.5f, bot.speed);
            Assert.NotNull(run.Find("BOT01/SpeedMark/SPEED(Clone)"));

            // Item 8 leaves a spike owned by BOT01 two units behind the bot on x.
            Aim.AIUseItem(8, bot.gameObject);
            var spike = GameObject.Find("SPIKE(Clone)");
            Assert.Equal(bot.transform.position.x - 2, spike.transform.position.x);
            Assert.Equal("BOT01", spike.GetComponent<SpikeBehaviour>().ownerName);

            // The bot is moved 10 units back first so the others are ahead of it when the magnet
            // is used.
            bot.transform.position -= new Vector3(10, 0, 0);
            Aim.AIUseItem(6, bot.gameObject);
            Assert.NotNull(run.Find("BOT01/MagnetMark/MAGNET(Clone)"));
            // At least one rival ends up with a negative x velocity, that is, pulled back.
            Assert.True(others.Any(o => o.GetComponent<Rigidbody2D>().velocity.x < 0), "the racers ahead are pulled back");

            // Item 7 puts a bubble on the bot and makes it invincible.
            Aim.AIUseItem(7, bot.gameObject);
            Assert.NotNull(run.Find("BOT01/Bubble"));
            Assert.True(bot.isInvincible);

            // Item 5 leaves the number of item objects in the scene unchanged.
            int items = ItemsInUse().Count();
            Aim.AIUseItem(5, bot.gameObject);
            Assert.Equal(items, ItemsInUse().Count());
        }

        [Fact]
        public void ThePlayersItemsHitTheBotsAndABubbleTakesOneStrike()
        {
            using var run = new GameRun();
            BotRace(run, "Map1");
            // The bots stay at the start (the test holds them): nobody is ahead of the player, the saw has bots to hit.
            foreach (var p in Aim.playerInRoom.Where(p => p != Aim.player)) p.GetComponent<PlayerAIController>().isPausing = true;
            // With the bots held at the start, nobody is ahead of the player, so the magnet is
            // refused: the fail sound plays and the button keeps the item.
            TrollImage = StaticInfo.trollItemDict["MAGNET"];
            Click("Canvas/TrollBTN");
            Assert.Equal("ClickFail", Me.aSource.lastPlayed.name);
            Assert.Equal("MAGNET", TrollImage.name);
            var reached = new HashSet<string>();
            // The teleport target varies from use to use, so 30 tries are made. A racer counts as
            // reached when the player lands one unit above it.
            for (int i = 0; i < 30; i++)
            {
                TrollImage = StaticInfo.trollItemDict["TELE"];
                Click("Canvas/TrollBTN");
                reached.UnionWith(Aim.playerInRoom.Where(p => p.transform.position + Vector3.up == Aim.player.transform.position).Select(p => p.name));
            }
            Assert.Equal(new[] { "BOT01", "BOT02", "BOT03" }, reached.OrderBy(n => n)); // any of the three others
            // The player's lightning raises the player's kill count to 1.
            TrollImage = StaticInfo.trollItemDict["LIGHTNING"];
            Click("Canvas/TrollBTN");
            Assert.Equal(1, StaticInfo.tp_kill);

            // The player's bubble makes the player invincible.
            TrollImage = StaticInfo.trollItemDict["BUBBLE"];
            Click("Canvas/TrollBTN");
            Assert.True(Me.isInvincible);
            var bot = Bot(1).gameObject;
            // The bot's lightning is fired at most 50 times, one frame apart, until the bubble
            // object is gone.
            for (int i = 0; i < 50 && run.Find("Racer1/BUBBLE(Clone)") != null; i++) { Aim.AIUseItem(0, bot); run.Frames(1); }
            // The bubble is gone yet the player is not dying, so the bubble took the strike.
            Assert.Null(run.Find("Racer1/BUBBLE(Clone)"));
            Assert.NotEqual(PlayerAIController.AnimationState.isDying, Me.animState);
            // The invincibility runs out within 3 s once the bubble has popped.
            Assert.True(RaceUntil(run, () => !Me.isInvincible, 3), "the popped bubble leaves 2 s of flashing");
            // Unprotected now, the player dies to a lightning strike within at most 50 more tries.
            for (int i = 0; i < 50 && !Me.animState.Equals(PlayerAIController.AnimationState.isDying); i++) { Aim.AIUseItem(0, bot); run.Frames(1); }
            // The death is counted once, and it is credited to BOT01 in the guide text. The
            // player's kill count stays at 1.
            Assert.Equal(1, StaticInfo.tp_death);
            Assert.Equal("BOT01 JUST KILLED Racer1", run.TextAt("Canvas/Guide/Text"));
            Assert.Equal(1, StaticInfo.tp_kill);

            // Once past the step, the bots held at the start are all behind the player.
            Assert.True(RaceUntil(run, () => Me.transform.position.x > Race.StepX + 5 && Me.animState.Equals(PlayerAIController.AnimationState.isRunning)), "the player gets up the step");
            TrollImage = StaticInfo.trollItemDict["SAW"];
            Click("Canvas/TrollBTN");
            // After use, the button's image is back to the "Blank" sprite.
            Assert.Equal("Blank", TrollImage.name);
            Assert.True(RaceUntil(run, () => StaticInfo.tp_kill > 1, 3), "the saw kills the bots behind");
            // The announcement names the player as the killer of one of the three bots.
            Assert.Matches("^Racer1 JUST KILLED BOT0[123]$", run.TextAt("Canvas/Guide/Text"));
            run.Frames(10);
            // The summary shows the kill count after a "0" prefix; for example, 2 kills read "02".
            Assert.Equal("0" + StaticInfo.tp_kill, Find<Text>("Canvas/ResultPanel/SummaryKill/Text").text);
        }

        // ---------- the tutorial ----------

        static global::Guide Tutor => GameObject.Find("Player")?.GetComponent<global::Guide>();
        /// <summary>
        /// The tutorial's prompt text, which may be absent. Asked handles a null with ?. and a
        /// comparison to true.
        /// </summary>
        static string Says(GameRun run) => run.TextAt("Canvas/Tutorial/Text");

        /// <summary>
        /// Goes from a new account's lobby into the tutorial scene, "Guide".
        /// </summary>
        static void Tutorial(GameRun run)
        {
            run.CreateAccount("Racer1");
            run.Do("click Canvas/MainMenuPanel/SinglePlayerBTN");
            run.Do("click Canvas/SinglePlayerMenu/TutorialBTN");
            Assert.True(run.RunUntil(() => run.Scene("Guide")), "the tutorial loads");
        }
        /// <summary>Waits for the tutorial to ask (its text starts with the words), then reads it for half a second.</summary>
        static void Asked(GameRun run, string words, float seconds = 15f)
        {
            // Matches only the start of the prompt, so longer prompts are named by their first
            // words.
            Assert.True(run.RunUntil(() => Says(run)?.StartsWith(words) == true, seconds), "the tutorial says " + words);
            // 15 frames at a thirtieth of a second each make the half second for reading.
            run.Frames(15);
        }

        /// <summary>
        /// The whole tutorial: each prompt, the player's action on it, and what the helper bot
        /// shows, then replay and quit.
        /// </summary>
        [Fact]
        public void TheTutorialTeachesJumpsAndItemsUpToTheFlagAndQuitsToTheLobby()
        {
            using var run = new GameRun();
            Tutorial(run);
            // The announcement counts down from 3 s, shows START, then is removed from the canvas.
            Assert.Equal("GUIDE START IN 3S", run.TextAt("Canvas/Announcement/Text"));
            Assert.True(run.RunUntil(() => run.TextAt("Canvas/Announcement/Text") == "START"));
            Assert.True(run.RunUntil(() => run.Find("Canvas/Announcement") == null));

            Asked(run, "NOW PRESS JUMP BUTTON");
            // The hand hint appears beside the jump prompt.
            Assert.NotNull(run.Find("Level/USED/tutorial_hand"));
            run.Do("click Canvas/JumpBTN");
            // Host.Scenes.Guide holds the course positions, while global::Guide is the tutorial's
            // player component; the global:: qualifier tells the two apart.
            Assert.True(run.RunUntil(() => Tutor.transform.position.x > Host.Scenes.Guide.StepX + 1 && Tutor.animState.Equals(global::Guide.AnimationState.isRunning), 3), "up the step");
            Assert.True(Tutor.transform.position.y > Host.Scenes.Guide.StepTop);

            Asked(run, "NOW TRY TO GET TROLL ITEMS");
            run.Do("click Canvas/JumpBTN");
            // Jumping into the box takes it away and loads SPEED onto the item button.
            Asked(run, "YOU GOT SPEED UP POWER!");
            Assert.Null(GameObject.Find("MBox"));
            Assert.Equal("SPEED", Find<Image>("Canvas/TrollBTN/Image").sprite.name);
            run.Do("click Canvas/TrollBTN");
            // Using it sets the speed to 1.5 and adds the speed mark under the player.
            Assert.Equal(1.5f, Tutor.speed);
            Assert.NotNull(run.Find("Player/SpeedMark/SPEED(Clone)"));

            Asked(run, "YOU CAN SEE THE SPIKE AHEAD");
            // The tutorial's helper bot, reached through the player component's target.
            var bot = Tutor.target.GetComponent<PlayerAIController>();
            // The bot is shown first clearing the spike, then dying on it without its jump, then
            // being killed by the gift box's glove.
            Assert.True(run.RunUntil(() => bot.transform.position.x > Host.Scenes.Guide.SpikeX + 3, 3), "the bot jumps the spike");
            Asked(run, "OR ELSE");
            Assert.True(run.RunUntil(() => run.TextAt("Canvas/Guide/Text") == "BOT JUST DIED", 3), "without its jump the bot dies on the spike");
            Asked(run, "SAME AS THE GIFTBOX");
            Assert.True(run.RunUntil(() => bot.animState.Equals(PlayerAIController.AnimationState.isDying), 3), "the gift box's glove kills the bot");

            Asked(run, "NOW TRY TO USE SAW BLADE");
            run.Do("click Canvas/TrollBTN");
            // The saw and then the lightning each kill the bot, so the player's kill count reaches
            // 2.
            Assert.True(run.RunUntil(() => run.TextAt("Canvas/Guide/Text") == "Player JUST KILLED BOT", 3), "the saw kills the bot");
            Asked(run, "NOW TRY TO USE LIGHTNING");
            run.Do("click Canvas/TrollBTN");
            Assert.Equal(PlayerAIController.AnimationState.isDying, bot.animState);
            Assert.Equal(2, StaticInfo.tp_kill);
            Asked(run, "NOW TRY TO USE MAGNET");
            float before = bot.transform.position.x;
            run.Do("click Canvas/TrollBTN");
            // The bot is pulled back by more than 2 units within 2 s.
            Assert.True(run.RunUntil(() => bot.transform.position.x < before - 2, 2), "the magnet pulls the bot back");
            Asked(run, "THE OPPONENT HAS THE BUBBLE");
            Asked(run, "THE BUBBLE WILL LAST");
            // While the bubble prompts are shown, the bot has not died.
            Assert.NotEqual(PlayerAIController.AnimationState.isDying, bot.animState);
            Asked(run, "NOW TRY TO USE TELEPORT");
            run.Do("click Canvas/TrollBTN");
            // The teleport leaves the player within 1.5 units of one unit behind the bot.
            Assert.True(Math.Abs(Tutor.transform.position.x - (bot.transform.position.x - 1)) < 1.5f, "the teleport puts the player by the bot");

            Asked(run, "THAT'S ALL YOU NEED TO KNOW");
            Assert.NotNull(run.Find("Canvas/Gratz"));
            // Past the flag the congratulation panel shows and the run pauses.
            Assert.True(run.RunUntil(() => Tutor.isPausing, 2), "the run stops past the flag");
            run.Do("click Canvas/ReplayBTN");
            // Replay restarts the tutorial from x = 0 with the announcement back on screen.
            Assert.True(run.RunUntil(() => run.Find("Canvas/Announcement") != null && Tutor.transform.position.x == 0), "replay starts the tutorial again");
            run.Do("click Canvas/QuitBTN");
            Assert.True(run.RunUntil(() => run.Scene("LobbyAlt")), "quit goes back to the lobby");
            // Quit returns to the lobby with the shortcut cleared to the empty string.
            Assert.Equal("", StaticInfo.shortCut);
        }

        /// <summary>
        /// Jump and item clicks have no effect outside the windows the tutorial opens for them.
        /// </summary>
        [Fact]
        public void TheTutorialIgnoresJumpsAndItemsUntilItAsksForThem()
        {
            using var run = new GameRun();
            Tutorial(run);
            Assert.True(run.RunUntil(() => Tutor.animState.Equals(global::Guide.AnimationState.isRunning)), "the run starts");
            // Before the first prompt, a jump changes nothing and no item counts as used.
            run.Do("click Canvas/JumpBTN");
            run.Do("click Canvas/TrollBTN");
            Assert.Equal(global::Guide.AnimationState.isRunning, Tutor.animState);
            Assert.False(Tutor.isItemUsed);

            // The run stops by itself at the jump zone.
            Assert.True(run.RunUntil(() => Tutor.isPausing), "stopped at the jump zone");
            run.Do("click Canvas/JumpBTN");
            // A jump clicked before the prompt has shown for a moment does not end the pause.
            Assert.True(Tutor.isPausing, "not before the prompt has shown for a moment");
            Asked(run, "NOW PRESS JUMP BUTTON");
            run.Do("click Canvas/JumpBTN");
            Assert.False(Tutor.isPausing);
            // Once past the zone, jumping is disabled again and a further click changes nothing.
            Assert.True(run.RunUntil(() => Tutor.isJumpDisabled && Tutor.animState.Equals(global::Guide.AnimationState.isRunning), 3), "past the zone jumping is off again");
            run.Do("click Canvas/JumpBTN");
            Assert.Equal(global::Guide.AnimationState.isRunning, Tutor.animState);

            Asked(run, "NOW TRY TO GET TROLL ITEMS");
            run.Do("click Canvas/JumpBTN");
            Assert.True(run.RunUntil(() => Find<Image>("Canvas/TrollBTN/Image").sprite.name == "SPEED", 3), "the box gives the speed");
            run.Do("click Canvas/TrollBTN");
            // The speed from the box stays on the button and is not applied until the tutorial
            // asks for it.
            Assert.False(Tutor.isItemUsed, "the item waits for its prompt");
            Assert.Equal(1f, Tutor.speed);
            Assert.Equal("SPEED", Find<Image>("Canvas/TrollBTN/Image").sprite.name);
        }

        /// <summary>
        /// Sound switched off in the lobby's settings stays off in the tutorial.
        /// </summary>
        [Fact]
        public void TheTutorialKeepsTheLobbysSoundSettings()
        {
            using var run = new GameRun();
            run.CreateAccount("Racer1");
            run.Do("click Canvas/TopBarPanel/SettingBTN");
            run.Do("click Canvas/SettingPanel/BGMBTN");
            run.Do("click Canvas/SettingPanel/SFXBTN");
            // Each button flips its setting, stored as the string "OFF".
            Assert.Equal(("OFF", "OFF"), (PlayerPrefs.GetString("BGM"), PlayerPrefs.GetString("SFX")));
            run.Do("click Canvas/TopBarPanel/HomeBTN");
            run.Do("click Canvas/MainMenuPanel/SinglePlayerBTN");
            run.Do("click Canvas/SinglePlayerMenu/TutorialBTN");
            Assert.True(run.RunUntil(() => run.Scene("Guide") && Tutor != null));
            // Two frames give the new scene time to apply the stored settings.
            run.Frames(2);
            // The camera's music source and the player's sound source are both at volume zero.
            Assert.Equal(0f, Camera.main.GetComponent<AudioSource>().volume);
            Assert.Equal(0f, Tutor.aSource.volume);
        }
    }
}
