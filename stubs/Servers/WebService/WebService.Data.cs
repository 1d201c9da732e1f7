// Stand-in for the game's web service (a game server that is not in the repository): the SQLite database behind it and the JSON answers the game reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace StubServers
{
    public sealed partial class WebService
    {
        readonly object gate = new object();
        readonly SqliteConnection db;
        SqliteTransaction tx;

        public WebService(string databasePath)
        {
            db = new SqliteConnection(string.IsNullOrEmpty(databasePath) ? "Data Source=:memory:"
                : new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString());
            db.Open();
        }

        const string Schema = @"
CREATE TABLE IF NOT EXISTS playerInfo (_id INTEGER PRIMARY KEY AUTOINCREMENT, _username TEXT NOT NULL UNIQUE,
  _gold INTEGER DEFAULT 0, _gem INTEGER DEFAULT 0, _deviceID TEXT DEFAULT '', _league INTEGER DEFAULT 0, _game INTEGER DEFAULT 0,
  _win INTEGER DEFAULT 0, _kill INTEGER DEFAULT 0, _death INTEGER DEFAULT 0, _clan TEXT DEFAULT '$NA', _status TEXT DEFAULT 'OFF',
  _statusTime INTEGER DEFAULT 0, _taskDay TEXT DEFAULT CURRENT_DATE, _fbID TEXT DEFAULT '', _twID TEXT DEFAULT '', _gpgID TEXT DEFAULT '', _gcID TEXT DEFAULT '');
CREATE TABLE IF NOT EXISTS playerTask (_id INTEGER PRIMARY KEY AUTOINCREMENT, _username TEXT, _description TEXT DEFAULT '',
  _action TEXT DEFAULT '', _target TEXT DEFAULT '', _require INTEGER DEFAULT 0, _reward INTEGER DEFAULT 0, _resetTime TEXT DEFAULT '',
  _progress INTEGER DEFAULT 0, _claimCheck TEXT DEFAULT 'NO', _level INTEGER DEFAULT 1);
CREATE TABLE IF NOT EXISTS playerItem (_id INTEGER PRIMARY KEY AUTOINCREMENT, _username TEXT, _item TEXT, _type TEXT);
CREATE TABLE IF NOT EXISTS playerFriend (_id INTEGER PRIMARY KEY AUTOINCREMENT, _sender TEXT, _receiver TEXT, _status TEXT DEFAULT 'NO');
CREATE TABLE IF NOT EXISTS clanInfo (_id INTEGER PRIMARY KEY AUTOINCREMENT, _name TEXT NOT NULL UNIQUE, _leader TEXT,
  _emblem TEXT DEFAULT '1', _league INTEGER DEFAULT 0);
CREATE TABLE IF NOT EXISTS activityLog (_id INTEGER PRIMARY KEY AUTOINCREMENT, _clan TEXT, _username TEXT, _activity TEXT,
  _time TEXT DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE IF NOT EXISTS clanChat (_id INTEGER PRIMARY KEY AUTOINCREMENT, _clan TEXT, _username TEXT, _content TEXT,
  _time TEXT DEFAULT CURRENT_TIMESTAMP);
CREATE TABLE IF NOT EXISTS itemInfo (_id INTEGER PRIMARY KEY AUTOINCREMENT, _type TEXT, _name TEXT, _currency TEXT, _price INTEGER DEFAULT 0);";

        // playerInfo as the login reads it: "today" comes from SQLite's current_date, the clock of the game's "_taskDay = current_date".
        const string PlayerRow = @"SELECT _id, _username, _gold, _gem, _league, _game, _win, _kill, _death, _clan, _status, _taskDay,
  _fbID, _twID, _gpgID, _gcID,
  CASE WHEN _taskDay < current_date THEN 'YES' ELSE 'NO' END AS _isNewDay,
  (CAST(strftime('%w', current_date) AS INTEGER) + 6) % 7 AS _dateIndex,
  CAST(julianday(current_date) - julianday(_taskDay) AS INTEGER) AS _dateRange FROM playerInfo";

        const string Stats = "SELECT _username, _win, _kill, _death, _league FROM playerInfo";

        static readonly Dictionary<string, string> LoginColumn = new Dictionary<string, string>
        {
            ["DeviceID"] = "_deviceID", ["FB"] = "_fbID", ["TW"] = "_twID", ["GP"] = "_gpgID"
        };

        void CreateSchema() => Exec(Schema);

        void LoadCatalogue()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "WebService", "catalogue.csv");
            try
            {
                tx = db.BeginTransaction();
                Exec("DELETE FROM itemInfo");
                foreach (string line in File.ReadAllLines(file).Skip(1).Where(l => l.Trim().Length > 0))
                {
                    string[] c = line.Split(',');
                    Exec("INSERT INTO itemInfo (_type, _name, _currency, _price) VALUES (@t, @n, @c, @p)",
                        ("@t", c[0].Trim()), ("@n", c[1].Trim()), ("@c", c[2].Trim()), ("@p", long.Parse(c[3].Trim())));
                }
                tx.Commit();
            }
            finally { tx?.Dispose(); tx = null; }
        }

        static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        string Post(string[] f)
        {
            string sql = f[0], type = f[1], p1 = f[2], p2 = f[3];
            try
            {
                tx = db.BeginTransaction();
                string json = Json(w =>
                {
                    using SqliteCommand cmd = Command(sql, Values(f[4]));
                    switch (type)
                    {
                        case "FB": case "TW": case "GP": case "GC":
                            w.WriteStartArray();
                            using (SqliteDataReader r = cmd.ExecuteReader()) WriteRows(w, r);
                            w.WriteEndArray();
                            return;
                    }
                    cmd.ExecuteNonQuery();
                    switch (type)
                    {
                        case "DeviceID": WriteLogin(w, "_username", p2); break;
                        case "ClanInfo": WriteClanInfo(w, p2); break;
                        case "HOFInfo": WriteHof(w, p1, p2); break;
                        case "UpdateStatus":
                            Exec("UPDATE playerInfo SET _statusTime = @t WHERE _username = @n", ("@t", Now), ("@n", p1));
                            w.WriteStartArray(); w.WriteEndArray();
                            break;
                        default: w.WriteStartArray(); w.WriteEndArray(); break;
                    }
                });
                tx.Commit();
                return json;
            }
            finally { tx?.Dispose(); tx = null; }
        }

        (int, string) Get(string a, string b, string type)
        {
            switch (type)
            {
                case "DeviceID": case "FB": case "TW": case "GP":
                    return (200, Json(w => WriteLogin(w, LoginColumn[type], a)));
                case "Time":
                    TimeSpan left = TimeSpan.FromSeconds(Math.Ceiling((DateTime.UtcNow.Date.AddDays(1) - DateTime.UtcNow).TotalSeconds));
                    return (200, Json(w =>
                    {
                        w.WriteStartArray(); w.WriteStartArray(); w.WriteStartObject();
                        w.WriteString("TimeRemaining", $"{(int)left.TotalHours:00}:{left.Minutes:00}:{left.Seconds:00}");
                        w.WriteEndObject(); w.WriteEndArray(); w.WriteEndArray();
                    }));
                case "ClanInfo": return (200, Json(w => WriteClanInfo(w, b)));
                case "HOFInfo": return (200, Json(w => WriteHof(w, a, b)));
                case "SinglePlayer":
                    return (200, Json(w =>
                    {
                        w.WriteStartArray();
                        Rows(w, "SELECT _id, _username, _league, _win, _kill, _death, _clan FROM playerInfo WHERE _username = @u", ("@u", b));
                        w.WriteEndArray();
                    }));
                case "FBFriendInfo":
                    string[] ids = b.Split(',').Select(s => s.Trim().Trim('\'')).Where(s => s.Length > 0).Distinct().ToArray();
                    return (200, Json(w =>
                    {
                        w.WriteStartArray();
                        Rows(w, "SELECT _fbID, _username, _league, _win, _kill, _death FROM playerInfo WHERE _fbID IN ("
                            + string.Join(",", ids.Select((_, i) => "@f" + i).DefaultIfEmpty("NULL")) + ") ORDER BY _league DESC",
                            ids.Select((id, i) => ("@f" + i, (object)id)).ToArray());
                        w.WriteEndArray();
                    }));
            }
            return (404, Error("unknown type " + type));
        }

        // [player rows, tasks, catalogue, owned items, clans the player leads]
        void WriteLogin(Utf8JsonWriter w, string column, string value)
        {
            Exec("UPDATE playerInfo SET _status = 'OFF' WHERE _status <> 'OFF' AND _statusTime < @t", ("@t", Now - 60));
            object u = DBNull.Value;
            if (!string.IsNullOrEmpty(value))
                using (SqliteCommand cmd = Command("SELECT _username FROM playerInfo WHERE " + column + " = @v ORDER BY _id LIMIT 1", ("@v", value)))
                    u = cmd.ExecuteScalar() ?? DBNull.Value;
            w.WriteStartArray();
            Rows(w, PlayerRow + " WHERE " + column + " = @v AND @v <> '' ORDER BY _id", ("@v", value ?? ""));
            Rows(w, "SELECT _id, _username, _description, _action, _target, _require, _reward, _resetTime, _progress, _claimCheck, _level"
                + " FROM playerTask WHERE _username = @u ORDER BY _id", ("@u", u));
            Rows(w, "SELECT _type, _name, _currency, _price FROM itemInfo ORDER BY _id");
            Rows(w, "SELECT _type, _item FROM playerItem WHERE _username = @u ORDER BY _id", ("@u", u));
            Rows(w, "SELECT _name, _leader, _emblem, _league FROM clanInfo WHERE _leader = @u", ("@u", u));
            w.WriteEndArray();
        }

        // [members, clan, activity log newest first, chat newest first] (the client lists both bottom-up).
        void WriteClanInfo(Utf8JsonWriter w, string clan)
        {
            w.WriteStartArray();
            Rows(w, Stats + " WHERE _clan = @c ORDER BY _league DESC, _id", ("@c", clan));
            Rows(w, "SELECT _name, _leader, _emblem, _league, (SELECT COUNT(*) FROM playerInfo p WHERE p._clan = c._name) AS _totalMember,"
                + " (SELECT COALESCE(SUM(p._league), 0) FROM playerInfo p WHERE p._clan = c._name) AS _totalLeague FROM clanInfo c WHERE _name = @c", ("@c", clan));
            Rows(w, "SELECT _time, _activity FROM activityLog WHERE _clan = @c ORDER BY _id DESC", ("@c", clan));
            Rows(w, "SELECT _username, _content FROM clanChat WHERE _clan = @c ORDER BY _id DESC", ("@c", clan));
            w.WriteEndArray();
        }

        // [top players, top clans, applicants to the clan, the player's friendships, friends' stats (with the player's own)]
        void WriteHof(Utf8JsonWriter w, string player, string clan)
        {
            object c = string.IsNullOrEmpty(clan) || clan == "NA" || clan == "$NA" ? DBNull.Value : clan;
            w.WriteStartArray();
            Rows(w, Stats + " ORDER BY _league DESC, _win DESC, _id LIMIT 50");
            Rows(w, "SELECT _name, _emblem, _league, _leader, (SELECT COUNT(*) FROM playerInfo p WHERE p._clan = c._name) AS _totalMember,"
                + " (SELECT COALESCE(SUM(p._league), 0) FROM playerInfo p WHERE p._clan = c._name) AS _totalLeague FROM clanInfo c"
                + " ORDER BY _totalLeague DESC, _id LIMIT 50");
            Rows(w, "SELECT _username, _league FROM playerInfo WHERE _clan = '#' || @c ORDER BY _id", ("@c", c));
            Rows(w, "SELECT _sender, _receiver, _status FROM playerFriend WHERE _sender = @p OR _receiver = @p ORDER BY _id", ("@p", player));
            Rows(w, Stats + " WHERE _username = @p OR _username IN (SELECT _receiver FROM playerFriend WHERE _sender = @p AND _status = 'YES'"
                + " UNION SELECT _sender FROM playerFriend WHERE _receiver = @p AND _status = 'YES') ORDER BY _league DESC, _id", ("@p", player));
            w.WriteEndArray();
        }

        // The request's "values": the SQL's @names and what the service binds to them.
        static (string, object)[] Values(string json)
        {
            if (string.IsNullOrEmpty(json)) return Array.Empty<(string, object)>();
            using JsonDocument doc = JsonDocument.Parse(json);
            return doc.RootElement.EnumerateObject().Select(p => (p.Name, p.Value.ValueKind switch
            {
                JsonValueKind.String => p.Value.GetString(),
                JsonValueKind.Number => p.Value.TryGetInt64(out long l) ? l : (object)p.Value.GetDouble(),
                JsonValueKind.True => true, JsonValueKind.False => false,
                _ => (object)DBNull.Value
            })).ToArray();
        }

        SqliteCommand Command(string sql, params (string, object)[] ps)
        {
            SqliteCommand cmd = db.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = tx;
            foreach ((string name, object value) in ps) cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return cmd;
        }

        void Exec(string sql, params (string, object)[] ps)
        {
            using SqliteCommand cmd = Command(sql, ps);
            cmd.ExecuteNonQuery();
        }

        /// <summary>Runs SQL with its @-parameters bound, under the lock requests hold (tests use it to set up a case).</summary>
        public void Execute(string sql, params (string, object)[] ps) { lock (gate) Exec(sql, ps); }

        void Rows(Utf8JsonWriter w, string sql, params (string, object)[] ps)
        {
            using SqliteCommand cmd = Command(sql, ps);
            using SqliteDataReader r = cmd.ExecuteReader();
            WriteRows(w, r);
        }

        // All rows of all result sets as one array of objects. Columns declared INTEGER are written as JSON integers
        // even when SQL left a fraction in them (e.g. "_reward = _reward*1.5"), since the game casts them with (int).
        static void WriteRows(Utf8JsonWriter w, SqliteDataReader r)
        {
            w.WriteStartArray();
            do
            {
                while (r.Read())
                {
                    w.WriteStartObject();
                    for (int i = 0; i < r.FieldCount; i++)
                    {
                        string name = r.GetName(i);
                        switch (r.IsDBNull(i) ? null : r.GetValue(i))
                        {
                            case null: w.WriteNull(name); break;
                            case long l: w.WriteNumber(name, l); break;
                            case double d when r.GetDataTypeName(i).StartsWith("INT", StringComparison.OrdinalIgnoreCase):
                                w.WriteNumber(name, (long)Math.Round(d, MidpointRounding.AwayFromZero)); break;
                            case double d: w.WriteNumber(name, d); break;
                            case byte[] bytes: w.WriteBase64String(name, bytes); break;
                            case object o: w.WriteString(name, o.ToString()); break;
                        }
                    }
                    w.WriteEndObject();
                }
            } while (r.NextResult());
            w.WriteEndArray();
        }

        static string Json(Action<Utf8JsonWriter> write)
        {
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                write(w);
            return Encoding.UTF8.GetString(ms.ToArray());
        }
    }
}
