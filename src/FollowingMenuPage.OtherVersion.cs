public class FollowingMenuPage : TopMenuPage<FollowingMenuPage>
{
    public FriendListView FriendListView;

    protected override void Open()
    {
        base.Open();
        // Shows the following list; the string passed to bRVOJXA.MenuScreenViewed names the same list.
        FriendListView.Show(FriendListType.Following);
        bRVOJXA.MenuScreenViewed("Following");
        ZTLSOKe.FQHZfef();
    }
}
