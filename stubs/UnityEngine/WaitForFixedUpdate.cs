// Stand-in for UnityEngine.WaitForFixedUpdate (the Unity engine's coroutine wait until the next fixed update).
namespace UnityEngine
{
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
