/*
 * Notification page that fills its list once notifications are ready and keeps an unread count
 * badge. Open either subscribes to the ready event or, if notifications are already ready, runs
 * the handler at once; it also subscribes to the count and incoming events, and Close removes all
 * three. The handler shows the first page, unsubscribes itself and refreshes the badge from the
 * unread count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class NotificationMenuPage : SimpleMenuPage<NotificationMenuPage>
{
    public GameObject RedDot;
    public Text NotifNumber;
    public NotificationListView NotificationListView;

    protected override void Awake()
    {
        base.Awake();

        RedDot.SetActive(false);
    }

    protected override void Open()
    {
        base.Open();

        if (NotificationManager.CurrentState != NotificationManager.State.Ready)
        {
            NotificationManager.NotificationsReadyEvent += NotificationsManager_NotificationsReadyEvent;
        }
        else
        {
            NotificationsManager_NotificationsReadyEvent();
        }

        NotificationManager.LatestNewsCountChangedEvent += NotificationsManager_CountFetchedEvent;
        NotificationManager.IncomingNotificationsEvent += NotificationsManager_IncomingNotificationEvent;

        NotificationAnalytics.SendOnOpenedEvent();
    }

    protected override void Close()
    {
        NotificationManager.NotificationsReadyEvent -= NotificationsManager_NotificationsReadyEvent;
        NotificationManager.LatestNewsCountChangedEvent -= NotificationsManager_CountFetchedEvent;
        NotificationManager.IncomingNotificationsEvent -= NotificationsManager_IncomingNotificationEvent;

        base.Close();
    }

    private void NotificationsManager_NotificationsReadyEvent()
    {
        NotificationListView.ShowMore();
        // Unsubscribing here makes the ready handler run at most once per subscription, whether
        // the event triggered it or it was called directly.
        NotificationManager.NotificationsReadyEvent -= NotificationsManager_NotificationsReadyEvent;

        NotificationsManager_CountFetchedEvent(NotificationManager.UnreadNewsCount);
    }

    private void NotificationsManager_CountFetchedEvent(int count)
    {
        // A zero count hides the red dot, but the number text is still set to "0".
        RedDot.SetActive(count > 0);
        NotifNumber.text = count.ToString();
    }

    private void NotificationsManager_IncomingNotificationEvent(List<IModel> notifications)
    {
        // Only News-type models are added, at the top of the list.
        var news = notifications.Where(x => x.Type == IModel.ModelType.News).ToList();
        NotificationListView.AppendItemsToBeginning(news);
    }

    public override void OnBackPressed()
    {
        NotificationManager.ResetLatestNewsCount();

        NotificationAnalytics.SendOnClosedEvent();

        base.OnBackPressed();
    }
}
