/// <summary>
/// Provides the MIDI runtime to the app. The ProjectContext makes the one instance at install
/// (NonLazy), before anything asks for it; the kept files call none of its members yet.
/// </summary>
public class MidiRuntimeProvider
{
}
