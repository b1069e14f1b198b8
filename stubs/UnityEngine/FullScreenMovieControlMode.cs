// Stand-in for UnityEngine.FullScreenMovieControlMode (the Unity engine's full-screen movie controls).
namespace UnityEngine
{
    public enum FullScreenMovieControlMode
    {
        Full,
        Minimal,
        CancelOnInput,
        Hidden
    }
}
