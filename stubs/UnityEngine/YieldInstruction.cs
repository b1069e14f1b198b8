// Stand-in for UnityEngine.YieldInstruction (the Unity engine's base of the things a coroutine can wait for).
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
