// Stands in for BestHTTP's OnRequestFinishedDelegate (working replacement of the BestHTTP HTTP client).
namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
}
