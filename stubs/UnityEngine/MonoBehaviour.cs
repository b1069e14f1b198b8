// Stand-in for UnityEngine.MonoBehaviour (the Unity engine's scripted component): its messages (Awake, OnEnable,
// Start, Update, LateUpdate, OnDisable, OnDestroy, ...) are found by name and called by EngineLoop; coroutines and
// Invoke run on the frame loop.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awakeCalled;      // Awake has run
        internal bool enableCalled;     // OnEnable has run and OnDisable not since
        internal bool startCalled;      // Start has run
        internal bool startQueued;      // waiting for Start

        internal override void OnEnabledFlagChanged()
        {
            if (enabled) EngineLoop.ActivateBehaviour(this);
            else EngineLoop.DeactivateBehaviour(this, false);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            return EngineLoop.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = EngineLoop.FindMethod(GetType(), methodName, value == null ? 0 : 1);
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            IEnumerator routine = method.Invoke(this, value == null ? null : new object[] { value }) as IEnumerator;
            if (routine == null) return null;
            return EngineLoop.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(IEnumerator routine) { EngineLoop.StopCoroutines(this, routine, null, null); }
        public void StopCoroutine(Coroutine routine) { EngineLoop.StopCoroutines(this, null, routine, null); }
        public void StopCoroutine(string methodName) { EngineLoop.StopCoroutines(this, null, null, methodName); }
        public void StopAllCoroutines() { EngineLoop.StopAllCoroutines(this); }

        public void Invoke(string methodName, float time) { EngineLoop.AddInvoke(this, methodName, time, -1f); }
        public void CancelInvoke() { EngineLoop.CancelInvokes(this, null); }
        public void CancelInvoke(string methodName) { EngineLoop.CancelInvokes(this, methodName); }
    }
}
