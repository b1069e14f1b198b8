/// <summary>The kind of instrument the player says they troubleshoot the input of.</summary>
public enum TroubleshootInstrumentType
{
    Acoustic,
    Electric,
    MIDI
}
