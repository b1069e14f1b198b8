/// <summary>
/// Can take over what happens when playback passes the end of the playback range; while it does,
/// the gameplay's own end handling (the song end screen, the practice-mode restart) is skipped.
/// </summary>
public interface IPlaybackRangeEndHandler
{
    bool ShouldOverrideEndHandling();
}
