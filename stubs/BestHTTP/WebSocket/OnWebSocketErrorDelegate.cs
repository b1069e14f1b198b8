// Stands in for BestHTTP.WebSocket's error delegate (working replacement of the BestHTTP WebSocket client).
using System;

namespace BestHTTP.WebSocket
{
    public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);
}
