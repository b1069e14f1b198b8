/*
 * Menu page that, on opening, fills its list view with the Following list and reports the screen
 * view to analytics.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

using P31RestKit;

using Json = JsonFx.Json.JsonReader;

public class FollowingMenuPage : TopMenuPage<FollowingMenuPage> {
    public FriendListView FriendListView;

    protected override void Open() {
        base.Open();
        FriendListView.Show(FriendListType.Following);
        AnalyticsHelper.MenuScreenViewed("Following");
    }
}
