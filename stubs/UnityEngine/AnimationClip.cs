// Stand-in for UnityEngine.AnimationClip (the Unity engine's keyframed animation asset): no animation data here;
// it keeps its length, and sampling it changes nothing.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }

        public void SampleAnimation(GameObject go, float time) { }
    }
}
