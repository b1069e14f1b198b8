using System;
using System.Runtime.InteropServices;
using System.Text;
using AOT;

public sealed class NativeDebug : RefcountedInitializer<NativeDebug>
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void GetUnityStackTrace_Native(IntPtr outputPtr, int outputSize);
	
	[DllImport("PrivarenDSP", CharSet = CharSet.Ansi)]
	private static extern void SetManagedStackTraceDelegate(
			IntPtr nativeCallback);

	/// <summary>
	/// Held in a static field so the delegate behind the function pointer is never collected while
	/// native code may still call it.
	/// </summary>
	private static GetUnityStackTrace_Native getUnityStackTrace = GetUnityStackTrace;

	public NativeDebug()
	{
	}

	protected override void Initialize()
	{
		SetManagedStackTraceDelegate(Marshal.GetFunctionPointerForDelegate(getUnityStackTrace));
	}

	protected override void DeInitialize()
	{
		// Clearing the pointer on teardown keeps native code from calling into a callback that is
		// no longer registered.
		SetManagedStackTraceDelegate(IntPtr.Zero);
	}
	
	[MonoPInvokeCallback(typeof(GetUnityStackTrace_Native))]
	private static void GetUnityStackTrace(IntPtr outputPtr, int outputSize)
	{
		// Prepare stack trace string
		string str = Environment.StackTrace;

		// Remove NativeDebug from line list
		const string toRemove = "NativeDebug.GetStackTrace";
		// Drops the trace up to and including the first line naming the marker text, so that frame
		// stays out of the output.
		int removeIndex = str.IndexOf(toRemove);
		// With no match, skipLength stays 0 and the whole trace is copied.
		int skipLength = removeIndex >= 0 ? str.IndexOf("\n", removeIndex) + 1 : 0;
		
		// Encode substring to UTF-8 and write into output buffer
		byte[] encoded = Encoding.UTF8.GetBytes(str.Substring(skipLength));
		var len = Math.Min(outputSize-1, encoded.Length);
		while (len > 0 && len < encoded.Length && (encoded[len] & 0xC0) == 0x80)
			len--;
		// One extra byte holds the terminator; with outputSize 100, at most 99 bytes plus a
		// zero are written.
		byte[] bytes = new byte[len + 1];
		// The byte count is clamped to outputSize-1, and a cut never splits a multi-byte
		// character.
		Array.Copy(encoded, bytes, len);
		bytes[len] = 0; // Zero-Terminate

		Marshal.Copy(bytes, 0, outputPtr, len+1);
	}
}
