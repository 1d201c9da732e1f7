// Stand-in for the Parse server's cloud code: the functions the client library calls (InitializeUser, PurchaseProduct,
// GoatBatchFetch/Store/Sync, GoatSearchByScore/ByName), computed from the stored rows. Each answers
// {"succeed": {...}} or {"fail": {"message": "..."}}; objects go out in their JSON form, the SDK decodes them.
using System;
using System.Collections.Generic;
using System.Linq;
using Row = System.Collections.Generic.Dictionary<string, object>;
using static StubParse.ParseServer;

namespace StubParse
{
    internal static class CloudCode
    {
        /// <summary>The game the batch and search calls are for (the client's GameId.Goat): they send no game id.</summary>
        const long GoatGameId = 2;
        /// <summary>The one leaderboard the runs go to (the calls name no type).</summary>
        const long RunLeaderboardType = 0;
        /// <summary>Rows a top list or a search answers (the client's LeaderboardManager asks for 100 too).</summary>
        const int ListLimit = 100;
        static readonly string[] currencies = { "PuzzleGems", "GoatGems" };

        internal static readonly Dictionary<string, Func<Row, Row, object>> Functions = new Dictionary<string, Func<Row, Row, object>>
        {
            { "InitializeUser", InitializeUser },
            { "PurchaseProduct", PurchaseProduct },
            { "GoatBatchFetch", (user, p) => user == null ? Fail("Log in to fetch") : Succeed(FetchResult(user)) },
            { "GoatBatchStore", (user, p) => Store(user, p, out var placings) ?? Succeed(new Row { { "placings", placings } }) },
            { "GoatBatchSync", GoatBatchSync },
            { "GoatSearchByScore", GoatSearchByScore },
            { "GoatSearchByName", GoatSearchByName },
        };

        static Row Succeed(Row result) => new Row { { "succeed", result } };
        static Row Fail(string message) => new Row { { "fail", new Row { { "message", message } } } };

        /// <summary>A new account's balance row (both currencies at 0), readable by its user only; once per user.</summary>
        static object InitializeUser(Row user, Row p)
        {
            if (user == null) return Fail("Log in to initialize the user");
            if (!Table("Currency").Any(c => Matches(Field(c, "User"), Ptr("_User", user))))
                Add("Currency", new Row { { "User", Ptr("_User", user) }, { "PuzzleGems", 0L }, { "GoatGems", 0L } }, OwnerOnly(user, false));
            return Succeed(new Row());
        }

        /// <summary>Buys a product with the user's gems: the product's Cost in its CurrencyType (a Currency column) must be
        /// covered by the balance; the cost is taken and an Inventory row gives the user the product's GameItem.</summary>
        static object PurchaseProduct(Row user, Row p)
        {
            if (user == null) return Fail("Log in to purchase");
            string id = p.GetValueOrDefault("product") as string;
            var product = Table("_Product").FirstOrDefault(r => (string)r["objectId"] == id);
            if (product == null) return Fail("Product " + id + " not found");
            if (!(Field(product, "Cost") is long cost) || cost <= 0) return Fail("Product " + id + " has no price");
            string currency = Field(product, "CurrencyType") as string;
            if (!currencies.Contains(currency)) return Fail("Product " + id + " has an unknown currency type: " + currency);
            if (!(Field(product, "GameItem") is Row item)) return Fail("Product " + id + " grants no game item");
            var balance = Table("Currency").FirstOrDefault(c => Matches(Field(c, "User"), Ptr("_User", user)));
            if (balance == null) return Fail("No balance for this user");
            long have = Field(balance, currency) is long n ? n : 0;
            if (have < cost) return Fail("Not enough " + currency + ": the product costs " + cost + ", the balance is " + have);
            balance[currency] = have - cost;
            Touch(balance);
            Add("Inventory", new Row { { "User", Ptr("_User", user) }, { "GameItem", item }, { "GameId", Field(product, "GameId") } }, OwnerOnly(user, false));
            return Succeed(new Row { { "message", "Purchased " + (Field(product, "title") ?? id) + " for " + cost + " " + currency + "; " + (have - cost) + " left" } });
        }

        static object GoatBatchSync(Row user, Row p)
        {
            var failed = Store(user, p, out var placings);
            if (failed != null) return failed;
            var result = FetchResult(user);
            result["placings"] = placings;
            return Succeed(result);
        }

        /// <summary>Challenges with the scores nearest the given one (higher first among equals).</summary>
        static object GoatSearchByScore(Row user, Row p)
        {
            if (!(p.GetValueOrDefault("score") is long score)) return Fail("Search by score needs a score");
            var found = Runs().OrderBy(r => Math.Abs(Score(r.board) - score)).ThenByDescending(r => Score(r.board));
            return Succeed(new Row { { "challenges", found.Take(ListLimit).Select(r => (object)ToClient("Challenge", r.challenge)).ToList() } });
        }

