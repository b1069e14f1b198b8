/*
 * Two plain mutable value types. PitchCurvePoint carries a MIDI pitch with its intonation error
 * and activity for one curve point. VoiceActivityFeatures bundles one salience bin index with
 * eight float salience and threshold measures. Each constructor only copies its arguments, in
 * order, into the matching public fields, so a default instance has every field at zero.
 */
namespace Drasaren.WelEvaluator
{
    public struct PitchCurvePoint
    {
        public float midi;
        public float intonationError;
        public float activity;

        public PitchCurvePoint(float midi, float intonationError, float activity)
        {
            this.midi = midi;
            this.intonationError = intonationError;
            this.activity = activity;
        }
    }

    /// <summary>
    /// The constructor's parameter order matches the field declarations, so positional callers must
    /// keep the order salienceNow, rawSalienceNow, noiseFloorValue and so on.
    /// </summary>
    public struct VoiceActivityFeatures
    {
        public int salienceBin;
        public float salienceNow;
        public float rawSalienceNow;
        public float noiseFloorValue;
        public float maxSalienceFollower;
        public float maxSal;
        public float meanSal;
        public float salienceRelativeToNeighbours;
        public float enhancedToRawThresh;

        public VoiceActivityFeatures(int salienceBin, float salienceNow, float rawSalienceNow, float noiseFloorValue, float maxSalienceFollower, float maxSal, float meanSal, float salienceRelativeToNeighbours, float enhancedToRawThresh)
        {
            this.salienceBin = salienceBin;
            this.salienceNow = salienceNow;
            this.rawSalienceNow = rawSalienceNow;
            this.noiseFloorValue = noiseFloorValue;
            this.maxSalienceFollower = maxSalienceFollower;
            this.maxSal = maxSal;
            this.meanSal = meanSal;
            this.salienceRelativeToNeighbours = salienceRelativeToNeighbours;
            this.enhancedToRawThresh = enhancedToRawThresh;
        }
    }
}
