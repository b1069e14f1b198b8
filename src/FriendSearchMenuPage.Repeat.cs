/// <summary>
/// When search editing ends, drops input focus and passes the entered text to FriendSearchListView
/// as a search.
/// </summary>
public class FriendSearchMenuPage : SearchMenuPage<FriendSearchMenuPage>
{
    public FriendSearchListView FriendSearchListView;

    public override void OnSearchEndEdit()
    {
        base.OnSearchEndEdit();

        InputField.SetFocus(false);
        FriendSearchListView.Search(InputField.text);
    }
}
