/// <summary>
/// The backing track of an interactive video song: the video plays as the song's backing track
/// (an outside player, as any deck source), on the video player that the view showing it hands
/// over later (VoiceBlocks puts one before its camera).
/// </summary>
public class InteractiveVideoBackingTrack : DeckSourceSong
{
    public InteractiveVideoBackingTrack(VideoPlaybackSource video)
        : base(video)
    {
        DeferredPlaybackSource = video;
    }

    /// <summary>The video source, waiting for the player it is shown on.</summary>
    public VideoPlaybackSource DeferredPlaybackSource { get; private set; }
}
