// The backend library's jobs (ValraNix) against the Parse stand-in: the debug menu scene ParseTest clicked by its
// OnGUI labels, and the managers called as the runner calls them; then its rules: retry on 155, failure callbacks,
// purchases refused, queries that find nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Host;
using Parse;
using StubParse;
using UnityEngine;
using ValraNix;
using Xunit;

namespace Game.Tests
{
    /// <summary>A new start of the debug menu scene over an empty Parse store.</summary>
    sealed class Backend : IDisposable
    {
        /// <summary>
        /// Owned by the fixture and disposed in Dispose. Load, Frames and RunUntil on it are all
        /// called from the constructing thread.
        /// </summary>
        public readonly GameRun Run = new GameRun();
        /// <summary>
        /// Taken when the fixture is built, on the thread that later runs the frames. The tests
        /// compare callback threads against it, so a manager that answers from a worker thread
        /// fails those assertions.
        /// </summary>
        public readonly int MainThread = Environment.CurrentManagedThreadId;
        /// <summary>
        /// A synchronized wrapper over Run.Log, set as Debug.Out so that log lines from other
        /// threads are written one at a time. Its methods lock on the wrapper itself, which is why
        /// the Log getter locks on it too.
        /// </summary>
        readonly TextWriter log;

        /// <summary>
        /// The order matters. The user is logged out before the store is emptied, so no current
        /// user points at a cleared row. The request limit goes back to 0 and the static caches are
        /// emptied, so no earlier test leaks state into this one. Debug.Out is redirected before
        /// the scene loads so its start-up lines are in the log. Two frames run before the test
        /// acts.
        /// </summary>
        public Backend()
        {
            ParseUser.LogOut();
            ParseServer.Reset();
            ParseServer.RequestLimitPerSecond = 0;
            FreshCaches();
            log = TextWriter.Synchronized(Run.Log);
            UnityEngine.Debug.Out = log;
            Run.Load("ParseTest");
            Run.Frames(2);
        }

        /// <summary>The managers' caches as a new start of the game has them (they are static).</summary>
        public static void FreshCaches()
        {
            // Only the closed type LevelManager<PuzzleLevel> is cleared; other type arguments keep
            // their own statics. Lists and dictionaries are emptied in place, and ParseObject
            // fields are set to null. A null field matches no case and is skipped. Numbers and
            // static events are untouched, so LeaderboardReturnLimit is reset by hand just below,
            // and tests that add a UserLoggedIn handler remove it themselves.
            foreach (var t in new[] { typeof(CurrencyManager), typeof(GameItemManager), typeof(InventoryManager), typeof(ProductManager), typeof(LeaderboardManager), typeof(LevelManager<PuzzleLevel>), typeof(PlayerDataManager) })
                foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    switch (f.GetValue(null))
                    {
                        case IList l: l.Clear(); break;
                        case IDictionary d: d.Clear(); break;
                        case ParseObject _: f.SetValue(null, null); break;
                    }
            LeaderboardManager.LeaderboardReturnLimit = 100;
        }

        /// <summary>
        /// Takes the same monitor the synchronized writer uses, so a read never sees a line half
        /// written.
        /// </summary>
        public string Log { get { lock (log) return Run.Log.ToString(); } }
        /// <summary>
        /// Returns RunUntil's answer. Every caller wraps it in Assert.True, so a condition never
        /// met fails the test with a message.
        /// </summary>
        public bool Until(Func<bool> condition, float seconds = 10f) => Run.RunUntil(condition, seconds);
        /// <summary>
        /// Polls the whole log for a substring. A line logged by an earlier step also satisfies it,
        /// so each expected text should be unique within the test.
        /// </summary>
        public void Logged(string text) => Assert.True(Until(() => Log.Contains(text)), "the log shows: " + text + "\n" + Log);

