// Stand-in for UnityStandardAssets.ImageEffects.BlurOptimized (a camera blur effect from Unity's standard assets):
// nothing is rendered here, so it does nothing. The game only imports the namespace; this one type gives it its place.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class BlurOptimized : MonoBehaviour
    {
    }
}
