// Stands in for the Kochava attribution SDK's Tracker (KochavaUnity); plain stand-in, not rebuilt:
// there is no attribution service here, so an event is written to the log and sent nowhere.
namespace KochavaUnity
{
    public static class Tracker
    {
        public static void SendEvent(string eventName, string eventData)
        {
            UnityEngine.Debug.Log("Attribution event: " + eventName + (string.IsNullOrEmpty(eventData) ? string.Empty : " " + eventData));
        }
    }
}
