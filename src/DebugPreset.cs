/// <summary>
/// Debug preset with the Cowboy filter ranges; nominal gain 0.001 to 0.1 and calibrated volume up
/// to 0.6.
/// </summary>
public class DebugPreset : AmpPreset
{
    public DebugPreset() : base("Debug",
        new CrossScaledValue(0.001f,0.1f),
        new CrossScaledValue(0,0.1f),
        new CrossScaledValue(0.01f, 0.02f),
        new CrossScaledValue(0f,0.6f),
        new CrossScaledValue(300, 700, 370),
        new CrossScaledValue(2500, 10000, 8000))
    {}
}
