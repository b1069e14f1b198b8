using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

// The social side of the game: in-app notifications (read from the server's JSON into their
// typed data, their read/click analytics, the dependency records that hold teacher and
// assignment notifications, the relative timestamps of the rows) and the fetch cursor.
[Collection("Engine")]
public class SocialTests
{
    const string AssignmentJson =
        "{\"_id\":\"n1\",\"uid\":\"u1\",\"type\":\"News\",\"created\":\"2026-01-02T03:04:05Z\"," +
        "\"data\":{\"assignment_id\":\"a42\",\"Headline\":\"New assignment\"}}";

    static string CaptureConsole(Action action)
    {
        TextWriter original = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(original);
        }
        return writer.ToString();
    }

    // Job: a notification from the server becomes an assignment notification; showing its row
    // queues the read event, which goes out with the other pending events.
    [Fact]
    public void ServerNotificationIsTypedAndItsReadEventIsSentWhenPendingEventsGo()
    {
        var notification = JsonConvert.DeserializeObject<Notification>(AssignmentJson);

        var assignment = Assert.IsType<DataNotification<AssignmentData>>(notification);
        Assert.Equal("a42", assignment.Data.AssignmentId);
        Assert.Null(assignment.Read);

        NotificationAnalytics.Reset();
        string queued = CaptureConsole(() => NotificationAnalytics.QueueForOnReadEvent(assignment));
        Assert.DoesNotContain("Internal Notification Read", queued);

        string sent = CaptureConsole(NotificationAnalytics.SendPendingEvents);
        Assert.Contains("Internal Notification Read", sent);
        Assert.Contains("a42", sent);
    }

    // Rule: pending read events are sent once; a second send has nothing left.
    [Fact]
    public void PendingReadEventsAreSentOnlyOnce()
    {
        var assignment = (DataNotification<AssignmentData>)JsonConvert.DeserializeObject<Notification>(AssignmentJson);
        NotificationAnalytics.Reset();
        NotificationAnalytics.QueueForOnReadEvent(assignment);
        NotificationAnalytics.SendPendingEvents();

        string again = CaptureConsole(NotificationAnalytics.SendPendingEvents);

        Assert.DoesNotContain("Internal Notification Read", again);
    }

    // Rule: a teacher/assignment dependency is not ready until fetched and holds the
    // notifications that wait for it until they are flushed.
    [Fact]
    public void DependencyHoldsNotificationsUntilFlushed()
    {
        var dependency = new Dependency();
        var notification = JsonConvert.DeserializeObject<Notification>(AssignmentJson);

        dependency.AddToStack(notification);

        Assert.NotEqual(Dependency.State.Ready, dependency.CurrentState);
        Assert.Same(notification, Assert.Single(dependency.Stack));
        dependency.Flush();
        Assert.Empty(dependency.Stack);
    }

    // Rule: row timestamps give the largest whole unit, and under a minute reads "About a minute".
    [Fact]
    public void NotificationTimestampsReadAsRelativeTime()
    {
        Assert.Equal("3 hours ago", DateTime.UtcNow.AddHours(-3.5).HumanizeUTC());
        Assert.Equal("1 day ago", DateTime.UtcNow.AddHours(-47).HumanizeUTC());
        Assert.Equal("About a minute ago", DateTime.UtcNow.AddSeconds(-30).HumanizeUTC());
    }

    // Rule: a notifications manager disposed (its scene torn down) stops taking what the notification socket, which
    // lives on, delivers.
    [Fact]
    public void ADisposedNotificationsManagerNoLongerTakesSocketNotifications()
    {
        var socket = new NotificationWebSocket();
        new NotificationsManager(socket, new GameObject().AddComponent<TeachersManager>(), new GameObject().AddComponent<AssignmentsManager>()).Dispose();

        typeof(NotificationWebSocket).GetMethod("OnMessageReceived", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(socket, new object[] { null, AssignmentJson });
        socket.Dispose();
    }

    // Rule: the news page's "newest item shown" time is kept in PlayerPrefs to the tick, and
    // reads the default before anything is stored.
    [Fact]
    public void LastShownNewsTimeIsKeptToTheTick()
    {
        string key = "SocialTests.NewsShown." + Guid.NewGuid().ToString("N");
        var lastShown = new CastedPrefsValue<DateTime>(key, default(DateTime));
        Assert.Equal(default(DateTime), lastShown.Value);

        var shown = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc).AddTicks(1234567);
        lastShown.Value = shown;

        Assert.Equal(shown, new CastedPrefsValue<DateTime>(key, default(DateTime)).Value);
    }

    // Rule: the fetch cursor is sent as whole Unix seconds.
    [Fact]
    public void FetchCursorIsWholeUnixSeconds()
    {
        var time = new DateTime(1970, 1, 1, 0, 0, 10, DateTimeKind.Utc).AddMilliseconds(900);

        Assert.Equal(10L, TimeUtil.ToUnixTimeSeconds(time));
    }
}
