using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Player
{
    // Plays the Unity player's part at launch: the build's first scene (MainMenu) with its contexts, then the
    // engine stand-in's frame loop: a fixed number of frames, or, when standard input is not a terminal, a user's
    // input read one command a line (InputCommands) until the last line or Application.Quit.
    //   dotnet run --project Player [-- [frames [apiAddress]] [--api URL] [--input-wav FILE] [--midi-input FILE]] [< steps.txt]
    // The API address (default http://127.0.0.1:8080, or PRIVAREN_API_ADDRESS) must be on this machine. The input
    // audio (16-bit PCM WAV) and MIDI files are handed to the native audio library as PRIVAREN_INPUT_WAV and
    // PRIVAREN_MIDI_INPUT, which may also be set in the environment.
    public static class Program
    {
        const int DefaultFrames = 300;
        const string DefaultApiAddress = "http://127.0.0.1:8080";

        public static int Main(string[] args)
        {
            var positional = new List<string>();
            string apiAddress = Environment.GetEnvironmentVariable("PRIVAREN_API_ADDRESS");
            string inputWav = Environment.GetEnvironmentVariable("PRIVAREN_INPUT_WAV");
            string midiInput = Environment.GetEnvironmentVariable("PRIVAREN_MIDI_INPUT");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--api" && i + 1 < args.Length) apiAddress = args[++i];
                else if (args[i] == "--input-wav" && i + 1 < args.Length) inputWav = args[++i];
                else if (args[i] == "--midi-input" && i + 1 < args.Length) midiInput = args[++i];
                else positional.Add(args[i]);
            }
            int frames = positional.Count > 0 ? int.Parse(positional[0]) : DefaultFrames;
            if (positional.Count > 1) apiAddress = positional[1];
            if (string.IsNullOrEmpty(apiAddress)) apiAddress = DefaultApiAddress;
            Uri uri = new Uri(apiAddress);
            if (!uri.IsLoopback)
            {
                Console.Error.WriteLine("Player: the API address must be on this machine (127.0.0.1), not " + apiAddress);
                return 2;
            }

            Console.WriteLine("Player: API address " + apiAddress);
            StartChain.SetApiAddress(apiAddress);
            PassOn("PRIVAREN_INPUT_WAV", "input audio", inputWav);
            PassOn("PRIVAREN_MIDI_INPUT", "MIDI input", midiInput);
            Console.WriteLine("Player: starting the " + StartChain.SceneName + " scene");
            StartChain chain = StartChain.Start(line => Console.WriteLine("Player: " + line));

            string first = Console.IsInputRedirected ? Console.In.ReadLine() : null;
            if (first == null)
            {
                Console.WriteLine("Player: running " + frames + " frames");
                EngineLoop.Run(frames);
            }
            else
            {
                Console.WriteLine("Player: reading the input, one command a line");
                var input = new InputCommands(line => Console.WriteLine("Player: " + line));
                for (string line = first; line != null && input.Do(line); line = Console.In.ReadLine()) { }
            }
            Console.WriteLine("Player: " + Time.frameCount + " frames run" + (chain.Missing.Count > 0 ? "; not in the build yet: " + string.Join(", ", chain.Missing.ToArray()) : ""));
            EngineLoop.Reset();
            // The process ends here, as the Unity player's does when it quits, whatever threads the game left running
            // (an audio source's output pipeline that nothing disposed).
            Console.Out.Flush();
            Environment.Exit(0);
            return 0;
        }

        /// <summary>A file setting for the native audio library, which reads it from the process environment.</summary>
        static void PassOn(string variable, string what, string file)
        {
            if (string.IsNullOrEmpty(file)) return;
            file = Path.GetFullPath(file);
            Console.WriteLine("Player: " + what + " " + file + (File.Exists(file) ? "" : " (not there)"));
            Environment.SetEnvironmentVariable(variable, file);
            // .NET keeps its own copy of the environment on Unix: the native side reads the C library's.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) setenv(variable, file, 1);
        }

        [DllImport("libc", EntryPoint = "setenv")]
        static extern int setenv(string name, string value, int overwrite);
    }
}
