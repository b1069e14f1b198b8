// Stands in for BestHTTP.Caching.HTTPCacheService (working replacement of the BestHTTP HTTP client).
// The cache is a folder of response bodies written by requests with CacheOnly or UseStreaming set
// (one file a URL); answers are never served from it. Its size is the sum of its files.
using System;
using System.IO;
using System.Threading;

namespace BestHTTP.Caching
{
    public static class HTTPCacheService
    {
        static string folder;

        /// <summary>Where the bodies are kept: a folder in the app's cache folder (its data folder's), as BestHTTP keeps
        /// its cache with the app's files, unless set. Runs with their own data folders keep their caches apart.</summary>
        public static string CacheFolder
        {
            get { return folder ?? Path.Combine(UnityEngine.Application.temporaryCachePath, "privaren-http-cache"); }
            set { folder = value; }
        }

        public static bool IsClearing { get; private set; }

        public static ulong GetCacheSize()
        {
            ulong size = 0;
            try
            {
                if (Directory.Exists(CacheFolder))
                    foreach (var f in Directory.GetFiles(CacheFolder))
                        size += (ulong)new FileInfo(f).Length;
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            return size;
        }

        public static void BeginClear()
        {
            if (IsClearing)
                return;
            IsClearing = true;
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    if (Directory.Exists(CacheFolder))
                        foreach (var f in Directory.GetFiles(CacheFolder))
                        {
                            try { File.Delete(f); }
                            catch (IOException) { }
                            catch (UnauthorizedAccessException) { }
                        }
                }
                finally
                {
                    IsClearing = false;
                }
            });
        }

        internal static HTTPCacheFileInfo Store(Uri uri, byte[] body)
        {
            Directory.CreateDirectory(CacheFolder);
            string name = ((uint)uri.ToString().GetHashCode()).ToString("x8") + "_" + Math.Abs(uri.ToString().Length);
            string path = Path.Combine(CacheFolder, name);
            File.WriteAllBytes(path, body ?? new byte[0]);
            return new HTTPCacheFileInfo(uri, path, body == null ? 0 : body.Length);
        }
    }
}