        /// <summary>Presses the menu's OnGUI button by its label, as the player does.</summary>
        public void Click(string label)
        {
            // Buttons appear in GUI.Drawn as "[label]". The wait gives an asynchronous answer time
            // to redraw the menu. Commands.Click must answer with text starting with "clicked",
            // and two frames then run before the next step.
            Assert.True(Until(() => GUI.Drawn.Contains("[" + label + "]")), "the menu shows " + label + ": " + string.Join(" ", GUI.Drawn));
            Assert.StartsWith("clicked", Commands.Click(label));
            Run.Frames(2);
        }
        /// <summary>
        /// Looks at the current frame's drawing once, without waiting; tests that expect a change
        /// wrap it in Until.
        /// </summary>
        public bool Shows(string label) => GUI.Drawn.Contains("[" + label + "]");

        /// <summary>Types into the menu's OnGUI text field that shows the given text, as the player does.</summary>
        public void Type(string field, string text)
        {
            // Fields appear in GUI.Drawn as "{text}" and are found by the text they show. After
            // typing "wrong" into the field that showed "Password", that field is then addressed
            // as "wrong", as the login test does.
            Assert.True(Until(() => GUI.Drawn.Contains("{" + field + "}")), "the menu shows the field " + field + ": " + string.Join(" ", GUI.Drawn));
            Assert.StartsWith("typed", Commands.Type(field, text));
            Run.Frames(2);
        }

        public string SignUp(string name = "UserName", string password = "Password")
        {
            bool done = false;
            UserManager.CreateAccount(name, password, name + "@mail.test", () => done = true);
            Assert.True(Until(() => done), "signed up " + name);
            return ParseUser.CurrentUser.ObjectId;
        }

        /// <summary>
        /// The token is derived from the id, with an expiry 60 days ahead. FBName is saved with
        /// Wait, so the name is in the store before this returns; the challenge search by name
        /// relies on that.
        /// </summary>
        public string FacebookLogin(string facebookId, string name)
        {
            bool done = false;
            UserManager.LoginWithFacebook(facebookId, "token-" + facebookId, DateTime.Now.AddDays(60), () => done = true);
            Assert.True(Until(() => done), "logged in with Facebook " + facebookId);
            ParseUser.CurrentUser["FBName"] = name;
            ParseUser.CurrentUser.SaveAsync().Wait();
            return ParseUser.CurrentUser.ObjectId;
        }

        /// <summary>
        /// Takes alternating keys and values, e.g. Row("Name", "Hat", "GameId", 1) gives {Name:
        /// Hat, GameId: 1}. An odd count throws at kv[i + 1]. A repeated key keeps its last value.
        /// </summary>
        public static Dictionary<string, object> Row(params object[] kv)
        {
            var d = new Dictionary<string, object>();
            for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
            return d;
        }
        /// <summary>
        /// A pointer is stored as a dictionary holding objectId; anything else fails the cast and
        /// throws.
        /// </summary>
        public static string Id(object pointer) => (string)((IDictionary<string, object>)pointer)["objectId"];
        /// <summary>
        /// Rows lacking the field are skipped rather than throwing, e.g. the user rows of other
        /// classes.
        /// </summary>
        public static List<Dictionary<string, object>> RowsOf(string className, string userField, string userId) =>
            ParseServer.Rows(className).Where(r => r.TryGetValue(userField, out var p) && Id(p) == userId).ToList();

        /// <summary>A stored run of another player: its challenge and its row on the game's leaderboard.</summary>
        public static string StoredRun(string userId, int score, string data)
        {
            // The challenge is written first because the leaderboard row (GameId 2, Type 0) points
            // at it. The returned id is the challenge's, not the leaderboard row's.
            string challenge = ParseServer.Insert("Challenge", Row("Owner", ParseServer.Pointer("_User", userId), "GameId", 2, "Data", data));
            ParseServer.Insert("Leaderboard", Row("User", ParseServer.Pointer("_User", userId), "Score", score, "GameId", 2, "Type", 0, "Challenge", ParseServer.Pointer("Challenge", challenge)));
            return challenge;
        }

        /// <summary>
        /// The store itself is not cleared here; the next fixture's constructor does that.
        /// </summary>
        public void Dispose()
        {
            ParseUser.LogOut();
            ParseServer.RequestLimitPerSecond = 0;
            Run.Dispose();
        }
    }

    public class BackendTests
    {
        static Dictionary<string, object> Row(params object[] kv) => Backend.Row(kv);

