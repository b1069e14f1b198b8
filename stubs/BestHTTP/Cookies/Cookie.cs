// Stands in for BestHTTP.Cookies.Cookie (working replacement of the BestHTTP HTTP client): one stored cookie.
using System;

namespace BestHTTP.Cookies
{
    public sealed class Cookie
    {
        public string Name { get; private set; }
        public string Value { get; private set; }
        public string Domain { get; private set; }
        public string Path { get; private set; }
        public DateTime Expires { get; private set; }

        public Cookie(string name, string value, string domain, string path, DateTime expires)
        {
            Name = name;
            Value = value;
            Domain = domain;
            Path = path;
            Expires = expires;
        }

        public override string ToString()
        {
            return Name + "=" + Value;
        }
    }
}
