/*
 * Pages through NotificationsManager.News and builds one list row per notification, picking the
 * prefab from the notification's data type. ShowMore works out the next slice from nextSkip and
 * PageSize, hands it to ShowItems with a flag for whether more remain, then moves nextSkip
 * forward. Reload resets that cursor and the set of seen teacher invitations before calling the
 * base reload, so a fresh pass starts from the first notification. Dependencies arrive through the
 * injected Initialize, and GetItem uses the container to instantiate each row.
 */
using System.Collections.Generic;
using Zenject;

public class NotificationListView : PagedListView<NotificationItem, Notification> {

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
    /// Count of News entries already handed to ShowItems; it is the start index of the next page.
    /// </summary>
    private int nextSkip;

    private DiContainer diContainer;
    private NotificationsManager notificationsManager;
    /// <summary>
    /// Keys of the form teacherId_instrument met so far in the current pass; it only empties on
    /// Reload.
    /// </summary>
    private HashSet<string> teachersInInvites = new HashSet<string>();

    [Inject]
    public void Initialize(DiContainer diContainer, NotificationsManager notificationsManager) {
        this.diContainer = diContainer;
        this.notificationsManager = notificationsManager;
    }

    protected override void Awake() {
        base.Awake();
        // Calls the base ShowMore directly, so this class's slicing override does not run here.
        base.ShowMore();
    }

    public override void ShowMore() {
        // The comparison is strict: with 20 items, PageSize 10 and nextSkip 10, 20 > 20 is false,
        // so the last 10 are shown with no more pages.
        bool hasMore = notificationsManager.News.Count > nextSkip + PageSize;
        // Example: 25 items, PageSize 10, nextSkip 20 gives hasMore false and amountToShow 5, so
        // GetRange(20, 5) takes the tail.
        int amountToShow = hasMore ? PageSize : notificationsManager.News.Count - nextSkip;
        base.ShowMore();

        ShowItems(notificationsManager.News.GetRange(nextSkip, amountToShow), hasMore);

        nextSkip += amountToShow;
    }

    public override void Reload() {
        nextSkip = 0;
        teachersInInvites.Clear();
        base.Reload();
    }

    protected override NotificationItem GetItem(Notification data) {
        if(data is DataNotification<AssignmentData>) {
            string assignmentId = ((DataNotification<AssignmentData>)data).Data.AssignmentId;
            // An assignment notification whose assignment AssignmentsManager cannot find yields
            // null instead of a row.
            if(AssignmentsManager.Instance.GetAssignment(assignmentId) == null) {
                return null;
            }

            var item = ScrollRect.content.InstantiateAndPrepare(AssignmentNotificationItemPrefab, false, diContainer);
            item.Initialize((DataNotification<AssignmentData>)data);
            return item;
        } else if(data is DataNotification<TeacherInvitationData>) {

            var item = ScrollRect.content.InstantiateAndPrepare(TeacherInvitationNotificationItemPrefab, false, diContainer);
            DataNotification<TeacherInvitationData> invitationData
                = (DataNotification<TeacherInvitationData>)data;

            // a teacher and instrument already seen in an earlier invitation means this one was rejected or removed
            item.WasRejectedOrRemoved = !teachersInInvites.Add(invitationData.Data.TeacherId + "_" + invitationData.Data.Instrument.ApiString());
            item.Initialize(invitationData);
            return item;
        } else if(data is DataNotification<NewsData>) {
            var item = ScrollRect.content.InstantiateAndPrepare(NewsNotificationItemPrefab, false, diContainer);
            item.Initialize((DataNotification<NewsData>)data);
            return item;
        } else if(data is DataNotification<FollowedBackData>) {
            var item = ScrollRect.content.InstantiateAndPrepare(NewFollowerNotificationItemPrefab, false, diContainer);
            item.Initialize((DataNotification<FollowedBackData>)data);
            return item;
        } else if(data is DataNotification<FriendLevelUpData>) {
            var item = ScrollRect.content.InstantiateAndPrepare(FriendLevelUpNotificationItemPrefab, false, diContainer);
            item.Initialize((DataNotification<FriendLevelUpData>)data);
            return item;
        } else if(data is DataNotification<HighscoreBeatenData>) {
            var item = ScrollRect.content.InstantiateAndPrepare(BeatenHighScoreNotificationItemPrefab, false, diContainer);
            item.Initialize((DataNotification<HighscoreBeatenData>)data);
            return item;
        } else if(data is DataNotification<ChallengeData>) {
            var item = ScrollRect.content.InstantiateAndPrepare(PlayChallengeNotificationItemPrefab, false, diContainer);
            item.Initialize((DataNotification<ChallengeData>)data);
            return item;
        } else if(data is DataNotification<FollowingListData>) {
            var item = ScrollRect.content.InstantiateAndPrepare(FollowingListNotificationItemPrefab, false, diContainer);
            item.Initialize((DataNotification<FollowingListData>)data);
            return item;
        } else if(data is DataNotification<PaymentErrorData>) {
            var item = ScrollRect.content.InstantiateAndPrepare(PaymentErrorNotificationItemPrefab, false, diContainer);
            item.Initialize((DataNotification<PaymentErrorData>)data);
            return item;
        }
        // Any notification type not matched above is rejected with an exception, so a new type
        // needs its own branch and prefab.
        throw new System.ArgumentException("Invalid Notification model sent as parameter.");
    }

    protected override void ShowNoResults() {
        // Shows or hides the NoNotifications fader as the base list reports empty or non-empty
        // results.
        NoNotifications.Show();
    }

    protected override void HideNoResults() {
        NoNotifications.Hide();
    }
}
