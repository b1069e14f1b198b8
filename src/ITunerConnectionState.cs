/// <summary>
/// The state of the tuner's connection as every consumer of the MainMenu scene sees it; the kept files
/// call none of its members yet.
/// </summary>
public interface ITunerConnectionState
{
}
