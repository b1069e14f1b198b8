// Stand-in for UnityEngine.AnimatorStateInfo (the Unity engine's report of an Animator's current state):
// keeps the state's name.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly string m_Name;

        internal AnimatorStateInfo(string name) { m_Name = name; }

        public bool IsName(string name)
        {
            if (string.IsNullOrEmpty(m_Name) || name == null) return false;
            // the engine accepts the plain state name or "Layer.State"
            return name == m_Name || name.EndsWith("." + m_Name);
        }
    }
}
