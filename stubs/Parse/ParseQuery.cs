// Stand-in for the Parse SDK's queries and cloud calls: ParseQuery<T> (an immutable builder: equality constraints,
// descending order, limit; First/Find) and ParseCloud.CallFunctionAsync, answered by StubParse.ParseServer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using StubParse;

namespace Parse
{
    public class ParseQuery<T> where T : ParseObject
    {
        readonly string className;
        readonly List<KeyValuePair<string, object>> where;
        readonly string orderKey;
        readonly int limit;

        public ParseQuery() : this(ParseObject.ClassNameOf(typeof(T)), new List<KeyValuePair<string, object>>(), null, -1) { }
        ParseQuery(string className, List<KeyValuePair<string, object>> where, string orderKey, int limit)
        {
            this.className = className; this.where = where; this.orderKey = orderKey; this.limit = limit;
        }

        /// <summary>Objects whose field equals the value (a ParseObject matches a pointer to it, an enum its number).</summary>
        public ParseQuery<T> WhereEqualTo(string key, object value) =>
            new ParseQuery<T>(className, where.Where(w => w.Key != key).Append(new KeyValuePair<string, object>(key, Codec.Encode(value))).ToList(), orderKey, limit);
        public ParseQuery<T> OrderByDescending(string key) => new ParseQuery<T>(className, where, key, limit);
        public ParseQuery<T> Limit(int count) => new ParseQuery<T>(className, where, orderKey, count);

        /// <summary>The first match; faults with ObjectNotFound (101) when nothing matches.</summary>
        public Task<T> FirstAsync()
        {
            string session = ParseUser.CurrentSessionToken;
            return Task.Run(() =>
            {
                var found = Run(session, 1).FirstOrDefault();
                return found ?? throw new ParseException(ParseException.ErrorCode.ObjectNotFound, "No results matched the query.");
            });
        }

        public Task<IEnumerable<T>> FindAsync()
        {
            string session = ParseUser.CurrentSessionToken;
            return Task.Run(() => (IEnumerable<T>)Run(session, limit).ToList());
        }

        IEnumerable<T> Run(string session, int count) =>
            ParseServer.Find(session, className, where, orderKey, count).Select(json =>
            {
                var o = (T)ParseObject.Create(className, typeof(T));
                o.Merge(json);
                return o;
            });
    }

    public static class ParseCloud
    {
        /// <summary>Runs a cloud function as the current user; the reply decodes to dictionaries, lists, boxed longs and
        /// the registered subclasses.</summary>
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            string session = ParseUser.CurrentSessionToken;
            Dictionary<string, object> encoded;
            try { encoded = (Dictionary<string, object>)Codec.Encode(parameters ?? new Dictionary<string, object>()); }
            catch (Exception ex) { return Task.FromException<T>(ex); }
            return Task.Run(() =>
            {
                object result = Codec.Decode(ParseServer.CallFunction(session, name, encoded));
                if (result == null) return default;
                return result is T t ? t : throw new ParseException(ParseException.ErrorCode.OtherCause, "The result of " + name + " is not a " + typeof(T).Name);
            });
        }
    }
}
