// A plain stand-in for the networked microphone, used for tests and tries on this machine.
// Written from the program's callers and DEVICE.md: a minimal HTTP/1.1 server (keep-alive,
// Content-Length or chunked bodies) for /cgi/inquiry, /cgi/command and /cgi/upload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Norvilia.DeviceStub
{
    public sealed partial class Device
    {
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private TcpListener _listener;

        /// <summary>True while the device answers HTTP and discovery (false while it reboots or updates).</summary>
        public bool IsAnswering { get { lock (_clients) return _listener != null; } }

        internal bool StartListening()
        {
            try
            {
                var l = new TcpListener(IPAddress.Parse(Ip), _host.Options.HttpPort);
                l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                l.Start();
                lock (_clients)
                {
                    if (_host.Token.IsCancellationRequested) { l.Stop(); return false; }
                    _listener = l;
                }
                _ = AcceptLoop(l);
                _host.Log($"{Mac} HTTP on {Ip}:{_host.Options.HttpPort}");
                return true;
            }
            catch (Exception e)
            {
                _host.Log($"{Mac} cannot listen on {Ip}: {e.Message}");
                return false;
            }
        }

        /// <summary>Closes the listener and every open connection, so callers see refused connections.</summary>
        internal void StopListening()
        {
            TcpListener l;
            TcpClient[] open;
            lock (_clients) { l = _listener; _listener = null; open = _clients.ToArray(); _clients.Clear(); }
            l?.Stop();
            foreach (var c in open) c.Dispose();
        }

        private async Task AcceptLoop(TcpListener l)
        {
            while (true)
            {
                TcpClient c;
                try { c = await l.AcceptTcpClientAsync(); } catch { return; }
                lock (_clients)
                {
                    if (_listener != l) { c.Dispose(); return; }
                    _clients.Add(c);
                }
                _ = Serve(c);
            }
        }

        private async Task Serve(TcpClient c)
        {
            try
            {
                var reader = new RequestReader(c.GetStream());
                for (Request req; (req = await reader.Read()) != null;)
                {
                    int status = Handle(req, out string json, out Action after);
                    bool close = req.WantsClose || after != null;
                    await Write(c.GetStream(), status, json, close);
                    after?.Invoke();
                    if (close) break;
                }
            }
            catch (Exception) { }
            finally
            {
                lock (_clients) _clients.Remove(c);
                c.Dispose();
            }
        }

        private int Handle(Request req, out string json, out Action after)
        {
            json = null;
            after = null;
            string[] p = req.Path.Split('?')[0].Trim('/').Split('/');
            if (p.Length != 3 || p[0] != "cgi" || (p[1] != "inquiry" && p[1] != "command" && p[1] != "upload")) return 404;
            string name = Uri.UnescapeDataString(p[2]);
            if (req.Method != (p[1] == "inquiry" ? "GET" : "POST")) return 405;
            if (p[1] == "inquiry")
            {
                var values = Inquire(name);
                json = values == null ? null : JsonSerializer.Serialize(values);
                return values == null ? 404 : 200;
            }
            if (!Authorized(req)) return 401;
            if (p[1] == "command")
            {
                string value = Encoding.UTF8.GetString(req.Body);
                int status = Command(name, value, out after);
                _host.Log($"{Mac} {name}={value} -> {status}");
                return status;
            }
            if (name != "versionup") return 404;
            if (!TryFilePart(req, out string fileName, out byte[] content)) return 400;
            Store(fileName, content);
            _host.Log($"{Mac} upload {fileName} ({content.Length} bytes)");
            return 200;
        }

        private bool Authorized(Request req)
        {
            if (!req.Headers.TryGetValue("Authorization", out string h) || !h.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(h.Substring(6).Trim())) == User + ":" + Password; }
            catch (FormatException) { return false; }
        }

        private static async Task Write(Stream s, int status, string json, bool close)
        {
            string reason = status switch { 200 => "OK", 400 => "Bad Request", 401 => "Unauthorized", 404 => "Not Found", _ => "Method Not Allowed" };
            byte[] body = Encoding.UTF8.GetBytes(json ?? reason);
            string head = $"HTTP/1.1 {status} {reason}\r\n" + (status == 401 ? "WWW-Authenticate: Basic realm=\"device\"\r\n" : "")
                + $"Content-Type: {(json != null ? "application/json" : "text/plain")}; charset=utf-8\r\n"
                + $"Content-Length: {body.Length}\r\nConnection: {(close ? "close" : "keep-alive")}\r\n\r\n";
            await s.WriteAsync(Encoding.ASCII.GetBytes(head));
            await s.WriteAsync(body);
        }

        /// <summary>Finds the multipart/form-data part named "file": its file name and bytes.</summary>
        private static bool TryFilePart(Request req, out string fileName, out byte[] content)
        {
            fileName = null;
            content = null;
            req.Headers.TryGetValue("Content-Type", out string type);
            var m = Regex.Match(type ?? "", @"^multipart/form-data;.*boundary=(?:""([^""]+)""|([^;\s]+))", RegexOptions.IgnoreCase);
            if (!m.Success) return false;
            string boundary = "--" + (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
            byte[] body = req.Body;
            for (int pos = IndexOf(body, boundary, 0), end; pos >= 0; pos = end + 2)
            {
                int start = pos + boundary.Length, headEnd = IndexOf(body, "\r\n\r\n", start);
                end = headEnd < 0 ? -1 : IndexOf(body, "\r\n" + boundary, headEnd + 4);
                if (end < 0) return false;
                string headers = Encoding.UTF8.GetString(body, start, headEnd - start);
                if (Param(headers, "name") != "file") continue;
                string star = Param(headers, @"filename\*");
                fileName = star != null ? Uri.UnescapeDataString(Regex.Replace(star, "^.*?''", "")) : Param(headers, "filename");
                fileName = Path.GetFileName(fileName ?? "");
                content = body.AsSpan(headEnd + 4, end - headEnd - 4).ToArray();
                return true;
            }
            return false;
        }

        private static string Param(string headers, string key)
        {
            var m = Regex.Match(headers, @"[;:]\s*" + key + @"=(?:""([^""]*)""|([^;\r\n]*))", RegexOptions.IgnoreCase);
            return !m.Success ? null : m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value.Trim();
        }

        private static int IndexOf(byte[] data, string text, int from)
        {
            int i = data.AsSpan(from).IndexOf(Encoding.ASCII.GetBytes(text));
            return i < 0 ? -1 : i + from;
        }

        private sealed class Request
        {
            public string Method, Path;
            public bool WantsClose;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public byte[] Body = Array.Empty<byte>();
        }

        /// <summary>Reads HTTP/1.1 requests one after another from a connection.</summary>
        private sealed class RequestReader
        {
            private readonly Stream _s;
            private readonly byte[] _buf = new byte[16384];
            private int _pos, _len;

            public RequestReader(Stream s) { _s = s; }

            /// <summary>The next request, or null when the peer closed the connection.</summary>
            public async Task<Request> Read()
            {
                string line;
                do { if ((line = await ReadLine()) == null) return null; } while (line.Length == 0);
                string[] first = line.Split(' ');
                if (first.Length < 3) throw new InvalidDataException("bad request line");
                var req = new Request { Method = first[0], Path = first[1] };
                while (!string.IsNullOrEmpty(line = await ReadLine()))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0) req.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                string Header(string name) => req.Headers.TryGetValue(name, out string v) ? v.ToLowerInvariant() : "";
                req.WantsClose = Header("Connection").Contains("close") || (first[2] == "HTTP/1.0" && !Header("Connection").Contains("keep-alive"));
                if (Header("Transfer-Encoding").Contains("chunked"))
                {
                    var body = new MemoryStream();
                    for (int n; (n = Convert.ToInt32((await ReadLine() ?? "0").Split(';')[0].Trim(), 16)) > 0; await ReadLine())
                        body.Write(await ReadExact(n));
                    while (!string.IsNullOrEmpty(await ReadLine())) { }
                    req.Body = body.ToArray();
                }
                else if (Header("Content-Length") != "") req.Body = await ReadExact(int.Parse(Header("Content-Length")));
                return req;
            }

            private async Task<bool> Fill()
            {
                _pos = 0;
                _len = await _s.ReadAsync(_buf, 0, _buf.Length);
                return _len > 0;
            }

            private async Task<string> ReadLine()
            {
                var bytes = new List<byte>();
                while (true)
                {
                    if (_pos >= _len && !await Fill()) return bytes.Count == 0 ? null : throw new EndOfStreamException();
                    byte b = _buf[_pos++];
                    if (b == '\n') return Encoding.ASCII.GetString(bytes.ToArray()).TrimEnd('\r');
                    if (bytes.Count > 65536) throw new InvalidDataException("line too long");
                    bytes.Add(b);
                }
            }

            private async Task<byte[]> ReadExact(int n)
            {
                var data = new byte[n];
                for (int off = 0, k; off < n; off += k, _pos += k)
                {
                    if (_pos >= _len && !await Fill()) throw new EndOfStreamException();
                    k = Math.Min(n - off, _len - _pos);
                    Buffer.BlockCopy(_buf, _pos, data, off, k);
                }
                return data;
            }
        }
    }
}
