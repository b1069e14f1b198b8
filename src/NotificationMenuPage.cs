using System.Linq;
using UnityEngine.UI;
using UniRx;
using System;
using UnityEngine;
using Zenject;

public class NotificationMenuPage : SimpleMenuPage<NotificationMenuPage> {

    public GameObject RedDot;
    public Text NotifNumber;
    public NotificationListView NotificationListView;

    private NotificationsManager notificationsManager;

    [Inject]
    public void Initialize(NotificationsManager notificationsManager) {
        this.notificationsManager = notificationsManager;
    }

    protected override void Awake() {
        base.Awake();
        RedDot.SetActive(false);
    }

    protected override void Open() {

        base.Open();

        // If notifications are already loaded, the list is filled now; otherwise the handler waits
        // for NotificationsReady and then unsubscribes itself, so the list fills only once.
        if(notificationsManager.CurrentState == NotificationsManager.State.Ready) {
            NotificationsManager_NotificationsReady();
        } else {
            notificationsManager.NotificationsReady += NotificationsManager_NotificationsReady;
        }

        notificationsManager.UnreadNewsCountChanged += NotificationsManager_UnreadNewsCountChanged;
        // Only News-type notifications are added to the list while it is open. AddTo(this)
        // disposes the subscription when the page's GameObject is destroyed, not on Close.
        notificationsManager.IncomingNotifications
            .Where(
                item => item.Type == Notification.NotificationType.News
            )
            .Subscribe(NotificationsManager_ReceivedNotification).AddTo(this);
        NotificationAnalytics.SendAccessedEvent();
    }

    protected override void Close() {
        // This also covers a page closed before notifications became ready.
        notificationsManager.NotificationsReady -= NotificationsManager_NotificationsReady;
        notificationsManager.UnreadNewsCountChanged -= NotificationsManager_UnreadNewsCountChanged;

        base.Close();
    }
    private void NotificationsManager_NotificationsReady() {
        NotificationListView.ShowMore();
        notificationsManager.NotificationsReady -= NotificationsManager_NotificationsReady;
        // The badge is refreshed right away, because count changes made before the subscription
        // were never received.
        NotificationsManager_UnreadNewsCountChanged();
    }

    private void NotificationsManager_UnreadNewsCountChanged() {
        int unreadCount = notificationsManager.UnreadNewsCount;
        // The dot shows only for a positive count; the number text is set even at zero.
        RedDot.SetActive(unreadCount > 0);
        NotifNumber.text = unreadCount.ToString();
    }

    private void NotificationsManager_ReceivedNotification(Notification notification) {
        NotificationListView.AppendItemsToBeginning(new System.Collections.Generic.List<Notification>() { notification });
    }

    public override void OnBackPressed() {
        // Leaving with back marks all news as read before the close is logged.
        notificationsManager.MarkAllNewsAsRead();
        NotificationAnalytics.SendPendingEvents();
        base.OnBackPressed();
    }
}
