// Stand-in for UnityEngine.WaitForSeconds (the Unity engine's coroutine wait in scaled game time).
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
