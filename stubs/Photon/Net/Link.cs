// Stand-in for the Photon client library's network peer (used by the PUN and Photon Chat stand-ins): one TCP
// connection to the relay stand-in at the setting PHOTON_RELAY ("host:port", default 127.0.0.1:5055). A background
// thread connects and reads; messages wait in a queue until the game's main thread takes them.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;

namespace StubPhoton.Net
{
    internal sealed class Link
    {
        public const string DefaultAddress = "127.0.0.1:5055";

        /// <summary>The relay address from the setting PHOTON_RELAY, else the loopback default.</summary>
        public static string Address
        {
            get
            {
                string s = Environment.GetEnvironmentVariable("PHOTON_RELAY");
                return string.IsNullOrWhiteSpace(s) ? DefaultAddress : s.Trim();
            }
        }

        static Link() => ClientValues.Install();

        readonly ConcurrentQueue<JsonObject> incoming = new ConcurrentQueue<JsonObject>();
        readonly object gate = new object();
        readonly List<byte[]> early = new List<byte[]>();
        readonly string address;
        TcpClient tcp;
        NetworkStream stream;
        bool closed;

        /// <summary>Starts connecting; the hello message is the first thing the relay receives.</summary>
        public Link(JsonObject hello)
        {
            address = Address;
            early.Add(Frames.Encode(hello));
            new Thread(Run) { IsBackground = true, Name = "photon link" }.Start();
        }

        /// <summary>Messages from the relay; "_failed" (could not connect) and "_closed" (connection lost) are made here.</summary>
        public bool TryReceive(out JsonObject message) => incoming.TryDequeue(out message);

        public void Send(JsonObject message)
        {
            byte[] frame = Frames.Encode(message);
            lock (gate)
            {
                if (closed) return;
                if (stream == null) { early.Add(frame); return; }
                try { Frames.Write(stream, frame); }
                catch (Exception) { closed = true; Shut(); incoming.Enqueue(new JsonObject { ["op"] = "_closed", ["error"] = "send failed" }); }
            }
        }

        /// <summary>Closes the connection from this side (no "_closed" message follows).</summary>
        public void Close()
        {
            lock (gate) { closed = true; Shut(); }
        }

        /// <summary>Closes the connection as if it had been lost (a "_closed" message follows).</summary>
        public void Fail(string error)
        {
            lock (gate)
            {
                if (closed) return;
                closed = true;
                Shut();
            }
            incoming.Enqueue(new JsonObject { ["op"] = "_closed", ["error"] = error });
        }

        void Shut()
        {
            try { tcp?.Close(); } catch (Exception) { }
        }

        void Run()
        {
            try
            {
                int colon = address.LastIndexOf(':');
                if (colon <= 0) throw new FormatException("PHOTON_RELAY must be host:port, not '" + address + "'");
                string host = address.Substring(0, colon).Trim('[', ']');
                int port = int.Parse(address.Substring(colon + 1), CultureInfo.InvariantCulture);
                var client = new TcpClient { NoDelay = true };
                client.Connect(host, port);
                lock (gate)
                {
                    tcp = client;
                    if (closed) { Shut(); return; }
                    stream = client.GetStream();
                    foreach (var frame in early) Frames.Write(stream, frame);
                    early.Clear();
                }
            }
            catch (Exception ex)
            {
                lock (gate) { if (closed) return; closed = true; }
                incoming.Enqueue(new JsonObject { ["op"] = "_failed", ["error"] = "cannot reach the relay at " + address + ": " + ex.Message });
                return;
            }
            string error = "the relay closed the connection";
            try
            {
                while (true)
                {
                    var message = Frames.Read(stream);
                    if (message == null) break;
                    incoming.Enqueue(message);
                }
            }
            catch (Exception ex) { error = ex.Message; }
            lock (gate)
            {
                if (closed) return;
                closed = true;
                Shut();
            }
            incoming.Enqueue(new JsonObject { ["op"] = "_closed", ["error"] = error });
        }
    }

    /// <summary>The client's own value kinds on the wire: Vector2, Vector3, Quaternion, PhotonPlayer (by its ID), and
    /// decoded tables as ExitGames Hashtables.</summary>
    internal static class ClientValues
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        static bool installed;

        public static void Install()
        {
            if (installed) return;
            installed = true;
            Typed.NewTable = () => new ExitGames.Client.Photon.Hashtable();
            Typed.EncodeCustom = Encode;
            Typed.DecodeCustom = Decode;
        }

        static JsonNode Floats(params float[] f)
        {
            var a = new JsonArray();
            foreach (float x in f) a.Add(x.ToString("R", Inv));
            return a;
        }
        static float F(JsonNode a, int i) => float.Parse((string)a[i], Inv);

        static JsonNode Encode(object value)
        {
            switch (value)
            {
                case Vector2 v: return Typed.Tag("x:Vector2", Floats(v.x, v.y));
                case Vector3 v: return Typed.Tag("x:Vector3", Floats(v.x, v.y, v.z));
                case Quaternion q: return Typed.Tag("x:Quaternion", Floats(q.x, q.y, q.z, q.w));
                case PhotonPlayer p: return Typed.Tag("x:PhotonPlayer", JsonValue.Create(p.ID));
                default: return null;
            }
        }

        static object Decode(string kind, JsonNode v)
        {
            switch (kind)
            {
                case "Vector2": return new Vector2(F(v, 0), F(v, 1));
                case "Vector3": return new Vector3(F(v, 0), F(v, 1), F(v, 2));
                case "Quaternion": return new Quaternion(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
                case "PhotonPlayer": return PhotonNetwork.FindPlayer((int)v);
                default: throw new System.IO.InvalidDataException("unknown value kind " + kind);
            }
        }
    }
}
