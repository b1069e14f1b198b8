/*
 * Holds an attribute that marks code as tied to particular build targets; each constructor
 * overload stores its one, two or three targets in a private array in the given order.
 */
using System;
using Microsoft.Win32.SafeHandles;
using UnityEngine;


public static class PrivarenNative
{
	public class PlatformExclusiveAttribute : Attribute
	{
		private PrivarenBuildTarget[] platforms;
		
		public PlatformExclusiveAttribute(PrivarenBuildTarget platform)
		{
			platforms = new [] { platform };
		}
		
		public PlatformExclusiveAttribute(PrivarenBuildTarget platform1, PrivarenBuildTarget platform2)
		{
			platforms = new [] { platform1, platform2 };
		}
		
		public PlatformExclusiveAttribute(PrivarenBuildTarget platform1, PrivarenBuildTarget platform2, PrivarenBuildTarget platform3)
		{
			platforms = new [] { platform1, platform2, platform3 };
		}
	}
}
