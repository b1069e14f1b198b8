using System;
using System.Runtime.InteropServices;
using System.IO;

public static class NativeFileRegion
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct Handle
	{
		public Handle(string filename, long offset, long size)
		{
			// The file name goes to native code as a zero-terminated UTF-8 C string.
			Filename = filename;
			Offset = NativeWrapper.ToSizeT(offset);
			Size = NativeWrapper.ToSizeT(size);
		}

		/// <summary>
		/// A bare file name becomes a region spanning the whole file; FileInfo.Length throws if the
		/// file does not exist.
		/// </summary>
		public static implicit operator Handle(string filename)
		{
			var info = new FileInfo(filename);
			return new Handle(filename, 0, info.Length);
		}

		[MarshalAs(UnmanagedType.LPStr)]
		public string Filename;
		public UIntPtr Offset;
		public UIntPtr Size;
	};
}
