// Stand-in for UnityEngine.Playables.PlayState (the Unity engine's playable graph state).
// The game only imports UnityEngine.Playables; this one small type gives the namespace its place.
namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }
}
