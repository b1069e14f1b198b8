public class InstrumentFollower : Follower
{
    public Instrument Instrument { get; protected set; }

    public InstrumentFollower(string instrument)
    {
        // Unparsable names become None, which SwitchInstrumentIfNeeded treats as no switch.
        Instrument = instrument.ToEnum(Instrument.None);
    }

    public InstrumentFollower()
    {
        Instrument = ProfileManager.CurrentInstrument;
    }

    public override void Follow()
    {
        SwitchInstrumentIfNeeded(Instrument);
    }
}
