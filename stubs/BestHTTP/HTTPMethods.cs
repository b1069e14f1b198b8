// Stands in for BestHTTP's HTTPMethods (working replacement of the BestHTTP HTTP client, written from its callers).
namespace BestHTTP
{
    public enum HTTPMethods : byte
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch,
        Merge,
        Options
    }
}
