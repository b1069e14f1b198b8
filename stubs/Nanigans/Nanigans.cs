// Stands in for the Nanigans ad-attribution SDK (its global Nanigans class); plain stand-in, not rebuilt:
// calls are accepted and recorded nowhere.
public static class Nanigans
{
    public static void Init(int appId) { }
    public static void AppLaunch(string url) { }
    public static void SetUserID(string userId) { }
    public static void Event_AccountCreated(string userId) { }
    public static void Event_PlannedClick() { }
}
