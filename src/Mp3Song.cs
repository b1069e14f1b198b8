/// <summary>
/// A backing track that is an audio file of its own (downloaded and decoded): a song with such a
/// track contains audio, so no synthesized background tracks play with it. The player plays a
/// clone of AudioFile; disposing the song releases the file and then runs the cleanup (e.g.
/// deleting a decoded temporary file).
/// </summary>
public class Mp3Song : BackingTrackSong
{
    private System.Action cleanupAction;

    public Mp3Song(NativeAudioFile audioFile, System.Action cleanupAction = null)
    {
        AudioFile = audioFile;
        this.cleanupAction = cleanupAction;
    }

    public NativeAudioFile AudioFile { get; set; }

    /// <summary>The audio file's length (zero once the song is disposed).</summary>
    public override System.TimeSpan Duration
    {
        get { return AudioFile != null ? AudioFile.Duration : System.TimeSpan.Zero; }
    }

    public override void Dispose()
    {
        if (AudioFile != null)
        {
            AudioFile.Dispose();
            AudioFile = null;
        }
        if (cleanupAction != null)
        {
            cleanupAction();
            cleanupAction = null;
        }
    }
}
