// Stand-in for NGUI's EventDelegate: a callback kept in a list of a widget (onClick, onChange, …) and run with the list.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    // One argument of a delegate set by target and method name.
    public class Parameter
    {
        public Object obj;
        public object value;
        public System.Type expectedType = typeof(void);

        public Parameter() { }
        public Parameter(Object obj) { this.obj = obj; }
    }

    private Callback mCallback;
    private MonoBehaviour mTarget;
    private string mMethodName;
    private MethodInfo mMethod;
    private Parameter[] mParameters;
    public bool oneShot;

    public EventDelegate() { }

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    // A delegate that calls the named method (any access level) of the target, with its parameters as arguments.
    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
        if (target != null && methodName != null)
            mMethod = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    }

    public MonoBehaviour target { get { return mTarget; } }
    public string methodName { get { return mMethodName; } }

    public Parameter[] parameters
    {
        get
        {
            if (mParameters == null)
            {
                ParameterInfo[] infos = mMethod != null ? mMethod.GetParameters() : new ParameterInfo[0];
                mParameters = new Parameter[infos.Length];
                for (int i = 0; i < infos.Length; i++) mParameters[i] = new Parameter { expectedType = infos[i].ParameterType };
            }
            return mParameters;
        }
    }

    public bool isValid { get { return mCallback != null || (mTarget != null && mMethod != null); } }

    public bool Execute()
    {
        if (mCallback != null)
        {
            mCallback();
            return true;
        }
        if (mTarget == null || mMethod == null) return false;
        Parameter[] ps = parameters;
        var args = new object[ps.Length];
        // An argument is the Parameter's value, or else its Object. NGUI's Parameter can also read
        // a named field or property of that Object.
        for (int i = 0; i < ps.Length; i++) args[i] = ps[i].value ?? ps[i].obj;
        mMethod.Invoke(mTarget, args);
        return true;
    }

    public void Set(Callback call) { mCallback = call; }

    /// <summary>
    /// Only the callback is dropped, so a delegate made from a target and method name stays valid
    /// and still runs. NGUI's Clear also forgets the target, the method and the parameters.
    /// </summary>
    public void Clear() { mCallback = null; }

    private bool Is(Callback call)
    {
        return mCallback != null && mCallback.Equals(call);
    }

    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (var d in list.ToArray())
        {
            if (d == null) continue;
            d.Execute();
            if (d.oneShot) list.Remove(d);
        }
    }

    public static bool IsValid(List<EventDelegate> list)
    {
        if (list == null) return false;
        foreach (var d in list) if (d != null && d.isValid) return true;
        return false;
    }

    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        list.Clear();
        var d = new EventDelegate(callback);
        list.Add(d);
        return d;
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        return Add(list, callback, false);
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        foreach (var d in list) if (d != null && d.Is(callback)) return d;
        var nd = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(nd);
        return nd;
    }

    public static void Add(List<EventDelegate> list, EventDelegate ev)
    {
        if (list == null || ev == null || list.Contains(ev)) return;
        list.Add(ev);
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; i++)
            if (list[i] != null && list[i].Is(callback)) { list.RemoveAt(i); return true; }
        return false;
    }

    public static bool Remove(List<EventDelegate> list, EventDelegate ev)
    {
        return list != null && list.Remove(ev);
    }
}
