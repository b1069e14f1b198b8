/*
 * A plain notification row that keeps all the base headline, read-state and click behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class NewsNotificationContent : NotificationContent<NotificationBase>
{
}
