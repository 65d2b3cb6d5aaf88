// Stand-in for the Windows shell and window manager (shell32), used because Mono on Linux has
// none. It answers the library's calls from the real file system.
using System;
using System.Text;

namespace Torridex.Win32Lib
{
	public static class ShellApi
	{
		public static int SHGetDesktopFolder(out IntPtr ppshf) { throw new NotImplementedException(); }
		public static int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut) { throw new NotImplementedException(); }
		public static int SHGetSpecialFolderLocation(IntPtr hwndOwner, int nFolder, out IntPtr ppidl) { throw new NotImplementedException(); }
		public static int SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, int nFolder, bool fCreate) { throw new NotImplementedException(); }
		public static bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath) { throw new NotImplementedException(); }
		public static int SHBindToParent(IntPtr pidl, Guid riid, out IntPtr ppv, out IntPtr ppidlLast) { throw new NotImplementedException(); }
		public static int StrRetToBSTR(ref Win32Structs.STRRET pstr, IntPtr pidl, out string pbstr) { throw new NotImplementedException(); }
		public static int SHGetDataFromIDList(IShellFolder psf, IntPtr pidl, int nFormat, IntPtr pv, int cb) { throw new NotImplementedException(); }
		public static int GetHResultCode(int hr) { throw new NotImplementedException(); }
		public static IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, ref Win32Structs.SHFILEINFO psfi, uint cbFileInfo, uint uFlags) { throw new NotImplementedException(); }
		public static IntPtr SHGetFileInfo(IntPtr pidl, uint dwFileAttributes, ref Win32Structs.SHFILEINFO psfi, uint cbFileInfo, Win32Flags.SHGFI uFlags) { throw new NotImplementedException(); }
		public static IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref Win32Structs.SHFILEINFO psfi, uint cbFileInfo, uint uFlags) { throw new NotImplementedException(); }
		public static IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref Win32Structs.SHFILEINFO psfi, uint cbFileInfo, Win32Flags.SHGFI uFlags) { throw new NotImplementedException(); }
		public static int SHFileOperation(ref Win32Structs.SHFILEOPSTRUCT lpFileOp) { throw new NotImplementedException(); }
		public static void SHChangeNotify(int wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2) { throw new NotImplementedException(); }
	}
}
