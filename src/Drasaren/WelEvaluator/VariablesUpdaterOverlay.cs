/*
 * Holds an optional pitch curve point and optional voice activity features, both empty at first;
 * CopyTo overwrites both in the destination, nulls included.
 */
namespace Drasaren.WelEvaluator
{
    class VariablesUpdaterOverlay
    {
        public PitchCurvePoint? pitchCurvePoint;
        public VoiceActivityFeatures? voiceActivityFeatures;
        
        public VariablesUpdaterOverlay()
        {
            pitchCurvePoint = null;
            voiceActivityFeatures = null;
        }

        public void CopyTo(VariablesUpdaterOverlay destination)
        {
            destination.pitchCurvePoint = pitchCurvePoint;
            destination.voiceActivityFeatures = voiceActivityFeatures;
        }
    }
}
