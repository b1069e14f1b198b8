using UnityEngine;

public static class SongTools
{
    /// <summary>
    /// Returns true if the song is hosted on Youtube
    /// </summary>
    /// <param name="songData">Song to check</param>
    /// <returns>True if song is hosted on Youtube</returns>
    public static bool UsesYoutubeVideo(this Song songData)
    {
        // A null song or audio link counts as not YouTube.
        if (songData == null || songData.SongAudioLink == null)
        {
            return false;
        }

        return songData.SongAudioLink.AudioUrlType == SongAudioLink.AudioLinkType.YouTube;
    }

    /// <summary>
    /// Return true if song is a tutorial video
    /// </summary>
    /// <param name="songData">Song to check</param>
    /// <returns>true if song is a tutorial video</returns>
    public static bool UsesVideo(this Song songData)
    {
        if (songData == null || songData.SongAudioLink == null)
        {
            return false;
        }

        return songData.SongAudioLink.AudioUrlType == SongAudioLink.AudioLinkType.InteractiveVideo;
    }

    /// <summary>
    /// Needs an instrument valid for the chord trainer, the pre-song chord trainer setting on, no
    /// alternative tuning, and level 1 or higher. There is no null check on the song.
    /// </summary>
    public static bool IsChordTrainer(this Song songData)
    {
        if (!songData.Instrument.IsValidForChordTrainer())
            return false;

        if (GameSettings.PreSongChordTrainer == false)
            return false;

        if (songData.IsSongInWeirdTuning() == true)
            return false;

        // Level 0 or below never gets the chord trainer.
        return songData.Level >= 1;
    }
}
