// The lobby's jobs (scene LobbyAlt): the menus, starting a game, the shop, missions and their countdown, the daily
// spin, the earn-gem offers, the settings and social links, clans and friends, played as the player does against the
// stand-in servers. Other players are rows prepared through the web service and chat clients of the test's own.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using StubEngine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LobbyTests
    {
        const string Notes = "Canvas/NotificationPanel";
        const string Shop = "Canvas/ShopPanel";
        /// <summary>
        /// Skins and Items end with a slash, so a row or child name is appended directly, as in
        /// Skins + "COW".
        /// </summary>
        const string Skins = Shop + "/SkinPanel/ListContainer/Content/";
        const string Items = Shop + "/ItemPanel/";
        const string Missions = "Canvas/MissionPanel";
        const string GemRows = Missions + "/EarnGemTaskPanel/ListContainer/Content/";
        const string ClanPanel = "Canvas/ClanPanel";
        const string ClanInfo = ClanPanel + "/ClanInfoPanel";
        const string Hof = "Canvas/HOFPanel";

        // ---------- helpers ----------

        /// <summary>The account Racer1 in its lobby; the setup steps (if any) prepare the case, then the player logs in again.
        /// Returns once the lobby has loaded the hall of fame (the friends).</summary>
        static void Lobby(GameRun run, params Action<GameRun>[] setup)
        {
            // The account is created first. Setup steps then change its server rows, and LogIn
            // starts a new session that reads them. With no steps, the first session's lobby is
            // used as it is.
            run.CreateAccount("Racer1");
            if (setup.Length > 0)
            {
                foreach (var step in setup) step(run);
                run.LogIn();
            }
            // A non-null friend list is the sign that the lobby finished its hall-of-fame load.
            // Every test waits for it before it clicks anything.
            Assert.True(run.RunUntil(() => StaticInfo.friendList != null), "the lobby loads the hall of fame");
        }

        /// <summary>A player made through the service.</summary>
        static Action<GameRun> NewPlayer(string name, string clan = "$NA", int league = 0) => run => run.Web.Execute(
            "insert into playerInfo (_username,_gold,_gem,_deviceID,_clan,_league) values(@n,0,0,@d,@c,@l)", ("@n", name), ("@d", "dev-" + name), ("@c", clan), ("@l", league));
        /// <summary>
        /// NewPlayer, NewClan and JoinClan return steps that do not run at once. Lobby runs them in
        /// order before logging in again, or a test calls one with (run). A NewPlayer row starts
        /// with 0 gold and 0 gems, and $NA as its clan unless one is given.
        /// </summary>
        static Action<GameRun> NewClan(string name, string leader, int league = 0, string emblem = "1") => run => run.Web.Execute(
            "insert into clanInfo (_name,_leader,_emblem,_league) values(@n,@l,@e,@g)", ("@n", name), ("@l", leader), ("@e", emblem), ("@g", league));
        static Action<GameRun> JoinClan(string player, string clan) => run => run.Web.Execute("update playerInfo set _clan = @c where _username = @p", ("@c", clan), ("@p", player));

        /// <summary>Taps the text field (it opens the on-screen keyboard) and types TEXT on the keyboard, which closes it
        /// and presses the field's confirm button.</summary>
        static void Type(GameRun run, string field, string text)
        {
            run.Do("click " + field);
            // The check ensures the click opened the on-screen keyboard. Otherwise the typed text
            // would have nowhere to go and the test fails here.
            Assert.NotNull(TouchScreenKeyboard.Current);
            run.Do("type keyboard " + text);
        }

        // what the web service holds
        static JArray Bundle(GameRun run) => JArray.Parse(run.Get("device-1/_/DeviceID"));
        /// <summary>
        /// The first row of the first table in the bundle is the player's row: _gold, _gem, _clan,
        /// _fbID, _gcID.
        /// </summary>
        static JToken Saved(GameRun run) => Bundle(run)[0][0];
        /// <summary>
        /// Picks the LIFETIME task row with this action, and also this target when one is given.
        /// First throws if no row matches.
        /// </summary>
        static JToken Task(GameRun run, string action, string target = null) =>
            Bundle(run)[1].First(t => (string)t["_action"] == action && (string)t["_resetTime"] == "LIFETIME" && (target == null || (string)t["_target"] == target));
        static string ClanOf(GameRun run, string player) => (string)JArray.Parse(run.Get("x/" + player + "/SinglePlayer"))[0][0]["_clan"];
        /// <summary>
        /// The tests read index 0 as the members, 1 as the clan row, 2 as the activity log and 3 as
        /// the clan chat.
        /// </summary>
        static JArray ClanRows(GameRun run, string clan) => JArray.Parse(run.Get("x/" + clan + "/ClanInfo"));
        /// <summary>
        /// The fourth part of the hall-of-fame info: playerFriend rows with _sender, _receiver and
        /// _status (YES or NO).
        /// </summary>
        static JArray Friendships(GameRun run) => (JArray)JArray.Parse(run.Get("Racer1/NA/HOFInfo"))[3];

        // what the player sees
        static List<GameObject> Rows(GameRun run, string content) =>
            run.Find(content).transform.Cast<Transform>().Select(t => t.gameObject).Where(g => g.activeSelf && g.name.EndsWith("(Clone)")).ToList();
        static string[] RowTexts(GameRun run, string content, string child = null) =>
            Rows(run, content).Select(g => (child == null ? g.transform : g.transform.Find(child)).GetComponent<Text>().text).ToArray();
        /// <summary>
        /// An object counts as shown when run.Find returns it.
        /// </summary>
        static bool Shown(GameRun run, string path) => run.Find(path) != null;
        /// <summary>
        /// Looks up through Engine.FindPath with its second argument true, unlike Shown, then reads
        /// the button's interactable flag.
        /// </summary>
        static bool Interactable(GameRun run, string path) => Engine.FindPath(path, true).GetComponent<Button>().interactable;
        static string SpriteAt(GameRun run, string path) => run.Find(path).GetComponent<Image>().sprite.name;
        /// <summary>
        /// The name of the last clip played on the main camera's AudioSource, or null if none has
        /// played.
        /// </summary>
        static string Clip => Camera.main.GetComponent<AudioSource>().lastPlayed?.name;

        // ---------- J1 navigation ----------

        /// <summary>The panels open under the canvas (the top bar is always there).</summary>
        static string[] Open(GameRun run) =>
            run.Find("Canvas").transform.Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name != "TopBarPanel").Select(t => t.name).ToArray();

        [Fact]
        public void TheTopBarAndTheMenusOpenTheirPanels()
        {
            using var run = new GameRun();
            Lobby(run);
            // Right after loading only the main menu is open. TopBarPanel is left out of Open
            // because it always shows.
            Assert.Equal(new[] { "MainMenuPanel" }, Open(run));
            run.Do("click Canvas/MainMenuPanel/MultiPlayerBTN");
            Assert.Equal(new[] { "MultiPlayerMenu" }, Open(run));
            // The back button returns to the main menu before the single-player menu is tried.
            run.Do("click Canvas/MultiPlayerMenu/BackBTN");
            run.Do("click Canvas/MainMenuPanel/SinglePlayerBTN");
            Assert.Equal(new[] { "SinglePlayerMenu" }, Open(run));
            run.Do("click Canvas/SinglePlayerMenu/PlayWithBotBTN");
            Assert.Equal(new[] { "BotPanel" }, Open(run));
            // Each top-bar button must leave exactly one panel open. Where a sub-panel is named,
            // the panel must open on it.
            foreach (var (button, panel, inside) in new[]
            {
                ("ClanBTN", "CreateClanPanel", null), ("ShopBTN", "ShopPanel", "SkinPanel"), ("MissionBTN", "MissionPanel", "DailyTaskPanel"),
                ("HOFBTN", "HOFPanel", "TopClanPanel"), ("SettingBTN", "SettingPanel", null), ("HomeBTN", "MainMenuPanel", null),
            })
            {
                run.Do("click Canvas/TopBarPanel/" + button);
                Assert.Equal(new[] { panel }, Open(run));
                if (inside != null) Assert.True(Shown(run, "Canvas/" + panel + "/" + inside), panel + " opens on " + inside);
                // The button just clicked is tinted to this grey, which marks it as the current
                // tab.
                Assert.Equal(new Color32(120, 120, 120, 255), (Color32)run.Find("Canvas/TopBarPanel/" + button).GetComponent<Image>().color);
            }
        }

        // ---------- J2 start a game: the bot race's map ----------

        [Fact]
        public void TappingAnotherBotMapMovesTheMarkAndOnlyTheMarkedMapStartsTheRace()
        {
            using var run = new GameRun();
            Lobby(run);
            const string maps = "Canvas/BotPanel/MapList/";
            run.Do("click Canvas/MainMenuPanel/SinglePlayerBTN");
            run.Do("click Canvas/SinglePlayerMenu/PlayWithBotBTN");
            // The first tap marks Map1. Tapping Map2 moves the mark: Map1's label returns to its
            // name and its outline to black.
            run.Do("click " + maps + "Map1");
            run.Do("click " + maps + "Map2");
            Assert.Equal("Map1", run.TextAt(maps + "Map1/Text"));
            Assert.Equal("TAP AGAIN TO PLAY", run.TextAt(maps + "Map2/Text"));
            Assert.Equal(Color.red, run.Find(maps + "Map2").GetComponent<Outline>().effectColor);
            Assert.Equal(Color.black, run.Find(maps + "Map1").GetComponent<Outline>().effectColor);
            // A few frames pass to show that a first tap loads nothing. Only a second tap on the
            // marked map starts the race.
            run.Frames(5);
            Assert.True(run.Scene("LobbyAlt"), "one tap on each map starts nothing");
            run.Do("click " + maps + "Map2");
            Assert.True(run.RunUntil(() => run.Scene("Map2")), "the second tap on the marked map loads it");
            // The bot race sets the game mode to AI as it loads the map.
            Assert.Equal("AI", StaticInfo.gameMode);
        }

        // ---------- J4 / J5 the shop ----------

        [Theory]
        [InlineData("COW", "Coin", 1000)]
        [InlineData("GARIO", "Gem", 100)]
        public void BuyingASkinChargesItsPriceAndUsingItEquipsIt(string skin, string currency, int price)
        {
            using var run = new GameRun();
            Lobby(run);
            string row = Skins + skin;
            run.Do("click Canvas/TopBarPanel/ShopBTN");
            // Before purchase the row shows its price and currency, and no use button.
            Assert.Equal(price.ToString(), run.TextAt(row + "/Quantity"));
            Assert.True(Shown(run, row + "/" + currency), "the row shows its currency");
            Assert.False(Shown(run, row + "/UseBTN"), "not owned: nothing to use");
            run.Do("click " + row);
            Assert.Equal(skin, run.TextAt(Shop + "/ItemName"));
            Assert.Equal(currency, run.TextAt(Shop + "/BuySkinBTN/Currency"));
            run.Do("click " + Shop + "/BuySkinBTN");
            Assert.Equal(skin, run.TextAt("Canvas/BuySkinConfirmBox/ItemName"));
            Assert.Equal(price.ToString(), run.TextAt("Canvas/BuySkinConfirmBox/Quantity"));
            Assert.True(Shown(run, "Canvas/BuySkinConfirmBox/" + currency));
            run.Do("click Canvas/BuySkinConfirmBox/ConfirmBTN");
            Assert.False(Shown(run, "Canvas/BuySkinConfirmBox"));
            Assert.False(Shown(run, Shop + "/BuySkinBTN"));
            // The account starts with 2000 coins and 1000 gems. COW at 1000 coins leaves 1000 and
            // 1000. GARIO at 100 gems leaves 2000 and 900.
            int gold = currency == "Coin" ? 2000 - price : 2000, gem = currency == "Gem" ? 1000 - price : 1000;
            Assert.Equal((gold.ToString(), gem.ToString()), (run.TextAt("Canvas/TopBarPanel/Coin"), run.TextAt("Canvas/TopBarPanel/Gem")));
            Assert.True(Shown(run, row + "/UseBTN"), "owned: it can be used");
            Assert.False(Shown(run, row + "/Quantity"));
            // The save happens some frames after the click, so the test waits. Bundle part 3 holds
            // the owned items with _item and _type.
            Assert.True(run.RunUntil(() => Bundle(run)[3].Any(i => (string)i["_item"] == skin && (string)i["_type"] == "Character")), "the skin is saved as owned");
            Assert.Equal((gold, gem), ((int)Saved(run)["_gold"], (int)Saved(run)["_gem"]));

            // Using the skin stores it per player under the key "Racer1_Character". It also sets
            // it in the Photon player's custom properties so other players see it.
            run.Do("click " + row + "/UseBTN");
            Assert.Equal(skin, PlayerPrefs.GetString("Racer1_Character"));
            Assert.Equal(skin, PhotonNetwork.player.CustomProperties["Character"]);
            Assert.True(Shown(run, row + "/UsingSkinIndicator"));
            Assert.False(Shown(run, Shop + "/BuySkinBTN"), "an owned skin offers no purchase");
        }

        [Fact]
        public void BuyingATrollItemChargesItAndUsingItEquipsIt()
        {
            using var run = new GameRun();
            Lobby(run);
            run.Do("click Canvas/TopBarPanel/ShopBTN");
            run.Do("click " + Shop + "/ItemBTN");
            // The item shop opens on the saw category, with the saw in use marked.
            Assert.Equal("SAW", run.TextAt(Shop + "/ItemName"));
            Assert.True(Shown(run, Items + "SAWList/Content/SAW/UsingItemIndicator"), "the saw in use is marked");
            // NextBTN swaps the category list, icon and name together, from SAW to BALLOON.
            run.Do("click " + Items + "NextBTN");
            Assert.False(Shown(run, Items + "SAWList"));
            Assert.True(Shown(run, Items + "BALLOONList"), "the next category shows");
            Assert.Equal("BALLOON", SpriteAt(run, Items + "CategoryIcon"));
            Assert.Equal("BALLOON", run.TextAt(Shop + "/ItemName"));

            string row = Items + "BALLOONList/Content/BALLOON2";
            run.Do("click " + row);
            // BALLOON2 costs 300 coins. Buying it takes the purse from 2000 to 1700, as asserted
            // below.
            Assert.Equal(("BALLOON2", "300", "Coin"), (run.TextAt(Shop + "/BuyItemBTN/ItemName"), run.TextAt(Shop + "/BuyItemBTN/Quantity"), run.TextAt(Shop + "/BuyItemBTN/Currency")));
            run.Do("click " + Shop + "/BuyItemBTN");
            Assert.Equal("BALLOON2", SpriteAt(run, "Canvas/BuyItemConfirmBox/Demo"));
            run.Do("click Canvas/BuyItemConfirmBox/ConfirmBTN");
            Assert.False(Shown(run, "Canvas/BuyItemConfirmBox"));
            Assert.Equal("1700", run.TextAt("Canvas/TopBarPanel/Coin"));
            Assert.True(Shown(run, row + "/UseBTN"));
            Assert.True(run.RunUntil(() => Bundle(run)[3].Any(i => (string)i["_item"] == "BALLOON2" && (string)i["_type"] == "BALLOON")), "the item is saved as owned");
            Assert.Equal(1700, (int)Saved(run)["_gold"]);

            run.Do("click " + row + "/UseBTN");
            // The equipped balloon is stored under "Racer1_Balloon" and in the "Balloon" custom
            // property, the same way as a skin.
            Assert.Equal("BALLOON2", PlayerPrefs.GetString("Racer1_Balloon"));
            Assert.Equal("BALLOON2", PhotonNetwork.player.CustomProperties["Balloon"]);
            Assert.True(Shown(run, row + "/UsingItemIndicator"));
            // Going back and forth returns to the balloon category. It now shows the equipped
            // BALLOON2 instead of the category name seen at 297.
            run.Do("click " + Items + "PrevBTN");
            Assert.True(Shown(run, Items + "SAWList"));
            run.Do("click " + Items + "NextBTN");
            Assert.Equal("BALLOON2", run.TextAt(Shop + "/ItemName"));
        }

        [Fact]
        public void TheShopRefusesWhatThePlayerCannotAfford()
        {
            using var run = new GameRun();
            // The purse is set to 100 coins and 10 gems. That is below COW's 1000 coins and
            // GARIO's 100 gems.
            Lobby(run, r => r.Post("update playerInfo set _gold = 100, _gem = 10 where _username = 'Racer1';"));
            // Each refusal leaves both the message box and the confirm box open. Both are closed
            // so the next row starts from the shop itself.
            void Refused(string row, string buy, string box, string currency)
            {
                run.Do("click " + row);
                run.Do("click " + Shop + "/" + buy);
                run.Do("click Canvas/" + box + "/ConfirmBTN");
                // The refusal box shows only the currency that is short, never both.
                Assert.True(Shown(run, "Canvas/NotAbleToBuyMessageBox"), row + " is refused");
                Assert.True(Shown(run, "Canvas/NotAbleToBuyMessageBox/" + currency), "the box names the currency short");
                Assert.False(Shown(run, "Canvas/NotAbleToBuyMessageBox/" + (currency == "Coin" ? "Gem" : "Coin")));
                run.Do("click Canvas/NotAbleToBuyMessageBox/CloseBTN");
                run.Do("click Canvas/" + box + "/CancelBTN");
            }
            run.Do("click Canvas/TopBarPanel/ShopBTN");
            Refused(Skins + "COW", "BuySkinBTN", "BuySkinConfirmBox", "Coin");
            Refused(Skins + "GARIO", "BuySkinBTN", "BuySkinConfirmBox", "Gem");
            run.Do("click " + Shop + "/ItemBTN");
            Refused(Items + "SAWList/Content/SAW2", "BuyItemBTN", "BuyItemConfirmBox", "Coin");
            // Two Next clicks from SAW lead through BALLOON to BUBBLE.
            run.Do("click " + Items + "NextBTN");
            run.Do("click " + Items + "NextBTN");
            Refused(Items + "BUBBLEList/Content/BUBBLE2", "BuyItemBTN", "BuyItemConfirmBox", "Gem");

            Assert.Equal(("100", "10"), (run.TextAt("Canvas/TopBarPanel/Coin"), run.TextAt("Canvas/TopBarPanel/Gem")));
            Assert.False(Shown(run, Items + "BUBBLEList/Content/BUBBLE2/UseBTN"));
            // A few frames pass before checking that nothing was saved, so a late save would still
            // be caught.
            run.Frames(10);
            Assert.Empty(Bundle(run)[3]);
            Assert.Equal((100, 10), ((int)Saved(run)["_gold"], (int)Saved(run)["_gem"]));
        }

        // ---------- J6 missions ----------

        [Fact]
        public void CompletedMissionsPayTheirRewardOnceAndOthersCannotBeClaimed()
        {
            using var run = new GameRun();
            // Completes only the first daily task (lowest _id) and the lifetime PLAY task. The
            // other daily tasks stay unfinished.
            Lobby(run, r => r.Post("update playerTask set _progress = _require where _id = (select min(_id) from playerTask where _username = 'Racer1' and _resetTime = 'DAY');" +
                "update playerTask set _progress = _require where _username = 'Racer1' and _action = 'PLAY' and _resetTime = 'LIFETIME';"));
            const string daily = Missions + "/DailyTaskPanel/ListContainer/Content";
            // The first task is captured before claiming. Its reward and id are used to check the
            // purse and the saved claim.
            var first = StaticInfo.dailyTaskList[0];
            run.Do("click Canvas/TopBarPanel/MissionBTN");
            Assert.Equal(StaticInfo.dailyTaskList.Select(t => t.description), RowTexts(run, daily, "Description"));
            Assert.Equal(StaticInfo.dailyTaskList.Select(t => "[" + t.progress + "/" + t.require + "]"), RowTexts(run, daily, "Progress"));
            // Only the finished first row offers a claimable coin button.
            Assert.Equal(new[] { true, false, false, false }, Rows(run, daily).Select(r => r.transform.Find("Coin").GetComponent<Button>().interactable));
            run.Do("click " + daily + "/DailyMissionPrefab(Clone)/Coin");
            Assert.True(Shown(run, daily + "/DailyMissionPrefab(Clone)/CompleteMask"), "the claimed mission is masked");
            Assert.False(Interactable(run, daily + "/DailyMissionPrefab(Clone)/Coin"));
            // Claiming pays once. The purse becomes 2000 plus that task's reward, and the button
            // is disabled.
            Assert.Equal((2000 + first.reward).ToString(), run.TextAt("Canvas/TopBarPanel/Coin"));
            Assert.True(run.RunUntil(() => (string)Bundle(run)[1].First(t => (int)t["_id"] == first.id)["_claimCheck"] == "YES"), "the claim is saved");
            Assert.Equal(2000 + first.reward, (int)Saved(run)["_gold"]);
            // Back in the lobby the claimed row's mask lies over its CLAIM button.
            run.Do("click Canvas/TopBarPanel/HomeBTN");
            BackToTheLobby(run);
            run.Do("click Canvas/TopBarPanel/MissionBTN");
            // After a new visit to the lobby the mask lies over the button. The click's report
            // says the button is under another object, and the purse is unchanged.
            Assert.Contains("is under", run.Do("click " + daily + "/DailyMissionPrefab(Clone)/Coin"));
            Assert.Equal((2000 + first.reward).ToString(), run.TextAt("Canvas/TopBarPanel/Coin"));

            // An unfinished mission cannot be claimed.
            const string weekly = Missions + "/WeeklyTaskPanel/ListContainer/Content";
            run.Do("click " + Missions + "/WeeklyBTN");
            Assert.True(Shown(run, Missions + "/ResetWeekPanel"));
            // An unfinished weekly mission's claim button is not interactable.
            Assert.Contains("is not interactable", run.Do("click " + weekly + "/WeeklyMissionPrefab(Clone)/Coin"));
            Assert.Equal((2000 + first.reward).ToString(), run.TextAt("Canvas/TopBarPanel/Coin"));

            // A lifetime mission levels up: the reward grows by half, the goal doubles.
            const string lifetime = Missions + "/LifetimeTaskPanel/ListContainer/Content/LifetimeMissionPrefab(Clone)";
            run.Do("click " + Missions + "/LifetimeBTN");
            // The lifetime PLAY task at level 1 stands at [10/10] with a reward of 100.
            Assert.Equal(("PLAY MATCHES", "[10/10]", "100"), (run.TextAt(lifetime + "/Description"), run.TextAt(lifetime + "/Progress"), run.TextAt(lifetime + "/Quantity")));
            // Claiming pays 100 and levels the task up. The goal doubles from 10 to 20, the reward
            // grows by half from 100 to 150, progress stays 10, and claimCheck is reset to NO for
            // the next level.
            run.Do("click " + lifetime + "/Coin");
            Assert.Equal(("[10/20]", "150"), (run.TextAt(lifetime + "/Progress"), run.TextAt(lifetime + "/Quantity")));
            Assert.False(Interactable(run, lifetime + "/Coin"));
            // The coins now include the earlier daily reward plus the 100 from the lifetime claim.
            Assert.Equal((2100 + first.reward).ToString(), run.TextAt("Canvas/TopBarPanel/Coin"));
            Assert.True(run.RunUntil(() => (int)Task(run, "PLAY")["_level"] == 2), "the level-up is saved");
            Assert.Equal((20, 150, "NO"), ((int)Task(run, "PLAY")["_require"], (int)Task(run, "PLAY")["_reward"], (string)Task(run, "PLAY")["_claimCheck"]));
            Assert.Equal(2100 + first.reward, (int)Saved(run)["_gold"]);
            run.Do("click Canvas/TopBarPanel/HomeBTN");
            BackToTheLobby(run);
            run.Do("click Canvas/TopBarPanel/MissionBTN");
            run.Do("click " + Missions + "/LifetimeBTN");
            Assert.Equal(("[10/20]", "150"), (run.TextAt(lifetime + "/Progress"), run.TextAt(lifetime + "/Quantity")));
            // No mask is shown because the next goal of 20 is not yet met.
            Assert.False(Shown(run, lifetime + "/CompleteMask"), "back in the lobby the levelled mission is open at its next goal");

            // The social missions pay gems once done; not yet.
            run.Do("click " + Missions + "/EarnGemBTN");
            // The Facebook mission pays 10 gems once linked. Until then its gem button cannot be
            // pressed.
            Assert.Equal(("CONNECT TO FACEBOOK", "[0/1]", "10"), (run.TextAt(GemRows + "ConnectFBPrefab/Description"), run.TextAt(GemRows + "ConnectFBPrefab/Progress"), run.TextAt(GemRows + "ConnectFBPrefab/Quantity")));
            Assert.Contains("is not interactable", run.Do("click " + GemRows + "ConnectFBPrefab/Gem"));
        }

        [Fact]
        public void TheItemShopBrowsesEveryCategory()
        {
            using var run = new GameRun();
            Lobby(run);
            run.Do("click Canvas/TopBarPanel/ShopBTN");
            run.Do("click " + Shop + "/ItemBTN");
            // NextBTN steps through the categories in this order, starting from SAW.
            foreach (var cat in new[] { "BALLOON", "BUBBLE", "GIFTBOX", "LIGHTNING", "MAGNET", "SPEED", "SPIKE" })
            {
                run.Do("click " + Items + "NextBTN");
                Assert.True(Shown(run, Items + cat + "List"), "the next category is " + cat);
                Assert.Equal(cat, run.TextAt(Shop + "/ItemName"));
            }
        }

        [Fact]
        public void ReopeningTheItemShopShowsTheSawsAgain()
        {
            using var run = new GameRun();
            Lobby(run);
            run.Do("click Canvas/TopBarPanel/ShopBTN");
            run.Do("click " + Shop + "/ItemBTN");
            run.Do("click " + Items + "NextBTN");
            // Leaving and reopening the shop resets the item panel to the saw category, whatever
            // category was open before.
            run.Do("click Canvas/TopBarPanel/HomeBTN");
            run.Do("click Canvas/TopBarPanel/ShopBTN");
            run.Do("click " + Shop + "/ItemBTN");
            Assert.True(Shown(run, Items + "SAWList") && !Shown(run, Items + "BALLOONList"));
            // The name shown is the saw the player has equipped, read from the same per-player
            // preference the shop writes.
            Assert.Equal(PlayerPrefs.GetString("Racer1_Saw"), run.TextAt(Shop + "/ItemName"));
        }

        // ---------- J7 the daily countdown ----------

        static LobbyManager Manager => GameObject.Find("LobbyManager").GetComponent<LobbyManager>();

        [Fact]
        public void AtZeroTheCountdownRenewsTheDailyMissions()
        {
            using var run = new GameRun();
            // Every daily task is done and claimed, so a reset is visible as progress back at 0
            // and claimCheck back at NO.
            Lobby(run, r => r.Post("update playerTask set _progress = _require, _claimCheck = 'YES' where _username = 'Racer1' and _resetTime = 'DAY';"));
            // The ids and the day index are captured before the reset. The reset must keep the
            // same ids and move the day on by one.
            var ids = StaticInfo.dailyTaskList.Select(t => t.id).ToList();
            int day = StaticInfo.dateIndex;
            run.Do("click Canvas/TopBarPanel/MissionBTN");
            const string time = Missions + "/ResetPanel/Time";
            // The log line marks that the server time arrived. The label then shows hours, minutes
            // and seconds, not zero-padded.
            Assert.True(run.RunUntil(() => run.Log.ToString().Contains(" : TIME") && System.Text.RegularExpressions.Regex.IsMatch(run.TextAt(time), @"^\d+:\d+:\d+$")), "the time to the reset shows");
            // Set to YES so the test can see the reset clear it back to NO.
            PlayerPrefs.SetString("DailySpin", "YES");
            // The timer is set to 3 seconds, so the label reads "0:0:2" one second later.
            Manager.timer_h = 0; Manager.timer_m = 0; Manager.timer_s = 3;
            Assert.True(run.RunUntil(() => run.TextAt(time) == "0:0:2"), "it counts down");
            // The service is made unreachable so the reset's first request fails. The reset still
            // completes once it is reachable again.
            run.Unreachable(true);
            Assert.True(run.RunUntil(() => run.Log.ToString().Contains("WWW LOAD SERVER TIME Error")), "the reset's first request fails");
            run.Unreachable(false);
            Assert.True(run.RunUntil(() => Bundle(run)[1].Where(t => (string)t["_resetTime"] == "DAY").All(t => (int)t["_progress"] == 0 && (string)t["_claimCheck"] == "NO")), "at 0:0:0 the daily missions start again");
            var daily = Bundle(run)[1].Where(t => (string)t["_resetTime"] == "DAY").ToList();
            // The daily rows keep their ids after the reset, in the same order.
            Assert.Equal(ids, daily.Select(t => (int)t["_id"]));
            Assert.Equal(ids, StaticInfo.dailyTaskList.Select(t => t.id));
            const string rows = Missions + "/DailyTaskPanel/ListContainer/Content";
            Assert.Equal(StaticInfo.dailyTaskList.Select(t => t.description), RowTexts(run, rows, "Description"));
            Assert.All(RowTexts(run, rows, "Progress"), p => Assert.StartsWith("[0/", p));
            Assert.Equal("NO", PlayerPrefs.GetString("DailySpin"));
            // Every renewed daily task must carry one of these eight descriptions.
            Assert.All(daily, t => Assert.Contains((string)t["_description"], new[] { "PLAY 3 MATCHES", "WIN 1 MATCH", "KILL 5 PLAYERS", "USE 10 ITEMS", "AVOID 5 SPIKES", "USE 3 SAWS", "USE 3 LIGHTNINGS", "TELEPORT 3 TIMES" }));
            // After the reset the timer is refilled with a non-zero time from the server.
            Assert.True(run.RunUntil(() => Manager.timer_h + Manager.timer_m + Manager.timer_s > 0), "the next reset's time comes from the server");
            // The day index advances by one and wraps after 6, for example 6 becomes 0.
            Assert.Equal((day + 1) % 7, StaticInfo.dateIndex);
        }

        // ---------- J8 the daily spin ----------

        [Fact]
        public void TheDailySpinComesOnceAllDailyMissionsAreDoneAndPaysOnce()
        {
            using var run = new GameRun();
            Lobby(run);
            run.Do("click Canvas/TopBarPanel/MissionBTN");
            Assert.False(Shown(run, "Canvas/SlotPanel"), "no spin while daily missions are open");

            // All daily tasks are completed on the server. LogIn then makes the lobby read them,
            // which brings up the wheel.
            run.Post("update playerTask set _progress = _require where _username = 'Racer1' and _resetTime = 'DAY';");
            run.LogIn();
            run.Do("click Canvas/TopBarPanel/MissionBTN");
            Assert.True(Shown(run, "Canvas/SlotPanel"), "all daily missions done: the wheel shows");
            run.Do("click Canvas/SlotPanel/SpinBTN");
            Assert.Equal("Spin", Clip);
            // A longer limit of 30 is given because the wheel must spin and stop before it pays.
            Assert.True(run.RunUntil(() => Shown(run, Notes + "/SpinMessagePrefab(Clone)"), 30), "the wheel stops and pays");
            Assert.False(Shown(run, "Canvas/SlotPanel"));
            string reward = Manager.spinReward;
            // The reward string is a number followed by one letter. For "50C", n is 50, and the C
            // makes it coins, so the purse goes to 2050 coins.
            int n = int.Parse(reward.Substring(0, reward.Length - 1));
            bool coins = reward.EndsWith("C");
            Assert.Equal("GRATZ!\nYOU JUST GOT " + n + (coins ? " COINS" : " GEMS"), run.TextAt(Notes + "/SpinMessagePrefab(Clone)/Text"));
            Assert.Equal(((coins ? 2000 + n : 2000).ToString(), (coins ? 1000 : 1000 + n).ToString()), (run.TextAt("Canvas/TopBarPanel/Coin"), run.TextAt("Canvas/TopBarPanel/Gem")));
            Assert.True(run.RunUntil(() => (int)Saved(run)[coins ? "_gold" : "_gem"] == (coins ? 2000 : 1000) + n), "the reward is saved");

            run.Do("click " + Notes + "/SpinMessagePrefab(Clone)/CloseBTN");
            run.Do("click Canvas/TopBarPanel/MissionBTN");
            // After the paid spin, the wheel stays hidden when the missions open again.
            Assert.False(Shown(run, "Canvas/SlotPanel"), "one spin a day");
        }

        // ---------- J9 / J10 earning gems: the video and the offer wall ----------

        [Fact]
        public void AWatchedVideoPaysFiveGems()
        {
            using var run = new GameRun();
            Lobby(run);
            run.Do("click Canvas/TopBarPanel/MissionBTN");
            run.Do("click " + Missions + "/EarnGemBTN");
            run.Do("click " + Missions + "/EarnGemTaskPanel/WatchAdsBTN");
            Assert.True(run.RunUntil(() => Shown(run, Notes + "/SpinMessagePrefab(Clone)")), "the video's reward is told");
            Assert.Equal("GRATZ!\nYOU JUST GOT 5 GEMS", run.TextAt(Notes + "/SpinMessagePrefab(Clone)/Text"));
            // Each video pays 5 gems: 1000 becomes 1005, and a second video makes 1010.
            Assert.Equal("1005", run.TextAt("Canvas/TopBarPanel/Gem"));
            Assert.True(run.RunUntil(() => (int)Saved(run)["_gem"] == 1005), "the gems are saved");

            // A second video's notice waits beside the first: closing one leaves the other shown.
            run.Do("click " + Missions + "/EarnGemTaskPanel/WatchAdsBTN");
            Assert.True(run.RunUntil(() => run.TextAt("Canvas/TopBarPanel/Gem") == "1010"), "the second video pays");
            run.Do("click " + Notes + "/SpinMessagePrefab(Clone)/CloseBTN");
            // Frames run so a closed notice is really gone before the panel is checked.
            run.Frames(2);
            Assert.True(Shown(run, Notes + "/SpinMessagePrefab(Clone)/CloseBTN"), "the second notice is still shown");
            run.Do("click " + Notes + "/SpinMessagePrefab(Clone)/CloseBTN");
            run.Frames(2);
            // The panel hides only with the last notice, not with the first.
            Assert.False(Shown(run, Notes), "the panel hides with the last notice");
        }

        /// <summary>Back in the lobby after another scene (the tutorial, quitted at once), as after any match.</summary>
        static void BackToTheLobby(GameRun run)
        {
            // The tutorial goes through a real scene change and back, as a match does. Tests use
            // this to check what survives a return to the lobby.
            run.Do("click Canvas/MainMenuPanel/SinglePlayerBTN");
            run.Do("click Canvas/SinglePlayerMenu/TutorialBTN");
            Assert.True(run.RunUntil(() => run.Scene("Guide")), "the tutorial loads");
            run.Do("click Canvas/QuitBTN");
            Assert.True(run.RunUntil(() => run.Scene("LobbyAlt")), "back in the lobby");
            // A few frames let the lobby finish loading before the caller clicks anything.
            run.Frames(3);
        }

        [Fact]
        public void OfferWallRewardsArriveAsGemsOnce()
        {
            using var run = new GameRun();
            Lobby(run);
            BackToTheLobby(run);
            run.Do("click Canvas/TopBarPanel/MissionBTN");
            run.Do("click " + Missions + "/EarnGemBTN");
            run.Do("click " + Missions + "/EarnGemTaskPanel/OfferWallBTN");
            // The wall is shown when its content appears in the log. It pays nothing until an
            // award arrives.
            Assert.True(run.RunUntil(() => run.Log.ToString().Contains("Tapjoy content show: InAppStore")), "the wall shows");
            run.Frames(10);
            Assert.False(Shown(run, Notes), "no offer done, no gems");
            // An award of 25 arrives as gems: 1000 becomes 1025.
            TapjoyUnity.Tapjoy.AwardForTest(25);
            Assert.True(run.RunUntil(() => Shown(run, Notes + "/SpinMessagePrefab(Clone)")), "the offer wall's balance arrives");
            Assert.Equal("GRATZ!\nYOU JUST GOT 25 GEMS", run.TextAt(Notes + "/SpinMessagePrefab(Clone)/Text"));
            Assert.Equal("1025", run.TextAt("Canvas/TopBarPanel/Gem"));
            run.Do("click " + Notes + "/SpinMessagePrefab(Clone)/CloseBTN");
            // Many frames pass after the notice closes, to show the award is paid once and not
            // again.
            run.Frames(200);
            Assert.Equal("1025", run.TextAt("Canvas/TopBarPanel/Gem"));
            Assert.Equal(1025, (int)Saved(run)["_gem"]);
        }

        // ---------- J12 sound ----------

        [Fact]
        public void SoundSettingsAreKeptForTheNextSession()
        {
            using var run = new GameRun();
            Lobby(run);
            const string settings = "Canvas/SettingPanel/";
            run.Do("click Canvas/TopBarPanel/SettingBTN");
            run.Do("click " + settings + "BGMBTN");
            run.Do("click " + settings + "SFXBTN");
            Assert.Equal(("BGM OFF", "SFX OFF"), (run.TextAt(settings + "BGMBTN/Text"), run.TextAt(settings + "SFXBTN/Text")));
            // BGM off silences the camera's AudioSource.
            Assert.Equal(0f, Camera.main.GetComponent<AudioSource>().volume);

            // A new session reads the saved preferences, so both switches stay off.
            run.LogIn();
            run.Do("click Canvas/TopBarPanel/SettingBTN");
            Assert.Equal(("BGM OFF", "SFX OFF"), (run.TextAt(settings + "BGMBTN/Text"), run.TextAt(settings + "SFXBTN/Text")));
            Assert.Equal(0f, Camera.main.GetComponent<AudioSource>().volume);
            run.Do("click " + settings + "BGMBTN");
            run.Do("click " + settings + "SFXBTN");
            Assert.Equal(("BGM ON", "SFX ON"), (run.TextAt(settings + "BGMBTN/Text"), run.TextAt(settings + "SFXBTN/Text")));
            Assert.Equal(1f, Camera.main.GetComponent<AudioSource>().volume);
            // Turning them back on stores ON for both keys.
            Assert.Equal(("ON", "ON"), (PlayerPrefs.GetString("BGM"), PlayerPrefs.GetString("SFX")));
        }

        // ---------- J13 / J14 social accounts ----------

        /// <summary>The device's Facebook user (the sign-in settings) and other settings (NAME, VALUE pairs) for one test;
        /// cleared and signed out at its end.</summary>
        sealed class FacebookUser : IDisposable
        {
            /// <summary>
            /// The NAME and VALUE pairs, kept so Dispose can clear the same variables.
            /// </summary>
            readonly string[] settings;
            public FacebookUser(string id, params string[] settings)
            {
                Environment.SetEnvironmentVariable("FB_USER_ID", id);
                Environment.SetEnvironmentVariable("FB_USER_NAME", "Facebook " + id);
                this.settings = settings;
                // The settings are read two at a time: settings[i] is a variable's name and
                // settings[i + 1] its value.
                for (int i = 0; i < settings.Length; i += 2) Environment.SetEnvironmentVariable(settings[i], settings[i + 1]);
            }
            /// <summary>
            /// Dispose clears every variable set here and logs out of Facebook, so the next test
            /// starts signed out. It is declared after the GameRun, so it is disposed before it.
            /// </summary>
            public void Dispose()
            {
                Environment.SetEnvironmentVariable("FB_USER_ID", null);
                Environment.SetEnvironmentVariable("FB_USER_NAME", null);
                for (int i = 0; i < settings.Length; i += 2) Environment.SetEnvironmentVariable(settings[i], null);
                Facebook.Unity.FB.LogOut();
            }
        }

        [Fact]
        public void LinkingFacebookCompletesItsGemMissionAndUnlinkingForgetsIt()
        {
            using var run = new GameRun();
            using var fb = new FacebookUser("fb-1");
            Lobby(run);
            const string button = "Canvas/SettingPanel/FBBTN";
            run.Do("click Canvas/TopBarPanel/SettingBTN");
            Assert.Equal("CONNECT WITH FB", run.TextAt(button + "/Text"));
            // With the service unreachable the check fails, and the button must become
            // interactable again.
            run.Unreachable(true);
            run.Do("click " + button);
            Assert.True(run.RunUntil(() => Interactable(run, button)), "a failed check gives the button back");
            run.Unreachable(false);
            // With the service back, this click leaves the label unchanged. The next click brings
            // the linked notice.
            run.Do("click " + button);
            Assert.Equal("CONNECT WITH FB", run.TextAt(button + "/Text"));
            run.Do("click " + button);
            Assert.True(run.RunUntil(() => Shown(run, Notes + "/SocialAccountLinkedPrefab(Clone)")), "the link is confirmed");
            Assert.StartsWith("YOUR GAME ACCOUNT IS NOW LINKED TO THIS FACEBOOK ACCOUNT", run.TextAt(Notes + "/SocialAccountLinkedPrefab(Clone)/Social"));
            Assert.Equal("CONNECTED", run.TextAt(button + "/Text"));
            Assert.True(Interactable(run, button));
            // Linking stores the Facebook id on the account and sets the Facebook gem mission's
            // progress to 1.
            Assert.True(run.RunUntil(() => (string)Saved(run)["_fbID"] == "fb-1"), "the account keeps the Facebook id");
            Assert.Equal(1, (int)Task(run, "SOCIALCONNECT", "FACEBOOK")["_progress"]);

            run.Do("click " + Notes + "/SocialAccountLinkedPrefab(Clone)/CloseBTN");
            Assert.Null(Engine.FindPath(Notes + "/SocialAccountLinkedPrefab(Clone)", true));
            run.Do("click Canvas/TopBarPanel/MissionBTN");
            run.Do("click " + Missions + "/EarnGemBTN");
            Assert.Equal(("CONNECTED TO FACEBOOK", "[1/1]"), (run.TextAt(GemRows + "ConnectFBPrefab/Description"), run.TextAt(GemRows + "ConnectFBPrefab/Progress")));
            run.Do("click " + GemRows + "ConnectFBPrefab/Gem");
            Assert.True(Shown(run, GemRows + "ConnectFBPrefab/CompleteMask"));
            Assert.False(Interactable(run, GemRows + "ConnectFBPrefab/Gem"));
            // The claim pays the mission's 10 gems: 1000 becomes 1010.
            Assert.Equal("1010", run.TextAt("Canvas/TopBarPanel/Gem"));
            Assert.True(run.RunUntil(() => (string)Task(run, "SOCIALCONNECT", "FACEBOOK")["_claimCheck"] == "YES"), "the claim is saved");
            Assert.Equal(1010, (int)Saved(run)["_gem"]);

            run.Do("click Canvas/TopBarPanel/SettingBTN");
            run.Do("click " + button);
            // Clicking the connected button unlinks the account. The label returns to its first
            // text and the stored FBID becomes an empty string.
            Assert.Equal("CONNECT WITH FB", run.TextAt(button + "/Text"));
            Assert.Equal("", PlayerPrefs.GetString("FBID"));
        }

        [Fact]
        public void LinkingGameCenterSavesItsIdAndCompletesItsGemMission()
        {
            using var run = new GameRun();
            // The variable is set before the lobby loads so sign-in picks it up. The finally block
            // clears it and disconnects so later tests start without it.
            Environment.SetEnvironmentVariable("GP_USER_ID", "gc-1");
            try
            {
                Lobby(run);
                run.Do("click Canvas/TopBarPanel/SettingBTN");
                run.Do("click Canvas/SettingPanel/GCBTN");
                Assert.True(run.RunUntil(() => (string)Saved(run)["_gcID"] == "gc-1"), "the account keeps the Game Center id");
                Assert.Equal(1, (int)Task(run, "SOCIALCONNECT", "GAMECENTER")["_progress"]);
                Assert.Equal("CONNECTED", run.TextAt("Canvas/SettingPanel/GCBTN/Text"));
            }
            finally { Environment.SetEnvironmentVariable("GP_USER_ID", null); UM_GameServiceManager.Instance.Disconnect(); }
        }

        [Fact]
        public void AFacebookIdLinkedToAnotherAccountOffersToLoadThatAccount()
        {
            using var run = new GameRun();
            using var fb = new FacebookUser("fb-1");
            Lobby(run);
            NewPlayer("Other1")(run);
            // Other1 already holds fb-1, and 555 gold to tell the accounts apart after the switch.
            run.Post("update playerInfo set _fbID = 'fb-1', _gold = 555 where _username = 'Other1';");
            run.Do("click Canvas/TopBarPanel/SettingBTN");
            run.Do("click Canvas/SettingPanel/FBBTN");
            Assert.True(run.RunUntil(() => Shown(run, Notes + "/SocialAccountExistPrefab")), "the player is told the id is taken");
            Assert.Equal("Other1", run.TextAt(Notes + "/SocialAccountExistPrefab/Account"));
            Assert.Equal("THIS FACEBOOK ACCOUNT HAS BEEN LINKED TO ANOTHER GAME ACCOUNT", run.TextAt(Notes + "/SocialAccountExistPrefab/Social"));
            run.Frames(10);
            // While the offer is open, Racer1's own account stays unlinked.
            Assert.Equal("", (string)Saved(run)["_fbID"]);

            run.Do("click " + Notes + "/SocialAccountExistPrefab/LoadBTN");
            // Loading the other account restarts from the login scene, then reaches the lobby as
            // Other1 with its 555 coins.
            Assert.True(run.RunUntil(() => run.Scene("Login")), "the game starts again");
            Assert.True(run.RunUntil(() => run.Scene("LobbyAlt")), "with the other account");
            Assert.Equal("Other1", StaticInfo.playerName);
            run.Frames(2);
            Assert.Equal("555", run.TextAt("Canvas/TopBarPanel/Coin"));
        }

        [Fact]
        public void LikingAndFollowingEarnTheirGemsOnceThePlayerIsBackInTheGame()
        {
            using var run = new GameRun();
            // The extra settings make the Facebook user a liker of the page and set up a Twitter
            // user who follows it. Both are confirmed when the player returns to the game.
            using var fb = new FacebookUser("fb-1", "FB_USER_LIKES", "YOUR_PAGE_ID", "TW_USER_ID", "tw-1", "TW_FOLLOWERS", "examplestudio:tw-1");
            Lobby(run);
            run.Do("click Canvas/TopBarPanel/MissionBTN");
            run.Do("click " + Missions + "/EarnGemBTN");
            run.Do("click " + GemRows + "ConnectTWPrefab/LoginTWBTN");
            run.Do("click " + GemRows + "LikeFBPrefab/LikeFBBTN");
            // The first clicks only link the two accounts. Their gem buttons stay disabled until
            // liking and following are confirmed.
            Assert.True(run.RunUntil(() => PlayerPrefs.GetString("TWID") == "tw-1" && PlayerPrefs.GetString("FBID") == "fb-1"), "liking and following need the accounts linked first");
            Assert.False(Interactable(run, GemRows + "LikeFBPrefab/Gem"));
            run.Do("click " + GemRows + "LikeFBPrefab/LikeFBBTN");
            run.Do("click " + GemRows + "FollowTWPrefab/FollowTWBTN");
            Assert.True(run.RunUntil(() => Interactable(run, GemRows + "LikeFBPrefab/Gem") && Interactable(run, GemRows + "FollowTWPrefab/Gem")), "back in the game, both are confirmed");
            run.Do("click " + GemRows + "LikeFBPrefab/Gem");
            run.Do("click " + GemRows + "FollowTWPrefab/Gem");
            // Each claim pays 10 gems: 1000 + 10 + 10 = 1020.
            Assert.Equal("1020", run.TextAt("Canvas/TopBarPanel/Gem"));
            Assert.True(run.RunUntil(() => (string)Task(run, "SOCIALLIKE")["_claimCheck"] == "YES" && (string)Task(run, "SOCIALFOLLOW")["_claimCheck"] == "YES"), "the claims are saved");
            Assert.Equal(1020, (int)Saved(run)["_gem"]);
        }

        [Fact]
        public void TheFacebookBoardListsTheFriendsWhoHaveAccounts()
        {
            using var run = new GameRun();
            using var fb = new FacebookUser("fb-1", "FB_USER_FRIENDS", "fb-2,fb-3,fb-4");
            // Pal1 (fb-2, league 5) and Pal2 (fb-4, league 10) have accounts. fb-3 has none, so
            // the board lists Pal2, Pal1, then Racer1 with league 0.
            Lobby(run, NewPlayer("Pal1", league: 5), NewPlayer("Pal2", league: 10),
                r => r.Post("update playerInfo set _fbID = 'fb-2' where _username = 'Pal1';update playerInfo set _fbID = 'fb-4' where _username = 'Pal2';"));
            run.Do("click Canvas/TopBarPanel/SettingBTN");
            // Facebook is linked first so the board has friends to match.
            run.Do("click Canvas/SettingPanel/FBBTN");
            run.Do("click Canvas/TopBarPanel/HOFBTN");
            run.Do("click " + Hof + "/FBFriendsBTN");
            Assert.True(run.RunUntil(() => RowTexts(run, Hof + "/TopFBFriendPanel/ListContainer/Content", "Name").SequenceEqual(new[] { "Pal2", "Pal1", "Racer1" })), "the board lists the player and the friends with an account, highest score first");
        }

        // ---------- J15 clans: create, view, chat ----------

        [Fact]
        public void CreatingAClanCostsGoldAndMakesThePlayerItsLeader()
        {
            using var run = new GameRun();
            Lobby(run);
            run.Do("click Canvas/TopBarPanel/ClanBTN");
            // One Next step moves the emblem from 1 to 2. Both the clan panel and the saved clan
            // row use that emblem.
            run.Do("click Canvas/CreateClanPanel/NextEmblemBTN");
            Assert.Equal("2", SpriteAt(run, "Canvas/CreateClanPanel/Emblem"));
            Type(run, "Canvas/CreateClanPanel/ClanName", "TEAM1");
            Assert.True(Shown(run, "Canvas/CreateClanConfirmBox"), "the name asks for confirmation");
            run.Do("click Canvas/CreateClanConfirmBox/ConfirmBTN");
            Assert.True(run.RunUntil(() => run.TextAt("Canvas/CreateClanDoneMessageBox/Text") == "CLAN TEAM1 HAS BEEN CREATED!"), "the clan is created");
            Assert.False(Shown(run, "Canvas/CreateClanPanel"));
            // A new clan has one member out of 50, and its creator is the leader with the leader
            // buttons.
            Assert.Equal(("CLAN : TEAM1", "LEADER : Racer1", "TOTAL MEMBER : 1/50"), (run.TextAt(ClanInfo + "/Name"), run.TextAt(ClanInfo + "/Leader"), run.TextAt(ClanInfo + "/Member")));
            Assert.Equal("2", SpriteAt(run, ClanInfo + "/Emblem"));
            foreach (var b in new[] { "InviteBTN", "KickBTN", "AppointBTN" }) Assert.True(Shown(run, ClanPanel + "/ClanButtonGroup/" + b), "the leader may " + b);
            Assert.EndsWith("CLAN TEAM1 HAS BEEN CREATED.", Assert.Single(RowTexts(run, ClanPanel + "/ClanLogPanel/LogView/Content", "Activity")));

            var clan = ClanRows(run, "TEAM1");
            Assert.Equal(("Racer1", "2"), ((string)clan[1][0]["_leader"], (string)clan[1][0]["_emblem"]));
            Assert.Equal("Racer1", (string)Assert.Single(clan[0])["_username"]);
            // Creating the clan costs 500 gold: 2000 becomes 1500. The player's row now names the
            // clan.
            Assert.Equal((1500, "TEAM1"), ((int)Saved(run)["_gold"], (string)Saved(run)["_clan"]));
        }

        [Fact]
        public void ClanCreationRefusesBadOrTakenNamesAndAShortPurse()
        {
            using var run = new GameRun();
            Lobby(run, NewPlayer("Boss1", "Taken1"), NewClan("Taken1", "Boss1"));
            void Refused(string name, string message)
            {
                Type(run, "Canvas/CreateClanPanel/ClanName", name);
                run.Do("click Canvas/CreateClanConfirmBox/ConfirmBTN");
                Assert.True(run.RunUntil(() => run.TextAt("Canvas/CreateClanErrorMessageBox/Text") == message), name + ": " + message);
                run.Do("click Canvas/CreateClanErrorMessageBox/CloseBTN");
            }
            run.Do("click Canvas/TopBarPanel/ClanBTN");
            // Names must be 4 to 12 characters without special characters: "abc" has 3 and the
            // 13-letter name is too long. An existing clan's name is refused last.
            Refused("abc", "CLAN NAME MUST HAVE AT LEAST 4 CHARACTERS!");
            Refused("ABCDEFGHIJKLM", "CLAN NAME CAN NOT HAVE MORE THAN 12 CHARACTERS!");
            Refused("ab$cd", "CLAN NAME CAN NOT CONTAIN SPECIAL CHARACTERS!");
            Refused("Taken1", "CLAN NAME IS NOT AVAILABLE!");
            Assert.True(Shown(run, "Canvas/CreateClanPanel"));
            Assert.Equal("$NA", StaticInfo.clan);
            // None of the refusals changes the existing clan, the player's clan or the gold.
            Assert.Equal(("Boss1", "$NA", 2000), ((string)ClanRows(run, "Taken1")[1][0]["_leader"], (string)Saved(run)["_clan"], (int)Saved(run)["_gold"]));

            // 499 gold is one short of the 500 a clan costs.
            run.Post("update playerInfo set _gold = 499 where _username = 'Racer1';");
            run.LogIn();
            run.Do("click Canvas/TopBarPanel/ClanBTN");
            Refused("TEAM1", "NOT ENOUGH GOLD TO CREATE CLAN!");
            run.Frames(10);
            // The refused creation leaves no clan row.
            Assert.Empty(ClanRows(run, "TEAM1")[1]);
        }

        [Fact]
        public void ARefusedClanNameCostsNoGold()
        {
            using var run = new GameRun();
            Lobby(run, NewPlayer("Boss1", "Taken1"), NewClan("Taken1", "Boss1"));
            run.Do("click Canvas/TopBarPanel/ClanBTN");
            Type(run, "Canvas/CreateClanPanel/ClanName", "Taken1");
            run.Do("click Canvas/CreateClanConfirmBox/ConfirmBTN");
            Assert.True(run.RunUntil(() => Shown(run, "Canvas/CreateClanErrorMessageBox")), "the name is taken");
            run.Do("click Canvas/CreateClanErrorMessageBox/CloseBTN");
            run.Unreachable(true);
            Type(run, "Canvas/CreateClanPanel/ClanName", "TEAM3");
            run.Do("click Canvas/CreateClanConfirmBox/ConfirmBTN");
            Assert.True(run.RunUntil(() => Shown(run, "Canvas/CreateClanErrorMessageBox")), "a request that fails is refused too");
            run.Unreachable(false);
            // Neither the taken name nor the failed request changes the clan or the gold.
            Assert.Equal(("$NA", 2000), (StaticInfo.clan, StaticInfo.gold));
            run.Do("click Canvas/CreateClanErrorMessageBox/CloseBTN");
            Type(run, "Canvas/CreateClanPanel/ClanName", "TEAM2");
            run.Do("click Canvas/CreateClanConfirmBox/ConfirmBTN");
            Assert.True(run.RunUntil(() => (string)Saved(run)["_clan"] == "TEAM2"), "another name is free");
            // Only the successful creation charges: 2000 becomes 1500 once.
            Assert.Equal(1500, (int)Saved(run)["_gold"]);
            Assert.True(run.RunUntil(() => run.TextAt("Canvas/TopBarPanel/Coin") == "1500"), "the top bar shows the gold paid");
        }

        [Fact]
        public void AMemberSeesTheClanAndChatsWithIt()
        {
            using var run = new GameRun();
            // Boss1 leads TEAM with league 50 and Racer1 joins it. The activity log and clan chat
            // are filled beforehand so the panel has rows to show.
            Lobby(run, NewClan("TEAM", "Boss1", 0, "3"), NewPlayer("Boss1", "TEAM", 50), JoinClan("Racer1", "TEAM"), r => r.Post(
                "insert into activityLog (_clan,_username,_activity) values('TEAM','$NA','Racer1 HAS JOINED');" +
                "insert into clanChat (_clan,_username,_content) values('TEAM','Boss1','welcome');" +
                "insert into clanChat (_clan,_username,_content) values('TEAM','#SYSTEM','Racer1 HAS JOINED!');"));
            var boss = Peer.Join(run, "Boss1", "TEAM");
            const string chat = ClanPanel + "/ClanLogPanel/ChatView/Content";
            run.Do("click Canvas/TopBarPanel/ClanBTN");
            // Two members; the total score of 50 comes from Boss1's league. Calling LoadClanInfo
            // again must not change it.
            Assert.Equal(("CLAN : TEAM", "LEADER : Boss1", "TOTAL MEMBER : 2/50", "TOTAL SCORE : 50"),
                (run.TextAt(ClanInfo + "/Name"), run.TextAt(ClanInfo + "/Leader"), run.TextAt(ClanInfo + "/Member"), run.TextAt(ClanInfo + "/Score")));
            Manager.LoadClanInfo();
            Assert.Equal("TOTAL SCORE : 50", run.TextAt(ClanInfo + "/Score"));
            Assert.Equal("3", SpriteAt(run, ClanInfo + "/Emblem"));
            foreach (var b in new[] { "InviteBTN", "KickBTN", "AppointBTN" }) Assert.False(Shown(run, ClanPanel + "/ClanButtonGroup/" + b), "only the leader may " + b);
            Assert.EndsWith("Racer1 HAS JOINED", Assert.Single(RowTexts(run, ClanPanel + "/ClanLogPanel/LogView/Content", "Activity")));
            // Chat rows show "name : text". The #SYSTEM sender shows as SYSTEM.
            Assert.Equal(new[] { "Boss1 : welcome", "SYSTEM : Racer1 HAS JOINED!" }, RowTexts(run, chat));
            run.Do("click " + ClanPanel + "/ClanButtonGroup/MemberBTN");
            Assert.Equal(new[] { "Boss1", "Racer1" }, RowTexts(run, ClanPanel + "/ClanMemberPanel/ListContainer/Content", "Name"));
            run.Do("click " + ClanPanel + "/ClanButtonGroup/InfoBTN");

            Type(run, ClanPanel + "/ClanLogPanel/ChatInput", "hello clan");
            Assert.Equal("Racer1 : hello clan", RowTexts(run, chat).Last());
            // After sending, the input field goes back to its placeholder text.
            Assert.Equal("Say something ...", run.TextAt(ClanPanel + "/ClanLogPanel/ChatInput"));
            Assert.True(run.RunUntil(() => boss.Channel.Contains("TEAM Racer1: hello clan")), "the clan hears it");
            Assert.True(run.RunUntil(() => ClanRows(run, "TEAM")[3].Any(r => (string)r["_username"] == "Racer1" && (string)r["_content"] == "hello clan")), "the message is kept");

            boss.Client.PublishMessage("TEAM", "hi racer");
            // The count reaches 2 because the peer's Channel also records Boss1's own published
            // message.
            Assert.True(run.RunUntil(() => RowTexts(run, chat).Last() == "Boss1 : hi racer" && boss.Channel.Count == 2), "the clan's message shows");

            int rows = RowTexts(run, chat).Length, heard = boss.Channel.Count;
            // Sending an empty message plays ClickFail and sends nothing. The chat rows and what
            // the clan hears stay the same.
            Type(run, ClanPanel + "/ClanLogPanel/ChatInput", "");
            Assert.Equal("ClickFail", Clip);
            run.Frames(10);
            Assert.Equal(rows, RowTexts(run, chat).Length);
            Assert.Equal(heard, boss.Channel.Count);

            // Quotes and a backslash must be stored exactly as typed.
            Type(run, ClanPanel + "/ClanLogPanel/ChatInput", @"it's ""GG"" \o/");
            Assert.True(run.RunUntil(() => ClanRows(run, "TEAM")[3].Any(r => (string)r["_content"] == @"it's ""GG"" \o/")), "a message with quotes is kept as typed");
        }

        // ---------- J16 clan membership ----------

        const string Group = ClanPanel + "/ClanButtonGroup/";

        [Fact]
        public void TheLeaderInvitesAPlayerWithoutAClan()
        {
            using var run = new GameRun();
            Lobby(run, NewClan("TEAM", "Racer1"), JoinClan("Racer1", "TEAM"), NewPlayer("Mate1"));
            var mate = Peer.Join(run, "Mate1");
            run.Do("click Canvas/TopBarPanel/ClanBTN");
            run.Do("click " + Group + "InviteBTN");
            Type(run, ClanPanel + "/InviteMemberPanel/NameInput", "Mate1");
            Assert.True(run.RunUntil(() => run.TextAt("Canvas/InviteDoneMessageBox/InvitedName") == "Mate1"), "the invite is sent");
            // The invite is a private message of the form "#ClanInvite-invitee-clan".
            Assert.True(run.RunUntil(() => mate.Private.Contains("Racer1: #ClanInvite-Mate1-TEAM")), "the player gets the invite");
            // The invitee's clan field becomes "@TEAM" while the invite is pending.
            Assert.True(run.RunUntil(() => ClanOf(run, "Mate1") == "@TEAM"), "the player is marked invited");
        }

        [Fact]
        public void InvitingRefusesBadNamesMembersAndPlayersBoundElsewhere()
        {
            using var run = new GameRun();
            // Each player stands for one refusal: already a member (TEAM), in another clan
            // (OTHER), applying elsewhere (#OTHER), or invited elsewhere (@OTHER).
            Lobby(run, NewClan("TEAM", "Racer1"), JoinClan("Racer1", "TEAM"), NewPlayer("Mate1", "TEAM"),
                NewPlayer("Other1", "OTHER"), NewPlayer("Appl1", "#OTHER"), NewPlayer("Invd1", "@OTHER"));
            run.Do("click Canvas/TopBarPanel/ClanBTN");
            run.Do("click " + Group + "InviteBTN");
            foreach (var (name, message) in new[]
            {
                ("abc", "NICKNAME MUST HAVE AT LEAST 4 CHARACTERS!"), ("ABCDEFGHIJKLM", "NICKNAME CANT HAVE MORE THAN 12 CHARACTERS!"),
                ("ab$cd", "NICKNAME CANT CONTAIN SPECIAL CHARACTERS!"), ("Mate1", "THIS PLAYER ALREADY EXISTS IN YOUR CLAN!"),
                ("Nobody1", "THIS PLAYER DOESNT EXIST!"), ("Other1", "THIS PLAYER IS ALREADY IN ANOTHER CLAN!"),
                ("Appl1", "THIS PLAYER HAS BEEN REQUESTING TO JOIN ANOTHER CLAN!"), ("Invd1", "THIS PLAYER IS BEING INVITED BY ANOTHER CLAN!"),
            })
            {
                Type(run, ClanPanel + "/InviteMemberPanel/NameInput", name);
                Assert.True(run.RunUntil(() => run.TextAt("Canvas/InviteErrorMessageBox/Text") == message), name + ": " + message);
                run.Do("click Canvas/InviteErrorMessageBox/CloseBTN");
            }
            Assert.False(Shown(run, "Canvas/InviteDoneMessageBox"));
            // No refusal changed any of these players' clan fields.
            Assert.Equal(("TEAM", "OTHER", "#OTHER", "@OTHER"), (ClanOf(run, "Mate1"), ClanOf(run, "Other1"), ClanOf(run, "Appl1"), ClanOf(run, "Invd1")));
        }

        [Fact]
        public void AnInvitedPlayerRejectsOneClanAndJoinsAnother()
        {
            using var run = new GameRun();
            // Racer1 starts invited by TEAM ("@TEAM"). Invites from AAAA and TEAM then arrive by
            // chat.
            Lobby(run, NewClan("TEAM", "Boss1"), NewPlayer("Boss1", "TEAM"), NewClan("AAAA", "Lead2"), NewPlayer("Lead2", "AAAA"),
                JoinClan("Racer1", "@TEAM"));
            var boss = Peer.Join(run, "Boss1", "TEAM");
            // The second field is the invitee. An invite for "Someone" must not show for Racer1.
            boss.Client.SendPrivateMessage("Racer1", "#ClanInvite-Someone-NOPE");
            boss.Client.SendPrivateMessage("Racer1", "#ClanInvite-Racer1-AAAA");
            boss.Client.SendPrivateMessage("Racer1", "#ClanInvite-Racer1-TEAM");
            Assert.True(run.RunUntil(() => Shown(run, Notes + "/CLAN-INVITE-AAAA") && Shown(run, Notes + "/CLAN-INVITE-TEAM")), "both invites show");
            Assert.False(Shown(run, Notes + "/CLAN-INVITE-NOPE"), "an invite to someone else does not");
            run.Do("click " + Notes + "/CLAN-INVITE-AAAA/RejectBTN");
            Assert.False(Shown(run, Notes + "/CLAN-INVITE-AAAA"));
            // Rejecting clears the mark to "$NA" on the server.
            Assert.True(run.RunUntil(() => ClanOf(run, "Racer1") == "$NA"), "the rejection is saved");

            run.Do("click " + Notes + "/CLAN-INVITE-TEAM/AcceptBTN");
            Assert.Equal("TEAM", run.TextAt(Notes + "/ClanJoinedPrefab(Clone)/Clan"));
            Assert.Equal("TEAM", PhotonNetwork.player.CustomProperties["Clan"]);
            Assert.True(run.RunUntil(() => ClanOf(run, "Racer1") == "TEAM"), "the player is a member");
            // Joining announces "#NewMember-name" on the clan channel. It also adds a log entry
            // and a #SYSTEM chat row.
            Assert.True(run.RunUntil(() => boss.Channel.Contains("TEAM Racer1: #NewMember-Racer1")), "the clan hears of its new member");
            var clan = ClanRows(run, "TEAM");
            Assert.Contains(clan[2], r => ((string)r["_activity"]).Contains("Racer1 HAS JOINED"));
            Assert.Contains(clan[3], r => (string)r["_username"] == "#SYSTEM" && (string)r["_content"] == "Racer1 HAS JOINED!");
            run.Do("click " + Notes + "/ClanJoinedPrefab(Clone)/CloseBTN");
            run.Do("click Canvas/TopBarPanel/ClanBTN");
            Assert.True(run.RunUntil(() => run.TextAt(ClanInfo + "/Member") == "TOTAL MEMBER : 2/50"), "the clan panel shows the clan");
            Assert.Equal("CLAN : TEAM", run.TextAt(ClanInfo + "/Name"));
        }

        [Fact]
        public void APlayerAppliesToAClanWithdrawsIsRejectedAndIsAccepted()
        {
            using var run = new GameRun();
            Lobby(run, NewClan("TEAM", "Boss1"), NewPlayer("Boss1", "TEAM", 50), NewClan("ELITE", "Lead2", 100));
            var boss = Peer.Join(run, "Boss1");
            const string top = Hof + "/TopClanPanel/ListContainer/Content";
            const string row = top + "/TopClanPrefab(Clone)";
            run.Do("click Canvas/TopBarPanel/HOFBTN");
            // TEAM is listed first. Only TEAM's row offers an apply button.
            Assert.Equal(new[] { "TEAM", "ELITE" }, RowTexts(run, top, "Name"));
            Assert.Equal(new[] { true, false }, Rows(run, top).Select(r => r.transform.Find("ApplyBTN").gameObject.activeSelf));
            Assert.Equal("Boss1", run.TextAt(row + "/Master"));

            run.Do("click " + row + "/ApplyBTN");
            Assert.Equal("TEAM", run.TextAt("Canvas/ApplyClanMessageBox/ClanName"));
            // The application goes privately to the leader with fields for the leader, the
            // applicant and a trailing 0. The applicant's clan field becomes "#TEAM".
            Assert.True(run.RunUntil(() => boss.Private.Contains("Racer1: #ClanApplication-Boss1-Racer1-0")), "the leader gets the application");
            Assert.True(run.RunUntil(() => ClanOf(run, "Racer1") == "#TEAM"), "the application is saved");
            Assert.True(run.RunUntil(() => Shown(run, row + "/WithdrawBTN")), "it can be withdrawn");
            run.Do("click Canvas/ApplyClanMessageBox/CloseBTN");
            run.Do("click " + row + "/WithdrawBTN");
            Assert.True(Shown(run, "Canvas/CancelClanMessageBox"));
            Assert.True(run.RunUntil(() => ClanOf(run, "Racer1") == "$NA"), "the withdrawal is saved");
            Assert.True(run.RunUntil(() => Shown(run, row + "/ApplyBTN")), "it can be applied to again");
            run.Do("click Canvas/CancelClanMessageBox/CloseBTN");

            run.Do("click " + row + "/ApplyBTN");
            Assert.True(run.RunUntil(() => ClanOf(run, "Racer1") == "#TEAM"));
            // The row is set to what a rejection leaves before the message arrives, so the
            // client's refresh finds $NA.
            JoinClan("Racer1", "$NA")(run);
            boss.Client.SendPrivateMessage("Racer1", "#ClanRequestRejected-Racer1-TEAM");
            Assert.True(run.RunUntil(() => Shown(run, row + "/ApplyBTN")), "a rejected player may apply again");
            Assert.Equal("$NA", StaticInfo.clan);

            run.Do("click " + row + "/ApplyBTN");
            Assert.True(run.RunUntil(() => ClanOf(run, "Racer1") == "#TEAM"));
            // As with the rejection, the row is updated to membership before the acceptance
            // message is sent.
            JoinClan("Racer1", "TEAM")(run);
            boss.Client.SendPrivateMessage("Racer1", "#ClanRequestAccepted-Racer1-TEAM");
            Assert.True(run.RunUntil(() => run.TextAt(Notes + "/ClanRequestAcceptedPrefab(Clone)/Clan") == "TEAM"), "the player hears of the acceptance");
            Assert.Equal("TEAM", StaticInfo.clan);
            run.Do("click Canvas/TopBarPanel/ClanBTN");
            Assert.True(run.RunUntil(() => run.TextAt(ClanInfo + "/Member") == "TOTAL MEMBER : 2/50"), "the clan panel shows the clan");
        }

        [Fact]
        public void TheLeaderAcceptsOneApplicantAndRejectsAnother()
        {
            using var run = new GameRun();
            // Both applicants wait with "#TEAM". Their requests show as notices once their chat
            // clients connect, with their league as score.
            Lobby(run, NewClan("TEAM", "Racer1"), JoinClan("Racer1", "TEAM"), NewPlayer("Appl1", "#TEAM", 30), NewPlayer("Appl2", "#TEAM", 10));
            var appl1 = Peer.Join(run, "Appl1");
            var appl2 = Peer.Join(run, "Appl2");
            Assert.True(run.RunUntil(() => Shown(run, Notes + "/CLAN-REQUEST-Appl1") && Shown(run, Notes + "/CLAN-REQUEST-Appl2")), "the applications show");
            Assert.Equal("SCORE : 30", run.TextAt(Notes + "/CLAN-REQUEST-Appl1/Score"));
            run.Do("click " + Notes + "/CLAN-REQUEST-Appl1/AcceptBTN");
            Assert.False(Shown(run, Notes + "/CLAN-REQUEST-Appl1"));
            Assert.True(run.RunUntil(() => ClanOf(run, "Appl1") == "TEAM"), "the applicant is a member");
            Assert.True(run.RunUntil(() => appl1.Private.Contains("Racer1: #ClanRequestAccepted-Appl1-TEAM")), "and is told");
            run.Do("click " + Notes + "/CLAN-REQUEST-Appl2/RejectBTN");
            // After the second reply no notice is left, so the whole panel hides.
            Assert.False(Shown(run, Notes), "no request is left");
            Assert.True(run.RunUntil(() => ClanOf(run, "Appl2") == "$NA"), "the other is free again");
            Assert.True(run.RunUntil(() => appl2.Private.Contains("Racer1: #ClanRequestRejected-Appl2-TEAM")), "and is told");
            run.Do("click Canvas/TopBarPanel/ClanBTN");
            // Accepting Appl1 gives two members; the rejected Appl2 is not counted.
            Assert.True(run.RunUntil(() => run.TextAt(ClanInfo + "/Member") == "TOTAL MEMBER : 2/50"), "the clan has the new member");
        }

        [Fact]
        public void TheLeaderKicksAMember()
        {
            using var run = new GameRun();
            Lobby(run, NewClan("TEAM", "Racer1"), JoinClan("Racer1", "TEAM"), NewPlayer("Mate1", "TEAM"));
            var mate = Peer.Join(run, "Mate1", "TEAM");
            run.Do("click Canvas/TopBarPanel/ClanBTN");
            run.Do("click " + Group + "KickBTN");
            Type(run, ClanPanel + "/KickMemberPanel/NameInput", "Mate1");
            // The kick is confirmed in the same frame, while the message to the member and the
            // saved change follow later.
            Assert.Equal(("YOU HAVE KICKED", "Mate1"), (run.TextAt("Canvas/KickDoneMessageBox/Text"), run.TextAt("Canvas/KickDoneMessageBox/KickedName")));
            Assert.True(run.RunUntil(() => mate.Private.Contains("Racer1: #BeingKicked-Mate1-TEAM")), "the member is told");
            Assert.True(run.RunUntil(() => ClanOf(run, "Mate1") == "$NA"), "and is out");
            // Racer1 alone remains: 1/50.
            Assert.True(run.RunUntil(() => run.TextAt(ClanInfo + "/Member") == "TOTAL MEMBER : 1/50"), "the clan shrinks");
            Assert.Contains(ClanRows(run, "TEAM")[2], r => ((string)r["_activity"]).Contains("Mate1 HAS BEEN KICKED."));
        }

        [Fact]
        public void TheLeaderAppointsASuccessorAndThenMayQuit()
        {
            using var run = new GameRun();
            Lobby(run, NewClan("TEAM", "Racer1"), JoinClan("Racer1", "TEAM"), NewPlayer("Mate1", "TEAM"));
            var mate = Peer.Join(run, "Mate1", "TEAM");
            run.Do("click Canvas/TopBarPanel/ClanBTN");
            run.Do("click " + Group + "AppointBTN");
            Type(run, ClanPanel + "/AppointLeaderPanel/NameInput", "Mate1");
            Assert.Equal("Mate1", run.TextAt("Canvas/AppointLeaderDoneMessageBox/AssignedName"));
            Assert.Equal("LEADER : Mate1", run.TextAt(ClanInfo + "/Leader"));
            // Right after appointing, the former leader loses the invite, kick and appoint
            // buttons.
            foreach (var b in new[] { "InviteBTN", "KickBTN", "AppointBTN" }) Assert.False(Shown(run, Group + b), "no longer the leader: no " + b);
            Assert.True(run.RunUntil(() => mate.Channel.Contains("TEAM Racer1: #AppointLeader-Mate1-Racer1")), "the clan hears of its new leader");
            Assert.True(run.RunUntil(() => (string)ClanRows(run, "TEAM")[1][0]["_leader"] == "Mate1"), "the new leader is saved");
            run.Do("click Canvas/AppointLeaderDoneMessageBox/CloseBTN");

            // Once no longer the leader, Racer1 may quit, and the clan hears "#QuitClan-Racer1".
            run.Do("click " + Group + "QuitBTN");
            run.Do("click Canvas/QuitClanConfirmPanel/YesBTN");
            Assert.True(Shown(run, "Canvas/CreateClanPanel"), "out of the clan");
            Assert.True(run.RunUntil(() => mate.Channel.Contains("TEAM Racer1: #QuitClan-Racer1")), "the clan hears of it");
            Assert.True(run.RunUntil(() => ClanOf(run, "Racer1") == "$NA"), "the quit is saved");
            Assert.Equal("$NA", StaticInfo.clan);
        }

        [Fact]
        public void KickAppointAndQuitRefuseWhatTheRulesForbid()
        {
            using var run = new GameRun();
            Lobby(run, NewClan("TEAM", "Racer1"), JoinClan("Racer1", "TEAM"), NewPlayer("Mate1", "TEAM"), NewPlayer("Other1", "OTHER"));
            run.Do("click Canvas/TopBarPanel/ClanBTN");
            run.Do("click " + Group + "QuitBTN");
            // A leader's quit is stopped until a successor is appointed. The confirm panel never
            // opens.
            Assert.True(Shown(run, "Canvas/AppointLeaderFirstMessageBox"), "the leader must appoint a successor first");
            Assert.False(Shown(run, "Canvas/QuitClanConfirmPanel"));
            run.Do("click Canvas/AppointLeaderFirstMessageBox/CloseBTN");
            // Kick and appoint errors share one message box. Each case closes it and its panel so
            // the next case starts from the button group.
            foreach (var (panel, name, message) in new[]
            {
                ("KickMemberPanel", "Racer1", "YOU CANT KICK YOURSELF!"), ("KickMemberPanel", "Other1", "NO SUCH MEMBER IN CLAN!"),
                ("AppointLeaderPanel", "Racer1", "YOU ARE LEADER ALREADY!"), ("AppointLeaderPanel", "Other1", "NO SUCH MEMBER IN CLAN!"),
            })
            {
                run.Do("click " + Group + (panel == "KickMemberPanel" ? "KickBTN" : "AppointBTN"));
                Type(run, ClanPanel + "/" + panel + "/NameInput", name);
                Assert.Equal(message, run.TextAt("Canvas/KickErrorMessageBox/Text"));
                run.Do("click Canvas/KickErrorMessageBox/CloseBTN");
                run.Do("click " + ClanPanel + "/" + panel + "/CloseBTN");
            }
            run.Frames(10);
            // The refusals change no member and leave Racer1 as leader.
            Assert.Equal(("TEAM", "OTHER", "Racer1"), (ClanOf(run, "Mate1"), ClanOf(run, "Other1"), (string)ClanRows(run, "TEAM")[1][0]["_leader"]));
        }

        [Fact]
        public void AMemberIsToldOfANewLeaderAndOfBeingKicked()
        {
            using var run = new GameRun();
            Lobby(run, NewClan("TEAM", "Boss1"), NewPlayer("Boss1", "TEAM"), NewPlayer("Mate1", "TEAM"), JoinClan("Racer1", "TEAM"));
            var boss = Peer.Join(run, "Boss1", "TEAM");
            run.Do("click Canvas/TopBarPanel/ClanBTN");
            // The server row is changed before the announcement, so the refreshed clan panel reads
            // Mate1 as leader.
            run.Post("update clanInfo set _leader = 'Mate1' where _name = 'TEAM';");
            boss.Client.PublishMessage("TEAM", "#AppointLeader-Mate1-Boss1");
            Assert.True(run.RunUntil(() => run.TextAt(Notes + "/AppointLeaderPrefab(Clone)/Leader") == "Mate1"), "the member hears of the new leader");
            Assert.True(run.RunUntil(() => run.TextAt(ClanInfo + "/Leader") == "LEADER : Mate1"), "the clan panel shows the new leader");
            run.Do("click " + Notes + "/AppointLeaderPrefab(Clone)/CloseBTN");

            // Racer1 is out on the server first. The kick is then sent both on the channel and
            // privately, and the notice must come from them.
            JoinClan("Racer1", "$NA")(run);
            boss.Client.PublishMessage("TEAM", "#BeingKicked-Racer1-TEAM");
            boss.Client.SendPrivateMessage("Racer1", "#BeingKicked-Racer1-TEAM");
            Assert.True(run.RunUntil(() => run.TextAt(Notes + "/ClanKickPrefab(Clone)/Clan") == "TEAM"), "the member is told of the kick");
            Assert.Equal("$NA", StaticInfo.clan);
            // The kick clears the clan in the client state and in the Photon custom property, and
            // swaps the clan panel for the create panel.
            Assert.Equal("$NA", PhotonNetwork.player.CustomProperties["Clan"]);
            Assert.False(Shown(run, ClanPanel));
            Assert.True(Shown(run, "Canvas/CreateClanPanel"), "the clan panel gives way to creating one");
        }

        [Fact]
        public void AMemberAppointedLeaderGetsTheLeadersButtons()
        {
            using var run = new GameRun();
            Lobby(run, NewClan("TEAM", "Boss1"), NewPlayer("Boss1", "TEAM"), JoinClan("Racer1", "TEAM"));
            var boss = Peer.Join(run, "Boss1", "TEAM");
            run.Do("click Canvas/TopBarPanel/ClanBTN");
            Assert.False(Shown(run, Group + "InviteBTN"));
            // The server makes Racer1 leader before the announcement, so the client's refresh
            // shows the leader's buttons.
            run.Post("update clanInfo set _leader = 'Racer1' where _name = 'TEAM';");
            boss.Client.PublishMessage("TEAM", "#AppointLeader-Racer1-Boss1");
            Assert.True(run.RunUntil(() => Shown(run, Notes + "/BecomeLeaderPrefab(Clone)")), "the member is told");
            Assert.True(StaticInfo.isClanMaster);
            Assert.True(run.RunUntil(() => Shown(run, Group + "InviteBTN") && Shown(run, Group + "KickBTN") && Shown(run, Group + "AppointBTN")), "the leader's buttons show");
            Assert.Equal("LEADER : Racer1", run.TextAt(ClanInfo + "/Leader"));
        }

        // ---------- J17 hall of fame and friends ----------

        const string AddPanel = Hof + "/AddFriendPanel";

        [Fact]
        public void AddingAFriendSendsARequestAndItsAcceptanceMakesThemFriends()
        {
            using var run = new GameRun();
            // Mate1 has league 40, so on the friends' board it ranks above Racer1 at 0.
            Lobby(run, NewPlayer("Mate1", "$NA", 40));
            var mate = Peer.Join(run, "Mate1");
            run.Do("click Canvas/TopBarPanel/HOFBTN");
            run.Do("click " + Hof + "/AddFriendBTN");
            Type(run, AddPanel + "/FriendName", "Mate1");
            Assert.True(run.RunUntil(() => run.TextAt("Canvas/AddFriendMessageBox/Text") == "REQUEST HAS BEEN SENT.\nPLEASE WAIT FOR REPLY!"), "the request is sent");
            Assert.True(run.RunUntil(() => mate.Private.Contains("Racer1: #FriendRequest-Mate1-Racer1")), "the player gets it");
            // A sent request is kept with status NO until the receiver accepts.
            Assert.Contains(Friendships(run), f => (string)f["_sender"] == "Racer1" && (string)f["_receiver"] == "Mate1" && (string)f["_status"] == "NO");
            run.Do("click Canvas/AddFriendMessageBox/CloseBTN");
            Assert.False(Shown(run, AddPanel));

            // Acceptance is written on the server first, then announced by private message.
            run.Post("update playerFriend set _status = 'YES' where _sender = 'Racer1' and _receiver = 'Mate1';");
            mate.Client.SendPrivateMessage("Racer1", "#FriendRequestAccepted-Racer1-Mate1");
            Assert.True(run.RunUntil(() => run.TextAt(Notes + "/FRACCEPTED-Mate1/RequestName") == "Mate1"), "the player hears of the acceptance");
            run.Do("click " + Hof + "/FriendsBTN");
            Assert.True(run.RunUntil(() => RowTexts(run, Hof + "/TopFriendPanel/ListContainer/Content", "Name").SequenceEqual(new[] { "Mate1", "Racer1" })), "the friends' board lists the friend");
            Assert.Contains("Mate1", StaticInfo.friendList);
        }

        [Fact]
        public void AFriendRequestIsAcceptedOrRejected()
        {
            using var run = new GameRun();
            // The pending request from Buddy1 exists before login, so it shows as a notice without
            // any chat message.
            Lobby(run, NewPlayer("Buddy1"), NewPlayer("Mate2"), r => r.Post("insert into playerFriend (_sender,_receiver,_status) values('Buddy1','Racer1','NO');"));
            var buddy = Peer.Join(run, "Buddy1");
            var mate = Peer.Join(run, "Mate2");
            Assert.True(run.RunUntil(() => run.TextAt(Notes + "/FRIEND-REQUEST-Buddy1/RequestName") == "Buddy1"), "a waiting request shows");
            run.Do("click " + Notes + "/FRIEND-REQUEST-Buddy1/AcceptBTN");
            Assert.False(Shown(run, Notes + "/FRIEND-REQUEST-Buddy1"));
            Assert.True(run.RunUntil(() => buddy.Private.Contains("Racer1: #FriendRequestAccepted-Buddy1-Racer1")), "the sender is told");
            Assert.True(run.RunUntil(() => Friendships(run).Any(f => (string)f["_sender"] == "Buddy1" && (string)f["_status"] == "YES")), "they are friends");
            run.Do("click Canvas/TopBarPanel/HOFBTN");
            run.Do("click " + Hof + "/FriendsBTN");
            Assert.True(run.RunUntil(() => RowTexts(run, Hof + "/TopFriendPanel/ListContainer/Content", "Name").Contains("Buddy1")), "the friends' board lists the friend");

            // The request row is inserted before the message, so the notice has a row to accept or
            // reject.
            run.Post("insert into playerFriend (_sender,_receiver,_status) values('Mate2','Racer1','NO');");
            mate.Client.SendPrivateMessage("Racer1", "#FriendRequest-Racer1-Mate2");
            Assert.True(run.RunUntil(() => Shown(run, Notes + "/FRIEND-REQUEST-Mate2")), "a new request shows");
            run.Do("click " + Notes + "/FRIEND-REQUEST-Mate2/RejectBTN");
            Assert.False(Shown(run, Notes + "/FRIEND-REQUEST-Mate2"));
            // Rejecting deletes the request row instead of keeping it with status NO.
            Assert.True(run.RunUntil(() => !Friendships(run).Any(f => (string)f["_sender"] == "Mate2")), "the rejected request is gone");
        }

        [Fact]
        public void AddingAFriendRefusesOneselfFriendsBadNamesAndUnknownPlayers()
        {
            using var run = new GameRun();
            // Buddy1 is already a friend, which supplies the "already in your friend list" case.
            Lobby(run, NewPlayer("Buddy1"), r => r.Post("insert into playerFriend (_sender,_receiver,_status) values('Racer1','Buddy1','YES');"));
            run.Do("click Canvas/TopBarPanel/HOFBTN");
            run.Do("click " + Hof + "/AddFriendBTN");
            foreach (var (name, message) in new[]
            {
                ("Racer1", "YOU CAN'T SEND FRIEND REQUEST TO YOURSELF!"), ("Buddy1", "THIS PLAYER ALREADY EXISTS IN YOUR FRIENDLIST!"),
                ("abc", "NICKNAME MUST HAVE AT LEAST 4 CHARACTERS!"), ("1abcd", "NICKNAME CAN NOT CONTAIN SPECIAL CHARACTERS!"),
                ("Nobody1", "THIS PLAYER DOESN'T EXIST!"),
            })
            {
                Type(run, AddPanel + "/FriendName", name);
                Assert.True(run.RunUntil(() => run.TextAt("Canvas/AddFriendMessageBox/Text") == message), name + ": " + message);
                run.Do("click Canvas/AddFriendMessageBox/CloseBTN");
                Assert.True(Shown(run, AddPanel), "the panel stays for another name");
            }
            run.Frames(10);
            // Only the friendship set up beforehand remains; no refused name added a row.
            Assert.Single(Friendships(run));
        }

        [Fact]
        public void AWaitingFriendRequestShowsOnceWhenTheHallOfFameReloads()
        {
            using var run = new GameRun();
            Lobby(run, NewPlayer("Buddy1"), NewPlayer("Buddy2"), r => r.Post(
                "insert into playerFriend (_sender,_receiver,_status) values('Buddy1','Racer1','NO');" +
                "insert into playerFriend (_sender,_receiver,_status) values('Buddy2','Racer1','NO');"));
            Assert.True(run.RunUntil(() => Shown(run, Notes + "/FRIEND-REQUEST-Buddy2")));
            // Accepting Buddy1 reloads the hall of fame, which also lists pending requests again.
            run.Do("click " + Notes + "/FRIEND-REQUEST-Buddy1/AcceptBTN");
            Assert.True(run.RunUntil(() => StaticInfo.topFriendInfo.Any(f => f.name == "Buddy1")), "the hall of fame reloads");
            run.Frames(5);
            // The reload must not add a second notice for Buddy2's waiting request.
            Assert.Single(run.Find(Notes).transform.Cast<Transform>(), t => t.name == "FRIEND-REQUEST-Buddy2");
        }
    }
}
