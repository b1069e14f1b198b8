/// <summary>
/// Base class with an instrument filter in the constructor.
/// Instrument::Turing is not supported from the game.
/// </summary>
public class InstrumentPath : DeepLinkPath
{
    public InstrumentPath(string instrumentName)
    {
        // Unparsed names become None, for which no switch happens.
        Instrument = instrumentName.ToEnum(Instrument.None);
    }

    public InstrumentPath()
    {
        // Without a name the current instrument is used, so following does nothing.
        Instrument = ProfileManager.CurrentInstrument;
    }

    public Instrument Instrument { get; protected set; }

    public override void Follow(string origin)
    {
        SwitchInstrumentIfNeeded(Instrument);
    }
}
