// Stand-in for the Parse server (a game server), in-process: objects by class with objectIds, createdAt/updatedAt and
// ACLs; users with hashed passwords, sessions (rows of _Session) and Facebook links; equality queries; the cloud functions
// (CloudCode.cs); the request limit (error 155). Kept in memory, or in the JSON file named by the setting PARSE_STORE.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Parse;
using Row = System.Collections.Generic.Dictionary<string, object>;
using Code = Parse.ParseException.ErrorCode;

namespace StubParse
{
    public static class ParseServer
    {
        const int DefaultLimit = 100, MaxLimit = 1000;
        /// <summary>Classes only the server writes (cloud code, or the store file): clients may read them, not save them.</summary>
        static readonly HashSet<string> serverWritten = new HashSet<string> { "Currency", "Inventory", "_Product", "GameItem", "Leaderboard", "Challenge", "_Session" };
        static readonly HashSet<string> hiddenKeys = new HashSet<string> { "_hashed_password", "authData" };
        static readonly object gate = new object();
        static readonly Queue<double> recent = new Queue<double>();
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static Dictionary<string, List<Row>> classes;
        static string storeFile;

        /// <summary>Requests answered per second before the server refuses with RequestLimitExceeded (155); 0 = no limit.
        /// Setting PARSE_REQUEST_LIMIT.</summary>
        public static int RequestLimitPerSecond { get; set; } = int.TryParse(Environment.GetEnvironmentVariable("PARSE_REQUEST_LIMIT"), out int l) ? l : 0;
        /// <summary>How many requests the limit has refused.</summary>
        public static int RejectedRequests { get; private set; }

        // ---------- setup (host, tests, a store file written by hand) ----------

        /// <summary>Forgets every object and session and starts again from the store file (null: in memory, empty).</summary>
        public static void Reset(string file = null)
        {
            lock (gate)
            {
                recent.Clear(); RejectedRequests = 0;
                Load(file);
            }
        }

        /// <summary>Adds an object as the server would (values as the SDK takes them; ParseObjects become pointers).</summary>
        public static string Insert(string className, IDictionary<string, object> fields, string objectId = null, ParseACL acl = null)
        {
            lock (gate)
            {
                EnsureLoaded();
                var row = Add(className, (Row)Codec.Encode(fields), acl?.ToJson(), objectId);
                Persist();
                return (string)row["objectId"];
            }
        }

        public static void Update(string className, string objectId, IDictionary<string, object> fields)
        {
            lock (gate)
            {
                EnsureLoaded();
                var row = Table(className).FirstOrDefault(r => (string)r["objectId"] == objectId) ?? throw new ArgumentException("no " + className + " " + objectId);
                foreach (var kv in (Row)Codec.Encode(fields)) row[kv.Key] = kv.Value;
                Touch(row);
                Persist();
            }
        }

        /// <summary>Copies of a class's stored rows (JSON values: numbers are long, pointers dictionaries).</summary>
        public static List<Row> Rows(string className)
        {
            lock (gate) { EnsureLoaded(); return Table(className).Select(r => (Row)Copy(r)).ToList(); }
        }

        public static IDictionary<string, object> Pointer(string className, string objectId) => Codec.Pointer(className, objectId);

        // ---------- the SDK's requests ----------

        internal static List<Row> Find(string session, string className, List<KeyValuePair<string, object>> where, string orderKey, int limit)
        {
            lock (gate)
            {
                Begin();
                var user = SessionUser(session);
                var found = Table(className).Where(r => CanRead(r, user) && where.All(w => Matches(Field(r, w.Key), w.Value)));
                if (orderKey != null) found = found.OrderByDescending(r => Field(r, orderKey), Comparer<object>.Create(Compare));
                return found.Take(limit < 0 ? DefaultLimit : Math.Min(limit, MaxLimit)).Select(r => ToClient(className, r)).ToList();
            }
        }

        internal static Row Save(string session, string className, string objectId, Row changes)
        {
            lock (gate)
            {
                Begin();
                var user = SessionUser(session);
                if (serverWritten.Contains(className) || (className == "_User" && objectId == null))
                    throw new ParseException(Code.OperationForbidden, "Clients may not " + (objectId == null ? "create" : "update") + " " + className + " objects");
                Row row;
                if (objectId == null)
                {
                    changes.TryGetValue("ACL", out var acl);
                    row = Add(className, changes.Where(c => c.Key != "ACL").ToDictionary(c => c.Key, c => c.Value), acl as Row);
                }
                else
                {
                    row = Table(className).FirstOrDefault(r => (string)r["objectId"] == objectId);
                    if (row == null || !CanWrite(row, user)) throw new ParseException(Code.ObjectNotFound, "Object not found for update.");
                    foreach (var kv in changes) row[kv.Key] = Copy(kv.Value);
                    Touch(row);
                }
                Persist();
                return new Row { { "objectId", row["objectId"] }, { "createdAt", row["createdAt"] }, { "updatedAt", row["updatedAt"] } };
            }
        }

