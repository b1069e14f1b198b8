/// <summary>
/// Rock preset: nominal gain 1 to 30, calibrated 10 to 30, very small volume ranges, highpass
/// starting at 170, lowpass at 4000.
/// </summary>
public class RockMenu : AmpPreset
{
    public RockMenu() : base("Rock Amp",
        new CrossScaledValue(1,30),
        new CrossScaledValue(0,0.010f),
        new CrossScaledValue(10,30),
        new CrossScaledValue(0,0.006f),
        new CrossScaledValue(50, 300, 170),
        new CrossScaledValue(500, 63500, 4000))
    {}
}
