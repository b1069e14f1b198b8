/*
 * Reads a native string list into a managed List: gets the count, decodes each item by index, then
 * destroys the native list, so the pointer must not be used after FromHandle returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public static class NativeStringList
{
	[DllImport("PrivarenDSP")]
	private static extern void StringListDestroy(UIntPtr listPtr);

	[DllImport("PrivarenDSP")]
	private static extern Int32 StringListCount(UIntPtr listPtr);
	
	[DllImport("PrivarenDSP")]
	private static extern NativeString.Handle StringListItemAt(UIntPtr listPtr, Int32 index);

	public static List<string> FromHandle(UIntPtr listPtr)
	{
		var count = StringListCount(listPtr);
		var strings = new List<string>(count);
		for (int i = 0; i < count; ++i)
			strings.Add(NativeString.Decode(StringListItemAt(listPtr, i)));
		StringListDestroy(listPtr);
		return strings;
	}
}
