public class FollowerMenuPage : TopMenuPage<FollowerMenuPage>
{
    public FriendListView FriendListView;

    protected override void Open()
    {
        base.Open();
        // Shows the followers list; the string passed to bRVOJXA.MenuScreenViewed names the same list.
        FriendListView.Show(FriendListType.Followers);
        bRVOJXA.MenuScreenViewed("Followers");
        ZTLSOKe.FQHZfef();
    }
}