        [Fact]
        public void DebugSceneStartsTheLibrary()
        {
            using var b = new Backend();
            Assert.True(b.Shows("Sign up") && b.Shows("Sign-in"));
            // Right after load, with nobody logged in, the menu offers the logged-out buttons, and
            // the debug scene has set the puzzle game as current.
            Assert.Equal(GameId.Puzzle, ValraNixManager.CurrentGameId);
        }

        [Fact]
        public void SignUpInTheMenuMakesTheAccountAndItsBalance()
        {
            // The menu's fields keep their defaults, so the account is "UserName", the name
            // asserted below.
            using var b = new Backend();
            b.Click("Sign up");
            b.Click("Create Account");
            b.Logged("create user succeeded");
            Assert.True(b.Until(() => b.Shows("Fetch Currency")));
            var user = ParseServer.Rows("_User").Single();
            Assert.Equal("UserName", user["username"]);
            string id = (string)user["objectId"];
            var balance = Backend.RowsOf("Currency", "User", id).Single();
            // Sign-up makes one balance row with both gem counts at zero. The store returns whole
            // numbers as long, hence 0L.
            Assert.Equal(0L, balance["PuzzleGems"]);
            Assert.Equal(0L, balance["GoatGems"]);
            b.Click("Fetch Currency");
            b.Logged("currency: 0 0");
        }

        [Fact]
        public void SignInAndLogOutInTheMenuAfterATakenNameAndAWrongPassword()
        {
            using var b = new Backend();
            int logins = 0;
            // Counts every UserLoggedIn event; the handler stays static across tests, so it is
            // removed before the test ends.
            Action counted = () => Interlocked.Increment(ref logins);
            UserManager.UserLoggedIn += counted;
            string id = b.SignUp();
            UserManager.Logout();
            b.Click("Sign up");
            // The name from SignUp above is taken, so this attempt must fail.
            b.Click("Create Account");
            b.Logged("create user failed");
            b.Click("Back");
            b.Click("Sign-in");
            b.Type("Password", "wrong");
            b.Click("Login");
            // The Login button drawn again shows the refused request has finished. Only then is it
            // safe to assert there is no current user.
            Assert.True(b.Until(() => b.Shows("Login")), "the refused login ends the wait");
            Assert.Null(ParseUser.CurrentUser);
            // The password field now shows "wrong", so it is found by that text and given the
            // right password.
            b.Type("wrong", "Password");
            b.Click("Login");
            Assert.True(b.Until(() => b.Shows("Fetch Currency")), "the menu of a logged-in user shows");
            Assert.Equal(id, ParseUser.CurrentUser.ObjectId);
            Assert.Equal("UserName", ParseUser.CurrentUser.Username);
            // Two events: the sign-up and the accepted login. Neither the refused sign-up nor the
            // wrong password counts.
            Assert.True(b.Until(() => logins == 2), "the sign-up and the login are told, not the refusals: " + logins);
            UserManager.UserLoggedIn -= counted;
            b.Click("Logout");
            b.Logged("Logged Out");
            Assert.Null(ParseUser.CurrentUser);
            Assert.True(b.Until(() => b.Shows("Sign up")));
        }

