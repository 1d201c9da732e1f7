// Stand-in for Photon's wire protocol, shared by the PUN/Chat client stand-ins (stubs/Photon) and the relay stand-in
// (stubs/Servers/Relay, which links this file). A frame is a 4-byte big-endian length and a UTF-8 JSON object.
// Values keep their type: null, bool and string are plain JSON; every other value is {"t":type,"v":payload}
// (int, float, double, long, short, byte, array with an optional element type "e", table = list of [key,value]
// pairs, and "x:<kind>" for types that only the client knows, such as Vector3 or PhotonPlayer).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;

namespace StubPhoton.Net
{
    internal static class Frames
    {
        const int MaxFrame = 16 << 20;

        public static byte[] Encode(JsonObject message)
        {
            byte[] body = Encoding.UTF8.GetBytes(message.ToJsonString());
            var frame = new byte[4 + body.Length];
            frame[0] = (byte)(body.Length >> 24); frame[1] = (byte)(body.Length >> 16);
            frame[2] = (byte)(body.Length >> 8); frame[3] = (byte)body.Length;
            Buffer.BlockCopy(body, 0, frame, 4, body.Length);
            return frame;
        }

        public static void Write(Stream stream, byte[] frame)
        {
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>Reads one message; null when the other side closed the connection.</summary>
        public static JsonObject Read(Stream stream)
        {
            var head = new byte[4];
            if (!Fill(stream, head)) return null;
            int length = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
            if (length < 0 || length > MaxFrame) throw new InvalidDataException("bad frame length " + length);
            var body = new byte[length];
            if (!Fill(stream, body)) return null;
            return JsonNode.Parse(body) as JsonObject ?? throw new InvalidDataException("a frame must hold a JSON object");
        }

        static bool Fill(Stream stream, byte[] buffer)
        {
            int got = 0;
            while (got < buffer.Length)
            {
                int n = stream.Read(buffer, got, buffer.Length - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }
    }

    internal static class Typed
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>Encodes a value the side knows but this file does not (null when it cannot).</summary>
        public static Func<object, JsonNode> EncodeCustom;
        /// <summary>Decodes a "x:kind" value.</summary>
        public static Func<string, JsonNode, object> DecodeCustom;
        /// <summary>Makes the dictionary a decoded table becomes.</summary>
        public static Func<IDictionary> NewTable = () => new Dictionary<object, object>();

        static readonly Dictionary<Type, string> ElementNames = new Dictionary<Type, string>
        {
            { typeof(int), "int" }, { typeof(float), "float" }, { typeof(double), "double" }, { typeof(long), "long" },
            { typeof(short), "short" }, { typeof(byte), "byte" }, { typeof(bool), "bool" }, { typeof(string), "string" },
        };
        static readonly Dictionary<string, Type> ElementTypes = new Dictionary<string, Type>
        {
            { "int", typeof(int) }, { "float", typeof(float) }, { "double", typeof(double) }, { "long", typeof(long) },
            { "short", typeof(short) }, { "byte", typeof(byte) }, { "bool", typeof(bool) }, { "string", typeof(string) },
        };

        public static JsonObject Tag(string type, JsonNode payload) => new JsonObject { ["t"] = type, ["v"] = payload };

        public static JsonNode Encode(object value)
        {
            switch (value)
            {
                case null: return null;
                case bool b: return JsonValue.Create(b);
                case string s: return JsonValue.Create(s);
                case int i: return Tag("int", JsonValue.Create(i));
                case float f: return Tag("float", JsonValue.Create(f.ToString("R", Inv)));
                case double d: return Tag("double", JsonValue.Create(d.ToString("R", Inv)));
                case long l: return Tag("long", JsonValue.Create(l.ToString(Inv)));
                case short h: return Tag("short", JsonValue.Create((int)h));
                case byte y: return Tag("byte", JsonValue.Create((int)y));
                case Enum e: return Encode(Convert.ChangeType(e, Enum.GetUnderlyingType(e.GetType()), Inv));
            }
            var custom = EncodeCustom?.Invoke(value);
            if (custom != null) return custom;
            if (value is IDictionary table)
            {
                var pairs = new JsonArray();
                foreach (DictionaryEntry entry in table) pairs.Add(new JsonArray(Encode(entry.Key), Encode(entry.Value)));
                return Tag("table", pairs);
            }
            if (value is Array array && array.Rank == 1)
            {
                Type element = array.GetType().GetElementType();
                string elementName = null;
                // Only arrays of the listed element types or of object are accepted, so an array
                // of a client type such as Vector3[], or an array of arrays, throws here unless
                // EncodeCustom took it; Photon's own serializer also sends arrays of its
                // registered custom types.
                if (element != typeof(object) && !ElementNames.TryGetValue(element, out elementName))
                    throw new ArgumentException("cannot serialize an array of " + element.FullName);
                var items = new JsonArray();
                foreach (object item in array) items.Add(Encode(item));
                var node = Tag("array", items);
                if (elementName != null) node["e"] = elementName;
                return node;
            }
            throw new ArgumentException("cannot serialize a value of type " + value.GetType().FullName);
        }

        public static object Decode(JsonNode node)
        {
            switch (node)
            {
                case null: return null;
                case JsonValue v:
                    if (v.TryGetValue(out bool b)) return b;
                    if (v.TryGetValue(out string s)) return s;
                    throw new InvalidDataException("untyped value " + v.ToJsonString());
                case JsonObject o:
                    string type = (string)o["t"];
                    JsonNode payload = o["v"];
                    switch (type)
                    {
                        case "int": return (int)payload;
                        case "float": return float.Parse((string)payload, Inv);
                        case "double": return double.Parse((string)payload, Inv);
                        case "long": return long.Parse((string)payload, Inv);
                        case "short": return (short)(int)payload;
                        case "byte": return (byte)(int)payload;
                        case "table":
                            var table = NewTable();
                            foreach (var pair in payload.AsArray()) table[Decode(pair[0])] = Decode(pair[1]);
                            return table;
                        case "array":
                            var items = payload.AsArray();
                            Type element = o["e"] is JsonNode e ? ElementTypes[(string)e] : typeof(object);
                            var array = Array.CreateInstance(element, items.Count);
                            for (int i = 0; i < items.Count; i++) array.SetValue(Decode(items[i]), i);
                            return array;
                    }
                    if (type != null && type.StartsWith("x:") && DecodeCustom != null) return DecodeCustom(type.Substring(2), payload);
                    throw new InvalidDataException("unknown value type " + type);
            }
            throw new InvalidDataException("bad value " + node.ToJsonString());
        }

        // ---- node-level access to tables, for the relay (it keeps properties without decoding them) ----
        public static bool IsTable(JsonNode node) => node is JsonObject o && (string)o["t"] == "table";

        public static IEnumerable<KeyValuePair<JsonNode, JsonNode>> Entries(JsonNode table)
        {
            if (!IsTable(table)) yield break;
            foreach (var pair in table["v"].AsArray()) yield return new KeyValuePair<JsonNode, JsonNode>(pair[0], pair[1]);
        }

        public static JsonNode Table(IEnumerable<KeyValuePair<JsonNode, JsonNode>> entries)
        {
            var pairs = new JsonArray();
            foreach (var kv in entries) pairs.Add(new JsonArray(kv.Key?.DeepClone(), kv.Value?.DeepClone()));
            return Tag("table", pairs);
        }

        /// <summary>A comparable text for a key or value node.</summary>
        public static string Text(JsonNode node) => node?.ToJsonString() ?? "null";

        /// <summary>The key as a string when it is a string key, else null.</summary>
        public static string StringKey(JsonNode key) => key is JsonValue v && v.TryGetValue(out string s) ? s : null;
    }
}
