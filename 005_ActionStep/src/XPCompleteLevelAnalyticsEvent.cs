/// <summary>
/// Mission-complete feedback: the well-done sound and the MissionPassed event.
/// </summary>
public class XPCompleteLevelAnalyticsEvent : BNRVSdA
{
    public XPCompleteLevelAnalyticsEvent()
    {
    }

    public void PlayWellDoneSound()
    {
        FIdMELe(NGaSVFf.WOVOAbB.SES_WellDone, 0f, false);
    }

    public void SendMissionPassedEvent()
    {
        RJAPdPf.NDBSCYf(VXOMTUe.MissionPassed, null, null);
    }
}
