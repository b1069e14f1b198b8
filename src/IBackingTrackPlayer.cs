/// <summary>
/// The role of the player of a song's backing track (BackingTrackPlayer declares it); no member is
/// called through it.
/// </summary>
public interface IBackingTrackPlayer
{
}
