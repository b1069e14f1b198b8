/// <summary>
/// Plain data for one break-out enemy: beat duration, strength and angle.
/// </summary>
public class BreakOutEnemy
{
    public int BeatDuration { get; set; }
    public float Strength { get; set; }
    public float Angle { get; set; }
}
