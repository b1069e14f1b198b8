// Stand-in for UnityEngine.WaitForEndOfFrame (the Unity engine's coroutine wait until the end of the frame).
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
