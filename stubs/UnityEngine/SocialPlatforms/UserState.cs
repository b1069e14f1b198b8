// Stand-in for UnityEngine.SocialPlatforms.UserState (the Unity engine's social-platform presence).
// The game only imports UnityEngine.SocialPlatforms; this one small type gives the namespace its place.
namespace UnityEngine.SocialPlatforms
{
    public enum UserState
    {
        Online,
        OnlineAndAway,
        OnlineAndBusy,
        Offline,
        Playing
    }
}
