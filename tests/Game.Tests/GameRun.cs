// One run of the game inside the test: the stand-in servers on free ports, a fresh device (its own prefs file and
// id), the host's scenes, and a frame loop the test drives. The engine is global, so tests run one at a time.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using Host;
using StubEngine;
using StubServers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed class GameRun : IDisposable
    {
        public readonly WebService Web;
        public readonly PhotonRelay Relay;
        public readonly StringWriter Log = new StringWriter();
        readonly string prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");

        public GameRun(string deviceId = "device-1")
        {
            Web = new WebService(null);
            Web.Start();
            Relay = new PhotonRelay();
            Relay.Start();
            Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + Web.Port);
            Environment.SetEnvironmentVariable("PHOTON_RELAY", "127.0.0.1:" + Relay.Port);
            Http.Reset();
            Device(deviceId);
        }

        /// <summary>Switches to another device: its own id and prefs file, a new game session from Boot.</summary>
        public void Device(string deviceId)
        {
            Environment.SetEnvironmentVariable("GAME_DEVICE_ID", deviceId);
            PlayerPrefs.UseFile(prefs + "." + deviceId);
            ResetStaticInfo();
            PhotonNetwork.Disconnect();
            Debug.Out = Environment.GetEnvironmentVariable("GAME_TEST_LOG") == "1" ? Console.Out : Log;
            HostGame.Boot();
        }

        /// <summary>A new session's shared state, as the game has it when it starts (no handler on the runner's events).</summary>
        static void ResetStaticInfo()
        {
            foreach (var f in typeof(StaticInfo).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                if (f.IsLiteral || f.IsInitOnly) continue;
                var t = f.FieldType;
                object v = t == typeof(string) ? "" : t.IsValueType ? Activator.CreateInstance(t)
                    : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>) && f.Name != "friendList" ? Activator.CreateInstance(t) : null;
                f.SetValue(null, v);
            }
            foreach (var f in typeof(EventManager).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
                if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
            StaticInfo.isAvailable = true;
            StaticInfo.clanEmblem = "1";
            StaticInfo.myClanInfo = new StaticInfo.ClanInfo();
        }

        public void Load(string scene) => Engine.LoadSceneNow(scene);

        /// <summary>Takes the web service out of the device's reach (requests fail as with no connection), or back.</summary>
        public void Unreachable(bool off)
        {
            Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + (off ? 1 : Web.Port));
            Http.Reset();
        }

        /// <summary>Runs frames (a thirtieth of a second each) until the condition holds; false after the timeout.</summary>
        public bool RunUntil(Func<bool> condition, float seconds = 15f)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < deadline)
            {
                Engine.Step(1f / 30f);
                if (condition()) return true;
                Thread.Sleep(2);
            }
            return false;
        }
        public void Frames(int n) { for (int i = 0; i < n; i++) { Engine.Step(1f / 30f); Thread.Sleep(2); } }

        public const string Panel = "Canvas/CreateAccountPanel";

        /// <summary>Creates the account NAME on the current device through the create-account panel.</summary>
        public void CreateAccount(string name)
        {
            Load("Login");
            Assert.True(RunUntil(() => Find(Panel) != null), "the create-account panel shows");
            Do("type " + Panel + "/Username " + name);
            Do("click " + Panel + "/CreateBTN");
            Assert.True(RunUntil(() => Scene("LobbyAlt")), "the lobby loads");
        }

        /// <summary>Starts the device's session again at Login and waits for the lobby.</summary>
        public void LogIn(string device = "device-1")
        {
            Device(device);
            Load("Login");
            Assert.True(RunUntil(() => Scene("LobbyAlt")), "the lobby loads");
        }

        public string Do(string command) { var w = new StringWriter(); Commands.Run(command, w); Frames(2); return w.ToString(); }
        public GameObject Find(string path) => Engine.FindPath(path, false);
        public string TextAt(string path) => Find(path)?.GetComponent<UnityEngine.UI.Text>()?.text;
        public bool Scene(string name) => Engine.ActiveSceneName == name;

        /// <summary>Runs SQL on the web service as the game's writes do (for setting up a case).</summary>
        public string Post(string sql, string type = "", string p1 = "", string p2 = "")
        {
            string body = System.Text.Json.JsonSerializer.Serialize(new { writeQuery = sql, typeQuery = type, param1 = p1, param2 = p2 });
            var resp = Http.Client.PostAsync("http://api.example/LIG2WS/api/IO/Post", new StringContent(body, Encoding.UTF8, "application/json")).Result;
            return resp.Content.ReadAsStringAsync().Result;
        }
        public string Get(string path) => Http.Client.GetStringAsync("http://api.example/LIG2WS/api/IO/" + path).Result;

        public void Dispose()
        {
            Parse.ParseUser.LogOut();
            Engine.Quit();
            PhotonNetwork.Disconnect();
            Engine.Reset();
            Web.Dispose();
            Relay.Dispose();
            Debug.Out = Console.Out;
            foreach (var f in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(prefs) + "*")) File.Delete(f);
        }
    }
}