        [Fact]
        public void FacebookLoginFindsItsUserAndANewPlayerSyncsFirst()
        {
            using var b = new Backend();
            int logins = 0;
            Action counted = () => Interlocked.Increment(ref logins);
            UserManager.UserLoggedIn += counted;
            string id = b.FacebookLogin("fb-1", "Ann Goat");
            UserManager.Logout();
            // The second login with the same Facebook id finds the first user instead of making
            // another, so one _User row remains.
            Assert.Equal(id, b.FacebookLogin("fb-1", "Ann Goat"));
            UserManager.UserLoggedIn -= counted;
            Assert.Equal(2, logins);
            Assert.Equal("Ann Goat", ParseServer.Rows("_User").Single()["FBName"]);

            // The runner's setup query (ObmeLorLoginManager.cs:144-150): no PlayerData yet means a new player...
            var query = new ParseQuery<PlayerData>().WhereEqualTo("User", ParseUser.CurrentUser);
            var first = query.FirstAsync();
            // With no PlayerData row, FirstAsync faults rather than returning null; the inner
            // ParseException carries ObjectNotFound.
            Assert.True(b.Until(() => first.IsCompleted) && first.IsFaulted);
            Assert.Equal(ParseException.ErrorCode.ObjectNotFound, ((ParseException)first.Exception.InnerException).Code);

            // ...who syncs the local data first (no objectId yet), which makes the player's record.
            PlayerData synced = null;
            // An empty run list and a JSON string of local data. The callback's data comes back
            // with the game id 2 of this sync.
            GoatBatchedRequestManager.Sync("{\"HighScore\":40}", new List<GoatBatchedRequestManager.RunData>(), (data, top, placings) => synced = data);
            Assert.True(b.Until(() => synced != null));
            Assert.Equal("{\"HighScore\":40}", synced.Data);
            Assert.Equal(2, synced.GameId);
            var again = query.FirstAsync();
            Assert.True(b.Until(() => again.IsCompleted) && !again.IsFaulted);
            // The same query now finds the row the sync made, with the same objectId.
            Assert.Equal(synced.ObjectId, again.Result.ObjectId);
        }

        [Fact]
        public void MenuFetchesTheGamesItemsAndProducts()
        {
            using var b = new Backend();
            // Four rows are set up: an enabled item of game 1, a disabled one of game 1, an
            // enabled one of game 2, and a product of each game. Only the first item and "Hat
            // pack" belong to the current game and are enabled.
            string hat = ParseServer.Insert("GameItem", Row("Name", "Hat", "Attributes", "head", "GameId", 1, "Enabled", true));
            ParseServer.Insert("GameItem", Row("Name", "Old hat", "Attributes", "head", "GameId", 1, "Enabled", false));
            ParseServer.Insert("GameItem", Row("Name", "Bell", "Attributes", "neck", "GameId", 2, "Enabled", true));
            ParseServer.Insert("_Product", Row("title", "Hat pack", "subtitle", "One hat", "GameItem", ParseServer.Pointer("GameItem", hat), "CurrencyType", "PuzzleGems", "Cost", 30, "GameId", 1));
            ParseServer.Insert("_Product", Row("title", "Bell pack", "subtitle", "One bell", "CurrencyType", "GoatGems", "Cost", 5, "GameId", 2));
            b.SignUp();
            b.Click("Fetch Game Items");
            b.Logged("\tHat : 1 : head");
            b.Click("Fetch Products");
            b.Logged("\t\tHat pack: One hat");
            // The disabled item and game 2's item are filtered out of the cache, not merely hidden
            // in the log.
            Assert.Equal(new[] { "Hat" }, GameItemManager.GameItems.Select(i => i.Name));
            var product = ProductManager.GetProductByTitle("Hat pack");
            Assert.Equal(30, product.Cost);
            Assert.Equal(hat, product.GameItem.ObjectId);
            // A product of another game is absent from the cache, so the lookup gives null.
            Assert.Null(ProductManager.GetProductByTitle("Bell pack"));
        }

        [Fact]
        public void PurchaseInTheMenuSpendsTheGemsAndFillsTheInventory()
        {
            using var b = new Backend();
            string hat = ParseServer.Insert("GameItem", Row("Name", "Hat", "GameId", 1, "Enabled", true));
            ParseServer.Insert("_Product", Row("title", "Hat pack", "GameItem", ParseServer.Pointer("GameItem", hat), "CurrencyType", "PuzzleGems", "Cost", 30, "GameId", 1));
            string me = b.SignUp();
            // The balance is set straight in the store, after sign-up made its row at zero.
            ParseServer.Update("Currency", (string)Backend.RowsOf("Currency", "User", me).Single()["objectId"], Row("PuzzleGems", 50));
            b.Click("Fetch Products");
            b.Logged("Fetched products:");
            // The purchase button is on the Functions page, and inventory and currency are on the
            // CRUD page, so the test switches pages twice.
            b.Click("- Switch to Functions -");
            b.Click("Purchase Product");
            // 50 − 30 = 20 gems left, and the log line names the currency and the product.
            b.Logged("Purchased Hat pack for 30 PuzzleGems; 20 left");
            b.Click("- Switch to CRUD -");
            b.Click("Fetch Inventory");
            b.Logged("\titem: " + hat);
            b.Click("Fetch Currency");
            // The puzzle gems come first, then the goat gems.
            b.Logged("currency: 20 0");
            Assert.Equal(new[] { hat }, InventoryManager.InventoryItems.Select(i => i.GameItem.ObjectId));
        }

