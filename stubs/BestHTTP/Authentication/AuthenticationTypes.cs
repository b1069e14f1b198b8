// Stands in for BestHTTP.Authentication.AuthenticationTypes (working replacement of the BestHTTP HTTP client).
namespace BestHTTP.Authentication
{
    public enum AuthenticationTypes
    {
        Unknown,
        Basic,
        Digest
    }
}
