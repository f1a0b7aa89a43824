// Stand-in for the host's common library: the target of a GCHandle kept as a 64-bit value.
using System;
using System.Runtime.InteropServices;
using AMOS;

namespace AMOSCommon
{
	public static class Utils
	{
		public static object HandleToObject(long handle)
		{
			return GCHandle.FromIntPtr(new IntPtr(handle)).Target;
		}

		public static IAMOSMessagesHandler HandleToMessagesHandler(long handle)
		{
			return (IAMOSMessagesHandler)HandleToObject(handle);
		}
	}
}
