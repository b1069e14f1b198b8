using System;

public static class NativeHelpers {
	/** Same thing as using (...) { } but with a cleaner syntax */
	public static bool SafeDispose<T>(ref T obj)
		where T : class, IDisposable
	{
		// Returns whether anything was disposed; the reference is nulled so a second call is a
		// no-op.
		if (obj != null)
		{
			obj.Dispose();
			obj = null;
			return true;
		}
		return false;
	}
}
