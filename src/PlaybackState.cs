/// <summary>
/// Playback states, with separate paused states for step mode and phrases.
/// </summary>
public enum PlaybackState { NotLoaded, Buffering, Playing, Paused, PausedForStepMode, PausedForPhrase, ReachedEnd }
