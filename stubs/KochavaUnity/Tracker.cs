// Stands in for the Kochava attribution SDK's Tracker (KochavaUnity); plain stand-in, not rebuilt:
// events are accepted and recorded nowhere.
namespace KochavaUnity
{
    public static class Tracker
    {
        public static void SendEvent(string eventName, string eventData)
        {
        }
    }
}
