/*
 * Every show or hide request for the song overview and song outcome screens goes through here to
 * one of two page sets. The setting is read on each call: when it is on, the combined
 * SongOverviewAndEndMenuPage is used; when it is off, the separate SongOverviewMenuPage and
 * SongEndMenuPage are used. A show and its later hide need the same setting value, or the hide
 * reaches the other page.
 */
using Evaluation;
using UnityEngine;

public static class EndScreenManagerSwitcher
{
    private static bool ShouldUseNewScreen
    {
        get { return VariableDeclarations.Engagement.SongOverviewAndEndMenu.Value; }
    }
    
    public static void ShowOverview(SongTask songTask)
    {
        if (ShouldUseNewScreen)
            SongOverviewAndEndMenuPage.ShowOverview(songTask);
        else
            SongOverviewMenuPage.Show(songTask);
    }

    public static void ShowOverview(SongData song, string source, bool openedFromPublicProfile = false)
    {
        if (ShouldUseNewScreen)
            SongOverviewAndEndMenuPage.ShowOverview(song, source);
        else
        {
            SongOverviewMenuPage.Show(song, source);
            // Only the separate overview page keeps the public-profile flag; the combined page
            // never receives openedFromPublicProfile.
            MenuPage<SongOverviewMenuPage>.Instance.OpenedFromPublicProfile = openedFromPublicProfile;
        }
    }
    
    public static void ShowOutcome(SongData song, ExerciseData exercise, int? part = null)
    {
        if (ShouldUseNewScreen)
            SongOverviewAndEndMenuPage.ShowOutcome(song, exercise, part);
        else
            SongEndMenuPage.Show(song, exercise, part);
    }

    public static void HideOverview()
    {
        if (ShouldUseNewScreen)
            SongOverviewAndEndMenuPage.Hide();
        else
            SongOverviewMenuPage.Hide();
    }

    public static void HideOutcome()
    {
        if (ShouldUseNewScreen)
            SongOverviewAndEndMenuPage.Hide();
        else
            SongEndMenuPage.Hide();
    }
}
