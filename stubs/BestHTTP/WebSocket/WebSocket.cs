// Stands in for BestHTTP.WebSocket.WebSocket (working replacement of the BestHTTP WebSocket client, written
// from its callers): a small RFC 6455 client over System.Net.Sockets.TcpClient (SslStream for wss://).
// Handshake, text/binary frames (fragmented too), ping/pong and close; its events run on the engine's
// main thread like HTTPRequest callbacks. InternalRequest carries ConnectTimeout and, when the server
// refuses the upgrade, the HTTP response it gave.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BestHTTP.Cookies;
using BestHTTP.WebSocket.Frames;

namespace BestHTTP.WebSocket
{
    public sealed class WebSocket
    {
        const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        readonly object writeLock = new object();
        readonly Random random = new Random();
        TcpClient client;
        Stream stream;
        volatile bool open;
        volatile bool closing;
        bool closedRaised;

        public WebSocket(Uri uri)
        {
            Uri = uri;
            InternalRequest = new HTTPRequest(uri, HTTPMethods.Get);
        }

        public Uri Uri { get; private set; }
        public HTTPRequest InternalRequest { get; private set; }
        public bool IsOpen { get { return open; } }

        public OnWebSocketOpenDelegate OnOpen;
        public OnWebSocketMessageDelegate OnMessage;
        public OnWebSocketErrorDelegate OnError;
        public OnWebSocketErrorDescriptionDelegate OnErrorDesc;
        public OnWebSocketClosedDelegate OnClosed;

        public void Open()
        {
            if (open || client != null)
                return;
            closing = false;
            closedRaised = false;
            HTTPManager.EnsureDispatcher();
            InternalRequest.State = HTTPRequestStates.Processing;
            var thread = new Thread(Run) { IsBackground = true, Name = "WebSocket " + Uri.Host };
            thread.Start();
        }

        public void Send(string message)
        {
            if (!open)
                return;
            WriteFrame(WebSocketFrameTypes.Text, Encoding.UTF8.GetBytes(message ?? ""));
        }

        public void Send(byte[] data)
        {
            if (!open)
                return;
            WriteFrame(WebSocketFrameTypes.Binary, data ?? new byte[0]);
        }

        public void Close()
        {
            Close(1000, "Bye!");
        }

        public void Close(ushort code, string message)
        {
            if (!open || closing)
                return;
            closing = true;
            byte[] reason = Encoding.UTF8.GetBytes(message ?? "");
            var payload = new byte[2 + reason.Length];
            payload[0] = (byte)(code >> 8);
            payload[1] = (byte)code;
            Array.Copy(reason, 0, payload, 2, reason.Length);
            try
            {
                WriteFrame(WebSocketFrameTypes.ConnectionClose, payload);
            }
            catch (Exception)
            {
                Shutdown();
                RaiseClosed(code, message);
            }
        }

