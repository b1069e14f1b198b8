// Stands in for BestHTTP.WebSocket's error description delegate (working replacement of the BestHTTP WebSocket client).
namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketErrorDescriptionDelegate(WebSocket webSocket, string reason);
}
