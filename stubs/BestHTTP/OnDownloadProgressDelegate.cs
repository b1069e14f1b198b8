// Stands in for BestHTTP's OnDownloadProgressDelegate (working replacement of the BestHTTP HTTP client).
namespace BestHTTP
{
    public delegate void OnDownloadProgressDelegate(HTTPRequest originalRequest, int downloaded, int downloadLength);
}
