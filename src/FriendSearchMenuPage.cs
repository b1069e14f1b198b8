/*
 * When editing of the search field ends, focus leaves the field and its text goes to the friend
 * search list, which ignores unchanged phrases.
 */
using UnityEngine;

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
