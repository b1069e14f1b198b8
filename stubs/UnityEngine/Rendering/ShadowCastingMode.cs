// Stand-in for UnityEngine.Rendering.ShadowCastingMode (the Unity engine's renderer shadow setting).
// The game only imports UnityEngine.Rendering; this one small type gives the namespace its place.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}
