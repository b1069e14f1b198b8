/// <summary>
/// Offers two actions: playing the well-done clip as a full-circle effect, and playing the
/// mission-passed voice-over.
/// </summary>
public class XPCompleteLevelAnalyticsEvent : NotesResultEffect
{
    public XPCompleteLevelAnalyticsEvent()
    {
    }

    public void PlayWellDoneSound()
    {
        PlayFullCircleEffect(SoundClips.ClipId.SES_WellDone, 0f, false);
    }

    public void SendMissionPassedEvent()
    {
        VoiceOverPlayer.Play(VoiceoverType.MissionPassed, null, null);
    }
}
