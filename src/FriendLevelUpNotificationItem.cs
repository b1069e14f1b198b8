/// <summary>
/// Row for a friend's level-up: loads that user's avatar, and clicking marks it read and opens the
/// follower page.
/// </summary>
public class FriendLevelUpNotificationItem : NotificationItemWithAvatar<FriendLevelUpData>
{
    protected override void Populate()
    {
        base.Populate();
        LoadAvatar(Notification.Data.LevelerUserId);
    }

    public override void OnClick()
    {
        base.OnClick();

        TopMenuPage<FollowerMenuPage>.Show();
    }
}
