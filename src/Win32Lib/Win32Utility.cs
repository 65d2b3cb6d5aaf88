using System;
using System.Runtime.InteropServices;

namespace Torridex.Win32Lib
{
	public class Win32Utility
	{
		private Win32Utility()
		{
		}

		/// <summary>
		/// Asks the object for an interface. On success ppv holds the interface pointer, which the
		/// caller releases.
		/// </summary>
		public static bool InterfaceSupports(object obj, Guid iid, out IntPtr ppv)
		{
			ppv = IntPtr.Zero;
			IntPtr punk = Marshal.GetIUnknownForObject(obj);
			try
			{
				return Marshal.QueryInterface(punk, ref iid, out ppv) == Win32Flags.S_OK && ppv != IntPtr.Zero;
			}
			finally
			{
				Marshal.Release(punk);
			}
		}
	}
}
