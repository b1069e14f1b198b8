/*
 * Keeps one websocket to the notification server open while a profile exists, the app is not
 * paused and the "WebSockets" feature flag allows it. The constructor tries to connect at once and
 * then retries every ten seconds. Each retry does nothing while a socket is held. An error or
 * close releases the socket, so the next tick opens a fresh one. Pausing stops the timer and drops
 * the socket, and resuming restarts both. Text messages are parsed as JSON into Notification and
 * raised through OnNewNotification, and parse failures are logged and dropped.
 */
#pragma warning disable 169

using System;
using System.Diagnostics;
using System.Linq;
using BestHTTP.WebSocket;
using Newtonsoft.Json;
using UniRx;
using Zenject;
using UnityEngine;
using BestHTTP.WebSocket.Frames;

#pragma warning restore 169

public class NotificationWebSocket : System.IDisposable
{
    private const int MaxReconnectAttempts = 5;

    private IDisposable reconnectSubscription;
    private bool isPaused;

    private BestHTTP.WebSocket.WebSocket websocket;

    /// <summary>
    /// Read from the feature flag each time a profile first loads; while true, EstablishSocket
    /// opens nothing.
    /// </summary>
    private bool CannotUseWebscokets;

    private IDisposable pauseSubscription;

    /// <summary>
    /// Period of the retry timer; ticks do nothing while a socket is held.
    /// </summary>
    private TimeSpan autoReconnectDelay = TimeSpan.FromSeconds(10);

    public NotificationWebSocket()
    {
        LaunchTimer();

        ProfileManager.OnProfileLoadedFirstTime += OnProfileLoadedFirstTime;
        ProfileManager.LoggedOutEvent += OnLoggedOut;
        pauseSubscription = Observable.EveryApplicationPause().Subscribe(OnApplicationPause);
    }

    public event Action<Notification> OnNewNotification;
    
    public void Dispose()
    {
        // Static ProfileManager events are unhooked so a disposed instance gets no further profile
        // callbacks.
        ProfileManager.OnProfileLoadedFirstTime -= OnProfileLoadedFirstTime;
        ProfileManager.LoggedOutEvent -= OnLoggedOut;
        Disposable.SafeDispose(ref reconnectSubscription);
        Disposable.SafeDispose(ref pauseSubscription);
        ReleaseSocket();
    }

    private void OnApplicationPause(bool Pause)
    {
        // Stored because EstablishSocket refuses to connect while this is true.
        isPaused = Pause;
        if (isPaused)
        {
            Disposable.SafeDispose(ref reconnectSubscription);
            ReleaseSocket();
        }
        else
        {
            // Resuming connects at once and restarts the ten-second retries.
            LaunchTimer();
        }
    }

    private void OnMessageReceived(BestHTTP.WebSocket.WebSocket WebSocketInstance, string Message)
    {
        Notification notification;
        try
        {
            notification = JsonConvert.DeserializeObject<Notification>(Message);
        }
        catch (Exception exception)
        {
            UnityEngine.Debug.LogError("Could not parse notification from websocket: " + exception.Message);
            return;
        }

        // With no subscriber the parsed notification is discarded.
        if (OnNewNotification != null)
        {
            OnNewNotification(notification);
        }
    }

    private void OnError(BestHTTP.WebSocket.WebSocket WebSocketInstance, Exception Error)
    {
        // Released first so the next timer tick starts again from a null socket.
        ReleaseSocket();

        var requestInformation = string.Empty;
        // Status details are added only when the server sent a response.
        if (WebSocketInstance.InternalRequest.Response != null)
        {
            requestInformation = string.Format("Status Code from Server: {0} and Message: {1}", 
                WebSocketInstance.InternalRequest.Response.StatusCode, 
                WebSocketInstance.InternalRequest.Response.Message);
        }

        UnityEngine.Debug.LogWarning("Websocket error: " + (Error != null ? Error.Message : "unknown: " + requestInformation));
    }

    private void OnSocketErrorDesc(BestHTTP.WebSocket.WebSocket WebSocketInstance, string Message)
    {
        ReleaseSocket();
        UnityEngine.Debug.LogWarning(Message);
    }

    private void OnSocketOpen(BestHTTP.WebSocket.WebSocket _websocket)
    {
        UnityEngine.Debug.Log("Websocket opened");
    }

    private void OnSocketClosed(BestHTTP.WebSocket.WebSocket _websocket, UInt16 code, string message)
    {
        UnityEngine.Debug.LogWarning("Websocket closed: " + message);
        ReleaseSocket();
    }

    private void EstablishSocket()
    {
        if (isPaused)
        {
            return;
        }

        // A non-null field means a socket is open or opening, so repeated ticks never stack
        // sockets.
        if (websocket != null || SingletonBehaviour<ProfileManager>.Instance == null || !SingletonBehaviour<ProfileManager>.Instance.HasProfile() || CannotUseWebscokets)
        {
            return;
        }

        UnityEngine.Debug.Log("Websocket: opening socket...");

        websocket = new BestHTTP.WebSocket.WebSocket(new Uri(ApiAddresses.WebSocketAddress));
        websocket.OnOpen += OnSocketOpen;
        websocket.OnMessage += OnMessageReceived;
        websocket.OnError += OnError;
        websocket.OnErrorDesc += OnSocketErrorDesc;
        websocket.OnClosed += OnSocketClosed;
        // A connection attempt gives up after five seconds.
        websocket.InternalRequest.ConnectTimeout = new TimeSpan(0, 0, 5);
        websocket.Open();
    }

    /// <summary>
    /// Only closes; the field and handlers stay until ReleaseSocket clears them.
    /// </summary>
    private void CloseSocket()
    {
        if (websocket != null && websocket.IsOpen)
        {
            websocket.Close();
        }
    }

    /// <summary>
    /// Handlers are unhooked so late callbacks from the old socket cannot reach this instance or
    /// release a newer socket.
    /// </summary>
    private void ReleaseSocket()
    {
        CloseSocket();
        if (websocket != null)
        {
            websocket.OnOpen -= OnSocketOpen;
            websocket.OnMessage -= OnMessageReceived;
            websocket.OnError -= OnError;
            websocket.OnErrorDesc -= OnSocketErrorDesc;
            websocket.OnClosed -= OnSocketClosed;
        }
        websocket = null;
    }

    private void OnProfileLoadedFirstTime(Profile Profile)
    {
        CloseSocket();
        // The flag is re-read on every first profile load.
        CannotUseWebscokets = !FeatureFlagManager.IsEnabled("WebSockets");
        if (CannotUseWebscokets)
        {
            UnityEngine.Debug.Log("Websocket feature disabled for this user");
        }
    }

    private void OnLoggedOut()
    {
        CloseSocket();
    }

    private void LaunchTimer()
    {
        Disposable.SafeDispose(ref reconnectSubscription);
        EstablishSocket();
        // Interval's first tick comes only after the delay, hence the direct EstablishSocket call
        // above.
        reconnectSubscription = Observable.Interval(autoReconnectDelay).Subscribe(_ => EstablishSocket());
    }
}