        [Fact]
        public void PurchaseIsRefusedWithoutFunds()
        {
            using var b = new Backend();
            string hat = ParseServer.Insert("GameItem", Row("Name", "Hat", "GameId", 1, "Enabled", true));
            ParseServer.Insert("_Product", Row("title", "Hat pack", "GameItem", ParseServer.Pointer("GameItem", hat), "CurrencyType", "PuzzleGems", "Cost", 30, "GameId", 1));
            string me = b.SignUp();
            // 29 is one gem short of the 30 the product costs.
            ParseServer.Update("Currency", (string)Backend.RowsOf("Currency", "User", me).Single()["objectId"], Row("PuzzleGems", 29));
            b.Click("Fetch Products");
            b.Logged("Fetched products:");
            b.Click("- Switch to Functions -");
            b.Click("Purchase Product");
            b.Logged("failed to purchase product: Not enough PuzzleGems: the product costs 30, the balance is 29");
            // A refused purchase changes nothing: the balance stays 29 and no Inventory row is
            // written.
            Assert.Equal(29L, ParseServer.Rows("Currency").Single()["PuzzleGems"]);
            Assert.Empty(ParseServer.Rows("Inventory"));
        }

        [Fact]
        public void PlayerDataIsFetchedInTheMenuAndStoredPrivately()
        {
            using var b = new Backend();
            string me = b.SignUp();
            var mine = new ParseACL(ParseUser.CurrentUser);
            // Inserted with null for the id and an ACL for the user alone, as the manager's own
            // rows are.
            ParseServer.Insert("PlayerData", Row("User", ParseUser.CurrentUser, "GameId", 1, "Data", "stars:3"), null, mine);
            b.Click("Fetch Player Data");
            b.Logged("fetch player data successful");
            Assert.Equal("stars:3", PlayerDataManager.PlayerData.Data);

            PlayerDataManager.PlayerData.Data = "stars:4";
            int thread = -1;
            PlayerDataManager.StorePlayerData(() => thread = Environment.CurrentManagedThreadId);
            Assert.True(b.Until(() => thread != -1));
            // The store's completion callback runs on the frame thread, not on the request's.
            Assert.Equal(b.MainThread, thread);
            var row = Backend.RowsOf("PlayerData", "User", me).Single();
            Assert.Equal("stars:4", row["Data"]);
            // The stored row's ACL names only the user, so the update kept the private access.
            Assert.Equal(new[] { me }, ((IDictionary<string, object>)row["ACL"]).Keys);
        }

        [Fact]
        public void LevelsAreStoredFetchedAndFetchedOneByNumber()
        {
            using var b = new Backend();
            string me = b.SignUp();
            int stored = 0;
            LevelManager<PuzzleLevel>.StoreLevel(new PuzzleLevel { LevelNumber = 1, Stars = 2, Score = 100 }, () => stored++, null);
            LevelManager<PuzzleLevel>.StoreLevel(new PuzzleLevel { LevelNumber = 2, Stars = 1, Score = 40 }, () => stored++, null);
            Assert.True(b.Until(() => stored == 2));
            // Each new level row gets an ACL naming only its owner.
            Assert.All(Backend.RowsOf("PuzzleLevel", "User", me), r => Assert.Equal(new[] { me }, ((IDictionary<string, object>)r["ACL"]).Keys));

            // A new start of the game (empty caches) fetches level 2 alone.
            Backend.FreshCaches();
            bool fetched = false;
            // With the caches empty, level 2 can only come from the store, so a cached copy cannot
            // pass this.
            LevelManager<PuzzleLevel>.FetchLevel(2, () => fetched = true);
            Assert.True(b.Until(() => fetched));
            var two = LevelManager<PuzzleLevel>.GetLevelByLevelNumber(2);
            // Level 2 was stored with 1 star and 40 points.
            Assert.Equal((1, 40), (two.Stars, two.Score));
        }

