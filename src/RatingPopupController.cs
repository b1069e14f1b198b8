/*
 * Decides whether to open the rating menu for a song, at most once per day number per item and
 * profile. TryShowForSong checks the song's eligibility. TryShow then opens the menu only if the
 * song is eligible and the stored day of month differs from today's, and it records today in
 * PlayerPrefs.
 */
using System;
using UnityEngine;

public static class RatingPopupController
{
	public const float MinRatingCountForSongs = 20f;

	public const float MinRatingCountForSyllabusSongs = 50f;

	private const string LatestRatingDayKeyPrefix = "LatestRatingDay_";

	public static bool TryShowForSong(Song song, string source, Action onDone = null)
	{
		return RatingPopupController.TryShow(song, source, onDone, RatingPopupController.ShouldAskForRating(song));
	}

	private static bool ShouldAskForRating(Song song)
	{
		// Ask only non-owners, only while the song has fewer than 20 ratings (50 for syllabus
		// songs), and only when the user has not rated it (0).
		return (!song.CurrentUserIsOwner && song.SongMeta.RatingsCount.Value < ((!song.IsFromSyllabus) ? 20f : 50f) && RatingRepository.GetRating(song) == 0);
	}

	private static bool TryShow(IRateable rateable, string source = null, Action onDone = null, bool shouldShow = true)
	{
		string text = rateable.GetApiIdentifier();

		if (RatingPopupController.GetLatestRatingDay(text) != DateTime.Now.Day && shouldShow)
		{
			RatingMenuPage.Show(rateable, source, onDone);
			RatingPopupController.SetLatestRatingDay(text);
		}
		else if (onDone != null)
		{
			onDone();
		}
		// Returns eligibility rather than whether the menu opened, so an eligible song already
		// shown today still returns true.
		return shouldShow;
	}

	private static int GetLatestRatingDay(string ratingKey)
	{
		return PlayerPrefs.GetInt(RatingPopupController.GetLatestRatingDayKey(ratingKey), 0);
	}

	private static void SetLatestRatingDay(string ratingKey)
	{
		PlayerPrefs.SetInt(RatingPopupController.GetLatestRatingDayKey(ratingKey), DateTime.Now.Day);
		PlayerPrefs.Save();
	}

	private static string GetLatestRatingDayKey(string ratingKey)
	{
		// The key joins the prefix, the current profile Id and the rateable identifier, so each
		// profile keeps its own day per item.
		return string.Format("{0}{1}_{2}", "LatestRatingDay_", SingletonBehaviour<ProfileManager>.Instance.Current.Id, ratingKey);
	}
}