        /// <summary>Challenges of the players whose Facebook name or username holds the name (any case), best first.</summary>
        static object GoatSearchByName(Row user, Row p)
        {
            string name = p.GetValueOrDefault("name") as string;
            if (string.IsNullOrWhiteSpace(name)) return Fail("Search by name needs a name");
            var owners = Table("_User").Where(u => new[] { Field(u, "FBName"), Field(u, "username") }
                .Any(n => n is string s && s.IndexOf(name.Trim(), StringComparison.OrdinalIgnoreCase) >= 0))
                .Select(u => Ptr("_User", u)).ToList();
            var found = Runs().Where(r => owners.Any(o => Matches(Field(r.challenge, "Owner"), o))).OrderByDescending(r => Score(r.board));
            return Succeed(new Row { { "challenges", found.Take(ListLimit).Select(r => (object)ToClient("Challenge", r.challenge)).ToList() } });
        }

        // ---------- batch store and fetch ----------

        /// <summary>Checks everything first, then writes the player's data and each run (a Challenge holding the run's
        /// data, and its Leaderboard row); the placings are the runs' standings (1 = best) once all are stored.
        /// Answers the fail envelope, or null when stored.</summary>
        static Row Store(Row user, Row p, out List<object> placings)
        {
            placings = null;
            if (user == null) return Fail("Log in to store");
            if (!(p.GetValueOrDefault("playerData") is Row playerData)) return Fail("No playerData given");
            if (!(p.GetValueOrDefault("runs") is List<object> runs)) return Fail("No runs given");
            if (runs.Any(r => !(r is Row run) || !(run.GetValueOrDefault("score") is long) || !(run.GetValueOrDefault("data") is string || run.GetValueOrDefault("data") == null)))
                return Fail("Each run needs a whole-number score and its data");
            Row row = null;
            if (playerData.GetValueOrDefault("objectId") is string id)
            {
                row = Table("PlayerData").FirstOrDefault(r => (string)r["objectId"] == id && Matches(Field(r, "User"), Ptr("_User", user)));
                if (row == null) return Fail("PlayerData " + id + " not found");
            }
            row = row ?? PlayerDataOf(user);
            if (row == null) Add("PlayerData", new Row { { "User", Ptr("_User", user) }, { "GameId", GoatGameId }, { "Data", playerData.GetValueOrDefault("data") } }, OwnerOnly(user, true));
            else { row["Data"] = playerData.GetValueOrDefault("data"); Touch(row); }

            var boards = new List<Row>();
            foreach (Row run in runs)
            {
                var challenge = Add("Challenge", new Row { { "Owner", Ptr("_User", user) }, { "GameId", GoatGameId }, { "Data", run.GetValueOrDefault("data") } }, PublicRead());
                boards.Add(Add("Leaderboard", new Row { { "User", Ptr("_User", user) }, { "Score", run["score"] }, { "GameId", GoatGameId }, { "Type", RunLeaderboardType }, { "Challenge", Ptr("Challenge", challenge) } }, PublicRead()));
            }
            var all = Runs().Select(r => Score(r.board)).ToList();
            placings = boards.Select(b => (object)(1L + all.Count(s => s > Score(b)))).ToList();
            return null;
        }

        /// <summary>The player's data (or null) and the top runs: each leaderboard row with its challenge.</summary>
        static Row FetchResult(Row user)
        {
            var data = PlayerDataOf(user);
            var top = Runs().OrderByDescending(r => Score(r.board)).Take(ListLimit)
                .Select(r => (object)new Row { { "leaderboard", ToClient("Leaderboard", r.board) }, { "challenge", ToClient("Challenge", r.challenge) } });
            return new Row { { "playerData", data == null ? null : ToClient("PlayerData", data) }, { "leaderboardsAndChallenges", top.ToList() } };
        }

        static Row PlayerDataOf(Row user) => Table("PlayerData").FirstOrDefault(r => Matches(Field(r, "User"), Ptr("_User", user)) && Matches(Field(r, "GameId"), GoatGameId));

        /// <summary>The stored runs, oldest first: the game's leaderboard rows with the challenge each points to.</summary>
        static IEnumerable<(Row board, Row challenge)> Runs()
        {
            var challenges = Table("Challenge").ToDictionary(c => (string)c["objectId"]);
            foreach (var b in Table("Leaderboard"))
                if (Matches(Field(b, "GameId"), GoatGameId) && Matches(Field(b, "Type"), RunLeaderboardType)
                    && Field(b, "Challenge") is Row ptr && ptr.GetValueOrDefault("objectId") is string cid && challenges.TryGetValue(cid, out var c))
                    yield return (b, c);
        }

        static long Score(Row board) => Field(board, "Score") is long s ? s : 0;

        static Row OwnerOnly(Row user, bool write) =>
            new Row { { (string)user["objectId"], write ? new Row { { "read", true }, { "write", true } } : new Row { { "read", true } } } };
        static Row PublicRead() => new Row { { "*", new Row { { "read", true } } } };
    }
}