        [Fact]
        public void StoringAFetchedLevelUpdatesItsRow()
        {
            using var b = new Backend();
            string me = b.SignUp();
            var mine = new ParseACL(ParseUser.CurrentUser);
            // Two existing levels with private ACLs, as StoreLevel would have written them.
            ParseServer.Insert("PuzzleLevel", Row("User", ParseUser.CurrentUser, "LevelNumber", 1, "Stars", 1, "Score", 10), null, mine);
            ParseServer.Insert("PuzzleLevel", Row("User", ParseUser.CurrentUser, "LevelNumber", 2, "Stars", 2, "Score", 20), null, mine);
            b.Click("Fetch Puzzle Levels");
            b.Logged("\t2 2 20");
            b.Type("num", "2");
            b.Click("Fetch Puzzle Level");
            b.Logged("Fetched level: 2 2 20");
            b.Type("num", "1");
            b.Type("stars", "3");
            b.Type("score", "30");
            b.Click("Store Puzzle Level");
            b.Logged("level stored");
            var rows = Backend.RowsOf("PuzzleLevel", "User", me);
            // Storing level 1 after it was fetched updates its row: there are still two rows, and
            // level 1 now has 3 stars, read back as long.
            Assert.Equal(2, rows.Count);
            Assert.Equal(3L, rows.Single(r => (long)r["LevelNumber"] == 1)["Stars"]);
        }

        [Fact]
        public void GoatBatchStoreFetchAndSyncInTheMenu()
        {
            using var b = new Backend();
            string rival = ParseServer.Insert("_User", Row("username", "rival"));
            Backend.StoredRun(rival, 5, "rival run");
            string me = b.SignUp();
            // Inserted with a given objectId, which the batch fetch below must report back. The
            // old data "old" is replaced by the menu's batch store.
            ParseServer.Insert("PlayerData", Row("User", ParseUser.CurrentUser, "GameId", 2, "Data", "old"), "pvX4eUqhFE", new ParseACL(ParseUser.CurrentUser));
            b.Click("- Switch to Functions -");
            b.Click("Goat Batch Store");
            b.Logged("successfully batched store");
            Assert.Equal("even more data", ParseServer.Rows("PlayerData").Single()["Data"]);
            // The menu's batch store writes the three runs in order, owned by the player.
            Assert.Equal(new[] { "run 1", "run 2", "run 3" }, Backend.RowsOf("Challenge", "Owner", me).Select(r => r["Data"]));

            b.Click("Goat Batch Fetch");
            b.Logged("request response time");
            b.Click("Goat Batch Sync");
            b.Logged("goat batch sync succeeded");
            b.Click("Goat Search By Name");
            b.Logged("Fetched 6 challenges");

            PlayerData data = null;
            List<GoatBatchedRequestManager.LeaderboardAndChallengeData> top = null;
            GoatBatchedRequestManager.Fetch((d, t) => { data = d; top = t; });
            Assert.True(b.Until(() => top != null));
            // The fetch finds the existing PlayerData row by its given objectId rather than making
            // a new one.
            Assert.Equal("pvX4eUqhFE", data.ObjectId);
            // The leaderboard comes back best first, and the rival's score of 5 lands at index 2
            // with its own challenge. Every entry's challenge carries a creation date.
            Assert.Equal(new[] { 10, 10, 5, 3, 3, 2, 2 }, top.Select(t => t.Leaderboard.Score));
            Assert.Equal("rival run", top[2].Challenge.Data);
            Assert.All(top, t => Assert.NotNull(t.Challenge.CreatedAt));
        }

