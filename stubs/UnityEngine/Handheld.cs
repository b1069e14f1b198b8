// Stand-in for UnityEngine.Handheld (the Unity engine's phone features): there is no handheld device here,
// so a full-screen movie is not played and the call returns at once.
namespace UnityEngine
{
    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            return false;
        }
    }
}
