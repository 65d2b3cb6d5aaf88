using System;

namespace Torridex.Win32Lib
{
	/// <summary>
	/// Interface ids. They are plain static fields because callers pass them by ref.
	/// </summary>
	public class ShellGUIDs
	{
		public static Guid IID_IShellFolder = new Guid("000214E6-0000-0000-C000-000000000046");
		public static Guid IID_IShellView = new Guid("000214E3-0000-0000-C000-000000000046");
		public static Guid IID_IFolderView = new Guid("CDE725B0-CCC9-4519-917E-325D72FAB4CE");
		public static Guid IID_IDataObject = new Guid("0000010E-0000-0000-C000-000000000046");
		public static Guid IID_IContextMenu = new Guid("000214E4-0000-0000-C000-000000000046");
	}
}
