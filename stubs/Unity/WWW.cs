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
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public Dictionary<string, string> headers { get; } = new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
        public void AddField(string name, string value) => fields.Add(new KeyValuePair<string, string>(name, value ?? ""));
        public void AddField(string name, int value) => AddField(name, value.ToString());
        public void AddBinaryData(string name, byte[] data) => AddField(name, Convert.ToBase64String(data));
        public void AddBinaryData(string name, byte[] data, string file, string mime) => AddBinaryData(name, data);
        public byte[] data => new FormUrlEncodedContent(fields).ReadAsByteArrayAsync().Result;
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        volatile bool done;
        public string url { get; }
        public string text { get; private set; } = "";
        public byte[] bytes { get; private set; } = new byte[0];
        public string error { get; private set; }
        public bool isDone => done;
        public float progress => done ? 1f : 0f;
        public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();
        public override bool keepWaiting => !done;

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Task.Run(() => Fetch(postData, headers));
        }
        async Task Fetch(byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    req.Content = new ByteArrayContent(postData);
                    if (headers != null && headers.TryGetValue("Content-Type", out var ct)) req.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
                }
                if (headers != null)
                    foreach (var h in headers) if (h.Key != "Content-Type") req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                using var resp = await Http.Client.SendAsync(req);
                bytes = await resp.Content.ReadAsByteArrayAsync();
                text = Encoding.UTF8.GetString(bytes);
                foreach (var h in resp.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                if (!resp.IsSuccessStatusCode) error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
            }
            catch (Exception ex) { error = ex.InnerException?.Message ?? ex.Message; }
            finally { done = true; }
        }
        public Texture2D texture => new Texture2D(4, 4);
        public void LoadImageIntoTexture(Texture2D tex) { }
        public static string EscapeURL(string s) => Uri.EscapeDataString(s ?? "");
        public static string UnEscapeURL(string s) => Uri.UnescapeDataString(s ?? "");
        public void Dispose() { }
    }
}
