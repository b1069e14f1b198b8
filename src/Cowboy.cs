/// <summary>
/// Cowboy preset: nominal gain 1 to 2, calibrated gain 0.05 to 0.075, highpass starting at 370,
/// lowpass at 8000.
/// </summary>
public class Cowboy : AmpPreset
{
    public Cowboy() : base("Cowboy",
        new CrossScaledValue(1,2),
        new CrossScaledValue(0,0.05f),
        new CrossScaledValue(0.05f,0.075f),
        new CrossScaledValue(0f,0.2f),
        new CrossScaledValue(300, 700, 370),
        new CrossScaledValue(2500, 10000, 8000))
    {}
}
