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
			// The file name is stored as UTF-8 bytes with a trailing zero so native code can read
			// it as a C string.
			Filename = NativeString.Encode(filename);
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

		public byte[] Filename;
		public UIntPtr Offset;
		public UIntPtr Size;
	};
}
