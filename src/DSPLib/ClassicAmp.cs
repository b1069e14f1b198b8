/*
 * Clean amp preset that sets AudioEffectsManager.Volume to the product of its stored gain and
 * volume on every change, and turns feedthrough off when the preset is selected.
 */
namespace DSPLib
{
    public class ClassicAmp : AmpPreset
    {
        private float gain;
        private float volume;

        public ClassicAmp()
            : base("Clean", new CrossScaledValue(1f, 10f, 0f),
            new CrossScaledValue(0f, 3f, 0f), new CrossScaledValue(1f, 3f, 2f), new CrossScaledValue(1f, 3f, 2f), null, null)
        {
        }

        public override void AdjustVolume(float value)
        {
            RelativeVolume = value;
            SetVolume(value);
        }

        protected override void SetGain(float value)
        {
            // Both setters recompute the product from the two stored fields, so the order of calls
            // doesn't matter; gain 2 with volume 0.5 gives 1. A field never set stays 0, so the
            // output is 0.
            gain = value;
            AudioEffectsManager.Volume = gain * volume;
        }

        protected override void SetVolume(float value)
        {
            volume = value;
            AudioEffectsManager.Volume = gain * volume;
        }

        public override void SetPreset()
        {
            AudioEffectsManager.EnableFeedthrough(false);
        }
    }

}
