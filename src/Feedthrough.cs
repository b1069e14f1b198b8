/// <summary>
/// Preset without filters whose output level is the product of the last gain and the raw, unsquared
/// volume. AdjustGain still squares and scales first: gain 2 with volume 0.5 gives 1. SetPreset
/// only calls EnableFeedthrough(false).
/// </summary>
public class Feedthrough : AmpPreset
{
    private float gain, volume;

    public Feedthrough() : base("Clean",
        new CrossScaledValue(1,10),
        new CrossScaledValue(0,3),
        new CrossScaledValue(1,3,2),
        new CrossScaledValue(1,3,2))
    {}

    public override void AdjustVolume(float newVolume)
    {
        RelativeVolume = newVolume;
        SetVolume(newVolume);
    }

    protected override void SetGain(float value) { gain = value; AudioEffectsManager.Volume = gain * volume; }
    protected override void SetVolume(float value) { volume = value; AudioEffectsManager.Volume = gain * volume; }

    public override void SetPreset()
    {
        AudioEffectsManager.EnableFeedthrough(false);
    }
}
