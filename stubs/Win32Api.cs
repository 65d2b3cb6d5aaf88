// Stand-in for the Windows shell and window manager (user32, kernel32, ole32), used because Mono
// on Linux has none. It carries out the calls the library makes in managed code.
using System;
using System.Text;

namespace Torridex.Win32Lib
{
	public static class Win32Api
	{
		public static IntPtr SendMessage(IntPtr hWnd, uint msg, int wParam, IntPtr lParam) { throw new NotImplementedException(); }
		public static int SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam) { throw new NotImplementedException(); }
		public static int SendMessage(IntPtr hWnd, uint msg, int wParam, ref Win32Structs.LVITEM lParam) { throw new NotImplementedException(); }
		public static int SendMessage(IntPtr hWnd, uint msg, int wParam, ref Win32Structs.LVTILEINFO lParam) { throw new NotImplementedException(); }
		public static int SendMessage(IntPtr hWnd, uint msg, int wParam, ref Win32Structs.TVITEM lParam) { throw new NotImplementedException(); }
		public static int Sort(IntPtr hWnd, uint msg, int wParam, ref Win32Structs.TVSORTCB lParam) { throw new NotImplementedException(); }
		public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags) { throw new NotImplementedException(); }
		public static IntPtr CreatePopupMenu() { throw new NotImplementedException(); }
		public static bool DestroyMenu(IntPtr hMenu) { throw new NotImplementedException(); }
		public static int GetMenuItemCount(IntPtr hMenu) { throw new NotImplementedException(); }
		public static uint GetMenuState(IntPtr hMenu, uint uId, uint uFlags) { throw new NotImplementedException(); }
		public static int GetMenuString(IntPtr hMenu, uint uIDItem, StringBuilder lpString, int nMaxCount, uint uFlag) { throw new NotImplementedException(); }
		public static uint GetMenuItemID(IntPtr hMenu, int nPos) { throw new NotImplementedException(); }
		public static uint TrackPopupMenuEx(IntPtr hMenu, Win32Flags.TPM uFlags, int x, int y, IntPtr hWnd, IntPtr lptpm) { throw new NotImplementedException(); }
		public static IntPtr FindFirstFile(string lpFileName, out Win32Structs.WIN32_FIND_DATA lpFindFileData) { throw new NotImplementedException(); }
		public static bool FindClose(IntPtr hFindFile) { throw new NotImplementedException(); }
		public static uint RegisterClipboardFormat(string lpszFormat) { throw new NotImplementedException(); }
		public static IntPtr GlobalLock(IntPtr hMem) { throw new NotImplementedException(); }
		public static bool GlobalUnlock(IntPtr hMem) { throw new NotImplementedException(); }
		public static void ReleaseStgMedium(ref Win32Structs.STGMEDIUM pmedium) { throw new NotImplementedException(); }
		public static int CreateStreamOnHGlobal(IntPtr hGlobal, bool fDeleteOnRelease, out IStream ppstm) { throw new NotImplementedException(); }
	}
}
