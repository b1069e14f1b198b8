/*
 * Keeps a websocket to the notification server open while a user is logged in and the app is in
 * the foreground, and raises OnNewNotification for each message that parses. Init starts a timer
 * whose every tick calls Open. Open does nothing unless no socket exists, a user is logged in, the
 * app is not paused and the feature is enabled, so the timer also acts as the reconnect loop.
 * Error and close handlers call Close, which detaches handlers and clears the socket so a later
 * tick can build a fresh one. Deinit undoes Init so it can run again.
 */
using System;
using BestHTTP.WebSocket;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;

public static class RealtimeNotificationManager
{
    const int kReconnectTimeInSeconds = 5;

    public static event Action<NotificationContents> OnNewNotification;

    /// <summary>
    /// With a 10 second interval, a dropped connection is retried on the next tick, at most about
    /// 10 seconds later.
    /// </summary>
    static TimeSpan m_pollIntervall = TimeSpan.FromSeconds(10f);
    static IDisposable m_pollDisposable; // used for polling until websocket is available

    static bool m_isInBackground;
    static WebSocket m_webSocket;
    static bool m_websocketDisabled = false;
    static bool m_isInitialized = false;

    public static void Init()
    {
        // Keeps a second call from starting another timer and subscribing to the profile events
        // twice.
        if (m_isInitialized)
        {
            return;
        }

        // Disposes any earlier timer before a new one is stored.
        Disposable.SafeDispose(ref m_pollDisposable);

        IObservable<long> observable = Observable.Interval(m_pollIntervall);

        m_pollDisposable = observable
            .ForEachAsync(_ => EveryXSeconds())
            .Subscribe(_ => EveryOneSecond());

        ProfileManager.OnProfileLoadedFirstTime += OnProfileLoaded;
        ProfileManager.LoggedOutEvent += OnLoggedOut;
        m_isInitialized = true;
    }

    public static void Deinit()
    {
        ProfileManager.OnProfileLoadedFirstTime -= OnProfileLoaded;
        ProfileManager.LoggedOutEvent -= OnLoggedOut;
        Disposable.SafeDispose(ref m_pollDisposable);
        Close();
        m_isInitialized = false;
    }

    public static void OnApplicationPause(bool paused)
    {
        // Pausing closes the socket; resuming only refreshes the unread count and leaves reopening
        // to the next timer tick.
        m_isInBackground = paused;
        if (m_isInBackground)
        {
            Close();
        }
        else
        {
            UnreadNotificationCountManager.Refresh();
        }
    }

    static void OnMessageReceived(WebSocket webSocket, string jsonString)
    {
        NotificationContents notificationContents;
        try
        {
            // If parsing fails, the message is logged and dropped, and subscribers are not called.
            notificationContents = JsonConvert.DeserializeObject<NotificationContents>(jsonString);
        }
        catch (Exception e)
        {
            Debug.LogError("Could not parse notification from websocket: " + e.Message);
            return;
        }

        if (OnNewNotification != null)
        {
            OnNewNotification(notificationContents);
        }
    }

    static void OnSocketError(WebSocket socket, Exception e)
    {
        Close();
        string message = string.Empty;
        if (socket.InternalRequest.Response != null)
        {
            message = string.Format("Status Code from Server: {0} and Message: {1}",
                socket.InternalRequest.Response.StatusCode,
                socket.InternalRequest.Response.Message);
        }

        // The server status text is logged only when no exception is given.
        Debug.LogWarning("Websocket error: " + (e != null ? e.Message : "unknown: " + message));
    }

    static void OnSocketErrorDesc(WebSocket ws, string er)
    {
        Close();
        Debug.LogWarning(er);
    }

    static void OnSocketOpened(WebSocket webSocket)
    {
        Debug.Log("Websocket opened");
    }

    static void OnSocketClosed(WebSocket webSocket, ushort code, string reason)
    {
        Debug.LogWarning("Websocket closed: " + reason);
        Close();
    }

    static void Open()
    {
        // Open creates nothing while paused, while a socket already exists, while logged out or
        // while the feature is off.
        if (m_isInBackground) return;
        if (m_webSocket != null || !ProfileManager.Instance.LoggedIn() || m_websocketDisabled)
        {
            return;
        }

        Debug.Log("Websocket: opening socket...");
        m_webSocket = new WebSocket(new Uri(AppSettings.WebSocketAddress));

        m_webSocket.OnOpen += OnSocketOpened;
        m_webSocket.OnMessage += OnMessageReceived;
        m_webSocket.OnError += OnSocketError;
        m_webSocket.OnErrorDesc += OnSocketErrorDesc;
        m_webSocket.OnClosed += OnSocketClosed;

        // A connect attempt gives up after 5 seconds, which is shorter than the 10 second poll
        // interval.
        m_webSocket.InternalRequest.ConnectTimeout = new TimeSpan(0, 0, kReconnectTimeInSeconds);

        m_webSocket.Open();
    }

    static void CloseSocket()
    {
        if (m_webSocket != null && m_webSocket.IsOpen)
        {
            m_webSocket.Close();
        }
    }

    static void Close()
    {
        CloseSocket();
        // Handlers are detached before the reference is cleared, so later events from the old
        // socket no longer reach these handlers.
        if (m_webSocket != null)
        {
            m_webSocket.OnOpen -= OnSocketOpened;
            m_webSocket.OnMessage -= OnMessageReceived;
            m_webSocket.OnError -= OnSocketError;
            m_webSocket.OnErrorDesc -= OnSocketErrorDesc;
            m_webSocket.OnClosed -= OnSocketClosed;
        }

        m_webSocket = null;
    }

    static void OnProfileLoaded(UserProfile profile)
    {
        // This only closes the connection; the field keeps the socket, so Open will not build a
        // new one until Close runs.
        CloseSocket();
        // The flag is read again on each first profile load, so Open follows the current user's
        // setting.
        m_websocketDisabled = ServerFeatures.WebSockets.IsDisabled;
        if (m_websocketDisabled)
        {
            Debug.Log("Websocket feature disabled for this user");
        }
    }

    static void OnLoggedOut()
    {
        CloseSocket();
    }

    static void EveryXSeconds()
    {
        Open();
    }

    static void EveryOneSecond()
    {
    }
}
