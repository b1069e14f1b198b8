// Stand-in for UnityEngine.SceneManagement.LoadSceneMode (the Unity engine's scene load mode).
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }
}
