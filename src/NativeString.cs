/*
 * Converts strings between managed code and the native library's UTF-8 handles, and releases
 * native memory once a string has been read.
 */
using System.Text;
using System.Runtime.InteropServices;
using System;

public class NativeString
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Handle
	{
		public UIntPtr size;
		public IntPtr data;

		public UIntPtr unusedNativePtr;

		[MarshalAs(UnmanagedType.U1)]
		public bool allocated;
	}

	public static byte[] Encode(string str)
	{
		return Encoding.UTF8.GetBytes(str + '\0');
	}

	public static string Decode(Handle handle)
	{
		if (handle.size == UIntPtr.Zero) return String.Empty;

		try
		{
			// size counts the trailing zero, so a size of 6 copies 5 bytes; a zero size has
			// already returned an empty string.
			var length = (int)(uint)handle.size - 1; // skip the extra zero terminator
			byte[] buffer = new byte[length];
			Marshal.Copy(handle.data, buffer, 0, length);
			return Encoding.UTF8.GetString(buffer);
		}
		finally
		{
			// Runs even if copying fails; only handles marked allocated are freed.
			if (handle.allocated)
				StringDestroy(handle);
		}
	}

	public static string Decode(UIntPtr ptr)
	{
		try
		{
			var handle = (Handle) Marshal.PtrToStructure((IntPtr)(long)(ulong)ptr, typeof (Handle));
			return Decode(handle);
		}
		finally
		{
			StringHandlePointerDestroy(ptr);
		}
	}

	[DllImport("PrivarenDSP")]
	private static extern void StringDestroy(Handle str);
	
	[DllImport("PrivarenDSP")]
	private static extern void StringHandlePointerDestroy(UIntPtr strPtr);
}
