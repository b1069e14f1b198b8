/// <summary>
/// Plain data for one break-out power-up: its strength and angle.
/// </summary>
public class BreakOutPowerUp
{
    public float Strength { get; set; }
    public float Angle { get; set; }
}
