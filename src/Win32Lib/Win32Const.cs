using System;

namespace Torridex.Win32Lib
{
	public class Win32Const
	{
		/// <summary>The handle FindFirstFile returns when nothing is found.</summary>
		public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
	}
}
