/*
 * Builds an Action that reaches its target through a WeakReference. Holding the returned action
 * does not keep the object alive, and once the object is collected or destroyed, calls do nothing.
 */
using System;
using UnityEngine;

public class WeakCallback<TObj, TData> where TObj : UnityEngine.Object
{
	private readonly WeakReference _obj;
	private readonly Action<TObj, TData> _callback;

	WeakCallback (TObj obj, Action<TObj, TData> callback)
	{
		_obj = new WeakReference(obj);
		_callback = callback;
	}
	
	public static Action<TData> MakeAction(TObj obj, Action<TObj, TData> callback)
	{
		var cb = new WeakCallback<TObj, TData>(obj, callback);
		return (dat) => cb.Call(dat);
	}

	void Call (TData data)
	{
		var obj = _obj.Target as TObj;
		// Unity's overloaded null check also skips objects that were destroyed but not yet
		// collected.
		if (obj != null)
			_callback(obj, data);
	}
}

public static class ForceCallbackMethod
{
	/// <summary>
	/// Generic method form, so callers get type inference instead of naming the class's type
	/// arguments.
	/// </summary>
	public static Action<TData> MakeAction<TObj, TData>(TObj obj, Action<TObj, TData> callback) where TObj : UnityEngine.Object
	{
		return WeakCallback<TObj, TData>.MakeAction(obj, callback);
	}
}
