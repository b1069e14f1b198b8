using System;
using System.Collections.Generic;

/// <summary>
/// The stars the player has per song (one entry a segment), as the signed-in profile's syllabus data
/// holds them under "songs" ({"name": {"0": {"stars": 3}, …}}). ProfileManager loads it with each
/// profile and, when saving progress, sends the songs reported as changed since the load.
/// </summary>
public static class SongProgress
{
    private static readonly Dictionary<string, int[]> stars = new Dictionary<string, int[]>();
    private static readonly List<string> changed = new List<string>();

    /// <summary>Loads the stars of the given profile (none for no profile); nothing is changed after a load.</summary>
    public static void SetProfile(Profile profile)
    {
        stars.Clear();
        changed.Clear();
        if (profile == null || profile.CurrentSyllabusData == null)
        {
            return;
        }

        DictionaryData songs = profile.CurrentSyllabusData.GetChild("songs");
        if (songs == null)
        {
            return;
        }

        foreach (string name in new List<string>(songs.Keys))
        {
            DictionaryData segments = songs.GetChild(name);
            if (segments == null)
            {
                continue;
            }

            var values = new List<int>();
            for (int i = 0; segments.ContainsKey(i.ToString()); i++)
            {
                DictionaryData segment = segments.GetChild(i.ToString());
                values.Add(segment == null ? 0 : segment.GetInt("stars", 0));
            }
            stars[name] = values.ToArray();
        }
    }

    /// <summary>The songs whose stars changed since the profile was loaded.</summary>
    public static List<string> GetChangedPlayables()
    {
        return new List<string>(changed);
    }

    /// <summary>The stars of each segment of the song; empty when the song has none.</summary>
    public static int[] GetStars(string playableName)
    {
        int[] values;
        return playableName != null && stars.TryGetValue(playableName, out values) ? (int[])values.Clone() : new int[0];
    }

    /// <summary>The stars of each of the song's parts, partCount of them; 0 for a part with none.</summary>
    public static int[] GetStars(string playableName, int partCount)
    {
        var values = new int[Math.Max(partCount, 0)];
        for (int part = 0; part < values.Length; part++)
        {
            values[part] = GetPartStars(playableName, part);
        }
        return values;
    }

    /// <summary>The stars of one part (segment) of the song; 0 when it has none.</summary>
    public static int GetPartStars(string playableName, int part)
    {
        int[] values;
        return playableName != null && stars.TryGetValue(playableName, out values) && part >= 0 && part < values.Length ? values[part] : 0;
    }
}
