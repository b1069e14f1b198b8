/*
 * Builds cover image URLs for song tags under the CloudFront base URL, and picks one genre tag
 * from a list of tag names.
 */
using System.Collections.Generic;

public static class CloudTagCoverImageSnapshot
{
	public enum GenreTag
	{
		Rock,
		Pop,
		Blues,
		Country,
		Classical,
		Exercise,
		Alternative,
		Ballad,
		Bluegrass,
		Celtic,
		Chill,
		Cinematic,
		Electronic,
		Expert,
		Folk,
		Funk,
		Fusion,
		Holidays,
		Indie,
		Jazz,
		Latin,
		Metal,
		Progressive,
		Punk,
		Reggae,
		Roots,
		Shred,
		Soul,
		Theory,
		Traditional,
		World
	}

	public static string GetPrivarenSongTagCoverImageUrl()
	{
		return string.Format("{0}/tag-cover-images/tag_privaren_song.png", ApiAddresses.CloudFrontBaseUrl);
	}

	public static string GetGenreTagCoverImageUrl(GenreTag Tag)
	{
		// The enum name is lowercased, so Bluegrass gives
		// "{base}/tag-cover-images/tag_bluegrass.png".
		return string.Format("{0}/tag-cover-images/tag_{1}.png", ApiAddresses.CloudFrontBaseUrl, Tag.ToString().ToLower());
	}

	/// <summary>
	/// Falls back to Rock when the list is null or empty or when no name matches.
	/// </summary>
	public static GenreTag GetGenreTag(List<string> GenreTagNames)
	{
		if (GenreTagNames == null || GenreTagNames.Count <= 0)
		{
			return GenreTag.Rock;
		}
		// Because the names are tried in shuffled order, a list with several valid genres can give
		// a different result on each call.
		IListExtensions.Shuffle(GenreTagNames);
		foreach (string GenreTagName in GenreTagNames)
		{
			try
			{
				// Parsing ignores case, and names outside the enum throw and are skipped.
				// Enum.Parse also accepts numeric strings, so "3" gives Country.
				GenreTag result = (GenreTag)System.Enum.Parse(typeof(GenreTag), GenreTagName, true);
				return result;
			}
			catch
			{
			}
		}
		return GenreTag.Rock;
	}
}
