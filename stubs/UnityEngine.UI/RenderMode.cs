// Stand-in for UnityEngine.RenderMode: how a Canvas is placed (screen overlay, camera or world space).
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }
}
