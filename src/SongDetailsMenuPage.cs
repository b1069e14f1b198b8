/*
 * Builds this page's button bar after the base has populated and opened it. Chords and Fretmap are
 * added only when the current instrument supports them, followed by an expandable Leaderboards
 * group whose My Level entry depends on a feature toggle. Each handler hands ShowTab the matching
 * show method, so tab switching goes through its fade logic.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SongDetailsMenuPage : SongDetailsMenuBase<SongDetailsMenuPage>
{
    protected override void ShowInstance(SongData songData)
    {
        base.ShowInstance(songData);

        var items = new List<MenuButtonAction>();
        if (ProfileManager.CurrentInstrument.UsesChordMaps())
            items.Add(new OnClickMenuButtonAction("Chords", HandlechordClicked));
        if (ProfileManager.CurrentInstrument.MayUseTablature())
            items.Add(new OnClickMenuButtonAction("Fretmap", HandleFretmapClicked));

        var leaderboardItems = new List<OnClickMenuButtonAction>();
        if (FeatureToggles.UserLevelLeaderboard.IsEnabled)
            leaderboardItems.Add(new OnClickMenuButtonAction("My Level", HandleMyLevelClicked));
        leaderboardItems.Add(new OnClickMenuButtonAction("Global", HandleGlobalClicked));
        leaderboardItems.Add(new OnClickMenuButtonAction("Friends", HandleFriendsClicked));

        // The Leaderboards group is added whatever the instrument, and it always holds Global and
        // Friends.
        items.Add(new OnClickMenuExpandableButtonAction("Leaderboards", leaderboardItems.ToArray()));
        ButtonManager.ReplaceButtons(items.ToArray());
    }

    void HandlechordClicked()
    {
        ShowTab(ShowChords);
    }

    void HandleFretmapClicked()
    {
        ShowTab(ShowFretmap);
    }

    void HandleMyLevelClicked()
    {
        ShowTab(() => ShowLeaderboards(LeaderboardType.MyLevel));
    }

    void HandleGlobalClicked()
    {
        ShowTab(() => ShowLeaderboards(LeaderboardType.Global));
    }

    void HandleFriendsClicked()
    {
        ShowTab(() => ShowLeaderboards(LeaderboardType.Friends));
    }
}
