/*
 * Base rows for the notification list. The typed subclass holds a DataNotification, fills the
 * headline with an inline humanized creation time, and hides the red dot once the notification is
 * read. Marking a notification read goes through the injected NotificationsManager. Marking it
 * stale greys the headline, and subclasses extend that to hide their buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System.Linq;

/// <summary>
/// Non-generic base typed on Notification, so rows of every payload type share one PagedListRow
/// type.
/// </summary>
public abstract class NotificationItem : PagedListRow<Notification> {}

public abstract class NotificationItem<T> : NotificationItem where T : NewsData {
    private const int InlineTimestampFontSize = 20;

    public DataNotification<T> Notification { get; private set; }
    
    public GameObject RedDot;
    public Text Headline;

    private NotificationsManager notificationsManager;
    
    [Inject]
    public void InjectDependencies(NotificationsManager notificationsManager) {
        this.notificationsManager = notificationsManager;
    }
    
    /// <summary>
    /// The untyped override does nothing; rows are filled through the typed overload.
    /// </summary>
    public override void Initialize(Notification item) {}
    
    public void Initialize(DataNotification<T> item) {
        Notification = item;

        // Unread notifications are queued for the read analytics event before the row is
        // populated.
        if (!item.Read.HasValue) {
            NotificationAnalytics.QueueForOnReadEvent(item);
        }
        
        Populate();
    }

    /// <summary>
    /// Subclasses that need extra data for the headline load it before calling this.
    /// </summary>
    protected virtual void Populate() {
        Headline.text = GetHeadline();

        if (Notification.Read.HasValue) {
            ShowAsRead();
        }
    }
    
    protected virtual string GetHeadline() {
        if (string.IsNullOrEmpty(Notification.Data.Headline)) {
            Debug.LogError("Notification with empty headline");
            return string.Empty;
        }

        // Example: "Level up\nWell done" becomes "Level up" plus the timestamp, then "\nWell
        // done". Empty lines are dropped, so "A\n" has one line and takes the single-line path,
        // which keeps the trailing newline.
        var headlineLines = Notification.Data.Headline.Split(new[] {"\n"}, System.StringSplitOptions.RemoveEmptyEntries);
        
        if (headlineLines.Length > 1) {
            return headlineLines[0] + GetFormattedTimestamp() + "\n" + string.Join("\n", headlineLines.Skip(1).ToArray());
        }
        
        return Notification.Data.Headline + GetFormattedTimestamp();
    }

    protected string GetFormattedTimestamp() {
        // Three spaces, then the humanized creation time in rich-text size 20.
        return string.Format("   <size={0}>{1}</size>", InlineTimestampFontSize, Notification.Created.HumanizeUTC());
    }

    public virtual void OnClick() {
        MarkAsRead();
        NotificationAnalytics.SendOnClickedEvent(Notification);
        SimpleMenuPage<NotificationMenuPage>.Hide();
    }

    protected void MarkAsStale(bool actuallyMarkingIsNecessary = true) {
        // Passing false skips both the read marking and the stale look.
        if (!actuallyMarkingIsNecessary) {
            return;
        }

        MarkAsRead();
        ShowAsStale();
    }

    /// <summary>
    /// The manager records the read, then the red dot is hidden.
    /// </summary>
    protected void MarkAsRead() {
        notificationsManager.MarkAsRead(Notification);
        ShowAsRead();
    }
    
    protected virtual void ShowAsRead() {
        RedDot.SetActive(false);
    }

    protected virtual void ShowAsStale() {
        Headline.color = Colors.Grey6;
    }
}
