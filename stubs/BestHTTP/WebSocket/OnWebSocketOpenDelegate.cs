// Stands in for BestHTTP.WebSocket's open event delegate (working replacement of the BestHTTP WebSocket client).
namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
}
