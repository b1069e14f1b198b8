// Stands in for the Facebook SDK's AccessToken (Facebook.Unity); plain stand-in. CurrentAccessToken
// stays null (nobody logged in) unless a test's own code sets one.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public class AccessToken
    {
        public AccessToken(string tokenString, string userId, IEnumerable<string> permissions)
        {
            TokenString = tokenString;
            UserId = userId;
            Permissions = new List<string>(permissions ?? new string[0]);
        }

        public static AccessToken CurrentAccessToken { get; set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public List<string> Permissions { get; private set; }
    }
}
