/*
 * Routes native log messages into the managed YLog channel named Native. Initialize hands the
 * native library one function pointer per severity, and DeInitialize clears all three with zeros.
 * Each callback decodes the native string handle, which may free its native memory, and logs the
 * text at the matching level.
 */
using System;
using System.Runtime.InteropServices;
using AOT;

[System.Reflection.ObfuscationAttribute(Exclude = true)]
public sealed class NativeLogging : RefcountedInitializer<NativeLogging>
{
	public static readonly YLog Log = new YLog("Native", YLog.Level.Release);

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void LoggingCallback(NativeString.Handle str);
	
	[DllImport("PrivarenDSP", CharSet = CharSet.Ansi)]
	private static extern void SetUnityLoggingFunctions(
			IntPtr info,
			IntPtr warning,
			IntPtr error);

	/// <summary>
	/// Kept in static fields so the delegates, and the function pointers made from them, stay
	/// reachable for as long as native code may still call them.
	/// </summary>
	private static LoggingCallback
			info = LogInfo,
			warning = LogWarning,
			error = LogError;

	public NativeLogging() {}
	
	protected override void Initialize()
	{
		SetUnityLoggingFunctions(
				Marshal.GetFunctionPointerForDelegate(info),
				Marshal.GetFunctionPointerForDelegate(warning),
				Marshal.GetFunctionPointerForDelegate(error));
	}
	
	protected override void DeInitialize()
	{
		SetUnityLoggingFunctions(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
	}

	[MonoPInvokeCallback(typeof(LoggingCallback))]
	private static void LogInfo(NativeString.Handle str)
	{
		Log.ReleaseInfo(NativeString.Decode(str));
	}
	
	[MonoPInvokeCallback(typeof(LoggingCallback))]
	private static void LogWarning(NativeString.Handle str)
	{
		Log.Warning(NativeString.Decode(str));
	}
	
	[MonoPInvokeCallback(typeof(LoggingCallback))]
	private static void LogError(NativeString.Handle str)
	{
		Log.Error(NativeString.Decode(str));
	}
}
