public class FollowerMenuPage : TopMenuPage<FollowerMenuPage>
{
    public FriendListView FriendListView;

    protected override void Open()
    {
        base.Open();
        // Shows the followers list; the string passed to bRVOJXA.MVGWWLe names the same list.
        FriendListView.Show(FriendListType.Followers);
        bRVOJXA.MVGWWLe("Followers");
        ZTLSOKe.FQHZfef();
    }
}
