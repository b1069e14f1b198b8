/// <summary>
/// YouTube player states with fixed integer values; unstarted is −1, cued is 5.
/// </summary>
public enum YouTubePlayerState : int {
    UnStarted = -1,
    Ended = 0,
    Playing = 1,
    Paused = 2,
    Buffering = 3,
    VideoCued = 5
}
