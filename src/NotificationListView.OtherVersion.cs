/*
 * Paged list of notification rows drawn from NotificationManager.News. Each page takes the next
 * slice of News, and GetItem picks the row prefab by the model's data type, instantiates it under
 * the scroll content and initializes it. An assignment notification whose assignment can't be
 * found yields null instead of a row, and unknown types throw. Teacher invitations are tracked by
 * teacher and instrument, so every later row for the same pair is flagged as rejected or removed.
 * Reload clears that tracking together with the paging offset.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotificationListView : PagedListView<NotificationItem, IModel>
{
    public Fader NoNotifications;

    public NewsNotificationItem NewsNotificationItemPrefab;
    public AssignmentNotificationItem AssignmentNotificationItemPrefab;
    public TeacherInvitationNotificationItem TeacherInvitationNotificationItemPrefab;
    public BeatenHighScoreNotificationItem BeatenHighScoreNotificationItemPrefab;
    public PlayChallengeNotificationItem PlayChallengeNotificationItemPrefab;
    public NewFollowerNotificationItem NewFollowerNotificationItemPrefab;
    public FriendLevelUpNotificationItem FriendLevelUpNotificationItemPrefab;
    public FollowingListNotificationItem FollowingListNotificationItemPrefab;

    /// <summary>
    /// Index into News where the next page starts; each ShowMore advances it and Reload resets it.
    /// </summary>
    private int nextSkip;

    /// <summary>
    /// Keys are TeacherId + "_" + the instrument's API string, one for each invitation already
    /// turned into a row.
    /// </summary>
    private HashSet<string> teachersInInvites = new HashSet<string>(); 

    protected override void Awake()
    {
        base.Awake();
        // Calls the base implementation directly rather than this class's override, so no slice of
        // News is taken here and nextSkip stays zero.
        base.ShowMore();
    }

    public override void ShowMore()
    {
        // Example: with PageSize 10, 25 news items and nextSkip 20, 25 > 30 is false, so pageSize
        // is 5 and GetRange(20, 5) shows the last items. With 30 items the page is a full 10 and
        // there is nothing more to load.
        bool hasMoreItems = NotificationManager.News.Count > nextSkip + PageSize;
        int pageSize = hasMoreItems ? PageSize : NotificationManager.News.Count - nextSkip;

        base.ShowMore();
        ShowItems(NotificationManager.News.GetRange(nextSkip, pageSize), hasMoreItems);

        nextSkip += pageSize;
    }

    public override void Reload()
    {
        nextSkip = 0;
        teachersInInvites.Clear();
        base.Reload();
    }

    protected override NotificationItem GetItem(IModel model)
    {
        if (model is NotificationModel<AddedAssignmentData>)
        {
            string assignmentId = (model as NotificationModel<AddedAssignmentData>).Data.AssignmentId;
            // Returns null rather than a row when the assignments manager does not know the
            // assignment.
            if (SingletonBehaviour<AssignmentsManager>.Instance.GetAssignment(assignmentId) == null)
            {
                return null;
            }

            AssignmentNotificationItem item = ScrollRect.content.InstantiateAndPrepare(AssignmentNotificationItemPrefab) as AssignmentNotificationItem;
            item.Initialize(model as NotificationModel<AddedAssignmentData>);

            return item;
        }
        else if (model is NotificationModel<TeacherInvitationData>)
        {
            TeacherInvitationNotificationItem item = ScrollRect.content.InstantiateAndPrepare(TeacherInvitationNotificationItemPrefab) as TeacherInvitationNotificationItem;
            NotificationModel<TeacherInvitationData> notification = model as NotificationModel<TeacherInvitationData>;
            // HashSet.Add returns false for a key already seen, so the first invitation for a
            // teacher and instrument in list order gets false and each later one gets true.
            item.WasRejectedOrRemoved = !teachersInInvites.Add(notification.Data.TeacherId + "_" + notification.Data.Instrument.ApiString());
            item.Initialize(notification);

            return item;
        }
        else if (model is NotificationModel<BasicNotificationData>)
        {
            NewsNotificationItem item = ScrollRect.content.InstantiateAndPrepare(NewsNotificationItemPrefab) as NewsNotificationItem;
            item.Initialize(model as NotificationModel<BasicNotificationData>);

            return item;
        }
        else if (model is NotificationModel<NewFollowerData>)
        {
            NewFollowerNotificationItem item = ScrollRect.content.InstantiateAndPrepare(NewFollowerNotificationItemPrefab) as NewFollowerNotificationItem;
            item.Initialize(model as NotificationModel<NewFollowerData>);

            return item;
        }
        else if (model is NotificationModel<FriendHasLeveledUpData>)
        {
            FriendLevelUpNotificationItem item = ScrollRect.content.InstantiateAndPrepare(FriendLevelUpNotificationItemPrefab) as FriendLevelUpNotificationItem;
            item.Initialize(model as NotificationModel<FriendHasLeveledUpData>);

            return item;
        }
        else if (model is NotificationModel<BeatenHighScoreNotificationData>)
        {
            BeatenHighScoreNotificationItem item = ScrollRect.content.InstantiateAndPrepare(BeatenHighScoreNotificationItemPrefab) as BeatenHighScoreNotificationItem;
            item.Initialize(model as NotificationModel<BeatenHighScoreNotificationData>);

            return item;
        }
        else if (model is NotificationModel<ChallengeGenericData>)
        {
            PlayChallengeNotificationItem item = ScrollRect.content.InstantiateAndPrepare(PlayChallengeNotificationItemPrefab) as PlayChallengeNotificationItem;
            item.Initialize(model as NotificationModel<ChallengeGenericData>);

            return item;
        }
        else if (model is NotificationModel<FollowingListNotificationData>)
        {
            FollowingListNotificationItem item = ScrollRect.content.InstantiateAndPrepare(FollowingListNotificationItemPrefab) as FollowingListNotificationItem;
            item.Initialize(model as NotificationModel<FollowingListNotificationData>);

            return item;
        }
        else
        {
            // Any model type not listed above ends here, so adding a notification type needs a new
            // branch and prefab field.
            throw new System.ArgumentException("Invalid Notification model sent as parameter.");
        }
    }

    protected override void ShowNoResults()
    {
        NoNotifications.Show();
    }

    protected override void HideNoResults()
    {
        NoNotifications.Hide();
    }
}
