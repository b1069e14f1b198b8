using System.Collections.Generic;
using Zenject;

/// <summary>
/// Pages through notificationsManager.News and builds one item per entry from the prefab that
/// matches its model type.
/// </summary>
public class NotificationListView : PagedListView<NotificationItem, P31LocalNotifications.PendingNotificationModel> {

    public Fader NoNotifications;

    public NewsNotificationItem NewsNotificationItemPrefab;
    public AssignmentNotificationItem AssignmentNotificationItemPrefab;
    public TeacherInvitationNotificationItem TeacherInvitationNotificationItemPrefab;
    public BeatenHighScoreNotificationItem BeatenHighScoreNotificationItemPrefab;
    public PlayChallengeNotificationItem PlayChallengeNotificationItemPrefab;
    public NewFollowerNotificationItem NewFollowerNotificationItemPrefab;
    public FriendLevelUpNotificationItem FriendLevelUpNotificationItemPrefab;
    public FollowingListNotificationItem FollowingListNotificationItemPrefab;
    public PaymentErrorNotificationItem PaymentErrorNotificationItemPrefab;

    /// <summary>
    /// Number of News entries already handed to ShowItems; Reload sets it back to zero.
    /// </summary>
    private int nextSkip;

    private DiContainer diContainer;
    private P31LocalNotifications notificationsManager;
    /// <summary>
    /// Holds "teacherId_instrument" keys for invitations already turned into items, in the order
    /// the list builds them.
    /// </summary>
    private HashSet<string> teachersInInvites = new HashSet<string>();

    [Inject]
    public void Initialize(DiContainer diContainer, P31LocalNotifications notificationsManager) {
        this.diContainer = diContainer;
        this.notificationsManager = notificationsManager;
    }

    protected override void Awake() {
        base.Awake();
        // Calls only the base ShowMore, so no News page is taken here; NotificationMenuPage calls
        // ShowMore once notifications are ready.
        base.ShowMore();
    }

    public override void ShowMore() {
        // With 25 entries, PageSize 10 and nextSkip 20, hasMore is false and 5 entries are shown.
        // With exactly 20 entries and nextSkip 10, the last 10 are shown and hasMore is false.
        bool hasMore = notificationsManager.News.Count > nextSkip + PageSize;
        int amountToShow = hasMore ? PageSize : notificationsManager.News.Count - nextSkip;
        base.ShowMore();

        ShowItems(notificationsManager.News.GetRange(nextSkip, amountToShow), hasMore);

        // Advanced only after ShowItems, so the range read above starts at the old offset.
        nextSkip += amountToShow;
    }

    public override void Reload() {
        nextSkip = 0;
        base.Reload();
    }

    protected override NotificationItem GetItem(P31LocalNotifications.PendingNotificationModel data) {
        if(data is P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.AssignmentAvailable>) {
            string assignmentId = ((P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.AssignmentAvailable>)data).Data.AssignmentId;
            // Assignments with no progress record produce no item: null is returned instead.
            if(AssignmentManager.Instance.GetAssignmentProgress(assignmentId) == null) {
                return null;
            }

            var item = ScrollRect.content.InstantiateAndPrepare(AssignmentNotificationItemPrefab, false, diContainer);
            item.Initialize((P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.AssignmentAvailable>)data);
            return item;
        } else if(data is P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.TeacherInvitation>) {

            // The first invitation met for a teacher and instrument counts as the current one, so
            // the order of News decides which invitation looks rejected.
            var item = ScrollRect.content.InstantiateAndPrepare(TeacherInvitationNotificationItemPrefab, false, diContainer);
            P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.TeacherInvitation> invitationData
                = (P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.TeacherInvitation>)data;

            // a teacher and instrument already seen in an earlier invitation means this one was rejected or removed
            item.WasRejectedOrRemoved = !teachersInInvites.Add(invitationData.Data.TeacherId + "_" + invitationData.Data.Instrument.ApiString());
            item.Initialize(invitationData);
            return item;
        } else if(data is P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.NewsNotification>) {
            var item = ScrollRect.content.InstantiateAndPrepare(NewsNotificationItemPrefab, false, diContainer);
            item.Initialize((P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.NewsNotification>)data);
            return item;
        } else if(data is P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.NewFollowerNotification>) {
            var item = ScrollRect.content.InstantiateAndPrepare(NewFollowerNotificationItemPrefab, false, diContainer);
            item.Initialize((P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.NewFollowerNotification>)data);
            return item;
        } else if(data is P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.FriendLevelUpNotification>) {
            var item = ScrollRect.content.InstantiateAndPrepare(FriendLevelUpNotificationItemPrefab, false, diContainer);
            item.Initialize((P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.FriendLevelUpNotification>)data);
            return item;
        } else if(data is P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.BeatenHighScoreNotification>) {
            var item = ScrollRect.content.InstantiateAndPrepare(BeatenHighScoreNotificationItemPrefab, false, diContainer);
            item.Initialize((P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.BeatenHighScoreNotification>)data);
            return item;
        } else if(data is P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.PlayChallengeNotification>) {
            var item = ScrollRect.content.InstantiateAndPrepare(PlayChallengeNotificationItemPrefab, false, diContainer);
            item.Initialize((P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.PlayChallengeNotification>)data);
            return item;
        } else if(data is P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.FollowingListNotification>) {
            var item = ScrollRect.content.InstantiateAndPrepare(FollowingListNotificationItemPrefab, false, diContainer);
            item.Initialize((P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.FollowingListNotification>)data);
            return item;
        } else if(data is P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.PaymentErrorNotification>) {
            var item = ScrollRect.content.InstantiateAndPrepare(PaymentErrorNotificationItemPrefab, false, diContainer);
            item.Initialize((P31LocalNotifications.PendingNotificationModel<P31LocalNotificationTypes.PaymentErrorNotification>)data);
            return item;
        }
        // A model type not handled above throws. A new notification type needs its own branch here
        // and its own prefab field.
        throw new System.ArgumentException("Invalid Notification model sent as parameter.");
    }

    protected override void ShowNoResults() {
        NoNotifications.Show();
    }

    protected override void HideNoResults() {
        NoNotifications.Hide();
    }
}
