// Stand-in for UnityEngine.Handheld (the Unity engine's phone features). A full-screen movie takes the screen from
// the app as on a phone: the app is paused (OnApplicationPause(true)) while it plays and resumed when it ends. The
// movies are missing art, so nothing is shown and each ends at once: the app resumes as the next frame starts.
namespace UnityEngine
{
    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            EngineLoop.PauseApplication(true);
            EngineLoop.beforeFrame += () => EngineLoop.PauseApplication(false);
            return true;
        }
    }
}
