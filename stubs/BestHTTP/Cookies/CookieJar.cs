// Stands in for BestHTTP.Cookies.CookieJar (working replacement of the BestHTTP HTTP client).
// Cookies that responses set are kept in one System.Net.CookieContainer and sent back with every
// later HTTPRequest to the same site. As BestHTTP keeps its cookie library between runs, the cookies
// that carry an expiry date are also kept on disk (the file Cookies in the engine's data folder) and
// read back at the next start; session cookies last for the process. Clear forgets both.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;

namespace BestHTTP.Cookies
{
    public static class CookieJar
    {
        static readonly object locker = new object();
        static CookieContainer container;
        static readonly List<Uri> sites = new List<Uri>();

        static string FilePath { get { return Path.Combine(UnityEngine.Application.DataFolder, "Cookies"); } }

        internal static CookieContainer Container
        {
            get { lock (locker) return container ?? (container = Load()); }
        }

        // One kept cookie a line: site, name, value, domain, path, expiry (UTC ticks), tab-separated.
        static CookieContainer Load()
        {
            var loaded = new CookieContainer();
            if (!File.Exists(FilePath))
                return loaded;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] f = line.Split('\t');
                if (f.Length != 6)
                    continue;
                var site = new Uri(f[0]);
                var expires = new DateTime(long.Parse(f[5], CultureInfo.InvariantCulture), DateTimeKind.Utc);
                if (expires <= DateTime.UtcNow)
                    continue;
                loaded.Add(site, new System.Net.Cookie(f[1], f[2], f[4], f[3]) { Expires = expires.ToLocalTime() });
                if (!sites.Contains(site))
                    sites.Add(site);
            }
            return loaded;
        }

        /// <summary>After a response from the site: the cookies with an expiry date written to the file.</summary>
        internal static void Persist(Uri uri)
        {
            lock (locker)
            {
                var site = new Uri(uri.GetLeftPart(UriPartial.Authority) + "/");
                if (!sites.Contains(site))
                    sites.Add(site);
                var lines = new List<string>();
                foreach (Uri known in sites)
                    foreach (System.Net.Cookie c in Container.GetCookies(known))
                        if (c.Expires != DateTime.MinValue && !c.Expired)
                            lines.Add(string.Join("\t", new[] { known.ToString(), c.Name, c.Value, c.Domain, c.Path,
                                c.Expires.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture) }));
                if (lines.Count > 0)
                    File.WriteAllLines(FilePath, lines.ToArray());
                else if (File.Exists(FilePath))
                    File.Delete(FilePath);
            }
        }

        public static List<Cookie> Get(Uri uri)
        {
            var result = new List<Cookie>();
            lock (locker)
            {
                foreach (System.Net.Cookie c in Container.GetCookies(uri))
                {
                    if (!c.Expired)
                        result.Add(new Cookie(c.Name, c.Value, c.Domain, c.Path, c.Expires));
                }
            }
            return result;
        }

        public static void Clear()
        {
            lock (locker)
            {
                container = new CookieContainer();
                if (File.Exists(FilePath))
                    File.Delete(FilePath);
            }
        }
    }
}
