// Stand-in for the Everyplay replay-recording SDK: nothing is recorded, so nothing is played back (the call is logged);
// EveryplayMiniJSON.Json.Deserialize parses JSON into dictionaries, lists, strings, longs, doubles and bools.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public static class Everyplay
{
    public static void Initialize() => Debug.Log("[Everyplay] init");
    public static void PlayLastRecording() => Debug.Log("[Everyplay] no recording to play");
}

namespace EveryplayMiniJSON
{
    public static class Json
    {
        /// <summary>The parsed value, or null for text that is not JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try { using (var doc = JsonDocument.Parse(json)) return Convert(doc.RootElement); }
            catch (JsonException) { return null; }
        }

        static object Convert(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object: return e.EnumerateObject().ToDictionary(p => p.Name, p => Convert(p.Value));
                case JsonValueKind.Array: return e.EnumerateArray().Select(Convert).ToList();
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out long l) ? (object)l : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
