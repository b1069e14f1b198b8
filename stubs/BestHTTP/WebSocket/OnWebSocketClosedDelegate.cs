// Stands in for BestHTTP.WebSocket's closed delegate (working replacement of the BestHTTP WebSocket client).
namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, ushort code, string message);
}
