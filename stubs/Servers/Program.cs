// Stand-in servers entry point (the game's servers are not in the repository): runs the web service stand-in and the
// Photon relay stand-in (setting PHOTON_RELAY_PORT, default 5055) until stdin closes or Ctrl+C.
using System;
using System.Threading;

namespace StubServers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("WEBSERVICE_PORT"), out int p) ? p : 8380;
            string dbPath = Environment.GetEnvironmentVariable("WEBSERVICE_DB");
            using var service = new WebService(string.IsNullOrEmpty(dbPath) ? "webservice.db" : dbPath);
            service.Start(port);
            Console.WriteLine("webservice listening on 127.0.0.1:" + service.Port);
            int relayPort = int.TryParse(Environment.GetEnvironmentVariable("PHOTON_RELAY_PORT"), out int rp) ? rp : 5055;
            using var relay = new PhotonRelay();
            relay.Start(relayPort);
            Console.WriteLine("photon relay listening on 127.0.0.1:" + relay.Port);
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
            stop.Wait();
        }
    }
}
