/// <summary>
/// Starts songs and lessons picked from a content tile, with the access rules of the song lists:
/// an allowed song opens its overview, a licensed one offers the licensed plan first, any other
/// locked song opens the shop.
/// </summary>
public static class ChallengeStatusHelper
{
    public static void PlaySong(Song song, string source, string unlockSource, fWQaNPB shop)
    {
        if (SongDataManager.IsUserAllowedToPlaySong(song))
        {
            SongOverviewMenuPage.Show(song, source);
        }
        else if (song.SongMeta.IsLicensed)
        {
            // Access is checked again after the page closes: the overview opens only once the song is playable.
            LicensedPremiumMenuPage.Show(unlocked =>
            {
                if (unlocked && SongDataManager.IsUserAllowedToPlaySong(song))
                {
                    SongOverviewMenuPage.Show(song, source);
                }
            }, null, null, null, unlockSource, LicensedPremiumMenuPage.Mode.UNLOCK);
        }
        else
        {
            shop.HGMGQKB(true, null, unlockSource);
        }
    }

    /// <summary>The lesson's song starts at once in practice mode, with the lesson's settings.</summary>
    public static void PlayFixAndPracticeLesson(FixAndPracticeLesson lesson)
    {
        var settings = lesson.CurrentSongTaskData;
        SongLoader.PlaySong(lesson.SongData, inPracticeMode: true,
            useGentleTimingTexts: settings != null && settings.UseGentleTimingTexts,
            isBallBouncingBeforeSongDisabled: settings != null && settings.IsBallBouncingBeforeSongDisabled,
            noteDurationVisualisationEnabled: settings != null && settings.IsNoteDurationVisualisationEnabled);
    }
}
