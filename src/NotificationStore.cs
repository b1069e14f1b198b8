/*
 * Holds the fetched notifications, newest first, with a fetch state and a timestamp that callers
 * set; Push inserts at the front.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


public class NotificationStore {
    public enum FetchState {
        CurrentlyFetching,
        Ready,
        Failed
    }

    public enum FetchResult {
        Failure,
        Success
    }

    public enum NotificationCategory {
        Teachers,
        Assignments
    }

    public FetchState CurrentState { get; set; }

    public float Timestamp { get; set; }

    public List<Notification> Stack { get; private set; }

    public NotificationStore() {
        // Starts in the fetching state before any result exists.
        CurrentState = FetchState.CurrentlyFetching;
        Stack = new List<Notification>();
    }

    public void Push(Notification notification) {
        Stack.Insert(0, notification);
    }

    public void Clear() {
        Stack.Clear();
    }
}
