using System.Collections;
using System;

/// <summary>
/// Lets many callers share one load. A call made while a load is running waits for it instead of
/// starting another, and every caller's callback then receives IsLoaded.
/// </summary>
public class LoadingBehaviour<TCoroutineParam>
{
	private bool _loading = false;
	private readonly Func<TCoroutineParam, IEnumerator> _startCoroutine;
	private readonly Func<bool> _checkLoaded;

	public LoadingBehaviour (Func<TCoroutineParam, IEnumerator> startCoroutine, Func<bool> checkLoaded)
	{
		_startCoroutine = startCoroutine;
		_checkLoaded = checkLoaded;
	}

	public bool IsLoaded
	{
		get
		{
			return _checkLoaded();
		}
	}

	public IEnumerator Load (Action<bool> callback, TCoroutineParam parameter)
	{
		if (!IsLoaded)
		{
			if (_loading)
			{
				while (_loading) yield return null;
			}
			else
			{
				_loading = true;
				IEnumerator coroutine = _startCoroutine(parameter);
				// Steps the inner coroutine by hand and forwards each yielded value, so the outer
				// runner handles waits as if it ran the inner one directly.
				while (coroutine.MoveNext())
				{
					yield return coroutine.Current;
				}
				_loading = false;
			}
		}
		if (callback != null)
			callback(IsLoaded);
	}
}