        [Fact]
        public void TopLeaderboardIsFetchedByTypeBestFirst()
        {
            using var b = new Backend();
            string me = b.SignUp();
            // Five rows: three of game 1 type 1, one of game 1 type 2, and one of game 2 type 1.
            foreach (var (game, type, score) in new[] { (1, 1, 5), (1, 1, 50), (1, 1, 20), (1, 2, 99), (2, 1, 70) })
                ParseServer.Insert("Leaderboard", Row("User", ParseUser.CurrentUser, "Score", score, "GameId", game, "Type", type));
            // With a limit of 2 over the scores 5, 50 and 20, the result is 50 and 20. The 99 is
            // excluded by its type and the 70 by its game.
            LeaderboardManager.LeaderboardReturnLimit = 2;
            int updated = -1, done = -1;
            LeaderboardManager.LeadboardsUpdate += () => updated = Environment.CurrentManagedThreadId;
            LeaderboardManager.FetchTopLeaderboardsByType(1, () => done = Environment.CurrentManagedThreadId);
            Assert.True(b.Until(() => done != -1));
            // The update event and the completion callback both run on the frame thread.
            Assert.Equal((b.MainThread, b.MainThread), (updated, done));
            // The manager keeps the rows in a cache it offers no reader for (notes §3.5).
            var cache = (Dictionary<int, List<Leaderboard>>)typeof(LeaderboardManager).GetField("_topLeaderboards", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Assert.Equal(new[] { 1 }, cache.Keys);
            Assert.Equal(new[] { 50, 20 }, cache[1].Select(l => l.Score));
        }

        [Fact]
        public void ChallengesAreSearchedByScoreAndByName()
        {
            using var b = new Backend();
            string ann = b.FacebookLogin("fb-ann", "Ann Goat");
            string bob = b.FacebookLogin("fb-bob", "Bob");
            foreach (var (user, score) in new[] { (ann, 100), (bob, 130), (ann, 500), (bob, 20) })
                Backend.StoredRun(user, score, "{\"Score\":" + score + "}");
            List<Challenge> found = null;
            GoatChallengeSearchManager.FetchChallengesByScore(120, r => found = r);
            Assert.True(b.Until(() => found != null));
            // All four stored runs come back for a score of 120.
            Assert.Equal(4, found.Count);
            Assert.All(found, c => Assert.NotNull(c.CreatedAt));

            found = null;
            // The name is given in lower case, and only the runs of the user saved with that
            // FBName in mixed case are found, so the match ignores case.
            GoatChallengeSearchManager.FetchChallengesByName("ann goat", r => found = r);
            Assert.True(b.Until(() => found != null));
            Assert.Equal(2, found.Count);
            Assert.All(found, c => Assert.Equal(ann, c.Owner.ObjectId));
        }

        [Fact]
        public void RequestsOverTheLimitAreRetriedWithGrowingWaits()
        {
            using var b = new Backend();
            b.SignUp();
            // One request per second: the two fetches right after sign-up exceed it.
            ParseServer.RequestLimitPerSecond = 1;
            int fetched = 0;
            var clock = Stopwatch.StartNew();
            CurrencyManager.FetchCurrency(() => fetched++);
            CurrencyManager.FetchCurrency(() => fetched++);
            Assert.True(b.Until(() => fetched == 2));
            // Refused at once and again after 0.5 s; let through after another 1 s.
            Assert.True(ParseServer.RejectedRequests >= 2, "refused " + ParseServer.RejectedRequests);
            // The two waits sum to at least 0.5 + 1 = 1.5 s before the second answer.
            Assert.True(clock.Elapsed.TotalSeconds >= 1.5, "answered after " + clock.Elapsed.TotalSeconds);

            // A cloud call is not retried: the refusal reaches its failure callback.
            Thread.Sleep(1100);
            var answers = new System.Collections.Concurrent.ConcurrentBag<string>();
            GoatBatchedRequestManager.Fetch((d, t) => answers.Add("fetched"), m => answers.Add(m));
            GoatBatchedRequestManager.Fetch((d, t) => answers.Add("fetched"), m => answers.Add(m));
            Assert.True(b.Until(() => answers.Count == 2), "both calls are answered");
            Assert.Contains("fetched", answers);
            // The refused call's message names the cloud function and the limit.
            Assert.Contains(answers, a => a.StartsWith("Failed to get response from Parse Cloud function \"GoatBatchFetch\"") && a.Contains("exceeded its request limit"));
        }

        [Fact]
        public void LoggedOutCallsFailOnTheMainThreadPastACallbackThatThrows()
        {
            using var b = new Backend();
            var failed = new System.Collections.Concurrent.ConcurrentDictionary<string, int>();
            // Records the thread each failure callback ran on, keyed by the job's name.
            Action Fail(string job) => () => failed[job] = Environment.CurrentManagedThreadId;
            // This failure callback throws; the count of 8 below needs every later failure to
            // arrive anyway. It adds no entry itself.
            CurrencyManager.FetchCurrency(null, () => throw new InvalidOperationException("a caller's slip"));
            CurrencyManager.FetchCurrency(null, Fail("currency"));
            InventoryManager.FetchInventory(null, Fail("inventory"));
            PlayerDataManager.FetchPlayerData(null, Fail("player data"));
            PlayerDataManager.StorePlayerData(null, Fail("store player data"));
            LevelManager<PuzzleLevel>.FetchAllLevels(null, Fail("levels"));
            LevelManager<PuzzleLevel>.FetchLevel(1, null, Fail("level"));
            GoatBatchedRequestManager.Fetch(null, m => failed[m] = Environment.CurrentManagedThreadId);
            GoatBatchedRequestManager.Store("{}", new List<GoatBatchedRequestManager.RunData>(), null, m => failed[m] = Environment.CurrentManagedThreadId);
            // Eight entries: six job names from Fail plus the two messages from the batch calls.
            // Success callbacks are null throughout, which is allowed because none is reached.
            Assert.True(b.Until(() => failed.Count == 8), string.Join(", ", failed.Keys));
            Assert.All(failed.Values, t => Assert.Equal(b.MainThread, t));
            Assert.Contains("Cannot perform Goat batch fetch when not logged in", failed.Keys);
            Assert.Contains("Cannot perform Goat batch store when not logged in", failed.Keys);
        }

        [Fact]
        public void RefusedRequestsReachTheFailureCallbacks()
        {
            using var b = new Backend();
            var failed = new System.Collections.Concurrent.ConcurrentBag<string>();
            // An unknown user is refused, and only the failure callback runs.
            UserManager.Login("nobody", "x", () => failed.Add("logged in?"), () => failed.Add("bad login"));
            Assert.True(b.Until(() => failed.Contains("bad login")));
            b.SignUp("Taken");
            UserManager.Logout();
            // Signing up again with the name made just above reaches the failure callback.
            UserManager.CreateAccount("Taken", "other", "t@mail.test", () => failed.Add("signed up?"), () => failed.Add("name taken"));
            Assert.True(b.Until(() => failed.Contains("name taken")));

            // A Facebook user has no balance row (only sign-up makes one): nothing is found.
            b.FacebookLogin("fb-2", "Cy");
            CurrencyManager.FetchCurrency(() => failed.Add("currency?"), () => failed.Add("no currency"));
            // Storing before any player data was fetched goes to the failure callback.
            PlayerDataManager.StorePlayerData(null, () => failed.Add("no player data fetched"));
            LevelManager<PuzzleLevel>.FetchLevel(9, () => failed.Add("level 9?"), () => failed.Add("no level 9"));
            // The player data names an objectId the store lacks. The call fails with a message
            // naming it, and the run it carried is not written, as the empty Challenge class
            // shows.
            GoatBatchedRequestManager.Store(new PlayerData { ObjectId = "someoneelse", Data = "x" }, new List<GoatBatchedRequestManager.RunData> { new GoatBatchedRequestManager.RunData(9, "run") }, null, m => failed.Add(m));
            // Six failures are expected, and the success callbacks add nothing, since the list
            // must match exactly.
            Assert.True(b.Until(() => failed.Count == 6), string.Join(", ", failed));
            // An ordinal sort puts the message starting with capital "P" ahead of the lower-case
            // names.
            Assert.Equal(new[] { "PlayerData someoneelse not found", "bad login", "name taken", "no currency", "no level 9", "no player data fetched" }, failed.OrderBy(f => f, StringComparer.Ordinal));
            Assert.Empty(ParseServer.Rows("Challenge"));
        }
    }
}
