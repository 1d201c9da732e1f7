// The runner's menus and screens, played from its boot: the shop (skins, levels, power-ups for gems), gems and power
// suits for money (the store pays only when a test says so), the offer wall, the daily
// bonus, the settings, Twitter, the game service and Facebook sign-ins, the leaderboard with its search and the
// challenge it picks, posting a run, the stats and the popups with the back key. Then the rules these rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Host.Scenes;
using Parse;
using StubParse;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RunnerMenuTests : IDisposable
    {
        public RunnerMenuTests() => Fresh();
        public void Dispose() => Fresh();

        /// <summary>A new start of the device's services: nobody signed in anywhere, an empty Parse store, online.</summary>
        static void Fresh()
        {
            // The Parse user is logged out before the store is reset, so no current user from an
            // earlier test is left pointing at rows that are gone.
            ParseUser.LogOut();
            ParseServer.Reset();
            // A limit of 0 lets every request through. The rate-limit test sets 2 so the server
            // refuses a query, then puts 0 back so it answers again.
            ParseServer.RequestLimitPerSecond = 0;
            // The stub sign-ins read these variables. With none set, a Facebook, Twitter or game
            // service login is cancelled, as the cancel tests expect, so each test sets only the
            // ids it wants to succeed.
            foreach (var name in new[] { "FB_USER_ID", "FB_USER_NAME", "TW_USER_ID", "TW_USER_NAME", "GP_USER_ID" }) Environment.SetEnvironmentVariable(name, null);
            // The stored ids are static and non-public, so they are cleared by reflection. A
            // Twitter id left in place would make the settings tab show the logged-in button at
            // once, which the kept-login test sets up on purpose.
            SetStatic(typeof(FacebookCombo), "<UserId>k__BackingField", null);
            SetStatic(typeof(TwitterCombo), "userId", null);
            SetStatic(typeof(PlayGameServices), "playerId", null);
            // With 0, the next store purchase is not paid. A test that wants money to arrive calls
            // IAP.SucceedNextPurchaseForTest first, and the unpaid-purchase test relies on this
            // default.
            SetStatic(typeof(IAP), "succeedNext", 0);
            // UIToggle.list is static, so toggles registered by an earlier test's scene are
            // dropped here before the next boot.
            UIToggle.list.Clear();
            // The string "Null" is the value the restart test also puts back to make the statics
            // look as a new process has them.
            ObmeLorLoginManager.CurrentUsername = "Null";
            // Online by default. The offline tests switch reachability to NotReachable themselves
            // after boot.
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            // QuitRequested turns true only when the exit popup's Yes is chosen, so it starts
            // false each time.
            Application.QuitRequested = false;
        }
        /// <summary>
        /// Reads both public and non-public statics. A wrong field name makes GetField return null,
        /// and the SetValue call then throws, failing the test at setup.
        /// </summary>
        static void SetStatic(Type type, string field, object value) =>
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);

        /// <summary>
        /// Fails the test at once when the reply does not start with "clicked", for example for a
        /// missing or unpressable button. Tests that expect a refusal call p.Do and look for "not
        /// pressable" instead.
        /// </summary>
        static void Click(RunnerPlay p, string path) => Assert.StartsWith("clicked", p.Do("click " + path));
        /// <summary>
        /// Null when the path finds nothing or the object has no UILabel, so an assertion against a
        /// missing label fails with a null actual value.
        /// </summary>
        static string Label(RunnerPlay p, string path) => p.Run.Find(path)?.GetComponent<UILabel>()?.text;
        /// <summary>
        /// The checks that a popup or tab has closed rest on Find returning null for it.
        /// </summary>
        static bool Shown(RunnerPlay p, string path) => p.Run.Find(path) != null;
        static string Log(RunnerPlay p) => p.Run.Log.ToString();
        static Unlockable Unlock(string id) => UnlockManager.Instance.GetUnlockable(id);
        /// <summary>
        /// The name of the goat's animation library, which joins the player skin with the level
        /// skin: Elsa on a Jungle level gives "ElsaJungle", and Elsa alone is expected while the
        /// level is Classic.
        /// </summary>
        static string SkinShown(RunnerPlay p) => p.Player.Components.goatAnimator.Library.name;

        /// <summary>Logs in with Facebook from the leaderboard tab (a new player's level loads again).</summary>
        static void LogIn(RunnerPlay p, string id = "fb-1", string name = "Ann Goat")
        {
            Environment.SetEnvironmentVariable("FB_USER_ID", id);
            Environment.SetEnvironmentVariable("FB_USER_NAME", name);
            // The current Interface is kept so the wait below can tell when the login has loaded
            // the level again and a new Interface has replaced this one.
            var face = p.Face;
            Click(p, "ChallengeMenu/Leaderboard");
            // Before a login the tab shows the login button instead of the search, which confirms
            // the player really starts logged out.
            Assert.False(Shown(p, "LeaderboardTab/SearchGUI"), "logged out, the tab offers the login");
            Click(p, "LoginGUI/Login");
            // Both a current user and a different Interface are required. Waiting for the user
            // alone would let the caller go on while the level is still reloading.
            Assert.True(p.Run.RunUntil(() => ParseUser.CurrentUser != null && Interface.Instance != null && Interface.Instance != face), "logged in; the level loads again");
            // Two more frames let the new scene's objects finish starting before the caller
            // clicks.
            p.Run.Frames(2);
        }

        /// <summary>Another player's run on the server: the player, the challenge with the run's data, its leaderboard row.</summary>
        static string StoredRun(string owner, int score, string level = "Classic", string version = null, double deathX = 100)
        {
            // Looks the owner up by FBName, so several runs under one name share a user. Otherwise
            // it inserts one whose username is the name lowercased with its spaces removed, so
            // "Some Name" becomes "somename".
            var user = ParseServer.Rows("_User").FirstOrDefault(u => (u.GetValueOrDefault("FBName") as string) == owner)?["objectId"] as string
                ?? ParseServer.Insert("_User", new Dictionary<string, object> { { "username", owner.ToLowerInvariant().Replace(" ", "") }, { "FBName", owner } });
            // The run uses a fixed seed and no jumps. Version defaults to the running build's
            // VERSION_NUMBER; the search test stores one with "1.0" to see it left out of the name
            // results.
            var run = new GoatChallenge
            {
                Owner = owner, Score = score, Seed = 7, Jumps = new List<double>(), Skin = "Classic", Level = level, Powerup = "None",
                DeathPosition = deathX, Version = version ?? BootLoader.VERSION_NUMBER,
            };
            // The challenge row carries the run serialised to JSON with LitJson, so the game reads
            // it back as a GoatChallenge. The leaderboard row points at both the user and the
            // challenge, which ties a board entry to the run that is raced.
            string challenge = ParseServer.Insert("Challenge", new Dictionary<string, object> { { "Owner", ParseServer.Pointer("_User", user) }, { "GameId", 2 }, { "Data", LitJson.JsonMapper.ToJson(run) } });
            ParseServer.Insert("Leaderboard", new Dictionary<string, object> { { "User", ParseServer.Pointer("_User", user) }, { "Score", score }, { "GameId", 2 }, { "Type", 0 }, { "Challenge", ParseServer.Pointer("Challenge", challenge) } });
            // The challenge's objectId is returned so a test can compare it with the challenge the
            // replay player picked.
            return challenge;
        }

        /// <summary>A returning player on the server: the Facebook user fb-1 ("ann") and its player data.</summary>
        static string ReturningPlayer(string data)
        {
            // The authData entry links this user to the Facebook id fb-1, the same id LogIn sets
            // by default, so a login with that id finds this user rather than making a new one.
            string user = ParseServer.Insert("_User", new Dictionary<string, object> { { "username", "ann" }, { "authData", new Dictionary<string, object> { { "facebook", new Dictionary<string, object> { { "id", "fb-1" } } } } } });
            // The data is stored as the given JSON text unchanged, so a test can later compare the
            // row's text exactly.
            ParseServer.Insert("PlayerData", new Dictionary<string, object> { { "User", ParseServer.Pointer("_User", user) }, { "GameId", 2 }, { "Data", data } });
            return user;
        }

        /// <summary>Plays a run to at least the score to post (jumping), then to its end.</summary>
        static void PlayAPostableRun(RunnerPlay p)
        {
            p.Start();
            // The run jumps until the score reaches the interface's MinimumScoreToPost, within 60
            // of play time. A test without this wait ends with a score too low to post.
            Assert.True(p.Play(() => p.Face.Score >= p.Face.MinimumScoreToPost, 60f), "the run scores enough to post");
            p.PlayToTheEnd();
        }

        // ---------- the jobs ----------

        [Fact]
        public void TheShopSellsASkinForGemsAndTheRunnerWearsIt()
        {
            // The level skin is set to Jungle before boot. 600 gems less Elsa's price of 500
            // leaves the 100 checked below.
            using var p = new RunnerPlay(runsPlayed: 1, before: () => PlayerPrefs.SetString("CurrentLevelSkin", "Jungle"));
            p.Face.GemScore = 600;
            Click(p, "Shop/Skins");
            // An owned item sits under its name with a leading 1, as Classic does here and Elsa
            // does once bought. Cow is not offered in the shop at all.
            Assert.True(p.Run.Find("SkinsTab/1Classic/Toggle").GetComponent<UIToggle>().value, "the skin worn is checked");
            Assert.Null(p.Run.Find("SkinsTab/Cow"));
            Click(p, "SkinsTab/Elsa/Buy");
            Assert.Equal("Elsa", Label(p, "Buy(Clone)/Name"));
            Assert.Equal("500", Label(p, "Buy(Clone)/Total"));
            // A skin is bought once, so its buy popup has no quantity stepper, unlike the power-up
            // popup.
            Assert.False(Shown(p, "Buy(Clone)/Quantity"));
            Click(p, "Buy(Clone)/Purchase");
            Assert.Equal("Purchase successful!", Label(p, "Buy(Clone)/Message"));
            Assert.Equal(100, p.Face.GemScore);
            Assert.Equal("100", Label(p, "HUD/Gems"));
            // After a successful buy the Purchase button is gone and the owned Elsa entry has no
            // Buy button, so it cannot be paid for twice. The unlock also lands in the cached
            // player data.
            Assert.False(Shown(p, "Buy(Clone)/Purchase"));
            Assert.False(Shown(p, "SkinsTab/1Elsa/Buy"));
            Assert.True(CachedDataManager.Instance.LocalPlayerData.Unlocks.ContainsKey("PlayerSkin_Elsa"));
            Click(p, "Buy(Clone)/Close");
            Assert.False(Shown(p, "Buy(Clone)"));
            // Choosing the owned skin equips it and redraws the goat as Elsa on the Jungle level,
            // with the equip effect.
            Click(p, "SkinsTab/1Elsa/Toggle");
            Assert.Equal(Enums.PlayerSkinType.Elsa, UnlockManager.Instance.CurrentPlayerSkin);
            Assert.Equal("ElsaJungle", SkinShown(p));
            Assert.True(Shown(p, "EquipEffect(Clone)"), "the equip effect plays");
            // After the shop closes, both the worn skin and its unlock are found in PlayerPrefs.
            Click(p, "Shop/CloseCollider");
            Assert.False(Shown(p, "Shop/SkinsTab"));
            Assert.Equal("Elsa", PlayerPrefs.GetString("CurrentPlayerSkin"));
            Assert.Equal(1, PlayerPrefs.GetInt("Unlock:PlayerSkin_Elsa"));
        }

        [Fact]
        public void APowerUpBoughtForGemsIsTakenIntoTheRun()
        {
            using var p = new RunnerPlay(runsPlayed: 1);
            // Each Bear costs 100. Two Plus clicks bring the quantity to 3 and the total to 300;
            // one Minus brings it back to 2, which costs 200 and leaves 100 of the 300 gems.
            p.Face.GemScore = 300;
            Click(p, "Shop/Powerups");
            Click(p, "PowerupsTab/Bear/Buy");
            Assert.True(Shown(p, "Buy(Clone)/Quantity"));
            Click(p, "Buy(Clone)/Quantity/Plus");
            Click(p, "Buy(Clone)/Quantity/Plus");
            Assert.Equal("300", Label(p, "Buy(Clone)/Total"));
            Click(p, "Buy(Clone)/Quantity/Minus");
            Assert.Equal("2", Label(p, "Buy(Clone)/Quantity/Amount"));
            Click(p, "Buy(Clone)/Purchase");
            Assert.Equal(100, p.Face.GemScore);
            Assert.Equal(2, Unlock("Powerup_Bear").Amount);
            Assert.Equal("2", Label(p, "PowerupsTab/Bear/Circle/Amount"));
            // After a purchase the stepper drops back to 1, and Minus will not go below 1, so the
            // total shows one power-up's 100.
            Assert.Equal("1", Label(p, "Buy(Clone)/Quantity/Amount"));
            Click(p, "Buy(Clone)/Quantity/Minus");
            Assert.Equal("1", Label(p, "Buy(Clone)/Quantity/Amount"));
            Assert.Equal("100", Label(p, "Buy(Clone)/Total"));
            Click(p, "Buy(Clone)/Close");
            // Choosing Bear only selects it. The count drops from 2 to 1 when the run starts, and
            // the PlayerPrefs amount follows.
            Click(p, "PowerupsTab/Bear/Toggle");
            Assert.Equal(Enums.PowerUpType.Bear, p.Player.CurrentPowerUp);
            p.Start();
            Assert.Equal(1, Unlock("Powerup_Bear").Amount);
            Assert.Equal(1, PlayerPrefs.GetInt("Amount:Powerup_Bear"));
            Assert.Equal(Enums.PowerUpType.Bear, p.Player.CurrentPowerUp);
        }

        [Fact]
        public void GemsBoughtWithMoneyComeWhenTheStorePays()
        {
            using var p = new RunnerPlay(runsPlayed: 1);
            Click(p, "HUD/AddGems");
            Assert.True(Shown(p, "GemsMenu/FadeOut"));
            // The gems menu is reached by moving the camera up past 3.6 world units; it slides
            // back to about 0 when closed.
            Assert.True(p.Run.RunUntil(() => Camera.main.transform.position.y > 3.6f), "the camera slides to the gems menu");
            // Without this call the stub store reports the payment as not completed.
            IAP.SucceedNextPurchaseForTest();
            Click(p, "GemsMenu/Gems1");
            // The first gem pack adds 1000 gems, sets CompletedIAP and logs a revenue event of 99.
            Assert.True(p.Run.RunUntil(() => p.Face.GemScore == 1000), "the gems come");
            Assert.True(p.Face.CompletedIAP);
            Assert.Contains("[Upsight] revenue 99", Log(p));
            Click(p, "GemsMenu/FadeOut");
            Assert.False(Shown(p, "GemsMenu/FadeOut"));
            Assert.True(p.Run.RunUntil(() => Camera.main.transform.position.y < 0.01f), "the camera slides back");
        }

        [Fact]
        public void PowerSuitsAreBoughtWithMoneyOrOneForGems()
        {
            using var p = new RunnerPlay(runsPlayed: 1);
            // One suit costs 100 gems. 150 buys one and leaves 50, and the second gem click with
            // 50 changes neither the suits nor the gems.
            p.Face.GemScore = 150;
            Click(p, "HUD/PowerSuit/Button");
            Assert.True(Shown(p, "UI Root/PurchaseMenu"));
            IAP.SucceedNextPurchaseForTest();
            // The paid pack gives five suits. The loading overlay shown while the store answers is
            // gone once they arrive.
            Click(p, "PurchaseMenu/BuySuits");
            Assert.True(p.Run.RunUntil(() => p.Face.PowerSuitCount == 5), "five suits come");
            Assert.False(Shown(p, "UI Root/LoadingOverlay"));
            Click(p, "PurchaseMenu/BuySuitWithGems");
            Assert.Equal(6, p.Face.PowerSuitCount);
            Assert.Equal(50, p.Face.GemScore);
            Click(p, "PurchaseMenu/BuySuitWithGems");
            Assert.Equal(6, p.Face.PowerSuitCount);
            Assert.Equal(50, p.Face.GemScore);
            Click(p, "PurchaseMenu/Close");
            Assert.False(Shown(p, "UI Root/PurchaseMenu"));
        }

        [Fact]
        public void TheOfferWallOpensAndItsGemsCount()
        {
            using var p = new RunnerPlay(runsPlayed: 1);
            Click(p, "GemsMenu/FreeGems");
            // The offer wall's stub logs this line once the store has opened and closed. Gems
            // earned afterwards arrive as currency events.
            Assert.True(p.Run.RunUntil(() => Log(p).Contains("NativeX: Ad action has completed: Store Open")), "the wall is shown and closed");
            NativeXCore.EarnCurrencyForTest("gems", 250);
            Assert.True(p.Run.RunUntil(() => p.Face.GemScore == 250));
            // Only the currency named "gems" is counted. Any other name is logged as not
            // recognised and leaves the 250 as they are.
            NativeXCore.EarnCurrencyForTest("coins", 99);
            p.Run.Frames(2);
            Assert.Equal(250, p.Face.GemScore);
            Assert.Contains("Currency type coins not recognized", Log(p));
        }

        [Fact]
        public void TheDailyBonusPaysTheFirstDay()
        {
            // dailyBonus lets the daily popup run at boot. With no earlier day played, the player
            // is on day 1.
            using var p = new RunnerPlay(runsPlayed: 1, dailyBonus: true);
            Assert.True(Shown(p, "DailyReward(Clone)"));
            Assert.Equal("Day 1", Label(p, "DailyReward(Clone)/Week/Day1/Label"));
            // The X appears only after the bonus has been given, so waiting for it makes the 50
            // gems below certain.
            Assert.True(p.Run.RunUntil(() => Shown(p, "DailyReward(Clone)/X")), "the X comes once the bonus is given");
            Assert.Equal(50, p.Face.GemScore);
            Assert.Equal("x 50", Label(p, "DailyReward(Clone)/RewardText"));
            Assert.True(Shown(p, "DailyReward(Clone)/Week/Day1/Check"));
            Assert.False(Shown(p, "DailyReward(Clone)/Week/Day2/Check"));
            Assert.True(p.Face.CollectedDailyReward);
            Click(p, "DailyReward(Clone)/X");
            Assert.False(Shown(p, "DailyReward(Clone)"));
            // Reloading the game scene on the same day neither shows the popup again nor pays a
            // second time. The 30 frames give it time to appear if it would.
            p.Run.Load(Runner.GameScene);
            p.Run.Frames(30);
            Assert.False(Shown(p, "DailyReward(Clone)"), "once a day");
            Assert.Equal(50, p.Face.GemScore);
        }

        [Fact]
        public void TheSettingsTurnMusicAndVibrationOff()
        {
            using var p = new RunnerPlay(runsPlayed: 1);
            Click(p, "ChallengeMenu/Settings");
            Assert.True(Shown(p, "ChallengeMenu/CloseCollider"));
            // After the click, the music button shows its state through the UIButton's
            // normalSprite, while the vibrate button shows its state through the UISprite's name.
            Assert.Equal("music_01", p.Run.Find("SettingsTab/Music").GetComponent<UISprite>().spriteName);
            Click(p, "SettingsTab/Music");
            Assert.False(SoundManager.Instance.MusicEnabled);
            Assert.Equal(0, PlayerPrefs.GetInt("music"));
            Assert.Equal("music_off_01", p.Run.Find("SettingsTab/Music").GetComponent<UIButton>().normalSprite);
            Click(p, "SettingsTab/Vibrate");
            Assert.False(p.Face.VibrateOn);
            Assert.Equal("vibration_off_01", p.Run.Find("SettingsTab/Vibrate").GetComponent<UISprite>().spriteName);
            // Opening the leaderboard while settings are open swaps the tabs. Clicking the open
            // tab's button again closes it together with the close collider.
            Click(p, "ChallengeMenu/Leaderboard");
            Assert.False(Shown(p, "ChallengeMenu/SettingsTab"));
            Assert.True(Shown(p, "ChallengeMenu/LeaderboardTab"));
            Click(p, "ChallengeMenu/Leaderboard");
            Assert.False(Shown(p, "ChallengeMenu/LeaderboardTab"));
            Assert.False(Shown(p, "ChallengeMenu/CloseCollider"));
        }

        [Fact]
        public void TheSettingsTrainSlidesOutAndBack()
        {
            using var p = new RunnerPlay(runsPlayed: 1);
            var train = p.Run.Find("Right/SettingsTrain").transform;
            // The game center button hides itself, so the train starts without it.
            Assert.False(Shown(p, "SettingsTrain/GameCenter"), "the game center button hides itself");
            // The train's parent sits on the right edge of the camera's view, compared to three
            // decimals.
            Assert.Equal(Camera.main.ViewportToWorldPoint(new Vector3(1f, 0f, 0f)).x, train.parent.position.x, 3);
            // The gear is clicked twice in a row, yet the train still ends out at x 3, the gear
            // shows settings_01 and only the show event is logged. So the second quick click does
            // not send the train back.
            Click(p, "Menu/SettingsGear");
            Click(p, "Menu/SettingsGear");
            Assert.Equal("settings_01", p.Run.Find("Menu/SettingsGear").GetComponent<tk2dSprite>().CurrentSprite.name);
            Assert.True(p.Run.RunUntil(() => train.localPosition.x == 3f), "the train comes out");
            // The Stats part is drawn only while the train is out; its renderer is off again once
            // the train is back at 0.
            Assert.True(train.Find("Stats").GetComponent<MeshRenderer>().enabled);
            Assert.Contains("[Flurry] Settings_Show", Log(p));
            Assert.DoesNotContain("Settings_Hide", Log(p));
            Click(p, "Menu/SettingsGear");
            Assert.True(p.Run.RunUntil(() => train.localPosition.x == 0f), "the train goes back");
            Assert.False(train.Find("Stats").GetComponent<MeshRenderer>().enabled);
        }

        [Fact]
        public void TheStatsShowTheLifetimeTotals()
        {
            using var p = new RunnerPlay(runsPlayed: 12, before: () =>
            {
                // Lifetime totals are read from PlayerPrefs at boot and runs come from runsPlayed.
                // Wall deaths, never set, show 0. Numbers are shown with thousands separators, so
                // 1234567 appears as "1,234,567".
                PlayerPrefs.SetInt("TotalScore", 1234567);
                PlayerPrefs.SetInt("TotalGems", 4321);
                PlayerPrefs.SetInt("TotalDeathFall", 3);
            });
            Click(p, "ChallengeMenu/Settings");
            Click(p, "SettingsTab/Stats");
            Assert.Equal("1,234,567", Label(p, "LifetimeStats(Clone)/Score"));
            Assert.Equal("12", Label(p, "LifetimeStats(Clone)/Runs"));
            Assert.Equal("4,321", Label(p, "LifetimeStats(Clone)/Gems"));
            Assert.Equal("3", Label(p, "LifetimeStats(Clone)/DeathFall"));
            Assert.Equal("0", Label(p, "LifetimeStats(Clone)/DeathWall"));
            Click(p, "LifetimeStats(Clone)/Close");
            Assert.False(Shown(p, "LifetimeStats(Clone)"));
            // The train's Stats button opens the same popup with the same figures.
            Click(p, "SettingsTrain/Stats");
            Assert.Equal("1,234,567", Label(p, "LifetimeStats(Clone)/Score"));
            Click(p, "LifetimeStats(Clone)/Close");
            // The settings button's destroy event takes the copy it showed away; its next click shows another.
            Click(p, "SettingsTab/Stats");
            // ClickDestroyEvent is invoked directly on the settings button's UIInstantiatePopup.
            // One frame lets the destroy take effect before the check.
            p.Run.Find("SettingsTab/Stats").GetComponent<UIInstantiatePopup>().ClickDestroyEvent();
            p.Run.Frames(1);
            Assert.False(Shown(p, "LifetimeStats(Clone)"));
            Click(p, "SettingsTab/Stats");
            Assert.True(Shown(p, "LifetimeStats(Clone)"));
        }

        [Fact]
        public void TheBackKeyClosesThePopupsThenAsksToLeave()
        {
            using var p = new RunnerPlay(runsPlayed: 1);
            Click(p, "Shop/Themes");
            Click(p, "ChallengeMenu/Settings");
            Click(p, "SettingsTab/Stats");
            // The first back closes the newest popup, the stats, and leaves the settings tab open.
            p.Do("back");
            Assert.False(Shown(p, "LifetimeStats(Clone)"));
            Assert.True(Shown(p, "ChallengeMenu/SettingsTab"));
            // The challenge menu has been in the queue since the scene started (the shop joins when a tab opens).
            p.Do("back");
            Assert.False(Shown(p, "Shop/ThemesTab"));
            // The third back closes the settings tab. Only when no popup or tab is left does the
            // next back open the exit question.
            p.Do("back");
            Assert.False(Shown(p, "ChallengeMenu/SettingsTab"));
            Assert.False(Shown(p, "ExitGame(Clone)"));
            p.Do("back");
            Assert.True(Shown(p, "ExitGame(Clone)"));
            // Back on the exit popup closes it, No closes it too, and Yes sets
            // Application.QuitRequested.
            p.Do("back");
            Assert.False(Shown(p, "ExitGame(Clone)"));
            p.Do("back");
            Click(p, "ExitGame(Clone)/No");
            Assert.False(Shown(p, "ExitGame(Clone)"));
            p.Do("back");
            Click(p, "ExitGame(Clone)/Yes");
            Assert.True(Application.QuitRequested);
        }

        [Fact]
        public void TwitterLogsInAndPostsTheDeathPhoto()
        {
            // With TW_USER_ID set, the stub Twitter login succeeds and the settings button is
            // swapped for the logged-in one.
            Environment.SetEnvironmentVariable("TW_USER_ID", "tw-1");
            using var p = new RunnerPlay(runsPlayed: 1);
            Click(p, "ChallengeMenu/Settings");
            Click(p, "SettingsTab/Twitter");
            Assert.True(p.Run.RunUntil(() => Shown(p, "SettingsTab/TwitterLoggedIn")), "the logged-in button shows");
            Assert.False(Shown(p, "SettingsTab/Twitter"));
            p.Start();
            p.PlayToTheEnd();
            // Posting hands the focus to another app; the wait ends when the post's answer gives
            // it back.
            Click(p, "GameOver/Twitter");
            Assert.True(p.Run.RunUntil(() => !SocialMediaManager.Instance.OtherAppFocus), "the game has the focus again after the post");
        }

        [Fact]
        public void AKeptTwitterLoginShowsTheLoggedInButtonAndAPostAnswersOnce()
        {
            Environment.SetEnvironmentVariable("TW_USER_ID", "tw-1");
            // Setting the static userId gives a login that is already in place, so the tab shows
            // logged in at once with no login click.
            SetStatic(typeof(TwitterCombo), "userId", "tw-1");
            using var p = new RunnerPlay(runsPlayed: 1);
            Click(p, "ChallengeMenu/Settings");
            Assert.True(Shown(p, "SettingsTab/TwitterLoggedIn"));
            Assert.False(Shown(p, "SettingsTab/Twitter"));
            p.Start();
            p.PlayToTheEnd();
            Click(p, "GameOver/Twitter");
            Assert.True(p.Run.RunUntil(() => !SocialMediaManager.Instance.OtherAppFocus));
            // The debug message collects each answer. Exactly one success means a post made with a
            // kept login is not answered twice.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(SocialMediaManager.Instance.DebugMsg, "Twitter request succeeded"));
        }

        [Fact]
        public void TheLeaderboardButtonSignsInToTheGameService()
        {
            // With GP_USER_ID set, the game service sign-in succeeds and its id becomes the
            // SocialMediaManager's UserID.
            Environment.SetEnvironmentVariable("GP_USER_ID", "gp-1");
            using var p = new RunnerPlay(runsPlayed: 1);
            Click(p, "ChallengeMenu/Settings");
            Click(p, "SettingsTab/GlobalLeaderboard");
            Assert.True(p.Run.RunUntil(() => SocialMediaManager.Instance.UserID == "gp-1"), "the player is signed in");
        }

        [Fact]
        public void TheLinksOpenTheirPagesAndTheEndOfRunBoardsButtonsWork()
        {
            using var p = new RunnerPlay(runsPlayed: 1);
            // This button both unlocks an achievement and opens a campaign page, and each of these
            // is seen in the log.
            Click(p, "GemsMenu/PlayBB");
            Assert.Contains("Achievement unlocked: LocalGoatHero", Log(p));
            Assert.Contains("[OpenURL] https://control.kochava.com/v1/cpi/click?campaign_id=YOUR_GAME_CAMPAIGN_ID", Log(p));
            Click(p, "ChallengeMenu/Settings");
            Click(p, "SettingsTab/Songs");
            Assert.Contains("[OpenURL] https://control.kochava.com/v1/cpi/click?campaign_id=YOUR_SONGS_CAMPAIGN_ID", Log(p));
            Click(p, "Menu/Store");
            Assert.True(Shown(p, "UI Root/PurchaseMenu"));
            Click(p, "PurchaseMenu/Close");
            p.Start();
            p.PlayToTheEnd();
            // The rate button hides itself once used and ClickedRateButton is set, even though the
            // store review page is not opened here.
            Click(p, "GameOver/Rate");
            Assert.False(Shown(p, "GameOver/Rate"));
            Assert.True(p.Face.ClickedRateButton);
            Assert.Contains("[Etcetera] store review page not opened", Log(p));
            Click(p, "GameOver/FreeGems");
            Assert.True(Shown(p, "UI Root/PurchaseMenu"));
            // Friends and Global swap places on the game-over board.
            Click(p, "GameOver/Friends");
            Assert.True(Shown(p, "GameOver/Global"));
            Assert.False(Shown(p, "GameOver/Friends"));
        }

        [Fact]
        public void AFacebookLoginMakesTheNewPlayersRecord()
        {
            using var p = new RunnerPlay(runsPlayed: 1);
            // The 40 gems gathered before the login are kept. The new player's record is saved
            // with Currency 40 and the Classic skin unlocked.
            p.Face.GemScore = 40;
            LogIn(p);
            Assert.Equal("Ann Goat", ParseUser.CurrentUser["FBName"]);
            Assert.True(p.Run.RunUntil(() => ParseServer.Rows("PlayerData").Count == 1), "the player's record is stored");
            var data = LitJson.JsonMapper.ToObject<GoatPlayerData>((string)ParseServer.Rows("PlayerData").Single()["Data"]);
            Assert.Equal(40, data.Currency);
            Assert.True(data.Unlocks.ContainsKey("PlayerSkin_Classic"));
            // Once the login ends, LoggingIn is false and the overlay is gone. The tab then shows
            // the board, which is empty because no challenge is stored.
            Assert.False(ObmeLorLoginManager.Instance.LoggingIn);
            Assert.False(Shown(p, "UI Root/LoadingOverlay"));
            Click(p, "ChallengeMenu/Leaderboard");
            Assert.False(Shown(p, "LeaderboardTab/LoginGUI"));
            Assert.True(p.Run.RunUntil(() => Shown(p, "LeaderboardTab/NoResults")), "no challenges yet");
        }

        [Fact]
        public void TheLeaderboardListsTheTopChallengesAndOneIsPickedToRace()
        {
            // The runs are stored before boot so the login's sync fetches them. The first run's
            // objectId is kept for the replay check.
            string rita = StoredRun("Rita Rival", 30, "Frozen");
            StoredRun("Bob Runner", 5);
            using var p = new RunnerPlay(runsPlayed: 1);
            LogIn(p);
            Assert.True(p.Run.RunUntil(() => CachedDataManager.Instance.LocalTopLeaderboards.Count == 2), "the top challenges come");
            Click(p, "ChallengeMenu/Leaderboard");
            // The board lists the runs in score order, 30 before 5, and each row has the owner's
            // name, score, hours label and level sprite. A freshly stored run's row shows 48H.
            Assert.True(p.Run.RunUntil(() => p.Run.Find("Board").transform.childCount == 2 && !Shown(p, "UI Root/LoadingOverlay")));
            var first = p.Run.Find("Board").transform.GetChild(0);
            Assert.Equal("Rita Rival", first.Find("Name").GetComponent<UILabel>().text);
            Assert.Equal("30", first.Find("Score").GetComponent<UILabel>().text);
            Assert.Equal("48H", first.Find("Hours").GetComponent<UILabel>().text);
            Assert.Equal("Level_Frozen", first.Find("Level").GetComponent<UISprite>().spriteName);
            Assert.Equal("Bob Runner", p.Run.Find("Board").transform.GetChild(1).Find("Name").GetComponent<UILabel>().text);
            // The first click picks that row's run as the challenge: play mode, the run's id, the
            // Top100 flag and a ghost in the scene. A second click on it drops the run and goes
            // back to recording.
            Click(p, "Board/LeaderboardItem(Clone)");
            Assert.Equal(ReplayMode.Play, ReplayManager.Instance.Mode);
            Assert.Equal(rita, ReplayPlayer.Instance.CurrentChallenge.ID);
            Assert.True(ReplayPlayer.Instance.Top100);
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<GhostPlayer>());
            Click(p, "Board/LeaderboardItem(Clone)");
            Assert.Equal(ReplayMode.Record, ReplayManager.Instance.Mode);
            Assert.Null(ReplayPlayer.Instance.CurrentChallenge);
        }

        [Fact]
        public void BeatingATopChallengePaysItsRewardOnce()
        {
            // A score of 0 and a death at x -45 make a run the player beats just by getting past
            // the first spike.
            StoredRun("Bob Runner", 0, deathX: -45);
            using var p = new RunnerPlay(runsPlayed: 1);
            LogIn(p);
            Assert.True(p.Run.RunUntil(() => CachedDataManager.Instance.LocalTopLeaderboards.Count == 1));
            Click(p, "ChallengeMenu/Leaderboard");
            Assert.True(p.Run.RunUntil(() => Shown(p, "Board/LeaderboardItem(Clone)")));
            Click(p, "Board/LeaderboardItem(Clone)");
            // The tab is closed again before starting, and the picked challenge stays set for the
            // run.
            Click(p, "ChallengeMenu/Leaderboard");
            p.Start();
            Assert.True(p.Play(() => p.X > Runner.FirstSpikeX + 1f, 10f), "the runner jumps the first spike");
            p.PlayToTheEnd();
            Assert.True(p.Run.RunUntil(() => Shown(p, "ChallengeEnd(Clone)")));
            p.Run.Frames(2);
            Assert.Equal("Challenge won!", Label(p, "ChallengeEnd(Clone)/Title"));
            Assert.Equal("You beat a top run and earned 100 gems!", Label(p, "ChallengeEnd(Clone)/Message"));
            // Winning pays 100 gems once, because RewardAmount is back to 0 after the reward is
            // given.
            Assert.Equal(100, p.Face.GemScore);
            Assert.Equal(0, ReplayPlayer.Instance.RewardAmount);
        }

        [Fact]
        public void ASearchFindsChallengesByNameOrScoreAndThenCoolsDown()
        {
            StoredRun("Rita Rival", 30);
            // Same owner as the run above but an older version, so the name search lists only the
            // current version's 30-point run.
            StoredRun("Rita Rival", 25, version: "1.0");
            StoredRun("Bob Runner", 5);
            using var p = new RunnerPlay(runsPlayed: 1);
            LogIn(p);
            Click(p, "ChallengeMenu/Leaderboard");
            Assert.StartsWith("typed", p.Do("type SearchGUI/Input rita"));
            Click(p, "SearchGUI/Search");
            Assert.True(p.Run.RunUntil(() => p.Run.Find("Board").transform.childCount == 1 && !Shown(p, "SearchGUI/Spinner")), "the search's run shows");
            Assert.Equal("30", p.Run.Find("Board").transform.GetChild(0).Find("Score").GetComponent<UILabel>().text);
            // Right after a search the input is locked: typing is refused, the disabled cover
            // shows, and the field counts down from at most 10.
            Assert.Contains("locked", p.Do("type SearchGUI/Input 5"));
            Assert.True(Shown(p, "SearchGUI/Disabled"));
            Assert.InRange(int.Parse(p.Run.Find("SearchGUI/Input").GetComponent<UIInput>().value), 1, 10);
            // A search during the cooldown shows the three top challenges instead, with the
            // old-version run among them.
            Click(p, "SearchGUI/Search");
            Assert.True(p.Run.RunUntil(() => p.Run.Find("Board").transform.childCount == 3), "during the cooldown the top challenges show");
            Assert.True(p.Run.RunUntil(() => !Shown(p, "SearchGUI/Disabled")), "the search opens again");
            // When the search opens again the field is emptied. Timer(Clone) lasts a little
            // longer, so the next search waits for it too.
            Assert.Equal("", p.Run.Find("SearchGUI/Input").GetComponent<UIInput>().value);
            // The cooldown ends (under half a second after the input shows 0 and opens).
            Assert.True(p.Run.RunUntil(() => !Shown(p, "Timer(Clone)")));
            // A score search for 6 lists two runs, with the 5-point one second.
            Assert.StartsWith("typed", p.Do("type SearchGUI/Input 6"));
            Click(p, "SearchGUI/Search");
            Assert.True(p.Run.RunUntil(() => p.Run.Find("Board").transform.childCount == 2 && !Shown(p, "SearchGUI/Spinner")));
            Assert.Equal("5", p.Run.Find("Board").transform.GetChild(1).Find("Score").GetComponent<UILabel>().text);
        }

        [Fact]
        public void AfterAFacebookLoginTheFirstRunIsPostedFreeWithTheTutorial()
        {
            // Seed 3 fixes the level. The Facebook ids are set only after boot, so the login
            // happens from the posting popup rather than the leaderboard tab.
            using var p = new RunnerPlay(runsPlayed: 1, seed: 3);
            Environment.SetEnvironmentVariable("FB_USER_ID", "fb-1");
            Environment.SetEnvironmentVariable("FB_USER_NAME", "Ann Goat");
            PlayAPostableRun(p);
            int score = p.Face.Score;
            Click(p, "GameOver/Flag");
            // While logged out, the flag first asks for a Facebook login.
            Assert.True(Shown(p, "FBLogin(Clone)"), "posting asks for a login first");
            Click(p, "FBLogin(Clone)/Login");
            Assert.False(Shown(p, "FBLogin(Clone)"));
            // The first post after a login runs the submit-run tutorial. In it the post is free,
            // no video is offered, and Exit cannot be pressed until the post is made.
            Assert.True(p.Run.RunUntil(() => p.Face.CurrentGameState == Enums.GameState.SubmitRunTutorial), "the submit-run tutorial starts after the login");
            Assert.NotNull(ParseUser.CurrentUser);
            Click(p, "GameOver/Flag");
            Assert.Equal("Free", Label(p, "FlagRecord(Clone)/Gems/Label"));
            Assert.False(Shown(p, "FlagRecord(Clone)/Video"));
            Assert.True(Shown(p, "UI Root/TutorialPointer"));
            Assert.Contains("not pressable", p.Do("click FlagRecord(Clone)/Exit"));
            Click(p, "FlagRecord(Clone)/Gems");
            Assert.True(p.Run.RunUntil(() => Shown(p, "PostingRules(Clone)")), "the posting rules show");
            Assert.False(Shown(p, "FlagRecord(Clone)"));
            // The post is saved as a challenge with the run's score, the player's Facebook name
            // and this build's version, and LastFreeRunPost is stamped with the current time.
            Assert.True(p.Run.RunUntil(() => ParseServer.Rows("Challenge").Count == 1), "the run is stored as a challenge");
            var run = LitJson.JsonMapper.ToObject<GoatChallenge>((string)ParseServer.Rows("Challenge").Single()["Data"]);
            Assert.Equal(score, run.Score);
            Assert.Equal("Ann Goat", run.Owner);
            Assert.Equal(BootLoader.VERSION_NUMBER, run.Version);
            // LastFreeRunPost holds DateTime ticks, checked to lie within the last minute.
            Assert.InRange(new DateTime(p.Face.LastFreeRunPost), DateTime.Now.AddMinutes(-1), DateTime.Now);
            Click(p, "PostingRules(Clone)/Exit");
            // Leaving the rules ends the tutorial for good and returns the state to Dead.
            Assert.False(p.Face.ShowSubmitTutorial);
            Assert.Equal(Enums.GameState.Dead, p.Face.CurrentGameState);
            Click(p, "GameOver/Flag");
            // With the run posted, the flag no longer opens the posting popup.
            Assert.False(Shown(p, "FlagRecord(Clone)"), "a run is posted once");
        }

        // ---------- the rules ----------

        [Fact]
        public void TooFewGemsBuyNothing()
        {
            using var p = new RunnerPlay(runsPlayed: 1);
            // One gem short of Elsa's 500. The message says so, nothing is spent or unlocked, and
            // both Buy and Purchase stay.
            p.Face.GemScore = 499;
            Click(p, "Shop/Skins");
            Click(p, "SkinsTab/Elsa/Buy");
            Click(p, "Buy(Clone)/Purchase");
            Assert.Equal("Not enough gems!", Label(p, "Buy(Clone)/Message"));
            Assert.Equal(499, p.Face.GemScore);
            Assert.False(Unlock("PlayerSkin_Elsa").Unlocked);
            Assert.True(Shown(p, "SkinsTab/Elsa/Buy"));
            Assert.True(Shown(p, "Buy(Clone)/Purchase"));
        }

        [Fact]
        public void ALockedSkinOrLevelIsOnlyPreviewedAndRevertedOnClose()
        {
            using var p = new RunnerPlay(runsPlayed: 1);
            Click(p, "Shop/Themes");
            // A locked theme is shown as the active level while the current level stays Classic.
            // Opening the skins tab closes the themes tab and puts the level back.
            Click(p, "ThemesTab/Frozen/Toggle");
            Assert.Equal(Enums.LevelSkinType.Frozen, UnlockManager.Instance.ActiveLevelSkin);
            Assert.Equal(Enums.LevelSkinType.Classic, UnlockManager.Instance.CurrentLevelSkin);
            Click(p, "Shop/Skins");
            Assert.False(Shown(p, "Shop/ThemesTab"));
            Click(p, "SkinsTab/Elsa/Toggle");
            Assert.Equal("Elsa", SkinShown(p));
            Assert.Equal(Enums.PlayerSkinType.Classic, UnlockManager.Instance.CurrentPlayerSkin);
            // Clicking the open tab's button closes it. The previewed Elsa is taken off, no equip
            // effect plays and nothing is saved.
            Click(p, "Shop/Skins");
            Assert.False(Shown(p, "Shop/SkinsTab"));
            Assert.Equal("Classic", SkinShown(p));
            Assert.Equal(Enums.LevelSkinType.Classic, UnlockManager.Instance.ActiveLevelSkin);
            Assert.False(Shown(p, "EquipEffect(Clone)"));
            Assert.Equal("Classic", PlayerPrefs.GetString("CurrentPlayerSkin", "Classic"));
        }

        [Fact]
        public void APowerUpWithNoneLeftCannotBeChosen()
        {
            // One Buster is stored and no Bear, so the Bear toggle is refused, covered and its
            // count drawn in red.
            using var p = new RunnerPlay(runsPlayed: 1, before: () => PlayerPrefs.SetInt("Amount:Powerup_Buster", 1));
            Click(p, "Shop/Powerups");
            Assert.Contains("not pressable", p.Do("click PowerupsTab/Bear/Toggle"));
            Assert.True(Shown(p, "PowerupsTab/Bear/Disabled"));
            var red = p.Run.Find("PowerupsTab/Bear/Circle/Amount").GetComponent<UILabel>().color;
            Assert.True(red.r > 0f && red.g == 0f && red.b == 0f, "the count is red");
            Click(p, "PowerupsTab/Buster/Toggle");
            Assert.Equal(Enums.PowerUpType.Buster, p.Player.CurrentPowerUp);
            // Clicking the chosen power-up again takes it off, back to None.
            Click(p, "PowerupsTab/Buster/Toggle");
            Assert.Equal(Enums.PowerUpType.None, p.Player.CurrentPowerUp);
        }

        [Fact]
        public void AStorePurchaseNotPaidGivesNothing()
        {
            using var p = new RunnerPlay(runsPlayed: 1);
            Click(p, "HUD/AddGems");
            // With no payment set up, the second pack fails: no gems, no CompletedIAP and an error
            // event, and the focus handed to the store comes back.
            Click(p, "GemsMenu/Gems2");
            Assert.True(p.Run.RunUntil(() => Log(p).Contains("Purchase error: payment not completed")));
            Assert.Equal(0, p.Face.GemScore);
            Assert.False(p.Face.CompletedIAP);
            Assert.Contains("[Flurry] Purchase_Error {Error=payment not completed}", Log(p));
            Assert.False(SocialMediaManager.Instance.OtherAppFocus);
        }

        [Fact]
        public void WhileAnotherAppHasTheFocusTheGemsMenuIgnoresTaps()
        {
            using var p = new RunnerPlay(runsPlayed: 1);
            Click(p, "HUD/AddGems");
            // While another app holds the focus, the pack click starts no purchase and the menu's
            // close is ignored.
            SocialMediaManager.Instance.StartOtherAppFocus();
            Click(p, "GemsMenu/Gems1");
            Assert.DoesNotContain("[IAP] purchase", Log(p));
            Click(p, "GemsMenu/FadeOut");
            Assert.True(Shown(p, "GemsMenu/FadeOut"), "the menu stays open");
        }

        [Fact]
        public void OfflineTheButtonsShowTheNoConnectivityPopup()
        {
            using var p = new RunnerPlay(runsPlayed: 1);
            // Reachability is set after boot, so the menus are already built online and only the
            // clicks meet the offline state.
            Application.internetReachability = NetworkReachability.NotReachable;
            Click(p, "GemsMenu/Gems1");
            Assert.True(Shown(p, "NoConnectivity(Clone)"));
            Assert.DoesNotContain("[IAP] purchase", Log(p));
            Click(p, "NoConnectivity(Clone)/Panel/OK");
            Assert.True(p.Run.RunUntil(() => !Shown(p, "NoConnectivity(Clone)")), "its OK closes it");
            // The suits button also shows the popup. A run played offline raises no ad error, and
            // the flag shows no login popup.
            Click(p, "HUD/PowerSuit/Button");
            Click(p, "PurchaseMenu/BuySuits");
            Assert.True(Shown(p, "NoConnectivity(Clone)"));
            p.Start();
            p.PlayToTheEnd();
            Assert.False(p.Face.AdError);
            Click(p, "GameOver/Flag");
            Assert.False(Shown(p, "FBLogin(Clone)"));
            // Two popup messages exist at the end of the offline steps.
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<PopupMessage>().Length);
        }

        [Fact]
        public void ACancelledFacebookLoginLeavesThePlayerLoggedOut()
        {
            // No FB_USER_ID is set, so the stub login is cancelled.
            using var p = new RunnerPlay(runsPlayed: 1);
            var face = p.Face;
            Click(p, "ChallengeMenu/Leaderboard");
            Click(p, "LoginGUI/Login");
            Assert.True(p.Run.RunUntil(() => Log(p).Contains("Facebook Login failed with error: login cancelled")));
            p.Run.Frames(2);
            // After a cancel the overlay and LoggingIn are cleared, no user is set and focus
            // returns. The same Interface remains, so the level was not reloaded.
            Assert.False(Shown(p, "UI Root/LoadingOverlay"));
            Assert.False(ObmeLorLoginManager.Instance.LoggingIn);
            Assert.Null(ParseUser.CurrentUser);
            Assert.False(SocialMediaManager.Instance.OtherAppFocus);
            Assert.Same(face, Interface.Instance);
        }

        [Fact]
        public void ALoggedInPlayerIsStillLoggedInAtTheNextStart()
        {
            // A store file with a unique temp name is given to ParseServer.Reset. The same file is
            // passed again after the login, and the user is still found on the server afterwards.
            string store = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "parse-" + Guid.NewGuid().ToString("N") + ".json");
            ParseServer.Reset(store);
            StoredRun("Bob Runner", 42);
            using (var p = new RunnerPlay(runsPlayed: 1))
            {
                LogIn(p);
                string user = ParseUser.CurrentUser.ObjectId;
                Assert.True(p.Run.RunUntil(() => CachedDataManager.Instance.LocalTopLeaderboards.Count == 1), "the login's sync fetches the top runs");
                // The second Reset with the same file, followed by a boot on the device, is what
                // the login must survive: the same user id, the user row still on the server, and
                // the search offered instead of the login.
                ParseServer.Reset(store);
                p.Run.Device("device-1");
                // The statics start as a new process has them: no name from Facebook, the SDK's user read from the device.
                ObmeLorLoginManager.CurrentUsername = "Null";
                SetStatic(typeof(ParseUser), "currentSaved", "");
                p.Run.Load(Runner.BootScene);
                Assert.True(p.Run.RunUntil(() => p.Run.Scene(Runner.GameScene) && Interface.Instance != null), "the game starts again");
                p.Run.Frames(2);
                Assert.Equal(user, ParseUser.CurrentUser?.ObjectId);
                Assert.NotNull(new ParseQuery<ParseUser>().WhereEqualTo("objectId", user).FirstAsync().Result);
                Click(p, "ChallengeMenu/Leaderboard");
                Assert.True(Shown(p, "LeaderboardTab/SearchGUI") && !Shown(p, "LeaderboardTab/LoginGUI"), "the tab offers the search");
                // The top runs fetched by the first login's sync show on the board after the
                // restart.
                Assert.True(p.Run.RunUntil(() => p.Run.Find("Board").transform.childCount == 1), "the top runs fetched before are on the tab");
                Assert.Equal("Bob Runner", p.Run.Find("Board").transform.GetChild(0).Find("Name").GetComponent<UILabel>().text);
                PlayAPostableRun(p);
                Click(p, "GameOver/Flag");
                // The post is paid with gems. It becomes the second challenge row, after the
                // stored run, and its owner is the logged-in player's name.
                Click(p, "FlagRecord(Clone)/Gems");
                Assert.True(p.Run.RunUntil(() => ParseServer.Rows("Challenge").Count == 2), "the run is posted");
                Assert.Equal("Ann Goat", LitJson.JsonMapper.ToObject<GoatChallenge>((string)ParseServer.Rows("Challenge")[1]["Data"]).Owner);
            }
            // The temp store file is deleted after the play has been disposed.
            System.IO.File.Delete(store);
        }

        [Fact]
        public void AReturningPlayerTakesTheServersDataOnLogin()
        {
            // The server's data holds 777 gems, Elsa owned, 3 Bears and a high score of 12. All of
            // these replace the local values on login, and the unlock is written to PlayerPrefs.
            string user = ReturningPlayer("{\"Currency\":777,\"Unlocks\":{\"PlayerSkin_Classic\":0,\"LevelSkin_Classic\":0,\"PlayerSkin_Retired\":0,\"PlayerSkin_Elsa\":0,\"Powerup_Bear\":3},\"HighScore\":12}");
            using var p = new RunnerPlay(runsPlayed: 1);
            LogIn(p);
            Assert.Equal(user, ParseUser.CurrentUser.ObjectId);
            Assert.Equal(777, p.Face.GemScore);
            Assert.True(Unlock("PlayerSkin_Elsa").Unlocked);
            Assert.Equal(1, PlayerPrefs.GetInt("Unlock:PlayerSkin_Elsa"));
            Assert.Equal(3, Unlock("Powerup_Bear").Amount);
            Assert.Equal(12, CachedDataManager.Instance.LocalPlayerData.HighScore);
            Assert.Equal("777", Label(p, "HUD/Gems"));
            Click(p, "ChallengeMenu/Leaderboard");
            Assert.True(Shown(p, "LeaderboardTab/SearchGUI") && !Shown(p, "LeaderboardTab/LoginGUI"), "the tab offers the search");
        }

        [Fact]
        public void AReturningPlayerWhoseDataCannotBeFetchedKeepsTheServersData()
        {
            // The stored data is only {"Currency":777}. The check at the end expects this exact
            // text, so a failed fetch must not let local data overwrite it.
            ReturningPlayer("{\"Currency\":777}");
            using var p = new RunnerPlay(runsPlayed: 1);
            Environment.SetEnvironmentVariable("FB_USER_ID", "fb-1");
            Click(p, "ChallengeMenu/Leaderboard");
            // The server answers the login and the name's save, refuses the query of the player's data (its request
            // limit), then answers again.
            ParseServer.RequestLimitPerSecond = 2;
            // A background task waits up to 10 seconds for the first refused request, then lifts
            // the limit so later requests are answered.
            var answersAgain = System.Threading.Tasks.Task.Run(() =>
            {
                System.Threading.SpinWait.SpinUntil(() => ParseServer.RejectedRequests > 0, 10000);
                ParseServer.RequestLimitPerSecond = 0;
            });
            Click(p, "LoginGUI/Login");
            // The wait ends only when the limit is lifted and the login has finished. The 30 extra
            // frames leave time for any late save.
            Assert.True(p.Run.RunUntil(() => answersAgain.IsCompleted && !ObmeLorLoginManager.Instance.LoggingIn));
            p.Run.Frames(30);
            Assert.Equal("{\"Currency\":777}", ParseServer.Rows("PlayerData").Single()["Data"]);
        }

        [Fact]
        public void PostingNeedsTheMinimumScore()
        {
            using var p = new RunnerPlay(runsPlayed: 1);
            // Logged in, but the run is played without aiming for the minimum, so the popup says
            // the score is too low and offers no way to pay.
            LogIn(p);
            p.Start();
            p.PlayToTheEnd();
            Click(p, "GameOver/Flag");
            Assert.Equal("Your score is too low to post.", Label(p, "FlagRecord(Clone)/Status"));
            Assert.False(Shown(p, "FlagRecord(Clone)/Gems"));
            Assert.False(Shown(p, "FlagRecord(Clone)/Video"));
            Click(p, "FlagRecord(Clone)/Exit");
            Assert.False(Shown(p, "FlagRecord(Clone)"));
        }

        [Fact]
        public void APaidPostNeedsTheGemsOrAVideo()
        {
            using var p = new RunnerPlay(runsPlayed: 1, seed: 3, before: () =>
            {
                // The last free post was 47 hours ago, so this post costs 100 gems. The tutorial
                // is turned off so the normal popup shows.
                PlayerPrefs.SetString("LastFreeRunPost", DateTime.Now.AddHours(-47).Ticks.ToString());
                PlayerPrefs.SetInt("ShowSubmitTutorial", 0);
            });
            LogIn(p);
            long lastFree = p.Face.LastFreeRunPost;
            PlayAPostableRun(p);
            p.Face.GemScore = 99;
            Click(p, "GameOver/Flag");
            Assert.Equal("100", Label(p, "FlagRecord(Clone)/Gems/Label"));
            Click(p, "FlagRecord(Clone)/Gems");
            // With 99 gems the post is refused and the gem count does not change.
            Assert.Equal("Not enough gems!", Label(p, "FlagRecord(Clone)/Status"));
            Assert.Equal(99, p.Face.GemScore);
            // Paid for with gems while the network is gone: nothing is posted, and the gems come back.
            p.Face.GemScore = 100;
            Application.internetReachability = NetworkReachability.NotReachable;
            // The gems are paid offline: the no-connectivity popup shows and the 100 gems are
            // given back.
            Click(p, "FlagRecord(Clone)/Gems");
            Assert.True(Shown(p, "NoConnectivity(Clone)"));
            Assert.Equal(100, p.Face.GemScore);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            p.Face.GemScore = 99;
            // The video route posts without spending gems and leaves the last free post time as it
            // was.
            Click(p, "FlagRecord(Clone)/Video");
            Assert.True(p.Run.RunUntil(() => Shown(p, "FlagCongrats(Clone)")), "the run is posted after the video");
            Assert.True(p.Run.RunUntil(() => ParseServer.Rows("Challenge").Count == 1));
            Assert.Equal(lastFree, p.Face.LastFreeRunPost);
            Assert.Equal(99, p.Face.GemScore);
        }

        [Fact]
        public void ADayAfterTheLastOneCountsOnAndAMissedDayStartsAgain()
        {
            // Played yesterday on a 3-day streak, so today is day 4. It pays 200 gems, against 50
            // for day 1 in the first-day test, with days 1 to 4 checked.
            using (var p = new RunnerPlay(runsPlayed: 1, dailyBonus: true, before: () => Played(DateTime.Today.AddDays(-1), 3)))
            {
                Assert.True(p.Run.RunUntil(() => Shown(p, "DailyReward(Clone)/X")));
                Assert.Equal(4, p.Face.ConsecutiveDaysPlayed);
                Assert.Equal(200, p.Face.GemScore);
                foreach (var day in new[] { 1, 2, 3, 4 }) Assert.True(Shown(p, "DailyReward(Clone)/Week/Day" + day + "/Check"));
                Assert.False(Shown(p, "DailyReward(Clone)/Week/Day5/Check"));
            }
            // Fresh resets the statics between the two boots.
            Fresh();
            // Last played two days back, which breaks the streak: back to day 1 and 50 gems.
            using (var p = new RunnerPlay(runsPlayed: 1, dailyBonus: true, before: () => Played(DateTime.Today.AddDays(-2), 3)))
            {
                Assert.True(p.Run.RunUntil(() => Shown(p, "DailyReward(Clone)/X")));
                Assert.Equal(1, p.Face.ConsecutiveDaysPlayed);
                Assert.Equal(50, p.Face.GemScore);
            }
        }
        /// <summary>
        /// Writes the last day played as yyyy-MM-dd and the streak length into PlayerPrefs, the
        /// values the daily popup reads at boot.
        /// </summary>
        static void Played(DateTime day, int daysInARow)
        {
            PlayerPrefs.SetString("LastDayPlayed", day.ToString("yyyy-MM-dd"));
            PlayerPrefs.SetInt("ConsecutiveDaysPlayed", daysInARow);
        }

        [Fact]
        public void TheFifthDayPaysAPowerUpAndDrawsTheNextPrize()
        {
            // Day 5's prize is the power-up named in CurrentRewardPowerup. It pays one Buster and
            // no gems, shows "x 1", and a different power-up is drawn for the next time.
            using var p = new RunnerPlay(runsPlayed: 1, dailyBonus: true, before: () =>
            {
                Played(DateTime.Today.AddDays(-1), 4);
                PlayerPrefs.SetString("CurrentRewardPowerup", "Powerup_Buster");
            });
            Assert.Equal("Buster", p.Run.Find("DailyReward(Clone)/Week/Day5/Reward").GetComponent<UISprite>().spriteName);
            Assert.True(p.Run.RunUntil(() => Shown(p, "DailyReward(Clone)/X")));
            Assert.Equal(1, Unlock("Powerup_Buster").Amount);
            Assert.Equal(0, p.Face.GemScore);
            Assert.Equal("x 1", Label(p, "DailyReward(Clone)/RewardText"));
            Assert.NotEqual("Powerup_Buster", p.Face.CurrentRewardPowerup);
            Assert.StartsWith("Powerup_", p.Face.CurrentRewardPowerup);
        }

        [Fact]
        public void AfterTheFifthDayTheWeekStartsAgain()
        {
            using var p = new RunnerPlay(runsPlayed: 1, dailyBonus: true, before: () =>
            {
                // After a 5-day streak the next day starts a new week at day 1 with 50 gems, and
                // StartDate becomes today's day of the year. The stored 1 is there to see it
                // replaced.
                Played(DateTime.Today.AddDays(-1), 5);
                PlayerPrefs.SetInt("StartDate", 1);
            });
            Assert.True(p.Run.RunUntil(() => Shown(p, "DailyReward(Clone)/X")));
            Assert.Equal(1, p.Face.ConsecutiveDaysPlayed);
            Assert.Equal(DateTime.Today.DayOfYear, p.Face.StartDate);
            Assert.Equal(50, p.Face.GemScore);
            Assert.False(Shown(p, "DailyReward(Clone)/Week/Day2/Check"));
        }

        [Fact]
        public void ACancelledTwitterOrGameServiceSignInShowsNothing()
        {
            // With no ids set, both sign-ins are cancelled. The Twitter button stays, and the
            // achievements screen is not tried.
            using var p = new RunnerPlay(runsPlayed: 1);
            Click(p, "ChallengeMenu/Settings");
            Click(p, "SettingsTab/Twitter");
            Assert.True(p.Run.RunUntil(() => Log(p).Contains("[Flurry] Twitter_Login_Cancelled")));
            Assert.True(Shown(p, "SettingsTab/Twitter"));
            Assert.False(Shown(p, "SettingsTab/TwitterLoggedIn"));
            Click(p, "SettingsTab/Achievements");
            Assert.True(p.Run.RunUntil(() => Log(p).Contains("[Flurry] Google_Login_Cancelled")));
            Assert.DoesNotContain("[GPG] achievements not shown", Log(p));
        }
    }
}
