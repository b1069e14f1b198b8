using System;
using UnityEngine;

namespace Player
{
    // Plays the Unity player's part at launch: the build's first scene (MainMenu) with its contexts,
    // then a fixed number of frames of the engine stand-in's loop.
    //   dotnet run --project Player [-- frames [apiAddress]]
    // The API address (default http://127.0.0.1:8080, or PRIVAREN_API_ADDRESS) must be on this machine.
    public static class Program
    {
        const int DefaultFrames = 300;
        const string DefaultApiAddress = "http://127.0.0.1:8080";

        public static int Main(string[] args)
        {
            int frames = args.Length > 0 ? int.Parse(args[0]) : DefaultFrames;
            string apiAddress = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("PRIVAREN_API_ADDRESS");
            if (string.IsNullOrEmpty(apiAddress)) apiAddress = DefaultApiAddress;
            Uri uri = new Uri(apiAddress);
            if (!uri.IsLoopback)
            {
                Console.Error.WriteLine("Player: the API address must be on this machine (127.0.0.1), not " + apiAddress);
                return 2;
            }

            Console.WriteLine("Player: API address " + apiAddress);
            StartChain.SetApiAddress(apiAddress);
            Console.WriteLine("Player: starting the " + StartChain.SceneName + " scene");
            StartChain chain = StartChain.Start(line => Console.WriteLine("Player: " + line));
            Console.WriteLine("Player: running " + frames + " frames");
            EngineLoop.Run(frames);
            Console.WriteLine("Player: " + Time.frameCount + " frames run" + (chain.Missing.Count > 0 ? "; not in the build yet: " + string.Join(", ", chain.Missing.ToArray()) : ""));
            EngineLoop.Reset();
            return 0;
        }
    }
}
