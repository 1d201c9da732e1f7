// The Login scene's jobs: the start, creating an account, logging in again, the second-device check, the missions'
// rollover, the status heartbeat and the on-screen keyboard, run as a player would against the stand-in servers.
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test builds its own GameRun in a using block, so the run is disposed when the test
    /// ends. Checks then read static state such as StaticInfo, PlayerPrefs and PhotonNetwork after
    /// the run has driven the scene.
    /// </summary>
    public class LoginTests
    {
        /// <summary>
        /// Panel is the create-account form's path, and tests add children to it, as in Panel +
        /// "/Username".
        /// </summary>
        const string Panel = GameRun.Panel;

        /// <summary>
        /// Bundle parses the server's JSON for a device into an array. In these tests, index 0
        /// holds player rows and index 1 holds task rows, so bundle[0][0] is the device's first
        /// player, and an empty bundle[0] means that device has no player.
        /// </summary>
        static JArray Bundle(GameRun run, string device) => JArray.Parse(run.Get(device + "/_/DeviceID"));

        [Fact]
        public void LoginSceneStartsTheGame()
        {
            using var run = new GameRun();
            run.Load("Login");
            run.Frames(1);
            // A single frame is enough for Login to set both sound prefs to "ON" and take its
            // unique ID from the run's default device.
            Assert.Equal("ON", PlayerPrefs.GetString("BGM"));
            Assert.Equal("ON", PlayerPrefs.GetString("SFX"));
            Assert.Equal("device-1", StaticInfo.uniqueID);
        }

        [Fact]
        public void CreateAccountMakesThePlayerAndOpensTheLobby()
        {
            using var run = new GameRun();
            run.Load("Login");
            Assert.True(run.RunUntil(() => run.Find(Panel) != null), "the create-account panel shows");
            run.Unreachable(true);
            run.Do("type " + Panel + "/Username Racer1");
            run.Do("click " + Panel + "/CreateBTN");
            Assert.True(run.RunUntil(() => run.Find("Canvas/AccountExistPanel") != null), "a request that fails brings the form back");
            run.Do("click Canvas/AccountExistPanel/CloseBTN");
            run.Unreachable(false);
            run.Do("click " + Panel + "/CreateBTN");
            Assert.True(run.RunUntil(() => run.Scene("LobbyAlt")), "the lobby loads");
            var bundle = Bundle(run, "device-1");
            var player = bundle[0][0];
            Assert.Equal("Racer1", (string)player["_username"]);
            // A new account starts with 2000 gold and 1000 gems. Its task rows are four DAY, four
            // WEEK and at least one LIFETIME.
            Assert.Equal(2000, (int)player["_gold"]);
            Assert.Equal(1000, (int)player["_gem"]);
            var tasks = bundle[1].Select(t => (string)t["_resetTime"]).ToList();
            Assert.Equal(4, tasks.Count(t => t == "DAY"));
            Assert.Equal(4, tasks.Count(t => t == "WEEK"));
            Assert.Contains("LIFETIME", tasks);
            Assert.Equal("Racer1", PlayerPrefs.GetString("Username"));
            Assert.Equal("False", PlayerPrefs.GetString("IsFirstUse"));
            // _status joins the device ID and the username, so "device-1" plus "Racer1" gives
            // "device-1Racer1". RunUntil polls until the heartbeat has written it.
            Assert.True(run.RunUntil(() => (string)Bundle(run, "device-1")[0][0]["_status"] == "device-1Racer1"), "the heartbeat marks the account online");

            // The account is gone from the server when the game goes back to its Login scene: the form shows again.
            run.Post("delete from playerInfo where _username = 'Racer1';");
            // LoadSaveAccount is called directly on the lobby's manager, after the row was
            // deleted, to start the return to Login.
            GameObject.Find("LobbyManager").GetComponent<LobbyManager>().LoadSaveAccount();
            Assert.True(run.RunUntil(() => run.Find(Panel) != null), "the create-account panel shows");
            // After 60 more frames the scene must still be Login and not have moved on.
            run.Frames(60);
            Assert.True(run.Scene("Login"));
        }

        /// <summary>
        /// The three cases cover a name of only 3 characters, a name with "$", and a name already
        /// held by another device.
        /// </summary>
        [Theory]
        [InlineData("abc", "NICKNAME MUST HAVE AT LEAST 4 CHARACTERS!")]
        [InlineData("ab$cd", "NICKNAME CAN NOT CONTAIN SPECIAL CHARACTERS!")]
        [InlineData("Taken1", "USERNAME IS NOT AVAILABLE!\nPLEASE TRY AGAIN WITH DIFFERENT USERNAME!")]
        public void CreateAccountRefusesBadOrTakenNames(string name, string error)
        {
            using var run = new GameRun("device-2");
            // Taken1 belongs to device-1 while this run is device-2, so device-2's player rows
            // stay empty unless a create succeeds.
            run.Post("insert into playerInfo (_username,_gold,_gem,_deviceID) values('Taken1',5,5,'device-1');");
            run.Load("Login");
            Assert.True(run.RunUntil(() => run.Find(Panel) != null));
            run.Do("type " + Panel + "/Username " + name);
            run.Do("click " + Panel + "/CreateBTN");
            // The current error text is the failure message, so a mismatch shows what appeared
            // instead.
            Assert.True(run.RunUntil(() => run.TextAt("Canvas/AccountExistPanel/ErrorText") == error), run.TextAt("Canvas/AccountExistPanel/ErrorText"));
            Assert.Empty(Bundle(run, "device-2")[0]);
            Assert.True(run.Scene("Login"));
            run.Do("click Canvas/AccountExistPanel/CloseBTN");
            Assert.NotNull(run.Find(Panel + "/Username"));
            run.Do("click " + Panel + "/CreateBTN");
            // After another click, no two daily tasks in StaticInfo.dailyTaskList may share a
            // description.
            Assert.Equal(StaticInfo.dailyTaskList.Count, StaticInfo.dailyTaskList.Select(t => t.description).Distinct().Count());
        }

        [Fact]
        public void KeyboardTextGoesToTheNameAndConfirms()
        {
            using var run = new GameRun();
            run.Load("Login");
            Assert.True(run.RunUntil(() => run.Find(Panel) != null));
            // Clicking the name field opens the touch keyboard. Text confirmed there creates the
            // account and loads the lobby without CreateBTN being clicked.
            run.Do("click " + Panel + "/Username");
            Assert.NotNull(TouchScreenKeyboard.Current);
            run.Do("type keyboard Typist");
            Assert.True(run.RunUntil(() => run.Scene("LobbyAlt")));
            Assert.Equal("Typist", (string)Bundle(run, "device-1")[0][0]["_username"]);
        }

        [Fact]
        public void LogInAgainLoadsThePlayer()
        {
            using var run = new GameRun();
            run.CreateAccount("Racer1");
            // The SQL gives Racer1 1234 gold, the COW character item and the TEAM clan led by
            // Racer1, and the login must load all of this.
            run.Post("update playerInfo set _clan = 'TEAM', _gold = 1234 where _username = 'Racer1';" +
                "insert into playerItem (_username,_item,_type) values('Racer1','COW','Character');" +
                "insert into clanInfo (_name,_leader,_emblem,_league) values('TEAM','Racer1','2',0);");
            run.LogIn();
            Assert.Equal("Racer1", StaticInfo.playerName);
            Assert.Equal(1234, StaticInfo.gold);
            Assert.Equal("TEAM", StaticInfo.clan);
            // isClanMaster is true because clanInfo lists Racer1 as TEAM's _leader.
            Assert.True(StaticInfo.isClanMaster);
            Assert.Equal(new[] { "COW" }, StaticInfo.p_characterList);
            // characterCollection holds 12 entries even though the player owns only one character.
            Assert.Equal(12, StaticInfo.characterCollection.Count);
            Assert.Equal(4, StaticInfo.dailyTaskList.Count);
            Assert.Equal(4, StaticInfo.weeklyTaskList.Count);
            Assert.Equal("Racer1", PhotonNetwork.player.NickName);
            // Photon's player properties carry a Character of "MOUNTY" and the clan name.
            Assert.Equal("MOUNTY", PhotonNetwork.player.CustomProperties["Character"]);
            Assert.Equal("TEAM", PhotonNetwork.player.CustomProperties["Clan"]);
        }

        [Fact]
        public void AnAccountOnlineOnAnotherDeviceIsRefused()
        {
            using var run = new GameRun();
            run.CreateAccount("Racer1");
            // A _gpgID on the account lets a second device reach it through the GPID pref.
            run.Post("update playerInfo set _gpgID = 'gp-1' where _username = 'Racer1';");
            run.LogIn();
            Assert.True(run.RunUntil(() => (string)Bundle(run, "device-1")[0][0]["_status"] == "device-1Racer1"), "the heartbeat marks the account online");

            run.Device("device-2");
            // These prefs are set on device-2 before Login loads, so the scene finds the gp-1
            // account while it is online on device-1.
            PlayerPrefs.SetString("FORCERESET1", "ALREADY");
            PlayerPrefs.SetString("GPID", "gp-1");
            run.Load("Login");
            Assert.True(run.RunUntil(() => run.Find("Canvas/MultiAccText") != null), "the multi-account text shows");
            // Ten frames after the message, Photon must still be disconnected and the game still
            // on Login.
            run.Frames(10);
            Assert.False(PhotonNetwork.connected);
            Assert.True(run.Scene("Login"));
        }

        [Fact]
        public void ANewDayRenewsTheDailyMissions()
        {
            using var run = new GameRun();
            run.CreateAccount("Racer1");
            // Every non-lifetime task is given progress 3 and claimed, and _taskDay is moved to
            // yesterday with SQLite's date(), so the next login sees a new day.
            run.Post("update playerTask set _progress = 3, _claimCheck = 'YES' where _resetTime <> 'LIFETIME';" +
                "update playerInfo set _taskDay = date(current_date, '-1 day');");
            run.LogIn();
            // The test waits until every DAY row's progress is back to 0. Then _isNewDay is "NO",
            // claims are cleared, and the sorted server IDs match the client's daily list, so
            // order is ignored.
            Assert.True(run.RunUntil(() => Bundle(run, "device-1")[1].Where(t => (string)t["_resetTime"] == "DAY").All(t => (int)t["_progress"] == 0)));
            var bundle = Bundle(run, "device-1");
            Assert.Equal("NO", (string)bundle[0][0]["_isNewDay"]);
            var daily = bundle[1].Where(t => (string)t["_resetTime"] == "DAY").ToList();
            Assert.All(daily, t => Assert.Equal("NO", (string)t["_claimCheck"]));
            Assert.Equal(daily.Select(t => (int)t["_id"]).OrderBy(i => i), StaticInfo.dailyTaskList.Select(t => t.id).OrderBy(i => i));
        }

        [Fact]
        public void ANewWeekRenewsTheWeeklyMissions()
        {
            using var run = new GameRun();
            run.CreateAccount("Racer1");
            // Moving _taskDay eight days back passes a week boundary, and only WEEK rows are given
            // progress.
            run.Post("update playerTask set _progress = 3 where _resetTime = 'WEEK';" +
                "update playerInfo set _taskDay = date(current_date, '-8 day');");
            run.LogIn();
            Assert.True(run.RunUntil(() => Bundle(run, "device-1")[1].Where(t => (string)t["_resetTime"] == "WEEK").All(t => (int)t["_progress"] == 0)));
            // Both ID lists are sorted before comparing, so only the server's and the client's
            // weekly sets must agree.
            Assert.Equal(Bundle(run, "device-1")[1].Where(t => (string)t["_resetTime"] == "WEEK").Select(t => (int)t["_id"]).OrderBy(i => i),
                StaticInfo.weeklyTaskList.Select(t => t.id).OrderBy(i => i));
        }
    }
}
