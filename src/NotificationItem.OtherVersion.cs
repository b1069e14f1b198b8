/*
 * Base row for a notification list. A typed row is given its notification model, queues an on-read
 * analytics event if the notification is unread, and then Populate fills the headline and hides
 * the red dot for read items. Headlines get an approximate relative timestamp after their first
 * line. Clicking, marking read and marking stale update both the notification manager and the
 * row's look, and subclasses extend ShowAsStale to hide their own buttons.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Untyped base so the list view can hold rows for any notification data type.
/// </summary>
public abstract class NotificationItem : PagedListRow<IModel>
{
}

public abstract class NotificationItem<T> : NotificationItem where T : BasicNotificationData
{
    private const int InlineTimestampFontSize = 20;

    public GameObject RedDot;
    public Text Headline;

    public NotificationModel<T> Notification { get; private set; }

    public override void Initialize(IModel model)
    {
        // The view data can only be set with an explicit Notification<T>; base.Initialize(IModel) is unneeded.
    }

    public void Initialize(NotificationModel<T> model)
    {
        Notification = model;

        // A Read with no value marks the notification as unread, the same test Populate uses.
        if (!model.Read.HasValue)
        {
            NotificationAnalytics.QueueForOnReadEvent(model);
        }

        Populate();
    }

    protected virtual void Populate()
    {
        Headline.text = GetHeadline();

        if (Notification.Read.HasValue)
        {
            ShowAsRead();
        }
    }

    protected virtual string GetHeadline()
    {
        if (string.IsNullOrEmpty(Notification.Data.Headline))
        {
            Debug.LogError("Notification with empty headline");
            return string.Empty;
        }

        // Example: "Hi\n\nThere" splits into ["Hi", "There"], giving "Hi
        // <size=20>…</size>\nThere"; blank lines are dropped in the multi-line case.
        string[] headlineLines = Notification.Data.Headline.Split(new [] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
        if (headlineLines.Length <= 1)
        {
            return Notification.Data.Headline + GetFormattedTimestamp();
        }
        else
        {
            return (headlineLines[0] + GetFormattedTimestamp()) + "\n" + string.Join("\n", headlineLines.Skip(1).ToArray());
        }
    }

    protected string GetFormattedTimestamp()
    {
        return string.Format("   <size={0}>{1}</size>", InlineTimestampFontSize, ApproximateRelativeTimestamp(Notification.Created));
    }

    private static string ApproximateRelativeTimestamp(DateTime created)
    {
        // Example: an age of 1 day 5 hours gives "1 day ago" and 3 h 20 min gives "3 hours ago";
        // any age under a minute, a negative one included, gives "About a minute ago".
        TimeSpan age = DateTime.Now - created;

        string suffix;
        if (age.TotalDays >= 1)
        {
            suffix = PluralForm(age.Days, "day");
        }
        else if (age.TotalHours >= 1)
        {
            suffix = PluralForm(age.Hours, "hour");
        }
        else if (age.TotalMinutes >= 1)
        {
            suffix = PluralForm(age.Minutes, "minute");
        }
        else
        {
            suffix = "About a minute";
        }

        return suffix + " ago";
    }

    private static string PluralForm(int count, string noun)
    {
        return count + " " + noun + (count == 1 ? string.Empty : "s");
    }

    public virtual void OnClick()
    {
        MarkAsRead();
        SimpleMenuPage<NotificationMenuPage>.Hide();
    }

    protected void MarkAsStale(bool markAsStale = true)
    {
        if (markAsStale)
        {
            MarkAsRead();
            ShowAsStale();
        }
    }

    protected void MarkAsRead()
    {
        NotificationManager.MarkAsRead(Notification);
        ShowAsRead();
    }

    protected virtual void ShowAsRead()
    {
        RedDot.SetActive(false);
    }

    protected virtual void ShowAsStale()
    {
        Headline.color = DSPColors.Grey6;
    }
}
