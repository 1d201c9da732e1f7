// Starts the stand-in servers in this process, unless the settings name running ones: HTTP_PROXY (the web service)
// and PHOTON_RELAY (the Photon relay, host:port). Ports: WEBSERVICE_PORT (8380), PHOTON_RELAY_PORT (5055);
// database file: WEBSERVICE_DB (webservice.db).
using System;
using System.IO;
using StubEngine;
using StubServers;

namespace Host
{
    /// <summary>
    /// Runs the web service and the Photon relay inside this process when the environment names no
    /// running ones. It then writes the actual address of each one back into the process
    /// environment, so later code in the process reads the local one. The instance keeps only the
    /// servers it started, and Dispose stops only those. A field stays null when an outside server
    /// was named.
    /// </summary>
    public sealed class Servers : IDisposable
    {
        WebService web;
        PhotonRelay relay;

        public static Servers StartUnlessRunning(TextWriter log)
        {
            var s = new Servers();
            // An empty value counts as unset, the same as a missing one.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("HTTP_PROXY")))
            {
                string db = Environment.GetEnvironmentVariable("WEBSERVICE_DB");
                s.web = new WebService(string.IsNullOrEmpty(db) ? "webservice.db" : db);
                s.web.Start(Port("WEBSERVICE_PORT", 8380));
                // The published address uses the port the service reports after Start, not the
                // requested one. Http.Reset runs only once HTTP_PROXY holds this address.
                Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + s.web.Port);
                Http.Reset();
                log.WriteLine("web service stand-in on 127.0.0.1:" + s.web.Port);
            }
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PHOTON_RELAY")))
            {
                s.relay = new PhotonRelay();
                s.relay.Start(Port("PHOTON_RELAY_PORT", 5055));
                // The relay address has no scheme, only host:port.
                Environment.SetEnvironmentVariable("PHOTON_RELAY", "127.0.0.1:" + s.relay.Port);
                log.WriteLine("photon relay stand-in on 127.0.0.1:" + s.relay.Port);
            }
            return s;
        }
        /// <summary>
        /// A missing or non-numeric value falls back to the default: "9000" gives 9000, "abc" gives
        /// 8380 for the web service.
        /// </summary>
        static int Port(string name, int def) => int.TryParse(Environment.GetEnvironmentVariable(name), out int p) ? p : def;

        public void Dispose()
        {
            // Null-conditional calls skip servers that this instance never started.
            web?.Dispose();
            relay?.Dispose();
        }
    }
}
