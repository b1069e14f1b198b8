// Stands in for the Facebook SDK's HttpMethod (Facebook.Unity); plain stand-in.
namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }
}
