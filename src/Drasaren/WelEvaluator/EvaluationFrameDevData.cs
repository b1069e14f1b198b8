namespace Drasaren.WelEvaluator
{
    /// <summary>
    /// What the singing evaluation found on one analysis frame, kept for the developers' views when
    /// WelEvaluator.storeDevData is set.
    /// </summary>
    internal class EvaluationFrameDevData
    {
        public PitchCurvePoint pitchCurvePoint;
        public VoiceActivityFeatures voiceActivityFeatures;

        public void CopyTo(EvaluationFrameDevData target)
        {
            target.pitchCurvePoint = pitchCurvePoint;
            target.voiceActivityFeatures = voiceActivityFeatures;
        }
    }
}
