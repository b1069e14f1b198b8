// Stands in for BestHTTP.Cookies.CookieJar (working replacement of the BestHTTP HTTP client).
// Cookies that responses set are kept for the process in one System.Net.CookieContainer and sent
// back with every later HTTPRequest to the same site. They are not kept on disk.
using System;
using System.Collections.Generic;
using System.Net;

namespace BestHTTP.Cookies
{
    public static class CookieJar
    {
        static readonly object locker = new object();
        static CookieContainer container = new CookieContainer();

        internal static CookieContainer Container
        {
            get { lock (locker) return container; }
        }

        public static List<Cookie> Get(Uri uri)
        {
            var result = new List<Cookie>();
            lock (locker)
            {
                foreach (System.Net.Cookie c in container.GetCookies(uri))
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
                container = new CookieContainer();
        }
    }
}
