// Stand-in for UnityEngine.CameraClearFlags (the Unity engine's camera clearing).
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }
}
