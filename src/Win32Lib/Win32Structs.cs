/*
 * Declares the structures passed by value or by pointer between the library and the shell, list
 * view and tree view. Fields are in native order, so marshaling yields the layout Windows expects.
 * Strings inside a structure are either fixed in-line buffers (ByValTStr with a character count)
 * or pointers kept as IntPtr, which the caller allocates, reads and frees itself. A structure with
 * a cbSize field must have it set to its marshaled size before it is handed over.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace Torridex.Win32Lib
{
	/// <summary>
	/// Structures shared with the shell and the common controls, laid out as Windows lays them
	/// out.
	/// </summary>
	public class Win32Structs
	{
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			/// <summary>
			/// These are fixed in-line buffers of 260 and 80 UTF-16 characters, since CharSet is
			/// Unicode.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FILETIME
		{
			/// <summary>
			/// The two halves of a 64-bit count of 100-nanosecond intervals since 1601, joined as
			/// ((long)high &lt;&lt; 32) | low, the form DateTime.FromFileTime expects.
			/// </summary>
			public uint dwLowDateTime;
			public uint dwHighDateTime;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WIN32_FIND_DATA
		{
			public FileAttributes dwFileAttributes;
			public FILETIME ftCreationTime;
			public FILETIME ftLastAccessTime;
			public FILETIME ftLastWriteTime;
			/// <summary>
			/// The size is high * 2^32 + low; for example, a 5 GiB file has high 1 and low
			/// 0x40000000.
			/// </summary>
			public uint nFileSizeHigh;
			public uint nFileSizeLow;
			public uint dwReserved0;
			public uint dwReserved1;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string cFileName;
			/// <summary>
			/// 14 characters hold the short 8.3 name and its terminator.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
			public string cAlternateFileName;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct LVITEM
		{
			public Win32Flags.LVIF mask;
			public int iItem;
			public int iSubItem;
			public uint state;
			public uint stateMask;
			public IntPtr pszText;
			public int cchTextMax;
			public int iImage;
			public IntPtr lParam;
			public int iIndent;
			public int iGroupId;
			public uint cColumns;
			public IntPtr puColumns;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct NMHDR
		{
			public IntPtr hwndFrom;
			public IntPtr idFrom;
			/// <summary>
			/// The field is uint, so the negative notification codes in
			/// Win32Flags.ListViewNotifications read here as large unsigned numbers.
			/// </summary>
			public uint code;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct LV_DISPINFO
		{
			/// <summary>
			/// hdr comes first, so a notification pointer can be read as NMHDR to check code before
			/// the whole structure is read; NMLISTVIEW follows the same rule.
			/// </summary>
			public NMHDR hdr;
			public LVITEM item;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct NMLISTVIEW
		{
			public NMHDR hdr;
			public int iItem;
			public int iSubItem;
			public uint uNewState;
			public uint uOldState;
			public uint uChanged;
			public POINT ptAction;
			public IntPtr lParam;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct TVITEM
		{
			public int mask;
			public IntPtr hItem;
			public uint state;
			public uint stateMask;
			public IntPtr pszText;
			public int cchTextMax;
			public int iImage;
			public int iSelectedImage;
			public int cChildren;
			public IntPtr lParam;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct TVSORTCB
		{
			public IntPtr hParent;
			public IntPtr lpfnCompare;
			public IntPtr lParam;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct LVTILEINFO
		{
			public uint cbSize;
			public int iItem;
			public uint cColumns;
			public IntPtr puColumns;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;

			/// <summary>
			/// The Right and Bottom of a Rectangle lie just past it, as in a Windows RECT:
			/// Rectangle(10, 10, 280, 90) gives left 10, top 10, right 290, bottom 100.
			/// </summary>
			public RECT(Rectangle rectangle)
			{
				left = rectangle.Left;
				top = rectangle.Top;
				right = rectangle.Right;
				bottom = rectangle.Bottom;
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int x;
			public int y;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FOLDERSETTINGS
		{
			/// <summary>
			/// ViewMode takes Win32Flags.FOLDERVIEWMODE values and fFlags takes FOLDERFLAGS bits,
			/// both stored as uint.
			/// </summary>
			public uint ViewMode;
			public uint fFlags;
		}

		/// <summary>
		/// uType 0 (STRRET_WSTR) means pOleStr holds a task-allocated string; the union behind it
		/// is 260 bytes long.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Size = 272)]
		public struct STRRET
		{
			/// <summary>
			/// 272 bytes is the native size on 64-bit: 4 for uType, 4 of padding before the
			/// 8-aligned union, and the 260-byte union rounded up to 264.
			/// </summary>
			public uint uType;
			public IntPtr pOleStr;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct FORMATETC
		{
			public uint cfFormat;
			public IntPtr ptd;
			public Win32Flags.DVASPECT dwAspect;
			/// <summary>
			/// A value of -1 asks for all of the data rather than one part of it.
			/// </summary>
			public int lindex;
			public Win32Flags.TYMED tymed;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct STGMEDIUM
		{
			public Win32Flags.TYMED tymed;
			/// <summary>
			/// This field stands for the native union, and only the HGLOBAL member is declared,
			/// which pairs with TYMED_HGLOBAL.
			/// </summary>
			public IntPtr hGlobal;
			public IntPtr pUnkForRelease;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct CMINVOKECOMMANDINFO
		{
			public uint cbSize;
			public uint fMask;
			public IntPtr hwnd;
			/// <summary>
			/// The field is IntPtr because the verb can be either a pointer to a string or a
			/// command offset held in the low word.
			/// </summary>
			public IntPtr lpVerb;
			public IntPtr lpParameters;
			public IntPtr lpDirectory;
			public int nShow;
			public uint dwHotKey;
			public IntPtr hIcon;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SHFILEOPSTRUCT
		{
			public IntPtr hwnd;
			public uint wFunc;
			/// <summary>
			/// These are pointers rather than strings because each list ends with a double NUL,
			/// which a string field would cut at the first NUL.
			/// </summary>
			public IntPtr pFrom;
			public IntPtr pTo;
			public ushort fFlags;
			/// <summary>
			/// This is a BOOL, set nonzero when the user cancels any part of the operation.
			/// </summary>
			public int fAnyOperationsAborted;
			public IntPtr hNameMappings;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string lpszProgressTitle;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SV2CVW2_PARAMS
		{
			public uint cbSize;
			public IntPtr psvPrev;
			public IntPtr pfs;
			public IntPtr psbOwner;
			public IntPtr prcView;
			public IntPtr pvid;
			public IntPtr hwndView;
		}
	}
}
