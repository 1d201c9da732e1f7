// Stand-in for the game's web service (a game server that is not in the repository): a small HTTP/1.1 server for GET .../api/IO/{a}/{b}/{Type} and POST .../api/IO/Post, reached through HTTP_PROXY.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace StubServers
{
    public sealed partial class WebService : IDisposable
    {
        TcpListener listener;

        public int Port { get; private set; }

        public void Start(int port = 0)
        {
            lock (gate) { CreateSchema(); LoadCatalogue(); }
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "WebService" }.Start();
        }

        public void Dispose()
        {
            listener?.Stop();
            lock (gate) db.Dispose();
        }

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                Task.Run(() => Serve(client));
            }
        }

        // One request per connection; the answer always carries Connection: close.
        void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream net = client.GetStream();
                    net.ReadTimeout = 30000;
                    var input = new BufferedStream(net);
                    string[] request = ReadLine(input).Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string h = ReadLine(input); h.Length > 0; h = ReadLine(input))
                    {
                        int c = h.IndexOf(':');
                        if (c > 0) headers[h.Substring(0, c).Trim()] = h.Substring(c + 1).Trim();
                    }
                    (int status, string json) = request.Length < 3
                        ? (400, Error("bad request line"))
                        : Handle(request[0], request[1], headers, Encoding.UTF8.GetString(ReadBody(input, headers)));
                    byte[] body = Encoding.UTF8.GetBytes(json);
                    string head = "HTTP/1.1 " + status + " " + Reason(status) + "\r\nContent-Type: application/json; charset=utf-8\r\nContent-Length: "
                        + body.Length + "\r\nConnection: close\r\n\r\n";
                    net.Write(Encoding.ASCII.GetBytes(head));
                    net.Write(body);
                    net.Flush();
                    client.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception) { }
            }
        }

        (int, string) Handle(string method, string target, Dictionary<string, string> headers, string body)
        {
            // Absolute form (through the proxy) or origin form; host and path prefix are ignored.
            string path = target;
            int scheme = target.IndexOf("://", StringComparison.Ordinal);
            if (scheme >= 0)
            {
                int slash = target.IndexOf('/', scheme + 3);
                path = slash < 0 ? "/" : target.Substring(slash);
            }
            int cut = path.IndexOfAny(new[] { '?', '#' });
            if (cut >= 0) path = path.Substring(0, cut);
            int at = path.IndexOf("/api/IO/", StringComparison.OrdinalIgnoreCase);
            if (at < 0) return (404, Error("not found"));
            string rest = path.Substring(at + 8);
            try
            {
                lock (gate)
                {
                    if (method == "POST" && rest.Equals("Post", StringComparison.OrdinalIgnoreCase)) return (200, Post(ParseBody(body)));
                    if (method != "GET") return (404, Error("not found"));
                    string[] seg = rest.Split('/');
                    if (seg.Length >= 3)
                        return Get(Uri.UnescapeDataString(seg[0]), Uri.UnescapeDataString(string.Join("/", seg, 1, seg.Length - 2)), Uri.UnescapeDataString(seg[seg.Length - 1]));
                    return (404, Error("not found"));
                }
            }
            catch (SqliteException e) { return (e.SqliteErrorCode == 19 ? 409 : 500, Error(e.Message)); }
            catch (Exception e) { return (500, Error(e.Message)); }
        }

        static string ReadLine(Stream s)
        {
            var sb = new StringBuilder();
            for (int b = s.ReadByte(); b >= 0 && b != '\n'; b = s.ReadByte())
                if (b != '\r') sb.Append((char)b);
            return sb.ToString();
        }

        static byte[] ReadBody(Stream s, Dictionary<string, string> headers)
        {
            var body = new MemoryStream();
            if (headers.TryGetValue("Transfer-Encoding", out string te) && te.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                for (int n; (n = int.Parse(ReadLine(s).Split(';')[0].Trim(), NumberStyles.HexNumber)) > 0; ReadLine(s)) Copy(s, body, n);
                while (ReadLine(s).Length > 0) { }
            }
            else if (headers.TryGetValue("Content-Length", out string cl)) Copy(s, body, int.Parse(cl));
            return body.ToArray();
        }

        static void Copy(Stream s, Stream to, int n)
        {
            var buf = new byte[n];
            s.ReadExactly(buf, 0, n);
            to.Write(buf, 0, n);
        }

        static string Reason(int status) => status switch
        {
            200 => "OK", 400 => "Bad Request", 404 => "Not Found", 409 => "Conflict", _ => "Internal Server Error"
        };

        static string Error(string message) => JsonSerializer.Serialize(new Dictionary<string, string> { ["Message"] = message });

        static readonly string[] Fields = { "writeQuery", "typeQuery", "param1", "param2", "values" };

        static string[] ParseBody(string body)
        {
            var f = new string[5];
            using JsonDocument doc = JsonDocument.Parse(body, new JsonDocumentOptions { AllowTrailingCommas = true });
            for (int k = 0; k < 5; k++)
                f[k] = !doc.RootElement.TryGetProperty(Fields[k], out JsonElement v) || v.ValueKind == JsonValueKind.Null ? ""
                    : v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            return f;
        }
    }
}
