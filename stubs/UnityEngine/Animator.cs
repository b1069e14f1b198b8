// Stand-in for UnityEngine.Animator (the Unity engine's state-machine animator): nothing is animated here; it keeps
// its parameters and the name of the state last played, which GetCurrentAnimatorStateInfo reports.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        private string m_State = string.Empty;

        public void SetBool(string name, bool value) { m_Bools[name] = value; }


        public void Play(string stateName) { m_State = stateName ?? string.Empty; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(m_State); }
    }
}
