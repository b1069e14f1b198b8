using System;
using UniRx;

/// <summary>
/// The giving of a song rating: work that must follow it waits until the rating page is closed.
/// </summary>
public static class SongRatingGiver
{
    /// <summary>Runs action now when no rating is being given, else once the rating page has closed.</summary>
    public static void PostRoutine(Action action)
    {
        if (!MenuPage<RatingMenuPage>.Visible.Value)
        {
            action();
            return;
        }
        MenuPage<RatingMenuPage>.Visible.Where(visible => !visible).First().Subscribe(_ => action());
    }
}
