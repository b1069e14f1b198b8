// Stands in for BestHTTP.WebSocket's text message delegate (working replacement of the BestHTTP WebSocket client).
namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);
}
