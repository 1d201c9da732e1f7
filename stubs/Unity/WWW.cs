// Stand-in for the engine's (Unity's) WWW: real HTTP through HttpClient, on a worker thread; a coroutine that yields it
// resumes when the answer is in. The standard proxy setting (HTTP_PROXY) applies.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using StubEngine;

namespace StubEngine
{
    /// <summary>The one HttpClient of the stand-ins; it reads HTTP_PROXY when it is made (Reset makes it anew).</summary>
    public static class Http
    {
        static HttpClient client;
        public static HttpClient Client => client ?? (client = Make());
        public static void Reset() { client = null; }
        static HttpClient Make()
        {
            var handler = new HttpClientHandler { UseProxy = false };
            string proxy = Environment.GetEnvironmentVariable("HTTP_PROXY") ?? Environment.GetEnvironmentVariable("http_proxy");
            if (!string.IsNullOrEmpty(proxy)) { handler.Proxy = new WebProxy(proxy); handler.UseProxy = true; }
            return new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
        }
    }
}

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        volatile bool done;
        public string url { get; }
        public string text { get; private set; } = "";
        public byte[] bytes { get; private set; } = new byte[0];
        public string error { get; private set; }
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
        public override bool keepWaiting => !done;

        public WWW(string url)
        {
            this.url = url;
            Task.Run(() => Fetch());
        }
        async Task Fetch()
        {
            try
            {
                var req = new HttpRequestMessage(HttpMethod.Get, url);
                using var resp = await Http.Client.SendAsync(req);
                bytes = await resp.Content.ReadAsByteArrayAsync();
                text = Encoding.UTF8.GetString(bytes);
                foreach (var h in resp.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                if (!resp.IsSuccessStatusCode) error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
            }
            catch (Exception ex) { error = ex.InnerException?.Message ?? ex.Message; }
            finally { done = true; }
        }
        public void LoadImageIntoTexture(Texture2D tex) { }
        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");
        public void Dispose() { }
    }
}
