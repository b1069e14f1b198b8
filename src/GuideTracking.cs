/// <summary>
/// Analytics of the songs guide: the player took the tour of the songs menu.
/// </summary>
public static class GuideTracking
{
    public static void TrackTourStarted()
    {
        Analytics.TrackEvent("Songs Guide Tour Started");
    }
}
