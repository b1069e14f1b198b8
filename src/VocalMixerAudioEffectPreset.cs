/*
 * Amp preset named "Vocal Mixer". SetGain and SetVolume each store their value and set
 * AudioEffectsManager.Volume to gain times volume, so a change to either rescales the output.
 */
using UnityEngine;

public class VocalMixerAudioEffectPreset : AmpPreset
{
    /// <summary>
    /// Both start at 0, so the output stays silent until gain and volume have both been set. For
    /// example, gain 2 and volume 0.5 give 1.0.
    /// </summary>
    private float EffectGain = 0f;
    private float OutputVolume = 0f;

    //VOCAL MIXER VOLUMES
    public VocalMixerAudioEffectPreset() : base(
        "Vocal Mixer",
        new CrossScaledValue(1.0f, 10.0f, 0.0f), new CrossScaledValue(0.0f, 3.0f, 0.0f), new CrossScaledValue(1.0f, 3.0f, 2.0f), new CrossScaledValue(1.0f, 3.0f, 2.0f), null, null)
    { }

    override public void AdjustVolume(float newVolume)
    {
        // Records the relative volume before applying it to the output.
        RelativeVolume = newVolume;
        SetVolume(newVolume);
    }

    override protected void SetGain(float value)
    {
        EffectGain = value;
        AudioEffectsManager.Volume = EffectGain * OutputVolume;
    }

    override protected void SetVolume(float value)
    {
        OutputVolume = value;
        AudioEffectsManager.Volume = EffectGain * OutputVolume;
    }

    override public void SetPreset()
    {
        // Selecting this preset turns feedthrough reverb off.
        AudioEffectsManager.EnableFeedthroughReverb(false);
    }
}