        internal static Row SignUp(string username, string password, string email)
        {
            lock (gate)
            {
                Begin();
                if (string.IsNullOrEmpty(username)) throw new ParseException(Code.UsernameMissing, "Cannot sign up user with an empty name.");
                if (string.IsNullOrEmpty(password)) throw new ParseException(Code.PasswordMissing, "Cannot sign up user with an empty password.");
                // Only the username is checked for a clash; an email already used by another
                // account is accepted here, unlike the Parse server, which refuses a duplicate
                // email with EmailTaken (203).
                if (Table("_User").Any(u => (string)u["username"] == username)) throw new ParseException(Code.UsernameTaken, "Account already exists for this username.");
                var user = NewUser(new Row { { "username", username }, { "email", email }, { "_hashed_password", Hash(password) } });
                return StartSession(user);
            }
        }

        internal static Row LogIn(string username, string password)
        {
            lock (gate)
            {
                Begin();
                var user = Table("_User").FirstOrDefault(u => (string)u["username"] == username);
                if (user == null || !(user.TryGetValue("_hashed_password", out var h) && h is string hash && Verify(password, hash)))
                    throw new ParseException(Code.ObjectNotFound, "Invalid username/password.");
                return StartSession(user);
            }
        }

        internal static Row LogInWithFacebook(string facebookId, string accessToken, DateTime expiration)
        {
            lock (gate)
            {
                Begin();
                if (string.IsNullOrEmpty(facebookId)) throw new ParseException(Code.LinkedIdMissing, "No Facebook user id to log in with.");
                var user = Table("_User").FirstOrDefault(u => FacebookId(u) == facebookId)
                    ?? NewUser(new Row { { "username", NewId(25).ToLowerInvariant() } });
                // The access token and its expiry are stored as given and never checked with
                // Facebook, unlike the Parse server, whose Facebook auth adapter validates the
                // token with Facebook before it links or creates the user.
                user["authData"] = new Row { { "facebook", new Row { { "id", facebookId }, { "access_token", accessToken }, { "expiration_date", Codec.FormatDate(expiration) } } } };
                Touch(user);
                return StartSession(user);
            }
        }

        internal static void LogOut(string sessionToken)
        {
            lock (gate)
            {
                EnsureLoaded();
                Table("_Session").RemoveAll(s => (string)s["sessionToken"] == sessionToken);
                Persist();
            }
        }

        internal static object CallFunction(string session, string name, Row parameters)
        {
            lock (gate)
            {
                Begin();
                var user = SessionUser(session);
                if (!CloudCode.Functions.TryGetValue(name, out var function)) throw new ParseException(Code.ScriptFailed, "Invalid function: \"" + name + "\"");
                object result;
                try { result = function(user, parameters); }
                catch (Exception ex) when (!(ex is ParseException)) { throw new ParseException(Code.ScriptFailed, ex.Message, ex); }
                Persist();
                return Copy(result);
            }
        }

        // ---------- the store, for the requests and the cloud code (called under the lock) ----------

        internal static List<Row> Table(string className)
        {
            if (!classes.TryGetValue(className, out var t)) classes[className] = t = new List<Row>();
            return t;
        }

        internal static Row Add(string className, Row fields, Row acl, string objectId = null)
        {
            string now = Codec.FormatDate(DateTime.UtcNow);
            var row = new Row { { "objectId", objectId ?? NewId(10) }, { "createdAt", now }, { "updatedAt", now } };
            if (acl != null) row["ACL"] = Copy(acl);
            foreach (var kv in fields) row[kv.Key] = Copy(kv.Value);
            Table(className).Add(row);
            return row;
        }

        internal static void Touch(Row row) => row["updatedAt"] = Codec.FormatDate(DateTime.UtcNow);

        internal static object Field(Row row, string key) => row.TryGetValue(key, out var v) ? v : null;

        /// <summary>The object as a client sees it: its JSON form with "__type":"Object", without the server's own keys.</summary>
        internal static Row ToClient(string className, Row row)
        {
            var json = new Row { { "__type", "Object" }, { "className", className } };
            foreach (var kv in row.Where(kv => !hiddenKeys.Contains(kv.Key))) json[kv.Key] = Copy(kv.Value);
            return json;
        }

        internal static Row Ptr(string className, Row row) => Codec.Pointer(className, (string)row["objectId"]);

        /// <summary>Equality as queries see it: numbers by value, pointers by class and objectId.</summary>
        internal static bool Matches(object field, object value)
        {
            if (IsNumber(field) && IsNumber(value)) return Convert.ToDouble(field) == Convert.ToDouble(value);
            if (field is Row f && value is Row v && f.TryGetValue("__type", out var ft) && (string)ft == "Pointer")
                return Equals(f.GetValueOrDefault("className"), v.GetValueOrDefault("className")) && Equals(f.GetValueOrDefault("objectId"), v.GetValueOrDefault("objectId"));
            return Equals(field, value);
        }

