/*
 * Pages through the friend list of one FriendListType, asking FriendManager for PageSize profiles
 * at offset nextSkip and taking the next offset from each reply. A negative offset stops further
 * requests, and any successful follow toggle reloads the list.
 */
using UnityEngine.UI;

public class FriendListView : PagedListView<FriendListRow, FriendProfile>
{
    public Fader NoResults;

    private FriendListType friendListType;
    private int nextSkip;

    public override void ShowMore()
    {
        if (nextSkip < 0)
        {
            return;
        }

        base.ShowMore();

        FriendManager.GetFriendsFor(friendListType, nextSkip, PageSize, ShowMoreFinished);
    }

    private void ShowMoreFinished(FriendManager.FriendsList users)
    {
        if (users != null)
        {
            nextSkip = users.NextSkip;
        }

        // A null reply keeps the old offset; more items are signalled only while the offset is
        // positive.
        ShowItems(users == null ? null : users.Profiles, nextSkip > 0);

        if (nextSkip <= 0)
        {
            FinishedGettingItems();
        }
    }

    public void Show(FriendListType type)
    {
        friendListType = type;

        Reload();

        // Removing first keeps repeated Show calls from adding Reload twice.
        FriendManager.FriendToggled -= Reload;
        FriendManager.FriendToggled += Reload;
    }

    public override void Reload()
    {
        nextSkip = 0;

        base.Reload();
    }

    protected override void ShowNoResults()
    {
        NoResults.Show();
    }

    protected override void HideNoResults()
    {
        NoResults.Hide();
    }

    protected virtual void FinishedGettingItems()
    {
    }
    private void OnDestroy()
    {
        FriendManager.FriendToggled -= Reload;
    }
}