        void Run()
        {
            try
            {
                Connect();
                Handshake();
            }
            catch (Exception e)
            {
                Shutdown();
                InternalRequest.Exception = e;
                InternalRequest.State = e is TimeoutException ? HTTPRequestStates.ConnectionTimedOut : HTTPRequestStates.Error;
                RaiseError(e);
                return;
            }

            open = true;
            InternalRequest.State = HTTPRequestStates.Processing;
            HTTPManager.Enqueue(() => { var h = OnOpen; if (h != null) h(this); });

            ushort closeCode = 1006;
            string closeReason = "Connection lost";
            try
            {
                var message = new MemoryStream();
                WebSocketFrameTypes messageType = WebSocketFrameTypes.Text;
                while (true)
                {
                    bool fin;
                    WebSocketFrameTypes type;
                    byte[] payload = ReadFrame(out fin, out type);
                    if (type == WebSocketFrameTypes.Ping)
                    {
                        WriteFrame(WebSocketFrameTypes.Pong, payload);
                        continue;
                    }
                    if (type == WebSocketFrameTypes.Pong)
                        continue;
                    if (type == WebSocketFrameTypes.ConnectionClose)
                    {
                        closeCode = payload.Length >= 2 ? (ushort)((payload[0] << 8) | payload[1]) : (ushort)1005;
                        closeReason = payload.Length > 2 ? Encoding.UTF8.GetString(payload, 2, payload.Length - 2) : "";
                        if (!closing)
                        {
                            closing = true;
                            try { WriteFrame(WebSocketFrameTypes.ConnectionClose, payload); }
                            catch (Exception) { }
                        }
                        break;
                    }
                    if (type != WebSocketFrameTypes.Continuation)
                    {
                        messageType = type;
                        message.SetLength(0);
                    }
                    message.Write(payload, 0, payload.Length);
                    // A finished binary message is collected like a text one but reaches no
                    // callback in this stub, since it has no OnBinary event; BestHTTP's WebSocket
                    // hands such messages to OnBinary.
                    if (fin && messageType == WebSocketFrameTypes.Text)
                    {
                        byte[] bytes = message.ToArray();
                        string text = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                        HTTPManager.Enqueue(() => { var h = OnMessage; if (h != null) h(this, text); });
                    }
                }
            }
            catch (Exception e)
            {
                if (!closing)
                {
                    Shutdown();
                    RaiseError(e);
                    return;
                }
            }
            Shutdown();
            InternalRequest.State = HTTPRequestStates.Finished;
            RaiseClosed(closeCode, closeReason);
        }

        void Connect()
        {
            bool secure = Uri.Scheme == "wss" || Uri.Scheme == "https";
            int port = Uri.Port > 0 ? Uri.Port : (secure ? 443 : 80);
            client = new TcpClient();
            IAsyncResult pending = client.BeginConnect(Uri.Host, port, null, null);
            TimeSpan timeout = InternalRequest.ConnectTimeout;
            if (timeout > TimeSpan.Zero && !pending.AsyncWaitHandle.WaitOne(timeout))
                throw new TimeoutException("Connection timed out: " + Uri);
            client.EndConnect(pending);
            Stream s = client.GetStream();
            if (secure)
            {
                var ssl = new SslStream(s, false);
                ssl.AuthenticateAsClient(Uri.Host);
                s = ssl;
            }
            stream = s;
        }

        void Handshake()
        {
            var keyBytes = new byte[16];
            lock (random)
                random.NextBytes(keyBytes);
            string key = Convert.ToBase64String(keyBytes);
            var request = new StringBuilder();
            request.Append("GET ").Append(Uri.PathAndQuery).Append(" HTTP/1.1\r\n");
            request.Append("Host: ").Append(Uri.IsDefaultPort ? Uri.Host : Uri.Host + ":" + Uri.Port).Append("\r\n");
            request.Append("Upgrade: websocket\r\nConnection: Upgrade\r\n");
            request.Append("Sec-WebSocket-Key: ").Append(key).Append("\r\n");
            request.Append("Sec-WebSocket-Version: 13\r\n");
            var cookieUri = new UriBuilder(Uri) { Scheme = Uri.Scheme == "wss" ? "https" : "http" }.Uri;
            var cookies = CookieJar.Get(cookieUri);
            if (cookies.Count > 0)
            {
                var parts = new List<string>();
                foreach (var c in cookies)
                    parts.Add(c.ToString());
                request.Append("Cookie: ").Append(string.Join("; ", parts.ToArray())).Append("\r\n");
            }
            request.Append("\r\n");
            byte[] bytes = Encoding.ASCII.GetBytes(request.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();

            string statusLine = ReadLine();
            var headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            string line;
            while ((line = ReadLine()).Length > 0)
            {
                int colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;
                string name = line.Substring(0, colon).Trim();
                List<string> values;
                if (!headers.TryGetValue(name, out values))
                    headers[name] = values = new List<string>();
                values.Add(line.Substring(colon + 1).Trim());
            }
            string[] status = statusLine.Split(new[] { ' ' }, 3);
            int code;
            if (status.Length < 2 || !int.TryParse(status[1], out code))
                throw new IOException("Bad handshake answer: " + statusLine);
            InternalRequest.Response = new HTTPResponse(InternalRequest, code, status.Length > 2 ? status[2] : "", null, headers, null, null);
            if (code != 101)
                throw new IOException("WebSocket upgrade refused: " + statusLine);
            string expected;
            using (var sha = SHA1.Create())
                expected = Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(key + AcceptGuid)));
            if (InternalRequest.Response.GetFirstHeaderValue("Sec-WebSocket-Accept") != expected)
                throw new IOException("WebSocket upgrade answer has a wrong Sec-WebSocket-Accept");
        }

