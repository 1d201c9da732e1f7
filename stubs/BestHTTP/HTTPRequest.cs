// Stand-in for the BestHTTP plug-in: HTTPRequest over HttpClient (HTTP_PROXY applies); the callback runs on the
// game's main thread, with a null response when the request failed, as the plug-in does.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using StubEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Head, Post, Put, Delete, Patch }
    public delegate void OnRequestFinishedDelegate(HTTPRequest request, HTTPResponse response);

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public byte[] Data { get; internal set; }
        public string DataAsText => Data == null ? null : Encoding.UTF8.GetString(Data);
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
    }

    public class HTTPRequest
    {
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        readonly OnRequestFinishedDelegate callback;
        public Uri Uri { get; }
        public HTTPMethods MethodType { get; }
        public byte[] RawData { get; set; }

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            Uri = uri; MethodType = method; this.callback = callback;
        }
        public void SetHeader(string name, string value) => headers[name] = value;

        public HTTPRequest Send()
        {
            Task.Run(Run);
            return this;
        }
        async Task Run()
        {
            HTTPResponse resp = null;
            try
            {
                var msg = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), Uri);
                if (RawData != null) msg.Content = new ByteArrayContent(RawData);
                foreach (var h in headers)
                {
                    if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) { if (msg.Content != null) msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
                    else msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using var r = await Http.Client.SendAsync(msg);
                resp = new HTTPResponse { StatusCode = (int)r.StatusCode, Data = await r.Content.ReadAsByteArrayAsync() };
            }
            catch (Exception) { }
            if (callback != null) Engine.Post(() => callback(this, resp));
        }
    }
}
