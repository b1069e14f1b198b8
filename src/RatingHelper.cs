/*
 * Decides whether to show the rating page for a song and opens it. A song is eligible when the
 * player does not own it, has not rated it yet and it has fewer ratings than the threshold. An
 * eligible item is shown at most once per day number, kept in PlayerPrefs per profile and API
 * identifier.
 */
using System;

/// <summary>
/// Extra methods atop IRateable.
/// </summary>
public static class RatingHelper
{
    public const float MinRatingCountForSongs = 20f;
    public const float MinRatingCountForSyllabusSongs = 50f;

    const string LatestRatingDayKeyPrefix = "LatestRatingDay_";


    public static bool TryShowSongRating(Song song,
                               string source, Action onClosed = null)
    {
        return TryShowRating(song, source,
            onClosed, ShouldAskForSongRating(song));
    }

    static bool ShouldAskForSongRating(Song song)
    {
        // A syllabus song with 30 ratings is under its limit of 50 and can be asked about; a
        // regular song with 30 is past its limit of 20.
        return !((song.CurrentUserIsOwner) ||
                 ((song.SongMeta.RatingsCount.Value >= (song.IsFromSyllabus
                                                               ? MinRatingCountForSyllabusSongs
                                                               : MinRatingCountForSongs))) ||
                 (RatingRepository.GetRating(song) != 0));
    }

    static bool TryShowRating(IRateable rateable,
                       string source = null, Action onClosed = null, bool showRating = true)
    {
        var rateableidentifier = rateable.GetApiIdentifier();
        // Only the day of the month is stored, so an item shown on the 5th is skipped whenever the
        // current day is also the 5th; the stored default of 0 never equals a real day, so the
        // first prompt passes.
        if (GetLatestRatingDay(rateableidentifier) != DateTime.Now.Day && showRating)
        {
            RatingMenuPage.Show(rateable, source, onClosed);
            SetLatestRatingDay(rateableidentifier);
        }
        else if (onClosed != null) onClosed();

        // The result reports eligibility, not whether the page actually opened.
        return showRating;
    }

    static int GetLatestRatingDay(string rateableIdentifier)
    {
        return UnityEngine.PlayerPrefs.GetInt(GetLatestRatingDayKey(rateableIdentifier), 0);
    }

    static void SetLatestRatingDay(string rateableIdentifier)
    {
        UnityEngine.PlayerPrefs.SetInt(GetLatestRatingDayKey(rateableIdentifier), DateTime.Now.Day);
        UnityEngine.PlayerPrefs.Save();
    }

    static string GetLatestRatingDayKey(string rateableIdentifier)
    {
        // The key holds the current profile's id, so each profile has its own daily record.
        return string.Format("{0}{1}_{2}", LatestRatingDayKeyPrefix, SingletonBehaviour<ProfileManager>.Instance.Current.Id,
            rateableIdentifier);
    }
}
