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
}
