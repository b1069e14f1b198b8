/// <summary>
/// The playback side of the song: the audio track that plays it, made on first use on the
/// song's own GameObject, and the backing track player a controller hands it.
/// </summary>
public partial class ExerciseSong
{
    public BackingTrackPlayer backingTrackPlayer;

    private ExerciseAudioTrack exerciseAudioTrack;

    public ExerciseAudioTrack GetExerciseAudioTrack()
    {
        if (exerciseAudioTrack == null)
        {
            exerciseAudioTrack = gameObject.AddComponent<ExerciseAudioTrack>();
            exerciseAudioTrack.SetExerciseSongForMetaData(this);
        }
        return exerciseAudioTrack;
    }

    /// <summary>Plays the audio track from where it is.</summary>
    public void Play(bool smoothFadeIn)
    {
        GetExerciseAudioTrack().Play(smoothFadeIn);
    }

    /// <summary>Moves the audio track to the start of the part being played (a phrase, or the playback range), evaluation reset.</summary>
    public void ResetPlaybackPosition()
    {
        GetExerciseAudioTrack().SeekPlaybackPosition(ActivePlaybackRange.Start, true, true);
    }

    /// <summary>Plays the song from the start of its playback range.</summary>
    public void StartSong()
    {
        ResetPlaybackPosition();
        Play(false);
    }
}
