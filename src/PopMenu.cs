/// <summary>
/// Pop preset: nominal gain 0.01 to 0.05, calibrated volume up to 0.6, highpass starting at 60,
/// lowpass at 6000.
/// </summary>
public class PopMenu : AmpPreset
{
    public PopMenu() : base("Pop Amp",
        new CrossScaledValue(0.01f,0.05f),
        new CrossScaledValue(0,3f),
        new CrossScaledValue(0.01f, 0.02f),
        new CrossScaledValue(0f,0.6f),
        new CrossScaledValue(50, 100, 60),
        new CrossScaledValue(2500, 6000, 6000))
    {}
}