        string ReadLine()
        {
            var sb = new StringBuilder();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new EndOfStreamException();
                if (b == '\n')
                    break;
                if (b != '\r')
                    sb.Append((char)b);
            }
            return sb.ToString();
        }

        byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        byte[] ReadFrame(out bool fin, out WebSocketFrameTypes type)
        {
            byte[] head = ReadExactly(2);
            fin = (head[0] & 0x80) != 0;
            type = (WebSocketFrameTypes)(head[0] & 0x0F);
            bool masked = (head[1] & 0x80) != 0;
            long length = head[1] & 0x7F;
            if (length == 126)
            {
                byte[] ext = ReadExactly(2);
                length = (ext[0] << 8) | ext[1];
            }
            else if (length == 127)
            {
                byte[] ext = ReadExactly(8);
                length = 0;
                for (int i = 0; i < 8; i++)
                    length = (length << 8) | ext[i];
            }
            if (length > int.MaxValue)
                throw new IOException("WebSocket frame too long");
            byte[] mask = masked ? ReadExactly(4) : null;
            byte[] payload = ReadExactly((int)length);
            if (mask != null)
                for (int i = 0; i < payload.Length; i++)
                    payload[i] ^= mask[i % 4];
            return payload;
        }

        void WriteFrame(WebSocketFrameTypes type, byte[] payload)
        {
            var frame = new MemoryStream();
            frame.WriteByte((byte)(0x80 | (byte)type));
            if (payload.Length < 126)
                frame.WriteByte((byte)(0x80 | payload.Length));
            else if (payload.Length <= 0xFFFF)
            {
                frame.WriteByte(0x80 | 126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                frame.WriteByte(0x80 | 127);
                long len = payload.Length;
                for (int i = 7; i >= 0; i--)
                    frame.WriteByte((byte)(len >> (8 * i)));
            }
            var mask = new byte[4];
            lock (random)
                random.NextBytes(mask);
            frame.Write(mask, 0, 4);
            for (int i = 0; i < payload.Length; i++)
                frame.WriteByte((byte)(payload[i] ^ mask[i % 4]));
            byte[] bytes = frame.ToArray();
            lock (writeLock)
            {
                var s = stream;
                if (s == null)
                    throw new IOException("WebSocket is not connected");
                s.Write(bytes, 0, bytes.Length);
                s.Flush();
            }
        }

        void Shutdown()
        {
            open = false;
            lock (writeLock)
            {
                try { if (stream != null) stream.Close(); }
                catch (Exception) { }
                try { if (client != null) client.Close(); }
                catch (Exception) { }
                stream = null;
                client = null;
            }
        }

        void RaiseError(Exception e)
        {
            HTTPManager.Enqueue(() =>
            {
                var h = OnError;
                if (h != null)
                    h(this, e);
                var d = OnErrorDesc;
                if (d != null)
                    d(this, e.Message);
            });
        }

        void RaiseClosed(ushort code, string reason)
        {
            HTTPManager.Enqueue(() =>
            {
                if (closedRaised)
                    return;
                closedRaised = true;
                var h = OnClosed;
                if (h != null)
                    h(this, code, reason);
            });
        }
    }
}
