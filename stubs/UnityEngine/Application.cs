// Stand-in for UnityEngine.Application (the Unity engine's application facts): every path lies under one folder,
// the environment variable PRIVAREN_DATA_DIR or else "<current dir>/PlayerData"; a desktop platform; Quit makes
// EngineLoop.Run stop; OpenURL only logs.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        internal static bool quitRequested;

        internal static string DataFolder
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("PRIVAREN_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData");
                return Path.GetFullPath(dir);
            }
        }

        static string Folder(string name)
        {
            string path = Path.Combine(DataFolder, name);
            Directory.CreateDirectory(path);
            return path;
        }

        public static string dataPath { get { return Folder("Data"); } }
        public static string streamingAssetsPath { get { return Folder("StreamingAssets"); } }
        public static string temporaryCachePath { get { return Folder("Cache"); } }

        /// <summary>
        /// Always true in this stub, while Unity gives false in the Editor when it is not in Play
        /// mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }

        public static RuntimePlatform platform
        {
            get
            {
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Win32NT: return RuntimePlatform.WindowsPlayer;
                    case PlatformID.MacOSX: return RuntimePlatform.OSXPlayer;
                    default: return RuntimePlatform.LinuxPlayer;
                }
            }
        }

        public static string version { get { return "1.0.0"; } }
        public static string unityVersion { get { return "5.6.0f1"; } }
        public static string productName { get { return "Privaren"; } }
        /// <summary>
        /// Starts at 0 here, and ResetState puts 0 back, while Unity starts it at -1, its value for
        /// the platform's default rate.
        /// </summary>
        public static int targetFrameRate { get; set; }

        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        /// <summary>Nothing is rendered here, so no picture is written.</summary>
        public static void CaptureScreenshot(string filename) { }

        public static void Quit() { quitRequested = true; }

        public static void CancelQuit() { quitRequested = false; }

        internal static void ResetState()
        {
            quitRequested = false;
            targetFrameRate = 0;
        }
    }
}
