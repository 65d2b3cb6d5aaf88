using System;
using System.Runtime.InteropServices;

namespace Torridex.Win32Lib
{
	/// <summary>
	/// Hands out the shell's objects as runtime-callable wrappers, so the library can release them
	/// with Marshal.ReleaseComObject.
	/// </summary>
	public class ShellFunctions
	{
		/// <summary>
		/// A COM class type; wrapping a pointer as this type gives a System.__ComObject whose
		/// interfaces are reached through QueryInterface.
		/// </summary>
		private static readonly Type comObjectType = Type.GetTypeFromCLSID(new Guid("00021400-0000-0000-C000-000000000046"));

		private ShellFunctions()
		{
		}

		public static Type GetShellFolderType()
		{
			return comObjectType;
		}

		public static Type GetEnumIDListType()
		{
			return comObjectType;
		}

		public static Type GetShellViewType()
		{
			return comObjectType;
		}

		public static IShellFolder GetDesktopFolder()
		{
			IntPtr ppshf;
			Marshal.ThrowExceptionForHR(ShellApi.SHGetDesktopFolder(out ppshf));
			return (IShellFolder)Marshal.GetTypedObjectForIUnknown(ppshf, comObjectType);
		}

		public static IFolderView GetFolderView(IntPtr ppv)
		{
			return (IFolderView)Marshal.GetTypedObjectForIUnknown(ppv, comObjectType);
		}

		public static IContextMenu GetContextMenu(IShellFolder ishfParent, IntPtr[] pidls)
		{
			return (IContextMenu)ItemIDListManager.GetUIObject(ishfParent, pidls.Length, ref pidls, ShellGUIDs.IID_IContextMenu);
		}

		public static IContextMenu2 GetContextMenu2(IContextMenu icm)
		{
			return (IContextMenu2)icm;
		}

		public static IContextMenu3 GetContextMenu3(IContextMenu icm)
		{
			return (IContextMenu3)icm;
		}

		/// <summary>Releases a wrapper; null is ignored.</summary>
		public static int ReleaseComObject(object o)
		{
			if (o == null)
			{
				return 0;
			}
			return Marshal.ReleaseComObject(o);
		}
	}
}
