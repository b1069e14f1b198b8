/// <summary>
/// The MainMenu scene's one tuner connection state: bound as ITunerConnectionState for everyone and as
/// itself only for MainGameplayController and TunerHistory; the kept files call none of its members yet.
/// </summary>
public class TunerConnectionState : ITunerConnectionState
{
}
