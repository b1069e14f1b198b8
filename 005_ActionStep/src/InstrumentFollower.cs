public class InstrumentFollower : Follower
{
    public Instrument Instrument { get; protected set; }

    public InstrumentFollower(string instrument)
    {
        // Unparsable names become Null, which SwitchInstrumentIfNeeded treats as no switch.
        Instrument = instrument.ToEnum(Instrument.Null);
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
