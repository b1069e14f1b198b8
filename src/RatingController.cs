using System;

/// <summary>
/// The rating gate a page passes on its way out: a song the player has not rated yet opens the rating
/// page first, and the page goes on when that closes; a rated one goes on at once.
/// </summary>
public static class RatingController
{
    public static void CloseRatingGate(IRateable model, string source, Action onClosed)
    {
        if (RatingRepository.GetRating(model) > 0)
        {
            onClosed();
            return;
        }
        RatingMenuPage.Show(model, source, onClosed);
    }
}
