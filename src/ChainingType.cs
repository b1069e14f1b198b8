/// <summary>
/// What decides that sung notes chain: where and when the voice lands on each note, or whether the voice is active.
/// </summary>
public enum ChainingType
{
    BasedOnLandingAndTiming,
    BasedOnVoiceActivity,
}
