/*
 * Runs the game's HTTP request classes against an HttpListener server inside the test process on a
 * free loopback port. The constructor starts that server, points the API address generator at its
 * "/api" root and adds a "client" parameter to API requests; each test then installs a Handler
 * that decides the replies. Replies come back through UniRx observables whose callbacks only fire
 * while the engine loop is stepped, so Await and the polling loops step frames until an answer or
 * a 10 second limit. The server records each request it receives, and the tests assert on both the
 * typed replies and those records.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Privaren.Networking;
using UniRx;
using UnityEngine;
using Xunit;

// The HTTP jobs against a server of the test's own on 127.0.0.1; the API address is a setting.
[Collection("Engine")]
public class NetworkingTests : IDisposable
{
    /// <summary>
    /// A fresh server per test instance; xunit builds a new instance of the class for each test.
    /// </summary>
    readonly LocalServer server;

    public NetworkingTests()
    {
        EngineLoop.Reset();
        server = new LocalServer();
        // API requests resolve against this root, which is why the echoed paths start with "/api".
        YSAPISettings.ApiAdressGenerator = () => server.BaseUrl + "/api";
        // This pair is appended to the API requests' query strings, hence the trailing
        // "client=tests" in the expected queries and URLs.
        YSAPIRequest.ExtraParameters = () => new[] { new KeyValuePair<string, object>("client", "tests") };
    }

    public void Dispose()
    {
        server.Dispose();
        EngineLoop.Reset();
    }

    /// <summary>
    /// Field names match the keys the Echo handler writes; year is never echoed, so it keeps its
    /// default of 0.
    /// </summary>
    public class SongReply
    {
        public string method;
        public string path;
        public string query;
        public string title;
        public int year;
    }

    // Answers with what it received: method, path, query and the JSON body's title.
    static LocalServer.Reply Echo(LocalServer.Received r)
    {
        // A GET arrives with an empty body, so title is null then; otherwise the body is parsed as
        // a JSON object.
        var title = r.Body.Length > 0 ? (string)JObject.Parse(r.Body)["title"] : null;
        return LocalServer.Json(200, JsonConvert.SerializeObject(new { method = r.Method, path = r.Path, query = r.Query, title }));
    }

    // An API request built with the parameter builder, its JSON answer read into a typed result.
    [Fact]
    public void ApiRequestsSendTheirParametersAndReadTypedJson()
    {
        server.Handler = Echo;

        var post = new APIParameterBuilder()
            .UsingMethod(HTTPMethod.Post)
            .WithUrlSegment("id", 7)
            .WithAPIParameter("title", "Blues in E")
            .ToRequest("/songs/{id}");
        var posted = Await(post.RequestJson<SongReply>());
        Assert.Equal(200, posted.Status);
        Assert.Equal("POST", posted.Data.method);
        // The "{id}" segment is replaced by 7 and the "/api" root comes before it.
        Assert.Equal("/api/songs/7", posted.Data.path);
        Assert.Equal("Blues in E", posted.Data.title);
        // The last recorded request is the POST, so its parameters went out as a JSON body.
        Assert.Equal("application/json", server.Requests.Last().ContentType);

        var get = new APIParameterBuilder().WithAPIParameter("q", "a b").ToRequest("/search");
        var got = Await(get.RequestJson<SongReply>());
        Assert.Equal("GET", got.Data.method);
        // The space is sent as %20, and the extra client parameter follows the request's own.
        Assert.Equal("?q=a%20b&client=tests", got.Data.query);
        var amp = new APIParameterBuilder().WithAPIParameter("q", "rock & roll").ToRequest("/search");
        // The ampersand is escaped to %26, so it stays inside the value instead of starting a new
        // parameter.
        Assert.Equal("?q=rock%20%26%20roll&client=tests", Await(amp.RequestJson<SongReply>()).Data.query);
    }

    [Fact]
    public void HttpErrorsSurfaceAsHttpExceptionsAndBadMembersAreSkipped()
    {
        server.Handler = r => r.Path.EndsWith("/missing")
            ? LocalServer.Json(404, "{}")
            : LocalServer.Json(200, "{\"year\": \"soon\", \"title\": \"kept\"}");

        // Await rethrows the error delivered by the observable, so the HTTPException reaches
        // Assert.Throws on the test thread.
        var missing = Assert.Throws<HTTPException>(() => Await(new YSAPIRequest("/missing").RequestJson<SongReply>()));
        Assert.Equal(404, missing.Status);
        Assert.Equal(server.BaseUrl + "/api/missing?client=tests", missing.Uri.AbsoluteUri);

        var partial = Await(new YSAPIRequest("/partial").RequestJson<SongReply>());
        // "soon" cannot be read as an int, so year stays 0 while title is still filled: a bad
        // member is skipped, not the whole object.
        Assert.Equal(0, partial.Data.year);
        Assert.Equal("kept", partial.Data.title);
    }

    [Fact]
    public void BytesFilesAndImagesAreDownloaded()
    {
        // A 3×2 PNG is served at "/image.png"; any other path echoes the method and body as raw
        // bytes.
        var png = new Texture2D(3, 2).EncodeToPNG();
        server.Handler = r => r.Path == "/image.png"
            ? new LocalServer.Reply(200, "image/png", png)
            : new LocalServer.Reply(200, "application/octet-stream", Encoding.UTF8.GetBytes(r.Method + " " + r.Body));

        var bytes = Await(new GenericParameterBuilder()
            .UsingMethod(HTTPMethod.Put)
            .WithJsonPayload(new { take = 2 })
            .ToRequest(server.BaseUrl + "/bytes")
            .RequestBytes());
        // The anonymous payload is serialized without whitespace.
        Assert.Equal("PUT {\"take\":2}", Encoding.UTF8.GetString(bytes.Data));

        var download = Await(new BasicRequest(server.BaseUrl + "/file").DownloadFile());
        var file = File.ReadAllBytes(download.Filename);
        // Only the last BodyLength bytes of the saved file are compared; a GET has no body, so the
        // echo is "GET ".
        Assert.Equal("GET ", Encoding.UTF8.GetString(file, file.Length - download.BodyLength, download.BodyLength));

        var image = Await(new BasicRequest(server.BaseUrl + "/image.png").DownloadImage());
        Assert.Equal(3, image.width);
        Assert.Equal(2, image.height);
    }

    // Finished requests to the game server are measured and posted in batches.
    [Fact]
    public void RequestLatenciesArePostedToTheServer()
    {
        server.Handler = r => r.Path == "/network_latency_info" ? LocalServer.Json(200, "{}") : Echo(r);
        // Saved here so the finally block can restore it for later tests.
        var frameTime = EngineLoop.FrameTime;
        EngineLoop.FrameTime = 60f; // a frame is a minute of game time: the five-minute batches come quickly
        try
        {
            // Given the bare server root, so the latency report goes to "/network_latency_info"
            // outside "/api".
            RequestStats.Initialize(server.BaseUrl);
            Await(new YSAPIRequest("/songs").RequestJson<SongReply>());

            var sw = Stopwatch.StartNew();
            // Frames must keep stepping for game time to pass and the batch to be sent.
            while (!server.Requests.Any(r => r.Path == "/network_latency_info") && sw.ElapsedMilliseconds < 10000)
            {
                EngineLoop.Step();
                Thread.Sleep(5);
            }
        }
        finally
        {
            EngineLoop.FrameTime = frameTime;
        }

        var post = server.Requests.First(r => r.Path == "/network_latency_info");
        Assert.Equal("POST", post.Method);
        // Single throws unless the batch holds exactly one entry, the one finished "/songs"
        // request.
        var entry = (JObject)JArray.Parse(post.Body).Single();
        Assert.Equal(server.BaseUrl + "/api/songs?client=tests", (string)entry["name"]);
        Assert.Equal(200, (int)entry["status"]);
        Assert.Equal("GET", (string)entry["service"]);
    }

    // A reachability check that has passed and is stopped starts again from its first address when run again.
    [Fact]
    public void AStoppedReachabilityCheckRunsAgainFromItsFirstAddress()
    {
        server.Handler = r => LocalServer.Json(200, "{}");
        int passed = 0;
        // The second callback counts passes; no other callback is given here.
        var check = new AddressReachabilityCheck(new[] { server.BaseUrl + "/health" }, () => passed++, null, null, useHTTPAuth: true);

        // Each round waits until the pass count reaches the round number, then stops the check
        // before the next Run.
        for (int round = 1; round <= 2; round++)
        {
            check.Run();
            var sw = Stopwatch.StartNew();
            while (passed < round && sw.ElapsedMilliseconds < 10000)
            {
                EngineLoop.Step();
                Thread.Sleep(1);
            }
            check.Stop();
        }
        Assert.Equal(2, passed);
        // Two requests in total means each run sent exactly one.
        Assert.Equal(2, server.Requests.Count);
    }

    // A reachability check stopped while its request is out, or while it waits to try again, stays stopped.
    [Fact]
    public void AStoppedReachabilityCheckStaysStopped()
    {
        new GameObject("runner").AddComponent<CoroutineRunner>();
        // Every reply is a 500, so the check fails and reports through its rerun callback.
        server.Handler = r => LocalServer.Json(500, "{}");
        int reruns = 0;
        var check = new AddressReachabilityCheck(new[] { server.BaseUrl + "/health" }, null, null, _ => reruns++, useHTTPAuth: true);
        // Roughly half a second of frames, long enough for a late reply or a retry to show up.
        Action frames = () => { for (int i = 0; i < 100; i++) { EngineLoop.Step(); Thread.Sleep(5); } };

        check.Run();
        // Stopped while its first request is still out; the reply that follows must not trigger a
        // rerun.
        check.Stop();
        frames();
        Assert.Equal(0, reruns);

        check.Run();
        var sw = Stopwatch.StartNew();
        while (reruns == 0 && sw.ElapsedMilliseconds < 10000)
        {
            EngineLoop.Step();
            Thread.Sleep(1);
        }
        // Stopped during the wait after the first failure; the later frames must not add a second
        // rerun.
        check.Stop();
        frames();
        Assert.Equal(1, reruns);
    }

    // Subscribes and runs frames (the HTTP callbacks come on the main thread) until the source ends.
    static T Await<T>(UniRx.IObservable<T> source)
    {
        T result = default(T);
        Exception error = null;
        var done = false;
        // Only the last value is kept; both an error and completion end the wait.
        using (source.Subscribe(x => result = x, e => { error = e; done = true; }, () => done = true))
        {
            var sw = Stopwatch.StartNew();
            while (!done && sw.ElapsedMilliseconds < 10000)
            {
                EngineLoop.Step();
                Thread.Sleep(1);
            }
        }
        // The subscription is already disposed here, so a late answer cannot change result.
        if (!done) throw new TimeoutException("no answer");
        if (error != null) throw error;
        return result;
    }

    /// <summary>
    /// Serves requests one at a time on a background thread, answering each with the current
    /// Handler.
    /// </summary>
    sealed class LocalServer : IDisposable
    {
        public sealed class Received
        {
            public string Method, Path, Query, Body, ContentType;
        }

        public sealed class Reply
        {
            public readonly int Status;
            public readonly string ContentType;
            public readonly byte[] Body;
            public Reply(int status, string contentType, byte[] body) { Status = status; ContentType = contentType; Body = body; }
        }

        public static Reply Json(int status, string json) { return new Reply(status, "application/json", Encoding.UTF8.GetBytes(json)); }

        readonly HttpListener listener = new HttpListener();
        readonly Thread thread;
        readonly List<Received> requests = new List<Received>();

        public readonly string BaseUrl;
        /// <summary>
        /// Volatile because the test thread sets it while the server thread reads it; unset, every
        /// path answers 404.
        /// </summary>
        public volatile Func<Received, Reply> Handler = r => Json(404, "{}");

        public LocalServer()
        {
            // Binding port 0 makes the system pick a free loopback port, which is read and
            // released for the HttpListener to take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Returns a copy taken under the lock, so the test can enumerate it while the server
        /// thread keeps adding.
        /// </summary>
        public List<Received> Requests { get { lock (requests) return requests.ToList(); } }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once the listener is closed, which ends this thread.
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                var received = new Received
                {
                    Method = context.Request.HttpMethod,
                    Path = context.Request.Url.AbsolutePath,
                    Query = context.Request.Url.Query,
                    ContentType = context.Request.ContentType,
                    Body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd(),
                };
                // Recorded before the handler runs, so the request is listed even if building the
                // reply throws.
                lock (requests) requests.Add(received);
                var reply = Handler(received);
                context.Response.StatusCode = reply.Status;
                context.Response.ContentType = reply.ContentType;
                context.Response.ContentLength64 = reply.Body.Length;
                context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Closing stops the listener and makes the pending GetContext throw, ending Serve.
            listener.Close();
        }
    }
}
