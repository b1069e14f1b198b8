/*
 * Releases a handle returned by a native subscribe call; wait goes unchanged to the native destroy
 * routine.
 */
using System;
using System.Runtime.InteropServices;
using UniRx;

internal static class NativeDisposable {
	[DllImport("PrivarenDSP", CharSet = CharSet.Ansi)]
	private static extern void DisposableDestroy(UIntPtr disposable, bool wait);

	public static void Destroy(UIntPtr disposable, bool wait = false)
	{
		DisposableDestroy(disposable, wait);
	}
}
