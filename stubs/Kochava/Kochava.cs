// Stands in for the older Kochava attribution SDK's global Kochava class; plain stand-in, not rebuilt:
// events are accepted and recorded nowhere.
public static class Kochava
{
    public static void FireEvent(string eventName, string eventData = "")
    {
    }
}
