/*
 * Builds cover image URLs for song tags from the CloudFront base address, and picks a random tag
 * from a list of names. Names that don't parse as a SongTag are skipped, and Rock is the fallback
 * when no name parses.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class SongTagCovers
{
    public static string GetDefaultTagCoverImageUrl()
    {
        return string.Format("{0}/tag-cover-images/tag_privaren_song.png", (object)ApiAddresses.CloudFrontBaseUrl);
    }

    public static string GetTagCoverImageUrl(SongTag tag)
    {
        // The enum name is lowercased, so Bluegrass gives ".../tag_bluegrass.png".
        return string.Format("{0}/tag-cover-images/tag_{1}.png", (object)ApiAddresses.CloudFrontBaseUrl, (object)tag.ToString().ToLower());
    }

    public static SongTag GetRandomTag(List<string> tagNames)
    {
        if (tagNames == null || tagNames.Count <= 0)
        {
            return SongTag.Rock;
        }
        // The list passed in is shuffled before scanning, so the first name that parses in
        // shuffled order is returned.
        IListExtensions.Shuffle<string>(tagNames);
        using (List<string>.Enumerator enumerator = tagNames.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                try
                {
                    // Parsing ignores case, so "jazz" yields Jazz. A name that fails to parse
                    // throws, and the empty catch moves on to the next name. Enum.Parse also
                    // accepts numeric strings such as "3", which gives Country.
                    return (SongTag) System.Enum.Parse(typeof (SongTag), enumerator.Current, true);
                }
                catch
                {
                }
            }
        }
        return SongTag.Rock;
    }

    public enum SongTag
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
        World,
    }
}
