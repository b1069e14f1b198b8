// The HTTP side of the game's server stand-in: an HttpListener on a loopback address, the route
// table, the signed-in user of each request (a Basic e-mail/password pair, a Bearer token or the
// session cookie) and the JSON replies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    /// <summary>
    /// Serves the game's HTTP API on an address of this machine: a background thread accepts each
    /// connection and hands it to the thread pool, where Dispatch splits the path into unescaped
    /// segments, keeps routes with as many segments and equal fixed parts, and picks the one with
    /// the request's method and most fixed parts (404 or 405 otherwise). Sign-in and the handler
    /// then run under a lock on the store, so no two handlers touch it at once. Basic credentials
    /// open a new session; a Bearer token or the session cookie reuses one. BadRequest becomes 400,
    /// any other exception 500.
    /// </summary>
    public sealed class Server : IDisposable
    {
        public const string SessionCookie = "session";

        readonly Store store;
        readonly HttpListener listener = new HttpListener();
        readonly List<Route> routes = new List<Route>();
        readonly Action<string> log;
        Thread thread;

        public Server(Store store, string address, Action<string> log = null)
        {
            if (!IsOnThisMachine(address))
                throw new ArgumentException("The server's address must be on this machine: " + address);
            this.store = store;
            this.log = log ?? (_ => { });
            Address = address.TrimEnd('/');
            listener.Prefixes.Add(Address + "/");
            Routes.Register(this);
        }

        public string Address { get; private set; }
        public Store Store { get { return store; } }

        /// <summary>A line in the server's log.</summary>
        public void Log(string line)
        {
            log(line);
        }

        /// <summary>True for a loopback address or an address of one of this machine's interfaces.</summary>
        public static bool IsOnThisMachine(string address)
        {
            Uri uri;
            if (!Uri.TryCreate(address, UriKind.Absolute, out uri) || uri.Scheme != "http")
                return false;
            if (uri.IsLoopback)
                return true;
            IPAddress ip;
            if (!IPAddress.TryParse(uri.Host, out ip))
                return false;
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Any(a => a.Address.Equals(ip));
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Listen) { IsBackground = true, Name = "GameServer" };
            thread.Start();
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }

        /// <summary>Adds a route; "{name}" segments match any one segment and are handed on by name.</summary>
        public void On(string method, string pattern, Func<Request, Reply> handler, bool signedIn = true)
        {
            routes.Add(new Route(method, pattern, handler, signedIn));
        }

        void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            Reply reply;
            string path = context.Request.Url.AbsolutePath;
            try
            {
                reply = Dispatch(context.Request);
            }
            catch (BadRequest e)
            {
                reply = Reply.Error(400, e.Message);
            }
            catch (Exception e)
            {
                log("GameServer: " + context.Request.HttpMethod + " " + path + " failed: " + e);
                reply = Reply.Error(500, e.Message);
            }
            log("GameServer: " + context.Request.HttpMethod + " " + path + " -> " + reply.Status);
            try
            {
                var response = context.Response;
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                foreach (var cookie in reply.Cookies)
                    response.AppendHeader("Set-Cookie", cookie);
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception) { }
        }

        Reply Dispatch(HttpListenerRequest http)
        {
            string[] segments = http.Url.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries)
                .Select(Uri.UnescapeDataString).ToArray();
            var pathMatches = routes.Select(r => new { Route = r, Values = r.Match(segments) }).Where(m => m.Values != null).ToList();
            if (pathMatches.Count == 0)
                return Reply.Error(404, "No such route");
            // The route with the most fixed segments wins ("/profile/stats" before "/profile/{id}").
            var match = pathMatches.Where(m => m.Route.Method == http.HttpMethod).OrderByDescending(m => m.Route.Literals).FirstOrDefault();
            if (match == null)
                return Reply.Error(405, "Method not allowed");

            var request = new Request(http, match.Values, ReadBody(http));
            lock (store)
            {
                request.User = Authenticate(http, request);
                if (request.BasicFailed != 0)
                    return Reply.Error(request.BasicFailed, request.BasicFailed == 404 ? "No account with this e-mail or username" : "Wrong password");
                if (match.Route.SignedIn && request.User == null)
                    return Reply.Error(401, "Not signed in");
                return match.Route.Handler(request);
            }
        }

        static byte[] ReadBody(HttpListenerRequest http)
        {
            if (!http.HasEntityBody)
                return new byte[0];
            using (var ms = new MemoryStream())
            {
                http.InputStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Basic credentials (e-mail or username and password) sign in and are checked; otherwise a
        /// Bearer token or the session cookie names the user.
        /// </summary>
        User Authenticate(HttpListenerRequest http, Request request)
        {
            string authorization = http.Headers["Authorization"];
            if (authorization != null && authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string pair;
                try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim())); }
                catch (FormatException) { throw new BadRequest("Malformed credentials"); }
                int colon = pair.IndexOf(':');
                string name = colon < 0 ? pair : pair.Substring(0, colon);
                string password = colon < 0 ? string.Empty : pair.Substring(colon + 1);
                User user = store.FindByEmailOrUsername(name);
                if (user == null || user.Dummy)
                {
                    request.BasicFailed = 404;
                    return null;
                }
                if (!user.CheckPassword(password))
                {
                    request.BasicFailed = 401;
                    return null;
                }
                request.Token = store.NewSession(user);
                return user;
            }
            string token = null;
            if (authorization != null && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                token = authorization.Substring(7).Trim();
            else if (http.Cookies[SessionCookie] != null)
                token = http.Cookies[SessionCookie].Value;
            User signedIn = token == null ? null : store.UserForToken(token);
            if (signedIn != null)
                request.Token = token;
            return signedIn;
        }

        sealed class Route
        {
            readonly string[] parts;

            public Route(string method, string pattern, Func<Request, Reply> handler, bool signedIn)
            {
                Method = method;
                Handler = handler;
                SignedIn = signedIn;
                parts = pattern.Split('/', StringSplitOptions.RemoveEmptyEntries);
                Literals = parts.Count(p => !p.StartsWith("{"));
            }

            public string Method { get; private set; }
            public Func<Request, Reply> Handler { get; private set; }
            public bool SignedIn { get; private set; }
            public int Literals { get; private set; }

            public Dictionary<string, string> Match(string[] segments)
            {
                if (segments.Length != parts.Length)
                    return null;
                var values = new Dictionary<string, string>();
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i].StartsWith("{"))
                        values[parts[i].Trim('{', '}')] = segments[i];
                    else if (!string.Equals(parts[i], segments[i], StringComparison.Ordinal))
                        return null;
                }
                return values;
            }
        }
    }

    /// <summary>A request the client sent is malformed (answered 400 with the message).</summary>
    public sealed class BadRequest : Exception
    {
        public BadRequest(string message) : base(message) { }
    }

    /// <summary>
    /// One request: its route values, its query, its JSON body (or multipart form) and the signed-in
    /// user. A value is looked up in the body, then in the query, as the client sends GET values in
    /// the query and the others in the body.
    /// </summary>
    public sealed class Request
    {
        readonly Dictionary<string, string> route;
        readonly Dictionary<string, string> query = new Dictionary<string, string>(StringComparer.Ordinal);

        public Request(HttpListenerRequest http, Dictionary<string, string> route, byte[] body)
        {
            this.route = route;
            Method = http.HttpMethod;
            BaseAddress = http.Url.GetLeftPart(UriPartial.Authority);
            string q = http.Url.Query.TrimStart('?');
            foreach (string pair in q.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = Uri.UnescapeDataString((eq < 0 ? pair : pair.Substring(0, eq)).Replace('+', ' '));
                query[key] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            Files = new Dictionary<string, byte[]>();
            string contentType = http.ContentType ?? string.Empty;
            if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                Multipart.Read(body, contentType, Files);
            else if (body.Length > 0)
            {
                try { Body = JsonNode.Parse(body) as JsonObject; }
                catch (JsonException) { throw new BadRequest("The body is not JSON"); }
            }
            Body = Body ?? new JsonObject();
        }

        public string Method { get; private set; }
        /// <summary>The scheme, host and port the client called (audio and file links point back here).</summary>
        public string BaseAddress { get; private set; }
        public JsonObject Body { get; private set; }
        public Dictionary<string, byte[]> Files { get; private set; }
        public User User { get; set; }
        /// <summary>The session token of the signed-in user (a new one when Basic credentials signed in).</summary>
        public string Token { get; set; }
        /// <summary>The status a failed Basic sign-in answers (404 unknown account, 401 wrong password), else 0.</summary>
        public int BasicFailed { get; set; }

        public string this[string routeValue] { get { return route[routeValue]; } }

        public JsonNode Value(string name)
        {
            JsonNode node;
            if (Body.TryGetPropertyValue(name, out node) && node != null)
                return node;
            string text;
            return query.TryGetValue(name, out text) ? JsonValue.Create(text) : null;
        }

        public bool Has(string name)
        {
            return Value(name) != null;
        }

        public string Str(string name, string fallback = null)
        {
            JsonNode node = Value(name);
            if (node == null) return fallback;
            if (node is JsonValue v && v.TryGetValue(out string s)) return s;
            return node.ToJsonString();
        }

        public int Int(string name, int fallback = 0)
        {
            JsonNode node = Value(name);
            if (node == null) return fallback;
            if (node is JsonValue v)
            {
                if (v.TryGetValue(out int i)) return i;
                if (v.TryGetValue(out double d)) return (int)d;
                if (v.TryGetValue(out string s) && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)) return (int)d;
            }
            throw new BadRequest("'" + name + "' is not a number");
        }

        public double Double(string name, double fallback = 0)
        {
            JsonNode node = Value(name);
            if (node == null) return fallback;
            if (node is JsonValue v)
            {
                if (v.TryGetValue(out double d)) return d;
                if (v.TryGetValue(out string s) && double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d)) return d;
            }
            throw new BadRequest("'" + name + "' is not a number");
        }

        public bool Bool(string name, bool fallback = false)
        {
            JsonNode node = Value(name);
            if (node == null) return fallback;
            if (node is JsonValue v)
            {
                if (v.TryGetValue(out bool b)) return b;
                if (v.TryGetValue(out int i)) return i != 0;
                if (v.TryGetValue(out double d)) return d != 0;
                if (v.TryGetValue(out string s)) return s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
            }
            throw new BadRequest("'" + name + "' is not a boolean");
        }

        /// <summary>A list of texts sent as a JSON array.</summary>
        public List<string> Strings(string name)
        {
            var array = Value(name) as JsonArray;
            if (array == null) return null;
            return array.Where(n => n != null).Select(n => n is JsonValue v && v.TryGetValue(out string s) ? s : n.ToJsonString()).ToList();
        }

        public string Required(string name)
        {
            string value = Str(name);
            if (string.IsNullOrEmpty(value))
                throw new BadRequest("'" + name + "' is missing");
            return value;
        }
    }

    /// <summary>A reply: status, body and the cookies it sets.</summary>
    public sealed class Reply
    {
        public int Status { get; private set; }
        public byte[] Body { get; private set; }
        public string ContentType { get; private set; }
        public List<string> Cookies { get; private set; }

        Reply(int status, byte[] body, string contentType)
        {
            Status = status;
            Body = body;
            ContentType = contentType;
            Cookies = new List<string>();
        }

        public static Reply Json(JsonNode node, int status = 200)
        {
            return new Reply(status, Encoding.UTF8.GetBytes(node == null ? "null" : node.ToJsonString()), "application/json; charset=utf-8");
        }

        /// <summary>An empty success (the client reads only the status).</summary>
        public static Reply Ok()
        {
            return Json(new JsonObject { ["ok"] = true });
        }

        /// <summary>An error: the client shows "message" (ApiResponse reads an error body's Message).</summary>
        public static Reply Error(int status, string message, JsonObject extra = null)
        {
            var body = extra ?? new JsonObject();
            body["message"] = message;
            return Json(body, status);
        }

        public static Reply Bytes(byte[] data, string contentType)
        {
            return new Reply(200, data, contentType);
        }

        public Reply WithSession(string token)
        {
            // Kept 30 days, so the client finds it at its next start and signs in again with it.
            Cookies.Add(Server.SessionCookie + "=" + token + "; Path=/; Expires=" + DateTime.UtcNow.AddDays(30).ToString("R") + "; HttpOnly");
            return this;
        }
    }

    /// <summary>Reads the file parts of a multipart/form-data body (the profile picture upload).</summary>
    static class Multipart
    {
        public static void Read(byte[] body, string contentType, Dictionary<string, byte[]> files)
        {
            int at = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (at < 0) throw new BadRequest("Multipart body without boundary");
            byte[] boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(at + 9).Trim('"', ' '));
            int start = IndexOf(body, boundary, 0);
            while (start >= 0)
            {
                int headStart = start + boundary.Length + 2;
                int headEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headStart);
                int next = IndexOf(body, boundary, headStart);
                if (headEnd < 0 || next < 0) break;
                string head = Encoding.UTF8.GetString(body, headStart, headEnd - headStart);
                int dataStart = headEnd + 4;
                int dataEnd = next - 2;
                int nameAt = head.IndexOf("name=\"", StringComparison.Ordinal);
                if (nameAt >= 0 && dataEnd >= dataStart)
                {
                    string name = head.Substring(nameAt + 6, head.IndexOf('"', nameAt + 6) - nameAt - 6);
                    files[name] = body.Skip(dataStart).Take(dataEnd - dataStart).ToArray();
                }
                start = next;
            }
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
