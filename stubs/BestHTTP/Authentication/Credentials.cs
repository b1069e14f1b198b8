// Stands in for BestHTTP.Authentication.Credentials (working replacement of the BestHTTP HTTP client):
// user name and password that HTTPRequest sends (Basic: an Authorization header; Digest: a NetworkCredential).
namespace BestHTTP.Authentication
{
    public sealed class Credentials
    {
        public AuthenticationTypes Type { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }

        public Credentials(string userName, string password)
            : this(AuthenticationTypes.Unknown, userName, password)
        {
        }

        public Credentials(AuthenticationTypes type, string userName, string password)
        {
            Type = type;
            UserName = userName;
            Password = password;
        }
    }
}
