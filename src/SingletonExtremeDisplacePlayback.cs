/// <summary>
/// The scene's one playback of the extreme-displacement effect, bound with its interfaces in the
/// MainMenu scene; the kept files call none of its members yet.
/// </summary>
public class SingletonExtremeDisplacePlayback
{
}