        internal static int Compare(object a, object b)
        {
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (IsNumber(a) && IsNumber(b)) return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            return string.CompareOrdinal(Convert.ToString(a), Convert.ToString(b));
        }

        internal static bool IsNumber(object v) => v is long || v is double;

        // ---------- users, sessions, access ----------

        static Row NewUser(Row fields)
        {
            var user = Add("_User", fields, null);
            user["ACL"] = new Row { { "*", new Row { { "read", true } } }, { (string)user["objectId"], new Row { { "read", true }, { "write", true } } } };
            return user;
        }

        static Row StartSession(Row user)
        {
            string token = "r:" + NewId(32);
            Add("_Session", new Row { { "sessionToken", token }, { "user", Ptr("_User", user) } }, new Row());
            Persist();
            var json = ToClient("_User", user);
            json["sessionToken"] = token;
            return json;
        }

        static Row SessionUser(string token)
        {
            if (token == null) return null;
            if (Table("_Session").FirstOrDefault(s => (string)s["sessionToken"] == token) is Row session
                && Table("_User").FirstOrDefault(u => Matches(Ptr("_User", u), session["user"])) is Row user) return user;
            throw new ParseException(Code.InvalidSessionToken, "Invalid session token");
        }

        static string FacebookId(Row user) =>
            user.GetValueOrDefault("authData") is Row a && a.GetValueOrDefault("facebook") is Row f ? f.GetValueOrDefault("id") as string : null;

        static bool CanRead(Row row, Row user) => Allows(row, user, "read");
        static bool CanWrite(Row row, Row user) => Allows(row, user, "write");
        static bool Allows(Row row, Row user, string access)
        {
            if (!(row.GetValueOrDefault("ACL") is Row acl)) return true;
            bool Has(string id) => id != null && acl.GetValueOrDefault(id) is Row e && e.GetValueOrDefault(access) is true;
            return Has("*") || Has(user?["objectId"] as string);
        }

        static string Hash(string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            // Passwords are kept as PBKDF2 with SHA-256, 10000 rounds and a 16-byte random salt,
            // stored as base64 salt, "$", base64 hash, which is the form Verify splits apart. The
            // Parse server stores bcrypt hashes instead, so a _hashed_password taken from a real
            // server's data is not in the form Verify reads.
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, 10000, HashAlgorithmName.SHA256, 32);
            return Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(hash);
        }
        static bool Verify(string password, string stored)
        {
            var parts = stored.Split('$');
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password ?? ""), Convert.FromBase64String(parts[0]), 10000, HashAlgorithmName.SHA256, 32);
            return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(parts[1]));
        }

        static string NewId(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return new string(Enumerable.Range(0, length).Select(_ => chars[RandomNumberGenerator.GetInt32(chars.Length)]).ToArray());
        }

        /// <summary>Every request passes here: the store is loaded, and the request limit is checked.</summary>
        static void Begin()
        {
            EnsureLoaded();
            if (RequestLimitPerSecond <= 0) return;
            double now = clock.Elapsed.TotalSeconds;
            while (recent.Count > 0 && recent.Peek() <= now - 1) recent.Dequeue();
            if (recent.Count >= RequestLimitPerSecond)
            {
                RejectedRequests++;
                throw new ParseException(Code.RequestLimitExceeded, "This application has exceeded its request limit.");
            }
            recent.Enqueue(now);
        }

        // ---------- persistence ----------

        static void EnsureLoaded()
        {
            if (classes == null) Load(Environment.GetEnvironmentVariable("PARSE_STORE") is string f && f.Length > 0 ? f : null);
        }

        static void Load(string file)
        {
            storeFile = file;
            classes = new Dictionary<string, List<Row>>();
            if (file == null || !File.Exists(file)) return;
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            foreach (var c in doc.RootElement.EnumerateObject())
                foreach (var r in c.Value.EnumerateArray())
                {
                    var row = (Row)FromJson(r);
                    string now = Codec.FormatDate(DateTime.UtcNow);
                    if (!row.ContainsKey("objectId")) row["objectId"] = NewId(10);
                    if (!row.ContainsKey("createdAt")) row["createdAt"] = now;
                    if (!row.ContainsKey("updatedAt")) row["updatedAt"] = row["createdAt"];
                    Table(c.Name).Add(row);
                }
        }

        static void Persist()
        {
            if (storeFile == null) return;
            string dir = Path.GetDirectoryName(Path.GetFullPath(storeFile));
            Directory.CreateDirectory(dir);
            string tmp = storeFile + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(classes, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(tmp, storeFile, true);
        }

        internal static object FromJson(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => FromJson(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(FromJson).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? l : (object)e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        /// <summary>A deep copy of a JSON value, so that no client shares the store's lists and dictionaries.</summary>
        internal static object Copy(object v) =>
            v is Row d ? d.ToDictionary(kv => kv.Key, kv => Copy(kv.Value))
            : v is List<object> l ? l.Select(Copy).ToList()
            : v;
    }
}
