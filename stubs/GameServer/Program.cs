// Stand-in for the game's server: a small HTTP server on this machine that answers the routes the
// game's client calls, computed from the request and an in-memory store seeded from data/.
//   dotnet run --project stubs/GameServer [-- address]
// The address is http://127.0.0.1:8080 (the Player's default), or PRIVAREN_API_ADDRESS, or the first
// argument; an address that is not on this machine is refused (exit 2). PRIVAREN_SERVER_FEATURES (a comma list)
// names the features toggled for each account (the seed's and the new ones) instead of the stored ones
// (data/settings.json "disabled_features").
// The accounts made for the run (data/users.json) are added at the start.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public const string DefaultAddress = "http://127.0.0.1:8080";

        public static int Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("PRIVAREN_API_ADDRESS");
            if (string.IsNullOrEmpty(address)) address = DefaultAddress;
            if (!Server.IsOnThisMachine(address))
            {
                Console.Error.WriteLine("GameServer: the address must be on this machine (127.0.0.1), not " + address);
                return 2;
            }

            var store = Store.Load(Path.Combine(AppContext.BaseDirectory, "data"));
            // The features toggled for every account, the seed's too (the stored "disabled_features"), or PRIVAREN_SERVER_FEATURES.
            string features = Environment.GetEnvironmentVariable("PRIVAREN_SERVER_FEATURES");
            if (features != null)
                store.Settings["disabled_features"] = new JsonArray(features.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(f => (JsonNode)f).ToArray());
            store.AddSeedAccounts(Path.Combine(AppContext.BaseDirectory, "data"));
            using (var server = new Server(store, address, Console.WriteLine))
            {
                server.Start();
                Console.WriteLine("GameServer: listening on " + server.Address + " (Ctrl+C stops it)");
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                stop.Wait();
            }
            return 0;
        }
    }
}
